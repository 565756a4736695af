/*
 * Carries one submitted command between ReplTextBox and its submit handlers: the box fills Code,
 * handlers may change Accepted and Banner, and the box reads those back to decide what to print
 * and whether to show a new prompt.
 */
using System;
using Microsoft.Scripting;

namespace Geometry
{
    // 包含事件的结构
    public class SubmitEventArgs : EventArgs
    {
        public bool Accepted;
        public String Code;
        public String Banner;
        public bool Continued;
        public SyntaxErrorException SyntaxError;

        public SubmitEventArgs()
        {
            // Defaults to accepted, so with no handler attached the box still writes a fresh
            // prompt.
            this.Accepted = true;
            this.Code = StringDecoder.DecodeString4(1467998781);
            this.Banner = StringDecoder.DecryptString2(687115555);
        }

        /// <summary>
        /// key1 XOR key2 of 123 gives cyan (colour number 4); any other (114) black, the default
        /// colour.
        /// </summary>
        internal static System.Windows.Media.Color GetColor(int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 123:
                    return System.Windows.Media.Colors.Cyan;
                default:
                    return System.Windows.Media.Colors.Black;
            }
        }

        internal static string Slice(string text, int start, int length, int key1, int key2)
        {
            // Throws ArgumentOutOfRangeException when start or length reach outside text.
            return text.Substring(start, length);
        }

        internal static System.Net.ICredentials GetDefaultCredentials(int key1, int key2)
        {
            return System.Net.CredentialCache.DefaultCredentials;
        }

        internal static double GetRectHeight(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            return rect.SizeY;
        }
    }
}
