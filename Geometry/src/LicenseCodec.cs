/*
 * Packs a license name, path, two dates and 256 boolean flags into a fixed 2048-byte buffer of
 * random filler, base64-encodes it and encrypts that text with DES, while ParsePayload reverses
 * those steps. GetPayload and Load are the public entry points, and both swap the thread culture
 * while they run, so dates are written and parsed as text under a set culture. The flags travel as
 * the signs of 256 random integers placed at an offset derived from the name's bytes. Load
 * restores the flags only when the decoded name matches the name this instance already holds. Two
 * small static helpers forward to a point rotation and to a property-change value.
 */
using PririTra.Script;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Geometry
{
    public class LicenseCodec
    {
        /// <summary>
        /// Both flag arrays start all false and checkedDate starts as today, so a payload built
        /// before any Load encodes every flag as clear.
        /// </summary>
        public LicenseCodec(string licenseName, string licensePath)
        {
            this.licenseName = licenseName;
            this.licensePath = licensePath;
            this.valueFlags = new bool[256];
            this.storedFlags = new bool[256];
            this.checkedDate = DateTime.Today;
        }

        /// <summary>
        /// Returns the live array, not a copy, so callers can change entries; BuildPayload reads
        /// storedFlags instead, so such changes don't reach a new payload.
        /// </summary>
        public bool[] ValueFlags
        {
            get { return this.valueFlags; }
        }

        public string LicensePath
        {
            get { return this.licensePath; }
        }

        public string GetPayload()
        {
            return this.BuildPayload();
        }

        public void Load(string payload)
        {
            this.ParsePayload(payload);
        }

        private string BuildPayload()
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            // The culture is swapped because the DateTime.ToString calls below format with the
            // current culture; the previous one is put back before returning.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringDecoder.DecodeText(1401823045), false);
            // Every int slot and filler byte comes from this one generator, so the magnitudes
            // carry no meaning and only each slot's sign is read back.
            Random random = new Random(PathShape.GetRandomSeed(70, 81));
            int[] array = new int[256];
            for (int i = 0; i < 256; i++)
            {
                // The sign of each slot encodes the matching stored flag: negative means set.
                array[i] = CurveGeometry.WrapIndex(random.Next());
                if (this.storedFlags[i])
                {
                    array[i] = -array[i];
                }
            }
            // The payload is always 2048 bytes, and any byte not overwritten below stays random
            // filler.
            byte[] array2 = new byte[2048];
            for (int i = 0; i < 2048; i++)
            {
                int next = random.Next();
                byte b = (byte)(next & 255);
                array2[i] = b;
            }
            byte[] array3 = CompositeSegment.GetEncoding(373, 325).GetBytes(this.licenseName);
            int num = 0;
            byte[] array4;
            for (int i = 0; i < array3.Length; i++)
            {
                num += (int)array3[i];
            }
            // Offset of the flag block: the sum of the name's encoded bytes, raised to at least 15
            // and halved until it is at most 100. A sum of 450 becomes 225, then 112, then 56, and
            // an empty name gives 15. A floor of 15 keeps the block clear of bytes 5 to 8.
            if (num < 15)
            {
                num = 15;
            }
            while (num > 100)
            {
                num /= 2;
            }
            array4 = this.ToBytes(num);
            // Bytes 5 to 8 record the offset, so ParsePayload can find the block without knowing
            // the name first.
            array2[5] = array4[0];
            array2[6] = array4[1];
            array2[7] = array4[2];
            array2[8] = array4[3];
            int num2 = 0;
            int num3 = 0;
            // The 256 four-byte ints fill exactly 1024 bytes starting at the offset.
            while (num3 < 256)
            {
                array4 = this.ToBytes(array[num3]);
                array2[num + num2] = array4[0];
                array2[num + num2 + 1] = array4[1];
                array2[num + num2 + 2] = array4[2];
                array2[num + num2 + 3] = array4[3];
                num2 += 4;
                num3++;
            }
            // Each string field is a four-byte length followed by its bytes, with the first field
            // 5 bytes past the flag block and 10 filler bytes between fields. With offset 56 the
            // name length sits at 1085. All fields must fit within the 2048 bytes, or indexing
            // throws.
            int num4 = num + 1024 + 5;
            array4 = this.ToBytes(array3.Length);
            array2[num4] = array4[0];
            array2[num4 + 1] = array4[1];
            array2[num4 + 2] = array4[2];
            array2[num4 + 3] = array4[3];
            num4 += 4;
            for (int i = 0; i < array3.Length; i++)
            {
                array2[num4 + i] = array3[i];
            }
            num4 = num4 + array3.Length + 10;
            array3 = CompositeSegment.GetEncoding(902, 950).GetBytes(this.licensePath);
            array4 = this.ToBytes(array3.Length);
            array2[num4] = array4[0];
            array2[num4 + 1] = array4[1];
            array2[num4 + 2] = array4[2];
            array2[num4 + 3] = array4[3];
            num4 += 4;
            for (int i = 0; i < array3.Length; i++)
            {
                array2[num4 + i] = array3[i];
            }
            num4 = num4 + array3.Length + 10;
            // Both dates are reset to today on each build, so the issued date always records the
            // day of the latest build.
            this.issuedDate = DateTime.Today;
            string text = this.issuedDate.ToString();
            array3 = CompositeSegment.GetEncoding(280, 296).GetBytes(text);
            array4 = this.ToBytes(array3.Length);
            array2[num4] = array4[0];
            array2[num4 + 1] = array4[1];
            array2[num4 + 2] = array4[2];
            array2[num4 + 3] = array4[3];
            num4 += 4;
            for (int i = 0; i < array3.Length; i++)
            {
                array2[num4 + i] = array3[i];
            }
            num4 = num4 + array3.Length + 10;
            this.checkedDate = DateTime.Today;
            text = this.checkedDate.ToString();
            array3 = CompositeSegment.GetEncoding(657, 673).GetBytes(text);
            array4 = this.ToBytes(array3.Length);
            array2[num4] = array4[0];
            array2[num4 + 1] = array4[1];
            array2[num4 + 2] = array4[2];
            array2[num4 + 3] = array4[3];
            num4 += 4;
            for (int i = 0; i < array3.Length; i++)
            {
                array2[num4 + i] = array3[i];
            }
            // The buffer is base64-encoded, and that text is then DES-encrypted and base64-encoded
            // again by EncryptString.
            string s = Convert.ToBase64String(array2);
            s = this.EncryptString(PrimaryKeyTables.BuildSecondBlock(), SecondaryKeyTables.BuildFirstSecondaryBlock(), s);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            return s;
        }

        private void ParsePayload(string payload)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringDecoder.ResolveCachedString(1265196678), false);
            try
            {
                // Mirrors BuildPayload in reverse: decrypt, base64-decode, read the offset from
                // bytes 5 to 8, then walk the length-prefixed fields using the same 5- and 10-byte
                // gaps.
                string text = this.DecryptString(SecondaryKeyTables.BuildSecondSecondaryBlock(), PrimaryKeyTables.BuildFirstBlock(), payload);
                byte[] array = Convert.FromBase64String(text);
                byte[] array2 = new byte[4];
                array2[0] = array[5];
                array2[1] = array[6];
                array2[2] = array[7];
                array2[3] = array[8];
                int num = this.ToInt32(array2);
                int num2 = num + 1024 + 5;
                array2[0] = array[num2];
                array2[1] = array[num2 + 1];
                array2[2] = array[num2 + 2];
                array2[3] = array[num2 + 3];
                byte[] array3 = new byte[this.ToInt32(array2)];
                num2 += 4;
                for (int i = 0; i < array3.Length; i++)
                {
                    array3[i] = array[num2 + i];
                }
                string text2 = CompositeSegment.GetEncoding(900, 948).GetString(array3);
                num2 = num2 + array3.Length + 10;
                array2[0] = array[num2];
                array2[1] = array[num2 + 1];
                array2[2] = array[num2 + 2];
                array2[3] = array[num2 + 3];
                array3 = new byte[this.ToInt32(array2)];
                num2 += 4;
                for (int i = 0; i < array3.Length; i++)
                {
                    array3[i] = array[num2 + i];
                }
                string text3 = CompositeSegment.GetEncoding(126, 78).GetString(array3);
                num2 = num2 + array3.Length + 10;
                array2[0] = array[num2];
                array2[1] = array[num2 + 1];
                array2[2] = array[num2 + 2];
                array2[3] = array[num2 + 3];
                array3 = new byte[this.ToInt32(array2)];
                num2 += 4;
                for (int i = 0; i < array3.Length; i++)
                {
                    array3[i] = array[num2 + i];
                }
                // The dates are assigned as soon as they parse, so a failure after this point
                // leaves them updated while the name and path keep their old values.
                this.issuedDate = DateTime.Parse(CompositeSegment.GetEncoding(798, 814).GetString(array3));
                num2 = num2 + array3.Length + 10;
                array2[0] = array[num2];
                array2[1] = array[num2 + 1];
                array2[2] = array[num2 + 2];
                array2[3] = array[num2 + 3];
                array3 = new byte[this.ToInt32(array2)];
                num2 += 4;
                for (int i = 0; i < array3.Length; i++)
                {
                    array3[i] = array[num2 + i];
                }
                this.checkedDate = DateTime.Parse(CompositeSegment.GetEncoding(225, 209).GetString(array3));
                // Flags are taken only when the decoded name equals the current one; otherwise
                // they keep their previous values. The name and path are replaced either way, so a
                // second Load of the same payload would then read the flags.
                if (string.Equals(this.licenseName, text2))
                {
                    int num3 = 0;
                    for (int i = 0; i < 256; i++)
                    {
                        array2[0] = array[num + num3];
                        array2[1] = array[num + num3 + 1];
                        array2[2] = array[num + num3 + 2];
                        array2[3] = array[num + num3 + 3];
                        num3 += 4;
                        int num4 = this.ToInt32(array2);
                        // A slot holding zero or any positive value reads as clear.
                        this.valueFlags[i] = (this.storedFlags[i] = (num4 < 0));
                    }
                }
                this.licenseName = text2;
                this.licensePath = text3;
            }
            catch
            {
                // Any failure, such as bad base64, a padding error from decryption, an
                // out-of-range offset or length, or an unparsable date, is logged and swallowed,
                // and the caller gets no signal.
                FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196679) });
            }
            // This sits after the catch, so the culture is restored after both success and a
            // logged failure.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        /// <summary>
        /// Uses the machine's byte order, as does ToInt32, so both directions agree on the same
        /// platform.
        /// </summary>
        private byte[] ToBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        private int ToInt32(byte[] bytes)
        {
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// DES with the provider's defaults, CBC mode and PKCS7 padding, so key and iv must each be
        /// 8 bytes. The UTF-8 bytes of text are encrypted and the ciphertext is returned as base64.
        /// </summary>
        public string EncryptString(byte[] key, byte[] iv, string text)
        {
            DES des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            byte[] array = new UTF8Encoding().GetBytes(text);
            cryptoStream.Write(array, 0, array.Length);
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();
            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// Inverse of EncryptString: base64-decodes text, decrypts it and returns the UTF-8 string.
        /// A mismatched key or iv usually makes FlushFinalBlock throw on bad padding, which
        /// ParsePayload catches.
        /// </summary>
        public string DecryptString(byte[] key, byte[] iv, string text)
        {
            DES des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(key, iv), CryptoStreamMode.Write);
            byte[] bytes = Convert.FromBase64String(text);
            cryptoStream.Write(bytes, 0, bytes.Length);
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();
            return new UTF8Encoding().GetString(memoryStream.ToArray());
        }

        internal static Point RotatePoint(Point point, double angle, Point center, int key1, int key2)
        {
            return point.rotate(angle, center);
        }

        internal static object GetNewValue(ref System.Windows.DependencyPropertyChangedEventArgs args, int key1, int key2)
        {
            return args.NewValue;
        }

        private string licenseName;

        private string licensePath;

        /// <summary>
        /// Set to today on construction and on each build, or to the parsed value on Load.
        /// </summary>
        private DateTime checkedDate;

        private DateTime issuedDate;

        private bool[] valueFlags;

        /// <summary>
        /// Flags as last loaded, and the source of the slot signs when a payload is built; it is
        /// kept apart from valueFlags, which callers can modify.
        /// </summary>
        private bool[] storedFlags;
    }
}
