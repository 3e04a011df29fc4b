/*
 * Stores a preset's display values for the video driver and lets its XML deserialization continue
 * only for version 1 data, which is then read by the base class.
 */
using System.Collections.Generic;
using System.Xml;

namespace Lanlefen.Drivers
{
    internal class IDSVideoPreset : DriverPreset
    {
        private const int CURRENT_VERSION = 1;

        private readonly IList<QuantifiedDisplayValue> displayList;
        public override int SerializationVersion { get; set; }
        public override IList<QuantifiedDisplayValue> DisplayList
        {
            get
            {
                return displayList;
            }
        }

        /// <summary>
        /// This constructor leaves SerializationVersion at 0, so its value depends on what
        /// deserialization sets.
        /// </summary>
        public IDSVideoPreset()
        {
            displayList = new List<QuantifiedDisplayValue>();
        }

        internal IDSVideoPreset(IList<QuantifiedDisplayValue> settingValues)
        {
            // The caller's list is kept by reference, so later changes to it show through
            // DisplayList.
            displayList = settingValues;
            SerializationVersion = CURRENT_VERSION;
        }

        protected override void DeserializeSettings(XmlElement thisNode, int version)
        {
            // Any other version throws before the base class reads any settings.
            if (CURRENT_VERSION != version)
            {
                throw new System.Runtime.Serialization.SerializationException(string.Format("Preset version {0} is not supported by '{1}'", version, "IDSVideoPreset"));
            }
            base.DeserializeSettings(thisNode, version);
        }
    }
}
