/*
 * Holds a box region drawn as a translucent solid cuboid and a wireframe cuboid, mesh faces
 * grouped into render batches, and nested lists of segment paths that are drawn as colored line
 * fragments through a GeometryManager scene. The origin and size setters rebuild the two cuboid
 * models, and the scene setter also releases and recreates the line fragments. ComputeLayout
 * gathers faces from the batches and from the sections' holes or seams, picks a square cell size
 * that keeps the grid at or under one million cells, sorts faces into a column-by-row grid and
 * marks which cells are flat. ReadState and WriteState exchange the box, the flags and the paths
 * as tagged values ended by "EndPart". UpdateView draws the box and fragments with temporary
 * transforms and lighting changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class VoxelGrid
	{
		private List<Shape2> sections;

		/// <summary>
		/// Handles returned by the scene for each drawn segment path; they must be released through
		/// the same scene that created them.
		/// </summary>
		private List<BufferSlot> fragments;

		private List<RenderBatch> blocks;

		/// <summary>
		/// Always the first entry of blocks; ReadState replaces both together so they stay in step.
		/// </summary>
		private RenderBatch mainBlock;

		private CuboidModel boxModel;

		private CuboidModel outlineModel;

		private Color baseColor;

		private Color highlightColor;

		private double originX;

		private double originY;

		private double originZ;

		private double sizeX;

		private double sizeY;

		private double sizeZ;

		private GeometryManager scene;

		private Rect3D defaultBounds3D = Rect3D.Empty;

		private Rect defaultBounds2D = Rect.Empty;

		/// <summary>
		/// Spatial grid indexed [column][row]; a column array is only allocated once a face lands
		/// in it, and a cell list only once a face lands in that cell.
		/// </summary>
		private LinkedList<MeshFace>[][] cellLists;

		/// <summary>
		/// Same [column][row] shape as cellLists; true marks an empty cell or one whose faces all
		/// lie at a single Z.
		/// </summary>
		private bool[][] cellMask;

		private Rect3D bounds3D;

		private Rect bounds2D;

		private double cellSize;

		private int columnCount;

		private int rowCount;

		private double layoutDepth;

		/// <summary>
		/// Three levels: group, then list within the group, then path; AddGroupList and AddPoint
		/// always append to the last group.
		/// </summary>
		private List<List<List<SegmentPath>>> pointGroups = new List<List<List<SegmentPath>>>();

		private List<List<SegmentPath>> loosePaths = new List<List<SegmentPath>>();

		/// <summary>
		/// Minimum vertex Z a face needs for ComputeLayout to put it into the grid.
		/// </summary>
		private double tolerance;

		private bool drawOutline;
		public List<Shape2> GetSections()
		{
			return sections;
		}

		public List<RenderBatch> GetBlocks()
		{
			return blocks;
		}

		public Color GetBaseColor()
		{
			return baseColor;
		}

		public void SetBaseColor(Color value)
		{
			// Only segment fragments are recolored here; the cuboid models keep their old color
			// until RebuildSurfaces runs again.
			if (baseColor != value)
			{
				baseColor = value;
				UpdateColors();
			}
		}

		public void SetHighlightColor(Color value)
		{
			highlightColor = value;
		}

		public void SetOriginX(double value)
		{
			if (originX != value)
			{
				originX = value;
				// Passing false rebuilds only the two cuboids, so the segment fragments already in
				// the scene stay as they are.
				RebuildSurfaces(false);
			}
		}

		public void SetOriginY(double value)
		{
			if (originY != value)
			{
				originY = value;
				RebuildSurfaces(false);
			}
		}

		public double GetOriginZ()
		{
			return originZ;
		}

		public void SetOriginZ(double value)
		{
			if (originZ != value)
			{
				originZ = value;
				RebuildSurfaces(false);
			}
		}

		public void SetSizeX(double value)
		{
			if (sizeX != value)
			{
				sizeX = value;
				RebuildSurfaces(false);
			}
		}

		public void SetSizeY(double value)
		{
			if (sizeY != value)
			{
				sizeY = value;
				RebuildSurfaces(false);
			}
		}

		public double GetSizeZ()
		{
			return sizeZ;
		}

		public void SetSizeZ(double value)
		{
			if (sizeZ != value)
			{
				sizeZ = value;
				RebuildSurfaces(false);
			}
		}

		public void SetScene(GeometryManager value)
		{
			if (scene != value)
			{
				// Must run before the field changes, because the existing fragments are released
				// through the scene that created them.
				RemoveFragments();
				scene = value;
				// Uses the default withGroups, so every path in pointGroups and loosePaths is
				// drawn again in the new scene.
				RebuildSurfaces();
			}
		}

		public LinkedList<MeshFace>[][] GetCellLists()
		{
			return cellLists;
		}

		public bool[][] GetCellMask()
		{
			return cellMask;
		}

		public double GetCellSize()
		{
			return cellSize;
		}

		public int GetColumnCount()
		{
			return columnCount;
		}

		public int GetRowCount()
		{
			return rowCount;
		}

		public Rect3D GetBounds3D()
		{
			return bounds3D;
		}

		public Rect GetBounds2D()
		{
			return bounds2D;
		}

		public List<List<List<SegmentPath>>> GetPointGroups()
		{
			return pointGroups;
		}

		/// <summary>
		/// Reads the IsSplit flag of the first face of mainBlock only, and returns false when the
		/// block holds no faces.
		/// </summary>
		public bool HasVisibleBlocks()
		{
			if (mainBlock.Count <= 0)
			{
				return false;
			}
			return mainBlock[0].IsSplit;
		}

		public void ApplyVisibility(bool value)
		{
			using (List<MeshFace>.Enumerator enumerator = mainBlock.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.IsSplit = value;
				}
			}
		}

		public void SetTolerance(double value)
		{
			tolerance = value;
		}

		public void SetDrawOutline(bool value)
		{
			drawOutline = value;
		}

		public VoxelGrid()
		{
			blocks = new List<RenderBatch>();
			mainBlock = new RenderBatch();
			blocks.Add(mainBlock);
			fragments = new List<BufferSlot>();
			sections = new List<Shape2>();
		}

		/// <summary>
		/// Disposes both cuboid models and releases every fragment, leaving the path lists intact
		/// so they can be drawn again.
		/// </summary>
		public void RemoveFragments()
		{
			if (boxModel != null)
			{
				boxModel.Dispose();
				boxModel = null;
			}
			if (outlineModel != null)
			{
				outlineModel.Dispose();
				outlineModel = null;
			}
			foreach (BufferSlot item in fragments)
			{
				scene.ReleaseSegment(item);
			}
			fragments.Clear();
		}

		/// <summary>
		/// The solid cuboid uses the base color at alpha 10 so it stays see-through, while the
		/// wireframe uses the full base color. Existing models are disposed before being replaced.
		/// </summary>
		public void RebuildSurfaces(bool withGroups = true)
		{
			Color color = Color.FromArgb(10, baseColor.R, baseColor.G, baseColor.B);
			if (boxModel != null)
			{
				boxModel.Dispose();
			}
			if (outlineModel != null)
			{
				outlineModel.Dispose();
			}
			boxModel = CuboidModel.BuildCuboid(scene, new Rect3D(new Point3D(originX, originY, originZ), new Size3D(sizeX, sizeY, sizeZ)), RenderMode.Solid, LayerRegistry.ToArgb(color));
			outlineModel = CuboidModel.BuildCuboid(scene, new Rect3D(new Point3D(originX, originY, originZ), new Size3D(sizeX, sizeY, sizeZ)), RenderMode.Wireframe, LayerRegistry.ToArgb(baseColor));
			// Adds fragments without releasing the old ones, so callers that pass true after
			// fragments already exist should release them first, as SetScene does.
			if (withGroups)
			{
				foreach (List<List<SegmentPath>> item in pointGroups)
				{
					AddSegmentGroups(item);
				}
				AddSegmentGroups(loosePaths);
			}
		}

		/// <summary>
		/// Unlike RemoveFragments, this also drops pointGroups, but loosePaths and the cuboid
		/// models are kept.
		/// </summary>
		public void ClearFragmentsAndGroups()
		{
			foreach (BufferSlot item in fragments)
			{
				scene.ReleaseSegment(item);
			}
			fragments.Clear();
			pointGroups.Clear();
		}

		/// <summary>
		/// Needs at least one face in the gathered list, because the bounds start from list[0]. The
		/// depth argument is stored and returned unchanged.
		/// </summary>
		public double ComputeLayout(double size, double depth, AlignMode mode = AlignMode.Holes)
		{
			layoutDepth = depth;
			int facesUntilTick = 1000;
			int tickInterval = 1000;
			List<MeshFace> list = new List<MeshFace>();
			foreach (RenderBatch item in blocks)
			{
				list.AddRange(item);
			}
			foreach (Shape2 item2 in sections)
			{
				if (mode == AlignMode.Holes || mode == AlignMode.Both)
				{
					foreach (RenderBatch item3 in item2.GetHoles())
					{
						list.AddRange(item3);
					}
				}
				if (mode == AlignMode.Seams || mode == AlignMode.Both)
				{
					foreach (RenderBatch item4 in item2.GetSeams())
					{
						list.AddRange(item4);
					}
				}
			}
			// Both bounds start from the first face and then grow by union over every face,
			// including the first one again.
			bounds3D = list[0].ComputeBounds3D();
			foreach (MeshFace item5 in list)
			{
				bounds3D.Union(item5.ComputeBounds3D());
			}
			bounds2D = list[0].ComputeBounds2D();
			// Starting cell size is a tenth of size, so size 50 gives cells of 5; a zero size
			// falls back to a tenth of CurveMath.DefaultLength.
			double num3 = size / 10.0;
			double num4 = num3;
			foreach (MeshFace item6 in list)
			{
				// A face whose 2D bounds fail to compute is logged and skipped, so one bad face
				// does not stop the layout.
				try
				{
					bounds2D.Union(item6.ComputeBounds2D());
				}
				catch (Exception ex)
				{
					Logger.Log(ex.Message);
				}
			}
			if (num4 == 0.0)
			{
				num4 = CurveMath.DefaultLength * 0.1;
			}
			if (num3 == 0.0)
			{
				num3 = CurveMath.DefaultLength * 0.1;
			}
			cellSize = Math.Min(num4, num3);
			bool needsResize = true;
			ulong maxCells = 1000000uL;
			while (needsResize)
			{
				bool failed;
				try
				{
					// Truncation followed by a bump rounds up, so width 25 with cell size 10 gives
					// 2.5, then 2, then 3 columns, and the grid fully covers the bounds.
					columnCount = (int)(bounds2D.Width / cellSize);
					if (bounds2D.Width / cellSize > columnCount)
					{
						columnCount++;
					}
					rowCount = (int)(bounds2D.Height / cellSize);
					if (bounds2D.Height / cellSize > rowCount)
					{
						rowCount++;
					}
					failed = false;
				}
				catch
				{
					cellSize += cellSize * 0.1;
					failed = true;
				}
				try
				{
					// Each pass grows the cell size by 10%. For example, bounds of 2000 by 2000
					// with cell size 1 start at 4,000,000 cells; after seven passes there are 1027
					// by 1027 cells, still too many, and after eight the cell size is about 2.144,
					// giving 934 by 934, or 872,356 cells.
					while ((ulong)(columnCount * (long)rowCount) > maxCells)
					{
						cellSize += cellSize * 0.1;
						columnCount = (int)(bounds2D.Width / cellSize);
						if (bounds2D.Width / cellSize > columnCount)
						{
							columnCount++;
						}
						rowCount = (int)(bounds2D.Height / cellSize);
						if (bounds2D.Height / cellSize > rowCount)
						{
							rowCount++;
						}
						if ((ulong)(columnCount * (long)rowCount) <= maxCells)
						{
							needsResize = false;
						}
					}
				}
				catch
				{
					cellSize += cellSize * 0.1;
					failed = true;
				}
				try
				{
					// The outer loop ends only when the counts were computed without error, both
					// counts are positive and the product fits the cap.
					if (!failed && columnCount > 0 && rowCount > 0 && (ulong)(columnCount * (long)rowCount) <= maxCells)
					{
						needsResize = false;
					}
				}
				catch
				{
				}
			}
			Logger.Log(StringDecoder.DecryptString(65597315) + layoutDepth);
			Logger.Log("_plateHashSize = " + cellSize);
			Logger.Log("_wCellsCount x _hCellsCount = " + columnCount * rowCount);
			cellLists = new LinkedList<MeshFace>[columnCount][];
			using (List<MeshFace>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MeshFace current = enumerator.Current;
					Point3D anchor = current.Anchor;
					// Only faces with a positive anchor Z and at least one vertex at or above
					// tolerance are indexed.
					if (!(anchor.Z > 0.0))
					{
						continue;
					}
					if (!(current.VertexA.Z >= tolerance) && !(current.VertexB.Z >= tolerance) && !(current.VertexC.Z >= tolerance))
					{
						continue;
					}
					Rect rect = current.ComputeBounds2D();
					// Cell range from the face's 2D box, clamped to the grid. With bounds starting
					// at 0 and cell size 5, a face spanning X 12 to 18 gives firstColumn 2 and
					// endColumn 4, so it lands in columns 2 and 3.
					int firstColumn = Math.Max(0, (int)((rect.X - bounds2D.X) / cellSize));
					int firstRow = Math.Max(0, (int)((rect.Y - bounds2D.Y) / cellSize));
					int endColumn = Math.Min(columnCount, (int)((rect.Right - bounds2D.X) / cellSize) + 1);
					int endRow = Math.Min(rowCount, (int)((rect.Bottom - bounds2D.Y) / cellSize) + 1);
					for (int i = firstColumn; i < endColumn; i++)
					{
						for (int j = firstRow; j < endRow; j++)
						{
							if (cellLists[i] == null)
							{
								cellLists[i] = new LinkedList<MeshFace>[rowCount];
							}
							if (cellLists[i][j] == null)
							{
								cellLists[i][j] = new LinkedList<MeshFace>();
							}
							// Guards against adding the same face twice to a cell; the check walks
							// the whole linked list.
							if (!cellLists[i][j].Contains(current))
							{
								cellLists[i][j].AddLast(current);
							}
						}
					}
					// The counter starts at 1000 and is tested before it is decremented, so
					// BoundsMath.Tick runs once every 1001 indexed faces.
					if (facesUntilTick-- == 0)
					{
						BoundsMath.Tick();
						facesUntilTick = tickInterval;
					}
				}
			}
			cellMask = new bool[columnCount][];
			for (int k = 0; k < columnCount; k++)
			{
				cellMask[k] = new bool[rowCount];
				// A column with no faces at all is marked true in every row.
				if (cellLists[k] == null)
				{
					for (int m = 0; m < rowCount; m++)
					{
						cellMask[k][m] = true;
					}
					continue;
				}
				for (int l = 0; l < rowCount; l++)
				{
					cellMask[k][l] = IsFlatCell(cellLists[k][l]);
				}
			}
			return layoutDepth;
		}

		/// <summary>
		/// Compares every vertex Z in the cell with the first face's VertexA.Z and stops at the
		/// first mismatch; a null cell counts as flat.
		/// </summary>
		private bool IsFlatCell(LinkedList<MeshFace> cell)
		{
			if (cell == null)
			{
				return true;
			}
			LinkedListNode<MeshFace> linkedListNode = cell.First;
			double referenceZ = linkedListNode.Value.VertexA.Z;
			while (true)
			{
				if (linkedListNode.Value.VertexA.Z != referenceZ)
				{
					return false;
				}
				if (linkedListNode.Value.VertexB.Z != referenceZ)
				{
					return false;
				}
				if (linkedListNode.Value.VertexC.Z == referenceZ)
				{
					linkedListNode = linkedListNode.Next;
					if (linkedListNode == null)
					{
						break;
					}
					continue;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// cellMask is cleared with the same index as cellLists, since both were built with
		/// columnCount entries. AppPaths.FreeMemory runs only when a grid existed.
		/// </summary>
		public void ClearCellData()
		{
			if (cellLists != null)
			{
				for (int i = 0; i < cellLists.Length; i++)
				{
					if (cellLists[i] != null)
					{
						cellLists[i] = null;
					}
					cellMask[i] = null;
				}
				cellLists = null;
				cellMask = null;
				AppPaths.FreeMemory();
			}
		}

		public List<List<SegmentPath>> AddGroupList()
		{
			List<List<SegmentPath>> list = new List<List<SegmentPath>>();
			pointGroups.Add(list);
			return list;
		}

		/// <summary>
		/// Needs AddGroupList to have been called first, because it reads the last group. It
		/// creates a new path, appends it to the last list of that group (adding a list if the
		/// group is empty), and locks the scene's device.
		/// </summary>
		public SegmentPath AddPoint(SegmentPath path)
		{
			path = new SegmentPath();
			List<List<SegmentPath>> list = pointGroups[pointGroups.Count - 1];
			if (list.Count == 0)
			{
				list.Add(new List<SegmentPath>());
			}
			list[list.Count - 1].Add(path);
			scene.Device().Lock();
			return path;
		}

		public void AddGroups(List<List<SegmentPath>> groups)
		{
			AddSegmentGroups(groups);
		}

		/// <summary>
		/// Empty paths produce no fragment; each non-empty path gets one colored segment in the
		/// base color.
		/// </summary>
		private void AddSegment(SegmentPath path)
		{
			if (path.Count > 0)
			{
				fragments.Add(scene.CreateColoredSegment(path.GetPoints(), baseColor));
			}
		}

		private void AddSegmentGroups(List<List<SegmentPath>> groups)
		{
			using (List<List<SegmentPath>>.Enumerator enumerator = groups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<SegmentPath> current = enumerator.Current;
					using (List<SegmentPath>.Enumerator enumerator2 = current.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							AddSegment(enumerator2.Current);
						}
					}
				}
			}
		}

		private void UpdateColors()
		{
			foreach (BufferSlot item in fragments)
			{
				scene.SetColor(item, baseColor);
			}
		}

		/// <summary>
		/// Pushes two transforms and moves the world by (x, y, -z). The outline is drawn with
		/// lighting turned off and then restored, and the world transform is reset to identity at
		/// the end.
		/// </summary>
		public void UpdateView(double x, double y, double z)
		{
			D3DViewportBase device = scene.Device();
			device.Camera().Apply();
			device.PushTransform();
			device.PushTransform();
			device.Translate(x, y, 0.0 - z);
			device.StoreWorldTransform();
			if (outlineModel != null && drawOutline)
			{
				bool lightingBeforeOutline = scene.Device().LightingEnabled();
				scene.Device().LightingEnabled(false);
				outlineModel.Refresh();
				scene.Device().LightingEnabled(lightingBeforeOutline);
			}
			// The main block's buffer is refreshed only while its first face is not flagged
			// IsSplit.
			if (!HasVisibleBlocks())
			{
				mainBlock.UpdateBuffer();
			}
			bool lightingBeforeFragments = scene.Device().LightingEnabled();
			scene.Device().LightingEnabled(false);
			// Lighting is switched off while each fragment takes the device's current topology,
			// then restored to its earlier state.
			foreach (BufferSlot item in fragments)
			{
				scene.SetTopology(item, scene.Device().CurrentTopology());
			}
			scene.Device().LightingEnabled(lightingBeforeFragments);
			device.LoadIdentity();
			device.StoreWorldTransform();
			device.LoadIdentity();
		}

		/// <summary>
		/// Reads a tag string, then that tag's value, until "EndPart". An unrecognized tag consumes
		/// no value, so the next string read is treated as the next tag.
		/// </summary>
		public void ReadState(BinaryReader reader)
		{
			string text = reader.ReadString();
			bool visible = false;
			while (text != "EndPart")
			{
				if (text == StringDecoder.ResolveString(1296866886))
				{
					originX = reader.ReadDouble();
				}
				else if (text == StringDecoder.DecodeString(1266591333))
				{
					originY = reader.ReadDouble();
				}
				else if (text == StringDecoder.Decode(1825513706))
				{
					originZ = reader.ReadDouble();
				}
				else if (text == StringDecoder.DecryptString(65597272))
				{
					sizeX = reader.ReadDouble();
				}
				else if (text == StringDecoder.ResolveString2(2082973769))
				{
					sizeY = reader.ReadDouble();
				}
				else if (text == StringDecoder.ResolveString(1296866973))
				{
					sizeZ = reader.ReadDouble();
				}
				else if (text == StringDecoder.DecodeString(1266591332))
				{
					visible = reader.ReadBoolean();
				}
				else if (text == StringDecoder.Decode(1825513705))
				{
					drawOutline = reader.ReadBoolean();
				}
				else if (text == StringDecoder.DecryptString(65597351))
				{
					PanelExtensions.ReadPanelLayers(pointGroups, reader);
				}
				else if (text == StringDecoder.ResolveString2(2082973861))
				{
					PanelExtensions.ReadPanelGroups(loosePaths, reader);
				}
				else if (text == StringDecoder.ResolveString3(1195819755))
				{
					// Replaces every block with those read from the stream and makes the first one
					// the main block, so the stored count must be at least one. Loaded blocks take
					// highlightColor, so SetHighlightColor has to be called before ReadState.
					int blockCount = reader.ReadInt32();
					blocks.Clear();
					for (int i = 0; i < blockCount; i++)
					{
						RenderBatch renderBatch = new RenderBatch();
						renderBatch.Read(reader);
						renderBatch.SetColor(highlightColor);
						renderBatch.Attach(scene, null);
						renderBatch.RebuildBuffers();
						blocks.Add(renderBatch);
					}
					mainBlock = blocks[0];
				}
				else if (text == "part")
				{
					// The main block is recolored with baseColor before its data is read, then
					// attached to the scene and given fresh buffers.
					mainBlock.SetColor(baseColor);
					mainBlock.Read(reader);
					mainBlock.Attach(scene, null);
					mainBlock.RebuildBuffers();
				}
				text = reader.ReadString();
			}
			// Visibility is applied after the loop so it reaches the main block whichever order
			// the tags arrived in.
			ApplyVisibility(visible);
		}

		/// <summary>
		/// Writes the six box values and both flags as tagged entries, then the grouped paths and
		/// the loose paths each after their own tag, and ends with "EndPart" so ReadState knows
		/// where to stop.
		/// </summary>
		public void WriteState(BinaryWriter writer)
		{
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166779), originX);
			PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597312), originY);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433898), originZ);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296866885), sizeX);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209364), sizeY);
			PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513703), sizeZ);
			// Stores the IsSplit flag of the first face of the main block, which ReadState gives
			// back to every face through ApplyVisibility.
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819754), HasVisibleBlocks());
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString2(2082973860), drawOutline);
			writer.Write(StringDecoder.DecodeString3(1419167442));
			PanelExtensions.WritePanelLayers(pointGroups, writer);
			writer.Write(StringDecoder.ResolveString2(2082973861));
			PanelExtensions.WritePanelGroups(loosePaths, writer);
			writer.Write("EndPart");
		}

		/// <summary>
		/// Normalizes the vector in place through the ref parameter.
		/// </summary>
		internal static void NormalizeVector(ref Vector3D vector, int key1, int key2)
		{
			vector.Normalize();
		}

		internal static void SetVerticalAlignment(FrameworkElement element, VerticalAlignment alignment, int key1, int key2)
		{
			element.VerticalAlignment = alignment;
		}
	}
}
