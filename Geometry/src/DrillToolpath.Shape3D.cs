/*
 * Turns selected drawing items into a drill toolpath: a set of hole positions and one 3D marker
 * piece per hole. The selected items are kept in elements and grouped into chains. GeneratePoints
 * sorts the chains into closed and open ones, spaces holes along each contour, and orders the
 * holes row by row. Handlers on each item's layer keep the chains and elements in step when source
 * items are removed or changed. ReloadModel drives a rebuild, and the property methods and
 * ReadFrom call UpdateLayout after a setting changes. The settings, the element ids and the points
 * are stored as keyed binary fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class DrillToolpath : Shape3D
	{
		/// <summary>
		/// Set from a settings flag whenever a layer handler finds one of this toolpath's items.
		/// OnItemReplaced does nothing while it is true. It is reset to false when the last element
		/// goes.
		/// </summary>
		private bool followChanges;
		/// <summary>
		/// RebuildChains regroups chains and resubscribes handlers only while this is true.
		/// </summary>
		private bool autoRebuild;

		private TORVITRO.Cam.DrillOperation drillOperation;

		private double startDepth;

		private double endDepth;

		private double slicePosition;

		/// <summary>
		/// One marker piece per generated hole, created in AddDrillPoints. These are owned here and
		/// disposed in ClearPieces.
		/// </summary>
		private List<ShapePiece> pieces;

		/// <summary>
		/// -1 means not yet chosen. ReloadModel replaces it with a default on the first non-loading
		/// rebuild.
		/// </summary>
		private double spacing;

		/// <summary>
		/// The selected source items, with no duplicates (see AddFeature). Their ZOrder values are
		/// what WriteTo stores.
		/// </summary>
		private List<DrawingItem> elements;

		/// <summary>
		/// Connected runs of elements built by DrawingItem.GroupChains. The layer handlers edit
		/// these lists in place.
		/// </summary>
		private List<List<DrawingItem>> chains;

		/// <summary>
		/// Layers whose events are currently hooked, listed once each so that handlers are never
		/// attached twice.
		/// </summary>
		private List<ShapeGroup2> groups;

		/// <summary>
		/// Hole positions in machining order after SortPoints. ReadFrom can also fill them straight
		/// from a file.
		/// </summary>
		private List<Point3D> drillPoints;

		private bool enabled;

		private bool routeLoops;

		private bool keepLanes;

		private bool hasClosedChains;

		private bool evenSpacing;

		private bool optimizePath;

		/// <summary>
		/// Largest Y difference for two holes to share a row in SortPoints. 0 means
		/// Tolerances.Epsilon is used instead.
		/// </summary>
		private double rowTolerance;

		public TORVITRO.Cam.DrillOperation IsInitialized()
		{
			return drillOperation;
		}

		public double GetModel()
		{
			return startDepth;
		}

		public override bool IsEnabled()
		{
			return enabled;
		}

		public override void SetEnabled(bool value)
		{
			enabled = value;
		}

		public override List<DrawingItem> GetSegments()
		{
			return elements;
		}

		/// <summary>
		/// All path options start enabled. Spacing starts at the -1 marker so that ReloadModel can
		/// pick a cutter-based value.
		/// </summary>
		public DrillToolpath(VertexBufferManager owner)
			: base(owner)
		{
			model = OperationKind.Drill;
			drillOperation = TORVITRO.Cam.DrillOperation.Drilling;
			startDepth = 0.0;
			slicePosition = 0.0;
			pieces = new List<ShapePiece>();
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998889)), StringDecoder.DecodeString4(1467998816), Document2.NextInstanceId().ToString(), 1017, 898);
			elements = new List<DrawingItem>();
			chains = new List<List<DrawingItem>>();
			groups = new List<ShapeGroup2>();
			drillPoints = new List<Point3D>();
			evenSpacing = true;
			spacing = -1.0;
			keepLanes = true;
			routeLoops = true;
			optimizePath = true;
			rowTolerance = 0.0;
		}

		/// <summary>
		/// Layer handlers are detached before the pieces are disposed, so no event can reach a
		/// half-torn-down toolpath.
		/// </summary>
		public override void Dispose()
		{
			UnsubscribeGroups();
			ClearPieces();
			base.Dispose();
		}

		private void ClearPieces()
		{
			foreach (ShapePiece item in pieces)
			{
				item.Dispose();
			}
			pieces.Clear();
		}

		public override VertexBufferManager GetScene()
		{
			return base.GetScene();
		}

		/// <summary>
		/// Each marker piece is moved to the new scene along with the toolpath itself.
		/// </summary>
		public override void SetScene(VertexBufferManager value)
		{
			base.SetScene(value);
			foreach (ShapePiece item in pieces)
			{
				item.Owner(value);
			}
		}

		/// <summary>
		/// Returns a fresh toolpath on the same scene. None of this instance's elements, points or
		/// settings are copied.
		/// </summary>
		protected override Shape3D Clone()
		{
			return new DrillToolpath(scene);
		}

		/// <summary>
		/// Adds each item once, marks the toolpath selected and regroups. Colors are applied only
		/// if at least one chain resulted.
		/// </summary>
		public override void SetChildren(List<DrawingItem> items)
		{
			foreach (DrawingItem item in items)
			{
				AddFeature(item);
			}
			isSelected = true;
			RebuildChains();
			if (chains.Count > 0)
			{
				StopAnimation();
			}
		}

		/// <summary>
		/// Detaches the layer handlers and forgets the source items. The existing pieces and points
		/// are left as they are.
		/// </summary>
		public override void ResetState()
		{
			UnsubscribeGroups();
			elements.Clear();
		}

		public void AddFeature(DrawingItem item)
		{
			if (!elements.Contains(item))
			{
				elements.Add(item);
			}
		}

		private void SubscribeGroups()
		{
			foreach (List<DrawingItem> item in chains)
			{
				foreach (DrawingItem item2 in item)
				{
					SubscribeGroup(item2);
				}
			}
		}

		private void UnsubscribeGroups()
		{
			foreach (ShapeGroup2 item in groups)
			{
				item.RemoveItemRemovingHandler(OnItemRemoving);
				item.RemoveItemReplacedHandler(OnItemReplaced);
				item.RemoveItemSortedHandler(OnItemsSorted);
			}
			groups.Clear();
		}

		/// <summary>
		/// Items with no layer are skipped. A layer is hooked the first time any of its items is
		/// seen.
		/// </summary>
		private void SubscribeGroup(DrawingItem item)
		{
			if (item == null)
			{
				return;
			}
			if (item.Layer == null)
			{
				return;
			}
			if (!groups.Contains(item.Layer))
			{
				ShapeGroup2 group = item.Layer;
				groups.Add(group);
				group.AddItemRemovingHandler(OnItemRemoving);
				group.AddItemReplacedHandler(OnItemReplaced);
				group.AddItemSortedHandler(OnItemsSorted);
			}
		}

		/// <summary>
		/// For each chain, the first item with the same ZOrder as the removed element is taken out,
		/// and only the inner loop stops. If the removed element was also a selected element, the
		/// chain's new head is put in its place, so a chain that still has items stays represented
		/// in elements.
		/// </summary>
		private void OnItemRemoving(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> item in chains)
			{
				for (int i = 0; i < item.Count; i++)
				{
					DrawingItem drawingItem = item[i];
					if (drawingItem.ZOrder != e.GetElement().ZOrder)
					{
						continue;
					}
					item.Remove(drawingItem);
					if (elements.Contains(e.GetElement()))
					{
						elements.Remove(e.GetElement());
						if (item.Count > 0 && !elements.Contains(item[0]))
						{
							elements.Add(item[0]);
						}
					}
					followChanges = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467998888), true);
					if (canvas != null)
					{
						canvas.NotifyItemChanged(this);
					}
					break;
				}
			}
			// Once no selected elements remain, the toolpath removes itself from the canvas.
			if (elements.Count == 0)
			{
				followChanges = false;
				base.GetCanvas().RemoveItem(this);
			}
		}

		/// <summary>
		/// Only marks the toolpath changed and notifies the canvas. Chains and elements are left
		/// untouched.
		/// </summary>
		private void OnItemReplaced(object sender, ArcEventArgs e)
		{
			if (followChanges)
			{
				return;
			}
			foreach (List<DrawingItem> item in chains)
			{
				for (int i = 0; i < item.Count; i++)
				{
					DrawingItem drawingItem = item[i];
					if (drawingItem.ZOrder == e.GetElement().ZOrder)
					{
						followChanges = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540082064), true);
						if (canvas != null)
						{
							canvas.NotifyItemChanged(this);
						}
						break;
					}
				}
			}
			if (elements.Count == 0)
			{
				followChanges = false;
				base.GetCanvas().RemoveItem(this);
			}
		}

		/// <summary>
		/// Every element in the event is matched by ZOrder against every chain and handled the same
		/// way as a removal, including the head substitution and self-removal when elements becomes
		/// empty.
		/// </summary>
		private void OnItemsSorted(object sender, ArcEventArgs e)
		{
			foreach (List<DrawingItem> item in chains)
			{
				for (int i = 0; i < e.GetElements().Count; i++)
				{
					DrawingItem drawingItem = e.GetElements()[i];
					for (int itemIndex = 0; itemIndex < item.Count; itemIndex++)
					{
						DrawingItem drawingItem2 = item[itemIndex];
						if (drawingItem2.ZOrder != drawingItem.ZOrder)
						{
							continue;
						}
						item.Remove(drawingItem2);
						if (elements.Contains(drawingItem))
						{
							elements.Remove(drawingItem);
							if (item.Count > 0 && !elements.Contains(item[0]))
							{
								elements.Add(item[0]);
							}
						}
						followChanges = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432746), true);
						if (canvas != null)
						{
							canvas.NotifyItemChanged(this);
						}
						break;
					}
				}
			}
			if (elements.Count == 0)
			{
				followChanges = false;
				base.GetCanvas().RemoveItem(this);
			}
		}

		/// <summary>
		/// isBusy is held true while each piece checks its bounds, and only when the toolpath is
		/// visible.
		/// </summary>
		public override void PositionLayers()
		{
			if (isVisible)
			{
				isBusy = true;
				foreach (ShapePiece item in pieces)
				{
					item.CheckBounds();
				}
				isBusy = false;
			}
		}

		/// <summary>
		/// Maps the operation onto every piece's cycle kind. Target has no case, so pieces keep
		/// their previous kind. The canvas is notified only when the stored operation actually
		/// changes.
		/// </summary>
		private void SetDrillOperation(TORVITRO.Cam.DrillOperation operation)
		{
			foreach (ShapePiece item in pieces)
			{
				switch (operation)
				{
				case TORVITRO.Cam.DrillOperation.Drilling:
					item.SetOrientation(CycleKind.Drill);
					break;
				case TORVITRO.Cam.DrillOperation.Tapping:
					item.SetOrientation(CycleKind.Tap);
					break;
				case TORVITRO.Cam.DrillOperation.Boring:
					item.SetOrientation(CycleKind.Bore);
					break;
				case TORVITRO.Cam.DrillOperation.Manual:
					item.SetOrientation(CycleKind.Manual);
					break;
				case TORVITRO.Cam.DrillOperation.PeckDrilling:
					item.SetOrientation(CycleKind.PeckDrill);
					break;
				}
			}
			if (drillOperation != operation)
			{
				drillOperation = operation;
				if (canvas != null)
				{
					canvas.NotifyItemChanged(this);
				}
			}
		}

		/// <summary>
		/// Order matters: the chains must be regrouped before points are generated. The spacing
		/// default is decided before GeneratePoints uses it.
		/// </summary>
		protected override void ReloadModel()
		{
			Logger2.Log(new object[] { SplineShape.SelectString(StringDecoder.DecodeString(540082030), name, StringDecoder.DecodeString6(224054087), 467, 424) });
			if (!isLoading)
			{
				canvas.GetDocument().NotifyNamedChange(name);
			}
			RebuildChains();
			// The -1 marker is replaced only outside loading. The value is 10, or with a valid
			// current cutter it is 5 times the cutter tolerance, with rowTolerance set to 1.5
			// times that tolerance. For example, a tolerance of 0.5 gives spacing 2.5 and
			// rowTolerance 0.75.
			if (!isLoading && spacing == -1.0)
			{
				spacing = 10.0;
				if (canvas != null && ItemCollection2.Instance.HasItems() && canvas.GetToolIndex() >= 0 && canvas.GetToolIndex() < ItemCollection2.Instance.Count)
				{
					MillCutter cutter = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
					spacing = cutter.GetTolerance() * 5.0;
					rowTolerance = cutter.GetTolerance() * 1.5;
				}
			}
			GeneratePoints();
			StopAnimation();
			if (!isLoading)
			{
				canvas.GetDocument().NotifyChange();
			}
			Logger2.Log(new object[] { StringDecoder.DecodeString4(1467998887) });
		}

		/// <summary>
		/// Selected toolpaths show Shape3D.defaultColor; the others show their own color.
		/// </summary>
		protected override void StopAnimation()
		{
			foreach (ShapePiece item in pieces)
			{
				item.Color(isSelected ? Shape3D.defaultColor : color);
			}
		}

		protected override void StartAnimation()
		{
			foreach (ShapePiece item in pieces)
			{
				item.Color(displayColor);
			}
			base.StartAnimation();
		}

		/// <summary>
		/// Rebuilds everything from the chains: existing pieces and points are dropped first, so an
		/// empty chain list leaves the toolpath with no holes.
		/// </summary>
		private void GeneratePoints()
		{
			ClearPieces();
			drillPoints.Clear();
			if (chains.Count <= 0)
			{
				return;
			}
			List<List<DrawingItem>> list = new List<List<DrawingItem>>();
			List<List<DrawingItem>> openChains = new List<List<DrawingItem>>();
			// A chain counts as closed if its head is a rectangle, a closed polyline, a closed
			// spline or a full-circle arc. A chain of several items also counts as closed when the
			// first point of its first stroke matches the last point of its last stroke. Any other
			// single-item chain is treated as open.
			foreach (List<DrawingItem> item in chains)
			{
				if (item.Count <= 0)
				{
					continue;
				}
				if (item[0].Transform == ElementKind.Rectangle)
				{
					list.Add(item);
				}
				else if (item[0].Transform == ElementKind.Polyline && ((PolylineItem)item[0]).GetIsClosed())
				{
					list.Add(item);
				}
				else if (item[0].Transform == ElementKind.Spline && ((SplineShape)item[0]).IsClosed)
				{
					list.Add(item);
				}
				else if (item[0].Transform == ElementKind.Arc && ((ArcShape4)item[0]).IsFullCircle())
				{
					list.Add(item);
				}
				else if (item.Count == 1)
				{
					openChains.Add(item);
				}
				else
				{
					List<PointList> firstStrokes = item[0].GetStrokes();
					List<PointList> lastStrokes = item[item.Count - 1].GetStrokes();
					PointList pointList = firstStrokes[0];
					PointList pointList2 = lastStrokes[lastStrokes.Count - 1];
					if (PathBuilder2.PointsEqual(pointList[0], pointList2[pointList2.Count - 1], 240, 140))
					{
						list.Add(item);
					}
					else
					{
						openChains.Add(item);
					}
				}
			}
			hasClosedChains = list.Count > 0;
			if (hasClosedChains)
			{
				// With optimizePath set, the closed contours go through RouteGenerator and holes
				// are laid along the routes it queues. When routeLoops is set, the first
				// BuildRoutes argument is 0 instead of spacing.
				if (optimizePath)
				{
					RouteGenerator routeGenerator = new RouteGenerator();
					routeGenerator.SetAllowShift(true);
					routeGenerator.Kept().AddRange(ToContours(list));
					routeGenerator.SetKeepLanes(keepLanes);
					routeGenerator.SetUseSmoothing(false);
					routeGenerator.SetCompactLayout(true);
					routeGenerator.SetRouteLoops(routeLoops);
					routeGenerator.SetEnableCorners(false);
					routeGenerator.BuildRoutes(routeLoops ? 0.0 : spacing, spacing);
					foreach (Contour item3 in routeGenerator.Queued())
					{
						AddDrillPoints(item3);
					}
				}
				else
				{
					foreach (Contour item4 in ToContours(list))
					{
						AddDrillPoints(item4);
					}
				}
			}
			// Open chains are never routed. Each one is turned into contours directly and drilled
			// after the closed ones.
			foreach (List<DrawingItem> item5 in openChains)
			{
				List<Contour> openContours = BuildContours(item5);
				foreach (Contour item6 in openContours)
				{
					AddDrillPoints(item6);
				}
			}
			// Sorting reorders drillPoints only; the pieces keep the order in which they were
			// created.
			SortPoints();
			SetDrillOperation(drillOperation);
			foreach (ShapePiece item7 in pieces)
			{
				item7.Color(isSelected ? Shape3D.defaultColor : color);
			}
		}

		/// <summary>
		/// When grouping is enabled, handlers are detached first and reattached afterwards, so
		/// subscriptions always follow the current chains.
		/// </summary>
		private void RebuildChains()
		{
			if (autoRebuild)
			{
				UnsubscribeGroups();
				chains.Clear();
				if (elements.Count > 0)
				{
					chains = DrawingItem.GroupChains(elements, enabled);
				}
				SubscribeGroups();
			}
		}

		/// <summary>
		/// No holes are added unless the canvas has a valid current tool index.
		/// </summary>
		private void AddDrillPoints(Contour contour)
		{
			if (canvas == null || !ItemCollection2.Instance.HasItems() || canvas.GetToolIndex() < 0 || canvas.GetToolIndex() >= ItemCollection2.Instance.Count)
			{
				return;
			}
			_ = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
			Contour contour2 = contour;
			double holeSpacing = spacing;
			// Even spacing shrinks the step so that a whole number of steps fits the contour. For
			// example, length 47 with spacing 10 gives a ratio of 4.7, 4 steps, and a step of
			// 11.75. Length 40 gives exactly 4.0, so the step stays 10.
			if (evenSpacing)
			{
				double spacingRatio = contour2.TotalLength() / holeSpacing;
				if (spacingRatio - (int)spacingRatio > 0.0)
				{
					double stepCount = (int)spacingRatio;
					holeSpacing = contour2.TotalLength() / stepCount;
				}
			}
			// Every point Flatten returns becomes both a drill point and a marker piece whose
			// cycle kind matches the current operation.
			List<Point3D> list = contour2.Flatten(holeSpacing);
			drillPoints.AddRange(list);
			foreach (Point3D item in list)
			{
				ShapePiece shapePiece = new ShapePiece(item, color, scene);
				switch (drillOperation)
				{
				case TORVITRO.Cam.DrillOperation.Drilling:
					shapePiece.SetOrientation(CycleKind.Drill);
					break;
				case TORVITRO.Cam.DrillOperation.Tapping:
					shapePiece.SetOrientation(CycleKind.Tap);
					break;
				case TORVITRO.Cam.DrillOperation.Boring:
					shapePiece.SetOrientation(CycleKind.Bore);
					break;
				case TORVITRO.Cam.DrillOperation.Manual:
					shapePiece.SetOrientation(CycleKind.Manual);
					break;
				case TORVITRO.Cam.DrillOperation.PeckDrilling:
					shapePiece.SetOrientation(CycleKind.PeckDrill);
					break;
				}
				pieces.Add(shapePiece);
				shapePiece.Activate();
			}
		}

		/// <summary>
		/// Splits the points, in their current order, into rows. A point joins the current row
		/// while its Y is within yTolerance of the Y of that row's first point. For example, with a
		/// tolerance of 0.75, Y values of 0, 0.2, 5 and 5.1 give two rows. Only neighbouring points
		/// are grouped, so a later point with a matching Y still starts a new row.
		/// </summary>
		private void SortPoints()
		{
			if (drillPoints.Count == 0)
			{
				return;
			}
			List<Point3D> list = new List<Point3D>();
			List<List<Point3D>> rows = new List<List<Point3D>>();
			Point3D first = drillPoints[0];
			double lastY = ImageLibrary.GetY(ref first, 565, 610);
			rows.Add(list);
			double yTolerance = (rowTolerance > 0.0) ? rowTolerance : Tolerances.Epsilon;
			foreach (Point3D item in drillPoints)
			{
				Point3D point = item;
				if (DrillToolpath2.Abs(ImageLibrary.GetY(ref point, 18, 69) - lastY, 909, 912) < yTolerance)
				{
					list.Add(point);
					continue;
				}
				list = new List<Point3D>();
				rows.Add(list);
				list.Add(point);
				lastY = ImageLibrary.GetY(ref point, 237, 186);
			}
			// Rows are sorted alternately with NavigationHelper and ReversePointComparer, starting
			// with NavigationHelper, so that consecutive rows run in opposite directions.
			bool reverseRow = false;
			drillPoints.Clear();
			foreach (List<Point3D> item2 in rows)
			{
				if (reverseRow)
				{
					item2.Sort(new ReversePointComparer());
				}
				else
				{
					item2.Sort(new NavigationHelper());
				}
				reverseRow = !reverseRow;
				drillPoints.AddRange(item2);
			}
		}

		/// <summary>
		/// When optimizePath is on, property indices 2 and 3 (keepLanes and routeLoops) are placed
		/// ahead of the base order.
		/// </summary>
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (optimizePath)
			{
				list.AddRange(new int[2]
				{
					2,
					3
				});
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		/// <summary>
		/// Index 0 returns seven translated labels: the current operation first, then a fixed list
		/// of operations. Indices 1 to 5 return the path options, and higher indices go to the base
		/// class.
		/// </summary>
		public override object GetItem(int index)
		{
			switch (index)
			{
			case 0:
				return new string[7]
				{
					Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString6(224054200), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(drillOperation, 341, 304), 644, 722), 289, 313)),
					Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.ResolveString(1017064663), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Manual, 747, 654), 263, 337), 861, 837)),
					Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.ResolveString(1017064663), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Drilling, 701, 728), 739, 693), 28, 4)),
					Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.DecryptString2(687115590), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.PeckDrilling, 847, 810), 865, 823), 279, 271)),
					Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.DecryptString2(687115590), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Tapping, 252, 153), 948, 994), 299, 307)),
					Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998806) + TORVITRO.Cam.DrillOperation.Boring.ToString().ToUpper()),
					Localizer.Creator.Translate(StringDecoder.Decrypt(957506134) + TORVITRO.Cam.DrillOperation.Target.ToString().ToUpper())
				};
			case 1:
				return optimizePath;
			case 2:
				return keepLanes;
			case 3:
				return routeLoops;
			case 4:
				return evenSpacing;
			case 5:
				return spacing;
			default:
				return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.ResolveString(1017064662);
			case 1:
				return StringDecoder.DecodeString6(224054086);
			case 2:
				return StringDecoder.DecodeString2(1906432541);
			case 3:
				return StringDecoder.DecodeString4(1467998886);
			case 4:
				return StringDecoder.DecodeString3(1540053343);
			case 5:
				return StringDecoder.ResolveString(1017064510);
			default:
				return base.GetLabel(index);
			}
		}

		/// <summary>
		/// The six properties here take indices 0 to 5, ahead of the base class's own properties.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 6 + base.GetPropertyCount();
		}

		/// <summary>
		/// Every branch here returns false. Each accepted change triggers UpdateLayout.
		/// </summary>
		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
			case 0:
			{
				// Only the first entry of the array is read. It is compared with each operation's
				// translated label, and any match switches the operation.
				string text = (string)SplashWindow.GetElement((Array)value, 0, 98, 80);
				if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.DecryptString2(687115590), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Drilling, 14, 107), 582, 528), 644, 668)), 519, 629))
				{
					SetDrillOperation(TORVITRO.Cam.DrillOperation.Drilling);
				}
				if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.ResolveString(1017064663), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.PeckDrilling, 762, 671), 683, 765), 16, 8)), 42, 88))
				{
					SetDrillOperation(TORVITRO.Cam.DrillOperation.PeckDrilling);
				}
				if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString5(1434660374), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Manual, 100, 1), 435, 485), 833, 857)), 240, 130))
				{
					SetDrillOperation(TORVITRO.Cam.DrillOperation.Manual);
				}
				if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString6(224054200), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Tapping, 975, 938), 247, 161), 57, 33)), 896, 1010))
				{
					SetDrillOperation(TORVITRO.Cam.DrillOperation.Tapping);
				}
				if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(SyntaxColorizer.ConcatStrings(StringDecoder.Decrypt(957506134), TextFormatter.ToUpperCase(ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Boring, 196, 161), 776, 862), 313, 289)), 425, 475))
				{
					SetDrillOperation(TORVITRO.Cam.DrillOperation.Boring);
				}
				if (text == Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998806) + ImageAsset.ObjectToString(TORVITRO.Cam.DrillOperation.Target, 479, 442).ToUpper()))
				{
					SetDrillOperation(TORVITRO.Cam.DrillOperation.Target);
				}
				UpdateLayout();
				return false;
			}
			case 1:
				optimizePath = (bool)value;
				UpdateLayout();
				return false;
			case 2:
				keepLanes = (bool)value;
				UpdateLayout();
				return false;
			case 3:
				routeLoops = (bool)value;
				UpdateLayout();
				return false;
			case 4:
				evenSpacing = (bool)value;
				UpdateLayout();
				return false;
			case 5:
			{
				// Zero, negative or unconvertible values are ignored, so spacing stays positive
				// once set.
				double newSpacing = ValueConverter2.ToDouble(value, 0.0);
				if (newSpacing > 0.0)
				{
					spacing = newSpacing;
					UpdateLayout();
				}
				return false;
			}
			default:
				return base.SetPropertyValue(index, value);
			}
		}

		/// <summary>
		/// Reads the single field named by key; unknown keys read nothing. The check that follows
		/// runs after every key, so it may relayout several times during one load.
		/// </summary>
		protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
		{
			if (key == StringDecoder.Decrypt(957506204))
			{
				drillOperation = (TORVITRO.Cam.DrillOperation)Polyline3D.ReadInteger(reader, 18, 6);
			}
			else if (key == StringDecoder.DecryptString2(687115633))
			{
				startDepth = BinaryHelpers.ReadBinaryDouble(reader, 95, 35);
			}
			else if (key == StringDecoder.DecryptString(1890623538))
			{
				endDepth = BinaryHelpers.ReadBinaryDouble(reader, 913, 1005);
			}
			else if (key == StringDecoder.DecodeString5(1434660573))
			{
				slicePosition = BinaryHelpers.ReadBinaryDouble(reader, 891, 775);
			}
			else if (key == StringDecoder.DecodeString(540082112))
			{
				spacing = BinaryHelpers.ReadBinaryDouble(reader, 202, 182);
			}
			else if (key == StringDecoder.Decrypt(957506207))
			{
				evenSpacing = ElementList.ReadFlag(reader, 281, 305);
			}
			else if (key == StringDecoder.DecryptString2(687115632))
			{
				optimizePath = ElementList.ReadFlag(reader, 92, 116);
			}
			else if (key == StringDecoder.DecryptString(1890623539))
			{
				routeLoops = ElementList.ReadFlag(reader, 907, 931);
			}
			else if (key == StringDecoder.DecodeString5(1434660396))
			{
				keepLanes = ElementList.ReadFlag(reader, 704, 744);
			}
			else if (key == StringDecoder.DecodeString(540082029))
			{
				// The stored values are ZOrder numbers from WriteTo. They are looked up as ids on
				// the document's default layer, and each result goes through AddFeature.
				int idCount = Polyline3D.ReadInteger(reader, 906, 926);
				for (int i = 0; i < idCount; i++)
				{
					int id = Polyline3D.ReadInteger(reader, 68, 80);
					AddFeature(canvas.GetDocument().GetDocument().DefaultLayer().FindItemById(id));
				}
			}
			else if (key == StringDecoder.DecodeString4(1467998885))
			{
				PathMath.ReadPoints(drillPoints, reader);
			}
			// For an operation value of zero, Boring, Manual or Tapping, a toolpath that already
			// has elements takes the canvas layer color and is laid out again.
			if (drillOperation == 0 || drillOperation == TORVITRO.Cam.DrillOperation.Boring || drillOperation == TORVITRO.Cam.DrillOperation.Manual || drillOperation == TORVITRO.Cam.DrillOperation.Tapping)
			{
				if (elements.Count > 0)
				{
					if (canvas != null)
					{
						color = canvas.GetLayerColor();
					}
					UpdateLayout();
				}
			}
		}

		/// <summary>
		/// The same keys are written in a fixed order. The element count comes before the ZOrder of
		/// each element, which ReadFrom reads back as ids.
		/// </summary>
		protected override void WriteTo(BinaryWriter writer)
		{
			BinaryHelper.WriteInt(writer, StringDecoder.DecryptString(1890623721), (int)drillOperation);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998734), startDepth);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082028), endDepth);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432540), slicePosition);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115663), spacing);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054085), evenSpacing);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString5(1434660574), optimizePath);
			BinaryHelper.WriteBool(writer, StringDecoder.ResolveString(1017064481), routeLoops);
			BinaryHelper.WriteBool(writer, StringDecoder.Decrypt(957506152), keepLanes);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString3(1540053434), elements.Count);
			foreach (DrawingItem item in elements)
			{
				PrioritizedPlacement.WriteInt(writer, item.ZOrder, 168, 231);
			}
			RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString(540082027), 141, 129);
			PathMath.WritePoints(drillPoints, writer);
		}

		public override void FlattenFacets()
		{
		}

		/// <summary>
		/// Produces no contours; the hole positions are only available through GetDataArray2.
		/// </summary>
		public override List<Contour> Tessellate(double a, double b, double c, double d)
		{
			return new List<Contour>();
		}

		public List<Point3D> GetDataArray2()
		{
			return drillPoints;
		}

		/// <summary>
		/// Attaches the handler to PreviewKeyDown when key1 XOR key2 equals 76, and to KeyUp when
		/// it equals 75. Any other value attaches nothing.
		/// </summary>
		internal static void HookKeyEvents(UIElement element, KeyEventHandler handler, int key1, int key2)
		{
			switch (key2 ^ key1)
			{
			case 76:
				element.PreviewKeyDown += handler;
				break;
			case 75:
				element.KeyUp += handler;
				break;
			}
		}
	}
}
