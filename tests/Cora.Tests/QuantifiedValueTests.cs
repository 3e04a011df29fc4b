/*
 * Tests the quantified values used for device settings. The tests cover parsing text against a
 * range, two-way synchronisation with a device through SettingsHelper, enum values set by name,
 * and the XML camera preset that stores a display list of these values. Exposure returns a fresh
 * 20 ms exposure limited to 1–100 ms, so no test sees another test's changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Lanlefen;
using Lanlefen.Drivers;
using Xunit;

namespace Cora.Tests
{
    public class QuantifiedValueTests
    {
        private static QuantifiedValueTime Exposure()
        {
            return new QuantifiedValueTime("Exposure Time", Time.FromMilliseconds(20),
                new Range<Time>(Time.FromMilliseconds(1), Time.FromMilliseconds(100)), SynchStrategies.Asynchronous);
        }

        [Fact]
        public void TextWithinTheRangeIsTakenAndOtherTextIsAnError()
        {
            var exposure = Exposure();
            var changes = new List<string>();
            exposure.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            exposure.Value = "40 ms";
            Assert.Equal(40, exposure.QuantifiedValue.ToMilliseconds());
            Assert.Contains("QuantifiedValue", changes);
            Assert.Null(exposure.Error);

            // 2 s is 2000 ms, outside the 1–100 ms range. The text is kept as typed, and the
            // "Value" indexer reports a validation error.
            exposure.Value = "2 s";
            Assert.NotNull(exposure["Value"]);
            Assert.Equal("2 s", exposure.Value);
            exposure.Value = "long";
            Assert.NotNull(exposure.Error);
            // Neither rejected text changed QuantifiedValue, which stays at 40 ms.
            Assert.Equal(40, exposure.QuantifiedValue.ToMilliseconds());
        }

        [Fact]
        public void DeviceReportsReachTheValueButNotTheSetter()
        {
            var gain = new QuantifiedValueType<int>("Gain", 0, new Range<int>(0, 100), SynchStrategies.Asynchronous);
            var sent = new List<int>();
            var unregister = new List<Action>();
            // User changes go to sent, and the actions that undo this wiring are appended to
            // unregister.
            SettingsHelper.RegisterSyncHandler(gain, sent.Add, unregister);

            // A value reported by the device updates QuantifiedValue without being sent back, so
            // sent stays empty.
            gain.SynchFromExtern(30);
            Assert.Equal(30, gain.QuantifiedValue);
            Assert.Empty(sent);

            gain.Value = "50";
            Assert.Equal(new[] { 50 }, sent);
            // A user change stays busy until the device reports the same value through
            // SynchFromExtern.
            Assert.True(gain.IsBusy);
            gain.SynchFromExtern(50);
            Assert.False(gain.IsBusy);

            // Once the unregister actions have run, later changes are no longer sent.
            unregister.ForEach(action => action());
            gain.Value = "60";
            Assert.Equal(new[] { 50 }, sent);
        }

        [Fact]
        public void EnumValueIsSetByName()
        {
            var autoGain = new QuantifiedEnumNames<IDSVideoDriver.OnOff>("Auto Gain", IDSVideoDriver.OnOff.Enabled, SynchStrategies.Asynchronous);
            // Returns true when the name is a member of the enum and false otherwise, as the call
            // with "Sometimes" shows.
            Assert.True(autoGain.BlockingSetFrom("Disabled", -1));
            Assert.Equal(IDSVideoDriver.OnOff.Disabled, autoGain.GetValue());
            Assert.Equal("Disabled", autoGain.SelectedValue);
            Assert.False(autoGain.BlockingSetFrom("Sometimes", -1));
        }

        [Fact]
        public void CameraPresetReadsBackItsDisplayListAndRefusesOtherVersions()
        {
            var preset = new IDSVideoPreset(DriverPreset.PropertiesToDisplayList(new QuantifiedValue[] { Exposure(),
                new QuantifiedValueType<int>("Gain", 7, null, SynchStrategies.Asynchronous) }));
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Presets"));
            preset.Serialize(doc, doc.DocumentElement);

            var read = new IDSVideoPreset();
            read.DeserializeContent((XmlElement)doc.DocumentElement.FirstChild);
            // The read list keeps the written order and each value's text form, e.g. the 20 ms
            // exposure as "20 ms".
            Assert.Equal(new[] { "Exposure Time=20 ms", "Gain=7" }, read.DisplayList.Select(v => v.Title + "=" + v.Value));

            ((XmlElement)doc.DocumentElement.FirstChild).SetAttribute("Version", "2");
            // Only the written version is accepted; with the Version attribute changed to "2",
            // deserialisation throws.
            Assert.Throws<SerializationException>(() => new IDSVideoPreset().DeserializeContent((XmlElement)doc.DocumentElement.FirstChild));
        }
    }
}
