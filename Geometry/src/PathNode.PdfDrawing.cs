/*
 * Turns a path node into PDF drawing through PdfSharp's XGraphics, and splits it into linked
 * per-segment nodes. Draw stores the target graphics in Canvas before anything else, and the
 * ToPdfPoint helpers read Canvas's page height to flip the Y axis, so they only work once Draw has
 * run. Draw either strokes the outline itself and then calls DrawContents, or hands over to
 * OnDraw. AddPoint, SetPoint and SetScale each update state and then notify listeners or relayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using PririTra.Script;
using TORVITRO;
using System.Windows.Controls;

namespace Geometry {
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource {
        /// <summary>
        /// Builds one node per segment from GetSegments, all named with the same StringDecoder
        /// value. Each node is linked to the one before it through SetPendingParent and SetParent.
        /// Every node is finished only after all links are made.
        /// </summary>
        public virtual List<PathNode> SplitIntoSegments() {
            List<Polyline3D> segments = this.GetSegments();
            List<PathNode> result = new List<PathNode>();
            PathNode previous = null;
            foreach (Polyline3D segment in segments) {
                PathNode node = null;
                // A segment of one or two points becomes a sweep shape and one with more than two
                // points a path shape. Each takes a copy of the owner's style.
                if (segment.Count <= 2) {
                    node = new SweepShape(StringDecoder.DecryptString2(920046895), this.Style, true);
                } else if (segment.Count > 2) {
                    node = new PathShape(StringDecoder.DecryptString2(920046895), this.Style, true);
                }
                node.GetPointSet().AddRange(segment);
                result.Add(node);
                if (previous != null) {
                    previous.SetPendingParent(node);
                    node.SetParent(previous);
                }
                previous = node;
            }
            // With two or more nodes, if the first node's first point equals the last node's last
            // point, the last node is linked back to the first, closing the chain into a ring. A
            // single node is never linked to itself.
            if (result.Count > 1) {
                if (result[0].Points.First() == previous.Points.Last()) {
                    previous.SetPendingParent(result[0]);
                    result[0].SetParent(previous);
                }
            }
            foreach (PathNode item in result) {
                item.Finish();
            }
            return result;
        }

        /// <summary>
        /// Returns a new one-element list holding this node.
        /// </summary>
        public virtual List<PathNode> AsList() {
            List<PathNode> temp = new List<PathNode>();
            temp.Add(this);
            return temp;
        }

        /// <summary>
        /// Both bounds are reset to Empty before ComputeBounds2, so the computation starts from
        /// empty bounds.
        /// </summary>
        public virtual void Initialize() {
            this.Bounds3D = Rect3D.Empty;
            this.Bounds = Rect.Empty;
            this.ComputeBounds2();
        }

        /// <summary>
        /// Redraw notice, then the GetParts hook with the point, then OnChanged; the base hook does
        /// nothing, so subclasses decide what adding means.
        /// </summary>
        public void AddPoint(Point3D point) {
            this.NotifyRedrawn();
            this.GetParts(point);
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Same sequence as AddPoint but routes the point to the OnPointInserted hook.
        /// </summary>
        public void SetPoint(Point3D point) {
            this.NotifyRedrawn();
            this.OnPointInserted(point);
            this.OnChanged(EventArgs.Empty);
        }

        protected virtual void GetParts(Point3D point) {

        }

        protected virtual void OnPointInserted(Point3D point) {

        }

        protected virtual void OnPointChanged(Point3D point) {

        }

        /// <summary>
        /// The base node reports no hit and leaves distance unchanged.
        /// </summary>
        public virtual bool TryIntersect(Point3D start, Point3D end, ref double distance) {
            return false;
        }

        /// <summary>
        /// Returns the value in PDF points (72 per inch): 2 inches gives 144, 10 millimetres about
        /// 28.35. Any unit other than Inch or Millimeter gives 0.
        /// </summary>
        protected double ConvertToPoints(double value, GraphicsUnit unit) {
            double points = 0;
            switch (unit) {
                case GraphicsUnit.Inch:
                    points = XUnit.FromInch(value);
                    break;
                case GraphicsUnit.Millimeter:
                    points = XUnit.FromMillimeter(value);
                    break;
            }
            return points;
        }

        /// <summary>
        /// Divides by the size of one unit in points, e.g. 144 points in inches is 144 / 72 = 2.
        /// </summary>
        protected double ConvertFromPoints(double value, GraphicsUnit unit) {
            return value / this.ConvertToPoints(1, unit);
        }

        /// <summary>
        /// Drops Z and applies no unit conversion or axis flip.
        /// </summary>
        protected XPoint ToXPoint(Point3D point) {
            return new XPoint(point.X, point.Y);
        }

        /// <summary>
        /// Converts X and Y to points and flips Y against the page height divided by scale. For a
        /// 842-point page, scale 1 and Y of 10 mm, the result Y is 842 − 28.35 ≈ 813.65. Canvas
        /// must already be set by Draw.
        /// </summary>
        protected XPoint ToPdfPointFrom3D(Point3D point, GraphicsUnit unit, double scale) {
            double x = this.ConvertToPoints(point.X, unit);
            return new XPoint(x, this.Canvas.PageSize.Height / scale - this.ConvertToPoints(point.Y, unit));
        }

        protected XPoint ToPdfPointFromXPoint(XPoint point, GraphicsUnit unit, double scale) {
            double x = this.ConvertToPoints(point.X, unit);
            return new XPoint(x, this.Canvas.PageSize.Height / scale - this.ConvertToPoints(point.Y, unit));
        }
        protected XPoint ToPdfPointFromXY(double x, double y, GraphicsUnit unit, double scale) {
            double pointX = this.ConvertToPoints(x, unit);
            return new XPoint(pointX, this.Canvas.PageSize.Height / scale - this.ConvertToPoints(y, unit));
        }

        public virtual void Draw(XGraphics graphics, GraphicsUnit unit, double scale, Rect viewport) {
            // Canvas is set before the visibility test so the conversion helpers have a page even
            // when drawing is skipped.
            this.Canvas = graphics;
            if (!Bounds.IntersectsWith(viewport)) {
                return;
            }
            // ScaleY is read as millimetres of pen width, e.g. 0.5 gives about 1.42 points.
            double penWidth = XUnit.FromMillimeter(ScaleY);
            if (Annotations != null) {
                if (Outline != null) {
                    if (Outline.Values().Length >= 1) {
                        // Below 0.7 the Contours are stroked plainly with no dash pattern.
                        // Otherwise each segment is cut into dashes by the Outline values.
                        if (ScaleY < 0.7) {
                            XPen contourPen = new XPen(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B), penWidth);
                            foreach (List<Point3D> contour in Contours) {
                                XPoint[] contourPoints = new XPoint[contour.Count];
                                int contourIndex = 0;
                                foreach (Point3D point in contour) {
                                    contourPoints[contourIndex++] = this.ToPdfPointFromXY(point.X, point.Y, unit, scale);
                                }
                                // A run whose first and last points coincide is drawn as a closed
                                // polygon, otherwise as an open polyline.
                                if (contourPoints[0] == contourPoints[contourPoints.Length - 1]) {
                                    graphics.DrawPolygon(contourPen, contourPoints);
                                }
                                else {
                                    graphics.DrawLines(contourPen, contourPoints);
                                }
                            }
                        } else {
                            XPen pen = new XPen(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B), penWidth);
                            foreach (Polyline3D segment in this.GetSegments()) {
                                StrokeGeometry stroke = new StrokeGeometry();
                                // The third argument is the negation of Outline.IsLocked().
                                List<Polygon2> dashes = stroke.ApplyDashPattern(segment, Outline.Values(), !Outline.IsLocked());
                                foreach (Polygon2 dash in dashes) {
                                    Polygon2 polygon = dash;
                                    Polyline3D polygonPoints = polygon.ToPoints();
                                    XPoint[] points = new XPoint[polygonPoints.Count];
                                    int index = 0;
                                    foreach (Point3D point in polygonPoints) {
                                        points[index++] = this.ToPdfPointFromXY(point.X, point.Y, unit, scale);
                                    }
                                    if (points[0] == points[points.Length - 1]) {
                                        graphics.DrawPolygon(pen, points);
                                    }
                                    else {
                                        graphics.DrawLines(pen, points);
                                    }
                                }
                            }
                        }
                        // After an outline is stroked, DrawContents runs and OnDraw is skipped.
                        // OnDraw is reached only when Annotations or Outline is null or Outline
                        // has no values.
                        this.DrawContents(graphics, penWidth, unit, scale, viewport);
                        return;
                    }
                }
            }
            this.OnDraw(graphics, penWidth, unit, scale, viewport);
        }

        protected virtual void OnDraw(XGraphics graphics, double penWidth, GraphicsUnit unit, double scale, Rect viewport) {

        }

        protected virtual void DrawContents(XGraphics graphics, double penWidth, GraphicsUnit unit, double scale, Rect viewport) {

        }
        /// <summary>
        /// Stores both scales before UpdateLayout so the layout sees the new values. ScaleY also
        /// sets Draw's pen width.
        /// </summary>
        public virtual void SetScale(double scale, double scaleY) {
            this.Scale2 = scale;
            this.ScaleY = scaleY;
            this.UpdateLayout();
        }
    }
}
