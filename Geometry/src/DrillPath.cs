/*
 * Builds and manages the toolpath for one target shape: a marker for the point-style hole
 * operations, or circles, concentric offset rings or a spiral around a circular target.
 * UpdateLinks is the central rebuild: it refreshes tool values through OnRemoved, dispatches on
 * the operation to a Build method that fills pointLists (preview polylines) and paths (cutting
 * segments), and then UpdateBounds turns the point lists into colored render segments with
 * direction markers. For the four profile and offset operations it also regenerates the pattern,
 * connector and outline overlays that sit on those paths. Parameters are exposed by index through
 * GetParam, GetParamName and TrySetParam, and they are persisted as named fields by OnWriteExtra
 * and OnReadExtra. Slice and Split pick the part of paths before or after finishStart, and
 * BuildPaths turns paths or their overlays into depth-scaled, trimmed segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

using TORVITRO;
using TORVITRO.Cam;
using PririTra;
using PririTra.Script;
using System.Xml;
using System.IO;
using TORVITRO.Motion;


namespace Geometry
{
  /// <summary>
  /// One toolpath element tied to a single target shape; the operation field decides whether it
  /// shows a drill-point marker or generates circular passes, and the element rebuilds itself
  /// whenever the shape, tool, clearance or a parameter changes.
  /// </summary>
  public class DrillPath : SketchElement
  {
    /// <summary>
    /// Maps each persisted field name to the case number used in OnReadExtra; it is static, so
    /// every instance shares it, and it is built once on the first read that supplies a name.
    /// </summary>
    private static Dictionary<string, int> readKeys;

    /// <summary>
    /// Chooses the builder that UpdateLinks runs and the branch BuildPaths takes; the constructor
    /// starts it at Drilling.
    /// </summary>
    private DrillOperation operation;

    /// <summary>
    /// Returns the stored operation without any side effect; the setter overload below is the one
    /// that updates the visual and notifies the stroke.
    /// </summary>
    public new DrillOperation Page()
    {
      return this.operation;
    }

    /// <summary>
    /// Routes through ApplyOperation, so the marker state is updated and Stroke.ElementChanged
    /// fires only when the value actually differs.
    /// </summary>
    public void Page(DrillOperation value)
    {
      this.ApplyOperation(value);
    }

    /// <summary>
    /// titleValue, spare1 and spare2 are only read from and written to the stream in this class;
    /// titleValue is also returned by Title.
    /// </summary>
    private double titleValue;
    private double spare1;
    private double spare2;

    public new double Title()
    {
      return this.titleValue;
    }

    /// <summary>
    /// The shape the element is built on. Its renderer's delete, remove and change events are wired
    /// through AttachShape, and the circle-based builders cast it to RoundHandle.
    /// </summary>
    private Shape2 target;

    /// <summary>
    /// Goes through AttachShape, which swaps the event subscriptions and always rebuilds, even when
    /// the same shape is passed again.
    /// </summary>
    public void SetTarget(Shape2 shape)
    {
      this.AttachShape(shape);
    }

    /// <summary>
    /// Returns the hole location: for an arc the second entry of Points2 (index 1), for any other
    /// layout the first point. Only the Target operation gets the element's depth applied to the
    /// point, so the other operations return the shape's own coordinates.
    /// </summary>
    public new Point3D Stroke2()
    {
      Point3D point = default(Point3D);
      if (this.target.Layout() == ShapeKind.Arc)
      {
        point = this.target.Points2()[1];
      }
      else
      {
        point = this.target.Points2().GetFirst();
      }
      if (this.operation == DrillOperation.Target)
      {
        ItemListView.SetDepth(ref point, this.depth, 643, 691);
      }
      return point;
    }

    /// <summary>
    /// pointLists holds one preview polyline per pass, slots the render segments created from them
    /// by Material, adorners the direction arrows, and visual the drill-point marker, which is null
    /// for the circle-based operations.
    /// </summary>
    private List<PointList> pointLists;
    private List<BufferSlot> slots;
    private List<LineAdorner> adorners;
    private ShapeVisual visual;

    /// <summary>
    /// Cut direction. It starts from a boolean setting, is replaced by the tool's corner kind
    /// inside the builders, and can be set directly through parameter 1.
    /// </summary>
    private bool clockwise;

    /// <summary>
    /// Returns the isVisible field that parameter 10 sets and the stream stores; OnEditBegin and
    /// OnPrepare check the inherited IsVisible property instead.
    /// </summary>
    public new bool IsVisible2()
    {
      return this.isVisible;
    }

    /// <summary>
    /// Picks SpiralOutside only when a spiral is requested and the target is a circle, and Drilling
    /// in every other case, including a null target. It writes the field directly, so there is no
    /// stroke notification and no rebuild until UpdateLinks runs.
    /// </summary>
    public void UpdateOperation(bool spiral)
    {
      if (spiral && this.target != null && this.target.Layout() == ShapeKind.Circle)
      {
        this.operation = DrillOperation.SpiralOutside;
      }
      else
      {
        this.operation = DrillOperation.Drilling;
      }
    }

    /// <summary>
    /// paths holds the cutting segments, one SegmentPath per pass. finishStart is the index of the
    /// first path in the finishing range, and 0 means the passes are not split. rangeStart and
    /// rangeEnd form the half-open range that Slice and Split set for the spiral branch of
    /// BuildPaths.
    /// </summary>
    private List<SegmentPath> paths;
    private int finishStart;
    private int rangeStart;
    private int rangeEnd;

    /// <summary>
    /// stepOver is the first radial step for offset rings and the margin for spirals, and it falls
    /// back to half the tool diameter when the tool feed is 0. resolution is the spacing passed to
    /// CurveMath.SpiralPoints. finishAllowance is the material held back on an inside offset.
    /// clearance, when above 0, makes the builders add an extra pass.
    /// </summary>
    private double stepOver;
    private double resolution;
    private double finishAllowance;
    private double clearance;
    private double allowance;
    private List<ArcPattern> patterns;

    /// <summary>
    /// Segments built on the first BuildPaths call and reused until OnBeforeSave sets this to null.
    /// </summary>
    private List<SegmentPath> cachedPaths;

    /// <summary>
    /// patternHeight above 0 switches on the ArcPattern overlays and switches off the outlines.
    /// patternWidth and patternFlag are passed to LayoutHandles. depth is the stroke depth plus
    /// CurveMath.Epsilon.
    /// </summary>
    private double patternHeight;
    private bool patternFlag;
    private double patternWidth;
    private double toolDiameter;
    private double depth;
    private bool isVisible;

    /// <summary>
    /// connectorCount above 0 switches on connectors. connectorSpacing defaults to twice the tool
    /// diameter, and connectorHeight defaults to the tool diameter and is added to the stroke's top
    /// Z in BuildPaths.
    /// </summary>
    private int connectorCount;
    private double connectorSpacing;
    private double connectorHeight;
    private List<RouteConnector2> connectors;
    private List<PathOutline> outlines;

    /// <summary>
    /// The MillTool found in ToolLibrary under the stroke's tool name; OnRemoved refreshes it and
    /// copies its values into the fields above.
    /// </summary>
    private MillTool tool;

    /// <summary>
    /// Starts as a Drilling element with empty lists and no target, so nothing is built until a
    /// shape is attached.
    /// </summary>
    public DrillPath(GeometryManager material)
      : base(material)
    {
      this.Kind = OperationKind.Drill;

      this.operation = DrillOperation.Drilling;
      this.titleValue = 0d;
      this.spare2 = 0d;
      this.pointLists = new List<PointList>();
      this.slots = new List<BufferSlot>();
      this.adorners = new List<LineAdorner>();
      // The cut direction comes from a boolean setting, with true passed as the fallback value.
      this.clockwise = FontFactory.Api.GetBool(StringDecoder.Decode(1825513532), true);
      this.paths = new List<SegmentPath>();
      this.IsNew = false;
      this.patternHeight = 0d;
      this.patterns = new List<ArcPattern>();
      this.patternFlag = false;
      this.connectorCount = 0;
      this.connectorSpacing = 1d;
      this.connectors = new List<RouteConnector2>();
      this.outlines = new List<PathOutline>();
      // The label joins a localized prefix, a separator and the next id from PageManager;
      // UpdateLinks later uses it for a named refresh and for the log.
      this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819553)), StringDecoder.ResolveString3(1195819547), PageManager.NextId().ToString(), 235, 247);
      this.isVisible = true;
    }

    /// <summary>
    /// Tears down in a fixed order: point lists are cleared, slots are returned to Material,
    /// adorners and overlays are disposed, the target is detached and the marker is disposed.
    /// pointLists is set to null before AttachShape(null) because AttachShape always calls
    /// UpdateLinks, and UpdateLinks returns at once on a null pointLists, so a disposed element is
    /// never rebuilt.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      if (this.pointLists != null)
      {
        foreach (PointList points in this.pointLists)
        {
          points.Clear();
        }

        this.pointLists = null;
      }
      if (this.slots != null)
      {
        foreach (BufferSlot slot in this.slots)
        {
          this.Material.ReleaseSegment(slot);
        }

        this.slots = null;
      }
      if (this.adorners != null)
      {
        foreach (LineAdorner adorner in this.adorners)
        {
          adorner.Dispose();
        }

        this.adorners = null;
      }
      this.ClearOverlays();
      this.AttachShape(null);
      if (this.visual != null)
      {
        this.visual.Dispose();
        this.visual = null;
      }
    }

    /// <summary>
    /// Removes all three overlay kinds from the stroke's overlay collection and disposes them.
    /// </summary>
    private void ClearOverlays()
    {
      this.ScriptKind2();
      this.ParamValues();
      this.ParamDefaults2();
    }

    /// <summary>
    /// Detaches every ArcPattern from the stroke, disposes it and empties the list, so the next
    /// UpdatePatterns starts from nothing.
    /// </summary>
    public new void ScriptKind2()
    {
      foreach (ArcPattern item in this.patterns)
      {
        this.Stroke.Overlays().Remove(item);
        item.Dispose();
      }

      this.patterns.Clear();
    }

    /// <summary>
    /// Same teardown for the connector overlays.
    /// </summary>
    public new void ParamValues()
    {
      foreach (RouteConnector2 item in this.connectors)
      {
        this.Stroke.Overlays().Remove(item);
        item.Dispose();
      }

      this.connectors.Clear();
    }

    /// <summary>
    /// Same teardown for the outline overlays.
    /// </summary>
    public new void ParamDefaults2()
    {
      foreach (PathOutline item in this.outlines)
      {
        this.Stroke.Overlays().Remove(item);
        item.Dispose();
      }

      this.outlines.Clear();
    }

    public override GeometryManager Material2()
    {
      return base.Material2();
    }

    /// <summary>
    /// Passes the new material to each overlay before the base class switches over; any overlay
    /// list that is null is skipped.
    /// </summary>
    public override void Material2(GeometryManager material)
    {
      if (this.outlines != null)
      {
        foreach (PathOutline item in this.outlines)
        {
          item.SetContext(material);
        }
      }
      if (this.connectors != null)
      {
        foreach (RouteConnector2 item in this.connectors)
        {
          item.SetContext(material);
        }
      }
      if (this.patterns != null)
      {
        foreach (ArcPattern item in this.patterns)
        {
          item.SetContext(material);
        }
      }
      base.Material2(material);
    }

    /// <summary>
    /// Produces a fresh DrillPath with default field values that shares this element's Material.
    /// </summary>
    protected override SketchElement CreateInstance()
    {
      return new DrillPath(this.Material);
    }

    /// <summary>
    /// Moves the three event subscriptions from the old target's renderer to the new one, skipping
    /// either side whose renderer is null. The rebuild at the end runs on every call, whether or
    /// not the shape changed.
    /// </summary>
    private void AttachShape(Shape2 shape)
    {
      if (this.target != shape)
      {
        if (this.target != null && this.target.Renderer() != null)
        {
          this.target.Renderer().RemoveShapeDeleted(new ItemEventHandler2(this.OnShapeDeleted));
          this.target.Renderer().RemoveEntitiesRemoved(new ItemEventHandler2(this.OnEntitiesRemoved));
          this.target.Renderer().RemoveShapeChanged(new ItemEventHandler2(this.OnShapeChanged));
        }
        this.target = shape;
        if (this.target != null && this.target.Renderer() != null)
        {
          this.target.Renderer().AddShapeDeleted(new ItemEventHandler2(this.OnShapeDeleted));
          this.target.Renderer().AddEntitiesRemoved(new ItemEventHandler2(this.OnEntitiesRemoved));
          this.target.Renderer().AddShapeChanged(new ItemEventHandler2(this.OnShapeChanged));
        }
      }
      this.UpdateLinks();
    }

    /// <summary>
    /// When the target is among the removed entities, the element detaches itself and then removes
    /// itself from its stroke, so it never outlives its shape.
    /// </summary>
    private void OnEntitiesRemoved(object sender, EntityEventArgs args)
    {
      foreach (Shape2 shape in args.Entities())
      {
        if (shape == this.target)
        {
          this.AttachShape(null);

          base.Stroke2().RemoveElement(this);
        }
      }
    }

    /// <summary>
    /// Same cleanup as OnEntitiesRemoved, for a single deleted shape.
    /// </summary>
    private void OnShapeDeleted(object sender, EntityEventArgs args)
    {
      if (args.Target() == this.target)
      {
        this.AttachShape(null);

        base.Stroke2().RemoveElement(this);
      }
    }

    /// <summary>
    /// A shape change triggers a rebuild only outside loading and only when a boolean setting, with
    /// true as its fallback, allows it; the stroke is then told that this element changed.
    /// </summary>
    private void OnShapeChanged(object sender, EntityEventArgs args)
    {
      if (args.Target() == this.target)
      {
        if (!this.IsLoading)
        {
          if (FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434088), true))
          {
            this.UpdateLinks();
            if (this.Stroke != null)
            {
              this.Stroke.ElementChanged(this);
            }
          }
        }
      }
    }

    /// <summary>
    /// Does nothing while hidden. IsLocked is held only while the marker or the segment slots are
    /// updated: the marker is re-measured when it exists, and otherwise each slot is given the
    /// device's current topology. The overlays are measured after the lock is released.
    /// </summary>
    public override void OnEditBegin()
    {
      if (!this.IsVisible)
      {
        return;
      }
      this.IsLocked = true;
      if (this.visual != null)
      {
        this.visual.Measure();
      }
      else
      {
        foreach (BufferSlot slot in this.slots)
        {
          this.Material.SetTopology(slot, this.Material.Device().CurrentTopology());
        }
      }
      this.IsLocked = false;
      foreach (ArcPattern item in this.patterns)
      {
        item.Measure();
      }
      foreach (RouteConnector2 item in this.connectors)
      {
        item.Measure();
      }
      foreach (PathOutline item in this.outlines)
      {
        item.Measure();
      }
    }

    /// <summary>
    /// The direction arrows are re-measured only when the element is dirty, with IsLocked held
    /// during the update.
    /// </summary>
    public override void OnPrepare()
    {
      if (!this.IsVisible)
      {
        return;
      }
      this.IsLocked = true;
      if (this.IsDirty)
      {
        foreach (LineAdorner adorner in this.adorners)
        {
          adorner.Measure();
        }
      }
      this.IsLocked = false;
    }

    /// <summary>
    /// Refreshes the tool first, then, outside loading, takes resolution from a unit-specific
    /// setting (fallback 0.1 in millimetres, 0.004 otherwise) and copies clearance and allowance
    /// from the stroke before the base refresh.
    /// </summary>
    protected override void RefreshState()
    {
      this.OnRemoved();
      if (!this.IsLoading)
      {
        if (this.Stroke.Document().GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
        {
          this.resolution = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082973791), 0.1d);
        }
        else
        {
          this.resolution = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296866963), 0.004d);
        }

        this.clearance = this.Stroke.GetClearance();
        this.allowance = this.Stroke.GetAllowance();
      }
      base.RefreshState();
    }

    /// <summary>
    /// Reacts only to a change in the stroke's clearance; allowance is re-read at the same time,
    /// but an allowance change alone triggers nothing. The rebuild itself also depends on a boolean
    /// setting.
    /// </summary>
    public override void Refresh()
    {
      if (!this.IsLoading && this.clearance != this.Stroke.GetClearance())
      {
        this.clearance = this.Stroke.GetClearance();
        this.allowance = this.Stroke.GetAllowance();
        if (FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591413), true))
        {
          this.UpdateLinks();
        }
      }
      base.Refresh();
    }

    /// <summary>
    /// Reloads tool values only when the library returns a different, non-null tool. Example: a
    /// tool with diameter 6, feed 0 and speed 0 gives toolDiameter 6, patternWidth 6, patternFlag
    /// false, connectorSpacing 12, connectorHeight 6 and stepOver 3. clearance is overwritten by
    /// the tool tolerance here.
    /// </summary>
    public override void OnRemoved()
    {
      if (this.Stroke != null)
      {
        CamOperation found = ToolLibrary.Instance.FindByName(this.Stroke.GetToolName());
        if (this.tool != found && found != null)
        {
          this.tool = (MillTool)found;
          // Assumes the library entry for this name is a MillTool. The cast throws for any other
          // operation type; when no tool is found the previous tool values are kept.
          this.patternHeight = this.tool.Speed;
          // A non-zero speed takes the pattern flag and width from the tool's coolant flag and
          // plunge value; a zero speed falls back to no flag and a width equal to the diameter.
          if (this.tool.Speed != 0d)
          {
            this.patternFlag = this.tool.UseCoolant;
            this.patternWidth = this.tool.Plunge;
          }
          else
          {
            this.patternFlag = false;
            this.patternWidth = this.tool.Diameter;
          }
          this.toolDiameter = this.tool.Diameter;
          this.clearance = this.tool.get_Tolerance();
          this.stepOver = this.tool.get_Feed();
          this.connectorSpacing = this.toolDiameter * 2d;
          this.connectorHeight = this.toolDiameter;
          if (this.stepOver == 0d)
          {
            this.stepOver = this.toolDiameter / 2d;
          }
        }
        // Outside loading the depth is re-derived on every call, so UpdateLinks, which runs this
        // method, replaces any depth set earlier through parameter 9.
        if (!this.IsLoading)
        {
          this.depth = this.Stroke.GetDepth() + CurveMath.Epsilon;
        }
      }
      base.OnRemoved();
    }

    /// <summary>
    /// When a marker exists, each point operation maps to its HoleFlag, and any other operation
    /// disposes the marker because those operations are drawn from point lists. The field is then
    /// updated, and the stroke is notified only on an actual change. The marker state is refreshed
    /// even when the value is unchanged, which BuildDrillPoint relies on.
    /// </summary>
    private void ApplyOperation(DrillOperation value)
    {
      if (this.visual != null)
      {
        switch (value)
        {
          case DrillOperation.Drilling:
            {
              this.visual.SetState(HoleFlag.Drill);
              break;
            }
          case DrillOperation.Tapping:
            {
              this.visual.SetState(HoleFlag.Tap);
              break;
            }
          case DrillOperation.Boring:
            {
              this.visual.SetState(HoleFlag.Bore);
              break;
            }
          case DrillOperation.Manual:
            {
              this.visual.SetState(HoleFlag.Manual);
              break;
            }
          case DrillOperation.PeckDrilling:
            {
              this.visual.SetState(HoleFlag.Peck);
              break;
            }
          case DrillOperation.Target:
            {
              this.visual.SetState(HoleFlag.Target);
              break;
            }
          default:
            {
              this.visual.Dispose();
              this.visual = null;
              break;
            }
        }
      }
      if (this.operation != value)
      {
        this.operation = value;
        if (this.Stroke != null)
        {
          this.Stroke.ElementChanged(this);
        }
      }
    }

    /// <summary>
    /// Central rebuild. It releases every render segment and arrow, refreshes tool values,
    /// regenerates the geometry for the current operation, redraws through UpdateBounds, and,
    /// outside loading, rebuilds the overlays and requests a silent refresh from the stroke's
    /// manager.
    /// </summary>
    public override void UpdateLinks()
    {
      // pointLists is null only after Dispose, so this stops any rebuild of a disposed element.
      if (this.pointLists == null)
      {
        return;
      }
      // Without a target or a stroke there is nothing to build; the preview lists are emptied, so
      // UpdateBounds draws nothing.
      if (this.target == null || this.Stroke == null)
      {
        this.pointLists.Clear();
        return;
      }
      object[] regular = new object[1];

      regular[0] = SyntaxColorizer.JoinThree(StringDecoder.DecodeString3(1419167258), this.Label, StringDecoder.DecryptString(65597270), 424, 436);
      Logger.Log(regular);
      // Outside loading the manager gets a refresh request named by this element's label before
      // the rebuild starts.
      if (!this.IsLoading)
      {
        this.Stroke.Manager().RequestNamedRefresh(this.Label);
      }
      foreach (BufferSlot slot in this.slots)
      {
        this.Material.ReleaseSegment(slot);
      }
      this.slots.Clear();
      foreach (LineAdorner adorner in this.adorners)
      {
        adorner.Dispose();
      }
      this.adorners.Clear();
      this.OnRemoved();
      // While loading, pointLists and paths come from the stream, so only the point operations
      // rebuild, because their marker is not stored. The circle-based operations keep their loaded
      // geometry.
      if (this.IsLoading)
      {
        switch (this.operation)
        {
          case DrillOperation.Drilling:
          case DrillOperation.Tapping:
          case DrillOperation.Boring:
          case DrillOperation.Manual:
          case DrillOperation.PeckDrilling:
          case DrillOperation.Target:
            {
              this.IsNew = false;
              this.BuildDrillPoint();
              break;
            }
        }
      }
      else
      {
        // finishStart is reset to 0 so that a builder without a clearance pass leaves it 0 and
        // Slice then uses every path.
        this.pointLists.Clear();
        this.finishStart = 0;
        switch (this.operation)
        {
          case DrillOperation.Drilling:
          case DrillOperation.Tapping:
          case DrillOperation.Boring:
          case DrillOperation.Manual:
          case DrillOperation.PeckDrilling:
          case DrillOperation.Target:
            {
              this.IsNew = false;
              this.BuildDrillPoint();
              break;
            }
          case DrillOperation.Inside:
            {
              this.BuildInside();
              break;
            }
          case DrillOperation.Outside:
            {
              this.BuildOutside();
              break;
            }
          case DrillOperation.OffsetInside:
            {
              this.BuildOffset(true);
              break;
            }
          case DrillOperation.OffsetOutside:
            {
              this.BuildOffset(false);
              break;
            }
          // IsNew is true for the spiral operations and false for the point operations; the
          // profile and offset operations leave it unchanged.
          case DrillOperation.SpiralInside:
            {
              this.IsNew = true;
              this.BuildSpiral(true);
              break;
            }
          case DrillOperation.SpiralOutside:
            {
              this.IsNew = true;
              this.BuildSpiral(false);
              break;
            }
        }
      }
      this.UpdateBounds();
      if (!this.IsLoading)
      {
        // Only the four profile and offset operations carry overlays; the spiral and point
        // operations keep none after a rebuild.
        if (this.operation == DrillOperation.Inside || this.operation == DrillOperation.Outside || this.operation == DrillOperation.OffsetOutside || this.operation == DrillOperation.OffsetInside)
        {
          this.ClearOverlays();
          this.UpdateOverlays();
        }
        (this.Stroke.Manager() as CamPathBuilder).GetCatalog();
        this.Stroke.Manager().RequestSilentRefresh();
      }
      object[] common = new object[1];

      common[0] = StringDecoder.ResolveString(1296866962);
      Logger.Log(common);
    }

    /// <summary>
    /// Recreates the render segments from pointLists in the current selection or fill color. Any
    /// list with fewer than two points gets neither a segment nor an arrow. The overlays are only
    /// re-tinted.
    /// </summary>
    protected override void UpdateBounds()
    {
      if (this.visual != null)
      {
        this.visual.SetTint(this.IsSelected ? SketchElement.DefaultColor : this.FillColor);
      }
      foreach (BufferSlot slot in this.slots)
      {
        this.Material.ReleaseSegment(slot);
      }
      this.slots.Clear();
      foreach (LineAdorner adorner in this.adorners)
      {
        adorner.Dispose();
      }
      this.adorners.Clear();
      foreach (PointList points in this.pointLists)
      {
        // Every polyline is reoriented to the cut direction, except an open spiral (first point
        // not equal to last), which keeps its generated order.
        if ((this.operation != DrillOperation.SpiralInside && this.operation != DrillOperation.SpiralOutside)
          || ScriptEditorControl.ArePointsEqual(points.GetFirst(), points.GetLast(), 133, 233))
        {
          if (this.clockwise)
          {
            ClickBinder2.OrientClockwise(points);
          }
          else
          {
            ClickBinder2.OrientCounterClockwise(points);
          }
        }
        if (points.Count > 1)
        {
          this.slots.Add(this.Material.CreateColoredSegment(points, this.IsSelected ? SketchElement.DefaultColor : this.FillColor));
          this.AddDirectionMarker(points);
        }
      }
      foreach (ArcPattern item in this.patterns)
      {
        item.SetTint(this.FillColor);
      }
      foreach (RouteConnector2 item in this.connectors)
      {
        item.SetTint(this.FillColor);
      }
      foreach (PathOutline item in this.outlines)
      {
        item.SetTint(this.FillColor);
      }
    }

    /// <summary>
    /// Applies LastColor to every rendered part, including slots, arrows, overlays and the marker,
    /// before the base update.
    /// </summary>
    protected override void UpdateTransform()
    {
      foreach (BufferSlot slot in this.slots)
      {
        this.Material.SetColor(slot, this.LastColor);
      }
      foreach (LineAdorner adorner in this.adorners)
      {
        adorner.SetTint(this.LastColor);
      }
      foreach (ArcPattern item in this.patterns)
      {
        item.SetTint(this.LastColor);
      }
      foreach (RouteConnector2 item in this.connectors)
      {
        item.SetTint(this.LastColor);
      }
      foreach (PathOutline item in this.outlines)
      {
        item.SetTint(this.LastColor);
      }
      if (this.visual != null)
      {
        this.visual.SetTint(this.LastColor);
      }
      base.UpdateTransform();
    }

    /// <summary>
    /// Places one arrow between the middle pair of points. Example: with 5 points from = 5/2 - 1 =
    /// 1 and to = 2, and with 2 points from = 0 and to = 1. The list is reoriented by the same rule
    /// as UpdateBounds, so the arrow follows the drawn direction. Any exception is logged and the
    /// arrow is left out.
    /// </summary>
    private void AddDirectionMarker(PointList points)
    {
      if (points == null || points.Count <= 1)
      {
        return;
      }
      int from = points.Count / 2 - 1;
      int to = from + 1;
      if (from < 0)
      {
        from = 0;
      }
      if (to >= points.Count)
      {
        from--;
      }
      to = from + 1;
      if ((this.operation != DrillOperation.SpiralInside && this.operation != DrillOperation.SpiralOutside)
        || ScriptEditorControl.ArePointsEqual(points.GetFirst(), points.GetLast(), 210, 190))
      {
        if (this.clockwise)
        {
          ClickBinder2.OrientClockwise(points);
        }
        else
        {
          ClickBinder2.OrientCounterClockwise(points);
        }
      }
      try
      {
        this.adorners.Add(new LineAdorner(PointMath.Direction(points[from], points[to]), points[to], this.IsSelected ? SketchElement.DefaultColor : this.FillColor, this.Material));
      }
      catch (Exception ex)
      {
        object[] regular = new object[] { TextEditor2.GetMessage(ex, 897, 998) };
        Logger.Log(regular);
      }
    }

    /// <summary>
    /// Registers a preview polyline and, unless told otherwise, its direction arrow.
    /// </summary>
    private void AddPointList(PointList points, bool addMarker = true)
    {
      this.pointLists.Add(points);
      if (addMarker)
      {
        this.AddDirectionMarker(points);
      }
    }

    /// <summary>
    /// Samples a circle of the given radius around the target's center, passing a fixed 0.5 to
    /// CurveMath.CirclePoints, flattens it to Z 0 and registers it as a preview polyline. The
    /// target must be a RoundHandle.
    /// </summary>
    private PointList AddCircle(double radius, bool addMarker = true)
    {
      RoundHandle circle = (RoundHandle)this.target;
      Point3D center = circle.Center;
      double centerX = CoordinateReader.ReadX(ref center, 349, 314);
      center = circle.Center;
      List<double[]> coordinates = CurveMath.CirclePoints(centerX, MainWindow.ReadPointY(ref center, 835, 877), radius, 0.5);
      PointList points = new PointList();
      foreach (double[] coordinate in coordinates)
      {
        points.Add(new Point3D(coordinate[0], coordinate[1], 0d));
      }
      this.AddPointList(points, addMarker);
      return points;
    }

    /// <summary>
    /// Removes any patterns, then places or updates the marker at the same location Stroke2 uses,
    /// without the depth. A missing marker is created, and an existing one is replaced only when
    /// ArePointsEqual reports true for its position and the new location. ApplyOperation then sets
    /// the hole flag for the current operation.
    /// </summary>
    private void BuildDrillPoint()
    {
      this.ScriptKind2();
      Point3D location = this.target.Points2().GetFirst();
      if (this.target.Layout() == ShapeKind.Arc)
      {
        location = this.target.Points2()[1];
      }
      if (this.visual == null)
      {
        this.visual = new ShapeVisual(location, this.IsSelected ? SketchElement.DefaultColor : this.FillColor, this.Material);
      }
      else if (ScriptEditorControl.ArePointsEqual(this.visual.Position(), location, 694, 731))
      {
        this.visual.Dispose();
        this.visual = new ShapeVisual(location, this.IsSelected ? SketchElement.DefaultColor : this.FillColor, this.Material);
      }
      this.ApplyOperation(this.operation);
      this.visual.SetTint(this.IsSelected ? SketchElement.DefaultColor : this.FillColor);
    }

    /// <summary>
    /// Climb sets clockwise, Conventional sets counter-clockwise, and any other corner kind keeps
    /// the current direction. With clearance above 0, a first pass at R - D/2 - clearance becomes
    /// paths[0] and finishStart becomes 1, followed by the pass at R - D/2. Example: R 10, D 6 and
    /// clearance 0.5 give radii 6.5 and then 7.
    /// </summary>
    private void BuildInside()
    {
      if ((CornerKind)this.tool.Corner == CornerKind.Climb)
      {
        this.clockwise = true;
      }
      if ((CornerKind)this.tool.Corner == CornerKind.Conventional)
      {
        this.clockwise = false;
      }
      this.toolDiameter = this.tool.Diameter;
      RoundHandle circle = (RoundHandle)this.target;
      this.paths.Clear();
      double radius = 0d;
      Point3D center;
      if (this.clearance > 0d)
      {
        radius = circle.Radius - this.tool.Diameter / 2d - this.clearance;
        this.AddCircle(radius, true);
        SegmentPath finishPath = new SegmentPath();
        this.paths.Add(finishPath);
        center = circle.Center;
        // Each pass is a single closed Arc2 that starts and ends at (center.X + r, center.Y) and
        // takes the center as its second point.
        finishPath.Add(new Arc2(
          CoordinateReader.ReadX(ref center, 399, 488) + radius,
          MainWindow.ReadPointY(ref center, 161, 143),
          0d,
          CoordinateReader.ReadX(ref center, 994, 901),
          MainWindow.ReadPointY(ref center, 66, 108),
          0d,
          CoordinateReader.ReadX(ref center, 551, 576) + radius,
          MainWindow.ReadPointY(ref center, 706, 748),
          0d,
          this.clockwise,
          null));
        finishPath.SetIsClosed(true);
        this.finishStart = 1;
      }
      radius = circle.Radius - this.tool.Diameter / 2d;
      this.AddCircle(radius, true);
      SegmentPath path = new SegmentPath();
      this.paths.Add(path);
      center = circle.Center;
      path.Add(new Arc2(
        CoordinateReader.ReadX(ref center, 298, 333) + radius,
        MainWindow.ReadPointY(ref center, 684, 642),
        0d,
        CoordinateReader.ReadX(ref center, 973, 938),
        center.Y,
        0d,
        center.X + radius,
        center.Y,
        0d,
        this.clockwise,
        null));
      path.SetIsClosed(true);
    }

    /// <summary>
    /// Mirror of BuildInside for cutting around the outside: the Climb and Conventional direction
    /// mapping is reversed, and the radii are R + D/2 + clearance, then R + D/2. Example: R 10, D 6
    /// and clearance 0.5 give 13.5 and then 13. These arcs are marked open, and existing patterns
    /// are removed first.
    /// </summary>
    private void BuildOutside()
    {
      if ((CornerKind)this.tool.Corner == CornerKind.Climb)
      {
        this.clockwise = false;
      }
      if ((CornerKind)this.tool.Corner == CornerKind.Conventional)
      {
        this.clockwise = true;
      }
      this.ScriptKind2();
      RoundHandle circle = (RoundHandle)this.target;
      this.paths.Clear();
      double radius = 0d;
      Point3D center;
      if (this.clearance > 0d)
      {
        radius = circle.Radius + this.tool.Diameter / 2d + this.clearance;
        this.AddCircle(radius, true);
        SegmentPath finishPath = new SegmentPath();
        this.paths.Add(finishPath);
        center = circle.Center;
        finishPath.Add(new Arc2(
          CoordinateReader.ReadX(ref center, 818, 853) + radius,
          MainWindow.ReadPointY(ref center, 765, 723),
          0d,
          CoordinateReader.ReadX(ref center, 529, 630),
          MainWindow.ReadPointY(ref center, 260, 298),
          0d,
          CoordinateReader.ReadX(ref center, 570, 605) + radius,
          MainWindow.ReadPointY(ref center, 46, 0),
          0d,
          this.clockwise,
          null));
        finishPath.SetIsClosed(false);
        this.finishStart = 1;
      }
      radius = circle.Radius + this.tool.Diameter / 2d;
      this.AddCircle(radius, true);
      SegmentPath path = new SegmentPath();
      this.paths.Add(path);
      center = circle.Center;
      path.Add(new Arc2(
        CoordinateReader.ReadX(ref center, 435, 468) + radius,
        MainWindow.ReadPointY(ref center, 132, 170),
        0d,
        CoordinateReader.ReadX(ref center, 557, 586),
        center.Y,
        0d,
        center.X + radius,
        center.Y,
        0d,
        this.clockwise,
        null));
      path.SetIsClosed(false);
    }

    /// <summary>
    /// Builds concentric rings stepping inward from the target radius. The step is the tool feed,
    /// or half the diameter when the feed is 0, capped at the diameter. The first step uses
    /// stepOver, and later steps use the feed step. reserve is the innermost radius still to keep;
    /// it grows by the clearance on an inside offset that has a finish allowance.
    /// </summary>
    private void BuildOffset(bool inside = true)
    {
      // A Default corner kind leaves clockwise as set; otherwise Climb and Conventional choose the
      // direction and an inside offset inverts it.
      if ((CornerKind)this.tool.Corner != CornerKind.Default)
      {
        if ((CornerKind)this.tool.Corner == CornerKind.Climb)
        {
          this.clockwise = true;
        }
        if ((CornerKind)this.tool.Corner == CornerKind.Conventional)
        {
          this.clockwise = false;
        }
        if (inside)
        {
          this.clockwise = !this.clockwise;
        }
      }
      this.paths.Clear();
      RoundHandle circle = (RoundHandle)this.target;
      double radius = circle.Radius;
      double halfTool = this.tool.Diameter / 2d;
      double step = this.tool.get_Feed();
      double minimum = 0d;
      this.toolDiameter = this.tool.Diameter;
      if (step == 0d)
      {
        step = halfTool;
      }
      if (step > this.tool.Diameter)
      {
        step = this.tool.Diameter;
      }
      PointList first = null;
      PointList last = null;
      minimum = this.stepOver;
      double reserve = this.finishAllowance;
      Point3D center;
      if (this.clearance > 0d)
      {
        if (inside)
        {
          if (this.finishAllowance > 0d)
          {
            reserve += this.clearance;
          }
        }
        else
        {
          double finish = radius - halfTool;
          last = this.AddCircle(radius - halfTool, false);
          SegmentPath finishPath = new SegmentPath();
          this.paths.Add(finishPath);
          center = circle.Center;
          finishPath.Add(new Arc2(
            CoordinateReader.ReadX(ref center, 878, 777) + finish,
            MainWindow.ReadPointY(ref center, 452, 490),
            0d,
            CoordinateReader.ReadX(ref center, 220, 187),
            MainWindow.ReadPointY(ref center, 896, 942),
            0d,
            CoordinateReader.ReadX(ref center, 191, 216) + finish,
            MainWindow.ReadPointY(ref center, 769, 815),
            0d,
            this.clockwise,
            null));
          finishPath.SetIsClosed(true);
          minimum = step;
          radius = finish - this.clearance + minimum;
          if (first == null)
          {
            first = last;
          }
        }
      }
      // Adds rings while another full step still leaves at least minimum + reserve. Example with
      // no clearance: R 10, stepOver 3, feed 3 and reserve 0 give ring 7, then ring 4; then 4 - 3
      // = 1 < 3 stops the loop, and the block below adds a closing ring at 3.
      while (radius > minimum + reserve)
      {
        if (radius - minimum < minimum + reserve)
        {
          break;
        }
        radius -= minimum;
        last = this.AddCircle(radius, false);
        SegmentPath path = new SegmentPath();
        this.paths.Add(path);
        center = circle.Center;
        path.Add(new Arc2(
          CoordinateReader.ReadX(ref center, 885, 786) + radius,
          MainWindow.ReadPointY(ref center, 32, 14),
          0d,
          CoordinateReader.ReadX(ref center, 389, 482),
          MainWindow.ReadPointY(ref center, 381, 339),
          0d,
          CoordinateReader.ReadX(ref center, 232, 143) + radius,
          MainWindow.ReadPointY(ref center, 850, 892),
          0d,
          this.clockwise,
          null));
        path.SetIsClosed(true);
        if (first == null)
        {
          first = last;
        }
        minimum = step;
      }
      // When the loop stopped above the reserve band, one last ring is placed exactly at minimum +
      // reserve so no material is left between the last step and the reserve.
      if (radius > minimum + reserve)
      {
        radius = minimum + reserve;
        last = this.AddCircle(radius, false);
        SegmentPath innerPath = new SegmentPath();
        this.paths.Add(innerPath);
        center = circle.Center;
        innerPath.Add(new Arc2(
          CoordinateReader.ReadX(ref center, 867, 772) + radius,
          MainWindow.ReadPointY(ref center, 419, 397),
          0d,
          CoordinateReader.ReadX(ref center, 129, 230),
          MainWindow.ReadPointY(ref center, 597, 635),
          0d,
          CoordinateReader.ReadX(ref center, 356, 259) + radius,
          MainWindow.ReadPointY(ref center, 892, 850),
          0d,
          this.clockwise,
          null));
        innerPath.SetIsClosed(true);
        if (first == null)
        {
          first = last;
        }
      }
      // An inside offset with both a finish allowance and a clearance ends with a ring at
      // finishAllowance + D/2.
      if (inside && this.finishAllowance > 0d && this.clearance > 0d)
      {
        radius = this.finishAllowance + halfTool;
        last = this.AddCircle(radius, false);
        SegmentPath allowancePath = new SegmentPath();
        this.paths.Add(allowancePath);
        center = circle.Center;
        allowancePath.Add(new Arc2(
          CoordinateReader.ReadX(ref center, 635, 540) + radius,
          MainWindow.ReadPointY(ref center, 506, 468),
          0d,
          center.X,
          center.Y,
          0d,
          center.X + radius,
          center.Y,
          0d,
          this.clockwise,
          null));
        allowancePath.SetIsClosed(true);
        if (first == null)
        {
          first = last;
        }
      }
      // The arrow goes on the first ring for an inside offset and on the last for an outside one.
      // The outside path order is then reversed, so cutting runs from the innermost ring outward;
      // pointLists keep their original order.
      if (inside)
      {
        this.AddDirectionMarker(first);
      }
      else
      {
        this.AddDirectionMarker(last);
        this.paths.Reverse();
      }
      // With a clearance the final path in the list forms the finishing range used by Split.
      if (this.clearance > 0d)
      {
        this.finishStart = this.paths.Count - 1;
      }
    }

    /// <summary>
    /// Builds a single spiral from the center out to R - margin, with margin = stepOver and pitch =
    /// tool feed (falling back to the margin, capped at the diameter). The direction rule matches
    /// BuildOffset. Preview polylines show the spiral and its boundary circle.
    /// </summary>
    private void BuildSpiral(bool inside = true)
    {
      if ((CornerKind)this.tool.Corner != CornerKind.Default)
      {
        if ((CornerKind)this.tool.Corner == CornerKind.Climb)
        {
          this.clockwise = true;
        }
        if ((CornerKind)this.tool.Corner == CornerKind.Conventional)
        {
          this.clockwise = false;
        }
        if (inside)
        {
          this.clockwise = !this.clockwise;
        }
      }
      this.ScriptKind2();
      RoundHandle circle = (RoundHandle)this.target;
      double radius = circle.Radius;
      double margin = this.stepOver;
      double step = this.tool.get_Feed();
      if (step == 0d)
      {
        step = margin;
      }
      if (step > this.tool.Diameter)
      {
        step = this.tool.Diameter;
      }
      List<double[]> spiral = CurveMath.SpiralPoints(step, circle.Radius - margin, this.resolution, false);
      PointList points = new PointList();
      points.Add(circle.Center);
      Point3D previous = circle.Center;
      Point3D center;
      // Spiral offsets are added to the center when inside equals clockwise; otherwise the X
      // offset is mirrored so the spiral turns the other way. Points closer than
      // SketchElement.Scale to the last kept point are dropped.
      if (inside == this.clockwise)
      {
        foreach (double[] offset in spiral)
        {
          center = circle.Center;
          double x = CoordinateReader.ReadX(ref center, 246, 145) + offset[0];
          center = circle.Center;
          Point3D next = new Point3D(x, MainWindow.ReadPointY(ref center, 5, 43) + offset[1], 0d);
          if (PointMath.Distance(previous, next) > SketchElement.Scale)
          {
            points.Add(next);
            previous = next;
          }
        }
      }
      else
      {
        foreach (double[] offset in spiral)
        {
          center = circle.Center;
          double x = CoordinateReader.ReadX(ref center, 293, 322) - offset[0];
          center = circle.Center;
          Point3D next = new Point3D(x, MainWindow.ReadPointY(ref center, 994, 972) + offset[1], 0d);
          if (PointMath.Distance(previous, next) > SketchElement.Scale)
          {
            points.Add(next);
            previous = next;
          }
        }
      }
      // An inside spiral is reversed so that it runs from its outer end toward the center.
      if (inside)
      {
        points.Reverse();
      }
      double limit = radius - margin;
      // An outside spiral with a clearance is trimmed to R - margin - clearance. The index steps
      // back after each removal so no point is skipped.
      if (!inside && this.clearance > 0d)
      {
        limit -= this.clearance;
        for (int i = 0; i < points.Count; i++)
        {
          if (PointMath.Distance(points[i], circle.Center) > limit)
          {
            points.RemoveAt(i--);
          }
        }
      }
      this.AddPointList(points.Clone(), true);
      this.AddCircle(limit, true);
      this.paths.Clear();
      SegmentPath path = new SegmentPath();
      path.AddPoints(points.Clone(), null);
      this.paths.Add(path);
      Point3D edge;
      // An inside spiral gets a closed circle through its outermost point inserted before it, so
      // the cut starts with a full turn at the rim.
      if (inside)
      {
        edge = points.GetFirst();
        center = circle.Center;
        double startX = CoordinateReader.ReadX(ref edge, 550, 577);
        double startY = MainWindow.ReadPointY(ref edge, 252, 210);
        double centerX = CoordinateReader.ReadX(ref center, 244, 147);
        center = circle.Center;
        path.Insert(0, new Arc2(
          startX,
          startY,
          0d,
          centerX,
          MainWindow.ReadPointY(ref center, 796, 818),
          0d,
          CoordinateReader.ReadX(ref edge, 383, 280),
          MainWindow.ReadPointY(ref edge, 688, 670),
          0d,
          this.clockwise,
          null));
        return;
      }
      // An outside spiral ends with a closed circle through its last point.
      edge = points.GetLast();
      center = circle.Center;
      double endX = CoordinateReader.ReadX(ref edge, 377, 286);
      double endY = MainWindow.ReadPointY(ref edge, 722, 764);
      double middleX = CoordinateReader.ReadX(ref center, 78, 41);
      center = circle.Center;
      path.Add(new Arc2(
        endX,
        endY,
        0d,
        middleX,
        MainWindow.ReadPointY(ref center, 339, 381),
        0d,
        CoordinateReader.ReadX(ref edge, 495, 392),
        MainWindow.ReadPointY(ref edge, 383, 337),
        0d,
        this.clockwise,
        null));
      // With a clearance, a separate finishing circle at R - margin, taken in the direction of the
      // last spiral point, becomes paths[1], and finishStart is set to 1.
      if (this.clearance > 0d)
      {
        edge = PointMath.Offset(circle.Center, PointMath.UnitDirection(circle.Center, edge), radius - margin);
        SegmentPath finishPath = new SegmentPath();
        center = circle.Center;
        finishPath.Add(new Arc2(edge.X, edge.Y, 0d, center.X, center.Y, 0d, edge.X, edge.Y, 0d, this.clockwise, null));
        this.paths.Add(finishPath);
        this.AddCircle(circle.Radius - margin, true);
        this.finishStart = 1;
      }
    }

    /// <summary>
    /// Outlines exist only when patterns are off and the operation is one of the four profile and
    /// offset kinds; otherwise they are removed. ResolveNodes receives the current list and the
    /// paths and returns the new list.
    /// </summary>
    private void UpdateOutlines()
    {
      if (this.patternHeight == 0d
        && (this.operation == DrillOperation.Outside || this.operation == DrillOperation.Inside
          || this.operation == DrillOperation.OffsetOutside || this.operation == DrillOperation.OffsetInside))
      {
        this.outlines = this.ResolveNodes(this.outlines, this.paths);
        return;
      }
      this.ParamDefaults2();
    }

    /// <summary>
    /// Patterns lie inward for every operation except Outside, so OffsetOutside still lays them
    /// inward. A zero patternHeight removes them.
    /// </summary>
    private void UpdatePatterns()
    {
      if (this.patternHeight > 0d)
      {
        bool inward = true;
        if (this.operation == DrillOperation.Outside)
        {
          inward = false;
        }
        this.patterns = this.LayoutHandles(this.patterns, this.paths, this.patternHeight, this.patternWidth, inward, this.patternFlag);
        return;
      }
      this.ScriptKind2();
    }

    /// <summary>
    /// A zero connector count removes every connector; otherwise Arrange places the configured
    /// count along the paths using the spacing and tool diameter.
    /// </summary>
    private void UpdateConnectors()
    {
      if (this.connectorCount > 0)
      {
        this.connectors = this.Arrange(this.connectors, this.paths, this.connectorCount, this.connectorSpacing, this.toolDiameter);
        return;
      }
      this.ParamValues();
    }

    /// <summary>
    /// Patterns and outlines both depend on patternHeight, so at most one of the two kinds is
    /// present after this runs.
    /// </summary>
    private void UpdateOverlays()
    {
      this.UpdatePatterns();
      this.UpdateOutlines();
      this.UpdateConnectors();
      (this.Stroke.Manager() as CamPathBuilder).GetCatalog();
    }

    /// <summary>
    /// Adds the GetParam indices for connector spacing and height (6, 7) only when connectors are
    /// on, and for pattern flag and width (4, 5) only when patterns are on, followed by the base
    /// class's indices.
    /// </summary>
    public override int[] GetFlatIndices()
    {
      List<int> indices = new List<int>();
      if (this.connectorCount > 0)
      {
        indices.AddRange(new int[] { 6, 7 });
      }
      if (this.patternHeight > 0d)
      {
        indices.AddRange(new int[] { 4, 5 });
      }
      indices.AddRange(base.GetFlatIndices());
      return indices.ToArray();
    }

    /// <summary>
    /// Returns null for every index while no target is attached. Indices 1 to 12 return the
    /// matching field; index 13 and above are passed to the base class unchanged.
    /// </summary>
    public override object GetParam(int index)
    {
      if (this.target == null)
      {
        return null;
      }
      switch (index)
      {
        // The choice list's first entry is the localized name of the current operation and the
        // rest are the options. Point and arc targets are offered only the six point operations,
        // and any other shape is offered all twelve.
        case 0:
          {
            if (this.target.Layout() == ShapeKind.Point || this.target.Layout() == ShapeKind.Arc)
            {
              return new string[]
              {
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString5(1122166587), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(this.operation, 941, 1009), 451, 498), 123, 16)),
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Manual, 975, 915), 345, 360), 399, 484)),
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Drilling, 687, 755), 214, 231), 178, 217)),
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.PeckDrilling, 823, 875), 650, 699), 310, 349)),
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Tapping, 872, 820), 159, 174), 250, 145)),
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString3(1195819552), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Boring, 345, 261), 963, 1010), 524, 615)),
                Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString(1296866961), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Target, 89, 5), 673, 656), 724, 703))
              };
            }
            return new string[]
            {
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString(1296866961), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(this.operation, 3, 95), 534, 551), 772, 879)),
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.Decode(1825513531), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Manual, 528, 588), 948, 901), 770, 873)),
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.Decode(1825513531), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Drilling, 123, 39), 852, 869), 921, 1010)),
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.PeckDrilling, 410, 454), 301, 284), 751, 644)),
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Tapping, 713, 661), 375, 326), 542, 629)),
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Boring, 427, 503), 301, 284), 922, 1009)),
              Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString3(1195819552), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Target, 396, 464), 719, 766), 474, 433)),
              Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819552) + DrillOperation.Inside.ToString().ToUpper()),
              Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866961) + DrillOperation.Outside.ToString().ToUpper()),
              Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866961) + DrillOperation.OffsetInside.ToString().ToUpper()),
              Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866961) + DrillOperation.OffsetOutside.ToString().ToUpper()),
              Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866961) + DrillOperation.SpiralInside.ToString().ToUpper()),
              Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866961) + DrillOperation.SpiralOutside.ToString().ToUpper())
            };
          }
        case 1:
          {
            return this.clockwise;
          }
        case 2:
          {
            return this.patternHeight;
          }
        case 3:
          {
            return this.connectorCount;
          }
        case 4:
          {
            return this.patternFlag;
          }
        case 5:
          {
            return this.patternWidth;
          }
        case 6:
          {
            return this.connectorSpacing;
          }
        case 7:
          {
            return this.connectorHeight;
          }
        case 8:
          {
            return this.finishAllowance;
          }
        case 9:
          {
            return this.depth;
          }
        case 10:
          {
            return this.isVisible;
          }
        case 11:
          {
            return this.stepOver;
          }
        case 12:
          {
            return this.resolution;
          }
        default:
          {
            return base.GetParam(index);
          }
      }
    }

    /// <summary>
    /// Names for indices 0 to 12 in the same order as GetParam; the base class names the rest.
    /// </summary>
    public override string GetParamName(int index)
    {
      switch (index)
      {
        case 0:
          {
            return StringDecoder.DecodeString4(877434094);
          }
        case 1:
          {
            return StringDecoder.DecodeString5(1122166532);
          }
        case 2:
          {
            return StringDecoder.DecodeString3(1419167253);
          }
        case 3:
          {
            return StringDecoder.ResolveString3(1195819555);
          }
        case 4:
          {
            return StringDecoder.DecodeString2(673209561);
          }
        case 5:
          {
            return StringDecoder.DecodeString4(877434093);
          }
        case 6:
          {
            return StringDecoder.DecodeString5(1122166533);
          }
        case 7:
          {
            return StringDecoder.DecodeString3(1419167252);
          }
        case 8:
          {
            return StringDecoder.ResolveString3(1195819554);
          }
        case 9:
          {
            return StringDecoder.DecodeString2(673209560);
          }
        case 10:
          {
            return StringDecoder.DecodeString4(877434092);
          }
        case 11:
          {
            return StringDecoder.DecodeString5(1122166534);
          }
        case 12:
          {
            return StringDecoder.DecodeString3(1419167255);
          }
        default:
          {
            return base.GetParamName(index);
          }
      }
    }

    /// <summary>
    /// Thirteen local parameters come before the base class's.
    /// </summary>
    public override int ParamCount()
    {
      return 13 + base.ParamCount();
    }

    /// <summary>
    /// Applies a parameter change and rebuilds only what that parameter affects. Values read as
    /// numbers are taken as absolute values, and a value equal to the current one triggers no
    /// rebuild.
    /// </summary>
    public override bool TrySetParam(int index, object value)
    {
      switch (index)
      {
        // The choice arrives as an array whose first element is compared with every localized
        // operation name. A match applies that operation, and afterwards all overlays are dropped
        // and the element is rebuilt, which restores overlays only for the profile and offset
        // operations.
        case 0:
          {
            var selected = (string)CurveGeometry.GetArrayValue((Array)value, 0, 199, 128);
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.Decode(1825513531), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Drilling, 923, 967), 452, 501), 28, 119)), 647, 684))
            {
              this.ApplyOperation(DrillOperation.Drilling);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString3(1419167254), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.PeckDrilling, 223, 131), 223, 238), 181, 222)), 31, 52))
            {
              this.ApplyOperation(DrillOperation.PeckDrilling);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString2(2082973790), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Manual, 724, 648), 115, 66), 869, 782)), 615, 588))
            {
              this.ApplyOperation(DrillOperation.Manual);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString3(1195819552), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Tapping, 938, 1014), 941, 924), 374, 285)), 447, 404))
            {
              this.ApplyOperation(DrillOperation.Tapping);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Boring, 421, 505), 653, 700), 564, 607)), 385, 426))
            {
              this.ApplyOperation(DrillOperation.Boring);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Inside, 280, 324), 413, 428), 348, 311)), 582, 621))
            {
              this.ApplyOperation(DrillOperation.Inside);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.Decode(1825513531), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Outside, 159, 195), 807, 790), 731, 688)), 942, 901))
            {
              this.ApplyOperation(DrillOperation.Outside);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString3(1419167254), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.OffsetInside, 661, 713), 626, 579), 717, 678)), 977, 1018))
            {
              this.ApplyOperation(DrillOperation.OffsetInside);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecryptString(65597271), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.OffsetOutside, 250, 166), 828, 781), 635, 528)), 320, 363))
            {
              this.ApplyOperation(DrillOperation.OffsetOutside);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString2(673209563), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.SpiralInside, 499, 431), 300, 285), 546, 585)), 923, 944))
            {
              this.ApplyOperation(DrillOperation.SpiralInside);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.ResolveString2(2082973790), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.SpiralOutside, 671, 707), 890, 843), 709, 686)), 186, 145))
            {
              this.ApplyOperation(DrillOperation.SpiralOutside);
            }
            if (MeshBuilder.StringEquals(selected, Localizer.ResourceLookup.Get(CuboidModel.Concat(StringDecoder.DecodeString5(1122166587), TORVITRO.Motion.MotionScript.UpperCase(ValueConverter.ConvertToString(DrillOperation.Target, 906, 982), 97, 80), 461, 422)), 625, 602))
            {
              this.ApplyOperation(DrillOperation.Target);
            }
            this.ClearOverlays();
            this.UpdateLinks();
            return false;
          }
        case 1:
          {
            this.clockwise = (bool)value;
            this.UpdateLinks();
            return true;
          }
        // Turning patterns on from zero while the tool speed is 0 resets the width to the tool
        // diameter. Patterns are then removed, the render segments redrawn and the overlays
        // rebuilt.
        case 2:
          {
            var height = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.patternHeight), 52, 46);
            if (height != this.patternHeight)
            {
              if (this.patternHeight == 0d && this.tool.Speed == 0d)
              {
                this.patternWidth = this.tool.Diameter;
              }
              this.patternHeight = height;
              this.ScriptKind2();
              this.UpdateBounds();
              this.UpdateOverlays();
            }
            return false;
          }
        // Spacing and height are filled in when they are 0. Example: a 6 mm tool gives spacing 12
        // and height 6. The connectors are then dropped and the whole element rebuilt.
        case 3:
          {
            var count = StateTracker.AbsOrSign(ValueConverter2.ToInt(value, this.connectorCount), 878, 844);
            if (count != this.connectorCount)
            {
              this.connectorCount = count;
              if (this.connectorSpacing == 0d)
              {
                this.connectorSpacing = this.toolDiameter * 2d;
              }
              if (this.connectorHeight == 0d)
              {
                this.connectorHeight = this.toolDiameter;
              }
              this.ParamValues();
              this.UpdateLinks();
            }
            return false;
          }
        case 4:
          {
            this.patternFlag = (bool)value;
            this.ScriptKind2();
            this.UpdateLinks();
            return true;
          }
        case 5:
          {
            var width = Math.Abs(ValueConverter2.ToDouble(value, this.patternWidth));
            if (width != this.patternWidth)
            {
              this.patternWidth = width;
              this.ScriptKind2();
              this.UpdateBounds();
              this.UpdateOverlays();
            }
            return false;
          }
        case 6:
          {
            var spacing = Math.Abs(ValueConverter2.ToDouble(value, this.connectorSpacing));
            if (spacing != this.connectorSpacing)
            {
              this.connectorSpacing = spacing;
              this.ParamValues();
              this.UpdateBounds();
              this.UpdateOverlays();
            }
            return true;
          }
        // Only a positive height is stored, and nothing is rebuilt, because the height is read
        // only when BuildPaths runs.
        case 7:
          {
            var height = Math.Abs(ValueConverter2.ToDouble(value, this.connectorHeight));
            if (height != this.connectorHeight)
            {
              if (height > 0d)
              {
                this.connectorHeight = height;
              }
            }
            return true;
          }
        case 8:
          {
            var reserve = Math.Abs(ValueConverter2.ToDouble(value, this.finishAllowance));
            if (reserve != this.finishAllowance)
            {
              this.finishAllowance = reserve;
              this.UpdateLinks();
            }
            return true;
          }
        // Stored without a rebuild; OnRemoved sets depth again from the stroke on the next rebuild
        // outside loading.
        case 9:
          {
            var newDepth = Math.Abs(ValueConverter2.ToDouble(value, this.depth));
            if (newDepth != this.depth)
            {
              this.depth = newDepth;
            }
            return true;
          }
        case 10:
          {
            this.isVisible = (bool)value;
            return true;
          }
        // Changes the first ring step or spiral margin and rebuilds; OnRemoved replaces it when
        // the tool changes and the new tool's feed is 0.
        case 11:
          {
            var step = Math.Abs(ValueConverter2.ToDouble(value, this.stepOver));
            if (step != this.stepOver)
            {
              this.stepOver = step;
              this.UpdateLinks();
            }
            return false;
          }
        // Changes the spiral point spacing and rebuilds; RefreshState sets it again from the unit
        // setting outside loading.
        case 12:
          {
            var newResolution = Math.Abs(ValueConverter2.ToDouble(value, this.resolution));
            if (newResolution != this.resolution)
            {
              this.resolution = newResolution;
              this.UpdateLinks();
            }
            return false;
          }
        default:
          {
            return base.TrySetParam(index, value);
          }
      }
    }

    /// <summary>
    /// Called once per named field while reading. Unknown names are ignored, and a null name skips
    /// straight to the final check. Overlays attach to paths by position, so the paths field must
    /// already have been read; OnWriteExtra writes it before the overlay counts.
    /// </summary>
    protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
    {
      if (name != null)
      {
        if (readKeys == null)
        {
          var keys = new Dictionary<string, int>(18);
          keys.Add(StringDecoder.DecodeString4(877434083), 0);
          keys.Add(StringDecoder.DecodeString3(1419167249), 1);
          keys.Add(StringDecoder.DecodeString2(673209562), 2);
          keys.Add(StringDecoder.DecodeString5(1122166535), 3);
          keys.Add(StringDecoder.ResolveString3(1195819557), 4);
          keys.Add(StringDecoder.DecodeString4(877434082), 5);
          keys.Add(StringDecoder.DecodeString3(1419167248), 6);
          keys.Add(StringDecoder.DecodeString2(673209557), 7);
          keys.Add(StringDecoder.DecodeString5(1122166562), 8);
          keys.Add(StringDecoder.ResolveString3(1195819556), 9);
          keys.Add(StringDecoder.Decode(1825513530), 10);
          keys.Add(StringDecoder.DecodeString2(673209556), 11);
          keys.Add(StringDecoder.ResolveString(1296866960), 12);
          keys.Add(StringDecoder.DecodeString4(877434081), 13);
          keys.Add(StringDecoder.DecryptString(65597268), 14);
          keys.Add(StringDecoder.DecodeString5(1122166528), 15);
          keys.Add(StringDecoder.DecodeString(1266591411), 16);
          keys.Add(StringDecoder.DecodeString3(1419167251), 17);
          readKeys = keys;
        }
        int key;
        if (readKeys.TryGetValue(name, out key))
        {
          switch (key)
          {
            case 0:
              {
                this.operation = (DrillOperation)SmoothingFilter.ReadInt(reader, 501, 407);
                break;
              }
            case 1:
              {
                this.titleValue = PageSettings2.ReadDoubleValue(reader, 767, 744);
                break;
              }
            case 2:
              {
                this.spare1 = PageSettings2.ReadDoubleValue(reader, 155, 140);
                break;
              }
            case 3:
              {
                this.spare2 = PageSettings2.ReadDoubleValue(reader, 88, 79);
                break;
              }
            case 4:
              {
                this.clockwise = PririTra.Script.Drill.ReadBool(reader, 942, 979);
                break;
              }
            case 5:
              {
                this.isVisible = PririTra.Script.Drill.ReadBool(reader, 509, 384);
                break;
              }
            case 6:
              {
                this.depth = PageSettings2.ReadDoubleValue(reader, 103, 112);
                break;
              }
            case 7:
              {
                this.stepOver = PageSettings2.ReadDoubleValue(reader, 469, 450);
                break;
              }
            case 8:
              {
                this.resolution = PageSettings2.ReadDoubleValue(reader, 487, 496);
                break;
              }
            case 9:
              {
                this.clearance = PageSettings2.ReadDoubleValue(reader, 440, 431);
                break;
              }
            case 10:
              {
                this.allowance = PageSettings2.ReadDoubleValue(reader, 515, 532);
                break;
              }
            case 11:
              {
                // The stored id is looked up in the stroke's catalog groups and the match becomes
                // the target, which rewires events and runs UpdateLinks.
                var shapeId = SmoothingFilter.ReadInt(reader, 262, 356);
                this.AttachShape(this.Stroke.Manager().GetCatalog().GetGroups().FindElementByKey(shapeId));
                break;
              }
            case 12:
              {
                this.pointLists = new List<PointList>();
                ErrorReporter.ReadLists(this.pointLists, reader);
                break;
              }
            case 13:
              {
                this.paths = new List<SegmentPath>();
                PanelExtensions.ReadPanels(this.paths, reader);
                break;
              }
            case 14:
              {
                this.finishStart = SmoothingFilter.ReadInt(reader, 393, 491);
                break;
              }
            case 15:
              {
                // A zero count means no shared pattern values follow in the stream, which matches
                // OnWriteExtra. Pattern i is bound to paths[i].
                var count = SmoothingFilter.ReadInt(reader, 98, 0);
                if (count > 0)
                {
                  this.patternHeight = PageSettings2.ReadDoubleValue(reader, 422, 433);
                  this.patternFlag = PririTra.Script.Drill.ReadBool(reader, 915, 1006);
                  this.patternWidth = PageSettings2.ReadDoubleValue(reader, 364, 379);
                  this.toolDiameter = PageSettings2.ReadDoubleValue(reader, 109, 122);
                  var item = 0;
                  while (item < count)
                  {
                    var pattern = new ArcPattern(this.Material);
                    pattern.SetPath(this.paths[item]);
                    pattern.ReadState(reader);
                    this.patterns.Add(pattern);
                    pattern.SetTag(this);
                    this.Stroke.Overlays().Add(pattern);
                    item++;
                  }
                }
                break;
              }
            case 16:
              {
                var count = SmoothingFilter.ReadInt(reader, 306, 336);
                if (count > 0)
                {
                  this.connectorCount = SmoothingFilter.ReadInt(reader, 54, 84);
                  this.connectorSpacing = PageSettings2.ReadDoubleValue(reader, 971, 988);
                  this.connectorHeight = PageSettings2.ReadDoubleValue(reader, 120, 111);
                  var item = 0;
                  while (item < count)
                  {
                    // Each connector finds its path through the anchor index stored in its own
                    // state, so the state must be read before SetSegments.
                    var connector = new RouteConnector2(this.Material);
                    connector.ReadState(reader);
                    connector.SetSegments(this.paths[connector.GetAnchorIndex()]);
                    this.connectors.Add(connector);
                    connector.SetTag(this);
                    this.Stroke.Overlays().Add(connector);
                    item++;
                  }
                }
                break;
              }
            case 17:
              {
                var count = reader.ReadInt32();
                for (var item = 0; item < count; item++)
                {
                  var outline = new PathOutline(this.Material);
                  outline.SetSegments(this.paths[item]);
                  outline.ReadFrom(reader);
                  this.outlines.Add(outline);
                  outline.SetTag(this);
                  this.Stroke.Overlays().Add(outline);
                }
                break;
              }
          }
        }
      }
      // Runs after every field, but takes effect only once a target is attached, which the writer
      // stores last. For the enum's zero value and Boring, Manual or Tapping, the fill color is
      // reset to the stroke default and the element is rebuilt.
      if (this.operation == default(DrillOperation)
        || this.operation == DrillOperation.Boring
        || this.operation == DrillOperation.Manual
        || this.operation == DrillOperation.Tapping)
      {
        if (this.target != null)
        {
          if (this.Stroke != null)
          {
            this.FillColor = this.Stroke.GetDefaultColor();
          }
          this.UpdateLinks();
        }
      }
    }

    /// <summary>
    /// Writes every persisted field under its name. The order matters: paths come before the
    /// overlay blocks that refer to them by index, and the target id comes last. The target must be
    /// non-null when saving.
    /// </summary>
    protected override void OnWriteExtra(BinaryWriter writer)
    {
      StreamWriterHelper.WriteInt(writer, StringDecoder.DecryptString(65597208), (int)this.operation);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.DecodeString4(877434001), this.titleValue);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.ResolveString(1296866967), this.spare1);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.DecodeString2(673209590), this.spare2);
      StreamWriterHelper.WriteBool(writer, StringDecoder.Decode(1825513489), this.clockwise);
      StreamWriterHelper.WriteBool(writer, StringDecoder.ResolveString3(1195819559), this.isVisible);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.ResolveString2(2082973789), this.depth);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.DecodeString3(1419167250), this.stepOver);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.DecodeString(1266591369), this.resolution);
      ErrorReporter.WriteLists(writer, StringDecoder.DecodeString5(1122166529), this.pointLists);
      PanelExtensions.WriteNamedPanels(writer, StringDecoder.DecryptString(65597269), this.paths);
      StreamWriterHelper.WriteInt(writer, StringDecoder.DecodeString4(877434080), this.finishStart);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.ResolveString(1296866966), this.clearance);
      StreamWriterHelper.WriteDouble(writer, StringDecoder.DecodeString2(673209559), this.allowance);
      // Each overlay block writes its count first and writes its shared values only when the count
      // is above 0, which is the layout OnReadExtra expects.
      StreamWriterHelper.WriteInt(writer, StringDecoder.Decode(1825513529), this.patterns.Count);
      if (this.patterns.Count > 0)
      {
        ColorSchemeUpdater.WriteValue(writer, this.patternHeight, 106, 101);
        Segment3D.WriteFlag(writer, this.patternFlag, 664, 767);
        ColorSchemeUpdater.WriteValue(writer, this.patternWidth, 738, 749);
        ColorSchemeUpdater.WriteValue(writer, this.toolDiameter, 414, 401);
        foreach (var pattern in this.patterns)
        {
          pattern.WriteState(writer);
        }
      }
      StreamWriterHelper.WriteInt(writer, StringDecoder.DecodeString3(1419167277), this.connectors.Count);
      if (this.connectors.Count > 0)
      {
        ItemListView.WriteValue(writer, this.connectorCount, 727, 678);
        ColorSchemeUpdater.WriteValue(writer, this.connectorSpacing, 162, 173);
        ColorSchemeUpdater.WriteValue(writer, this.connectorHeight, 700, 691);
        foreach (var connector in this.connectors)
        {
          connector.WriteState(writer);
        }
      }
      StreamWriterHelper.WriteInt(writer, StringDecoder.DecodeString2(673209558), this.outlines.Count);
      if (this.outlines.Count > 0)
      {
        foreach (var outline in this.outlines)
        {
          outline.WriteTo(writer);
        }
      }
      StreamWriterHelper.WriteInt(writer, StringDecoder.ResolveString2(2082973788), this.target.ZIndex());
    }

    /// <summary>
    /// Drops the segment cache, so the next BuildPaths regenerates it from the current outlines or
    /// patterns.
    /// </summary>
    public override void OnBeforeSave()
    {
      this.cachedPaths = null;
    }

    /// <summary>
    /// Selects the half-open range [0, finishStart), or all paths when finishStart or clearance is
    /// 0. Example: finishStart 1 with 2 paths selects only paths[0]. Only the spiral branch of
    /// BuildPaths reads this range.
    /// </summary>
    public override List<SegmentPath> Slice(double startHeight, double z, double feedRate, double plungeRate)
    {
      this.rangeStart = 0;
      this.rangeEnd = this.finishStart;
      if (this.rangeEnd == 0 || this.clearance == 0d)
      {
        this.rangeEnd = this.paths.Count;
      }
      return this.BuildPaths(startHeight, z, feedRate, plungeRate);
    }

    /// <summary>
    /// Selects the finishing range [finishStart, Count); with no finishing split it returns an
    /// empty list without building anything.
    /// </summary>
    public override List<SegmentPath> Split(double startHeight, double z, double feedRate, double plungeRate)
    {
      if (this.finishStart > 0)
      {
        this.rangeStart = this.finishStart;
        this.rangeEnd = this.paths.Count;
        return this.BuildPaths(startHeight, z, feedRate, plungeRate);
      }
      return new List<SegmentPath>();
    }

    /// <summary>
    /// Produces the cutting segments at height z. The profile and offset operations build from the
    /// cached outline or pattern segments, the spirals from the selected range of paths, and the
    /// point operations return an empty list.
    /// </summary>
    private List<SegmentPath> BuildPaths(double startHeight, double z, double feedRate, double plungeRate)
    {
      List<SegmentPath> result = new List<SegmentPath>();
      switch (this.operation)
      {
        case DrillOperation.Inside:
        case DrillOperation.Outside:
        case DrillOperation.OffsetInside:
        case DrillOperation.OffsetOutside:
          {
            // Without patterns the cache holds one split outline per path; with patterns it is
            // extracted from them. The fallback loop below scales the cached segments in place.
            if (this.patterns.Count == 0)
            {
              if (this.cachedPaths == null)
              {
                this.cachedPaths = new List<SegmentPath>();
                foreach (var outline in this.outlines)
                {
                  this.cachedPaths.Add(outline.GetIsClosed().SplitAt(outline.GetIsVisible(), outline.GetTag()));
                }
              }
              // Connectors apply only while z is below the stroke's top Z plus connectorHeight.
              // The cache is indexed by path index here, so this branch relies on one outline per
              // path, and each path is cloned so the cache is left unchanged.
              if (this.connectorCount > 0 && z < this.Stroke.GetTopZ() + this.connectorHeight)
              {
                double topHeight = this.Stroke.GetTopZ() + this.connectorHeight;
                for (int index = 0; index < this.paths.Count; index++)
                {
                  SegmentPath path = this.cachedPaths[index].Clone();
                  path.SetClockwise(this.clockwise);
                  // A lone closed arc is split into two half arcs through the point 2r to the left
                  // of its start. Example: start (15, 0) with radius 5 gives halves through (5,
                  // 0).
                  if (path.Count == 1 && path[0].IsClosed)
                  {
                    SegmentPath halves = new SegmentPath();
                    Point3D start = path[0].StartPoint;
                    double oppositeX = CoordinateReader.ReadX(ref start, 62, 89) - path[0].Radius * 2d;
                    start = path[0].StartPoint;
                    double oppositeY = MainWindow.ReadPointY(ref start, 345, 375);
                    start = path[0].StartPoint;
                    halves.Add(new Arc2(path[0].StartPoint, path[0].CenterPoint, new Point3D(oppositeX, oppositeY, ArcShape3.ExtractZ(ref start, 106, 11)), this.clockwise, null));
                    start = path[0].StartPoint;
                    oppositeX = CoordinateReader.ReadX(ref start, 890, 797) - path[0].Radius * 2d;
                    start = path[0].StartPoint;
                    oppositeY = MainWindow.ReadPointY(ref start, 807, 777);
                    start = path[0].StartPoint;
                    halves.Add(new Arc2(new Point3D(oppositeX, oppositeY, ArcShape3.ExtractZ(ref start, 125, 28)), path[0].CenterPoint, path[0].StartPoint, this.clockwise, null));
                    path = halves;
                  }
                  path.ScaleSegments(z);
                  List<RouteConnector2> placed = new List<RouteConnector2>();
                  // Only connectors whose path is this paths entry are copied onto the scaled path
                  // at their anchor XY and height z; the copies are disposed once sampled.
                  foreach (RouteConnector2 connector in this.connectors)
                  {
                    if (connector.GetIsClosed() == this.paths[index])
                    {
                      RouteConnector2 copy = new RouteConnector2(this.Material);
                      copy.SetSegments(path);
                      Point3D anchor = connector.GetAnchorPoint();
                      double anchorX = CoordinateReader.ReadX(ref anchor, 973, 938);
                      anchor = connector.GetAnchorPoint();
                      copy.Configure(new Point3D(anchorX, MainWindow.ReadPointY(ref anchor, 822, 792), z), this.connectorSpacing, this.toolDiameter);
                      placed.Add(copy);
                    }
                  }
                  if (placed.Count > 0)
                  {
                    result.AddRange(this.SampleSegments(placed, path, z, topHeight));
                    foreach (RouteConnector2 copy in placed)
                    {
                      copy.Dispose();
                    }
                  }
                  else
                  {
                    result.Add(path);
                  }
                }
                // Only the first resulting segment is trimmed from startHeight; every later one
                // starts from the connector top height.
                List<SegmentPath> trimmed = new List<SegmentPath>();
                bool first = true;
                foreach (SegmentPath path in result)
                {
                  if (first)
                  {
                    trimmed.Add(this.Trim(path, startHeight, z, feedRate, plungeRate));
                    first = false;
                  }
                  else
                  {
                    trimmed.Add(this.Trim(path, topHeight, z, feedRate, plungeRate));
                  }
                }
                return trimmed;
              }
            }
            else if (this.cachedPaths == null)
            {
              this.cachedPaths = this.ExtractPaths(this.patterns, this.paths);
            }
            foreach (SegmentPath path in this.cachedPaths)
            {
              path.ScaleSegments(z);
              result.Add(this.Trim(path, startHeight, z, feedRate, plungeRate));
            }
            return result;
          }
        case DrillOperation.SpiralInside:
        case DrillOperation.SpiralOutside:
          {
            // Spiral paths are scaled in place and trimmed, only within the range set by Slice or
            // Split.
            for (int index = this.rangeStart; index < this.rangeEnd; index++)
            {
              this.paths[index].ScaleSegments(z);
              result.Add(this.Trim(this.paths[index], startHeight, z, feedRate, plungeRate));
            }
            return result;
          }
        default:
          {
            return result;
          }
      }
    }

    /// <summary>
    /// Returns a one-item list holding the Stroke2 location, so for Target it includes the depth.
    /// </summary>
    public List<Point3D> GetCenterPoints()
    {
      List<Point3D> points = new List<Point3D>();
      points.Add(this.Stroke2());
      return points;
    }

    internal static void SetBorderStyle(System.Windows.Forms.ListBox listBox, System.Windows.Forms.BorderStyle style, int key1, int key2)
    {
      listBox.BorderStyle = style;
    }

    internal static System.Net.WebRequest CreateWebRequest(string address, int key1, int key2)
    {
      return System.Net.WebRequest.Create(address);
    }

    internal static SlimDX.Result SetRenderState(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.RenderState state, bool value, int key1, int key2)
    {
      return device.SetRenderState(state, value);
    }

    internal static void RemoveRow(System.Windows.Controls.RowDefinitionCollection rows, int index, int key1, int key2)
    {
      rows.RemoveAt(index);
    }

      /// <summary>
      /// Same path as the Page setter, so the marker and the stroke notification follow the new
      /// value.
      /// </summary>
      public void SetOperation(DrillOperation value)
      {
          this.Page(value);
      }

      /// <summary>
      /// The shape the hole is made at.
      /// </summary>
      public void SetShape(Shape2 shape)
      {
          // Goes through SetTarget, so the element is rebuilt even when the same shape is passed
          // again.
          this.SetTarget(shape);
      }
  }
}
