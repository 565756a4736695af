/*
 * Manages GPU geometry buffers for a D3D viewport context. It keeps one SpriteList of
 * GeometryBuffer for each kind (position, normal, index, color, texture) and a list of created
 * BufferSlot segments. A caller obtains a slot, fills it with one of the Upload methods, sets its
 * color or draws it through SetTopology or a range method, and finally hands it to ReleaseSegment.
 * In this class the Create*Segment methods return default(BufferSlot).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
	public partial class GeometryManager : IDisposable
	{
		protected D3DViewportBase Context;

		protected SpriteList PositionBuffers;

		protected SpriteList NormalBuffers;

		protected SpriteList IndexBuffers;

		protected SpriteList ColorBuffers;

		protected SpriteList TextureBuffers;

		protected List<BufferSlot> Segments;

		protected int MaxVertices;
		public static int MaxIndex = 65535;
		public D3DViewportBase Device ()
		{
			return this.Context;
		}

		public void MaxVertexCount (int value)
		{
			this.MaxVertices = value;
		}
		
		public GeometryManager (D3DViewportBase context)
		{
			this.Context = context;
			this.PositionBuffers = new SpriteList ();
			this.NormalBuffers = new SpriteList ();
			this.IndexBuffers = new SpriteList ();
			this.ColorBuffers = new SpriteList ();
			this.TextureBuffers = new SpriteList ();
			this.Segments = new List<BufferSlot> ();
			// Default vertex limit until MaxVertexCount replaces it.
			this.MaxVertices = 1000;
		}

		public virtual void Dispose ()
		{
			this.ReleaseBuffers ();
		}

		/// <summary>
		/// Disposes each non-null buffer in all five lists and then clears the lists, so they are
		/// empty afterwards; Dispose relies on this.
		/// </summary>
		public void ReleaseBuffers ()
		{
			foreach (GeometryBuffer buffer in this.PositionBuffers) {
				if (buffer != null) {
					buffer.Dispose ();
				}
			}
			this.PositionBuffers.Clear ();
			foreach (GeometryBuffer buffer2 in this.NormalBuffers) {
				if (buffer2 != null) {
					buffer2.Dispose ();
				}
			}
			this.NormalBuffers.Clear ();
			foreach (GeometryBuffer buffer3 in this.IndexBuffers) {
				if (buffer3 != null) {
					buffer3.Dispose ();
				}
			}
			this.IndexBuffers.Clear ();
			foreach (GeometryBuffer buffer4 in this.ColorBuffers) {
				if (buffer4 != null) {
					buffer4.Dispose ();
				}
			}
			this.ColorBuffers.Clear ();
			foreach (GeometryBuffer buffer5 in this.TextureBuffers) {
				if (buffer5 != null) {
					buffer5.Dispose ();
				}
			}
			this.TextureBuffers.Clear ();
		}

		public virtual BufferSlot CreateVertexSegment (int count, int usage, bool dynamic = false)
		{
			return default(BufferSlot);
		}

		public virtual BufferSlot CreateIndexSegment (int count, int usage, bool dynamic = false)
		{
			return default(BufferSlot);
		}

		public virtual BufferSlot CreateColorSegment (int count, int usage, bool dynamic = false)
		{
			return default(BufferSlot);
		}

		public virtual BufferSlot CreateNormalSegment (int count, int usage, bool dynamic = false)
		{
			return default(BufferSlot);
		}

		public virtual BufferSlot CreateTextureSegment (int count, int usage, bool dynamic = false)
		{
			return default(BufferSlot);
		}

		/// <summary>
		/// Asks for a dynamic vertex slot sized to points.Count with the context's default usage.
		/// Each Point3D's double coordinates are narrowed to float and paired with the same color.
		/// The vertices are appended, and the slot is recorded in Segments; an empty list gives a
		/// zero-length array.
		/// </summary>
		public BufferSlot CreateColoredSegment (List<Point3D> points, Color color)
		{
			BufferSlot slot = this.CreateVertexSegment (points.Count, this.Context.DefaultUsage (), true);
			ColoredVertex[] vertices = new ColoredVertex[points.Count];
			for (int i = 0; i < points.Count; i++) {
				Point3D point3D = points [i];
				vertices [i] = new ColoredVertex (new Vector3 ((float)point3D.X, (float)point3D.Y, (float)point3D.Z), color);
			}
			this.UploadData<ColoredVertex> (slot, vertices);
			this.Segments.Add (slot);
			return slot;
		}

		public void ReleaseSegment (BufferSlot slot)
		{
			// An empty slot has no buffer to release, so nothing else runs.
			if (slot.IsEmpty ()) {
				return;
			}
			GeometryBuffer buffer = this.GetBuffer (slot);
			// When the buffer's count equals the slot's Offset, the buffer is disposed and removed
			// from the list matching slot.Kind; any kind not named below is removed from
			// PositionBuffers.
			if (buffer.GetCount () == slot.Offset) {
				buffer.Dispose ();
				switch (slot.Kind) {
				case BufferKind.Normal:
					this.NormalBuffers.Remove (buffer);
					break;
				case BufferKind.Color:
					this.ColorBuffers.Remove (buffer);
					break;
				case BufferKind.Index:
					this.IndexBuffers.Remove (buffer);
					break;
				case BufferKind.Texture:
					this.TextureBuffers.Remove (buffer);
					break;
				default:
					this.PositionBuffers.Remove (buffer);
					break;
				}
			} else {
				// Otherwise the buffer is shared, so only the slot's range (Index, Offset) is
				// flushed.
				buffer.Flush (slot.Index, slot.Offset);
			}
			// Reset runs after the buffer work on both paths, because GetBuffer reads slot.Buffer.
			slot.Reset ();
		}

		public void UploadData<T> (BufferSlot slot, T[] data) where T : struct
		{
			GeometryBuffer buffer = this.GetBuffer (slot);
			buffer.Append<T> (data);
		}

		public void UploadRange<T> (BufferSlot slot, T[] data, int start, int count) where T : struct
		{
			GeometryBuffer buffer = this.GetBuffer (slot);
			buffer.AppendRange<T> (start, count, data);
		}

		/// <summary>
		/// Unlike UploadData, this writes at slot.Index rather than appending, and it skips empty
		/// arrays.
		/// </summary>
		public void UploadNonEmpty<T> (BufferSlot slot, T[] data) where T : struct
		{
			GeometryBuffer buffer = null;
			if (data.Length > 0) {
				buffer = this.GetBuffer (slot);
				buffer.Write<T> (slot.Index, data);
			}
		}

		private GeometryBuffer GetBuffer (BufferSlot slot)
		{
			return slot.Buffer;
		}

		public void SetColor (BufferSlot slot, Color color)
		{
			GeometryBuffer buffer = null;
			if (slot.Offset > 0) {
				buffer = this.GetBuffer (slot);
				// Packs the color as ARGB with alpha in the top byte: A=255, R=16, G=32, B=64
				// gives 0xFF102040.
				int argb = (color.A & 255) << 24 | (color.R & 255) << 16 | (color.G & 255) << 8 | (color.B & 255);
				buffer.Load (slot, argb);
			}
		}

		public void SetTopology (BufferSlot slot, int topology)
		{
			GeometryBuffer buffer = this.GetBuffer (slot);
			// When the slot spans the whole buffer and the cursor is at its end, the buffer is
			// drawn without a range.
			if (slot.Offset == buffer.GetCount () && buffer.GetCursor () == buffer.GetCount ()) {
				buffer.Draw (topology);
			} else {
				int vertexCount;
				// Clamps the count to the written data. With Index 10, Offset 20 and cursor 25,
				// this gives 15 vertices.
				if (slot.Offset + slot.Index > buffer.GetCursor ()) {
					vertexCount = buffer.GetCursor () - slot.Index;
				} else {
					vertexCount = slot.Offset;
				}
				if (topology == this.Context.PointList ()) {
					buffer.DrawPairs (topology, new int[] {
						slot.Index,
						vertexCount
					});
				} else if (topology == this.Context.LineList ()) {
					// The second value is derived from the vertex count. Line lists use vertexCount / 2,
					// so 7 vertices give 3 lines and the spare vertex is ignored.
					buffer.DrawPairs (topology, new int[] {
						slot.Index,
						vertexCount / 2
					});
				} else if (topology == this.Context.LineStrip () && buffer.GetCursor () > 1) {
					// A line strip of n vertices has n - 1 segments, so 5 vertices give 4; this
					// branch needs the cursor past 1.
					buffer.DrawPairs (topology, new int[] {
						slot.Index,
						vertexCount - 1
					});
				} else if (topology == this.Context.TriangleList ()) {
					// A triangle list uses vertexCount / 3, so 10 vertices give 3 triangles.
					buffer.DrawPairs (topology, new int[] {
						slot.Index,
						vertexCount / 3
					});
				} else if (topology == this.Context.TriangleStrip ()) {
					// A triangle strip of n vertices yields n - 2 triangles, so 6 vertices give 4.
					// A topology that matches no branch draws nothing.
					buffer.DrawPairs (topology, new int[] {
						slot.Index,
						vertexCount - 2
					});
				} else if (topology == this.Context.DirectXCapsQuery ()) {
					// This branch uses the same n - 2 count as the triangle strip.
					buffer.DrawPairs (topology, new int[] {
						slot.Index,
						vertexCount - 2
					});
				}
			}
		}

		/// <summary>
		/// Start is relative to the slot, so with Index 100 and start 5 the draw begins at 105;
		/// count is passed unchanged.
		/// </summary>
		public void SetOffsetRange (BufferSlot slot, int topology, int start, int count)
		{
			GeometryBuffer buffer = this.GetBuffer (slot);
			buffer.DrawPairs (topology, new int[] {
				slot.Index + start,
				count
			});
		}

		/// <summary>
		/// Hands the slot itself and the element buffer to DrawIndexed.
		/// </summary>
		public void SetElementRange (BufferSlot slot, BufferBase elements)
		{
			GeometryBuffer buffer = this.GetBuffer (slot);
			buffer.DrawIndexed (slot, elements);
		}
	}
}
