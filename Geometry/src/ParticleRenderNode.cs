/*
 * Draws a single colored line segment between the shape's first two points. Commit rebuilds a
 * two-vertex buffer from Points and FillColor before the base commit runs. OnInvalidate submits
 * that buffer with line-list topology, and GetBounds3D reports the axis-aligned box the two points
 * span.
 */
namespace Geometry
{
    using System;
    using System.Drawing.Printing;
    using System.Windows.Media.Media3D;

    public class ParticleRenderNode : Shape2
    {
        public ParticleRenderNode(string name, GeometryManager context) : base(name, context, true)
        {
            this.LayoutState = ShapeKind.Line;
        }

        public override bool Commit()
        {
            // Frees the segment from any earlier commit before a fresh one replaces it in Brush.
            this.Context.ReleaseSegment(this.Brush);
            this.Brush = this.Context.CreateVertexSegment(2, this.Context.Device().VertexPool(), false);
            this.Context.UploadData<ColoredVertex>(this.Brush, new ColoredVertex[] { new ColoredVertex(this.Points[0], this.FillColor), new ColoredVertex(this.Points[1], this.FillColor) });
            return base.Commit();
        }

        protected override Rect3D GetBounds3D()
        {
            // The box is the minimum corner plus the absolute extents, so points (1,5,0) and
            // (3,2,4) give location (1,2,0) and size (2,3,4).
            Point3D location = new Point3D(Math.Min(this.Points[0].X, this.Points[1].X), Math.Min(this.Points[0].Y, this.Points[1].Y), Math.Min(this.Points[0].Z, this.Points[1].Z));
            Size3D size = new Size3D(Math.Abs((double) (this.Points[0].X - this.Points[1].X)), Math.Abs((double) (this.Points[0].Y - this.Points[1].Y)), Math.Abs((double) (this.Points[0].Z - this.Points[1].Z)));
            return new Rect3D(location, size);
        }

        protected override void OnInvalidate()
        {
            this.Context.SetTopology(this.Brush, this.Context.Device().LineListTopology());
        }

        internal static string[] GetEnumNames(Type enumType, int key1, int key2)
        {
            return Enum.GetNames(enumType);
        }

        internal static void SetDocumentName(PrintDocument document, string name, int key1, int key2)
        {
            document.DocumentName = name;
        }
    }
}
