using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelmeRen.Core.Browser
{
  /// <summary>
  /// Interaction logic for EditableTextBlock.xaml
  /// WARNING !
  /// This control is currently only used in Settings Browser and in My Uploads Browser, 
  /// so keep in mind that there are some assumptions made about the context(DataContext, BrowserNodeViewModel, etc..) it is used in
  /// </summary>
  public partial class EditableTextBlock : UserControl
  {
    private string oldText;

    public EditableTextBlock()
    {
      InitializeComponent();

      oldText = String.Empty;

      // Disables blue border around TextBlock.
      // Because of the way TreeView works, we need to set Focusable to true, otherwise the TreeView view the control as one triple-state toggle button and forces the ControlTemplate
      // However, this control is not intended to receive focus, so we will reset the style of the FocusVisual, so that border is not drawn around it at all
      this.Focusable = true;
      // Focusable must stay true for the TreeView. Clearing the focus visual keeps the focus
      // border from being drawn.
      this.FocusVisualStyle = null;
    }


    #region Dependency properties
    /// <summary>
    /// Gets or sets the text inside of the control
    /// </summary>
    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));

    /// <summary>
    /// Gets or sets whether the control is editable
    /// </summary>
    public bool IsEditable
    {
      get { return (bool)GetValue(IsEditableProperty); }
      set { SetValue(IsEditableProperty, value); }
    }

    // Using a DependencyProperty as the backing store for IsEditable.  This enables animation, styling, binding, etc...
    // Editable by default
    public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

    /// <summary>
    /// Gets or sets whether the textblock is in edit mode
    /// If IsEditable is false, returns false
    /// </summary>
    public bool IsInEditMode
    {
      // The getter hides a stored true while IsEditable is false, and the setter ignores writes
      // then. WPF bindings, such as the DataTrigger in the XAML, read the dependency property
      // directly and see the raw stored value.
      get { return IsEditable && (bool)GetValue(IsInEditModeProperty); }
      set
      {
        if (IsEditable)
          SetValue(IsInEditModeProperty, value);
      }
    }

    // Using a DependencyProperty as the backing store for IsInEditMode.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

    /// <summary>
    /// Gets or sets the value of the <see cref="EventsHandlerProperty"/> dependency property.
    /// EditableTextBlockEvents is added separately to create a logic that goes through events without using a delegate for each one of them 
    /// </summary>
    public EditableTextBlockEvents EventsHandler
    {
      get { return (EditableTextBlockEvents)GetValue(EventsHandlerProperty); }
      set { SetValue(EventsHandlerProperty, value); }
    }
    /// <summary>
    /// Identifies the <see cref="EventsHandler"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty EventsHandlerProperty = DependencyProperty.Register("EventsHandler", typeof(EditableTextBlockEvents), typeof(EditableTextBlock));

    #endregion

    #region Events

    #region Private methods

    /// <summary>
    /// Called when key is pressed while TextBox has keyboard focus
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        // The TextBox binding updates on every keystroke, so Text already holds the typed name.
        // Moving focus to this control takes it from the TextBox, so its LostFocus handler also
        // ends editing. The rename still runs once, because OnEditingEnded moves oldText to the
        // new name.
        this.Focus();
        SetEditModeToVM(false);
        e.Handled = true;
      }
      if (e.Key == Key.Escape)
      {
        SetEditModeToVM(false, true);
        // Restore only after the cancel event is raised, so its arguments still carry the edited
        // text. The cancel path never reaches OnEditingEnded, so no rename happens.
        Text = oldText;
        e.Handled = true;
      }
    }

    /// <summary>
    /// Called when the TextBox is created and loaded into the tree
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
      //Binds to the original textbox in the control template.
      TextBox text = sender as TextBox;

      if (text == null)
        return;

      // Selecting all lets the first keystroke replace the whole name.
      text.Focus();
      text.SelectAll();

      // Captures the name before any typing, so Escape can restore it.
      oldText = Text;
    }

    /// <summary>
    /// Called when the TextBox loses keyboard focus
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
      // Leaving the box saves, the same as Enter.
      SetEditModeToVM(false);
    }

    /// <summary>
    /// <see cref="System.Windows.UIElement.MouseLeftButtonDown"/>
    /// </summary>
    private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Editing only starts when the DataContext is a BrowserNodeViewModel. Otherwise the click
      // passes through.
      BrowserNodeViewModel node = DataContext as BrowserNodeViewModel;
      if (node == null)
        return;

      // ClickCount == 1, so that the editing will be started with double click on a node and on first element of the name lising
      if (e.ClickCount == 1 && node.IsSelected && node.NameEditable)
      {
        // Forces IsEditable on before the call below, because SetEditModeToVM only starts editing
        // when IsEditable is true.
        IsEditable = true;
        SetEditModeToVM(true);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Sets the value of bool property <see cref="BrowserNodeViewModel.NameEditMode"/> to control <paramref name="editMode"/>
    /// </summary>
    /// <param name="editMode"></param>
    /// <param name="editCanceld"></param>
    private void SetEditModeToVM(bool editMode, bool editCanceld = false)
    {
      BrowserNodeViewModel node = DataContext as BrowserNodeViewModel;

      if (node == null)
        return;

      if (IsEditable)
      {
        node.NameEditMode = editMode;
        if (editMode)
        {
          // Also captured here, because editing can start before the TextBox has loaded.
          oldText = Text;
          OnEditingBegun();
        }
        else if (editCanceld)
        {
          OnEditingCanceled();
        }
        else
        {
          // An empty Text raises no ended event and renames nothing.
          OnEditingEnded();
        }
      }
      else
      {
        // When the control is not editable, the node is always forced out of edit mode and no
        // event is raised.
        node.NameEditMode = false;
      }
    }

    #endregion

    #region Event invokers

    /// <summary>
    /// Invokes <see cref="EditableTextBlockEvents.RaiseTextChanged"/> 
    /// </summary>
    private void OnTextChanged()
    {
      // Raise the text changed event
      if (EventsHandler != null)
        EventsHandler.RaiseTextChanged(this, CreateEventArgs());
    }

    /// <summary>
    /// Invokes <see cref="EditableTextBlockEvents.RaiseEditingBegun"/>
    /// </summary>
    private void OnEditingBegun()
    {
      // Raise the editing begun event
      if (EventsHandler != null)
        EventsHandler.RaiseEditingBegun(this, CreateEventArgs());
    }

    /// <summary>
    /// Invokes <see cref="EditableTextBlockEvents.RaiseEditingEnded"/> and tells view model that the rename of <see cref="WelmeRen.Core.Browser.BrowserNodeViewModel"/> should commit
    /// </summary>
    private void OnEditingEnded()
    {
      // If the Text is empty - there is no name, so do not proceed
      if (string.IsNullOrEmpty(Text))
        return;

      // Raise the editing ended event
      if (EventsHandler != null)
        EventsHandler.RaiseEditingEnded(this, CreateEventArgs());

      // This whole if is because ReName contains only single line of code, but we want this line of code to be called only when Text is different than oldText
      BrowserNodeViewModel node = DataContext as BrowserNodeViewModel;
      if (node == null)
        return;

      // Rename only when the name really changed. The new name then becomes the baseline, so a
      // second end call does nothing.
      if (node.NameEditable && Text != oldText)
      {
        node.Rename(Text);
        oldText = Text;
      }
    }

    /// <summary>
    /// Invokes <see cref="EditableTextBlockEvents.RaiseEditingCanceled"/>
    /// </summary>
    private void OnEditingCanceled()
    {
      // Raise the editing canceled event
      if (EventsHandler != null)
        EventsHandler.RaiseEditingCanceled(this, CreateEventArgs());
    }

    /// <summary>
    /// Creates an instance of <see cref="EditableTextBlockEventArgs"/>.
    /// The property <see cref="EditableTextBlockEventArgs.ViewModel"/> is set to the <see cref="DataContext"/> of this control.
    /// The property <see cref="EditableTextBlockEventArgs.EditingText"/> is set to the <see cref="Text"/> of this control.
    /// </summary>
    /// <returns>An instance of <see cref="EditableTextBlockEventArgs"/>.</returns>
    private EditableTextBlockEventArgs CreateEventArgs()
    {
      // The arguments hold Text as it is at raise time, not the value from before editing.
      return new EditableTextBlockEventArgs()
      {
        ViewModel = DataContext,
        EditingText = Text
      };
    }
    #endregion

    #endregion
  }
}
