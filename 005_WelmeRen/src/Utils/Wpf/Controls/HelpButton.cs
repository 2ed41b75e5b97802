namespace WelmeRen.Utils.Wpf.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// The actual help button on the plugs.
    /// </summary>
    public class HelpButton : Button
    {
        /// <summary>
        /// Initializes a new instance of the HelpButton class.
        /// </summary>
        public HelpButton()
        {
            this.Content = new Image { Source = HelpImageSource, Margin = new Thickness(0.0, 0.0, 0.0, 0.0)};
        }

        /// <summary>
        /// A click opens the online help page.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            Misc.OnlineHelp.Execute();
        }

        /// <summary>
        /// Get the help image source.
        /// </summary>
        private static ImageSource HelpImageSource
        {
            get
            {
                // The icon is decoded again on every access, and its first 16-pixel-wide frame is
                // taken. First throws if the icon has no frame of that width.
                return BitmapFrame.Create(new Uri(@"pack://application:,,,/WelmeRen.Utils;component/resources/icons/help.ico")).Decoder.Frames.First(f => f.PixelWidth == 16);
            }
        }
    }
}
