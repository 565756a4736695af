/*
 * Declares native entry points in lc1.dll for opening, closing, password setting, block reading
 * and hardware-info queries, all keyed by an integer handle that Open fills through its ref
 * argument. An instance holds a fixed path string and a list of integer codes, and LicenseExists
 * tests for a file under the application directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Geometry
{
    internal sealed class HardwareLicense
    {
        [DllImport("lc1.dll", EntryPoint = "LC_open")]
        private static extern int Open(int vendorId, int index, ref int handle);
        [DllImport("lc1.dll", EntryPoint = "LC_close")]
        private static extern int Close(int handle);
        [DllImport("lc1.dll", EntryPoint = "LC_passwd")]
        private static extern int SetPassword(int handle, int type, byte[] password);
        [DllImport("lc1.dll", EntryPoint = "LC_read")]
        private static extern int Read(int handle, int block, byte[] buffer);
        [DllImport("lc1.dll", EntryPoint = "LC_get_hardware_info")]
        private static extern int GetHardwareInfo(int handle, ref HardwareLicense.HardwareInfo info);
        /// <summary>
        /// Sequential layout keeps the fields in declaration order for the native call, and Serial
        /// is marshaled inline as exactly 8 bytes.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct HardwareInfo
        {
            public int Kind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Serial;
            public int Major;
            public int Minor;
            [System.Security.SecuritySafeCritical]
            static HardwareInfo()
            {
                StringDecoder.Initialize();
            }
        }
        public bool LicenseExists()
        {
            // Builds the path from the application directory and a decoded name, then only checks
            // whether that file exists without reading it.
            return File.Exists(SyntaxColorizer.ConcatStrings(AppInfo.GetAppDirectory(), StringDecoder.DecodeString3(1540053187), 480, 504));
        }
        private static uint deviceHandle;
        private string licensePath;
        private List<int> hardwareCodes;
        public string LicensePath()
        {
            return this.licensePath;
        }
        public HardwareLicense()
        {
            // licensePath is fixed here, and LicensePath returns it unchanged.
            this.licensePath = StringDecoder.DecodeString4(1467998781);
            this.hardwareCodes = new List<int>();
        }
        /// <summary>
        /// Returns the list the constructor created, not a copy, so changes a caller makes show up
        /// in this instance.
        /// </summary>
        public List<int> GetHardwareCodes()
        {
            return this.hardwareCodes;
        }
        [System.Security.SecuritySafeCritical]
        static HardwareLicense()
        {
            StringDecoder.Initialize();
        }
    }
}
