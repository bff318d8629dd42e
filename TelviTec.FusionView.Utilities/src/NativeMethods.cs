using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// The Win32 calls that the parts make: ARP lookups, the process error mode, the universal
    /// (UNC) name of a path on a mapped drive, and the screen's DPI.
    /// </summary>
    public static class NativeMethods
    {
        private const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NOT_CONNECTED = 2250;

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int destIp, int srcIp, byte[] macAddr, ref uint physicalAddrLen);

        [DllImport("kernel32.dll")]
        public static extern uint SetErrorMode(uint mode);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUniversalName(string localPath, int infoLevel, IntPtr buffer, ref int bufferSize);

        /// <summary>
        /// The screen's horizontal DPI: 96 at 100 % scaling.
        /// </summary>
        public static double DPI
        {
            get
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    return g.DpiX;
            }
        }

        /// <summary>
        /// A path on a mapped network drive as a UNC path (x:\dir to \\server\share\dir); a path on
        /// a local drive comes back as it is. Throws Win32Exception when the lookup fails.
        /// </summary>
        public static string GetUniversalName(string localPath)
        {
            int size = 0;
            int result = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, IntPtr.Zero, ref size);
            if (result == ERROR_NOT_CONNECTED)
                return localPath;
            if (result != ERROR_MORE_DATA)
                throw new Win32Exception(result);

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                result = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref size);
                if (result != 0)
                    throw new Win32Exception(result);
                // UNIVERSAL_NAME_INFO holds one pointer to the string that follows it in the buffer.
                return Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
