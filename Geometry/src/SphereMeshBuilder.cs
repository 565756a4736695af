/*
 * Builds a sphere mesh as latitude bands crossed by longitude columns. MarkDirty clears Faces,
 * Positions and Normals, computes each grid point's unit vector and its radius-scaled position,
 * then joins adjacent columns into two-triangle quads carrying both, and calls the base MarkDirty
 * last. The setters only store values for the next MarkDirty.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using SlimDX;

    public partial class SphereMeshBuilder : MeshBuilder3
    {
        /// <summary>
        /// Stays 0 until Radius is called; until then every position is the origin.
        /// </summary>
        private double radius;
        private double slices;
        private double stacks;

        public int Slices
        {
            set
            {
                this.slices = value;
            }
        }

        public int Stacks
        {
            set
            {
                this.stacks = value;
            }
        }

        public SphereMeshBuilder(VertexBufferManager manager) : base(manager)
        {
            this.slices = this.stacks = 36d;
        }

        public override void MarkDirty()
        {
            this.Faces.Clear();
            this.Positions.Clear();
            this.Normals.Clear();
            var plusPoints = new List<Vector3>();
            var vectors = new List<Vector3>();
            // Bands run from -π/2 to π/2, each π / slices high; c and d are a band's edge heights
            // and a and b their ring radii. Zero slices yields no faces.
            for (var i = 0; i < this.slices; i++)
            {
                var alpha = -Math.PI / 2 + i * Math.PI / this.slices;
                var beta = alpha + Math.PI / this.slices;
                var a = Math.Cos(alpha);
                var b = Math.Cos(beta);
                var c = Math.Sin(alpha);
                var d = Math.Sin(beta);

                var lowerFirst = true;
                // gamma covers π to 2π, so only that half of each ring is built; 36 stacks give 19
                // columns, 38 points per band.
                for (var j = (int)this.stacks / 2; j <= this.stacks; j++)
                {
                    var gamma = j * 2 * Math.PI / this.stacks;
                    var x = a * Math.Cos(gamma);
                    var z = a * Math.Sin(gamma);
                    var x2 = b * Math.Cos(gamma);
                    var z2 = b * Math.Sin(gamma);

                    // The order of the lower and upper points alternates per column; the quad
                    // loop below reads odd columns in reverse so every quad keeps one winding.
                    if (lowerFirst)
                    {
                        // vectors holds unit normals, and plusPoints holds the same directions
                        // scaled by radius.
                        vectors.Add(new Vector3((float)x, (float)c, (float)z));
                        plusPoints.Add(new Vector3((float)(this.radius * x), (float)(this.radius * c), (float)(this.radius * z)));

                        vectors.Add(new Vector3((float)x2, (float)d, (float)z2));
                        plusPoints.Add(new Vector3((float)(this.radius * x2), (float)(this.radius * d), (float)(this.radius * z2)));
                    }
                    else
                    {
                        vectors.Add(new Vector3((float)x2, (float)d, (float)z2));
                        plusPoints.Add(new Vector3((float)(this.radius * x2), (float)(this.radius * d), (float)(this.radius * z2)));

                        vectors.Add(new Vector3((float)x, (float)c, (float)z));
                        plusPoints.Add(new Vector3((float)(this.radius * x), (float)(this.radius * c), (float)(this.radius * z)));
                    }

                    lowerFirst = !lowerFirst;
                }
            }
            // Each quad takes four consecutive points, so points are consumed two at a time.
            // Quads never span from the end of one band to the start of the next.
            var perBand = 2 * ((int)this.stacks - (int)this.stacks / 2 + 1);
            for (var i = 0; i <= plusPoints.Count - 4; i += 2)
            {
                if ((i + 2) % perBand == 0)
                {
                    continue;
                }

                // Odd quads within a band hold their points in reversed order.
                var odd = i % perBand % 4 == 2;
                var p0 = odd ? i + 1 : i;
                var p1 = odd ? i : i + 1;
                var p2 = odd ? i + 3 : i + 2;
                var p3 = odd ? i + 2 : i + 3;

                // Triangles p0, p1, p2 and p2, p3, p0 share the p0 to p2 diagonal; Corner1 to
                // Corner3 take positions, and Corner4 to Corner6 the matching unit vectors.
                var f = new GeometryBundle();
                this.Faces.Add(f);
                f.Corner1 = plusPoints[p0];
                f.Corner4 = vectors[p0];
                f.Corner2 = plusPoints[p1];
                f.Corner5 = vectors[p1];
                f.Corner3 = plusPoints[p2];
                f.Corner6 = vectors[p2];

                f = new GeometryBundle();
                this.Faces.Add(f);
                f.Corner1 = plusPoints[p2];
                f.Corner4 = vectors[p2];
                f.Corner2 = plusPoints[p3];
                f.Corner5 = vectors[p3];
                f.Corner3 = plusPoints[p0];
                f.Corner6 = vectors[p0];
            }

            base.MarkDirty();
        }

        public void Radius(double radius)
        {
            this.radius = radius;
        }
    }
}
