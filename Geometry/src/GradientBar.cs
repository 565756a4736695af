using System;
using System.Windows.Media;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// The background gradient of a view drawn on a D3DFontHost: one horizontal line per pixel
    /// row, blended from the start colour at the top to the end colour at the bottom. It is
    /// GridRenderer of version A (D3DViewportBase) and ColorBarRenderer (SceneRenderer) for the
    /// host of the item-based views.
    /// </summary>
    public class GradientBar : IDisposable
    {
        private Color startColor;
        private Color endColor;
        private D3DFontHost host;
        private VertexBufferManager buffers;
        private ResourceHandle lines;
        private int width;
        private int height;

        public GradientBar(D3DFontHost host)
        {
            this.host = host;
            this.buffers = null;
            this.startColor = Color.FromRgb(0x50, 0x50, 0x50);
            this.endColor = Color.FromRgb(0x99, 0x99, 0x99);
        }

        public Color GetStartColor()
        {
            return this.startColor;
        }

        public void SetStartColor(Color value)
        {
            if (value != this.startColor)
            {
                this.startColor = value;
                Rebuild();
            }
        }

        public Color GetEndColor()
        {
            return this.endColor;
        }

        public void SetEndColor(Color value)
        {
            if (value != this.endColor)
            {
                this.endColor = value;
                Rebuild();
            }
        }

        private void OnViewChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Builds the lines again for the current size of the host. Two rows past the view height
        /// are drawn, and Refresh compares against the same +2 so this does not rebuild every
        /// frame.
        /// </summary>
        public void Rebuild()
        {
            this.width = this.host.GetWidth();
            this.height = this.host.GetHeight() + 2;
            Release();
            // Release always unsubscribes first, so this leaves exactly one handler however often
            // Rebuild runs.
            if (this.host.GetView() != null)
                this.host.GetView().SizeChanged += new EventHandler(OnViewChanged);
            this.buffers = this.host.CreateRenderTarget();
            if (this.buffers == null)
                return;
            // Two vertices per row, one at each horizontal edge.
            this.lines = this.buffers.CreateLineMesh(2 * this.height, this.height, true);
            float left = -this.width / 2 - 1;
            float right = this.width / 2 + 1;
            float bottom = -this.height / 2 + 1;
            Vector2 startPoint = new Vector2(0.5f, 0f);
            Vector2 endPoint = new Vector2(0.5f, 1f);
            Vector2 direction = endPoint - startPoint;
            direction.Normalize();
            // Each row advances the blend by 1/height; the weights sum to 1.
            float step = 1.0f / this.height;
            float t = 0.0f;
            ColoredVertex[] vertices = new ColoredVertex[2 * this.height];
            for (int row = 0; row < this.height; row++)
            {
                float weight = Vector2.Dot(new Vector2(0.5f, t) - startPoint, direction);
                weight = Math.Min(Math.Max(weight, 0f), 1f);
                Color color = this.startColor * weight + this.endColor * (1f - weight);
                vertices[2 * row] = new ColoredVertex(new Vector3(left, bottom + row, 0f), color);
                vertices[2 * row + 1] = new ColoredVertex(new Vector3(right, bottom + row, 0f), color);
                t += step;
            }
            this.buffers.SetVertexData<ColoredVertex>(this.lines, vertices);
        }

        /// <summary>
        /// Builds the lines again, as after the view was reset.
        /// </summary>
        public void RebuildLines()
        {
            Rebuild();
        }

        private void Release()
        {
            if (this.host.GetView() != null)
                this.host.GetView().SizeChanged -= new EventHandler(OnViewChanged);
            if (this.buffers != null)
                this.buffers.Dispose();
            this.buffers = null;
        }

        /// <summary>
        /// Draws the gradient, rebuilding it when the host changed size. Equal colours need no
        /// gradient: the plain background colour is used and nothing is drawn.
        /// </summary>
        public void Refresh()
        {
            if (this.width != this.host.GetWidth() || this.height != this.host.GetHeight() + 2)
                Rebuild();
            if (this.startColor == this.endColor)
            {
                if (this.host.GetBackgroundColor() != this.startColor)
                    this.host.SetBackgroundColor(this.startColor);
                return;
            }
            if (this.buffers != null)
                this.buffers.SetIndexRange(this.lines, this.host.GetPrimitiveLines());
        }
    }
}
