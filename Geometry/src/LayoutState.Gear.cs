/*
 * Builds a closed gear outline as a polyline. It traces one flank from the base circle outward and
 * adds root and relief crossings, a tip and the mirrored flank. It then closes the gap to the next
 * tooth with a fillet arc or a single point and copies that tooth around the origin. Each stage
 * appends to the shared points list, so later stages read its first and last entries as left by
 * earlier ones. The finished list is rotated and loaded into a PolylineShape between BeginUpdate
 * and EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PririTra.Script;
using TORVITRO;


namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        public Shape2 GenerateToolpath(double module, int toothCount, double pressureAngle, int gearType, double valueA, int shift, int outerOffset, double dedendum, double valueB, double valueC, double valueD, bool option, double relief)
        {
            List<Point3D> points = new List<Point3D>();
            Point3D origin = new Point3D();
            double step = 0.01;
            double x = 0;
            double y = 0;
            double tolerance;
            // The simplify tolerance depends on the drawing units, so the point thinning keeps the
            // same physical size in either unit.
            if (units == GraphicsUnit.Millimeter)
            {
                tolerance = 0.5;
            }
            else
            {
                tolerance = 0.01968503937007874;
            }
            // Worked sizes: module 2, toothCount 20, shift 0 and outerOffset 2 give pitch diameter
            // 40 and outer radius 22. A dedendum of 1.25 then gives root radius 20 - 2.5 = 17.5.
            double pitchDiameter = module * (toothCount + shift);
            double pitchRadius = pitchDiameter / 2;
            double outerDiameter = (toothCount + outerOffset) * module;
            double outerRadius = outerDiameter / 2;
            double rootRadius = pitchRadius - dedendum * module;
            double baseDiameter = pitchDiameter * ScriptPlotter.CosOrSqrt(CurveMath.ToRadians(pressureAngle), 558, 578);
            double baseRadius = baseDiameter / 2;
            double tipInvolute = ScriptPlotter.CosOrSqrt((outerRadius * outerRadius - baseRadius * baseRadius) / (baseRadius * baseRadius), 820, 857)
                - AlternateItemSet.ApplyMathFunction(ScriptPlotter.CosOrSqrt((outerRadius * outerRadius - baseRadius * baseRadius) / (baseRadius * baseRadius), 593, 572), 251, 166);
            double pitchInvolute = ScriptPlotter.CosOrSqrt((pitchRadius * pitchRadius - baseRadius * baseRadius) / (baseRadius * baseRadius), 901, 1000)
                - AlternateItemSet.ApplyMathFunction(ScriptPlotter.CosOrSqrt((pitchRadius * pitchRadius - baseRadius * baseRadius) / (baseRadius * baseRadius), 97, 12), 687, 754);
            double involuteDifference = tipInvolute - pitchInvolute;
            // Tooth thickness at the pitch circle as an angle in radians. With module 2 and pitch
            // diameter 40 it is PI*2/40, about 0.157.
            double toothAngle = Math.PI * module / pitchDiameter;
            double tipAngle = toothAngle - 2 * involuteDifference;
            // Angle between teeth in degrees, used with PointMath.Rotate. For 20 teeth it is 18.
            double pitchAngle = 360f / toothCount;

            // The flank curve starts on the base circle. When the root lies inside it and there is
            // no relief, a radial run joins the two, and gearType 0 also adds the root point.
            if (rootRadius < baseRadius && relief <= 0)
            {
                if (gearType == 0)
                {
                    points.Add(new Point3D(rootRadius, 0, 0));
                }
                points.Add(new Point3D(baseRadius, 0, 0));
            }

            double angle = 0;
            x = baseRadius;
            y = 0;
            Point3D current = new Point3D();
            Point3D lastBelowRoot = new Point3D();
            Point3D lastBelowRelief = new Point3D();
            Point3D firstAboveRelief = new Point3D();
            bool hasRelief = false;
            bool hasAboveRelief = false;
            double distance;
            // The flank is sampled by stepping the parameter by 0.01. Only samples between the
            // root and outer circles are kept, and relief narrows that band. The loop ends at the
            // first sample past the outer radius, which is not stored.
            do
            {
                x = baseRadius * ScriptPlotter.CosOrSqrt(angle, 641, 749) + baseRadius * angle * Layer.Sine(angle, 724, 727);
                y = baseRadius * Layer.Sine(angle, 843, 840) - baseRadius * angle * ScriptPlotter.CosOrSqrt(angle, 669, 753);
                angle += step;
                current = new Point3D(x, y, 0);
                distance = PointMath.Distance(origin, current);
                if (distance > rootRadius && distance <= outerRadius)
                {
                    if (relief <= 0)
                    {
                        points.Add(new Point3D(x, y, 0));
                    }
                    else if (gearType != 1 && distance <= outerRadius - relief / 2)
                    {
                        points.Add(new Point3D(x, y, 0));
                    }
                    else if (gearType == 1 && distance > rootRadius + relief / 2)
                    {
                        points.Add(new Point3D(x, y, 0));
                    }
                }
                // Keeps the last sample below the root, or below root plus half the relief for
                // gearType 1. This gives the inner end of the segment used to find the root
                // crossing.
                if (distance < rootRadius || (relief > 0 && distance < rootRadius + relief / 2 && gearType == 1))
                {
                    lastBelowRoot = current;
                }
                // For gearType other than 1 with relief, it records the last sample inside the
                // reduced outer circle and the first one past it. Together they form the segment
                // that is cut at that circle.
                if (relief > 0 && distance <= outerRadius - relief / 2 && gearType != 1)
                {
                    lastBelowRelief = current;
                    hasRelief = true;
                }
                else if (hasRelief && !hasAboveRelief)
                {
                    firstAboveRelief = current;
                    hasAboveRelief = true;
                }
            }
            while (distance <= outerRadius);

            // Thinning runs before the crossings are added, so the inserted exact points are kept.
            // Every later step reads points[0] and the last point, so the list must not be empty
            // here.
            ClickBinder2.Simplify(points, tolerance);

            // The crossing is taken from the line through lastBelowRoot and the first point. The
            // candidate whose X lies between those two points is prepended, and otherwise the
            // second one is used. If no sample fell below the root, lastBelowRoot stays at the
            // origin.
            if (gearType == 0 && PointMath.Distance(origin, points[0]) > rootRadius)
            {
                Line2 rootLine = new Line2(lastBelowRoot, points[0]);
                Point3D[] rootCrossings = rootLine.IntersectCircle(origin, rootRadius);
                if (rootCrossings.Length == 2)
                {
                    Point3D first = points[0];
                    if (CoordinateReader.GetX(ref rootCrossings[0], 211, 180) > CoordinateReader.GetX(ref lastBelowRoot, 217, 190)
                        && CoordinateReader.GetX(ref rootCrossings[0], 615, 512) < CoordinateReader.GetX(ref first, 203, 172))
                    {
                        points.Insert(0, rootCrossings[0]);
                    }
                    else
                    {
                        points.Insert(0, rootCrossings[1]);
                    }
                }
            }

            // This appends where the flank meets the circle half a relief inside the outer radius.
            // The choice between the two crossings follows the same X test as the root crossing.
            if (hasRelief)
            {
                Line2 reliefLine = new Line2(lastBelowRelief, firstAboveRelief);
                Point3D[] reliefCrossings = reliefLine.IntersectCircle(origin, outerRadius - relief / 2);
                if (reliefCrossings.Length == 2)
                {
                    Point3D first = firstAboveRelief;
                    if (CoordinateReader.GetX(ref reliefCrossings[0], 119, 16) > CoordinateReader.GetX(ref lastBelowRelief, 827, 860)
                        && CoordinateReader.GetX(ref reliefCrossings[0], 856, 831) < CoordinateReader.GetX(ref first, 72, 47))
                    {
                        points.Add(reliefCrossings[0]);
                    }
                    else
                    {
                        points.Add(reliefCrossings[1]);
                    }
                }
            }

            List<Point3D> tip = new List<Point3D>();
            Point3D tipStart = new Point3D(outerRadius * ScriptPlotter.CosOrSqrt(tipInvolute, 510, 402), outerRadius * Layer.Sine(tipInvolute, 444, 447), 0);
            Point3D tipEnd = new Point3D(outerRadius * ScriptPlotter.CosOrSqrt(tipInvolute + tipAngle, 39, 75), outerRadius * Layer.Sine(tipInvolute + tipAngle, 416, 419), 0);
            Point3D tipMiddle = PointMath.Midpoint(tipStart, tipEnd);
            if (gearType == 1)
            {
                tip.Add(tipStart);
                // For gearType 1 the tip is a low peak pushed outward from the chord midpoint by a
                // tenth of the chord. A chord of 2 gives an offset of 0.2.
                Point3D peak = PointMath.Polar(tipMiddle, PointMath.Angle(origin, tipMiddle), 0.2f * PointMath.Distance(tipStart, tipEnd) / 2);
                tip.Add(peak);
            }
            else
            {
                tip.Add(PointMath.Clone(points[points.Count - 1]));
                // Otherwise the outer circle is sampled from the flank end through the tooth's tip
                // angle. If that span is shorter than one step, the arc has only two points, and
                // the block below adds an outer-circle crossing of the line from the tip midpoint
                // to the first profile point.
                angle = tipInvolute;
                do
                {
                    x = outerRadius * ScriptPlotter.CosOrSqrt(angle, 690, 734);
                    y = outerRadius * Layer.Sine(angle, 704, 707);
                    angle += step;
                    tip.Add(new Point3D(x, y, 0));
                }
                while (angle <= tipInvolute + tipAngle);
                if (tip.Count <= 2)
                {
                    Line2 tipLine = new Line2(tipMiddle, points[0]);
                    Point3D[] tipCrossings = tipLine.IntersectCircle(origin, outerRadius);
                    if (tipCrossings.Length == 2)
                    {
                        if (CoordinateReader.GetX(ref tipCrossings[0], 93, 58) > CoordinateReader.GetX(ref tipEnd, 555, 588))
                        {
                            tip.Add(tipCrossings[0]);
                        }
                        else
                        {
                            tip.Add(tipCrossings[1]);
                        }
                    }
                }
            }
            tip.Add(tipEnd);

            // The flank is reflected across the line through the origin and the tip midpoint, in
            // reverse order. This makes the outline run on from the tip back down the other side.
            Line2 mirrorLine = new Line2(origin, tipMiddle);
            List<Point3D> mirrored = new List<Point3D>();
            for (int i = points.Count - 1; i >= 0; i--)
            {
                mirrored.Add(mirrorLine.Reflect(points[i]));
            }
            // When there is relief and gearType is not 1, the tip is left out, so the flank runs
            // straight into its mirror.
            if (relief <= 0 || gearType == 1)
            {
                points.AddRange(tip);
            }
            points.AddRange(mirrored);

            Point3D profileEnd = points[points.Count - 1];
            Point3D nextStart = PointMath.Rotate(origin, pitchAngle, points[0]);
            Point3D center = PointMath.Midpoint(profileEnd, nextStart);
            // The fillet centre is where the perpendicular to the last segment at the profile end
            // meets the line from the gap midpoint to the origin. This makes the arc leave the
            // flank along its normal.
            Line2 normal = new Line2(profileEnd, points[points.Count - 2]).PerpendicularThrough(profileEnd);
            center = normal.Intersect(new Line2(center, origin));
            double startAngle = CurveMath.ToRadians(360 - PointMath.Angle(center, profileEnd));
            double endAngle = CurveMath.ToRadians(360 - PointMath.Angle(center, nextStart));
            if (gearType == 0)
            {
                // The fillet is sampled from the start angle downward in steps of 0.2 radians
                // until it passes the end angle. The arc's radius is the distance from the centre
                // to the profile end.
                do
                {
                    x = PointMath.Distance(center, profileEnd) * ScriptPlotter.CosOrSqrt(startAngle, 670, 754) + CoordinateReader.GetX(ref center, 363, 268);
                    y = PointMath.Distance(center, profileEnd) * Layer.Sine(startAngle, 260, 263) + MainWindow.ReadPointY(ref center, 993, 975);
                    points.Add(new Point3D(x, y, 0));
                    startAngle -= step * 20;
                }
                while (startAngle > endAngle);
            }
            else
            {
                // Other gear types replace the arc with one point at the end angle on that circle.
                points.Add(new Point3D(
                    PointMath.Distance(center, profileEnd) * ScriptPlotter.CosOrSqrt(endAngle, 371, 287) + CoordinateReader.GetX(ref center, 690, 725),
                    PointMath.Distance(center, profileEnd) * Layer.Sine(endAngle, 855, 852) + MainWindow.ReadPointY(ref center, 872, 838),
                    0));
            }

            List<Point3D> teeth = new List<Point3D>();
            double rotation = pitchAngle;
            // The finished tooth is copied toothCount - 1 more times, each turned one more pitch
            // angle. With 20 teeth the copies sit at 18, 36 and so on up to 342 degrees.
            for (int tooth = 0; tooth < toothCount - 1; tooth++)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    teeth.Add(PointMath.Rotate(origin, rotation, points[i]));
                }
                rotation += pitchAngle;
            }
            points.AddRange(teeth);

            Point3D firstPoint = points[0];
            // Combined with the check at 245, the list ends without a repeat of its first point,
            // and SetClosed(true) closes the loop instead.
            if (!firstPoint.Equals(points[points.Count - 1]))
            {
                points.Add(PointMath.Clone(points[0]));
            }

            BeginUpdate();
            PolylineShape shape = new PolylineShape(StringDecoder.ResolveString(1296867048), owner, true);
            if (points[0] == points[points.Count - 1])
            {
                points.RemoveAt(points.Count - 1);
            }
            // Every point is turned about the origin by the negated value derived from the tip
            // midpoint's angle, so the result depends on where the first tooth's tip lies.
            double turn = 360 - PointMath.Angle(origin, tipMiddle);
            foreach (Point3D point in points)
            {
                shape.Points2().Add(PointMath.Rotate(origin, -turn, point));
            }
            shape.Commit();
            shape.SetClosed(true);
            shape.Renderer(GetRenderer());
            EndUpdate();
            return shape;
        }
    }
}
