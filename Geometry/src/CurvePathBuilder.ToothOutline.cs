using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        /// <summary>
        /// Builds the closed outline of a toothed wheel. It traces one involute flank from the base
        /// circle out to MidR and adds a tip (an arc, or two points when Direction is 1). It then
        /// mirrors the flank across the tooth's symmetry axis and bridges to the next tooth with a
        /// fillet. That tooth is copied around the origin nTeethInner times in total, and the
        /// points are returned as a closed PathShape.
        /// </summary>
        public PathNode BuildOutline(double Diameter, int nTeethInner, double dToothPitchInner, int Direction, double TeethFillet, int FilletFactor, int nTeethOuter, double ToothDepth, double ToolNarrowing, double Overcut, double EntryMove, bool ToothTips, double MillOffset)
        {
            List<Point3D> ListPoints = new List<Point3D>();
            Point3D PullBack = new Point3D(0, 0, 0);
            double step = 0.01;
            double x = 0;
            double y = 0;
            double resultaty = Diameter;
            double offset = MillOffset;
            double minGap;
            if (Unit == TORVITRO.GraphicsUnit.Millimeter)
                minGap = 0.5;
            else
                minGap = 0.01968503937007874;

            // Worked radii: Diameter 2, nTeethInner 20 and FilletFactor 2 give OD 44 and R 22.
            // With nTeethOuter 22, TipR is 84 and MidR is 42. ToothDepth 1.25 gives ROOT 22 − 2.5
            // = 19.5.
            double OD = resultaty * (nTeethInner + FilletFactor);
            double R = OD / 2;
            double TipR = (nTeethInner + nTeethOuter) * resultaty;
            double MidR = TipR / 2;
            double ROOT = R - ToothDepth * resultaty;
            // dToothPitchInner is taken in degrees. At 20°, cos ≈ 0.9397, so BaseD ≈ 41.35 and
            // BaseR ≈ 20.67.
            double BaseD = OD * Math.Cos(CurveGeometry.ToRadians(dToothPitchInner));
            double BaseR = BaseD / 2;
            // This is the involute function tan(a) − a. Here tan(a) = sqrt(r² − rb²)/rb, evaluated
            // at MidR and again at R. A radius below BaseR would make the square root NaN.
            double InvTip = Math.Sqrt((MidR * MidR - BaseR * BaseR) / (BaseR * BaseR)) - Math.Atan(Math.Sqrt((MidR * MidR - BaseR * BaseR) / (BaseR * BaseR)));
            double InvPitch = Math.Sqrt((R * R - BaseR * BaseR) / (BaseR * BaseR)) - Math.Atan(Math.Sqrt((R * R - BaseR * BaseR) / (BaseR * BaseR)));
            double InvDiff = InvTip - InvPitch;
            // These are angles in radians. TipArc narrows ToothArc by the involute growth on both
            // flanks between R and MidR.
            double ToothArc = Math.PI * resultaty / OD;
            double TipArc = ToothArc - 2 * InvDiff;
            double NextStart = TipArc + 2 * InvTip;
            // The angular spacing of the teeth in degrees: 20 teeth give 18°.
            double ARC1 = 360f / nTeethInner;

            // When the root circle lies inside the base circle and there is no offset, a radial
            // segment leads up to the involute start. Only Direction 0 begins that segment at the
            // root.
            if (ROOT < BaseR && offset <= 0)
            {
                if (Direction == 0)
                    ListPoints.Add(new Point3D(ROOT, 0, 0));
                ListPoints.Add(new Point3D(BaseR, 0, 0));
            }

            double angle = 0;
            x = BaseR;
            y = 0;
            double dist;
            Point3D pts = new Point3D(0, 0, 0);
            Point3D rootPoint = new Point3D(0, 0, 0);
            Point3D trimPoint = new Point3D(0, 0, 0);
            Point3D trimNext = new Point3D(0, 0, 0);
            bool trimmed = false;
            // Samples the involute x = rb(cos t + t·sin t), y = rb(sin t − t·cos t) every 0.01
            // rad. The loop stops at the first sample beyond MidR, and that sample is not stored.
            do
            {
                x = BaseR * Math.Cos(angle) + BaseR * angle * Math.Sin(angle);
                y = BaseR * Math.Sin(angle) - BaseR * angle * Math.Cos(angle);
                angle += step;
                pts = new Point3D(x, y, 0);
                dist = Point3DExtensions.Distance3D(PullBack, pts);
                if (dist > ROOT && dist <= MidR)
                {
                    if (offset <= 0)
                        ListPoints.Add(pts);
                    else if (Direction == 1 ? dist > ROOT + offset / 2 : dist <= MidR - offset / 2)
                        ListPoints.Add(pts);
                }
                // Keeps the last sample below the root (or below ROOT + offset/2) so the exact
                // root crossing can be interpolated afterwards.
                if (dist < ROOT || (offset > 0 && dist < ROOT + offset / 2 && Direction != 1))
                    rootPoint = pts;
                if (offset > 0 && dist <= MidR - offset / 2 && Direction != 1)
                {
                    trimPoint = pts;
                    // trimNext is the next sample, because angle has already been advanced. The
                    // pair brackets the trim radius MidR − offset/2.
                    trimNext = new Point3D(BaseR * Math.Cos(angle) + BaseR * angle * Math.Sin(angle), BaseR * Math.Sin(angle) - BaseR * angle * Math.Cos(angle), 0);
                    trimmed = true;
                }
            }
            while (dist <= MidR);

            // minGap depends on the drawing unit.
            PointListExtensions.RemoveClosePoints(ListPoints, minGap);
            // Replaces the coarse start with the exact point where segment rootPoint→first point
            // meets the root circle. Of the two circle hits, the one whose X lies between the
            // segment ends is used.
            if (Direction == 0 && Point3DExtensions.Distance3D(PullBack, ListPoints[0]) > ROOT)
            {
                Point3D[] rootCross = new SlopeLine(rootPoint, ListPoints[0]).IntersectCircle(PullBack, ROOT);
                if (rootCross.Length == 2)
                {
                    if (rootCross[0].X > rootPoint.X && rootCross[0].X < ListPoints[0].X)
                        ListPoints.Insert(0, rootCross[0]);
                    else
                        ListPoints.Insert(0, rootCross[1]);
                }
            }
            // Same interpolation at the trimmed tip radius, appended after the last flank point.
            if (trimmed)
            {
                Point3D[] trimCross = new SlopeLine(trimPoint, trimNext).IntersectCircle(PullBack, MidR - offset / 2);
                if (trimCross.Length == 2)
                {
                    if (trimCross[0].X > trimPoint.X && trimCross[0].X < trimNext.X)
                        ListPoints.Add(trimCross[0]);
                    else
                        ListPoints.Add(trimCross[1]);
                }
            }

            List<Point3D> tipPoints = new List<Point3D>();
            // The tip spans InvTip to InvTip + TipArc on the MidR circle. center is the chord
            // midpoint, so it lies on the tooth's symmetry axis.
            Point3D beginPoint = new Point3D(MidR * Math.Cos(InvTip), MidR * Math.Sin(InvTip), 0);
            Point3D endPoint = new Point3D(MidR * Math.Cos(InvTip + TipArc), MidR * Math.Sin(InvTip + TipArc), 0);
            Point3D center = Point3DExtensions.Midpoint(beginPoint, endPoint);
            if (Direction == 1)
            {
                tipPoints.Add(beginPoint);
                // Pushes the chord midpoint outward from the origin by 0.2 × half the chord
                // length.
                tipPoints.Add(Point3DExtensions.OffsetByPolar(center, Point3DExtensions.Bearing(PullBack, center), 0.2f * Point3DExtensions.Distance3D(beginPoint, endPoint) / 2));
            }
            else
            {
                // Starts the tip from a copy of the last flank point so the tip continues the
                // flank.
                tipPoints.Add(Point3DExtensions.Copy(ListPoints[ListPoints.Count - 1]));
                angle = InvTip;
                do
                {
                    x = MidR * Math.Cos(angle);
                    y = MidR * Math.Sin(angle);
                    angle += step;
                    tipPoints.Add(new Point3D(x, y, 0));
                }
                while (angle <= InvTip + TipArc);
                // A tip arc narrower than one step yields at most the copied point and one sample.
                // In that case, a crossing with the MidR circle is added, and the hit with X
                // beyond endPoint.X is chosen.
                if (tipPoints.Count <= 2)
                {
                    Point3D[] tipCross = new SlopeLine(center, ListPoints[0]).IntersectCircle(PullBack, MidR);
                    if (tipCross.Length == 2)
                    {
                        if (tipCross[0].X > endPoint.X)
                            tipPoints.Add(tipCross[0]);
                        else
                            tipPoints.Add(tipCross[1]);
                    }
                }
            }
            tipPoints.Add(endPoint);

            // The flank is reflected across the line origin→center. It is walked in reverse so the
            // mirrored side runs from the tip back down toward the root, keeping the path order.
            SlopeLine axis = new SlopeLine(PullBack, center);
            List<Point3D> mirrored = new List<Point3D>();
            for (int n = ListPoints.Count - 1; n >= 0; n--)
                mirrored.Add(axis.ReflectPoint(ListPoints[n]));
            if (offset <= 0 || Direction != 1)
                ListPoints.AddRange(tipPoints);
            ListPoints.AddRange(mirrored);

            Point3D lastPoint = ListPoints[ListPoints.Count - 1];
            // nextStart is the first point of the following tooth, rotated by ARC1.
            Point3D nextStart = Point3DExtensions.OffsetAlongRay(PullBack, ARC1, ListPoints[0]);
            Point3D filletCenter = Point3DExtensions.Midpoint(lastPoint, nextStart);
            // The fillet centre lies on the perpendicular to the last segment at lastPoint, which
            // makes the arc tangent to the mirrored flank. It also lies on the line from the gap's
            // midpoint to the origin.
            filletCenter = new SlopeLine(lastPoint, ListPoints[ListPoints.Count - 2]).ToPerpendicularLine(lastPoint).IntersectWith(new SlopeLine(filletCenter, PullBack));
            double beginagle = CurveGeometry.ToRadians(360 - Point3DExtensions.Bearing(filletCenter, lastPoint));
            double arc = CurveGeometry.ToRadians(360 - Point3DExtensions.Bearing(filletCenter, nextStart));
            // The arc keeps radius |filletCenter − lastPoint| and steps the angle down by 0.2 rad.
            // The do-loop adds at least one point, and its first point equals lastPoint. Other
            // directions add only the arc's end point.
            if (Direction == 0)
            {
                do
                {
                    x = Point3DExtensions.Distance3D(filletCenter, lastPoint) * Math.Cos(beginagle) + filletCenter.X;
                    y = Point3DExtensions.Distance3D(filletCenter, lastPoint) * Math.Sin(beginagle) + filletCenter.Y;
                    ListPoints.Add(new Point3D(x, y, 0));
                    beginagle -= step * 20;
                }
                while (beginagle > arc);
            }
            else
            {
                ListPoints.Add(new Point3D(Point3DExtensions.Distance3D(filletCenter, lastPoint) * Math.Cos(arc) + filletCenter.X, Point3DExtensions.Distance3D(filletCenter, lastPoint) * Math.Sin(arc) + filletCenter.Y, 0));
            }

            List<Point3D> rotated = new List<Point3D>();
            double rotateAngle = ARC1;
            // Each pass copies the single-tooth list, which stays unchanged until AddRange. With
            // 20 teeth, that gives 19 copies at 18°, 36°, …, 342°.
            for (int i = 0; i < nTeethInner - 1; i++)
            {
                for (int j = 0; j < ListPoints.Count; j++)
                {
                    rotated.Add(Point3DExtensions.OffsetAlongRay(PullBack, rotateAngle, ListPoints[j]));
                }
                rotateAngle += ARC1;
            }
            ListPoints.AddRange(rotated);
            if (!ListPoints[0].Equals(ListPoints[ListPoints.Count - 1]))
            {
                ListPoints.Add(Point3DExtensions.Copy(ListPoints[0]));
            }

            RequestRender();
            PathShape g = new PathShape(StringDecoder.DecodeText(1401822842), Style, true);
            // Point3D compares by value, so after this the list never ends with a repeat of its
            // first point. Closure comes from SetClosed instead.
            if (ListPoints[0] == ListPoints[ListPoints.Count - 1])
            {
                ListPoints.RemoveAt(ListPoints.Count - 1);
            }
            // Every point is rotated about the origin by an angle derived from the bearing of the
            // first tooth's axis. The outline's orientation is therefore tied to that axis.
            double rot = 360 - Point3DExtensions.Bearing(PullBack, center);
            foreach (Point3D item in ListPoints)
            {
                g.GetPointSet().Add(Point3DExtensions.OffsetAlongRay(PullBack, -rot, item));
            }
            // The points are all added before Finish. The shape is then marked closed and attached
            // to ActiveChild's canvas.
            g.Finish();
            g.SetClosed(true);
            g.ApplyHostCanvas(ActiveChild);
            RequestMeasure();
            return g;
        }
    }
}
