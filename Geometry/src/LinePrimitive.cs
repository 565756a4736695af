/*
 * Draws vertex lists as antialiased lines through a SlimDX Direct3D9 Line and exposes that line's
 * width as the primitive's Scale. The constructor casts the scene renderer to Direct3D9Renderer,
 * so it throws an InvalidCastException when given any other renderer type. Once disposed, the
 * primitive draws nothing.
 */
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
    public partial class LinePrimitive : RenderPrimitive
    {
        Direct3D9Renderer renderer = null;

        Line line;

        /// <summary>
        ///     Gets or sets the line width for this effect.
        /// </summary>
        public override double Scale
        {
            get
            {
                return line.Width;
            }
            set
            {
                this.line.Width = (float)value;
            }
        }

        public LinePrimitive(SceneRenderer sceneRenderer)
            : base(sceneRenderer)
        {
            renderer = (Direct3D9Renderer)sceneRenderer;
            this.line = new Line(this.renderer.Width);
            line.Antialias = true;
            line.GLLines = true;
        }

        public override void Dispose()
        {
            if (line != null)
                line.Dispose();

            // Clearing the field makes a second Dispose skip the native release, and makes
            // DrawVertices return without drawing.
            line = null;
        }

        public override void DrawVertices(SlimDX.Vector3[] vertices, SlimDX.Matrix transform, SlimDX.Color4 color)
        {
            if (this.line != null)
            {
                // The vertices are drawn after transformation by the matrix that
                // RenderPrimitive.Draw passes in.
                this.line.DrawTransformed(vertices, transform, color);
            }
        }
    }
}
