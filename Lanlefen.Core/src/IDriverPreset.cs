using System.Collections.Generic;
using System.Xml;

namespace Lanlefen
{
    /// <summary>
    /// Will save a preset of some assorted drivers at once. The preset will be asked to load / save itself from a given xml XmlNode.
    /// It should not include technically vital settings, but only user presets (quantified values will define whether a setting is
    /// saved or not). 
    /// </summary>
    public interface IDriverPreset
    {
        /// <summary>
        /// The values shown to the user for this preset.
        /// </summary>
        IList<QuantifiedDisplayValue> DisplayList { get; }

        /// <summary>
        /// Unique serialization version.
        /// </summary>
        int SerializationVersion { get; set; }

        /// <summary>
        /// Deserialize the preset from an XMLElement.
        /// </summary>
        void DeserializeContent(XmlElement thisNode);

        /// <summary>
        /// Serializes the preset to an element.
        /// </summary>
        void Serialize(XmlDocument doc, XmlElement parentNode);
    }
}
