/*
 * A TextBox that creates an AutoCompleteManager with a FileSysDataProvider when it is loaded,
 * except in the designer.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelmeRen.Core.Wpf.Controls.AutoComplete
{
    public class AutoCompleteTextBox : TextBox
    {
        private AutoCompleteManager _acm;

        public AutoCompleteManager AutoCompleteManager
        {
            get { return _acm; }
        }

        public AutoCompleteTextBox()
        {
            Loaded += AutoCompleteTextBox_Loaded;
        }

        void AutoCompleteTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // AutoCompleteManager therefore returns null before Loaded fires, and always at design
            // time.
            if(!DesignerProperties.GetIsInDesignMode(this))
            {
                _acm = new AutoCompleteManager(this);
                _acm.DataProvider = new FileSysDataProvider();
            }
        }
    }
}
