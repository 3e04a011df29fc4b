/*
 * Declares camera driver settings that can be registered with a video driver.
 */
namespace Lanlefen
{
    public interface ICameraSettings : IDriverSettings
    {
        void Register(IVideoDriver driver);
    }
}
