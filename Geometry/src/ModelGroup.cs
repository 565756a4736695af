/*
 * Holds a 3D shape made of triangle batches, and can add a mirrored set of back faces so the mesh
 * shows from both sides. Commit, OnCopied and the lazy builders in GetEdges and GetSeams each
 * create a back face by reversing a front face's vertex order. Both lists are kept in step through
 * recolouring, transforms, clipping, drawing and ray hits. After the front batches change, Commit
 * must run: it recolours them, rebuilds their buffers, replaces the back faces and recomputes
 * Bounds3D and the wireframe bounds cuboid. Only the front batches are cloned, saved and loaded,
 * so any back faces must be rebuilt afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry {
	public class ModelGroup : Shape2 {
		/// <summary>
		/// Front-facing triangle batches; these alone are cloned, saved, loaded, measured for
		/// bounds and counted in attribute 6.
		/// </summary>
		List<RenderBatch> batches;
		/// <summary>
		/// Reversed-winding copies of the batches. They are built by Commit, GetEdges or GetSeams
		/// and then recoloured, transformed and drawn next to them.
		/// </summary>
		List<RenderBatch> backFaces;
		/// <summary>
		/// Wireframe cuboid around Bounds3D. ComputeBounds rebuilds it, and OnInvalidate draws it
		/// when NeedsLayout is set.
		/// </summary>
		CuboidModel boundsModel;
		/// <summary>
		/// Decides whether back faces are rebuilt and culling is turned off while drawing;
		/// SetEnabled writes this flag and not Enabled.
		/// </summary>
		bool doubleSided;
		public List<RenderBatch> GetChildren() {return batches;}
		public void SetEnabled(bool value) {doubleSided = value;}

		/// <summary>
		/// Reads and writes StyleContext, the pool passed to every batch's Initialize.
		/// </summary>
		public override BufferPool Context2()
		{
			return StyleContext;
		}

		public override void Context2(BufferPool value)
		{
			StyleContext = value;
		}
		public ModelGroup(string name, GeometryManager manager, BufferPool pool, bool attach = true)
			: base(name, manager, pool, attach) {
			// Double-sided is the default; when the given label equals a fixed default value, it
			// is replaced by a localized text joined with GroupId.
			LayoutState = ShapeKind.Model;
			batches = new List<RenderBatch>();
			backFaces = new List<RenderBatch>();
			ActiveFlag = true;
			doubleSided = true;
			if (Label == StringDecoder.DecodeString(1266591437)) {Label = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866944)) + StringDecoder.ResolveString(1296866951) + GroupId.ToString();}
		}
		/// <summary>
		/// Re-binds every front and back batch to the new manager and pool and rebuilds its
		/// buffers, so existing geometry stays drawable.
		/// </summary>
		public override void Initialize(GeometryManager manager, BufferPool pool) {
			base.Initialize(manager, pool);
			foreach (RenderBatch batch in batches) {
				batch.Initialize(manager, pool);
				batch.RebuildBuffers();
			}
			foreach (RenderBatch batch in backFaces) {
				batch.Initialize(manager, pool);
				batch.RebuildBuffers();
			}
		}
		public override void Dispose() {
			ClearBatches();
			base.Dispose();
		}
		/// <summary>
		/// Resets and empties both batch lists and disposes the bounds cuboid; used on dispose and
		/// before copying another group's batches.
		/// </summary>
		void ClearBatches() {
			foreach (RenderBatch batch in batches) {
				batch.Reset();
			}
			batches.Clear();
			foreach (RenderBatch batch in backFaces) {
				batch.Reset();
			}
			backFaces.Clear();
			if (boundsModel != null) {
				boundsModel.Dispose();
			}
		}
		/// <summary>
		/// The new instance gets clones of the front batches and the doubleSided flag only; its
		/// back faces are empty until Commit or GetEdges builds them.
		/// </summary>
		protected override object CreateInstance(bool attach) {
			ModelGroup newNote = new ModelGroup(StringDecoder.DecodeString3(1419167300), Context, StyleContext, attach);
			newNote.doubleSided = doubleSided;
			foreach (RenderBatch batch in batches) {
				newNote.batches.Add(batch.Clone());
			}
			return newNote;
		}

		/// <summary>
		/// Clears this group before cloning the source batches, then calls Commit so colours,
		/// buffers, back faces and bounds match the new geometry before the base copy runs.
		/// </summary>
		protected override void OnCopied(Shape2 source) {
			ModelGroup other = (ModelGroup)source;
			doubleSided = other.doubleSided;
			ClearBatches();
			foreach (RenderBatch batch in other.batches) {
				batches.Add(batch.Clone());
			}
			Commit();
			base.OnCopied(source);
		}
		protected override Shape2 CreateSnapshot() {return new ModelGroup(StringDecoder.DecodeString2(673209530), Context, StyleContext);}
		/// <summary>
		/// The old cuboid is disposed before a new one is built so only one cuboid exists; it uses
		/// the bounds just computed and the DefaultStroke colour.
		/// </summary>
		protected override void ComputeBounds() {
			Bounds3D = GetBounds3D();
			if (boundsModel != null) {boundsModel.Dispose();}
			boundsModel = CuboidModel.BuildCuboid(Context, Bounds3D, RenderMode.Wireframe, LayerRegistry.ToArgb(DefaultStroke));
			base.ComputeBounds();
		}
		/// <summary>
		/// With no batches the empty bounds are returned; otherwise the first batch's bounds are
		/// widened by each later batch. Back faces share the front vertices, so they are left out.
		/// </summary>
		protected override Rect3D GetBounds3D() {
			Rect3D bounds = PageSelectionWindow.GetEmptyBounds(682, 706);
			if (batches.Count > 0) {
				bounds = batches[0].ComputeBounds();
				for (int x = 1; x < batches.Count; x++) {TrueTypeInterop.UnionInto(ref bounds, batches[x].ComputeBounds(), 532, 607);}
			}
			return bounds;
		}
		/// <summary>
		/// Returns the front batches followed by the back faces. When doubleSided is set and no
		/// back faces exist yet, they are built here once, so repeated calls reuse the same list.
		/// </summary>
		public override List<RenderBatch> GetEdges() {
			List<RenderBatch> result = new List<RenderBatch>(batches.Count * 2);
			result.AddRange(batches);
			if (doubleSided) {
				if (batches.Count > 0) {
					if (backFaces.Count == 0) {
						foreach (RenderBatch batch in batches) {
							RenderBatch reversed = new RenderBatch();
							reversed.SetColor(batch.Color());
							foreach (MeshFace face in batch) {
								// Swapping the first and third vertices flips the winding, so the
								// copy faces the other way; with three faces, a batch of 3 gains a
								// back batch of 3.
								reversed.Add(new MeshFace(face.VertexC, face.VertexB, face.VertexA));
							}
							reversed.Initialize(Context, StyleContext);
							reversed.RebuildBuffers();
							backFaces.Add(reversed);
						}
					}
				}
			}
			result.AddRange(backFaces);
			return result;
		}

		/// <summary>
		/// A new list is returned, so callers can change it without touching the group's own batch
		/// list.
		/// </summary>
		public override List<RenderBatch> GetHoles() {
			List<RenderBatch> result = new List<RenderBatch>(batches.Count);
			result.AddRange(batches);
			return result;
		}
		/// <summary>
		/// Turns doubleSided on and returns only the back faces, building them from the front
		/// batches when none exist yet.
		/// </summary>
		public override List<RenderBatch> GetSeams() {
			doubleSided = true;
			List<RenderBatch> result = new List<RenderBatch>(batches.Count);
			if (batches.Count > 0) {
				if (backFaces.Count == 0) {
					foreach (RenderBatch batch in batches) {
						RenderBatch reversed = new RenderBatch();
						reversed.SetColor(batch.Color());
						foreach (MeshFace face in batch) {
							reversed.Add(new MeshFace(face.VertexC, face.VertexB, face.VertexA));
						}
						reversed.Initialize(Context, StyleContext);
						reversed.RebuildBuffers();
						backFaces.Add(reversed);
					}
				}
			}
			result.AddRange(backFaces);
			return result;
		}
		/// <summary>
		/// The front batches are recoloured and their items released before Initialize and
		/// RebuildBuffers, so the buffers reflect the current faces and FillColor2.
		/// </summary>
		public override bool Commit() {
			foreach (RenderBatch batch in batches) {
				batch.SetColor(FillColor2);
				batch.ReleaseItems();
				batch.Initialize(Context, StyleContext);
				batch.RebuildBuffers();
			}
			// The back faces are rebuilt from the current batches; any set already present is
			// released first.
			if (doubleSided) {
				foreach (RenderBatch batch in backFaces) {
					batch.Reset();
				}
				backFaces.Clear();
				{
					foreach (RenderBatch batch in batches) {
						RenderBatch reversed = new RenderBatch();
						reversed.SetColor(batch.Color());
						foreach (MeshFace face in batch) {
							reversed.Add(new MeshFace(face.VertexC, face.VertexB, face.VertexA));
						}
						reversed.Initialize(Context, StyleContext);
						reversed.RebuildBuffers();
						backFaces.Add(reversed);
					}
				}
			}
			// Enabled is set before bounds are computed, so later RefreshIfNeeded calls take the
			// path that rebuilds buffers.
			Enabled = true;
			this.ComputeBounds();
			return true;
		}

		/// <summary>
		/// When Enabled, batches are recoloured and rebuilt if the first batch's colour differs
		/// from FillColor2 or IsInitialized is set; when not Enabled, only the colours change. The
		/// first batch stands for all of them.
		/// </summary>
		protected override void RefreshIfNeeded() {
			base.RefreshIfNeeded();
			if (Enabled) {
				if (batches.Count > 0) {
					if (!Validator.ColorsDiffer(batches[0].Color(), FillColor2, 820, 811) == false || IsInitialized) {
						foreach (RenderBatch batch in batches) {
							batch.SetColor(FillColor2);
							batch.RebuildBuffers();
						}
						{
							foreach (RenderBatch batch in backFaces) {
								batch.SetColor(FillColor2);
								batch.RebuildBuffers();
							}
						}
					}
				}
			} else {
				if (batches.Count > 0) {
					if (Validator.ColorsDiffer(batches[0].Color(), FillColor2, 567, 552) || IsInitialized) {
						foreach (RenderBatch batch in batches) {
							batch.SetColor(FillColor2);
						}
						{
							foreach (RenderBatch batch in backFaces) {
								batch.SetColor(FillColor2);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Recolours both lists only when the first batch's colour differs from FillColor2, then
		/// lets the base reset run.
		/// </summary>
		protected override void OnReset() {
			if (batches.Count > 0) {
				if (Validator.ColorsDiffer(batches[0].Color(), FillColor2, 486, 505)) {
					foreach (RenderBatch batch in batches) {
						batch.SetColor(FillColor2);
					}
					foreach (RenderBatch batch in backFaces) {
						batch.SetColor(FillColor2);
					}
				}
			}
			base.OnReset();
		}
		public override void Invalidate() {
			base.Invalidate();
		}
		/// <summary>
		/// A Tag holding an object array enables clipping: element 0 is the plane index and element
		/// 1 a point on a plane with normal (0, 0, 1).
		/// </summary>
		protected override void OnInvalidate() {
			bool clip = false;
			int planeIndex;
			Point3D planePoint;
			lock (this) {
				clip = false;
				planeIndex = 0;
				if (Tag() != null) {
					if (Tag() is object[]) {
						clip = true;
					}
				}
				if (clip) {
					planeIndex = (int)((object[])Tag())[0];
					planePoint = (Point3D)((object[])Tag())[1];
					Context.Device().SetClipPlane(planeIndex, new SlimDX.Vector3((float)planePoint.X, (float)planePoint.Y, (float)planePoint.Z), new SlimDX.Vector3(0f, 0f, 1f));
					Context.Device().SetQuality(planeIndex);
				}
				// Culling is turned off while both lists draw so back faces stay visible, and the
				// saved mode is restored afterwards.
				DisplayMode mode = Context.Device().GetCullMode();
				if (doubleSided) {Context.Device().SetCullMode(DisplayMode.None);}
				foreach (RenderBatch batch in batches) {
					batch.UpdateBuffer();
				}
				foreach (RenderBatch batch in backFaces) {
					batch.UpdateBuffer();
				}
				if (doubleSided) {Context.Device().SetCullMode(mode);}
				if (NeedsLayout) {
					if (boundsModel != null) {
						// Lighting is turned off just for the bounds cuboid and then returned to
						// its earlier state.
						bool lighting = Context.Device().GetLightingEnabled();
						Context.Device().SetLightingEnabled(false);
						boundsModel.Refresh();
						Context.Device().SetLightingEnabled(lighting);
					}
				}
				if (clip) {Context.Device().SetZoom(planeIndex);}
			}
		}
		/// <summary>
		/// Only the front batches have their bounds reset before the base initialization.
		/// </summary>
		public override void Initialize() {
			foreach (RenderBatch batch in batches) {
				batch.ResetBounds();
			}
			base.Initialize();
		}

		/// <summary>
		/// Both lists get the same matrix under the lock used by OnInvalidate, so drawing never
		/// sees half-transformed geometry; bounds are then recomputed.
		/// </summary>
		protected override bool CanTransform(Matrix3D matrix) {
			lock (this) {
				foreach (RenderBatch batch in batches) {batch.Transform(matrix);}
				foreach (RenderBatch batch in backFaces) {batch.Transform(matrix);}
				this.ComputeBounds();
			}
			return true;
		}
		/// <summary>
		/// OnMoveTo, OnLineTo and OnPointAdded pass the point to every face of both lists, calling
		/// ClipZ, ClipX and ClipY in turn.
		/// </summary>
		protected override void OnMoveTo(Point3D point) {
			foreach (RenderBatch batch in batches) {
				foreach (MeshFace face in batch) {
					face.ClipZ(point);
				}
			}
			{
				foreach (RenderBatch batch in backFaces) {
					foreach (MeshFace face in batch) {
						face.ClipZ(point);
					}
				}
			}
		}
		protected override void OnLineTo(Point3D point) {
			foreach (RenderBatch batch in batches) {
				foreach (MeshFace face in batch) {
					face.ClipX(point);
				}
			}
			{
				foreach (RenderBatch batch in backFaces) {
					foreach (MeshFace face in batch) {
						face.ClipX(point);
					}
				}
			}
		}
		protected override void OnPointAdded(Point3D point) {
			foreach (RenderBatch batch in batches) {
				foreach (MeshFace face in batch) {
					face.ClipY(point);
				}
			}
			{
				foreach (RenderBatch batch in backFaces) {
					foreach (MeshFace face in batch) {
						face.ClipY(point);
					}
				}
			}
		}

		/// <summary>
		/// Tests the segment against every face of both lists and keeps the smallest distance from
		/// start; with no hit, distance stays Double.MaxValue and false is returned.
		/// </summary>
		public override bool Intersects(Point3D start, Point3D end, ref double distance) {
			bool hit = false;
			distance = Double.MaxValue;
			Point3D point = new Point3D();
			double current;
			foreach (RenderBatch batch in batches) {
				foreach (MeshFace face in batch) {
					if (face.IntersectRay(start, end, ref point)) {
						hit = true;
						current = PointMath.Distance(start, point);
						if (current < distance) {distance = current;}
					}
				}
			}
			{
				foreach (RenderBatch batch in backFaces) {
					foreach (MeshFace face in batch) {
						if (face.IntersectRay(start, end, ref point)) {
							hit = true;
							current = PointMath.Distance(start, point);
							if (current < distance) {distance = current;}
						}
					}
				}
				return hit;
			}
		}
		/// <summary>
		/// The nine labels line up with GetAttribute indices 0 to 8 and with GetCount.
		/// </summary>
		public override string GetLabel(int index) {
			switch (index) {
				case 0: return StringDecoder.ResolveString(1296866950);
				case 1: return StringDecoder.DecryptString(65597255);
				case 2: return StringDecoder.DecodeString(1266591394);
				case 3: return StringDecoder.ResolveString2(2082973807);
				case 4: return StringDecoder.Decode(1825513511);
				case 5: return StringDecoder.ResolveString(1296866949);
				case 6: return StringDecoder.DecryptString(65597252);
				case 7: return StringDecoder.DecodeString(1266591399);
				case 8: return StringDecoder.ResolveString2(2082973814);
				default: return StringDecoder.Decode(1825513560);
			}
		}
		/// <summary>
		/// Indices 0 to 5 read parts of Bounds3D, index 6 adds up the Count of the front batches
		/// only, 7 is IsSelected and 8 is FillColor2; any other index returns null.
		/// </summary>
		public override object GetAttribute(int index) {
			switch (index) {
				case 0: return SmoothingFilter.ReadRectX(ref Bounds3D, 546, 543);
				case 1: return BoundsMath.ReadComponent(ref Bounds3D, 615, 592);
				case 2: return MeshBuilder.GetDepth(ref Bounds3D, 609, 535);
				case 3: return BoundsMath.ReadComponent(ref Bounds3D, 526, 566);
				case 4: return BoundsMath.ReadComponent(ref Bounds3D, 343, 366);
				case 5: return StateChangedEventArgs.GetDepth(ref Bounds3D, 557, 575);
				case 6:
					int total = 0;
					foreach (RenderBatch batch in batches) {total += batch.Count;}
					return total;
				case 7: return IsSelected;
				case 8: return FillColor2;
				default:
				return null;
			}
		}
		/// <summary>
		/// Index 7 updates IsSelected, may take its colour from the renderer, and returns false
		/// before the shared tail. Index 8 and every other index run the tail, which marks the
		/// group initialized and redraw-pending, calls the base update, refreshes and returns true.
		/// </summary>
		public override bool TryUpdate(int index, object value) {
			switch (index) {
				case 7:
					if (IsSelected != (bool)value) {
						if (Enabled) {
							OnRendered();
						}
						IsSelected = (bool)value;
						if (this.Renderer() != null) {FillColor2 = this.Renderer().GetColor();}
						if (Enabled) {
							OnChanged(EventArgs.Empty);
							RefreshIfNeeded();
						}
					}
				return false;
				case 8:
					// Changes only when the new colour differs, so setting the same colour raises
					// no OnRendered or OnChanged event.
					if (Validator.ColorsDiffer(ValueConverter.ToColor(value), FillColor2, 461, 466)) {
						if (Enabled) {
							OnRendered();
						}
						FillColor2 = ValueConverter.ToColor(value);
						if (Enabled) {
							OnChanged(EventArgs.Empty);
							RefreshIfNeeded();
						}
					}
				break;
			}
			IsInitialized = true;
			RedrawPending = true;
			base.TryUpdate(index, value);
			RefreshIfNeeded();
			return true;
		}
		public override int GetCount() {return 9;}
		/// <summary>
		/// While selected, only attribute 8, the fill colour, is reported.
		/// </summary>
		public override int[] GetOutlineIndices() {
			if (!IsSelected) {return base.GetOutlineIndices();}
			int[] indices = new int[1];
			indices[0] = 8;
			return indices;
		}
		/// <summary>
		/// Replaces the front batches only for the matching record name; back faces are not read,
		/// so they stay as they were until Commit rebuilds them.
		/// </summary>
		protected override void ReadExtra(System.IO.BinaryReader reader, string name, DrillDocument document) {
			if (name == StringDecoder.DecodeString3(1419167238)) {
				batches = ShapeExtensions.ReadPolygons(reader);
			}
			RefreshIfNeeded();
		}
		/// <summary>
		/// Writes only the front batches; back faces are derived and rebuilt after loading.
		/// </summary>
		protected override void OnSave(System.IO.BinaryWriter writer) {
			ShapeExtensions.WriteNamedPolygons(writer, StringDecoder.ResolveString3(1195819543), batches);
		}

		internal static double GetActualHeight(FrameworkElement element, int key1, int key2)
		{
			return element.ActualHeight;
		}
	}
}
