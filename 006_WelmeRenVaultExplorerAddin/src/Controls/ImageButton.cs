namespace WelmeRen.VaultExplorer.Addin.Controls {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A button that displays an image.
    ///
    /// Note that this control will be pixelated if use with bitmap images whose pixel size is not integer multiples of display size
    /// </summary>
    public class ImageButton : System.Windows.Controls.Button {
        /// <summary>
        /// Registered without metadata, so an unset Source reads null and an unset ImageWidth or
        /// ImageHeight reads 0.0. The registered names must match the wrapper property names.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(System.Windows.Media.ImageSource), typeof(ImageButton));
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageButton));
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageButton));


        static ImageButton() {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public ImageButton() {
            // remove default focus visualstyle
            this.FocusVisualStyle = null;
        }
        /// <summary>
        /// XAML and bindings set the dependency property directly and bypass these wrappers. Any
        /// logic added here would therefore not always run.
        /// </summary>
        public System.Windows.Media.ImageSource Source {
            get { return GetValue(SourceProperty) as System.Windows.Media.ImageSource; }
            set { SetValue(SourceProperty, value); }
        }

        public double ImageWidth {
            // The cast cannot fail, because the property is registered as double and defaults to
            // 0.0.
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
    }
}
