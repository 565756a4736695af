/*
 * Extension helpers for lists of render batches: summing their counts, reading and writing them as
 * a count-prefixed sequence on binary streams, and turning face crossings into segment paths.
 * Small wrappers run a cursor, writer or theme action only when the XOR of their two int keys
 * equals a set value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static partial class ShapeExtensions
    {
        public static int SumCounts(this List<RenderBatch> batches)
        {
            var total = 0;
            // An empty list gives 0; the int total wraps on overflow in the default unchecked
            // context.
            foreach (RenderBatch batch in batches) total = total + batch.Count;
            return total;
        }

        public static List<RenderBatch> ReadPolygons(this BinaryReader reader)
        {
            RenderBatch batch;
            List<RenderBatch> result = new List<RenderBatch>();
            // The count is read before any batch, and a zero or negative count skips the loop and
            // returns an empty list.
            int count = SmoothingFilter.ReadInt(reader, 590, 556);
            for (int i = 0; i < count; i++)
            {
                batch = new RenderBatch();
                batch.Read(reader);
                result.Add(batch);
            }
            return result;
        }

        public static void WritePolygons(this BinaryWriter writer, List<RenderBatch> batches)
        {
            // Writes the batch count first, then each batch in list order.
            ItemListView.WriteValue(writer, batches.Count, 682, 731);

            foreach (RenderBatch batch in batches) batch.Write(writer);
        }

        public static void WriteNamedPolygons(this BinaryWriter writer, string name, List<RenderBatch> batches)
        {
            // The name goes ahead of the count-prefixed batch list.
            PageSettings2.WriteString(writer, name, 532, 600);
            writer.WritePolygons(batches);
        }

        public static List<SegmentPath> ProjectPolygons(this List<RenderBatch> batches, Point3D origin, Vector3D direction)
        {
            Point3D[] points;
            SegmentPath path = new SegmentPath();
            foreach (RenderBatch batch in batches)
            {
                foreach (MeshFace face in batch)
                {
                    // The direction's own length is passed alongside the direction.
                    points = face.Subdivide(origin, direction, PointMath.Length(direction), true);
                    // Only faces the cut crosses add a segment, taking the two returned
                    // points as its ends.
                    if (points.Length > 1) path.Add(new Arc2(points[0], points[1], null));
                }
            }
            // Segments from all batches go into one path before splitting, so with no crossed
            // faces the result comes from an empty path.
            return path.SplitIntoSubpaths();
        }

        internal static AppDomain GetCurrentDomain(int key1, int key2)
        {
            return AppDomain.CurrentDomain;
        }

        internal static void SetCursor(System.Windows.FrameworkElement element, System.Windows.Input.Cursor cursor, int key1, int key2)
        {
            // For example, keys 5 and 22 give 5 ^ 22 = 19, so the cursor is set; any other XOR
            // leaves it unchanged.
            switch (key2 ^ key1)
            {
                case 19: element.Cursor = cursor; break;
            }
        }

        internal static System.Drawing.Color CreateColor(int red, int green, int blue, int key1, int key2)
        {
            // Both the case and the fall-through return the same FromArgb color, so the keys do
            // not change the result.
            switch (key2 ^ key1)
            {
                case 10: return System.Drawing.Color.FromArgb(red, green, blue);
            }
            return System.Drawing.Color.FromArgb(red, green, blue);
        }

        internal static void CloseWriter(TextWriter writer, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 19: writer.Close(); break;
            }
        }

        internal static void ApplyTheme(Uri theme, int key1, int key2)
        {
            // For example, keys 100 and 8 give 108 and the theme changes; other pairs do nothing.
            switch (key2 ^ key1)
            {
                case 108: AvalonDock.ThemeFactory.ChangeTheme(theme); break;
            }
        }
    }
}
