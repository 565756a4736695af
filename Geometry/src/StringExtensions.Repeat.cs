/*
 * String helpers that slice around a token, cut to a length, split on a separator and drop end
 * characters, plus a point-transform wrapper. Truncate, Skip and TakeLast return the input
 * unchanged when the count falls outside the range from 0 up to, but not including, the
 * GetTextLength count. The token helpers return the input when the finder reports -1. The two
 * split methods share one loop: find the separator, take the slice before it, then continue from
 * just past it.
 */
using System;
using System.Collections;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static class StringExtensions
    {
        /// <summary>
        /// Inputs with a count above 1 have their first slice passed through MotionScript's helper
        /// and joined to the rest, taken from index 1. A single character is uppercased directly,
        /// and anything else, such as an empty string, comes back as is.
        /// </summary>
        public static string Capitalize(this string value)
        {
            if (RouteConnector2.GetTextLength(value, 939, 998) > 1)
            {
                return TORVITRO.Motion.MotionScript.Ⴈ(PathOutline.SliceText(value, 0, 1, 58, 15), 123, 74) + value.Substring(1, RouteConnector2.GetTextLength(value, 970, 903) - 1);
            }
            else
            {
                if (value.Length == 1)
                {
                    return value.ToUpper();
                }
                else
                {
                    return value;
                }
            }
        }

        public static string TakeBefore(this string value, string token)
        {
            int index;
            // A finder result of -1 means no match, and the whole value is returned.
            if (-1 != (index = DirectoryHelper.Ⴃ(value, token, 511, 391)))
            {
                return PathOutline.SliceText(value, 0, index, 510, 459);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// A length equal to the text count fails the check but returns the same text anyway, so
        /// only negative lengths truly bypass the cut.
        /// </summary>
        public static string Truncate(this string value, int length)
        {
            if (length >= 0 && length < RouteConnector2.GetTextLength(value, 72, 5))
            {
                return value.Substring(0, length);
            }
            else
            {
                return value;
            }
        }

        public static string TakeAfter(this string value, string token)
        {
            int index;
            if (-1 != (index = TORVITRO.Motion.MotionScript.Ⴗ(value, token, 984, 965)))
            {
                // This skips past the token: if the finder gives 4 and the token count is 2, the
                // result starts at index 6. It works the same as TakeAfterToken except that the
                // index comes from a different finder.
                return value.Substring(index + RouteConnector2.GetTextLength(token, 234, 167));
            }
            else
            {
                return value;
            }
        }

        public static string TakeAfterToken(this string value, string token)
        {
            int index;
            if (-1 != (index = DirectoryHelper.Ⴃ(value, token, 154, 226)))
            {
                return value.Substring(index + RouteConnector2.GetTextLength(token, 181, 248));
            }
            else
            {
                return value;
            }
        }

        public static string Skip(this string value, int count)
        {
            // A count of 0 passes the check, and Substring(0) returns the full text.
            if (count >= 0 && count < RouteConnector2.GetTextLength(value, 649, 708))
            {
                return value.Substring(count);
            }
            else
            {
                return value;
            }
        }

        public static string TakeLast(this string value, int count)
        {
            if (count >= 0 && count < RouteConnector2.GetTextLength(value, 415, 466))
            {
                // With a text count of 8 and a count of 3, this takes the characters from index 5
                // to the end.
                return value.Substring(RouteConnector2.GetTextLength(value, 1000, 933) - count, count);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Pieces, including the final remainder, are kept only if they pass the MatchesName check,
        /// so rejected pieces leave no gap in the result. A trailing separator leaves an empty
        /// rest, which ends the loop without adding an empty last piece.
        /// </summary>
        public static string[] SplitOn(this string value, string separator)
        {
            ArrayList parts = new ArrayList();
            string rest = value;
            int index;
            string part;
            while (RouteConnector2.GetTextLength(rest, 687, 738) > 0)
            {
                // Any negative index counts as not found, and the remaining text is handled as the
                // last piece.
                if (-1 >= (index = DirectoryHelper.Ⴃ(rest, separator, 882, 778)))
                {
                    if (null != rest)
                    {
                        if (Drill2.MatchesName(rest, StringDecoder.ResolveString(1296867048), 631, 592))
                        {
                            HatchEntity.AddToArrayList(parts, rest, 857, 832);
                        }
                    }
                    break;
                }
                if (null != (part = PathOutline.SliceText(rest, 0, index, 1015, 962)))
                {
                    if (Drill2.MatchesName(part, StringDecoder.DecodeString5(1122166639), 694, 657))
                    {
                        HatchEntity.AddToArrayList(parts, part, 131, 154);
                    }
                }
                rest = VectorGeometry.SkipChars(rest, index + RouteConnector2.GetTextLength(separator, 688, 765), 277, 325);
            }
            string[] result = new string[parts.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (string) parts[i];
            }
            return result;
        }

        /// <summary>
        /// Unlike SplitOn, every piece is added unfiltered, including slices between adjacent
        /// separators. A trailing separator still adds no empty final piece, because the loop stops
        /// once rest is empty.
        /// </summary>
        public static string[] SplitEach(this string value, string separator)
        {
            ArrayList parts = new ArrayList();
            string rest = value;
            int index;
            while (RouteConnector2.GetTextLength(rest, 760, 693) > 0)
            {
                if (-1 >= (index = DirectoryHelper.Ⴃ(rest, separator, 743, 671)))
                {
                    HatchEntity.AddToArrayList(parts, rest, 176, 169);
                    break;
                }
                string part = PathOutline.SliceText(rest, 0, index, 279, 290);
                HatchEntity.AddToArrayList(parts, part, 549, 572);
                rest = VectorGeometry.SkipChars(rest, index + RouteConnector2.GetTextLength(separator, 18, 95), 264, 344);
            }
            string[] result = new string[EventRaiser.Ⴓ(parts, 586, 573)];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (string) parts[i];
            }
            return result;
        }

        public static string TrimFirst(this string value)
        {
            // The length argument is the count minus 1, so value needs at least one character.
            return value.Substring(1, RouteConnector2.GetTextLength(value, 809, 868) - 1);
        }

        public static string TrimLast(this string value)
        {
            return value.Substring(0, RouteConnector2.GetTextLength(value, 1015, 954) - 1);
        }

        internal static Point3D TransformPoint(Point3D point, Matrix3D matrix, int key1, int key2)
        {
            // Point3D.Multiply applies the whole matrix, translation included, because it
            // transforms a point rather than a vector.
            return Point3D.Multiply(point, matrix);
        }
    }
}
