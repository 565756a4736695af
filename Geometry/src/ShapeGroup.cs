/*
 * Collects drawable shapes into connected chains, turns each chain into a point contour, and fills
 * the enclosed area by tessellating the contours into triangle index buffers for the device and
 * into triangle paths for PDF output. Shapes arrive through AddShape and AddShapes, or after
 * loading as IDs that ReadExtra stores and RefreshGeometry resolves. RebuildContours splits the
 * shapes into chains, subscribes to each member's element group and builds contours.
 * RefreshIfNeeded then runs Tessellate, which fills the parallel contourLists and indexLists,
 * combinedCoords, the Brush vertex segment and indexBuffers; UpdateLayout, Draw and Dispose all
 * read that shared state. Member events mark the group dirty or drop members, and the group
 * removes itself from its renderer once no shapes remain; PauseUpdates and ResumeUpdates turn a
 * batch of changes into one refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public class ShapeGroup : Shape2, ContainerNode
	{
		/// <summary>
		/// Member shapes with no duplicates, filtered by AddShape. OnSave writes them by ZIndex,
		/// and ReadExtra reads them back as IDs.
		/// </summary>
		private List<Shape2> shapes;

		/// <summary>
		/// Result of Shape2.SplitPaths over shapes. Each inner list is one connected path, and the
		/// member event handlers search these lists, not shapes.
		/// </summary>
		private List<List<Shape2>> shapeChains;

		/// <summary>
		/// Passed to SplitPaths. ReadExtra forces it to true for documents older than version 2005.
		/// </summary>
		private bool isClosed;

		/// <summary>
		/// Element IDs read from a stream. RefreshGeometry resolves them once and then sets this
		/// back to null.
		/// </summary>
		private int[] pendingIds;

		/// <summary>
		/// One point list per chain, with empty lists dropped. Their order fixes the vertex
		/// numbering in the Brush segment, so Tessellate, UploadVertices and Draw must all walk
		/// them in this same order.
		/// </summary>
		private List<PointList> contours;

		/// <summary>
		/// Element groups this instance is subscribed to, kept so DetachMemberHandlers can
		/// unsubscribe each one once.
		/// </summary>
		private List<ElementGroup> watchedGroups;

		/// <summary>
		/// While true, RefreshIfNeeded does nothing.
		/// </summary>
		private bool updatesPaused;

		/// <summary>
		/// Set by member events. ResumeUpdates refreshes only when it is set.
		/// </summary>
		private bool isDirty;

		private bool optionFlag;

		/// <summary>
		/// One device index buffer per (count, kind) run of tessellator output, all taken from
		/// bufferPool.
		/// </summary>
		private List<BufferBase> indexBuffers;

		private BufferPool bufferPool;

		/// <summary>
		/// Parallel to contourLists: entry n of each comes from the same tessellated polygon.
		/// </summary>
		private List<int[]> indexLists;

		/// <summary>
		/// Each array holds pairs (index count, kind), where kind 0, 1 and 2 select fan, strip and
		/// list topology.
		/// </summary>
		private List<int[]> contourLists;

		/// <summary>
		/// Total point count of all contours at the last tessellation. Vertices past this position
		/// in Brush come from combinedCoords.
		/// </summary>
		private int vertexCount;

		/// <summary>
		/// Flat x, y, z triples of vertices the tessellator added. ReleaseBuffers replaces it with
		/// an empty array.
		/// </summary>
		private double[] combinedCoords;

		/// <summary>
		/// One colored line segment per contour with more than one point, built by Points2.
		/// </summary>
		private List<BufferSlot> outlineSlots;

		/// <summary>
		/// Set by OnChanging when index buffers already exist. The next RefreshIfNeeded consumes it
		/// and skips one rebuild.
		/// </summary>
		private bool needsRebuild;

		public void SetClosed(bool closed)
		{
			isClosed = closed;
		}

		/// <summary>
		/// True only when the group has no member shapes.
		/// </summary>
		public new bool NeedsRedraw()
		{
			return shapes.Count == 0;
		}

		/// <summary>
		/// Returns the live list, so changes made through it bypass the kind and duplicate checks
		/// in AddShape.
		/// </summary>
		public new List<Shape2> Name()
		{
			return shapes;
		}

		public ShapeGroup(string name, GeometryManager manager, bool attach = true)
			: base(name, manager, attach)
		{
			// Outline segments use line-strip topology. UpdateLayout resets them to that topology
			// when the group is not Enabled.
			Index = manager.Device().LineStripPrimitive();
			LayoutState = ShapeKind.Fill;
			HoveredFlag = false;
			// When the base constructor left the label equal to a fixed decoded string, it is
			// replaced by a translated prefix followed by the next number from LayoutBase.
			if (Label == StringDecoder.DecodeString2(673209530))
			{
				Label = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString3(1419167330)) + StringDecoder.DecodeString3(1419167315) + LayoutBase.TakeNextNumber().ToString();
			}
			shapes = new List<Shape2>();
			shapeChains = new List<List<Shape2>>();
			contours = new List<PointList>();
			watchedGroups = new List<ElementGroup>();
			optionFlag = true;
			outlineSlots = new List<BufferSlot>();
			indexBuffers = new List<BufferBase>();
			indexLists = new List<int[]>();
			contourLists = new List<int[]>();
			// The pool owns every index buffer. ReleaseBuffers returns them to it before calling
			// DisposeAll.
			bufferPool = manager.Device().AllocateBufferPool();
		}

		/// <summary>
		/// The clone gets the same flags and shapes, added through AddShape so the same filter
		/// applies, and a copy of the watched-group list. Its contours and buffers are empty until
		/// it is refreshed.
		/// </summary>
		protected override object CreateInstance(bool attach = true)
		{
			ShapeGroup copy = new ShapeGroup(StringDecoder.ResolveString3(1195819591), Context, attach);
			copy.optionFlag = optionFlag;
			copy.isClosed = isClosed;
			using (List<Shape2>.Enumerator enumerator = shapes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Shape2 Current = enumerator.Current;
					copy.AddShape(Current);
				}
			}
			copy.watchedGroups.AddRange(watchedGroups);
			return copy;
		}

		/// <summary>
		/// Sources that are not a ShapeGroup are ignored. Shapes are appended to any existing
		/// members, and AddShape skips duplicates.
		/// </summary>
		protected override void OnCopied(Shape2 source)
		{
			if (source is ShapeGroup group)
			{
				optionFlag = group.optionFlag;
				isClosed = group.isClosed;
				using (List<Shape2>.Enumerator enumerator = group.shapes.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Shape2 Current = enumerator.Current;
						AddShape(Current);
					}
				}
			}
		}

		/// <summary>
		/// Frees the fill buffers before the outline segments, and only then the base object.
		/// </summary>
		public override void Dispose()
		{
			ReleaseBuffers();
			if (outlineSlots != null)
			{
				using (List<BufferSlot>.Enumerator enumerator = outlineSlots.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BufferSlot Current = enumerator.Current;
						Context.ReleaseSegment(Current);
					}
				}
				outlineSlots.Clear();
			}
			base.Dispose();
		}

		/// <summary>
		/// Runs at the start of every Tessellate, so a rebuild never keeps buffers from the
		/// previous one. Each index buffer is returned to the pool before DisposeAll.
		/// </summary>
		private void ReleaseBuffers()
		{
			combinedCoords = new double[0];
			contourLists.Clear();
			indexLists.Clear();
			Context.ReleaseSegment(Brush);
			using (List<BufferBase>.Enumerator enumerator = indexBuffers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BufferBase Current = enumerator.Current;
					bufferPool.Release(Current);
				}
			}
			bufferPool.DisposeAll();
			indexBuffers.Clear();
		}

		/// <summary>
		/// Returns an empty group in the same context, with no members copied.
		/// </summary>
		protected override Shape2 CreateSnapshot()
		{
			return new ShapeGroup(StringDecoder.DecodeString3(1419167300), Context, true);
		}

		/// <summary>
		/// Contours are rebuilt once after the whole batch is added. Outline segments are made only
		/// when at least one chain resulted.
		/// </summary>
		public void AddShapes(List<Shape2> items)
		{
			using (List<Shape2>.Enumerator enumerator = items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Shape2 Current = enumerator.Current;
					AddShape(Current);
				}
			}
			RebuildContours();
			if (shapeChains.Count > 0)
			{
				Points2();
			}
		}

		/// <summary>
		/// Rejects null, duplicates and the kinds None, Text, Image, Dimension, Drill, Group and
		/// Hatch. Adding a shape does not rebuild contours; AddShapes or a refresh does that.
		/// </summary>
		public void AddShape(Shape2 shape)
		{
			if (shape != null && shape.Layout() != ShapeKind.None && shape.Layout() != ShapeKind.Text && shape.Layout() != ShapeKind.Image && shape.Layout() != ShapeKind.Dimension && shape.Layout() != ShapeKind.Drill && shape.Layout() != ShapeKind.Group && shape.Layout() != ShapeKind.Hatch && !shapes.Contains(shape))
			{
				shapes.Add(shape);
			}
		}

		private void AttachMemberHandlers()
		{
			foreach (List<Shape2> chain in shapeChains)
			{
				foreach (Shape2 member in chain)
				{
					// AttachHandlers skips groups already in watchedGroups, so a group shared by
					// many members is subscribed only once.
					AttachHandlers(member);
				}
			}
		}

		private void DetachMemberHandlers()
		{
			using (List<ElementGroup>.Enumerator enumerator = watchedGroups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ElementGroup Current = enumerator.Current;
					// New delegates are passed here, but removal still matches the ones added
					// earlier, because delegate equality compares the target and the method.
					Current.RemoveModifiedHandler(new ChangeHandler(OnMemberRemoved));
					Current.RemoveMovedHandler(new ChangeHandler(OnMemberChanged));
					Current.RemoveResizedHandler(new ChangeHandler(OnMembersRemoved));
				}
			}
			watchedGroups.Clear();
		}

		/// <summary>
		/// Shapes without a renderer group get no subscription. The modified event maps to
		/// OnMemberRemoved, moved to OnMemberChanged, and resized to OnMembersRemoved.
		/// </summary>
		private void AttachHandlers(Shape2 shape)
		{
			if (shape != null && shape.Renderer() != null)
			{
				if (!watchedGroups.Contains(shape.Renderer()))
				{
					ElementGroup group = shape.Renderer();
					watchedGroups.Add(group);
					group.AddModifiedHandler(new ChangeHandler(OnMemberRemoved));
					group.AddMovedHandler(new ChangeHandler(OnMemberChanged));
					group.AddResizedHandler(new ChangeHandler(OnMembersRemoved));
				}
			}
		}

		/// <summary>
		/// Members are matched by ZIndex, not by reference, and at most one member per chain is
		/// removed. For example, with chain [A, B, C] and target B, the chain becomes [A, C]; if B
		/// was in shapes, B is removed and A is added so that chain still has a seed shape.
		/// </summary>
		private void OnMemberRemoved(object sender, EntityEventArgs args)
		{
			using (List<List<Shape2>>.Enumerator enumerator = shapeChains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Shape2> chain = enumerator.Current;
					int index = 0;
					while (index < chain.Count)
					{
						Shape2 item = chain[index];
						if (item.ZIndex() == args.Target().ZIndex())
						{
							chain.Remove(item);
							if (shapes.Contains(args.Target()))
							{
								shapes.Remove(args.Target());
								if (chain.Count > 0 && !shapes.Contains(chain[0]))
								{
									shapes.Add(chain[0]);
								}
							}
							isDirty = true;
							break;
						}
						index++;
					}
				}
			}
			// Once no shapes remain, the group unsubscribes and removes itself. isDirty is cleared
			// so a later ResumeUpdates does not refresh a removed group.
			if (shapes.Count == 0 && Renderer() != null)
			{
				isDirty = false;
				DetachMemberHandlers();
				Renderer().RemoveElement(this);
			}
		}

		/// <summary>
		/// Only marks the group dirty; the rebuild happens later. The break leaves only the inner
		/// loop, so the remaining chains are still scanned.
		/// </summary>
		private void OnMemberChanged(object sender, EntityEventArgs args)
		{
			if (isDirty)
			{
				return;
			}
			using (List<List<Shape2>>.Enumerator enumerator = shapeChains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Shape2> chain = enumerator.Current;
					foreach (Shape2 item in chain)
					{
						if (item.ZIndex() == args.Target().ZIndex())
						{
							isDirty = true;
							break;
						}
					}
				}
			}
			if (shapes.Count == 0 && Renderer() != null)
			{
				isDirty = false;
				DetachMemberHandlers();
				Renderer().RemoveElement(this);
			}
		}

		/// <summary>
		/// Same removal rule as OnMemberRemoved, applied to every entity in the event. Each entity
		/// removes at most one matching member per chain.
		/// </summary>
		private void OnMembersRemoved(object sender, EntityEventArgs args)
		{
			using (List<List<Shape2>>.Enumerator enumerator = shapeChains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Shape2> chain = enumerator.Current;
					using (List<Shape2>.Enumerator enumerator2 = args.Entities().GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							Shape2 removed = enumerator2.Current;
							int index = 0;
							while (index < chain.Count)
							{
								Shape2 member = chain[index];
								if (member.ZIndex() == removed.ZIndex())
								{
									chain.Remove(member);
									if (shapes.Contains(removed))
									{
										shapes.Remove(removed);
										if (chain.Count > 0 && !shapes.Contains(chain[0]))
										{
											shapes.Add(chain[0]);
										}
									}
									isDirty = true;
									break;
								}
								index++;
							}
						}
					}
				}
			}
			if (shapes.Count == 0 && Renderer() != null)
			{
				isDirty = false;
				DetachMemberHandlers();
				Renderer().RemoveElement(this);
			}
		}

		private void RebuildContours()
		{
			int contourIndex = 0;
			if (Enabled)
			{
				// Detaching before the chains are replaced is what unsubscribes the old groups;
				// once the list is cleared they could no longer be reached.
				DetachMemberHandlers();
				shapeChains.Clear();
				if (shapes.Count > 0)
				{
					shapeChains = Shape2.SplitPaths(shapes, isClosed);
				}
				AttachMemberHandlers();
				contours = BuildSegments(shapeChains);
				contourIndex = 0;
				// Removes empty contours in place. The decrement before the increment keeps the
				// index on the element that shifted in. For example, counts [0, 0, 5] lose both
				// zeros, and the 5 stays at index 0.
				while (contourIndex < contours.Count)
				{
					if (contours[contourIndex].Count == 0)
					{
						contours.RemoveAt(contourIndex--);
					}
					contourIndex++;
				}
			}
		}

		/// <summary>
		/// IDs 0 and 1 (selection and fill color) return false even when they change something; all
		/// other IDs go to the base and return true. OnRendered runs before a change, and OnChanged
		/// plus Layout run after it, only while Enabled.
		/// </summary>
		public override bool TryUpdate(int id, object value)
		{
			switch (id)
			{
			case 0:
				if (IsSelected == (bool)value)
				{
					return false;
				}
				if (Enabled)
				{
					OnRendered();
				}
				IsSelected = (bool)value;
				if (Renderer() != null)
				{
					// Selecting takes the fill color from the renderer group when one exists.
					FillColor2 = Renderer().GetColor();
				}
				if (Enabled)
				{
					OnChanged(EventArgs.Empty);
					Layout();
				}
				return false;
			case 1:
				// Unchanged colors are ignored, so no events fire.
				if (Validator.IsDifferentColor(BoxedColor.Unbox(value), FillColor2, 785, 782))
				{
					if (Enabled)
					{
						OnRendered();
					}
					FillColor2 = BoxedColor.Unbox(value);
					if (Enabled)
					{
						OnChanged(EventArgs.Empty);
						Layout();
					}
				}
				return false;
			default:
				base.TryUpdate(id, value);
				return true;
			}
		}

		public override object GetAttribute(int id)
		{
			switch (id)
			{
			case 0:
				return IsSelected;
			case 1:
				return FillColor2;
			default:
				return null;
			}
		}

		public override string GetLabel(int id)
		{
			switch (id)
			{
			case 0:
				return StringDecoder.DecodeString3(1419167346);
			case 1:
				return StringDecoder.ResolveString3(1195819531);
			default:
				return StringDecoder.DecodeString2(673209530);
			}
		}

		/// <summary>
		/// Matches the two IDs handled by GetAttribute and GetLabel.
		/// </summary>
		public override int GetCount()
		{
			return 2;
		}

		/// <summary>
		/// Selected groups report attribute 1 as an outline index. Unselected groups report it
		/// through GetFaceIndices instead.
		/// </summary>
		public override int[] GetOutlineIndices()
		{
			int[] indices = null;
			if (IsSelected)
			{
				indices = new int[1];
				indices[0] = 1;
				return indices;
			}
			return new int[0];
		}

		public override int[] GetFaceIndices()
		{
			int[] indices = null;
			if (!IsSelected)
			{
				indices = new int[1];
				indices[0] = 1;
				return indices;
			}
			return base.GetFaceIndices();
		}

		/// <summary>
		/// Unions the XY extent of each contour's 3D bounds, so Z is dropped. A null contour list
		/// leaves Bounds empty.
		/// </summary>
		protected override void ComputeBounds()
		{
			int contourIndex = 0;
			Bounds = Rect.Empty;
			if (contours == null)
			{
				return;
			}
			for (contourIndex = 0; contourIndex < contours.Count; contourIndex++)
			{
				if (ErrorReporter.IsEmptyRect(ref Bounds, 924, 922) && contours[contourIndex].Count > 0)
				{
					Rect3D first = PointMath.BoundsOf(contours[contourIndex]);
					Bounds = new Rect(first.X, BoundsMath.SelectRectComponent(ref first, 19, 36), BoundsMath.SelectRectComponent(ref first, 993, 985), BoundsMath.SelectRectComponent(ref first, 287, 294));
				}
				Rect3D box = PointMath.BoundsOf(contours[contourIndex]);
				Bounds = Rect.Union(Bounds, new Rect(box.X, box.Y, box.SizeX, box.SizeY));
			}
		}

		protected override void RefreshGeometry()
		{
			if (pendingIds != null)
			{
				List<Shape2> list = new List<Shape2>();
				for (int i = 0; i < pendingIds.Length; i++)
				{
					// Assumes a renderer is present whenever IDs are pending. Each ID is looked up
					// and added through AddShapes.
					list.Add(Renderer().FindElementById(pendingIds[i], true));
				}
				AddShapes(list);
			}
			// Cleared whether or not IDs were pending, so they are resolved only once.
			pendingIds = null;
			RefreshIfNeeded();
			base.RefreshGeometry();
		}

		/// <summary>
		/// A pending needsRebuild skips exactly one rebuild and is then cleared. Tessellation and
		/// bounds run only when shapes, chains and a renderer all exist, and bounds are computed
		/// from the fresh contours.
		/// </summary>
		protected override void RefreshIfNeeded()
		{
			if (updatesPaused || InitializedFlag)
			{
				return;
			}
			if (needsRebuild)
			{
				needsRebuild = false;
				return;
			}
			RebuildContours();
			if (Enabled && shapes.Count > 0 && shapeChains.Count > 0 && Renderer() != null)
			{
				Tessellate();
				ComputeBounds();
			}
		}

		/// <summary>
		/// Recreates all outline segments. Contours with fewer than two points get none.
		/// </summary>
		protected new void Points2()
		{
			if (InitializedFlag)
			{
				return;
			}
			foreach (BufferSlot item in outlineSlots)
			{
				Context.ReleaseSegment(item);
			}
			outlineSlots.Clear();
			foreach (PointList item2 in contours)
			{
				if (item2.Count > 1)
				{
					outlineSlots.Add(Context.CreateColoredSegment(item2, Shape2.DefaultStroke));
				}
			}
		}

		/// <summary>
		/// Recolors the existing buffers without rebuilding them. It takes the same lock as
		/// UpdateLayout, so colors never change in the middle of binding.
		/// </summary>
		protected new void Layout()
		{
			if (InitializedFlag)
			{
				return;
			}
			lock (this)
			{
				foreach (BufferSlot item in outlineSlots)
				{
					Context.SetColor(item, FillColor);
				}
				if (Brush.Offset > 0)
				{
					Context.SetColor(Brush, FillColor);
				}
			}
		}

		/// <summary>
		/// Groups the contours into polygons, each an outer contour followed by the contours it
		/// contains, and sends each polygon to the shared Tesselator. A point's vertex index is its
		/// position in all contours joined in order. For example, with counts 5, 4 and 6, the third
		/// contour starts at index 9, which matches the order UploadVertices writes.
		/// </summary>
		private void Tessellate()
		{
			ReleaseBuffers();
			List<double> coords = new List<double>();
			// Returning after ReleaseBuffers leaves a group with no contours holding no buffers.
			if (contours.Count == 0)
			{
				return;
			}
			vertexCount = 0;
			foreach (PointList contour in contours)
			{
				vertexCount += contour.Count;
			}
			Tesselator.instance.ReserveVertices(vertexCount);
			List<PointList> remaining = new List<PointList>(contours);
			while (remaining.Count > 0)
			{
				List<PointList> polygon = new List<PointList>();
				PointList outer = remaining[0];
				for (int i = 1; i < remaining.Count; i++)
				{
					// Contours that outer contains become holes of this polygon and leave
					// remaining.
					if (ClickBinder2.ContainsAll(outer, remaining[i]))
					{
						polygon.Add(remaining[i]);
						remaining.RemoveAt(i);
						i--;
					}
					else if (ClickBinder2.ContainsAll(remaining[i], outer))
					{
						// When remaining[i] encloses outer, outer becomes a hole. The enclosing
						// contour, at i - 1 once outer is removed, moves to the front as the new
						// outer, and the scan restarts.
						polygon.Add(outer);
						remaining.Remove(outer);
						outer = remaining[--i];
						remaining.Remove(outer);
						remaining.Insert(0, outer);
						i = 0;
					}
				}
				// The outer contour goes first, and its holes follow.
				polygon.Insert(0, outer);
				remaining.Remove(outer);
				int[] contourIndexes = new int[polygon.Count];
				for (int j = 0; j < polygon.Count; j++)
				{
					contourIndexes[j] = contours.IndexOf(polygon[j]);
				}
				Tesselator.instance.StartPolygon();
				for (int j = 0; j < polygon.Count; j++)
				{
					int vertexIndex = 0;
					for (int k = 0; k < contourIndexes[j]; k++)
					{
						vertexIndex += contours[k].Count;
					}
					Tesselator.instance.StartContour();
					// The loop stops at Count - 1, so the last point of each contour is not sent,
					// but vertexIndex still counts from the contour's start in the full list.
					for (int k = 0; k < polygon[j].Count - 1; k++)
					{
						Point3D point = polygon[j][k];
						double[] vertex = new double[3];
						vertex[0] = point.X;
						vertex[1] = point.Y;
						Tesselator.instance.AppendVertex(vertex, vertexIndex++);
					}
					Tesselator.instance.FinishContour();
				}
				Tesselator.instance.FinishPolygon();
				Tesselator.instance.ReadResults();
				// Extra vertices from every polygon are gathered in call order into one list.
				if (Tesselator.instance.CombinedCoords.Length > 0)
				{
					coords.AddRange(Tesselator.instance.CombinedCoords);
				}
				int[] indices = Tesselator.instance.Indices;
				int[] contourInfo = Tesselator.instance.ContourIndexes;
				// Added as a pair, so contourLists and indexLists stay the same length and
				// aligned.
				contourLists.Add(contourInfo);
				indexLists.Add(indices);
			}
			if (coords.Count > 0)
			{
				combinedCoords = coords.ToArray();
			}
			// Vertices are uploaded before the index buffers are built.
			UploadVertices();
			BuildIndexBuffers();
		}

		private void BuildIndexBuffers()
		{
			// The total is the vertex count, outline points and extra vertices. It is
			// compared against the 16-bit limit below.
			int total = vertexCount + combinedCoords.Length / 3;
			for (int listIndex = 0; listIndex < contourLists.Count; listIndex++)
			{
				int[] contourInfo = contourLists[listIndex];
				int[] indices = indexLists[listIndex];
				// The offset into indices is the sum of the earlier counts in the same array. For
				// example, with [6, 0, 9, 2], the second run starts at 6 and takes 9 indices as a
				// triangle list.
				for (int entry = 0; entry < contourInfo.Length; entry += 2)
				{
					int primitive = 0;
					if (contourInfo[entry + 1] == 0)
					{
						primitive = Context.Device().TriangleFanTopology();
					}
					else if (contourInfo[entry + 1] == 1)
					{
						primitive = Context.Device().TriangleStripPrimitive();
					}
					else if (contourInfo[entry + 1] == 2)
					{
						primitive = Context.Device().TriangleListPrimitive();
					}
					int offset = 0;
					for (int i = 0; i < entry; i += 2)
					{
						offset += contourInfo[i];
					}
					// The short/int choice depends on the vertex count. 32767 is short.MaxValue,
					// and 16-bit buffers are used only while the total stays below it.
					if (total < 32767)
					{
						// Passing true asks the pool for a 16-bit buffer, which matches the short
						// data written next.
						BufferBase buffer = bufferPool.Create(contourInfo[entry], primitive, true);
						short[] data = new short[contourInfo[entry]];
						for (int i = 0; i < data.Length; i++)
						{
							data[i] = (short)indices[offset + i];
						}
						buffer.Write<short>(data);
						indexBuffers.Add(buffer);
					}
					else
					{
						BufferBase buffer = bufferPool.Create(contourInfo[entry], primitive, false);
						int[] data = new int[contourInfo[entry]];
						for (int i = 0; i < data.Length; i++)
						{
							data[i] = indices[offset + i];
						}
						buffer.Write<int>(data);
						indexBuffers.Add(buffer);
					}
				}
			}
		}

		private void UploadVertices()
		{
			// Releases the old vertex segment first. When there is nothing to upload, no new
			// segment is created.
			Context.ReleaseSegment(Brush);
			int total = vertexCount;
			if (combinedCoords != null)
			{
				total += combinedCoords.Length;
			}
			if (total <= 0)
			{
				return;
			}
			Brush = Context.CreateVertexSegment(total, Context.Device().WriteOnlyUsage(), true);
			// Contour points are written first, then the tessellator's extra vertices. Index
			// values from Tessellate rely on this order.
			foreach (PointList contour in contours)
			{
				Context.UploadData<ColoredVertex>(Brush, ToVertices(contour));
			}
			if (combinedCoords != null && combinedCoords.Length > 0)
			{
				Context.UploadData<ColoredVertex>(Brush, ToVerticesFromCoords(combinedCoords));
			}
		}

		/// <summary>
		/// Flattens the points to z = 0 and colors them with FillColor.
		/// </summary>
		private ColoredVertex[] ToVertices(PointList points)
		{
			ColoredVertex[] vertices = new ColoredVertex[points.Count];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = new ColoredVertex(new SlimDX.Vector3((float)points[i].X, (float)points[i].Y, 0f), FillColor);
			}
			return vertices;
		}

		/// <summary>
		/// Reads consecutive x, y, z triples, keeping z. Any remainder of fewer than three values
		/// is dropped.
		/// </summary>
		private ColoredVertex[] ToVerticesFromCoords(double[] coords)
		{
			ColoredVertex[] vertices = new ColoredVertex[coords.Length / 3];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = new ColoredVertex(new SlimDX.Vector3((float)coords[i * 3], (float)coords[i * 3 + 1], (float)coords[i * 3 + 2]), FillColor);
			}
			return vertices;
		}

		/// <summary>
		/// While Enabled, binds each index buffer to the Brush vertices only when Bounds touches
		/// DefaultBounds. Otherwise it only resets the outline topology.
		/// </summary>
		public override void UpdateLayout()
		{
			Rect view = Shape2.DefaultBounds;
			lock (this)
			{
				if (Enabled)
				{
					if (view.Contains(Bounds) || view.IntersectsWith(Bounds))
					{
						foreach (BufferBase buffer in indexBuffers)
						{
							Context.SetElementRange(Brush, buffer);
						}
					}
				}
				else
				{
					foreach (BufferSlot slot in outlineSlots)
					{
						Context.SetTopology(slot, Context.Device().LineStripPrimitiveType());
					}
				}
			}
		}

		/// <summary>
		/// When buffers exist, the next refresh is skipped and Layout recolors the current buffers
		/// instead.
		/// </summary>
		protected override void OnChanging()
		{
			if (indexBuffers.Count > 0)
			{
				needsRebuild = true;
			}
			Layout();
		}

		/// <summary>
		/// Redraws the same triangles into the PDF. Returns early when the area does not touch
		/// Bounds.
		/// </summary>
		public override void Draw(XGraphics graphics, TORVITRO.GraphicsUnit unit, double scale, Rect area)
		{
			Graphics = graphics;
			if (!area.Contains(Bounds) && !area.IntersectsWith(Bounds))
			{
				return;
			}
			XSolidBrush brush = new XSolidBrush(ColorFactory.XColorFromArgb(EditorOptions.GetColorChannel(ref FillColor2, 389, 471), LogViewer.GetRedChannel(ref FillColor2, 735, 721), EditorOptions.GetColorChannel(ref FillColor2, 95, 12), RootFinder.GetBlue(ref FillColor2, 254, 151), 0, 71));
			// Rebuilds the vertex list in the same order as the device buffer, contours and then
			// extra vertices, so stored indices resolve to the same points.
			PointList points = new PointList();
			foreach (PointList contour in contours)
			{
				points.AddRange(contour);
			}
			for (int i = 0; i < combinedCoords.Length; i += 3)
			{
				points.Add(new Point3D(combinedCoords[i], combinedCoords[i + 1], 0.0));
			}
			for (int listIndex = 0; listIndex < contourLists.Count; listIndex++)
			{
				int[] contourInfo = contourLists[listIndex];
				int[] indices = indexLists[listIndex];
				for (int entry = 0; entry < contourInfo.Length; entry += 2)
				{
					int[] part = new int[contourInfo[entry]];
					int offset = 0;
					for (int i = 0; i < entry; i += 2)
					{
						offset += contourInfo[i];
					}
					for (int i = 0; i < part.Length; i++)
					{
						part[i] = indices[offset + i];
					}
					XGraphicsPath path = new XGraphicsPath();
					// Winding fill keeps overlapping triangles in one path filled, instead of
					// alternating.
					path.FillMode = XFillMode.Winding;
					path.StartFigure();
					// Fan: triangles are (p0, pi, pi+1), so 5 indices give 3 triangles.
					if (contourInfo[entry + 1] == 0)
					{
						XPoint center = ToPagePoint(points[part[0]].X, points[part[0]].Y, unit, scale);
						for (int i = 1; i < part.Length - 1; i++)
						{
							XPoint[] triangle = new XPoint[3];
							triangle[0] = center;
							triangle[1] = ToPagePoint(points[part[i]].X, points[part[i]].Y, unit, scale);
							triangle[2] = ToPagePoint(points[part[i + 1]].X, points[part[i + 1]].Y, unit, scale);
							PririTra.Script.CamScriptInterface.AddPolygon(path, triangle, 273, 258);
						}
					}
					else if (contourInfo[entry + 1] == 1)
					{
						XPoint[] triangle = new XPoint[3];
						for (int i = 2; i < part.Length; i++)
						{
							triangle[0] = ToPagePoint(points[part[i - 2]].X, points[part[i - 2]].Y, unit, scale);
							triangle[1] = ToPagePoint(points[part[i - 1]].X, points[part[i - 1]].Y, unit, scale);
							triangle[2] = ToPagePoint(points[part[i]].X, points[part[i]].Y, unit, scale);
							PririTra.Script.CamScriptInterface.AddPolygon(path, triangle, 805, 822);
						}
					}
					else if (contourInfo[entry + 1] == 2)
					{
						for (int i = 2; i < part.Length; i += 3)
						{
							XPoint[] triangle = new XPoint[3];
							triangle[0] = ToPagePoint(points[part[i - 2]].X, points[part[i - 2]].Y, unit, scale);
							triangle[1] = ToPagePoint(points[part[i - 1]].X, points[part[i - 1]].Y, unit, scale);
							triangle[2] = ToPagePoint(points[part[i]].X, points[part[i]].Y, unit, scale);
							path.AddPolygon(triangle);
						}
					}
					path.CloseFigure();
					graphics.DrawPath(brush, path);
				}
			}
		}

		/// <summary>
		/// Reads the closed flag or the member ID list, depending on the key.
		/// </summary>
		protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
			if (key != null)
			{
				if (key == StringDecoder.ResolveString(1296866984))
				{
					isClosed = PririTra.Script.Drill.ReadBoolValue(reader, 547, 606);
				}
				else if (key == StringDecoder.DecodeString4(877433986))
				{
					int count = reader.ReadInt32();
					// Negative counts are rejected. On seekable streams, so are counts larger than
					// the remaining bytes allow; for example, 40 bytes left allow at most 10 IDs.
					if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(int)))
					{
						throw new InvalidDataException();
					}
					pendingIds = new int[count];
					for (int i = 0; i < pendingIds.Length; i++)
					{
						pendingIds[i] = reader.ReadInt32();
					}
				}
			}
			// Applied after any key, so documents older than version 2005 always load as closed.
			if (DrillDocument.VersionNumber < 2005u)
			{
				isClosed = true;
			}
		}

		/// <summary>
		/// Writes the closed flag, then the member count under the same key ReadExtra uses for the
		/// ID list, followed by each member's ZIndex.
		/// </summary>
		protected override void OnSave(BinaryWriter writer)
		{
			PointSerializer.WriteNamedBool(writer, StringDecoder.DecryptString(65597291), isClosed);
			PointSerializer.WriteNamedInt(writer, StringDecoder.DecodeString4(877433986), shapes.Count);
			using (List<Shape2>.Enumerator enumerator = shapes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Shape2 Current = enumerator.Current;
					ItemListView.WriteValue(writer, Current.ZIndex(), 309, 324);
				}
			}
		}

		/// <summary>
		/// Clears isDirty so only changes made during the pause trigger a refresh.
		/// </summary>
		public void PauseUpdates()
		{
			updatesPaused = true;
			isDirty = false;
		}

		/// <summary>
		/// Refreshes once if any member changed during the pause.
		/// </summary>
		public void ResumeUpdates()
		{
			updatesPaused = false;
			if (isDirty)
			{
				RefreshIfNeeded();
			}
			isDirty = false;
		}

		/// <summary>
		/// Returns the live chain list built by the last RebuildContours.
		/// </summary>
		public new List<List<Shape2>> Sibling()
		{
			return shapeChains;
		}

		/// <summary>
		/// These static helpers each forward to one member of the given object and return its
		/// result.
		/// </summary>
		internal static string ReadControlText(System.Windows.Forms.Control control, int key1, int key2)
		{
			return control.Text;
		}

		internal static int FindCharIndex(string text, char value, int key1, int key2)
		{
			return text.IndexOf(value);
		}

		internal static bool FocusElement(UIElement element, int key1, int key2)
		{
			return element.Focus();
		}

		internal static void SetContent(System.Windows.Controls.ContentControl control, object content, int key1, int key2)
		{
			control.Content = content;
		}

		internal static void SetFilter(Microsoft.Win32.FileDialog dialog, string filter, int key1, int key2)
		{
			dialog.Filter = filter;
		}

		// The tree node's batch slots: updates held, then a refresh once the batch ends.

		void ContainerNode.BeginBatch() { this.PauseUpdates(); }

		void ContainerNode.RefreshSelection() { this.ResumeUpdates(); }

		/// <summary>
		/// Same as AddShapes: contours are rebuilt once after all items are added.
		/// </summary>
		public void AddChildren(List<Shape2> items)
		{
			this.AddShapes(items);
		}
	}
}
