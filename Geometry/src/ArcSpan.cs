/*
 * Models a circular arc given by a start point, an end point, a pivot and a turning flag, and
 * derives its radius, sweep angle, length, adjusted pivot and mid-arc point in Recalculate. The
 * constructor, Reverse and Transform all end by calling Recalculate, so derived fields always
 * follow the latest points. The bounds rectangle is cached: Recalculate clears it and GetBounds
 * rebuilds it on demand, using IsWithinEllipse to test the four axis extremes of the circle.
 * Trimming and splitting build new ArcSpan objects with the same pivot and direction, and fall
 * back to a straight CurveSegment when the new arc fails their checks. Intersection with another
 * arc is solved as the meeting of two whole circles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public class ArcSpan : CurveSegment
    {
        /// <summary>
        /// Distance from pivot to the start point, set in Recalculate; GetWeight returns it, and
        /// GetBounds and IntersectPoints read it through GetWeight.
        /// </summary>
        private double radius;
        /// <summary>
        /// IntersectPoints relies on this returning true to recognise another arc and use the
        /// circle-circle solution instead of delegating.
        /// </summary>
        public override bool GetIsClosed()
        {
            return true;
        }
        public override double GetWeight()
        {
            return radius;
        }
        /// <summary>
        /// True exactly when Recalculate found equal start and end angles and set the sweep to a
        /// full 360.
        /// </summary>
        public override bool GetIsEmpty()
        {
            return angle == 360;
        }
        public override bool GetIsRenderable()
        {
            return false;
        }
        /// <summary>
        /// The pivot and turning flag must be stored before Recalculate, which reads both; the
        /// center is copied into a new Point.
        /// </summary>
        public ArcSpan(Point start, Point end, Point center, bool clockwise) : base(start, end)
        {
            pivot = new Point(center.X, center.Y);
            isFlipped = clockwise;
            Recalculate();
        }
        /// <summary>
        /// Two stages: first the sweep angle and length from the angles of start and end seen from
        /// the pivot, then a pivot rebuilt from the chord and the point halfway along the arc.
        /// </summary>
        protected override void Recalculate()
        {
            double q, w;
            Point middle;
            double direction, halfChord, offset, middleAngle;
            //Расчёт дуги
            {
                bounds = Rect.Empty;
                radius = PointExtensions.Distance(pivot, startPoint);//Радиус дуги
                q = PointExtensions.AngleTo(pivot, startPoint);//Угол 1й точки
                w = PointExtensions.AngleTo(pivot, endPoint);//Угол 2й точки
                // Equal angles mean the start and end lie on the same ray from the pivot, so the
                // arc is treated as a whole circle.
                if (q == w)//Если точки начала и конца углы равны
                {
                    angle = 360;//Длина дуги - полный круг
                }
                else//Если точки начала и конца в разных координатах
                {
                    // With isFlipped the sweep runs from q up to w, wrapping past 360 when needed:
                    // q=30, w=90 gives 60, while q=300, w=30 gives 360-300+30=90.
                    if (isFlipped)//Если по часовой на компьютере
                    {
                        if (q < w)//Если 1я точка меньше 2й
                        {
                            angle = w - q;//Длина дуги - разница углов 2х точек
                        }
                        else//Если 1я больше либо равна 2й точкам
                        {
                            angle = 360 - q + w;//Дуга - 360 - разница углов
                        }
                    }
                    else//Если против часовой на компьютере
                    {
                        // Without isFlipped the sweep runs from q down to w: q=90, w=30 gives 60,
                        // while q=30, w=90 gives 30+270=300.
                        if (q > w)//Если 1я точка больше 2й
                        {
                            angle = q - w;//Длина дуги - разница углов 2х точек
                        }
                        else//Если 1я меньше либо равна 2й точкам
                        {
                            angle = q + (360 - w);//Дуга - 360 - разница углов
                        }
                    }
                }
                // This field holds the length along the arc, not the straight chord: radius 10
                // with a 90 degree sweep gives 10*90*π/180 ≈ 15.71, a full circle 2π*10 ≈ 62.83.
                if (angle == 360)//Если дуга - полный круг
                {
                    chordLength = 2 * radius * Math.PI;//Длина окружности
                } 
                else
                {
                    chordLength = radius * angle * Math.PI / 180;//Длина пути дуги
                }
            }

            //Построить
            {
                // For a partial arc the pivot is rebuilt on the perpendicular bisector of the
                // chord, so start and end lie at the same distance from it even if the given
                // center was off.
                if (angle != 360)
                {
                    middle = PointExtensions.Midpoint(startPoint, endPoint);//Середина хорды
                    direction = PointExtensions.AngleTo(middle, endPoint);
                    if (isFlipped)//Если по часовой
                    {
                        // Turning the chord direction by 90 degrees, with the side chosen by the
                        // turning flag, gives the bisector direction; the result is folded back
                        // below 360.
                        direction += 90;
                    } 
                    else//Если против часовой
                    {
                        direction -= 90;
                    }
                    halfChord = PointExtensions.Distance(startPoint, middle);
                    if (direction >= 360)
                    {
                        direction -= 360;
                    }
                    // The pivot lies offset = √(r²−h²) from the chord midpoint, e.g. r=√50, half
                    // chord 5 gives offset 5; sweeps under 180 put it on one side, larger sweeps
                    // on the other, and a chord longer than the diameter leaves the pivot as it
                    // was.
                    if (halfChord <= radius)
                    {
                        offset = Math.Sqrt(radius * radius - halfChord * halfChord);
                        if (angle < 180)//Если дуга меньше 180С
                            pivot = PointExtensions.OffsetPolar(middle, direction, offset);
                        else//Дуга дольше 180С
                            pivot = PointExtensions.OffsetPolar(middle, direction, -offset);
                    }
                }

                // Angle, seen from the pivot, of the point halfway along the arc; q and w are the
                // angles from the first stage, and equal angles leave it at 0.
                middleAngle = 0;
                if (isFlipped)
                {
                    if (q < w)
                    {
                        middleAngle = q + (w - q) / 2;
                    }
                    else if (q > w)
                    {
                        // Wrapping case: q=300, w=30 gives 300+90/2=345.
                        middleAngle = q + (360 - q + w) / 2;
                        if (middleAngle > 360)
                        {
                            middleAngle -= 360;
                        }
                    }
                }
                else
                {
                    if (q > w)
                    {
                        middleAngle = w + (q - w) / 2;
                    }
                    else if (q < w)
                    {
                        // Wrapping case without isFlipped: q=30, w=90 gives 90+(360-90+30)/2=240,
                        // i.e. 150 degrees back from 30.
                        middleAngle = w + (360 - w + q) / 2;
                        if (middleAngle > 360)
                        {
                            middleAngle -= 360;
                        }
                    }
                }
                // The stored centerPoint is the point on the arc at middleAngle, not the circle
                // center; TrimFrom and TrimTo compare it with the chord midpoint.
                centerPoint = PointExtensions.OffsetPolar(pivot, middleAngle, radius);
                unusedExtent = GetArcLength();
            }
        }
        /// <summary>
        /// Same formula as the length computed in Recalculate: the full circumference for a full
        /// circle, otherwise r·angle·π/180.
        /// </summary>
        private double GetArcLength()
        {
            if (GetIsEmpty())
                return 2 * radius * Math.PI;
            else
                return radius * angle * Math.PI / 180;
        }

        /// <summary>
        /// Start, end and pivot joined by commas, in that order.
        /// </summary>
        public override string ToString()//Необработанный вывод
        {
            return startPoint.ToString() + ","
                + endPoint.ToString() + ","
                + pivot.ToString();
        }

        public override void Reverse()
        {
            base.Reverse();

            // Recalculate is needed afterwards because the sweep angle, the rebuilt pivot and the
            // mid-arc point all depend on the direction.
            isFlipped = !isFlipped;//Переключить направления (ccw cw)

            Recalculate();
        }
        /// <summary>
        /// The stored pivot is passed as the center, so the constructor's Recalculate rebuilds
        /// every derived field for the copy.
        /// </summary>
        public override CurveSegment Clone()
        {
            return new ArcSpan(startPoint, endPoint, pivot, isFlipped);
        }
        #region Paint
        /// <summary>
        /// The result is cached in bounds until the next Recalculate resets it to Rect.Empty.
        /// </summary>
        public override Rect GetBounds()
        {
            Point top, left, bottom, right;
            bool hasRight, hasTop, hasLeft, hasBottom;
            double x1, x2, y1, y2;
            //Проверка создана ли арка
            {
                if (!bounds.IsEmpty)
                    return bounds;
            }
            // The four circle extremes at pivot ± radius on each axis; any of them lying on the
            // arc widens the box to the circle's edge in that direction.
            top = new Point(pivot.X, pivot.Y + GetWeight());
            left = new Point(pivot.X - GetWeight(), pivot.Y);
            bottom = new Point(pivot.X, pivot.Y - GetWeight());
            right = new Point(pivot.X + GetWeight(), pivot.Y);
            hasRight = IsWithinEllipse(right);
            hasTop = IsWithinEllipse(top);
            hasLeft = IsWithinEllipse(left);
            hasBottom = IsWithinEllipse(bottom);

            // Start with the box spanned by the two endpoints.
            x1 = Math.Min(startPoint.X, endPoint.X);
            y2 = Math.Max(startPoint.Y, endPoint.Y);
            x2 = Math.Max(startPoint.X, endPoint.X);
            y1 = Math.Min(startPoint.Y, endPoint.Y);

            if (hasLeft)
            {
                x1 = left.X;
            }
            else if (hasTop || hasBottom)
            {
                x1 = Math.Min(x1, pivot.X);
            }
            if (hasBottom)
            {
                y1 = bottom.Y;
            }
            else if (hasRight || hasLeft)
            {
                y1 = Math.Min(y1, pivot.Y);
            }
            if (hasRight)
            {
                x2 = right.X;
            }
            else if (hasTop || hasBottom)
            {
                x2 = Math.Max(x2, pivot.X);
            }
            if (hasTop)
            {
                y2 = top.Y;
            }
            else if (hasRight || hasLeft)
            {
                y2 = Math.Max(y2, pivot.Y);
            }
            // Min and Abs keep the width and height non-negative whatever order the coordinates
            // ended in.
            bounds = new Rect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y1 - y2));
            
            return bounds;
        }
        #endregion
        public override bool OverlapsWith(CurveSegment other)//Пересекается ли
        {
            return false;
        }
        /// <summary>
        /// Keeps the part of the arc from point to the end, reusing the pivot and direction; for a
        /// full circle the point at pivot.Y + radius serves as the other end.
        /// </summary>
        public override CurveSegment TrimFrom(Point point)
        {
            ArcSpan arc;
            {
                if (angle == 360)//Полный круг
                {
                    arc = new ArcSpan(point, new Point(pivot.X, pivot.Y + radius), pivot, isFlipped);
                    // The new arc is kept only if its sweep does not exceed the original and the
                    // point from GetCenter lies at least 2·tolerance from the chord midpoint;
                    // otherwise a straight CurveSegment between the same endpoints is returned.
                    if (arc.GetAngle() <= angle)//Угол новой дуги не больше угла дуги
                    {
                        if (PointExtensions.Distance(arc.GetCenter(), PointExtensions.Midpoint(point, arc.GetEndPoint())) >= tolerance * 2)//Чтобы дуга не коллапсила в точку
                        {
                            return arc;
                        }
                    }
                }
                else
                {
                    arc = new ArcSpan(point, endPoint, pivot, isFlipped);
                    if (arc.GetAngle() <= angle)//Угол новой дуги не больше угла дуги
                    {
                        if (PointExtensions.Distance(arc.GetCenter(), PointExtensions.Midpoint(point, endPoint)) >= tolerance * 2)//Чтобы дуга не коллапсила в точку
                        {
                            return arc;
                        }
                    }
                }
                return new CurveSegment(point, endPoint);
            }
        }
        /// <summary>
        /// Mirror of TrimFrom: keeps the part from the start to point, with the same checks and the
        /// same straight-segment fallback.
        /// </summary>
        public override CurveSegment TrimTo(Point point)
        {
            ArcSpan arc;
            {
                if (angle == 360)//Полный круг
                {
                    arc = new ArcSpan(new Point(pivot.X, pivot.Y + radius), point, pivot, isFlipped);
                    if (arc.GetAngle() <= angle)//Угол новой дуги не больше угла дуги
                    {
                        if (PointExtensions.Distance(arc.GetCenter(), PointExtensions.Midpoint(point, arc.GetStartPoint())) >= tolerance * 2)//Чтобы дуга не коллапсила в точку
                        {
                            return arc;
                        }
                    }
                }
                else
                {
                    arc = new ArcSpan(startPoint, point, pivot, isFlipped);
                    if (arc.GetAngle() <= angle)//Угол новой дуги не больше угла дуги
                    {
                        if (PointExtensions.Distance(arc.GetCenter(), PointExtensions.Midpoint(point, startPoint)) >= tolerance * 2)//Чтобы дуга не коллапсила в точку
                        {
                            return arc;
                        }
                    }
                }
                return new CurveSegment(startPoint, point);
            }
        }
        /// <summary>
        /// Rotates a copy by rotation degrees about center; Recalculate is not run, since a
        /// rotation keeps radius, sweep and mid-arc point consistent, and the clone's bounds are
        /// still empty so GetBounds rebuilds them.
        /// </summary>
        public override CurveSegment SplitAt(double rotation, Point center)
        {
            Matrix matrix;
            ArcSpan arc;
            arc = (ArcSpan)Clone();
            matrix = new Matrix();
            matrix.RotateAt(rotation, center.X, center.Y);
            arc.startPoint = matrix.Transform(arc.startPoint);
            arc.endPoint = matrix.Transform(arc.endPoint);
            arc.pivot = matrix.Transform(arc.pivot);
            arc.centerPoint = matrix.Transform(arc.centerPoint);
            return arc;
        }
        /// <summary>
        /// Points are transformed and then Recalculate is called. A mirroring matrix reverses the
        /// turning direction, so isFlipped is toggled.
        /// </summary>
        public override CurveSegment Transform(Matrix matrix)
        {
            ArcSpan arc;
            arc = (ArcSpan)Clone();
            arc.startPoint = matrix.Transform(arc.startPoint);
            arc.endPoint = matrix.Transform(arc.endPoint);
            arc.pivot = matrix.Transform(arc.pivot);
            if (matrix.Determinant < 0)
            {
                arc.isFlipped = !arc.isFlipped;
            }
            // Needed because a scaling matrix can change the radius, and the radius is re-read
            // from the pivot-to-start distance.
            arc.Recalculate();
            return arc;
        }
        public override Point[] IntersectPoints(CurveSegment other)//Пересечение с другой фигурой
        {
            // Non-arc segments handle the arc case in their own IntersectPoints, so the call is
            // handed to them with this arc.
            if (!other.GetIsClosed())//Не дуга
            {
                return other.IntersectPoints(this);
            }
            double distance;
            double ownRadius, otherRadius;
            {
                distance = PointExtensions.Distance(pivot, other.GetPivot());
                ownRadius = GetWeight();
                otherRadius = other.GetWeight();
                // Both arcs are treated as whole circles: no points when the circles are apart or
                // one lies entirely inside the other; the angular span of either arc is not
                // checked.
                if (distance > ownRadius + otherRadius)
                {
                    return new Point[0];
                }
                else
                if (distance + Math.Min(ownRadius, otherRadius) < Math.Max(ownRadius, otherRadius))
                {
                    return new Point[0];
                }
            }
            {
                Point otherPivot, ownPivot;
                double centerDistance, root, baseX, baseY, x1, x2, y1, y2;
                otherPivot = other.GetPivot();
                ownPivot = GetPivot();

                centerDistance = Math.Sqrt((otherPivot.X - ownPivot.X) * (otherPivot.X - ownPivot.X)
                    + (otherPivot.Y - ownPivot.Y) * (otherPivot.Y - ownPivot.Y));
                // Concentric circles have no isolated meeting points, and the divisions below
                // would be by zero.
                if (centerDistance == 0)//Если дуги в одном месте
                {
                    return new Point[0];
                }
                // Standard circle-circle solution: root is zero for touching circles, base is the
                // foot point on the line of centers, and the offsets go perpendicular to it.
                // Example: pivots (0,0) and (8,0), both radius 5, give root √(36·64)=48, base
                // (4,0) and points (4,−3) and (4,3).
                root = Math.Sqrt(((ownRadius + otherRadius) * (ownRadius + otherRadius) - centerDistance * centerDistance)
                    * (centerDistance * centerDistance - (otherRadius - ownRadius) * (otherRadius - ownRadius)));

                baseX = (otherPivot.X + ownPivot.X) / 2
                    + (otherPivot.X - ownPivot.X) * (ownRadius * ownRadius - otherRadius * otherRadius) / (2 * centerDistance * centerDistance);
                baseY = (otherPivot.Y + ownPivot.Y) / 2
                    + (otherPivot.Y - ownPivot.Y) * (ownRadius * ownRadius - otherRadius * otherRadius) / (2 * centerDistance * centerDistance);

                x1 = baseX + (otherPivot.Y - ownPivot.Y) / (2 * centerDistance * centerDistance) * root;
                x2 = baseX - (otherPivot.Y - ownPivot.Y) / (2 * centerDistance * centerDistance) * root;
                y1 = baseY - (otherPivot.X - ownPivot.X) / (2 * centerDistance * centerDistance) * root;
                y2 = baseY + (otherPivot.X - ownPivot.X) / (2 * centerDistance * centerDistance) * root;

                // Touching circles give root 0, so both solutions coincide and a single point is
                // returned.
                if (x1 == x2 && y1 == y2)//Если 1 точка пересечения
                {
                    return new Point[] { new Point(x1, y1) };
                }
                else//Если 2 точки пересечения
                {
                    return new Point[] { new Point(x1, y1), new Point(x2, y2) };
                }
            }
        }
        /// <summary>
        /// Exact equality with either endpoint counts as on the arc.
        /// </summary>
        public override bool IsWithinEllipse(Point point)
        {
            double distance, pointAngle, startAngle, endAngle;
            if (point == startPoint)//Если точка равна началу дуги
            {
                return true;
            }
            if (point == endPoint)//Если точка равна концу дуги
            {
                return true;
            }
            if (angle == 360)//Полный круг
            {
                distance = PointExtensions.Distance(point, pivot);
                if (distance < radius + tolerance)
                {
                    return distance <= radius + tolerance;
                }
                return true;
            }
            // For a partial arc only the angle from the pivot is tested, not the distance, and the
            // bounds between endpoint angles are strict.
            pointAngle = PointExtensions.AngleTo(pivot, point);
            startAngle = PointExtensions.AngleTo(pivot, startPoint);
            endAngle = PointExtensions.AngleTo(pivot, endPoint);

            // With isFlipped the arc covers angles rising from start to end: start 300, end 30
            // accepts a point at 10 because 10 < 30.
            if (isFlipped)
            {
                if (startAngle < endAngle)
                {
                    if (pointAngle > startAngle && pointAngle < endAngle)
                        return true;
                }
                if (startAngle > endAngle)
                {
                    if (pointAngle < endAngle || pointAngle > startAngle)
                        return true;
                }
            }
            else
            {
                // Without isFlipped the arc covers angles falling from start to end, so the tests
                // are the mirror of the branch above.
                if (startAngle > endAngle)
                {
                    if (pointAngle < startAngle && pointAngle > endAngle)
                        return true;
                }
                if (startAngle < endAngle)
                {
                    if (pointAngle < startAngle || pointAngle > endAngle)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Splits into two pieces meeting at point, each built through CreateSegment with the same
        /// pivot and direction.
        /// </summary>
        public override CurveSegment[] SplitAtPoint(Point point)
        {
            return new CurveSegment[]
            {
                CreateSegment(startPoint, point, pivot, isFlipped),
                CreateSegment(point, endPoint, pivot, isFlipped),
            };
        }
        /// <summary>
        /// Pieces with a sweep under 1 degree or over 359 degrees become straight CurveSegments
        /// between the same endpoints.
        /// </summary>
        private CurveSegment CreateSegment(Point start, Point end, Point center, bool clockwise)
        {
            ArcSpan arc = new ArcSpan(start, end, center, clockwise);
            if (arc.GetAngle() < 1)
            {
                return new CurveSegment(start, end);
            }
            if (arc.GetAngle() > 359)
            {
                return new CurveSegment(start, end);
            }
            return arc;
        }
    }
}
