/*
 * Draws a vertical color gradient as a mesh of horizontal lines, two vertices per row spanning the
 * renderer's width. Rebuild fills a fresh buffer block with one blended color per row, and it runs
 * again when a color changes, the camera changes, or the renderer's size differs from the last
 * build. Update checks for that resize first. When both colors are equal it only sets the
 * renderer's background color. Otherwise it issues the renderer calls with the depth test disabled
 * and then restores the previous setting.
 */
namespace Geometry
{
    using System;
    using System.Linq;
    using System.Windows.Media;
    using SlimDX;
    using PririTra.Script;

    public class ColorBarRenderer : IDisposable
    {
        private Color startColor;
        private Color endColor;
        private SceneRenderer renderer;
        private BufferManager buffers;
        private BufferSlice slice;

        private int width;
        private int height;

        public Color StartColor
        {
            get => startColor;
            set
            {
                // Comparing first means assigning the same color again does not rebuild the
                // buffers.
                if (startColor != value)
                {
                    startColor = value;
                    Rebuild();
                }
            }
        }

        public Color EndColor
        {
            get => endColor;
            set
            {
                if (endColor != value)
                {
                    endColor = value;
                    Rebuild();
                }
            }
        }


        public ColorBarRenderer(SceneRenderer sceneRenderer)
        {
            renderer = sceneRenderer;
            buffers = null;
            startColor = Color.FromRgb(0x50, 0x50, 0x50);
            endColor = System.Windows.Media.Color.FromRgb(0x99, 0x99, 0x99);
        }

        void OnCameraChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        public void Dispose()
        {
            Release();
        }

        public void Rebuild()
        {
            width = renderer.Width;
            height = renderer.Height + 2;
            // Release disposes the old buffers and removes the camera handler, so the += below
            // leaves exactly one subscription however often Rebuild runs.
            Release();
            renderer.Camera.Changed += OnCameraChanged;
            buffers = renderer.CreateStateBlock();
            slice = buffers.AllocateMesh(height * 2, renderer.SourceBlend, true);
            // Left and right x edges, one unit past half the width after integer division; width
            // 800 gives -401 and 401.
            var topX = -width / 2 - 1;
            var topY = width / 2 + 1;
            // With renderer height 600, height is 602 and the rows run from y = -300 to y = 301.
            var topYpos = -height / 2 + 1;
            var topZBottom = new SlimDX.Vector2(0.5f, 0.0f);
            var topZTop = new SlimDX.Vector2(0.5f, 1.0f);

            var direction = topZTop - topZBottom;
            direction.Normalize();
            var dT = 1.0f / height;
            var topZ = -renderer.Camera.OffsetY;
            var standardY = 0.0f;
            for (var i = 0; i < height; ++i)
            {
                var sample = new SlimDX.Vector2(0.5f, standardY) - topZBottom;
                // direction is (0, 1), so the dot product is just standardY, which is i / height,
                // clamped to 0..1.
                var gY = Vector2.Dot(sample, direction);
                gY = Math.Min(Math.Max(gY, 0f), 1f);
                // Row 0 gets endColor and the last row approaches startColor; with height 602, row
                // 301 has gY 0.5, an even blend of the two.
                var col = startColor * gY + endColor * (1f - gY);

                buffers.UploadData(slice, new[] { new ColoredVertex(new Vector3(topX, topYpos + i, topZ), col), new ColoredVertex(new Vector3(topY, topYpos + i, topZ), col) });
                standardY += dT;
            }
        }

        void Release()
        {
            renderer.Camera.Changed -= OnCameraChanged;
            if (buffers != null)
            {
                buffers.Dispose();
            }
            buffers = null;
        }

        public void Update()
        {
            // width and height keep the sizes from the last rebuild, so a resized renderer
            // triggers a new mesh before anything else runs.
            if (width != renderer.Width || height != renderer.Height + 2)
            {
                Rebuild();
            }
            // Equal colors need no gradient, so the background takes that color and the method
            // returns before touching the buffers or the depth setting.
            if (startColor == endColor)
            {
                if (renderer.BackgroundColor != startColor)
                {
                    renderer.BackgroundColor = startColor;
                }
                return;
            }
            // The depth test is saved and turned off for the calls below, then put back at the
            // end.
            var zEnable = renderer.ZEnable;
            renderer.ZEnable = false;
            renderer.UpdateLightAndScene();
            renderer.UpdateViewAndScene();
            renderer.OnMaterialChanged();
            renderer.OnProjectionUpdated();
            renderer.SetViewport(renderer.Width, renderer.Height, (int)renderer.Camera.OffsetX, (int)renderer.Camera.OffsetY);
            buffers.SetIndexData(slice, renderer.MagFilter);
            renderer.UpdateViewAndProjection();
            renderer.UpdateProjectionAndWorld();
            renderer.ZEnable = zEnable;
        }
    }
}
