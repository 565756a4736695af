/*
 * Turns an axis-aligned box (a Rect3D) into one or two vertex meshes held in a
 * VertexBufferManager, keeps them as ItemPresenter parts, and later removes them. The static Build
 * creates the builder and picks a vertex layout from the MeshPart value: two eight-point paths for
 * Wireframe, 36 entries with per-face direction vectors for Shaded, or 36 plain colored vertices
 * for Flat. Each array is written into a mesh created at exactly that length. Refresh calls
 * Dispatch on every part while Traversing is set. Dispose sets Building, waits for Traversing to
 * clear, then removes each mesh, releases any part buffer through Batch and disposes Batch. Once
 * Dispose has started, both Dispose and Refresh do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class MeshBuilder2 : IDisposable
	{
		/// <summary>
		/// Taken from the manager passed to the constructor; Build reads the same context through
		/// manager.Context for shader indices and the vertex format.
		/// </summary>
		protected D3DFontHost Context;

		/// <summary>
		/// The manager in which every part's mesh is created, and from which Dispose removes it.
		/// </summary>
		protected VertexBufferManager Target;

		/// <summary>
		/// Created for each builder in the constructor and disposed at the end of Dispose, after
		/// the per-part buffers have been released through it.
		/// </summary>
		protected BufferManager Batch;

		protected MeshPart Shape;

		/// <summary>
		/// Holds one entry per created mesh: two for Wireframe, one for Shaded or Flat, and none
		/// for any other MeshPart value.
		/// </summary>
		protected List<ItemPresenter> Parts;

		/// <summary>
		/// Serves as the disposed flag. It is set once at the start of Dispose, and Dispose and
		/// Refresh both return without work once it is true.
		/// </summary>
		protected bool Building;

		/// <summary>
		/// True only while Refresh is looping over Parts; Dispose waits on it before tearing parts
		/// down.
		/// </summary>
		protected bool Traversing;

		/// <summary>
		/// The base class returns 0, as Tag below does; both are virtual, so a derived builder can
		/// supply its own value.
		/// </summary>
		public virtual int BaseIndex()
		{
			return 0;
		}

		public virtual int Tag()
		{
			return 0;
		}

		/// <summary>
		/// Build adds parts through this accessor, while Dispose and Refresh loop over the Parts
		/// field directly.
		/// </summary>
		public virtual List<ItemPresenter> GetParts()
		{
			return Parts;
		}

		/// <summary>
		/// Creates no meshes; Build fills Parts after construction.
		/// </summary>
		public MeshBuilder2(VertexBufferManager manager, MeshPart shape)
		{
			this.Context = manager.Context;
			Shape = shape;
			Target = manager;
			Batch = this.Context.CreateDeviceTexture();
			Parts = new List<ItemPresenter>();
		}

		public virtual void Dispose()
		{
			// Checking Building first makes teardown run only once; later calls fall straight
			// through.
			bool disposeStarted = Building;
			if (!disposeStarted)
			{
				// Set before the wait, so a Refresh that starts during the wait sees it and skips
				// its loop.
				Building = true;
				// Pumps pending events while a Refresh is in progress, giving it the chance to
				// finish before parts are removed; the wait stops early if the application reports
				// it is shutting down.
				while (this.Traversing && !AppInfo.IsShuttingDown())
				{
					Diagnostics2.ProcessPendingEvents();
				}
				foreach (ItemPresenter item in Parts)
				{
					Target.RemoveMesh(item.Model);
					// A part's buffer is released only when its Target is non-null; the mesh
					// itself is always removed.
					bool hasTarget = item.Target != null;
					if (hasTarget)
					{
						Batch.ReleaseBuffer(item.Target);
					}
				}
				// Runs after the loop, so every per-part release goes through Batch before Batch
				// itself is disposed.
				Batch.DisposeAll();
			}
		}

		public void Refresh()
		{
			bool disposeStarted = Building;
			if (!disposeStarted)
			{
				// This flag brackets the loop, so Dispose can tell when the loop is running.
				this.Traversing = true;
				foreach (ItemPresenter item in Parts)
				{
					item.Dispatch();
				}
				this.Traversing = false;
			}
		}

		/// <summary>
		/// Gives every vertex the same color value. For a MeshPart other than Wireframe, Shaded or
		/// Flat, it returns a builder whose Parts list is empty.
		/// </summary>
		public static MeshBuilder2 Build(VertexBufferManager manager, Rect3D bounds, MeshPart shape, int color = -13158601)
		{
			MeshBuilder2 builder = new MeshBuilder2(manager, shape);
			// Wireframe returns from inside its own branch, so it never reaches the Shaded or Flat
			// checks.
			bool isWireframe = shape == MeshPart.Wireframe;
			if (isWireframe)
			{
				{
					ItemPresenter item = new ItemPresenter(manager);
					builder.GetParts().Add(item);
					item.Index = manager.Context.LineShaderIndex();
					// Take the corner at the origin with sizes 2, 3 and 4 as an example. In order,
					// the points run (0,0,0)→(2,0,0)→(2,0,4)→(0,0,4)→(0,0,0), which closes the
					// bottom rectangle. The path then goes up to (0,3,0), across to (0,3,4) and
					// down to (0,0,4).
					ColoredVertex[] firstStrip = new ColoredVertex[]
					{
						new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color)
					};
					// The vertex count always equals firstStrip.Length (8), so the mesh and its data
					// stay the same size.
					item.Model = builder.Target.CreatePointMesh(firstStrip.Length, manager.Context.VertexFormat, true);
					builder.Target.SetVertexData<ColoredVertex>(item.Model, firstStrip);
				}
				{
					ItemPresenter item4 = new ItemPresenter(manager);
					builder.GetParts().Add(item4);
					item4.Index = manager.Context.LineShaderIndex();
					// In the same example, this path starts at the opposite top corner (2,3,4). It
					// runs down to (2,0,4), along to (2,0,0), up to (2,3,0) and back to (2,3,4),
					// then around the top through (0,3,4), (0,3,0) and (2,3,0). Between them, the
					// two paths pass along all 12 box edges, and two of those edges twice.
					ColoredVertex[] secondStrip = new ColoredVertex[]
					{
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
						new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
						new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color)
					};
					item4.Model = builder.Target.CreatePointMesh(secondStrip.Length, manager.Context.VertexFormat, true);
					builder.Target.SetVertexData<ColoredVertex>(item4.Model, secondStrip);
				}
				return builder;
			}
			// After the Shaded branch, the Flat check fails, so Shaded still ends at the final
			// return.
			bool isShaded = shape == MeshPart.Shaded;
			if (isShaded)
			{
				ItemPresenter item2 = new ItemPresenter(manager);
				builder.GetParts().Add(item2);
				item2.Index = manager.Context.SolidShaderIndex();
				// The six faces come in the order bottom, top, min-X, max-X, min-Z, max-Z, with
				// six entries each, listed as corners a,b,c,c,d,a; this splits each rectangle
				// along its a–c diagonal. The second point of each entry is the unit vector
				// pointing out of that face, for example (0,-1,0) for the six bottom entries at y
				// = bounds.Y.
				ColoredLine[] shadedVertices = new ColoredLine[]
				{
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z), new Point3D(0.0, -1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new Point3D(0.0, -1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(0.0, -1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(0.0, -1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(0.0, -1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z), new Point3D(0.0, -1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(0.0, 1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(0.0, 1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(0.0, 1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(0.0, 1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(0.0, 1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(0.0, 1.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z), new Point3D(-1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(-1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(-1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(-1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(-1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z), new Point3D(-1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new Point3D(1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new Point3D(1.0, 0.0, 0.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z), new Point3D(0.0, 0.0, -1.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), new Point3D(0.0, 0.0, -1.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(0.0, 0.0, -1.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(0.0, 0.0, -1.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), new Point3D(0.0, 0.0, -1.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z), new Point3D(0.0, 0.0, -1.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(0.0, 0.0, 1.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(0.0, 0.0, 1.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(0.0, 0.0, 1.0), color),
					new ColoredLine(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(0.0, 0.0, 1.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), new Point3D(0.0, 0.0, 1.0), color),
					new ColoredLine(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), new Point3D(0.0, 0.0, 1.0), color)
				};
				// The mesh is sized from shadedVertices.Length (36), matching the data written on the next
				// line.
				item2.Model = builder.Target.CreateFanMesh(shadedVertices.Length, manager.Context.VertexFormat, true);
				// Only this layout goes through CreateFanMesh; the Wireframe and Flat layouts use
				// CreatePointMesh.
				builder.Target.SetVertexData<ColoredLine>(item2.Model, shadedVertices);
			}
			bool isFlat = shape == MeshPart.Flat;
			if (isFlat)
			{
				ItemPresenter item3 = new ItemPresenter(manager);
				builder.GetParts().Add(item3);
				// Flat uses the same solid shader index as Shaded.
				item3.Index = manager.Context.SolidShaderIndex();
				// These are the same 36 positions, in the same face order and a,b,c,c,d,a pattern,
				// as the Shaded array, but ColoredVertex entries carry no per-face vector.
				ColoredVertex[] flatVertices = new ColoredVertex[]
				{
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ), color),
					new ColoredVertex(new Point3D(bounds.X, bounds.Y, bounds.Z + bounds.SizeZ), color)
				};
				// The mesh is sized from flatVertices.Length (36). Changing the array length changes the
				// buffer size with it.
				item3.Model = builder.Target.CreatePointMesh(flatVertices.Length, manager.Context.VertexFormat, true);
				builder.Target.SetVertexData<ColoredVertex>(item3.Model, flatVertices);
			}
			// Reached by Shaded, Flat and any other MeshPart value that Build does not handle.
			return builder;
		}

		/// <summary>
		/// Ignores both keys and always returns Rect3D.Empty.
		/// </summary>
		internal static System.Windows.Media.Media3D.Rect3D EmptyBounds(int key1, int key2)
		{
			return System.Windows.Media.Media3D.Rect3D.Empty;
		}
	}
}
