/*
 * Attaches a drop-down list to a TextBox. Each text change asks DataProvider for matches and shows
 * them in a Popup under the box. When the provider can append, the rest of the first match is
 * filled in as selected text. Down moves keyboard focus into the list and Escape closes it. Enter
 * or a mouse click in the list copies the selected item into the box. The updatingText flag marks
 * text the manager sets itself, so those changes don't start another lookup.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WelmeRen.Core.Wpf.Controls.AutoComplete
{
    /// <summary>
    /// Shows the matches of the DataProvider in a drop-down under a TextBox while the user types;
    /// a provider that is also an IAutoAppendDataProvider appends the rest of the first match,
    /// selected, after the caret.
    /// </summary>
    public class AutoCompleteManager
    {
        private readonly TextBox textBox;
        private readonly Popup popup;
        private readonly ListBox listBox;
        private bool updatingText;

        public AutoCompleteManager(TextBox textBox)
        {
            this.textBox = textBox;
            listBox = new ListBox();
            popup = new Popup { Child = listBox, PlacementTarget = textBox, Placement = PlacementMode.Bottom, StaysOpen = false };
            textBox.TextChanged += TextBox_TextChanged;
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            // Focus moving into the list is not a reason to close; focus moving anywhere else
            // closes the drop-down.
            textBox.LostKeyboardFocus += (s, e) => { if (!listBox.IsKeyboardFocusWithin) popup.IsOpen = false; };
            listBox.MouseUp += (s, e) => Accept();
            listBox.PreviewKeyDown += (s, e) => { if (e.Key == Key.Enter) { Accept(); e.Handled = true; } };
        }

        public IAutoCompleteDataProvider DataProvider { get; set; }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returning while updatingText is set keeps SetText's own changes from re-querying the
            // provider and appending again.
            if (updatingText || DataProvider == null)
                return;

            string pattern = textBox.Text;
            // Empty text gives no items and closes the popup instead of asking the provider for
            // everything.
            var items = string.IsNullOrEmpty(pattern) ? new string[0] : DataProvider.GetItems(pattern).ToArray();
            listBox.ItemsSource = items;
            popup.MinWidth = textBox.ActualWidth;
            popup.IsOpen = items.Length > 0;

            // Appends only while typing at the end of the text.
            var appender = DataProvider as IAutoAppendDataProvider;
            // Requiring an added character means backspace or delete never re-appends. For
            // example, typing "C:\Wi" with first match "C:\Windows" sets "C:\Windows" and selects
            // "ndows", so the next key replaces the selection.
            if (appender != null && items.Length > 0 && textBox.CaretIndex == pattern.Length
                && e.Changes.Any(c => c.AddedLength > 0))
            {
                string append = appender.GetAppendText(pattern, items[0]);
                if (!string.IsNullOrEmpty(append))
                {
                    SetText(pattern + append);
                    textBox.Select(pattern.Length, append.Length);
                }
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!popup.IsOpen)
                return;
            if (e.Key == Key.Down)
            {
                // Selecting index 0 and focusing its container lets the arrow keys continue inside
                // the list; the container is null until it is generated, so focus then stays in
                // the box.
                listBox.SelectedIndex = 0;
                var item = listBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (item != null) item.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
                e.Handled = true;
            }
        }

        private void Accept()
        {
            var text = listBox.SelectedItem as string;
            popup.IsOpen = false;
            if (text == null)
                return;
            SetText(text);
            textBox.CaretIndex = text.Length;
            textBox.Focus();
        }

        private void SetText(string text)
        {
            updatingText = true;
            textBox.Text = text;
            updatingText = false;
        }
    }
}
