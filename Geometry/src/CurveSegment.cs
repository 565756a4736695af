/*
 * Models a straight segment between two points and the geometry built on it. It caches the
 * direction angle, length, midpoint and bounding box, and offers rotation and matrix transforms
 * that return new copies, trimming and splitting into new segments, overlap and nearness tests,
 * and point tests. IntersectPoints intersects with another line, or, when the other object reports
 * itself closed, with a circle around that object's pivot whose radius is its weight. Any change
 * to the endpoints must be followed by Recalculate, which refreshes angle, length and midpoint and
 * clears the cached bounds so GetBounds rebuilds them on its next call.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public class CurveSegment
    {
        protected Point startPoint;
        protected Point endPoint;
        /// <summary>
        /// Serves as the circle centre when another segment treats this object as closed in
        /// IntersectPoints, and is scaled along with the endpoints in Scale.
        /// </summary>
        protected Point pivot;

        /// <summary>
        /// Midpoint of the endpoints, set only by Recalculate and compared between segments in
        /// IsNear.
        /// </summary>
        protected Point centerPoint;

        protected bool isFlipped;
        /// <summary>
        /// Cached values that go stale when the endpoints move; Recalculate, or Reverse for angle
        /// and length, brings them up to date.
        /// </summary>
        protected double angle;
        protected double chordLength;
        protected bool isDirty;
        protected bool isOverlapping;
        /// <summary>
        /// Cached bounding box; Rect.Empty marks it as not yet built, so GetBounds rebuilds it
        /// lazily.
        /// </summary>
        protected Rect bounds;

        protected double unusedExtent;
        /// <summary>
        /// Distance threshold for endpoint matches, point-on-segment slack and trim checks, and the
        /// minimum width or height of GetBounds.
        /// </summary>
        public double tolerance = 0.0000001;

        public Point GetStartPoint()
        {
            return startPoint;
        }

        public Point GetEndPoint()
        {
            return endPoint;
        }

        public Point GetPivot()
        {
            return pivot;
        }

        public Point GetCenter()
        {
            return this.centerPoint;
        }

        public bool GetIsFlipped()
        {
            return isFlipped;
        }

        /// <summary>
        /// IntersectPoints reads this on the other segment to choose between line-line and
        /// line-circle intersection, so an override returning true switches to the circle branch.
        /// </summary>
        public virtual bool GetIsClosed()
        {
            return false;
        }

        /// <summary>
        /// Used as the circle radius by IntersectPoints when the other object is closed.
        /// </summary>
        public virtual double GetWeight()
        {
            return 0d;
        }

        public virtual double GetAngle()
        {
            return angle;
        }

        public virtual double GetLength()
        {
            return chordLength;
        }

        public virtual bool GetIsEmpty()
        {
            return false;
        }

        public virtual bool GetIsRenderable()
        {
            return true;
        }

        public virtual bool GetIsDegenerate()
        {
            return false;
        }

        public virtual bool GetIsOverlapping()
        {
            return isOverlapping;
        }

        #region Constructor

        public CurveSegment(Point start, Point end)
        {
            // Copies the incoming coordinates so that later edits to this segment's endpoints
            // leave the caller's values alone.
            startPoint = new Point(start.X, start.Y);
            endPoint = new Point(end.X, end.Y);
            pivot = new Point();
            angle = PointExtensions.AngleTo(startPoint, endPoint);
            chordLength = PointExtensions.Distance(startPoint, endPoint);
            isDirty = false;
            // Recalculate sets centerPoint and marks bounds as empty, which the two assignments
            // above do not cover.
            this.Recalculate();
        }
        #endregion

        /// <summary>
        /// 角度、長さ、中心点を計算する
        /// </summary>
        protected virtual void Recalculate()
        {
            angle = PointExtensions.AngleTo(startPoint, endPoint);
            chordLength = PointExtensions.Distance(startPoint, endPoint);
            bounds = Rect.Empty;
            this.centerPoint = PointExtensions.Midpoint(startPoint, endPoint);
        }


        /// <summary>
        /// 指定した点を中心に回転する。
        /// </summary>
        /// <param name="rotation">回転角度</param>
        /// <param name="center">回転中心</param>
        /// <returns>複製されたオブジェクト</returns>
        public virtual CurveSegment SplitAt(double rotation, Point center)
        {
            // Clone carries only the endpoints, so the copy has an origin pivot and the default
            // tolerance, and this segment is left unchanged.
            CurveSegment copy = this.Clone();
            Matrix matrix = new Matrix();
            // WPF Matrix.RotateAt takes the angle in degrees about the given point.
            matrix.RotateAt(rotation, center.X, center.Y);
            copy.startPoint = matrix.Transform(copy.startPoint);
            copy.endPoint = matrix.Transform(copy.endPoint);
            copy.centerPoint = matrix.Transform(copy.centerPoint);
            // Recomputes angle, length and the midpoint centre from the moved endpoints and clears
            // the copied cached bounds.
            copy.Recalculate();
            return copy;
        }
        /// <summary>
        /// 座標変換
        /// </summary>
        /// <param name="matrix">座標変換マトリックス</param>
        /// <returns>変換された CurveSegment</returns>
        public virtual CurveSegment Transform(Matrix matrix)
        {
            // Works on a copy, so the caller receives a new segment and this one keeps its
            // coordinates.
            CurveSegment c = this.Clone();
            c.startPoint = matrix.Transform(c.startPoint);
            c.endPoint = matrix.Transform(c.endPoint);
            c.centerPoint = matrix.Transform(c.centerPoint);
            // Needed because the clone's cached angle, length and bounds still describe the
            // untransformed endpoints.
            c.Recalculate();
            return c;
        }
        /// <summary>
        /// 現在の状態をテキストで返す。
        /// </summary>
        /// <returns>テキスト</returns>
        public override string ToString()
        {
            // Joins the two endpoints, the angle and the length with separator text supplied by
            // StringDecoder.
            return startPoint.ToString() + StringDecoder.DecodeString2(417595543) + endPoint.ToString() + StringDecoder.DecodeString4(978986603) + angle + StringDecoder.DecodeString2(417595724) + chordLength;
        }

        /// <summary>
        /// 始点と終点を入れ替える
        /// </summary>
        public virtual void Reverse()
        {
            Point t;
            t = startPoint;
            startPoint = endPoint;
            endPoint = t;
            // Only angle and length are refreshed; the midpoint and bounding box do not depend on
            // direction, so they stay valid.
            angle = PointExtensions.AngleTo(startPoint, endPoint);
            chordLength = PointExtensions.Distance(startPoint, endPoint);
        }
        /// <summary>
        /// オブジェクトを複製
        /// </summary>
        /// <returns>複製されたオブジェクト</returns>
        public virtual CurveSegment Clone()
        {
            // Passes fresh Point values, and the constructor recomputes all derived fields for the
            // copy.
            return new CurveSegment(new Point(startPoint.X, startPoint.Y), new Point(endPoint.X, endPoint.Y));
        }
        /// <summary>
        /// 矩形を取得
        /// </summary>
        /// <returns>図形を包括する矩形を返す</returns>
        public virtual Rect GetBounds()
        {
            double shift_x, shift_y, width, height;
            if (bounds.IsEmpty)
            {
                shift_x = Math.Min(this.GetStartPoint().X, this.GetEndPoint().X);
                shift_y = Math.Min(this.GetStartPoint().Y, this.GetEndPoint().Y);
                // Width and height come from the spread of the endpoint coordinates; for
                // (1,2)-(4,2) this gives x 1, y 2, width 3, height 0.
                width = Math.Abs(Math.Max(this.GetStartPoint().X, this.GetEndPoint().X) - shift_x);
                height = Math.Abs(Math.Max(this.GetStartPoint().Y, this.GetEndPoint().Y) - shift_y);
                // A zero extent becomes tolerance so that horizontal or vertical segments still
                // get a rectangle with area, so the example above gets height 0.0000001.
                if (width == 0d)
                {
                    width = tolerance;
                }
                if (height == 0d)
                {
                    height = tolerance;
                }
                bounds = new Rect(shift_x, shift_y, width, height);
            }
            return bounds;
        }

        /// <summary>
        /// 図形が重複しているかを調べる
        /// </summary>
        /// <param name="other">相手の図形</param>
        /// <returns>重なっている場合に true</returns>
        public virtual bool OverlapsWith(CurveSegment other)
        {
            // A non-renderable other segment is never counted as overlapping.
            if (other.GetIsRenderable())
            {
                double startX, endX, otherStartX, otherEndX;
                // Rounding to two decimals lets nearly equal x values count as the same vertical
                // line.
                startX = Math.Round(startPoint.X, 2);
                endX = Math.Round(endPoint.X, 2);
                otherStartX = Math.Round(other.startPoint.X, 2);
                otherEndX = Math.Round(other.endPoint.X, 2);

                // Both segments are vertical on the same x, regardless of their y ranges. For
                // example, (3,0)-(3,1) and (3.004,10)-(3.004,20) both round to x 3.00 and return
                // true.
                if (startX == endX && otherStartX == otherEndX && Math.Abs(startX - otherStartX) < 0.01)
                {
                    isOverlapping = true;
                    return true;
                }

                double startY, endY, otherStartY, otherEndY;
                startY = Math.Round(startPoint.Y, 2);
                endY = Math.Round(endPoint.Y, 2);
                otherStartY = Math.Round(other.startPoint.Y, 2);
                otherEndY = Math.Round(other.endPoint.Y, 2);

                // Both segments are horizontal on the same rounded y; this branch returns true but
                // records isOverlapping as false.
                if (startY == endY && otherStartY == otherEndY && Math.Abs(startY - otherStartY) < 0.01)
                {
                    isOverlapping = false;
                    return true;
                }

                // Accepts angles within one degree of 0, 180 or 360 on both segments, i.e. nearly
                // horizontal ones.
                if ((angle > 359d || angle < 1d || (angle > 179d && angle < 181d))
                    && (other.angle > 359d || other.angle < 1d || (other.angle > 179d && other.angle < 181d)))
                {
                    // Any pair of endpoints sharing a y value within tolerance is enough; the x
                    // ranges are not compared.
                    if (Math.Abs(startPoint.Y - other.startPoint.Y) < tolerance
                        || Math.Abs(startPoint.Y - other.endPoint.Y) < tolerance
                        || Math.Abs(endPoint.Y - other.startPoint.Y) < tolerance
                        || Math.Abs(endPoint.Y - other.endPoint.Y) < tolerance)
                    {
                        isOverlapping = false;
                        return true;
                    }
                }

                // The same test for nearly vertical segments, within one degree of 90 or 270,
                // matching on shared x values.
                if (((angle > 89d && angle < 91d) || (angle > 269d && angle < 271d))
                    && ((other.angle > 89d && other.angle < 91d) || (other.angle > 269d && other.angle < 271d)))
                {
                    if (Math.Abs(startPoint.X - other.startPoint.X) < tolerance
                        || Math.Abs(startPoint.X - other.endPoint.X) < tolerance
                        || Math.Abs(endPoint.X - other.startPoint.X) < tolerance
                        || Math.Abs(endPoint.X - other.endPoint.X) < tolerance)
                    {
                        isOverlapping = true;
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 図形が重複し、中心点どうしが近いかを調べる
        /// </summary>
        /// <param name="other">相手の図形</param>
        /// <returns>重複し、中心点間の距離が平均長さより短い場合 true</returns>
        public virtual bool IsNear(CurveSegment other)
        {
            // OverlapsWith runs first and may update isOverlapping on this segment as a side
            // effect.
            if (this.OverlapsWith(other))
            {
                // Compares the midpoint distance with the mean of both lengths. For lengths 4 and
                // 2 the limit is 3, so midpoints 2.5 apart return true.
                return (PointExtensions.Distance(centerPoint, other.centerPoint) < (other.chordLength + chordLength) / 2d);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// p を始点、この図形の終点を終点とする CurveSegment を返す。
        /// </summary>
        /// <param name="p">p</param>
        /// <returns>p とこの図形の終点が結ばれた CurveSegment</returns>
        public virtual CurveSegment TrimFrom(Point p)
        {
            // Returns null instead of a zero-length segment when p coincides with the end point,
            // so callers must check the result.
            if (PointExtensions.Distance(p, endPoint) > tolerance)
            {
                return new CurveSegment(p, endPoint);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// この図形の始点を始点、p を終点とする CurveSegment を返す。
        /// </summary>
        /// <param name="p">p</param>
        /// <returns>この図形の始点と p が結ばれた CurveSegment</returns>
        public virtual CurveSegment TrimTo(Point p)
        {
            // Returns null when p coincides with the start point, mirroring TrimFrom.
            if (PointExtensions.Distance(p, startPoint) > tolerance)
            {
                return new CurveSegment(startPoint, p);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// この図形と p の交点を求める。
        /// </summary>
        /// <param name="other">p</param>
        /// <returns>交点（配列）</returns>
        public virtual Point[] IntersectPoints(CurveSegment other)
        {
            Point[] result = new Point[0];
            if (!other.GetIsClosed())
            {
                double x1, y1, x2, y2, x3, y3, x4, y4;
                x1 = startPoint.X;
                y1 = startPoint.Y;
                x2 = endPoint.X;
                y2 = endPoint.Y;
                x3 = other.GetStartPoint().X;
                y3 = other.GetStartPoint().Y;
                x4 = other.GetEndPoint().X;
                y4 = other.GetEndPoint().Y;
                double det1 = ArcGeometry.CrossProduct2D(x1, y1, x2, y2);
                double det2 = ArcGeometry.CrossProduct2D(x3, y3, x4, y4);
                // A zero denominator means the two lines are parallel or coincident, and the
                // method then returns an empty array.
                double denominator = ArcGeometry.CrossProduct2D(x1 - x2, y1 - y2, x3 - x4, y3 - y4);
                if (denominator != 0d)
                {
                    // The point lies on the infinite lines through both segments' endpoints;
                    // nothing checks that it falls within either segment's extent.
                    double px = ArcGeometry.CrossProduct2D(det1, x1 - x2, det2, x3 - x4) / denominator;
                    double py = ArcGeometry.CrossProduct2D(det1, y1 - y2, det2, y3 - y4) / denominator;
                    // Non-finite inputs can produce NaN, and the method reports no intersection in
                    // that case.
                    if (double.IsNaN(px) || double.IsNaN(py))
                    {
                        return new Point[0];
                    }
                    result = new Point[1];
                    result[0] = new Point(px, py);
                    return result;
                }
                else
                {
                    return new Point[0];
                }
            }
            else
            {
                double sx, sy, ex, ey, dx, dy, dr, det, discriminant;
                // Shifts both endpoints so the other object's pivot becomes the origin; the
                // results are shifted back when stored.
                sx = this.startPoint.X - other.GetPivot().X;
                sy = this.startPoint.Y - other.GetPivot().Y;
                ex = this.endPoint.X - other.GetPivot().X;
                ey = this.endPoint.Y - other.GetPivot().Y;
                dx = ex - sx;
                dy = ey - sy;
                dr = Math.Sqrt(dx * dx + dy * dy);
                det = sx * ey - ex * sy;
                // Negative means the line misses the circle, zero means it touches at one point,
                // and positive means it crosses at two points.
                discriminant = other.GetWeight() * other.GetWeight() * dr * dr - det * det;
                if (discriminant < 0d)
                {
                    return result;
                }
                double root = Math.Sqrt(discriminant);
                double drSquared = dr * dr;
                double ix1, iy1, ix2, iy2;
                // For (0,-2)-(0,2) against radius 1 at the origin: dx 0, dy 4, dr 4, det 0,
                // discriminant 16, root 4. This gives (0,1) here and (0,-1) in the second pair.
                ix1 = (det * dy + ArcGeometry.SignOf(dy) * dx * root) / drSquared;
                iy1 = (-det * dx + Math.Abs(dy) * root) / drSquared;
                if (discriminant == 0d)
                {
                    result = new Point[1];
                    result[0] = new Point(ix1 + other.GetPivot().X, iy1 + other.GetPivot().Y);
                }
                else
                {
                    ix2 = (det * dy - ArcGeometry.SignOf(dy) * dx * root) / drSquared;
                    iy2 = (-det * dx - Math.Abs(dy) * root) / drSquared;
                    result = new Point[2];
                    result[0] = new Point(ix1 + other.GetPivot().X, iy1 + other.GetPivot().Y);
                    result[1] = new Point(ix2 + other.GetPivot().X, iy2 + other.GetPivot().Y);
                }
                return result;
            }
        }
        /// <summary>
        /// 点 p が図形上の点であるかを調べる
        /// </summary>
        /// <param name="p">点 p</param>
        /// <returns>図形上にある場合 true</returns>
        public virtual bool IsWithinEllipse(Point p)
        {
            double toStart, toEnd;
            toStart = PointExtensions.Distance(p, startPoint);
            toEnd = PointExtensions.Distance(p, endPoint);
            // By the triangle inequality the distance sum equals the length only on the segment,
            // and tolerance widens this into a thin ellipse around the endpoints. For (0,0)-(4,0),
            // p (1,0) gives 4 and passes, while p (2,1) gives about 4.47 and fails.
            return (toStart + toEnd <= chordLength + tolerance);
        }
        /// <summary>
        /// 点 p がこの線分の端点であるかを調べる
        /// </summary>
        /// <param name="p">点 p</param>
        /// <returns>始点または終点と一致した場合 true</returns>
        public virtual bool TouchesEndpoint(Point p)
        {
            // Checks the start point first and then the end point; a distance exactly equal to
            // tolerance does not match.
            if (PointExtensions.Distance(startPoint, p) < tolerance)
            {
                return true;
            }
            else
            {
                if (PointExtensions.Distance(endPoint, p) < tolerance)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// 線分をある点で二つに分ける
        /// </summary>
        /// <param name="p">点</param>
        /// <returns>二つに分けられた CurveSegment の配列</returns>
        public virtual CurveSegment[] SplitAtPoint(Point p)
        {
            // Always returns two new segments without checking that p lies on this one; if p
            // equals an endpoint, one part has zero length.
            CurveSegment[] parts = new CurveSegment[2];
            parts[0] = new CurveSegment(this.startPoint, p);
            parts[1] = new CurveSegment(p, endPoint);
            return parts;
        }

        /// <summary>
        /// この線分を du 倍
        /// </summary>
        /// <param name="du">du</param>
        public virtual void Scale(double du)
        {
            // Scales about the origin, not the midpoint, and changes this segment in place. With
            // factor 2, (1,1)-(3,1) becomes (2,2)-(6,2) and the length grows from 2 to 4.
            startPoint = new Point(startPoint.X * du, startPoint.Y * du);
            endPoint = new Point(endPoint.X * du, endPoint.Y * du);
            pivot = new Point(pivot.X * du, pivot.Y * du);
            // Refreshes angle, length and midpoint for the scaled endpoints and clears the stale
            // bounding box.
            this.Recalculate();
        }
    }
}
