/*
 * Builds a glyph outline from line and arc edges, groups connected edges into contours, and
 * flattens the contours into 2D point lists. AddLine and AddArc append to the current contour, and
 * GetSpacing opens a new contour when an edge does not continue from the previous end. BeginFigure
 * must run after the edges are added, because GetSmoothedFigure only sees the figures it stored.
 * rowIndex is set by both SetAnchor and BeginFigure, so whichever runs last decides its value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class StrokeGlyph : BezierPath
    {
        public string GetFigures()
        {
            return this.title;
        }

        public string GetStepCount()
        {
            return this.name;
        }

        public int GetRowIndex()
        {
            return this.id;
        }

        public List<Contour> GetColumnIndex()
        {
            return this.segments;
        }

        public Point3D GetOrigin()
        {
            return this.anchor;
        }

        public void SetAnchor(Point3D value)
        {
            this.anchor = value;
            this.rowIndex = (int)CurvePath.ExtractX(ref this.anchor, 797, 888);
        }

        public StrokeGlyph(int id, string name, string title)
        {
            this.id = id;
            this.name = name;
            this.segments = new List<Contour>();
            this.currentPoint = default(Point3D);
            this.title = title;
            this.anchor = default(Point3D);
            this.figures = new List<List<Point>>();
            // Starts with one empty contour, so currentSegment is set before the first edge is
            // added.
            this.GetSpacing();
        }

        public void GetSpacing()
        {
            // A new contour is added only when the list is empty or the last contour has non-zero
            // length, so repeated calls with no edges between them add at most one.
            if (this.segments.Count <= 0 || this.segments[this.segments.Count - 1].TotalLength() != 0.0)
            {
                this.currentSegment = new Contour();
                this.segments.Add(this.currentSegment);
            }
        }

        public void AddLine(double startX, double startY, double endX, double endY)
        {
            // A start that differs from the stored end point breaks continuity, so the edge goes
            // into a fresh contour.
            if (CurvePath.ExtractX(ref this.currentPoint, 655, 746) != startX || ImageLibrary.GetY(ref this.currentPoint, 73, 30) != startY)
            {
                this.GetSpacing();
            }
            this.currentSegment.Add(new ArcEdge(new Point3D(startX, startY, 0.0), new Point3D(endX, endY, 0.0), null));
            // Stored so the next edge can test whether it continues this one.
            this.currentPoint = new Point3D(endX, endY, 0.0);
        }

        public void AddArc(double startX, double startY, double endX, double endY, double centerX, double centerY, bool clockwise)
        {
            if (ImageLibrary.GetY(ref this.currentPoint, 208, 135) != startY || CurvePath.ExtractX(ref this.currentPoint, 512, 613) != startX)
            {
                this.GetSpacing();
            }
            this.currentSegment.Add(new ArcEdge(startX, startY, 0.0, centerX, centerY, 0.0, endX, endY, 0.0, clockwise, null));
            this.currentPoint = new Point3D(endX, endY, 0.0);
        }

        public List<List<Point>> GetDepth()
        {
            List<List<Point>> list = new List<List<Point>>();
            foreach (List<Point3D> list2 in MeshExtensions.ToPointLists(this.segments))
            {
                List<Point> figurePoints = new List<Point>();
                list.Add(figurePoints);
                foreach (Point3D point3D in list2)
                {
                    Point3D point = point3D;
                    // Only two values are read from each point, so depth is dropped.
                    figurePoints.Add(new Point(CurvePath.ExtractX(ref point, 751, 650), ImageLibrary.GetY(ref point, 106, 61)));
                }
            }
            return list;
        }

        public void BeginFigure()
        {
            this.figures = this.GetDepth();
            for (int i = 0; i < this.figures.Count; i++)
            {
                if (this.figures[i].Count == 0)
                {
                    // Decrementing i re-checks the element that shifted into this slot, so runs of
                    // empty lists are all removed.
                    this.figures.RemoveAt(i--);
                }
            }
            // If no figure has points, rowIndex and columnIndex keep their earlier values.
            if (this.figures.Count > 0)
            {
                Rect rect = PointMath.TotalBounds(this.figures);
                this.rowIndex = (int)KeyboardToolWindow.GetRectWidth(ref rect, 875, 796);
                this.columnIndex = (int)PolygonShape.RectValue(ref rect, 97, 64);
            }
        }

        public override List<Point> GetSmoothedFigure(int index)
        {
            // Returns the stored list itself; index must be below figures.Count.
            return this.figures[index];
        }

        public void AddSegments(List<Contour> contours)
        {
            this.segments.AddRange(contours);
            // GetSpacing tests the last contour in the list, which is now the last appended one.
            if (this.currentSegment.Count > 0)
            {
                this.GetSpacing();
            }
        }

        private int id;

        private string name;

        private List<Contour> segments;

        private Contour currentSegment;

        private Point3D currentPoint;

        private string title;

        private Point3D anchor;
    }
}
