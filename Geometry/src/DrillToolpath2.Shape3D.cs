/*
 * Models one hole or circle toolpath tied to a single drawing item, which is a point, a marker or
 * a circle, and turns it into drawn paths and cutting contours. AttachGeometry subscribes to the
 * item's layer so that edits or removals of the item trigger a relayout or remove the operation.
 * ReloadModel selects a builder by the current operation kind: point kinds get one marker, and
 * circle kinds fill the shared paths and contours lists. StopAnimation then turns those paths into
 * meshes with direction arrows. The contours list is shared by the overlay shapes, the serializer
 * and the layer generator, and firstLayer splits it into the two groups that Tessellate and
 * CreateLayersByCount return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class DrillToolpath2 : Shape3D
    {
        /// <summary>
        /// Key-to-index map used by ReadFrom to dispatch each stored record. FieldKeys builds it on
        /// first use and then reuses it across all instances.
        /// </summary>
        private static Dictionary<string, int> fieldKeys;

        /// <summary>
        /// Current cycle or pattern kind. ReloadModel uses it to pick a builder, BuildLayers uses
        /// it to pick a layer strategy, and GetItem shows it as the selected option.
        /// </summary>
        private TORVITRO.Cam.DrillOperation operation;
        private double depth;
        private double peckDepth;
        private double dwell;
        private DrawingItem geometry;
        /// <summary>
        /// Polylines that are drawn on screen. Builders append to it through AddPath, StopAnimation
        /// turns each entry into a mesh, and WriteTo stores it.
        /// </summary>
        private List<PointList> paths;
        /// <summary>
        /// Scene meshes made from paths. Every rebuild removes them from the scene and clears the
        /// list before new meshes are created.
        /// </summary>
        private List<ResourceHandle> meshes;
        /// <summary>
        /// Direction arrows, one for each path that has more than one point, plus any added
        /// directly by the offset builder.
        /// </summary>
        private List<CachedArcs> arrows;
        /// <summary>
        /// Single marker drawn for the point operation kinds. ApplyOperation disposes it and sets
        /// it to null as soon as a non-point kind is applied.
        /// </summary>
        private ShapePiece marker;
        /// <summary>
        /// Cutting direction. It defaults from a stored setting (true when unset), and the builders
        /// overwrite it from the cutter's corner kind.
        /// </summary>
        private bool clockwise;
        private bool isSpiral;
        /// <summary>
        /// Cutting contours in cutting order. Lead markers and traces are bound to a contour by
        /// list position, and polygons by a stored index, so the order and count here must match
        /// theirs.
        /// </summary>
        private List<Contour> contours;
        /// <summary>
        /// Split index into contours. Tessellate covers [0, firstLayer) and CreateLayersByCount
        /// covers [firstLayer, Count). A value of zero means no split.
        /// </summary>
        private int firstLayer;
        /// <summary>
        /// Half-open range [layerStart, layerEnd) of contours set just before BuildLayers. Only the
        /// spiral branch reads it.
        /// </summary>
        private int layerStart;
        private int layerEnd;
        private double stepDown;
        private double resolution;
        private double extraOffset;
        private double allowance;
        private double secondaryAllowance;
        private List<LeadMarker> arcShapes;
        /// <summary>
        /// Layer contours cached between BuildLayers calls. FlattenFacets sets it to null so the
        /// next call builds it again.
        /// </summary>
        private List<Contour> cachedLayers;
        private double clearance;
        private bool hasCoolant;
        private double stepOver;
        private double toolDiameter;
        /// <summary>
        /// Height reported for the Target kind. UpdateToolState resets it to the surface Z plus
        /// SafeOffset whenever no load is running.
        /// </summary>
        private double zLevel;
        private bool showMarker;
        /// <summary>
        /// Number of polygon shapes requested. Zero turns the polygon overlays and the polygon
        /// layer branch off.
        /// </summary>
        private int polygonCount;
        private double polygonSize;
        private double polygonDepth;
        private List<PolygonShape> polygons;
        private List<PathTrace> traces;
        /// <summary>
        /// Last tool applied. UpdateToolState compares it by reference and recomputes the derived
        /// tool values only when the tool object changes.
        /// </summary>
        private MillCutter cutter;

        /// <summary>
        /// Prepares the string decoder once, before any instance asks it for setting keys or
        /// labels.
        /// </summary>
        static DrillToolpath2()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Starts as plain drilling with empty collections, zero depth, zero clearance and no
        /// polygons. The name is composed from a translated text and the next document instance id.
        /// </summary>
        public DrillToolpath2(VertexBufferManager owner) : base(owner)
        {
            model = OperationKind.Drilling;
            operation = TORVITRO.Cam.DrillOperation.Drilling;
            depth = 0.0;
            dwell = 0.0;
            paths = new List<PointList>();
            meshes = new List<ResourceHandle>();
            arrows = new List<CachedArcs>();
            clockwise = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString(1890623729), true);
            contours = new List<Contour>();
            isSpiral = false;
            clearance = 0.0;
            arcShapes = new List<LeadMarker>();
            hasCoolant = false;
            polygonCount = 0;
            polygonSize = 1.0;
            polygons = new List<PolygonShape>();
            traces = new List<PathTrace>();
            name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998807)), StringDecoder.DecodeString4(1467998816), Document2.NextInstanceId().ToString(), 589, 566);
            showMarker = true;
        }

        /// <summary>
        /// Hides the base member with new and returns the current operation kind.
        /// </summary>
        public new TORVITRO.Cam.DrillOperation IsInitialized()
        {
            return operation;
        }

        public void SetOperation(TORVITRO.Cam.DrillOperation value)
        {
            ApplyOperation(value);
        }

        /// <summary>
        /// Hides the base member and returns the stored depth.
        /// </summary>
        public new double GetModel()
        {
            return depth;
        }

        /// <summary>
        /// Routes to AttachGeometry, which moves the layer subscriptions and always relays out.
        /// </summary>
        public void Geometry(DrawingItem item)
        {
            AttachGeometry(item);
        }

        /// <summary>
        /// Marker items keep the hole position in their second point, and all other items use the
        /// first point. For Target the Z is replaced, so point (10,5,0) with zLevel 3 gives
        /// (10,5,3). Point3D is a struct, so the item's own point is not changed.
        /// </summary>
        public new Point3D GetName()
        {
            Point3D point;
            if (geometry.Transform == ElementKind.Marker)
                point = geometry.Points[1];
            else
                point = geometry.Points.FirstPoint();
            if (operation == TORVITRO.Cam.DrillOperation.Target)
                point.Z = zLevel;
            return point;
        }

        public new bool GetCanvas()
        {
            return showMarker;
        }

        /// <summary>
        /// Spiral mode is only accepted for a circle. True on a circle picks SpiralOutside, and
        /// anything else falls back to Drilling. The field is set directly, so the marker and
        /// canvas are not touched here.
        /// </summary>
        public void SetSpiral(bool spiral)
        {
            if (spiral && geometry != null && geometry.Transform == ElementKind.Circle)
                operation = TORVITRO.Cam.DrillOperation.SpiralOutside;
            else
                operation = TORVITRO.Cam.DrillOperation.Drilling;
        }

        /// <summary>
        /// Releases the base first, then clears each path, removes each mesh from the scene and
        /// disposes each arrow. Each list is nulled after its own pass, and finally the overlay
        /// shapes are taken off the canvas.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // The null checks let a second Dispose skip the work already done. ReloadModel also
            // returns early once paths is null.
            if (paths != null)
            {
                foreach (PointList path in paths)
                    path.Clear();
                paths = null;
            }
            if (meshes != null)
            {
                foreach (ResourceHandle mesh in meshes)
                    scene.RemoveMesh(mesh);
                meshes = null;
            }
            if (arrows != null)
            {
                foreach (CachedArcs arrow in arrows)
                    arrow.Dispose();
                arrows = null;
            }
            ClearAllShapes();
        }

        /// <summary>
        /// Removes all three overlay families in turn: lead markers, then polygons, then traces.
        /// </summary>
        private void ClearAllShapes()
        {
            GetNameKey();
            GetNameKey2();
            GetDataArray();
        }

        /// <summary>
        /// Takes each lead marker off the canvas overlays, disposes it and empties the list. The
        /// list itself stays usable for the next build.
        /// </summary>
        public new void GetNameKey()
        {
            foreach (LeadMarker shape in arcShapes)
            {
                canvas.GetOverlays().Remove(shape);
                shape.Dispose();
            }
            arcShapes.Clear();
        }

        /// <summary>
        /// Same removal as GetNameKey, applied to the polygon overlays.
        /// </summary>
        public new void GetNameKey2()
        {
            foreach (PolygonShape shape in polygons)
            {
                canvas.GetOverlays().Remove(shape);
                shape.Dispose();
            }
            polygons.Clear();
        }

        /// <summary>
        /// Same removal as GetNameKey, applied to the path traces.
        /// </summary>
        public new void GetDataArray()
        {
            foreach (PathTrace trace in traces)
            {
                canvas.GetOverlays().Remove(trace);
                trace.Dispose();
            }
            traces.Clear();
        }

        public override VertexBufferManager GetScene()
        {
            return base.GetScene();
        }

        /// <summary>
        /// Hands every overlay shape to the new owner before the base switches scenes, so no
        /// overlay is left tied to the old scene.
        /// </summary>
        public override void SetScene(VertexBufferManager value)
        {
            if (traces != null)
            {
                foreach (PathTrace trace in traces)
                    trace.Owner(value);
            }
            if (polygons != null)
            {
                foreach (PolygonShape polygon in polygons)
                    polygon.Owner(value);
            }
            if (arcShapes != null)
            {
                foreach (LeadMarker shape in arcShapes)
                    shape.Owner(value);
            }
            base.SetScene(value);
        }

        /// <summary>
        /// Returns a new instance on the same scene with constructor defaults. The operation,
        /// geometry and settings of this instance are not carried over.
        /// </summary>
        protected override Shape3D Clone()
        {
            return new DrillToolpath2(scene);
        }

        /// <summary>
        /// Subscription changes happen only when the item actually changes. The three handlers are
        /// removed from the old item's layer and added to the new one, and a null item or layer
        /// skips that side. UpdateLayout runs in every case, so passing the current item forces a
        /// relayout.
        /// </summary>
        private void AttachGeometry(DrawingItem item)
        {
            if (geometry != item)
            {
                if (geometry != null && geometry.Layer != null)
                {
                    geometry.Layer.RemoveItemRemoved(new ChangeHandler(OnItemRemoved));
                    geometry.Layer.RemoveItemsRemoved(new ChangeHandler(OnItemsRemoved));
                    geometry.Layer.RemoveItemChanged(new ChangeHandler(OnItemChanged));
                }
                geometry = item;
                if (geometry != null && geometry.Layer != null)
                {
                    geometry.Layer.AddItemRemoved(new ChangeHandler(OnItemRemoved));
                    geometry.Layer.AddItemsRemoved(new ChangeHandler(OnItemsRemoved));
                    geometry.Layer.AddItemChanged(new ChangeHandler(OnItemChanged));
                }
            }
            UpdateLayout();
        }

        /// <summary>
        /// Handles a batch removal. If the attached item is in the batch, the operation detaches
        /// from it and removes itself from the canvas.
        /// </summary>
        private void OnItemsRemoved(object sender, ArcEventArgs e)
        {
            foreach (DrawingItem item in e.GetElements())
            {
                if (item == geometry)
                {
                    AttachGeometry(null);
                    base.GetCanvas().RemoveOperation(this);
                }
            }
        }

        /// <summary>
        /// Handles a single removal. If the removed item is the attached one, the operation
        /// detaches and removes itself from the canvas.
        /// </summary>
        private void OnItemRemoved(object sender, ArcEventArgs e)
        {
            if (e.GetElement() == geometry)
            {
                AttachGeometry(null);
                base.GetCanvas().RemoveOperation(this);
            }
        }

        /// <summary>
        /// Relayout runs only for the attached item, never during a load, and only when a stored
        /// setting (true when unset) allows it. The canvas then redraws this operation.
        /// </summary>
        private void OnItemChanged(object sender, ArcEventArgs e)
        {
            if (e.GetElement() == geometry && !isLoading && SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064660), true))
            {
                UpdateLayout();
                if (canvas != null)
                    canvas.RefreshOperation(this);
            }
        }

        /// <summary>
        /// Does nothing while hidden. A point operation updates its marker, and other kinds instead
        /// set the index range of every mesh, with isBusy raised only around that step. The overlay
        /// shapes are checked afterwards.
        /// </summary>
        public override void PositionLayers()
        {
            if (!isVisible)
                return;
            isBusy = true;
            if (marker != null)
            {
                marker.CheckBounds();
            }
            else
            {
                foreach (ResourceHandle mesh in meshes)
                    scene.SetIndexRange(mesh, scene.Context.GetIndexCount());
            }
            isBusy = false;
            foreach (LeadMarker shape in arcShapes)
                shape.CheckBounds();
            foreach (PolygonShape polygon in polygons)
                polygon.CheckBounds();
            foreach (PathTrace trace in traces)
                trace.CheckBounds();
        }

        /// <summary>
        /// Arrows are refreshed only while the operation is visible and active. isBusy is raised
        /// around that step.
        /// </summary>
        public override void Apply()
        {
            if (!isVisible)
                return;
            isBusy = true;
            if (isActive)
            {
                foreach (CachedArcs arrow in arrows)
                    arrow.CheckBounds();
            }
            isBusy = false;
        }

        /// <summary>
        /// The tool is refreshed first so its values are current. Outside a load, resolution is
        /// read from a setting whose default is 0.1 for millimetres and 0.004 otherwise, and both
        /// allowances are pulled from the canvas, so loaded values are left untouched during a
        /// load.
        /// </summary>
        protected override void ApplyUnitSettings()
        {
            UpdateToolState();
            if (!isLoading)
            {
                if (canvas.GetProject().GetUnits() == TORVITRO.GraphicsUnit.Millimeter)
                    resolution = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540082068), 0.1);
                else
                    resolution = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506132), 0.004);
                allowance = canvas.GetAllowance();
                secondaryAllowance = canvas.GetSecondaryAllowance();
            }
            base.ApplyUnitSettings();
        }

        /// <summary>
        /// Reacts only when the canvas allowance differs from the stored one. It then copies both
        /// allowances and relays out if a stored setting (true when unset) allows it.
        /// </summary>
        public override void Update()
        {
            if (!isLoading && allowance != canvas.GetAllowance())
            {
                allowance = canvas.GetAllowance();
                secondaryAllowance = canvas.GetSecondaryAllowance();
                if (SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115591), true))
                    UpdateLayout();
            }
            base.Update();
        }

        /// <summary>
        /// Looks up the canvas's tool by id and recomputes only when the tool object differs from
        /// the cached one. The found tool must be a MillCutter, because the cast throws otherwise.
        /// </summary>
        public override void UpdateToolState()
        {
            if (canvas != null)
            {
                CamOperation tool = ItemCollection2.Instance.Find(canvas.GetToolId());
                if (cutter != tool)
                {
                    cutter = (MillCutter)tool;
                    clearance = cutter.GetClearance();
                    // With a nonzero clearance, coolant and stepOver come from the cutter.
                    // Otherwise coolant is off and stepOver falls back to the cutter tolerance,
                    // which the builders treat as the tool diameter.
                    if (cutter.GetClearance() != 0.0)
                    {
                        hasCoolant = cutter.GetHasCoolant();
                        stepOver = cutter.GetOffset();
                    }
                    else
                    {
                        hasCoolant = false;
                        stepOver = cutter.GetTolerance();
                    }
                    // Polygon defaults are derived from the diameter: size is twice the diameter
                    // and depth equals it. A cutter step of zero falls back to half the diameter.
                    // For example, diameter 6 gives size 12, depth 6 and stepDown 3.
                    toolDiameter = cutter.GetTolerance();
                    allowance = cutter.GetToolKind();
                    stepDown = cutter.StepOver();
                    polygonSize = toolDiameter * 2.0;
                    polygonDepth = toolDiameter;
                    if (stepDown == 0.0)
                        stepDown = toolDiameter / 2.0;
                }
                // zLevel is refreshed on every call outside a load, even when the cutter is
                // unchanged.
                if (!isLoading)
                    zLevel = canvas.GetSurfaceZ() + Tolerances.SafeOffset;
            }
            base.UpdateToolState();
        }

        /// <summary>
        /// Point kinds set the matching cycle kind on the marker, and any other kind disposes the
        /// marker. This step runs even when the value is unchanged, which is how BuildPointMarker
        /// orients a freshly made marker. The canvas redraws only on a real change.
        /// </summary>
        private void ApplyOperation(TORVITRO.Cam.DrillOperation value)
        {
            if (marker != null)
            {
                switch (value)
                {
                    case TORVITRO.Cam.DrillOperation.Drilling:
                        marker.SetOrientation(CycleKind.Drill);
                        break;
                    case TORVITRO.Cam.DrillOperation.PeckDrilling:
                        marker.SetOrientation(CycleKind.Peck);
                        break;
                    case TORVITRO.Cam.DrillOperation.Tapping:
                        marker.SetOrientation(CycleKind.Tap);
                        break;
                    case TORVITRO.Cam.DrillOperation.Boring:
                        marker.SetOrientation(CycleKind.Bore);
                        break;
                    case TORVITRO.Cam.DrillOperation.Manual:
                        marker.SetOrientation(CycleKind.Manual);
                        break;
                    case TORVITRO.Cam.DrillOperation.Target:
                        marker.SetOrientation(CycleKind.Target);
                        break;
                    default:
                        marker.Dispose();
                        marker = null;
                        break;
                }
            }
            if (operation != value)
            {
                operation = value;
                if (canvas != null)
                    canvas.RefreshOperation(this);
            }
        }

        /// <summary>
        /// True for the six kinds that are drawn as a single marker instead of as paths.
        /// </summary>
        private static bool IsPointOperation(TORVITRO.Cam.DrillOperation value)
        {
            switch (value)
            {
                case TORVITRO.Cam.DrillOperation.Drilling:
                case TORVITRO.Cam.DrillOperation.Tapping:
                case TORVITRO.Cam.DrillOperation.Boring:
                case TORVITRO.Cam.DrillOperation.Manual:
                case TORVITRO.Cam.DrillOperation.PeckDrilling:
                case TORVITRO.Cam.DrillOperation.Target:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns at once after Dispose, when paths is null. Without geometry or a canvas, it only
        /// empties the paths. Otherwise it logs, notifies the document of the name unless a load is
        /// running, drops the old meshes and arrows, and refreshes the tool before building
        /// anything.
        /// </summary>
        protected override void ReloadModel()
        {
            if (paths == null)
                return;
            if (geometry == null || canvas == null)
            {
                paths.Clear();
                return;
            }
            Logger2.Log(new object[] { SplineShape.SelectString(StringDecoder.DecodeString2(1906432723), name, StringDecoder.DecodeString5(1434660373), 731, 672) });
            if (!isLoading)
                canvas.GetActiveDocument().NotifyNamedChange(name);
            foreach (ResourceHandle mesh in meshes)
                scene.RemoveMesh(mesh);
            meshes.Clear();
            foreach (CachedArcs arrow in arrows)
                arrow.Dispose();
            arrows.Clear();
            UpdateToolState();
            // During a load the paths and contours come from the stored records. Only a point
            // operation needs rebuilding here, and only its marker is rebuilt.
            if (isLoading)
            {
                if (IsPointOperation(operation))
                {
                    isSpiral = false;
                    BuildPointMarker();
                }
            }
            else
            {
                // The builders only append through AddPath, so the old paths are cleared first.
                // Without this, each relayout would stack new circles on top of the old ones.
                paths.Clear();
                switch (operation)
                {
                    case TORVITRO.Cam.DrillOperation.Drilling:
                    case TORVITRO.Cam.DrillOperation.Tapping:
                    case TORVITRO.Cam.DrillOperation.Boring:
                    case TORVITRO.Cam.DrillOperation.Manual:
                    case TORVITRO.Cam.DrillOperation.PeckDrilling:
                    case TORVITRO.Cam.DrillOperation.Target:
                        isSpiral = false;
                        BuildPointMarker();
                        break;
                    case TORVITRO.Cam.DrillOperation.Inside:
                        BuildInsideContour();
                        break;
                    case TORVITRO.Cam.DrillOperation.Outside:
                        BuildOutsideContour();
                        break;
                    case TORVITRO.Cam.DrillOperation.OffsetInside:
                        BuildOffsetContours(true);
                        break;
                    case TORVITRO.Cam.DrillOperation.OffsetOutside:
                        BuildOffsetContours(false);
                        break;
                    case TORVITRO.Cam.DrillOperation.SpiralInside:
                        isSpiral = true;
                        BuildSpiral(true);
                        break;
                    case TORVITRO.Cam.DrillOperation.SpiralOutside:
                        isSpiral = true;
                        BuildSpiral(false);
                        break;
                }
            }
            // Turns the freshly built paths into meshes and arrows.
            StopAnimation();
            if (!isLoading)
            {
                // Only the four circle-contour kinds rebuild their overlay shapes from the new
                // contours. Spirals and point kinds leave the overlay shapes as they are.
                if (operation == TORVITRO.Cam.DrillOperation.Inside || operation == TORVITRO.Cam.DrillOperation.Outside
                    || operation == TORVITRO.Cam.DrillOperation.OffsetOutside || operation == TORVITRO.Cam.DrillOperation.OffsetInside)
                {
                    ClearAllShapes();
                    UpdateOverlays();
                }
                ((object)canvas.GetActiveDocument() as OperationSet).GetSheets();
                canvas.GetActiveDocument().NotifyChange();
            }
            Logger2.Log(new object[] { StringDecoder.Decrypt(957506135) });
        }

        /// <summary>
        /// The marker is recoloured, and all meshes and arrows are rebuilt from paths. Closed paths
        /// are forced to the chosen winding, while an open spiral keeps the point order BuildSpiral
        /// gave it. A path with fewer than two points gets no mesh and no arrow.
        /// </summary>
        protected override void StopAnimation()
        {
            if (marker != null)
                marker.Color(isSelected ? Shape3D.defaultColor : color);
            foreach (ResourceHandle mesh in meshes)
                scene.RemoveMesh(mesh);
            meshes.Clear();
            foreach (CachedArcs arrow in arrows)
                arrow.Dispose();
            arrows.Clear();
            foreach (PointList path in paths)
            {
                bool orient = true;
                if (operation == TORVITRO.Cam.DrillOperation.SpiralInside || operation == TORVITRO.Cam.DrillOperation.SpiralOutside)
                    orient = PathBuilder2.PointsEqual(path.FirstPoint(), path.LastPoint(), 778, 886);
                if (orient)
                {
                    if (clockwise)
                        PathMath.MakeClockwise(path);
                    else
                        PathMath.MakeCounterClockwise(path);
                }
                if (path.Count > 1)
                {
                    meshes.Add(scene.CreateColoredMesh(path, isSelected ? Shape3D.defaultColor : color));
                    AddDirectionMarker(path);
                }
            }
            foreach (LeadMarker shape in arcShapes)
                shape.Color(color);
            foreach (PolygonShape polygon in polygons)
                polygon.Color(color);
            foreach (PathTrace trace in traces)
                trace.Color(color);
        }

        /// <summary>
        /// Paints every drawn piece, including meshes, arrows, overlays and the marker, in
        /// displayColor before the base runs.
        /// </summary>
        protected override void StartAnimation()
        {
            foreach (ResourceHandle mesh in meshes)
                scene.FillColor(mesh, displayColor);
            foreach (CachedArcs arrow in arrows)
                arrow.Color(displayColor);
            foreach (LeadMarker shape in arcShapes)
                shape.Color(displayColor);
            foreach (PolygonShape polygon in polygons)
                polygon.Color(displayColor);
            foreach (PathTrace trace in traces)
                trace.Color(displayColor);
            if (marker != null)
                marker.Color(displayColor);
            base.StartAnimation();
        }

        /// <summary>
        /// The arrow sits on the middle segment of the path. With 10 points, first is 4 and second
        /// is 5, so the arrow starts at the midpoint of points 4 and 5 and points toward point 5.
        /// With 2 points it uses points 0 and 1.
        /// </summary>
        private void AddDirectionMarker(PointList path)
        {
            if (path == null || path.Count <= 1)
                return;
            int first = path.Count / 2 - 1;
            int second = first + 1;
            bool orient = true;
            // This applies the same winding rule as StopAnimation, so the arrow follows the
            // direction in which the mesh is drawn.
            if (operation == TORVITRO.Cam.DrillOperation.SpiralInside || operation == TORVITRO.Cam.DrillOperation.SpiralOutside)
                orient = PathBuilder2.PointsEqual(path.FirstPoint(), path.LastPoint(), 348, 288);
            if (orient)
            {
                if (clockwise)
                    PathMath.MakeClockwise(path);
                else
                    PathMath.MakeCounterClockwise(path);
            }
            // A failure while making an arrow is logged and does not abort the build.
            try
            {
                arrows.Add(new CachedArcs(VectorMath.Midpoint(path[first], path[second]), path[second], isSelected ? Shape3D.defaultColor : color, scene));
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { MotionDevice.ExceptionMessage(ex, 287, 316) });
            }
        }

        /// <summary>
        /// Every builder path passes through here, so paths keeps the drawing order. addMarker is
        /// false when the caller places a single arrow later.
        /// </summary>
        private void AddPath(PointList path, bool addMarker = true)
        {
            paths.Add(path);
            if (addMarker)
                AddDirectionMarker(path);
        }

        /// <summary>
        /// The geometry must be a CircleShape, because the cast throws otherwise. The circle is
        /// sampled around the item's centre in the XY plane at Z 0, stored as a new path and
        /// returned so that callers can pick one for an arrow.
        /// </summary>
        private PointList AddCircle(double radius, bool addMarker = true)
        {
            var circle = (CircleShape)geometry;
            Point3D center = circle.GetCenter();
            List<double[]> points = Tolerances.CirclePoints(center.X, center.Y, radius, 0.5);
            var path = new PointList();
            foreach (double[] point in points)
                path.Add(new Point3D(point[0], point[1], 0.0));
            AddPath(path, addMarker);
            return path;
        }

        /// <summary>
        /// Appends a contour holding one full arc that starts and ends at (centre.X + offset,
        /// centre.Y) and turns in the current direction. Contour order therefore follows call
        /// order.
        /// </summary>
        private Contour AddCircleContour(Point3D center, double offset, bool closed)
        {
            var contour = new Contour();
            contours.Add(contour);
            contour.Add(new ArcEdge(center.X + offset, center.Y, 0.0, center.X, center.Y, 0.0, center.X + offset, center.Y, 0.0, clockwise, null));
            contour.IsClosed = closed;
            return contour;
        }

        /// <summary>
        /// Lead markers are removed first. The hole point follows the same rule as GetName, but
        /// without the Target height. A new marker is made only when none exists or the point has
        /// moved, and ApplyOperation then sets its cycle kind.
        /// </summary>
        private void BuildPointMarker()
        {
            GetNameKey();
            Point3D point = geometry.Points.FirstPoint();
            if (geometry.Transform == ElementKind.Marker)
                point = geometry.Points[1];
            if (marker == null || PathTrace.PointsDiffer(marker.Center(), point, 978, 950))
            {
                if (marker != null)
                    marker.Dispose();
                marker = new ShapePiece(point, isSelected ? Shape3D.defaultColor : color, scene);
            }
            ApplyOperation(operation);
            marker.Color(isSelected ? Shape3D.defaultColor : color);
        }

        /// <summary>
        /// Climb sets clockwise and Conventional sets counter-clockwise, while any other corner
        /// kind keeps the current direction. The tool centre runs at radius minus half the
        /// diameter. With an allowance, a roughing ring comes first and firstLayer 1 separates it
        /// from the finish ring. For example, radius 10, diameter 4 and allowance 0.5 give rings
        /// 7.5 and then 8.
        /// </summary>
        private void BuildInsideContour()
        {
            if ((CornerKind)cutter.Corner == CornerKind.Climb)
                clockwise = true;
            if ((CornerKind)cutter.Corner == CornerKind.Conventional)
                clockwise = false;
            toolDiameter = cutter.GetTolerance();
            var circle = (CircleShape)geometry;
            contours.Clear();
            Point3D center = circle.GetCenter();
            double offset;
            if (allowance > 0.0)
            {
                offset = circle.GetRadius() - cutter.GetTolerance() / 2.0 - allowance;
                AddCircle(offset, true);
                AddCircleContour(center, offset, true);
                firstLayer = 1;
            }
            offset = circle.GetRadius() - cutter.GetTolerance() / 2.0;
            AddCircle(offset, true);
            AddCircleContour(center, offset, true);
        }

        /// <summary>
        /// The direction mapping is the reverse of the inside case. Rings sit at radius plus half
        /// the diameter, plus the allowance for the roughing ring. For example, radius 10, diameter
        /// 4 and allowance 0.5 give 12.5 and then 12. These contours are stored as not closed.
        /// </summary>
        private void BuildOutsideContour()
        {
            if ((CornerKind)cutter.Corner == CornerKind.Climb)
                clockwise = false;
            if ((CornerKind)cutter.Corner == CornerKind.Conventional)
                clockwise = true;
            GetNameKey();
            var circle = (CircleShape)geometry;
            contours.Clear();
            Point3D center = circle.GetCenter();
            double offset;
            if (allowance > 0.0)
            {
                offset = circle.GetRadius() + cutter.GetTolerance() / 2.0 + allowance;
                AddCircle(offset, true);
                AddCircleContour(center, offset, false);
                firstLayer = 1;
            }
            offset = circle.GetRadius() + cutter.GetTolerance() / 2.0;
            AddCircle(offset, true);
            AddCircleContour(center, offset, false);
        }

        /// <summary>
        /// Builds concentric rings stepping inward from the circle's radius. The direction comes
        /// from the corner kind and is flipped for inside. The step is the cutter step, which falls
        /// back to the tool radius when zero and is capped at the diameter. The first move uses
        /// stepDown, and later moves use the step.
        /// </summary>
        private void BuildOffsetContours(bool inside = true)
        {
            if ((CornerKind)cutter.Corner != CornerKind.Default)
            {
                if ((CornerKind)cutter.Corner == CornerKind.Climb)
                    clockwise = true;
                if ((CornerKind)cutter.Corner == CornerKind.Conventional)
                    clockwise = false;
                if (inside)
                    clockwise = !clockwise;
            }
            contours.Clear();
            var circle = (CircleShape)geometry;
            Point3D center = circle.GetCenter();
            double offset = circle.GetRadius();
            double toolRadius = cutter.GetTolerance() / 2.0;
            double step = cutter.StepOver();
            toolDiameter = cutter.GetTolerance();
            if (step == 0.0)
                step = toolRadius;
            if (step > cutter.GetTolerance())
                step = cutter.GetTolerance();
            PointList firstPath = null;
            PointList lastPath = null;
            double currentStep = stepDown;
            // limit is the smallest ring radius allowed, minus one step. For inside with both an
            // extra offset and an allowance, the allowance is added to it.
            double limit = extraOffset;
            if (allowance > 0.0)
            {
                if (inside)
                {
                    if (extraOffset > 0.0)
                        limit += allowance;
                }
                else
                {
                    // For outside with an allowance, a roughing ring is placed at radius minus
                    // tool radius. Offset is then set so that the loop's first subtraction lands
                    // exactly at that ring less the allowance. For example, ring 8, allowance 0.5
                    // and step 2 give 9.5, and the first ring in the loop is at 7.5.
                    double roughOffset = offset - toolRadius;
                    lastPath = AddCircle(offset - toolRadius, false);
                    AddCircleContour(center, roughOffset, true);
                    currentStep = step;
                    offset = roughOffset - allowance + currentStep;
                    if (firstPath == null)
                        firstPath = lastPath;
                }
            }
            // The loop keeps going while one more step still leaves at least a step above limit.
            // For example, radius 10, tool radius 2, step 2, stepDown 3 and limit 0 give rings 7,
            // 5 and 3, and the loop stops because 3 - 2 = 1 is less than 2.
            while (offset > currentStep + limit && offset - currentStep >= currentStep + limit)
            {
                offset -= currentStep;
                lastPath = AddCircle(offset, false);
                AddCircleContour(center, offset, true);
                if (firstPath == null)
                    firstPath = lastPath;
                currentStep = step;
            }
            // A last ring is clamped to exactly step plus limit. In the example above this adds
            // the ring at 2, giving 7, 5, 3 and 2.
            if (offset > currentStep + limit)
            {
                offset = currentStep + limit;
                lastPath = AddCircle(offset, false);
                AddCircleContour(center, offset, true);
                if (firstPath == null)
                    firstPath = lastPath;
            }
            // With both an extra offset and an allowance, inside gets one more ring at the extra
            // offset plus the tool radius.
            if (inside && extraOffset > 0.0 && allowance > 0.0)
            {
                offset = extraOffset + toolRadius;
                lastPath = AddCircle(offset, false);
                AddCircleContour(center, offset, true);
                if (firstPath == null)
                    firstPath = lastPath;
            }
            // Only one arrow is drawn. Inside puts it on the first, outermost ring, and outside
            // puts it on the last ring. Outside reverses only the contour list, so its cutting
            // runs from the smallest ring outward while the drawn paths keep the build order.
            if (inside)
            {
                AddDirectionMarker(firstPath);
            }
            else
            {
                AddDirectionMarker(lastPath);
                contours.Reverse();
            }
            // With an allowance, the last contour becomes the second layer group.
            if (allowance > 0.0)
                firstLayer = contours.Count - 1;
        }

        /// <summary>
        /// The direction is set as in BuildOffsetContours. The pitch is the cutter step, which
        /// falls back to stepDown when zero and is capped at the diameter. The spiral is sampled
        /// from the centre out to radius minus stepDown, at the resolution step.
        /// </summary>
        private void BuildSpiral(bool inside = true)
        {
            if ((CornerKind)cutter.Corner != CornerKind.Default)
            {
                if ((CornerKind)cutter.Corner == CornerKind.Climb)
                    clockwise = true;
                if ((CornerKind)cutter.Corner == CornerKind.Conventional)
                    clockwise = false;
                if (inside)
                    clockwise = !clockwise;
            }
            GetNameKey();
            var circle = (CircleShape)geometry;
            double radius = circle.GetRadius();
            double margin = stepDown;
            double pitch = cutter.StepOver();
            if (pitch == 0.0)
                pitch = margin;
            if (pitch > cutter.GetTolerance())
                pitch = cutter.GetTolerance();
            List<double[]> spiral = Tolerances.SpiralPoints(pitch, circle.GetRadius() - margin, resolution, false);
            var path = new PointList();
            path.Add(circle.GetCenter());
            Point3D previous = circle.GetCenter();
            // Mirroring X flips the winding. For example, inside with clockwise true is not
            // mirrored, while inside with clockwise false is.
            bool mirrored = inside != clockwise;
            foreach (double[] offsetPoint in spiral)
            {
                Point3D origin = circle.GetCenter();
                Point3D point = mirrored
                    ? new Point3D(origin.X - offsetPoint[0], origin.Y + offsetPoint[1], 0.0)
                    : new Point3D(origin.X + offsetPoint[0], origin.Y + offsetPoint[1], 0.0);
                // Points closer than the tolerance to the last kept point are dropped, so the
                // path has no zero-length segments.
                if (VectorMath.Distance(previous, point) > Shape3D.Tolerance)
                {
                    path.Add(point);
                    previous = point;
                }
            }
            // Reversing the path makes the inside spiral run from its outer end toward the centre.
            if (inside)
                path.Reverse();
            double limit = radius - margin;
            // For outside with an allowance, points beyond the reduced limit are removed. The i--
            // keeps the loop from skipping the point that moves into the freed slot.
            if (!inside && allowance > 0.0)
            {
                limit -= allowance;
                for (int i = 0; i < path.Count; i++)
                {
                    if (VectorMath.Distance(path[i], circle.GetCenter()) > limit)
                        path.RemoveAt(i--);
                }
            }
            // The spiral and a boundary circle at limit are both drawn, each with its own arrow.
            // The single contour is built from the spiral's points.
            AddPath(path.Copy(), true);
            AddCircle(limit, true);
            contours.Clear();
            var spiralContour = new Contour();
            spiralContour.AddSegments(path.Copy(), null);
            contours.Add(spiralContour);
            Point3D center = circle.GetCenter();
            // Inside starts with a full circle at the spiral's first point. Outside ends with a
            // full circle at its last point.
            if (inside)
            {
                Point3D start = path.FirstPoint();
                spiralContour.Insert(0, new ArcEdge(start.X, start.Y, 0.0, center.X, center.Y, 0.0, start.X, start.Y, 0.0, clockwise, null));
                return;
            }
            Point3D end = path.LastPoint();
            spiralContour.Add(new ArcEdge(end.X, end.Y, 0.0, center.X, center.Y, 0.0, end.X, end.Y, 0.0, clockwise, null));
            // With an allowance, a finish ring at radius minus stepDown is placed on the line from
            // the centre through the spiral's end. It is drawn too, and firstLayer 1 makes it the
            // second layer group.
            if (allowance > 0.0)
            {
                Point3D finish = VectorMath.PointAlong(center, VectorMath.Direction(center, end), radius - margin);
                var finishContour = new Contour();
                finishContour.Add(new ArcEdge(finish.X, finish.Y, 0.0, center.X, center.Y, 0.0, finish.X, finish.Y, 0.0, clockwise, null));
                contours.Add(finishContour);
                AddCircle(circle.GetRadius() - margin, true);
                firstLayer = 1;
            }
        }

        /// <summary>
        /// Traces exist only for the four circle-contour kinds when there is no clearance. In every
        /// other case they are removed.
        /// </summary>
        private void UpdateTraces()
        {
            if (clearance == 0.0
                && (operation == TORVITRO.Cam.DrillOperation.Outside || operation == TORVITRO.Cam.DrillOperation.Inside
                    || operation == TORVITRO.Cam.DrillOperation.OffsetOutside || operation == TORVITRO.Cam.DrillOperation.OffsetInside))
            {
                traces = UpdateTraces(traces, contours);
                return;
            }
            GetDataArray();
        }

        /// <summary>
        /// A positive clearance rebuilds the lead markers along the contours using the clearance
        /// and step values. Otherwise they are removed.
        /// </summary>
        private void UpdateArcShapes()
        {
            if (clearance > 0.0)
            {
                arcShapes = BuildArcShapes(arcShapes, contours, clearance, stepOver, operation != TORVITRO.Cam.DrillOperation.Outside, hasCoolant);
                return;
            }
            GetNameKey();
        }

        /// <summary>
        /// A positive count distributes polygons along the contours using the size and diameter.
        /// Otherwise they are removed.
        /// </summary>
        private void UpdatePolygons()
        {
            if (polygonCount > 0)
            {
                polygons = DistributePolygons(polygons, contours, polygonCount, polygonSize, toolDiameter);
                return;
            }
            GetNameKey2();
        }

        /// <summary>
        /// Rebuilds the three overlay families in a fixed order, from the current contours.
        /// </summary>
        private void UpdateOverlays()
        {
            UpdateArcShapes();
            UpdateTraces();
            UpdatePolygons();
            ((object)canvas.GetActiveDocument() as OperationSet).GetSheets();
        }

        /// <summary>
        /// Lists the property indexes of active features ahead of the base order. With both
        /// polygons and clearance active, the result starts 6, 7, 4, 5 and then the base entries.
        /// </summary>
        public override int[] GetExtendedOrder()
        {
            var order = new List<int>();
            if (polygonCount > 0)
                order.AddRange(new int[] { 6, 7 });
            if (clearance > 0.0)
                order.AddRange(new int[] { 4, 5 });
            order.AddRange(base.GetExtendedOrder());
            return order.ToArray();
        }

        /// <summary>
        /// The translation key is the prefix joined to the upper-cased enum name.
        /// </summary>
        private static string OptionText(string prefix, TORVITRO.Cam.DrillOperation value)
        {
            return Localizer.Creator.Translate(prefix + value.ToString().ToUpper());
        }

        /// <summary>
        /// Compares the chosen text with the translated text built from the prefix and kind.
        /// </summary>
        private static bool IsOption(string selected, string prefix, TORVITRO.Cam.DrillOperation value)
        {
            return ArcSegment.StringsEqual(selected, OptionText(prefix, value), 643, 753);
        }

        /// <summary>
        /// Returns null when there is no geometry. Index 0 is an array whose first entry is the
        /// current kind's text, followed by the choices. Point and marker items list only the six
        /// point kinds, while other items also list the contour and spiral kinds. Indexes 1 to 12
        /// return fields, and any other index goes to the base.
        /// </summary>
        public override object GetItem(int index)
        {
            if (geometry == null)
                return null;
            switch (index)
            {
                case 0:
                    if (geometry.Transform == ElementKind.Point || geometry.Transform == ElementKind.Marker)
                    {
                        return new string[]
                        {
                            OptionText(StringDecoder.DecodeString6(224054200), operation),
                            OptionText(StringDecoder.ResolveString(1017064663), TORVITRO.Cam.DrillOperation.Manual),
                            OptionText(StringDecoder.ResolveString(1017064663), TORVITRO.Cam.DrillOperation.Drilling),
                            OptionText(StringDecoder.DecryptString2(687115590), TORVITRO.Cam.DrillOperation.PeckDrilling),
                            OptionText(StringDecoder.DecryptString2(687115590), TORVITRO.Cam.DrillOperation.Tapping),
                            OptionText(StringDecoder.DecodeString4(1467998806), TORVITRO.Cam.DrillOperation.Boring),
                            OptionText(StringDecoder.Decrypt(957506134), TORVITRO.Cam.DrillOperation.Target)
                        };
                    }
                    return new string[]
                    {
                        OptionText(StringDecoder.Decrypt(957506134), operation),
                        OptionText(StringDecoder.DecryptString(1890623726), TORVITRO.Cam.DrillOperation.Manual),
                        OptionText(StringDecoder.DecryptString(1890623726), TORVITRO.Cam.DrillOperation.Drilling),
                        OptionText(StringDecoder.ResolveString(1017064663), TORVITRO.Cam.DrillOperation.PeckDrilling),
                        OptionText(StringDecoder.ResolveString(1017064663), TORVITRO.Cam.DrillOperation.Tapping),
                        OptionText(StringDecoder.DecryptString2(687115590), TORVITRO.Cam.DrillOperation.Boring),
                        OptionText(StringDecoder.DecodeString4(1467998806), TORVITRO.Cam.DrillOperation.Target),
                        OptionText(StringDecoder.DecodeString4(1467998806), TORVITRO.Cam.DrillOperation.Inside),
                        OptionText(StringDecoder.Decrypt(957506134), TORVITRO.Cam.DrillOperation.Outside),
                        OptionText(StringDecoder.Decrypt(957506134), TORVITRO.Cam.DrillOperation.OffsetInside),
                        OptionText(StringDecoder.Decrypt(957506134), TORVITRO.Cam.DrillOperation.OffsetOutside),
                        OptionText(StringDecoder.Decrypt(957506134), TORVITRO.Cam.DrillOperation.SpiralInside),
                        OptionText(StringDecoder.Decrypt(957506134), TORVITRO.Cam.DrillOperation.SpiralOutside)
                    };
                case 1:
                    return clockwise;
                case 2:
                    return clearance;
                case 3:
                    return polygonCount;
                case 4:
                    return hasCoolant;
                case 5:
                    return stepOver;
                case 6:
                    return polygonSize;
                case 7:
                    return polygonDepth;
                case 8:
                    return extraOffset;
                case 9:
                    return zLevel;
                case 10:
                    return showMarker;
                case 11:
                    return stepDown;
                case 12:
                    return resolution;
                default:
                    return base.GetItem(index);
            }
        }

        /// <summary>
        /// Gives the labels for indexes 0 to 12, in the same order as GetItem. Any other index goes
        /// to the base.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.ResolveString(1017064662);
                case 1:
                    return StringDecoder.DecodeString6(224054199);
                case 2:
                    return StringDecoder.DecodeString2(1906432722);
                case 3:
                    return StringDecoder.DecodeString4(1467998805);
                case 4:
                    return StringDecoder.DecodeString3(1540053422);
                case 5:
                    return StringDecoder.ResolveString(1017064665);
                case 6:
                    return StringDecoder.DecodeString6(224054198);
                case 7:
                    return StringDecoder.DecodeString2(1906432749);
                case 8:
                    return StringDecoder.DecodeString4(1467998804);
                case 9:
                    return StringDecoder.DecodeString3(1540053423);
                case 10:
                    return StringDecoder.ResolveString(1017064664);
                case 11:
                    return StringDecoder.DecodeString6(224054197);
                case 12:
                    return StringDecoder.DecodeString2(1906432748);
                default:
                    return base.GetLabel(index);
            }
        }

        /// <summary>
        /// Thirteen properties of this class are added to the base count.
        /// </summary>
        public override int GetPropertyCount()
        {
            return 13 + base.GetPropertyCount();
        }

        /// <summary>
        /// Each case normalises the incoming value and ignores unchanged input where it checks for
        /// it. Some cases relayout, and others only redraw overlays. The bool returned differs from
        /// case to case.
        /// </summary>
        public override bool SetPropertyValue(int index, object value)
        {
            switch (index)
            {
                case 0:
                {
                    // The value is an array whose first element is the chosen text. Each kind is
                    // tested in turn, and every matching test applies its kind.
                    string selected = (string)((Array)value).GetValue(0);
                    if (IsOption(selected, StringDecoder.DecryptString(1890623726), TORVITRO.Cam.DrillOperation.Drilling))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Drilling);
                    if (IsOption(selected, StringDecoder.DecodeString2(1906432751), TORVITRO.Cam.DrillOperation.PeckDrilling))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.PeckDrilling);
                    if (IsOption(selected, StringDecoder.DecodeString(540082067), TORVITRO.Cam.DrillOperation.Manual))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Manual);
                    if (IsOption(selected, StringDecoder.DecodeString4(1467998806), TORVITRO.Cam.DrillOperation.Tapping))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Tapping);
                    if (IsOption(selected, StringDecoder.DecryptString2(687115590), TORVITRO.Cam.DrillOperation.Boring))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Boring);
                    if (IsOption(selected, StringDecoder.ResolveString(1017064663), TORVITRO.Cam.DrillOperation.Inside))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Inside);
                    if (IsOption(selected, StringDecoder.DecryptString(1890623726), TORVITRO.Cam.DrillOperation.Outside))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Outside);
                    if (IsOption(selected, StringDecoder.DecodeString2(1906432751), TORVITRO.Cam.DrillOperation.OffsetInside))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.OffsetInside);
                    if (IsOption(selected, StringDecoder.DecodeString5(1434660374), TORVITRO.Cam.DrillOperation.OffsetOutside))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.OffsetOutside);
                    if (IsOption(selected, StringDecoder.DecodeString3(1540053416), TORVITRO.Cam.DrillOperation.SpiralInside))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.SpiralInside);
                    if (IsOption(selected, StringDecoder.DecodeString(540082067), TORVITRO.Cam.DrillOperation.SpiralOutside))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.SpiralOutside);
                    if (IsOption(selected, StringDecoder.DecodeString6(224054200), TORVITRO.Cam.DrillOperation.Target))
                        ApplyOperation(TORVITRO.Cam.DrillOperation.Target);
                    // The overlays are cleared and the layout rebuilt after any selection, even
                    // when the kind did not change.
                    ClearAllShapes();
                    UpdateLayout();
                    return false;
                }
                case 1:
                    clockwise = (bool)value;
                    UpdateLayout();
                    return true;
                case 2:
                {
                    // Negative input becomes positive. When clearance is switched on from zero and
                    // the cutter has no clearance of its own, stepOver is reset to the tool
                    // diameter.
                    double newClearance = Math.Abs(ValueConverter2.ToDouble(value, clearance));
                    if (newClearance == clearance)
                        return false;
                    if (clearance == 0.0 && cutter.GetClearance() == 0.0)
                        stepOver = cutter.GetTolerance();
                    clearance = newClearance;
                    GetNameKey();
                    StopAnimation();
                    UpdateOverlays();
                    return false;
                }
                case 3:
                {
                    int count = LineBundle.AbsoluteValueByMask(ValueConverter2.ToInt(value, polygonCount), 134, 212);
                    if (count == polygonCount)
                        return false;
                    polygonCount = count;
                    // Zero size or depth picks up the defaults from the diameter before the
                    // polygons are rebuilt.
                    if (polygonSize == 0.0)
                        polygonSize = toolDiameter * 2.0;
                    if (polygonDepth == 0.0)
                        polygonDepth = toolDiameter;
                    GetNameKey2();
                    UpdateLayout();
                    return false;
                }
                case 4:
                    hasCoolant = (bool)value;
                    GetNameKey();
                    UpdateLayout();
                    return true;
                case 5:
                {
                    double newStepOver = Math.Abs(ValueConverter2.ToDouble(value, stepOver));
                    if (newStepOver == stepOver)
                        return false;
                    stepOver = newStepOver;
                    GetNameKey();
                    StopAnimation();
                    UpdateOverlays();
                    return false;
                }
                case 6:
                {
                    double newSize = Math.Abs(ValueConverter2.ToDouble(value, polygonSize));
                    if (newSize == polygonSize)
                        return true;
                    polygonSize = newSize;
                    GetNameKey2();
                    StopAnimation();
                    UpdateOverlays();
                    return true;
                }
                case 7:
                {
                    double newDepth = Math.Abs(ValueConverter2.ToDouble(value, polygonDepth));
                    if (newDepth == polygonDepth)
                        return true;
                    // Only a positive depth is stored. No relayout follows, because BuildLayers
                    // reads the depth when layers are made.
                    if (newDepth > 0.0)
                        polygonDepth = newDepth;
                    return true;
                }
                case 8:
                {
                    double newOffset = Math.Abs(ValueConverter2.ToDouble(value, extraOffset));
                    if (newOffset == extraOffset)
                        return true;
                    extraOffset = newOffset;
                    UpdateLayout();
                    return true;
                }
                case 9:
                {
                    // The stored height is always non-negative and does not cause a relayout.
                    double newLevel = Math.Abs(ValueConverter2.ToDouble(value, zLevel));
                    if (newLevel != zLevel)
                        zLevel = newLevel;
                    return true;
                }
                case 10:
                    showMarker = (bool)value;
                    return true;
                case 11:
                {
                    // A change to the first step or to the resolution reshapes the rings and
                    // spirals, so both trigger a relayout.
                    double newStepDown = Math.Abs(ValueConverter2.ToDouble(value, stepDown));
                    if (newStepDown == stepDown)
                        return false;
                    stepDown = newStepDown;
                    UpdateLayout();
                    return false;
                }
                case 12:
                {
                    double newResolution = Math.Abs(ValueConverter2.ToDouble(value, resolution));
                    if (newResolution == resolution)
                        return false;
                    resolution = newResolution;
                    UpdateLayout();
                    return false;
                }
                default:
                    return base.SetPropertyValue(index, value);
            }
        }

        /// <summary>
        /// Built on first call with 18 keys mapped to 0 through 17, one for each case in ReadFrom,
        /// and then reused.
        /// </summary>
        private static Dictionary<string, int> FieldKeys()
        {
            if (fieldKeys == null)
            {
                var keys = new Dictionary<string, int>(18);
                keys.Add(StringDecoder.ResolveString(1017064667), 0);
                keys.Add(StringDecoder.DecodeString2(1906432674), 1);
                keys.Add(StringDecoder.DecodeString3(1540053417), 2);
                keys.Add(StringDecoder.DecodeString6(224054157), 3);
                keys.Add(StringDecoder.DecodeString4(1467998725), 4);
                keys.Add(StringDecoder.ResolveString(1017064666), 5);
                keys.Add(StringDecoder.DecodeString2(1906432750), 6);
                keys.Add(StringDecoder.DecodeString3(1540053418), 7);
                keys.Add(StringDecoder.DecodeString6(224054174), 8);
                keys.Add(StringDecoder.DecodeString4(1467998803), 9);
                keys.Add(StringDecoder.DecryptString(1890623727), 10);
                keys.Add(StringDecoder.DecodeString3(1540053419), 11);
                keys.Add(StringDecoder.Decrypt(957506129), 12);
                keys.Add(StringDecoder.ResolveString(1017064669), 13);
                keys.Add(StringDecoder.DecodeString5(1434660375), 14);
                keys.Add(StringDecoder.DecodeString6(224054196), 15);
                keys.Add(StringDecoder.DecryptString2(687115609), 16);
                keys.Add(StringDecoder.DecodeString2(1906432745), 17);
                fieldKeys = keys;
            }
            return fieldKeys;
        }

        /// <summary>
        /// Called once per stored record. A null or unknown key skips the switch, but the relayout
        /// check at the end still runs. Records 15, 16 and 17 index into contours, so record 13
        /// must arrive before them.
        /// </summary>
        protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
        {
            int index;
            if (key != null && FieldKeys().TryGetValue(key, out index))
            {
                switch (index)
                {
                    case 0:
                        // The stored integer is cast straight to the operation kind.
                        operation = (TORVITRO.Cam.DrillOperation)reader.ReadInt32();
                        break;
                    case 1:
                        depth = reader.ReadDouble();
                        break;
                    case 2:
                        peckDepth = reader.ReadDouble();
                        break;
                    case 3:
                        dwell = reader.ReadDouble();
                        break;
                    case 4:
                        clockwise = reader.ReadBoolean();
                        break;
                    case 5:
                        showMarker = reader.ReadBoolean();
                        break;
                    case 6:
                        zLevel = reader.ReadDouble();
                        break;
                    case 7:
                        stepDown = reader.ReadDouble();
                        break;
                    case 8:
                        resolution = reader.ReadDouble();
                        break;
                    case 9:
                        allowance = reader.ReadDouble();
                        break;
                    case 10:
                        secondaryAllowance = reader.ReadDouble();
                        break;
                    case 11:
                    {
                        // The item is found by id in the active document's default layer.
                        // AttachGeometry then moves the subscriptions and relays out.
                        int id = reader.ReadInt32();
                        AttachGeometry(canvas.GetActiveDocument().GetDocument().DefaultLayer().FindItemById(id));
                        break;
                    }
                    case 12:
                        // Fresh lists replace whatever the constructor or an earlier record left.
                        paths = new List<PointList>();
                        PolylineComparer.ReadPaths(paths, reader);
                        break;
                    case 13:
                        contours = new List<Contour>();
                        MeshExtensions.ReadElements(contours, reader);
                        break;
                    case 14:
                        firstLayer = reader.ReadInt32();
                        break;
                    case 15:
                    {
                        // A count of zero has no further payload. Otherwise the shared clearance
                        // settings come first, followed by one marker for each contour index from
                        // 0 upward, so the count must not exceed contours.Count.
                        int count = reader.ReadInt32();
                        if (count > 0)
                        {
                            clearance = reader.ReadDouble();
                            hasCoolant = reader.ReadBoolean();
                            stepOver = reader.ReadDouble();
                            toolDiameter = reader.ReadDouble();
                            for (int i = 0; i < count; i++)
                            {
                                var shape = new LeadMarker(scene);
                                shape.SetContour(contours[i]);
                                shape.Load(reader);
                                arcShapes.Add(shape);
                                shape.Tag(this);
                                canvas.GetOverlays().Add(shape);
                            }
                        }
                        break;
                    }
                    case 16:
                    {
                        int count = reader.ReadInt32();
                        if (count > 0)
                        {
                            polygonCount = reader.ReadInt32();
                            polygonSize = reader.ReadDouble();
                            polygonDepth = reader.ReadDouble();
                            for (int i = 0; i < count; i++)
                            {
                                var polygon = new PolygonShape(scene);
                                polygon.ReadFrom(reader);
                                // Each polygon carries its own contour index and is bound to that
                                // contour after it has been read.
                                polygon.Handles(contours[polygon.Index()]);
                                polygons.Add(polygon);
                                polygon.Tag(this);
                                canvas.GetOverlays().Add(polygon);
                            }
                        }
                        break;
                    }
                    case 17:
                    {
                        int count = reader.ReadInt32();
                        // Traces have no shared header. Trace i is bound to contour i.
                        for (int i = 0; i < count; i++)
                        {
                            var trace = new PathTrace(scene);
                            trace.Tracks(contours[i]);
                            trace.Read(reader);
                            traces.Add(trace);
                            trace.Tag(this);
                            canvas.GetOverlays().Add(trace);
                        }
                        break;
                    }
                }
            }
            // For drilling, boring, manual and tapping with an attached item, the canvas colour is
            // taken and the layout rebuilt after each record.
            if ((operation == TORVITRO.Cam.DrillOperation.Drilling || operation == TORVITRO.Cam.DrillOperation.Boring
                || operation == TORVITRO.Cam.DrillOperation.Manual || operation == TORVITRO.Cam.DrillOperation.Tapping)
                && geometry != null)
            {
                if (canvas != null)
                    color = canvas.GetColor();
                UpdateLayout();
            }
        }

        /// <summary>
        /// Each value is written under its own key, and ReadFrom maps the keys back to fields. The
        /// contours are written before the overlay records, so a reader going in stream order has
        /// them when the shapes index into them.
        /// </summary>
        protected override void WriteTo(BinaryWriter writer)
        {
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660416), (int)operation);
            BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064668), depth);
            BinaryHelper.WriteDouble(writer, StringDecoder.Decrypt(957506128), peckDepth);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString3(1540053412), dwell);
            BinaryHelper.WriteBool(writer, StringDecoder.DecryptString(1890623724), clockwise);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998802), showMarker);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082066), zLevel);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432744), stepDown);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115618), resolution);
            PolylineComparer.WritePaths(writer, StringDecoder.DecodeString6(224054195), paths);
            MeshExtensions.WriteNamedElements(writer, StringDecoder.DecodeString5(1434660368), contours);
            BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064671), firstLayer);
            BinaryHelper.WriteDouble(writer, StringDecoder.Decrypt(957506131), allowance);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString3(1540053413), secondaryAllowance);
            // The reader loads the shape payload whenever the count is above zero, so the payload
            // is written on the same test.
            BinaryHelper.WriteInt(writer, StringDecoder.DecryptString(1890623725), arcShapes.Count);
            if (arcShapes.Count > 0)
            {
                writer.Write(clearance);
                writer.Write(hasCoolant);
                writer.Write(stepOver);
                writer.Write(toolDiameter);
                foreach (LeadMarker shape in arcShapes)
                    shape.Save(writer);
            }
            // The same pairing applies to the polygons.
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString2(1906432747), polygons.Count);
            if (polygons.Count > 0)
            {
                writer.Write(polygonCount);
                writer.Write(polygonSize);
                writer.Write(polygonDepth);
                foreach (PolygonShape polygon in polygons)
                    polygon.WriteTo(writer);
            }
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString3(1540053414), traces.Count);
            if (traces.Count > 0)
            {
                foreach (PathTrace trace in traces)
                    trace.Write(writer);
            }
            // geometry is dereferenced here, so an operation without an item cannot be written.
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString(540082065), geometry.ZOrder);
        }

        /// <summary>
        /// Drops the cached layers so that the next BuildLayers call rebuilds them.
        /// </summary>
        public override void FlattenFacets()
        {
            cachedLayers = null;
        }

        /// <summary>
        /// Returns the first group. For example, 5 contours with firstLayer 4 and an allowance give
        /// contours 0 to 3. With firstLayer 0 or no allowance, all contours are returned.
        /// </summary>
        public override List<Contour> Tessellate(double start, double level, double feed, double plunge)
        {
            layerStart = 0;
            layerEnd = firstLayer;
            if (layerEnd == 0 || allowance == 0.0)
                layerEnd = contours.Count;
            return BuildLayers(start, level, feed, plunge);
        }

        /// <summary>
        /// Returns the second group, from firstLayer to the end. It returns an empty list when
        /// there is no split.
        /// </summary>
        public override List<Contour> CreateLayersByCount(double start, double level, double feed, double plunge)
        {
            if (firstLayer <= 0)
                return new List<Contour>();
            layerStart = firstLayer;
            layerEnd = contours.Count;
            return BuildLayers(start, level, feed, plunge);
        }

        /// <summary>
        /// Spirals offset each contour in the range to level and add a ramp. The four
        /// circle-contour kinds fall through to the cached-layer logic below, which does not use
        /// the range. Any other kind yields an empty list.
        /// </summary>
        private List<Contour> BuildLayers(double start, double level, double feed, double plunge)
        {
            var result = new List<Contour>();
            switch (operation)
            {
                case TORVITRO.Cam.DrillOperation.Inside:
                case TORVITRO.Cam.DrillOperation.Outside:
                case TORVITRO.Cam.DrillOperation.OffsetInside:
                case TORVITRO.Cam.DrillOperation.OffsetOutside:
                    break;
                case TORVITRO.Cam.DrillOperation.SpiralInside:
                case TORVITRO.Cam.DrillOperation.SpiralOutside:
                    for (int i = layerStart; i < layerEnd; i++)
                    {
                        contours[i].OffsetAll(level);
                        result.Add(AddRamp(contours[i], start, level, feed, plunge));
                    }
                    return result;
                default:
                    return result;
            }

            // With lead markers present, the layers are merged from the markers and contours.
            // Otherwise they are cut from each trace's own contour.
            if (arcShapes.Count != 0)
            {
                if (cachedLayers == null)
                    cachedLayers = MergeArcShapes(arcShapes, contours);
            }
            else
            {
                if (cachedLayers == null)
                {
                    cachedLayers = new List<Contour>();
                    foreach (PathTrace trace in traces)
                        cachedLayers.Add(trace.IsActive().SplitAt(trace.Visible(), trace.Tag()));
                }
                // The polygon branch applies only when polygons are enabled and the level lies
                // below stock top plus polygonDepth. cachedLayers is indexed like contours here.
                if (polygonCount > 0 && level < canvas.GetStockTop() + polygonDepth)
                {
                    double top = canvas.GetStockTop() + polygonDepth;
                    for (int index = 0; index < contours.Count; index++)
                    {
                        Contour layer = cachedLayers[index].Clone();
                        layer.EnsureOrientation(clockwise);
                        // A single full arc is split into two half arcs through the point one
                        // diameter away in minus X. For example, start (15,0) with radius 5 gives
                        // the opposite point (5,0).
                        if (layer.Count == 1 && layer[0].IsLargeArc)
                        {
                            ArcEdge edge = layer[0];
                            Point3D startPoint = edge.StartPoint();
                            var opposite = new Point3D(startPoint.X - edge.Radius * 2.0, startPoint.Y, startPoint.Z);
                            var halves = new Contour();
                            halves.Add(new ArcEdge(edge.StartPoint(), edge.Center(), opposite, clockwise, null));
                            halves.Add(new ArcEdge(opposite, edge.Center(), edge.StartPoint(), clockwise, null));
                            layer = halves;
                        }
                        layer.OffsetAll(level);
                        var shapes = new List<PolygonShape>();
                        foreach (PolygonShape polygon in polygons)
                        {
                            // Only polygons bound to this contour are copied. Each copy is placed
                            // at its anchor's XY at the current level.
                            if (polygon.IsActive() != contours[index])
                                continue;
                            var copy = new PolygonShape(scene);
                            copy.Handles(layer);
                            Point3D anchor = polygon.Anchor();
                            copy.Configure(new Point3D(anchor.X, anchor.Y, level), polygonSize, toolDiameter);
                            shapes.Add(copy);
                        }
                        // The layer is cut where the polygons sit, and the temporary copies are
                        // disposed afterwards. A contour without polygons is passed through whole.
                        if (shapes.Count > 0)
                        {
                            result.AddRange(SplitAtPolygons(shapes, layer, level, top));
                            foreach (PolygonShape shape in shapes)
                                shape.Dispose();
                        }
                        else
                        {
                            result.Add(layer);
                        }
                    }
                    // The first contour ramps from start, and every later one ramps from the top
                    // of the polygon zone.
                    var layers = new List<Contour>();
                    bool first = true;
                    foreach (Contour contour in result)
                    {
                        if (first)
                        {
                            layers.Add(AddRamp(contour, start, level, feed, plunge));
                            first = false;
                        }
                        else
                        {
                            layers.Add(AddRamp(contour, top, level, feed, plunge));
                        }
                    }
                    return layers;
                }
            }

            // The default path offsets each cached layer to level and ramps it from start.
            foreach (Contour layer in cachedLayers)
            {
                layer.OffsetAll(level);
                result.Add(AddRamp(layer, start, level, feed, plunge));
            }
            return result;
        }

        /// <summary>
        /// Returns a one-element list holding the point from GetName.
        /// </summary>
        public new List<Point3D> Reset()
        {
            var points = new List<Point3D>();
            points.Add(GetName());
            return points;
        }

        /// <summary>
        /// The two int parameters are ignored. The method only creates the directory.
        /// </summary>
        internal static DirectoryInfo CreateDirectory(string path, int key1, int key2)
        {
            return Directory.CreateDirectory(path);
        }

        /// <summary>
        /// target is passed by ref, so the union changes the caller's Rect3D.
        /// </summary>
        internal static void UnionRect(ref Rect3D target, Rect3D other, int key1, int key2)
        {
            target.Union(other);
        }

        internal static float ReadSingle(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadSingle();
        }

        /// <summary>
        /// The XOR of the two int arguments selects the function. For example, 10 and 20 give 30,
        /// which picks Acos. Any other XOR result picks Abs.
        /// </summary>
        internal static double AbsOrAcos(double value, int key1, int key2)
        {
            if ((key1 ^ key2) == 30)
                return Math.Acos(value);
            return Math.Abs(value);
        }

        /// <summary>
        /// An XOR of the two int arguments equal to 113 writes Y, and any other value writes X. For
        /// example, 100 and 21 give 113. The vector is passed by ref, so the caller's copy changes.
        /// </summary>
        internal static void GetFlag(ref Vector3D vector, double value, int key1, int key2)
        {
            if ((key1 ^ key2) == 113)
                vector.Y = value;
            else
                vector.X = value;
        }

        internal static void SetLocation(System.Windows.Forms.Form form, System.Drawing.Point location, int key1, int key2)
        {
            form.Location = location;
        }

        /// <summary>
        /// matrix is passed by ref, so the translation applies to the caller's Matrix3D. The int
        /// parameters are ignored.
        /// </summary>
        internal static void TranslateMatrix(ref Matrix3D matrix, Vector3D offset, int key1, int key2)
        {
            matrix.Translate(offset);
        }

        /// <summary>
        /// The int parameters are ignored. The file is opened with the given mode.
        /// </summary>
        internal static FileStream OpenFile(string path, FileMode mode, int key1, int key2)
        {
            return File.Open(path, mode);
        }

        internal static System.Windows.FontStyle NormalFontStyle(int key1, int key2)
        {
            return System.Windows.FontStyles.Normal;
        }

        /// <summary>
        /// Detaches the handler from the element's LostFocus event. The int parameters are ignored.
        /// </summary>
        internal static void RemoveLostFocus(System.Windows.UIElement element, System.Windows.RoutedEventHandler handler, int key1, int key2)
        {
            element.LostFocus -= handler;
        }
    }
}
