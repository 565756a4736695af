/*
 * Builds a surface of latitude bands scaled by Rad, with Y as the up axis and each unit normal
 * pointing the same way as its point. Each band covers only longitudes pi to 2 pi, so the result
 * is half a revolution around Y. Initialize first generates lower and upper point pairs per
 * column, alternating their order. It then walks those pairs to emit two triangles per quad,
 * skipping the step that would join neighbouring bands. The setters take effect only at the next
 * Initialize.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public partial class TorusMeshBuilder : MeshBuilder
    {
        #region PrivateValues

        /// <summary>
        /// Radius applied to every point; it is zero until SetScale, so all points collapse onto
        /// the origin while the normals stay unit length.
        /// </summary>
        private double Rad;
        private double lines;
        private double columns;
        #endregion

        #region public interface

        public void SetRingCount(int count)
        {
            lines = count;
        }

        public void SetSegmentCount(int count)
        {
            columns = count;
        }

        public TorusMeshBuilder(BufferManager ohwnd)
            : base(ohwnd)
        {
            // Gives 36 bands of 5 degrees of latitude each, and longitude steps of 10 degrees.
            lines = columns = 36;
        }

        #endregion

        #region public methods

        public override void Initialize()
        {
            triangles.Clear();
            positions.Clear();
            normals.Clear();

            var points = new List<SlimDX.Vector3>();
            var pointNormals = new List<SlimDX.Vector3>();
            // Band i spans latitudes from -pi/2 + i*pi/lines to one step higher. Zero lines
            // produces no points, and the quad loop then does nothing.
            for (int i = 0; i < lines; i++)
            {
                double Lat0 = -Math.PI / 2 + i * Math.PI / lines;
                double Lat1 = Lat0 + Math.PI / lines;
                double Zr0 = Math.Cos(Lat0);
                double Zr1 = Math.Cos(Lat1);
                double Z0 = Math.Sin(Lat0);
                double Z1 = Math.Sin(Lat1);
                bool forward = true;
                // j runs from columns/2 to columns inclusive: for 36 columns that is 18 to 36,
                // i.e. 19 columns and 38 points per band. forward resets to true at the start of
                // each band.
                for (int j = (int)columns / 2; j <= columns; j++)
                {
                    double Lng = j * 2 * Math.PI / columns;
                    double x0 = Zr0 * Math.Cos(Lng);
                    double y0 = Zr0 * Math.Sin(Lng);
                    double x1 = Zr1 * Math.Cos(Lng);
                    double y1 = Zr1 * Math.Sin(Lng);
                    // Each column pushes a pair of lower and upper points, swapping their order
                    // every other column; the quad loop below reads odd columns in reverse.
                    if (forward)
                    {
                        pointNormals.Add(new SlimDX.Vector3((float)x0, (float)Z0, (float)y0));
                        points.Add(new SlimDX.Vector3((float)(Rad * x0), (float)(Rad * Z0), (float)(Rad * y0)));
                        pointNormals.Add(new SlimDX.Vector3((float)x1, (float)Z1, (float)y1));
                        points.Add(new SlimDX.Vector3((float)(Rad * x1), (float)(Rad * Z1), (float)(Rad * y1)));
                    }
                    else
                    {
                        pointNormals.Add(new SlimDX.Vector3((float)x1, (float)Z1, (float)y1));
                        points.Add(new SlimDX.Vector3((float)(Rad * x1), (float)(Rad * Z1), (float)(Rad * y1)));
                        pointNormals.Add(new SlimDX.Vector3((float)x0, (float)Z0, (float)y0));
                        points.Add(new SlimDX.Vector3((float)(Rad * x0), (float)(Rad * Z0), (float)(Rad * y0)));
                    }
                    forward = !forward;
                }
            }

            // Each step consumes one point pair and builds two triangles from it and the next
            // pair; quads never span from the end of one band to the start of the next.
            int perBand = 2 * ((int)columns - (int)columns / 2 + 1);
            // u stops at Count - 4 so that u + 3 stays in range.
            for (int u = 0; u <= points.Count - 4; u += 2)
            {
                // u is the last pair of a band; with 38 points per band, u = 36 and u = 74 are
                // skipped.
                if ((u + 2) % perBand == 0)
                {
                    continue;
                }

                // Odd quads within a band hold their points in reversed order.
                bool odd = u % perBand % 4 == 2;
                // After undoing the swap, every quad resolves to lower k, upper k, upper k+1,
                // lower k+1, so the triangles (p0, p1, p2) and (p2, p3, p0) keep one winding
                // across the band.
                int p0 = odd ? u + 1 : u;
                int p1 = odd ? u : u + 1;
                int p2 = odd ? u + 3 : u + 2;
                int p3 = odd ? u + 2 : u + 3;

                var t = new GeometryBuffer();
                triangles.Add(t);
                t.Corner1 = points[p0];
                t.Corner4 = pointNormals[p0];
                t.Corner2 = points[p1];
                t.Corner5 = pointNormals[p1];
                t.Corner3 = points[p2];
                t.Corner6 = pointNormals[p2];

                t = new GeometryBuffer();
                triangles.Add(t);
                t.Corner1 = points[p2];
                t.Corner4 = pointNormals[p2];
                t.Corner2 = points[p3];
                t.Corner5 = pointNormals[p3];
                t.Corner3 = points[p0];
                t.Corner6 = pointNormals[p0];
            }

            base.Initialize();
        }

        public void SetScale(double scale)
        {
            Rad = scale;
        }
        #endregion
    }
}
