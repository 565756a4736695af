/*
 * Builds an axis-aligned box from a Rect3D as one or two RenderBridge children, each holding a
 * vertex mesh that the BufferManager allocates and fills. CreateBox is the entry point: it
 * constructs a ShapeBuilder, which takes its renderer and a fresh vertex-buffer factory from the
 * manager, then chooses by MeshKind between two eight-point edge paths, 36 position-and-normal
 * vertices, or 36 colored vertices. Refresh commits each child while the Expanding flag is raised.
 * Dispose runs once, waits for that flag to drop, then releases each child's mesh and payload and
 * finally the whole factory; after that, Refresh does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Owns its Sink and the meshes and payloads referenced by Children, so a builder obtained from
	/// CreateBox must be disposed to release them.
	/// </summary>
	public class ShapeBuilder : IDisposable
	{
		/// <summary>
		/// Renderer obtained from the manager's Device2 at construction; here it is used only to
		/// create Sink.
		/// </summary>
		protected SceneRenderer Document;
		/// <summary>
		/// The manager passed to the constructor; it allocates, fills and later releases each
		/// child's Source mesh.
		/// </summary>
		protected BufferManager Writer;
		/// <summary>
		/// Per-builder factory created from Document; Dispose hands child payloads back to it one
		/// by one, then disposes it as a whole.
		/// </summary>
		protected BufferFactory Sink;
		/// <summary>
		/// The kind given at construction; CreateBox branches on its own parameter, not on this
		/// field.
		/// </summary>
		protected MeshKind Mode;
		/// <summary>
		/// Each child pairs a Source mesh from Writer with an optional Payload from Sink; Refresh
		/// and Dispose walk this list in order.
		/// </summary>
		protected List<RenderBridge> Children;
		/// <summary>
		/// Latched true on the first Dispose and never cleared, so Dispose runs its body once and
		/// Refresh becomes a no-op afterwards.
		/// </summary>
		protected bool Disposed;
		/// <summary>
		/// True only while Refresh is committing children; Dispose waits on it so resources are not
		/// released under a commit in progress.
		/// </summary>
		protected bool Expanding;

        /// <summary>
        /// Id and Label both return 0 in this class, whatever the box or kind.
        /// </summary>
        public virtual int Id()
        {
            return 0;
        }
        public virtual int Label()
        {
            return 0;
        }
        /// <summary>
        /// Returns the live Children list rather than a copy; CreateBox fills the builder by adding
        /// to it.
        /// </summary>
        public virtual List<RenderBridge> Items(){
            return Children;
        }

        /// <summary>
        /// Each builder gets its own Sink, created from the renderer that devMgr.Device2() returns;
        /// a null devMgr fails at that first call. Children starts empty, and CreateBox adds meshes
        /// afterwards.
        /// </summary>
        public ShapeBuilder(BufferManager devMgr, MeshKind kind) {
			this.Document = devMgr.Device2();
			this.Mode = kind;
			this.Writer = devMgr;
			this.Sink = this.Document.CreateVertexBuffer();
			this.Children = new List<RenderBridge>();
		}

        public virtual void Dispose()
        {
            if (Disposed) return;
            // Setting the flag first makes a second or re-entrant Dispose return at once, and a
            // Refresh that checks after this point returns without raising Expanding.
            Disposed = true;
            // Loops while a Refresh still has Expanding set, calling ControlHelpers.Initialize on
            // each pass; if AppPaths reports shutdown the wait ends and release proceeds
            // regardless.
            while (Expanding && !AppPaths.IsShuttingDown())
            {
                ControlHelpers.Initialize();
            }
            // Each Source mesh goes back to Writer, which allocated it; Payload is optional, and
            // only a non-null one is handed back to Sink.
            foreach (RenderBridge g in Children)
            {
                Writer.ReleaseMesh(g.Source);
                if (g.Payload != null)
                {
                    Sink.Release(g.Payload);
                }
            }
            // The factory is disposed last, after its individual payloads have been released.
            Sink.DisposeAll();
        }

        public void Refresh()
        {
            // After Dispose the children's meshes are released, so the commit loop is skipped.
            if (Disposed) return;
            // Raised around the loop so that a concurrent Dispose waits until every commit has
            // finished.
            Expanding = true;
            foreach (RenderBridge g in Children)
            {
                g.Commit();
            }
            Expanding = false;
        }

        /// <summary>
        /// Corner is (X, Y, Z) and extent is SizeX, SizeY, SizeZ; color is stored unchanged in
        /// every vertex. Any kind other than Wireframe, Shaded and Solid yields a builder with no
        /// children. The caller owns the result.
        /// </summary>
        public static ShapeBuilder CreateBox(BufferManager devMgr, Rect3D rect3d, MeshKind kind, int color = -13158601)
        {
            ShapeBuilder rectangle = new ShapeBuilder(devMgr, kind);

            if (kind == MeshKind.Wireframe)
            {
                // Wireframe uses two bridges of eight points each. Read as connected paths, the
                // first walks the four bottom edges at y = Y back to the corner, climbs to the top
                // and comes down at the far Z side; the second covers the X + SizeX side and the
                // remaining top edges, so all twelve box edges are traced, two of them twice.
                RenderBridge edges = new RenderBridge(devMgr);
                rectangle.Items().Add(edges);
                // Wireframe children take their Index from the renderer's MipFilter, while Shaded
                // and Solid use AddressU.
                edges.Index = devMgr.Device2().MipFilter;
                ColoredVertex[] c = new ColoredVertex[8];
                c[0] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);
                c[1] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), color);
                // With corner 0 and sizes 2, 3, 4, c[0] to c[3] are (0,0,0), (2,0,0), (2,0,4),
                // (0,0,4); c[4] returns to (0,0,0) before c[5] rises to (0,3,0).
                c[2] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                c[3] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                c[4] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);
                c[5] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                c[6] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                c[7] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                // The mesh is sized from the array length, eight here, and filled at once; c is
                // overwritten for the second path only after this upload call returns.
                edges.Source = rectangle.Writer.AllocateMesh(c.Length, devMgr.Device2().SourceBlend, true);
                rectangle.Writer.UploadData<ColoredVertex>(edges.Source, c);

                edges = new RenderBridge(devMgr);
                rectangle.Items().Add(edges);
                edges.Index = devMgr.Device2().MipFilter;
                c[0] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                c[1] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                c[2] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), color);
                c[3] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                c[4] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                c[5] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                c[6] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                c[7] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                edges.Source = rectangle.Writer.AllocateMesh(c.Length, devMgr.Device2().SourceBlend, true);
                rectangle.Writer.UploadData<ColoredVertex>(edges.Source, c);
            }
            else if (kind == MeshKind.Shaded)
            {
                // Shaded uses one bridge of 36 vertices: six faces, each as two triangles in the
                // corner order a, b, c, c, d, a. All six vertices of a face carry its axis normal,
                // which points outward when the sizes are positive.
                RenderBridge faces = new RenderBridge(devMgr);
                rectangle.Items().Add(faces);
                faces.Index = devMgr.Device2().AddressU;
                Face2[] e = new Face2[36];
                // Groups of six lie in the planes y = Y, y = Y + SizeY, x = X, x = X + SizeX, z =
                // Z and z = Z + SizeZ, in that order. With corner 0 and sizes 2, 3, 4, e[0] to
                // e[5] are (0,0,0), (2,0,0), (2,0,4), (2,0,4), (0,0,4), (0,0,0).
                e[0] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), new Point3D(0, -1, 0), color);
                e[1] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), new Point3D(0, -1, 0), color);
                e[2] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(0, -1, 0), color);
                e[3] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(0, -1, 0), color);
                e[4] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(0, -1, 0), color);
                e[5] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), new Point3D(0, -1, 0), color);

                e[6] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(0, 1, 0), color);
                e[7] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(0, 1, 0), color);
                e[8] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(0, 1, 0), color);
                e[9] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(0, 1, 0), color);
                e[10] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(0, 1, 0), color);
                e[11] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(0, 1, 0), color);

                e[12] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), new Point3D(-1, 0, 0), color);
                e[13] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(-1, 0, 0), color);
                e[14] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(-1, 0, 0), color);
                e[15] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(-1, 0, 0), color);
                e[16] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(-1, 0, 0), color);
                e[17] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), new Point3D(-1, 0, 0), color);

                e[18] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), new Point3D(1, 0, 0), color);
                e[19] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(1, 0, 0), color);
                e[20] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(1, 0, 0), color);
                e[21] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(1, 0, 0), color);
                e[22] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(1, 0, 0), color);
                e[23] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), new Point3D(1, 0, 0), color);

                e[24] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), new Point3D(0, 0, -1), color);
                e[25] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), new Point3D(0, 0, -1), color);
                e[26] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(0, 0, -1), color);
                e[27] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(0, 0, -1), color);
                e[28] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), new Point3D(0, 0, -1), color);
                e[29] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), new Point3D(0, 0, -1), color);

                e[30] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(0, 0, 1), color);
                e[31] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(0, 0, 1), color);
                e[32] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(0, 0, 1), color);
                e[33] = new Face2(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(0, 0, 1), color);
                e[34] = new Face2(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), new Point3D(0, 0, 1), color);
                e[35] = new Face2(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), new Point3D(0, 0, 1), color);
                // Unlike the other two kinds, this mesh comes from AllocateSharedMesh; the count
                // is again the array length, 36.
                faces.Source = rectangle.Writer.AllocateSharedMesh(e.Length, devMgr.Device2().SourceBlend, true);
                rectangle.Writer.UploadData<Face2>(faces.Source, e);
            }
            else if (kind == MeshKind.Solid)
            {
                // Solid repeats the Shaded positions in the same order, but as colored vertices
                // without normals, allocated through AllocateMesh.
                RenderBridge solid = new RenderBridge(devMgr);
                rectangle.Items().Add(solid);
                solid.Index = devMgr.Device2().AddressU;
                ColoredVertex[] h = new ColoredVertex[36];
                h[0] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);
                h[1] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), color);
                h[2] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[3] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[4] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[5] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);

                h[6] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[7] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[8] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[9] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[10] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[11] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), color);

                h[12] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);
                h[13] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[14] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[15] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[16] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[17] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);

                h[18] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), color);
                h[19] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[20] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[21] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[22] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[23] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), color);

                h[24] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);
                h[25] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z), color);
                h[26] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[27] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[28] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z), color);
                h[29] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z), color);

                h[30] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[31] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                h[32] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[33] = new ColoredVertex(new Point3D(rect3d.X + rect3d.SizeX, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[34] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y + rect3d.SizeY, rect3d.Z + rect3d.SizeZ), color);
                h[35] = new ColoredVertex(new Point3D(rect3d.X, rect3d.Y, rect3d.Z + rect3d.SizeZ), color);
                solid.Source = rectangle.Writer.AllocateMesh(h.Length, devMgr.Device2().SourceBlend, true);
                rectangle.Writer.UploadData<ColoredVertex>(solid.Source, h);
            }

            // Children are not committed here; Refresh is left to the caller.
            return rectangle;
        }

        /// <summary>
        /// Both keys are ignored. Every call returns the immutable black pen from
        /// System.Drawing.Pens, which callers must not modify or dispose.
        /// </summary>
        internal static System.Drawing.Pen PickPen(int key1, int key2)
        {
            return System.Drawing.Pens.Black;
        }
    }
}
