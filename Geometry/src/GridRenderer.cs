/*
 * Draws a vertical color gradient behind the scene as a stack of horizontal colored lines at the
 * camera's far plane, one line per viewport row plus two. Changing either color, or a camera view
 * change, rebuilds the lines. Refresh also rebuilds them when the device size no longer matches.
 * It then either sets a plain background color or draws the lines with lighting off, under an
 * identity, viewport-sized transform. BuildVertices and ClearBackgroundGrid share the geometry
 * object and the ViewChanged subscription, which is removed before each rebuild so the handler
 * stays attached once.
 */
using System;
using System.Windows.Media;

using SlimDX;

namespace Geometry
{
    //-----------------------------------------------------------
    // Draws a shaded background behind the scene
    public partial class GridRenderer : IDisposable
    {
        private System.Windows.Media.Color backgroundColor;
        private System.Windows.Media.Color gridColor;

        //Graphics device where all desired items are drawn
        private D3DViewportBase device;
        //Geometry containing background
        private GeometryManager geometry;
        private BufferSlot gridSlot;
        private int gridWidth;
        private int gridHeight;

        //-----------------------------------------------------------
        // color properties

        public System.Windows.Media.Color BaseColor
        {
            get
            {
                return this.backgroundColor;
            }
            set
            {
                // Assigning the current color again skips the rebuild of vertex data.
                if (value != this.backgroundColor)
                {
                    this.backgroundColor = value;
                    BuildVertices();
                }
            }
        }

        public System.Windows.Media.Color HighlightColor
        {
            get
            {
                return this.gridColor;
            }
            set
            {
                if (value != this.gridColor)
                {
                    this.gridColor = value;
                    BuildVertices();
                }
            }
        }

        // constructor

        public GridRenderer(D3DViewportBase dev)
        {
            device = dev;
            // Geometry stays null until the first BuildVertices; a size mismatch on the first
            // Refresh normally triggers it.
            geometry = null;

            backgroundColor = Color.FromRgb(0x50, 0x50, 0x50);
            gridColor = Color.FromRgb(0x99, 0x99, 0x99);
        }

        //-----------------------------------------------------------
        // updates grid size when ViewChanged from camera
        private void ViewChanged(object sender, EventArgs e)
        {
            BuildVertices();
        }

        //-----------------------------------------------------------
        // Disposes of any used resources
        public void Dispose()
        {
            ClearBackgroundGrid();
        }
 
        //-----------------------------------------------------------
        // called when something happens to change grid size
        public void BuildVertices()
        {
            float xstart, xend, ystart, zstart;
            float ystep;

            gridWidth = device.Width();
            // The two extra rows let the lines extend past the top and bottom of the viewport.
            gridHeight = device.Height() + 2;

            // Dispose the old geometry and detach the handler first, so repeated rebuilds neither
            // leak geometry nor subscribe twice.
            ClearBackgroundGrid();
            device.Camera().ViewChanged += new EventHandler(ViewChanged);

            //construct a vertex segment for the lines
            geometry = device.CreateState();
            // Room for two endpoints per horizontal line.
            gridSlot = geometry.CreateVertexSegment(2 * gridHeight, device.VertexFormat(), true);
            //--Center the grid vertically around the origin
            xstart = -gridWidth / 2 - 1;
            xend = gridWidth / 2 + 1;
            // Integer division centers the rows: for a height of 100, gridHeight is 102 and lines
            // run from y = -50 to 51; a width of 200 gives x from -101 to 101.
            ystart = -gridHeight / 2 + 1;

            Vector2 backgroundPoint = new Vector2(0.5f, 0f);
            Vector2 gridPoint = new Vector2(0.5f, 1.0f);

            Vector2 deltavector = gridPoint - backgroundPoint;
            // The gradient direction normalizes to (0, 1), so the dot product below reduces to
            // ygrid.
            deltavector.Normalize();

            ystep = 1.0f / gridHeight;
            // Lines sit at the far plane so they lie behind other scene geometry.
            zstart = -device.Camera().FarPlane;
            float ygrid = 0.0f;
            for (int j = 0; j < gridHeight; j++)
            {
                Vector2 s = new Vector2(0.5f, ygrid);
                Vector2 t = s - backgroundPoint;
                float rad2 = Vector2.Dot(t, deltavector);

                //blend the two colors per y value
                rad2 = Math.Min(Math.Max(rad2, 0f), 1f);
                // The bottom line (rad2 = 0) is pure gridColor, fading toward backgroundColor at
                // the top.
                Color c = backgroundColor * rad2 + gridColor * (1.0f - rad2);

                //set the points
                ColoredVertex[] line = new ColoredVertex[2];
                line[0] = new ColoredVertex(new Vector3(xstart, ystart + j, zstart), c);
                line[1] = new ColoredVertex(new Vector3(xend, ystart + j, zstart), c);
                geometry.UploadData<ColoredVertex>(gridSlot, line);

                ygrid += ystep;
            }
        }

        private void ClearBackgroundGrid()
        {
            device.Camera().ViewChanged -= new EventHandler(ViewChanged);
            if (geometry != null)
            {
                geometry.Dispose();
            }
            geometry = null;
        }

        public void Refresh()
        {
            //check to make sure we need to update grid
            if (gridWidth != device.Width() ||
                gridHeight != device.Height() + 2)
            {
                BuildVertices();
            }

            //a single color needs no gradient, only the plain background
            if (backgroundColor == gridColor)
            {
                // When both colors match, the device background alone is enough and no lines are
                // drawn.
                if (device.BackgroundColorValue() != backgroundColor)
                {
                    device.SetBackgroundColor(backgroundColor);
                }
                return;
            }

            // Lighting state is saved so the unlit gradient colors are not altered, then restored
            // after drawing.
            var oldLighting = device.LightingEnabled();
            device.LightingEnabled(false);
            device.SaveTransforms();
            device.LoadIdentity();
            device.PushMatrix();
            device.StoreWorldTransform();
            // The viewport transform maps vertex coordinates to pixel units, matching the grid's
            // width and height.
            device.SetViewportTransform(device.Width(), device.Height(), (int)device.Camera().NearPlane, (int)device.Camera().FarPlane);

            geometry.SetTopology(gridSlot, device.LineTopology());
            device.FlushGeometry();

            //reset to old states
            device.PopMatrix();
            device.LightingEnabled(oldLighting);
        }
    }
}
