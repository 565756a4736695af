/*
 * Serializes the builder's state to a binary stream and generates a closed gear outline from
 * involute geometry. WriteTo emits labeled sections in a fixed order: view state, layers, entries,
 * then a version string and a trailing string, so the write order is the format. BuildOutline
 * samples one tooth flank, adds a tip, mirrors the flank about the tooth axis and joins it to the
 * next tooth with a root arc. It then repeats that tooth round the circle and returns the result
 * as a closed polyline on the active layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {

        public void WriteTo(BinaryWriter bw)
        {

            //Parameters
            RouteGenerator.WriteLabel(bw, StringDecoder.DecodeString4(1467998822), 296, 292);
            // With no zoom view, a new ZoomView is created and its state written, so the view
            // section still has content after its label.
            if (zoomView != null)
            {
                zoomView.GetView().WriteState(bw);
            }
            else
            {
                ViewBase view = new ZoomView(null);
                view.WriteState(bw);
            }
            RouteGenerator.WriteLabel(bw, StringDecoder.DecodeString6(224054154), 368, 380);
            layers.WriteItems(bw);


            RouteGenerator.WriteLabel(bw, StringDecoder.DecryptString2(687115412), 122, 118);
            entries.SaveContent(bw);
            // The version goes through the fixed-width string helper; the final plain Write puts a
            // length-prefixed string after it.
            BinaryHelper.WriteStringFix(bw, StringDecoder.DecodeString2(1906432730), CurrentVersion);
            bw.Write(StringDecoder.DecodeString4(1467999106));
        }

        public DrawingItem BuildOutline(double module, int teeth, double pressureAngle, int kind, double reserved1,
            int pitchOffset, int outerOffset, double dedendumFactor, double reserved2, double reserved3, double reserved4,
            bool reservedFlag, double toolDiameter)
        {
            List<Point3D> points = new List<Point3D>();

            Point3D center = new Point3D();

            // Step of the involute roll angle, in radians. The root arc steps twenty times this,
            // 0.2 rad.
            double resolution = 0.01; //path resolution

            double px = 0;
            double py = 0;

            // Point reduction tolerance of 0.5 mm in the current unit
            double tolerance;
            // 0.01968503937007874 is 0.5 / 25.4, the same half millimetre expressed in inches.
            if (unit == TORVITRO.GraphicsUnit.Millimeter) { tolerance = 0.5; }
            else { tolerance = 0.01968503937007874; }

            // Example: module 2, teeth 20, both offsets 0 and 2, dedendumFactor 1.25, pressure
            // angle 20 give a pitch radius of 20, an outer radius of 22, a root radius of 17.5 and
            // a base radius of about 18.79.
            double pitchDiameter = module * (teeth + pitchOffset);
            double pitchRadius = pitchDiameter / 2;
            double outerDiameter = (teeth + outerOffset) * module;
            double outerRadius = outerDiameter / 2;
            double rootRadius = pitchRadius - dedendumFactor * module;
            double baseDiameter = pitchDiameter * Math.Cos(Tolerances.ToRadians(pressureAngle));
            double baseRadius = baseDiameter / 2;

            // Involute function at the outer and the pitch circle
            double outerTan = Math.Sqrt((outerRadius * outerRadius - baseRadius * baseRadius) / (baseRadius * baseRadius));
            // Each value is tan(a) - a, the involute function. In the example the outer value is
            // about 0.0620 and the pitch value about 0.0149.
            double outerInvolute = outerTan - Math.Atan(outerTan);
            double pitchTan = Math.Sqrt((pitchRadius * pitchRadius - baseRadius * baseRadius) / (baseRadius * baseRadius));
            double pitchInvolute = pitchTan - Math.Atan(pitchTan);

            double involuteDelta = outerInvolute - pitchInvolute;
            double halfPitchAngle = Math.PI * module / pitchDiameter;
            // In the example halfPitchAngle = pi*2/40 = 0.1571 and the delta is 0.0471, so the tip
            // spans about 0.0629 rad.
            double tipAngle = halfPitchAngle - 2 * involuteDelta;

            // In degrees, because VectorMath.Rotate is later given this value; 20 teeth give 18.
            double toothAngle = 360f / teeth;

            // When the root circle lies inside the base circle, where the involute cannot start,
            // the flank begins with a radial segment. Kind 0 also starts it at the root radius.
            if (rootRadius < baseRadius && toolDiameter <= 0)
            {
                if (kind == 0)
                    points.Add(new Point3D(rootRadius, 0, 0));
                points.Add(new Point3D(baseRadius, 0, 0));
            }

            // Involute flank
            double angle = 0;
            px = baseRadius;
            py = 0;
            Point3D current = new Point3D();
            Point3D lastRoot = new Point3D();
            Point3D lastTip = new Point3D();
            Point3D firstBeyondTip = new Point3D();
            bool tipFound = false;
            bool beyondTipFound = false;
            double distance;

            do
            {
                // This is the involute of the base circle at roll angle 'angle', starting at
                // (baseRadius, 0) and moving clockwise.
                px = baseRadius * Math.Cos(angle) + baseRadius * angle * Math.Sin(angle);
                py = baseRadius * Math.Sin(angle) - baseRadius * angle * Math.Cos(angle);
                angle += resolution;
                current = new Point3D(px, py, 0);
                distance = VectorMath.Distance(center, current);

                if (distance > rootRadius && distance <= outerRadius)
                {
                    // A positive toolDiameter drops points within half the tool diameter of the
                    // outer circle, or of the root circle for kind 1.
                    if (toolDiameter <= 0
                        || (kind != 1 && distance <= outerRadius - toolDiameter / 2)
                        || (kind == 1 && distance > rootRadius + toolDiameter / 2))
                    {
                        points.Add(new Point3D(px, py, 0));
                    }
                }

                // lastRoot keeps the latest sample still inside the root circle or the kind 1 tool
                // band, for the root intersection below.
                if (distance < rootRadius || (toolDiameter > 0 && distance < rootRadius + toolDiameter / 2 && kind == 1))
                    lastRoot = current;

                // lastTip and firstBeyondTip bracket where the flank crosses the circle at
                // outerRadius - toolDiameter/2.
                if (toolDiameter > 0 && distance <= outerRadius - toolDiameter / 2 && kind != 1)
                {
                    lastTip = current;
                    tipFound = true;
                }
                else if (tipFound && !beyondTipFound)
                {
                    firstBeyondTip = current;
                    beyondTipFound = true;
                }
            } while (distance <= outerRadius);

            // Sampling stops at the first point past the outer radius, which is never added.
            // Simplify thins the list within the tolerance.
            PathMath.Simplify(points, tolerance);

            // Extend the flank down to the root circle
            if (kind == 0 && VectorMath.Distance(center, points[0]) > rootRadius)
            {
                // The root hit kept is the one whose X lies between lastRoot and the first flank
                // point; otherwise the other hit is used.
                Line2 rootLine = new Line2(lastRoot, points[0]);
                Point3D[] rootHits = rootLine.IntersectCircle(center, rootRadius);
                if (rootHits.Length == 2)
                {
                    if (rootHits[0].X > lastRoot.X && rootHits[0].X < points[0].X)
                        points.Insert(0, rootHits[0]);
                    else
                        points.Insert(0, rootHits[1]);
                }
            }

            // Relief for the tool at the tip
            if (tipFound)
            {
                Line2 tipLine = new Line2(lastTip, firstBeyondTip);
                // The relief point is where the bracketing segment meets the tool-offset circle,
                // chosen by the same X test.
                Point3D[] tipHits = tipLine.IntersectCircle(center, outerRadius - toolDiameter / 2);
                if (tipHits.Length == 2)
                {
                    if (tipHits[0].X > lastTip.X && tipHits[0].X < firstBeyondTip.X)
                        points.Add(tipHits[0]);
                    else
                        points.Add(tipHits[1]);
                }
            }

            // Tip
            List<Point3D> tipPoints = new List<Point3D>();
            // The involute reaches the outer circle at polar angle outerInvolute, so the tip arc
            // spans outerInvolute to outerInvolute + tipAngle.
            Point3D tipStart = new Point3D(outerRadius * Math.Cos(outerInvolute), outerRadius * Math.Sin(outerInvolute), 0);
            Point3D tipEnd = new Point3D(outerRadius * Math.Cos(outerInvolute + tipAngle), outerRadius * Math.Sin(outerInvolute + tipAngle), 0);
            Point3D tipMiddle = VectorMath.Midpoint(tipStart, tipEnd);

            if (kind == 1)
            {
                tipPoints.Add(tipStart);
                // A kind 1 tip is pointed: the middle point is pushed outward from the chord
                // midpoint by a tenth of the chord length.
                tipPoints.Add(VectorMath.Polar(tipMiddle, VectorMath.Angle(center, tipMiddle), 0.2f * VectorMath.Distance(tipStart, tipEnd) / 2));
            }
            else
            {
                // The arc begins at the last flank point and then samples the outer circle every
                // 0.01 rad, about seven samples for 0.0629 rad.
                tipPoints.Add(VectorMath.Copy(points[points.Count - 1]));
                angle = outerInvolute;
                do
                {
                    px = outerRadius * Math.Cos(angle);
                    py = outerRadius * Math.Sin(angle);
                    angle += resolution;
                    tipPoints.Add(new Point3D(px, py, 0));
                } while (angle <= outerInvolute + tipAngle);

                // A tip narrower than one step gives at most two points, so an extra point on the
                // outer circle is added from a line through the chord midpoint.
                if (tipPoints.Count <= 2)
                {
                    Line2 tipChord = new Line2(VectorMath.Midpoint(tipStart, tipEnd), points[0]);
                    Point3D[] chordHits = tipChord.IntersectCircle(center, outerRadius);
                    if (chordHits.Length == 2)
                    {
                        if (chordHits[0].X > tipEnd.X)
                            tipPoints.Add(chordHits[0]);
                        else
                            tipPoints.Add(chordHits[1]);
                    }
                }
            }
            tipPoints.Add(tipEnd);

            // Opposite flank, mirrored about the tooth axis
            Line2 mirrorLine = new Line2(center, tipMiddle);
            // The line from the center through the tip midpoint is the tooth's axis of symmetry.
            // Walking the flank backwards keeps the mirrored side running from tip to root.
            List<Point3D> mirrored = new List<Point3D>();
            for (int index = points.Count - 1; index >= 0; index--)
            {
                mirrored.Add(mirrorLine.ReflectPoint(points[index]));
            }

            // With a tool and kind other than 1, the tip points are left out, so the relief points
            // on each flank are joined directly.
            if (toolDiameter <= 0 || kind == 1)
                points.AddRange(tipPoints);
            points.AddRange(mirrored);

            // Root arc to the next tooth
            Point3D lastPoint = points[points.Count - 1];
            Point3D nextStart = VectorMath.Rotate(center, toothAngle, points[0]);
            Point3D arcCenter = VectorMath.Midpoint(lastPoint, nextStart);
            // The arc center lies on the normal to the last segment and on the line to the gear
            // center, so the root arc leaves the flank tangentially.
            Line2 normal = new Line2(lastPoint, points[points.Count - 2]).PerpendicularThrough(lastPoint);
            arcCenter = normal.IntersectWith(new Line2(arcCenter, center));

            double startAngle = Tolerances.ToRadians(360 - VectorMath.Angle(arcCenter, lastPoint));
            double endAngle = Tolerances.ToRadians(360 - VectorMath.Angle(arcCenter, nextStart));

            // Kind 0 samples the arc downward in 0.2 rad steps until it passes endAngle. Other
            // kinds add only the arc's end point.
            if (kind == 0)
            {
                do
                {
                    px = VectorMath.Distance(arcCenter, lastPoint) * Math.Cos(startAngle) + arcCenter.X;
                    py = VectorMath.Distance(arcCenter, lastPoint) * Math.Sin(startAngle) + arcCenter.Y;
                    points.Add(new Point3D(px, py, 0));
                    startAngle -= resolution * 20;
                } while (startAngle > endAngle);
            }
            else
            {
                points.Add(new Point3D(VectorMath.Distance(arcCenter, lastPoint) * Math.Cos(endAngle) + arcCenter.X,
                    VectorMath.Distance(arcCenter, lastPoint) * Math.Sin(endAngle) + arcCenter.Y, 0));
            }

            // Repeat the tooth round the circle
            List<Point3D> rotated = new List<Point3D>();
            double rotation = toothAngle;
            // This makes teeth - 1 copies, each rotated a further toothAngle: for 20 teeth, at 18,
            // 36 and so on up to 342 degrees.
            for (int tooth = 0; tooth < teeth - 1; tooth++)
            {
                for (int index = 0; index < points.Count; index++)
                {
                    rotated.Add(VectorMath.Rotate(center, rotation, points[index]));
                }
                rotation += toothAngle;
            }

            points.AddRange(rotated);
            if (!points[0].Equals(points[points.Count - 1]))
                points.Add(VectorMath.Copy(points[0]));

            SuspendUpdates();
            PolylineItem outline = new PolylineItem(StringDecoder.DecodeString3(1540053451), document, true);
            // Any closing duplicate is removed again before copying; closure comes from
            // SetIsClosed.
            if (points[0] == points[points.Count - 1])
                points.RemoveAt(points.Count - 1);

            // Every point is rotated by the negated alignAngle, which comes from the direction of
            // the first tooth's axis. Updates stay suspended until the finished polyline is
            // assigned to the active layer.
            double alignAngle = 360 - VectorMath.Angle(center, tipMiddle);
            foreach (Point3D point in points)
            {
                outline.Points.Add(VectorMath.Rotate(center, -alignAngle, point));
            }

            outline.Finish();
            outline.SetIsClosed(true);
            outline.Layer = GetActiveLayer();
            ResumeUpdates();
            return outline;
        }
    }
}
