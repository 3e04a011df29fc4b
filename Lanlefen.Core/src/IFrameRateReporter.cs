namespace Lanlefen
{
    /// <summary>
    /// Implemented by drivers that can report their current frame rate.
    /// </summary>
    public interface IFrameRateReporter
    {
        /// <summary>
        /// Reports the FPS
        /// </summary>
        double GetCurrentFPS();
    }
}
