using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// Turns the bitmaps that parts keep in their resources into what mail and WPF take: a PNG
    /// stream, or an image source read from one.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// The bitmap as PNG, positioned at its start.
        /// </summary>
        public static MemoryStream GetStreamFromBitmap(Bitmap bitmap)
        {
            var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Decodes the bitmap's PNG form at once (OnLoad), so the stream is not kept, and freezes
        /// the result so any thread may use it.
        /// </summary>
        public static ImageSource GetImageSourceFromBitmap_Streaming(Bitmap bitmap)
        {
            using (MemoryStream stream = GetStreamFromBitmap(bitmap))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
