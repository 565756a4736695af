/*
 * Wraps a CompositeShape2 triangle mesh for scripts and passes selection, name and z-order
 * straight through to it. New triangles go into the last part list, and get_triangle reads them
 * back through one flat index that runs across the output lists in order. Transforms are applied
 * directly to the shape.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System;
using Geometry;
namespace PririTra.Script
{
    public partial class Face3D : Shape
    {
        private CompositeShape2 faces;

        public int count
        {
            get
            {
                // Adds up the sizes of all part lists, so parts of 4 and 3 triangles give 7, and
                // no parts gives 0.
                int count;
                if (faces.GetParts().Count == 0)
                    return 0;
                count = faces.GetParts()[0].Count;
                for (int a = 1; a < faces.GetParts().Count; a++)
                    count += faces.GetParts()[a].Count;
                return count;
            }
        }

        public override bool is_selected
        {
            get { return faces.GetIsVisible(); }
            set { faces.SetIsVisible(value); }
        }

        public override object reference { get { return faces; } }

        public override object name { get { return faces.GetName(); } }

        public override object type { get { return typeof(CompositeShape2).FullName; } }

        public override int handle { get { return faces.GetZOrder(); } set { faces.SetZOrder(value); } }

        public Face3D(Layer l, PathNode s)
            : base(l, s)
        {
            faces = (CompositeShape2)s;
        }

        private Script.Point3 from3d(Point3D p)
        {
            return new Script.Point3(p.X, p.Y, p.Z);
        }

        private Point3D to3d(Point3 p)
        {
            return new Point3D(p.x, p.y, p.z);
        }

        public Script.Point3[] get_triangle(int index)
        {
            int tot = index;
            Facet triangle = null;
            // Walks the flat index across the lists: with output lists of sizes 4 and 3, index 5
            // skips the first list (tot becomes 1) and picks element 1 of the second.
            foreach (var tri in faces.GetOutputs())
            {
                if (tot < tri.Count)
                {
                    triangle = tri[tot];
                    break;
                }
                else
                    tot -= tri.Count;
            }

            // An index past the total leaves triangle null, so an empty array comes back instead
            // of an exception.
            if (triangle != null)
                return new[] { from3d(triangle.GetVertexA()), from3d(triangle.GetVertexB()), from3d(triangle.GetVertexC()) };
            else
                return new Script.Point3[] {};
        }

        public void add_triangles(IEnumerable<Point3> points)
        {

            // A point count not divisible by three adds nothing (7 points, for example), while 6
            // points make two facets.
            if (points.Count() % 3 != 0)
                return;

            Layer2 n = null;

            if (faces.GetParts().Count == 0)
            {
                n = new Layer2();
                faces.GetParts().Add(n);
            }
            else
            {
                n = faces.GetParts()[faces.GetParts().Count - 1];
            }

            var pts = points.ToArray();
            for (int i = 0; i < pts.Length - 2; i += 3)
            {
                Facet triangle = new Facet(to3d(pts[i]), to3d(pts[i + 1]), to3d(pts[i + 2]));

                n.Add(triangle);
            }
            // Runs once, after all the new facets are added, and attaches the part using the
            // shape's current style and renderer.
            n.RebuildVertices();
            n.Attach(faces.GetStyle(), faces.GetRenderer());
        }

        public void multiply(Matrix3 m)
        {
            faces.ApplyTransform((Matrix3D)m.reference);
        }
    }
}
