using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace Lanlefen
{
    public enum DriverSettingsType
    {
        /// <summary>
        /// These settings are vital for the calibration of the driver, affecting for example
        /// pixel/um ratios, focus ranges, z stiffness, serial numbers, etc. None of these parameters
        /// are presets.
        /// </summary>
        Global,
        /// <summary>
        /// User settings are the ones that may take part in presets, unlike Global ones.
        /// </summary>
        User
    }

    public interface IDriverSettings : IXmlSerializable
    {
        /// <summary>
        /// All settings of the driver as quantified values.
        /// </summary>
        IEnumerable<QuantifiedValue> List { get; }

        /// <summary>
        /// Serializes the driver settings.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="type">Type of setting you which to serialize. Global settings will be serialized to 
        /// an independent file.</param>
        void WriteXml(XmlWriter writer, DriverSettingsType type);

        /// <summary>
        /// Signals that global (calibration) settings changed and so need saving to their separate
        /// file.
        /// </summary>
        bool GlobalConfigChanged { get; }
    }
}
