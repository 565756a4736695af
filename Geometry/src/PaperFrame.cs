/*
 * Draws a paper sheet as a filled rectangle with an outline, anchored at a single stored origin
 * point. The sheet is 297 by 210 units unless Width or Height is set. Those setters and Origin
 * only change state and set isDirty. The nine-vertex mesh is then rebuilt lazily: OnBoundsChanged
 * or OnResize re-uploads it before drawing, while RaiseChanged reallocates it outright. Each draw
 * issues two ranges from the same mesh: a triangle strip for the fill and a line strip for the
 * border.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Лист
    /// </summary>
    public partial class PaperFrame : ChartElement
    {
        private double width;

        /// <summary>
        /// Write-only; the new width reaches the mesh on the next draw or the next RaiseChanged.
        /// </summary>
        public double Width
        {
            set
            {
                this.width = value;

                isDirty = true;
            }
        }

        private double height;

        public double Height
        {
            set
            {
                this.height = value;

                isDirty = true;
            }
        }

        /// <summary>
        /// Replaces every stored point with this one, so the list keeps exactly one point, which
        /// BuildVertices reads as the lower-left corner.
        /// </summary>
        public Point3D Origin
        {
            set
            {
                points.Clear();
                points.Add(value);
                isDirty = true;
            }
        }

        /// <summary>
        /// Set by the setters and cleared whenever vertices are uploaded, so a draw re-uploads at
        /// most once per change.
        /// </summary>
        bool isDirty = false;

        /// <summary>
        /// Конструктор    
        /// </summary>
        public PaperFrame(BufferManager manager) : base(manager)
        {

            this.width = 297;
            this.height = 210;

            color = Marker.ResolveColor(735, 675);

            // Set before AddPoint so that adding the first point does not start a rebuild before
            // the initial RaiseChanged below.
            isSuspended = true;

            AddPoint(new Point3D(0, 0, 0));
            // Allocates and uploads the first mesh, so it exists before any draw call.
            RaiseChanged();

        }

        protected override void RaiseChanged()
        {
            // Frees the previous mesh before allocating, so repeated calls do not keep older
            // buffers alive.
            context.ReleaseMesh(resources);

            // The count of 9 must match the array length from BuildVertices.
            resources = context.AllocateMesh(9, context.Device2().GetVertexFormat(), true);

            context.UploadData<ColoredVertex>(resources, BuildVertices());

            isDirty = false;

            base.RaiseChanged();
        }

        public override void Refresh()
        {
            base.Refresh();

            bounds = Layer3.ComputeBounds(0x2F, 0x1F);
        }

        protected override void OnInvalidated()
        { }


        /// <summary>
        /// Re-uploads into the existing nine-vertex buffer without reallocating it, which works
        /// only because the vertex count never changes.
        /// </summary>
        void UpdateVertices()
        {
            context.UploadIndexData<ColoredVertex>(resources, BuildVertices());
            isDirty = false;
        }

        /// <summary>
        /// With origin (10, 20) and the default 297 by 210, the corners are (10, 20), (307, 20),
        /// (10, 230) and (307, 230).
        /// </summary>
        ColoredVertex[] BuildVertices()
        {
            System.Windows.Media.Color outlineColor = OperationList.GetOutlineColor(0xEF, 0x91);

            Point3D origin = points.First();

            ColoredVertex[] solid = new ColoredVertex[9];

            // Vertices 0–3 go top-left, bottom-left, top-right, bottom-right, an order that lets a
            // triangle strip cover the rectangle with two triangles.
            solid[0] = new ColoredVertex(new Point3D(origin.X, origin.Y + this.height, 0), color);

            solid[1] = new ColoredVertex(new Point3D(origin.X, origin.Y, 0), color);

            solid[2] = new ColoredVertex(new Point3D(origin.X + this.width, origin.Y + this.height, 0), color);

            solid[3] = new ColoredVertex(new Point3D(origin.X + this.width, origin.Y, 0), color);

            // Vertices 4–8 walk the border and end on the starting corner, so a line strip through
            // them closes the outline.
            solid[4] = new ColoredVertex(new Point3D(origin.X, origin.Y, 0), outlineColor);

            solid[5] = new ColoredVertex(new Point3D(origin.X, origin.Y + this.height, 0), outlineColor);

            solid[6] = new ColoredVertex(new Point3D(origin.X + this.width,
                                                         origin.Y + this.height, 0), outlineColor);

            solid[7] = new ColoredVertex(new Point3D(origin.X + this.width, origin.Y, 0), outlineColor);

            solid[8] = new ColoredVertex(new Point3D(origin.X, origin.Y, 0), outlineColor);

            return solid;
        }




        protected override void OnBoundsChanged()
        {
            if (isVisible)
            {
                if (isDirty)
                {
                    UpdateVertices();
                }

                // Draws without its own transform, using whatever matrix is current.
                context.SetVertexRange(resources, context.Device2().GetTriangleStrip(), 0, 2);

                context.SetVertexRange(resources, context.Device2().GetLineStrip(), 4, 4);
            }
        }

        protected override void OnResize(double dx, double dy)
        {
            if (isVisible)
            {
                if (isDirty)
                {
                    UpdateVertices();
                }

                // Starts from zero, so the translation equals (dx, dy) and nothing stored in the
                // element changes.
                Point3D origin = new Point3D(0, 0, 0);

                // This shifts only the local offset used for the translation. The vertices
                // already include the stored origin, which is not moved.
                origin.X += dx;

                origin.Y += dy;

                // The push here and the pop at the end restore the caller's matrix, so this
                // transform affects only the two draws between them.
                context.Device2().PushMatrix();

                context.Device2().LoadIdentity();

                // Applies the resize offset, then the viewport offset, then the zoom, which is
                // used for both X and Y while Z is scaled by 0.
                context.Device2().Translate(origin);

                context.Device2().Translate(context.Device2().GetViewport().GetOffset());

                context.Device2().Scale(context.Device2().GetViewport().GetZoom(), context.Device2().GetViewport().GetZoom(), 0);

                context.Device2().ApplyMatrix();

                context.SetVertexRange(resources, context.Device2().GetTriangleStrip(), 0, 2);

                context.SetVertexRange(resources, context.Device2().GetLineStrip(), 4, 4);

                context.Device2().PopMatrix();
            }
        }
    }
}
