using System.Globalization;
using System.Xml;

namespace Lanlefen
{
    /// <summary>
    /// Stores a camera as a "Camera" element with its serial number and id; no element means no
    /// camera.
    /// </summary>
    public static class CameraInfoSerializer
    {
        private const string CameraNode = "Camera";

        public static void WriteToXml(XmlDocument doc, XmlElement parent, CameraInfo info)
        {
            if (info == null)
                return;
            var element = doc.CreateElement(CameraNode);
            element.SetAttribute("SerialNumber", info.SerialNumber);
            element.SetAttribute("CameraId", info.CameraId.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(element);
        }

        /// <summary>
        /// The camera stored below parent, not present until it is found again; null when none is.
        /// </summary>
        public static CameraInfo ReadFrom(XmlElement parent)
        {
            var element = parent[CameraNode];
            if (element == null)
                return null;
            return new CameraInfo(element.GetAttribute("SerialNumber"), int.Parse(element.GetAttribute("CameraId"), CultureInfo.InvariantCulture), false);
        }
    }
}
