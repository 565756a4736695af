/*
 * Models one planar edge that is either a straight segment or a circular arc, where an arc whose
 * start equals its end is a full circle. It supplies measuring, splitting, overlap, intersection,
 * bounds, serialization and transform operations on that edge. Angles come from VectorMath.Angle
 * in degrees, and the clockwise flag decides which way the sweep runs from the start angle to the
 * end angle. Radius and SweepAngle are derived from the points and are rebuilt by
 * ComputeSweepAngle and RecomputeCenter when constructors, setters, Reverse, Scale or ReadFrom
 * change the geometry. The bounding rectangle is cached in a field that many mutators reset to
 * Rect.Empty, and Bounds() refills it on demand through ComputeBounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// 线条类，可以是直线、圆、圆弧
    /// </summary>
    public partial class ArcEdge
    {
        /// <summary>
        /// 起点
        /// </summary>
        private Point3D start;
        /// <summary>
        /// 终点
        /// </summary>
        private Point3D end;
        /// <summary>
        /// 圆心
        /// </summary>
        private Point3D center;
        /// <summary>
        /// 表示方向是否是顺时针
        /// </summary>
        public bool IsClockwise;
        /// <summary>
        /// 表示该项是否是圆或者圆弧项
        /// </summary>
        public bool IsArc;
        /// <summary>
        /// 起点与终点重合时为整圆
        /// </summary>
        public bool IsLargeArc;
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius;
        /// <summary>
        /// 圆弧的角度
        /// </summary>
        public double SweepAngle;
        /// <summary>
        /// 边框
        /// </summary>
        private Rect bounds;
        /// <summary>
        /// 图层
        /// </summary>
        private object tag;

        /// <summary>
        /// 图层
        /// </summary>
        public object Tag()
        {
            // Returns the object passed as tag to a constructor; the default constructor, the
            // split-flag constructor and Clone leave it null.
            return tag;
        }

        /// <summary>
        /// 计算长度
        /// </summary>
        public double Length()
        {
            // Lines measure the straight distance, and the full-circle flag wins over the sweep so
            // a circle reports 2πR. An ordinary arc converts its degree sweep to radians, e.g. R =
            // 10 with a 90° sweep gives 10 × 90 × π / 180 ≈ 15.71.
            if (!IsArc && !IsLargeArc)// 如果是直线, 返回直线长.
            {
                return VectorMath.Distance(StartPoint(), EndPoint());
            }
            if (IsLargeArc)
            {
                return 2 * Radius * Math.PI;
            }
            return Radius * SweepAngle * Math.PI / 180;
        }

        /// <summary>
        /// Same branches as Length for arcs and circles; for a straight edge the value comes from
        /// VectorMath.SegmentArea instead of the distance.
        /// </summary>
        public double ArcLength()
        {
            if (!IsArc && !IsLargeArc)
            {
                return VectorMath.SegmentArea(StartPoint(), EndPoint());
            }
            if (IsLargeArc)
            {
                return 2 * Radius * Math.PI;
            }
            return Radius * SweepAngle * Math.PI / 180;
        }

        /// <summary>
        /// 计算中点
        /// </summary>
        public Point3D Bounds2()
        {
            // Returns the point halfway along the edge: a full circle has no middle so its start
            // is returned, a line gives the midpoint of its endpoints, and an arc gets the halfway
            // angle on its circle.
            double a, b, c, d;

            if (IsLargeArc) return StartPoint();
            if (!IsArc) return VectorMath.Midpoint(StartPoint(), EndPoint());

            a = VectorMath.Angle(Center(), StartPoint());
            b = VectorMath.Angle(Center(), EndPoint());
            // If a and b are equal no branch assigns c, so the point is taken at angle 0.
            c = 0;

            // A clockwise arc's sweep grows from start angle a to end angle b; when it wraps past
            // 360 the span is 360 - a + b, e.g. a = 350, b = 30 gives d = 40, c = 350 + 20 = 370,
            // folded to 10.
            if (IsClockwise) // 如果是顺时针方向.
            {
                if (a < b)
                {
                    c = a + (b - a) / 2;
                }
                else if (a > b)
                {
                    d = 360 - a + b;
                    c = a + d / 2;
                    if (c > 360)
                    {
                        c = c - 360;
                    }
                }
            }
            else
            {
                // Counter-clockwise arcs run downward from a to b, so the halfway angle is
                // measured from b. When b is above a the span wraps, e.g. a = 20, b = 340 gives d
                // = 40 and c = 360, which stays 360 because only values above 360 are folded.
                if (a > b)
                {
                    c = b + (a - b) / 2;
                }
                else if (a < b)
                {
                    d = 360 - b + a;
                    c = b + d / 2;
                    if (c > 360)
                    {
                        c = c - 360;
                    }
                }
            }

            return VectorMath.PolarPoint(Center(), c, Radius);
        }

        /// <summary>
        /// 获取边框，为空时重新计算
        /// </summary>
        public Rect Bounds()
        {
            // Rect.Empty is the stale marker set by constructors, ResetBounds and the mutators;
            // the first call after that rebuilds the cache.
            if (bounds.IsEmpty)
            {
                UpdateBounds();
            }
            return bounds;
        }

        /// <summary>
        /// Forces the next Bounds() call to rebuild the rectangle from the current points.
        /// </summary>
        public void ResetBounds()
        {
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 是否是直线
        /// </summary>
        public bool IsLine()
        {
            // Only IsArc is consulted here; the full-circle flag plays no part.
            return !IsArc;
        }

        public Point3D StartPoint()
        {
            return start;
        }

        public void StartPoint(Point3D value)
        {
            start = value;
            // Assigning through this setter rebuilds the center for arcs; use AssignStart to
            // move the point without that side effect.
            RecomputeCenter();
            bounds = Rect.Empty;
        }

        public Point3D EndPoint()
        {
            return end;
        }

        public void EndPoint(Point3D value)
        {
            end = value;
            // Same side effect as the start setter: for arcs RecomputeCenter rebuilds Radius,
            // SweepAngle and the center from the new end.
            RecomputeCenter();
            bounds = Rect.Empty;
        }

        public Point3D Center()
        {
            return center;
        }

        public void Center(Point3D value)
        {
            // Unlike the point setters, this neither recomputes Radius or SweepAngle nor clears
            // the cached bounds.
            center = value;
        }

        public void AssignStart(Point3D point)
        {
            // The Assign methods only store the point; Radius, SweepAngle and the cached bounds
            // keep their old values until something recomputes them.
            start = point;
        }

        public void AssignEnd(Point3D point)
        {
            end = point;
        }

        public void AssignCenter(Point3D point)
        {
            center = point;
        }

        /// <summary>
        /// 直线
        /// </summary>
        public ArcEdge(Point3D start, Point3D end, object tag = null)
        {
            // The line constructor leaves center at the origin and Radius at zero, and reuses
            // SweepAngle to hold the direction angle of the line from start to end.
            this.start = start;
            this.end = end;
            IsArc = false;
            IsLargeArc = false;
            SweepAngle = VectorMath.Angle(start, end);
            bounds = Rect.Empty;
            this.tag = tag;
        }

        /// <summary>
        /// 圆或者圆弧
        /// </summary>
        /// <param name="start">起点</param>
        /// <param name="center">圆心</param>
        /// <param name="end">终点</param>
        /// <param name="clockwise">表示方向</param>
        /// <param name="tag">图层</param>
        public ArcEdge(Point3D start, Point3D center, Point3D end, bool clockwise, object tag = null)
        {
            this.start = start;
            this.end = end;
            this.center = center;
            IsClockwise = clockwise;
            IsArc = true;
            // Endpoints within Tolerances.Epsilon are snapped together so the exact equality below
            // marks the edge as a full circle, and Radius is then measured from the possibly
            // snapped start.
            if (VectorMath.Distance(start, this.end) < Tolerances.Epsilon)
            {
                this.start = this.end;
            }
            IsLargeArc = this.start == this.end;
            Radius = VectorMath.Distance(this.center, this.start);
            ComputeSweepAngle();
            bounds = Rect.Empty;
            this.tag = tag;
        }

        /// <summary>
        /// 圆或者圆弧，不设图层
        /// </summary>
        /// <param name="start">起点</param>
        /// <param name="center">圆心</param>
        /// <param name="end">终点</param>
        /// <param name="clockwise">表示方向</param>
        /// <param name="split">未使用</param>
        public ArcEdge(Point3D start, Point3D center, Point3D end, bool clockwise, bool split)
        {
            // Unlike the tagged arc constructor, this one does no epsilon snapping, so only
            // exactly equal endpoints make a full circle; the tag stays null and the split flag is
            // not read.
            this.start = start;
            this.end = end;
            this.center = center;
            IsClockwise = clockwise;
            IsArc = true;
            IsLargeArc = this.start == this.end;
            Radius = VectorMath.Distance(this.center, this.start);
            ComputeSweepAngle();
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 按坐标生成圆或者圆弧
        /// </summary>
        public ArcEdge(double startX, double startY, double startZ, double centerX, double centerY, double centerZ, double endX, double endY, double endZ, bool clockwise, object tag = null)
        {
            // Builds the three points from coordinates and then follows the same steps as the
            // split-flag constructor: exact equality for the full-circle test and no snapping.
            start = new Point3D(startX, startY, startZ);
            end = new Point3D(endX, endY, endZ);
            center = new Point3D(centerX, centerY, centerZ);
            IsClockwise = clockwise;
            IsArc = true;
            IsLargeArc = start == end;
            Radius = VectorMath.Distance(center, start);
            ComputeSweepAngle();
            bounds = Rect.Empty;
            this.tag = tag;
        }

        public ArcEdge()
        {
            // Leaves every point at the origin, both flags false and Radius and SweepAngle zero,
            // so the edge acts as a zero-length line until its fields are filled.
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 翻转图形, 将起点和终点位置替换
        /// </summary>
        /// <param name="flipDirection">true时圆或圆弧同时反转方向</param>
        public virtual void Reverse(bool flipDirection = true)
        {
            Point3D a = start;
            start = end;
            end = a;

            // With the direction flipped the recomputed sweep keeps its size, e.g. clockwise 10° →
            // 40° (30°) becomes counter-clockwise 40° → 10° (still 30°). Without the flip the same
            // arc turns into the complementary 360 - 40 + 10 = 330° arc.
            if ((IsArc || IsLargeArc) && flipDirection)
            {
                IsClockwise = !IsClockwise;
            }
            // 更新角度
            ComputeSweepAngle();
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns>克隆对象</returns>
        public ArcEdge Clone()
        {
            // The copy is rebuilt through the constructors, so Radius, SweepAngle and the
            // full-circle flag are recomputed from the points and the tag is not carried over.
            if (IsArc)
            {
                return new ArcEdge(VectorMath.Copy(start), VectorMath.Copy(center), VectorMath.Copy(end), IsClockwise);
            }
            else
            {
                return new ArcEdge(VectorMath.Copy(start), VectorMath.Copy(end));
            }
        }

        //计算圆弧角度
        private void ComputeSweepAngle()
        {
            // For lines the field holds the direction angle rather than a sweep.
            if (!IsArc)
            {
                SweepAngle = VectorMath.Angle(start, end);
                return;
            }

            double us = VectorMath.Angle(center, start);
            double ue = VectorMath.Angle(center, end);

            // Equal start and end angles are read as a full turn, which is also what a full circle
            // with identical endpoints produces.
            if (us == ue)
            {
                // 起点终点角度相同，为整圆
                SweepAngle = 360;
                return;
            }

            // Clockwise sweeps count upward from the start angle, wrapping through 360: start 350,
            // end 10 gives 360 - 350 + 10 = 20. Counter-clockwise sweeps count downward: start 30,
            // end 10 gives 20, while start 10, end 30 gives 10 + 330 = 340.
            if (IsClockwise)
            {
                if (us < ue)
                {
                    SweepAngle = ue - us;
                }
                else
                {
                    SweepAngle = 360 - us + ue;
                }
            }
            else
            {
                if (us > ue)
                {
                    SweepAngle = us - ue;
                }
                else
                {
                    SweepAngle = us + (360 - ue);
                }
            }
        }

        /// <summary>
        /// 判断点是否在此线上
        /// </summary>
        /// <param name="point">要判断的点</param>
        public bool ContainsPoint(Point3D point)
        {
            //该线为圆
            if (IsLargeArc || (IsArc && SweepAngle == 360))
            {
                // A full circle, flagged or with a 360° sweep, accepts any point whose distance
                // from the center matches the radius within Tolerances.Epsilon.
                return Math.Abs(VectorMath.Distance(center, point) - Radius) < Tolerances.Epsilon;
            }
            if (!IsArc)// 如果是直线
            {
                // A point lies on a segment when its distances to both ends add up to the segment
                // length, e.g. on a segment 10 long a point 4 and 6 away qualifies, while one 5
                // and 6 away does not.
                return Math.Abs(Length() - (VectorMath.Distance(point, start) + VectorMath.Distance(point, end))) < Tolerances.Epsilon;
            }
            // Arcs need three tests in order: the point must lie on the circle, then the two
            // endpoints are accepted by distance, and any other point must fall inside the sweep
            // because IsWithinSweep excludes the endpoint angles.
            if (!(Math.Abs(VectorMath.Distance(center, point) - Radius) < Tolerances.Epsilon))
            {
                return false;
            }
            if (VectorMath.Distance(start, point) < Tolerances.Epsilon)
            {
                return true;
            }
            if (VectorMath.Distance(end, point) < Tolerances.Epsilon)
            {
                return true;
            }
            return IsWithinSweep(point);
        }

        /// <summary>
        /// 判断点的角度是否在圆弧的角度范围内
        /// </summary>
        public bool IsWithinSweep(Point3D point)
        {
            double a, b, c;

            // Uses the same angle convention as ComputeSweepAngle, and every comparison is strict,
            // so the start and end angles themselves are not inside.
            a = VectorMath.Angle(center, point);//计算角度
            b = VectorMath.Angle(center, start);
            c = VectorMath.Angle(center, end);

            // Clockwise arcs cover angles above the start: without wrap the point must lie between
            // b and c, and when b > c the span crosses 360, e.g. start 300, end 30 accepts 10 and
            // 320 but not 100.
            if (IsClockwise)
            {
                if (b < c && a > b && a < c)
                {
                    return true;
                }
                if (b > c)
                {
                    return a < c || a > b;
                }
                return false;
            }

            // Counter-clockwise arcs cover angles below the start, mirrored: c < a < b without
            // wrap, or a below b or above c when the span crosses 0. Equal start and end angles
            // return false.
            if (b > c && b > a && c < a)
            {
                return true;
            }
            if (b < c)
            {
                return a < b || a > c;
            }
            return false;
        }

        /// <summary>
        /// 判断点是否是该线的端点，整圆返回否
        /// </summary>
        public bool IsEndpoint(Point3D point)
        {
            // A full circle has no endpoints, so it answers false even for its own start point.
            if (IsLargeArc)
            {
                return false;
            }

            // Both endpoints are tested within Tolerances.Epsilon, not by exact equality.
            return VectorMath.Distance(point, start) < Tolerances.Epsilon || VectorMath.Distance(point, end) < Tolerances.Epsilon;
        }

        /// <summary>
        /// 在点处将线分开，点先落到线上
        /// </summary>
        /// <param name="point">分割点</param>
        public Contour SplitByLine(Point3D point)
        {
            // A full circle is opened at the point into one arc that starts and ends there.
            // ComputeSweepAngle gives it 360°, and the full-circle flag that the constructor sets
            // is cleared afterwards.
            if (IsLargeArc)
            {//整圆，从该点起变为圆弧
                Contour a = new Contour();
                ArcEdge b = new ArcEdge(point, center, point, IsClockwise, tag);
                b.IsLargeArc = false;
                a.Add(b);
                return a;
            }

            if (IsArc)
            {
                Contour c = new Contour();
                // Exact equality with an endpoint returns this same instance inside the contour,
                // with no copy.
                if (point == start || point == end)// 是端点
                {
                    c.Add(this);
                    return c;
                }
                // The point is moved onto the circle along its own angle from the center and given
                // the center's Z, so the two new arcs meet on the circle even when the input point
                // lies off it.
                Point3D d = VectorMath.PolarPoint(center, VectorMath.Angle(center, point), Radius);
                d.Z = center.Z;
                c.Add(new ArcEdge(start, center, d, IsClockwise, tag));
                c.Add(new ArcEdge(d, center, end, IsClockwise, tag));
                return c;
            }

            Contour e = new Contour();
            if (point == start || point == end)
            {
                e.Add(this);
                return e;
            }
            // For a line the point is projected by Line2 onto the line through start and end and
            // takes the start's Z; two segments sharing the projected point are returned.
            Point3D g = new Line2(start, end).ProjectPoint(point);
            g.Z = start.Z;
            e.Add(new ArcEdge(start, g, tag));
            e.Add(new ArcEdge(g, end, tag));
            return e;
        }

        /// <summary>
        /// 在点处将线分成两段
        /// </summary>
        /// <param name="point">分割点</param>
        public Contour SplitAtPoint(Point3D point)
        {
            // Unlike SplitByLine, the point is used as given, with no projection onto the edge and
            // no endpoint check. The pieces come from the tagless constructors, so they carry no
            // tag and nearby arc endpoints are not snapped.
            Contour d = new Contour();
            if (IsLine())
            {
                d.Add(new ArcEdge(start, point, null));
                d.Add(new ArcEdge(point, end, null));
                return d;
            }

            d.Add(new ArcEdge(start, center, point, IsClockwise, true));
            d.Add(new ArcEdge(point, center, end, IsClockwise, true));

            return d;
        }

        /// <summary>
        /// 从起点按长度将线分成两段
        /// </summary>
        /// <param name="length">长度</param>
        public Contour DivideByLength(double length)
        {
            // Lengths below 1e-9 give a contour holding this same instance.
            if (length < 1e-9)
            {
                Contour d = new Contour();
                d.Add(this);
                return d;
            }

            if (!IsArc)
            {
                Contour g = new Contour();
                // For a line the cut point lies length units from the start along the start-to-end
                // direction and keeps the start's Z.
                Point3D e = VectorMath.PolarPoint(start, VectorMath.Angle(start, end), length);
                e.Z = start.Z;
                g.Add(new ArcEdge(start, e, tag));
                g.Add(new ArcEdge(e, end, tag));
                return g;
            }

            // The share of the sweep is proportional to the share of the length, e.g. a 90° arc
            // cut at half its length gives 45°. Clockwise adds this to the start angle and
            // counter-clockwise subtracts it, matching the sweep convention, and the result is
            // passed to PointAtAngle negated.
            double a = SweepAngle * (length / Length());
            if (IsClockwise)
            {
                a = VectorMath.Angle(center, start) + a;
            }
            else
            {
                a = VectorMath.Angle(center, start) - a;
            }
            Point3D b = VectorMath.PointAtAngle(center, -a, Radius);
            b.Z = center.Z;
            Contour c = new Contour();
            c.Add(new ArcEdge(start, center, b, IsClockwise, tag));
            c.Add(new ArcEdge(b, center, end, IsClockwise, tag));
            return c;
        }

        /// <summary>
        /// 将各点坐标按小数位数取整
        /// </summary>
        /// <param name="digits">小数位数</param>
        public void RoundPoints(int digits = 6)
        {
            // Only start and end are rounded. For arcs the center is then rebuilt by
            // RecomputeCenter from the rounded endpoints, using the radius measured from the old
            // center.
            start = new Point3D(Math.Round(start.X, digits), Math.Round(start.Y, digits), Math.Round(start.Z, digits));
            end = new Point3D(Math.Round(end.X, digits), Math.Round(end.Y, digits), Math.Round(end.Z, digits));

            if (!IsArc)//非圆 或 圆弧项
            {
                return;
            }
            RecomputeCenter();
        }

        /// <summary>
        /// 判断该线是否与另一条线不同
        /// </summary>
        /// <param name="other">要判断的项</param>
        /// <returns>不同时返回true</returns>
        public bool IsEqualTo(ArcEdge other)
        {
            // Returns true when the edges differ and false when they match. Different kinds differ
            // at once, lines must match their endpoints exactly, and two lines that pass stop at
            // the checks below as a match.
            if (other.IsLine() != IsLine())// 不是同类型
            {
                return true;
            }

            if (IsLine())//直线
            {
                if (other.start != start)
                {
                    return true;
                }
                if (other.end != end)
                {
                    return true;
                }
            }

            if (!other.IsArc)
            {
                return false;
            }
            if (!IsArc)
            {
                return false;
            }

            // Arcs with the same direction must share start and end exactly, while arcs of
            // opposite direction match when their endpoints are crossed, tracing the same curve
            // backward. The centers are then compared within Tolerances.Epsilon.
            if (other.IsClockwise == IsClockwise)
            {
                if (other.start != start)
                {
                    return true;
                }
                if (other.end != end)
                {
                    return true;
                }
            }
            else
            {
                if (other.start != end)
                {
                    return true;
                }
                if (other.end != start)
                {
                    return true;
                }
            }

            return IsApart(other.center, center);
        }

        /// <summary>
        /// 判断该线与另一条线是否有重叠部分
        /// </summary>
        /// <param name="other">要判断的项</param>
        public bool Intersects(ArcEdge other)
        {
            // IsEqualTo is true for differing edges, so an identical edge falls out here as not
            // overlapping.
            if (!IsEqualTo(other))
            {
                return false;// 如果相等，返回否
            }

            if (IsArc && other.IsArc)
            {
                // Two arcs joined end to end in the same direction, or sharing both ends in
                // opposite directions, are reported as not overlapping without their centers being
                // compared.
                if (!IsApart(other.start, end) && !IsApart(other.end, start) && IsClockwise == other.IsClockwise)
                {
                    return false;
                }
                if (!IsApart(other.start, start) && !IsApart(other.end, end) && IsClockwise != other.IsClockwise)
                {
                    return false;
                }
            }

            // If one edge holds both endpoints of the other, it contains the other and they
            // overlap.
            bool a = other.ContainsPoint(start);
            bool b = other.ContainsPoint(end);
            if (a && b)
            {
                return true;
            }

            bool c = ContainsPoint(other.start);// 第一个点如果在该线上
            bool d = ContainsPoint(other.end);
            if (c && d)
            {
                return true;
            }

            // For partial overlap an endpoint must lie inside the other edge rather than on its
            // end; touching at a shared endpoint counts only when the far endpoint also lies on
            // the other edge.
            bool e = other.IsEndpoint(start);
            bool g = other.IsEndpoint(end);
            if (!e && a && !b)
            {
                return true;
            }
            if (e && b)
            {
                return true;
            }
            if (!g && b && !a)
            {
                return true;
            }
            if (g && a)
            {
                return true;
            }

            // The same tests run with the roles swapped, checking the other edge's endpoints
            // against this one.
            bool h = IsEndpoint(other.start);
            bool i = IsEndpoint(other.end);
            if (!h && c && !d)
            {
                return true;
            }
            if (h && d)
            {
                return true;
            }
            if (!i && d && !c)
            {
                return true;
            }

            return i && c;
        }

        /// <summary>
        /// True when the points are more than Tolerances.Epsilon apart.
        /// </summary>
        private bool IsApart(Point3D first, Point3D second)
        {
            return VectorMath.Distance(first, second) > Tolerances.Epsilon;
        }

        /// <summary>
        /// 判断两条线是否共线或同圆且相连
        /// </summary>
        public bool IsContinuousWith(ArcEdge other)
        {
            // Both edges are compared through copies rounded to 6 decimals, so the originals are
            // untouched. Only the direction test below reads the rounded copies; the remaining
            // tests read this and other.
            ArcEdge a = Clone();
            ArcEdge b = other.Clone();
            a.RoundPoints(6);
            b.RoundPoints(6);

            if (a.IsLine() && b.IsLine())
            {
                Vector3D c = VectorMath.ToVector(a.StartPoint()) - VectorMath.ToVector(a.EndPoint());
                Vector3D d = VectorMath.ToVector(b.StartPoint()) - VectorMath.ToVector(b.EndPoint());
                c.Normalize();
                d.Normalize();
                // The absolute dot product of the unit directions equals 1 only for parallel or
                // antiparallel segments; the test is exact, so directions must agree after
                // rounding.
                double e = Math.Abs(c.X * d.X + c.Y * d.Y + c.Z * d.Z);
                if (e != 1)
                {
                    return false;
                }

                Line2 g = new Line2(start, end);
                // A shared vertical or horizontal line is accepted by exact coordinate equality;
                // otherwise the other start must lie within Tolerances.Epsilon of the line through
                // this edge.
                if (start.X == end.X && other.start.X == start.X)
                {
                    return true;
                }
                if (start.Y == end.Y && other.start.Y == start.Y)
                {
                    return true;
                }
                return g.DistanceTo(other.start) < Tolerances.Epsilon;
            }

            // A line paired with an arc is never continuous. Two arcs must share radius and center
            // within Tolerances.Epsilon, and one must have an endpoint strictly inside the other's
            // sweep.
            if (!IsArc || !other.IsArc)
            {
                return false;
            }
            if (!(Math.Abs(Radius - other.Radius) < Tolerances.Epsilon))
            {
                return false;
            }
            if (!(VectorMath.Distance(center, other.center) < Tolerances.Epsilon))
            {
                return false;
            }

            return IsWithinSweep(other.start) || IsWithinSweep(other.end) || other.IsWithinSweep(start) || other.IsWithinSweep(end);
        }

        /// <summary>
        /// 设置所有点的Z值
        /// </summary>
        public void SetElevation(double z)
        {
            // Changes only the Z of the points; Radius, SweepAngle and the cached bounds are left
            // as they were.
            center.Z = z;
            end.Z = z;
            start.Z = z;
        }

        /// <summary>
        ///改变起点的Z值
        /// </summary>
        public void SetStartX(double z)
        {
            // Only start.Z is written; no derived value or cached bound is updated.
            start.Z = z;
        }

        /// <summary>
        ///改变终点的Z值
        /// </summary>
        public void SetEndX(double z)
        {
            end.Z = z;
        }

        /// <summary>
        ///改变圆心的Z值
        /// </summary>
        public void SetCenterX(double z)
        {
            center.Z = z;
        }

        /// <summary>
        ///获取当前线条信息
        /// </summary>
        /// <returns>信息字符串</returns>
        public override string ToString()
        {
            // Circles, arcs and lines each get their own format string from StringDecoder; arcs
            // pass six values in the order start, end, center, direction, radius, sweep.
            if (IsLargeArc)
            {//圆形信息
                return string.Format(StringDecoder.DecryptString(1890623770), Center(), IsClockwise, Radius);
            }
            if (IsArc)
            {//弧线信息
                string a = StringDecoder.DecodeString5(1434660611);
                object[] p = new object[6];
                p[0] = StartPoint();
                p[1] = EndPoint();
                p[2] = Center();
                p[3] = IsClockwise;
                p[4] = Radius;
                p[5] = SweepAngle;
                return string.Format(a, p);
            }
            return string.Format(StringDecoder.DecodeString6(224053948), StartPoint(), EndPoint());//线条信息
        }

        /// <summary>
        ///获取线条的点集，圆弧按点插值
        /// </summary>
        public PointList ToPolyline()
        {
            PointList point = new PointList();
            // A line becomes its two endpoints. An arc is sampled by Tolerances.ArcToPoints with
            // Contour.DefaultScale, which gets the center's X and Y but not its Z, and each
            // returned array is read as X, Y, Z.
            if (!IsArc)
            {//将线项添加到集合中
                point.Add(StartPoint());
                point.Add(EndPoint());
                return point;
            }

            List<double[]> list = Tolerances.ArcToPoints(StartPoint().X, StartPoint().Y, StartPoint().Z, Center().X, Center().Y,
                                                         EndPoint().X, EndPoint().Y, EndPoint().Z, IsClockwise, Contour.DefaultScale);
            foreach (double[] pointData in list)
            {
                point.Add(new Point3D(pointData[0], pointData[1], pointData[2]));
            }
            return point;
        }

        /// <summary>
        /// 计算边框
        /// </summary>
        public Rect ComputeBounds()
        {
            // A full circle spans the square of side 2R around its center; a line spans its
            // endpoints, and its width or height may be zero here.
            if (IsLargeArc)
            {//整圆
                return new Rect(Center().X - Radius, Center().Y - Radius, 2 * Radius, 2 * Radius);
            }

            if (!IsArc)
            {//直线
                double left = Math.Min(StartPoint().X, EndPoint().X);
                double top = Math.Min(StartPoint().Y, EndPoint().Y);
                double w = Math.Abs(Math.Max(StartPoint().X, EndPoint().X) - left);
                double h = Math.Abs(Math.Max(StartPoint().Y, EndPoint().Y) - top);
                return new Rect(left, top, w, h);
            }

            // 圆弧：判断四个极值点是否在圆弧上
            Point3D upper = new Point3D(Center().X, Center().Y + Radius, 0);
            // The four axis-extreme points of the circle are tested against the arc span, and each
            // one reached replaces the endpoint extent on its side.
            Point3D leftmost = new Point3D(Center().X - Radius, Center().Y, 0);
            Point3D lower = new Point3D(Center().X, Center().Y - Radius, 0);
            Point3D rightmost = new Point3D(Center().X + Radius, Center().Y, 0);
            bool hasRight = IsOnArcSpan(rightmost);
            bool hasUpper = IsOnArcSpan(upper);
            bool hasLeft = IsOnArcSpan(leftmost);
            bool hasLower = IsOnArcSpan(lower);

            double minX = Math.Min(StartPoint().X, EndPoint().X);
            double maxY = Math.Max(StartPoint().Y, EndPoint().Y);
            double maxX = Math.Max(StartPoint().X, EndPoint().X);
            double minY = Math.Min(StartPoint().Y, EndPoint().Y);

            // When an extreme point is not reached, the center coordinate is still folded in if a
            // perpendicular extreme is, e.g. center (0,0), R = 1, arc from (1,0) to (0,1) reaches
            // right and upper. That gives minX = 0, minY = 0, maxX = 1, maxY = 1, so Rect(0, 0, 1,
            // 1).
            if (hasLeft)
            {
                minX = leftmost.X;
            }
            else if (hasUpper || hasLower)
            {
                minX = Math.Min(minX, Center().X);
            }

            if (hasLower)
            {
                minY = lower.Y;
            }
            else if (hasRight || hasLeft)
            {
                minY = Math.Min(minY, Center().Y);
            }

            if (hasRight)
            {
                maxX = rightmost.X;
            }
            else if (hasUpper || hasLower)
            {
                maxX = Math.Max(maxX, Center().X);
            }

            if (hasUpper)
            {
                maxY = upper.Y;
            }
            else if (hasRight || hasLeft)
            {
                maxY = Math.Max(maxY, Center().Y);
            }

            // Width and height use absolute differences because System.Windows.Rect rejects
            // negative sizes.
            return new Rect(Math.Min(minX, maxX), Math.Min(minY, maxY), Math.Abs(maxX - minX), Math.Abs(minY - maxY));
        }

        private void UpdateBounds()
        {//重新计算边框，直线的宽高为零时取最小值
            // Horizontal or vertical lines get Tolerances.Epsilon in place of a zero side, so
            // their rectangle keeps a nonzero extent.
            Rect rect = ComputeBounds();
            if (!IsLargeArc && !IsArc)
            {
                if (rect.Width == 0)
                {
                    rect.Width = Tolerances.Epsilon;
                }
                if (rect.Height == 0)
                {
                    rect.Height = Tolerances.Epsilon;
                }
            }
            bounds = rect;
        }

        /// <summary>
        /// 判断点是否在圆弧范围上
        /// </summary>
        /// <param name="point">要判断的点</param>
        private bool IsOnArcSpan(Point3D point)
        {
            // Exact equality with either endpoint counts as on the span. This covers extreme
            // points that coincide with an endpoint, since IsWithinSweep excludes endpoint angles.
            if (point == StartPoint() || point == EndPoint())
            {
                return true;
            }
            // With a 360° sweep the two distance tests together accept any distance, so every
            // extreme point is treated as reached and the arc gets the full circle's box.
            if (SweepAngle == 360)
            {
                double distance = VectorMath.Distance(point, Center());
                if (distance >= Radius + Tolerances.Epsilon)
                {
                    return true;
                }
                return distance <= Radius + Tolerances.Epsilon;
            }
            return IsWithinSweep(point);
        }

        /// <summary>
        /// 根据起点、终点和半径重新计算圆心
        /// </summary>
        public void RecomputeCenter()
        {
            // Lines are left alone. For arcs, Radius is first taken from the current center and
            // start, and a full 360° sweep keeps its center.
            if (!IsArc)
            {//非圆 或 圆弧项
                return;
            }
            Radius = VectorMath.Distance(Center(), StartPoint());
            ComputeSweepAngle();
            if (SweepAngle == 360)
            {
                return;
            }

            // The new center lies on the perpendicular bisector of the chord: the direction from
            // the chord midpoint to the end is turned 90° according to the turning direction. The
            // distance follows from Pythagoras, e.g. a chord of 2 with R = √2 gives half = 1 and
            // offset = 1.
            Point3D mid = VectorMath.Midpoint(StartPoint(), EndPoint());
            double angle = VectorMath.Angle(mid, EndPoint());
            if (IsClockwise)
            {
                angle += 90;
            }
            else
            {
                angle -= 90;
            }
            double half = VectorMath.Distance(StartPoint(), mid);
            if (angle >= 360)
            {
                angle -= 360;
            }
            // If half the chord exceeds the radius no circle fits, so the center is left
            // unchanged.
            if (!(half <= Radius))
            {
                return;
            }
            double offset = Math.Sqrt(Radius * Radius - half * half);
            // Sweeps under 180° put the center on one side of the chord, and larger sweeps on the
            // other by negating the offset.
            if (SweepAngle < 180)
            {
                Center(VectorMath.PolarPoint(mid, angle, offset));
            }
            else
            {
                Center(VectorMath.PolarPoint(mid, angle, -offset));
            }
        }

        /// <summary>
        ///从指定的文件流中读取当前数据
        /// </summary>
        /// <param name="reader">文件流</param>
        public void ReadFrom(BinaryReader reader)
        {
            // Reads the layout written by WriteTo: arc flag, start, end, then center and direction
            // only for arcs. The point setters run RecomputeCenter against whatever center the
            // edge already held, but the center read next replaces it, and Radius, the full-circle
            // flag and SweepAngle are then rebuilt from the stored points.
            IsArc = reader.ReadBoolean();
            StartPoint(BinaryHelper.ReadPoint(reader));
            EndPoint(BinaryHelper.ReadPoint(reader));
            if (!IsArc)
            {
                return;
            }
            Center(BinaryHelper.ReadPoint(reader));
            IsClockwise = reader.ReadBoolean();
            IsLargeArc = StartPoint() == EndPoint();
            Radius = VectorMath.Distance(Center(), StartPoint());
            ComputeSweepAngle();
        }

        /// <summary>
        ///将当前数据写入指定的文件流中
        /// </summary>
        /// <param name="writer">文件流</param>
        public void WriteTo(BinaryWriter writer)
        {
            // Radius, SweepAngle and the full-circle flag are not written, since ReadFrom derives
            // them on load; the tag is not stored.
            writer.Write(IsArc);
            BinaryHelper.WritePoint(writer, StartPoint());
            BinaryHelper.WritePoint(writer, EndPoint());
            if (!IsArc)
            {
                return;
            }
            BinaryHelper.WritePoint(writer, Center());
            writer.Write(IsClockwise);
        }

        /// <summary>
        ///判断两条线的端点是否重合
        /// </summary>
        public bool MatchesEndpoints(ArcEdge other)
        {
            // Endpoints may match in the same order or crossed, each within Tolerances.Epsilon;
            // center and direction are not compared.
            if (VectorMath.Distance(start, other.start) < Tolerances.Epsilon)
            {
                if (VectorMath.Distance(end, other.end) < Tolerances.Epsilon)
                {
                    return true;
                }
            }
            if (VectorMath.Distance(start, other.end) < Tolerances.Epsilon)
            {
                if (VectorMath.Distance(end, other.start) < Tolerances.Epsilon)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///获取交点坐标
        /// </summary>
        /// <param name="other">线条二</param>
        public Point3D[] GetIntersections(ArcEdge other)
        {
            // Two lines are intersected as infinite lines through their endpoints with the 2D
            // cross-product form. A zero denominator means parallel lines and gives no point, the
            // result is not checked against either segment, and it carries Z = 0.
            if (!IsArc && !other.IsArc)
            {// 两条直线，用叉积求交点
                double x1 = StartPoint().X;
                double y1 = StartPoint().Y;
                double x2 = EndPoint().X;
                double y2 = EndPoint().Y;
                double x3 = other.StartPoint().X;
                double y3 = other.StartPoint().Y;
                double x4 = other.EndPoint().X;
                double y4 = other.EndPoint().Y;
                double c1 = GeometryUtils.Cross2D(x1, y1, x2, y2);
                double c2 = GeometryUtils.Cross2D(x3, y3, x4, y4);
                double denominator = GeometryUtils.Cross2D(x1 - x2, y1 - y2, x3 - x4, y3 - y4);
                if (denominator == 0)
                {
                    return new Point3D[0];
                }
                double x = GeometryUtils.Cross2D(c1, x1 - x2, c2, x3 - x4) / denominator;
                double y = GeometryUtils.Cross2D(c1, y1 - y2, c2, y3 - y4) / denominator;
                if (double.IsNaN(x) || double.IsNaN(y))
                {
                    return new Point3D[0];
                }
                return new Point3D[] { new Point3D(x, y, 0) };
            }

            if (!IsArc)
            {//直线与圆相交，可能为0,1,2个交点
                Point3D[] result = new Point3D[0];
                // For a line against a circle, coordinates are shifted so the circle's center is
                // the origin, with dr the segment length. The discriminant r²·dr² − det² decides
                // the count: negative none, zero one tangent point, positive two, shifted back and
                // checked neither against the segment ends nor the sweep.
                double sx = StartPoint().X - other.Center().X;
                double sy = StartPoint().Y - other.Center().Y;
                double ex = EndPoint().X - other.Center().X;
                double ey = EndPoint().Y - other.Center().Y;
                double dx = ex - sx;
                double dy = ey - sy;
                double dr = Math.Sqrt(dx * dx + dy * dy);
                double det = sx * ey - ex * sy;
                double discriminant = other.Radius * other.Radius * dr * dr - det * det;
                if (discriminant < 0)
                {
                    return result;
                }
                double root = Math.Sqrt(discriminant);
                double drSquared = dr * dr;
                double px1 = (det * dy + GeometryUtils.Sign(dy) * dx * root) / drSquared;
                double py1 = (-det * dx + Math.Abs(dy) * root) / drSquared;
                if (discriminant == 0)
                {
                    result = new Point3D[1];
                    result[0] = new Point3D(px1 + other.Center().X, py1 + other.Center().Y, 0);
                    return result;
                }
                double px2 = (det * dy - GeometryUtils.Sign(dy) * dx * root) / drSquared;
                double py2 = (-det * dx - Math.Abs(dy) * root) / drSquared;
                result = new Point3D[2];
                result[0] = new Point3D(px1 + other.Center().X, py1 + other.Center().Y, 0);
                result[1] = new Point3D(px2 + other.Center().X, py2 + other.Center().Y, 0);
                return result;
            }

            if (!other.IsArc)
            {
                // An arc against a line swaps the roles so the line-circle branch handles it.
                return other.GetIntersections(this);
            }

            //两个圆相交
            double distance = VectorMath.Distance(Center(), other.Center());
            double r0 = Radius;
            double r1 = other.Radius;
            // Circles farther apart than the sum of radii, or one inside the other, have no common
            // point; concentric circles (d = 0) also return none, even when they coincide.
            if (distance > r0 + r1)// 相离，不可能有交点
            {
                return new Point3D[0];
            }
            if (distance + Math.Min(r0, r1) < Math.Max(r0, r1))// 包含，没有交点
            {
                return new Point3D[0];
            }

            double offsetX = other.Center().X - Center().X;
            double offsetY = other.Center().Y - Center().Y;
            double d = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
            if (d == 0)
            {
                return new Point3D[0];
            }
            // base is where the common chord crosses the line of centers, and the points lie
            // k/(2d²) times the perpendicular of the center offset on either side. E.g. centers
            // (0,0) and (2,0), both radii 2: d = 2, k = √48, base (1,0), points (1, ∓1.732).
            double k = Math.Sqrt(((r0 + r1) * (r0 + r1) - d * d) * (d * d - (r1 - r0) * (r1 - r0)));
            double baseX = (other.Center().X + Center().X) / 2 + (other.Center().X - Center().X) * (r0 * r0 - r1 * r1) / (2 * d * d);
            double baseY = (other.Center().Y + Center().Y) / 2 + (other.Center().Y - Center().Y) * (r0 * r0 - r1 * r1) / (2 * d * d);
            double xa = baseX + (other.Center().Y - Center().Y) / (2 * d * d) * k;
            double xb = baseX - (other.Center().Y - Center().Y) / (2 * d * d) * k;
            double ya = baseY - (other.Center().X - Center().X) / (2 * d * d) * k;
            double yb = baseY + (other.Center().X - Center().X) / (2 * d * d) * k;

            // Exactly coincident points, as for touching circles, collapse to a single result; the
            // points are not tested against either arc's sweep.
            if (xa == xb && ya == yb)
            {
                Point3D[] single = new Point3D[1];
                single[0] = new Point3D(xa, ya, 0);
                return single;
            }

            Point3D[] p = new Point3D[2];
            p[0] = new Point3D(xa, ya, 0);
            p[1] = new Point3D(xb, yb, 0);
            return p;
        }

        /// <summary>
        /// 判断点相对起点的方向是否与线的方向一致
        /// </summary>
        public bool IsAlongDirection(Point3D point)
        {
            double ang1, ang2;
            // Compares the line's direction angle with the angle from start to the point, allowing
            // 10° either way. The second test catches the wrap at 0/360, e.g. 355° and 3° differ
            // by 352 and still count.
            ang1 = VectorMath.Angle(StartPoint(), EndPoint());
            ang2 = VectorMath.Angle(StartPoint(), point);
            if (Math.Abs(ang1 - ang2) < 10)
            {
                return true;
            }
            return Math.Abs(ang1 - ang2) > 350;
        }

        /// <summary>
        /// 判断两条线之间的距离是否小于误差范围
        /// </summary>
        public bool HasClearPathTo(ArcEdge other, double tolerance)
        {
            if (IsArc && other.IsArc)
            {// 两圆相距太远
                // Two arcs whose circles are more than tolerance apart cannot come that close, so
                // the search stops early with false.
                double gap = VectorMath.Distance(center, other.center) - Radius - other.Radius;
                if (gap - tolerance > 0)
                {
                    return false;
                }
            }

            // 端点和中点之间的距离
            if (VectorMath.Distance(StartPoint(), other.StartPoint()) < tolerance)
            {
                return true;
            }
            // Start, end and the midpoint from Bounds2 of each edge are compared pairwise, nine
            // pairs in all, and any pair closer than tolerance answers true.
            if (VectorMath.Distance(StartPoint(), other.EndPoint()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(StartPoint(), other.Bounds2()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(EndPoint(), other.StartPoint()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(EndPoint(), other.EndPoint()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(EndPoint(), other.Bounds2()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(Bounds2(), other.StartPoint()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(Bounds2(), other.EndPoint()) < tolerance)
            {
                return true;
            }
            if (VectorMath.Distance(Bounds2(), other.Bounds2()) < tolerance)
            {
                return true;
            }

            // For a line, the closest point of the other arc's circle comes from the foot of the
            // perpendicular from its center. The other edge's start, end and midpoint are also
            // projected onto the line, and each candidate must lie on the edges involved and
            // within tolerance.
            if (IsLine())
            {
                if (other.IsArc)
                {// 直线到圆弧的最近点
                    Line2 line = new Line2(StartPoint(), EndPoint());
                    Point3D foot = line.ProjectPoint(other.Center());
                    Point3D nearest = VectorMath.PointToward(other.Center(), foot, other.Radius);
                    if (ContainsPoint(foot) && other.ContainsPoint(nearest) && VectorMath.Distance(nearest, foot) < tolerance)
                    {
                        return true;
                    }
                }

                Line2 thisLine = new Line2(StartPoint(), EndPoint());
                Point3D projected = thisLine.ProjectPoint(other.StartPoint());
                if (ContainsPoint(projected) && VectorMath.Distance(other.StartPoint(), projected) < tolerance)
                {
                    return true;
                }
                projected = thisLine.ProjectPoint(other.EndPoint());
                if (ContainsPoint(projected) && VectorMath.Distance(other.EndPoint(), projected) < tolerance)
                {
                    return true;
                }
                projected = thisLine.ProjectPoint(other.Bounds2());
                if (ContainsPoint(projected) && VectorMath.Distance(other.Bounds2(), projected) < tolerance)
                {
                    return true;
                }
            }

            // The same tests run with the roles swapped when the other edge is the line.
            if (other.IsLine())
            {
                if (IsArc)
                {// 圆弧到直线的最近点
                    Line2 line = new Line2(other.StartPoint(), other.EndPoint());
                    Point3D foot = line.ProjectPoint(Center());
                    Point3D nearest = VectorMath.PointToward(Center(), foot, Radius);
                    if (other.ContainsPoint(foot) && ContainsPoint(nearest) && VectorMath.Distance(nearest, foot) < tolerance)
                    {
                        return true;
                    }
                }

                Line2 otherLine = new Line2(other.StartPoint(), other.EndPoint());
                Point3D projected = otherLine.ProjectPoint(StartPoint());
                if (other.ContainsPoint(projected) && VectorMath.Distance(StartPoint(), projected) < tolerance)
                {
                    return true;
                }
                projected = otherLine.ProjectPoint(EndPoint());
                if (other.ContainsPoint(projected) && VectorMath.Distance(EndPoint(), projected) < tolerance)
                {
                    return true;
                }
                projected = otherLine.ProjectPoint(Bounds2());
                if (other.ContainsPoint(projected) && VectorMath.Distance(Bounds2(), projected) < tolerance)
                {
                    return true;
                }
            }

            // Past this point only two arcs can still match.
            if (!IsArc || !other.IsArc)
            {
                return false;
            }

            // 两条均为圆弧，取圆心连线与两圆的交点
            Line2 centerLine = new Line2(Center(), other.Center());
            // The points of each circle nearest to and farthest from the other center lie on the
            // line through both centers; pairs of such points that lie on their own arcs are
            // compared against tolerance.
            Point3D[] ownPoints = centerLine.IntersectCircle(Center(), Radius);
            Point3D[] otherPoints = centerLine.IntersectCircle(other.Center(), other.Radius);

            foreach (Point3D ownPoint in ownPoints)
            {
                if (!ContainsPoint(ownPoint))
                {
                    continue;
                }
                foreach (Point3D otherPoint in otherPoints)
                {
                    if (other.ContainsPoint(otherPoint) && VectorMath.Distance(ownPoint, otherPoint) < tolerance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 按比例缩放
        /// </summary>
        public void Scale(double factor)
        {
            // Scaling is about the origin and includes Z. For arcs the center scales too and
            // Radius is remeasured, and the recomputed sweep is unchanged by an equal factor in
            // every axis.
            start = new Point3D(start.X * factor, start.Y * factor, start.Z * factor);
            end = new Point3D(end.X * factor, end.Y * factor, end.Z * factor);
            if (IsArc)
            {
                center = new Point3D(center.X * factor, center.Y * factor, center.Z * factor);
                Radius = VectorMath.Distance(center, start);
            }
            ComputeSweepAngle();
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 平移
        /// </summary>
        public void Translate(double dx, double dy)
        {
            // Translation moves X and Y only and keeps each Z; radius and sweep are unaffected by
            // a shift, so only the bounds are cleared.
            start = new Point3D(start.X + dx, start.Y + dy, start.Z);
            end = new Point3D(end.X + dx, end.Y + dy, end.Z);
            if (IsArc)
            {
                center = new Point3D(center.X + dx, center.Y + dy, center.Z);
            }
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 按X、Y比例缩放起点和终点
        /// </summary>
        public void ScaleXY(double scaleX, double scaleY)
        {
            // Only start and end are scaled, each axis by its own factor; the center and Radius
            // keep their values, and only the sweep is recomputed from the moved endpoints.
            start = new Point3D(start.X * scaleX, start.Y * scaleY, start.Z);
            end = new Point3D(end.X * scaleX, end.Y * scaleY, end.Z);
            ComputeSweepAngle();
            bounds = Rect.Empty;
        }

        /// <summary>
        /// 按矩阵变换
        /// </summary>
        public void Transform(Matrix3D matrix)
        {
            // Each point goes through Point3D.Multiply with the matrix, the center only for arcs,
            // and the cached bounds are cleared; Radius and SweepAngle keep their previous values.
            start = Point3D.Multiply(start, matrix);
            end = Point3D.Multiply(end, matrix);
            if (IsArc)
            {
                center = Point3D.Multiply(center, matrix);
            }
            bounds = Rect.Empty;
        }
    }
}
