/*
 * Declares P/Invoke bindings to the native uEye library in ueye_api_64.dll, together with managed
 * structs whose sequential field layout mirrors the native structs those calls fill. The calls
 * take an int camera handle, which is_InitCamera writes back through its ref parameter. Most calls
 * return an int status. Several native entry points have more than one managed signature, so the
 * same function can be called with different parameter marshaling. IsDllInstalled lets callers
 * check that the library loads before any import is invoked.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lanlefen.Drivers
{
    internal static class uEye
    {
        /// <summary>
        /// The int results of the imported calls can be compared against these status values.
        /// </summary>
        public const int IS_SUCCESS = 0;
        public const int IS_NO_SUCCESS = -1;
        /// <summary>
        /// Every DllImport below and the LoadLibrary probe use this one name, so the probe checks
        /// the same file the imports will bind to.
        /// </summary>
        public const string dllName = "ueye_api_64.dll";

        /// <summary>
        /// Sensor description filled through is_GetSensorInfo. Each ByValTStr string is marshaled
        /// as an inline fixed-size character buffer of SizeConst characters. Each bool is marshaled
        /// by default as a 4-byte Win32 BOOL.
        /// </summary>
        internal struct SENSORINFO
        {
            internal  ushort SensorID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
            internal  string strSensorName;
            internal  ushort nColorMode;
            internal  int nMaxWidth;
            internal  int nMaxHeight;
            internal  bool bMasterGain; 
            internal  bool bRGain;      
            internal  bool bGGain;      
            internal  bool bBGain;      
            internal  bool bGlobShutter;
            internal  ushort wPixelSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)]
            internal  string reserved;

            /// <summary>
            /// Writes one line per field. SensorID and reserved are left out.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Sensor Name: " + this.strSensorName);
                sb.AppendLine("Color Mode: " + nColorMode);
                sb.AppendLine("Max Width: " + nMaxWidth);
                sb.AppendLine("Max Height: " + nMaxHeight);
                sb.AppendLine("Master Gain: " + bMasterGain);
                sb.AppendLine("R Gain: " + bRGain);
                sb.AppendLine("G Gain: " + bGGain);
                sb.AppendLine("B Gain: " + bBGain);
                sb.AppendLine("Global Shutter: " + bGlobShutter);
                sb.AppendLine("Pixel Size: " + wPixelSize);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Camera description filled through is_GetCameraInfo. Its text fields are inline buffers
        /// of 12, 20, 10, 12 and 8 characters around two single bytes.
        /// </summary>
        internal struct CAMINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=12)]
            internal string SerNo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=20)]
            internal string id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=10)]
            internal string Version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=12)]
            internal string Date;
            internal byte Select;
            internal byte Type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
            internal string Reserverd;

            /// <summary>
            /// The Select byte is printed under the label "CameraID". Reserverd is not printed.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Serial Number: " + this.SerNo);
                sb.AppendLine("ID: " + this.id);
                sb.AppendLine("Version: " + this.Version);
                sb.AppendLine("Date: " + this.Date);
                sb.AppendLine("CameraID: " + this.Select);
                sb.AppendLine("Type: " + this.Type);
                return sb.ToString();
            }
        }

        /// <summary>
        /// This struct is embedded by value inside UEYE_AUTO_INFO, so its four ints sit inline in
        /// that layout.
        /// </summary>
        internal struct AUTO_BRIGHT_STATUS {
            internal int curValue;
            internal int curError;
            internal int curController;
            internal int curCtrlStatus;
        }

        internal struct AUTO_WB_CHANNEL_STATUS
        {
            internal int curValue;
            internal int curError;
            internal int curCtrlStatus;
        }

        /// <summary>
        /// Holds one controller value followed by three per-channel status blocks stored inline,
        /// each three ints wide.
        /// </summary>
        internal struct AUTO_WB_STATUS
        {
            internal int curController;
            internal AUTO_WB_CHANNEL_STATUS RedChannel;
            internal AUTO_WB_CHANNEL_STATUS GreenChannel;
            internal AUTO_WB_CHANNEL_STATUS BlueChannel;
        }

        internal struct UEYE_AUTO_INFO
        {
            internal int AutoAbility;
            internal AUTO_BRIGHT_STATUS sBrightCtrlStatus;
            internal AUTO_WB_STATUS sWBCtrlStatus;
            internal string reserved;          
        }

        /// <summary>
        /// This struct is passed to no import shown here. Its marshaled size is the only thing
        /// read, through SizeOfCameraInfo.
        /// </summary>
        private struct UEYE_CAMERA_INFO
        {
            internal int dwCameraID;
            internal int dwDeviceID;
            internal int dwSensorID;
            internal int dwInUse;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            internal string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            internal string ModelName;
            internal int dwStatus;
            /// <summary>
            /// ByValArray makes these reserved ints inline: 2 here and 5 in dwReserved2, not
            /// pointers to arrays.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.I4)]
            internal int[] dwReserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            internal string FullModelName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.I4)]
            internal int[] dwReserved2;
        }

        /// <summary>
        /// Holds only the entry count and one pointer-sized slot. The byte[] overload of
        /// is_GetCameraList allows a larger raw buffer to be passed instead.
        /// </summary>
        internal struct UEYE_CAMERA_LIST
        {
            internal Int64 dwCount;
            IntPtr unused;
        }

        internal struct UEYE_CAPTURE_STATUS_INFO
        {
            internal int dwCapStatusCnt_Total;
            /// <summary>
            /// Marshaled as 60 one-byte elements, so each char occupies one byte in native memory.
            /// The 256 ints that follow are counters stored inline.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60, ArraySubType = UnmanagedType.U1)]
            internal char[] reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I4)]
            internal int[] adwCapStatusCnt_Detail;
        }

        [DllImport("kernel32")]
        private static extern System.IntPtr LoadLibrary(string lpFileName);
        /// <summary>
        /// Each read calls LoadLibrary again. A nonzero handle means the DLL was found and loaded.
        /// The handle is never freed here, so the library stays loaded.
        /// </summary>
        internal static bool IsDllInstalled { get { return IntPtr.Zero != LoadLibrary(dllName); } }
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetSensorInfo(int hCam, ref SENSORINFO pSensorInfo);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetNumberOfCameras(ref int count);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetCameraList(ref UEYE_CAMERA_LIST pucl);
        /// <summary>
        /// Same native function as the overload above. A byte array is passed as a raw buffer that
        /// the native side reads and writes.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetCameraList(byte[] list);
        /// <summary>
        /// Computed once when the class's static fields initialize, from the marshaled layout. With
        /// Ansi strings the total is 112 bytes: 4 ints (16), two 16-character strings (32),
        /// dwStatus (4), 2 reserved ints (8), a 32-character string (32) and 5 reserved ints (20).
        /// </summary>
        internal static int SizeOfCameraInfo = Marshal.SizeOf(typeof(UEYE_CAMERA_INFO));
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetCameraInfo(int hCam, ref CAMINFO pInfo);
        /// <summary>
        /// phCam is passed by ref, so the value it holds goes in to the native call and the new
        /// camera handle comes back in the same variable.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_InitCamera(ref int phCam, IntPtr hwnd);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_ClearSequence(int hCam);
        /// <summary>
        /// Returns a buffer pointer and an id through out parameters. is_AddToSequence,
        /// is_SetImageMem and the sequence lock calls take buffers as pointers.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_AllocImageMem(int hCam, int width, int height, int bits, out IntPtr ppcImg, out int pid);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_AddToSequence(int hCam, IntPtr pMem, int nId);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetExternalTrigger(int hCam, int nTriggerMode);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetDisplayMode(int hCam, int mode);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_LockSeqBuf(int hCam, int nNum, IntPtr pcMem);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_UnlockSeqBuf(int hCam, int nNum, IntPtr pcMem);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_FreezeVideo(int hCam, int wait);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetColorMode(int hCam, int ColorMode);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetImageMem(int hCam, IntPtr pcImg, int id);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetAutoParameter(int hCam, int param, ref double pval1, ref double pval2);
        /// <summary>
        /// All three is_PixelClock signatures bind the same native entry point. The ref form sends
        /// a value and receives one back, the out form only receives, and the array form passes a
        /// buffer whose byte size the caller must give. The default size of 4 is the size of one
        /// uint.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint="is_PixelClock")]
        internal extern static int is_PixelClockSet(int hCam, uint nCommand, ref uint pParam, uint nSizeOfParam = 4);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint="is_PixelClock")]
        internal extern static int is_PixelClock(int hCam, uint nCommand, out uint pParam, uint nSizeOfParam = 4);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint="is_PixelClock")]
        internal extern static int is_PixelClock(int hCam, uint nCommand, uint[] pParam, uint nSizeOfParam);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetHardwareGain(int hCam, int nMaster, int nRed, int nGreen, int nBlue);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_ResetToDefault(Int32 hCam);
        /// <summary>
        /// Two overloads of one entry point. The caller must pass a cbSizeOfParam that matches the
        /// type used: 8 bytes for double, 4 for int.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_Exposure(int hCam, int nCommand, ref double pParam, int cbSizeOfParam);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_Exposure(int hCam, int nCommand, ref int pParam, int cbSizeOfParam);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetRopEffect(int hCam, int effect, int param, int reserved);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_ExitCamera(int hCam);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetGainBoost(int hCam, int mode);
        /// <summary>
        /// The three bounds come back through ref doubles. Their incoming values are sent to the
        /// native call as well.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetFrameTimeRange(int hCam, ref double min, ref double max, ref double intervall);
        /// <summary>
        /// The requested rate goes in as FPS, and the rate the native side reports comes back in
        /// newFPS.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_SetFrameRate(int hCam, double FPS, out double newFPS);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_Gamma(int hCam, uint nCommand, ref int nGamma, int cbSizeOfParam);
        /// <summary>
        /// The error text comes back as a raw native pointer, not a managed string. CharSet does
        /// not convert it, so it has to be read from the pointer.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int is_GetError(int hCam, ref int pErr, ref IntPtr ppcErr);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_GetFramesPerSecond(int hCam, out double dblFPS);
        /// <summary>
        /// Unlike the other calls, this one returns an unsigned 32-bit value, not an int status.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static UInt32 is_CameraStatus(int hCam, int nInfo, UInt32 ulValue);
        /// <summary>
        /// The struct is passed by ref, and its size is supplied by the caller in nSizeOfParam.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        internal extern static int is_CaptureStatus(int hCam, uint nCommand, ref UEYE_CAPTURE_STATUS_INFO pParam, UInt32 nSizeOfParam);
        /// <summary>
        /// Two overloads of one entry point, one receiving a double and one a uint. The caller must
        /// pass a cbSizeOfParam of 8 or 4 to match.
        /// </summary>
        [DllImport(dllName, CallingConvention=CallingConvention.Cdecl)]
        internal extern static int is_DeviceFeature(int hCam, uint nCommand, out double pParam, uint cbSizeOfParam);
        [DllImport(dllName, CallingConvention=CallingConvention.Cdecl)]
        internal extern static int is_DeviceFeature(int hCam, uint nCommand, out uint pParam, uint cbSizeOfParam);
    }
}
