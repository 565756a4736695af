/*
 * Builds 2D construction geometry for the layout and prepares documents for it. BuildBranches
 * places bands of a given width, bounded by an inner and an outer circle, around the origin.
 * BuildPetals traces one tooth profile from a module and repeats it along X as a single polyline.
 * Render and RenderMirrored commit pending text, image and dimension items and invalidate the
 * others. Prepare titles a document from its settings and registers it. The static helpers forward
 * to PdfSharp drawing, a folder dialog and Direct3D present parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using PririTra.Script;
using PdfSharp.Drawing;
using SlimDX.Direct3D9;

namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        /// <summary>
        /// Returns four shapes per band: two polygons and two edge lines. The first band lies
        /// between the lines y = ±width/2, with its lower edge rotated by one step. Each return
        /// path calls EndUpdate to pair the BeginUpdate.
        /// </summary>
        public List<Shape2> BuildBranches(double width, double count, double radius)
        {
            this.BeginUpdate();
            List<Shape2> list = new List<Shape2>();
            Point3D point3D = default(Point3D);
            // A count of 1 or less, or NaN, gives an empty list.
            if (!(count > 1.0))
            {
                this.EndUpdate();
                return list;
            }
            double spokeWidth = width;
            // The inner radius is 1.5 × width, so the hub clears the band. For example, width 10
            // gives an inner radius of 15.
            double innerRadius = width / 2.0 + spokeWidth;
            double outerRadius = radius;
            // For example, count 4 gives a step of 90 degrees.
            double angle = 360.0 / count;
            Line2 line = new Line2(new Point3D(0.0, spokeWidth / 2.0, 0.0), new Point3D(10.0, spokeWidth / 2.0, 0.0));
            // The horizontal line at y = width/2 meets a circle centred on the origin twice only
            // when the radius exceeds width/2. For example, at radius 15 and y = 5, the hits are
            // at x = ±√200 ≈ ±14.14.
            Point3D[] upperInnerHits = line.IntersectCircle(point3D, innerRadius);
            Point3D[] upperOuterHits = line.IntersectCircle(point3D, outerRadius);
            Line2 line2 = new Line2(new Point3D(0.0, 0.0 - spokeWidth / 2.0, 0.0), new Point3D(10.0, 0.0 - spokeWidth / 2.0, 0.0));
            Point3D[] lowerInnerHits = line2.IntersectCircle(point3D, innerRadius);
            Point3D[] lowerOuterHits = line2.IntersectCircle(point3D, outerRadius);
            // Only the upper hits are checked. The lower line mirrors the upper one across the X
            // axis, so it meets each circle the same number of times.
            if (upperInnerHits.Length != 2 || upperOuterHits.Length != 2)
            {
                this.EndUpdate();
                return list;
            }
            // Of each hit pair, the hit whose ReadPointX value is positive is kept.
            Point3D point3D4 = (CoordinateReader.ReadPointX(ref upperInnerHits[0], 845, 810) > 0.0) ? upperInnerHits[0] : upperInnerHits[1];
            Point3D point3D5 = (CoordinateReader.ReadPointX(ref upperOuterHits[0], 393, 494) > 0.0) ? upperOuterHits[0] : upperOuterHits[1];
            // The lower corners are rotated by one step, so the first band's edges span from y =
            // +width/2 to the next band's lower line.
            Point3D point3D6 = PointMath.Rotate(point3D, angle, (CoordinateReader.ReadPointX(ref lowerInnerHits[0], 828, 859) > 0.0) ? lowerInnerHits[0] : lowerInnerHits[1]);
            Point3D point3D7 = PointMath.Rotate(point3D, angle, (CoordinateReader.ReadPointX(ref lowerOuterHits[0], 547, 580) > 0.0) ? lowerOuterHits[0] : lowerOuterHits[1]);
            Shape2 item = this.AddPolygon(point3D4, point3D6, point3D, false);
            Shape2 item2 = this.AddPolygon(point3D5, point3D7, point3D, false);
            Shape2 item3 = this.AddLineBetween(point3D4, point3D5);
            Shape2 item4 = this.AddLineBetween(point3D6, point3D7);
            list.Add(item);
            list.Add(item2);
            list.Add(item3);
            list.Add(item4);
            // This adds count - 1 more rotated copies at angle × (i + 1). A fractional count
            // rounds the number of copies up; for example, 4.5 gives four copies.
            for (int i = 0; i < count - 1.0; i++)
            {
                Shape2 item5 = this.AddPolygon(PointMath.Rotate(point3D, angle + i * angle, point3D4), PointMath.Rotate(point3D, angle + i * angle, point3D6), PointMath.Rotate(point3D, angle + i * angle, point3D), false);
                Shape2 item6 = this.AddPolygon(PointMath.Rotate(point3D, angle + i * angle, point3D5), PointMath.Rotate(point3D, angle + i * angle, point3D7), PointMath.Rotate(point3D, angle + i * angle, point3D), false);
                Shape2 item7 = this.AddLineBetween(PointMath.Rotate(point3D, angle + i * angle, point3D4), PointMath.Rotate(point3D, angle + i * angle, point3D5));
                Shape2 item8 = this.AddLineBetween(PointMath.Rotate(point3D, angle + i * angle, point3D6), PointMath.Rotate(point3D, angle + i * angle, point3D7));
                list.Add(item5);
                list.Add(item6);
                list.Add(item7);
                list.Add(item8);
            }
            this.EndUpdate();
            return list;
        }

        /// <summary>
        /// The profile starts at the origin, rises along a flank line toward the tip height, and is
        /// mirrored across a line through a point offset by π × module / 4. It then closes with an
        /// arc down to y = 0. Copies are spaced one pitch (π × module) apart.
        /// </summary>
        public Shape2 BuildPetals(double module, int teethCount, double angle, double heightFactor, double offset)
        {
            double angleStepUnit = 0.01;
            double toothModule = module;
            // The tip line sits at 2 × module + (heightFactor - 1) × module = (1 + heightFactor) ×
            // module.
            double tipHeightFactor = heightFactor - 1.0;
            Point3D origin = default(Point3D);
            // The flank direction is 'angle - 90' degrees from the origin, and the flank is then
            // cut at y = 2 × module.
            Point3D point3D = PointMath.Polar(origin, angle - 90.0, 2.0 * toothModule);
            Line2 line = new Line2(new Point3D(0.0, 2.0 * toothModule, 0.0), new Point3D(10.0, 2.0 * toothModule, 0.0));
            Line2 flankLine = new Line2(origin, point3D);
            point3D = line.Intersect(flankLine);
            Point3D point3D2 = PointMath.Polar(PointMath.Midpoint(origin, point3D), 0.0, Math.PI * toothModule / 4.0);
            Point3D point3D3 = new Point3D(CoordinateReader.ReadPointX(ref point3D2, 521, 622), MainWindow.ReadPointY(ref point3D2, 835, 877) + 10.0, 0.0);
            // The mirror line runs through point3D2 and a point 10 units higher in the read Y, so
            // flank points reflected across it form the opposite side of the tooth.
            Line2 line2 = new Line2(point3D2, point3D3);
            Line2 line3 = new Line2(new Point3D(0.0, 2.0 * toothModule + tipHeightFactor * toothModule, 0.0), new Point3D(10.0, 2.0 * toothModule + tipHeightFactor * toothModule, 0.0));
            point3D = line3.Intersect(flankLine);
            Point3D point3D4 = line2.Reflect(point3D);
            Point3D point3D5 = line2.Reflect(origin);
            Line2 pitchLine = new Line2(new Point3D(0.0, toothModule, 0.0), new Point3D(10.0, toothModule, 0.0));
            pitchLine.Intersect(flankLine);
            // This finds where the mirrored flank crosses the pitch line y = module. Shifting that
            // point by π × module / 4 gives the X of point3D8, which ends the profile at y = 0.
            Point3D point3D6 = pitchLine.Intersect(new Line2(point3D4, point3D5));
            Point3D point3D7 = PointMath.Polar(point3D6, 0.0, Math.PI * toothModule / 4.0);
            Point3D point3D8 = new Point3D(CoordinateReader.ReadPointX(ref point3D7, 702, 729) + CoordinateReader.ReadPointX(ref point3D7, 4, 99) - CoordinateReader.ReadPointX(ref point3D5, 517, 610), 0.0, 0.0);
            List<Point3D> list = new List<Point3D>();
            list.Add(origin);
            list.Add(point3D);
            list.Add(point3D4);
            list.Add(point3D5);
            Point3D point3D9 = point3D5;
            Point3D point3D10 = point3D8;
            Point3D point3D11 = PointMath.Midpoint(point3D9, point3D10);
            // The arc centre is where the perpendicular to the mirrored flank at point3D5 meets
            // the line through the midpoint of point3D5 and point3D8, 10 units up in the read Y.
            // The arc therefore leaves the flank tangentially.
            point3D11 = new Line2(point3D4, point3D5).PerpendicularThrough(point3D5).Intersect(new Line2(point3D11, new Point3D(CoordinateReader.ReadPointX(ref point3D11, 602, 573), MainWindow.ReadPointY(ref point3D11, 188, 146) + 10.0, 0.0)));
            double sampleAngle = CurveMath.ToRadians(360.0 - PointMath.Angle(point3D11, point3D9));
            double endAngle = CurveMath.ToRadians(360.0 - PointMath.Angle(point3D11, point3D10));
            // The loop adds a sample before it tests the angle, so at least one arc point is
            // always added. The step is 0.01 × 20 = 0.2 radians.
            while (true)
            {
                list.Add(new Point3D(PointMath.Distance(point3D11, point3D9) * ScriptPlotter.CosOrSqrt(sampleAngle, 75, 39) + CoordinateReader.ReadPointX(ref point3D11, 913, 1014), PointMath.Distance(point3D11, point3D9) * Layer.Sine(sampleAngle, 401, 402) + MainWindow.ReadPointY(ref point3D11, 752, 734), 0.0));
                sampleAngle += angleStepUnit * 20.0;
                if (sampleAngle >= endAngle)
                {
                    break;
                }
            }
            list.Add(point3D8);
            double pitch = Math.PI * toothModule;
            List<Point3D> toothCopies = new List<Point3D>();
            // Copy i is shifted by i × pitch. For example, module 2 and teethCount 3 add copies at
            // X + 6.283 and X + 12.566. A teethCount of 1 or less leaves one profile.
            for (int i = 1; i < teethCount; i++)
            {
                foreach (Point3D item in list)
                {
                    Point3D point = item;
                    toothCopies.Add(new Point3D(CoordinateReader.ReadPointX(ref point, 27, 124) + i * pitch, MainWindow.ReadPointY(ref point, 48, 30), 0.0));
                }
            }
            list.AddRange(toothCopies);
            // A positive offset lifts every point. Three points then close the outline: one down
            // to y = 0 under the last point, one at the origin, and a copy of the first point.
            if (offset > 0.0)
            {
                for (int pointIndex = 0; pointIndex < list.Count; pointIndex++)
                {
                    Point3D point3D12 = list[pointIndex];
                    list[pointIndex] = new Point3D(CoordinateReader.ReadPointX(ref point3D12, 921, 1022), MainWindow.ReadPointY(ref point3D12, 780, 802) + offset, 0.0);
                }
                list.Add(new Point3D(list[list.Count - 1].X, 0.0, 0.0));
                list.Add(new Point3D(0.0, 0.0, 0.0));
                list.Add(PointMath.Copy(list[0]));
            }
            PolylineShape shape = new PolylineShape(StringDecoder.DecodeString2(673209530), DefaultStyle, true);
            shape.Points2().AddRange(list);
            // The points are committed before the renderer is attached.
            shape.Commit();
            shape.Renderer(this.GetRenderer());
            return shape;
        }

        public override void Render()
        {
            // Text, image and dimension items are committed. Every other pending item is
            // invalidated instead.
            foreach (Shape2 item in PendingItems)
            {
                if (item.Layout() == ShapeKind.Text)
                {
                    item.Commit();
                    continue;
                }
                if (item.Layout() == ShapeKind.Image)
                {
                    item.Commit();
                    continue;
                }
                if (item.Layout() == ShapeKind.Dimension)
                {
                    item.Commit();
                    continue;
                }
                item.Invalidate();
            }
        }

        public override void RenderMirrored()
        {
            // RenderMirrored applies the same per-kind handling as Render to PendingItems.
            foreach (Shape2 item in PendingItems)
            {
                if (item.Layout() == ShapeKind.Text)
                {
                    item.Commit();
                    continue;
                }
                if (item.Layout() == ShapeKind.Image)
                {
                    item.Commit();
                    continue;
                }
                if (item.Layout() == ShapeKind.Dimension)
                {
                    item.Commit();
                    continue;
                }
                item.Invalidate();
            }
        }

        public Document3 Prepare(Document3 document)
        {
            // The title source falls back in order: the keyed setting, then the first setting's
            // value, then a resolved resource string.
            string text = document.Settings.Lookup(Localizer.ResourceLookup.GetKey());
            if (text == null)
            {
                if (document.Settings.Count > 0)
                {
                    text = document.Settings[0].GetValue();
                }
                else
                {
                    text = StringDecoder.ResolveString2(2082974109);
                }
            }
            // The title comes from the base name of the chosen value. The document is flagged as
            // changed, the layout is rebuilt, and only then is the document added to the file
            // tree.
            document.Title = Encoder.Convert(PathHelper.GetBaseName(text), 177, 237);
            document.HasChanges = true;
            this.Rebuild();
            FileTree.Instance.AddItem(document);
            return document;
        }

        internal static void PaintPolygon(XGraphics graphics, XPen pen, XPoint[] points, int key1, int key2)
        {
            // Draws the points as a closed polygon outline with the pen.
            graphics.DrawPolygon(pen, points);
        }

        internal static void ConfigureFolderDialog(FolderBrowserDialog dialog, string value, int key1, int key2)
        {
            // The two keys, combined by XOR, decide whether the value becomes the selected path or
            // the dialog description.
            if ((key2 ^ key1) == 54)
            {
                dialog.SelectedPath = value;
            }
            else
            {
                dialog.Description = value;
            }
        }

        internal static void Resources(PresentParameters parameters, bool windowed, int key1, int key2)
        {
            // Sets the present parameters' Windowed flag.
            parameters.Windowed = windowed;
        }
    }
}
