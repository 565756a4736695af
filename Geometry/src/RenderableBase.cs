/*
 * Draws vertex arrays through a viewport: Draw builds a transform from the viewport's two matrices
 * and passes it to the virtual DrawVertices, which the base class leaves empty. LineRenderer
 * overrides DrawVertices to draw with a SlimDX Line and reuses Opacity to hold that line's width.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
    public class RenderableBase : IDisposable
    {
        D3DViewportBase viewport;

        public virtual double Opacity
        {
            get { return 1d; }
            set { }
        }

        public RenderableBase(D3DViewportBase viewport)
        {
            this.viewport = viewport;
        }

        public virtual void Dispose()
        {
        }

        public virtual void DrawVertices(Vector3[] vertices, Matrix xfm, Color4 color)
        {
        }

        public void Draw(Vector3[] vertices, Color4 color)
        {
            // The product is ProjectionMatrix() times ProjectionTransform() in that order;
            // swapping the factors changes the result.
            Matrix xfm = viewport.ProjectionMatrix() * viewport.ProjectionTransform();
            this.DrawVertices(vertices, xfm, color);
        }
    }

    public partial class LineRenderer : RenderableBase
    {
        Direct3DRenderer renderer;
        SlimDX.Direct3D9.Line line;

        public override double Opacity
        {
            get { return line.Width; }
            set { line.Width = (float)value; }
        }

        /// <summary>
        /// The line width, the value Opacity holds.
        /// </summary>
        public void SetThickness(double thickness)
        {
            Opacity = thickness;
        }

        public LineRenderer(D3DViewportBase viewport) : base(viewport)
        {
            // Throws InvalidCastException unless the viewport is a Direct3DRenderer.
            this.renderer = (Direct3DRenderer)viewport;
            this.line = new SlimDX.Direct3D9.Line(this.renderer.Width());
            line.Antialias = true;
            line.GLLines = true;
        }

        public override void Dispose()
        {
            if (line != null)
            {
                line.Dispose();
            }
            // After Dispose, line is null, so later DrawVertices calls draw nothing and a second
            // Dispose passes.
            line = null;
        }

        public override void DrawVertices(Vector3[] vertices, Matrix xfm, Color4 color)
        {
            if (line != null)
            {
                line.DrawTransformed(vertices, xfm, color);
            }
        }

        internal static System.String ReadText(System.IO.BinaryReader reader, int key1, int key2) {
            // Reads a length-prefixed string of the kind BinaryWriter.Write(string) produces.
            return reader.ReadString();
        }
    }
}
