using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace PdfMergeSplit.Extension
{
    public static class ImageExtension
    {
        /// <summary>
        /// Width in pixels of a page thumbnail in the split page's list.
        /// </summary>
        private const int ThumbnailWidth = 160;

        /// <summary>
        /// A thumbnail of the image for the page list.
        /// </summary>
        public static BitmapImage ToBitmapImage(this Image image)
        {
            return Convert(image, ThumbnailWidth);
        }

        /// <summary>
        /// The image at its full size, for the preview window.
        /// </summary>
        public static BitmapImage ToOriginalBitmapImage(this Image image)
        {
            return Convert(image, 0);
        }

        /// <summary>
        /// Loads the BitmapImage at once, so the caller may dispose the source image; a width of 0
        /// keeps the original size.
        /// </summary>
        private static BitmapImage Convert(Image image, int decodePixelWidth)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.DecodePixelWidth = decodePixelWidth;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
    }
}
