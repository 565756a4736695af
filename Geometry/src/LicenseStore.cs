/*
 * Packs a licence identifier, owner, two dates and 256 boolean flags into a 2048-byte buffer of
 * random filler, then Base64-encodes the buffer, DES-encrypts that text and Base64-encodes the
 * result. Reading reverses these steps and restores the fields. Both directions switch the thread
 * culture to "en" so the short dates written by one side parse on the other. The flag block's
 * position is derived from the identifier and stored in the buffer, so reading needs only the key
 * blocks. A second class holds a licence file path and result codes for a dongle whose native
 * entry points are declared here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Geometry
{
    /// <summary>
    /// license data store
    /// 
    /// </summary>
    public class LicenseStore
    {
        /// <summary>
        /// private fields
        /// 
        /// </summary>
        private string identifier;
        private string owner;
        private DateTime lastDate;
        private DateTime createdDate;
        /// <summary>
        /// Filled together with flags when a licence is read; GetNegativeFlags returns this same
        /// array, so callers see later reads through it.
        /// </summary>
        private bool[] negativeFlags;
        /// <summary>
        /// Only these flags decide which of the 256 stored integers are written negative; flag i
        /// maps to value slot i.
        /// </summary>
        private bool[] flags;

        /// <summary>
        /// get negative flags
        /// 
        /// </summary>
        public bool[] GetNegativeFlags()
        {
            return negativeFlags;
        }

        /// <summary>
        /// get license owner
        /// 
        /// </summary>
        public string GetLicenseOwner()
        {
            return this.owner;
        }

        /// <summary>
        /// class constructor
        /// 
        /// </summary>
        public LicenseStore(string identifier, string owner)
        {
            this.identifier = identifier;
            this.owner = owner;
            this.owner = owner;
            // Both arrays have exactly 256 entries, matching the 256 four-byte values that the
            // serializer writes and the reader walks.
            negativeFlags = new bool[256];
            flags = new bool[256];
            // createdDate keeps its default until Serialize or a successful read sets it.
            lastDate = DateTime.Now;
        }
        
        /// <summary>
        /// generate license key
        /// 
        /// </summary>
        public string Serialize()
        {
            // Side effect: createdDate and lastDate are both reset to the current time before they
            // are written.
            return this.BuildLicenseData();
        }

        /// <summary>
        /// check license key
        /// 
        /// </summary>
        public void Deserialize(string data)
        {
            // Errors during decoding are caught and logged inside rather than thrown, and fields
            // set before the error keep their new values.
            this.ReadLicenseData(data);
        }

        private string BuildLicenseData()
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            string _Result = "";
            // The fixed "en" culture makes ToShortDateString below produce the format that
            // ReadLicenseData parses under the same culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en", false);
            Random random = new Random(Environment.TickCount);
            int[] values = new int[256];

            for (int index = 0; index < 256; index++)
            {
                // random.Next never returns a negative number, so after this step the sign alone
                // carries the flag.
                values[index] = Math.Abs(random.Next());
                if (flags[index])
                {
                    values[index] = -values[index];
                }
            }

            // Every byte starts as random filler, so the gaps between fields and the unused tail
            // hold noise rather than zeros.
            byte[] data = new byte[2048];
            for (int index = 0; index < 2048; index++)
            {
                int number = random.Next();
                byte value = (byte)(number & 0xff);
                data[index] = value;
            }

            byte[] text = Encoding.ASCII.GetBytes(this.identifier);
            int offset = 0;
            // The flag block starts at the sum of the identifier's ASCII codes, held to 15..100.
            // For example, "AB" gives 65+66=131, which is halved once to 65. A sum under 15 is
            // raised to 15.
            for (int index = 0; index < text.Length; index++)
            {
                offset += text[index];
            }
            if (offset < 15)
            {
                offset = 15;
            }
            while (offset > 100)
            {
                offset /= 2;
            }

            // Stored at bytes 5..8 so the reader can find the block; since offset is at least 15,
            // the block never overlaps these bytes.
            byte[] bytes = this.ToBytes(offset);
            data[5] = bytes[0];
            data[6] = bytes[1];
            data[7] = bytes[2];
            data[8] = bytes[3];
            int position = 0;

            // The 256 values of 4 bytes each fill bytes offset to offset+1023; with offset 65 that
            // is bytes 65 to 1088.
            for (int index = 0; index < values.Length; index++)
            {
                bytes = this.ToBytes(values[index]);
                data[offset + position] = bytes[0];
                data[offset + position + 1] = bytes[1];
                data[offset + position + 2] = bytes[2];
                data[offset + position + 3] = bytes[3];
                position += 4;
            }

            // Text fields start 5 bytes past the value block. Each is a 4-byte length followed by
            // its ASCII bytes, then 10 filler bytes. With offset 100 the first field starts at
            // 1129, leaving 919 bytes for all four fields; longer text runs past the 2048-byte
            // buffer and throws.
            int pointer = offset + 1024 + 5;
            bytes = this.ToBytes(text.Length);
            data[pointer] = bytes[0];
            data[pointer + 1] = bytes[1];
            data[pointer + 2] = bytes[2];
            data[pointer + 3] = bytes[3];
            pointer += 4;

            for (int index = 0; index < text.Length; index++)
            {
                data[pointer + index] = text[index];
            }

            pointer = pointer + text.Length + 10;
            text = Encoding.ASCII.GetBytes(this.owner);
            bytes = this.ToBytes(text.Length);
            data[pointer] = bytes[0];
            data[pointer + 1] = bytes[1];
            data[pointer + 2] = bytes[2];
            data[pointer + 3] = bytes[3];
            pointer += 4;

            for (int index = 0; index < text.Length; index++)
            {
                data[pointer + index] = text[index];
            }

            pointer = pointer + text.Length + 10;
            // Overwritten on every serialize, so it records when the key was built, not when the
            // store was made.
            this.createdDate = DateTime.Now;
            string dateText = this.createdDate.ToShortDateString();
            text = Encoding.ASCII.GetBytes(dateText);
            bytes = this.ToBytes(text.Length);
            data[pointer] = bytes[0];
            data[pointer + 1] = bytes[1];
            data[pointer + 2] = bytes[2];
            data[pointer + 3] = bytes[3];
            pointer += 4;

            for (int index = 0; index < text.Length; index++)
            {
                data[pointer + index] = text[index];
            }

            pointer = pointer + text.Length + 10;
            this.lastDate = DateTime.Now;
            dateText = this.lastDate.ToShortDateString();
            text = Encoding.ASCII.GetBytes(dateText);
            bytes = this.ToBytes(text.Length);
            data[pointer] = bytes[0];
            data[pointer + 1] = bytes[1];
            data[pointer + 2] = bytes[2];
            data[pointer + 3] = bytes[3];
            pointer += 4;

            for (int index = 0; index < text.Length; index++)
            {
                data[pointer + index] = text[index];
            }

            // The buffer becomes Base64 text first because EncryptText takes a string and encodes
            // it as UTF-8.
            _Result = System.Convert.ToBase64String(data);
            // Culture is restored before encryption, since only the date formatting needed it.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The key comes from ImageHelper.BuildImageBlockB and the IV from
            // TableHelper.BuildTableBlockA. ReadLicenseData takes them from the opposite helpers,
            // so a round trip works only if those return matching bytes.
            _Result = this.EncryptText(ImageHelper.BuildImageBlockB(), TableHelper.BuildTableBlockA(), _Result);
            return _Result;
        }

        private void ReadLicenseData(string data)
        { 
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en", false);
            try
            {
                // DES needs an 8-byte key and IV; a wrong key or bad padding makes DecryptText
                // throw, which lands in the catch below.
                string decrypted = this.DecryptText(TableHelper.BuildTableBlockB(), ImageHelper.BuildImageBlockA(), data);
                byte[] content = Convert.FromBase64String(decrypted);
                byte[] bytes = new byte[4];
                bytes[0] = content[0 + 5];
                bytes[1] = content[0 + 6];
                bytes[2] = content[0 + 7];
                bytes[3] = content[0 + 8];

                // Offset is read back from bytes 5..8 and then used exactly as the writer used it,
                // to locate the value block and the fields after it.
                int offset = this.ToInt32(bytes);
                int pointer = offset + 1024 + 5;
                bytes[0] = content[pointer];
                bytes[1] = content[pointer + 1];
                bytes[2] = content[pointer + 2];
                bytes[3] = content[pointer + 3];
                // The length comes straight from the data; a negative or oversized length throws
                // and is handled by the catch.
                byte[] buffer = new byte[this.ToInt32(bytes)];
                pointer = pointer + 4;

                for (int index = 0; index < buffer.Length; index++)
                {
                    buffer[index] = content[pointer + index];
                }

                string readIdentifier = Encoding.ASCII.GetString(buffer);
                pointer = pointer + buffer.Length + 10;
                bytes[0] = content[pointer];
                bytes[1] = content[pointer + 1];
                bytes[2] = content[pointer + 2];
                bytes[3] = content[pointer + 3];
                buffer = new byte[this.ToInt32(bytes)];
                pointer += 4;

                for (int index = 0; index < buffer.Length; index++)
                {
                    buffer[index] = content[pointer + index];
                }

                string readOwner = Encoding.ASCII.GetString(buffer);
                pointer = pointer + buffer.Length + 10;
                bytes[0] = content[pointer];
                bytes[1] = content[pointer + 1];
                bytes[2] = content[pointer + 2];
                bytes[3] = content[pointer + 3];
                buffer = new byte[this.ToInt32(bytes)];
                pointer += 4;

                for (int index = 0; index < buffer.Length; index++)
                {
                    buffer[index] = content[pointer + index];
                }

                // Parsed under the "en" culture set above, matching the format written by
                // BuildLicenseData.
                this.createdDate = System.Convert.ToDateTime(Encoding.ASCII.GetString(buffer));
                pointer = pointer + buffer.Length + 10;
                bytes[0] = content[pointer];
                bytes[1] = content[pointer + 1];
                bytes[2] = content[pointer + 2];
                bytes[3] = content[pointer + 3];
                buffer = new byte[this.ToInt32(bytes)];
                pointer += 4;

                for (int index = 0; index < buffer.Length; index++)
                {
                    buffer[index] = content[pointer + index];
                }

                this.lastDate = System.Convert.ToDateTime(Encoding.ASCII.GetString(buffer));
                // Flags are restored only when the stored identifier equals this instance's. The
                // dates, and below the identifier and owner, are taken from the data either way.
                if (this.identifier == readIdentifier)
                {
                    int _x = 0;
                    for (int const_i = 0; const_i < 256; const_i++)
                    {
                        bytes[0] = content[offset + _x];
                        bytes[1] = content[offset + _x + 1];
                        bytes[2] = content[offset + _x + 2];
                        bytes[3] = content[offset + _x + 3];
                        _x += 4;
                        int y = this.ToInt32(bytes);
                        // A negative stored value means the flag was set; both arrays receive the
                        // same result.
                        this.negativeFlags[const_i] = (this.flags[const_i] = y < 0);
                    }
                }

                this.identifier = readIdentifier;
                this.owner = readOwner;
            }
            catch
            {
                // Any failure is only logged, and fields assigned before it keep their new values.
                Logger.Log(new object[] { StringDecoder.DecodeString5(1122166380) });
            }
            // Runs after the try/catch, so the caller's culture comes back whether reading
            // succeeded or not.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        /// <summary>
        /// Writer and reader both go through these two helpers, so every 4-byte field uses the same
        /// BitConverter byte order.
        /// </summary>
        private byte[] ToBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        private int ToInt32(byte[] value)
        {
            return BitConverter.ToInt32(value, 0);
        }
        
        /// <summary>
        /// encrypt a string
        /// 
        /// </summary>
        public string EncryptText(byte[] key, byte[] iv, string text)
        {
            // Encrypts the UTF-8 bytes of text with DES in the provider's default mode and
            // padding, then returns the cipher as Base64.
            DESCryptoServiceProvider _DESCryptoServiceProvider = new DESCryptoServiceProvider();
            MemoryStream _MemoryStream = new MemoryStream();
            CryptoStream _CryptoStream = new CryptoStream(_MemoryStream, _DESCryptoServiceProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            byte[] input = new UTF8Encoding().GetBytes(text);
            _CryptoStream.Write(input, 0, input.Length);
            // FlushFinalBlock writes the padded last block; without it the output would lack its
            // final bytes.
            _CryptoStream.FlushFinalBlock();
            _CryptoStream.Close();

            return Convert.ToBase64String(_MemoryStream.ToArray());
        }

        /// <summary>
        /// decrypt a string
        /// 
        /// </summary>
        public string DecryptText(byte[] key, byte[] iv, string text)
        {
            // Mirrors EncryptText: it Base64-decodes text, decrypts through the stream into memory
            // and reads the result as UTF-8.
            DESCryptoServiceProvider _DESCryptoServiceProvider = new DESCryptoServiceProvider();
            MemoryStream _MemoryStream = new MemoryStream();
            CryptoStream _CryptoStream = new CryptoStream(_MemoryStream, _DESCryptoServiceProvider.CreateDecryptor(key, iv), CryptoStreamMode.Write);
            byte[] input = Convert.FromBase64String(text);
            _CryptoStream.Write(input, 0, input.Length);
            _CryptoStream.FlushFinalBlock();
            _CryptoStream.Close();

            return new UTF8Encoding().GetString(_MemoryStream.ToArray());
        }

        internal static string SelectNamePart(FileSystemInfo target, int a, int b)
        {
            // The case is chosen by a XOR b: 60 gives the name (for example a=56, b=4), 61 gives
            // the extension, and any other value gives an empty string.
            switch (a ^ b)
            {
                case 60:
                    return target.Name;
                case 61:
                    return target.Extension;
                default:
                    return "";
            }
        }

        internal static AvalonDock.ManagedContent GetActiveContent(AvalonDock.DockingManager target, int a, int b)
        {
            // Only a XOR b equal to 100 returns the active content, for example a=96, b=4; any
            // other pair returns null.
            switch (a ^ b)
            {
                case 100:
                    return target.ActiveContent;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// wrapper class for fixed usb dongles
    /// 
    /// </summary>
    internal sealed class LicenseDevice
    {
        private static uint handle;
        private string licensePath;
        /// <summary>
        /// Cleared at the start of each Detect call; GetResultCodes returns this same list.
        /// </summary>
        private List<int> resultCodes;

        /// <summary>
        /// The handle is passed by reference so the native call can fill it in.
        /// </summary>
        [DllImport("lc1.dll", EntryPoint = "LC_open")]
        private static extern int Open(int vendor, int index, ref int handle);

        [DllImport("lc1.dll", EntryPoint = "LC_close")]
        private static extern int Close(int handle);

        [DllImport("lc1.dll", EntryPoint = "LC_passwd")]
        private static extern int Password(int handle, int type, byte[] password);

        [DllImport("lc1.dll", EntryPoint = "LC_read")]
        private static extern int Read(int handle, int block, byte[] buffer);

        /// <summary>
        /// HardwareInfo is passed by reference so the native call can fill the struct in place.
        /// </summary>
        [DllImport("lc1.dll", EntryPoint = "LC_get_hardware_info")]
        private static extern int GetHardwareInfo(int handle, ref LicenseDevice.HardwareInfo info);

        /// <summary>
        /// check whether the license file exists
        /// 
        /// </summary>
        public bool HasLicenseFile()
        {
            // The decoded file name is appended directly to the data folder path, with no
            // separator added here.
            return File.Exists(string.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString2(673209778)));
        }
        
        /// <summary>
        /// get license path
        /// 
        /// </summary>
        public string GetLicensePath()
        {
            return this.licensePath;
        }

        /// <summary>
        /// class constructor
        /// 
        /// </summary>
        public LicenseDevice()
        {
            // The path starts as a resolved default and is replaced only when Detect finds the
            // licence file.
            this.licensePath = StringDecoder.ResolveString3(1195819591);
            this.resultCodes = new List<int>();
        }

        /// <summary>
        /// get result codes
        /// 
        /// </summary>
        public List<int> GetResultCodes()
        {
            return this.resultCodes;
        }
        
        /// <summary>
        /// structure
        /// 
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct HardwareInfo
        {
            /// <summary>
            /// Sequential layout keeps these fields in declaration order for the native call.
            /// </summary>
            public int Version;

            /// <summary>
            /// Marshalled as 8 inline bytes inside the struct rather than as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SerialNumber;

            public int CpuId;

            public int MemorySize;
        }

        /// <summary>
        /// Looks for the licence: takes the licence file's path when the file is there. The dongle
        /// itself is not read, because its vendor code and password are not in the source and none is
        /// made here, so no result codes are found.
        /// </summary>
        public void Detect()
        {
            this.resultCodes.Clear();
            if (this.HasLicenseFile())
            {
                // The same path HasLicenseFile just tested, rebuilt from the same parts.
                this.licensePath = string.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString2(673209778));
            }
        }

        /// <summary>
        /// Whether the dongle proves the licence. Its vendor code and password are not in the source
        /// and none is made here, so no device is proven and the check fails closed.
        /// </summary>
        public bool IsValid()
        {
            return false;
        }
    }
}
