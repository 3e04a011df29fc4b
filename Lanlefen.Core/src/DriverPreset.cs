/*
 * Writes a driver preset to XML as a version number plus the title and value texts of its display
 * list, and reads it back by clearing the list and refilling it from the Setting elements.
 * Subclasses supply the list and the version. An override of DeserializeSettings receives the
 * stored version before SerializationVersion is updated, so it can read older layouts.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Lanlefen
{
    /// <summary>
    /// A preset stored as its version and its display list: a "Preset" element with a Version
    /// attribute and one "Setting" child (Title, Value) per displayed value.
    /// </summary>
    public abstract class DriverPreset : IDriverPreset
    {
        private const string PRESET_ELEMENT = "Preset";
        private const string SETTING_ELEMENT = "Setting";

        public abstract IList<QuantifiedDisplayValue> DisplayList { get; }

        public abstract int SerializationVersion { get; set; }

        /// <summary>
        /// Keeps each property's title and value text, in the order given.
        /// </summary>
        public static IList<QuantifiedDisplayValue> PropertiesToDisplayList(IEnumerable<QuantifiedValue> properties)
        {
            return properties.Select(p => new QuantifiedDisplayValue(p.Title, p.Value)).ToList();
        }

        public void Serialize(XmlDocument doc, XmlElement parentNode)
        {
            var presetNode = doc.CreateElement(PRESET_ELEMENT);
            presetNode.SetAttribute("Version", SerializationVersion.ToString(CultureInfo.InvariantCulture));
            foreach (var value in DisplayList)
            {
                var settingNode = doc.CreateElement(SETTING_ELEMENT);
                settingNode.SetAttribute("Title", value.Title);
                settingNode.SetAttribute("Value", value.Value);
                presetNode.AppendChild(settingNode);
            }
            parentNode.AppendChild(presetNode);
        }

        public void DeserializeContent(XmlElement thisNode)
        {
            // A missing Version attribute reads as an empty string, so int.Parse throws
            // FormatException before the list is touched.
            int version = int.Parse(thisNode.GetAttribute("Version"), CultureInfo.InvariantCulture);
            DeserializeSettings(thisNode, version);
            // Set last, so an exception from DeserializeSettings leaves the previous version in
            // place.
            SerializationVersion = version;
        }

        protected virtual void DeserializeSettings(XmlElement thisNode, int version)
        {
            // The list must be modifiable; after Clear it holds only what the element stores.
            DisplayList.Clear();
            // GetElementsByTagName finds Setting elements at any depth below thisNode, in document
            // order.
            foreach (XmlElement settingNode in thisNode.GetElementsByTagName(SETTING_ELEMENT))
            {
                DisplayList.Add(new QuantifiedDisplayValue(settingNode.GetAttribute("Title"), settingNode.GetAttribute("Value")));
            }
        }
    }
}
