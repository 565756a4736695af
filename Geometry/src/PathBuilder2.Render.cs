using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathBuilder2 : ShapeElement
    {
        protected override void RenderSegments()
        {
            if (!this.IsHidden2)
            {
                lock (this)
                {
                    this.IsBusy = true;
                    this.LayoutPasses();
                    if (this.Nodes != null && this.Nodes.Count > 0)
                    {
                        this.color = this.Nodes[0].GetColor();
                    }
                    foreach (SceneModel layer in this.Layers)
                    {
                        if (layer.FillColor != this.strokeColor)
                        {
                            layer.FillColor = this.strokeColor;
                        }
                    }
                    if (this.IsClosed2)
                    {
                        this.RebuildGroups();
                    }
                    foreach (BufferSlice command in this.Commands)
                    {
                        ConstraintFactory.ApplyColor(command, this.strokeColor);
                    }
                    this.IsBusy = false;
                }
                ConstraintFactory.GetActive().Redraw();
            }
        }

        protected override void UpdateColors()
        {
            if (this.Nodes != null && this.Nodes.Count > 0)
            {
                this.color = this.Nodes[0].GetColor();
            }
            foreach (SceneModel layer in this.Layers)
            {
                if (layer.FillColor != this.strokeColor)
                {
                    layer.FillColor = this.strokeColor;
                }
            }
            foreach (BufferSlice command in this.Commands)
            {
                ConstraintFactory.ApplyColor(command, this.strokeColor);
            }
            base.UpdateColors();
        }

        private void ResetAndRedraw()
        {
            this.LayoutPasses();
            ConstraintFactory.GetActive().Redraw();
        }

        private void ComputeMinDistance()
        {
            this.MinDistance = double.MaxValue;
            if (this.Layers.Count > 0)
            {
                foreach (List<List<Polygon2>> group in this.Layers[0].PathGroups)
                {
                    foreach (List<Polygon2> polygons in group)
                    {
                        foreach (Polygon2 polygon in polygons)
                        {
                            foreach (ArcSegment segment in polygon)
                            {
                                Point3D start = segment.GetStartPoint();
                                if (start.Z < this.MinDistance)
                                {
                                    this.MinDistance = segment.GetStartPoint().Z;
                                }
                            }
                            if (polygon.Count > 0 && polygon[polygon.Count - 1].GetEndPoint().Z < this.MinDistance)
                            {
                                this.MinDistance = polygon[polygon.Count - 1].GetEndPoint().Z;
                            }
                        }
                    }
                }
            }
        }

        private List<Point3D> SubdivideCurve(List<Point3D> points, double step)
        {
            List<Point3D> result = new List<Point3D>();
            if (points.Count == 0)
            {
                return points;
            }
            result.Add(points[0]);
            Point3D previous = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                Point3D point = points[i];
                if (Point3DExtensions.Distance3D(previous, point) <= step)
                {
                    previous = point;
                    result.Add(previous);
                }
                else
                {
                    double[] from = new double[]
                    {
                        previous.X,
                        previous.Y,
                        previous.Z
                    };
                    double[] to = new double[]
                    {
                        point.X,
                        point.Y,
                        point.Z
                    };
                    List<double[]> samples = CurveGeometry.ResampleCurve(from, to, step);
                    using (List<double[]>.Enumerator enumerator = samples.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            double[] sample = enumerator.Current;
                            result.Add(new Point3D(sample[0], sample[1], sample[2]));
                        }
                    }
                    result.Add(point);
                    previous = point;
                }
            }
            if (points.Count > 1 && points[0] == points[points.Count - 1])
            {
                previous = points[points.Count - 1];
                Point3D first = points[0];
                if (Point3DExtensions.Distance3D(previous, first) > step)
                {
                    double[] to = new double[]
                    {
                        previous.X,
                        previous.Y,
                        previous.Z
                    };
                    double[] from = new double[]
                    {
                        first.X,
                        first.Y,
                        first.Z
                    };
                    List<double[]> closingSamples = CurveGeometry.ResampleCurve(to, from, step);
                    using (List<double[]>.Enumerator enumerator = closingSamples.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            double[] sample = enumerator.Current;
                            result.Add(new Point3D(sample[0], sample[1], sample[2]));
                        }
                    }
                    result.Add(first);
                }
                else
                {
                    result.Add(previous);
                }
            }
            return result;
        }
    }
}
