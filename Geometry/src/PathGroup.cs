/*
 * Gathers path shapes into one filled group and turns their outlines into GPU fill meshes and PDF
 * triangles. Accepted children are split into chains by PathNode.SplitPaths, with one outline
 * polyline per chain. Outlines nested inside one another are tessellated together as one polygon,
 * and the results become index buffers over a single shared vertex mesh. Draw replays the same
 * index runs as triangles. The group listens to the layers of its chained nodes, so removed or
 * changed shapes prune the chains; once no children are left, the group detaches itself. Saving
 * writes the closed flag and the children's z-orders, which are resolved back into nodes on the
 * next RefreshGeometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using System.IO;
using SlimDX;
using TORVITRO;
#pragma warning disable 1591
namespace Geometry
{
	public class PathGroup : PathNode, IChartContainer
	{
		/// <summary>
		/// Direct members accepted by AddChild, held without duplicates; these are saved by z-order
		/// and are the input to SplitPaths.
		/// </summary>
		private List<PathNode> children;
		/// <summary>
		/// Chains produced by SplitPaths, rebuilt on every RebuildOutlines; the layer event
		/// handlers remove nodes from them in place.
		/// </summary>
		private List<List<PathNode>> chains;
		private bool closed;
		/// <summary>
		/// Z-orders read from a file, held until RefreshGeometry looks them up on the host canvas,
		/// then set back to null.
		/// </summary>
		private int[] pendingIds;
		/// <summary>
		/// One polyline per chain, with empty ones dropped; their order fixes each outline's vertex
		/// offset in the shared mesh.
		/// </summary>
		private List<Polyline3D> outlines;
		/// <summary>
		/// Layers whose events this group handles, each held at most once.
		/// </summary>
		private List<Layer3> layers;
		private bool suspended;
		/// <summary>
		/// Set by layer events when a chain was touched; Resume uses it to run a layout it had
		/// deferred.
		/// </summary>
		private bool dirty;
		private bool filled;
		private List<BufferBase> indexBuffers;
		private BufferFactory bufferFactory;
		/// <summary>
		/// Parallel with primitiveLists: one index array per tessellated polygon group.
		/// </summary>
		private List<int[]> indexLists;
		/// <summary>
		/// Flat (count, type) pairs per group; each pair covers a consecutive run of the matching
		/// index array.
		/// </summary>
		private List<int[]> primitiveLists;
		private int vertexCount;
		/// <summary>
		/// Extra x,y,z triples made by the tessellator, placed after all outline vertices in the
		/// mesh.
		/// </summary>
		private double[] combinedCoords;
		private List<BufferSlice> outlineMeshes;
		/// <summary>
		/// Set by PrepareUpdate so that the next UpdateLayout skips one rebuild.
		/// </summary>
		private bool updatePending;
		public void SetClosed(bool value)
		{
			closed = value;
		}
		/// <summary>
		/// True only while children is empty.
		/// </summary>
		public bool IsInitialized()
		{
			return children.Count == 0;
		}
		/// <summary>
		/// Returns the live children list, so changes to it change the group.
		/// </summary>
		public List<PathNode> IsRedrawPending()
		{
			return children;
		}
		/// <summary>
		/// Uses the line-list code as Index, anchors as FillGroup and turns off hit testing. A name
		/// equal to the compared string is replaced by a localized prefix joined with the
		/// incremented live count. Fill defaults to on.
		/// </summary>
		public PathGroup(string name, BufferManager style, bool register = true)
			: base(name, style, register)
		{
			Index = style.Device2().LineListCode();
			Anchor = ShapeKind.FillGroup;
			CanHitTest = false;
			if (PolylineVisual3D.StringEquals(Name, StringDecoder.DecryptString4(1188681552), 696, 722))
			{
				Name = ShapeBody.JoinThree(DocumentManager.Instance.Localize(StringDecoder.DecodeString3(1596659243)), StringDecoder.DecodeString3(1596659207), CadObject.IncrementLiveCount().ToString(), 340, 300);
			}
			children = new List<PathNode>();
			chains = new List<List<PathNode>>();
			outlines = new List<Polyline3D>();
			layers = new List<Layer3>();
			filled = true;
			outlineMeshes = new List<BufferSlice>();
			indexBuffers = new List<BufferBase>();
			indexLists = new List<int[]>();
			primitiveLists = new List<int[]>();
			bufferFactory = style.Device2().GetBufferFactory();
		}
		/// <summary>
		/// The copy gets the same child objects and layer entries, not clones; its chains and
		/// outlines stay empty until a rebuild.
		/// </summary>
		protected override object CreateInstance(bool register = true)
		{
			PathGroup copy = new PathGroup(StringDecoder.DecodeString4(978986909), Style, register);
			copy.filled = filled;
			copy.closed = closed;
			foreach (PathNode child in children)
			{
				copy.AddChild(child);
			}
			copy.layers.AddRange(layers);
			return copy;
		}
		/// <summary>
		/// Sources that are not a PathGroup are ignored; the source's children are added to the
		/// existing ones, and AddChild skips duplicates.
		/// </summary>
		protected override void OnCopied(PathNode source)
		{
			if (!(source is PathGroup))
			{
				return;
			}
			PathGroup other = (PathGroup)source;
			filled = other.filled;
			closed = other.closed;
			foreach (PathNode child in other.children)
			{
				AddChild(child);
			}
		}
		/// <summary>
		/// Tessellation output is released first, then each outline mesh, then the base resources.
		/// </summary>
		public override void Dispose()
		{
			ClearTessellation();
			if (outlineMeshes != null)
			{
				foreach (BufferSlice mesh in outlineMeshes)
				{
					Style.ReleaseMesh(mesh);
				}
				outlineMeshes.Clear();
			}
			base.Dispose();
		}
		/// <summary>
		/// combinedCoords is reset to an empty array rather than null, so later Length reads work.
		/// The fill mesh under Key and every index buffer are released before the lists are
		/// emptied.
		/// </summary>
		private void ClearTessellation()
		{
			combinedCoords = new double[0];
			primitiveLists.Clear();
			indexLists.Clear();
			Style.ReleaseMesh(Key);
			foreach (BufferBase buffer in indexBuffers)
			{
				bufferFactory.Release(buffer);
			}
			bufferFactory.DisposeAll();
			indexBuffers.Clear();
		}
		protected override PathNode CreateEmpty()
		{
			return new PathGroup(StringDecoder.DecodeString3(1596659218), Style, true);
		}
		/// <summary>
		/// Adds every node, then rebuilds chains and outlines once; outline meshes are rebuilt only
		/// when at least one chain came out.
		/// </summary>
		public void AddChildren(List<PathNode> nodes)
		{
			foreach (PathNode node in nodes)
			{
				AddChild(node);
			}
			RebuildOutlines();
			if (chains.Count > 0)
			{
				GetViewBounds();
			}
		}
		/// <summary>
		/// Null nodes and the kinds None, Text, Image, Dimension, Label, Fill and Hatch are dropped
		/// silently. No rebuild happens here; callers go through AddChildren or UpdateLayout.
		/// </summary>
		public void AddChild(PathNode node)
		{
			if (node == null)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.None)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.Text)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.Image)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.Dimension)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.Label)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.Fill)
			{
				return;
			}
			if (node.GetAnchor() == ShapeKind.Hatch)
			{
				return;
			}
			if (!children.Contains(node))
			{
				children.Add(node);
			}
		}
		/// <summary>
		/// Subscribes to the host canvas of each node in each chain; SubscribeLayer skips canvases
		/// already held.
		/// </summary>
		private void SubscribeLayers()
		{
			foreach (List<PathNode> chain in chains)
			{
				foreach (PathNode node in chain)
				{
					SubscribeLayer(node);
				}
			}
		}
		/// <summary>
		/// Detaches all three handlers before forgetting the layers, so RebuildOutlines can
		/// subscribe again without doubling handlers.
		/// </summary>
		private void UnsubscribeLayers()
		{
			foreach (Layer3 layer in layers)
			{
				layer.Removed -= OnLayerItemRemoved;
				layer.Replaced -= OnLayerItemReplaced;
				layer.Changed -= OnLayerItemsChanged;
			}
			layers.Clear();
		}
		/// <summary>
		/// Nodes without a host canvas add nothing.
		/// </summary>
		private void SubscribeLayer(PathNode node)
		{
			if (node == null)
			{
				return;
			}
			if (node.GetHostCanvas() == null)
			{
				return;
			}
			if (layers.Contains(node.GetHostCanvas()))
			{
				return;
			}
			Layer3 layer = node.GetHostCanvas();
			layers.Add(layer);
			layer.Removed += OnLayerItemRemoved;
			layer.Replaced += OnLayerItemReplaced;
			layer.Changed += OnLayerItemsChanged;
		}
		/// <summary>
		/// Matches nodes by z-order, not by reference, and removes at most one match per chain. If
		/// the removed shape was a direct child, the chain's new first node is promoted into
		/// children so the chain keeps a member. For example, chain [A,B,C] with child A removed
		/// becomes [B,C], and B joins children. With no children left, the group drops dirty and
		/// its subscriptions and detaches from its canvas.
		/// </summary>
		private void OnLayerItemRemoved(object sender, ShapeEventArgs args)
		{
			foreach (List<PathNode> chain in chains)
			{
				for (int i = 0; i < chain.Count; i++)
				{
					PathNode node = chain[i];
					if (node.GetZOrder() != args.GetShape().GetZOrder())
					{
						continue;
					}
					// Removing during the index loop is fine because the loop breaks straight
					// after.
					chain.Remove(node);
					if (children.Contains(args.GetShape()))
					{
						children.Remove(args.GetShape());
						if (chain.Count > 0 && !children.Contains(chain[0]))
						{
							children.Add(chain[0]);
						}
					}
					dirty = true;
					break;
				}
			}
			if (children.Count == 0 && GetHostCanvas() != null)
			{
				dirty = false;
				UnsubscribeLayers();
				GetHostCanvas().Detach(this);
			}
		}
		/// <summary>
		/// Only flags dirty and leaves the chains alone; once dirty, the scan is skipped. The break
		/// leaves only the inner loop.
		/// </summary>
		private void OnLayerItemReplaced(object sender, ShapeEventArgs args)
		{
			if (dirty)
			{
				return;
			}
			foreach (List<PathNode> chain in chains)
			{
				foreach (PathNode node in chain)
				{
					if (node.GetZOrder() == args.GetShape().GetZOrder())
					{
						dirty = true;
						break;
					}
				}
			}
			if (children.Count == 0 && GetHostCanvas() != null)
			{
				dirty = false;
				UnsubscribeLayers();
				GetHostCanvas().Detach(this);
			}
		}
		/// <summary>
		/// Same pruning as OnLayerItemRemoved, applied to each shape in the event, chain by chain.
		/// </summary>
		private void OnLayerItemsChanged(object sender, ShapeEventArgs args)
		{
			foreach (List<PathNode> chain in chains)
			{
				foreach (PathNode shape in args.GetShapes())
				{
					for (int i = 0; i < chain.Count; i++)
					{
						PathNode node = chain[i];
						if (node.GetZOrder() != shape.GetZOrder())
						{
							continue;
						}
						chain.Remove(node);
						if (children.Contains(shape))
						{
							children.Remove(shape);
							if (chain.Count > 0 && !children.Contains(chain[0]))
							{
								children.Add(chain[0]);
							}
						}
						dirty = true;
						break;
					}
				}
			}
			if (children.Count == 0 && GetHostCanvas() != null)
			{
				dirty = false;
				UnsubscribeLayers();
				GetHostCanvas().Detach(this);
			}
		}
		/// <summary>
		/// Does nothing until Initialized. The order matters: old subscriptions go first, the
		/// chains are split again, then the new chains' layers are subscribed. The decrement after
		/// RemoveAt keeps the index on the element that moved into the freed slot.
		/// </summary>
		private void RebuildOutlines()
		{
			if (!Initialized)
			{
				return;
			}
			UnsubscribeLayers();
			chains.Clear();
			if (children.Count > 0)
			{
				chains = PathNode.SplitPaths(children, closed);
			}
			SubscribeLayers();
			outlines = BuildSegments(chains);
			for (int i = 0; i < outlines.Count; i++)
			{
				if (outlines[i].Count != 0)
				{
					continue;
				}
				outlines.RemoveAt(i--);
			}
		}
		/// <summary>
		/// Index 0 is IsEnabled and index 1 is FillColor; both return false even when they change a
		/// value, and only other indices go to base and return true. When Initialized, redrawn is
		/// notified before the change, and OnChanged and a recolour run after it. Setting index 0
		/// also copies the host canvas fill colour.
		/// </summary>
		public override bool Invalidate(int index, object value)
		{
			switch (index)
			{
				case 0:
					if (IsEnabled == (bool)value)
					{
						return false;
					}
					if (Initialized)
					{
						NotifyRedrawn();
					}
					IsEnabled = (bool)value;
					if (GetHostCanvas() != null)
					{
						FillColor = GetHostCanvas().FillColor;
					}
					if (Initialized)
					{
						OnChanged(EventArgs.Empty);
						GetPointSet();
					}
					return false;
				case 1:
					if (!ChartModel.ColorsDiffer(AlignmentHelper.AsColor(value), FillColor, 6, 110))
					{
						return false;
					}
					if (Initialized)
					{
						NotifyRedrawn();
					}
					FillColor = AlignmentHelper.AsColor(value);
					if (Initialized)
					{
						OnChanged(EventArgs.Empty);
						GetPointSet();
					}
					return false;
				default:
					base.Invalidate(index, value);
					return true;
			}
		}
		/// <summary>
		/// Mirrors Invalidate's two indices; any other index gives null.
		/// </summary>
		public override object GetValue(int index)
		{
			switch (index)
			{
				case 0:
					return IsEnabled;
				case 1:
					return FillColor;
				default:
					return null;
			}
		}
		/// <summary>
		/// Any other index gets the same decoded value the constructor compares names with.
		/// </summary>
		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecodeString3(1596659291);
				case 1:
					return StringDecoder.DecodeString4(978986947);
				default:
					return StringDecoder.DecryptString4(1188681552);
			}
		}
		/// <summary>
		/// Two properties, matching indices 0 and 1 of GetValue and Invalidate.
		/// </summary>
		public override int GetCount()
		{
			return 2;
		}
		/// <summary>
		/// A disabled group exposes no index; an enabled one exposes only index 1, the fill colour.
		/// </summary>
		public override int[] GetIndices()
		{
			if (!IsEnabled)
			{
				return new int[0];
			}
			int[] indices = new int[1];
			indices[0] = 1;
			return indices;
		}
		/// <summary>
		/// Enabled groups defer to base; disabled ones return the single flag 1.
		/// </summary>
		public override int[] GetFlags()
		{
			if (IsEnabled)
			{
				return base.GetFlags();
			}
			int[] flags = new int[1];
			flags[0] = 1;
			return flags;
		}
		/// <summary>
		/// Starts from Layer3.ComputeBounds, seeds Bounds from the first non-empty outline's box
		/// while it is still empty, then unions in each outline's box.
		/// </summary>
		protected override void ComputeBounds2()
		{
			Bounds = Layer3.ComputeBounds(570, 522);
			if (outlines == null)
			{
				return;
			}
			for (int i = 0; i < outlines.Count; i++)
			{
				if (ShapeSketch.IsRectEmpty(ref Bounds, 896, 951) && outlines[i].Count > 0)
				{
					Rect3D first = Point3DExtensions.BoundingBox(outlines[i]);
					Bounds = new Rect(ChartPanel.SelectAxis(ref first, 265, 309), ChartPanel.SelectAxis(ref first, 267, 310), ValueConverter.GetSizeX(ref first, 377, 369), ScriptWindow.GetSizeY(ref first, 348, 268));
				}
				Rect3D box = Point3DExtensions.BoundingBox(outlines[i]);
				Bounds = Rect.Union(Bounds, new Rect(ChartPanel.SelectAxis(ref box, 161, 157), box.Y, box.SizeX, box.SizeY));
			}
		}
		/// <summary>
		/// Resolving pendingIds needs a host canvas, since FindById is called on it; clearing the
		/// ids makes this happen only once per load.
		/// </summary>
		protected override void RefreshGeometry()
		{
			if (pendingIds != null)
			{
				List<PathNode> nodes = new List<PathNode>();
				for (int i = 0; i < pendingIds.Length; i++)
				{
					nodes.Add(GetHostCanvas().FindById(pendingIds[i], true));
				}
				AddChildren(nodes);
				pendingIds = null;
			}
			UpdateLayout();
			base.RefreshGeometry();
		}
		/// <summary>
		/// Skipped while suspended or batching, and a pending update flag is used up by skipping
		/// one pass. Tessellation needs Initialized, children, chains and a host canvas, and bounds
		/// are computed only after it.
		/// </summary>
		protected override void UpdateLayout()
		{
			if (suspended)
			{
				return;
			}
			if (IsBatching)
			{
				return;
			}
			if (updatePending)
			{
				updatePending = false;
				return;
			}
			RebuildOutlines();
			if (!Initialized)
			{
				return;
			}
			if (children.Count <= 0)
			{
				return;
			}
			if (chains.Count <= 0)
			{
				return;
			}
			if (GetHostCanvas() == null)
			{
				return;
			}
			TessellateOutlines();
			ComputeBounds2();
		}
		/// <summary>
		/// Rebuilds the outline line meshes: old ones are released, then one is made per outline
		/// with at least two points, coloured with PathNode.EndColor.
		/// </summary>
		protected void GetViewBounds()
		{
			if (IsBatching)
			{
				return;
			}
			foreach (BufferSlice mesh in outlineMeshes)
			{
				Style.ReleaseMesh(mesh);
			}
			outlineMeshes.Clear();
			foreach (Polyline3D outline in outlines)
			{
				if (outline.Count <= 1)
				{
					continue;
				}
				outlineMeshes.Add(Style.CreateMeshFromPoints(outline, PathNode.EndColor));
			}
		}
		/// <summary>
		/// Takes the same lock as Render, so a recolour never overlaps a draw; the fill mesh is
		/// recoloured only when Key.Start is above zero.
		/// </summary>
		protected void GetPointSet()
		{
			if (IsBatching)
			{
				return;
			}
			lock (this)
			{
				foreach (BufferSlice mesh in outlineMeshes)
				{
					Style.SetVertexColor(mesh, ActiveColor);
				}
				if (Key.Start > 0)
				{
					Style.SetVertexColor(Key, ActiveColor);
				}
			}
		}
		/// <summary>
		/// Outlines that contain each other are grouped, so an outer outline and the ones inside it
		/// go to the tessellator as one polygon with several contours. Each vertex index is its
		/// position in all outlines joined in order, so the tessellator's indices address the mesh
		/// UploadVertices fills.
		/// </summary>
		private void TessellateOutlines()
		{
			ClearTessellation();
			List<double> combined = new List<double>();
			if (outlines.Count == 0)
			{
				return;
			}
			vertexCount = 0;
			foreach (Polyline3D outline in outlines)
			{
				vertexCount += outline.Count;
			}
			Tesselator.Instance.ReserveVertices(vertexCount);
			List<Polyline3D> remaining = new List<Polyline3D>(outlines);
			while (remaining.Count > 0)
			{
				List<Polyline3D> group = new List<Polyline3D>();
				Polyline3D current = remaining[0];
				for (int g = 1; g < remaining.Count; g++)
				{
					if (PointListExtensions.ContainsAll(current, remaining[g]))
					{
						group.Add(remaining[g]);
						remaining.RemoveAt(g);
						g--;
					}
					else if (PointListExtensions.ContainsAll(remaining[g], current))
					{
						group.Add(current);
						remaining.Remove(current);
						current = remaining[g - 1];
						remaining.Remove(current);
						remaining.Insert(0, current);
						g = 0;
					}
				}
				group.Insert(0, current);
				remaining.Remove(current);
				int[] positions = new int[group.Count];
				for (int i = 0; i < group.Count; i++)
				{
					positions[i] = outlines.IndexOf(group[i]);
				}
				Tesselator.Instance.StartPolygon();
				for (int j = 0; j < group.Count; j++)
				{
					// The offset is the sum of earlier outline counts; with counts 5, 4 and 6,
					// outline 2 starts at 9.
					int vertexIndex = 0;
					for (int l = 0; l < positions[j]; l++)
					{
						vertexIndex += outlines[l].Count;
					}
					Tesselator.Instance.StartContour();
					// Stops one short of Count, so the last point of each polyline is not fed in
					// as a contour vertex.
					for (int m = 0; m < group[j].Count - 1; m++)
					{
						Point3D point = group[j][m];
						// Only x and y are set, so contours lie at z = 0.
						double[] coords = new double[3];
						coords[0] = ScriptPanel2.ReadPointX(ref point, 319, 282);
						coords[1] = PropertyEditorWindow.ReadPointY(ref point, 521, 569);
						Tesselator.Instance.AddVertexCoords(coords, vertexIndex++);
					}
					Tesselator.Instance.FinishContour();
				}
				Tesselator.Instance.FinishPolygon();
				Tesselator.Instance.Tessellate();
				if (Tesselator.Instance.CombinedCoords.Length > 0)
				{
					combined.AddRange(Tesselator.Instance.CombinedCoords);
				}
				int[] indices = Tesselator.Instance.Indices;
				int[] indexes = Tesselator.Instance.Indexes;
				primitiveLists.Add(indexes);
				indexLists.Add(indices);
			}
			if (combined.Count > 0)
			{
				combinedCoords = combined.ToArray();
			}
			UploadVertices();
			BuildIndexBuffers();
		}
		/// <summary>
		/// Each (count, type) pair becomes one buffer; type 0 is a fan, 1 a strip and 2 a list, and
		/// other values leave the code at 0. Its indices start at the sum of earlier counts: with
		/// primitives [3,0,6,2], the second run reads indices 3 to 8 as a triangle list.
		/// </summary>
		private void BuildIndexBuffers()
		{
			// Vertex total is the outline points plus one per combined triple.
			int total = vertexCount + combinedCoords.Length / 3;
			for (int listIndex = 0; listIndex < primitiveLists.Count; listIndex++)
			{
				int[] primitives = primitiveLists[listIndex];
				int[] indices = indexLists[listIndex];
				for (int e = 0; e < primitives.Length; e += 2)
				{
					int primitiveType = 0;
					if (primitives[e + 1] == 0)
					{
						primitiveType = Style.Device2().TriangleFanCode();
					}
					if (primitives[e + 1] == 1)
					{
						primitiveType = Style.Device2().TriangleStripCode();
					}
					if (primitives[e + 1] == 2)
					{
						primitiveType = Style.Device2().TriangleListCode();
					}
					// Short indices are used only while the vertex count stays below 32767. Above
					// that, 32-bit indices are used so that values above the short range are not
					// truncated.
					if (total < 32767)
					{
						BufferBase buffer = bufferFactory.Create(primitives[e], primitiveType, true);
						short[] shortIndices = new short[primitives[e]];
						int offset = 0;
						for (int k = 0; k < e; k += 2)
						{
							offset += primitives[k];
						}
						for (int l = 0; l < shortIndices.Length; l++)
						{
							shortIndices[l] = (short)indices[offset + l];
						}
						buffer.Write<short>(shortIndices);
						indexBuffers.Add(buffer);
					}
					else
					{
						BufferBase buffer = bufferFactory.Create(primitives[e], primitiveType, false);
						int[] intIndices = new int[primitives[e]];
						int offset = 0;
						for (int s = 0; s < e; s += 2)
						{
							offset += primitives[s];
						}
						for (int t = 0; t < intIndices.Length; t++)
						{
							intIndices[t] = indices[offset + t];
						}
						buffer.Write<int>(intIndices);
						indexBuffers.Add(buffer);
					}
				}
			}
		}
		/// <summary>
		/// Allocates one mesh under Key and writes every outline's points, then the combined
		/// vertices, in the order the tessellator indices assume. When the count is zero, nothing
		/// is allocated and Key stays released.
		/// </summary>
		private void UploadVertices()
		{
			Style.ReleaseMesh(Key);
			int count = vertexCount;
			if (combinedCoords != null)
			{
				count += combinedCoords.Length;
			}
			if (count <= 0)
			{
				return;
			}
			Key = Style.AllocateMesh(count, Style.Device2().BufferUsageCode(), true);
			foreach (Polyline3D outline in outlines)
			{
				Style.UploadData<ColoredVertex>(Key, ToVertices(outline));
			}
			if (combinedCoords != null && combinedCoords.Length > 0)
			{
				Style.UploadData<ColoredVertex>(Key, ToVertices(combinedCoords));
			}
		}
		/// <summary>
		/// Narrows x and y to float, sets z to 0 and colours each vertex with ActiveColor.
		/// </summary>
		private ColoredVertex[] ToVertices(Polyline3D outline)
		{
			ColoredVertex[] vertices = new ColoredVertex[outline.Count];
			for (int i = 0; i < vertices.Length; i++)
			{
				Point3D pointX = outline[i];
				float x = (float)ScriptPanel2.ReadPointX(ref pointX, 783, 810);
				Point3D pointY = outline[i];
				vertices[i] = new ColoredVertex(new Vector3(x, (float)PropertyEditorWindow.ReadPointY(ref pointY, 350, 366), 0f), ActiveColor);
			}
			return vertices;
		}
		/// <summary>
		/// Reads x,y,z triples; any trailing partial triple is dropped by the integer division.
		/// </summary>
		private ColoredVertex[] ToVertices(double[] coords)
		{
			ColoredVertex[] vertices = new ColoredVertex[coords.Length / 3];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = new ColoredVertex(new Vector3((float)coords[i * 3], (float)coords[i * 3 + 1], (float)coords[i * 3 + 2]), ActiveColor);
			}
			return vertices;
		}
		/// <summary>
		/// Under the lock, an initialized group whose bounds lie in or overlap the default view
		/// draws every index buffer against the mesh under Key. An uninitialized group sets its
		/// outline meshes to line strips instead.
		/// </summary>
		public override void Render()
		{
			Rect view = PathNode.DefaultBounds;
			lock (this)
			{
				if (Initialized && (Route.RectContains(ref view, Bounds, 14, 3) || RectHelper.Overlaps(ref view, Bounds, 837, 782)))
				{
					foreach (BufferBase buffer in indexBuffers)
					{
						Style.ApplyDescriptor(Key, buffer);
					}
					return;
				}
				if (!Initialized)
				{
					foreach (BufferSlice mesh in outlineMeshes)
					{
						Style.SetIndexData(mesh, Style.Device2().LineStripCode());
					}
				}
			}
		}
		/// <summary>
		/// Only a group that already has fill buffers marks the next layout to be skipped; the
		/// recolour always runs.
		/// </summary>
		protected override void PrepareUpdate()
		{
			if (indexBuffers.Count > 0)
			{
				updatePending = true;
			}
			GetPointSet();
		}
		/// <summary>
		/// Skips work when Bounds is neither inside nor overlapping the view. The points are
		/// numbered exactly like the vertex mesh, outline points first and then combined x,y, so
		/// the stored indices resolve here too. Each (count, type) run becomes one path with
		/// winding fill, filled with a FillColor brush.
		/// </summary>
		public override void Draw(PdfSharp.Drawing.XGraphics graphics, GraphicsUnit unit, double scale, Rect view)
		{
			Canvas = graphics;
			if (!Route.RectContains(ref view, Bounds, 286, 275))
			{
				if (!RectHelper.Overlaps(ref view, Bounds, 600, 531))
				{
					return;
				}
			}
			PdfSharp.Drawing.XSolidBrush brush = new PdfSharp.Drawing.XSolidBrush(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 414, 399), ColorBrushList.GetColorChannel(ref FillColor, 428, 492), SurfaceModel.GetGreen(ref FillColor, 896, 897), ColorBrushList.GetColorChannel(ref FillColor, 282, 347), 695, 656));
			Polyline3D points = new Polyline3D();
			foreach (Polyline3D outline in outlines)
			{
				points.AddRange(outline);
			}
			for (int d = 0; d < combinedCoords.Length; d += 3)
			{
				points.Add(new Point3D(combinedCoords[d], combinedCoords[d + 1], 0.0));
			}
			for (int g = 0; g < primitiveLists.Count; g++)
			{
				int[] primitives = primitiveLists[g];
				int[] indices = indexLists[g];
				for (int j = 0; j < primitives.Length; j += 2)
				{
					int[] vertexIndices = new int[primitives[j]];
					int offset = 0;
					for (int m = 0; m < j; m += 2)
					{
						offset += primitives[m];
					}
					for (int p = 0; p < vertexIndices.Length; p++)
					{
						vertexIndices[p] = indices[offset + p];
					}
					PdfSharp.Drawing.XGraphicsPath path = new PdfSharp.Drawing.XGraphicsPath();
					TextEditorControl.SetFillMode(path, PdfSharp.Drawing.XFillMode.Winding, 1001, 946);
					DigitChecker.StartFigure(path, 97, 74);
					// Fan: five indices make triangles (0,1,2), (0,2,3) and (0,3,4), all sharing
					// the first point.
					if (primitives[j + 1] == 0)
					{
						Point3D first = points[vertexIndices[0]];
						PdfSharp.Drawing.XPoint origin = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref first, 960, 997), PropertyEditorWindow.ReadPointY(ref first, 854, 870), unit, scale);
						for (int w = 1; w < vertexIndices.Length - 1; w++)
						{
							PdfSharp.Drawing.XPoint[] triangle = new PdfSharp.Drawing.XPoint[3];
							triangle[0] = origin;
							Point3D second = points[vertexIndices[w]];
							triangle[1] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref second, 511, 474), PropertyEditorWindow.ReadPointY(ref second, 686, 670), unit, scale);
							Point3D third = points[vertexIndices[w + 1]];
							triangle[2] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref third, 424, 397), PropertyEditorWindow.ReadPointY(ref third, 347, 363), unit, scale);
							AssetFolder.AddPolygon(path, triangle, 596, 587);
						}
					}
					else if (primitives[j + 1] == 1)
					{
						PdfSharp.Drawing.XPoint[] triangle = new PdfSharp.Drawing.XPoint[3];
						for (int z = 2; z < vertexIndices.Length; z++)
						{
							Point3D first = points[vertexIndices[z - 2]];
							triangle[0] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref first, 12, 41), PropertyEditorWindow.ReadPointY(ref first, 96, 80), unit, scale);
							Point3D second = points[vertexIndices[z - 1]];
							triangle[1] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref second, 182, 147), PropertyEditorWindow.ReadPointY(ref second, 589, 637), unit, scale);
							Point3D third = points[vertexIndices[z]];
							triangle[2] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref third, 1000, 973), PropertyEditorWindow.ReadPointY(ref third, 200, 248), unit, scale);
							AssetFolder.AddPolygon(path, triangle, 689, 686);
						}
					}
					else if (primitives[j + 1] == 2)
					{
						for (int t = 2; t < vertexIndices.Length; t += 3)
						{
							PdfSharp.Drawing.XPoint[] triangle = new PdfSharp.Drawing.XPoint[3];
							Point3D first = points[vertexIndices[t - 2]];
							triangle[0] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref first, 119, 82), PropertyEditorWindow.ReadPointY(ref first, 862, 878), unit, scale);
							Point3D second = points[vertexIndices[t - 1]];
							triangle[1] = ToPdfPointFromXY(ScriptPanel2.ReadPointX(ref second, 759, 722), second.Y, unit, scale);
							Point3D third = points[vertexIndices[t]];
							triangle[2] = ToPdfPointFromXY(third.X, third.Y, unit, scale);
							path.AddPolygon(triangle);
						}
					}
					path.CloseFigure();
					graphics.DrawPath(brush, path);
				}
			}
		}
		/// <summary>
		/// One key reads the closed flag; another reads a count and then that many z-orders into
		/// pendingIds for RefreshGeometry. Documents loaded below version 2005 get closed set to
		/// true on every call, whatever the key.
		/// </summary>
		protected override void ReadCustomProperty(BinaryReader reader, string key, Document2 document)
		{
			if (key != null)
			{
				if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString(1390533141), 361, 259))
				{
					closed = SceneElement.ReadFlag(reader, 281, 304);
				}
				else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString2(417595541), 813, 839))
				{
					pendingIds = new int[MainWindow2.ReadInt(reader, 812, 774)];
					for (int i = 0; i < pendingIds.Length; i++)
					{
						pendingIds[i] = MainWindow2.ReadInt(reader, 690, 664);
					}
				}
			}
			if (Document2.LoadingVersion < 2005u)
			{
				closed = true;
			}
		}
		/// <summary>
		/// Children are written as z-orders after their count, which is the layout
		/// ReadCustomProperty reads into pendingIds.
		/// </summary>
		protected override void WriteExtra(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062934), closed);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595541), children.Count);
			foreach (PathNode child in children)
			{
				IntWriter.WriteInt32(writer, child.GetZOrder(), 968, 1010);
			}
		}
		/// <summary>
		/// Clearing dirty means Resume reacts only to events that arrive while suspended.
		/// </summary>
		public void Suspend()
		{
			suspended = true;
			dirty = false;
		}
		/// <summary>
		/// Runs the one deferred layout if layer events marked the group dirty while suspended.
		/// </summary>
		public void Resume()
		{
			suspended = false;
			if (dirty)
			{
				UpdateLayout();
			}
			dirty = false;
		}
		/// <summary>
		/// Returns the live chains list, which RebuildOutlines replaces.
		/// </summary>
		public List<List<PathNode>> GetParent()
		{
			return chains;
		}
		/// <summary>
		/// Commit suspends layout and Revert resumes it.
		/// </summary>
		void IChartContainer.Commit() { this.Suspend(); }
		void IChartContainer.Revert() { this.Resume(); }
		/// <summary>
		/// Pass-through helpers; each result depends only on the first argument.
		/// </summary>
		internal static bool IsThreadAlive(System.Threading.Thread thread, int b, int c)
		{
			return thread.IsAlive;
		}
		internal static void CloseReader(TextReader reader, int b, int c)
		{
			reader.Close();
		}
		internal static System.Drawing.FontFamily GetFontFamily(System.Drawing.Font font, int b, int c)
		{
			return font.FontFamily;
		}
		internal static System.Drawing.FontStyle GetFontStyle(System.Drawing.Font font, int b, int c)
		{
			return font.Style;
		}
	}
}
