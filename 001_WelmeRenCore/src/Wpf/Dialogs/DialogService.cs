/*
 * Tracks WPF views so that a view model can be mapped back to the window showing it, and uses that
 * window as owner for dialogs, message boxes and file or folder pickers. Views enter the set
 * through Register, usually via the IsRegisteredView attached property. They leave it through
 * Unregister, or when their window's Closed event reaches OwnerClosed. Every Create and Show
 * method relies on FindOwnerWindow, which searches the set for a view whose DataContext is the
 * given owner object. A view not yet inside a window is first tied to the main window and then
 * hooked to its real window when it loads.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Wpf.Dialogs.FrameworkDialogs;

namespace WelmeRen.Core.Wpf.Dialogs
{
    /// <summary>
    /// Manages the Life cycle of pop up windows
    /// </summary>
    internal class DialogService : IDialogService
    {

        // collection of all current open views.
        private HashSet<FrameworkElement> views;

        public DialogService()
        {
            views = new HashSet<FrameworkElement>();
        }

        /// <summary>
        /// register a view to be tracked by the dialog service
        /// </summary>
        public void Register(FrameworkElement view)
        {
            // Resolves the window to watch: the view itself, its containing window, or, for a view
            // not yet in any window, the application's main window, while Loaded is hooked so
            // ViewLoaded can attach to the real window later.
            Window window = view as Window;
            if (window == null) window = Window.GetWindow(view);
            if (window == null) { view.Loaded += ViewLoaded; window = Application.Current.MainWindow; }
            // Reached only when the view has no window and no main window exists either.
            if (window == null) throw new System.InvalidOperationException("View is not contained within a Window.");

            // unregister the view when its owner closes.
            window.Closed += OwnerClosed;
            // The HashSet ignores a second registration of the same view, but each call still adds
            // another Closed subscription; OwnerClosed then runs once per subscription, and later
            // runs find nothing left to remove.
            views.Add(view);
        }

        public void Unregister(FrameworkElement view)
        {
            views.Remove(view);
        }

        /// <summary>
        /// T needs a public parameterless constructor for Activator. The returned dialog is not
        /// shown yet. Its Owner is null when ownerViewModel is not itself a Window and no
        /// registered view has it as DataContext.
        /// </summary>
        public T CreateDialog<T>(object ownerViewModel, object viewModel)
            where T : Window
        {
            T dlg = System.Activator.CreateInstance<T>();
            dlg.Owner = FindOwnerWindow(ownerViewModel);
            dlg.DataContext = viewModel;

            return dlg;
        }

        /// <summary>
        /// When no owner window is found, the message box is shown without an owner.
        /// </summary>
        public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            var window = FindOwnerWindow(ownerViewModel);
            if (window != null)
            {
                return MessageBox.Show(window, messageBoxText, caption, button, icon, defaultResult);
            }
            else
            {
                return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
            }
        }

        /// <summary>
        /// ex must not be null. Messages are joined with blank lines: ex "A" wrapping "B" wrapping
        /// "C", with extraMessage "X", yields "A\n\n - B\n\n - C\n\nX". Only an OK button is
        /// offered.
        /// </summary>
        public MessageBoxResult ShowErrorMessage(object ownerViewModel, System.Exception ex, string extraMessage, string caption = "", MessageBoxImage icon = MessageBoxImage.Error)
        {
            StringBuilder sb = new StringBuilder(ex.Message);
            AddInnerExceptionMessages(ex.InnerException, sb);
            if (!string.IsNullOrEmpty(extraMessage))
            {
                sb.Append("\n\n");
                sb.Append(extraMessage);
            }

            return ShowMessageBox(ownerViewModel, sb.ToString(), caption, MessageBoxButton.OK, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// Walks the InnerException chain recursively, appending one " - " entry per level until a
        /// null inner exception ends it.
        /// </summary>
        private static void AddInnerExceptionMessages(System.Exception ex, StringBuilder sb)
        {
            if (ex != null)
            {
                sb.Append("\n\n - ").Append(ex.Message);
                AddInnerExceptionMessages(ex.InnerException, sb);
            }
        }

        public System.Windows.Forms.DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
        {
	        // The owner window is wrapped so the Windows Forms dialog can take it as its parent.
	        var dialog = new OpenFileDialog(openFileDialog);
	        return dialog.ShowDialog(new WindowWrapper(FindOwnerWindow(ownerViewModel)));
        }

        public System.Windows.Forms.DialogResult ShowFolderBrowserDialog(object ownerViewModel, FolderBrowserDialogViewModel viewModel)
        {
	        var dialog = new FolderBrowserDialog(viewModel);
	        return dialog.ShowDialog(new WindowWrapper(FindOwnerWindow(ownerViewModel)));
        }

        # region IsRegistered attached property

        /// <summary>
        /// Attached bool whose default is false, so setting false on a fresh element raises no
        /// change and does nothing; only a real change between true and false reaches the callback.
        /// </summary>
        private static readonly DependencyProperty IsRegisteredViewProperty =
            DependencyProperty.RegisterAttached("IsRegisteredView", typeof(bool), typeof(DialogService),
            new UIPropertyMetadata(IsRegisteredViewPropertyChanged));

        public static bool GetIsRegisteredView(FrameworkElement target)
        {
            return (bool)target.GetValue(IsRegisteredViewProperty);
        }

        public static void SetIsRegisteredView(FrameworkElement target, bool value)
        {
            target.SetValue(IsRegisteredViewProperty, value);
        }

        private static void IsRegisteredViewPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is registered while running inside the designer.
            if (DesignerProperties.GetIsInDesignMode(target))
                return;

            var control = target as FrameworkElement;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    // Goes through the factory's dialog service rather than any particular
                    // instance, since this callback is static.
                    FactoryCore.DialogService.Register(control);
                }
                else
                {
                    FactoryCore.DialogService.Unregister(control);
                }
            }
        }

        #endregion IsRegistered attached property

        #region Private members

        /// <summary>
        /// Finds the window that relates to the owner view model.
        /// </summary>
        private Window FindOwnerWindow(object owner)
        {
            // A Window passed as owner is used directly, with no lookup.
            Window window = owner as Window;
            if (window != null) return window;

            // When several registered views share the owner as DataContext, the first one is used.
            // A null owner matches views whose DataContext is null.
            var matchingView = views.FirstOrDefault(v => v.DataContext == owner);
            if (matchingView == null) return null;

            window = matchingView as Window;
            // For a view that is not a window, its containing window is returned, which is null if
            // the view sits in no window.
            if (window == null)
                window = Window.GetWindow(matchingView);

            return window;
        }

        // called when the owner of a view closes
        private void OwnerClosed(object sender, System.EventArgs e)
        {
	        // Only windows reach this through the subscriptions made in Register or ViewLoaded;
	        // any other sender is ignored.
	        if (!(sender is Window owner))
	        {
		        return;
	        }

	        // ToArray takes a snapshot because Unregister changes the set during the loop. Views
	        // that never end up inside a window are not removed here.
	        foreach(var view in views.Where(v=> Window.GetWindow(v) == owner).ToArray())
	        {
		        Unregister(view);
	        }
        }

        // hooks the containing window of a view that was registered before it was loaded
        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            var view = (FrameworkElement)sender;
            // Unhooks itself so that later reloads of the same view add no further Closed
            // subscriptions.
            view.Loaded -= ViewLoaded;
            Window owner = Window.GetWindow(view);
            // The view stays in the set either way; this only arranges its removal once the window
            // it now lives in closes.
            if (owner != null) owner.Closed += OwnerClosed;
        }


        #endregion Private members
    }
}
