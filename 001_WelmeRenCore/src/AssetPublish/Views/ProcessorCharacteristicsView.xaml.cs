/*
 * Code-behind for the processor characteristics view that keeps a task name from being left empty.
 * When a task name text box loses focus with empty text, it warns the user, puts a generated name
 * into the view model's current task name, and then refreshes the task list box.
 */
using System.Windows;
using System.Windows.Controls;
using WelmeRen.Core.AssetPublish.ViewModels;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.AssetPublish.Views
{
    /// <summary>
    /// Interaction logic for ProcessorCharacteristicsView.xaml
    /// </summary>
    internal sealed partial class ProcessorCharacteristicsView
    {
        private ProcessorCharacteristicsViewModel ViewModel
        {
            get
            {
                // The cast throws if DataContext holds any other type.
                return (ProcessorCharacteristicsViewModel)DataContext;
            }
        }

        public ProcessorCharacteristicsView()
        {
            InitializeComponent();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                // Only null or "" counts as empty here, so a name of only spaces passes without a
                // warning.
                if (string.IsNullOrEmpty(tb.Text) == true)
                {
                    MessageBox.Show(Resource.AssetPropertiesSimulationProcessorTasksEmptyTaskNameWarning, "",
                        MessageBoxButton.OK, MessageBoxImage.Hand);

                    // The replacement name comes from ProcessorCategoryProperty, which is passed
                    // the view model's DefaultTasks.
                    ViewModel.CurrentTaskName = ProcessorCategoryProperty.GenerateNewTaskName(ViewModel.DefaultTasks);
                }
                // This runs on every focus loss, not only after a replacement, so the list shows
                // the edited name.
                TasksListBox.Items.Refresh();
            }
        }
    }
}
