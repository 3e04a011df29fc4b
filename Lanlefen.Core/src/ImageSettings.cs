/*
 * Holds the pixel width, pixel height, row stride and WPF pixel format of a camera frame as values
 * set once by the constructor.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lanlefen
{
    /// <summary>
    /// Geometry and pixel format of a camera's frames.
    /// </summary>
    public class ImageSettings
    {
        /// <summary>
        /// The values are stored as given, with no check against each other.
        /// </summary>
        public ImageSettings(int pixelWidth, int pixelHeight, int stride, double dpiX, double dpiY, PixelFormat format, BitmapPalette palette, bool isColor)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Stride = stride;
            Format = format;
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public int Stride { get; private set; }
        public PixelFormat Format { get; private set; }
    }
}
