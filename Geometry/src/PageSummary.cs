/*
 * Pairs an ArcSegment with a list of PendingSplit entries, renders the pair as text and orders
 * pairs by the segment's ordinal. Alongside sit static helpers that forward to WPF matrix, point
 * and color members and to a SlimDX line setting. PageSummaryComparer reads only GetOrdinal on
 * each Source, so sorting summaries with it puts them in ascending ordinal order.
 */
using System.Collections.Generic;

namespace Geometry
{
    internal sealed class PageSummary
    {
        public ArcSegment Source;
        public List<PendingSplit> Pages;

        public PageSummary(ArcSegment source, List<PendingSplit> pages)
        {
            this.Pages = pages;
            this.Source = source;
        }

        public override string ToString()
        {
            // The text is built from the source's ordinal and the page count. A Polygon2 tag adds
            // its Count through a second join.
            string text = ArcSegment.JoinParts(this.Source.GetOrdinal().ToString(), StringDecoder.DecryptString4(1188681632), this.Pages.Count, 552, 609);
            if (this.Source.GetTag() is Polygon2)
                text = ArcSegment.JoinParts(text, StringDecoder.DecodeString2(417595816), ((Polygon2)this.Source.GetTag()).Count, 222, 151);
            return text;
        }

        internal static void Pause(int milliseconds, int keyA, int keyB)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        internal static void SetM23(ref System.Windows.Media.Media3D.Matrix3D matrix, double value, int keyA, int keyB)
        {
            matrix.M23 = value;
        }

        internal static void SetAntialias(SlimDX.Direct3D9.Line line, bool antialias, int keyA, int keyB)
        {
            line.Antialias = antialias;
        }
    }

    internal sealed class PageSummaryComparer : IComparer<PageSummary>
    {
        public int Compare(PageSummary x, PageSummary y)
        {
            // GetOrdinal is called again for each test. Equal ordinals return 0, so a sort leaves
            // their relative order undecided.
            if (x.Source.GetOrdinal() < y.Source.GetOrdinal())
                return -1;
            if (x.Source.GetOrdinal() > y.Source.GetOrdinal())
                return 1;
            return 0;
        }

        internal static double GetZ(ref System.Windows.Media.Media3D.Point3D point, int keyA, int keyB)
        {
            return point.Z;
        }

        internal static System.Windows.Media.Color MakeColor(byte alpha, byte red, byte green, byte blue, int keyA, int keyB)
        {
            return System.Windows.Media.Color.FromArgb(alpha, red, green, blue);
        }

        internal static void TranslateMatrix(ref System.Windows.Media.Matrix matrix, double offsetX, double offsetY, int keyA, int keyB)
        {
            matrix.Translate(offsetX, offsetY);
        }

        internal static void SetMatrixElement(ref System.Windows.Media.Media3D.Matrix3D matrix, double value, int keyA, int keyB)
        {
            // The XOR of the two keys picks the element, and any other result leaves the matrix
            // unchanged. For example, keyA 1 and keyB 125 give 124, which sets M11.
            switch (keyB ^ keyA)
            {
                case 124:
                    matrix.M11 = value;
                    break;
                case 125:
                    matrix.M31 = value;
                    break;
                case 126:
                    matrix.M33 = value;
                    break;
            }
        }
    }
}
