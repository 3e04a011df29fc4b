/*
 * Lists the cameras reported by the uEye native library and wraps the free ones in IDSVideoDriver
 * instances. GetCameraList does the native work: it asks for the camera count, sizes a byte buffer
 * from it, lets the library fill the buffer, then decodes each fixed-size record. DetectDevices
 * and GetDriver call it afresh on every use and skip cameras marked InUse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlefen.Exceptions;

namespace Lanlefen.Drivers
{
    public class IDSCameraEnumerator : IDeviceEnumerator<IVideoDriver>
    {

        /// <summary>
        /// Returns an empty list when no cameras are connected, and native errors surface as a
        /// DeviceException from GetCameraList.
        /// </summary>
        public IList<IVideoDriver> DetectDevices()
        {
            return GetCameraList()
                .Where(info => !info.InUse)
                .Select(info => (IVideoDriver)new IDSVideoDriver(info))
                .ToList();

        }

        public IVideoDriver GetDriver(IDSCameraInformation camInfo)
        {
            // The match is checked against a fresh list, so a camera that has become in use since
            // camInfo was obtained counts as no match.
            int matches = GetCameraList().Where(info => !info.InUse && info.Equals(camInfo)).Count();

            if (matches == 0)
            {
                return null;
            } else if (matches > 1)
            {
                throw new DeviceException("Detected multiple matching cameras");
            }
            else
            {
                // The driver is built from the caller's camInfo, not from the listed entry it
                // matched.
                return new IDSVideoDriver(camInfo);
            }


        }

        public IList<IDSCameraInformation> GetCameraList()
        {
            int numCameras = 0;
            int s32Status = uEye.is_GetNumberOfCameras(ref numCameras);

            if (s32Status != 0)
            {
                throw new DeviceException(string.Format("Error in IDS driver (Status: {0})", s32Status));
            }
            if(numCameras == 0)
            {
                return new IDSCameraInformation[0];
            }

            List<IDSCameraInformation> cameraList = new List<IDSCameraInformation>(numCameras);

            // specify camera list size
            Byte[] buffer = new byte[4 + numCameras * uEye.SizeOfCameraInfo];
            // The count goes in the first four bytes, and the records follow from offset 4.
            BitConverter.GetBytes(numCameras).CopyTo(buffer, 0);

            //retrieve camera info
            s32Status = uEye.is_GetCameraList(buffer);

            if (s32Status != 0)
            {
                throw new DeviceException(string.Format("Error in IDS driver (Status: {0})", s32Status));
            }

           
            // Clamping to numCameras keeps the loop inside the buffer allocated for numCameras
            // records.
            int numListed = BitConverter.ToInt32(buffer, 0);
            if (numCameras < numListed)
            {
                numListed = numCameras;
            }

            for (int i = 0; i < numListed; i++)
            {
                // Get camera info
                int offset = i * uEye.SizeOfCameraInfo;
                IDSCameraInformation info = new IDSCameraInformation();

                // For example, with two cameras the second record's CameraID is read at 4 +
                // SizeOfCameraInfo.
                info.CameraID = BitConverter.ToInt32(buffer, 4 + offset);
                info.DeviceID = BitConverter.ToInt32(buffer, 8 + offset);
                info.SensorID = BitConverter.ToInt32(buffer, 12 + offset);
                info.InUse = Convert.ToBoolean(BitConverter.ToInt32(buffer, 16 + offset));
                info.SerialNumber = System.Text.Encoding.ASCII.GetString(buffer, 20 + offset, 16).TrimEnd('\0');
                info.Status = BitConverter.ToInt32(buffer, 52 + offset);
                info.Model = System.Text.Encoding.ASCII.GetString(buffer, 64 + offset, 32).TrimEnd('\0');

                cameraList.Add(info);
            }

            return cameraList;
        }
    }
}
