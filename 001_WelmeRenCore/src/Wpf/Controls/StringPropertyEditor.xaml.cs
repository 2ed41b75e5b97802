/*
 * Edits a string value in a rich text box that shows one of two views: the rendered expression
 * result or the raw value. At rest, StringPropertyExpressionResult is collapsed to one line by
 * MultiLinesUtils and turned into a Paragraph with clickable links by HyperLinkParseUtil. Focusing
 * an editable box swaps in the raw StringPropertyValue; losing focus writes the trimmed text back
 * and renders the result again. Any change to the three dependency properties reruns the read-only
 * check, the tooltip and the result view. The box becomes read-only when StringPropertyReadOnly is
 * set or the value is reported as multi-line or holding a link.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// StringPropertyEditor.xaml 的交互逻辑
    /// </summary>
    public partial class StringPropertyEditor : UserControl
    {
        public StringPropertyEditor()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty StringPropertyValueProperty = DependencyProperty.Register("StringPropertyValue", typeof(string), typeof(StringPropertyEditor), new UIPropertyMetadata(string.Empty, UpdateUIAsOnPropertyChanged));

        public string StringPropertyValue
        {
            get => (string)GetValue(StringPropertyValueProperty);
            set => SetValue(StringPropertyValueProperty, value);
        }

        /// <summary>
        /// Last result that was rendered, used to skip rebuilding the paragraph when the result has
        /// not changed.
        /// </summary>
        private string m_oldParsedString;

        /// <summary>
        /// readonly style column. 
        /// it has to show the result of expression while keep the orignial value in expression.
        /// </summary>
        public static readonly DependencyProperty StringPropertyReadOnlyProperty = DependencyProperty.Register("StringPropertyReadOnly", typeof(bool), typeof(StringPropertyEditor), new UIPropertyMetadata(false, UpdateUIAsOnPropertyChanged));
        public bool StringPropertyReadOnly
        {
            get => (bool)GetValue(StringPropertyReadOnlyProperty);
            set => SetValue(StringPropertyReadOnlyProperty, value);
        }

        /// <summary>
        /// in readonly style, it will show the result only.
        /// </summary>
        public static readonly DependencyProperty StringPropertyExpressionResultProperty = DependencyProperty.Register("StringPropertyExpressionResult", typeof(string), typeof(StringPropertyEditor), new UIPropertyMetadata(string.Empty, UpdateUIAsOnPropertyChanged));
        public string StringPropertyExpressionResult
        {
            get => (string)GetValue(StringPropertyExpressionResultProperty);
            set => SetValue(StringPropertyExpressionResultProperty, value);
        }

        /// <summary>
        /// For readonly edit, always show the resulting property.
        /// </summary>
        private static void UpdateUIAsOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StringPropertyEditor stringPropertyEditor)) return;

            stringPropertyEditor.SetReadOnlyState();
            stringPropertyEditor.SetToolTip();
            stringPropertyEditor.ShowExpressionResult();
        }

        private void SetReadOnlyState()
        {
            // A value that turns multi-line or gains a link makes the box read-only even when
            // StringPropertyReadOnly is false.
            var newStatus = IsValueReadonly(StringPropertyValue) || StringPropertyReadOnly;
            if (InputRichTextBox.IsReadOnly != newStatus)
                InputRichTextBox.IsReadOnly = newStatus;
        }

        private void SetToolTip()
        {
            // The tooltip always shows the raw value, so while the result view is displayed the
            // expression behind it can still be seen on hover.
            if (InputRichTextBox.ToolTip as string != StringPropertyValue)
                InputRichTextBox.ToolTip = StringPropertyValue;
        }

        /// <summary>
        /// True only while the raw value is displayed; SetValueFromRichTextBox writes back only in
        /// that state, so rendered result text is never stored as the value.
        /// </summary>
        private bool m_showRealValue;
        private void ShowExpressionResult()
        {
            // Cleared before the early return, so even an unchanged result still marks the raw
            // view as gone.
            m_showRealValue = false;

            if (m_oldParsedString == StringPropertyExpressionResult)
                return;

            // Line handling runs first, so URL detection works on the single-line text.
            Paragraph paragraph = HandleHyperLink(HandleMultiLines(StringPropertyExpressionResult));
            InputRichTextBox.Document.Blocks.Clear();
            InputRichTextBox.Document.Blocks.Add(paragraph);

            m_oldParsedString = StringPropertyExpressionResult;
        }

        private void ShowValue()
        {
            m_showRealValue = true;
            InputRichTextBox.Document.Blocks.Clear();
            InputRichTextBox.AppendText(StringPropertyValue);
            // Clearing the cache forces the next ShowExpressionResult to rebuild: with a result of
            // "a", leaving "a" here would make the lost-focus call return early and keep the raw
            // text on screen.
            m_oldParsedString = null;
        }

        private static string HandleMultiLines(string inputValue)
        {
            return MultiLinesUtils.ConvertToSingleLine(inputValue);
        }

        private static Paragraph HandleHyperLink(string inputValue)
        {
            return HyperLinkParseUtil.ProcessTextForURLs(inputValue, (s, arg) => { Process.Start(arg.Uri.ToString()); }, true);
        }

        private static bool IsValueReadonly(string inputValue)
        {
            return MultiLinesUtils.IsMultiLine(inputValue) || HyperLinkParseUtil.ContainHyperLink(inputValue);
        }

        private void TopGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StringPropertyReadOnly)
                return;

            // The button shows even for a box that is read-only because of its value, but that box
            // keeps its rendered result, so its links stay clickable.
            ExtendButton.Visibility = Visibility.Visible;
            if (InputRichTextBox.IsReadOnly)
                return;

            ShowValue();
        }

        private void TopGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            SetValueFromRichTextBox();
        }

        /// <summary>
        /// Public so a caller can commit the edit without a focus change; the button is hidden
        /// before any early return.
        /// </summary>
        public void SetValueFromRichTextBox()
        {
            ExtendButton.Visibility = Visibility.Hidden;
            if (InputRichTextBox.IsReadOnly)
                return;

            if (!m_showRealValue)
                return;

            // TextRange.Text ends with the paragraph break, so "abc" reads as "abc\r\n" and Trim
            // gives "abc"; whitespace the user typed at either end is dropped too.
            var newRaw =
                    new TextRange(InputRichTextBox.Document.ContentStart, InputRichTextBox.Document.ContentEnd).Text
                        .Trim();
            if (newRaw != StringPropertyValue)
                StringPropertyValue = newRaw;

            // Assigning a changed value already triggers the property callback; this call covers
            // an unchanged value, which raises no callback.
            ShowExpressionResult();
        }
    }
}
