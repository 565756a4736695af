/*
 * Holds a drawing made of ordered layers of path nodes and manages selection, layer creation and
 * ordering, styling, copying and redraw notifications for it. The selection is a list guarded by a
 * lock on the instance, and each node's visibility flag marks whether it is in that list. Most
 * selection changes end with OnRebuilt and OnUpdated unless a batch is open. The invalidate
 * methods build a Hit describing what changed and raise Invalidated, and several of them also flip
 * UpdateSuspended, which gates the Changed, Updated and Moved events. The copy methods clone
 * nodes, tag each clone with its original, then re-point the links between clones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public class CadObject
	{
		/// <summary>
		/// Ordered layers; MoveItemUp and MoveItemDown change this order, and AttachChildren
		/// numbers nodes by it.
		/// </summary>
		protected ElementList parts;
		public ElementList Parts { get { return parts; } }

		protected BufferManager style;
		public BufferManager Style
		{
		  get { return style; }
		  // Each assignment pushes the new style to every node at once through RebuildLinks.
		  set { style = value; RebuildLinks(); }
		}

		/// <summary>
		/// When true, OnChanged, OnUpdated and OnMoved raise their events. SuspendUpdates sets it,
		/// ResumeUpdates clears it, and the constructor starts it true.
		/// </summary>
		protected bool UpdateSuspended;

		public virtual BufferFactory GetRenderer() { return null; }
		/// <summary>
		/// The selection methods keep this list in step with each node's visibility flag and change
		/// both while holding a lock on this instance.
		/// </summary>
		protected List<PathNode> selected;
		public List<PathNode> Selected { get { return selected; } }

		protected List<PathNode> PendingItems;

		protected Layer3 activeChild;

		public Layer3 ActiveChild
		{
		  get
		  {
		    // Falls back when no layer is set or the set one has left parts. An empty drawing gets
		    // a new layer from CreateItem; otherwise the first layer becomes active. ActiveChanged
		    // is not raised on this path.
		    if (activeChild == null || parts.Contains(activeChild) == false)
		    {
		      if (parts.Count == 0) activeChild = CreateItem(DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595535)) + StringDecoder.DecodeString2(417595534));
		      else activeChild = parts[0];
		    }
		    return activeChild;
		  }
		  set
		  {
		    // Raises ActiveChanged only when a different layer is assigned, whereas ActivateItem
		    // raises it every time.
		    if (activeChild != value)
		    {
		      activeChild = value;
		      if (ActiveChanged != null) ActiveChanged(this, System.EventArgs.Empty);
		    }
		  }
		}
		public BaseTool History
		{
		  get { return history; }
		  set { history = value; }
		}
		protected BaseTool history;

		public virtual Rect3D GetBounds() { return Rect3D.Empty; }

		/// <summary>
		/// Each layer's Added event increments this and its Removed event decrements it. While it
		/// is above zero, IsSuspended and HasPendingChildren return true.
		/// </summary>
		protected int PendingCount;
		/// <summary>
		/// While true, SelectItem skips its own OnRebuilt and OnUpdated calls, so a whole range
		/// reports once in EndDeferred.
		/// </summary>
		protected bool Batching;

		/// <summary>
		/// Together with FirstSelected, this is the selection as of the last Rebuilt event;
		/// OnRebuilt compares against it to skip repeated reports.
		/// </summary>
		protected int LastSelectedCount;
		protected PathNode FirstSelected;

		protected Color fillColor;
		public Color FillColor { set { fillColor = value; } }

		public int TotalChildCount()
		{
		  int count = 0;
		  foreach (Layer3 layer in parts)
		    count += layer.Count;
		  return count;
		}

		private bool orderChanged;
		public bool OrderChanged
		{
		  get { return orderChanged; }
		  set { orderChanged = value; }
		}

		protected TORVITRO.GraphicsUnit unit;
		public TORVITRO.GraphicsUnit Unit
		{
		  get { return unit; }
		  set
		  {
		    unit = value;
		    // Only two units touch the shared PathNode scale. Millimeter reads a stored setting
		    // with 0.2 as the fallback, and the enum's default value reads another setting with
		    // 0.008 as the fallback. Any other unit leaves the scale as it was.
		    if (unit == TORVITRO.GraphicsUnit.Millimeter)
		      PathNode.SetSharedScale(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681597), 0.2));
		    else if (unit == default(TORVITRO.GraphicsUnit))
		      PathNode.SetSharedScale(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659262), 0.008));
		  }
		}

		protected bool isEnabled;
		public bool IsEnabled
		{
		  get { return isEnabled; }
		  // Setting false raises no Updated event, because OnUpdated checks isEnabled after it has
		  // been assigned; setting true does raise one.
		  set { isEnabled = value; RaiseUpdated(); }
		}

		protected Document2 defaultFormat;
		public Document2 DefaultFormat
		{
		  get { return defaultFormat; }
		  set { defaultFormat = value; }
		}

		private bool isLoading;
		/// <summary>
		/// This is the next z-order identifier. ResetIdentifiers puts it back to 256, and
		/// NextIdentifier returns the current value and then increments it.
		/// </summary>
		protected static int IdCounter = 256;
		/// <summary>
		/// Returns the value before incrementing. Starting from 1, the first call returns 1 and
		/// leaves the count at 2.
		/// </summary>
		public static int IncrementLiveCount() { return LiveCount++; }
		public static void DecrementLiveCount() { LiveCount--; }
		protected static int LiveCount = 1;
		protected bool isHighlighted;
		public bool IsHighlighted { get { return isHighlighted; } }
		public static TORVITRO.Script.Script ScriptEngine;

		public event EventHandler Changed;
		public event EventHandler Updated;
		public event EventHandler Moved;
		public event EventHandler Rebuilt;
		public event ViewEventHandler ChildAdded;
		public event ViewEventHandler ChildRemoved;
		public event EventHandler Resized;
		public event HitHandler Invalidated;
		public event EventHandler Closed;
		public event EventHandler Rendered;
		public event EventHandler Measured;
		public event EventHandler ActiveChanged;
		public event EventHandler Deleted;

		public static void ResetIdentifiers() { IdCounter = 256; }
		/// <summary>
		/// Moves the counter past a reserved value only when it is below that value. For example, a
		/// counter of 256 with a value of 300 becomes 301, and a counter of 400 stays 400.
		/// </summary>
		public static void ReserveIdentifiers(int value) { if (IdCounter < value) IdCounter = value + 1; }

		public CadObject()
		{
		  isEnabled = true;
		  parts = new ElementList();
		  parts.SetOwner(this);

		  // The notification gate starts open, so Changed, Updated and Moved can fire from the
		  // first change.
		  UpdateSuspended = true;
		  selected = new List<PathNode>();

		  PendingCount = 0;

		  PendingItems = new List<PathNode>();

		  // The script engine is static and only the first instance creates it. Later instances
		  // reuse it, together with its header built around the script directory.
		  if (ScriptEngine == null)
		    {
		      ScriptEngine = new TORVITRO.Script.PythonScript();
		      ScriptEngine.Entete = StringDecoder.DecodeString4(978986914) + AppPaths.GetScriptDirectory() + StringDecoder.DecodeString4(978986913);
		    }
		}

		public static int NextIdentifier() { return IdCounter++; }
		public void AttachChildren()
		{
		  // Renumbers every node, layer by layer and then in node order, starting at 256. With
		  // layers of 2 and 3 nodes, the z-orders run from 256 to 260.
		  ResetIdentifiers();
		  foreach (Layer3 layer in parts)
		    foreach (PathNode node in layer)
		      node.SetZOrder(NextIdentifier());
		}

		public void OnDeleted()
		{
		  if (Deleted != null) Deleted(this, System.EventArgs.Empty);
		}

		public void ResetSelected()
		{
		  foreach (PathNode node in selected)
		    node.Refresh();
		}

		public void RequestRender() { OnRendered(); }
		protected virtual void OnRendered()
		{
		  if (Rendered != null) Rendered(this, System.EventArgs.Empty);
		}

		public void RequestMeasure() { OnMeasured(); }
		protected virtual void OnMeasured()
		{
		  if (Measured != null) Measured(this, System.EventArgs.Empty);
		}

		protected virtual void OnClosed(System.EventArgs e)
		{
		  if (Closed != null) Closed(this, e);
		}

		protected virtual void OnChanged(System.EventArgs e)
		{
		  if (Changed != null && UpdateSuspended) Changed(this, e);
		}

		protected virtual void OnRebuilt(System.EventArgs e)
		{
		  // Reports when the selection is empty, when its size differs from the last snapshot,
		  // when a single selected node has been replaced, or whenever more than one node is
		  // selected. The only skipped case is the same single node selected again.
		  bool changed = selected.Count == 0;
		  if (LastSelectedCount != selected.Count) changed = true;
		  else if (LastSelectedCount == 1 && FirstSelected != selected[0]) changed = true;
		  else if (LastSelectedCount > 1) changed = true;

		  if (!changed) return;

		  LastSelectedCount = selected.Count;
		  if (LastSelectedCount > 0) FirstSelected = selected[0];
		  else FirstSelected = null;

		  // Sends a selection hit carrying the node when exactly one is selected, and null
		  // otherwise, before raising Rebuilt.
		  InvalidateFirstSelected();
		  if (Rebuilt != null) Rebuilt(this, e);
		}

		protected virtual void OnUpdated(System.EventArgs e)
		{
		  // Needs both the open gate and isEnabled, so a disabled object raises no Updated events.
		  if (Updated != null && UpdateSuspended && isEnabled) Updated(this, e);
		}

		protected virtual void OnMoved(System.EventArgs e)
		{
		  if (Moved != null && UpdateSuspended) Moved(this, e);
		}

		protected virtual void OnChildAdded(Layer3 layer)
		{
		  if (ChildAdded == null) return;
		  ViewEventArgs args = new ViewEventArgs();
		  args.Payload = layer;
		  ChildAdded(this, args);
		}

		protected virtual void OnChildRemoved(Layer3 layer)
		{
		  if (ChildRemoved == null) return;
		  ViewEventArgs args = new ViewEventArgs();
		  args.Payload = layer;
		  ChildRemoved(this, args);
		}

		public void SuspendUpdates() { UpdateSuspended = true; }
		public void ResumeUpdates() { UpdateSuspended = false; }
		public void Undo() { history.Undo(); }
		public void Redo() { history.Redo(); }

		protected virtual void OnResized(System.EventArgs e)
		{
		  if (Resized != null) Resized(this, e);
		}

		protected virtual void OnInvalidated(Hit hit)
		{
		  if (Invalidated != null) Invalidated(this, hit);
		}

		/// <summary>
		/// A full, non-partial invalidation that opens the gate before raising Invalidated. The
		/// partial Layout, Style and Content variants below close the gate instead.
		/// </summary>
		public void Invalidate()
		{
		  Hit hit = new Hit();
		  hit.Partial = false;
		  SuspendUpdates();
		  OnInvalidated(hit);
		}

		public void InvalidateLayout()
		{
		  Hit hit = new Hit();
		  hit.LayoutChanged = true;
		  hit.Partial = true;
		  ResumeUpdates();
		  OnInvalidated(hit);
		}

		public void InvalidateStyle()
		{
		  Hit hit = new Hit();
		  hit.StyleChanged = true;
		  hit.Partial = true;
		  ResumeUpdates();
		  OnInvalidated(hit);
		}

		public void InvalidateContent()
		{
		  Hit hit = new Hit();
		  hit.ContentChanged = true;
		  hit.Partial = true;
		  ResumeUpdates();
		  OnInvalidated(hit);
		}

		/// <summary>
		/// Builds the same layout hit as InvalidateLayout, adds the message, and leaves
		/// UpdateSuspended unchanged.
		/// </summary>
		public void InvalidateMessage(string message)
		{
		  Hit hit = new Hit();
		  hit.LayoutChanged = true;
		  hit.Partial = true;
		  hit.Message = message;
		  OnInvalidated(hit);
		}

		/// <summary>
		/// Behaves like InvalidateMessage, but closes the gate first when resume is true.
		/// </summary>
		public void InvalidateMessageWithFlag(string message, bool resume)
		{
		  Hit hit = new Hit();
		  hit.LayoutChanged = true;
		  hit.Partial = true;
		  hit.Message = message;
		  if (resume) ResumeUpdates();
		  OnInvalidated(hit);
		}

		/// <summary>
		/// Leaves the gate unchanged. A null name is passed through to the hit as is.
		/// </summary>
		public void InvalidateNamed(string name = null)
		{
		  Hit hit = new Hit();
		  hit.Partial = true;
		  hit.Name = name;
		  OnInvalidated(hit);
		}

		public void InvalidateWith(Hit hit) { OnInvalidated(hit); }

		/// <summary>
		/// This hit and the appearance hit below leave Partial unset and do not touch the gate.
		/// </summary>
		public void InvalidateGeometry()
		{
		  Hit hit = new Hit();
		  hit.GeometryChanged = true;
		  OnInvalidated(hit);
		}

		public void InvalidateFirstSelected()
		{
		  Hit hit = new Hit();
		  hit.SelectionChanged = true;
		  if (selected.Count == 1) hit.Element = selected[0];
		  else hit.Element = null;
		  OnInvalidated(hit);
		}

		public void InvalidateAppearance()
		{
		  Hit hit = new Hit();
		  hit.AppearanceChanged = true;
		  OnInvalidated(hit);
		}

		protected void RebuildLinks()
		{
		  List<PathNode> linked = new List<PathNode>();

		  foreach (Layer3 layer in parts)
		    foreach (PathNode node in layer)
		      {
			ShapeKind kind = node.GetAnchor();
			// Nodes of these four kinds are set aside and restyled after all other nodes, so every
			// plain node already has the new style before any of them is updated.
			if (kind == ShapeKind.MeshGroup || kind == ShapeKind.Measure || kind == ShapeKind.Folder || kind == ShapeKind.AngularDimension)
			  {
			    linked.Add(node);
			    continue;
			  }

			node.SetStyle(style);
		      }

		  foreach (PathNode node in linked)
		    node.SetStyle(style);

		  ShapeMarker.ReleaseBuffer();
		}

		/// <summary>
		/// Replaces the selection with every node of every layer and marks each one visible. The
		/// events are raised after the lock is released.
		/// </summary>
		public void RefreshSelection()
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);

		      selected.Clear();
		      foreach (Layer3 layer in parts)
			foreach (PathNode node in layer)
			  {
			    node.SetIsVisible(true);
			    selected.Add(node);
			  }
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }

		  OnRebuilt(System.EventArgs.Empty);
		  OnUpdated(System.EventArgs.Empty);
		}

		public void ClearSelection()
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);

		      // Only the visibility flags change under the lock; the list is emptied and the
		      // events are raised after it is released.
		      foreach (PathNode node in selected)
			node.SetIsVisible(false);
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }

		  selected.Clear();
		  OnRebuilt(System.EventArgs.Empty);
		  OnUpdated(System.EventArgs.Empty);
		}
		/// <summary>
		/// Same as ClearSelection except that OnRebuilt is not called, so Rebuilt is not raised and
		/// the stored last-selection snapshot stays as it was.
		/// </summary>
		public void RemoveSelectionSilently()
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);

		      foreach (PathNode node in selected)
			node.SetIsVisible(false);
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }

		  selected.Clear();
		  OnUpdated(System.EventArgs.Empty);
		}

		public void BeginDeferred() { Batching = true; }
		public void EndDeferred()
		{
		  // Reports every time, even when the batch selected nothing.
		  Batching = false;
		  OnRebuilt(System.EventArgs.Empty);
		  OnUpdated(System.EventArgs.Empty);
		}

		public void SelectItem(PathNode node)
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);

		      // The visibility flag doubles as membership, so selecting an already selected node
		      // adds no duplicate.
		      if (!node.GetIsVisible())
			{
			  node.SetIsVisible(true);
			  selected.Add(node);
			}
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }
		  if (!Batching)
		    {
		      OnRebuilt(System.EventArgs.Empty);
		      OnUpdated(System.EventArgs.Empty);
		    }
		}

		public void SelectRange(List<PathNode> nodes)
		{
		  // Batching makes OnRebuilt and OnUpdated run once for the whole list rather than once
		  // per node. An empty list still reports once.
		  BeginDeferred();
		  foreach (PathNode node in nodes)
		    SelectItem(node);

		  EndDeferred();
		}

		public void SelectLinkedItems(LinkedList<PathNode> nodes)
		{
		  BeginDeferred();
		  foreach (PathNode node in nodes)
		    SelectItem(node);
		  EndDeferred();
		}
		/// <summary>
		/// Reports through OnRebuilt and OnUpdated even when the node was not selected.
		/// </summary>
		public void DeselectItem(PathNode node)
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);
		      if (node.GetIsVisible())
			{
			  node.SetIsVisible(false);
			  selected.Remove(node);
			}
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }
		  OnRebuilt(System.EventArgs.Empty);
		  OnUpdated(System.EventArgs.Empty);
		}

		public void RaiseUpdated() { OnUpdated(System.EventArgs.Empty); }

		public void StartBackgroundLoad()
		{
		  // Only one worker runs at a time. A call made while isLoading is set returns without
		  // queuing anything.
		  if (isLoading) return;
		  isLoading = true;
		  BackgroundWorker worker = new BackgroundWorker();
		  worker.DoWork += new DoWorkEventHandler(DoBackgroundWork);
		  worker.RunWorkerAsync();
		}

		protected virtual void OnWorkFinished()
		{
		}

		/// <summary>
		/// Runs on the BackgroundWorker's thread, so ResetAll and any OnWorkFinished override
		/// execute off the caller's thread. isLoading is cleared only after both return.
		/// </summary>
		private void DoBackgroundWork(object sender, DoWorkEventArgs e)
		{
		  parts.ResetAll();
		  OnWorkFinished();
		  isLoading = false;
		}

		public void AddItem()
		{
		  // Only an empty drawing gets a default layer, and it becomes active through the setter,
		  // which raises ActiveChanged.
		  if (parts.Count != 0) return;
		  ActiveChild = CreateItem(DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659263)) + StringDecoder.DecodeString3(1596659248));
		}

		public Layer3 CreateItem(string name)
		{
		  int index = 0;
		  // A null name, or the cached placeholder name, gets an automatic name: a translated
		  // prefix followed by a number starting at the layer count plus one. With two layers it
		  // tries 3, and if that name is taken, then 4, and so on.
		  if (name == null || name == StringDecoder.ResolveCachedString(1265196957))
		    {
		      index = parts.Count + 1;
		      name = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533236)) + StringDecoder.DecodeString(1390533239) + index.ToString();
		      while (parts.ContainsElement(name))
			{
			  index = index + 1;
			  name = DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062888)) + StringDecoder.DecryptString(428062856) + index.ToString();
			}
		    }

		  // An existing layer with this name is returned without new handlers or events, but it
		  // still gets the default pattern below.
		  Layer3 layer = parts.FindElement(name);
		  if (layer == null)
		    {
		      layer = new Layer3(this, name);
		      layer.Added += new ShapeEventHandler(HandleChildStarted);
		      layer.Removed += new ShapeEventHandler(HandleChildStopped);

		      // Only the first ten layers get a colour from the settings, keyed by the prefix plus
		      // the new position (1 to 10), with a named stroke colour as the fallback. Later
		      // layers are black.
		      if (parts.Count < 10)
			{
			  if (PropertyBag2.Instance != null)
			    layer.FillColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString(1390533238) + (parts.Count + 1).ToString(), StrokeRenderer.SelectNamedColor(379, 328));
			  else
			    layer.FillColor = Color.FromRgb(112, 48, 160);
			}
		      else layer.FillColor = Colors.Black;

		      parts.AddLayer(layer);
		      OnChildAdded(layer);
		      OnChanged(System.EventArgs.Empty);
		    }

		  layer.Pattern = defaultFormat;

		  return layer;
		}
		public Layer3 AdoptItem(Layer3 layer)
		{
		  // The layer is added as given; its name is not checked against existing layers.
		  layer.Pattern = defaultFormat;

		  layer.Added += new ShapeEventHandler(HandleChildStarted);
		  layer.Removed += new ShapeEventHandler(HandleChildStopped);

		  foreach (PathNode node in layer)
		    {
		      // Only enabled nodes take the layer's fill colour; disabled nodes keep their own.
		      if (!node.GetEnabled()) continue;
		      node.SetFillColor(layer.FillColor);
		    }

		  parts.AddLayer(layer);
		  OnChildAdded(layer);
		  OnChanged(System.EventArgs.Empty);

		  return layer;
		}
		public void SelectNamedItem(string name)
		{
		  // Empties the named layer, unhooks its Added and Removed handlers and takes it out of
		  // parts. An unknown name does nothing. Unsubscribing with new delegate instances works
		  // because delegates compare equal by target and method.
		  Layer3 layer = parts.FindElement(name);
		  if (layer == null) return;
		  layer.ClearAll();
		  layer.Added -= new ShapeEventHandler(HandleChildStarted);
		  layer.Removed -= new ShapeEventHandler(HandleChildStopped);
		  parts.RemoveElement(layer);
		  OnChildRemoved(layer);
		  OnChanged(System.EventArgs.Empty);
		}

		public void ActivateItem(Layer3 layer)
		{
		  // Sets the layer directly and always raises ActiveChanged, without checking that the
		  // layer belongs to parts.
		  activeChild = layer;
		  if (ActiveChanged != null) ActiveChanged(this, System.EventArgs.Empty);
		}

		public void RemoveSelected()
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);

		      List<PathNode> group = new List<PathNode>();
		      int index = 0;

		      RequestRender();

		      // Groups the selection by host canvas and hands each group to that canvas's
		      // AddRange, emptying the selection. For [a(L1), b(L2), c(L1)]: a starts a group, b
		      // differs so index becomes 1, c joins, and [a, c] goes to L1. Then b alone goes to
		      // L2.
		      while (selected.Count > 0)
			{
			  if (group.Count == 0)
			    {
			      group.Add(selected[0]);
			      selected.RemoveAt(0);
			      index = 0;
			    }
			  else if (group[0].GetHostCanvas() == selected[index].GetHostCanvas())
			    {
			      group.Add(selected[index]);
			      selected.RemoveAt(index);
			    }
			  else
			    index++;

			  // A group is flushed only after the scan index has passed the end of what remains. A
			  // group whose first node has no host canvas is dropped.
			  if (index < selected.Count) continue;

			  if (group[0].GetHostCanvas() != null) group[0].GetHostCanvas().AddRange(group);
			  group.Clear();
			}

		      RequestMeasure();
		      StartBackgroundLoad();
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }

		  OnUpdated(System.EventArgs.Empty);
		}

		/// <summary>
		/// Uses the same grouping as RemoveSelected on the given list, which is emptied in the
		/// process.
		/// </summary>
		public void RemoveItemsFrom(List<PathNode> nodes)
		{
		  CadObject lockTarget = this;
		  bool lockTaken = false;
		  try
		    {
		      Monitor.Enter(lockTarget, ref lockTaken);

		      List<PathNode> group = new List<PathNode>();
		      int index = 0;

		      RequestRender();

		      while (nodes.Count > 0)
			{
			  if (group.Count == 0)
			    {
			      group.Add(nodes[0]);
			      nodes.RemoveAt(0);
			      index = 0;
			    }
			  else if (group[0].GetHostCanvas() == nodes[index].GetHostCanvas())
			    {
			      group.Add(nodes[index]);
			      nodes.RemoveAt(index);
			    }
			  else
			    index++;

			  if (index < nodes.Count) continue;

			  if (group[0].GetHostCanvas() != null) group[0].GetHostCanvas().AddRange(group);
			  group.Clear();
			}

		      RequestMeasure();
		      StartBackgroundLoad();
		    }
		  finally
		    {
		      if (lockTaken) Monitor.Exit(lockTarget);
		    }

		  OnUpdated(System.EventArgs.Empty);
		}

		public void DetachItem(PathNode node)
		{
		  // The node must have a host canvas, because it is called without a null check.
		  node.GetHostCanvas().Detach(node);
		  StartBackgroundLoad();
		  OnUpdated(System.EventArgs.Empty);
		}

		public void ApplyToSelection(Layer3 layer) { ApplyToItems(layer, selected); }
		public void ApplyToItems(Layer3 layer, List<PathNode> nodes)
		{
		  // Closes the gate while nodes move between layers; Invalidate reopens it at the end.
		  InvalidateLayout();
		  RequestRender();
		  // Iterates over a copy, so the loop does not fail if ApplyHostCanvas alters the list
		  // passed in, such as the live selection.
		  List<PathNode> copy = new List<PathNode>(nodes);
		  foreach (PathNode node in copy)
		    node.ApplyHostCanvas(layer);
		  RequestMeasure();
		  Invalidate();
		}

		/// <summary>
		/// These handlers are attached to each layer by CreateItem and AdoptItem and keep
		/// PendingCount in step.
		/// </summary>
		protected virtual void HandleChildStarted(object sender, ShapeEventArgs e) { PendingCount++; }
		protected virtual void HandleChildStopped(object sender, ShapeEventArgs e) { PendingCount--; }
		protected virtual void HandleChildChanged(object sender, System.EventArgs e) { StartBackgroundLoad(); }
		protected virtual void HandleChildFinished(object sender, System.EventArgs e) {}
		public virtual void OnLoaded() {}

		/// <summary>
		/// Returns clones of the given nodes, with plain nodes first and the four linked kinds
		/// after. The input list is not modified.
		/// </summary>
		public List<PathNode> SplitByKind(List<PathNode> nodes)
		{
		  List<PathNode> source = new List<PathNode>(nodes);
		  List<PathNode> result = new List<PathNode>(), plain = new List<PathNode>(), linked = new List<PathNode>();

		  foreach (PathNode original in source)
		    {
		      PathNode copy = (PathNode)original.Clone();

		      // Each clone carries its original as a tag; FindCopy uses that tag later to map
		      // original references to clones.
		      copy.SetTag(original);

		      ShapeKind kind = copy.GetAnchor();
		      if (kind == ShapeKind.MeshGroup || kind == ShapeKind.Measure || kind == ShapeKind.Folder || kind == ShapeKind.AngularDimension)
			linked.Add(copy);
		      else
			plain.Add(copy);

		      ControlHelpers.Initialize();
		    }

		  result.AddRange(plain);
		  result.AddRange(linked);

		  foreach (PathNode copy in plain)
		    {
		      if (copy.IsHitTestable())
			{
			  // Links are re-pointed to the matching clone. A link to a node outside the copied
			  // list becomes null, because FindCopy finds no clone for it.
			  copy.SetParent(FindCopy(result, ((PathNode)copy.GetTag()).GetParent()));
			  copy.SetPendingParent(FindCopy(result, ((PathNode)copy.GetTag()).GetPendingParent()));
			  copy.Finish();
			}
		      ControlHelpers.Initialize();
		    }

		  foreach (PathNode copy in linked)
		    {
		      if (copy.GetAnchor() == ShapeKind.MeshGroup)
			{
			  // The clone's item list is cleared and rebuilt from the clones of the source's
			  // items, in source order. Items that were not copied are left out.
			  MeshGroup meshSource = (MeshGroup)copy.GetTag();
			  ((MeshGroup)copy).IsRedrawPending().Clear();
			  ((MeshGroup)copy).SetItems(FindCopies(result, meshSource.IsRedrawPending()));
			  copy.Finish();
			  copy.Invalidate();
			}
		      if (copy.GetAnchor() == ShapeKind.Measure)
			{
			  MeasureAnnotation measureSource = (MeasureAnnotation)copy.GetTag();
			  ((MeasureAnnotation)copy).SetFirstElement(FindCopy(result, measureSource.IsInitialized()));
			  ((MeasureAnnotation)copy).SetSecondElement(FindCopy(result, measureSource.IsRedrawPending()));
			  copy.Finish();
			}
		      if (copy.GetAnchor() == ShapeKind.Folder)
			{
			  RadialDimension folderSource = (RadialDimension)copy.GetTag();
			  ((RadialDimension)copy).SetTarget(FindCopy(result, folderSource.IsInitialized()));
			  copy.Finish();
			}
		      if (copy.GetAnchor() == ShapeKind.AngularDimension)
			{
			  AngleDimensionNode dimensionSource = (AngleDimensionNode)copy.GetTag();
			  ((AngleDimensionNode)copy).SetStartEdge(FindCopy(result, dimensionSource.GetSharedScale()));
			  ((AngleDimensionNode)copy).SetEndEdge(FindCopy(result, dimensionSource.IsOutlineVisible()));
			  copy.Finish();
			}
		      ControlHelpers.Initialize();
		    }

		  return result;
		}

		public List<Layer3> GroupSelectedItems() { return GroupItems(selected); }
		public List<Layer3> GroupItems(List<PathNode> nodes)
		{
		  // Maps each source layer to a single clone of it, made the first time one of its nodes
		  // appears.
		  Dictionary<Layer3, Layer3> layerCopies = new Dictionary<Layer3, Layer3>();
		  List<PathNode> source = new List<PathNode>(nodes);
		  List<PathNode> all = new List<PathNode>(), plain = new List<PathNode>(), linked = new List<PathNode>();
		  foreach (PathNode original in source)
		    {
		      if (layerCopies.ContainsKey(original.GetHostCanvas()) == false)
			layerCopies[original.GetHostCanvas()] = (Layer3)original.GetHostCanvas().Clone();

		      PathNode copy = (PathNode)original.Clone();

		      copy.SetTag(original);

		      ShapeKind kind = copy.GetAnchor();
		      if (kind == ShapeKind.MeshGroup || kind == ShapeKind.Measure || kind == ShapeKind.Folder || kind == ShapeKind.AngularDimension)
			linked.Add(copy);
		      else
			plain.Add(copy);

		      ControlHelpers.Initialize();
		    }

		  all.AddRange(plain);
		  all.AddRange(linked);

		  foreach (PathNode copy in plain)
		    {
		      if (copy.IsHitTestable())
			{
			  copy.SetParent(FindCopy(all, ((PathNode)copy.GetTag()).GetParent()));
			  copy.SetPendingParent(FindCopy(all, ((PathNode)copy.GetTag()).GetPendingParent()));
			  copy.Finish();
			}
		      ControlHelpers.Initialize();
		    }

		  foreach (PathNode copy in linked)
		    {
		      if (copy.GetAnchor() == ShapeKind.MeshGroup)
			{
			  MeshGroup meshSource = (MeshGroup)copy.GetTag();
			  ((MeshGroup)copy).IsRedrawPending().Clear();
			  ((MeshGroup)copy).SetItems(FindCopies(all, meshSource.IsRedrawPending()));
			  copy.Finish();
			  copy.Invalidate();
			}
		      if (copy.GetAnchor() == ShapeKind.Measure)
			{
			  MeasureAnnotation measureSource = (MeasureAnnotation)copy.GetTag();
			  ((MeasureAnnotation)copy).SetFirstElement(FindCopy(all, measureSource.IsInitialized()));
			  ((MeasureAnnotation)copy).SetSecondElement(FindCopy(all, measureSource.IsRedrawPending()));
			  copy.Finish();
			}
		      if (copy.GetAnchor() == ShapeKind.Folder)
			{
			  RadialDimension folderSource = (RadialDimension)copy.GetTag();
			  ((RadialDimension)copy).SetTarget(FindCopy(all, folderSource.IsInitialized()));
			  copy.Finish();
			}
		      if (copy.GetAnchor() == ShapeKind.AngularDimension)
			{
			  AngleDimensionNode dimensionSource = (AngleDimensionNode)copy.GetTag();
			  ((AngleDimensionNode)copy).SetStartEdge(FindCopy(all, dimensionSource.GetSharedScale()));
			  ((AngleDimensionNode)copy).SetEndEdge(FindCopy(all, dimensionSource.IsOutlineVisible()));
			  copy.Finish();
			}
		      ControlHelpers.Initialize();
		    }

		  List<Layer3> result = new List<Layer3>();

		  // The result holds one cloned layer per distinct source layer, in the dictionary's
		  // enumeration order.
		  foreach (KeyValuePair<Layer3, Layer3> pair in layerCopies)
		    {
		      result.Add(pair.Value);
		    }

		  // Within each cloned layer, plain clones are appended before linked ones, whatever their
		  // original order.
		  foreach (PathNode copy in plain)
		    {
		      layerCopies[((PathNode)copy.GetTag()).GetHostCanvas()].AddLast(copy);
		    }

		  foreach (PathNode copy in linked)
		    {
		      layerCopies[((PathNode)copy.GetTag()).GetHostCanvas()].AddLast(copy);
		    }

		  return result;
		}

		protected List<Layer3> Highlighted = new List<Layer3>();

		/// <summary>
		/// A linear search by tag. A null original returns null, as does an original with no clone.
		/// </summary>
		private PathNode FindCopy(List<PathNode> copies, PathNode original)
		{
		  if (original == null) return null;

		  foreach (PathNode copy in copies)
		    {
		      if ((PathNode)copy.GetTag() != original) continue;
		      return copy;
		    }
		  return null;
		}

		/// <summary>
		/// Keeps the order of the originals, takes the first matching clone for each, and skips
		/// originals that have no clone.
		/// </summary>
		private List<PathNode> FindCopies(List<PathNode> copies, List<PathNode> originals)
		{
		  List<PathNode> result = new List<PathNode>();
		  foreach (PathNode original in originals)
		    {
		      foreach (PathNode copy in copies)
			{
			  if ((PathNode)copy.GetTag() != original) continue;
			  result.Add(copy);
			  break;
			}
		    }
		  return result;
		}

		public static Rect ComputeBounds(List<PathNode> nodes)
		{
		  // An empty list gives a default Rect at the origin with zero size. Otherwise the bounds
		  // grow by union, one node at a time.
		  if (nodes.Count <= 0) return new Rect();
		  Rect bounds = nodes[0].ComputeBounds();
		  for (int i = 1; i < nodes.Count; i++)
		    bounds.Union(nodes[i].ComputeBounds());
		  return bounds;
		}

		public int[] MoveItemUp(Layer3 layer)
		{
		  int index = parts.IndexOf(layer);
		  // Returns the old and new positions, for example [2, 1] for the third layer. It returns
		  // an empty array for the first layer or a layer that is not found.
		  if (index > 0 && index < parts.Count)
		    {
		      Layer3 moved = parts[index];
		      parts.RemoveAt(index);
		      parts.Insert(index - 1, moved);
		      orderChanged = true;
		      return new int[2] { index, index - 1 };
		    }
		  else
		    return new int[0];
		}
		public int[] MoveItemDown(Layer3 layer)
		{
		  int index = parts.IndexOf(layer);
		  if (index >= 0)
		    {
		      // The last layer cannot move down and gets an empty array. Otherwise, index 1
		      // returns [1, 2].
		      if (index >= parts.Count - 1) return new int[0];
		      Layer3 moved = parts[index];
		      parts.RemoveAt(index);
		      parts.Insert(index + 1, moved);
		      orderChanged = true;
		      return new int[2] { index, index + 1 };
		    }
		  else
		    return new int[0];
		}
		public bool MoveBefore(PathNode node)
		{
		  Layer3 layer = node.GetHostCanvas();

		  // Swaps the node with its predecessor inside its layer. For example, A, B, C with C
		  // moved gives A, C, B, and moving the first node returns false. The node is re-added as
		  // a new linked-list node.
		  LinkedListNode<PathNode> current = layer.Find(node);
		  if (current.Previous == null) return false;
		  LinkedListNode<PathNode> previous = current.Previous;
		  layer.Remove(current);
		  layer.AddBefore(previous, current.Value);
		  return true;
		}

		public bool MoveAfter(PathNode node)
		{
		  Layer3 layer = node.GetHostCanvas();

		  LinkedListNode<PathNode> current = layer.Find(node);
		  // The mirror of MoveBefore. For example, A, B, C with A moved gives B, A, C, and moving
		  // the last node returns false.
		  if (current.Next == null) return false;
		  LinkedListNode<PathNode> next = current.Next;
		  layer.Remove(current);
		  layer.AddAfter(next, current.Value);
		  return true;
		}

		public virtual void OnLabelChanged(string label) { }
		public void RenderTo(XGraphics graphics, double scale, Rect area) { parts.Draw(graphics, scale, area); }
		public virtual void OnActivated() { }
		public virtual void OnDeactivated() { }
		public virtual void OnItemsChanged(List<PathNode> nodes) { }

		public static double EvaluateOrDefault(object expression, double fallback)
		{
		  try
		    {
		      // Runs the expression through the shared script engine and converts the result. Any
		      // exception, from the script or the conversion, returns the fallback.
		      object result = SvgImporter.ExecuteScript(ScriptEngine, ChangeNotifyingCollection.ItemToString(expression, 237, 151), 427, 437);
		      return ValueConverter.ToDouble(result, fallback);
		    }
		  catch { return fallback; }
		}

		public List<PathNode> GetAllNodes() { return FilterNodes(selected); }
		/// <summary>
		/// The base class returns empty lists from all four filters, so the Get methods yield
		/// nothing unless a subclass overrides them.
		/// </summary>
		public virtual List<PathNode> FilterNodes(List<PathNode> nodes) { return new List<PathNode>(); }
		public List<PathNode> GetPrimitives() { return FilterPrimitives(selected); }
		public virtual List<PathNode> FilterPrimitives(List<PathNode> nodes) { return new List<PathNode>(); }
		public List<PathNode> GetGroups() { return FilterGroups(selected); }
		public virtual List<PathNode> FilterGroups(List<PathNode> nodes) { return new List<PathNode>(); }
		public List<PathNode> GetTexts() { return FilterTexts(selected); }
		public virtual List<PathNode> FilterTexts(List<PathNode> nodes) { return new List<PathNode>(); }

		public void BeginHighlight()
		{
		  // Repeated calls do nothing until EndHighlight. Layers that were already locked are
		  // remembered, and all others are locked.
		  if (isHighlighted) return;
		  isHighlighted = true;
		  Highlighted.Clear();
		  foreach (Layer3 layer in parts)
		    {
		      if (layer.IsLocked)
			Highlighted.Add(layer);
		      else
			layer.IsLocked = true;
		    }
		}

		public void EndHighlight()
		{
		  // Unlocks only the layers that BeginHighlight locked, so layers locked beforehand stay
		  // locked.
		  foreach (Layer3 layer in parts)
		    {
		      if (Highlighted.Contains(layer)) continue;
		      layer.IsLocked = false;
		    }
		  isHighlighted = false;
		}

		/// <summary>
		/// This and the other selection getters below return the live list itself, so changes made
		/// through it bypass the lock and events.
		/// </summary>
		public List<PathNode> GetSelected() { return selected; }

		public List<PathNode> GetSelectedList() { return selected; }

		public List<PathNode> GetQueuedItems() { return PendingItems; }

		public Layer3 GetActiveChild() { return ActiveChild; }

		public void DeselectAll() { ClearSelection(); }

		public void SelectNode(PathNode node) { SelectItem(node); }

		public void DeselectNode(PathNode node) { DeselectItem(node); }

		public void BeginBatch() { BeginDeferred(); }

		public void EndBatch() { EndDeferred(); }

		/// <summary>
		/// Busy while children are still being worked on in the background.
		/// </summary>
		public bool IsSuspended() { return PendingCount > 0; }

		public bool HasPendingChildren() { return PendingCount > 0; }

		public void Update() { RequestRender(); }

		public List<PathNode> GetSelectedNodes() { return selected; }

		public List<Layer3> GetLayers() { return parts; }
	}
}
