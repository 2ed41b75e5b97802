using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// A check box that shows an image as its content (the summary page pairs one with each
    /// editor).
    /// </summary>
    public class ImageCheckBox : CheckBox
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(ImageSource), typeof(ImageCheckBox),
            new PropertyMetadata(null, (d, e) => ((ImageCheckBox)d).Content = new Image { Source = (ImageSource)e.NewValue }));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
