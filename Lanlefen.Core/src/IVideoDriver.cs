using System;
using System.Windows;

namespace Lanlefen
{
    public enum ImageFormat
    {
        Bgr24,
        Bgr32,
        Bgra32,
        Rgb24,
        Gray16,
    }

    /// <summary>
    /// ptr points to the frame's pixel data. Its layout follows the ImageFormat and resolution
    /// reported by GetImageSettings.
    /// </summary>
    public delegate void OnFrameDelegate(IntPtr ptr);

    public interface IVideoDriver : IConnectableDriver
    {
        /// <summary>
        /// Pixel scale on each axis separately, so non-square pixels are allowed.
        /// </summary>
        double UmPerXPixel { get; } 
        double UmPerYPixel { get; } 

        ICameraSettings LoadConfiguration();

        /// <summary>
        /// Utility function to programmatically discover image properties, such as resolution.
        /// </summary>
        ImageSettings GetImageSettings();

        /// <summary>
        /// Fetch a new image, and call the appropriate callback once it comes by.
        /// </summary>
        void FetchNewImage(OnFrameDelegate OnFrame);

        /// <summary>
        /// Tells apart several cameras of the same driver kind.
        /// </summary>
        string Id { get; }
    }
}
