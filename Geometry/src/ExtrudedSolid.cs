/*
 * Builds a solid extruded from chains of 2D drawing segments. It keeps the source segments, groups
 * them into chains, derives outline contours plus offset contours, draws them as line meshes with
 * direction markers, and can tessellate them into a filled mesh. ReloadModel drives the rebuild in
 * order: regroup, contours, outline meshes, fill, then the stepped layer paths that Tessellate
 * later clips between two heights. Handlers on each source layer drop or flag segments when they
 * change. Settings are exposed as indexed properties and stored as keyed binary fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using SlimDX;

namespace Geometry
{
	public partial class ExtrudedSolid : Shape3D
	{
		/// <summary>
		/// Set from a settings flag when a watched segment is removed, replaced or re-sorted;
		/// OnItemReplaced does nothing while it is true.
		/// </summary>
		private bool isOutdated;

		List<DrawingItem> items;

		bool clockwise;

		/// <summary>
		/// Connected chains built from items by DrawingItem.GroupChains; each chain yields the
		/// outline contours.
		/// </summary>
		List<List<DrawingItem>> groups;

		/// <summary>
		/// Each distinct ShapeGroup2 owning a grouped segment, held once so its three handlers can
		/// be detached later.
		/// </summary>
		List<ShapeGroup2> layers;

		/// <summary>
		/// Contours built straight from the groups, before offsetting; contours starts with these
		/// and may add offset copies.
		/// </summary>
		List<PointList> outlines;

		List<PointList> contours;

		/// <summary>
		/// One line mesh per entry of contours, recreated together with markers in StopAnimation.
		/// </summary>
		List<ResourceHandle> outlineMeshes;

		List<CachedArcs> markers;

		double depth;

		double angle;

		bool roundProfile;

		bool inside;

		bool rounded;

		bool showFill;

		double stepDown;

		/// <summary>
		/// Stepped layer contours made by BuildLayers, already shifted to their Z levels;
		/// Tessellate clips copies of these.
		/// </summary>
		List<Contour> paths;

		/// <summary>
		/// Returns true exactly while no segment has been added.
		/// </summary>
		public bool IsInitialized()
		{
			return items.Count == 0;
		}

		List<BufferBase> indexBuffers;

		BufferManager bufferManager;

		/// <summary>
		/// Parallel to primitiveLists: entry n holds the tessellator index array for polygon n, and
		/// primitiveLists entry n holds its count and type pairs.
		/// </summary>
		List<int[]> indexLists;

		List<int[]> primitiveLists;

		/// <summary>
		/// Total point count over all contours, which is also the offset where extraVertices start
		/// in the fill mesh.
		/// </summary>
		int vertexCount;

		/// <summary>
		/// Flat x, y, z triples for vertices the tessellator added, stored after the contour points
		/// in the fill mesh.
		/// </summary>
		double[] extraVertices;

		ResourceHandle fillMesh;

		bool enabled;

		public override bool IsEnabled()
		{
			return enabled;
		}

		public override void SetEnabled(bool value)
		{
			enabled = value;
		}

		/// <summary>
		/// Surface height seen at the last ReloadModel; Update compares it with the canvas to see
		/// whether a rebuild is needed.
		/// </summary>
		double surfaceZ;

		static Dictionary<string, int> propertyKeys;

		public override List<DrawingItem> GetSegments()
		{
			return items;
		}

		public ExtrudedSolid(VertexBufferManager scene)
			: base(scene)
		{
			model = OperationKind.Extrude;
			// The point order of the drawn contours comes from a stored setting and defaults to
			// true.
			clockwise = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467998801), true);
			groups = new List<List<DrawingItem>>();
			layers = new List<ShapeGroup2>();
			contours = new List<PointList>();
			outlineMeshes = new List<ResourceHandle>();
			markers = new List<CachedArcs>();
			indexBuffers = new List<BufferBase>();
			roundProfile = false;
			showFill = true;
			angle = 45;
			stepDown = 0.1;
			rounded = true;
			inside = false;
			indexLists = new List<int[]>();
			primitiveLists = new List<int[]>();
			bufferManager = scene.Context.GetBufferManager();
			paths = new List<Contour>();
			canEdit = true;
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecryptString(1890623722)), StringDecoder.DecryptString(1890623723), Document2.NextInstanceId().ToString(), 260, 383);
			items = new List<DrawingItem>();
			enabled = true;
		}

		/// <summary>
		/// Layer handlers are detached first so no change event reaches the shape while its lists
		/// are being torn down. Each resource list is nulled after release.
		/// </summary>
		public override void Dispose()
		{
			UnsubscribeGroups();
			base.Dispose();
			if (contours != null)
			{
				foreach (PointList contour in contours)
				{
					contour.Clear();
				}
				contours = null;
			}
			if (outlineMeshes != null)
			{
				foreach (ResourceHandle mesh in outlineMeshes)
				{
					scene.RemoveMesh(mesh);
				}
				outlineMeshes = null;
			}
			if (markers != null)
			{
				foreach (CachedArcs marker in markers)
				{
					marker.Dispose();
				}
				markers = null;
			}
			ReleaseFillBuffers();
			bufferManager.DisposeAll();
		}

		/// <summary>
		/// Empties the fill data so a later CreateVertexBuffer sizes the mesh from contour points
		/// alone.
		/// </summary>
		void ReleaseFillBuffers()
		{
			extraVertices = new double[0];
			primitiveLists.Clear();
			indexLists.Clear();
			scene.RemoveMesh(fillMesh);
			foreach (BufferBase buffer in indexBuffers)
			{
				bufferManager.ReleaseBuffer(buffer);
			}
			indexBuffers.Clear();
		}

		protected override Shape3D Clone()
		{
			return new ExtrudedSolid(scene);
		}

		/// <summary>
		/// Adds the segments, skipping duplicates, regroups them and, if any chain forms, builds
		/// contours and their meshes right away.
		/// </summary>
		public override void SetChildren(List<DrawingItem> segments)
		{
			foreach (DrawingItem segment in segments)
			{
				AddSegment(segment);
			}
			isSelected = true;
			RebuildGroups();
			if (groups.Count > 0)
			{
				contours = base.AddContours(groups);
				StopAnimation();
			}
		}

		public override void ResetState()
		{
			UnsubscribeGroups();
			items.Clear();
		}

		public void AddSegment(DrawingItem segment)
		{
			// Keeps items free of duplicates, so each segment is saved and counted once.
			if (!items.Contains(segment))
				items.Add(segment);
		}

		void SubscribeGroups()
		{
			foreach (List<DrawingItem> item in groups)
			{
				foreach (DrawingItem item2 in item)
				{
					SubscribeGroup(item2);
				}
			}
		}

		/// <summary>
		/// Detaches the same three handlers that SubscribeGroup attached, then forgets the layers
		/// so a later subscribe starts fresh.
		/// </summary>
		void UnsubscribeGroups()
		{
			foreach (ShapeGroup2 item in layers)
			{
				item.RemoveItemRemovingHandler(new ChangeHandler(OnItemRemoving));
				item.RemoveItemReplacedHandler(new ChangeHandler(OnItemReplaced));
				item.RemoveItemSortedHandler(new ChangeHandler(OnItemSorted));
			}
			layers.Clear();
		}

		void SubscribeGroup(DrawingItem segment)
		{
			// Skips null segments, segments with no layer and layers already held, so each layer
			// gets one set of handlers.
			if (segment != null && segment.Layer != null && !layers.Contains(segment.Layer))
			{
				ShapeGroup2 layer = segment.Layer;
				layers.Add(layer);
				layer.AddItemRemovingHandler(new ChangeHandler(OnItemRemoving));
				layer.AddItemReplacedHandler(new ChangeHandler(OnItemReplaced));
				layer.AddItemSortedHandler(new ChangeHandler(OnItemSorted));
			}
		}

		/// <summary>
		/// Finds the removed segment by ZOrder, not by reference. If the segment was in items and
		/// its chain still has members, the chain's first member is added to items so the chain
		/// stays referenced. The scan of a chain stops at the first match.
		/// </summary>
		void OnItemRemoving(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> item in groups)
			{
				for (int i = 0; i < item.Count; i++)
				{
					DrawingItem current = item[i];
					if (current.ZOrder == e.GetElement().ZOrder)
					{
						item.Remove(current);
						if (items.Contains(e.GetElement()))
						{
							items.Remove(e.GetElement());
							if (item.Count > 0 && !items.Contains(item[0]))
							{
								items.Add(item[0]);
							}
						}
						isOutdated = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540082064), true);
						if (canvas != null)
						{
							canvas.NotifyChanged(this);
						}
						break;
					}
				}
			}
			// Once no segments are left, the shape removes itself from its canvas.
			if (items.Count == 0)
			{
				isOutdated = false;
				base.GetCanvas().RemoveShape(this);
			}
		}

		/// <summary>
		/// Only flags the shape and notifies the canvas; it rebuilds nothing itself.
		/// </summary>
		void OnItemReplaced(object sender, ArcEventArgs e)
		{
			if (isOutdated)
			{
				return;
			}
			foreach (List<DrawingItem> item in groups)
			{
				foreach (DrawingItem item2 in item)
				{
					if (item2.ZOrder == e.GetElement().ZOrder)
					{
						isOutdated = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432746), true);
						if (canvas != null)
						{
							canvas.NotifyChanged(this);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each sorted element matched in a chain by FindMatchingItem is removed from that chain
		/// and from items. As with removal, an empty item list takes the shape off the canvas.
		/// </summary>
		void OnItemSorted(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> item in groups)
			{
				foreach (DrawingItem item2 in e.GetElements())
				{
					DrawingItem match = FindMatchingItem(item2, item);
					if (match != null)
					{
						item.Remove(match);
						if (items.Contains(item2))
						{
							items.Remove(item2);
						}
						isOutdated = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString(1890623720), true);
						if (canvas != null)
						{
							canvas.NotifyChanged(this);
						}
					}
				}
			}
			if (items.Count == 0)
			{
				isOutdated = false;
				base.GetCanvas().RemoveShape(this);
			}
		}

		protected override void ApplyUnitSettings()
		{
			UpdateLayout();
			base.ApplyUnitSettings();
		}

		/// <summary>
		/// Rebuilds only when the canvas surface height differs from the value stored by the last
		/// ReloadModel.
		/// </summary>
		public override void Update()
		{
			if (surfaceZ != canvas.GetSurfaceZ())
			{
				UpdateLayout();
			}
			base.Update();
		}

		public override void PositionLayers()
		{
			if (!isVisible)
			{
				return;
			}
			isBusy = true;
			// Outline meshes are drawn as line strips; the fill draws through each stored index
			// buffer in turn.
			foreach (ResourceHandle item in outlineMeshes)
			{
				scene.SetIndexRange(item, scene.Context.GetLineStripType());
			}
			if (showFill && !fillMesh.IsEmpty())
			{
				foreach (BufferBase item2 in indexBuffers)
				{
					scene.ApplyIndexSource(fillMesh, item2);
				}
			}
			isBusy = false;
		}

		public override void Apply()
		{
			if (!isVisible)
			{
				return;
			}
			isBusy = true;
			// Direction markers are drawn only while the shape is active.
			if (isActive)
			{
				foreach (CachedArcs item in markers)
				{
					item.Draw();
				}
			}
			isBusy = false;
		}

		/// <summary>
		/// While loading, contours, outlines and paths come from the file, so only meshes and fill
		/// are rebuilt and layer generation is skipped. Otherwise offset contours are added only
		/// when depth is positive, and BuildLayers runs after the fill so it sees the current
		/// groups.
		/// </summary>
		protected override void ReloadModel()
		{
			Logger2.Log(new object[] { SplineShape.SelectString(StringDecoder.DecodeString3(1540053408), name, StringDecoder.DecodeString(540082148), 952, 963) });
			if (!isLoading)
			{
				canvas.GetOwner().NotifyNamedChange(name);
			}
			surfaceZ = canvas.GetSurfaceZ();
			RebuildGroups();
			if (isActive)
			{
				if (!isLoading)
				{
					outlines = base.AddContours(groups);
					contours.Clear();
					contours.AddRange(outlines);
					if (depth > 0.0)
					{
						contours.AddRange(CreateOffsetContours(groups));
					}
				}
				StopAnimation();
				ReleaseFillBuffers();
				if (showFill)
				{
					TessellateFill();
				}
				if (!isLoading)
				{
					BuildLayers();
				}
			}
			if (!isLoading)
			{
				canvas.GetOwner().NotifyChange();
			}
			Logger2.Log(new object[] { StringDecoder.DecodeString5(1434660369) });
		}

		/// <summary>
		/// Handlers are detached before regrouping so that layers no longer used lose them and kept
		/// layers are not attached twice.
		/// </summary>
		void RebuildGroups()
		{
			UnsubscribeGroups();
			groups.Clear();
			if (items.Count > 0)
			{
				groups = DrawingItem.GroupChains(items, enabled);
			}
			SubscribeGroups();
		}

		/// <summary>
		/// Replaces all outline meshes and markers. Each contour is reoriented in place first, so
		/// contours keeps the order that was drawn.
		/// </summary>
		protected override void StopAnimation()
		{
			foreach (ResourceHandle item in outlineMeshes)
			{
				scene.RemoveMesh(item);
			}
			outlineMeshes.Clear();
			foreach (CachedArcs item2 in markers)
			{
				item2.Dispose();
			}
			markers.Clear();
			CreateVertexBuffer();
			foreach (PointList item3 in contours)
			{
				if (clockwise)
				{
					PathMath.OrientClockwise(item3);
				}
				else
				{
					PathMath.OrientCounterClockwise(item3);
				}
				// Selected shapes use the shared default colour instead of their own.
				outlineMeshes.Add(scene.CreateColoredMesh(item3, isSelected ? Shape3D.defaultColor : color));
				AddDirectionMarker(item3);
			}
		}

		protected override void StartAnimation()
		{
			foreach (ResourceHandle item in outlineMeshes)
			{
				scene.FillColor(item, displayColor);
			}
			foreach (CachedArcs item2 in markers)
			{
				item2.SetColor(displayColor);
			}
			if (fillMesh.Remaining > 0)
			{
				// The fill colour takes 128 as its first component plus the red, green and blue of
				// displayColor.
				Color fill = WindowLayoutSettings.MakeColor(128, ColorChannelReader.GetRed(ref displayColor, 472, 452), ConcaveSurface.GetGreen(ref displayColor, 123, 10), PririTra.Script.Polygon3D.GetBlue(ref displayColor, 217, 208), 773, 790);
				scene.FillColor(fillMesh, fill);
			}
			base.StartAnimation();
		}

		/// <summary>
		/// Puts the marker near the middle of the contour. With 5 points, i is 1 and j is 2; with 2
		/// points, i is 0 and j is 1. Contours of one point or none get no marker.
		/// </summary>
		void AddDirectionMarker(PointList points)
		{
			if (points.Count <= 1)
			{
				return;
			}
			int i = points.Count / 2 - 1;
			int j = i + 1;
			markers.Add(new CachedArcs(VectorMath.Direction(points[i], points[j]), points[j], (isSelected ? Shape3D.defaultColor : color), scene));
		}

		List<PointList> CreateOffsetContours(List<List<DrawingItem>> source)
		{
			List<PointList> list = new List<PointList>();
			foreach (List<DrawingItem> group in source)
			{
				list.AddRange(OffsetGroup(group));
			}
			return list;
		}

		/// <summary>
		/// Each contour of the chain is offset by depth, and the kept pieces become point lists.
		/// </summary>
		List<PointList> OffsetGroup(List<DrawingItem> group)
		{
			List<PointList> list = new List<PointList>();
			List<Contour> groupContours = BuildContours(group);
			foreach (Contour item in groupContours)
			{
				BoundsMerger merger = new BoundsMerger();
				merger.ProcessSegment(item, depth);
				foreach (Contour item2 in merger.Kept())
				{
					list.Add(item2.ToPoints());
				}
			}
			return list;
		}

		/// <summary>
		/// Works with the absolute distance. A negative offset runs the merger in reverse and takes
		/// its discarded pieces; a positive one takes its kept pieces.
		/// </summary>
		List<Contour> OffsetContours(List<Contour> source, double offset)
		{
			double distance = DrillToolpath2.Absolute(offset, 923, 902);
			List<Contour> list = new List<Contour>();
			foreach (Contour item in source)
			{
				BoundsMerger merger = new BoundsMerger();
				if (offset < 0.0)
				{
					merger.ProcessSegmentReverse(item, distance);
					list.AddRange(merger.Discarded());
				}
				else
				{
					merger.ProcessSegment(item, distance);
					list.AddRange(merger.Kept());
				}
			}
			return list;
		}

		/// <summary>
		/// Needs at least two contours. Contours are split into polygons: the first remaining ring
		/// is the outer one and every ring it contains joins it. If a later ring contains the
		/// current outer one, that outer one joins as a ring, the containing ring moves to the
		/// front, and the scan restarts from it.
		/// </summary>
		void TessellateFill()
		{
			if (contours.Count < 2)
			{
				return;
			}
			List<double> list = new List<double>();
			vertexCount = 0;
			foreach (PointList item in contours)
			{
				vertexCount += item.Count;
			}
			Tesselator.Instance.ReserveVertices(vertexCount);
			List<PointList> remainingContours = new List<PointList>(contours);
			while (remainingContours.Count > 0)
			{
				List<PointList> polygonRings = new List<PointList>();
				PointList outer = remainingContours[0];
				for (int i = 1; i < remainingContours.Count; i++)
				{
					if (PathMath.Contains(outer, remainingContours[i]))
					{
						polygonRings.Add(remainingContours[i]);
						remainingContours.RemoveAt(i);
						i--;
					}
					else if (PathMath.Contains(remainingContours[i], outer))
					{
						polygonRings.Add(outer);
						remainingContours.Remove(outer);
						i--;
						outer = remainingContours[i];
						remainingContours.Remove(outer);
						remainingContours.Insert(0, outer);
						i = 0;
					}
				}
				polygonRings.Insert(0, outer);
				remainingContours.Remove(outer);
				int[] contourIndices = new int[polygonRings.Count];
				for (int i = 0; i < polygonRings.Count; i++)
				{
					// Each ring's position in contours gives its vertex offset in the fill mesh,
					// where CreateVertexBuffer writes contours in the same order.
					contourIndices[i] = contours.IndexOf(polygonRings[i]);
				}
				Tesselator.Instance.StartPolygon();
				for (int i = 0; i < polygonRings.Count; i++)
				{
					int j = 0;
					// Sums the point counts of earlier contours. With contours of 5 and 7 points,
					// ring index 2 starts at vertex 12.
					for (int k = 0; k < contourIndices[i]; k++)
					{
						j += contours[k].Count;
					}
					Tesselator.Instance.StartContour();
					// Every point except the last is sent, each with its mesh vertex index and a z
					// of 0.
					for (int pointIndex = 0; pointIndex < polygonRings[i].Count - 1; pointIndex++)
					{
						Point3D point3D = polygonRings[i][pointIndex];
						Tesselator.Instance.AppendVertex(new double[3]
						{
							CurvePath.ExtractX(ref point3D, 559, 586),
							ImageLibrary.GetY(ref point3D, 905, 990),
							0.0
						}, j++);
					}
					Tesselator.Instance.FinishContour();
				}
				Tesselator.Instance.FinishPolygon();
				Tesselator.Instance.Tessellate();
				// Vertices the tessellator creates are gathered across polygons into one list that
				// becomes extraVertices.
				if (Tesselator.Instance.CombinedCoords.Length > 0)
				{
					list.AddRange(Tesselator.Instance.CombinedCoords);
				}
				int[] item = Tesselator.Instance.Indices;
				int[] item2 = Tesselator.Instance.Indexes;
				primitiveLists.Add(item2);
				indexLists.Add(item);
			}
			if (list.Count > 0)
			{
				extraVertices = list.ToArray();
			}
			CreateVertexBuffer();
			CreateIndexBuffers();
		}

		void CreateIndexBuffers()
		{
			int indexTotal = 0;
			for (int i = 0; i < primitiveLists.Count; i++)
			{
				int[] primitives = primitiveLists[i];
				int[] polygonIndices = indexLists[i];
				indexTotal += primitives.Length;
				// Each primitive is a pair: a vertex count, then a type code, where 0 is a list, 1
				// is a strip and 2 is a fan. primitiveStart is the start of the primitive within this
				// polygon's index array.
				for (int j = 0; j < primitives.Length; j += 2)
				{
					int primitiveType = 0;
					if (primitives[j + 1] == 0)
					{
						primitiveType = scene.Context.TriangleListType();
					}
					else if (primitives[j + 1] == 1)
					{
						primitiveType = scene.Context.TriangleStripType();
					}
					else if (primitives[j + 1] == 2)
					{
						primitiveType = scene.Context.TriangleFanType();
					}
					int primitiveStart = 0;
					// With primitives {6, 0, 4, 2}, the fan at j = 2 starts at index 6 of the
					// polygon's indices.
					for (int k = 0; k < j; k += 2)
					{
						primitiveStart += primitives[k];
					}
					// Once the running index total or the fill mesh vertex count reaches 32767,
					// buffers use 32-bit indices. Below that, they use 16-bit shorts. The total
					// grows across polygons, so earlier polygons may still get short buffers.
					if (indexTotal >= 32767 || vertexCount + (extraVertices != null ? extraVertices.Length / 3 : 0) >= 32767)
					{
						BufferBase buffer2 = bufferManager.CreateBuffer(primitives[j], primitiveType, false);
						int[] intIndices = new int[primitives[j]];
						for (int m = 0; m < intIndices.Length; m++)
						{
							intIndices[m] = polygonIndices[primitiveStart + m];
						}
						buffer2.SetData(intIndices);
						indexBuffers.Add(buffer2);
					}
					else
					{
						BufferBase buffer = bufferManager.CreateBuffer(primitives[j], primitiveType, true);
						short[] shortIndices = new short[primitives[j]];
						for (int k = 0; k < shortIndices.Length; k++)
						{
							shortIndices[k] = (short)polygonIndices[primitiveStart + k];
						}
						buffer.SetData(shortIndices);
						indexBuffers.Add(buffer);
					}
				}
			}
		}

		/// <summary>
		/// Any existing fill mesh is dropped before sizing. Contour points go in first, then any
		/// extra tessellator vertices, matching the indices built in TessellateFill.
		/// </summary>
		void CreateVertexBuffer()
		{
			int meshSize = vertexCount;
			scene.RemoveMesh(fillMesh);
			if (extraVertices != null)
			{
				meshSize += extraVertices.Length;
			}
			if (meshSize > 0)
			{
				fillMesh = scene.CreatePointMesh(meshSize, scene.Context.GetVertexFormat(), true);
				foreach (PointList item in contours)
				{
					scene.SetVertexData(fillMesh, ToColoredVertices(item));
				}
				if (extraVertices != null && extraVertices.Length > 0)
				{
					scene.SetVertexData(fillMesh, ToColoredVertices(extraVertices));
				}
			}
		}

		ColoredVertex[] ToColoredVertices(PointList points)
		{
			// Vertices are flattened to z 0 and share one fill colour made from 128 and the shape
			// colour's red, green and blue.
			Color fill = WindowLayoutSettings.MakeColor(128, ColorChannelReader.GetRed(ref color, 733, 705), ConcaveSurface.GetGreen(ref color, 243, 130), PririTra.Script.Polygon3D.GetBlue(ref color, 87, 94), 185, 170);
			ColoredVertex[] vertices = new ColoredVertex[points.Count];
			for (int i = 0; i < vertices.Length; i++)
			{
				Point3D x = points[i];
				Point3D y = points[i];
				vertices[i] = new ColoredVertex(new Vector3((float)CurvePath.ExtractX(ref x, 309, 336), (float)ImageLibrary.GetY(ref y, 935, 1008), 0f), fill);
			}
			return vertices;
		}

		/// <summary>
		/// Reads the array as x, y, z triples; a trailing partial triple is ignored by the integer
		/// division.
		/// </summary>
		ColoredVertex[] ToColoredVertices(double[] values)
		{
			Color fill = WindowLayoutSettings.MakeColor(128, ColorChannelReader.GetRed(ref color, 469, 457), ConcaveSurface.GetGreen(ref color, 802, 851), PririTra.Script.Polygon3D.GetBlue(ref color, 151, 158), 405, 390);
			ColoredVertex[] vertices = new ColoredVertex[values.Length / 3];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = new ColoredVertex(new Vector3((float)values[i * 3], (float)values[i * 3 + 1], (float)values[i * 3 + 2]), fill);
			}
			return vertices;
		}

		/// <summary>
		/// Does nothing without a positive depth, a canvas or any tool entries. It first builds a
		/// list of Z levels, then offsets the grouped contours once per level.
		/// </summary>
		void BuildLayers()
		{
			paths.Clear();
			if (!(depth > 0.0))
			{
				return;
			}
			if (canvas == null)
			{
				return;
			}
			if (!ItemCollection2.Instance.HasItems())
			{
				return;
			}

			List<double> list = new List<double>();
			if (!roundProfile)
			{
				// Straight profile: taperRun is depth times the tangent of the angle, and each
				// step lowers the level by taperRun divided into depth/stepDown steps. With
				// taperRun 1, depth 1 and stepDown 0.1, levels run -0.1, -0.2 and so on for about
				// eleven steps, and those below -1 are trimmed.
				double taperRun = D3dLineRenderer.Tangent(Tolerances.ToRadians(angle), 662, 709) * depth;
				double layerDrop = stepDown / depth * taperRun;
				double layerLevel = -layerDrop;
				double depthReached = 0.0;
				while (depthReached <= depth)
				{
					list.Add(layerLevel);
					layerLevel -= layerDrop;
					depthReached += stepDown;
				}
				while (list.Count > 0 && list[list.Count - 1] < -taperRun)
				{
					list.RemoveAt(list.Count - 1);
				}
				if (inside)
				{
					list.Reverse();
				}
			}
			else
			{
				// Round profile: the ratio starts at (depth - stepDown)/depth and falls by
				// stepDown/depth each pass, as an absolute value. With depth 1 and step 0.25 the
				// ratios are 0.75, 0.5, 0.25, 0 and 0.25.
				double depthOffset = -stepDown;
				double depthCovered = 0.0;
				while (depthCovered <= depth)
				{
					double depthRatio = DrillToolpath2.Absolute((depth + depthOffset) / depth, 158, 128);
					double layerHeight = depth * Sine.Evaluate(depthRatio, 943, 974);
					if (rounded)
					{
						list.Add(-(depth - layerHeight));
					}
					else
					{
						list.Add(-layerHeight);
					}
					depthOffset -= stepDown;
					depthCovered += stepDown;
				}
				// Sorting puts the deepest level first, and levels below -depth are clamped.
				// Outside cuts then reverse, so the shallowest level comes first.
				list.Sort();
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] < -depth)
					{
						list[i] = -depth;
					}
				}
				if (!inside)
				{
					list.Reverse();
				}
			}
			List<Contour> flatRings = null;
			List<Contour> layerRings = null;
			if (inside)
			{
				// The first rings sit half the current tool's GetTolerance value inside or outside
				// the chains, depending on the inside flag.
				flatRings = OffsetContours(ToContours(groups), -((MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()]).GetTolerance() / 2.0);
			}
			else
			{
				flatRings = OffsetContours(ToContours(groups), ((MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()]).GetTolerance() / 2.0);
			}
			layerRings = MeshExtensions.ToAlternateList(flatRings);
			for (int i = 0; i < list.Count; i++)
			{
				// The levels become absolute heights by adding the current surface Z.
				list[i] += canvas.GetSurfaceZ();
			}
			foreach (Contour item in layerRings)
			{
				item.OffsetAll(list[0]);
			}
			paths.AddRange(layerRings);
			int layerIndex = 1;
			// Each later layer is offset stepDown further from the previous flat rings and placed
			// at the next level. The loop stops when the depth is passed or the levels run out.
			for (double ringDepth = stepDown; ringDepth <= depth && layerIndex < list.Count; ringDepth += stepDown)
			{
				double layerZ = list[layerIndex++];
				layerRings = OffsetContours(flatRings, stepDown);
				flatRings = MeshExtensions.ToAlternateList(layerRings);
				foreach (Contour item2 in layerRings)
				{
					item2.OffsetAll(layerZ);
				}
				paths.AddRange(layerRings);
			}
			// Outside paths are reversed so the last layer built comes first.
			if (!inside)
			{
				paths.Reverse();
			}
		}

		public override object GetItem(int index)
		{
			switch (index)
			{
				case 0:
					// Index 0 returns three translated choices, and the first one depends on
					// roundProfile.
					return new string[3]
					{
						roundProfile ? Localizer.Creator.Translate(StringDecoder.DecryptString2(687115608)) : Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432741)),
						Localizer.Creator.Translate(StringDecoder.Decrypt(957506130)),
						Localizer.Creator.Translate(StringDecoder.DecodeString(540082079))
					};
				case 1:
					return clockwise;
				case 2:
					return showFill;
				case 3:
					return inside;
				case 4:
					return stepDown;
				case 5:
					return depth;
				// Index 6 shows the rounded flag for a round profile and the angle otherwise;
				// GetLabel switches its labels for 5 and 6 the same way.
				case 6:
					if (roundProfile)
					{
						return rounded;
					}
					return angle;
				default:
					return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecodeString4(1467998800);
				case 1:
					return StringDecoder.DecodeString3(1540053409);
				case 2:
					return StringDecoder.ResolveString(1017064670);
				case 3:
					return StringDecoder.DecodeString6(224054193);
				case 4:
					return StringDecoder.DecodeString2(1906432740);
				case 5:
					if (roundProfile)
					{
						return StringDecoder.DecodeString6(224054192);
					}
					return StringDecoder.DecodeString2(1906432743);
				case 6:
					if (roundProfile)
					{
						return StringDecoder.DecodeString6(224054191);
					}
					return StringDecoder.DecodeString2(1906432742);
				default:
					return base.GetLabel(index);
			}
		}

		/// <summary>
		/// Seven own properties come before the base ones, matching the indexes handled in GetItem,
		/// GetLabel and SetPropertyValue.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 7 + base.GetPropertyCount();
		}

		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
				case 0:
					{
						// Takes the first element of the array and switches to a round profile
						// only if it equals the translated round choice.
						string text = (string)SplashWindow.GetElement((Array)value, 0, 880, 834);
						bool isRoundProfile = ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecryptString2(687115608)), 651, 761);
						if (isRoundProfile != roundProfile)
						{
							roundProfile = isRoundProfile;
							BuildLayers();
							scene.Context.Invalidate();
						}
						return false;
					}
				case 1:
					clockwise = (bool)value;
					StopAnimation();
					return true;
				case 2:
					showFill = (bool)value;
					StopAnimation();
					return true;
				case 3:
					inside = (bool)value;
					BuildLayers();
					return true;
				case 4:
					{
						// Negative input is made positive, and zero is refused.
						double newStepDown = DrillToolpath2.Absolute(ValueConverter2.ToDouble(value, stepDown), 390, 411);
						if (newStepDown != stepDown)
						{
							if (!(newStepDown > 0.0))
							{
								return false;
							}
							stepDown = newStepDown;
							BuildLayers();
						}
						return true;
					}
				case 5:
					{
						// Depth is stored as an absolute value; with a round profile it must stay
						// between 0 and 360.
						double newDepth = DrillToolpath2.Absolute(ValueConverter2.ToDouble(value, depth), 847, 850);
						if (newDepth == depth)
						{
							return true;
						}
						if (roundProfile && !(newDepth >= 0.0 && newDepth <= 360.0))
						{
							return false;
						}
						depth = newDepth;
						UpdateLayout();
						return true;
					}
				case 6:
					if (roundProfile)
					{
						rounded = (bool)value;
						BuildLayers();
						return true;
					}
					else
					{
						double newAngle = DrillToolpath2.Absolute(ValueConverter2.ToDouble(value, angle), 230, 251);
						if (newAngle != angle)
						{
							angle = newAngle;
							BuildLayers();
						}
						return true;
					}
			}
			return base.SetPropertyValue(index, value);
		}

		/// <summary>
		/// Each key maps to one field through a table built on first use. Keys 12 and 13 add
		/// segments by looking up ids in the document's default layer, one id or a count followed
		/// by ids, and AddSegment drops duplicates.
		/// </summary>
		protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
		{
			string text;
			if ((text = key) == null)
			{
				return;
			}
			if (propertyKeys == null)
				propertyKeys = new Dictionary<string, int>(14)
				{
					{ StringDecoder.DecryptString(1890623721), 0 },
					{ StringDecoder.DecodeString5(1434660370), 1 },
					{ StringDecoder.DecodeString(540082078), 2 },
					{ StringDecoder.Decrypt(957506125), 3 },
					{ StringDecoder.DecryptString2(687115596), 4 },
					{ StringDecoder.DecryptString(1890623718), 5 },
					{ StringDecoder.DecodeString5(1434660371), 6 },
					{ StringDecoder.DecodeString(540082113), 7 },
					{ StringDecoder.Decrypt(957506124), 8 },
					{ StringDecoder.DecryptString2(687115611), 9 },
					{ StringDecoder.DecodeString2(1906432737), 10 },
					{ StringDecoder.DecodeString(540082077), 11 },
					{ StringDecoder.DecodeString4(1467998799), 12 },
					{ StringDecoder.DecryptString(1890623719), 13 }
				};
			if (propertyKeys.TryGetValue(text, out int value))
			{
				switch (value)
				{
					case 0:
						depth = BinaryHelpers.ReadBinaryDouble(reader, 680, 724);
						break;
					case 1:
						angle = BinaryHelpers.ReadBinaryDouble(reader, 33, 93);
						break;
					case 2:
						stepDown = BinaryHelpers.ReadBinaryDouble(reader, 686, 722);
						break;
					case 3:
						inside = ElementList.ReadFlag(reader, 969, 993);
						break;
					case 4:
						rounded = ElementList.ReadFlag(reader, 352, 328);
						break;
					case 5:
						roundProfile = ElementList.ReadFlag(reader, 3, 43);
						break;
					case 6:
						showFill = ElementList.ReadFlag(reader, 764, 724);
						break;
					case 7:
						clockwise = ElementList.ReadFlag(reader, 297, 257);
						break;
					case 8:
						surfaceZ = BinaryHelpers.ReadBinaryDouble(reader, 6, 122);
						break;
					case 9:
						outlines = new List<PointList>();
						PolylineComparer.ReadLists(outlines, reader);
						break;
					case 10:
						contours = new List<PointList>();
						PolylineComparer.ReadLists(contours, reader);
						break;
					case 11:
						paths = new List<Contour>();
						MeshExtensions.ReadElements(paths, reader);
						break;
					case 12:
						{
							int id = Polyline3D.ReadInteger(reader, 207, 219);
							AddSegment(canvas.GetOwner().GetDocument().DefaultLayer().FindItemById(id));
							break;
						}
					case 13:
						{
							int idCount = reader.ReadInt32();
							for (int i = 0; i < idCount; i++)
							{
								AddSegment(canvas.GetOwner().GetDocument().DefaultLayer().FindItemById(reader.ReadInt32()));
							}
							break;
						}
				}
			}
		}

		protected override void WriteTo(BinaryWriter writer)
		{
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082076), depth);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432736), angle);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115610), stepDown);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054190), inside);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString5(1434660368), rounded);
			BinaryHelper.WriteBool(writer, StringDecoder.ResolveString(1017064641), roundProfile);
			BinaryHelper.WriteBool(writer, StringDecoder.Decrypt(957506127), showFill);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053410), clockwise);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623716), surfaceZ);
			if (outlines != null)
			{
				PolylineComparer.WriteLists(writer, StringDecoder.DecodeString6(224054189), outlines);
			}
			if (contours != null)
			{
				PolylineComparer.WriteLists(writer, StringDecoder.DecryptString(1890623717), contours);
			}
			if (paths != null)
			{
				MeshExtensions.WriteNamedElements(writer, StringDecoder.DecodeString6(224054188), paths);
			}
			// Writes the segment count and then each segment's ZOrder; ReadFrom passes these
			// values to FindItemById.
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660364), items.Count);
			foreach (DrawingItem item in items)
			{
				PrioritizedPlacement.WriteInt(writer, item.ZOrder, 416, 495);
			}
		}

		/// <summary>
		/// Works on copies of the non-empty layer paths, oriented to match clockwise. A contour
		/// whose first point is at or above top is dropped, and one that starts below bottom is
		/// flattened to bottom. If any was flattened, a one-point contour at the first contour's
		/// start, raised to top, is appended.
		/// </summary>
		public override List<Contour> Tessellate(double top, double bottom, double unusedA, double unusedB)
		{
			List<Contour> list = new List<Contour>();
			foreach (Contour item in paths)
			{
				if (item.Count > 0)
				{
					list.Add(item.Clone());
				}
			}
			foreach (Contour item2 in list)
			{
				item2.EnsureOrientation(clockwise);
			}
			bool anyFlattened = false;
			for (int i = 0; i < list.Count; i++)
			{
				Contour contour = list[i];
				Point3D start = contour[0].StartPoint();
				if (PrintSettings.GetPointZ(ref start, 126, 77) >= top)
				{
					list.RemoveAt(i--);
					continue;
				}
				Point3D start2 = contour[0].StartPoint();
				if (PrintSettings.GetPointZ(ref start2, 766, 717) >= bottom)
				{
					continue;
				}
				anyFlattened = true;
				foreach (ArcEdge item3 in contour)
				{
					item3.SetElevation(bottom);
				}
			}
			if (anyFlattened)
			{
				Contour contour2 = new Contour();
				Point3D first = list[0].GetFirst().StartPoint();
				double x = CurvePath.ExtractX(ref first, 46, 75);
				Point3D first2 = list[0].GetFirst().StartPoint();
				Point3D point3D = new Point3D(x, ImageLibrary.GetY(ref first2, 152, 207), top);
				contour2.Add(new ArcEdge(point3D, point3D, null));
				list.Add(contour2);
			}
			return list;
		}

		public List<List<DrawingItem>> GetSegmentGroups()
		{
			return groups;
		}

		internal static void InvokePropertyChanged(PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs args, int key1, int key2)
		{
			// Calls the handler directly with the given sender and arguments.
			handler(sender, args);
		}

		internal static ServicePoint GetServicePoint(HttpWebRequest request, int key1, int key2)
		{
			return request.ServicePoint;
		}

		internal static void SetFontWeight(System.Windows.Controls.Control control, System.Windows.FontWeight weight, int key1, int key2)
		{
			control.FontWeight = weight;
		}

		internal static System.Drawing.Printing.PrinterSettings GetPrinterSettings(System.Windows.Forms.PrintDialog dialog, int key1, int key2)
		{
			return dialog.PrinterSettings;
		}
	}
}
