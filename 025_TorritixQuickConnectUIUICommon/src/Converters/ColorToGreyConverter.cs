/*
 * Turns a 32-bit BGRA bitmap into a grey copy for a binding by replacing each pixel's blue, green
 * and red with their average while keeping alpha; any other value or pixel format is passed
 * through unchanged.
 */
namespace Torritix.QuickConnect.UI.UICommon.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class ColorToGreyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapSource bsource = value as BitmapSource;
            if (bsource != null && bsource.Format == PixelFormats.Bgra32)
            {
                int bsourceHeight = bsource.PixelHeight;
                int bsourceWidth = bsource.PixelWidth;
                // Bytes per row: a 10-pixel-wide Bgra32 image has 32 bits per pixel, so the stride
                // is 10 * 32 / 8 = 40 bytes.
                int stride = bsourceWidth * bsource.Format.BitsPerPixel / 8;
                byte[] bitmap = new byte[bsourceHeight * bsourceWidth * bsource.Format.BitsPerPixel / 8];
                bsource.CopyPixels(bitmap, stride, 0);
                // i steps over each alpha byte, so i-3, i-2 and i-1 are blue, green and red; a
                // pixel of 30, 60, 90 becomes 60, 60, 60 with its alpha left as it was.
                for (int i = 3; i < bitmap.Length; i += 4)
                {
                    byte r = (byte)((bitmap[i - 3] + bitmap[i - 2] + bitmap[i - 1]) / 3);
                    bitmap[i - 3] = r;
                    bitmap[i - 2] = r;
                    bitmap[i - 1] = r;
                }

                return BitmapSource.Create(bsourceWidth, bsourceHeight, bsource.DpiX, bsource.DpiY, PixelFormats.Bgra32, null, bitmap, stride);
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }        
    }
    
}
