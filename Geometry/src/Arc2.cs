/*
 * Models one path piece that is either a straight segment or a circular arc or full circle, held
 * as start, end and center points with a direction flag, plus a radius and a sweep angle in
 * degrees that are derived from those points. The constructors, CalculateNormalAngle and
 * RecomputeGeometry keep the derived values in step when points change through the StartPoint and
 * EndPoint setters, Reverse or Scale. The Set* methods, the CenterPoint setter and direct writes
 * to the public fields store values without recomputing anything. The bounding box is cached in a
 * field that uses Rect.Empty to mean stale, and it is rebuilt on the next read of Bounds. On top
 * of this state sit point tests, splitting, intersection, proximity checks, conversion to a point
 * list and a binary format that ReadFrom and WriteTo must agree on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// IsCurved chooses between the two shapes, and nearly every member branches on it first. For a
    /// straight piece, SweepAngle holds the direction angle from start to end rather than a sweep,
    /// and Radius keeps its default of 0 unless it is assigned. The public fields IsClockwise,
    /// IsCurved, IsClosed, Radius and SweepAngle can be changed from outside, and no other value is
    /// updated when that happens.
    /// </summary>
    public class Arc2
    {
        #region Fields

        /// <summary>
        /// Начальная точка дуги.
        /// </summary>
        private Point3D startPoint;

        /// <summary>
        /// Конечная точка дуги.
        /// </summary>
        private Point3D endPoint;

        /// <summary>
        /// Центр дуги.
        /// </summary>
        private Point3D centerPoint;

        /// <summary>
        /// Флаг направления дуги.
        /// </summary>
        public bool IsClockwise;

        /// <summary>
        /// Флаг кругового подтипа.
        /// </summary>
        public bool IsCurved;

        /// <summary>
        /// Флаг закрытости дуги.
        /// </summary>
        public bool IsClosed;

        /// <summary>
        /// Радиус круговой дуги.
        /// </summary>
        public double Radius;

        /// <summary>
        /// Угловая мера круговой дуги.
        /// </summary>
        public double SweepAngle;

        /// <summary>
        /// Описывает ограничивающий прямоугольник дуги.
        /// </summary>
        private Rect bounds;

        /// <summary>
        /// Произвольные данные, связанные с дугой.
        /// </summary>
        private object tag;

        #endregion

        #region Properties

        /// <summary>
        /// Получает данные, связанные с дугой.
        /// </summary>
        public object Tag
        {
            // Only the constructors set the tag. Clone passes null, so copies have no tag, while
            // SplitAt and SplitByLength hand the tag on to every piece they create.
            get
            {
                return tag;
            }
        }

        /// <summary>
        /// Получает длину дуги.
        /// </summary>
        public double Length
        {
            // A closed piece gives a full circumference, 2·π·Radius, whether it is curved or not.
            // An open curved piece gives Radius·SweepAngle·π/180; for example, Radius 10 with
            // SweepAngle 90 gives about 15.708. The linear constructor sets IsClosed to false, so
            // the straight closed branch is reached only after IsClosed has been assigned
            // directly.
            get
            {
                if (IsCurved)
                {
                    if (IsClosed)
                        return 2 * Radius * Math.PI;
                    else
                        return Radius * SweepAngle * Math.PI / 180.0;
                }
                else
                {
                    if (IsClosed)
                        return 2 * Radius * Math.PI;
                    else
                        return PointMath.Distance(StartPoint, EndPoint);
                }
            }
        }

        /// <summary>
        /// Получает протяженность дуги.
        /// </summary>
        public double Extent
        {
            // The curved and closed branches match Length exactly. The only difference is the open
            // straight case, which uses PointMath.Distance2D where Length uses PointMath.Distance.
            get
            {
                if (IsCurved)
                {
                    if (IsClosed)
                        return 2 * Radius * Math.PI;
                    else
                        return Radius * SweepAngle * Math.PI / 180.0;
                }
                else
                {
                    if (IsClosed)
                        return 2 * Radius * Math.PI;
                    else
                        return PointMath.Distance2D(StartPoint, EndPoint);
                }
            }
        }

        /// <summary>
        /// Получает среднюю точку дуги.
        /// </summary>
        public Point3D ArcMidpoint
        {
            get
            {
                // A circle has no distinct middle along its path, so its start point stands in for
                // it.
                if (IsClosed)
                    return StartPoint;

                if (!IsCurved)
                    return PointMath.Midpoint(StartPoint, EndPoint);

                // Angles are taken around the center in degrees. If the start and end angles are
                // equal, neither branch below assigns midAngle, so it stays 0.
                double startAngle = PointMath.Angle(CenterPoint, StartPoint);
                double endAngle = PointMath.Angle(CenterPoint, EndPoint);
                double midAngle = 0;

                if (IsClockwise)
                {
                    // In the clockwise branch the arc is measured upward from startAngle to
                    // endAngle. When the range crosses 0 it wraps: with start 300 and end 30,
                    // restAngle is 90 and midAngle is 345.
                    if (startAngle < endAngle)
                    {
                        midAngle = startAngle + (endAngle - startAngle) / 2.0;
                    }
                    else if (startAngle > endAngle)
                    {
                        double restAngle = 360.0 - startAngle + endAngle;
                        midAngle = startAngle + restAngle / 2.0;
                        // This brings a result that has passed 360 back into the 0–360 range
                        // before it is turned into a point.
                        if (midAngle > 360.0)
                            midAngle -= 360.0;
                    }
                }
                else
                {
                    // In the counter-clockwise branch the arc is measured upward from endAngle to
                    // startAngle. With start 30 and end 300, restAngle is 360 − 300 + 30 = 90, so
                    // midAngle is 300 + 45 = 345.
                    if (startAngle > endAngle)
                    {
                        midAngle = endAngle + (startAngle - endAngle) / 2.0;
                    }
                    else if (startAngle < endAngle)
                    {
                        double restAngle = 360.0 - endAngle + startAngle;
                        midAngle = endAngle + restAngle / 2.0;
                        if (midAngle > 360.0)
                            midAngle -= 360.0;
                    }
                }

                // The middle angle is turned into a point at distance Radius from the center.
                return PointMath.PolarPoint(CenterPoint, midAngle, Radius);
            }
        }

        /// <summary>
        /// Получает ограничивающий прямоугольник дуги.
        /// </summary>
        /// <value>Ограничивающий прямоугольник.</value>
        public Rect Bounds
        {
            get
            {
                // The box is built lazily. The StartPoint and EndPoint setters, Reverse, Scale,
                // Transform and ResetBounds set the cache to Rect.Empty, and the next read here
                // fills it through UpdateBounds.
                if (bounds.IsEmpty)
                {
                    UpdateBounds();
                }

                // Return the value of the member even if we needed to obtain it in the previous step.
                return bounds;
            }
        }

        /// <summary>
        /// Сбрасывает ограничивающий прямоугольник.
        /// </summary>
        public void ResetBounds()
        {
            // Call this after changing points through members that do not clear the cache
            // themselves, such as the Set* methods, SetDepth, RoundPoints or the CenterPoint
            // setter.
            bounds = Rect.Empty;
        }

        /// <summary>
        /// Получает значение, указывающее, является ли дуга отрезком.
        /// </summary>
        public bool IsStraight
        {
            get
            {
                return !IsCurved;
            }
        }

        /// <summary>
        /// Получает координаты начальной точки дуги.
        /// </summary>
        /// <value>Начальная точка дуги.</value>
        public Point3D StartPoint
        {
            get
            {
                return startPoint;
            }
            set
            {
                // Order matters in this setter. The new point is stored first, then
                // RecomputeGeometry refreshes Radius and SweepAngle and may move CenterPoint
                // (curved pieces only), and finally the cached box is dropped so it is rebuilt
                // from the updated geometry.
                startPoint = value;
                RecomputeGeometry();
                bounds = Rect.Empty;
            }
        }

        /// <summary>
        /// Получает координаты конечной точки дуги.
        /// </summary>
        /// <value>Конечная точка дуги.</value>
        public Point3D EndPoint
        {
            get
            {
                return endPoint;
            }
            set
            {
                // Setting both ends through the properties runs RecomputeGeometry twice. The first
                // run sees the new value for one end and the old value for the other, and
                // CenterPoint may already have moved by the time the second run happens.
                endPoint = value;
                RecomputeGeometry();
                bounds = Rect.Empty;
            }
        }

        /// <summary>
        /// Получает координаты центральной точки дуги.
        /// </summary>
        /// <value>Центральная точка дуги.</value>
        public Point3D CenterPoint
        {
            get
            {
                return centerPoint;
            }
            set
            {
                // Only the center field is stored. Radius, SweepAngle and the cached bounds keep
                // their old values.
                centerPoint = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// These three methods write the fields directly. They skip RecomputeGeometry and leave the
        /// cached bounds as they were, so the derived values go out of step until something
        /// recomputes them.
        /// </summary>
        public void SetStartPoint(Point3D point)
        {
            startPoint = point;
        }

        public void SetEndPoint(Point3D point)
        {
            endPoint = point;
        }

        public void SetCenterPoint(Point3D point)
        {
            centerPoint = point;
        }

        /// <summary>
        /// Constructor for linear arc.
        /// </summary>
        /// <param name="startPoint">Начальная точка дуги.</param>
        /// <param name="endPoint">Конечная точка дуги.</param>
        /// <param name="tag">Связанные данные.</param>
        public Arc2(Point3D startPoint, Point3D endPoint, object tag = null)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            IsCurved = false;
            IsClosed = false;

            // For a straight piece, SweepAngle holds the direction angle from the start point to
            // the end point.
            SweepAngle = PointMath.Angle(startPoint, endPoint);
            bounds = Rect.Empty;
            this.tag = tag;
        }

        /// <summary>
        /// Constructor for round arc.
        /// </summary>
        /// <param name="startPoint">Начальная точка дуги.</param>
        /// <param name="centerPoint">Центр дуги.</param>
        /// <param name="endPoint">Конечная точка дуги.</param>
        /// <param name="clockwise">Флаг направления дуги.</param>
        /// <param name="tag">Связанные данные.</param>
        public Arc2(Point3D startPoint, Point3D centerPoint, Point3D endPoint, bool clockwise, object tag = null)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            this.centerPoint = centerPoint;
            IsClockwise = clockwise;
            IsCurved = true;

            // An end that lies within CurveMath.Epsilon of the start is snapped onto it, so the
            // exact equality test on the next line marks a nearly closed arc as a circle.
            if (PointMath.Distance(startPoint, this.endPoint) < CurveMath.Epsilon)
                this.startPoint = this.endPoint;

            IsClosed = this.startPoint == this.endPoint;
            // Radius is measured to the start point only, and the end point's distance to the
            // center is not checked. CalculateNormalAngle runs after IsCurved and IsClockwise are
            // set because it reads both of them.
            Radius = PointMath.Distance(this.centerPoint, this.startPoint);

            CalculateNormalAngle();
            bounds = Rect.Empty;
            this.tag = tag;
        }

        /// <summary>
        /// Unlike the Point3D overload, this constructor does no Epsilon snapping. IsClosed is true
        /// only when the start and end coordinates are exactly equal.
        /// </summary>
        public Arc2(double startX, double startY, double startZ, double centerX, double centerY, double centerZ, double endX, double endY, double endZ, bool clockwise, object tag = null)
        {
            startPoint = new Point3D(startX, startY, startZ);
            endPoint = new Point3D(endX, endY, endZ);
            centerPoint = new Point3D(centerX, centerY, centerZ);
            IsClockwise = clockwise;
            IsCurved = true;

            IsClosed = startPoint == endPoint;
            Radius = PointMath.Distance(centerPoint, startPoint);

            CalculateNormalAngle();
            bounds = Rect.Empty;
            this.tag = tag;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Arc2()
        {
            // This line is needed because default(Rect) is a zero-size rectangle that is not
            // Empty. Without it, Bounds would return that rectangle instead of computing the real
            // one.
            bounds = Rect.Empty;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Меняет начальную и конечную точки местами.
        /// </summary>
        /// <param name="reverseDirection">Флаг. True - у круговой дуги также меняется направление.</param>
        public virtual void Reverse(bool reverseDirection = true)
        {
            // Swapping the endpoints alone leaves a straight segment covering the same points.
            Point3D point = startPoint;
            startPoint = endPoint;
            endPoint = point;

            // For an arc, flipping IsClockwise together with the swap keeps the same set of
            // points, just traversed the other way. With reverseDirection false the result is the
            // complementary arc: a clockwise arc from 30 to 90 (sweep 60) becomes start 90, end
            // 30, clockwise, and CalculateNormalAngle then gives 360 − 90 + 30 = 300.
            if (IsCurved)
            {
                if (reverseDirection)
                    IsClockwise = !IsClockwise;
            }
            CalculateNormalAngle();
            bounds = Rect.Empty;
        }

        /// <summary>
        /// The copy goes through the constructors, so Radius, IsClosed and SweepAngle are rebuilt
        /// from the points rather than copied, and the tag is dropped.
        /// </summary>
        public Arc2 Clone()
        {
            if (IsCurved)
                return new Arc2(PointMath.Copy(startPoint), PointMath.Copy(centerPoint), PointMath.Copy(endPoint), IsClockwise, null);
            else
                return new Arc2(PointMath.Copy(startPoint), PointMath.Copy(endPoint), null);
        }

        /// <summary>
        /// Рассчет угловой меры дуги.
        /// </summary>
        private void CalculateNormalAngle()
        {
            // For a straight piece, this value is only the direction from start to end.
            if (!IsCurved)
                SweepAngle = PointMath.Angle(startPoint, endPoint);

            else
            {
                double startAngle = PointMath.Angle(centerPoint, startPoint);
                double endAngle = PointMath.Angle(centerPoint, endPoint);

                // Equal angles, which includes a closed arc, are treated as a full turn.
                if (startAngle == endAngle)
                {
                    SweepAngle = 360;
                    return;
                }

                if (IsClockwise)
                {
                    // Clockwise sweeps run upward from start to end. From 30 to 90 gives 60; from
                    // 300 to 30 wraps to 360 − 300 + 30 = 90.
                    if (startAngle < endAngle)
                    {
                        SweepAngle = endAngle - startAngle;
                    }
                    else
                    {
                        SweepAngle = 360.0 - startAngle + endAngle;
                    }
                }
                else
                {
                    // Counter-clockwise sweeps run downward from start to end. From 90 to 30 gives
                    // 60; from 30 to 300 wraps to 30 + 60 = 90.
                    if (startAngle > endAngle)
                    {
                        SweepAngle = startAngle - endAngle;
                    }
                    else
                    {
                        SweepAngle = startAngle + (360.0 - endAngle);
                    }
                }
            }
        }

        /// <summary>
        /// Определяет, лежит ли точка на дуге.
        /// </summary>
        /// <param name="point">Проверяемая точка.</param>
        /// <returns>Значение true - точка лежит на дуге. Значение false – не лежит.</returns>
        public bool ContainsPoint(Point3D point)
        {
            // For a circle, or an arc with a full sweep, a point counts as on it when its distance
            // from the center is within CurveMath.Epsilon of Radius.
            if (IsClosed || (IsCurved && SweepAngle == 360.0))
                return Math.Abs(PointMath.Distance(CenterPoint, point) - Radius) < CurveMath.Epsilon;

            // A point lies on a segment when its distances to the two ends add up to Length. For
            // the segment (0,0)–(10,0), the point (4,0) gives 4 + 6 = 10 and passes, while (4,3)
            // gives 5 + about 6.7 and fails.
            if (!IsCurved)
                return Math.Abs(Length - (PointMath.Distance(point, StartPoint) + PointMath.Distance(point, EndPoint))) < CurveMath.Epsilon;

            if (!(Math.Abs(PointMath.Distance(CenterPoint, point) - Radius) < CurveMath.Epsilon))
                return false;

            // The endpoints are accepted before the angle test because IsAngleInside uses strict
            // comparisons and would reject them.
            if (PointMath.Distance(StartPoint, point) < CurveMath.Epsilon)
                return true;

            if (PointMath.Distance(EndPoint, point) < CurveMath.Epsilon)
                return true;

            // The point is known to be on the circle by this stage, so only its angle still needs
            // checking.
            double pointAngle = PointMath.Angle(CenterPoint, point);
            double startAngle = PointMath.Angle(CenterPoint, StartPoint);
            double endAngle = PointMath.Angle(CenterPoint, EndPoint);

            return IsAngleInside(pointAngle, startAngle, endAngle);
        }

        /// <summary>
        /// Определяет, попадает ли угол в угловой диапазон дуги.
        /// </summary>
        private bool IsAngleInside(double pointAngle, double startAngle, double endAngle)
        {
            // The same angle conventions as CalculateNormalAngle apply here, with every bound
            // excluded. For a clockwise arc from 300 to 30, angle 10 is inside (below 30) and
            // angle 200 is not. When the start and end angles are equal, no branch matches and the
            // result is false.
            if (IsClockwise)
            {
                if (startAngle < endAngle)
                {
                    if (pointAngle > startAngle && pointAngle < endAngle)
                        return true;
                }
                else if (startAngle > endAngle)
                {
                    if (pointAngle < endAngle || pointAngle > startAngle)
                        return true;
                }
            }
            else
            {
                if (startAngle > endAngle)
                {
                    if (startAngle > pointAngle && endAngle < pointAngle)
                        return true;
                }
                else if (startAngle < endAngle)
                {
                    if (pointAngle < startAngle || pointAngle > endAngle)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a point is one of the arc's end points.
        /// </summary>
        /// <param name="point">Point to calculate.</param>
        /// <returns>True if the point is an end point of an open arc. Otherwise, false.</returns>
        public bool IsEndpoint(Point3D point)
        {
            // A circle has no free ends, so it never reports an endpoint.
            if (IsClosed)
                return false;

            if (PointMath.Distance(point, StartPoint) < CurveMath.Epsilon)
                return true;

            if (PointMath.Distance(point, EndPoint) < CurveMath.Epsilon)
                return true;

            return false;
        }

        /// <summary>
        /// Делит дугу в указанной точке.
        /// </summary>
        /// <param name="point">Точка деления.</param>
        /// <returns><see cref="SegmentPath"/>, которая содержит части дуги.</returns>
        public SegmentPath SplitAt(Point3D point)
        {
            // Splitting a circle gives one open arc that starts and ends at the given point, which
            // is used exactly as passed in. The constructor marks that arc closed with a sweep of
            // 360 because its ends are equal, and the initializer then sets IsClosed back to
            // false.
            if (IsClosed)
            {
                return new SegmentPath
                {
                    new Arc2(point, CenterPoint, point, IsClockwise, tag)
                    {
                        IsClosed = false
                    }
                };
            }

            if (IsCurved)
            {
                SegmentPath parts = new SegmentPath();

                // When the split point exactly equals an end, the list holds this instance itself,
                // not a copy.
                if (point == StartPoint || point == EndPoint)
                {
                    parts.Add(this);
                    return parts;
                }

                // The split point is moved onto the circle along its own angle from the center,
                // and it takes the center's Z.
                Point3D midPoint = PointMath.PolarPoint(CenterPoint, PointMath.Angle(CenterPoint, point), Radius);
                midPoint.Z = CenterPoint.Z;

                // Both halves share the center, direction and tag, and each gets its own Radius
                // and SweepAngle from its constructor.
                parts.Add(new Arc2(StartPoint, CenterPoint, midPoint, IsClockwise, tag));
                parts.Add(new Arc2(midPoint, CenterPoint, EndPoint, IsClockwise, tag));
                return parts;
            }
            else
            {
                SegmentPath parts = new SegmentPath();

                // When the split point is an end of the segment, there is nothing to split, and
                // the list holds this instance itself.
                if (point == StartPoint)
                {
                    parts.Add(this);
                }
                else if (point == EndPoint)
                {
                    parts.Add(this);
                }
                else
                {
                    // The split point is dropped perpendicularly onto the segment's line and given
                    // the start point's Z before the two halves are built.
                    Point3D projection = new Line2(StartPoint, EndPoint).ProjectPoint(point);
                    projection.Z = StartPoint.Z;

                    parts.Add(new Arc2(StartPoint, projection, tag));
                    parts.Add(new Arc2(projection, EndPoint, tag));
                }

                return parts;
            }
        }

        /// <summary>
        /// Делит дугу по длине.
        /// </summary>
        /// <param name="length">Длина первой части. Должно быть значение больше нуля и не больше длины дуги.</param>
        /// <returns><see cref="SegmentPath"/>, которая содержит части дуги.</returns>
        public SegmentPath SplitByLength(double length)
        {
            // A length of zero or less returns the whole piece.
            if (length <= 0.0)
            {
                SegmentPath whole = new SegmentPath();
                whole.Add(this);
                return whole;
            }

            // Tiny positive lengths below 1e-09 also leave the piece whole, instead of creating a
            // zero-length first part.
            if (length < 1e-09)
            {
                SegmentPath whole = new SegmentPath();
                whole.Add(this);
                return whole;
            }

            if (IsCurved)
            {
                // The length is turned into an angle in proportion to the sweep. With SweepAngle
                // 90, Radius 10 (Length about 15.708) and length 7.854, angle is 45.
                double angle = SweepAngle * (length / Length);

                Point3D splitPoint = new Point3D();
                // The offset is added to the start angle for clockwise arcs and subtracted from it
                // for counter-clockwise arcs, matching the sweep conventions in
                // CalculateNormalAngle.
                if (IsClockwise)
                    angle += PointMath.Angle(CenterPoint, StartPoint);
                else
                    angle = PointMath.Angle(CenterPoint, StartPoint) - angle;

                // The result is passed to PointMath.PointAtAngle negated, at distance Radius, and
                // the point takes the center's Z.
                splitPoint = PointMath.PointAtAngle(CenterPoint, -angle, Radius);
                splitPoint.Z = CenterPoint.Z;

                SegmentPath parts = new SegmentPath();
                parts.Add(new Arc2(StartPoint, CenterPoint, splitPoint, IsClockwise, tag));
                parts.Add(new Arc2(splitPoint, CenterPoint, EndPoint, IsClockwise, tag));
                return parts;
            }
            else
            {
                // A straight piece is split by walking length along its direction from the start,
                // keeping the start's Z. The length is not clamped, so a value larger than Length
                // puts the split point beyond EndPoint.
                Point3D splitPoint = PointMath.PolarPoint(StartPoint, PointMath.Angle(StartPoint, EndPoint), length);
                splitPoint.Z = StartPoint.Z;

                SegmentPath parts = new SegmentPath();
                parts.Add(new Arc2(StartPoint, splitPoint, tag));
                parts.Add(new Arc2(splitPoint, EndPoint, tag));
                return parts;
            }
        }

        /// <summary>
        /// Округляет координаты начальной и конечной точек дуги до указанного значения. По умолчанию - 6
        /// </summary>
        /// <param name="digits">Количество цифр, до которого округляется</param>
        public void RoundPoints(int digits = 6)
        {
            // Only the start and end points are rounded. The center is left as it is, and the
            // cached bounds are not cleared.
            startPoint = new Point3D(Math.Round(startPoint.X, digits), Math.Round(startPoint.Y, digits), Math.Round(startPoint.Z, digits));
            endPoint = new Point3D(Math.Round(endPoint.X, digits), Math.Round(endPoint.Y, digits), Math.Round(endPoint.Z, digits));
            if (IsCurved)
            {
                // For arcs, Radius and SweepAngle are recomputed from the rounded ends, which can
                // also move CenterPoint.
                RecomputeGeometry();
            }
        }

        /// <summary>
        /// Определяет, перекрываются ли два отрезка, лежащих на одной вертикали или горизонтали.
        /// </summary>
        /// <param name="arc">Дуга, с которой будет произведено сравнение.</param>
        /// <returns>True, если отрезки перекрываются, иначе - false.</returns>
        public bool OverlapsArc(Arc2 arc)
        {
            // Both pieces are cloned so the rounding below does not change the caller's objects.
            // Rounding to 6 digits lets the exact == comparisons that follow match coordinates
            // that differ only by noise.
            Arc2 first = Clone();
            Arc2 second = arc.Clone();

            first.RoundPoints(6);
            second.RoundPoints(6);

            // Only two straight segments can overlap under this test.
            if (!first.IsStraight || !second.IsStraight)
                return false;

            // Вертикальные отрезки.
            if (first.StartPoint.X == first.EndPoint.X
                && second.StartPoint.X == first.StartPoint.X
                && second.EndPoint.X == first.StartPoint.X)
            {
                // This block and the three after it check whether an end of one segment lies
                // strictly inside the other's Y range, for both orientations of each segment. For
                // (0,0)–(0,10) and (0,5)–(0,20), Y 5 is inside 0..10, so the result is true.
                // Segments that only meet at Y 10 do not count.
                if (first.StartPoint.Y < first.EndPoint.Y)
                {
                    if (second.StartPoint.Y > first.StartPoint.Y && second.StartPoint.Y < first.EndPoint.Y)
                        return true;
                    if (second.EndPoint.Y > first.StartPoint.Y && second.EndPoint.Y < first.EndPoint.Y)
                        return true;
                }

                if (first.StartPoint.Y > first.EndPoint.Y)
                {
                    if (second.StartPoint.Y > first.EndPoint.Y && second.StartPoint.Y < first.StartPoint.Y)
                        return true;
                    if (second.EndPoint.Y > first.EndPoint.Y && second.EndPoint.Y < first.StartPoint.Y)
                        return true;
                }

                if (second.StartPoint.Y < second.EndPoint.Y)
                {
                    if (first.StartPoint.Y > second.StartPoint.Y && first.StartPoint.Y < second.EndPoint.Y)
                        return true;
                    if (first.EndPoint.Y > second.StartPoint.Y && first.EndPoint.Y < second.EndPoint.Y)
                        return true;
                }

                if (second.StartPoint.Y > second.EndPoint.Y)
                {
                    if (first.StartPoint.Y > second.EndPoint.Y && first.StartPoint.Y < second.StartPoint.Y)
                        return true;
                    if (first.EndPoint.Y > second.EndPoint.Y && first.EndPoint.Y < second.StartPoint.Y)
                        return true;
                }
            }

            // Горизонтальные отрезки.
            if (first.StartPoint.Y == first.EndPoint.Y
                && second.StartPoint.Y == first.StartPoint.Y
                && second.EndPoint.Y == first.StartPoint.Y)
            {
                // Horizontal segments get the same four strict range checks, this time on X, once
                // all four end points share one Y.
                if (first.StartPoint.X < first.EndPoint.X)
                {
                    if (second.StartPoint.X > first.StartPoint.X && second.StartPoint.X < first.EndPoint.X)
                        return true;
                    if (second.EndPoint.X > first.StartPoint.X && second.EndPoint.X < first.EndPoint.X)
                        return true;
                }

                if (first.StartPoint.X > first.EndPoint.X)
                {
                    if (second.StartPoint.X > first.EndPoint.X && second.StartPoint.X < first.StartPoint.X)
                        return true;
                    if (second.EndPoint.X > first.EndPoint.X && second.EndPoint.X < first.StartPoint.X)
                        return true;
                }

                if (second.StartPoint.X < second.EndPoint.X)
                {
                    if (first.StartPoint.X > second.StartPoint.X && first.StartPoint.X < second.EndPoint.X)
                        return true;
                    if (first.EndPoint.X > second.StartPoint.X && first.EndPoint.X < second.EndPoint.X)
                        return true;
                }

                if (second.StartPoint.X > second.EndPoint.X)
                {
                    if (first.StartPoint.X > second.EndPoint.X && first.StartPoint.X < second.StartPoint.X)
                        return true;
                    if (first.EndPoint.X > second.EndPoint.X && first.EndPoint.X < second.StartPoint.X)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The Z values are written straight into the fields; Point3D is a struct, so its Z cannot
        /// be set through the property getter. Radius, SweepAngle and the cached bounds stay as
        /// they were, and the bounds use only X and Y anyway.
        /// </summary>
        public void SetDepth(double depth)
        {
            centerPoint.Z = depth;
            endPoint.Z = depth;
            startPoint.Z = depth;
        }

        /// <summary>
        /// Only the Z of one stored point is changed, and no derived value is updated.
        /// </summary>
        public void SetStartCoordinate(double value)
        {
            startPoint.Z = value;
        }

        public void SetEndCoordinate(double value)
        {
            endPoint.Z = value;
        }

        public void SetCenterCoordinate(double value)
        {
            centerPoint.Z = value;
        }

        public override string ToString()
        {
            // One of three format strings from StringDecoder is chosen by shape. A circle shows
            // its center, direction and radius; a segment shows its two ends; an arc shows all
            // three points, the direction, the radius and the sweep.
            if (IsClosed)
                return string.Format(StringDecoder.ResolveString2(2082974037), CenterPoint, IsClockwise, Radius);
            else if (!IsCurved)
                return string.Format(StringDecoder.DecodeString4(877434253), StartPoint, EndPoint);
            else
                return string.Format(StringDecoder.ResolveString(1296867212), StartPoint, EndPoint, CenterPoint, IsClockwise, Radius, SweepAngle);
        }

        /// <summary>
        /// Преобразует дугу в набор точек.
        /// </summary>
        /// <returns>Коллекция точек дуги</returns>
        public PointList ToPolyline()
        {
            PointList points = new PointList();

            // A segment becomes just its two ends.
            if (!IsCurved)    // Если отрезок
            {
                points.Add(StartPoint);
                points.Add(EndPoint);
                return points;
            }

            // Arcs are turned into points by CurveMath.ArcToPoints with SegmentPath.Tolerance. The
            // center's Z is not passed, so each point's Z comes from the arc's start and end Z
            // values.
            List<double[]> coordinates = CurveMath.ArcToPoints(
                StartPoint.X, StartPoint.Y, StartPoint.Z,
                CenterPoint.X, CenterPoint.Y,
                EndPoint.X, EndPoint.Y, EndPoint.Z,
                IsClockwise, SegmentPath.Tolerance);

            foreach (double[] coordinate in coordinates)
            {
                // Each returned array is read as X, Y and Z at indexes 0, 1 and 2.
                points.Add(new Point3D(coordinate[0], coordinate[1], coordinate[2]));
            }

            return points;
        }

        /// <summary>
        /// Вычисляет ограничивающий прямоугольник дуги.
        /// </summary>
        /// <returns>Ограничивающий прямоугольник.</returns>
        public Rect ComputeBounds()
        {
            // This method gives the same result as UpdateBounds for circles and arcs but returns
            // the box without caching it. For segments it keeps a zero width or height, where
            // UpdateBounds pads it.
            if (IsClosed)  // Если окружность
            {
                return new Rect(CenterPoint.X - Radius, CenterPoint.Y - Radius, 2 * Radius, 2 * Radius);
            }

            if (IsCurved)    // Если дуга
            {
                // An arc's box is the box of its two ends, extended to each of the circle's four
                // axis extremes that the arc passes through. Those extremes are built here with Z
                // 0.
                Point3D top = new Point3D(CenterPoint.X, CenterPoint.Y + Radius, 0);
                Point3D left = new Point3D(CenterPoint.X - Radius, CenterPoint.Y, 0);
                Point3D bottom = new Point3D(CenterPoint.X, CenterPoint.Y - Radius, 0);
                Point3D right = new Point3D(CenterPoint.X + Radius, CenterPoint.Y, 0);

                // Определяет, какие крайние точки окружности лежат на дуге.
                bool hasRight = LiesOnArc(right);
                bool hasTop = LiesOnArc(top);
                bool hasLeft = LiesOnArc(left);
                bool hasBottom = LiesOnArc(bottom);

                // The box starts as the one spanned by the two endpoints.
                double minX = Math.Min(StartPoint.X, EndPoint.X);
                double maxY = Math.Max(StartPoint.Y, EndPoint.Y);
                double maxX = Math.Max(StartPoint.X, EndPoint.X);
                double minY = Math.Min(StartPoint.Y, EndPoint.Y);

                // An extreme on the arc sets that edge outright. For center (0,0), Radius 10, and
                // an arc from about (7.07,7.07) over the top to (−7.07,7.07), hasTop sets maxY to
                // 10. The else branches widen an edge to the center's coordinate when an extreme
                // on the perpendicular axis is reached.
                if (hasLeft)
                    minX = left.X;
                else if (hasTop || hasBottom)
                    minX = Math.Min(minX, CenterPoint.X);

                if (hasBottom)
                    minY = bottom.Y;
                else if (hasRight || hasLeft)
                    minY = Math.Min(minY, CenterPoint.Y);

                if (hasRight)
                    maxX = right.X;
                else if (hasTop || hasBottom)
                    maxX = Math.Max(maxX, CenterPoint.X);

                if (hasTop)
                    maxY = top.Y;
                else if (hasRight || hasLeft)
                    maxY = Math.Max(maxY, CenterPoint.Y);

                // Taking Min for the corner and Abs for the size keeps the width and height
                // non-negative.
                return new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY),
                    Math.Abs(maxX - minX),
                    Math.Abs(minY - maxY));
            }

            // A segment's box is just the box spanned by its two ends.
            double x = Math.Min(StartPoint.X, EndPoint.X);
            double y = Math.Min(StartPoint.Y, EndPoint.Y);
            double width = Math.Abs(Math.Max(StartPoint.X, EndPoint.X) - x);
            double height = Math.Abs(Math.Max(StartPoint.Y, EndPoint.Y) - y);
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Обновляет ограничивающий прямоугольник дуги.
        /// </summary>
        private void UpdateBounds()
        {
            if (IsClosed) // Если окружность
            {
                // A circle's box is the square of side 2·Radius centered on CenterPoint.
                bounds = new Rect(CenterPoint.X - Radius,
                                  CenterPoint.Y - Radius,
                                  2 * Radius, 2 * Radius);
                return;
            }

            if (IsCurved)    // Если дуга
            {
                // This branch repeats the extreme-point logic of ComputeBounds, but it stores the
                // result in the cache instead of returning it.
                Point3D top = new Point3D(CenterPoint.X, CenterPoint.Y + Radius, 0);
                Point3D left = new Point3D(CenterPoint.X - Radius, CenterPoint.Y, 0);
                Point3D bottom = new Point3D(CenterPoint.X, CenterPoint.Y - Radius, 0);
                Point3D right = new Point3D(CenterPoint.X + Radius, CenterPoint.Y, 0);

                // Определяет, какие крайние точки окружности лежат на дуге.
                bool hasRight = LiesOnArc(right);
                bool hasTop = LiesOnArc(top);
                bool hasLeft = LiesOnArc(left);
                bool hasBottom = LiesOnArc(bottom);

                double minX = Math.Min(StartPoint.X, EndPoint.X);
                double maxY = Math.Max(StartPoint.Y, EndPoint.Y);
                double maxX = Math.Max(StartPoint.X, EndPoint.X);
                double minY = Math.Min(StartPoint.Y, EndPoint.Y);

                if (hasLeft)
                    minX = left.X;
                else if (hasTop || hasBottom)
                    minX = Math.Min(minX, CenterPoint.X);

                if (hasBottom)
                    minY = bottom.Y;
                else if (hasRight || hasLeft)
                    minY = Math.Min(minY, CenterPoint.Y);

                if (hasRight)
                    maxX = right.X;
                else if (hasTop || hasBottom)
                    maxX = Math.Max(maxX, CenterPoint.X);

                if (hasTop)
                    maxY = top.Y;
                else if (hasRight || hasLeft)
                    maxY = Math.Max(maxY, CenterPoint.Y);

                bounds = new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY),
                                  Math.Abs(maxX - minX),
                                  Math.Abs(minY - maxY));
                return;
            }

            double x = Math.Min(StartPoint.X, EndPoint.X);
            double y = Math.Min(StartPoint.Y, EndPoint.Y);
            double width = Math.Abs(Math.Max(StartPoint.X, EndPoint.X) - x);
            double height = Math.Abs(Math.Max(StartPoint.Y, EndPoint.Y) - y);
            // A zero size is padded to CurveMath.Epsilon, so the segment (0,5)–(10,5) gets a
            // height of Epsilon instead of 0.
            if (width == 0.0)
            {
                width = CurveMath.Epsilon;
            }
            if (height == 0.0)
            {
                height = CurveMath.Epsilon;
            }
            bounds = new Rect(x, y, width, height);
        }

        /// <summary>
        /// Определяет, лежит ли точка окружности в угловом диапазоне дуги.
        /// </summary>
        private bool LiesOnArc(Point3D point)
        {
            // These checks use exact Point3D equality, Z included. An extreme point at Z 0 matches
            // an end only when that end is also at Z 0; otherwise the angle test below decides.
            if (point == StartPoint)
                return true;

            if (point == EndPoint)
                return true;

            // Taken together, the two distance checks accept every distance, so for a full sweep
            // any point is reported as lying on the arc.
            if (SweepAngle == 360.0)
            {
                double distance = PointMath.Distance(point, CenterPoint);
                if (distance >= Radius + CurveMath.Epsilon)
                    return true;
                return distance <= Radius + CurveMath.Epsilon;
            }

            // Outside the full-sweep case, the point is tested against the angular range with the
            // same conventions as ContainsPoint.
            double pointAngle = PointMath.Angle(CenterPoint, point);
            double startAngle = PointMath.Angle(CenterPoint, StartPoint);
            double endAngle = PointMath.Angle(CenterPoint, EndPoint);

            return IsAngleInside(pointAngle, startAngle, endAngle);
        }

        /// <summary>
        /// Пересчитывает радиус, угловую меру и центр круговой дуги.
        /// </summary>
        public void RecomputeGeometry()
        {
            // Straight pieces are left untouched, including their SweepAngle direction value.
            if (!IsCurved)
                return;

            // Radius is taken from the current center to the start point, before the center may be
            // moved below.
            Radius = PointMath.Distance(CenterPoint, StartPoint);
            double startAngle = PointMath.Angle(CenterPoint, StartPoint);
            double endAngle = PointMath.Angle(CenterPoint, EndPoint);

            // The sweep is computed with the same rules as CalculateNormalAngle.
            if (startAngle == endAngle)
            {
                SweepAngle = 360.0;
            }
            else if (IsClockwise)
            {
                if (startAngle < endAngle)
                    SweepAngle = endAngle - startAngle;
                else
                    SweepAngle = 360.0 - startAngle + endAngle;
            }
            else
            {
                if (startAngle > endAngle)
                    SweepAngle = startAngle - endAngle;
                else
                    SweepAngle = startAngle + (360.0 - endAngle);
            }

            // A full sweep keeps its center, because the chord is empty and cannot place one.
            if (SweepAngle == 360.0)
                return;

            // Центр восстанавливается по середине хорды и радиусу.
            Point3D chordMidpoint = PointMath.Midpoint(StartPoint, EndPoint);
            // The center is placed on the chord's perpendicular, so the direction from the chord
            // midpoint toward the end is turned by 90 degrees, one way or the other depending on
            // IsClockwise.
            double direction = PointMath.Angle(chordMidpoint, EndPoint);
            if (IsClockwise)
                direction += 90.0;
            else
                direction -= 90.0;

            double halfChord = PointMath.Distance(StartPoint, chordMidpoint);
            if (direction >= 360.0)
                direction -= 360.0;

            // If half the chord is longer than the radius, no center exists at that radius, and
            // the current center is kept.
            if (!(halfChord <= Radius))
                return;

            // The offset is the distance from the chord midpoint to the center. Radius 5 with
            // half-chord 3 gives an offset of 4.
            double offset = Math.Sqrt(Radius * Radius - halfChord * halfChord);
            // Arcs under 180 degrees put the center on one side of the chord, and larger arcs put
            // it on the opposite side.
            if (SweepAngle < 180.0)
                CenterPoint = PointMath.PolarPoint(chordMidpoint, direction, offset);
            else
                CenterPoint = PointMath.PolarPoint(chordMidpoint, direction, -offset);
        }

        public void ReadFrom(BinaryReader reader)
        {
            // The fields are read in the same order WriteTo writes them: the curved flag, start,
            // end, then the center and direction only for arcs.
            IsCurved = reader.ReadBoolean();
            // The property setters run RecomputeGeometry here with IsCurved already read but the
            // center and direction from before the read. The later lines replace CenterPoint,
            // Radius and SweepAngle with values rebuilt from the stream.
            StartPoint = PointSerializer.Read(reader);
            EndPoint = PointSerializer.Read(reader);

            // For a straight piece, IsClosed, Radius and SweepAngle keep whatever values the
            // instance already had.
            if (!IsCurved)
                return;

            CenterPoint = PointSerializer.Read(reader);
            IsClockwise = reader.ReadBoolean();
            // The closed state, radius and sweep are not stored in the stream; they are rebuilt
            // from the points that were read.
            IsClosed = StartPoint == EndPoint;
            Radius = PointMath.Distance(CenterPoint, StartPoint);
            CalculateNormalAngle();
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The layout written here must match ReadFrom field for field. The center and
            // direction follow only when IsCurved is true.
            writer.Write(IsCurved);
            PointSerializer.Write(writer, StartPoint);
            PointSerializer.Write(writer, EndPoint);

            if (IsCurved)
            {
                PointSerializer.Write(writer, CenterPoint);
                writer.Write(IsClockwise);
            }
        }

        /// <summary>
        /// Находит точки пересечения с другой дугой.
        /// </summary>
        /// <param name="arc">Дуга для пересечения.</param>
        /// <returns>Точки пересечения.</returns>
        public Point3D[] IntersectWith(Arc2 arc)
        {
            // All three cases below work on whole lines and circles and never check end points or
            // sweeps, and every result has Z 0. A caller that needs only points lying on the
            // pieces can filter the results with ContainsPoint.
            if (!IsCurved && !arc.IsCurved)
            {
                // Пересечение отрезок-отрезок.
                double x1 = StartPoint.X;
                double y1 = StartPoint.Y;
                double x2 = EndPoint.X;
                double y2 = EndPoint.Y;
                double x3 = arc.StartPoint.X;
                double y3 = arc.StartPoint.Y;
                double x4 = arc.EndPoint.X;
                double y4 = arc.EndPoint.Y;

                double det1 = CurveGeometry.Cross2D(x1, y1, x2, y2);
                double det2 = CurveGeometry.Cross2D(x3, y3, x4, y4);
                double denominator = CurveGeometry.Cross2D(x1 - x2, y1 - y2, x3 - x4, y3 - y4);

                // A zero denominator means the lines are parallel or coincident, and no point is
                // returned.
                if (denominator == 0)
                    return new Point3D[0];

                double x = CurveGeometry.Cross2D(det1, x1 - x2, det2, x3 - x4) / denominator;
                double y = CurveGeometry.Cross2D(det1, y1 - y2, det2, y3 - y4) / denominator;

                // A NaN coordinate also yields an empty result instead of a point.
                if (double.IsNaN(x) || double.IsNaN(y))
                    return new Point3D[0];

                return new[] { new Point3D(x, y, 0) };
            }

            // For a segment against an arc or circle, the segment's ends are shifted so the
            // circle's center becomes the origin, and the line–circle formula is applied to the
            // infinite line. For Radius 5 and ends (0,−10) and (0,10): dx 0, dy 20, dr 20, det 0,
            // discriminant 10000, root 100, giving (0,5) and (0,−5) before the shift back.
            if (!IsCurved && arc.IsCurved)
            {
                // Пересечение отрезок-окружность.
                double ax = StartPoint.X - arc.CenterPoint.X;
                double ay = StartPoint.Y - arc.CenterPoint.Y;
                double bx = EndPoint.X - arc.CenterPoint.X;
                double by = EndPoint.Y - arc.CenterPoint.Y;

                double dx = bx - ax;
                double dy = by - ay;
                double dr = Math.Sqrt(dx * dx + dy * dy);
                double det = ax * by - bx * ay;
                double discriminant = arc.Radius * arc.Radius * dr * dr - det * det;

                // A negative discriminant means the line misses the circle.
                if (discriminant < 0)
                    return new Point3D[0];

                double root = Math.Sqrt(discriminant);
                double dr2 = dr * dr;

                double px1 = (det * dy + CurveGeometry.Sign(dy) * dx * root) / dr2;
                double py1 = (-det * dx + Math.Abs(dy) * root) / dr2;

                // A zero discriminant means the line touches the circle at one tangent point.
                if (discriminant == 0)
                {
                    // Одна точка пересечения.
                    return new[] { new Point3D(px1 + arc.CenterPoint.X, py1 + arc.CenterPoint.Y, 0) };
                }

                // Две точки пересечения.
                double px2 = (det * dy - CurveGeometry.Sign(dy) * dx * root) / dr2;
                double py2 = (-det * dx - Math.Abs(dy) * root) / dr2;

                return new[]
                {
                    new Point3D(px1 + arc.CenterPoint.X, py1 + arc.CenterPoint.Y, 0),
                    new Point3D(px2 + arc.CenterPoint.X, py2 + arc.CenterPoint.Y, 0)
                };
            }

            // For an arc against a segment, the call is passed to the segment's side with the
            // operands swapped, so only one line–circle branch is needed.
            if (IsCurved && !arc.IsCurved)
                return arc.IntersectWith(this);

            // Пересечение окружность-окружность.
            double distance = PointMath.Distance(CenterPoint, arc.CenterPoint);
            // For two arcs or circles, the intersection points are computed on the full circles,
            // with no check against either sweep.
            double r1 = Radius;
            double r2 = arc.Radius;

            // Centers farther apart than the sum of the radii mean the circles are separate and do
            // not meet.
            if (distance > r1 + r2)
                return new Point3D[0];

            // When one circle lies wholly inside the other without touching, there are no crossing
            // points.
            if (distance + Math.Min(r1, r2) < Math.Max(r1, r2))
                return new Point3D[0];

            double centerDx = arc.CenterPoint.X - CenterPoint.X;
            double centerDy = arc.CenterPoint.Y - CenterPoint.Y;
            double centerDistance = Math.Sqrt(centerDx * centerDx + centerDy * centerDy);

            // Concentric circles give no points, which also avoids dividing by zero below.
            if (centerDistance == 0)
                return new Point3D[0];

            // For centers (0,0) and (6,0) with both radii 5: squared is 72, k is √(64·36) = 48,
            // the base point is (3,0), and the results are (3,−4) and (3,4).
            double squared = 2 * centerDistance * centerDistance;
            double k = Math.Sqrt(((r1 + r2) * (r1 + r2) - centerDistance * centerDistance) * (centerDistance * centerDistance - (r2 - r1) * (r2 - r1)));
            double baseX = (arc.CenterPoint.X + CenterPoint.X) / 2 + centerDx * (r1 * r1 - r2 * r2) / squared;
            double baseY = (arc.CenterPoint.Y + CenterPoint.Y) / 2 + centerDy * (r1 * r1 - r2 * r2) / squared;

            double firstX = baseX + centerDy / squared * k;
            double secondX = baseX - centerDy / squared * k;
            double firstY = baseY - centerDx / squared * k;
            double secondY = baseY + centerDx / squared * k;

            // When k is 0 the circles are tangent, the two results coincide, and only one point is
            // returned.
            if (firstX == secondX && firstY == secondY)
                return new[] { new Point3D(firstX, firstY, 0) };

            return new[] { new Point3D(firstX, firstY, 0), new Point3D(secondX, secondY, 0) };
        }

        /// <summary>
        /// Определяет, находится ли точка в направлении дуги.
        /// </summary>
        /// <param name="point">Проверяемая точка.</param>
        /// <returns>Значение true - направление на точку почти совпадает с направлением дуги, иначе - false.</returns>
        public bool IsSweepExceeded(Point3D point)
        {
            // Both directions are measured from the start point in degrees.
            double arcAngle = PointMath.Angle(StartPoint, EndPoint);

            double pointAngle = PointMath.Angle(StartPoint, point);

            // A point within 10 degrees of the start-to-end direction counts as lying ahead along
            // it.
            if (Math.Abs(arcAngle - pointAngle) < 10.0)
            {
                return true;
            }

            // Differences above 350 cover the wrap past 0. For example, an arc direction of 355
            // and a point direction of 3 differ by 352, which passes.
            return Math.Abs(arcAngle - pointAngle) > 350.0;
        }

        /// <summary>
        /// Determines whether an arc touches another arc by considering gap.
        /// </summary>
        /// <param name="arc">Arc to calculate.</param>
        /// <param name="gap">Gap.</param>
        /// <returns>True if the arcs are closer than the gap. Otherwise, false.</returns>
        public bool IsConnectedTo(Arc2 arc, double gap)
        {
            // For two arcs, a quick rejection is made first using the full circles. Centers 20
            // apart with radii 5 and 5 leave a distance of 10 between the circles, so with a gap
            // of 3 the result is false.
            if (IsCurved && arc.IsCurved)
            {
                double distance = PointMath.Distance(CenterPoint, arc.CenterPoint) - Radius - arc.Radius;
                if (distance - gap > 0)
                    return false;
            }

            // The first checks compare every pair among the two pieces' start, end and middle
            // points. Any pair closer than gap counts as a connection.
            if (PointMath.Distance(StartPoint, arc.StartPoint) < gap)
                return true;
            if (PointMath.Distance(StartPoint, arc.EndPoint) < gap)
                return true;
            if (PointMath.Distance(StartPoint, arc.ArcMidpoint) < gap)
                return true;

            if (PointMath.Distance(EndPoint, arc.StartPoint) < gap)
                return true;
            if (PointMath.Distance(EndPoint, arc.EndPoint) < gap)
                return true;
            if (PointMath.Distance(EndPoint, arc.ArcMidpoint) < gap)
                return true;

            if (PointMath.Distance(ArcMidpoint, arc.StartPoint) < gap)
                return true;
            if (PointMath.Distance(ArcMidpoint, arc.EndPoint) < gap)
                return true;
            if (PointMath.Distance(ArcMidpoint, arc.ArcMidpoint) < gap)
                return true;

            // When this piece is a segment, points of the other piece are projected onto it. A
            // projection counts only if it lands on the segment and lies within gap of the
            // original point.
            if (IsStraight)
            {
                if (arc.IsCurved)
                {
                    // Against an arc, the projected center of the other circle is paired with the
                    // point PointMath.PointToward gives from that center toward the projection at
                    // the arc's radius. Both points must lie on their own pieces.
                    Line2 line = new Line2(StartPoint, EndPoint);
                    Point3D projection = line.ProjectPoint(arc.CenterPoint);
                    Point3D nearest = PointMath.PointToward(arc.CenterPoint, projection, arc.Radius);

                    if (ContainsPoint(projection) && arc.ContainsPoint(nearest) && PointMath.Distance(nearest, projection) < gap)
                        return true;
                }

                Line2 ownLine = new Line2(StartPoint, EndPoint);

                Point3D projected = ownLine.ProjectPoint(arc.StartPoint);
                if (ContainsPoint(projected) && PointMath.Distance(arc.StartPoint, projected) < gap)
                    return true;

                projected = ownLine.ProjectPoint(arc.EndPoint);
                if (ContainsPoint(projected) && PointMath.Distance(arc.EndPoint, projected) < gap)
                    return true;

                projected = ownLine.ProjectPoint(arc.ArcMidpoint);
                if (ContainsPoint(projected) && PointMath.Distance(arc.ArcMidpoint, projected) < gap)
                    return true;
            }

            // This is the mirror case, with the other piece as the segment and this piece's points
            // projected onto it.
            if (arc.IsStraight)
            {
                if (IsCurved)
                {
                    Line2 line = new Line2(arc.StartPoint, arc.EndPoint);
                    Point3D projection = line.ProjectPoint(CenterPoint);
                    Point3D nearest = PointMath.PointToward(CenterPoint, projection, Radius);

                    if (arc.ContainsPoint(projection) && ContainsPoint(nearest) && PointMath.Distance(nearest, projection) < gap)
                        return true;
                }

                Line2 otherLine = new Line2(arc.StartPoint, arc.EndPoint);

                Point3D projected = otherLine.ProjectPoint(StartPoint);
                if (arc.ContainsPoint(projected) && PointMath.Distance(StartPoint, projected) < gap)
                    return true;

                projected = otherLine.ProjectPoint(EndPoint);
                if (arc.ContainsPoint(projected) && PointMath.Distance(EndPoint, projected) < gap)
                    return true;

                projected = otherLine.ProjectPoint(ArcMidpoint);
                if (arc.ContainsPoint(projected) && PointMath.Distance(ArcMidpoint, projected) < gap)
                    return true;
            }

            // For two arcs, the candidate points are where the line through both centers crosses
            // each circle. A pair counts only when each point lies within its own arc's sweep.
            if (IsCurved && arc.IsCurved)
            {
                // Ближайшие точки окружностей лежат на линии центров.
                Line2 centerLine = new Line2(CenterPoint, arc.CenterPoint);
                Point3D[] ownPoints = centerLine.IntersectCircle(CenterPoint, Radius);
                Point3D[] otherPoints = centerLine.IntersectCircle(arc.CenterPoint, arc.Radius);

                foreach (Point3D ownPoint in ownPoints)
                {
                    if (!ContainsPoint(ownPoint))
                        continue;

                    foreach (Point3D otherPoint in otherPoints)
                    {
                        if (!arc.ContainsPoint(otherPoint))
                            continue;

                        if (PointMath.Distance(ownPoint, otherPoint) < gap)
                            return true;
                    }
                }
            }

            // No test found the pieces within gap of each other, so they are reported as not
            // connected.
            return false;
        }

        /// <summary>
        /// Масштабирует дугу.
        /// </summary>
        /// <param name="factor">Коэффициент масштабирования.</param>
        public void Scale(double factor)
        {
            // All points, Z included, are scaled about the origin. Scaling the center (1,1) by 2
            // gives (2,2).
            startPoint = new Point3D(startPoint.X * factor, startPoint.Y * factor, startPoint.Z * factor);
            endPoint = new Point3D(endPoint.X * factor, endPoint.Y * factor, endPoint.Z * factor);
            if (IsCurved)
            {
                centerPoint = new Point3D(centerPoint.X * factor, centerPoint.Y * factor, centerPoint.Z * factor);
                // Radius is recomputed from the scaled points rather than multiplied by the
                // factor, so it stays consistent with them.
                Radius = PointMath.Distance(centerPoint, startPoint);
            }
            // The sweep is refreshed from the scaled points, and the cached bounds are dropped.
            CalculateNormalAngle();
            bounds = Rect.Empty;
        }

        public void Transform(Matrix3D matrix)
        {
            // The matrix is applied to the points, but Radius, SweepAngle and IsClosed keep their
            // old values; only the cached bounds are cleared.
            startPoint = Point3D.Multiply(startPoint, matrix);
            endPoint = Point3D.Multiply(endPoint, matrix);
            if (IsCurved)
                centerPoint = Point3D.Multiply(centerPoint, matrix);

            bounds = Rect.Empty;
        }
        #endregion

        internal static MessageBoxResult ShowMessage(string text, int key1, int key2)
        {
            // Only the text is passed to MessageBox.Show, and the button the user picks is
            // returned.
            return MessageBox.Show(text);
        }

        // The ends and the direction under the names the path builders use

        public Point3D GetStart()
        {
            // GetStart, GetStartPoint and GetPoint all return StartPoint, and GetEnd, GetEndPoint
            // and GetLast all return EndPoint.
            return this.StartPoint;
        }

        public Point3D GetEnd()
        {
            return this.EndPoint;
        }

        public Point3D GetStartPoint()
        {
            return this.StartPoint;
        }

        public Point3D GetEndPoint()
        {
            return this.EndPoint;
        }

        /// <summary>
        /// The point the segment starts at.
        /// </summary>
        public Point3D GetPoint()
        {
            return this.StartPoint;
        }

        public bool GetClockwise()
        {
            return this.IsClockwise;
        }

        /// <summary>
        /// The segment takes the direction of the segment before it.
        /// </summary>
        public void SetPreviousClockwise(bool clockwise)
        {
            // Only the flag is written. SweepAngle, the center and the cached bounds stay as they
            // were until something such as Reverse, Scale or a point setter recomputes them.
            this.IsClockwise = clockwise;
        }

        /// <summary>
        /// The point the segment ends at.
        /// </summary>
        public Point3D GetLast()
        {
            return this.EndPoint;
        }
    }
}
