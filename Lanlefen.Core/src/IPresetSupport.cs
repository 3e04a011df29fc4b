/*
 * Declares settings that test whether a preset can be applied, apply it asynchronously, and create
 * presets.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Lanlefen
{
    public interface IPresetSupport : IDriverSettings, IXmlSerializable
    {
        bool CanApply(IDriverPreset preset);
        Task BeginApply(IDriverPreset preset);
        IDriverPreset CreatePreset();
    }
}
