/*
 * Provides the AutoTooltipEnabled attached property, which keeps a TextBlock's tooltip in step
 * with whether its text fits. Enabling it forces single-line layout, computes the tooltip once and
 * recomputes it on each size change. IsTextTrimmed measures the text with the block's own font and
 * compares that width with the width the block actually received.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelmeRen.Core.Wpf.Extensions
{
    internal static class TextBlockExtensions
    {
        public static bool IsTextTrimmed(this TextBlock textBlock)
        {
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

            var dpi = VisualTreeHelper.GetDpi(textBlock);

            FormattedText formattedText = new FormattedText(
                textBlock.Text,
                Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground, dpi.PixelsPerDip);
            // Text measured at 140 units in a block 100 units wide counts as trimmed. Only width
            // is compared, which matches the single-line layout forced below.
            return formattedText.Width > textBlock.ActualWidth;
        }
    }

    /// <summary>
    /// Provides some properties for the TextBlock class
    /// </summary>
    public static class TextBlockUtils
    {
        public static readonly DependencyProperty AutoTooltipEnabledProperty =
            DependencyProperty.RegisterAttached("AutoTooltipEnabled", typeof(bool), typeof(TextBlockUtils),
            new PropertyMetadata(false, OnAutoTooltipPropertyChanged));

        /// <summary>
        /// If true the TextBlock will wrap its Text into a Tooltip when the text cannot be fully displayed
        /// </summary>
        public static bool GetAutoTooltipEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoTooltipEnabledProperty);
        }

        public static void SetAutoTooltipEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoTooltipEnabledProperty, value);
        }

        private static void OnAutoTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;

            if (textBlock == null)
                return;

            if (e.NewValue.Equals(true))
            {
                // NoWrap is set first because wrapped text never overflows horizontally and so
                // would never count as trimmed.
                textBlock.TextWrapping = TextWrapping.NoWrap;
                ComputeAutoTooltip(textBlock);
                textBlock.SizeChanged += TextBlock_SizeChanged;
            }
            else
            {
                // Disabling only stops the updates; the last computed tooltip stays on the
                // TextBlock.
                textBlock.SizeChanged -= TextBlock_SizeChanged;
            }
        }

        private static void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ComputeAutoTooltip(sender as TextBlock);
        }

        /// <summary>
        /// Get the Tooltip of the Parent Control, if there is a tooltip.
        /// </summary>
        private static string GetParentTooltip(TextBlock textBlock)
        {
            // Uses the visual parent, so a TextBlock not yet in the visual tree gets null; a
            // parent tooltip that is not a string is also treated as absent.
            if (VisualTreeHelper.GetParent(textBlock) is FrameworkElement parent)
            {
                return parent.ToolTip as string;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Compute the tooltip of the TextBlock based on the text layout
        /// </summary>
        private static void ComputeAutoTooltip(TextBlock textBlock)
        {
            string tooltip = null;
            string existingTooltip = GetParentTooltip(textBlock);
            if (!string.IsNullOrEmpty(existingTooltip))
            {
                tooltip = existingTooltip;
            }
            // With parent tooltip "Name" and trimmed text "Long value", the result is "Name : Long
            // value". Untrimmed text gives just "Name". With neither, null clears the tooltip.
            if (textBlock.IsTextTrimmed())
            {
                if (!string.IsNullOrEmpty(tooltip))
                {
                    tooltip += " : ";
                }
                tooltip += textBlock.Text;
            }
            ToolTipService.SetToolTip(textBlock, tooltip);
        }
    }
}
