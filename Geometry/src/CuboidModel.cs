/*
 * Builds box geometry aligned to the axes from a Rect3D and keeps the pieces that draw it. The
 * static BuildCuboid factory constructs a model, whose constructor takes the device from the
 * GeometryManager and creates a BufferPool from it. The factory then adds Connector parts
 * according to the RenderMode: two line strips for Wireframe, or one 36-vertex triangle list for
 * Shaded (with normals for each face) or Flat (position and color only). Each part gets a
 * primitive type, then a segment from the host sized to its vertex array, then its vertex data.
 * Refresh calls Propagate on every part, and Dispose hands each part's segment back to that same
 * host before disposing the pool.
 */
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class CuboidModel : System.IDisposable
    {
        
        /// <summary>
        /// Device taken from the host at construction; the constructor uses it to create Buffer.
        /// </summary>
        protected D3DViewportBase Context;
        /// <summary>
        /// GeometryManager that hands out and takes back vertex segments: BuildCuboid creates
        /// segments and uploads data through it, and Dispose releases each part's Anchor through
        /// it.
        /// </summary>
        protected GeometryManager Host;


        /// <summary>
        /// Pool created from Context in the constructor; Dispose releases any part's Target into it
        /// and then, as its last step, calls DisposeAll on it.
        /// </summary>
        protected BufferPool Buffer;
        /// <summary>
        /// RenderMode given to the constructor and stored as is; BuildCuboid picks which parts to
        /// build from its own kind argument, which is the same value.
        /// </summary>
        protected RenderMode Kind;

        /// <summary>
        /// Drawable pieces of the model, in the order they were added; Refresh and Dispose both
        /// walk this list.
        /// </summary>
        protected System.Collections.Generic.List<Connector> Parts;


        /// <summary>
        /// Returns 0 here; being virtual, a derived class can supply its own value.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual int Handle()
        {
                return 0;
        }


        /// <summary>
        /// Also returns 0 in this class and is virtual, so a derived class can override it.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual int Material()
        {
            return 0;
        }

        
        /// <summary>
        /// Returns the Parts list itself, not a copy, so BuildCuboid's Add calls through it land in
        /// the list that Dispose and Refresh iterate.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual System.Collections.Generic.List<Connector> Items()
        {
            return Parts;
        }


        /// <summary>
        /// Parts starts empty, so a model made only through this constructor draws nothing until
        /// parts are added.
        /// </summary>
        public CuboidModel(GeometryManager host, RenderMode kind)
        {

            this.Context = host.Device();
            Kind = kind;
            Host = host;
            // Needs Context to be set on the line above; swapping the two lines would call
            // CreateTexture on a null field.
            Buffer = this.Context.CreateTexture();
            Parts = new System.Collections.Generic.List<Connector>();

        }



        
        /// <summary>
        /// Releases resources in two stages: for each part, its Anchor segment goes back to Host
        /// and, when present, its Target goes back to Buffer; only after every part is handled is
        /// the pool itself disposed.
        /// </summary>
        public virtual void Dispose()
        {
            Connector part;

            foreach (var s in Parts)
            {
                part = s;

                // Every part's Anchor is passed back, since BuildCuboid sets one on each part it
                // creates; Target is optional and is checked first.
                Host.ReleaseSegment(part.Anchor);

                if (part.Target != null)
                {
                    Buffer.Release(part.Target);
                }
            }

            // Runs after the loop so every Target has been released into the pool before the pool
            // is torn down.
            Buffer.DisposeAll();

        }
        
        /// <summary>
        /// Calls Propagate on each part in list order; for an empty list, such as a model whose
        /// kind matched none of the build branches, it does nothing.
        /// </summary>
        public void Refresh()
        { 
            foreach (Connector li in Parts)
            {
                li.Propagate();
            }
        }

        
        /// <summary>
        /// Creates a model and fills it according to kind: Wireframe adds two parts, Shaded and
        /// Flat add one each, and any other RenderMode value returns the model with no parts. Every
        /// vertex gets the color int unchanged. Corner coordinates are X or X+SizeX, Y or Y+SizeY,
        /// and Z or Z+SizeZ; for X=0, Y=0, Z=0, SizeX=2, SizeY=3, SizeZ=4 the corners span (0,0,0)
        /// to (2,3,4).
        /// </summary>
        public static CuboidModel BuildCuboid(GeometryManager host, System.Windows.Media.Media3D.Rect3D bounds, RenderMode kind, int color = -13158601)
        {

            CuboidModel model = new CuboidModel(host, kind);

            // Wireframe draws all twelve box edges as two line strips of eight points each.
            if (kind == RenderMode.Wireframe)
            {
                // Each part follows the same order: create, add to the model, set the primitive,
                // set the anchor segment, upload.
                Connector part = new Connector(host);
                model.Items().Add(part);
                part.SetPrimitive(host.Device().LineStripType());
                // This strip goes round the bottom square (y = Y) from (X,Y,Z) and back to it,
                // rises to (X,Y+SizeY,Z), runs along z at the top, and drops to (X,Y,Z+SizeZ):
                // seven edges. With the example bounds the points are (0,0,0) (2,0,0) (2,0,4)
                // (0,0,4) (0,0,0) (0,3,0) (0,3,4) (0,0,4).
                ColoredVertex[] vertices = new ColoredVertex[]{
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color)
                };

                // The segment is sized from vertices.Length, 8 here, and UploadData is given
                // part.Anchor, so the upload has to come after SetAnchor.
                part.SetAnchor(model.Host.CreateVertexSegment(vertices.Length, host.Device().VertexFormat(), true));
                model.Host.UploadData(part.Anchor, vertices);

                // Reuses the local part variable; the first part is already in the model's list,
                // so overwriting the local loses nothing.
                part = new Connector(host);
                model.Items().Add(part);
                part.SetPrimitive(host.Device().LineStripType());
                // All eight entries are reassigned, so no point from the first strip remains in
                // the array. This path adds the five missing edges: the two vertical edges at x =
                // X+SizeX, the top edge along z at x = X+SizeX, and both top edges along x. The
                // bottom edge along z at X+SizeX and the top edge along z at X are traced a second
                // time.
                vertices[0] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color);
                vertices[1] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color);
                vertices[2] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color);
                vertices[3] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color);
                vertices[4] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color);
                vertices[5] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color);
                vertices[6] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color);
                vertices[7] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color);

                // Same segment size and upload order as the first strip.
                part.SetAnchor(model.Host.CreateVertexSegment(vertices.Length, host.Device().VertexFormat(), true));
                model.Host.UploadData(part.Anchor, vertices);
            }
            else if (kind == RenderMode.Shaded)
            {
                // Shaded builds one triangle list whose vertices carry a normal as well as a
                // position and color.
                Connector part = new Connector(host);
                model.Items().Add(part);
                part.SetPrimitive(host.Device().TriangleListType());
                // Each group of six vertices is one face, and every vertex in it carries that
                // face's normal. Each face uses its own copies of the corners so normals are not
                // shared across edges. In order: y = Y face with (0,-1,0), y = Y+SizeY face with
                // (0,1,0), x = X with (-1,0,0), x = X+SizeX with (1,0,0), z = Z with (0,0,-1),
                // and z = Z+SizeZ with (0,0,1).
                ColoredSegment[] vertices = new ColoredSegment[]{
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, -1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, -1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, -1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, -1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, -1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, -1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 1, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(-1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(-1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(-1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(-1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(-1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(-1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(1, 0, 0), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 0, -1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 0, -1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 0, -1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 0, -1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 0, -1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), new System.Windows.Media.Media3D.Point3D(0, 0, -1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 0, 1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 0, 1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 0, 1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 0, 1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 0, 1), color),
                    new ColoredSegment(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new System.Windows.Media.Media3D.Point3D(0, 0, 1), color)
                };

                // This branch takes its segment from CreateTextureSegment, while the Wireframe and
                // Flat branches use CreateVertexSegment. The count is 36, for six faces of two
                // triangles each.
                part.SetAnchor(model.Host.CreateTextureSegment(vertices.Length, host.Device().VertexFormat(), true));
                model.Host.UploadData(part.Anchor, vertices);
            }

            // This is a plain if rather than an else-if, but kind can equal only one value, so at
            // most one of the three branches runs.
            if (kind == RenderMode.Flat)
            {
                Connector part = new Connector(host);
                model.Items().Add(part);
                part.SetPrimitive(host.Device().TriangleListType());
                // Same 36 positions in the same face order as the Shaded branch, without normals.
                // Each face lists a, b, c and then c, d, a, giving two triangles that share the
                // diagonal a-c. For the example bounds the first face is (0,0,0) (2,0,0) (2,0,4)
                // and (2,0,4) (0,0,4) (0,0,0).
                ColoredVertex[] vertices = new ColoredVertex[]{
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),

                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),

                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),

                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),

                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z), color),

                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
                    new ColoredVertex(new System.Windows.Media.Media3D.Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color)
                };


                // Same create-then-upload order as the other branches, with 36 vertices.
                part.SetAnchor(model.Host.CreateVertexSegment(vertices.Length, host.Device().VertexFormat(), true));
                model.Host.UploadData(part.Anchor, vertices);
            }


            // For a kind matched by no branch, the model comes back with an empty Parts list and
            // only its pool allocated.
            return model;
        }


        
    }
}
