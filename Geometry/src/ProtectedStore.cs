/*
 * Packs an identity string, a second text, two timestamps and 256 sign flags into a 2048-byte
 * buffer of random filler, then Base64-encodes the buffer and DES-encrypts it. RestoreFrom
 * reverses those steps and reads the fields back. GetPayload and Restore are the public entry
 * points to these two methods. Both switch the thread to a fixed culture while they work, so the
 * date strings they write and parse agree, and then put the caller's culture back. The only stored
 * locator is the offset kept in bytes 5 to 8, so both methods must agree on every position and
 * gap.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Geometry
{
    public class ProtectedStore
    {
        private string BuildPayload()
        {
            CultureInfo cultureInfo = PointMath.GetCurrentCulture(SplineShape.CurrentThread(173, 250), 353, 325);
            MeshBuilder3.SetCulture(SplineShape.CurrentThread(368, 295), new CultureInfo(StringDecoder.DecodeString(540081877), false), 285, 372);
            // The generator is seeded from the tick count, so the filler and the magnitudes change
            // on every call; RestoreFrom reads back only the sign of each value.
            Random random = new Random(Win32Api.Gdi.GetTickCount(660, 648));
            int[] values = new int[256];
            for (int i = 0; i < 256; i++)
            {
                values[i] = Tolerances.Magnitude(BinaryHelper.NextRandom(random, 762, 749));
                // The sign of each value records negateFlags[i]. RestoreFrom reads it back as
                // value < 0, so a value that comes out as zero reads back as false.
                if (negateFlags[i])
                {
                    values[i] = -values[i];
                }
            }
            string result = StringDecoder.ResolveString(1017064632);
            byte[] buffer = new byte[2048];
            // Every byte starts as random filler. The fields written below overwrite parts of it,
            // and the rest stays noise.
            for (int j = 0; j < 2048; j++)
            {
                int randomValue = BinaryHelper.NextRandom(random, 785, 774);
                byte b = (byte)(randomValue & 255);
                buffer[j] = b;
            }
            byte[] bytes = BinaryHelpers.GetEncodedBytes(PathImporter.PickEncoding(722, 709), this.identity, 277, 316);
            // The start of the int block comes from the identity bytes: their sum, raised to at
            // least 15, then halved until it is at most 100. For a sum of 450 the steps are 450,
            // 225, 112 and 56, so the block starts at 56. The result always lies between 15 and
            // 100.
            int offset = 0;
            for (int k = 0; k < bytes.Length; k++)
            {
                offset += (int)bytes[k];
            }
            if (offset < 15)
            {
                offset = 15;
            }
            while (offset > 100)
            {
                offset /= 2;
            }
            byte[] chunk = this.IntToBytes(offset);
            // The offset goes into bytes 5 to 8, which the int block never overlaps because it
            // starts at 15 or later. RestoreFrom reads these four bytes first.
            StringSplitter.SetElement(buffer, chunk[0], 5, 901, 948);
            StringSplitter.SetElement(buffer, chunk[1], 6, 272, 289);
            StringSplitter.SetElement(buffer, chunk[2], 7, 80, 97);
            StringSplitter.SetElement(buffer, chunk[3], 8, 133, 180);
            int cursor = 0;
            int index = 0;
            // 256 ints of 4 bytes each fill exactly 1024 bytes, from offset to offset + 1023.
            while (index < 256)
            {
                chunk = this.IntToBytes(values[index]);
                buffer[offset + cursor] = chunk[0];
                buffer[offset + cursor + 1] = chunk[1];
                buffer[offset + cursor + 2] = chunk[2];
                buffer[offset + cursor + 3] = chunk[3];
                cursor += 4;
                index++;
            }
            // The length-prefixed fields begin five bytes after the int block. Each one is a
            // 4-byte length, then the bytes, then 10 filler bytes before the next field. With
            // offset 56 the first length sits at 1085, and with offset 100 at 1129. All four
            // fields with their prefixes and gaps must end inside the 2048 bytes, or the indexing
            // throws.
            int position = offset + 1024 + 5;
            chunk = this.IntToBytes(bytes.Length);
            buffer[position] = chunk[0];
            buffer[position + 1] = chunk[1];
            buffer[position + 2] = chunk[2];
            buffer[position + 3] = chunk[3];
            position += 4;
            for (int l = 0; l < bytes.Length; l++)
            {
                buffer[position + l] = bytes[l];
            }
            position = position + bytes.Length + 10;
            bytes = BinaryHelpers.GetEncodedBytes(PathImporter.PickEncoding(818, 805), this.secondaryText, 899, 938);
            chunk = this.IntToBytes(bytes.Length);
            buffer[position] = chunk[0];
            buffer[position + 1] = chunk[1];
            buffer[position + 2] = chunk[2];
            buffer[position + 3] = chunk[3];
            position += 4;
            for (int m = 0; m < bytes.Length; m++)
            {
                buffer[position + m] = bytes[m];
            }
            position = position + bytes.Length + 10;
            // savedTime and checkTime both take the current time here, so the stored stamps always
            // reflect this build and not values set earlier by the constructor or RestoreFrom.
            this.savedTime = ControlPlacement.GetNow(595, 547);
            string stamp = ColorChannelReader.FormatDate(ref this.savedTime, 324, 344);
            bytes = BinaryHelpers.GetEncodedBytes(PathImporter.PickEncoding(719, 728), stamp, 460, 485);
            chunk = this.IntToBytes(bytes.Length);
            buffer[position] = chunk[0];
            buffer[position + 1] = chunk[1];
            buffer[position + 2] = chunk[2];
            buffer[position + 3] = chunk[3];
            position += 4;
            for (int n = 0; n < bytes.Length; n++)
            {
                buffer[position + n] = bytes[n];
            }
            position = position + bytes.Length + 10;
            this.checkTime = ControlPlacement.GetNow(427, 475);
            stamp = ColorChannelReader.FormatDate(ref this.checkTime, 62, 34);
            bytes = BinaryHelpers.GetEncodedBytes(PathImporter.PickEncoding(551, 560), stamp, 400, 441);
            chunk = this.IntToBytes(bytes.Length);
            buffer[position] = chunk[0];
            buffer[position + 1] = chunk[1];
            buffer[position + 2] = chunk[2];
            buffer[position + 3] = chunk[3];
            position += 4;
            for (int q = 0; q < bytes.Length; q++)
            {
                buffer[position + q] = bytes[q];
            }
            // The raw buffer is Base64-encoded before encryption, and Encrypt Base64-encodes the
            // cipher bytes again, so the result is plain ASCII text.
            result = Convert.ToBase64String(buffer);
            result = this.Encrypt(UiHelpers.BuildKeyBlockB(), BinaryHelpers.BuildDataBlockA(), result);
            // Restores the culture captured at the start, which was needed only while the date
            // strings were formatted.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            return result;
        }
        private void RestoreFrom(string data)
        {
            // Switches to a fixed culture for the date parsing below. It has to match the culture
            // BuildPayload formatted with, or ParseDate may fail or misread the stamps.
            CultureInfo cultureInfo = PointMath.GetCurrentCulture(SplineShape.CurrentThread(98, 53), 888, 860);
            MeshBuilder3.SetCulture(SplineShape.CurrentThread(719, 664), new CultureInfo(StringDecoder.DecodeString6(224053960), false), 138, 227);
            try
            {
                // Decrypt must get the same key and IV bytes that Encrypt used when the data was
                // built. A mismatch, bad Base64 or an out-of-range length all end in the catch
                // below.
                string text = this.Decrypt(BinaryHelpers.BuildDataBlockB(), UiHelpers.BuildKeyBlockA(), data);
                byte[] buffer = PathHelper2.FromBase64(text, 271, 357);
                byte[] lengthBytes = new byte[]
                {
                    buffer[5],
                    buffer[6],
                    buffer[7],
                    buffer[8]
                };
                // start is the int-block offset read from bytes 5 to 8. Every field position after
                // it is recomputed with the same offset + 1029, length prefix and 10-byte gap rule
                // that BuildPayload used.
                int start = this.BytesToInt(lengthBytes);
                int position = start + 1024 + 5;
                lengthBytes[0] = buffer[position];
                lengthBytes[1] = buffer[position + 1];
                lengthBytes[2] = buffer[position + 2];
                lengthBytes[3] = buffer[position + 3];
                byte[] field = new byte[this.BytesToInt(lengthBytes)];
                position += 4;
                for (int i = 0; i < field.Length; i++)
                {
                    field[i] = buffer[position + i];
                }
                string storedIdentity = Vector3DExtensions.DecodeBytes(PathImporter.PickEncoding(694, 673), field, 811, 865);
                position = position + field.Length + 10;
                lengthBytes[0] = buffer[position];
                lengthBytes[1] = buffer[position + 1];
                lengthBytes[2] = buffer[position + 2];
                lengthBytes[3] = buffer[position + 3];
                field = new byte[this.BytesToInt(lengthBytes)];
                position += 4;
                for (int j = 0; j < field.Length; j++)
                {
                    field[j] = buffer[position + j];
                }
                string storedText = Vector3DExtensions.DecodeBytes(PathImporter.PickEncoding(438, 417), field, 252, 182);
                position = position + field.Length + 10;
                lengthBytes[0] = buffer[position];
                lengthBytes[1] = buffer[position + 1];
                lengthBytes[2] = buffer[position + 2];
                lengthBytes[3] = buffer[position + 3];
                field = new byte[this.BytesToInt(lengthBytes)];
                position += 4;
                for (int k = 0; k < field.Length; k++)
                {
                    field[k] = buffer[position + k];
                }
                // savedTime is assigned as soon as it is parsed, before later steps that can
                // throw. A failure after this point leaves it updated while identity and
                // secondaryText keep their old values.
                this.savedTime = DockingGroup.ParseDate(Vector3DExtensions.DecodeBytes(PathImporter.PickEncoding(737, 758), field, 200, 130), 26, 19);
                position = position + field.Length + 10;
                lengthBytes[0] = buffer[position];
                lengthBytes[1] = buffer[position + 1];
                lengthBytes[2] = buffer[position + 2];
                lengthBytes[3] = buffer[position + 3];
                field = new byte[this.BytesToInt(lengthBytes)];
                position += 4;
                for (int l = 0; l < field.Length; l++)
                {
                    field[l] = buffer[position + l];
                }
                this.checkTime = DockingGroup.ParseDate(Vector3DExtensions.DecodeBytes(PathImporter.PickEncoding(690, 677), field, 336, 282), 874, 867);
                // Flags are taken from the payload only when its stored identity matches the
                // current one; otherwise both flag arrays keep their values.
                if (ArcSegment.StringsEqual(this.identity, storedIdentity, 168, 218))
                {
                    int cursor = 0;
                    for (int n = 0; n < 256; n++)
                    {
                        lengthBytes[0] = buffer[start + cursor];
                        lengthBytes[1] = buffer[start + cursor + 1];
                        lengthBytes[2] = buffer[start + cursor + 2];
                        lengthBytes[3] = buffer[start + cursor + 3];
                        cursor += 4;
                        int value = this.BytesToInt(lengthBytes);
                        // Both arrays get the same flag, so a later BuildPayload writes these
                        // signs again through negateFlags.
                        this.negateFlags[n] = (this.signFlags[n] = (value < 0));
                    }
                }
                // identity and secondaryText are replaced with the stored values whether or not
                // the identities matched.
                this.identity = storedIdentity;
                this.secondaryText = storedText;
            }
            catch
            {
                // Any failure is logged and swallowed, so the method returns normally and still
                // restores the culture below.
                object[] message = new object[1];
                message[0] = StringDecoder.DecodeString6(224053959);
                Logger2.Log(message);
            }
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }
        /// <summary>
        /// IntToBytes and BytesToInt must use the same byte order for the four-byte fields to
        /// round-trip. ToBytes uses BitConverter, which follows the platform's endianness.
        /// </summary>
        private byte[] IntToBytes(int value)
        {
            return ToBytes(value, 530, 629);
        }
        private int BytesToInt(byte[] bytes)
        {
            return ValueEditorBase.ReadInt32(bytes, 0, 823, 887);
        }
        public bool[] SignFlags()
        {
            return this.signFlags;
        }
        /// <summary>
        /// Encodes the text as UTF-8, writes it through a DES transform into memory, flushes the
        /// final block, and returns the cipher bytes as Base64.
        /// </summary>
        public string Encrypt(byte[] key, byte[] iv, string text)
        {
            DES des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, ElementInfo.CreateCryptoTransform(des, key, iv, 601, 561), CryptoStreamMode.Write);
            byte[] bytes = BinaryHelpers.GetEncodedBytes(new UTF8Encoding(), text, 29, 52);
            Win32Api.Gdi.WriteStream(cryptoStream, bytes, 0, bytes.Length, 672, 697);
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();
            return Convert.ToBase64String(memoryStream.ToArray());
        }
        /// <summary>
        /// Mirrors Encrypt: it Base64-decodes the input, writes it through the DES transform, and
        /// reads the bytes in memory back as UTF-8 text.
        /// </summary>
        public string Decrypt(byte[] key, byte[] iv, string text)
        {
            DES des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, ElementInfo.CreateCryptoTransform(des, key, iv, 849, 822), CryptoStreamMode.Write);
            byte[] bytes = PathHelper2.FromBase64(text, 232, 130);
            Win32Api.Gdi.WriteStream(cryptoStream, bytes, 0, bytes.Length, 691, 682);
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();
            return new UTF8Encoding().GetString(memoryStream.ToArray());
        }
        public string GetPayload()
        {
            return this.BuildPayload();
        }
        public void Restore(string data)
        {
            this.RestoreFrom(data);
        }
        private string identity;
        private string secondaryText;
        private DateTime checkTime;
        private DateTime savedTime;
        private bool[] signFlags;
        private bool[] negateFlags;
        /// <summary>
        /// Both flag arrays start as 256 false values, so a payload built before any Restore
        /// negates no values.
        /// </summary>
        public ProtectedStore(string identity, string secondaryText)
        {
            this.identity = identity;
            this.secondaryText = secondaryText;
            this.secondaryText = secondaryText;
            this.signFlags = new bool[256];
            this.negateFlags = new bool[256];
            // checkTime starts at the current time, while savedTime stays at its default until
            // BuildPayload or RestoreFrom sets it.
            this.checkTime = ControlPlacement.GetNow(737, 657);
        }
        public string SecondaryText()
        {
            return this.secondaryText;
        }
        [System.Security.SecuritySafeCritical]
        static ProtectedStore()
        {
            StringDecoder.Initialize();
        }
        /// <summary>
        /// This and the following static members pass their arguments straight to the framework
        /// call in their body; the two trailing ints do not change the result.
        /// </summary>
        internal static Vector3D CrossProduct(Vector3D first, Vector3D second, int keyA, int keyB)
        {
            return Vector3D.CrossProduct(first, second);
        }
        internal static void ClearChildren(UIElementCollection children, int keyA, int keyB)
        {
            children.Clear();
        }
        internal static string[] SplitText(string text, char[] separators, StringSplitOptions options, int keyA, int keyB)
        {
            return text.Split(separators, options);
        }
        /// <summary>
        /// Returns the four bytes of an int in platform byte order, which IntToBytes relies on for
        /// every length and value in the payload.
        /// </summary>
        internal static byte[] ToBytes(int value, int keyA, int keyB)
        {
            return BitConverter.GetBytes(value);
        }
        internal static void SetTimerEnabled(DispatcherTimer timer, bool enabled, int keyA, int keyB)
        {
            timer.IsEnabled = enabled;
        }
    }
}
