/*
 * PanelBuilder keeps a document's parts tied to a SceneRenderer and tracks their combined bounding
 * box. LoadScene releases any earlier GPU resources through Detach, creates a state block and a
 * vertex buffer, passes both to every PathNode in every layer, and then builds the axis mesh that
 * Draw renders. The child event handlers keep the cached bounds current and subscribe to or
 * unsubscribe from each shape's change and redraw events. OnLabelChanged loads a path through a
 * point reader or an Assimp import, chosen by comparing the path's tail with fixed strings. It
 * then rebuilds bounds from all parts, clears selection and history, and logs the elapsed time.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public partial class PanelBuilder : CadObject
    {
        /// <summary>
        /// Renderer set by LoadScene; BuildAxes and Draw read it, so they depend on LoadScene
        /// having run.
        /// </summary>
        private SceneRenderer sceneContext;
        /// <summary>
        /// State block from LoadScene, shared by every PathNode and assigned to Style; Detach
        /// disposes it and sets it to null.
        /// </summary>
        private BufferManager materialSource;
        /// <summary>
        /// Vertex buffer from LoadScene, returned by GetRenderer; it is null before LoadScene and
        /// after Detach.
        /// </summary>
        private BufferFactory currentModel;
        /// <summary>
        /// When null there are no axes: Draw then does nothing and ReleaseAxes skips its work.
        /// </summary>
        private BufferManager axisBuffer;
        private BufferSlice axisHandle;
        /// <summary>
        /// Cached union of child boxes returned by GetBounds; the child handlers and OnLabelChanged
        /// keep it current.
        /// </summary>
        private Rect3D bounds;

        public PanelBuilder()
        {
        }

        public override Rect3D GetBounds()
        {
            return this.bounds;
        }

        public override BufferFactory GetRenderer()
        {
            return this.currentModel;
        }

        public void LoadScene(SceneRenderer renderer)
        {
            Layer3 layer;
            // Detaching first lets LoadScene be called again: old node resources and buffers are
            // freed before new ones replace them.
            this.Detach();
            this.sceneContext = renderer;
            this.materialSource = renderer.CreateStateBlock();
            this.currentModel = renderer.CreateVertexBuffer();
            this.Style = this.materialSource;
            using (List<Layer3>.Enumerator enumerator = this.Parts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    layer = enumerator.Current;
                    using (LinkedList<PathNode>.Enumerator enumerator2 = layer.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            // Each node receives the same state block and vertex buffer.
                            enumerator2.Current.Apply(this.materialSource, this.currentModel);
                        }
                    }
                }
            }
            // Axes are built last because BuildAxes reads the sceneContext set above.
            this.BuildAxes();
        }

        public void Detach()
        {
            Layer3 layer;
            using (List<Layer3>.Enumerator enumerator = this.Parts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    layer = enumerator.Current;
                    using (LinkedList<PathNode>.Enumerator enumerator2 = layer.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            // Nodes are disposed but stay in Parts, so a later LoadScene can apply
                            // them again.
                            enumerator2.Current.Dispose();
                        }
                    }
                }
            }
            // These null checks let Detach run when nothing is allocated yet, as on the first
            // LoadScene.
            if (this.materialSource != null)
            {
                this.materialSource.Dispose();
                this.materialSource = null;
            }
            if (this.currentModel != null)
            {
                this.currentModel.DisposeAll();
                this.currentModel = null;
            }
            this.ReleaseAxes();
        }

        public void Draw()
        {
            if (this.axisBuffer != null)
            {
                // ZEnable is saved, turned off so depth testing cannot hide the axes, and restored
                // afterwards so the renderer's state is unchanged.
                bool depthTestWasEnabled = this.sceneContext.ZEnable;
                this.sceneContext.ZEnable = false;
                this.axisBuffer.SetIndexData(this.axisHandle, this.sceneContext.MagFilter);
                this.sceneContext.ZEnable = depthTestWasEnabled;
            }
        }

        private void BuildAxes()
        {
            this.axisBuffer = this.sceneContext.CreateStateBlock();
            Color redSource = OperationList.GetRedColor(782, 881);
            Color greenSource = OperationList.GetRedColor(55, 72);
            Color blueSource = OperationList.GetRedColor(524, 627);
            Color color = PageSummaryComparer.MakeColor(0x80, ColorBrushList.GetColorChannel(ref redSource, 403, 467), SurfaceModel.GetGreen(ref greenSource, 720, 721), ColorBrushList.GetColorChannel(ref blueSource, 387, 450), 2, 45);
            Color redSource2 = PageCache.ColorByKey(813, 775);
            Color greenSource2 = PageCache.ColorByKey(628, 606);
            Color blueSource2 = PageCache.ColorByKey(673, 651);
            Color color2 = PageSummaryComparer.MakeColor(0x80, ColorBrushList.GetColorChannel(ref redSource2, 404, 468), SurfaceModel.GetGreen(ref greenSource2, 943, 942), ColorBrushList.GetColorChannel(ref blueSource2, 713, 648), 824, 791);
            Color redSource3 = StrokeRenderer.SelectNamedColor(673, 666);
            Color greenSource3 = StrokeRenderer.SelectNamedColor(766, 709);
            Color blueSource3 = StrokeRenderer.SelectNamedColor(406, 429);
            Color color3 = PageSummaryComparer.MakeColor(0x80, ColorBrushList.GetColorChannel(ref redSource3, 757, 693), SurfaceModel.GetGreen(ref greenSource3, 719, 718), ColorBrushList.GetColorChannel(ref blueSource3, 726, 663), 439, 408);
            // Twelve vertices in consecutive pairs give three axes, each split at the origin. The
            // negative half has both ends in the color built above; the positive half has its own
            // colors, and the y and z halves end in Green and Blue.
            ColoredVertex[] vertices = new ColoredVertex[] { new ColoredVertex(new Point3D(-100000.0, 0.0, 0.0), color), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), color), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), OperationList.GetRedColor(246, 137)), new ColoredVertex(new Point3D(100000.0, 0.0, 0.0), OperationList.GetRedColor(109, 18)), new ColoredVertex(new Point3D(0.0, -100000.0, 0.0), color2), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), color2), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), PageCache.ColorByKey(732, 758)), new ColoredVertex(new Point3D(0.0, 100000.0, 0.0), System.Windows.Media.Colors.Green), new ColoredVertex(new Point3D(0.0, 0.0, -100000.0), color3), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), color3), new ColoredVertex(new Point3D(0.0, 0.0, 0.0), System.Windows.Media.Colors.Blue), new ColoredVertex(new Point3D(0.0, 0.0, 100000.0), System.Windows.Media.Colors.Blue) };
            // Space for vertices.Length (12) vertices is allocated before the upload that fills
            // it.
            this.axisHandle = this.axisBuffer.AllocateMesh(vertices.Length, this.sceneContext.SourceBlend, false);
            this.axisBuffer.UploadData(this.axisHandle, vertices);
        }

        private void ReleaseAxes()
        {
            if (this.axisBuffer != null)
            {
                // The mesh is released before its buffer is disposed, and the field is set to null
                // so a second call does nothing.
                this.axisBuffer.ReleaseMesh(this.axisHandle);
                this.axisBuffer.Dispose();
                this.axisBuffer = null;
            }
        }

        protected override void HandleChildStarted(object sender, ShapeEventArgs e)
        {
            base.HandleChildStarted(sender, e);
            // When PendingCount exceeds one, the shape's box is merged into bounds; otherwise
            // bounds is reset to that box, so older extents are dropped.
            if (this.PendingCount > 1)
            {
                ScriptPanel.UnionBounds(ref this.bounds, e.GetShape().GetBounds3D(), 0x2a6, 0x2a7);
            }
            else
            {
                this.bounds = e.GetShape().GetBounds3D();
            }
            this.PendingItems.Add(e.GetShape());
            // These subscriptions match the unsubscriptions in HandleChildStopped. C# delegates
            // with the same target and method compare equal, so the new instances there remove
            // these.
            e.GetShape().SubscribeChanged(new EventHandler(this.HandleChildChanged));
            e.GetShape().SubscribeRedrawn(new EventHandler(this.HandleChildFinished));
            this.OnChanged(EventArgs.Empty);
        }

        protected override void HandleChildFinished(object sender, EventArgs e)
        {
            base.HandleChildFinished(sender, e);
            // The sender must be a PathNode or the cast throws. A node with a host canvas goes
            // there; otherwise it goes to ActiveChild.
            PathNode node = (PathNode) sender;
            if (node.GetHostCanvas() != null)
            {
                node.GetHostCanvas().CreateElement(node);
            }
            else
            {
                this.ActiveChild.CreateElement(node);
            }
        }

        protected override void HandleChildStopped(object sender, ShapeEventArgs e)
        {
            base.HandleChildStopped(sender, e);
            e.GetShape().UnsubscribeChanged(new EventHandler(this.HandleChildChanged));
            e.GetShape().UnsubscribeRedrawn(new EventHandler(this.HandleChildFinished));
            this.OnChanged(EventArgs.Empty);
        }

        protected override void HandleChildChanged(object sender, EventArgs e)
        {
            base.HandleChildChanged(sender, e);
            // Nothing beyond the base call happens unless UpdateSuspended is true.
            if (this.UpdateSuspended)
            {
                PathNode node = (PathNode) sender;
                if (node.IsRedrawPending())
                {
                    // Bounds is rebuilt from all Parts rather than merged, so a shape that shrank
                    // also shrinks the box.
                    this.bounds = this.Parts.GetBounds3D();
                }
                this.OnChanged(EventArgs.Empty);
                if (node.GetHostCanvas() != null)
                {
                    node.GetHostCanvas().AddElement(node);
                }
            }
        }

        public override void OnLabelChanged(string path)
        {
            DateTime startTime = DateTime.Now;
            this.InvalidateMessage(StringExtensions2.GetParent(path));
            ControlHelpers.Initialize();
            this.ActiveChild.FillColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString2(417595645), StrokeRenderer.SelectNamedColor(639, 587));
            // The two tests are independent, so both run on every call; each lower-cases the
            // path's tail and compares it with a fixed string.
            if (PolylineVisual3D.StringEquals(ItemListEventArgs.LowerCaseText(StringExtensions2.SanitizeTail(path), 485, 447), StringDecoder.DecryptString3(871140328), 561, 603))
            {
                this.CreateItems(path);
            }
            if (PolylineVisual3D.StringEquals(ItemListEventArgs.LowerCaseText(StringExtensions2.SanitizeTail(path), 760, 674), StringDecoder.DecryptString3(871140335), 889, 787)
                || PolylineVisual3D.StringEquals(ItemListEventArgs.LowerCaseText(StringExtensions2.SanitizeTail(path), 732, 646), StringDecoder.DecryptString4(1188681483), 663, 765)
                || PolylineVisual3D.StringEquals(ItemListEventArgs.LowerCaseText(StringExtensions2.SanitizeTail(path), 372, 302), StringDecoder.DecodeString(1390533134), 682, 704))
            {
                this.OpenFile(path);
            }
            // Bounds is reset to empty and then rebuilt. For three parts it starts at Parts[0] and
            // takes the union with Parts[1] and Parts[2]; with no parts it stays empty.
            this.bounds = PririTra.Script.Circle.GetEmptyBounds(0x3b, 3);
            if (this.Parts.Count > 0)
            {
                this.bounds = this.Parts[0].Bounds3D;
                for (int i = 1; i < this.Parts.Count; i++)
                {
                    ScriptPanel.UnionBounds(ref this.bounds, this.Parts[i].Bounds3D, 0x3e0, 0x3e1);
                }
            }
            this.ClearSelection();
            // Selection and undo history are cleared after a load, so an undo cannot reach state
            // from before it.
            this.History.ClearHistory();
            this.OnChanged(EventArgs.Empty);
            this.Invalidate();
            TimeSpan span = DateTime.Now - startTime;
            // The log takes the span's components, not totals: 1.5 s elapsed logs minutes 0,
            // seconds 1, milliseconds 500.
            FileLogger.Acknowledge(string.Concat(new object[] { StringExtensions2.SanitizeTail(path).ToUpper(), StringDecoder.DecryptString4(1188681482), span.Minutes, StringDecoder.DecodeString(1390533129), span.Seconds, StringDecoder.DecodeString2(417595644), span.Milliseconds }));
        }

        private void CreateItems(string path)
        {
            PointCloudReader reader = new PointCloudReader();
            // The shape gets materialSource and currentModel as they stand at call time.
            CompositeShape2 shape = new CompositeShape2(StringDecoder.DecryptString(428062858), this.materialSource, this.currentModel, true);
            Layer2 layer = new Layer2();
            shape.GetParts().Add(layer);
            // The reader gives MeshFaces, the same triangles (corners and normal) the layer holds as Facets.
            foreach (MeshFace face in reader.LoadPoints(path))
            {
                layer.Add(new Facet(face.GetPoint1(), face.GetPoint2(), face.GetPoint3(), face.GetNormal()));
            }
            shape.ApplyHostCanvas(this.ActiveChild);
            // Finish runs after the host canvas is set, so the shape knows its canvas when it
            // completes.
            shape.Finish();
            // When the document had no parts, a new item becomes ActiveChild.
            if (this.Parts.Count == 0)
            {
                this.ActiveChild = this.CreateItem(PageEnumerator.JoinText(DocumentManager.Catalog.Localize(StringDecoder.DecodeString(1390533236)), StringDecoder.DecodeString(1390533128), 476, 468));
            }
        }

        private void OpenFile(string path)
        {
            this.ImportScene(path);
        }

        private void ImportScene(string path)
        {
            Assimp.ManagedAssimp.Scene scene;
            try
            {
                // An item is created first when Parts is empty, so ActiveChild exists before
                // meshes are built.
                if (this.Parts.Count == 0)
                {
                    this.ActiveChild = this.CreateItem(PageEnumerator.JoinText(DocumentManager.Catalog.Localize(StringDecoder.DecryptString2(920046969)), StringDecoder.DecryptString2(920046968), 878, 870));
                }
                scene = PririTra.Script.Block.LoadScene(path, Assimp.ManagedAssimp.aiPostProcessSteps.Triangulate | Assimp.ManagedAssimp.aiPostProcessSteps.SortByPType, 263, 376);
                // Only the diagonal (a1, b2, c3, d4) is set and the other fields are zero, so this
                // is the identity transform passed for the root node.
                Assimp.ManagedAssimp.aiMatrix4x4 matrix = new Assimp.ManagedAssimp.aiMatrix4x4 {
                    d4 = 1f,
                    c3 = 1f,
                    b2 = 1f,
                    a1 = 1f
                };
                this.BuildMeshes(scene, YPointComparer.GetRootNode(scene, 5, 80), matrix);
                this.RefreshSelection();
                this.AddRightFace(90.0);
                this.ArrangeLeading();
                this.ClearSelection();
            }
            catch (Exception exception)
            {
                FileLogger.Write(new object[] { exception });
            }
        }
    }
}
