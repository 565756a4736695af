/*
 * Builds 2D outline geometry around the origin and registers documents. CreateSpokes returns the
 * pieces of a ring of spoke gaps between BeginUpdate and EndUpdate. CreateProfile returns one
 * polyline made of two straight flanks and a sampled arc, repeated along X. Undo and Redo both
 * walk the shared finishedContours collection. A few static helpers ignore or compare two integer
 * keys to choose what to do.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Returns an empty list when count is at most 1 or the upper spoke edge does not cross
        /// both circles. Otherwise it returns four items per sector: two items from CreatePolygon
        /// and two from CreateRectangleBetween, for count sectors.
        /// </summary>
        public List<DrawingItem> CreateSpokes(double width, double count, double radius)
        {
            BeginUpdate();
            List<DrawingItem> items = new List<DrawingItem>();

            if (count > 1)
            {
                double spokeWidth = width;
                // The inner radius is 1.5 times the width, so for width 2 the spokes start at
                // radius 3.
                double innerRadius = width / 2 + spokeWidth;
                double outerRadius = radius;
                // Sector angle in degrees; for count 4 each sector spans 90.
                double step = 360 / count;

                // The spoke's two edges are horizontal lines at y = +width/2 and y = -width/2;
                // each is cut with the inner and outer circle.
                Line2 upperLine = new Line2(new Point3D(0, spokeWidth / 2, 0), new Point3D(10, spokeWidth / 2, 0));
                var upperInner = upperLine.IntersectCircle(new Point3D(0, 0, 0), innerRadius);
                var upperOuter = upperLine.IntersectCircle(new Point3D(0, 0, 0), outerRadius);

                Line2 lowerLine = new Line2(new Point3D(0, -spokeWidth / 2, 0), new Point3D(10, -spokeWidth / 2, 0));
                var lowerInner = lowerLine.IntersectCircle(new Point3D(0, 0, 0), innerRadius);
                var lowerOuter = lowerLine.IntersectCircle(new Point3D(0, 0, 0), outerRadius);

                // Only the upper intersections are checked; the lower ones are indexed on the
                // assumption that they mirror them.
                if (upperInner.Length == 2 && upperOuter.Length == 2)
                {
                    // Of the two crossings, the one with positive X lies on the spoke along +X.
                    var innerStart = upperInner[0].X > 0 ? upperInner[0] : upperInner[1];
                    var outerStart = upperOuter[0].X > 0 ? upperOuter[0] : upperOuter[1];

                    // The sector ends at the lower edge of the next spoke, so the lower crossings
                    // are rotated by one step.
                    var innerEnd = VectorMath.RotateAround(new Point3D(0, 0, 0), step, lowerInner[0].X > 0 ? lowerInner[0] : lowerInner[1]);
                    var outerEnd = VectorMath.RotateAround(new Point3D(0, 0, 0), step, lowerOuter[0].X > 0 ? lowerOuter[0] : lowerOuter[1]);

                    var innerArc = CreatePolygon(innerStart, innerEnd, new Point3D(0, 0, 0), false);
                    var outerArc = CreatePolygon(outerStart, outerEnd, new Point3D(0, 0, 0), false);

                    var startEdge = CreateRectangleBetween(innerStart, outerStart);
                    var endEdge = CreateRectangleBetween(innerEnd, outerEnd);

                    items.Add(innerArc);
                    items.Add(outerArc);

                    items.Add(startEdge);
                    items.Add(endEdge);


                    // The sector at angle zero is already added, so count - 1 rotated copies at
                    // step, 2·step, … complete the ring; rotating the origin about itself leaves
                    // it at the origin.
                    for (int i = 0; i < count - 1; ++i)
                    {
                        var rotatedInnerArc = CreatePolygon(VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, innerStart), VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, innerEnd), VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, new Point3D(0, 0, 0)), false);
                        var rotatedOuterArc = CreatePolygon(VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, outerStart), VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, outerEnd), VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, new Point3D(0, 0, 0)), false);
                        var rotatedStartEdge = CreateRectangleBetween(VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, innerStart), VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, outerStart));
                        var rotatedEndEdge = CreateRectangleBetween(VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, innerEnd), VectorMath.RotateAround(new Point3D(0, 0, 0), step + i * step, outerEnd));
                        items.Add(rotatedInnerArc);
                        items.Add(rotatedOuterArc);
                        items.Add(rotatedStartEdge);
                        items.Add(rotatedEndEdge);
                    }
                                       
                }
            }

            EndUpdate();
            return items;
        }

        /// <summary>
        /// Builds one period from flank, mirrored flank and arc, then appends count - 1 copies
        /// shifted by πr each, where r is pitch.
        /// </summary>
        public DrawingItem CreateProfile(double pitch, int count, double angle, double height, double offset)
        {
            double angleStep = 0.01;
            double radius = pitch;
            double extraRows = height - 1;

            Point3D origin = new Point3D(0, 0, 0);
            // First pass uses a flank of height 2r only to place the vertical mirror line; top is
            // recomputed below for the full height.
            Point3D top = VectorMath.PolarOffset(origin, angle - 90, 2 * radius);
            var guide = new Line2(new Point3D(0, 2 * radius, 0), new Point3D(10, 2 * radius, 0));
            var flank = new Line2(origin, top);
            top = guide.IntersectWith(flank);
            // The mirror axis is vertical, a quarter of πr to the right of the flank's midpoint.
            var mirrorStart = VectorMath.PolarOffset(VectorMath.Midpoint(origin, top), 0, Math.PI * radius / 4);
            var mirrorEnd = new Point3D(mirrorStart.X, mirrorStart.Y + 10, 0);
            var mirror = new Line2(mirrorStart, mirrorEnd);

            // Final flank height is 2r + (height - 1)·r, so height 1 gives 2r and height 3 gives
            // 4r.
            guide = new Line2(new Point3D(0, 2 * radius + extraRows * radius, 0), new Point3D(10, 2 * radius + extraRows * radius, 0));
            top = guide.IntersectWith(flank);
            var mirroredTop = mirror.ReflectPoint(top);
            var mirroredOrigin = mirror.ReflectPoint(origin);

            var middle = new Line2(new Point3D(0, radius, 0), new Point3D(10, radius, 0));
            var crossing = middle.IntersectWith(new Line2(mirroredTop, mirroredOrigin));
            var shifted = VectorMath.PolarOffset(crossing, 0, Math.PI * radius / 4);

            // The end point reflects mirroredOrigin's X about shifted.X and lies on y = 0.
            var end = new Point3D(shifted.X + shifted.X - mirroredOrigin.X, 0, 0);

            List<Point3D> points = new List<Point3D>();
            points.Add(origin);
            points.Add(top);
            points.Add(mirroredTop);
            points.Add(mirroredOrigin);

            var arcStart = mirroredOrigin;
            var arcEnd = end;
            var center = VectorMath.Midpoint(arcStart, arcEnd);

            // The arc centre lies on the normal to the mirrored flank at mirroredOrigin and on the
            // vertical through the midpoint of the arc's endpoints, so the arc meets the flank at
            // a right angle there.
            var normal = new Line2(mirroredTop, mirroredOrigin).PerpendicularThrough(mirroredOrigin);
            center = normal.IntersectWith(new Line2(center, new Point3D(center.X, center.Y + 10, 0)));

            var current = Tolerances.NormalizeAngle(360 - VectorMath.Angle(center, arcStart));
            var last = Tolerances.NormalizeAngle(360 - VectorMath.Angle(center, arcEnd));

            // The do-while adds at least one arc point even when current is not below last; each
            // pass advances 0.2 degrees.
            do
            {
                var x = VectorMath.Distance(center, arcStart) * CurveGeometry.CosDegrees(current) + center.X;
                var y = VectorMath.Distance(center, arcStart) * Sine.Evaluate(current, 553, 584) + center.Y;
                points.Add(new Point3D(x, y, 0));
                current += angleStep * 20;
            }
            while (current < last);

            points.Add(end);
            double period = Math.PI * radius;
            List<Point3D> copies = new List<Point3D>();
            // When count is 1 or less no copies are made.
            for (int n = 1; n < count; n++)
            {
                foreach (var point in points)
                {
                    copies.Add(new Point3D(point.X + n * period, point.Y, 0));
                }
            }
            points.AddRange(copies);

            // A positive offset lifts the profile and closes it down to y = 0, back to the origin
            // and to a copy of the first point.
            if (offset > 0)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    points[i] = new Point3D(points[i].X, points[i].Y + offset, 0);
                }
                points.Add(new Point3D(points[points.Count - 1].X, 0, 0));
                points.Add(new Point3D(0, 0, 0));
                points.Add(VectorMath.Clone(points[0]));
            }

            // The polyline is bound to the builder's document and gets GetLayer's layer after
            // Finish.
            PolylineItem profile = new PolylineItem(StringDecoder.DecryptString(1890623625), document, true);
            profile.Points.AddRange(points);
            profile.Finish();
            profile.Layer = GetLayer();

            return profile;
        }


        /// <summary>
        /// Undo and Redo run the same steps: contours whose Transform is Curve, Bezier or Polyline
        /// get Finish, and every contour gets Reset2.
        /// </summary>
        public override void Undo()
        {
            foreach (var item in finishedContours)
            {
                if (item.Transform == ElementKind.Curve)
                {
                    item.Finish();
                }
                if (item.Transform == ElementKind.Bezier)
                {
                    item.Finish();
                }
                if (item.Transform == ElementKind.Polyline)
                {
                    item.Finish();
                }
                item.Reset2();
            }
        }

        public override void Redo()
        {
            foreach (var item in finishedContours)
            {
                if (item.Transform == ElementKind.Curve)
                {
                    item.Finish();
                }
                if (item.Transform == ElementKind.Bezier)
                {
                    item.Finish();
                }
                if (item.Transform == ElementKind.Polyline)
                {
                    item.Finish();
                }
                item.Reset2();
            }
        }

        public DrawingDocument2 RegisterDocument(DrawingDocument2 document)
        {
            // The title falls back in order: the creator entry, then the first entry's value, then
            // a default string.
            string title = document.Entries.FindValue(Localizer.Creator.GetKey());
            if (title == null)
            {
                if (document.Entries.Count > 0)
                {
                    title = document.Entries[0].GetValue();
                }
                else
                {
                    title = StringDecoder.DecodeString2(1906432794);
                }
            }

            // The title passes through PathHelper2.Normalize, then ReadSource. The document is
            // marked dirty, the view invalidated and the same instance added to
            // FileManager.Instance and returned.
            document.Title = VertexBufferManager2.ReadSource(PathHelper2.Normalize(title), 327, 281);
            document.IsDirty = true;
            Invalidate();
            FileManager.Instance.AddItem(document);
            return document;
        }

        /// <summary>
        /// Runs StringDecoder.Initialize once, before any member of ClusterBuilder is first used,
        /// so the StringDecoder calls in this class come after it.
        /// </summary>
        [SecuritySafeCritical]
        static ClusterBuilder()
        {
            StringDecoder.Initialize();
        }
        /// <summary>
        /// Both keys are ignored; the result is Enum.GetNames for the type.
        /// </summary>
        internal static string[] GetEnumNames(System.Type type, int key1, int key2)
        {
            return Enum.GetNames(type);
        }
        /// <summary>
        /// Sets Left when key1 XOR key2 equals 102; any other pair sets Top.
        /// </summary>
        internal static void SetWindowPosition(Window window, double value, int key1, int key2)
        {
            if ((key2 ^ key1) == 102)
            {
                window.Left = value;
            }
            else
            {
                window.Top = value;
            }
        }
        /// <summary>
        /// Subscribes to MouseDown when key1 XOR key2 equals 33; otherwise the handler goes on
        /// PreviewMouseUp.
        /// </summary>
        internal static void AttachMouseHandler(UIElement element, MouseButtonEventHandler handler, int key1, int key2)
        {
            if ((key2 ^ key1) == 33) element.MouseDown += handler;
            else
                element.PreviewMouseUp += handler;
        }
    }
}
