using System;

namespace WelmeRen.Core.Browser
{
    /// <summary>
    /// Arguments of the EditableTextBlock events: the control's DataContext and its text at
    /// raise time.
    /// </summary>
    public class EditableTextBlockEventArgs : EventArgs
    {
        public object ViewModel { get; set; }

        public string EditingText { get; set; }
    }

    /// <summary>
    /// One object carrying every event of an EditableTextBlock, set on its EventsHandler.
    /// </summary>
    public class EditableTextBlockEvents
    {
        public event EventHandler<EditableTextBlockEventArgs> TextChanged;
        public event EventHandler<EditableTextBlockEventArgs> EditingBegun;
        public event EventHandler<EditableTextBlockEventArgs> EditingEnded;
        public event EventHandler<EditableTextBlockEventArgs> EditingCanceled;

        public void RaiseTextChanged(object sender, EditableTextBlockEventArgs e)
        {
            TextChanged?.Invoke(sender, e);
        }

        public void RaiseEditingBegun(object sender, EditableTextBlockEventArgs e)
        {
            EditingBegun?.Invoke(sender, e);
        }

        public void RaiseEditingEnded(object sender, EditableTextBlockEventArgs e)
        {
            EditingEnded?.Invoke(sender, e);
        }

        public void RaiseEditingCanceled(object sender, EditableTextBlockEventArgs e)
        {
            EditingCanceled?.Invoke(sender, e);
        }
    }
}
