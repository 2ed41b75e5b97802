using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Turns GDI+ images and icons into WPF image sources and brushes, and greys them.
    /// </summary>
    public static class BitmapUtil
    {
        public static BitmapSource Bitmap2BitmapSource(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                source.Freeze();
                return source;
            }
        }

        /// <summary>
        /// Greys the image in place: each colour channel becomes weight * (R + G + B); alpha is kept.
        /// </summary>
        public static void ApplyGrayscale(System.Drawing.Image image, float weight)
        {
            var matrix = new ColorMatrix(new[]
            {
                new[] { weight, weight, weight, 0f, 0f },
                new[] { weight, weight, weight, 0f, 0f },
                new[] { weight, weight, weight, 0f, 0f },
                new[] { 0f, 0f, 0f, 1f, 0f },
                new[] { 0f, 0f, 0f, 0f, 1f },
            });
            using (var copy = new Bitmap(image))
            using (var graphics = Graphics.FromImage(image))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                graphics.Clear(System.Drawing.Color.Transparent);
                graphics.DrawImage(copy, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        /// <summary>
        /// The icon as an image source, greyed when not enabled.
        /// </summary>
        public static ImageSource GetAutoGrayBitmapSource(Icon icon, bool enabled)
        {
            using (Bitmap bitmap = icon.ToBitmap())
            {
                if (!enabled)
                {
                    ApplyGrayscale(bitmap, 1f / 3f);
                }
                return Bitmap2BitmapSource(bitmap);
            }
        }

        /// <summary>
        /// A brush of the icon, whose alpha masks a control to the icon's shape.
        /// </summary>
        public static ImageBrush GetImageOpacityMask(Icon icon)
        {
            using (Bitmap bitmap = icon.ToBitmap())
            {
                return new ImageBrush(Bitmap2BitmapSource(bitmap));
            }
        }
    }
}
