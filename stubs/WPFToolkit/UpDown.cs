// Stand-in for the numeric up-down controls of WPFToolkit.Extended (not served here), as the
// characteristics views use them: a text box holding a number that the arrow keys and the mouse
// wheel step by Increment, kept within Minimum and Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// This stub derives from TextBox and has no spinner buttons, unlike the toolkit control, so
    /// stepping comes only from the arrow keys and the mouse wheel.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).ShowValue()));

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Minimum, Maximum and Increment are plain properties in this stub, so unlike the
        /// toolkit's dependency properties they can't be binding targets.
        /// </summary>
        public T? Minimum { get; set; }

        public T? Maximum { get; set; }

        public T Increment { get; set; }

        protected abstract T Add(T value, T step, int sign);

        protected abstract bool TryParse(string text, out T value);

        private void ShowValue()
        {
            string text = Value.HasValue ? Convert.ToString(Value.Value, CultureInfo.CurrentCulture) : string.Empty;
            if (Text != text)
                Text = text;
        }

        private T? Clamp(T value)
        {
            if (Minimum.HasValue && value.CompareTo(Minimum.Value) < 0) return Minimum;
            if (Maximum.HasValue && value.CompareTo(Maximum.Value) > 0) return Maximum;
            return value;
        }

        private void Step(int sign)
        {
            Value = Clamp(Add(Value ?? default(T), Increment, sign));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                Step(e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            T parsed;
            if (string.IsNullOrEmpty(Text))
                Value = null;
            else if (TryParse(Text, out parsed))
                Value = Clamp(parsed);
            ShowValue();
            base.OnLostKeyboardFocus(e);
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown()
        {
            Increment = 1d;
        }

        protected override double Add(double value, double step, int sign)
        {
            return value + sign * step;
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown()
        {
            Increment = 1;
        }

        protected override int Add(int value, int step, int sign)
        {
            return value + sign * step;
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }
}
