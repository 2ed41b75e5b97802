using System;
using System.Windows.Input;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// The "Information" section of the instance property palette: a message about the selected
    /// asset, and an optional button (for example to download it) that runs the given action.
    /// </summary>
    public class InformationPropertyViewModel : ObservableObject
    {
        private readonly Action buttonAction;

        public InformationPropertyViewModel(string message, string buttonText = null, Action buttonAction = null)
        {
            Message = message;
            ButtonText = buttonText;
            this.buttonAction = buttonAction;
        }

        public string Message { get; private set; }

        public string ButtonText { get; private set; }

        public bool HasButton
        {
            get { return buttonAction != null; }
        }

        public ICommand ButtonCommand
        {
            get { return HasButton ? new RelayCommand(buttonAction) : null; }
        }
    }
}
