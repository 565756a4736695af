/*
 * Keeps a contour machining layer on top of selected drawing items and turns them into toolpath
 * passes. Added items are grouped into chains, each chain becomes a point list drawn as a colored
 * mesh with a direction arrow, and contours built from the chains carry optional lead markers,
 * path traces and tab polygons. Handlers on the items' layers track removal, replacement and
 * sorting, and drop the layer when no items remain. Settings are read and written by property
 * index and saved in a binary stream. Tessellate builds ramped passes at a depth, caching trace or
 * lead passes until FlattenFacets clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;
using SlimDX.Direct3D9;

namespace Geometry
{
	public partial class ContourLayer : Shape3D
	{
		/// <summary>
		/// Set from a settings flag by the change handlers; while true, OnItemReplaced ignores
		/// every replacement event.
		/// </summary>
		private bool isModified;

		/// <summary>
		/// Shared across all instances: maps stored property keys to indices 0–7, built on the
		/// first ReadFrom call.
		/// </summary>
		private static Dictionary<string, int> propertyKeys;

		/// <summary>
		/// Source items chosen for this layer; AddContour keeps them free of duplicates, and an
		/// empty list makes the handlers remove the layer.
		/// </summary>
		private List<DrawingItem> items;

		/// <summary>
		/// Winding applied to point lists and contours; true orients them clockwise.
		/// </summary>
		private bool clockwise;

		/// <summary>
		/// Item chains rebuilt from items by RegroupChains; the change handlers edit them in place.
		/// </summary>
		private List<List<DrawingItem>> chains;

		/// <summary>
		/// One drawable point list per chain; StopAnimation orients each and builds its mesh and
		/// arrow.
		/// </summary>
		private List<PointList> pointLists;

		/// <summary>
		/// Mesh handles owned by the current scene; each is removed from the scene before the list
		/// is cleared.
		/// </summary>
		private List<ResourceHandle> meshes;

		/// <summary>
		/// Direction arrows, one per point list with more than one point.
		/// </summary>
		private List<CachedArcs> arrows;

		/// <summary>
		/// Contours used by leads, traces, tabs and Tessellate; null until built or read.
		/// </summary>
		private List<Contour> contours;

		private bool leadReversed;

		private double toolRadius;

		private List<LeadMarker> leads;

		private double leadLength;

		private bool leadEnabled;

		/// <summary>
		/// Passes built from traces or leads by Tessellate and reused on later calls until
		/// FlattenFacets sets it back to null.
		/// </summary>
		private List<Contour> passCache;

		private double leadRadius;

		/// <summary>
		/// Requested tabs per contour; zero turns tabs off and clears the tab shapes.
		/// </summary>
		private int tabCount;

		private double tabWidth;

		private double tabHeight;

		private List<PolygonShape> tabs;

		private List<PathTrace> traces;

		private List<ShapeGroup2> groups;

		/// <summary>
		/// Returned by IsEnabled and passed to DrawingItem.GroupChains when chains are rebuilt.
		/// </summary>
		private bool chainEnabled = true;

		private MillCutter cutter;

		/// <summary>
		/// Zig-zag toggle flipped by each Tessellate call on the plain-contour path.
		/// </summary>
		private bool alternate;

		public override bool IsEnabled()
		{
			return chainEnabled;
		}

		public override void SetEnabled(bool value)
		{
			chainEnabled = value;
		}

		public override List<DrawingItem> GetSegments()
		{
			return items;
		}

		/// <summary>
		/// Starts with empty collections, leads and tabs off, and the winding taken from a stored
		/// setting that defaults to true. The name is built from a translated text and the next
		/// document instance id, so each new layer gets a distinct number.
		/// </summary>
		public ContourLayer(VertexBufferManager owner)
			: base(owner)
		{
			model = OperationKind.Contour;
			clockwise = SettingsStore2.FieldAccessor.GetBool(StringDecoder.Decrypt(957506224), true);
			items = new List<DrawingItem>();
			chains = new List<List<DrawingItem>>();
			groups = new List<ShapeGroup2>();
			pointLists = new List<PointList>();
			meshes = new List<ResourceHandle>();
			arrows = new List<CachedArcs>();
			leadLength = 0.0;
			leads = new List<LeadMarker>();
			leadEnabled = false;
			tabCount = 0;
			tabWidth = 1.0;
			tabs = new List<PolygonShape>();
			traces = new List<PathTrace>();
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecryptString2(687115684)), StringDecoder.DecryptString2(687115642), Document2.NextInstanceId().ToString(), 514, 633);
		}

		/// <summary>
		/// Handlers are detached before base disposal so the groups stop calling back into this
		/// layer. Meshes are removed from the scene and arrows disposed; pointLists and arrows are
		/// then null, so this object cannot be rebuilt. The closing three calls take leads, tabs
		/// and traces off the canvas.
		/// </summary>
		public override void Dispose()
		{
			DetachLayers();
			base.Dispose();
			foreach (PointList pointList in pointLists)
			{
				pointList.Clear();
			}
			pointLists = null;
			using (List<ResourceHandle>.Enumerator enumerator = meshes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceHandle current = enumerator.Current;
					scene.RemoveMesh(current);
				}
			}
			meshes.Clear();
			using (List<CachedArcs>.Enumerator enumerator2 = arrows.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					enumerator2.Current.Dispose();
				}
			}
			arrows = null;
			IsInitialized();
			GetModel();
			GetName();
		}

		/// <summary>
		/// Takes every lead marker off the canvas view list, disposes it and empties leads.
		/// </summary>
		public void IsInitialized()
		{
			using (List<LeadMarker>.Enumerator enumerator = leads.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ViewElement current = enumerator.Current;
					canvas.GetViewElements().Remove(current);
					current.Dispose();
				}
			}
			leads.Clear();
		}

		/// <summary>
		/// Takes every tab polygon off the canvas view list, disposes it and empties tabs.
		/// </summary>
		public void GetModel()
		{
			using (List<PolygonShape>.Enumerator enumerator = tabs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ViewElement current = enumerator.Current;
					canvas.GetViewElements().Remove(current);
					current.Dispose();
				}
			}
			tabs.Clear();
		}

		/// <summary>
		/// Takes every path trace off the canvas view list, disposes it and empties traces.
		/// </summary>
		public void GetName()
		{
			using (List<PathTrace>.Enumerator enumerator = traces.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ViewElement current = enumerator.Current;
					canvas.GetViewElements().Remove(current);
					current.Dispose();
				}
			}
			traces.Clear();
		}

		public override VertexBufferManager GetScene()
		{
			return base.GetScene();
		}

		/// <summary>
		/// Decorations are handed to the new scene. Meshes are removed while the scene field still
		/// points to the old scene, which is the one that created them; base.SetScene switches
		/// scenes only after that, and the meshes are rebuilt later.
		/// </summary>
		public override void SetScene(VertexBufferManager newScene)
		{
			if (traces != null)
			{
				using (List<PathTrace>.Enumerator enumerator = traces.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.Owner(newScene);
					}
				}
			}
			if (tabs != null)
			{
				using (List<PolygonShape>.Enumerator enumerator2 = tabs.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						enumerator2.Current.Owner(newScene);
					}
				}
			}
			if (leads != null)
			{
				using (List<LeadMarker>.Enumerator enumerator3 = leads.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						enumerator3.Current.Owner(newScene);
					}
				}
			}
			using (List<ResourceHandle>.Enumerator enumerator4 = meshes.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					ResourceHandle current = enumerator4.Current;
					scene.RemoveMesh(current);
				}
			}
			meshes.Clear();
			base.SetScene(newScene);
		}

		/// <summary>
		/// Returns an empty layer on the same scene; items and settings are not copied.
		/// </summary>
		protected override Shape3D Clone()
		{
			return new ContourLayer(scene);
		}

		/// <summary>
		/// Children are added without duplicates and chains rebuilt. isSelected is set first, so
		/// the new meshes and arrows take Shape3D.defaultColor instead of the layer color.
		/// </summary>
		public override void SetChildren(List<DrawingItem> children)
		{
			using (List<DrawingItem>.Enumerator enumerator = children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem child = enumerator.Current;
					AddContour(child);
				}
			}
			isSelected = true;
			RegroupChains();
			if (chains.Count > 0)
			{
				pointLists = AddContours(chains);
				StopAnimation();
			}
		}

		/// <summary>
		/// Detaches the layer handlers and forgets all items; chains and drawings remain until the
		/// next rebuild.
		/// </summary>
		public override void ResetState()
		{
			DetachLayers();
			items.Clear();
		}

		public void AddContour(DrawingItem item)
		{
			if (!items.Contains(item))
			{
				items.Add(item);
			}
		}

		/// <summary>
		/// Subscribes to the layer of each chained item; AttachLayer skips layers already in
		/// groups, so every layer is hooked once.
		/// </summary>
		private void AttachLayers()
		{
			using (List<List<DrawingItem>>.Enumerator enumerator = chains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					using (List<DrawingItem>.Enumerator enumerator2 = enumerator.Current.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							DrawingItem item = enumerator2.Current;
							AttachLayer(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes all three handlers from every tracked group and forgets the groups; it must
		/// run before chains are rebuilt to avoid double subscriptions.
		/// </summary>
		private void DetachLayers()
		{
			using (List<ShapeGroup2>.Enumerator enumerator = groups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ShapeGroup2 current = enumerator.Current;
					current.RemoveItemRemovingHandler(new ChangeHandler(OnItemRemoving));
					current.RemoveItemReplacedHandler(new ChangeHandler(OnItemReplaced));
					current.RemoveItemSortedHandler(new ChangeHandler(OnItemsSorted));
				}
			}
			groups.Clear();
		}

		/// <summary>
		/// Items with no layer are skipped. Each new layer is recorded in groups so DetachLayers
		/// can unsubscribe it later.
		/// </summary>
		private void AttachLayer(DrawingItem item)
		{
			if (item != null && item.Layer != null && !groups.Contains(item.Layer))
			{
				ShapeGroup2 group = item.Layer;
				groups.Add(group);
				group.AddItemRemovingHandler(new ChangeHandler(OnItemRemoving));
				group.AddItemReplacedHandler(new ChangeHandler(OnItemReplaced));
				group.AddItemSortedHandler(new ChangeHandler(OnItemsSorted));
			}
		}

		/// <summary>
		/// Removes the element from the first chain that holds it, then stops. When the element was
		/// also in items, the chain's first remaining item is added to items in its place, so that
		/// chain keeps a member in items. For example, chain [A,B,C] with items [A]: removing A
		/// leaves items [B].
		/// </summary>
		private void OnItemRemoving(object sender, ArcEventArgs e)
		{
			using (List<List<DrawingItem>>.Enumerator enumerator = chains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<DrawingItem> current = enumerator.Current;
					if (!current.Contains(e.GetElement()))
					{
						continue;
					}
					current.Remove(e.GetElement());
					if (items.Contains(e.GetElement()))
					{
						items.Remove(e.GetElement());
						if (current.Count > 0 && !items.Contains(current[0]))
						{
							items.Add(current[0]);
						}
					}
					isModified = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString5(1434660592), true);
					if (canvas != null)
					{
						canvas.MarkLayerChanged(this);
					}
					break;
				}
			}
			// Checked after the loop even when no chain matched, so a layer with no items left
			// removes itself from the canvas.
			if (items.Count == 0 && canvas != null)
			{
				isModified = false;
				base.GetCanvas().RemoveLayer(this);
			}
		}

		/// <summary>
		/// Finds chained items with the same ZOrder as the replaced element and flags the layer as
		/// changed. The break leaves only the current chain's loop, so later chains are still
		/// checked.
		/// </summary>
		private void OnItemReplaced(object sender, ArcEventArgs e)
		{
			DrawingItem item;
			if (isModified)
			{
				return;
			}
			using (List<List<DrawingItem>>.Enumerator enumerator = chains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					using (List<DrawingItem>.Enumerator enumerator2 = enumerator.Current.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							item = enumerator2.Current;
							if (item.ZOrder != e.GetElement().ZOrder)
							{
								continue;
							}
							isModified = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540082064), true);
							if (canvas != null)
							{
								canvas.MarkLayerChanged(this);
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// For each chain and each element in the event, a matching chained item found by
		/// FindMatchingItem is taken out of the chain, and the event element itself is taken out of
		/// items.
		/// </summary>
		private void OnItemsSorted(object sender, ArcEventArgs e)
		{
			List<DrawingItem> list;
			DrawingItem item;
			foreach (List<DrawingItem> chain in chains)
			{
				list = chain;
				using (List<DrawingItem>.Enumerator enumerator2 = e.GetElements().GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						item = enumerator2.Current;
						DrawingItem match = FindMatchingItem(item, list);
						if (match == null)
						{
							continue;
						}
						list.Remove(match);
						if (items.Contains(item))
						{
							items.Remove(item);
						}
						isModified = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString3(1540053426), true);
						if (canvas != null)
						{
							canvas.MarkLayerChanged(this);
						}
					}
				}
			}
			if (items.Count == 0 && canvas != null)
			{
				isModified = false;
				base.GetCanvas().RemoveLayer(this);
			}
		}

		/// <summary>
		/// Tool values are refreshed before the base applies unit settings.
		/// </summary>
		protected override void ApplyUnitSettings()
		{
			UpdateToolState();
			base.ApplyUnitSettings();
		}

		/// <summary>
		/// Acts only when the canvas tool differs from the cached cutter. With zero clearance,
		/// leads are turned off and the lead radius equals the cutter tolerance; otherwise the lead
		/// flag follows GetHasCoolant and the radius follows GetOffset. Tabs are sized from
		/// toolRadius: a tolerance of 3 gives a tab width of 6 and a height of 3.
		/// </summary>
		public override void UpdateToolState()
		{
			if (canvas != null)
			{
				CamOperation operation = ItemCollection2.Instance.FindById(canvas.GetToolId());
				if (cutter != operation)
				{
					cutter = (MillCutter)operation;
					leadLength = cutter.GetClearance();
					toolRadius = cutter.GetTolerance();
					if (cutter.GetClearance() == 0.0)
					{
						leadEnabled = false;
						leadRadius = cutter.GetTolerance();
					}
					else
					{
						leadEnabled = cutter.GetHasCoolant();
						leadRadius = cutter.GetOffset();
					}
					tabWidth = toolRadius * 2.0;
					tabHeight = toolRadius;
				}
			}
			base.UpdateToolState();
		}

		/// <summary>
		/// Skipped while hidden. isBusy is set for the whole pass; each mesh gets the context's
		/// current index count and every decoration checks its bounds.
		/// </summary>
		public override void PositionLayers()
		{
			if (!isVisible)
			{
				return;
			}
			isBusy = true;
			foreach (ResourceHandle mesh in meshes)
			{
				scene.SetIndexRange(mesh, scene.Context.GetIndexCount());
			}
			using (List<LeadMarker>.Enumerator enumerator = leads.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.CheckBounds();
				}
			}
			using (List<PolygonShape>.Enumerator enumerator2 = tabs.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					enumerator2.Current.CheckBounds();
				}
			}
			using (List<PathTrace>.Enumerator enumerator3 = traces.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					enumerator3.Current.CheckBounds();
				}
			}
			isBusy = false;
		}

		/// <summary>
		/// Arrows are checked only while the layer is active.
		/// </summary>
		public override void Apply()
		{
			if (!isVisible)
			{
				return;
			}
			isBusy = true;
			if (isActive)
			{
				using (List<CachedArcs>.Enumerator enumerator = arrows.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.CheckBounds();
					}
				}
			}
			isBusy = false;
		}

		/// <summary>
		/// Rebuilds the layer from its items. A cutter is picked only when the canvas tool index is
		/// inside the collection. When not yet built, contours and point lists come from the fresh
		/// chains, the drawings are rebuilt, and old decorations are cleared before
		/// RebuildDecorations creates new ones.
		/// </summary>
		protected override void ReloadModel()
		{
			object[] startLogArgs = new object[1]
			{
				SplineShape.SelectString(StringDecoder.Decrypt(957506227), name, StringDecoder.DecodeString4(1467998906), 604, 551)
			};
			Logger2.Write(startLogArgs);
			canvas.GetOwner().NotifyNamedChange(name);
			if (canvas != null && ItemCollection2.Instance.HasItems())
			{
				if (canvas.GetToolIndex() >= 0 && canvas.GetToolIndex() < ItemCollection2.Instance.Count)
				{
					cutter = (MillCutter)ItemCollection2.Instance[canvas.GetToolIndex()];
					toolRadius = cutter.GetTolerance();
				}
			}
			RegroupChains();
			if (chains.Count > 0)
			{
				if (!isBuilt)
				{
					contours = ToContours(chains);
					pointLists = AddContours(chains);
				}
				StopAnimation();
				if (!isBuilt)
				{
					IsInitialized();
					GetModel();
					GetName();
					RebuildDecorations();
				}
			}
			object[] doneLogArgs = new object[1]
			{
				StringDecoder.DecodeString3(1540053427)
			};
			Logger2.Write(doneLogArgs);
			canvas.GetOwner().NotifyChange();
		}

		/// <summary>
		/// Chains are rebuilt from items with handlers detached first and attached after, so groups
		/// always match the current chains. With no items, chains stays empty.
		/// </summary>
		private void RegroupChains()
		{
			DetachLayers();
			chains.Clear();
			if (items.Count > 0)
			{
				chains = DrawingItem.GroupChains(items, chainEnabled);
			}
			AttachLayers();
		}

		/// <summary>
		/// Rebuilds drawings, not just colors: old meshes and arrows are dropped, each point list
		/// is oriented by the winding, and a mesh is made only for lists of two or more points.
		/// Selected layers use Shape3D.defaultColor for new meshes and arrows. Contours are
		/// oriented last.
		/// </summary>
		protected override void StopAnimation()
		{
			using (List<ResourceHandle>.Enumerator enumerator = meshes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceHandle current = enumerator.Current;
					scene.RemoveMesh(current);
				}
			}
			meshes.Clear();
			using (List<CachedArcs>.Enumerator enumerator2 = arrows.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					enumerator2.Current.Dispose();
				}
			}
			arrows.Clear();
			using (List<PointList>.Enumerator enumerator3 = pointLists.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					PointList current2 = enumerator3.Current;
					if (clockwise)
					{
						PathMath.OrientClockwise(current2);
					}
					else
					{
						PathMath.OrientCounterClockwise(current2);
					}
					if (current2.Count > 1)
					{
						meshes.Add(scene.CreateColoredMesh(current2, isSelected ? Shape3D.defaultColor : color));
					}
					AddDirectionArrow(current2);
				}
			}
			using (List<LeadMarker>.Enumerator enumerator4 = leads.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					enumerator4.Current.Color(color);
				}
			}
			using (List<PolygonShape>.Enumerator enumerator5 = tabs.GetEnumerator())
			{
				while (enumerator5.MoveNext())
				{
					enumerator5.Current.Color(color);
				}
			}
			using (List<PathTrace>.Enumerator enumerator6 = traces.GetEnumerator())
			{
				while (enumerator6.MoveNext())
				{
					enumerator6.Current.Color(color);
				}
			}
			OrientContours();
		}

		/// <summary>
		/// Paints every mesh, arrow and decoration in displayColor before the base runs.
		/// </summary>
		protected override void StartAnimation()
		{
			using (List<ResourceHandle>.Enumerator enumerator = meshes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceHandle current = enumerator.Current;
					scene.FillColor(current, displayColor);
				}
			}
			using (List<CachedArcs>.Enumerator enumerator2 = arrows.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					enumerator2.Current.Color(displayColor);
				}
			}
			using (List<LeadMarker>.Enumerator enumerator3 = leads.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					enumerator3.Current.Color(displayColor);
				}
			}
			using (List<PolygonShape>.Enumerator enumerator4 = tabs.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					enumerator4.Current.Color(displayColor);
				}
			}
			using (List<PathTrace>.Enumerator enumerator5 = traces.GetEnumerator())
			{
				while (enumerator5.MoveNext())
				{
					enumerator5.Current.Color(displayColor);
				}
			}
			base.StartAnimation();
		}

		/// <summary>
		/// Places the arrow on the middle segment. first is Count/2 − 1 and second is first + 1: 2
		/// points give 0→1, 6 points give 2→3, 7 points give 2→3.
		/// </summary>
		private void AddDirectionArrow(PointList points)
		{
			if (points.Count <= 1)
			{
				return;
			}
			int first = points.Count / 2 - 1;
			int second = first + 1;
			if (first < 0)
			{
				first = 0;
			}
			if (second >= points.Count)
			{
				first--;
			}
			second = first + 1;
			arrows.Add(new CachedArcs(VectorMath.Direction(points[first], points[second]), points[second], isSelected ? Shape3D.defaultColor : color, scene));
		}

		/// <summary>
		/// Contours may be null before they are built or read; then nothing is oriented.
		/// </summary>
		private void OrientContours()
		{
			if (contours != null)
			{
				using (List<Contour>.Enumerator enumerator = contours.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.EnsureOrientation(clockwise);
					}
				}
			}
		}

		/// <summary>
		/// Traces are rebuilt only when leadLength is zero or negative; with any positive lead
		/// length, existing traces are cleared.
		/// </summary>
		private void UpdateTraces()
		{
			if (!(leadLength <= 0.0))
			{
				GetName();
				return;
			}
			traces = UpdateTraces(traces, contours);
		}

		/// <summary>
		/// Leads are rebuilt from contours with all lead settings when leadLength is positive;
		/// otherwise all lead markers are cleared.
		/// </summary>
		private void UpdateLeads()
		{
			if (leadLength > 0.0)
			{
				leads = BuildArcShapes(leads, contours, leadLength, leadRadius, leadReversed, clockwise, leadEnabled);
			}
			else
			{
				IsInitialized();
			}
		}

		/// <summary>
		/// Tabs are spread over the contours when tabCount is positive; otherwise all tab shapes
		/// are cleared.
		/// </summary>
		private void UpdateTabs()
		{
			if (tabCount > 0)
			{
				tabs = DistributePolygons(tabs, contours, tabCount, tabWidth, toolRadius);
			}
			else
			{
				GetModel();
			}
		}

		/// <summary>
		/// Leads come before traces, whose build depends on the same leadLength test.
		/// </summary>
		private void RebuildDecorations()
		{
			UpdateLeads();
			UpdateTraces();
			UpdateTabs();
			((object)canvas.GetOwner() as OperationSet).GetSheets();
		}

		/// <summary>
		/// Indices 2 and 3 are listed only when leads have length, 6 and 7 only when tabs are
		/// requested, and these come before the base's indices. For example, leadLength 1 with
		/// tabCount 0 gives 2, 3 and then the base order.
		/// </summary>
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (leadLength > 0.0)
			{
				list.AddRange(new int[2]
				{
					2,
					3
				});
			}
			if (tabCount > 0)
			{
				list.AddRange(new int[2]
				{
					6,
					7
				});
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		/// <summary>
		/// Indices 0–7 are this layer's own properties; any other index goes to the base unchanged.
		/// </summary>
		public override object GetItem(int index)
		{
			switch (index)
			{
			case 0:
				return clockwise;
			case 1:
				return leadLength;
			case 2:
				return leadEnabled;
			case 3:
				return leadRadius;
			case 4:
				return leadReversed;
			case 5:
				return tabCount;
			case 6:
				return tabWidth;
			case 7:
				return tabHeight;
			default:
				return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString5(1434660593);
			case 1:
				return StringDecoder.DecryptString2(687115687);
			case 2:
				return StringDecoder.DecodeString(540082036);
			case 3:
				return StringDecoder.DecryptString(1890623496);
			case 4:
				return StringDecoder.Decrypt(957506228);
			case 5:
				return StringDecoder.DecodeString5(1434660594);
			case 6:
				return StringDecoder.DecryptString2(687115686);
			case 7:
				return StringDecoder.DecodeString(540082035);
			default:
				return base.GetLabel(index);
			}
		}

		/// <summary>
		/// Adds this layer's eight properties, indices 0–7, to the base count.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 8 + base.GetPropertyCount();
		}

		/// <summary>
		/// Each branch converts the value with the current setting as fallback. Lead length, lead
		/// radius and tab count return false even after a change. A new lead length over a zero
		/// length with a zero-clearance cutter first resets the lead radius to the cutter
		/// tolerance. Tab height changes only for a new positive value and triggers no rebuild.
		/// </summary>
		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
			case 0:
				clockwise = (bool)value;
				StopAnimation();
				RebuildDecorations();
				return true;
			case 1:
			{
				double newLeadLength = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, leadLength), 765, 736);
				if (newLeadLength != leadLength)
				{
					if (leadLength == 0.0 && cutter.GetClearance() == 0.0)
					{
						leadRadius = cutter.GetTolerance();
					}
					leadLength = newLeadLength;
					IsInitialized();
					StopAnimation();
					RebuildDecorations();
				}
				return false;
			}
			case 2:
				leadEnabled = (bool)value;
				IsInitialized();
				UpdateLayout();
				return true;
			case 3:
			{
				double newLeadRadius = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, leadRadius), 962, 991);
				if (newLeadRadius != leadRadius)
				{
					leadRadius = newLeadRadius;
					IsInitialized();
					StopAnimation();
					RebuildDecorations();
				}
				return false;
			}
			case 4:
				leadReversed = (bool)value;
				UpdateLayout();
				return true;
			case 5:
			{
				// Zero tab width or height is restored from toolRadius when the count changes, for
				// example toolRadius 2 gives width 4 and height 2.
				int newTabCount = LineBundle.AbsoluteValueByMask(ValueConverter2.ToInt32(value, tabCount), 854, 772);
				if (newTabCount != tabCount)
				{
					tabCount = newTabCount;
					if (tabWidth == 0.0)
					{
						tabWidth = toolRadius * 2.0;
					}
					if (tabHeight == 0.0)
					{
						tabHeight = toolRadius;
					}
					GetModel();
					UpdateLayout();
				}
				return false;
			}
			case 6:
			{
				double newTabWidth = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, tabWidth), 3, 30);
				if (newTabWidth != tabWidth)
				{
					tabWidth = newTabWidth;
					GetModel();
					StopAnimation();
					RebuildDecorations();
				}
				return true;
			}
			case 7:
			{
				double newTabHeight = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, tabHeight), 648, 661);
				if (newTabHeight != tabHeight && newTabHeight > 0.0)
				{
					tabHeight = newTabHeight;
				}
				return true;
			}
			default:
				return base.SetPropertyValue(index, value);
			}
		}

		/// <summary>
		/// Reads one keyed property. Null keys and unknown keys are ignored.
		/// </summary>
		protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
		{
			if (key == null)
			{
				return;
			}
			Dictionary<string, int> keyIndexes = propertyKeys ?? new Dictionary<string, int>(8)
			{
				{
					StringDecoder.DecryptString2(687115705),
					0
				},
				{
					StringDecoder.DecryptString(1890623497),
					1
				},
				{
					StringDecoder.DecodeString5(1434660364),
					2
				},
				{
					StringDecoder.DecodeString(540082034),
					3
				},
				{
					StringDecoder.Decrypt(957506143),
					4
				},
				{
					StringDecoder.DecryptString2(687115704),
					5
				},
				{
					StringDecoder.DecryptString(1890623494),
					6
				},
				{
					StringDecoder.DecodeString5(1434660595),
					7
				}
			};
			// Stored in the static map so later reads reuse it.
			propertyKeys = keyIndexes;
			if (!propertyKeys.TryGetValue(key, out var value))
			{
				return;
			}
			switch (value)
			{
			case 0:
				clockwise = ElementList.ReadFlag(reader, 791, 831);
				break;
			case 1:
			{
				// The id is resolved in the document's default layer; the found item, or null if
				// none, goes through AddContour.
				int id = Polyline3D.ReadInteger(reader, 46, 58);
				AddContour(canvas.GetOwner().GetDocument().DefaultLayer().FindItemById(id));
				break;
			}
			case 2:
			{
				int idCount = Polyline3D.ReadInteger(reader, 43, 63);
				for (int i = 0; i < idCount; i++)
				{
					AddContour(canvas.GetOwner().GetDocument().DefaultLayer().FindItemById(Polyline3D.ReadInteger(reader, 724, 704)));
				}
				break;
			}
			// A fresh list replaces the point lists, dropping earlier contents.
			case 3:
				pointLists = new List<PointList>();
				PolylineComparer.ReadLists(pointLists, reader);
				break;
			case 4:
				contours = new List<Contour>();
				MeshExtensions.ReadElements(contours, reader);
				break;
			case 5:
			{
				int leadCount = Polyline3D.ReadInteger(reader, 610, 630);
				if (leadCount > 0)
				{
					leadReversed = ElementList.ReadFlag(reader, 151, 191);
					leadLength = BinaryHelpers.ReadBinaryDouble(reader, 233, 149);
					leadEnabled = ElementList.ReadFlag(reader, 747, 707);
					leadRadius = BinaryHelpers.ReadBinaryDouble(reader, 258, 382);
					toolRadius = BinaryHelpers.ReadBinaryDouble(reader, 621, 529);
				}
				for (int j = 0; j < leadCount; j++)
				{
					// Lead j is bound to contours[j], so contours must be read before leads.
					LeadMarker lead = new LeadMarker(scene);
					lead.SetContour(contours[j]);
					lead.Load(reader);
					leads.Add(lead);
					lead.Tag(this);
					canvas.GetViewElements().Add(lead);
				}
				break;
			}
			case 6:
			{
				int savedTabCount = Polyline3D.ReadInteger(reader, 577, 597);
				if (savedTabCount > 0)
				{
					// The stored tab count is read from the stream, separate from the number of
					// tab shapes.
					tabCount = Polyline3D.ReadInteger(reader, 479, 459);
					tabWidth = BinaryHelpers.ReadBinaryDouble(reader, 620, 528);
					tabHeight = BinaryHelpers.ReadBinaryDouble(reader, 583, 571);
				}
				for (int i = 0; i < savedTabCount; i++)
				{
					PolygonShape tab = new PolygonShape(scene);
					tab.ReadFrom(reader);
					// Each tab holds the index of its contour, so contours must already be loaded.
					tab.Handles(contours[tab.Index()]);
					tabs.Add(tab);
					tab.Tag(this);
					canvas.GetViewElements().Add(tab);
					tab.RefreshBuffers();
				}
				break;
			}
			case 7:
			{
				int traceCount = reader.ReadInt32();
				for (int i = 0; i < traceCount; i++)
				{
					PathTrace trace = new PathTrace(scene);
					// Trace i is bound to contours[i], matching the order in which traces are
					// written.
					trace.Tracks(contours[i]);
					trace.Read(reader);
					traces.Add(trace);
					trace.Tag(this);
					canvas.GetViewElements().Add(trace);
				}
				break;
			}
			}
		}

		/// <summary>
		/// Writes the winding, point lists and contours, then leads, tabs and traces, then item
		/// z-orders. Contours come before leads, tabs and traces because reading those binds them
		/// to contours by position.
		/// </summary>
		protected override void WriteTo(BinaryWriter writer)
		{
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054155), clockwise);
			if (pointLists != null)
			{
				PolylineComparer.WriteLists(writer, StringDecoder.DecryptString(1890623717), pointLists);
			}
			if (contours != null)
			{
				MeshExtensions.WriteNamedElements(writer, StringDecoder.DecodeString6(224054106), contours);
			}
			// The lead count is always written. The lead settings and the lead shapes follow only
			// when that count is positive, as the reader takes the settings whenever the count is
			// above zero.
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660588), leads.Count);
			if (leads.Count > 0)
			{
				Diagnostics2.WriteBool(writer, leadReversed, 907, 956);
				SphereMeshBuilder.WriteDouble(writer, leadLength, 12, 13);
				Diagnostics2.WriteBool(writer, leadEnabled, 218, 237);
				SphereMeshBuilder.WriteDouble(writer, leadRadius, 305, 304);
				SphereMeshBuilder.WriteDouble(writer, toolRadius, 498, 499);
				using (List<LeadMarker>.Enumerator enumerator = leads.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.Save(writer);
					}
				}
			}
			// The tab count is always written. The tab settings and the tab shapes follow only
			// when that count is positive.
			BinaryHelper.WriteInt(writer, StringDecoder.Decrypt(957506226), tabs.Count);
			if (tabs.Count > 0)
			{
				PrioritizedPlacement.WriteInt(writer, tabCount, 58, 117);
				SphereMeshBuilder.WriteDouble(writer, tabWidth, 598, 599);
				SphereMeshBuilder.WriteDouble(writer, tabHeight, 452, 453);
				using (List<PolygonShape>.Enumerator enumerator2 = tabs.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						enumerator2.Current.WriteTo(writer);
					}
				}
			}
			// The trace count is always written, followed by each trace in list order.
			BinaryHelper.WriteInt(writer, StringDecoder.DecryptString2(687115707), traces.Count);
			if (traces.Count > 0)
			{
				using (List<PathTrace>.Enumerator enumerator3 = traces.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						enumerator3.Current.Write(writer);
					}
				}
			}
			// Items are written by count and ZOrder.
			BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064646), items.Count);
			using (List<DrawingItem>.Enumerator enumerator4 = items.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					DrawingItem current = enumerator4.Current;
					writer.Write(current.ZOrder);
				}
			}
		}

		/// <summary>
		/// Clears the cached passes and the zig-zag toggle, so the next Tessellate rebuilds passes
		/// and starts forward.
		/// </summary>
		public override void FlattenFacets()
		{
			passCache = null;
			alternate = false;
		}

		/// <summary>
		/// Builds passes at the given depth in one of three ways. With no traces and no leads, each
		/// contour is oriented, offset and ramped from retractHeight. With traces only, split
		/// traces are cached and, when the depth is below the tab top, cut around the tabs. With
		/// leads, leads and contours are merged once into the cache. Cached passes are then offset
		/// and ramped from retractHeight.
		/// </summary>
		public override List<Contour> Tessellate(double retractHeight, double depth, double feedRate, double plungeRate)
		{
			List<Contour> list = new List<Contour>();
			if (traces.Count == 0 && leads.Count == 0)
			{
				if (contours == null)
				{
					// No contours yet gives an empty result.
					return list;
				}
				using (List<Contour>.Enumerator enumerator = MeshExtensions.ToAlternateList(contours).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Contour source = enumerator.Current;
						source.EnsureOrientation(clockwise);
						source.OffsetAll(depth);
						Contour pass = AddRamp(source, retractHeight, depth, feedRate, plungeRate);
						// Each pass keeps its source contour in Tag.
						pass.Tag = source;
						list.Add(pass);
					}
				}
				// With no milling direction set (zig-zag), every second call reverses all passes. The alternate flag
				// flips on each call and is reset only by FlattenFacets, so callers must call
				// FlattenFacets before a new run to start in the forward direction.
				if ((CornerKind)cutter.Corner == CornerKind.Default && alternate)
				{
					using (List<Contour>.Enumerator enumerator2 = list.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							enumerator2.Current.ReverseDirection(true);
						}
					}
				}
				alternate = !alternate;
				return list;
			}
			if (leads.Count == 0)
			{
				if (passCache == null)
				{
					passCache = new List<Contour>();
					using (List<PathTrace>.Enumerator enumerator3 = traces.GetEnumerator())
					{
						while (enumerator3.MoveNext())
						{
							PathTrace trace = enumerator3.Current;
							// One cached pass per trace, split where the trace says; the tab loop
							// below reads passCache[i] for each contour i.
							passCache.Add(trace.IsActive().SplitAt(trace.Visible(), trace.Tag()));
						}
					}
				}
				// Tabs apply only while the cutting depth is below the stock top plus tab height:
				// with stock top 0 and tab height 2, depth −5 uses tabs and depth 3 does not.
				if (tabCount > 0 && depth < canvas.GetStockTop() + tabHeight)
				{
					double tabTop = canvas.GetStockTop() + tabHeight;
					for (int i = 0; i < contours.Count; i++)
					{
						Contour contour = passCache[i].Clone();
						contour.EnsureOrientation(clockwise);
						// A single large arc is split into two half arcs. The split point is the
						// start point moved by −2·radius in X: a start of (10,0,0) with radius 5
						// splits at (0,0,0).
						if (contour.Count == 1 && contour[0].IsLargeArc)
						{
							Contour halves = new Contour();
							Point3D start = contour[0].StartPoint();
							halves.Add(new ArcEdge(contour[0].StartPoint(), contour[0].Center(), new Point3D(CurvePath.ExtractX(ref start, 891, 798) - contour[0].Radius * 2.0, ImageLibrary.GetY(ref start, 465, 390), PrintSettings.GetPointZ(ref start, 441, 394)), clockwise, null));
							Point3D start2 = contour[0].StartPoint();
							halves.Add(new ArcEdge(new Point3D(CurvePath.ExtractX(ref start2, 860, 825) - contour[0].Radius * 2.0, ImageLibrary.GetY(ref start2, 689, 742), PrintSettings.GetPointZ(ref start2, 491, 472)), contour[0].Center(), contour[0].StartPoint(), clockwise, null));
							contour = halves;
						}
						contour.OffsetAll(depth);
						List<PolygonShape> contourTabs = new List<PolygonShape>();
						// Only tabs bound to this contour are copied, placed at their anchor's X
						// and Y at the cutting depth.
						foreach (PolygonShape item in tabs)
						{
							if (item.IsActive() != contours[i])
							{
								continue;
							}
							PolygonShape tab = new PolygonShape(scene);
							tab.Handles(contour);
							Point3D anchor = item.Anchor();
							tab.Configure(new Point3D(CurvePath.ExtractX(ref anchor, 1013, 912), ImageLibrary.GetY(ref anchor, 398, 473), depth), tabWidth, toolRadius);
							contourTabs.Add(tab);
						}
						if (contourTabs.Count > 0)
						{
							list.AddRange(SplitAtPolygons(contourTabs, contour, depth, tabTop));
							// The temporary tab copies are disposed once the pieces are built.
							foreach (PolygonShape item2 in contourTabs)
							{
								item2.Dispose();
							}
						}
						else
						{
							list.Add(contour);
						}
					}
					// Only the first piece ramps from retractHeight; the later ones ramp from the
					// tab top.
					List<Contour> rampedContours = new List<Contour>();
					bool isFirstPass = true;
					foreach (Contour item3 in list)
					{
						if (isFirstPass)
						{
							rampedContours.Add(AddRamp(item3, retractHeight, depth, feedRate, plungeRate));
							isFirstPass = false;
						}
						else
						{
							rampedContours.Add(AddRamp(item3, tabTop, depth, feedRate, plungeRate));
						}
					}
					return rampedContours;
				}
			}
			else if (passCache == null)
			{
				passCache = MergeArcShapes(leads, contours);
			}
			using (List<Contour>.Enumerator enumerator5 = passCache.GetEnumerator())
			{
				while (enumerator5.MoveNext())
				{
					Contour cached = enumerator5.Current;
					// Cached contours are offset in place, so each call changes the cached
					// geometry.
					cached.OffsetAll(depth);
					list.Add(AddRamp(cached, retractHeight, depth, feedRate, plungeRate));
				}
			}
			return list;
		}

		/// <summary>
		/// Runs once before the type is first used, initializing the string decoder before any
		/// decoded text is needed.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		static ContourLayer()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Sets the resolver only when key2 XOR key1 equals 51; otherwise the reader is left
		/// unchanged.
		/// </summary>
		internal static void SetXmlResolver(XmlTextReader reader, XmlResolver resolver, int key1, int key2)
		{
			if ((key2 ^ key1) == 51)
			{
				reader.XmlResolver = resolver;
			}
		}

		/// <summary>
		/// Runs the depth-stencil match only when both keys are equal, so their XOR is zero;
		/// otherwise it returns false and leaves result unchanged.
		/// </summary>
		internal static bool CheckDepthStencil(Direct3D direct3D, int adapter, DeviceType deviceType, Format adapterFormat, Format renderTargetFormat, Format depthStencilFormat, ref SlimDX.Result result, int key1, int key2)
		{
			if ((key2 ^ key1) == 0)
			{
				return direct3D.CheckDepthStencilMatch(adapter, deviceType, adapterFormat, renderTargetFormat, depthStencilFormat, out result);
			}
			return false;
		}

		/// <summary>
		/// Subscribes the handler to Drop only when key2 XOR key1 equals 110.
		/// </summary>
		internal static void AddDragHandler(UIElement element, DragEventHandler handler, int key1, int key2)
		{
			if ((key2 ^ key1) == 110)
			{
				element.Drop += handler;
			}
		}
	}
}
