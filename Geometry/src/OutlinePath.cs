/*
 * Builds and maintains an outline cutting operation from a set of source drawing items. ChainItems
 * groups the items into chains and subscribes to each item's layer, so that removals, replacements
 * and sorts on a layer mark the shape for rebuild. ReloadModel does the full rebuild: chains, then
 * nested offset contours, then gap-free point lists, then one colored mesh and one direction arrow
 * per point list, then the tab, trace and bridge overlays on the canvas. Regenerate redoes only
 * the later steps. Settings are exposed by index through GetItem, GetLabel and SetPropertyValue
 * and persisted by keyed WriteTo/ReadFrom. Tessellate turns the cached paths into ramped passes
 * for a depth and splits them around bridges while the depth is below the bridge top.
 */
namespace Geometry {
 using System;
 using System.Collections.Generic;
 using System.IO;
 using System.Windows;
 using System.Windows.Media;
 using System.Windows.Media.Media3D;
 using AvalonDock;

 public partial class OutlinePath : Shape3D {
  /// <summary>
  /// Set from a settings flag, with true as the fallback, whenever a layer event touches a chained
  /// item. While it is true, OnLayerItemReplaced ignores further events. It is cleared when the
  /// last source item disappears.
  /// </summary>
  private bool needsRebuild;

  /// <summary>
  /// Maps each stored property key to its ReadFrom case number. It is built on first use and shared
  /// by every instance.
  /// </summary>
  private static Dictionary<string, int> readKeys;
  /// <summary>
  /// The source items the operation was built from, with duplicates dropped by AddUniquePoint.
  /// WriteTo persists them as ZOrder values.
  /// </summary>
  private List<DrawingItem> items;
  private bool climbMilling;
  /// <summary>
  /// The source items grouped into chains by DrawingItem.GroupChains. ChainItems rebuilds this
  /// list, and the layer handlers edit it in place.
  /// </summary>
  private List<List<DrawingItem>> chains;
  /// <summary>
  /// One point list per contour. StopAnimation turns each entry into one mesh and one arrow.
  /// Dispose sets this to null.
  /// </summary>
  private List<PointList> pointLists;
  /// <summary>
  /// Scene mesh handles, which must be removed from the scene before they are recreated or the
  /// object is disposed.
  /// </summary>
  private List<ResourceHandle> meshes;
  private List<CachedArcs> arrows;
  /// <summary>
  /// Selects which side of each contour the offset goes to, together with the nesting parity in
  /// inner. IsInitialized also reads this flag, and Enabled writes it.
  /// </summary>
  private bool outside;
  /// <summary>
  /// Offset distance for the contours. It is reset to half the cutter tolerance whenever the
  /// current tool changes.
  /// </summary>
  private double offset;
  /// <summary>
  /// When true, property 9 (the offset) is listed by GetExtendedOrder.
  /// </summary>
  private bool offsetEditable;
  /// <summary>
  /// The inverse of IsEnabled. It is passed negated to GroupChains.
  /// </summary>
  private bool disabled;
  /// <summary>
  /// Regenerate takes its short path only when this list is non-empty; otherwise it falls back to
  /// UpdateLayout.
  /// </summary>
  private List<List<Edge>> edgeGroups;
  /// <summary>
  /// Offset contours in the order BuildContours leaves them. Tabs, traces and bridges refer to them
  /// by position.
  /// </summary>
  private List<Contour> contours;
  private double toolDiameter;
  /// <summary>
  /// Tab overlays. Each one is also added to the canvas overlays and must be removed from there
  /// before it is disposed.
  /// </summary>
  private List<LeadMarker> tabs;
  /// <summary>
  /// A positive value means tabs are built and traces are removed. Tessellate then uses the merged
  /// tab paths.
  /// </summary>
  private double tabHeight;
  private bool tabOption;
  /// <summary>
  /// Cache of per-contour paths built lazily by Tessellate and dropped by FlattenFacets.
  /// </summary>
  private List<Contour> tabPaths;
  private double tabWidth;
  private int bridgeCount;
  private double bridgeSpacing;
  private double bridgeDepth;
  private List<PolygonShape> bridges;
  private List<PathTrace> traces;
  /// <summary>
  /// Layers this object has attached its three handlers to, each listed once so that
  /// UnsubscribeLayers can detach them.
  /// </summary>
  private List<ShapeGroup2> layers;
  /// <summary>
  /// Nesting parity used during the recursion in AddOffsetContours. Top-level groups see true,
  /// their children false, grandchildren true, and so on.
  /// </summary>
  private bool inner;
  private MillCutter cutter;
  /// <summary>
  /// Returns the outside flag unchanged.
  /// </summary>
  public bool IsInitialized() {
   return this.outside;
  }
  /// <summary>
  /// Routes through SetOutside, so the layout is updated only when the value changes and the shape
  /// is active.
  /// </summary>
  public void Enabled(bool value) {
   this.SetOutside(value);
  }
  public override bool IsEnabled() {
   return !this.disabled;
  }
  public override void SetEnabled(bool value) {
   this.disabled = !value;
  }
  /// <summary>
  /// Writes the disabled flag directly, so ApplyHidden(true) has the same effect as
  /// SetEnabled(false).
  /// </summary>
  public void ApplyHidden(bool value) {
   this.disabled = value;
  }
  /// <summary>
  /// True when there are no source items.
  /// </summary>
  public bool GetModel() {
   return this.items.Count == 0;
  }
  public override List<DrawingItem> GetSegments() {
   return this.items;
  }
  /// <summary>
  /// Fields start empty. bridgeSpacing is 1.0 until UpdateToolState sets it to twice the tool
  /// diameter. The display name combines a localized string with the next document instance id.
  /// </summary>
  public OutlinePath(VertexBufferManager scene)
      : base(scene) {
   this.model = OperationKind.Outline;
   // Climb milling starts from a stored setting, with true passed as the fallback.
   this.climbMilling = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString(1890623729), true);
   this.items = new List<DrawingItem>();
   this.chains = new List<List<DrawingItem>>();
   this.layers = new List<ShapeGroup2>();
   this.disabled = false;
   this.pointLists = new List<PointList>();
   this.meshes = new List<ResourceHandle>();
   this.arrows = new List<CachedArcs>();
   this.outside = true;
   this.edgeGroups = new List<List<Edge>>();
   this.tabHeight = 0.0;
   this.tabs = new List<LeadMarker>();
   this.tabOption = false;
   this.bridgeCount = 0;
   this.bridgeSpacing = 1.0;
   this.bridges = new List<PolygonShape>();
   this.traces = new List<PathTrace>();
   this.offsetEditable = true;
   this.name = SplineShape.SelectString(Localizer.Creator.GetString(StringDecoder.DecodeString4(1467998878)), StringDecoder.DecodeString4(1467998816), Document2.NextInstanceId().ToString(), 136, 243);
  }
  /// <summary>
  /// Detaches from the layers first, so layer events stop arriving during teardown. It then
  /// releases point lists, scene meshes and arrows, and finally the overlays. The released lists
  /// are set to null, and the null checks skip them on later calls.
  /// </summary>
  public override void Dispose() {
   this.UnsubscribeLayers();
   base.Dispose();
   if (this.pointLists != null) {
    foreach (PointList points in this.pointLists) {
     points.Clear();
    }
   }
   this.pointLists = null;
   if (this.meshes != null) {
    using (List<ResourceHandle>.Enumerator enumerator = this.meshes.GetEnumerator()) {
     while (enumerator.MoveNext()) {
      ResourceHandle mesh = enumerator.Current;
      this.scene.RemoveMesh(mesh);
     }
    }
   }
   this.meshes = null;
   if (this.arrows != null) {
    using (List<CachedArcs>.Enumerator enumerator = this.arrows.GetEnumerator()) {
     while (enumerator.MoveNext()) {
      CachedArcs arrow = enumerator.Current;
      arrow.Dispose();
     }
    }
   }
   this.arrows = null;
   // Removes and disposes the tab, bridge and trace overlays, in that order.
   this.GetName();
   this.GetCanvas();
   this.IsLocked();
  }

