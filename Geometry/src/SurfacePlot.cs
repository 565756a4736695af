/*
 * Turns tool-path points reported by an Allocator into colored line meshes in a SceneRenderer's
 * buffers, along with a fixed axis gizmo and a crosshair at the current tool position. The
 * constructor wires the source's ForcesChanged event to UpdateBounds, which collects points and
 * widens the extents, and its PositionsChanged event to OnPositionChanged, which tracks the tool
 * position. When a scene frame ends with NeedsRebuild set, the buffers are recreated and
 * RecalculateBounds rebuilds the path mesh from the collected points. CommitBuffers then pushes
 * the path, line, crosshair and axis slices to the buffer manager. Slice rebuilding and uploading
 * are guarded by bufferMutex.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class SurfacePlot : FilterOptions
    {
        /// <summary>
        /// Set through NeedsRebuild or FilterOptions.SetNeedsRebuild and read and cleared in
        /// OnSceneFrameEnded, so a rebuild happens at most once per frame end however often it is
        /// requested.
        /// </summary>
        private bool needsRebuild;
        private SceneRenderer scene;
        /// <summary>
        /// Source of path points and tool state; most query methods below just forward to it.
        /// </summary>
        private Allocator dataSource;
        /// <summary>
        /// Created by InitializeBuffers and disposed by ReleaseBuffers, so it is null between a
        /// frame start and the next rebuild; code that allocates slices must check it or
        /// reinitialize.
        /// </summary>
        private BufferManager bufferManager;
        /// <summary>
        /// Line segment slices; CommitBuffers uploads all but the last unconditionally and the last
        /// only when lineVertexCount is positive.
        /// </summary>
        private System.Collections.Generic.List<BufferSlice> lineSlices;
        /// <summary>
        /// Path mesh built by BuildPathMesh from pendingPoints; CommitBuffers uploads it only when
        /// its Base exceeds 1.
        /// </summary>
        private BufferSlice pathSlice;
        private BufferSlice crosshairSlice;
        private int lineVertexCount;
        private int lineSliceIndex;
        private BufferSlice axisSlice;
        private ColoredVertex[] vertices;
        protected System.Windows.Media.Color lowColor;
        protected System.Windows.Media.Color highColor;
        protected System.Windows.Media.Color gridColor;
        protected System.Windows.Media.Color midColor;
        protected System.Windows.Media.Color baseColor;
        protected System.Windows.Media.Color activeColor;
        protected System.Windows.Media.Media3D.Rect3D bounds;
        private bool isReady;
        /// <summary>
        /// Last tool position seen by OnPositionChanged; CommitBuffers places the crosshair here.
        /// </summary>
        private System.Windows.Media.Media3D.Point3D toolPosition;
        private double scaleFactor;
        private bool isEnabled;
        private System.DateTime startTime;
        /// <summary>
        /// Guards slice release, allocation and upload across CommitBuffers, RecalculateBounds and
        /// UpdateCrosshair.
        /// </summary>
        private System.Threading.Mutex bufferMutex;
        /// <summary>
        /// Each entry holds { double[] coordinates, bool isRapid, bool isArc, int lineNumber };
        /// BuildPathMesh reads the first three slots by position, so the order must not change.
        /// </summary>
        private System.Collections.Generic.List<object[]> pendingPoints = new System.Collections.Generic.List<object[]>();
        /// <summary>
        /// Running extents of the collected points; RecalculateBounds resets them to
        /// MaxValue/MinValue so the first point sets both min and max.
        /// </summary>
        private double minX;
        private double minY;
        private double minZ;
        private double maxX;
        private double maxY;
        private double maxZ;
        private System.EventHandler invalidatedHandler;
        private System.EventHandler renderedHandler;
        public bool NeedsRebuild()
        {
            return this.needsRebuild;
        }
        public void NeedsRebuild(bool value)
        {
            this.needsRebuild = value;
        }
        public SceneRenderer Scene()
        {
            return scene;
        }
        public System.Windows.Media.Media3D.Rect3D Bounds()
        {
            return bounds;
        }
        public bool HasData()
        {
            return dataSource.HasData();
        }
        public bool HasPoints()
        {
            return dataSource.HasPoints();
        }
        /// <summary>
        /// Measured from the startTime set by ResetStartTime; before that call, startTime holds
        /// default(DateTime).
        /// </summary>
        public System.TimeSpan Elapsed()
        {
            return LabeledItem.GetNow(459, 498) - startTime;
        }
        public void Elapsed(System.TimeSpan value)
        {
        }
        public double DataScale()
        {
            return dataSource.Scale();
        }
        public bool IsLocked()
        {
            return dataSource.IsLocked;
        }
        public bool IsVisible()
        {
            // AlwaysVisible takes precedence, so the source's own IsVisible is consulted only when
            // it returns false.
            if (dataSource.AlwaysVisible())
            {
                return true;
            }
            return dataSource.IsVisible();
        }
        public bool IsAnimating()
        {
            return dataSource.IsAnimating;
        }
        public System.Windows.Media.Media3D.Point3D Origin()
        {
            return dataSource.Origin();
        }
        public bool IsReady()
        {
            return isReady;
        }
        public CamOperation Axis()
        {
            return dataSource.CurrentTool();
        }
        /// <summary>
        /// The getters from here to Priority return fixed values, and their setters discard what
        /// they are given.
        /// </summary>
        public bool IsPaused()
        {
            return false;
        }
        public void IsPaused(bool value)
        {
        }
        public bool IsActive()
        {
            return true;
        }
        public void IsActive(bool value)
        {
        }
        public bool IsInteractive()
        {
            return true;
        }
        public void IsInteractive(bool value)
        {
        }
        public bool ShowGrid()
        {
            return false;
        }
        public void ShowGrid(bool value)
        {
        }
        public int Priority()
        {
            return 0;
        }
        public void Priority(int value)
        {
        }
        public double ScaleFactor()
        {
            return scaleFactor;
        }
        public void ScaleFactor(double value)
        {
            this.scaleFactor = value;
            // OnScaleFactorChanged has an empty body here, so storing the value is the setter's
            // only effect.
            this.OnScaleFactorChanged();
        }
        public bool IsEnabled()
        {
            return isEnabled;
        }
        public void IsEnabled(bool value)
        {
            this.isEnabled = value;
        }
        public Allocator DataSource()
        {
            return dataSource;
        }
        public int PointCount()
        {
            return dataSource.PointCount();
        }
        public string Label()
        {
            return dataSource.Label();
        }
        public bool HasLabel()
        {
            return dataSource.HasLabel();
        }
        public bool IsSorted()
        {
            return dataSource.IsSorted();
        }
        public bool IsClosed()
        {
            return dataSource.IsClosed();
        }
        public bool IsFilled()
        {
            return dataSource.IsFilled();
        }
        public double Threshold()
        {
            return dataSource.Threshold();
        }
        public int Capacity()
        {
            return dataSource.Capacity();
        }
        /// <summary>
        /// Lock-free add: take a snapshot, build the combined delegate, and install it with
        /// CompareExchange only if the field still equals the snapshot; otherwise retry with
        /// whatever another thread installed, so concurrent subscriptions are never overwritten.
        /// </summary>
        public void AddInvalidated(System.EventHandler value)
        {
            System.EventHandler current = invalidatedHandler;
            System.EventHandler expected;
            System.EventHandler combined;
            do
            {
                expected = current;
                combined = (System.EventHandler)SlideGroup.CombineDelegates(expected, value, 255, 242);
                current = System.Threading.Interlocked.CompareExchange(ref invalidatedHandler, combined, expected);
            }
            while (current != (object)expected);
        }
        /// <summary>
        /// Same compare-and-swap retry as AddInvalidated, but it installs the delegate with value
        /// removed.
        /// </summary>
        public void RemoveInvalidated(System.EventHandler value)
        {
            System.EventHandler current = invalidatedHandler;
            System.EventHandler expected;
            System.EventHandler remaining;
            do
            {
                expected = current;
                remaining = (System.EventHandler)XPointComparer.RemoveDelegate(expected, value, 271, 269);
                current = System.Threading.Interlocked.CompareExchange(ref invalidatedHandler, remaining, expected);
            }
            while (current != (object)expected);
        }
        /// <summary>
        /// Compare-and-swap add for renderedHandler; works like AddInvalidated.
        /// </summary>
        public void AddRendered(System.EventHandler value)
        {
            System.EventHandler current = renderedHandler;
            System.EventHandler expected;
            System.EventHandler combined;
            do
            {
                expected = current;
                combined = (System.EventHandler)SlideGroup.CombineDelegates(expected, value, 487, 490);
                current = System.Threading.Interlocked.CompareExchange(ref renderedHandler, combined, expected);
            }
            while (current != (object)expected);
        }
        /// <summary>
        /// Compare-and-swap remove for renderedHandler; works like RemoveInvalidated.
        /// </summary>
        public void RemoveRendered(System.EventHandler value)
        {
            System.EventHandler current = renderedHandler;
            System.EventHandler expected;
            System.EventHandler remaining;
            do
            {
                expected = current;
                remaining = (System.EventHandler)XPointComparer.RemoveDelegate(expected, value, 609, 611);
                current = System.Threading.Interlocked.CompareExchange(ref renderedHandler, remaining, expected);
            }
            while (current != (object)expected);
        }
        public SurfacePlot(SceneRenderer scene, Allocator dataSource)
        {
            this.dataSource = dataSource;
            // Position updates drive the crosshair through OnPositionChanged, and point reports
            // feed UpdateBounds, which fills pendingPoints for the path mesh.
            dataSource.PositionsChanged = (PositionsChangedHandler)SlideGroup.CombineDelegates(dataSource.PositionsChanged, new PositionsChangedHandler(this.OnPositionChanged), 926, 915);
            dataSource.ForcesChanged = (ForcesChangedHandler)SlideGroup.CombineDelegates(dataSource.ForcesChanged, new ForcesChangedHandler(this.UpdateBounds), 283, 278);
            // Must exist before SetScene, because SetScene calls InitializeBuffers, which clears
            // this list.
            this.lineSlices = new System.Collections.Generic.List<BufferSlice>();
            this.SetScene(scene);
            // Frame start drops all buffers, and frame end drops them again and rebuilds them if a
            // rebuild was requested.
            scene.FrameStarted += new System.EventHandler(this.OnSceneFrameStarted);
            scene.Rendered += new System.EventHandler(this.OnSceneRendered);
            scene.FrameEnded += new System.EventHandler(this.OnSceneFrameEnded);
            // The mutex starts unowned, and its name combines a StringDecoder result with a
            // PathShape.GetRandomSeed value.
            this.bufferMutex = new System.Threading.Mutex(false, StringDecoder.DecryptString3(871140007) + PathShape.GetRandomSeed(106, 125).ToString());
            this.isReady = false;
        }
        public void Dispose()
        {
            // Disposes the buffer manager and clears the slice bookkeeping, the same as at a frame
            // start.
            this.ReleaseBuffers();
        }
        public virtual void LoadColors()
        {
            // Each color comes from PropertyBag2 with a fallback default; InitializeBuffers
            // assigns these same four fields again, so a later InitializeBuffers replaces what
            // this sets.
            this.lowColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecryptString4(1188681298), OperationList.GetNamedColor(358, 281));
            this.highColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString2(417595814), PageCache.GetNamedColor(938, 896));
            this.midColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.ResolveCachedString(1265196674), Marker.ResolveColor(98, 225));
            this.gridColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString3(1596659459), System.Windows.Media.Colors.Navy);
            // The base color starts equal to the rapid-move color.
            this.baseColor = this.lowColor;
        }
        public virtual void OnUpdate()
        {
        }
        private void OnSceneFrameStarted(object sender, System.EventArgs e)
        {
            this.ReleaseBuffers();
        }
        private void OnSceneRendered(object sender, System.EventArgs e)
        {
        }
        private void OnSceneFrameEnded(object sender, System.EventArgs e)
        {
            // Buffers are always dropped here; they are recreated only when a rebuild was
            // requested, and RecalculateBounds must follow InitializeBuffers so the new path mesh
            // goes into the new manager.
            this.ReleaseBuffers();
            if (this.needsRebuild)
            {
                this.InitializeBuffers();
                this.RecalculateBounds();
            }
            // Cleared even when no rebuild ran, so a request only lasts until the next frame end.
            this.needsRebuild = false;
        }
        public void SetScene(SceneRenderer scene)
        {
            this.scene = scene;
            this.InitializeBuffers();
        }
        public void InitializeBuffers()
        {
            // Without a scene there is nothing to allocate from; bufferManager stays as it was.
            if (this.scene == null)
            {
                return;
            }
            this.bufferManager = this.scene.CreateStateBlock();
            this.lineSlices.Clear();
            this.lineVertexCount = 0;
            // Must come after the state block is created, because CreateAxisMesh allocates from
            // bufferManager.
            this.CreateAxisMesh();
            this.vertices = new ColoredVertex[2000];
            this.lowColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString4(978986681), OperationList.GetNamedColor(480, 415));
            this.highColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecryptString4(1188681301), PageCache.GetNamedColor(556, 518));
            this.midColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString2(417595833), Marker.ResolveColor(664, 539));
            this.gridColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.ResolveCachedString(1265196675), System.Windows.Media.Colors.Navy);
            this.baseColor = this.lowColor;
        }
        private void ReleaseBuffers()
        {
            // Disposes the whole manager rather than releasing slices one by one, and resets
            // counters so the next InitializeBuffers starts empty.
            if (bufferManager != null)
            {
                bufferManager.Dispose();
                bufferManager = null;
            }
            this.lineSlices.Clear();
            this.lineVertexCount = 0;
            this.lineSliceIndex = 0;
        }
        /// <summary>
        /// Unlike ReleaseBuffers, this keeps the manager and returns each line slice, the crosshair
        /// and the path slice to it; it does nothing when there is no manager.
        /// </summary>
        private void ReleaseSlices()
        {
            if (bufferManager == null)
            {
                return;
            }
            System.Collections.Generic.List<BufferSlice>.Enumerator enumerator = lineSlices.GetEnumerator();
            try
            {
                BufferSlice slice = default(BufferSlice);
                while (enumerator.MoveNext())
                {
                    slice = enumerator.Current;
                    bufferManager.ReleaseMesh(slice);
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            lineSlices.Clear();
            bufferManager.ReleaseMesh(this.crosshairSlice);
            bufferManager.ReleaseMesh(pathSlice);
            // A default slice has Base 0, so CommitBuffers skips the path upload until
            // BuildPathMesh allocates a new one.
            pathSlice = default(BufferSlice);
            lineVertexCount = 0;
            lineSliceIndex = 0;
        }
        public void CommitBuffers()
        {
            // Retries the mutex wait in 100 ms steps, calling DispatcherPump.DoEvents between
            // tries, until the helper reports success.
            while (!ElementSearch.WaitForHandle(bufferMutex, 100, 1010, 937))
            {
                DispatcherPump.DoEvents();
            }
            try
            {
                if (bufferManager != null)
                {
                    // Depth testing is switched off for the uploads and the saved value is
                    // restored afterwards.
                    bool zEnable = scene.ZEnable;
                    scene.ZEnable = false;
                    if (pathSlice.Base > 1)
                    {
                        try
                        {
                            // If this upload throws, the path mesh is rebuilt from pendingPoints
                            // rather than the exception being propagated.
                            bufferManager.SetIndexData(pathSlice, scene.MipFilter);
                        }
                        catch
                        {
                            BuildPathMesh();
                        }
                    }
                    if (lineSlices.Count > 0)
                        for (int index = 0; index < lineSlices.Count - 1; index++)
                        {
                            bufferManager.SetIndexData(lineSlices[index], scene.MinFilter);
                        }
                    if (lineVertexCount > 0)
                    {
                        bufferManager.SetIndexData(lineSlices[lineSlices.Count - 1], scene.MinFilter);
                    }
                    // Rebuilds the crosshair at the latest tool position; Mutex is reentrant for
                    // its owning thread, so the wait inside succeeds at once and its release
                    // leaves this method's hold in place.
                    UpdateCrosshair(toolPosition);
                    if (this.crosshairSlice.Start > 0)
                    {
                        bufferManager.SetIndexData(this.crosshairSlice, scene.MagFilter);
                    }
                    // The axis gizmo is uploaded whenever a buffer manager exists.
                    bufferManager.SetIndexData(this.axisSlice, scene.MagFilter);
                    scene.ZEnable = zEnable;
                }
            }
            finally
            {
                bufferMutex.ReleaseMutex();
            }
        }
        public void RecalculateBounds()
        {
            // Starting a fresh list and resetting the extents means the bounds and path reflect
            // only points reported from this call on.
            pendingPoints = new System.Collections.Generic.List<object[]>();
            minY = (minX = (minZ = double.MaxValue));
            maxX = (maxY = (maxZ = double.MinValue));
            try
            {
                BufferBase.WaitForSignal(bufferMutex, 748, 686);
                ReleaseSlices();
                if (bufferManager == null)
                {
                    // Buffers may have been released at a frame start, so they are recreated
                    // before BuildPathMesh allocates from them.
                    InitializeBuffers();
                }
                // The point count is read before Refresh and passed to Restore afterwards.
                int pointCount = dataSource.PointCount();
                // ForcesChanged is wired to UpdateBounds, so any points the source reports during
                // Refresh fill pendingPoints and the extents before the bounds are built.
                dataSource.Refresh();
                // Origin is the minimum corner and each size is derived from max minus min; for
                // example, X values from -5 to 15 give a start of -5 and pass 20 for the width.
                bounds = new System.Windows.Media.Media3D.Rect3D(minX, minY, minZ, ArcSegment.ApplyTrig(maxX - minX, 966, 914), ArcSegment.ApplyTrig(maxY - minY, 250, 174), ArcSegment.ApplyTrig(maxZ - minZ, 644, 720));
                BuildPathMesh();
                dataSource.Restore(pointCount);
            }
            finally
            {
                bufferMutex.ReleaseMutex();
            }
        }
        private void BuildPathMesh()
        {
            // With no pending points the previous pathSlice is left as it is.
            if (pendingPoints.Count > 0)
            {
                ColoredVertex[] pathVertices = new ColoredVertex[pendingPoints.Count];
                for (int index = 0; index < pathVertices.Length; index++)
                {
                    object[] entry = pendingPoints[index];
                    double[] coordinates = entry[0] as double[];
                    bool isRapid = (bool)entry[1];
                    bool isArc = (bool)entry[2];
                    System.Windows.Media.Color color;
                    // Uses the same color rule as UpdateBounds but with the current color fields,
                    // so colors changed since collection take effect here.
                    if (isRapid)
                    {
                        color = lowColor;
                    }
                    else if (isArc)
                    {
                        color = midColor;
                    }
                    else
                    {
                        color = highColor;
                    }
                    pathVertices[index] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(coordinates[0], coordinates[1], coordinates[2]), color);
                }
                // Without a manager the vertices are built but not uploaded, and pathSlice keeps
                // its old value.
                if (bufferManager != null)
                {
                    pathSlice = bufferManager.AllocateMesh(pathVertices.Length, bufferManager.Device2().SourceBlend, true);
                    bufferManager.UploadData<ColoredVertex>(pathSlice, pathVertices);
                }
            }
        }
        /// <summary>
        /// Called once per reported point: it widens the extents on each axis and appends the point
        /// to pendingPoints with its move flags.
        /// </summary>
        public void UpdateBounds(object sender, double[] point, bool isRapid, bool isArc, int lineNumber)
        {
            if (point[0] < minX)
            {
                minX = point[0];
            }
            if (point[0] > maxX)
            {
                maxX = point[0];
            }
            if (point[1] < minY)
            {
                minY = point[1];
            }
            if (point[1] > maxY)
            {
                maxY = point[1];
            }
            if (point[2] < minZ)
            {
                minZ = point[2];
            }
            if (point[2] > maxZ)
            {
                maxZ = point[2];
            }
            System.Windows.Media.Color color;
            // Rapid moves take lowColor, arcs take midColor, and all other moves take highColor;
            // isRapid wins if both flags are set.
            if (isRapid)
            {
                color = lowColor;
            }
            else if (isArc)
            {
                color = midColor;
            }
            else
            {
                color = highColor;
            }
            // On a color change the previous point is repeated with the new flags so the next
            // segment starts in the new color; for example, rapid A then feed B gives [A rapid, A
            // feed, B feed].
            if (ChartModel.ColorsDiffer(color, activeColor, 998, 910))
            {
                if (pendingPoints.Count > 0)
                {
                    object[] previous = pendingPoints[pendingPoints.Count - 1];
                    this.pendingPoints.Add(new object[] { PackageHeader.CloneArray((double[])previous[0], 845, 781), isRapid, isArc, lineNumber });
                }
            }
            // The caller's array is stored as given, so BuildPathMesh reads whatever it holds at
            // build time.
            this.pendingPoints.Add(new object[] { point, isRapid, isArc, lineNumber });
            // Remembered so the next call can detect a color change.
            this.activeColor = color;
        }
        private void CreateAxisMesh()
        {
            // Six vertices form three line pairs from the origin to 10 units along X, Y and Z.
            this.axisSlice = bufferManager.AllocateMesh(6, scene.SourceBlend, false);
            this.bufferManager.UploadData<ColoredVertex>(this.axisSlice, new ColoredVertex[]{
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, 0, 0), OperationList.GetNamedColor(643, 764)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(10, 0, 0), OperationList.GetNamedColor(100, 27)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, 0, 0), PageCache.GetNamedColor(42, 0)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, 10, 0), PageCache.GetNamedColor(400, 442)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, 0, 0), StrokeRenderer.SelectNamedColor(129, 186)),
                new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, 0, 10), System.Windows.Media.Colors.Blue)
            });
        }
        private void UpdateCrosshair(System.Windows.Media.Media3D.Point3D position)
        {
            ColoredVertex[] crosshair = new ColoredVertex[4];
            // Default half-length is 10 scaled by CurveGeometry.UnitScale; a MillTool uses half
            // its safe height instead, so a safe height of 20 gives arms from X-10 to X+10.
            double halfSize = 10d * CurveGeometry.UnitScale;
            if (dataSource.CurrentTool() is MillTool)
            {
                halfSize = ((MillTool)dataSource.CurrentTool()).GetSafeHeight() / 2;
            }
            // Two segments through the position at its Z: the first pair spans X and the second
            // spans Y.
            crosshair[0] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(position.X - halfSize, position.Y, position.Z), Marker.ResolveColor(274, 366));
            crosshair[1] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(position.X + halfSize, position.Y, position.Z), Marker.ResolveColor(273, 365));
            crosshair[2] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(position.X, position.Y - halfSize, position.Z), Marker.ResolveColor(302, 338));
            crosshair[3] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(position.X, position.Y + halfSize, position.Z), System.Windows.Media.Colors.White);
            // If the mutex is not obtained within 100 ms the old crosshair slice stays in place.
            if (bufferMutex.WaitOne(100))
            {
                try
                {
                    bufferManager.ReleaseMesh(this.crosshairSlice);
                    this.crosshairSlice = bufferManager.AllocateMesh(crosshair.Length, scene.SourceBlend, false);
                    bufferManager.UploadData<ColoredVertex>(this.crosshairSlice, crosshair);
                }
                finally
                {
                    bufferMutex.ReleaseMutex();
                }
            }
        }
        private void OnScaleFactorChanged()
        {
        }
        public void ResetStartTime()
        {
            startTime = LabeledItem.GetNow(163, 154);
        }
        /// <summary>
        /// Updates toolPosition only when ItemEditorWindow.PointsDiffer reports a change; the
        /// crosshair moves on the next CommitBuffers.
        /// </summary>
        private void OnPositionChanged(object sender, double[] coordinates)
        {
            var position = new System.Windows.Media.Media3D.Point3D(coordinates[0], coordinates[1], coordinates[2]);
            if (ItemEditorWindow.PointsDiffer(position, toolPosition, 755, 647))
            {
                toolPosition = position;
            }
        }

        /// <summary>
        /// Returns the TextBox's SelectionStart.
        /// </summary>
        internal static int GetSelectionStart(System.Windows.Controls.TextBox textBox, int key1, int key2)
        {
            return textBox.SelectionStart;
        }

        /// <summary>
        /// FilterOptions entry point; binds the renderer and allocates fresh buffers through
        /// SetScene.
        /// </summary>
        void FilterOptions.Initialize(SceneRenderer renderer) { this.SetScene(renderer); }

        /// <summary>
        /// Only sets the flag; the rebuild itself happens at the next scene frame end.
        /// </summary>
        void FilterOptions.SetNeedsRebuild(bool value) { this.NeedsRebuild(value); }
    }
}
