/*
 * Turns a set of source shapes into a milling toolpath in one of three modes and keeps render
 * segments of that path in step with it. ApplyHandles takes the shapes and picks Surface or
 * Contour mode from whether they carry mesh faces. ProcessEdges then runs BuildOutlines,
 * BuildContours (tool-offset outlines stacked at step-down levels by BuildDepthPasses) or
 * BuildSurface (outlines densified and dropped onto the mesh through a uniform face grid set up by
 * ComputeCellSize). Each build refills the shared paths list and the slots list of render
 * segments, and OnCreated releases those segments before the next build. OnBeforeSave must run
 * before a series of Slice calls; in non-Contour modes each Slice call lowers the path a further
 * step.
 */
namespace Geometry
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows;
  using System.Windows.Media.Media3D;

  public class ToolpathLayer : SketchElement
  {
    /// <summary>
    /// Source shapes whose body outlines and mesh faces feed every build; group events remove
    /// entries, and when the list becomes empty the layer asks its stroke to remove it.
    /// </summary>
    private List<Shape2> shapes;
    /// <summary>
    /// Renderer groups whose modified, moved and resized events are subscribed; each group is held
    /// once, and UnhookGroups detaches and clears them all.
    /// </summary>
    private List<ElementGroup> groups;
    /// <summary>
    /// The generated toolpath; refilled by each build, read and written with the layer's saved
    /// data, and cloned per call by Slice.
    /// </summary>
    private List<SegmentPath> paths;
    private double depth;
    private bool extraOption;
    /// <summary>
    /// Render segments created from the paths; OnCreated hands them back to Material and empties
    /// the list.
    /// </summary>
    private List<BufferSlot> slots;
    private bool clockwise;
    private MillTool tool;
    /// <summary>
    /// Shape ids read from a saved layer; while non-null, ProcessEdges resolves them and restores
    /// the loaded path instead of rebuilding.
    /// </summary>
    private List<long> pendingShapeIds;
    private GeometryManager geometryManager;
    /// <summary>
    /// Set while BuildContours or BuildSurface runs; UpdateBounds skips recolouring slots while it
    /// is set.
    /// </summary>
    private bool isComputing;
    private EngraveMode mode;
    /// <summary>
    /// Smallest Z found in the paths by UpdateLowestZ, or double.MaxValue when there are no paths.
    /// </summary>
    private double lowestZ;
    private Rect3D meshBounds;
    /// <summary>
    /// XY union of all face bounds; together with cellSize, columnCount and rowCount it maps a
    /// point to a cell of grid, which is indexed [column][row] and holds null where no face was
    /// bucketed.
    /// </summary>
    private Rect gridBounds;
    private double cellSize;
    private int columnCount;
    private int rowCount;
    private LinkedList<MeshFace>[][] grid;
    /// <summary>
    /// One pass per densified outline in BuildSurface; each pass is a list of groups, and each
    /// group is a list of rows.
    /// </summary>
    private List<List<List<SegmentPath>>> passes;
    /// <summary>
    /// Per-call Slice state, reset by OnBeforeSave: how far the current slice lies below the path,
    /// and whether the next result is reversed.
    /// </summary>
    private double currentDepth;
    private bool reverseOrder;
    private Alignment alignment;
    /// <summary>
    /// Signed distance from the outline: negative for inside and positive for outside.
    /// </summary>
    private double toolOffset;
    /// <summary>
    /// Lowest Z of the mesh bounds as set by ApplyHandles; it can also be edited through parameter
    /// 4.
    /// </summary>
    private double meshBase;
    private bool hasMesh;
    private PolygonClipper clipper;

    /// <summary>
    /// Sets the tool used for offsets and builds; OnRemoved replaces it with the tool looked up by
    /// name whenever that lookup gives a different tool.
    /// </summary>
    public void SetScale(MillTool value)
    {
      tool = value;
    }

    /// <summary>
    /// Printable, deletable and read-only each report false only in Contour mode.
    /// </summary>
    public override bool IsPrintable()
    {
    return mode != EngraveMode.Contour;
      }

    /// <summary>
    /// Lowest Z of the toolpath minus the depth; for example a lowest Z of -2 and a depth of 1.5
    /// give -3.5. With no paths, lowestZ stays at double.MaxValue, so the result is very large.
    /// </summary>
    public override double Weight()
    {
    UpdateLowestZ();
    return lowestZ - depth;
      }

    public override bool CanDelete2()
    {
    return mode != EngraveMode.Contour;
      }

    public override bool IsReadOnly()
    {
    return mode != EngraveMode.Contour;
      }

    public ToolpathLayer(GeometryManager manager)
      : base(manager)
    {
      // clockwise starts true; OnRemoved can only turn it off, while parameter 1 can set it either
      // way.
      Kind = OperationKind.Toolpath;
      clockwise = true;
      pendingShapeIds = null;
      CanDelete = false;
      geometryManager = manager;
      // The label is built from a localized prefix, a separator and the next page id.
      Label = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819573)) + StringDecoder.ResolveString3(1195819547) + PageManager.NextId().ToString();

      shapes = new List<Shape2>();
      groups = new List<ElementGroup>();
      paths = new List<SegmentPath>();
      slots = new List<BufferSlot>();

      // The layer starts in Outline mode with Center alignment; ApplyHandles later replaces the
      // mode.
      depth = 0.0;
      mode = EngraveMode.Outline;
      alignment = Alignment.Center;
      clipper = new PolygonClipper();
    }

    public override void Dispose()
    {
      // Groups are unhooked first, so no group event reaches the layer while it is being torn
      // down; OnCreated then releases the render slots.
      UnhookGroups();
      OnCreated();
      base.Dispose();
    }

    public override void OnCreated()
    {
      // Each render segment is handed back to Material before the list is cleared; every build
      // calls this first, so segments from an earlier build are released rather than kept next to
      // the new ones.
      foreach (BufferSlot slot in slots)
      {
        Material.ReleaseSegment(slot);
      }

      slots.Clear();
      base.OnCreated();
    }

    /// <summary>
    /// Both Material2 overrides only forward to the base class.
    /// </summary>
    public override GeometryManager Material2()
    {
    return base.Material2();
      }

    public override void Material2(GeometryManager value)
    {
    base.Material2(value);
      }

    /// <summary>
    /// Copies are fresh layers on the same Material with default settings; no field values are
    /// carried over here.
    /// </summary>
    protected override SketchElement CreateInstance()
    {
      return new ToolpathLayer(Material);
    }

    private string GetModeLabel(EngraveMode value)
    {
      // Outline, and any value not listed, falls through to the default label.
      switch (value)
      {
        case EngraveMode.Contour:
          {
            return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877434084));
          }
        case EngraveMode.Surface:
          {
            return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166537));
          }
        default:
          {
            return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167269));
          }
      }
    }

    /// <summary>
    /// Compares the text with localized labels; text matching none of them becomes Outline.
    /// </summary>
    private EngraveMode ParseMode(string text)
    {
      if (text == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167268)))
      {
        return EngraveMode.Contour;
      }

      if (text == Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866969)))
      {
        return EngraveMode.Surface;
      }

      return EngraveMode.Outline;
    }

    /// <summary>
    /// Lists the parameter indices that apply in the current state. For example, an Outline layer
    /// with a mesh and Center alignment gives 2, 3, 4, 0, 5, 6, while a Contour layer without a
    /// mesh and with Free alignment gives 2, 3, 4.
    /// </summary>
    public override int[] GetIndices()
    {
      List<int> indices = new List<int>();

      if (mode == EngraveMode.Contour || mode == EngraveMode.Outline)
      {
        indices.Add(2);
      }

      indices.Add(3);
      indices.Add(4);

      if (hasMesh)
      {
        indices.Add(0);
      }

      if (mode == EngraveMode.Outline)
      {
        indices.Add(5);
      }

      if (alignment != Alignment.Free)
      {
        indices.Add(6);
      }

      return indices.ToArray();
    }

    /// <summary>
    /// With Center alignment the base class's index list is used; any other alignment exposes only
    /// index 6, the tool offset.
    /// </summary>
    public override int[] GetFlatIndices()
    {
      if (alignment == Alignment.Center)
      {
        return base.GetIndices();
      }

      return new int[] { 6 };
    }

    public override object GetParam(int index)
    {
      switch (index)
      {
        case 0:
          {
            // Selector layout: slot 0 holds the label of the current mode and slots 1 to 3 list
            // all three choices; TrySetParam reads slot 0 back as the chosen mode.
            string[] modes = new string[4];
            modes[0] = GetModeLabel(mode);
            modes[1] = GetModeLabel(EngraveMode.Outline);
            modes[2] = GetModeLabel(EngraveMode.Contour);
            modes[3] = GetModeLabel(EngraveMode.Surface);
            return modes;
          }
        case 1:
          {
            return clockwise;
          }
        case 2:
          {
            return depth;
          }
        case 3:
          {
            return extraOption;
          }
        case 4:
          {
            return meshBase;
          }
        case 5:
          {
            // Same layout as the mode selector: slot 0 is the current alignment's label, followed
            // by four choice labels.
            string[] alignments = new string[5];
            alignments[0] = Localizer.ResourceLookup.GetString(GetAlignmentLabel());
            alignments[1] = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973782));
            alignments[2] = Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597349));
            alignments[3] = Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513672));
            alignments[4] = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591301));
            return alignments;
          }
        case 6:
          {
            return toolOffset;
          }
        default:
          {
            return base.GetParam(index);
          }
      }
    }

    public override string GetParamName(int index)
    {
      // Indices 0 to 6 line up with GetParam and TrySetParam; any other index goes to the base
      // class.
      switch (index)
      {
        case 0:
          {
            return StringDecoder.ResolveString3(1195819572);
          }
        case 1:
          {
            return StringDecoder.DecodeString2(673209555);
          }
        case 2:
          {
            return StringDecoder.DecodeString4(877434071);
          }
        case 3:
          {
            return StringDecoder.DecodeString5(1122166547);
          }
        case 4:
          {
            return StringDecoder.DecodeString3(1419167289);
          }
        case 5:
          {
            return StringDecoder.ResolveString3(1195819575);
          }
        case 6:
          {
            return StringDecoder.DecodeString2(673209536);
          }
        default:
          {
            return base.GetParamName(index);
          }
      }
    }

    /// <summary>
    /// Seven layer-specific parameters, numbered 0 to 6.
    /// </summary>
    public override int ParamCount()
    {
      return 7;
    }

    /// <summary>
    /// Of this layer's own indices, only 1 returns true; the others return false whether or not the
    /// value changed.
    /// </summary>
    public override bool TrySetParam(int index, object value)
    {
      switch (index)
      {
        case 0:
          {
            // Only element 0 of the selector array is read; a changed mode goes through
            // UpdateLinks, which rebuilds the path and then refreshes slot colours.
            EngraveMode newMode = ParseMode(((string[])value)[0]);

            if (newMode != mode)
            {
              mode = newMode;
              UpdateLinks();
            }

            return false;
          }
        case 1:
          {
            clockwise = (bool)value;
            return true;
          }
        case 2:
          {
            double newDepth = ValueConverter2.ToDouble(value, depth);

            // Only Contour mode rebuilds when the depth changes; in other modes the depth is used
            // later by Weight and by Slice.
            if (newDepth != depth)
            {
              depth = newDepth;

              if (mode == EngraveMode.Contour)
              {
                ProcessEdges();
              }
            }

            return false;
          }
        case 3:
          {
            extraOption = (bool)value;
            // Rebuilds every time, even when the flag keeps its old value.
            ProcessEdges();
            return false;
          }
        case 4:
          {
            double newBase = LayoutBase.ToDouble(value, meshBase);

            // meshBase is stored without a rebuild.
            if (newBase != meshBase)
            {
              meshBase = newBase;
            }

            return false;
          }
        case 5:
          {
            // Only element 0 is read; null text leaves the alignment unchanged, and a new
            // alignment recomputes toolOffset from the tool diameter.
            string text = (string)((Array)value).GetValue(0);

            if (text != null && Drill2.MatchesName(text, StringDecoder.ResolveString(1296867048), 873, 846))
            {
              Alignment newAlignment = ParseAlignment(text);

              if (newAlignment != alignment)
              {
                alignment = newAlignment;
                UpdateToolOffset();
              }
            }

            return false;
          }
        case 6:
          {
            // The typed offset is stored directly, but UpdateToolOffset overwrites it on the next
            // build or bounds update unless the alignment is Free or no tool is set, because its
            // switch has no Free case.
            double newOffset = LayoutBase.ToDouble(value, toolOffset);

            if (newOffset != toolOffset)
            {
              toolOffset = newOffset;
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
    /// Returns the lookup argument for the current alignment's label, which the caller localizes; a
    /// value outside the four known alignments gets a separate fallback.
    /// </summary>
    private string GetAlignmentLabel()
    {
      if (alignment == Alignment.Center)
      {
        return StringDecoder.Decode(1825513671);
      }

      if (alignment == Alignment.Inside)
      {
        return StringDecoder.DecodeString5(1122166556);
      }

      if (alignment == Alignment.Outside)
      {
        return StringDecoder.Decode(1825513672);
      }

      if (alignment == Alignment.Free)
      {
        return StringDecoder.DecodeString5(1122166557);
      }

      return StringDecoder.DecodeString3(1419167300);
    }

    /// <summary>
    /// Text matching none of the localized labels becomes Center.
    /// </summary>
    private Alignment ParseAlignment(string text)
    {
      if (text == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877434075)))
      {
        return Alignment.Inside;
      }

      if (text == Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973781)))
      {
        return Alignment.Outside;
      }

      if (text == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877434074)))
      {
        return Alignment.Free;
      }

      return Alignment.Center;
    }

    /// <summary>
    /// shapes is not cleared here, so shapes from earlier calls stay and their faces count toward
    /// the bounds; hasMesh, however, is decided only from the incoming items. The mode is then
    /// forced to Surface or Contour, whatever was chosen before.
    /// </summary>
    public override void ApplyHandles(List<Shape2> items)
    {
      UnhookGroups();
      hasMesh = false;

      foreach (Shape2 shape in items)
      {
        AddOutline(shape);

        if (shape.GetEdges().Count > 0)
        {
          hasMesh = true;
        }
      }

      List<MeshFace> faces = new List<MeshFace>();

      foreach (Shape2 shape in shapes)
      {
        foreach (RenderBatch batch in shape.GetEdges())
        {
          faces.AddRange(batch);
        }
      }

      if (faces.Count > 0)
      {
        // Bounds start from the first face and grow by union with every face; the repeated union
        // with the first face changes nothing.
        meshBounds = faces[0].ComputeBounds3D();

        foreach (MeshFace face in faces)
        {
          meshBounds.Union(face.ComputeBounds3D());
        }

        // Rect3D.Z is the minimum corner, so meshBase becomes the lowest point of the mesh.
        meshBase = meshBounds.Z;
      }

      if (hasMesh)
      {
        mode = EngraveMode.Surface;
      }
      else
      {
        mode = EngraveMode.Contour;
      }

      HookShapes();
      IsSelected = true;
    }

    /// <summary>
    /// A shape already in the list is ignored; events are hooked separately by HookShapes.
    /// </summary>
    public void AddOutline(Shape2 shape)
    {
      if (!shapes.Contains(shape))
      {
        shapes.Add(shape);
      }
    }

    private void HookShapes()
    {
      foreach (Shape2 shape in shapes)
      {
        HookShape(shape);
      }
    }

    /// <summary>
    /// Detaches the three group handlers and forgets the groups; the Changed handlers on the shapes
    /// are not touched here.
    /// </summary>
    private void UnhookGroups()
    {
      foreach (ElementGroup group in groups)
      {
        group.RemoveModifiedHandler(new ChangeHandler(OnGroupModified));
        group.RemoveMovedHandler(new ChangeHandler(OnGroupMoved));
        group.RemoveResizedHandler(new ChangeHandler(OnGroupResized));
      }

      groups.Clear();
    }

    /// <summary>
    /// Null shapes are ignored. Each shape gets a Changed handler, and its renderer group is
    /// subscribed only once, however many shapes share that group.
    /// </summary>
    private void HookShape(Shape2 shape)
    {
      if (shape == null)
      {
        return;
      }

      shape.AddChanged(new EventHandler(OnShapeChanged));

      if (shape.Renderer() == null)
      {
        return;
      }

      if (groups.Contains(shape.Renderer()))
      {
        return;
      }

      ElementGroup group = shape.Renderer();
      groups.Add(group);
      group.AddModifiedHandler(new ChangeHandler(OnGroupModified));
      group.AddMovedHandler(new ChangeHandler(OnGroupMoved));
      group.AddResizedHandler(new ChangeHandler(OnGroupResized));
    }

    private void OnGroupModified(object sender, EntityEventArgs e)
    {
      // Drops the event's target shape and its Changed handler; once no shapes remain, the layer
      // asks Stroke2() to remove it.
      if (shapes.Contains(e.Target()))
      {
        e.Target().RemoveChanged(new EventHandler(OnShapeChanged));
        shapes.Remove(e.Target());
      }

      if (shapes.Count == 0)
      {
        Stroke2().RemoveElement(this);
      }
    }

    private void OnGroupMoved(object sender, EntityEventArgs e)
    {
      // A move leaves shapes unchanged and only checks whether the layer has run out of shapes.
      if (shapes.Count == 0)
      {
        Stroke2().RemoveElement(this);
      }
    }

    private void OnGroupResized(object sender, EntityEventArgs e)
    {
      // Removes every listed shape that the layer holds, without detaching its Changed handler; an
      // empty list then removes the layer.
      foreach (Shape2 shape in e.Entities())
      {
        if (shapes.Contains(shape))
        {
          shapes.Remove(shape);
        }
      }

      if (shapes.Count == 0)
      {
        Stroke2().RemoveElement(this);
      }
    }

    /// <summary>
    /// Attached to every hooked shape but has no body, so shape changes trigger no rebuild from
    /// here.
    /// </summary>
    private void OnShapeChanged(object sender, EventArgs e)
    {
    }

    public override void OnEditBegin()
    {
      // Runs only for a layer that is both visible and dirty.
      if (!IsVisible || !IsDirty)
      {
        return;
      }

      // Auto refresh is switched off while every slot takes the device's current topology, then
      // put back to whatever it was before.
      bool autoRefresh = Material.Device().GetAutoRefresh();
      Material.Device().SetAutoRefresh(false);

      foreach (BufferSlot slot in slots)
      {
        Material.SetTopology(slot, Material.Device().GetTopology());
      }

      Material.Device().SetAutoRefresh(autoRefresh);
    }

    protected override void OnInitialize()
    {
      clipper.Refresh();
    }

    protected override void RefreshState()
    {
      // Re-resolves the tool by name before the base refresh runs.
      OnRemoved();
      base.RefreshState();
    }

    public override void UpdateLinks()
    {
      // Rebuilds the path for the current mode, then refreshes slot colours and the device.
      ProcessEdges();
      UpdateBounds();
    }

    /// <summary>
    /// Example: a tool diameter of 6 gives -3 for Inside, 3 for Outside and 0 for Center. Free
    /// alignment and a null tool leave toolOffset as it is.
    /// </summary>
    private void UpdateToolOffset()
    {
      if (tool == null)
      {
        return;
      }

      switch (alignment)
      {
        case Alignment.Center:
          {
            toolOffset = 0.0;
            break;
          }
        case Alignment.Inside:
          {
            toolOffset = -tool.Diameter / 2.0;
            break;
          }
        case Alignment.Outside:
          {
            toolOffset = tool.Diameter / 2.0;
            break;
          }
      }
    }

    protected override void ProcessEdges()
    {
      // Taken after a load, because OnReadExtra sets pendingShapeIds on every read. The saved
      // paths are reused rather than rebuilt, and only Contour mode re-expands them into depth
      // levels; clearing the ids makes the next call a full rebuild.
      if (pendingShapeIds != null)
      {
        foreach (long id in pendingShapeIds)
        {
          // Saved ids are cast to int and looked up from the root of the page's catalog.
          AddOutline(Stroke.GetPageManager().GetCatalog().GetRoot().FindShape((int)id));
        }

        HookShapes();

        if (mode == EngraveMode.Contour)
        {
          BuildDepthPasses();
        }

        pendingShapeIds = null;
        UpdateBounds();
        IsDirty = true;
        return;
      }

      Logger.Log(new object[] { StringDecoder.DecodeString(1266591300) + Label + StringDecoder.DecodeString4(877434070) });
      // The start time is kept only for the elapsed-time log line after the build.
      DateTime start = DateTime.Now;
      Stroke.GetPageManager().RequestNamedRefresh(Label);
      // Clipper results from an earlier build are cleared before new offsets are made.
      clipper.ClearAll();

      if (Stroke != null)
      {
        Stroke.GetPageManager().RequestFullRefresh();
      }

      // The build and the lowest-Z update run under the same lock that UpdateBounds takes. Nothing
      // is built without a tool, and Contour mode also needs at least one shape.
      lock (this)
      {
        UpdateToolOffset();

        if (tool != null)
        {
          if (shapes.Count > 0 && mode == EngraveMode.Contour)
          {
            BuildContours();
          }

          if (mode == EngraveMode.Outline)
          {
            BuildOutlines();
          }

          if (mode == EngraveMode.Surface)
          {
            BuildSurface();
          }

          UpdateLowestZ();
        }
      }

      TimeSpan elapsed = DateTime.Now - start;
      // Logs the build time as hours, minutes, seconds and milliseconds.
      Logger.Log(new object[] { string.Concat(new object[] { StringDecoder.DecodeString(1266591299), elapsed.Hours, StringDecoder.DecodeString2(673209539), elapsed.Minutes, StringDecoder.DecodeString(1266591400), elapsed.Seconds, StringDecoder.DecodeString2(673209539), elapsed.Milliseconds }) });
      Stroke.GetPageManager().RequestSilentRefresh();
      // Marking the layer dirty lets OnEditBegin push topology to the new slots.
      IsDirty = true;
    }

    public override void OnRemoved()
    {
      if (Stroke == null)
      {
        return;
      }

      // The tool is looked up by the stroke's tool name; an unchanged tool returns early, so
      // clockwise changes only when the tool itself changes.
      CamOperation found = ToolLibrary.Instance.FindByName(Stroke.GetToolName());

      if (tool == found)
      {
        return;
      }

      tool = (MillTool)found;

      if (tool == null)
      {
        return;
      }

      // A round corner with Thickness set, or a chamfer corner without it, turns clockwise off;
      // every other combination leaves clockwise unchanged.
      if (tool.Corner == JoinStyle.Round)
      {
        if (((CamOperation)tool).Thickness)
        {
          clockwise = false;
        }
      }
      else if (tool.Corner == JoinStyle.Chamfer)
      {
        if (!((CamOperation)tool).Thickness)
        {
          clockwise = false;
        }
      }
    }

    protected override void UpdateBounds()
    {
      // The isComputing check, not the lock, is what skips recolouring on the thread running a
      // build, because C# locks are re-entrant for the thread that holds them. The device refresh
      // below runs in either case.
      if (!isComputing)
      {
        lock (this)
        {
          UpdateToolOffset();

          foreach (BufferSlot slot in slots)
          {
            Material.SetColor(slot, LastColor);
          }
        }
      }

      Material.Device().Refresh();
    }

    protected override void UpdateTransform()
    {
      // Slots are recoloured before the base class applies the transform.
      foreach (BufferSlot slot in slots)
      {
        Material.SetColor(slot, LastColor);
      }

      base.UpdateTransform();
    }

    /// <summary>
    /// Offsets the body outlines by toolOffset at a base level, places them at the stroke's top Z,
    /// sets their winding, then stacks copies per level through BuildDepthPasses.
    /// </summary>
    private void BuildContours()
    {
      // Old slots are released first; isComputing is cleared on both exits from this method.
      OnCreated();
      isComputing = true;
      tool.BuildProfile(tool.Diameter);

      // The profile is built before this check, and a zero diameter shows a message and returns
      // before paths is cleared, so the previous path stays in place while its slots are already
      // released.
      if (tool.Diameter == 0.0)
      {
        Arc2.ShowMessage(StringDecoder.DecodeString4(877434069), 811, 872);
        isComputing = false;
        return;
      }

      paths.Clear();
      List<SegmentPath> outlines = new List<SegmentPath>();

      foreach (Shape2 shape in shapes)
      {
        // Only Body shapes contribute outlines, which are cast to MeshBody.
        if (shape.Layout() == ShapeKind.Body)
        {
          outlines.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
        }
      }

      foreach (SegmentPath path in outlines)
      {
        // Each outline goes through ScaleSegments with 0.0 before offsetting; BuildDepthPasses
        // makes the same call with a level value.
        path.ScaleSegments(0.0);
      }

      if (toolOffset != 0.0)
      {
        // Winding is set before offsetting as well as after the offsets are made.
        PanelExtensions.SetFlipped(outlines, clockwise);

        foreach (SegmentPath path in outlines)
        {
          // A path counts as closed only when its first start point equals its last end point
          // exactly.
          if (path.GetFirst().StartPoint == path.GetLast().EndPoint)
          {
            // Closed paths are offset by the clipper: an inside offset passes the positive
            // distance to RebuildFromCurve and keeps the main curves, while an outside offset uses
            // BuildAltSegments and the alternate curves.
            if (toolOffset < 0.0)
            {
              clipper.RebuildFromCurve(path, -toolOffset);
              paths.AddRange(clipper.GetMainCurves());
            }
            else
            {
              clipper.BuildAltSegments(path, toolOffset);
              paths.AddRange(clipper.GetAltCurves());
            }
          }
          else
          {
            if (toolOffset < 0.0)
            {
              // An inside offset on an open path trims the offset distance from both ends.
              SegmentPath trimmed = path.TrimStart(Math.Abs(toolOffset));
              trimmed = trimmed.TrimEnd(Math.Abs(toolOffset));
              paths.Add(trimmed);
            }
            else
            {
              // An outside offset on an open path moves the first start point by the offset
              // distance along the angle from that segment's end toward its start, and moves the
              // last end point along the angle from that segment's start toward its end. The path
              // is changed in place and then kept.
              double angle = PointMath.Angle(path[0].EndPoint, path[0].StartPoint);
              path[0].StartPoint = PointMath.Offset(path[0].StartPoint, angle, Math.Abs(toolOffset));
              angle = PointMath.Angle(path[path.Count - 1].StartPoint, path[path.Count - 1].EndPoint);
              path[path.Count - 1].EndPoint = PointMath.Offset(path[path.Count - 1].EndPoint, angle, Math.Abs(toolOffset));
              paths.Add(path);
            }
          }
        }
      }
      else
      {
        paths.AddRange(outlines);
      }

      // Paths are placed at the stroke's top Z, rewound, and cleared of segments shorter than
      // CurveMath.MinLength before the levels are built.
      PanelExtensions.ScaleAll(paths, Stroke.GetTopZ());
      PanelExtensions.SetFlipped(paths, clockwise);

      foreach (SegmentPath path in paths)
      {
        path.RemoveShortSegments(CurveMath.MinLength);
      }

      BuildDepthPasses();
      isComputing = false;
    }

    /// <summary>
    /// Example: top 0, bottom -3 and step 1 give levels -1, -2 and -3; with step 2, the loop gives
    /// -2 and then stops at -4, so the extra pass adds -3. The top itself never gets a pass.
    /// </summary>
    private void BuildDepthPasses()
    {
      OnCreated();

      double top = Stroke.GetTopZ();
      double bottom = Stroke.GetBottomZ();
      double step = Stroke.GetStepDown();

      if (step == 0.0)
      {
        // A step-down of zero falls back to a fifth of the tool radius, so a radius of 3 gives
        // 0.6.
        step = tool.Radius / 5.0;
      }

      double z = top - step;
      bool reachedBottom = false;

      while (z >= bottom)
      {
        foreach (SegmentPath path in paths)
        {
          SegmentPath copy = path.Clone();
          copy.ScaleSegments(z);
          slots.Add(Material.CreateColoredSegment(copy.ToPoints(), FillColor));

          // reachedBottom is set only when a level equals the bottom exactly and at least one path
          // exists.
          if (z == bottom)
          {
            reachedBottom = true;
          }
        }

        z -= step;
      }

      // Without an exact hit on the bottom, one more copy of every path is placed at the bottom
      // level.
      if (reachedBottom)
      {
        return;
      }

      foreach (SegmentPath path in paths)
      {
        SegmentPath copy = path.Clone();
        copy.ScaleSegments(bottom);
        slots.Add(Material.CreateColoredSegment(copy.ToPoints(), FillColor));
      }
    }

    /// <summary>
    /// Draws the body outlines as copied, only rewound: no offset, level or short-segment cleanup
    /// is applied.
    /// </summary>
    private void BuildOutlines()
    {
      paths.Clear();
      OnCreated();

      foreach (Shape2 shape in shapes)
      {
        if (shape.Layout() == ShapeKind.Body)
        {
          paths.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
        }
      }

      PanelExtensions.SetFlipped(paths, clockwise);

      foreach (SegmentPath path in paths)
      {
        slots.Add(Material.CreateColoredSegment(path.ToPoints(), FillColor));
      }
    }

    private void BuildSurface()
    {
      paths.Clear();
      OnCreated();

      // Progress messages are limited to one every 100 ticks of Environment.TickCount.
      int lastTick = Environment.TickCount;
      int interval = 100;
      isComputing = true;
      tool.BuildProfile(tool.Diameter);

      if (tool.Diameter == 0.0)
      {
        Arc2.ShowMessage(StringDecoder.DecryptString(65597346), 269, 334);
        isComputing = false;
        return;
      }

      double diameter = tool.Diameter;
      // A height change larger than twice the diameter becomes separate horizontal and vertical
      // moves; a diameter of 3 gives a limit of 6.
      double maxStep = diameter * 2.0;
      Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecodeString3(1419167264) + Label + StringDecoder.DecryptString(65597276) + Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597274)));
      DelayHelper.Sleep(250);

      double resolution;

      // The sampling resolution comes from stored settings, with a default of 0.1 for millimetre
      // documents and 0.004 otherwise.
      if (Stroke.GetDocument().GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
      {
        resolution = FontFactory.Api.ReadDouble(StringDecoder.DecodeString2(673209546), 0.1);
      }
      else
      {
        resolution = FontFactory.Api.ReadDouble(StringDecoder.DecodeString3(1419167288), 0.004);
      }

      // ComputeCellSize fills the face grid and returns the resolution unchanged, or 0 when no
      // faces exist, which ends the build.
      resolution = ComputeCellSize(diameter, resolution);

      if (resolution == 0.0)
      {
        isComputing = false;
        return;
      }

      passes = new List<List<List<SegmentPath>>>();
      Stroke.GetPageManager().RequestNamedRefresh(StringDecoder.DecodeString4(877434076) + Label + StringDecoder.Decode(1825513677) + Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513670)));

      SegmentPath current = null;
      // The first point of each row is stored as a zero-length segment, so this starting point
      // only seeds the hit Z for the very first sample.
      Point3D previous = new Point3D(gridBounds.Left, gridBounds.Bottom, meshBounds.Z + meshBounds.SizeZ + 1.0);
      Point3D hit = new Point3D();
      double x = 0.0;
      double y = 0.0;
      List<SegmentPath> sources = new List<SegmentPath>();
      List<SegmentPath> outlines = new List<SegmentPath>();

      foreach (Shape2 shape in shapes)
      {
        if (shape.Layout() == ShapeKind.Body)
        {
          sources.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
        }
      }

      foreach (SegmentPath path in sources)
      {
        path.ScaleSegments(0.0);
      }

      // Unlike BuildContours, every outline goes through the clipper here, without a separate
      // open-path branch.
      if (toolOffset != 0.0)
      {
        PanelExtensions.SetFlipped(sources, clockwise);

        foreach (SegmentPath path in sources)
        {
          if (toolOffset < 0.0)
          {
            clipper.RebuildFromCurve(path, -toolOffset);
            outlines.AddRange(clipper.GetMainCurves());
          }
          else
          {
            clipper.BuildAltSegments(path, toolOffset);
            outlines.AddRange(clipper.GetAltCurves());
          }
        }
      }
      else
      {
        outlines.AddRange(sources);
      }

      List<List<Point3D>> lines = new List<List<Point3D>>();
      double total = 0.0;
      double done = 0.0;
      Stroke.GetPageManager().RequestNamedRefresh(string.Concat(new string[] { StringDecoder.DecodeString(1266591420), Label, StringDecoder.ResolveString3(1195819569), Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167266)), StringDecoder.DecodeString5(1122166549) }));

      // Outline points are lifted 10 above the mesh top and densified to half the resolution;
      // their total count drives the progress percentage.
      foreach (SegmentPath path in outlines)
      {
        List<Point3D> points = path.ToPoints();

        for (int i = 0; i < points.Count; i++)
        {
          points[i] = new Point3D(points[i].X, points[i].Y, points[i].Z + meshBounds.Z + meshBounds.SizeZ + 10.0);
        }

        points = Densify(points, resolution / 2.0);
        lines.Add(points);
        total += points.Count;
      }

      List<Point3D[]> hits = new List<Point3D[]>(1000);

      // Each outline becomes its own pass; the loops stop once IsInitialized turns true.
      foreach (List<Point3D> line in lines)
      {
        if (IsInitialized)
        {
          break;
        }

        List<List<SegmentPath>> pass = Clone();
        // EnsureRow simplifies the previous outline's row and starts a new, empty row in the pass
        // just added.
        current = EnsureRow(current);

        foreach (Point3D point in line)
        {
          done++;

          if (IsInitialized)
          {
            break;
          }

          x = point.X;
          y = point.Y;
          // The tool is sampled as a set of points around (x, y); each point casts a vertical ray
          // from 10 above the mesh top to 10 below its bottom.
          List<Point3D> toolPoints = tool.TransformPoints(new Point3D(x, y, 0.0));
          hits.Clear();
          hit = new Point3D(x, y, previous.Z);

          foreach (Point3D toolPoint in toolPoints)
          {
            Point3D rayStart = new Point3D(toolPoint.X, toolPoint.Y, meshBounds.Z + meshBounds.SizeZ + 10.0);
            Point3D rayEnd = new Point3D(toolPoint.X, toolPoint.Y, meshBounds.Z - 10.0);
            // Only the one cell holding the sample point is searched, because lastColumn and
            // lastRow are just one past the first; bucketing put each face in every cell its
            // bounds touch. Example: with the grid's left edge at 0 and a cell size of 0.5, X =
            // 1.3 falls in column 2.
            int firstColumn = Math.Max(0, (int)((toolPoint.X - gridBounds.Left) / cellSize));
            int firstRow = Math.Max(0, (int)((toolPoint.Y - gridBounds.Top) / cellSize));
            int lastColumn = Math.Min(columnCount, firstColumn + 1);
            int lastRow = Math.Min(rowCount, firstRow + 1);

            for (int column = firstColumn; column < lastColumn; column++)
            {
              for (int row = firstRow; row < lastRow; row++)
              {
                if (grid[column] != null && grid[column][row] != null)
                {
                  Point3D best = new Point3D();
                  bool hasHit = false;

                  foreach (MeshFace face in grid[column][row])
                  {
                    Rect faceBounds = face.Bounds2D;

                    // A sample lying exactly on a face's bounding-box edge, outside the box, or
                    // missed by the ray skips that face.
                    if (toolPoint.X == faceBounds.Left || toolPoint.X == faceBounds.Right || toolPoint.Y == faceBounds.Top || toolPoint.Y == faceBounds.Bottom)
                    {
                      continue;
                    }

                    if (!faceBounds.Contains(toolPoint.X, toolPoint.Y))
                    {
                      continue;
                    }

                    if (!face.IntersectRay(rayStart, rayEnd, ref hit))
                    {
                      continue;
                    }

                    // Hits that Arc2.ContainsPoint places on any of the triangle's three edges are
                    // discarded.
                    bool onEdge = new Arc2(face.VertexA, face.VertexB, null).ContainsPoint(hit);

                    if (!onEdge)
                    {
                      onEdge = new Arc2(face.VertexB, face.VertexC, null).ContainsPoint(hit);
                    }

                    if (!onEdge)
                    {
                      onEdge = new Arc2(face.VertexA, face.VertexC, null).ContainsPoint(hit);
                    }

                    if (onEdge)
                    {
                      continue;
                    }

                    // Among the faces in the cell, the highest hit is kept and paired with its
                    // tool point.
                    if (!hasHit || best.Z < hit.Z)
                    {
                      best = hit;
                    }

                    hasHit = true;
                  }

                  if (hasHit)
                  {
                    hits.Add(new Point3D[] { toolPoint, best });
                  }
                }

                if (Environment.TickCount - lastTick > interval)
                {
                  // The progress figure is done / total * 100, truncated to an integer, and
                  // DoEvents lets pending events run.
                  Stroke.GetPageManager().RequestNamedRefresh(string.Concat(new object[] { StringDecoder.ResolveString(1296866912), Label, StringDecoder.DecodeString5(1122166558), Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877434068)), StringDecoder.DecodeString2(673209586), (int)(done / total * 100.0), StringDecoder.ResolveString3(1195819574) }));
                  BoundsMath.DoEvents();
                  lastTick = Environment.TickCount;
                }
              }
            }
          }

          Point3D target;

          // Starts with the first hit's surface Z. A later, higher surface is taken when its tool
          // point is no higher than the current one, or when its tool point rises by no more than
          // the surface does. Example: current (tool 0, surface 1); a hit of (0.5, 2) is taken,
          // but (1.5, 2) is not, since 1.5 > 1.
          if (hits.Count > 0)
          {
            Point3D top = hits[0][0];
            target = new Point3D(x, y, hits[0][1].Z);

            for (int i = 1; i < hits.Count; i++)
            {
              if (hits[i][1].Z > target.Z)
              {
                if (hits[i][0].Z > top.Z)
                {
                  if (hits[i][0].Z - top.Z <= hits[i][1].Z - target.Z)
                  {
                    target = new Point3D(x, y, hits[i][1].Z);
                    top = hits[i][0];
                  }
                }
                else
                {
                  target = new Point3D(x, y, hits[i][1].Z);
                  top = hits[i][0];
                }
              }
            }
          }
          else
          {
            // With no hit at all, the sample drops to the stroke's bottom Z.
            target = new Point3D(x, y, Stroke.GetBottomZ());
          }

          // Example with a limit of 6: from Z 0 to a target at Z -8, the tool first moves level at
          // Z 0 to the target XY and then drops; a rise instead goes up first at the previous XY
          // and then across.
          if (current.Count == 0)
          {
            current.Add(new Arc2(target, target, null));
          }
          else if (Math.Abs(previous.Z - target.Z) > maxStep)
          {
            if (previous.Z > target.Z)
            {
              current.Add(new Arc2(previous, new Point3D(target.X, target.Y, previous.Z), null));
              current.Add(new Arc2(new Point3D(target.X, target.Y, previous.Z), target, null));
            }
            else if (previous.Z < target.Z)
            {
              current.Add(new Arc2(previous, new Point3D(previous.X, previous.Y, target.Z), null));
              current.Add(new Arc2(new Point3D(previous.X, previous.Y, target.Z), target, null));
            }
          }
          else
          {
            current.Add(new Arc2(previous, target, null));
          }

          previous = target;
        }

        // Finished rows lose turns narrower than a tenth of the resolution, and any Z below the
        // stroke's bottom is raised to the bottom.
        foreach (List<SegmentPath> group in pass)
        {
          foreach (SegmentPath path in group)
          {
            if (path.Count > 0)
            {
              path.RemoveNarrowTurns(resolution / 10.0);
            }

            foreach (Arc2 arc in path)
            {
              if (arc.StartPoint.Z < Stroke.GetBottomZ())
              {
                arc.SetStartCoordinate(Stroke.GetBottomZ());
              }

              if (arc.EndPoint.Z < Stroke.GetBottomZ())
              {
                arc.SetEndCoordinate(Stroke.GetBottomZ());
              }
            }
          }
        }

        foreach (List<SegmentPath> group in pass)
        {
          foreach (SegmentPath path in group)
          {
            slots.Add(Material.CreateColoredSegment(path.ToPoints(), FillColor));
          }

          paths.AddRange(group);
        }

        // EnsureRow simplifies the finished row after its slots were made, and appends an empty
        // row that the cleanup below removes.
        if (current.Count > 0)
        {
          EnsureRow(current);
        }
      }

      // Drops the empty rows left by EnsureRow; j is stepped back so the next row isn't skipped.
      foreach (List<List<SegmentPath>> pass in passes)
      {
        for (int i = 0; i < pass.Count; i++)
        {
          List<SegmentPath> group = pass[i];

          for (int j = 0; j < group.Count; j++)
          {
            if (group[j].Count == 0)
            {
              group.RemoveAt(j--);
            }
          }
        }
      }

      isComputing = false;
      Stroke.GetPageManager().RequestSilentRefresh();
    }

    /// <summary>
    /// Sets meshBounds, gridBounds, cellSize, the column and row counts, and the face grid, and
    /// returns the resolution it was given, or 0 when no shape has faces.
    /// </summary>
    public double ComputeCellSize(double diameter, double resolution)
    {
      double result = resolution;
      int countdown = 1000;
      int batchSize = 1000;
      List<MeshFace> faces = new List<MeshFace>();

      foreach (Shape2 shape in shapes)
      {
        foreach (RenderBatch batch in shape.GetEdges())
        {
          faces.AddRange(batch);
        }
      }

      if (faces.Count == 0)
      {
        return 0.0;
      }

      meshBounds = faces[0].ComputeBounds3D();

      foreach (MeshFace face in faces)
      {
        meshBounds.Union(face.ComputeBounds3D());
      }

      double minWidth = double.MaxValue;
      double minHeight = double.MaxValue;
      gridBounds = faces[0].ComputeBounds2D();

      foreach (MeshFace face in faces)
      {
        Rect faceBounds = face.Bounds2D;

        if (faceBounds.Width > 0.0 && faceBounds.Width < minWidth)
        {
          minWidth = faceBounds.Width;
        }

        if (faceBounds.Height > 0.0 && faceBounds.Height < minHeight)
        {
          minHeight = faceBounds.Height;
        }

        try
        {
          gridBounds.Union(face.ComputeBounds2D());
        }
        catch (Exception ex)
        {
          // A failing union is logged and that face is left out of the grid bounds.
          Logger.Debug(ex.Message);
        }
      }

      if (minHeight == 0.0)
      {
        minHeight = CurveMath.Epsilon * 0.1;
      }

      if (minWidth == 0.0)
      {
        minWidth = CurveMath.Epsilon * 0.1;
      }

      // The cell size is the smallest of 1% of the diameter and the smallest positive face width
      // and height; for example, a diameter of 6 with faces at least 0.2 wide and 0.5 high gives
      // 0.06.
      cellSize = Math.Min(Math.Min(diameter * 0.01, minHeight), minWidth);
      bool searching = true;
      bool retry = false;
      ulong maxCells = 1000000;

      // Grows the cell by 10% until columns × rows is at most 1,000,000, with counts rounded up.
      // Example: a 200 × 100 grid at 0.06 needs 3334 × 1667 cells; after nine growths the cell is
      // about 0.1415, giving 1414 × 707 = 999,698.
      while (searching)
      {
        try
        {
          columnCount = (int)(gridBounds.Width / cellSize);

          if (gridBounds.Width / cellSize > columnCount)
          {
            columnCount++;
          }

          rowCount = (int)(gridBounds.Height / cellSize);

          if (gridBounds.Height / cellSize > rowCount)
          {
            rowCount++;
          }

          retry = false;
        }
        catch
        {
          cellSize += cellSize * 0.1;
          retry = true;
        }

        try
        {
          // Multiplying in long keeps the cell count from overflowing int.
          while ((ulong)(columnCount * (long)rowCount) > maxCells)
          {
            cellSize += cellSize * 0.1;
            columnCount = (int)(gridBounds.Width / cellSize);

            if (gridBounds.Width / cellSize > columnCount)
            {
              columnCount++;
            }

            rowCount = (int)(gridBounds.Height / cellSize);

            if (gridBounds.Height / cellSize > rowCount)
            {
              rowCount++;
            }

            if ((ulong)(columnCount * (long)rowCount) <= maxCells)
            {
              searching = false;
            }
          }
        }
        catch
        {
          cellSize += cellSize * 0.1;
          retry = true;
        }

        try
        {
          if (!retry && columnCount > 0 && rowCount > 0 && (ulong)(columnCount * (long)rowCount) <= maxCells)
          {
            searching = false;
          }
        }
        catch
        {
        }
      }

      Logger.Debug(BrushFactory.FormatText(StringDecoder.Decode(1825513669), result, 230, 186));
      Logger.Debug(BrushFactory.FormatText(StringDecoder.DecodeString3(1419167291), cellSize, 207, 147));
      Logger.Debug(BrushFactory.FormatText(StringDecoder.ResolveString3(1195819577), columnCount * rowCount, 362, 310));
      // Columns are allocated now; row arrays and cell lists are created only where a face lands.
      grid = new LinkedList<MeshFace>[columnCount][];

      foreach (MeshFace face in faces)
      {
        // Faces whose anchor Z is not above zero are never bucketed, so rays cannot hit them.
        if (!(face.Anchor.Z > 0.0))
        {
          continue;
        }

        Rect bounds = face.ComputeBounds2D();
        int firstColumn = Math.Max(0, (int)((bounds.Left - gridBounds.Left) / cellSize));
        int firstRow = Math.Max(0, (int)((bounds.Top - gridBounds.Top) / cellSize));
        int lastColumn = Math.Min(columnCount, (int)((bounds.Right - gridBounds.Left) / cellSize) + 1);
        int lastRow = Math.Min(rowCount, (int)((bounds.Bottom - gridBounds.Top) / cellSize) + 1);

        for (int column = firstColumn; column < lastColumn; column++)
        {
          for (int row = firstRow; row < lastRow; row++)
          {
            if (grid[column] == null)
            {
              grid[column] = new LinkedList<MeshFace>[rowCount];
            }

            if (grid[column][row] == null)
            {
              grid[column][row] = new LinkedList<MeshFace>();
            }

            grid[column][row].AddLast(face);
          }
        }

        // DoEvents runs roughly once per thousand bucketed faces.
        if (countdown-- == 0)
        {
          BoundsMath.DoEvents();
          countdown = batchSize;
        }
      }

      return result;
    }

    /// <summary>
    /// Hides the base Clone: appends a new empty pass to passes and returns it, so passes must
    /// already exist.
    /// </summary>
    public new List<List<SegmentPath>> Clone()
    {
      List<List<SegmentPath>> pass = new List<List<SegmentPath>>();
      passes.Add(pass);
      return pass;
    }

    /// <summary>
    /// Simplifies a non-empty row, then adds a new empty row to the last group of the last pass,
    /// creating that group if the pass has none; at least one pass must exist.
    /// </summary>
    public SegmentPath EnsureRow(SegmentPath path)
    {
      if (path != null && path.Count > 0)
      {
        path.Simplify();
      }

      path = new SegmentPath();
      List<List<SegmentPath>> pass = passes[passes.Count - 1];

      if (pass.Count == 0)
      {
        pass.Add(new List<SegmentPath>());
      }

      pass[pass.Count - 1].Add(path);
      Material.Device().Refresh();
      return path;
    }

    /// <summary>
    /// Keeps each point and inserts CurveMath.Interpolate points wherever consecutive points are
    /// farther apart than maxDistance.
    /// </summary>
    private List<Point3D> Densify(List<Point3D> points, double maxDistance)
    {
      List<Point3D> result = new List<Point3D>();
      result.Add(points[0]);
      Point3D previous = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        Point3D point = points[i];

        if (PointMath.Distance(previous, point) <= maxDistance)
        {
          previous = point;
          result.Add(previous);
          continue;
        }

        List<double[]> extra = CurveMath.Interpolate(new double[] { previous.X, previous.Y, previous.Z }, new double[] { point.X, point.Y, point.Z }, maxDistance);

        foreach (double[] values in extra)
        {
          result.Add(new Point3D(values[0], values[1], values[2]));
        }

        previous = point;
      }

      // The stretch from the last point back to the first is treated the same way, so the line is
      // sampled as a closed loop.
      previous = points[points.Count - 1];
      Point3D first = points[0];

      if (PointMath.Distance(previous, first) <= maxDistance)
      {
        result.Add(previous);
        return result;
      }

      List<double[]> closing = CurveMath.Interpolate(new double[] { previous.X, previous.Y, previous.Z }, new double[] { first.X, first.Y, first.Z }, maxDistance);

      foreach (double[] values in closing)
      {
        result.Add(new Point3D(values[0], values[1], values[2]));
      }

      return result;
    }

    /// <summary>
    /// Checks the start point of every arc and the end point of each path's last arc.
    /// </summary>
    private void UpdateLowestZ()
    {
      lowestZ = double.MaxValue;

      foreach (SegmentPath path in paths)
      {
        foreach (Arc2 arc in path)
        {
          if (arc.StartPoint.Z < lowestZ)
          {
            lowestZ = arc.StartPoint.Z;
          }
        }

        if (path.Count > 0 && path[path.Count - 1].EndPoint.Z < lowestZ)
        {
          lowestZ = path[path.Count - 1].EndPoint.Z;
        }
      }
    }

    protected override void OnReadExtra(BinaryReader reader, string tag, DrillDocument document)
    {
      // Every tagged read resets pendingShapeIds, so after any load ProcessEdges restores the
      // saved state instead of rebuilding; each call handles one tag, and tags it does not
      // recognize are ignored.
      pendingShapeIds = new List<long>();

      if (tag == null)
      {
        return;
      }

      if (tag == StringDecoder.Decode(1825513489))
      {
        clockwise = reader.ReadBoolean();
      }
      else if (tag == StringDecoder.DecryptString(65597347))
      {
        depth = reader.ReadDouble();
      }
      else if (tag == StringDecoder.ResolveString2(2082973774))
      {
        extraOption = reader.ReadBoolean();
      }
      else if (tag == StringDecoder.ResolveString(1296866972))
      {
        mode = (EngraveMode)reader.ReadInt32();
      }
      else if (tag == StringDecoder.DecodeString(1266591298))
      {
        lowestZ = reader.ReadDouble();
      }
      else if (tag == StringDecoder.Decode(1825513668))
      {
        alignment = (Alignment)reader.ReadInt32();
      }
      else if (tag == StringDecoder.DecryptString(65597344))
      {
        toolOffset = reader.ReadDouble();
      }
      else if (tag == StringDecoder.ResolveString2(2082973773))
      {
        meshBase = reader.ReadDouble();
      }
      else if (tag == StringDecoder.ResolveString(1296866913))
      {
        // Loaded paths replace the current ones and get slots at once; in Contour mode,
        // ProcessEdges later swaps these for per-level slots.
        paths = new List<SegmentPath>();
        PanelExtensions.ReadPanels(paths, reader);

        foreach (SegmentPath path in paths)
        {
          slots.Add(Material.CreateColoredSegment(path.ToPoints(), FillColor));
        }
      }
      else if (tag == StringDecoder.DecodeString(1266591303))
      {
        int count = reader.ReadInt32();
        pendingShapeIds = new List<long>();

        for (int i = 0; i < count; i++)
        {
          // Ids are read as Int32 and resolved later in ProcessEdges.
          pendingShapeIds.Add(reader.ReadInt32());
        }
      }
    }

    protected override void OnWriteExtra(BinaryWriter writer)
    {
      PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209491), clockwise);
      PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513667), depth);
      PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819576), extraOption);
      PointSerializer.WriteInt(writer, StringDecoder.ResolveString2(2082973772), (int)mode);
      PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167290), lowestZ);
      PointSerializer.WriteInt(writer, StringDecoder.DecodeString(1266591416), (int)alignment);
      PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166559), toolOffset);
      PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597345), meshBase);
      // The paths block's tag is written with writer.Write directly rather than through
      // PointSerializer, and is followed by the panel data.
      writer.Write(StringDecoder.DecodeString4(877434059));
      PanelExtensions.WritePanels(paths, writer);
      // The shape list is stored as a count followed by each shape's ZIndex() value.
      PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597265), shapes.Count);

      foreach (Shape2 shape in shapes)
      {
        writer.Write(shape.ZIndex());
      }
    }

    public override void OnBeforeSave()
    {
      // The first slice is cut one step-down below the path, capped at the full depth, and the
      // first result keeps its order.
      currentDepth = Stroke.GetStepDown();

      if (currentDepth > depth)
      {
        currentDepth = depth;
      }

      reverseOrder = false;
      base.OnBeforeSave();
    }

    /// <summary>
    /// Contour mode places each path at the requested level and trims it; other modes lower a copy
    /// of the stored 3D path by currentDepth. Every result is rewound and has its loops removed.
    /// </summary>
    public override List<SegmentPath> Slice(double startValue, double level, double endValue, double tolerance)
    {
      List<SegmentPath> result = new List<SegmentPath>();

      if (mode == EngraveMode.Contour)
      {
        // A level below the stroke's bottom gives an empty list.
        if (level >= Stroke.GetBottomZ())
        {
          foreach (SegmentPath path in paths)
          {
            SegmentPath copy = path.Clone();
            copy.SetClockwise(clockwise);
            copy.ScaleSegments(level);
            copy = Trim(copy, startValue, level, endValue, tolerance);
            result.Add(copy);
          }
        }
      }
      else
      {
        UpdateLowestZ();

        foreach (SegmentPath path in paths)
        {
          SegmentPath copy = path.Clone();
          copy.SetClockwise(clockwise);

          // Start, end and, for curved or closed arcs, centre Z values are all lowered by the same
          // amount.
          foreach (Arc2 arc in copy)
          {
            arc.SetStartCoordinate(arc.StartPoint.Z - currentDepth);
            arc.SetEndCoordinate(arc.EndPoint.Z - currentDepth);

            if (arc.IsCurved || arc.IsClosed)
            {
              arc.SetCenterCoordinate(arc.CenterPoint.Z - currentDepth);
            }
          }

          result.Add(copy);
        }

        // Example: a step of 1 and a depth of 2.5 give successive slices at 1, 2 and 2.5, then 2.5
        // again on later calls.
        if (currentDepth < depth)
        {
          currentDepth += Stroke.GetStepDown();
        }

        if (currentDepth > depth)
        {
          currentDepth = depth;
        }
      }

      // The order alternates: the first call after OnBeforeSave keeps it, the next reverses it,
      // and so on.
      if (reverseOrder)
      {
        result.Reverse();
      }

      reverseOrder = !reverseOrder;

      foreach (SegmentPath path in result)
      {
        path.RemoveLoops();
      }

      return result;
    }

      /// <summary>
      /// key1 and key2 are not used; the result is DirectoryInfo.GetFiles with the given pattern.
      /// </summary>
      internal static FileInfo[] GetFiles(DirectoryInfo directory, string pattern, int key1, int key2)
      {
          return directory.GetFiles(pattern);
      }
  }
}
