/*
 * Slices a set of face groups into horizontal layers, turns each layer's cross-section into
 * outline contours plus a line fill, keeps both as per-layer contour lists, and draws every
 * non-empty contour as a colored scene mesh. Property setters only mark work as pending through
 * needsSlicing and needsFill. The rebuild itself runs in BuildLayers, which ReportTiming calls
 * under a lock on this instance once face groups exist and a cutter is set. WriteTo and ReadFrom
 * store spacing, height, both layer lists and face group references, and ReadFrom rebuilds meshes
 * straight from stored contours. Tessellate flattens the layers into one ordered list, each
 * layer's outlines followed by its zigzag-ordered fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class SliceOperation : Shape3D
	{
		/// <summary>
		/// Geometry being sliced. After loading it is filled from pendingGroupIds, and BuildLayers
		/// reads its first entry, so it must be non-empty there.
		/// </summary>
		private List<FaceGroup> faceGroups;

		/// <summary>
		/// Fill contours, one list per layer, matched by index with outlineLayers in BuildLayers
		/// and Tessellate.
		/// </summary>
		private List<List<Contour>> fillLayers;

		private List<List<Contour>> outlineLayers;

		/// <summary>
		/// Scene mesh handles for fill contours, grouped by the color they were created in;
		/// PositionLayers draws only the list for the current color.
		/// </summary>
		private Dictionary<System.Windows.Media.Color, List<ResourceHandle>> fillMeshes;

		private Dictionary<System.Windows.Media.Color, List<ResourceHandle>> outlineMeshes;

		/// <summary>
		/// Distance between fill lines given to BuildBranchRoutes. It is reset to a quarter of the
		/// cutter tolerance whenever the cutter changes.
		/// </summary>
		private double lineSpacing;

		/// <summary>
		/// Z step between slicing planes.
		/// </summary>
		private double layerHeight;

		private bool showOutlines;

		private bool showFill;

		/// <summary>
		/// When set, fill lines are generated at 90 degrees instead of 0, and Tessellate orders
		/// fill rows by X instead of Y.
		/// </summary>
		private bool rotateFill;

		private MillCutter cutter;

		/// <summary>
		/// Set while stored contour groups are being read, so StopAnimation skips its sync during
		/// loading.
		/// </summary>
		private bool isLoading;

		/// <summary>
		/// Face group ids read from a stream. While non-null, ReportTiming resolves them into
		/// faceGroups instead of rebuilding.
		/// </summary>
		private List<long> pendingGroupIds;

		private VertexBufferManager ownerScene;

		/// <summary>
		/// True while StopAnimation syncs; ReportTiming spins until it clears before taking the
		/// lock.
		/// </summary>
		private bool isSyncing;

		/// <summary>
		/// needsSlicing forces a full re-slice, which also regenerates fill; needsFill alone only
		/// refills the existing outlines.
		/// </summary>
		private bool needsSlicing;

		private bool needsFill;

		public override bool CanRender()
		{
			return true;
		}

		public override bool SupportsEditing()
		{
			return true;
		}

		/// <summary>
		/// Starts with slicing pending, so the first build slices; fill is shown and outlines
		/// hidden. Layer height and line spacing both end up at Tolerances.DefaultStep.
		/// </summary>
		public SliceOperation(VertexBufferManager owner)
			: base(owner)
		{
			model = OperationKind.Slice;
			layerHeight = 0.5;
			fillLayers = new List<List<Contour>>();
			outlineLayers = new List<List<Contour>>();
			pendingGroupIds = null;
			canEdit = true;
			ownerScene = owner;
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString(540082005)), StringDecoder.DecodeString(540082069), Document2.NextInstanceId().ToString(), 903, 1020);
			layerHeight = Tolerances.DefaultStep;
			lineSpacing = Tolerances.DefaultStep;
			fillMeshes = new Dictionary<System.Windows.Media.Color, List<ResourceHandle>>();
			outlineMeshes = new Dictionary<System.Windows.Media.Color, List<ResourceHandle>>();
			showOutlines = false;
			showFill = true;
			rotateFill = false;
			needsSlicing = true;
			needsFill = false;
		}

		public override void Dispose()
		{
			// Scene meshes are removed through scene before the base class disposes its own state.
			ClearSections();
			base.Dispose();
		}

		public override void ClearSections()
		{
			ClearFillMeshes();
			ClearOutlineMeshes();
			base.ClearSections();
		}

		/// <summary>
		/// Every fill mesh is removed from the scene before its handle is dropped, and the fill
		/// contours are discarded too, so fill must be regenerated afterwards.
		/// </summary>
		private void ClearFillMeshes()
		{
			foreach (KeyValuePair<System.Windows.Media.Color, List<ResourceHandle>> entry in fillMeshes)
			{
				foreach (ResourceHandle handle in entry.Value)
				{
					scene.RemoveMesh(handle);
				}
			}
			fillMeshes.Clear();
			fillLayers.Clear();
		}

		private void ClearOutlineMeshes()
		{
			foreach (KeyValuePair<System.Windows.Media.Color, List<ResourceHandle>> entry in outlineMeshes)
			{
				foreach (ResourceHandle handle in entry.Value)
				{
					scene.RemoveMesh(handle);
				}
			}
			outlineMeshes.Clear();
			outlineLayers.Clear();
		}

		public override VertexBufferManager GetScene()
		{
			return base.GetScene();
		}

		public override void SetScene(VertexBufferManager value)
		{
			base.SetScene(value);
		}

		protected override Shape3D Clone()
		{
			return new SliceOperation(scene);
		}

		/// <summary>
		/// Returns index 4 only while fill is shown, and an empty array otherwise.
		/// </summary>
		public override int[] GetIndices()
		{
			List<int> list = new List<int>();
			if (showFill)
			{
				list.Add(4);
			}
			return list.ToArray();
		}

		public override object GetItem(int index)
		{
			// Indices: 0 layer height, 1 line spacing, 2 show fill, 3 show outlines, 4 rotate
			// fill; anything else goes to the base class.
			switch (index)
			{
			default:
				return base.GetItem(index);
			case 4:
				return rotateFill;
			case 3:
				return showOutlines;
			case 2:
				return showFill;
			case 1:
				return lineSpacing;
			case 0:
				return layerHeight;
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			default:
				return base.GetLabel(index);
			case 0:
				return StringDecoder.DecodeString6(224054143);
			case 1:
				return StringDecoder.DecodeString2(1906432538);
			case 2:
				return StringDecoder.DecodeString4(1467998874);
			case 3:
				return StringDecoder.DecodeString3(1540053334);
			case 4:
				return StringDecoder.ResolveString(1017064487);
			}
		}

		public override int GetPropertyCount()
		{
			return 5;
		}

		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
			case 0:
			{
				// The absolute value is taken, so -0.3 becomes 0.3; a value of zero leaves the
				// height unchanged. Only a real change schedules a re-slice.
				double newLayerHeight = Math.Abs(ValueConverter2.ToDouble(value, layerHeight));
				if (newLayerHeight > 0.0)
				{
					if (newLayerHeight != layerHeight)
					{
						layerHeight = newLayerHeight;
						needsSlicing = true;
					}
					return false;
				}
				return false;
			}
			case 1:
			{
				// Same handling as layer height, but a change schedules only a fill pass, since
				// outlines do not depend on spacing.
				double newLineSpacing = Math.Abs(ValueConverter2.ToDouble(value, lineSpacing));
				if (newLineSpacing > 0.0)
				{
					if (newLineSpacing != lineSpacing)
					{
						lineSpacing = newLineSpacing;
						needsFill = true;
					}
					return false;
				}
				return false;
			}
			case 2:
				// value must be a boxed bool here and in cases 3 and 4.
				showFill = (bool)value;
				needsFill = true;
				// Turning fill on or off forces a fill pass; before any outline exists a layout
				// update is requested as well.
				if (outlineLayers.Count == 0)
				{
					base.UpdateLayout();
				}
				return false;
			case 3:
				// Showing outlines changes no geometry, so nothing is scheduled.
				showOutlines = (bool)value;
				return false;
			case 4:
				rotateFill = (bool)value;
				needsFill = true;
				return false;
			default:
				return base.SetPropertyValue(index, value);
			}
		}

		public override void PositionLayers()
		{
			// Draws only when visible and built. Lighting is switched off while drawing and then
			// restored to its earlier state.
			if (isVisible && isBuilt)
			{
				List<ResourceHandle> value2 = null;
				bool lightingWasOn = scene.Context.GetLighting();
				scene.Context.SetLighting(false);
				// Only meshes stored under the current color are drawn; lists kept under other
				// colors stay in the dictionaries untouched.
				if (showFill && fillMeshes.TryGetValue(color, out value2))
				{
					foreach (ResourceHandle item in value2)
					{
						scene.SetIndexRange(item, scene.Context.GetDrawMode());
					}
				}
				if (showOutlines && outlineMeshes.TryGetValue(color, out value2))
				{
					foreach (ResourceHandle item2 in value2)
					{
						scene.SetIndexRange(item2, scene.Context.GetDrawMode());
					}
				}
				scene.Context.SetLighting(lightingWasOn);
			}
		}

		protected override void ApplyUnitSettings()
		{
			// The cutter and spacing are refreshed before the base class applies its unit
			// settings.
			UpdateToolState();
			base.ApplyUnitSettings();
		}

		protected override void ReloadModel()
		{
			StopAnimation();
		}

		protected override void ReportTiming()
		{
			// After loading, stored ids are resolved into face groups and synced without
			// rebuilding; otherwise layers are rebuilt under the lock and the elapsed time is
			// logged.
			if (pendingGroupIds != null)
			{
				faceGroups = canvas.GetDocument().FindItemsByIds(pendingGroupIds);
				pendingGroupIds = null;
				StopAnimation();
			}
			else
			{
				object[] message = new object[1]
				{
					SplineShape.SelectString(StringDecoder.DecodeString(540082030), name, StringDecoder.DecodeString6(224054087), 84, 47)
				};
				Logger2.Write(message);
				DateTime dt = DateTime.Now;
				canvas.GetDocument().NotifyNamedChange(name);
				// Waits for a StopAnimation sync in progress to finish before competing for the
				// same lock.
				while (isSyncing)
				{
					ThreadHelper.Yield();
				}
				bool lockTaken = false;
				try
				{
					DrawingGroup.EnterLock(this, ref lockTaken, 407, 422);
					SyncFaceGroups();
					// A rebuild needs isBuilt from an earlier pass or from ReadFrom, at least one
					// face group, and a cutter; if any is missing, nothing is rebuilt.
					if (isBuilt)
					{
						if (faceGroups.Count > 0)
						{
							if (cutter != null)
							{
								BuildLayers();
							}
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this);
					}
				}
				TimeSpan elapsed = DateTime.Now - dt;
				Logger2.Write(new object[1]
				{
					StringDecoder.DecodeString4(1467998873) + SecondSampleEntries.GetTimeComponent(ref elapsed, 17, 80) + StringDecoder.DecodeString5(1434660434) + ImageAsset.GetMinutes(ref elapsed, 911, 938) + StringDecoder.DecodeString4(1467998872) + SecondSampleEntries.GetTimeComponent(ref elapsed, 947, 1009) + StringDecoder.DecodeString5(1434660434) + elapsed.Milliseconds
				});
				canvas.GetDocument().NotifyChange();
			}
			isBuilt = true;
		}

		private void SyncFaceGroups()
		{
		}

		public override void UpdateToolState()
		{
			// Only a change of tool matters: the new tool becomes the cutter and spacing becomes
			// tolerance times 0.25, e.g. tolerance 0.4 gives spacing 0.1.
			if (canvas != null)
			{
				CamOperation tool = ItemCollection2.Instance.FindById(canvas.GetToolId());
				if (cutter != tool)
				{
					cutter = (MillCutter)tool;
					double tolerance = cutter.GetTolerance();
					lineSpacing = tolerance * 0.25;
				}
			}
		}

		protected override void StopAnimation()
		{
			// Skipped while ReadFrom is loading contour groups.
			if (!isLoading)
			{
				bool lockTaken = false;
				try
				{
					DrawingGroup.EnterLock(this, ref lockTaken, 124, 77);
					isSyncing = true;
					SyncFaceGroups();
					isSyncing = false;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this);
					}
				}
				scene.Context.Refresh();
			}
		}

		private void BuildLayers()
		{
			// Returns at once when neither slicing nor fill is pending. The bounds are the union
			// of every face group's bounds.
			if (!needsSlicing && !needsFill)
			{
				return;
			}
			Rect3D bounds = faceGroups[0].GetBounds3D();
			foreach (FaceGroup item in faceGroups)
			{
				bounds.Union(item.GetBounds3D());
			}
			if (needsSlicing)
			{
				ClearSections();
				// Planes step upward from the bounds' starting Z by layerHeight while below start
				// plus SizeZ; e.g. start 0, SizeZ 2, height 0.5 give planes at 0, 0.5, 1 and 1.5,
				// so the top itself is not sliced.
				for (double layerZ = BinaryHelpers.GetRect3DZ(ref bounds, 888, 821); layerZ < BinaryHelpers.GetRect3DZ(ref bounds, 682, 743) + bounds.SizeZ; layerZ += layerHeight)
				{
					Point3D origin = new Point3D(0.0, 0.0, layerZ);
					Vector3D normal = new Vector3D(0.0, 0.0, 1.0);
					List<Contour> list = GroupExtensions.HitTestGroups(faceGroups, origin, normal);
					// Contours are put through ApplyScaleToAll with 0 before merging and fill
					// generation, and with layerZ afterwards; the fill-only pass below uses the
					// same pairing.
					MeshExtensions.ApplyScaleToAll(list, 0.0);
					list = BoundsMerger.MergeAll(list);
					RouteGenerator generator = new RouteGenerator();
					generator.SetCompactLayout(true);
					generator.SetAlignCenter(true);
					generator.Kept().AddRange(list);
					double fillAngle = 0.0;
					if (rotateFill)
					{
						fillAngle = 90.0;
					}
					generator.BuildBranchRoutes(0.0, lineSpacing, fillAngle);
					MeshExtensions.ApplyScaleToAll(list, layerZ);
					AddOutlineLayer(list);
					MeshExtensions.ApplyScaleToAll(generator.Queued(), layerZ);
					// A fill layer is added only while fills lag outlines, so a plane that added
					// no outline adds no fill and both lists stay index-aligned.
					if (fillLayers.Count < outlineLayers.Count)
					{
						AddFillLayer(generator.Queued());
					}
					scene.Context.Refresh();
					Diagnostics2.DoEvents();
				}
				// Both flags clear here, because a full slice has already produced the fill.
				needsSlicing = false;
				needsFill = false;
			}
			// Fill-only pass: stored outlines are reused and all fill meshes are rebuilt. With
			// fill hidden, the fill stays empty and the flag still clears; turning fill back on
			// sets needsFill again.
			if (needsFill)
			{
				ClearFillMeshes();
				scene.Context.Refresh();
				if (showFill)
				{
					foreach (List<Contour> item2 in outlineLayers)
					{
						// The layer's Z is read from the first point of its first contour, since
						// stored contours carry no separate layer height.
						Point3D start = item2[0][0].GetFirst();
						double layerZ = PrintSettings.GetPointZ(ref start, 764, 719);
						MeshExtensions.ApplyScaleToAll(item2, 0.0);
						RouteGenerator generator2 = new RouteGenerator();
						generator2.SetCompactLayout(true);
						generator2.SetAlignCenter(true);
						generator2.Kept().AddRange(item2);
						double fillAngle = 0.0;
						if (rotateFill)
						{
							fillAngle = 90.0;
						}
						generator2.BuildBranchRoutes(0.0, lineSpacing, fillAngle);
						MeshExtensions.ApplyScaleToAll(item2, layerZ);
						MeshExtensions.ApplyScaleToAll(generator2.Queued(), layerZ);
						AddFillLayer(generator2.Queued());
					}
				}
				needsFill = false;
			}
		}

		private void AddFillLayer(List<Contour> contours)
		{
			// A mesh is created for each non-empty contour; empty contours are then removed in
			// place. The layer is stored even when it ends up empty.
			foreach (Contour contour in contours)
			{
				AddFillMesh(contour);
			}
			if (contours.Count > 0)
			{
				for (int contourIndex = 0; contourIndex < contours.Count; contourIndex++)
				{
					if (contours[contourIndex].Count == 0)
					{
						// The index steps back so the element shifted into this slot is checked
						// too.
						contours.RemoveAt(contourIndex--);
					}
				}
			}
			fillLayers.Add(contours);
		}

		private void AddFillMesh(Contour contour)
		{
			List<ResourceHandle> value = null;
			// The list for the current color is created on first use; empty contours get no mesh
			// but still trigger a refresh.
			if (!fillMeshes.TryGetValue(color, out value))
			{
				value = new List<ResourceHandle>();
				fillMeshes[color] = value;
			}
			if (contour.Count > 0)
			{
				value.Add(scene.CreateColoredMesh(contour.ToPoints(), color));
			}
			scene.Context.Refresh();
		}

		private void AddOutlineLayer(List<Contour> contours)
		{
			foreach (Contour contour in contours)
			{
				AddOutlineMesh(contour);
			}
			// Unlike fill, a layer given no contours at all is not stored, which is what makes
			// fill lag outlines in BuildLayers.
			if (contours.Count > 0)
			{
				for (int contourIndex = 0; contourIndex < contours.Count; contourIndex++)
				{
					if (contours[contourIndex].Count == 0)
					{
						contours.RemoveAt(contourIndex--);
					}
				}
				outlineLayers.Add(contours);
			}
		}

		private void AddOutlineMesh(Contour contour)
		{
			List<ResourceHandle> value = null;
			if (!outlineMeshes.TryGetValue(color, out value))
			{
				value = new List<ResourceHandle>();
				outlineMeshes[color] = value;
			}
			if (contour.Count > 0)
			{
				value.Add(scene.CreateColoredMesh(contour.ToPoints(), color));
			}
			scene.Context.Refresh();
		}

		protected override void ReadFrom(BinaryReader reader, string propertyName, DrawingDocument document)
		{
			// Each call handles one named property. Contours read for fill or outlines get meshes
			// in the canvas's current color, and isBuilt is set after any property.
			if (propertyName != null)
			{
				if (ArcSegment.StringsEqual(propertyName, StringDecoder.DecodeString2(1906432533), 699, 713))
				{
					lineSpacing = BinaryHelpers.ReadBinaryDouble(reader, 802, 862);
				}
				else if (ArcSegment.StringsEqual(propertyName, StringDecoder.DecodeString6(224054142), 217, 171))
				{
					layerHeight = BinaryHelpers.ReadBinaryDouble(reader, 59, 71);
				}
				else if (ArcSegment.StringsEqual(propertyName, StringDecoder.ResolveString(1017064669), 419, 465))
				{
					isLoading = true;
					List<List<Contour>> list = new List<List<Contour>>();
					MeshExtensions.ReadElementGroups(list, reader);
					isLoading = false;
				}
				else if (ArcSegment.StringsEqual(propertyName, StringDecoder.DecodeString3(1540053335), 138, 248))
				{
					// An integer count followed by that many 64-bit ids; ReportTiming resolves
					// them later through the document.
					int idCount = Polyline3D.ReadInteger(reader, 595, 583);
					pendingGroupIds = new List<long>();
					for (int i = 0; i < idCount; i++)
					{
						pendingGroupIds.Add(reader.ReadInt64());
					}
				}
				else if (ArcSegment.StringsEqual(propertyName, StringDecoder.DecodeString4(1467998871), 259, 369))
				{
					color = canvas.GetColor();
					List<List<Contour>> fill = new List<List<Contour>>();
					MeshExtensions.ReadElementGroups(fill, reader);
					foreach (List<Contour> layer in fill)
					{
						AddFillLayer(layer);
					}
				}
				else if (ArcSegment.StringsEqual(propertyName, StringDecoder.DecodeString(540082004), 388, 502))
				{
					color = canvas.GetColor();
					List<List<Contour>> outlines = new List<List<Contour>>();
					MeshExtensions.ReadElementGroups(outlines, reader);
					foreach (List<Contour> layer2 in outlines)
					{
						AddOutlineLayer(layer2);
					}
				}
			}
			isBuilt = true;
		}

		protected override void WriteTo(BinaryWriter writer)
		{
			// Written in order: line spacing, layer height, outline layers, fill layers, then a
			// face group count and each face group's Timestamp.
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString5(1434660564), lineSpacing);
			BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064486), layerHeight);
			RouteGenerator.WriteLabel(writer, StringDecoder.Decrypt(957506203), 241, 253);
			MeshExtensions.WriteElementGroups(outlineLayers, writer);
			RouteGenerator.WriteLabel(writer, StringDecoder.ResolveString(1017064489), 508, 496);
			MeshExtensions.WriteElementGroups(fillLayers, writer);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660586), faceGroups.Count);
			foreach (FaceGroup item in faceGroups)
			{
				ColorPalette.WriteValue(writer, item.Timestamp, 956, 974);
			}
		}

		public override List<Contour> Tessellate(double x1, double y1, double x2, double y2)
		{
			List<Contour> result = null;
			List<Contour> list = new List<Contour>();
			bool ascending = true;
			// Walks layers in order, each layer's outlines first if shown, then its fill. The fill
			// direction flips after each layer that has fill: layer 0 ascending, the next
			// descending, and so on.
			for (int i = 0; i < outlineLayers.Count; i++)
			{
				if (showOutlines)
				{
					if (showFill)
					{
						// With the fill shown, outlines are kept in their stored order; without it
						// they are ordered by SortByNearestStart.
						list.AddRange(outlineLayers[i]);
					}
					else
					{
						list.AddRange(this.SortByNearestStart(outlineLayers[i]));
					}
				}
				if (showFill && i < fillLayers.Count)
				{
					// Fill lines at 0 degrees are grouped into rows by Y, and lines at 90 degrees
					// into rows by X.
					result = ((!rotateFill) ? this.OrderRowsByY(fillLayers[i], ascending) : this.OrderRowsByX(fillLayers[i], ascending));
					ascending = !ascending;
					list.AddRange(result);
				}
			}
			return list;
		}

		/// <summary>
		/// Each line is first turned to run toward increasing X, then lines are sorted by the Y
		/// comparer and grouped into rows of equal start Y within Epsilon. Every second row is
		/// reversed in both order and direction, giving a zigzag: rows at y 0, 1, 2 run left-right,
		/// right-left, left-right. The list is copied, but the contours themselves are reversed in
		/// place.
		/// </summary>
		private List<Contour> OrderRowsByY(List<Contour> contours, bool ascending)
		{
			List<Contour> list = new List<Contour>(contours);
			foreach (Contour current in list)
			{
				Point3D first = current[0].GetFirst();
				double x = CurvePath.ExtractX(ref first, 698, 735);
				Point3D last = current[current.Count - 1].GetLast();
				if (x > CurvePath.ExtractX(ref last, 545, 580))
				{
					current.ReverseDirection(true);
				}
			}
			list.Sort(new ContourYComparer());
			if (!ascending)
			{
				list.Reverse();
			}
			List<Contour> orderedLines = new List<Contour>();
			bool reverseRow = false;
			while (list.Count > 0)
			{
				List<Contour> row = new List<Contour>();
				Contour item = list[0];
				row.Add(item);
				list.RemoveAt(0);
				for (int candidateIndex = 0; candidateIndex < list.Count; candidateIndex++)
				{
					Point3D candidate = list[candidateIndex][0].GetFirst();
					double y = ImageLibrary.GetY(ref candidate, 828, 875);
					Point3D start = item[0].GetFirst();
					if (Math.Abs(y - ImageLibrary.GetY(ref start, 398, 473)) < Tolerances.Epsilon)
					{
						row.Add(list[candidateIndex]);
						list.RemoveAt(candidateIndex--);
					}
					else
					{
						break;
					}
				}
				row.Sort(new ContourXComparer());
				if (reverseRow)
				{
					row.Reverse();
					foreach (Contour current2 in row)
					{
						current2.ReverseDirection(true);
					}
				}
				reverseRow = !reverseRow;
				orderedLines.AddRange(row);
			}
			return orderedLines;
		}

		private List<Contour> OrderRowsByX(List<Contour> contours, bool ascending)
		{
			List<Contour> list = new List<Contour>(contours);
			foreach (Contour current in list)
			{
				Point3D first = current[0].GetFirst();
				double y = ImageLibrary.GetY(ref first, 562, 613);
				Point3D last = current[current.Count - 1].GetLast();
				if (y > ImageLibrary.GetY(ref last, 331, 284))
				{
					current.ReverseDirection(true);
				}
			}
			list.Sort(new ContourXComparer());
			if (!ascending)
			{
				list.Reverse();
			}
			List<Contour> orderedLines = new List<Contour>();
			bool reverseRow = false;
			while (list.Count > 0)
			{
				List<Contour> row = new List<Contour>();
				Contour item = list[0];
				row.Add(item);
				list.RemoveAt(0);
				for (int candidateIndex = 0; candidateIndex < list.Count; candidateIndex++)
				{
					Point3D candidate = list[candidateIndex][0].GetFirst();
					double x = CurvePath.ExtractX(ref candidate, 34, 71);
					Point3D start = item[0].GetFirst();
					if (Math.Abs(x - CurvePath.ExtractX(ref start, 87, 50)) < Tolerances.Epsilon)
					{
						row.Add(list[candidateIndex]);
						list.RemoveAt(candidateIndex--);
					}
					else
					{
						break;
					}
				}
				row.Sort(new ContourYComparer());
				if (reverseRow)
				{
					row.Reverse();
					foreach (Contour current2 in row)
					{
						current2.ReverseDirection(true);
					}
				}
				reverseRow = !reverseRow;
				orderedLines.AddRange(row);
			}
			return orderedLines;
		}

		[SecuritySafeCritical]
		static SliceOperation()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Shows text in a Windows Forms message box and returns the button the user chose.
		/// </summary>
		internal static System.Windows.Forms.DialogResult ShowMessage(string text, int key1, int key2)
		{
			return System.Windows.Forms.MessageBox.Show(text);
		}
	}
}
