using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The stock grid of the machining shapes of the contour-based version: the stock box (origin
	/// and size), the solid faces and the regions cut from it, the square-cell grid of faces the
	/// passes are probed against, and the passes as segment groups drawn in the fill colour. It is
	/// VoxelGrid of version A for that version's types (contours, face groups, items and the
	/// vertex buffer manager).
	/// </summary>
	public class GridMesher
	{
		private List<DrawingItem> regions;

		private List<ResourceHandle> patches;

		private List<FaceGroup> solids;

		private FaceGroup mainSolid;

		private MeshBuilder2 boxModel;

		private MeshBuilder2 outlineModel;

		private Color fillColor;

		private Color edgeColor;

		private double originX;

		private double originY;

		private double originZ;

		private double sizeX;

		private double sizeY;

		private double sizeZ;

		private VertexBufferManager scene;

		private LinkedList<Edge2>[][] cellLists;

		private bool[][] cellMask;

		private Rect3D bounds3D;

		private Rect bounds2D;

		private double cellSize;

		private int columnCount;

		private int rowCount;

		private double layoutDepth;

		private List<List<List<Contour>>> segmentGroups = new List<List<List<Contour>>>();

		private List<List<Contour>> looseSegments = new List<List<Contour>>();

		private double tolerance;

		private bool drawOutline;

		public List<DrawingItem> Regions()
		{
			return regions;
		}

		public List<FaceGroup> Solids()
		{
			return solids;
		}

		public Color FillColor()
		{
			return fillColor;
		}

		public void FillColor(Color value)
		{
			if (fillColor != value)
			{
				fillColor = value;
				UpdateColors();
			}
		}

		public void EdgeColor(Color value)
		{
			edgeColor = value;
		}

		public void OriginX(double value)
		{
			if (originX != value)
			{
				originX = value;
				Rebuild(false);
			}
		}

		public void OriginY(double value)
		{
			if (originY != value)
			{
				originY = value;
				Rebuild(false);
			}
		}

		public double OriginZ()
		{
			return originZ;
		}

		public void OriginZ(double value)
		{
			if (originZ != value)
			{
				originZ = value;
				Rebuild(false);
			}
		}

		public void SizeX(double value)
		{
			if (sizeX != value)
			{
				sizeX = value;
				Rebuild(false);
			}
		}

		public void SizeY(double value)
		{
			if (sizeY != value)
			{
				sizeY = value;
				Rebuild(false);
			}
		}

		public double SizeZ()
		{
			return sizeZ;
		}

		public void SizeZ(double value)
		{
			if (sizeZ != value)
			{
				sizeZ = value;
				Rebuild(false);
			}
		}

		/// <summary>
		/// A new buffer manager releases the old models and patches before rebuilding, since
		/// patches belong to the manager that created them. The old one must still be set when
		/// this runs.
		/// </summary>
		public void Tessellator(VertexBufferManager value)
		{
			if (scene != value)
			{
				CommitPatches();
				scene = value;
				Rebuild(true);
			}
		}

		public LinkedList<Edge2>[][] CellLists()
		{
			return cellLists;
		}

		public bool[][] CellFilled()
		{
			return cellMask;
		}

		public double CellSize()
		{
			return cellSize;
		}

		public int ColumnCount()
		{
			return columnCount;
		}

		public int RowCount()
		{
			return rowCount;
		}

		public Rect3D TotalBounds3D()
		{
			return bounds3D;
		}

		public Rect TotalBounds2D()
		{
			return bounds2D;
		}

		public List<List<List<Contour>>> SegmentGroups()
		{
			return segmentGroups;
		}

		/// <summary>
		/// Visibility is taken from the first face of the main solid alone; an empty solid reads
		/// as not visible.
		/// </summary>
		public bool HasVisibleSolids()
		{
			if (mainSolid.Count <= 0)
			{
				return false;
			}
			return mainSolid[0].IsSplit;
		}

		public void SetSolidsVisible(bool value)
		{
			foreach (Edge2 face in mainSolid)
			{
				face.IsSplit = value;
			}
		}

		public void Tolerance(double value)
		{
			tolerance = value;
		}

		public void IsClosed(bool value)
		{
			drawOutline = value;
		}

		public GridMesher()
		{
			solids = new List<FaceGroup>();
			mainSolid = new FaceGroup();
			solids.Add(mainSolid);
			patches = new List<ResourceHandle>();
			regions = new List<DrawingItem>();
		}

		/// <summary>
		/// Releases the box models and the patches through the current buffer manager, so it
		/// needs one whenever patches exist.
		/// </summary>
		public void CommitPatches()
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
			foreach (ResourceHandle item in patches)
			{
				scene.RemoveMesh(item);
			}
			patches.Clear();
		}

		/// <summary>
		/// Both box models are rebuilt from the current origin and size; the solid one uses alpha
		/// 10 of the fill colour so the box stays see-through, the outline uses the full fill
		/// colour. Segment groups are recreated only when withGroups is true, so callers passing
		/// false must not have released the existing patches.
		/// </summary>
		public void Rebuild(bool withGroups = true)
		{
			Color color = Color.FromArgb(10, fillColor.R, fillColor.G, fillColor.B);
			if (boxModel != null)
			{
				boxModel.Dispose();
			}
			if (outlineModel != null)
			{
				outlineModel.Dispose();
			}
			Rect3D box = new Rect3D(new Point3D(originX, originY, originZ), new Size3D(sizeX, sizeY, sizeZ));
			boxModel = MeshBuilder2.Build(scene, box, MeshPart.Shaded, ToArgb(color));
			outlineModel = MeshBuilder2.Build(scene, box, MeshPart.Wireframe, ToArgb(fillColor));
			if (withGroups)
			{
				foreach (List<List<Contour>> item in segmentGroups)
				{
					AddPatches(item);
				}
				AddPatches(looseSegments);
			}
		}

		private static int ToArgb(Color color)
		{
			return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
		}

		/// <summary>
		/// Unlike CommitPatches, this also drops the stored segment groups but keeps the box
		/// models and loose segments.
		/// </summary>
		public void ClearPatches()
		{
			foreach (ResourceHandle item in patches)
			{
				scene.RemoveMesh(item);
			}
			patches.Clear();
			segmentGroups.Clear();
		}

		/// <summary>
		/// Sorts every face from the solids (and, by mode, the regions' faces and their extruded
		/// copies) into a square-cell grid over their 2D bounds, then marks which cells are flat.
		/// Throws if there are no faces at all, since list[0] is read before any check. Returns
		/// the depth passed in. The three sides are taken as version A's three modes: Outside as
		/// the faces (its default), Inside as the extruded copies, OnLine as both.
		/// </summary>
		public double ComputeCutHeight(double size, double depth, Alignment mode)
		{
			layoutDepth = depth;
			int facesUntilTick = 1000;
			int tickInterval = 1000;
			List<Edge2> list = new List<Edge2>();
			foreach (FaceGroup item in solids)
			{
				list.AddRange(item);
			}
			foreach (DrawingItem item2 in regions)
			{
				if (mode == Alignment.Outside || mode == Alignment.OnLine)
				{
					foreach (FaceGroup item3 in item2.GetOutputs())
					{
						list.AddRange(item3);
					}
				}
				if (mode == Alignment.Inside || mode == Alignment.OnLine)
				{
					foreach (FaceGroup item4 in item2.GetLinks())
					{
						list.AddRange(item4);
					}
				}
			}
			bounds3D = list[0].ComputeBounds3D();
			foreach (Edge2 item5 in list)
			{
				bounds3D.Union(item5.ComputeBounds3D());
			}
			bounds2D = list[0].ComputeBounds2D();
			// Cell size starts at a tenth of size; for size 50 that is 5.0. Zero falls back to a
			// tenth of CurveMath.DefaultLength.
			double tenthOfSize = size / 10.0;
			double initialCellSize = tenthOfSize;
			foreach (Edge2 item6 in list)
			{
				// A face whose 2D bounds throw is logged and left out of the union instead of
				// aborting the layout.
				try
				{
					bounds2D.Union(item6.ComputeBounds2D());
				}
				catch (Exception ex)
				{
					Logger.Log(ex.Message);
				}
			}
			if (initialCellSize == 0.0)
			{
				initialCellSize = CurveMath.DefaultLength * 0.1;
			}
			if (tenthOfSize == 0.0)
			{
				tenthOfSize = CurveMath.DefaultLength * 0.1;
			}
			cellSize = Math.Min(initialCellSize, tenthOfSize);
			bool keepSizing = true;
			ulong maxCells = 1000000uL;
			// Loops until the grid has at least one column and row and at most a million cells.
			// Each failed attempt grows the cell by 10%, so a 1000 x 2000 grid of 1.0 cells
			// becomes 1.1 cells, about 910 x 1819.
			while (keepSizing)
			{
				bool failed;
				try
				{
					// Counts round up so the last partial strip still gets a cell: width 10.5 with
					// cell 1.0 gives 11 columns.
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
					// Products are taken in long so the check against maxCells cannot overflow
					// int.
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
							keepSizing = false;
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
					if (!failed && columnCount > 0 && rowCount > 0 && (ulong)(columnCount * (long)rowCount) <= maxCells)
					{
						keepSizing = false;
					}
				}
				catch
				{
				}
			}
			Logger.Log(StringDecoder.DecryptString(65597315) + layoutDepth);
			Logger.Log("_plateHashSize = " + cellSize);
			Logger.Log("_wCellsCount x _hCellsCount = " + columnCount * rowCount);
			// Columns are allocated lazily; a column stays null until a face lands in it.
			cellLists = new LinkedList<Edge2>[columnCount][];
			using (List<Edge2>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Edge2 current = enumerator.Current;
					Point3D anchor = current.Anchor;
					// Only faces whose anchor lies above zero and with at least one vertex at or
					// above the tolerance are indexed; the rest never reach any cell.
					if (!(anchor.Z > 0.0))
					{
						continue;
					}
					if (!(current.VertexA.Z >= tolerance) && !(current.VertexB.Z >= tolerance) && !(current.VertexC.Z >= tolerance))
					{
						continue;
					}
					Rect rect = current.ComputeBounds2D();
					// The cell range is clamped to the grid and its upper ends are exclusive, so a
					// face touching the bounds edge stays in range.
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
								cellLists[i] = new LinkedList<Edge2>[rowCount];
							}
							if (cellLists[i][j] == null)
							{
								cellLists[i][j] = new LinkedList<Edge2>();
							}
							// Contains keeps a face from being listed twice in one cell; this is a
							// linear scan of that cell's list.
							if (!cellLists[i][j].Contains(current))
							{
								cellLists[i][j].AddLast(current);
							}
						}
					}
					// Every 1000 indexed faces BoundsMath.Tick is called once.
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
				// A column with no faces counts as wholly flat.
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
		/// A cell is flat when every vertex of every face in it has the same Z as the first face's
		/// vertex A. Null or unallocated cells count as flat. Z values are compared exactly, with
		/// no tolerance.
		/// </summary>
		private bool IsFlatCell(LinkedList<Edge2> cell)
		{
			if (cell == null)
			{
				return true;
			}
			LinkedListNode<Edge2> linkedListNode = cell.First;
			double firstZ = linkedListNode.Value.VertexA.Z;
			while (true)
			{
				if (linkedListNode.Value.VertexA.Z != firstZ)
				{
					return false;
				}
				if (linkedListNode.Value.VertexB.Z != firstZ)
				{
					return false;
				}
				if (linkedListNode.Value.VertexC.Z == firstZ)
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

		public void ReleaseCells()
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

		public List<List<Contour>> AddSegmentGroup()
		{
			List<List<Contour>> list = new List<List<Contour>>();
			segmentGroups.Add(list);
			return list;
		}

		/// <summary>
		/// The argument is ignored and a new contour is made. It goes into the last inner list of
		/// the last group, which is created if empty; throws if no group exists yet, so
		/// AddSegmentGroup must be called first.
		/// </summary>
		public Contour AppendSegment(Contour segment)
		{
			segment = new Contour();
			List<List<Contour>> list = segmentGroups[segmentGroups.Count - 1];
			if (list.Count == 0)
			{
				list.Add(new List<Contour>());
			}
			list[list.Count - 1].Add(segment);
			return segment;
		}

		public void AddSegmentGroups(List<List<Contour>> groups)
		{
			AddPatches(groups);
		}

		private void AddPatch(Contour segment)
		{
			if (segment.Count > 0)
			{
				patches.Add(scene.CreateColoredMesh(segment.ToPoints(), fillColor));
			}
		}

		private void AddPatches(List<List<Contour>> groups)
		{
			foreach (List<Contour> group in groups)
			{
				foreach (Contour segment in group)
				{
					AddPatch(segment);
				}
			}
		}

		private void UpdateColors()
		{
			foreach (ResourceHandle item in patches)
			{
				scene.FillColor(item, fillColor);
			}
		}

		/// <summary>
		/// Draws the grid moved to (x, y, -z): the box outline when it is shown, the solid faces
		/// while they are hidden, and the passes. Lighting is turned off around the outline and
		/// pass drawing and restored to its prior state afterwards.
		/// </summary>
		public void Generate(double x, double y, double z)
		{
			D3DFontHost host = scene.Context;
			host.ResetTransform();
			host.Translate(x, y, 0.0 - z);
			host.CommitChanges();
			if (outlineModel != null && drawOutline)
			{
				bool lighting = host.GetLightingEnabled();
				host.SetLightingEnabled(false);
				outlineModel.Refresh();
				host.SetLightingEnabled(lighting);
			}
			if (!HasVisibleSolids())
			{
				mainSolid.BuildVertices();
			}
			bool lighting2 = host.GetLightingEnabled();
			host.SetLightingEnabled(false);
			foreach (ResourceHandle item in patches)
			{
				scene.SetIndexRange(item, host.GetPrimitiveLineStrip());
			}
			host.SetLightingEnabled(lighting2);
			host.ResetTransform();
			host.CommitChanges();
		}

		/// <summary>
		/// Reads keyed records until the "EndPart" marker. An unknown key is skipped without
		/// reading its payload, which then desyncs the stream. Visibility is applied last because a
		/// later solids record replaces the main solid.
		/// </summary>
		public void Read(BinaryReader reader)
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
					ReadSegmentGroups(segmentGroups, reader);
				}
				else if (text == StringDecoder.ResolveString2(2082973861))
				{
					ReadSegments(looseSegments, reader);
				}
				else if (text == StringDecoder.ResolveString3(1195819755))
				{
					// The solid list is replaced wholesale; a count of zero leaves it empty and
					// solids[0] then throws.
					int solidCount = reader.ReadInt32();
					solids.Clear();
					for (int i = 0; i < solidCount; i++)
					{
						FaceGroup group = new FaceGroup();
						group.ReadFrom(reader);
						group.Color = edgeColor;
						group.Bind(scene, null);
						group.BuildVertices();
						solids.Add(group);
					}
					mainSolid = solids[0];
				}
				else if (text == "part")
				{
					// Records for the main solid take the fill colour, while solids read under
					// the count record take the edge colour, so the edge colour must be set
					// before loading.
					mainSolid.Color = fillColor;
					mainSolid.ReadFrom(reader);
					mainSolid.Bind(scene, null);
					mainSolid.BuildVertices();
				}
				text = reader.ReadString();
			}
			SetSolidsVisible(visible);
		}

		/// <summary>
		/// Writes the same keyed layout Read parses and ends with "EndPart". Solids are not
		/// written here.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166779), originX);
			PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597312), originY);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433898), originZ);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296866885), sizeX);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209364), sizeY);
			PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513703), sizeZ);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819754), HasVisibleSolids());
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString2(2082973860), drawOutline);
			writer.Write(StringDecoder.DecodeString3(1419167442));
			WriteSegmentGroups(segmentGroups, writer);
			writer.Write(StringDecoder.ResolveString2(2082973861));
			WriteSegments(looseSegments, writer);
			writer.Write("EndPart");
		}

		// The segment groups are stored as counts followed by the contours, as PanelExtensions
		// stores version A's panel groups.

		private static void ReadSegments(List<List<Contour>> groups, BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for (int index = 0; index < count; index++)
			{
				List<Contour> group = new List<Contour>();
				int contours = reader.ReadInt32();
				for (int i = 0; i < contours; i++)
				{
					Contour contour = new Contour();
					contour.ReadFrom(reader);
					group.Add(contour);
				}
				groups.Add(group);
			}
		}

		private static void ReadSegmentGroups(List<List<List<Contour>>> layers, BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for (int index = 0; index < count; index++)
			{
				List<List<Contour>> layer = new List<List<Contour>>();
				ReadSegments(layer, reader);
				layers.Add(layer);
			}
		}

		/// <summary>
		/// Empty groups are removed from the list before the count is written, so the stored count
		/// matches the groups that follow.
		/// </summary>
		private static void WriteSegments(List<List<Contour>> groups, BinaryWriter writer)
		{
			for (int index = 0; index < groups.Count; index++)
				if (groups[index].Count == 0)
					groups.RemoveAt(index--);
			writer.Write(groups.Count);
			foreach (List<Contour> group in groups)
			{
				writer.Write(group.Count);
				foreach (Contour contour in group)
					contour.WriteTo(writer);
			}
		}

		private static void WriteSegmentGroups(List<List<List<Contour>>> layers, BinaryWriter writer)
		{
			for (int index = 0; index < layers.Count; index++)
				if (layers[index].Count == 0)
					layers.RemoveAt(index--);
			writer.Write(layers.Count);
			foreach (List<List<Contour>> layer in layers)
				WriteSegments(layer, writer);
		}
	}
}
