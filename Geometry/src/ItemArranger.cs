/*
 * Holds drawing items grouped in layers, loads files into them, draws them together with world
 * axis lines, and keeps a bounding box current as items change. Initialize disposes the previous
 * resources, creates a new render target and device texture, binds every item to them, and then
 * builds the axis vertices. Load calls Initialize, picks an import route from the file extension,
 * rebuilds the bounds from the layers, refreshes the view and logs the time taken. The item event
 * handlers depend on each other: attaching subscribes to an item's Changed and Invalidated events,
 * and detaching unsubscribes.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Assimp.ManagedAssimp;
using PririTra.Script;

namespace Geometry
{
    public partial class ItemArranger : ModelBase
    {
        /// <summary>
        /// Host passed to Initialize; Draw and BuildAxisGeometry read lighting, draw mode and
        /// vertex format from it, so both need Initialize to have run first.
        /// </summary>
        D3DFontHost context;
        /// <summary>
        /// Assigned together with the inherited vertexManager in Initialize; ReleaseLayers disposes
        /// it and sets it to null.
        /// </summary>
        VertexBufferManager frontMaterial;
        BufferManager backMaterial;
        /// <summary>
        /// Render target that holds only the axis lines; it is null before BuildAxisGeometry runs
        /// and after DisposeGeometry, and Draw skips the axes while it is null.
        /// </summary>
        VertexBufferManager geometry;
        /// <summary>
        /// Mesh inside geometry; DisposeGeometry removes it before disposing geometry.
        /// </summary>
        ResourceHandle bufferHandle;
        /// <summary>
        /// Box around the attached items, returned by Bounds and rebuilt in Load and OnItemUpdated.
        /// </summary>
        Rect3D bounds;

        public override Rect3D Bounds()
        {
            return bounds;
        }

        public override BufferManager Layer()
        {
            return backMaterial;
        }

        public ItemArranger() { }

        /// <summary>
        /// Releasing first disposes the old targets before their fields are overwritten. The axes
        /// are built last because BuildAxisGeometry reads the host just stored in context.
        /// </summary>
        public void Initialize(D3DFontHost host)
        {
            this.ReleaseLayers();
            context = host;
            frontMaterial = vertexManager = host.CreateRenderTarget();
            backMaterial = host.CreateDeviceTexture();
            foreach (ShapeGroup2 group in layers)
            {
                foreach (DrawingItem item in group)
                {
                    item.Bind(frontMaterial, backMaterial);
                }
            }
            this.BuildAxisGeometry();
        }

        /// <summary>
        /// The null checks let this run before any Initialize and keep the two materials from being
        /// disposed twice.
        /// </summary>
        public void ReleaseLayers()
        {
            foreach (ShapeGroup2 group in layers)
            {
                foreach (DrawingItem item in group)
                {
                    item.Dispose();
                }
            }
            if (frontMaterial != null)
            {
                frontMaterial.Dispose();
                frontMaterial = null;
            }

            if (backMaterial != null)
            {
                backMaterial.DisposeAll();
                backMaterial = null;
            }
            this.DisposeGeometry();
        }

        /// <summary>
        /// Layers are drawn first, then the axes on top.
        /// </summary>
        public void Draw()
        {
            bool lighting;
            layers.DrawAll();
            if (geometry != null)
            {
                // Saves the current lighting state so that turning it off for the axes does not
                // change how later drawing is lit.
                lighting = context.GetLighting();
                context.SetLighting(false);
                geometry.SetIndexRange(bufferHandle, context.GetDrawMode());
                context.SetLighting(lighting);
            }
        }

        /// <summary>
        /// Each axis is two line segments: the negative half from -100000 to the origin in a
        /// blended color, and the positive half from the origin to +100000. The blended color takes
        /// red, green and blue from three separately resolved colors.
        /// </summary>
        void BuildAxisGeometry()
        {
            geometry = context.CreateRenderTarget();
            Color channel = BufferBase.ResolveNamedColor(834, 800);
            byte red = ColorChannelReader.GetRed(ref channel, 642, 670);
            channel = BufferBase.ResolveNamedColor(148, 246);
            byte green = ConcaveSurface.GetGreen(ref channel, 987, 938);
            channel = BufferBase.ResolveNamedColor(721, 691);
            Color xAxisColor = WindowLayoutSettings.MakeColor(128, red, green, Polygon3D.GetBlue(ref channel, 528, 537), 382, 365);
            channel = BufferBase.ResolveNamedColor(76, 38);
            red = ColorChannelReader.GetRed(ref channel, 511, 483);
            channel = BufferBase.ResolveNamedColor(969, 931);
            green = ConcaveSurface.GetGreen(ref channel, 148, 229);
            channel = BufferBase.ResolveNamedColor(627, 537);
            Color yAxisColor = WindowLayoutSettings.MakeColor(128, red, green, Polygon3D.GetBlue(ref channel, 534, 543), 117, 102);
            channel = GradientSeries.GetPaletteColor(112, 28);
            red = ColorChannelReader.GetRed(ref channel, 242, 238);
            channel = GradientSeries.GetPaletteColor(418, 462);
            green = ConcaveSurface.GetGreen(ref channel, 794, 875);
            channel = GradientSeries.GetPaletteColor(235, 135);
            Color zAxisColor = WindowLayoutSettings.MakeColor(128, red, green, Polygon3D.GetBlue(ref channel, 869, 876), 610, 625);
            // 12 vertices = 3 axes × 2 segments × 2 endpoints. The origin appears twice per axis,
            // for example indices 1 and 2 for X, so the two halves of an axis can carry different
            // colors.
            ColoredVertex[] vertices = new ColoredVertex[12];
            vertices[0] = new ColoredVertex(new Point3D(-100000, 0, 0), xAxisColor);
            vertices[1] = new ColoredVertex(new Point3D(0, 0, 0), xAxisColor);
            vertices[2] = new ColoredVertex(new Point3D(0, 0, 0), BufferBase.ResolveNamedColor(415, 509));
            vertices[3] = new ColoredVertex(new Point3D(100000, 0, 0), BufferBase.ResolveNamedColor(293, 327));
            vertices[4] = new ColoredVertex(new Point3D(0, -100000, 0), yAxisColor);
            vertices[5] = new ColoredVertex(new Point3D(0, 0, 0), yAxisColor);
            vertices[6] = new ColoredVertex(new Point3D(0, 0, 0), BufferBase.ResolveNamedColor(89, 51));
            vertices[7] = new ColoredVertex(new Point3D(0, 100000, 0), Colors.Green);
            vertices[8] = new ColoredVertex(new Point3D(0, 0, -100000), zAxisColor);
            vertices[9] = new ColoredVertex(new Point3D(0, 0, 0), zAxisColor);
            vertices[10] = new ColoredVertex(new Point3D(0, 0, 0), Colors.Blue);
            vertices[11] = new ColoredVertex(new Point3D(0, 0, 100000), Colors.Blue);
            ColoredVertex[] axisVertices = vertices;
            // The mesh is sized from the array length (12) in the host's vertex format before it
            // is filled.
            bufferHandle = geometry.CreatePointMesh(axisVertices.Length, context.GetVertexFormat(), false);
            geometry.SetVertexData(bufferHandle, axisVertices);
        }

        /// <summary>
        /// The mesh is removed before its target is disposed. Setting geometry to null makes Draw
        /// stop drawing the axes.
        /// </summary>
        void DisposeGeometry()
        {
            if (geometry != null)
            {
                geometry.RemoveMesh(bufferHandle);
                geometry.Dispose();
                geometry = null;
            }
        }

        /// <summary>
        /// While itemCount is 1, the element's box replaces whatever bounds held, such as the empty
        /// box set in Load. Later items only enlarge it: a first box spanning x 0..1 plus a second
        /// spanning 2..3 gives 0..3.
        /// </summary>
        protected override void OnItemAttached(object sender, ArcEventArgs e)
        {
            base.OnItemAttached(sender, e);
            if (itemCount > 1)
            {
                DrillToolpath2.UnionBounds(ref bounds, e.GetElement().GetBounds3D2(), 271, 274);
            }
            else
            {
                bounds = e.GetElement().GetBounds3D2();
            }
            items.Add(e.GetElement());
            // These subscriptions match the removals in OnItemDetached; without them, a detached
            // item would keep calling these handlers.
            e.GetElement().Changed += this.OnItemUpdated;
            e.GetElement().Invalidated += this.OnItemDisposed;
            OnChanged(EventArgs.Empty);
        }

        protected override void OnItemDisposed(object sender, EventArgs e)
        {
            base.OnItemDisposed(sender, e);
            // An item with no layer of its own is reported to the default layer.
            DrawingItem item = (DrawingItem)sender;
            if (item.Layer != null)
            {
                item.Layer.NotifyItemMoving(item);
            }
            else
            {
                this.DefaultLayer().NotifyItemMoving(item);
            }
        }

        protected override void OnItemDetached(object sender, ArcEventArgs e)
        {
            base.OnItemDetached(sender, e);
            e.GetElement().Changed -= this.OnItemUpdated;
            e.GetElement().Invalidated -= this.OnItemDisposed;
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Runs only while isTracking is set. A union can only grow, so when an item needs a redraw
        /// the bounds are rebuilt from all layers so that they can also shrink.
        /// </summary>
        protected override void OnItemUpdated(object sender, EventArgs e)
        {
            base.OnItemUpdated(sender, e);
            if (isTracking)
            {
                DrawingItem item = (DrawingItem)sender;
                if (item.NeedsRedraw)
                {
                    bounds = layers.GetBounds();
                }
                OnChanged(EventArgs.Empty);
                // As in OnItemDisposed, an item that has no layer is reported to the default layer.
                if (item.Layer != null)
                {
                    item.Layer.NotifyItemAdding(item);
                }
                else
                {
                    this.DefaultLayer().NotifyItemAdding(item);
                }
            }
        }

        public override void Load(string path)
        {
            // Start time for the duration logged at the end.
            DateTime start = CrossMarker.GetCurrentTime(760, 700);
            Initialize(PathHelper2.ResolveHost(path));
            Diagnostics2.Reset();
            // Tints the default layer with a stored color, or with a default color when none is
            // stored.
            DefaultLayer().SetTint(SettingsStore2.FieldAccessor.GetColor(StringDecoder.ResolveString(1017064675), ImageBinder.GetDefaultColor(728, 766)));
            // This check stands alone, while the three below form one chain where each match leads
            // to ImportFile, so at most one import from the chain runs after a possible
            // BuildComponents.
            if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 296, 374), StringDecoder.DecryptString(1890623742), 348, 302))
            {
                this.BuildComponents(path);
            }
            if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 670, 704), StringDecoder.DecryptString(1890623743), 984, 938))
            {
                this.ImportFile(path);
            }
            else if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 326, 280), StringDecoder.DecodeString3(1540053404), 550, 596))
            {
                this.ImportFile(path);
            }
            else if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 276, 330), StringDecoder.Decrypt(957506148), 290, 336))
            {
                this.ImportFile(path);
            }
            // Reset to empty, then seeded from the first layer and unioned with the rest; with
            // three layers, indices 1 and 2 are merged into layers[0]'s box. With no layers the
            // box stays empty.
            bounds = MeshBuilder2.EmptyBounds(49, 80);
            layers.UpdateBounds();
            if (layers.Count > 0)
            {
                bounds = layers[0].GetBounds3D();
                for (int index = 1; index < layers.Count; index++)
                {
                    DrillToolpath2.UnionBounds(ref bounds, layers[index].GetBounds3D(), 1000, 1013);
                }
            }
            // Bounds are final before the view refresh, the change notification and Finish.
            this.ComputeBounds();
            this.GetView().Refresh();
            OnChanged(EventArgs.Empty);
            Finish();
            TimeSpan elapsed = CrossMarker.GetCurrentTime(608, 548) - start;
            // Logs the minutes, seconds and milliseconds parts of the elapsed time separately, not
            // as one total, after the uppercased extension.
            object[] objArray = new object[] { PathHelper2.GetExtension(path).ToUpper(), StringDecoder.DecodeString3(1540053405), elapsed.Minutes, StringDecoder.Decrypt(957506151), elapsed.Seconds, StringDecoder.ResolveString(1017064674), elapsed.Milliseconds };
            Logger2.Info(string.Concat(objArray));
        }

        /// <summary>
        /// Reads binary tracks into a face group inside a new scene layer that shares both
        /// materials and belongs to the default layer. If no layers exist yet, a named one is
        /// added.
        /// </summary>
        private void BuildComponents(string path)
        {
            TrackReader reader = new TrackReader();
            SceneLayer sceneLayer = new SceneLayer(StringDecoder.DecodeString5(1434660460), this.frontMaterial, this.backMaterial, true);
            FaceGroup faceGroup = new FaceGroup();
            sceneLayer.GetChildren().Add(faceGroup);
            faceGroup.AddRange(reader.ReadBinaryTracks(path));
            sceneLayer.Layer = base.DefaultLayer();
            sceneLayer.Finish();
            if (base.layers.Count == 0)
            {
                this.AddLayer(this.CreateLayer(SyntaxColorizer.ConcatStrings(Localizer.Creator.GetString(StringDecoder.Decrypt(957506064)), StringDecoder.Decrypt(957506150), 806, 830)));
            }
        }

        private void ImportFile(string path)
        {
            this.ConfigStrings(path);
        }

        private void ConfigStrings(string path)
        {
            try
            {
                if (base.layers.Count == 0)
                {
                    this.AddLayer(this.CreateLayer(SyntaxColorizer.ConcatStrings(Localizer.Creator.GetString(StringDecoder.DecryptString2(687115639)), StringDecoder.DecryptString2(687115638), 758, 750)));
                }
                // The import triangulates and sorts by primitive type, and the node walk starts
                // from the root node.
                Scene scene = CamOperation.ImportScene(path, aiPostProcessSteps.Triangulate | aiPostProcessSteps.SortByPType, 942, 1023);
                // A new aiMatrix4x4 is all zeros, so setting the four diagonal entries makes the
                // identity; the root node's transforms are then applied unchanged.
                aiMatrix4x4 identity = new aiMatrix4x4()
                {
                    d4 = 1f,
                    c3 = 1f,
                    b2 = 1f,
                    a1 = 1f
                };
                this.ProcessNode(scene, ListExtensions.GetRootNode(scene, 938, 914), identity);
                // After the node walk the model is normalized, rotated 90 degrees about X,
                // arranged from the origin, and then given fresh bounds.
                this.Normalize();
                base.RotateAboutX(90);
                ArrangeFromOrigin();
                this.ComputeBounds();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Load still rebuilds the bounds and
                // refreshes the view after a failed import.
                Logger2.Error(new object[] { ex });
            }
        }
    }
}
