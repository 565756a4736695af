/*
 * String helpers for trimming, slicing and splitting text around positions and separators, plus a
 * thin wrapper that applies a 3D matrix to a point. Each helper works on its input alone and
 * shares no state.
 */
using System;
using System.Collections;

namespace Geometry
{
    public static partial class StringExtensions
    {
        /// <summary>
        /// Upper-cases only the first character, so "abc" gives "Abc". An empty string is returned
        /// unchanged, and a null receiver throws when Length is read.
        /// </summary>
        public static string Capitalize(this string s)
        {
            if (s.Length <= 0)
            {
                return s;
            }
            if (s.Length == 1)
            {
                return s.ToUpper();
            }
            else
            {
               return s.Substring(0, 1).ToUpper() + s.Substring(1, (s.Length - 1));
            }
        }

       
        /// <summary>
        /// Returns the text before the first occurrence of a: "a.b.c" with "." gives "a". Without a
        /// match, the whole value comes back.
        /// </summary>
        public static string BeforeFirst(this String value, String a)
        {
            int posA = value.IndexOf(a);
            if (posA == -1)
            {
                return value;
            }
            return value.Substring(0, posA);
        }

        /// <summary>
        /// A negative length, or a length at or past the end, returns the whole value;
        /// "abcd".Left(2) gives "ab".
        /// </summary>
        public static string Left(this string value, int length)
        {
            if (length < 0)
            {
                return value;
            }
            if (length < value.Length)
            {
                return value.Substring(0, length);
            }
            return value;
        }

        /// <summary>
        /// Searches with LastIndexOf, so "a.b.c" with "." gives "c". With no match, the value is
        /// returned whole.
        /// </summary>
        public static string AfterFirst(this String value, String a)
        {
            int posA = value.LastIndexOf(a);
            if (posA == -1)
            {
                return value;
            }
            return value.Substring(posA + a.Length);
        }

        /// <summary>
        /// Cuts at the first match instead, so "a.b.c" with "." gives "b.c".
        /// </summary>
        public static string AfterSeparator(this String value, String a)
        {
            int posA = value.IndexOf(a);
            if (posA == -1)
            {
                return value;
            }
            return value.Substring(posA + a.Length);
        }

        /// <summary>
        /// Drops the first count characters; a negative count returns the value unchanged.
        /// </summary>
        public static string Skip(this string value, int count)
        {
            if (count < 0)
            {
                return value;
            }
            if (count < value.Length)
            {
                return value.Substring(count);
            }
            return value;
        }

        /// <summary>
        /// Takes characters from the end, so "abcd".Right(2) gives "cd". Negative or oversized
        /// lengths return the value unchanged.
        /// </summary>
        public static string Right(this string value, int length)
        {
            if (length < 0)
            {
                return value;
            }
            if (length < value.Length)
            {
                return value.Substring(value.Length - length, length);
            }
            return value;
        }

        /// <summary>
        /// Splits on every occurrence of s, dropping any piece equal to the resolved comparison
        /// string.
        /// </summary>
        public static string[] SplitOn(this string text, string s)
        {
            int n;
            string c;
            ArrayList _arrAL = new ArrayList();
            string temp = text;
            while (temp.Length > 0)
            {
                n = temp.IndexOf(s);
                if (n <= -1)
                {
                    if (temp != null && temp != StringDecoder.DecodeString(1390533207))
                        _arrAL.Add(temp);
                    break;
                }
                c = temp.Substring(0, n);
                if (c != null && c != StringDecoder.ResolveCachedString(1265196957))
                    _arrAL.Add(c);
                temp = temp.Substring(n + s.Length);
            }

            string[] _SplitText = new string[_arrAL.Count];
            for (int i = 0; i < _SplitText.Length; i++)
            {
                _SplitText[i] = (string)_arrAL[i];
            }
            return (_SplitText);
        }

        /// <summary>
        /// Keeps every piece, including empty ones between adjacent separators: "a,,b" split on ","
        /// gives "a", "", "b". A trailing separator adds no final empty piece, because the loop
        /// stops once the remainder is empty.
        /// </summary>
        public static string[] SplitAll(this string text, string s)
        {
            int n;
            string c;
            ArrayList _arrAL = new ArrayList();
            string temp = text;
            while (temp.Length > 0)
            {
                n = temp.IndexOf(s);
                if (n <= -1)
                {
                    _arrAL.Add(temp);
                    break;
                }
                c = temp.Substring(0, n);
                _arrAL.Add(c);
                temp = temp.Substring(n + s.Length);
            }

            string[] _SplitText = new string[_arrAL.Count];
            for (int i = 0; i < _SplitText.Length; i++)
            {
                _SplitText[i] = (string)_arrAL[i];
            }
            return (_SplitText);
        }

        /// <summary>
        /// Drops the first character; an empty string makes Substring throw
        /// ArgumentOutOfRangeException, as it also does in StripLast.
        /// </summary>
        public static string StripFirst(this String s)
        {
            return s.Substring(1, s.Length - 1);
        }

        public static string StripLast(this String s)
        {
            return s.Substring(0, s.Length - 1);
        }

        /// <summary>
        /// Applies matrix to point through Point3D.Multiply, which includes any translation held in
        /// the matrix.
        /// </summary>
        internal static System.Windows.Media.Media3D.Point3D TransformPoint(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Media3D.Matrix3D matrix, int key1, int key2)
        {
            return System.Windows.Media.Media3D.Point3D.Multiply(point, matrix);
        }
    }
}
