/*
 * Turns the curves selected in a CurvePathBuilder into machining operations on the workbook's
 * sheets and redraws a preview of every toolpath. Most Add methods create or reuse one pending
 * operation in currentCell, whose kind must match the request, and load the builder's selection
 * into it. SelectedItems() or IsDirty() then commits that operation to the active sheet, unless
 * CollectPoints finds gaps in its chains, and always clears currentCell. The drill methods and
 * AddOperation skip the pending step and add straight to the active sheet. Load and Save persist
 * the sheets and Workbook.nextId, and UpdatePreview redraws all sheets unless a load is running or
 * preview is switched off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using TORVITRO.Cam;

namespace Geometry
{
    public class ToolpathGenerator : Workbook, IDisposable
    {
        private CurvePathBuilder builder;
        /// <summary>
        /// True only while Load runs, so UpdatePreview does not redraw sheets that are only partly
        /// read.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Gate checked by UpdatePreview; the constructor sets it to true and IsDirty(bool) changes
        /// it.
        /// </summary>
        private bool previewEnabled;

        /// <summary>
        /// Only stores the flag and does not redraw; the next UpdatePreview call honours the new
        /// value.
        /// </summary>
        public void IsDirty(bool value)
        {
            previewEnabled = value;
        }

        public ToolpathGenerator(CurvePathBuilder builder)
        {
            // The inherited layout gets the same builder, because UpdatePreview casts layout back
            // to CurvePathBuilder to reach the renderer.
            layout = builder;
            this.builder = builder;
            previewEnabled = true;
        }

        public void AddPocketOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            // A pending operation is reused only when it is already this kind; otherwise a new one
            // takes its place, and the old one is no longer referenced here and never reaches a
            // sheet.
            if (currentCell == null || currentCell.ClearMarkers() != ChartState.STRUCT_MACHMILLING)
            {
                currentCell = new DrawingLayer(filter);
            }
            DrawingLayer layer = (DrawingLayer)currentCell;
            layer.IsVisible = visible;
            layer.LoadSources(pathBuilder.Selected);
            // Clearing the selection after loading stops the next Add call from loading the same
            // nodes again.
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        /// <summary>
        /// Makes one DrillToolpath for each selected point, circle or arc and adds it straight to
        /// the active sheet, leaving currentCell untouched.
        /// </summary>
        public void AddDrillOperations(CurvePathBuilder pathBuilder)
        {
            foreach (PathNode node in pathBuilder.Selected)
            {
                // Other shape kinds are skipped silently, so a selection with no points, circles
                // or arcs adds nothing but still clears the selection.
                if (node.GetAnchor() != ShapeKind.Point && node.GetAnchor() != ShapeKind.Circle && node.GetAnchor() != ShapeKind.Arc)
                {
                    continue;
                }
                DrillToolpath drill = new DrillToolpath(filter);
                drill.SetTool2(node);
                ToolOperation tool = this.ActiveSheet.Tool;
                drill.SetSpiralMode(false);
                // A plasma mill tool on the active sheet gets a Manual operation; any other tool,
                // or no tool at all, gets plain Drilling.
                if (tool != null && tool is MillTool && (tool as MillTool).GetNotes() == MillType.Plasma)
                {
                    drill.SetOperation(DrillOperation.Manual);
                }
                else
                {
                    drill.SetOperation(DrillOperation.Drilling);
                }
                this.ActiveSheet.AddOperation(drill, true);
                ((ShapeElement)drill).GetGroups();
            }
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        /// <summary>
        /// Like AddDrillOperations, but spiral mode can be turned on, and arcs get a name and the
        /// SpiralOutside operation when it is.
        /// </summary>
        public void AddDrillCycles(CurvePathBuilder pathBuilder, bool spiral)
        {
            foreach (PathNode node in pathBuilder.Selected)
            {
                if (node.GetAnchor() != ShapeKind.Point && node.GetAnchor() != ShapeKind.Circle && node.GetAnchor() != ShapeKind.Arc)
                {
                    continue;
                }
                DrillToolpath drill = new DrillToolpath(filter);
                // Only arcs get SpiralOutside; points and circles keep the default operation even
                // with spiral set.
                if (spiral && node.GetAnchor() == ShapeKind.Arc)
                {
                    drill.SetName(ShapeBody.JoinThree(DocumentManager.Catalog.Translate(StringDecoder.DecodeString3(1596659264)), StringDecoder.DecodeString3(1596659207), StringExtensions2.SkipPast(((ShapeElement)drill).IsReady(), StringDecoder.DecryptString(428062856)), 689, 713));
                    drill.SetOperation(DrillOperation.SpiralOutside);
                }
                drill.SetTool2(node);
                ToolOperation tool = this.ActiveSheet.Tool;
                // A plasma tool overrides the spiral choice: for spiral=true on an arc, the
                // operation becomes Inside with spiral off, replacing the SpiralOutside set above.
                if (tool != null && tool is MillTool && (tool as MillTool).GetNotes() == MillType.Plasma)
                {
                    drill.SetSpiralMode(false);
                    drill.SetOperation(DrillOperation.Inside);
                }
                else
                {
                    drill.SetSpiralMode(spiral);
                }
                this.ActiveSheet.AddOperation(drill, true);
                ((ShapeElement)drill).GetGroups();
            }
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        public void AddContourOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            if (currentCell == null || currentCell.ClearMarkers() != ChartState.STRUCT_PLASMA_FEEDBACK)
            {
                currentCell = new SurfaceModel(filter);
            }
            SurfaceModel surface = (SurfaceModel)currentCell;
            surface.IsVisible = visible;
            surface.LoadSources(pathBuilder.Selected);
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        public void AddPlasmaOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            // Plasma and mill requests share PipeModel and accept either PKT state, so a pending
            // pipe made by AddMillOperation is reused here without SetActive(true) being called
            // again.
            if (currentCell == null || (currentCell.ClearMarkers() != ChartState.STRUCT_PKT_ON && currentCell.ClearMarkers() != ChartState.STRUCT_PKT_OFF))
            {
                // SetActive(true) marks the new pipe for plasma; AddMillOperation makes the same
                // model with false.
                currentCell = new PipeModel(filter);
                ((PipeModel)currentCell).SetActive(true);
            }
            PipeModel pipe = (PipeModel)currentCell;
            pipe.IsVisible = visible;
            pipe.LoadSources(pathBuilder.Selected);
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        public void AddMillOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            // Either PKT state counts as a match, so a pending plasma pipe is kept as it is for a
            // mill request.
            if (currentCell == null || (currentCell.ClearMarkers() != ChartState.STRUCT_PKT_ON && currentCell.ClearMarkers() != ChartState.STRUCT_PKT_OFF))
            {
                currentCell = new PipeModel(filter);
                ((PipeModel)currentCell).SetActive(false);
            }
            PipeModel pipe = (PipeModel)currentCell;
            pipe.IsVisible = visible;
            pipe.LoadSources(pathBuilder.Selected);
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        public void AddBoringOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            if (currentCell == null || currentCell.ClearMarkers() != ChartState.STRUCT_FOR_WARD_MILL)
            {
                currentCell = new DocumentLayout(filter);
            }
            DocumentLayout documentLayout = (DocumentLayout)currentCell;
            documentLayout.IsVisible = visible;
            documentLayout.LoadSources(pathBuilder.Selected);
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        public void AddSlotOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            if (currentCell == null || currentCell.ClearMarkers() != ChartState.STRUCT_MACHFEEDBACK)
            {
                currentCell = new DrillToolpath2(filter);
            }
            DrillToolpath2 slot = (DrillToolpath2)currentCell;
            slot.IsVisible = visible;
            slot.LoadSources(pathBuilder.Selected);
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        public void AddFaceMillOperation(CurvePathBuilder pathBuilder, bool visible = true)
        {
            if (currentCell == null || currentCell.ClearMarkers() != ChartState.STRUCT_ROUND_GROOVE)
            {
                currentCell = new ChartModel(filter);
            }
            ChartModel faceMill = (ChartModel)currentCell;
            faceMill.IsVisible = visible;
            faceMill.LoadSources(pathBuilder.Selected);
            pathBuilder.ClearSelection();
            OnModified(EventArgs.Empty);
        }

        /// <summary>
        /// Wraps the layer in a PageCache and adds it straight away, without touching currentCell
        /// or raising OnModified.
        /// </summary>
        public void AddOperation(Layer3 layer)
        {
            PageCache cache = new PageCache(filter);
            cache.SetLayer(layer);
            this.ActiveSheet.AddOperation(cache, true);
        }

        /// <summary>
        /// Throws away the pending operation without committing it, so the next Add call starts a
        /// new one.
        /// </summary>
        public void NextId()
        {
            currentCell = null;
        }

        /// <summary>
        /// Commits the pending operation with its preview hidden or locked and returns the gap
        /// points CollectPoints found, or null when nothing was checked.
        /// </summary>
        public List<Point3D> SelectedItems()
        {
            List<Point3D> points = null;
            if (currentCell != null)
            {
                bool hasSegments = true;
                this.Notify(StringDecoder.DecryptString(428062858));
                // Each kind is hidden in its own way; only forward-mill, round-groove,
                // plasma-feedback and PKT pipes check for segments and collect gaps, so
                // MACHFEEDBACK and MACHMILLING are committed even when empty.
                if (currentCell.ClearMarkers() == ChartState.STRUCT_FOR_WARD_MILL)
                {
                    ((DocumentLayout)currentCell).IsVisible = false;
                    hasSegments = !((DocumentLayout)currentCell).HasNoSegments();
                    points = this.CollectPoints(((DocumentLayout)currentCell).GetItemGroups());
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_MACHFEEDBACK)
                {
                    ((DrillToolpath2)currentCell).IsVisible = false;
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_ROUND_GROOVE)
                {
                    ((ChartModel)currentCell).IsVisible = false;
                    hasSegments = !((ChartModel)currentCell).HasNoSegments();
                    points = this.CollectPoints(((ChartModel)currentCell).GetGroups2());
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_PLASMA_FEEDBACK)
                {
                    ((SurfaceModel)currentCell).IsVisible = false;
                    hasSegments = !((SurfaceModel)currentCell).HasNoSegments();
                    points = this.CollectPoints(((SurfaceModel)currentCell).GetGroups2());
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_MACHMILLING)
                {
                    ((DrawingLayer)currentCell).IsVisible = false;
                }
                // Pipes are locked instead of hidden, and their gaps come from GetGroups rather
                // than GetGroups2.
                if (currentCell.ClearMarkers() == ChartState.STRUCT_PKT_ON || currentCell.ClearMarkers() == ChartState.STRUCT_PKT_OFF)
                {
                    ((PipeModel)currentCell).SetLocked(true);
                    hasSegments = !((PipeModel)currentCell).HasNoSegments();
                    points = this.CollectPoints(((PipeModel)currentCell).GetGroups());
                }
                // If no sheet is active, it refreshes and then falls back to Sheets[0], which
                // requires at least one sheet to exist.
                if (this.ActiveSheet == null)
                {
                    this.RefreshSheets();
                    if (this.ActiveSheet == null)
                    {
                        this.ActiveSheet = Sheets[0];
                    }
                }
                // Commits only when there are segments and no gaps. If one open chain gives two
                // gap points, nothing is added and those points go back to the caller.
                if (hasSegments && (points == null || points.Count == 0))
                {
                    // With more than one segment, each group from BuildGroups becomes its own
                    // operation, except for round-groove and forward-mill kinds, which are always
                    // added whole.
                    if (currentCell.GetSegments().Count > 1
                        && currentCell.ClearMarkers() != ChartState.STRUCT_ROUND_GROOVE
                        && currentCell.ClearMarkers() != ChartState.STRUCT_FOR_WARD_MILL)
                    {
                        // The sheet is set on the template before copying, and the template is
                        // then reset; only its copies are added to the sheet.
                        currentCell.SetSheet(this.ActiveSheet);
                        List<List<PathNode>> groups = PathNode.BuildGroups(currentCell.GetSegments(), currentCell.IsVisible, false);
                        ShapeElement template = currentCell;
                        template.Reset();
                        foreach (List<PathNode> group in groups)
                        {
                            ShapeElement copy = template.CreateCopy();
                            copy.LoadSources(group);
                            // GetGroups runs after the copy is on the sheet and before
                            // NotifyItemAdded, so listeners see the built groups.
                            this.ActiveSheet.AddOperation(copy, false);
                            copy.GetGroups();
                            this.ActiveSheet.NotifyItemAdded(copy);
                        }
                    }
                    else
                    {
                        this.ActiveSheet.AddOperation(currentCell, false);
                        currentCell.GetGroups();
                        this.ActiveSheet.NotifyItemAdded(currentCell);
                    }
                }
                // HideAll runs whether or not anything was committed.
                this.HideAll();
            }
            // Modified is raised and currentCell cleared even when nothing was pending, so a
            // second call finds nothing to commit and returns null.
            this.NotifyModified();
            currentCell = null;
            return points;
        }

        /// <summary>
        /// The same commit as SelectedItems, except each kind is made visible or unlocked, and all
        /// six kinds check for empty segments before committing.
        /// </summary>
        public List<Point3D> IsDirty()
        {
            List<Point3D> points = null;
            if (currentCell != null)
            {
                bool hasSegments = true;
                this.Notify(StringDecoder.DecryptString4(1188681552));
                // Only plasma-feedback, forward-mill and round-groove kinds collect gap points
                // here; the rest leave points null and commit unless they have no segments.
                if (currentCell.ClearMarkers() == ChartState.STRUCT_PLASMA_FEEDBACK)
                {
                    ((SurfaceModel)currentCell).IsVisible = true;
                    hasSegments = !((SurfaceModel)currentCell).HasNoSegments();
                    points = this.CollectPoints(((SurfaceModel)currentCell).GetGroups2());
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_FOR_WARD_MILL)
                {
                    ((DocumentLayout)currentCell).IsVisible = true;
                    hasSegments = !((DocumentLayout)currentCell).HasNoSegments();
                    points = this.CollectPoints(((DocumentLayout)currentCell).GetItemGroups());
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_MACHFEEDBACK)
                {
                    ((DrillToolpath2)currentCell).IsVisible = true;
                    hasSegments = !currentCell.HasNoSegments();
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_ROUND_GROOVE)
                {
                    ((ChartModel)currentCell).IsVisible = true;
                    hasSegments = !((ChartModel)currentCell).HasNoSegments();
                    points = this.CollectPoints(((ChartModel)currentCell).GetGroups2());
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_MACHMILLING)
                {
                    ((DrawingLayer)currentCell).IsVisible = true;
                    hasSegments = !currentCell.HasNoSegments();
                }
                if (currentCell.ClearMarkers() == ChartState.STRUCT_PKT_ON || currentCell.ClearMarkers() == ChartState.STRUCT_PKT_OFF)
                {
                    ((PipeModel)currentCell).SetLocked(false);
                    hasSegments = !currentCell.HasNoSegments();
                }
                if (this.ActiveSheet == null)
                {
                    this.RefreshSheets();
                    if (this.ActiveSheet == null)
                    {
                        this.ActiveSheet = Sheets[0];
                    }
                }
                // Same rule as SelectedItems: no segments, or any gap, means nothing is added and
                // the points are returned.
                if (hasSegments && (points == null || points.Count == 0))
                {
                    if (currentCell.GetSegments().Count > 1
                        && currentCell.ClearMarkers() != ChartState.STRUCT_ROUND_GROOVE
                        && currentCell.ClearMarkers() != ChartState.STRUCT_FOR_WARD_MILL)
                    {
                        currentCell.SetSheet(this.ActiveSheet);
                        List<List<PathNode>> groups = PathNode.BuildGroups(currentCell.GetSegments(), currentCell.IsVisible, false);
                        ShapeElement template = currentCell;
                        template.Reset();
                        foreach (List<PathNode> group in groups)
                        {
                            ShapeElement copy = template.CreateCopy();
                            copy.LoadSources(group);
                            this.ActiveSheet.AddOperation(copy, false);
                            copy.GetGroups();
                            this.ActiveSheet.NotifyItemAdded(copy);
                        }
                    }
                    else
                    {
                        this.ActiveSheet.AddOperation(currentCell, false);
                        ShapeElement operation = currentCell;
                        operation.GetGroups();
                        this.ActiveSheet.NotifyItemAdded(operation);
                    }
                }
                this.HideAll();
            }
            this.NotifyModified();
            currentCell = null;
            return points;
        }

        /// <summary>
        /// Finds breaks in each group, taking GetMinPoint as a node's start and GetMaxPoint as its
        /// end, and returns them as pairs of points around each break.
        /// </summary>
        public List<Point3D> CollectPoints(List<List<PathNode>> groups)
        {
            Point3D last = new Point3D();
            List<Point3D> points = new List<Point3D>();
            foreach (List<PathNode> group in groups)
            {
                bool started = false;
                foreach (PathNode node in group)
                {
                    // Arcs, annotations, points and closed polylines or splines are skipped and do
                    // not move the last end; closed shapes need no joining.
                    if (node.GetAnchor() == ShapeKind.Arc
                        || node.GetAnchor() == ShapeKind.Text
                        || node.GetAnchor() == ShapeKind.Dimension
                        || node.GetAnchor() == ShapeKind.Hatch
                        || node.GetAnchor() == ShapeKind.Point
                        || (node.GetAnchor() == ShapeKind.Polyline && (node as PathShape).IsClosed())
                        || (node.GetAnchor() == ShapeKind.Spline && (node as SplineCurve).IsClosed))
                    {
                        continue;
                    }
                    // Worked example, with Tolerance below 2: node A ends at (10,0,0) and node B
                    // starts at (10,2,0), so the distance is 2 and the pair (10,0,0),(10,2,0) is
                    // added.
                    if (started && Point3DExtensions.Distance3D(node.GetMinPoint(), last) > CurveGeometry.Tolerance)
                    {
                        points.Add(last);
                        points.Add(node.GetMinPoint());
                    }
                    // started is reset for each group, so the end of one group is never compared
                    // with the start of the next.
                    last = node.GetMaxPoint();
                    started = true;
                }
                // A group with two or more nodes must also close. If it starts at (0,0,0) and ends
                // at (0,5,0), that pair is added too. This check uses the first and last nodes
                // even if they were skipped kinds above.
                if (group.Count > 1)
                {
                    if (Point3DExtensions.Distance3D(group[0].GetMinPoint(), group[group.Count - 1].GetMaxPoint()) > CurveGeometry.Tolerance)
                    {
                        points.Add(group[0].GetMinPoint());
                        points.Add(group[group.Count - 1].GetMaxPoint());
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Resets the pending operation and sheet counter, reads the sheets, and makes the first
        /// sheet active. The preview is redrawn once, at the end.
        /// </summary>
        public void Load(BinaryReader reader, Document2 document)
        {
            loading = true;
            currentCell = null;
            sheetCount = 0;
            // Files with FileVersion 2004 or higher hold keyed records read until a terminating
            // key; older files hold only the sheets.
            if (Document2.FileVersion >= 2004u)
            {
                string key = OperationList.ReadString(reader, 436, 471);
                // Each key picks a record: one sets the static Workbook.nextId, one reads the
                // sheets. Any other key reads nothing more before the next key.
                while (CrossShape.IsDifferent(key, StringDecoder.DecryptString4(1188681474), 24, 126))
                {
                    if (key != null)
                    {
                        if (PolylineVisual3D.StringEquals(key, StringDecoder.DecryptString(428062970), 179, 217))
                        {
                            // nextId is static, so loading one document changes it for every
                            // Workbook.
                            Workbook.nextId = MainWindow2.ReadInt(reader, 838, 876);
                        }
                        else if (PolylineVisual3D.StringEquals(key, StringDecoder.ResolveCachedString(1265196998), 763, 657))
                        {
                            Sheets.Read(reader, document);
                        }
                    }
                    key = OperationList.ReadString(reader, 92, 63);
                }
            }
            else
            {
                Sheets.Read(reader, document);
            }
            // An empty file leaves ActiveSheet unchanged.
            if (Sheets.Count > 0)
            {
                this.ActiveSheet = Sheets[0];
            }
            // The flag must be cleared first, or UpdatePreview would return without drawing.
            loading = false;
            this.UpdatePreview();
        }

        /// <summary>
        /// Writes a leading string, the sheets, nextId as a named integer, and a closing string.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            ResourceDisposer.WriteString(writer, StringDecoder.DecodeString3(1596659265), 948, 897);
            Sheets.Write(writer);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401822772), Workbook.nextId);
            writer.Write(StringDecoder.DecryptString3(871140320));
        }

        protected override void OnSheetAddedEvent(object sender, PageLoadedEventArgs e)
        {
            base.OnSheetAddedEvent(sender, e);
            this.UpdatePreview();
        }

        /// <summary>
        /// The base handler runs only when the removed item is a forward-mill or round-groove kind;
        /// the preview is redrawn in every case.
        /// </summary>
        protected override void OnSheetRemovedEvent(object sender, PageLoadedEventArgs e)
        {
            if (e.Info.ClearMarkers() == ChartState.STRUCT_FOR_WARD_MILL || e.Info.ClearMarkers() == ChartState.STRUCT_ROUND_GROOVE)
            {
                base.OnSheetRemovedEvent(sender, e);
            }
            this.UpdatePreview();
        }

        public override void OnLoaded()
        {
            this.UpdatePreview();
        }

        /// <summary>
        /// Redraws only when the stored setting is true; if it is missing it counts as false, so
        /// nothing is redrawn.
        /// </summary>
        public void Sheets2()
        {
            if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595637), false))
            {
                this.UpdatePreview();
            }
        }

        /// <summary>
        /// Clears the renderer and redraws every operation on every sheet in order. Moves are
        /// joined, so each one starts where the last ended.
        /// </summary>
        private void UpdatePreview()
        {
            if (loading)
            {
                return;
            }
            if (!this.previewEnabled)
            {
                return;
            }
            // Needs layout to be a CurvePathBuilder whose History is a CameraController, as the
            // constructor sets up.
            PathRenderer renderer = ((layout as CurvePathBuilder).History as CameraController).GetAnimationClock();
            renderer.ResetAll();
            // Auto refresh comes from a stored setting and defaults to true when missing.
            renderer.SetAutoRefresh(PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659266), true));
            // Starts at the origin and is carried across sheets, so the first move of each sheet
            // joins the last point of the one before.
            Point3D position = default(Point3D);
            foreach (OperationList sheet in Sheets)
            {
                foreach (ShapeElement operation in sheet)
                {
                    // Results are collected before drawing and released after it, around each
                    // operation.
                    operation.CollectResults();
                    position = this.DrawOperation(operation, renderer, position);
                    operation.ReleaseResults();
                }
            }
            renderer.UploadSegments();
        }

        /// <summary>
        /// Draws one operation into the renderer, starting from last, and returns the point where
        /// it ended so the next operation joins on.
        /// </summary>
        private Point3D DrawOperation(ShapeElement operation, PathRenderer renderer, Point3D last)
        {
            // Slot operations, and drilling operations of the listed point-like types including
            // the default one, are drawn as lines between their points rather than as polygons.
            bool pointSequence = operation.ClearMarkers() == ChartState.STRUCT_MACHFEEDBACK;
            if (operation.ClearMarkers() == ChartState.STRUCT_MILLING)
            {
                DrillToolpath drill = operation as DrillToolpath;
                if (drill.ClearConnectors() == DrillOperation.Target
                    || drill.ClearConnectors() == DrillOperation.Manual
                    || drill.ClearConnectors() == default(DrillOperation)
                    || drill.ClearConnectors() == DrillOperation.PeckDrilling
                    || drill.ClearConnectors() == DrillOperation.Tapping
                    || drill.ClearConnectors() == DrillOperation.Boring)
                {
                    pointSequence = true;
                }
            }
            if (pointSequence)
            {
                List<Point3D> points = null;
                if (operation is DrillToolpath2)
                {
                    points = (operation as DrillToolpath2).GetGroups2();
                }
                else if (operation is DrillToolpath)
                {
                    points = (operation as DrillToolpath).GetPointList();
                }
                // Each point gets a segment from the previous one. Example: from (0,0,0) through
                // points (1,0,0) and (1,1,0), two segments are drawn and (1,1,0) is returned.
                foreach (Point3D point in points)
                {
                    renderer.AddPoints(last, point);
                    last = point;
                }
                return last;
            }
            // For other kinds, only the joining move to each polygon's start is drawn. Example:
            // last (0,0,0) and a polygon from (5,0,0) to (5,5,0) draw (0,0,0)-(5,0,0), and last
            // becomes (5,5,0).
            List<Polygon2> polygons = operation.GenerateHatchLines(0d, -1d, 0d, 0d);
            foreach (Polygon2 polygon in polygons)
            {
                // Empty polygons are skipped, so they neither draw anything nor move last.
                if (polygon.Count > 0)
                {
                    renderer.AddPoints(last, polygon.First().GetStartPoint());
                    last = polygon.Last().GetEndPoint();
                }
            }
            return last;
        }

        /// <summary>
        /// Runs once, before any static member is used or any instance is made, so StringDecoder is
        /// set up before the first call that decodes strings.
        /// </summary>
        static ToolpathGenerator()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Dispatcher.PushFrame runs a nested message loop and returns only when the frame's
        /// Continue becomes false; the int arguments are not read.
        /// </summary>
        internal static void PushDispatcherFrame(DispatcherFrame frame, int check1, int check2)
        {
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// File.ReadAllLines reads the whole file into memory using the given encoding and throws
        /// if the path cannot be opened.
        /// </summary>
        internal static string[] ReadLines(string path, Encoding encoding, int check1, int check2)
        {
            return File.ReadAllLines(path, encoding);
        }

        /// <summary>
        /// Passes the theme URI to AvalonDock's ThemeFactory; the int arguments are not read.
        /// </summary>
        internal static void ApplyTheme(Uri theme, int check1, int check2)
        {
            AvalonDock.ThemeFactory.ChangeTheme(theme);
        }
    }
}