  /// <summary>
  /// Takes every tab out of the canvas overlays, disposes it, then empties the list. The list
  /// itself stays usable for new tabs.
  /// </summary>
  public void GetName() {
   using (List<LeadMarker>.Enumerator enumerator = this.tabs.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement tab = enumerator.Current;
     this.canvas.GetOverlays().Remove(tab);
     tab.Dispose();
    }
   }
   this.tabs.Clear();
  }
  /// <summary>
  /// Same as GetName, but for the bridge overlays.
  /// </summary>
  public void GetCanvas() {
   using (List<PolygonShape>.Enumerator enumerator = this.bridges.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement bridge = enumerator.Current;
     this.canvas.GetOverlays().Remove(bridge);
     bridge.Dispose();
    }
   }
   this.bridges.Clear();
  }
  /// <summary>
  /// Same as GetName, but for the trace overlays.
  /// </summary>
  public void IsLocked() {
   using (List<PathTrace>.Enumerator enumerator = this.traces.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement trace = enumerator.Current;
     this.canvas.GetOverlays().Remove(trace);
     trace.Dispose();
    }
   }
   this.traces.Clear();
  }

  public override VertexBufferManager GetScene() {
   return base.GetScene();
  }
  /// <summary>
  /// Moves every overlay to the new scene before the base class switches its own scene. The null
  /// checks skip any list that is not there.
  /// </summary>
  public override void SetScene(VertexBufferManager scene) {
   if (this.traces != null) {
    using (List<PathTrace>.Enumerator enumerator = this.traces.GetEnumerator()) {
     while (enumerator.MoveNext()) {
      ViewElement trace = enumerator.Current;
      trace.Owner(scene);
     }
    }
   }
   if (this.bridges != null) {
    using (List<PolygonShape>.Enumerator enumerator = this.bridges.GetEnumerator()) {
     while (enumerator.MoveNext()) {
      ViewElement bridge = enumerator.Current;
      bridge.Owner(scene);
     }
    }
   }
   if (this.tabs != null) {
    using (List<LeadMarker>.Enumerator enumerator = this.tabs.GetEnumerator()) {
     while (enumerator.MoveNext()) {
      ViewElement tab = enumerator.Current;
      tab.Owner(scene);
     }
    }
   }
   base.SetScene(scene);
  }
  /// <summary>
  /// Creates a fresh instance on the same scene. No settings, items or geometry are carried over.
  /// </summary>
  protected override Shape3D Clone() {
   return new OutlinePath(this.scene);
  }
  /// <summary>
  /// Adds each child once, then marks the shape selected so that new meshes and arrows use the
  /// default color. Point lists are rebuilt through AddContours only when chaining produced at
  /// least one chain; otherwise the previous point lists and meshes stay.
  /// </summary>
  public override void SetChildren(List<DrawingItem> children) {
   using (List<DrawingItem>.Enumerator enumerator = children.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     DrawingItem child = enumerator.Current;
     this.AddUniquePoint(child);
    }
   }
   this.isSelected = true;
   this.ChainItems();
   if (this.chains.Count > 0) {
    this.pointLists = this.AddContours(this.chains);
    this.StopAnimation();
   }
  }
  /// <summary>
  /// Detaches from the layers and clears the source items. Chains, contours and meshes are left as
  /// they are.
  /// </summary>
  public override void ResetState() {
   this.UnsubscribeLayers();
   this.items.Clear();
  }
  /// <summary>
  /// The membership test is a linear List.Contains, so adding n items costs on the order of n²
  /// comparisons.
  /// </summary>
  public void AddUniquePoint(DrawingItem item) {
   if (!this.items.Contains(item)) {
    this.items.Add(item);
   }
  }
  /// <summary>
  /// Visits every item of every chain. SubscribeLayer skips null items, items without a layer, and
  /// layers already subscribed.
  /// </summary>
  private void SubscribeLayers() {
   using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     List<DrawingItem> chain = enumerator.Current;
     using (List<DrawingItem>.Enumerator itemEnumerator = chain.GetEnumerator()) {
      while (itemEnumerator.MoveNext()) {
       DrawingItem item = itemEnumerator.Current;
       this.SubscribeLayer(item);
      }
     }
    }
   }
  }
  /// <summary>
  /// Detaches the same three handler methods that SubscribeLayer attached, then forgets the layers.
  /// </summary>
  private void UnsubscribeLayers() {
   using (List<ShapeGroup2>.Enumerator enumerator = this.layers.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ShapeGroup2 layer = enumerator.Current;
     layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnLayerItemRemoving));
     layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnLayerItemReplaced));
     layer.RemoveItemSortedHandler(new ChangeHandler(this.OnLayerItemSorted));
    }
   }
   this.layers.Clear();
  }
  /// <summary>
  /// Attaches at most once per layer. The layers list is the record of that, and UnsubscribeLayers
  /// relies on it.
  /// </summary>
  private void SubscribeLayer(DrawingItem item) {
   if (item == null) {
    return;
   }
   if (item.Layer == null) {
    return;
   }
   if (this.layers.Contains(item.Layer)) {
    return;
   }
   ShapeGroup2 layer = item.Layer;
   this.layers.Add(layer);
   layer.AddItemRemovingHandler(new ChangeHandler(this.OnLayerItemRemoving));
   layer.AddItemReplacedHandler(new ChangeHandler(this.OnLayerItemReplaced));
   layer.AddItemSortedHandler(new ChangeHandler(this.OnLayerItemSorted));
  }
  /// <summary>
  /// Items are matched by ZOrder, not by reference. In each chain only the first item with the
  /// removed element's ZOrder is taken out. If the element itself was a source item, it is replaced
  /// in items by the chain's new first item, so the chain stays represented. For example, chain
  /// [A,B,C] with A as a source item becomes [B,C], and items swaps A for B.
  /// </summary>
  private void OnLayerItemRemoving(object sender, ArcEventArgs e) {
   using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     List<DrawingItem> chain = enumerator.Current;
     int index = 0;
     while (index < chain.Count) {
      DrawingItem item = chain[index];
      if (item.ZOrder != e.GetElement().ZOrder) {
       index++;
       continue;
      }
      chain.Remove(item);
      if (this.items.Contains(e.GetElement())) {
       this.items.Remove(e.GetElement());
       if (chain.Count > 0 && !this.items.Contains(chain[0])) {
        this.items.Add(chain[0]);
       }
      }
      // The rebuild flag takes the stored setting rather than a constant, so a setting of false
      // leaves it off.
      this.needsRebuild = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432746), true);
      if (this.canvas != null) {
       this.canvas.MarkModified(this);
      }
      break;
     }
    }
   }
   // Once no source items remain, there is nothing to rebuild, so the flag is cleared and the
   // canvas refreshes the shape.
   if (this.items.Count == 0) {
    this.needsRebuild = false;
    this.canvas.RefreshShape(this);
   }
  }
  /// <summary>
  /// Does nothing while a rebuild is already pending. Otherwise the first item in each chain whose
  /// ZOrder matches the element marks the shape for rebuild. The break leaves only the inner loop,
  /// so MarkModified can run once per matching chain.
  /// </summary>
  private void OnLayerItemReplaced(object sender, ArcEventArgs e) {
   if (this.needsRebuild) {
    return;
   }
   using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     List<DrawingItem> chain = enumerator.Current;
     using (List<DrawingItem>.Enumerator itemEnumerator = chain.GetEnumerator()) {
      while (itemEnumerator.MoveNext()) {
       DrawingItem item = itemEnumerator.Current;
       if (item.ZOrder != e.GetElement().ZOrder) {
        continue;
       }
       this.needsRebuild = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115591), true);
       if (this.canvas != null) {
        this.canvas.MarkModified(this);
       }
       break;
      }
     }
    }
   }
  }
  /// <summary>
  /// For each chain and each sorted element, a matching item found by FindMatchingItem is dropped
  /// from the chain and the element is dropped from items. Unlike OnLayerItemRemoving, no
  /// replacement source item is added.
  /// </summary>
  private void OnLayerItemSorted(object sender, ArcEventArgs e) {
   using (List<List<DrawingItem>>.Enumerator enumerator = this.chains.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     List<DrawingItem> chain = enumerator.Current;
     using (List<DrawingItem>.Enumerator elementEnumerator = e.GetElements().GetEnumerator()) {
      while (elementEnumerator.MoveNext()) {
       DrawingItem element = elementEnumerator.Current;
       DrawingItem match = this.FindMatchingItem(element, chain);
       if (match != null) {
        chain.Remove(match);
        if (this.items.Contains(element)) {
         this.items.Remove(element);
        }
        this.needsRebuild = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467998888), true);
        if (this.canvas != null) {
         this.canvas.MarkModified(this);
        }
       }
      }
     }
    }
   }
   // Like the end of OnLayerItemRemoving, but it also requires a canvas.
   if (this.items.Count == 0 && this.canvas != null) {
    this.needsRebuild = false;
    this.canvas.RefreshShape(this);
   }
  }
  /// <summary>
  /// A repeated value is a no-op, and layout runs only while the shape is active. SetPropertyValue
  /// case 1 instead always relayouts and marks the shape modified.
  /// </summary>
  private void SetOutside(bool value) {
   if (this.outside == value) {
    return;
   }
   this.outside = value;
   if (this.isActive) {
    this.UpdateLayout();
   }
  }
  /// <summary>
  /// Refreshes the tool-derived values before the base class applies unit settings.
  /// </summary>
  protected override void ApplyUnitSettings() {
   this.UpdateToolState();
   base.ApplyUnitSettings();
  }
  /// <summary>
  /// Offset and tab height are reset from the tool only when the current tool differs from the
  /// cached cutter, so edits to them survive until the tool changes. Diameter, tab option and
  /// width, and bridge spacing and depth are recomputed on every call. For example, a tolerance of
  /// 6 gives offset 3, diameter 6, bridge spacing 12 and bridge depth 6. A cutter with zero
  /// clearance turns the tab option off and uses the tolerance as the tab width. Without a canvas,
  /// only the base update runs.
  /// </summary>
  public override void UpdateToolState() {
   if (this.canvas != null) {
    CamOperation tool = ItemCollection2.Instance.Find(this.canvas.GetCurrentTool());
    if (this.cutter != tool) {
     this.cutter = (MillCutter)(object)tool;
     this.offset = this.cutter.GetTolerance() / 2.0;
     this.tabHeight = this.cutter.GetClearance();
    }
    this.toolDiameter = this.cutter.GetTolerance();
    if (this.cutter.GetClearance() != 0.0) {
     this.tabOption = this.cutter.GetHasCoolant();
     this.tabWidth = this.cutter.GetOffset();
    } else {
     this.tabOption = false;
     this.tabWidth = this.cutter.GetTolerance();
    }
    this.bridgeSpacing = this.toolDiameter * 2.0;
    this.bridgeDepth = this.toolDiameter;
   }
   base.UpdateToolState();
  }
  /// <summary>
  /// Skipped when the shape is hidden. isBusy is true only while each mesh's index range is set to
  /// the context's current index count. After that, every overlay rechecks its bounds.
  /// </summary>
  public override void PositionLayers() {
   if (!this.isVisible) {
    return;
   }
   this.isBusy = true;
   using (List<ResourceHandle>.Enumerator enumerator = this.meshes.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ResourceHandle mesh = enumerator.Current;
     this.scene.SetIndexRange(mesh, this.scene.Context.GetIndexCount());
    }
   }
   this.isBusy = false;
   using (List<LeadMarker>.Enumerator enumerator = this.tabs.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement tab = enumerator.Current;
     tab.CheckBounds();
    }
   }
   using (List<PolygonShape>.Enumerator enumerator = this.bridges.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement bridge = enumerator.Current;
     bridge.CheckBounds();
    }
   }
   using (List<PathTrace>.Enumerator enumerator = this.traces.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement trace = enumerator.Current;
     trace.CheckBounds();
    }
   }
  }
  /// <summary>
  /// Skipped when hidden. Arrow bounds are rechecked only while the shape is active.
  /// </summary>
  public override void Apply() {
   if (!this.isVisible) {
    return;
   }
   this.isBusy = true;
   if (this.isActive) {
    using (List<CachedArcs>.Enumerator enumerator = this.arrows.GetEnumerator()) {
     while (enumerator.MoveNext()) {
      CachedArcs arrow = enumerator.Current;
      arrow.CheckBounds();
     }
    }
   }
   this.isBusy = false;
  }
  /// <summary>
  /// Always re-chains the items. While loading, the contours and point lists read by ReadFrom are
  /// kept and only the meshes are recreated from them. The overlays read during loading are kept
  /// too, since they are cleared and rebuilt only when not loading. The owner is notified before
  /// and after, except during loading. The time taken is logged.
  /// </summary>
  protected override void ReloadModel() {
   Logger2.Log(new object[] {
    SplineShape.SelectString(StringDecoder.DecodeString4(1467998877), this.name, StringDecoder.DecryptString2(687115649), 548, 607)
   });
   DateTime started = CrossMarker.GetNow(95, 27);
   if (!this.isLoading) {
    this.canvas.GetOwner().NotifyNamedChange(this.name);
   }
   this.ChainItems();
   if (this.chains.Count > 0 && this.isActive) {
    if (!this.isLoading) {
     this.BuildContours();
     this.pointLists = this.BuildPointLists();
    }
    this.StopAnimation();
    if (!this.isLoading) {
     this.GetName();
     this.GetCanvas();
     this.IsLocked();
     this.UpdateDecorations();
    }
   }
   // The elapsed time is logged as separate time components plus milliseconds.
   TimeSpan elapsed = PathHelper.Subtract(CrossMarker.GetNow(444, 504), started, 231, 177);
   Logger2.Log(new object[] {
    StringDecoder.DecodeString6(224054110) + SecondSampleEntries.GetTimeComponent(ref elapsed, 239, 174) + StringDecoder.DecryptString(1890623501) + ImageAsset.GetMinutes(ref elapsed, 982, 1011) + StringDecoder.DecodeString6(224054222) + SecondSampleEntries.GetTimeComponent(ref elapsed, 501, 439) + StringDecoder.DecryptString(1890623501) + elapsed.Milliseconds
   });
   if (!this.isLoading) {
    this.canvas.GetOwner().NotifyChange();
   }
  }
  /// <summary>
  /// Unsubscribes before replacing the chains so that layers of dropped items stop sending events.
  /// With no items, chains stays an empty list. Resubscribing afterwards covers the layers of the
  /// new chains.
  /// </summary>
  private void ChainItems() {
   this.UnsubscribeLayers();
   this.chains.Clear();
   if (this.items.Count > 0) {
    this.chains = DrawingItem.GroupChains(this.items, !this.disabled);
   }
   this.SubscribeLayers();
  }
  /// <summary>
  /// Rebuilds the display from pointLists. It removes the old meshes, disposes the arrows, then
  /// creates one mesh and one arrow per point list. It returns early once Dispose has set meshes to
  /// null. Overlays are recolored but not rebuilt.
  /// </summary>
  protected override void StopAnimation() {
   if (this.meshes == null) {
    return;
   }
   using (List<ResourceHandle>.Enumerator enumerator = this.meshes.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ResourceHandle mesh = enumerator.Current;
     this.scene.RemoveMesh(mesh);
    }
   }
   this.meshes.Clear();
   using (List<CachedArcs>.Enumerator enumerator = this.arrows.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     CachedArcs arrow = enumerator.Current;
     arrow.Dispose();
    }
   }
   this.arrows.Clear();
   using (List<PointList>.Enumerator enumerator = this.pointLists.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     PointList points = enumerator.Current;
     // A selected shape draws in the shared default color, otherwise in its own color.
     this.meshes.Add(this.scene.CreateColoredMesh(points, this.isSelected ? Shape3D.defaultColor : this.color));
     this.AddArrow(points);
    }
   }
   using (List<LeadMarker>.Enumerator enumerator = this.tabs.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement tab = enumerator.Current;
     tab.Color(this.color);
    }
   }
   using (List<PolygonShape>.Enumerator enumerator = this.bridges.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement bridge = enumerator.Current;
     bridge.Color(this.color);
    }
   }
   using (List<PathTrace>.Enumerator enumerator = this.traces.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement trace = enumerator.Current;
     trace.Color(this.color);
    }
   }
   base.StopAnimation();
  }
  /// <summary>
  /// Recolors the existing meshes, arrows and overlays with displayColor without rebuilding any
  /// geometry.
  /// </summary>
  protected override void StartAnimation() {
   using (List<ResourceHandle>.Enumerator enumerator = this.meshes.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ResourceHandle mesh = enumerator.Current;
     this.scene.FillColor(mesh, this.displayColor);
    }
   }
   using (List<CachedArcs>.Enumerator enumerator = this.arrows.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     CachedArcs arrow = enumerator.Current;
     arrow.Color(this.displayColor);
    }
   }
   using (List<LeadMarker>.Enumerator enumerator = this.tabs.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement tab = enumerator.Current;
     tab.Color(this.displayColor);
    }
   }
   using (List<PolygonShape>.Enumerator enumerator = this.bridges.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement bridge = enumerator.Current;
     bridge.Color(this.displayColor);
    }
   }
   using (List<PathTrace>.Enumerator enumerator = this.traces.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ViewElement trace = enumerator.Current;
     trace.Color(this.displayColor);
    }
   }
   base.StartAnimation();
  }
  /// <summary>
  /// Places the arrow on the middle segment, pointing from the first point to the second and
  /// anchored at the second. For 6 points it uses indexes 2 and 3; for 3 points, 0 and 1; for 2
  /// points, 0 and 1. Lists with one point or none get no arrow.
  /// </summary>
  private void AddArrow(PointList points) {
   if (points.Count <= 1) {
    return;
   }
   int first = points.Count / 2 - 1;
   int second = first + 1;
   if (first < 0) {
    first = 0;
   }
   if (second >= points.Count) {
    first--;
   }
   second = first + 1;
   this.arrows.Add(new CachedArcs(VectorMath.Direction(points[first], points[second]), points[second], this.isSelected ? Shape3D.defaultColor : this.color, this.scene));
  }
  /// <summary>
  /// Nests the chain contours by their bounds, offsets each top-level group recursively starting
  /// with inner set to true, then reverses the result. Inside each recursion a parent is added
  /// before its children, so after the reversal children come before the groups that contain them.
  /// </summary>
  private void BuildContours() {
   double distance = this.offset;
   List<Contour> source = this.ToContours(this.chains);
   List<ShapeGroup3> groups = BoundsMerger.WrapItems(source);
   this.contours = new List<Contour>();
   this.inner = true;
   using (List<ShapeGroup3>.Enumerator enumerator = groups.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ShapeGroup3 group = enumerator.Current;
     this.AddOffsetContours(group, distance);
    }
   }
   this.contours.Reverse();
  }
  /// <summary>
  /// The split side depends on whether outside equals inner: SplitFront when they are equal,
  /// SplitBack when they differ. A ball cutter starts its direction from outside and a V-bit from
  /// the negation of outside. Both flip once for a nested level and once more when the canvas is
  /// not inverted. For example, an outside top-level contour with a ball cutter on a non-inverted
  /// canvas gets false. Any other cutter shape keeps the climbMilling value.
  /// </summary>
  private void AddOffsetContours(ShapeGroup3 group, double distance) {
   List<Contour> result = new List<Contour>();
   bool wasInner;
   if (this.outside) {
    if (this.inner) {
     result.AddRange(group.ToContour().SplitFront(distance));
    } else {
     result.AddRange(group.ToContour().SplitBack(distance));
    }
   } else {
    if (this.inner) {
     result.AddRange(group.ToContour().SplitBack(distance));
    } else {
     result.AddRange(group.ToContour().SplitFront(distance));
    }
   }
   bool clockwise = this.climbMilling;
   if (this.cutter != null) {
    switch (this.cutter.GetExtraSize()) {
     case CutterShape.Ball:
      clockwise = this.outside;
      if (!this.inner) {
       clockwise = !clockwise;
      }
      if (!this.canvas.IsInverted()) {
       clockwise = !clockwise;
      }
      break;
     case CutterShape.VBit:
      clockwise = !this.outside;
      if (!this.inner) {
       clockwise = !clockwise;
      }
      if (!this.canvas.IsInverted()) {
       clockwise = !clockwise;
      }
      break;
    }
   }
   using (List<Contour>.Enumerator enumerator = result.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     Contour contour = enumerator.Current;
     contour.EnsureOrientation(clockwise);
     // Contours whose side was chosen by SplitFront are marked closed; the others are marked open.
     contour.IsClosed = this.outside == this.inner;
    }
   }
   this.contours.AddRange(result);
   // inner is flipped for the children and restored afterwards, so sibling groups all see the same
   // parity.
   wasInner = this.inner;
   this.inner = !this.inner;
   using (List<ShapeGroup3>.Enumerator enumerator = group.Children.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     ShapeGroup3 child = enumerator.Current;
     this.AddOffsetContours(child, distance);
    }
   }
   this.inner = wasInner;
  }
  /// <summary>
  /// Fills gaps before converting to points. Wherever an edge ends away from the next edge's start,
  /// an ArcEdge between the two points is inserted. The loop then steps onto the inserted edge,
  /// whose end already meets the next start, so no repeat insert occurs. A gap between the last end
  /// and the first start gets an edge inserted at the front.
  /// </summary>
  private List<PointList> BuildPointLists() {
   using (List<Contour>.Enumerator enumerator = this.contours.GetEnumerator()) {
    while (enumerator.MoveNext()) {
     Contour contour = enumerator.Current;
     int index = 0;
     while (index < contour.Count - 1) {
      if (PathTrace.PointsDiffer(contour[index].EndPoint(), contour[index + 1].StartPoint(), 669, 761)) {
       contour.Insert(index + 1, new ArcEdge(contour[index].EndPoint(), contour[index + 1].StartPoint(), null));
      }
      index++;
     }
     if (PathTrace.PointsDiffer(contour[contour.Count - 1].EndPoint(), contour[0].StartPoint(), 260, 352)) {
      contour.Insert(0, new ArcEdge(contour[contour.Count - 1].EndPoint(), contour[0].StartPoint(), null));
     }
    }
   }
   List<PointList> result = MeshExtensions.ToPointLists(this.contours);
   // Removes consecutive equal points. RemoveAt(index--) followed by index++ keeps the index in
   // place so that the new neighbor is compared too. For example, [P,P,P,Q] becomes [P,Q].
   foreach (PointList points in result) {
    int index = 0;
    while (index < points.Count - 1) {
     if (PathBuilder2.PointsEqual(points[index], points[index + 1], 435, 463)) {
      points.RemoveAt(index--);
     }
     index++;
    }
   }
   return result;
  }
  /// <summary>
  /// Traces and tabs exclude each other: a positive tab height removes all traces, otherwise the
  /// traces are rebuilt from the current contours.
  /// </summary>
  private void UpdateTraces() {
   if (this.tabHeight > 0.0) {
    this.IsLocked();
    return;
   }
   this.traces = this.UpdateTraces(this.traces, this.contours);
  }
  /// <summary>
  /// A positive tab height builds tabs from the contours using height, width, side and tab option;
  /// otherwise all tabs are removed.
  /// </summary>
  private void UpdateTabs() {
   if (this.tabHeight > 0.0) {
    this.tabs = this.BuildArcShapes(this.tabs, this.contours, this.tabHeight, this.tabWidth, this.outside, this.tabOption);
    return;
   }
   this.GetName();
  }
  /// <summary>
  /// Builds bridges only for a positive count, using spacing and tool diameter; otherwise all
  /// bridges are removed.
  /// </summary>
  private void UpdateBridges() {
   if (this.bridgeCount > 0) {
    this.bridges = this.DistributePolygons(this.bridges, this.contours, this.bridgeCount, this.bridgeSpacing, this.toolDiameter);
   } else {
    this.GetCanvas();
   }
  }
  /// <summary>
  /// Runs tabs, then traces, then bridges, and finally asks the owner, cast to OperationSet, for
  /// its sheets.
  /// </summary>
  private void UpdateDecorations() {
   this.UpdateTabs();
   this.UpdateTraces();
   this.UpdateBridges();
   ((OperationSet)this.canvas.GetOwner()).GetSheets();
  }
  /// <summary>
  /// With edge groups present, it skips re-offsetting and rebuilds only the point lists, meshes and
  /// decorations. Without them, it falls back to a full layout.
  /// </summary>
  private void Regenerate() {
   if (this.edgeGroups.Count == 0) {
    this.UpdateLayout();
    return;
   }
   this.pointLists = this.BuildPointLists();
   this.StopAnimation();
   this.UpdateDecorations();
  }
  /// <summary>
  /// Lists the conditional property indexes ahead of the base ones. For example, tab height 2,
  /// bridge count 0 and an editable offset give 3, 4, 9, followed by the base order.
  /// </summary>
  public override int[] GetExtendedOrder() {
   List<int> order = new List<int>();
   if (this.tabHeight > 0.0) {
    order.AddRange(new int[] {
     3,
     4
    });
   }
   if (this.bridgeCount > 0) {
    order.AddRange(new int[] {
     6,
     7
    });
   }
   if (this.offsetEditable) {
    order.Add(9);
   }
   order.AddRange(base.GetExtendedOrder());
   return order.ToArray();
  }
  /// <summary>
  /// Indexes 0 to 9 are this class's own properties; any other index goes to the base unchanged.
  /// </summary>
  public override object GetItem(int index) {
   switch (index) {
    case 0:
     return this.climbMilling;
    case 1:
     return this.outside;
    case 2:
     return this.tabHeight;
    case 3:
     return this.tabOption;
    case 4:
     return this.tabWidth;
    case 5:
     return this.bridgeCount;
    case 6:
     return this.bridgeSpacing;
    case 7:
     return this.bridgeDepth;
    case 8:
     return this.offsetEditable;
    case 9:
     return this.offset;
    default:
     return base.GetItem(index);
   }
  }
  public override string GetLabel(int index) {
   switch (index) {
    case 0:
     return StringDecoder.DecryptString2(687115615);
    case 1:
     return StringDecoder.DecodeString(540082072);
    case 2:
     return StringDecoder.DecryptString(1890623536);
    case 3:
     return StringDecoder.Decrypt(957506206);
    case 4:
     return StringDecoder.DecodeString5(1434660570);
    case 5:
     return StringDecoder.DecryptString2(687115648);
    case 6:
     return StringDecoder.DecodeString(540082025);
    case 7:
     return StringDecoder.DecryptString(1890623537);
    case 8:
     return StringDecoder.Decrypt(957506201);
    case 9:
     return StringDecoder.DecodeString5(1434660571);
    default:
     return base.GetLabel(index);
   }
  }
  /// <summary>
  /// Reports the ten properties of this class on top of the base count.
  /// </summary>
  public override int GetPropertyCount() {
   return 10 + base.GetPropertyCount();
  }
  /// <summary>
  /// Each case converts the incoming value, returns early when it equals the stored one, then
  /// rebuilds only what depends on it. Tab width and bridge spacing keep the contours and redo only
  /// the display and decorations, while side, offset and editability trigger a full layout.
  /// </summary>
  public override bool SetPropertyValue(int index, object value) {
   double height;
   double width;
   int count;
   double spacing;
   double depth;
   double distance;
   switch (index) {
    case 0:
     this.climbMilling = (bool)value;
     this.Regenerate();
     return true;
    case 1:
     this.outside = (bool)value;
     this.UpdateLayout();
     if (this.canvas != null) {
      this.canvas.MarkModified(this);
     }
     return true;
    case 2:
     height = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, this.tabHeight), 697, 676);
     if (height == this.tabHeight) {
      return false;
     }
     // When tabs first get a height and the cutter has no clearance, the tab width restarts from
     // the cutter tolerance.
     if (this.tabHeight == 0.0 && this.cutter.GetClearance() == 0.0) {
      this.tabWidth = this.cutter.GetTolerance();
     }
     this.tabHeight = height;
     this.Regenerate();
     return false;
    case 3:
     this.tabOption = (bool)value;
     this.GetName();
     this.UpdateLayout();
     return true;
    case 4:
     width = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, this.tabWidth), 159, 130);
     if (width == this.tabWidth) {
      return true;
     }
     this.tabWidth = width;
     this.GetName();
     this.StopAnimation();
     this.UpdateDecorations();
     return true;
    case 5:
     count = LineBundle.AbsoluteValueByMask(ValueConverter2.ToInt32(value, this.bridgeCount), 899, 977);
     if (count == this.bridgeCount) {
      return false;
     }
     this.bridgeCount = count;
     // Zero spacing or depth falls back to twice the tool diameter and the diameter respectively,
     // so new bridges have a usable size.
     if (this.bridgeSpacing == 0.0) {
      this.bridgeSpacing = this.toolDiameter * 2.0;
     }
     if (this.bridgeDepth == 0.0) {
      this.bridgeDepth = this.toolDiameter;
     }
     this.GetCanvas();
     this.Regenerate();
     return false;
    case 6:
     spacing = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, this.bridgeSpacing), 642, 671);
     if (spacing == this.bridgeSpacing) {
      return true;
     }
     this.bridgeSpacing = spacing;
     this.GetCanvas();
     this.StopAnimation();
     this.UpdateDecorations();
     return true;
    case 7:
     depth = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, this.bridgeDepth), 650, 663);
     if (depth == this.bridgeDepth) {
      return true;
     }
     // A zero depth is ignored. The depth is stored without regenerating, since only Tessellate
     // reads it.
     if (depth > 0.0) {
      this.bridgeDepth = depth;
     }
     return true;
    case 9:
     distance = DrillToolpath2.AbsoluteValue(ValueConverter2.ToDouble(value, this.offset), 492, 497);
     if (distance == this.offset) {
      return true;
     }
     this.offset = distance;
     this.UpdateLayout();
     return true;
    case 8:
     this.offsetEditable = (bool)value;
     this.UpdateLayout();
     return false;
    default:
     return base.SetPropertyValue(index, value);
   }
  }
  /// <summary>
  /// Null keys and unknown keys are ignored. Cases 10 to 12 index this.contours, and case 11
  /// indexes it by each bridge's stored Index(), so the contours key has to be read before them;
  /// WriteTo writes it earlier. Cases 6, 7 and 10 to 12 also need a canvas with an owner document.
  /// </summary>
  protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document) {
   if (key == null) {
    return;
   }
   if (readKeys == null) {
    Dictionary<string, int> keys = new Dictionary<string, int>(13);
    keys.Add(StringDecoder.DecryptString(1890623534), 0);
    keys.Add(StringDecoder.DecodeString5(1434660416), 1);
    keys.Add(StringDecoder.DecodeString(540082136), 2);
    keys.Add(StringDecoder.Decrypt(957506200), 3);
    keys.Add(StringDecoder.DecryptString2(687115651), 4);
    keys.Add(StringDecoder.DecryptString(1890623724), 5);
    keys.Add(StringDecoder.DecodeString5(1434660396), 6);
    keys.Add(StringDecoder.DecodeString(540082029), 7);
    keys.Add(StringDecoder.Decrypt(957506129), 8);
    keys.Add(StringDecoder.DecryptString2(687115596), 9);
    keys.Add(StringDecoder.DecodeString2(1906432539), 10);
    keys.Add(StringDecoder.DecodeString(540082024), 11);
    keys.Add(StringDecoder.DecodeString4(1467998876), 12);
    readKeys = keys;
   }
   int keyIndex;
   if (!readKeys.TryGetValue(key, out keyIndex)) {
    return;
   }
   switch (keyIndex) {
    case 0:
     this.outside = ElementList.ReadFlag(reader, 868, 844);
     return;
    case 1:
     this.offset = BinaryHelpers.ReadBinaryDouble(reader, 280, 356);
     return;
    case 2:
     this.offsetEditable = ElementList.ReadFlag(reader, 976, 1016);
     return;
    case 3:
     this.disabled = ElementList.ReadFlag(reader, 4, 44);
     return;
    case 4:
     this.tabHeight = BinaryHelpers.ReadBinaryDouble(reader, 752, 652);
     return;
    case 5:
     this.climbMilling = ElementList.ReadFlag(reader, 629, 605);
     return;
    case 6:
     // Resolves one stored id in the default layer. AddUniquePoint drops it if it is already
     // present.
     int id = Polyline3D.ReadInteger(reader, 1019, 1007);
     this.AddUniquePoint(this.canvas.GetOwner().GetDocument().DefaultLayer().FindItemById(id));
     return;
    case 7:
     // Reads a count followed by that many ids, which are the ZOrder values written at the end of
     // WriteTo.
     int itemCount = Polyline3D.ReadInteger(reader, 258, 278);
     for (int itemIndex = 0; itemIndex < itemCount; itemIndex++) {
      this.AddUniquePoint(this.canvas.GetOwner().GetDocument().DefaultLayer().FindItemById(Polyline3D.ReadInteger(reader, 424, 444)));
     }
     return;
    case 8:
     this.pointLists = new List<PointList>();
     PolylineComparer.ReadPointLists(this.pointLists, reader);
     return;
    case 9:
     this.contours = new List<Contour>();
     MeshExtensions.ReadElements(this.contours, reader);
     return;
    case 10:
     // A count of zero or less means no tab settings follow, matching the writer.
     int tabCount = Polyline3D.ReadInteger(reader, 428, 440);
     if (tabCount <= 0) {
      return;
     }
     this.tabHeight = BinaryHelpers.ReadBinaryDouble(reader, 717, 689);
     this.tabOption = ElementList.ReadFlag(reader, 940, 900);
     this.tabWidth = BinaryHelpers.ReadBinaryDouble(reader, 405, 489);
     this.toolDiameter = BinaryHelpers.ReadBinaryDouble(reader, 957, 961);
     for (int tabIndex = 0; tabIndex < tabCount; tabIndex++) {
      LeadMarker tab = new LeadMarker(this.scene);
      // Tab i is bound to contour i by position.
      tab.SetContour(this.contours[tabIndex]);
      tab.Load(reader);
      this.tabs.Add(tab);
      tab.SetTag(this);
      this.canvas.GetOverlays().Add(tab);
     }
     return;
    case 11:
     // Like the tab block, but each bridge picks its contour by its own stored index rather than
     // by position.
     int bridgeTotal = Polyline3D.ReadInteger(reader, 715, 735);
     if (bridgeTotal <= 0) {
      return;
     }
     this.bridgeCount = Polyline3D.ReadInteger(reader, 309, 289);
     this.bridgeSpacing = BinaryHelpers.ReadBinaryDouble(reader, 943, 979);
     this.bridgeDepth = BinaryHelpers.ReadBinaryDouble(reader, 667, 743);
     for (int bridgeIndex = 0; bridgeIndex < bridgeTotal; bridgeIndex++) {
      PolygonShape bridge = new PolygonShape(this.scene);
      bridge.ReadFrom(reader);
      bridge.Handles(this.contours[bridge.Index()]);
      this.bridges.Add(bridge);
      bridge.Tag(this);
      bridge.RefreshBuffers();
      this.canvas.GetOverlays().Add(bridge);
     }
     return;
    case 12:
     // The count is read as a raw Int32. A value of zero or less simply skips the loop.
     int traceCount = reader.ReadInt32();
     for (int traceIndex = 0; traceIndex < traceCount; traceIndex++) {
      PathTrace trace = new PathTrace(this.scene);
      trace.Tracks(this.contours[traceIndex]);
      trace.Read(reader);
      this.traces.Add(trace);
      trace.Tag(this);
      this.canvas.GetOverlays().Add(trace);
     }
     return;
   }
  }
  /// <summary>
  /// Writes the scalar settings, point lists and contours first, then the tab, bridge and trace
  /// blocks that refer to those contours, and last the source items.
  /// </summary>
  protected override void WriteTo(BinaryWriter writer) {
   BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053474), this.outside);
   BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623721), this.offset);
   BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998880), this.offsetEditable);
   BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540082007), this.disabled);
   BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432744), this.tabHeight);
   BinaryHelper.WriteBool(writer, StringDecoder.DecryptString2(687115705), this.climbMilling);
   PolylineComparer.WritePointLists(writer, StringDecoder.DecodeString5(1434660575), this.pointLists);
   if (this.contours != null) {
    MeshExtensions.WriteNamedElements(writer, StringDecoder.DecodeString4(1467998875), this.contours);
   }
   // The count is always written, and tab data follows only when that count is positive, as the
   // reader stops at a zero count.
   BinaryHelper.WriteInt(writer, StringDecoder.DecodeString(540082006), this.tabs.Count);
   if (this.tabs.Count > 0) {
    SphereMeshBuilder.WriteDouble(writer, this.tabHeight, 32, 33);
    Diagnostics2.WriteBoolean(writer, this.tabOption, 376, 335);
    SphereMeshBuilder.WriteDouble(writer, this.tabWidth, 685, 684);
    SphereMeshBuilder.WriteDouble(writer, this.toolDiameter, 669, 668);
    foreach (LeadMarker tab in this.tabs) {
     tab.Save(writer);
    }
   }
   // The bridge block follows the same count-then-data layout as the tab block.
   BinaryHelper.WriteInt(writer, StringDecoder.Decrypt(957506226), this.bridges.Count);
   if (this.bridges.Count > 0) {
    PrioritizedPlacement.WriteInt(writer, this.bridgeCount, 416, 495);
    SphereMeshBuilder.WriteDouble(writer, this.bridgeSpacing, 265, 264);
    SphereMeshBuilder.WriteDouble(writer, this.bridgeDepth, 287, 286);
    foreach (PolygonShape bridge in this.bridges) {
     bridge.WriteTo(writer);
    }
   }
   BinaryHelper.WriteInt(writer, StringDecoder.DecryptString2(687115707), this.traces.Count);
   if (this.traces.Count > 0) {
    foreach (PathTrace trace in this.traces) {
     trace.Write(writer);
    }
   }
   // Items are written as a count followed by each item's ZOrder, which ReadFrom case 7 looks up
   // as an id.
   BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064646), this.items.Count);
   foreach (DrawingItem item in this.items) {
    writer.Write(item.ZOrder);
   }
  }

  /// <summary>
  /// Drops the cached tab paths so that the next Tessellate rebuilds them.
  /// </summary>
  public override void FlattenFacets() {
   this.tabPaths = null;
  }
  /// <summary>
  /// Without tabs, the cache is built from the traces. With tabs, it is built by merging tab shapes
  /// onto the contours. The bridge branch applies only when there are bridges and the level lies
  /// below surface plus bridge depth. Otherwise every cached path is offset in place to the level
  /// and ramped from start.
  /// </summary>
  public override List<Contour> Tessellate(double start, double level, double step, double end) {
   List<Contour> result = new List<Contour>();
   if (this.tabs.Count == 0) {
    if (this.tabPaths == null) {
     this.tabPaths = new List<Contour>();
     using (List<PathTrace>.Enumerator enumerator = this.traces.GetEnumerator()) {
      while (enumerator.MoveNext()) {
       PathTrace trace = enumerator.Current;
       this.tabPaths.Add(trace.IsActive().SplitAt(trace.Visible(), trace.Tag()));
      }
     }
    }
    if (this.bridgeCount > 0 && level < this.canvas.GetSurfaceZ() + this.bridgeDepth) {
     double bridgeTop = this.canvas.GetSurfaceZ() + this.bridgeDepth;
     for (int index = 0; index < this.contours.Count; index++) {
      // Works on a clone, so the cached path is not changed by the bridge branch.
      Contour contour = this.tabPaths[index].Clone();
      bool clockwise = this.climbMilling;
      // A flat cutter keeps the climb-milling direction; other shapes keep the path's own
      // orientation.
      if (this.cutter.GetExtraSize() != CutterShape.Flat) {
       clockwise = contour.IsClockwise();
      }
      // A single large arc is split into two arcs through a point two radii toward smaller X at
      // the same Y and Z. For example, a start at (10,0) with radius 5 gives (0,0).
      if (contour.Count == 1 && contour[0].IsLargeArc) {
       Contour circle = new Contour();
       Point3D startX = contour[0].StartPoint();
       double oppositeX = CurvePath.ExtractX(ref startX, 315, 350) - contour[0].Radius * 2.0;
       Point3D startY = contour[0].StartPoint();
       double oppositeY = ImageLibrary.GetY(ref startY, 741, 690);
       Point3D startZ = contour[0].StartPoint();
       circle.Add(new ArcEdge(contour[0].StartPoint(), contour[0].Center(), new Point3D(oppositeX, oppositeY, PrintSettings.GetPointZ(ref startZ, 87, 100)), clockwise, null));
       Point3D backX = contour[0].StartPoint();
       double backOppositeX = CurvePath.ExtractX(ref backX, 561, 596) - contour[0].Radius * 2.0;
       Point3D backY = contour[0].StartPoint();
       double backOppositeY = ImageLibrary.GetY(ref backY, 718, 665);
       Point3D backZ = contour[0].StartPoint();
       circle.Add(new ArcEdge(new Point3D(backOppositeX, backOppositeY, PrintSettings.GetPointZ(ref backZ, 552, 539)), contour[0].Center(), contour[0].StartPoint(), clockwise, null));
       contour = circle;
      }
      contour.OffsetAll(level);
      List<PolygonShape> clipped = new List<PolygonShape>();
      using (List<PolygonShape>.Enumerator enumerator = this.bridges.GetEnumerator()) {
       while (enumerator.MoveNext()) {
        PolygonShape bridge = enumerator.Current;
        // Only bridges attached to this contour are copied. Each copy is placed at the bridge's
        // anchor XY at the current level and sized by bridge spacing and tool diameter.
        if (bridge.IsActive() != this.contours[index]) {
         continue;
        }
        PolygonShape copy = new PolygonShape(this.scene);
        copy.Handles(contour);
        Point3D anchorX = bridge.Anchor();
        double x = CurvePath.ExtractX(ref anchorX, 192, 165);
        Point3D anchorY = bridge.Anchor();
        copy.Configure(new Point3D(x, ImageLibrary.GetY(ref anchorY, 647, 720), level), this.bridgeSpacing, this.toolDiameter);
        clipped.Add(copy);
       }
      }
      if (clipped.Count > 0) {
       result.AddRange(this.SplitAtPolygons(clipped, contour, level, bridgeTop));
       using (List<PolygonShape>.Enumerator enumerator = clipped.GetEnumerator()) {
        while (enumerator.MoveNext()) {
         PolygonShape copy = enumerator.Current;
         // The temporary copies exist only to split this pass and are disposed once it is split.
         copy.Dispose();
        }
       }
      } else {
       result.Add(contour);
      }
     }
     // Only the first pass ramps down from start; every later pass ramps from the bridge top.
     List<Contour> passes = new List<Contour>();
     bool isFirst = true;
     foreach (Contour pass in result) {
      if (isFirst) {
       passes.Add(this.AddRamp(pass, start, level, step, end));
       isFirst = false;
      } else {
       passes.Add(this.AddRamp(pass, bridgeTop, level, step, end));
      }
     }
     return passes;
    }
   } else if (this.tabPaths == null) {
    this.tabPaths = this.MergeArcShapes(this.tabs, this.contours);
   }
   foreach (Contour path in this.tabPaths) {
    path.OffsetAll(level);
    result.Add(this.AddRamp(path, start, level, step, end));
   }
   return result;
  }
  /// <summary>
  /// Returns the live chain list itself, so callers see later rebuilds and edits.
  /// </summary>
  public List<List<DrawingItem>> Reset() {
   return this.chains;
  }
  /// <summary>
  /// Only the text is used. byte.Parse throws for text that is not a number or lies outside 0 to
  /// 255.
  /// </summary>
  internal static byte ParseByte(string text, int key, int check) {
   return byte.Parse(text);
  }
  /// <summary>
  /// Adds the handler to the content's Closed event; the two integers are not used.
  /// </summary>
  internal static void AddClosedHandler(ManagedContent content, EventHandler handler, int key, int check) {
   content.Closed += handler;
  }
 }
}
