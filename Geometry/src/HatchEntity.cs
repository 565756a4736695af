/*
 * Builds a hatch toolpath over a box-shaped region. It takes the region's shape from a set of
 * source path nodes, then places a point pattern over their facets through the active mill tool's
 * geometry. Sources feed outlines through SetOutlines, which sizes the box from their bounds, and
 * SetProperty and SetBounds reshape the box and raise needsRegeneration. WriteDiagnostics is the
 * compute entry: it takes the active operation as the tool, sizes the scene models, and then
 * either rebuilds the models or runs GenerateToolpath, which fills path groups in each model.
 * CollectResults must run before GenerateHatchLines, which turns the cloned paths into cutting
 * polygons. ReadState and WriteState persist settings, source references and scene models under
 * named keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class HatchEntity : ShapeElement
    {
        /// <summary>
        /// Maps saved key names to case indexes for ReadState. It is static and built on the first
        /// read, so every instance shares the same table.
        /// </summary>
        private static Dictionary<string, int> stateKeys;

        /// <summary>
        /// Source nodes whose inputs supply the outlines and whose outputs and anchors supply the
        /// facets for tool placement. AddSource keeps duplicates out.
        /// </summary>
        private List<PathNode> sources;
        /// <summary>
        /// Distinct host canvases of the sources, tracked so each canvas gets one set of Removed,
        /// Replaced and Changed handlers and can be detached again.
        /// </summary>
        private List<Layer3> sourceLayers;
        /// <summary>
        /// Merged inputs of all sources. It stays null until the first SetOutlines call, and
        /// several methods return early while it is null.
        /// </summary>
        private List<Layer2> outlines;
        /// <summary>
        /// Scene models that draw the outlines and hold the generated path groups.
        /// RebuildSceneModels creates a model only when the list is empty, while ReadState adds one
        /// per saved model.
        /// </summary>
        private List<SceneModel> sceneModels;
        /// <summary>
        /// Path groups of the model last generated or loaded. GenerateToolpath strips empty
        /// polygons from it after each model's run.
        /// </summary>
        private List<List<List<Polygon2>>> pathGroups;
        /// <summary>
        /// Flat clones of the first model's polygons, filled by CollectResults and consumed by
        /// GenerateHatchLines.
        /// </summary>
        private List<Polygon2> collectedPaths;
        /// <summary>
        /// Minimum corner of the hatch box. Width, length and height below are its sizes along X, Y
        /// and Z.
        /// </summary>
        private Point3D origin;
        private Rect3D outlineBounds;
        private Color outlineColor;
        /// <summary>
        /// Spacing handed to the point generator. UpdateState sets it to a quarter of the tool's
        /// safe height whenever the active operation changes.
        /// </summary>
        private double stepOver;
        private double width;
        private double length;
        private double height;
        /// <summary>
        /// Fallback used when a surface offset value cannot be converted. The constructor sets it
        /// to 0.5.
        /// </summary>
        private double defaultSurfaceOffset;
        private bool closePaths;
        private MillTool tool;
        private bool includeOutside;
        private bool settingsChanged;
        /// <summary>
        /// True while GenerateToolpath runs. RenderSegments returns at once while it is set.
        /// </summary>
        private bool isCalculating;
        /// <summary>
        /// Non-null right after ReadState. The next WriteDiagnostics call clears it and renders
        /// without recomputing the toolpath.
        /// </summary>
        private List<long> loadedIds;
        private BufferManager owner;
        /// <summary>
        /// Set inside RenderSegments' lock. WriteDiagnostics pumps dispatcher events until it turns
        /// false.
        /// </summary>
        private bool isRendering;
        private bool boundsChanged;
        private Rect3D stockBounds;
        /// <summary>
        /// Depth given to rebuilt models. RebuildSceneModels treats zero as unset and falls back to
        /// height.
        /// </summary>
        private double sliceDepth;
        /// <summary>
        /// Set by changes to geometry-affecting settings. RenderSegments rebuilds the models when
        /// it is set, and GenerateToolpath or RebuildSceneModels clears it.
        /// </summary>
        private bool needsRegeneration;
        private double surfaceOffset;
        /// <summary>
        /// Lowest Z over all generated segments, returned by GetExtent. It stays double.MaxValue
        /// after a run that produced no segments.
        /// </summary>
        private double minimumZ;
        private AnchorMode anchorMode;
        /// <summary>
        /// Added to half the width to form the pattern's radius. UpdateModelDimensions overwrites
        /// it for the Center, Inside and Outside anchor modes, so a user value lasts only under
        /// Custom.
        /// </summary>
        private double toolOffset;
        private double baseZ;
        /// <summary>
        /// Points of the pattern closer than this distance to its center, at the start of the list,
        /// are dropped before tool placement.
        /// </summary>
        private double leadInSkip;
        /// <summary>
        /// Accuracy passed to the point generator. ApplyDefaults seeds it when the entity is new or
        /// the value is zero.
        /// </summary>
        private double tolerance;
        /// <summary>
        /// Selects which source layers supply facets: outputs, anchors or both.
        /// </summary>
        private Mode mode;
        /// <summary>
        /// When true, GenerateHatchLines breaks each path into pieces with retract moves.
        /// </summary>
        private bool splitPaths;

        /// <summary>
        /// Replaces the tool. UpdateState and WriteDiagnostics later reassign it from the project's
        /// active operation.
        /// </summary>
        public void SetSurface(MillTool tool) {
            this.tool = tool;
        }

        public override bool IsClosed() {
            return true;
        }

        /// <summary>
        /// Reports the lowest Z that the last toolpath run produced, or the saved value after
        /// loading.
        /// </summary>
        public override double GetExtent() {
            return minimumZ;
        }

        public override double GetSpacing() {
            return stepOver;
        }

        /// <summary>
        /// Sets defaults for a fresh hatch. The box, step-over and tolerance stay zero until
        /// outlines, UpdateState or ApplyDefaults supply them.
        /// </summary>
        public HatchEntity(BufferManager owner) : base(owner) {
            kind = ChartState.Hatch;
            closePaths = true;
            defaultSurfaceOffset = 0.5;
            includeOutside = true;
            settingsChanged = true;
            loadedIds = null;
            isToolpath = true;
            this.owner = owner;
            // The name joins a translated caption, a separator string and the next workbook id, so
            // each new hatch gets its own number.
            name = DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196824)) + StringDecoder.ResolveCachedString(1265196950) + Workbook.NextId().ToString();
            boundsChanged = true;
            sliceDepth = 0d;
            sceneModels = new List<SceneModel>();
            needsRegeneration = true;
            surfaceOffset = 0d;
            sources = new List<PathNode>();
            sourceLayers = new List<Layer3>();
            splitPaths = true;
        }

        /// <summary>
        /// Releases every hook this entity holds: per-source change handlers, canvas handlers and
        /// scene model shapes. It does this before the base class disposes.
        /// </summary>
        public override void Dispose() {
            foreach (PathNode source in sources) {
                source.UnsubscribeChanged(new EventHandler(OnSourceChanged));
            }
            DetachSourceLayers();
            ResetSegments();
            base.Dispose();
        }

        /// <summary>
        /// Flushes each model's pending shapes before dropping the models. Afterwards
        /// RebuildSceneModels has to create a new model.
        /// </summary>
        public override void ResetSegments() {
            foreach (SceneModel model in sceneModels) {
                model.FlushPendingShapes();
            }
            sceneModels.Clear();
            base.ResetSegments();
        }

        public override BufferManager GetOwner() {
            return base.GetOwner();
        }

        /// <summary>
        /// Scene models keep their own renderer reference, so each one is repointed to the new
        /// owner along with the base.
        /// </summary>
        public override void AttachOwner(BufferManager newOwner) {
            base.AttachOwner(newOwner);
            foreach (SceneModel model in sceneModels) {
                model.Renderer = newOwner;
            }
        }

        /// <summary>
        /// Returns a blank hatch on the same buffer manager. No settings, sources or models are
        /// carried over here.
        /// </summary>
        protected override ShapeElement CreateCopy() {
            return new HatchEntity(bufferManager);
        }

        /// <summary>
        /// Returns untranslated text for the current anchor mode. Any value outside the four named
        /// modes gets a separate fallback text.
        /// </summary>
        private string GetAnchorModeText() {
            switch (anchorMode) {
                case AnchorMode.Center:
                    return StringDecoder.DecodeString3(1596659301);
                case AnchorMode.Inside:
                    return StringDecoder.DecodeString(1390533159);
                case AnchorMode.Outside:
                    return StringDecoder.DecodeString3(1596659302);
                case AnchorMode.Custom:
                    return StringDecoder.DecodeString(1390533158);
                default:
                    return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// Compares against translated texts, so it expects the display form that GetPropertyValue
        /// offers. Any unmatched text, including the Center choice, yields Center.
        /// </summary>
        private AnchorMode ParseAnchorMode(string text) {
            if (text == DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871140340))) {
                return AnchorMode.Inside;
            }
            if (text == DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265197033))) {
                return AnchorMode.Outside;
            }
            if (text == DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871140107))) {
                return AnchorMode.Custom;
            }
            return AnchorMode.Center;
        }

        /// <summary>
        /// Property 13 (base Z) is always listed, and property 11 (tool offset) joins it only when
        /// the anchor mode is not Custom.
        /// </summary>
        public override int[] GetDisplayOrder() {
            List<int> order = new List<int>();
            order.Add(13);
            if (anchorMode != AnchorMode.Custom) {
                order.Add(11);
            }
            return order.ToArray();
        }

        /// <summary>
        /// Under Custom the tool offset moves to the front of the extended list, ahead of the base
        /// class's entries.
        /// </summary>
        public override int[] GetExtendedOrder() {
            List<int> order = new List<int>();
            if (anchorMode == AnchorMode.Custom) {
                order.Add(11);
            }
            order.AddRange(base.GetExtendedOrder());
            return order.ToArray();
        }

        /// <summary>
        /// Indexes 0 to 16 map to this class's settings, and higher indexes go to the base. The
        /// choice properties 10 and 15 return arrays whose first entry is the current choice.
        /// </summary>
        public override object GetPropertyValue(int index) {
            switch (index) {
                case 0:
                    return closePaths;
                case 1:
                    return includeOutside;
                case 2:
                    return surfaceOffset;
                case 3:
                    return stepOver;
                case 4:
                    return width;
                case 5:
                    return length;
                case 6:
                    return height;
                case 7:
                    return origin.X;
                case 8:
                    return origin.Y;
                case 9:
                    return origin.Z;
                case 10:
                    // The first entry is the translated current anchor mode, followed by the four
                    // translated options for a picker.
                    return new string[] {
                        DocumentManager.Catalog.GetString(GetAnchorModeText()),
                        DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533153)),
                        DocumentManager.Catalog.GetString(StringDecoder.DecodeText(1401822744)),
                        DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062750)),
                        DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871140107))
                    };
                case 11:
                    return toolOffset;
                case 12:
                    return leadInSkip;
                case 13:
                    return baseZ;
                case 14:
                    return tolerance;
                // Only the three named modes fill the first entry, so any other mode value leaves
                // it null. The remaining three entries are the fixed option texts.
                case 15: {
                    string[] options = new string[4];
                    switch (mode) {
                        case Mode.Anchors:
                            options[0] = DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062751));
                            break;
                        case Mode.Outputs:
                            options[0] = DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062956));
                            break;
                        case Mode.Both:
                            options[0] = DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062748));
                            break;
                    }
                    options[1] = DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871140110));
                    options[2] = DocumentManager.Catalog.GetString(StringDecoder.DecryptString2(920046936));
                    options[3] = DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533152));
                    return options;
                }
                case 16:
                    return splitPaths;
                default:
                    return base.GetPropertyValue(index);
            }
        }

        /// <summary>
        /// Names come from the string decoder untranslated, in the same index order as
        /// GetPropertyValue and SetProperty.
        /// </summary>
        public override string GetPropertyName(int index) {
            switch (index) {
                case 0:
                    return StringDecoder.DecodeString(1390533155);
                case 1:
                    return StringDecoder.DecryptString(428062749);
                case 2:
                    return StringDecoder.DecryptString2(920046939);
                case 3:
                    return StringDecoder.DecodeText(1401822954);
                case 4:
                    return StringDecoder.DecryptString3(871140120);
                case 5:
                    return StringDecoder.DecodeString(1390533154);
                case 6:
                    return StringDecoder.DecryptString(428062946);
                case 7:
                    return StringDecoder.DecryptString2(920046938);
                case 8:
                    return StringDecoder.DecodeText(1401822955);
                case 9:
                    return StringDecoder.DecryptString3(871140127);
                case 10:
                    return StringDecoder.DecodeString(1390533341);
                case 11:
                    return StringDecoder.DecryptString(428062738);
                case 12:
                    return StringDecoder.DecryptString2(920047013);
                case 13:
                    return StringDecoder.DecodeText(1401822956);
                case 14:
                    return StringDecoder.DecryptString3(871140126);
                case 15:
                    return StringDecoder.DecodeString(1390533340);
                case 16:
                    return StringDecoder.DecryptString(428062739);
                default:
                    return base.GetPropertyName(index);
            }
        }

        /// <summary>
        /// The class's own properties span indexes 0 to 16.
        /// </summary>
        public override int GetPropertyCount() {
            return 17;
        }

        /// <summary>
        /// Returns true only for the boolean properties 0, 1 and 16. Every numeric or choice
        /// property applies its value itself and returns false. Box-shaping properties mark the
        /// settings changed, flag regeneration and refresh the view, but only when the new value
        /// differs from the old one.
        /// </summary>
        public override bool SetProperty(int index, object value) {
            switch (index) {
                case 0:
                    closePaths = (bool)value;
                    return true;
                case 1:
                    includeOutside = (bool)value;
                    needsRegeneration = true;
                    return true;
                case 2: {
                    // The value is converted with the current default as fallback and passed
                    // through ApplyTrig. Negative results and unchanged values are ignored, and no
                    // regeneration is flagged.
                    double offset = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, defaultSurfaceOffset), 513, 597);
                    if (offset >= 0d && offset != surfaceOffset) {
                        surfaceOffset = offset;
                    }
                    return false;
                }
                case 3: {
                    // Same conversion as the surface offset, but the step-over must stay strictly
                    // positive. Zero or negative input leaves the old spacing.
                    double step = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, stepOver), 542, 586);
                    if (step > 0d && step != stepOver) {
                        stepOver = step;
                    }
                    return false;
                }
                case 4: {
                    // Sizes are evaluated with the current size as fallback and must come out
                    // positive. For example, an input giving 0 leaves width untouched and triggers
                    // no refresh.
                    double newWidth = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, width), 842, 798);
                    if (newWidth > 0d && newWidth != width) {
                        width = newWidth;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 5: {
                    double newLength = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, length), 437, 481);
                    if (newLength > 0d && newLength != length) {
                        length = newLength;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 6: {
                    double newHeight = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, height), 772, 848);
                    if (newHeight > 0d && newHeight != height) {
                        height = newHeight;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 7: {
                    // Origin coordinates accept any value, including negatives. Only a real change
                    // marks the settings dirty.
                    double x = CadObject.EvaluateOrDefault(value, origin.X);
                    if (x != origin.X) {
                        origin.X = x;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 8: {
                    double y = CadObject.EvaluateOrDefault(value, origin.Y);
                    if (y != origin.Y) {
                        origin.Y = y;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 9: {
                    double z = CadObject.EvaluateOrDefault(value, origin.Z);
                    if (z != origin.Z) {
                        origin.Z = z;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 10: {
                    // The value is an array whose first element is the chosen text. A null choice
                    // or one equal to a fixed decoder string is ignored.
                    string text = (string)((Array)value).GetValue(0);
                    if (text != null && text != StringDecoder.DecodeText(1401822842)) {
                        AnchorMode newMode = ParseAnchorMode(text);
                        if (newMode != anchorMode) {
                            anchorMode = newMode;
                            settingsChanged = true;
                            RefreshView();
                        }
                    }
                    return false;
                }
                case 11: {
                    // Setting the offset here has no lasting effect outside Custom mode, because
                    // UpdateModelDimensions recomputes it from the anchor mode.
                    double offset = CadObject.EvaluateOrDefault(value, toolOffset);
                    if (offset != toolOffset) {
                        toolOffset = offset;
                        settingsChanged = true;
                        needsRegeneration = true;
                        RefreshView();
                    }
                    return false;
                }
                case 12: {
                    // Besides regeneration, the lead-in skip and base Z also flag the bounds as
                    // changed.
                    double skip = CadObject.EvaluateOrDefault(value, leadInSkip);
                    if (skip != leadInSkip) {
                        leadInSkip = skip;
                        settingsChanged = true;
                        needsRegeneration = true;
                        boundsChanged = true;
                        RefreshView();
                    }
                    return false;
                }
                case 13: {
                    double z = CadObject.EvaluateOrDefault(value, baseZ);
                    if (z != baseZ) {
                        baseZ = z;
                        settingsChanged = true;
                        needsRegeneration = true;
                        boundsChanged = true;
                        RefreshView();
                    }
                    return false;
                }
                case 14: {
                    // Tolerance is accepted whenever it is positive, with no equality check and no
                    // regeneration flag.
                    double newTolerance = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, tolerance), 322, 278);
                    if (newTolerance > 0d) {
                        tolerance = newTolerance;
                    }
                    return false;
                }
                case 15: {
                    // Text that matches neither the outputs nor the anchors option selects Both,
                    // so any other text, the Both option among them, picks both layer sets.
                    string selected = ((Array)value).GetValue(0).ToString();
                    if (selected == DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681518))) {
                        mode = Mode.Outputs;
                    } else if (selected == DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533343))) {
                        mode = Mode.Anchors;
                    } else {
                        mode = Mode.Both;
                    }
                    return false;
                }
                case 16:
                    // Boolean properties cast directly, so a value of another type throws.
                    splitPaths = (bool)value;
                    return true;
                default:
                    return base.SetProperty(index, value);
            }
        }

        /// <summary>
        /// Canvas handlers are detached first, so attaching every source afterwards cannot
        /// subscribe a canvas twice. Sources already present from earlier calls are re-attached as
        /// well.
        /// </summary>
        public override void LoadSources(List<PathNode> items) {
            DetachSourceLayers();
            foreach (PathNode item in items) {
                AddSource(item);
            }
            AttachSources();
            isModified = true;
        }

        /// <summary>
        /// Skips a node that is already listed, so its inputs are not merged twice. Event
        /// subscription happens separately in AttachSource.
        /// </summary>
        public void AddSource(PathNode node) {
            if (!sources.Contains(node)) {
                sources.Add(node);
                SetOutlines(node.GetInputs());
            }
        }

        private void AttachSources() {
            foreach (PathNode source in sources) {
                AttachSource(source);
            }
        }

        /// <summary>
        /// Unhooks the three handlers from each tracked canvas and forgets the canvases. The
        /// per-node change handlers stay subscribed.
        /// </summary>
        private void DetachSourceLayers() {
            foreach (Layer3 layer in sourceLayers) {
                layer.Removed -= new ChangeHandler2(OnSourceRemoved);
                layer.Replaced -= new ChangeHandler2(OnSourceReplaced);
                layer.Changed -= new ChangeHandler2(OnSourcesChanged);
            }
            sourceLayers.Clear();
        }

        /// <summary>
        /// Every node gets a change handler. Its host canvas is hooked only when it exists and is
        /// not already tracked, so several sources on one canvas share one canvas subscription.
        /// </summary>
        private void AttachSource(PathNode node) {
            node.SubscribeChanged(new EventHandler(OnSourceChanged));
            if (node == null || node.GetHostCanvas() == null || sourceLayers.Contains(node.GetHostCanvas())) {
                return;
            }
            Layer3 layer = node.GetHostCanvas();
            sourceLayers.Add(layer);
            layer.Removed += new ChangeHandler2(OnSourceRemoved);
            layer.Replaced += new ChangeHandler2(OnSourceReplaced);
            layer.Changed += new ChangeHandler2(OnSourcesChanged);
        }

        /// <summary>
        /// Ignores shapes that are not sources. Otherwise it unhooks the node, rebuilds the
        /// outlines from the remaining sources, and removes this hatch from its container once no
        /// source is left. The scene models are rebuilt either way.
        /// </summary>
        private void OnSourceRemoved(object sender, ShapeEventArgs e) {
            if (!sources.Contains(e.GetShape())) {
                return;
            }
            e.GetShape().UnsubscribeChanged(new EventHandler(OnSourceChanged));
            sources.Remove(e.GetShape());
            outlines.Clear();
            foreach (PathNode source in sources) {
                SetOutlines(source.GetInputs());
            }
            if (sources.Count == 0) {
                base.GetContainer().RemoveElement(this);
            }
            RebuildSceneModels();
        }

        /// <summary>
        /// A replaced source only marks the entity dirty. Outlines and models are left for a later
        /// recompute.
        /// </summary>
        private void OnSourceReplaced(object sender, ShapeEventArgs e) {
            if (e.GetShape() != null && sources.Contains(e.GetShape())) {
                isDirty = true;
            }
        }

        /// <summary>
        /// Handles a batch of shapes. The outlines are rebuilt only when at least one of them was a
        /// source, and like single removal it removes this hatch when none remain. Removed nodes
        /// keep their change handler here.
        /// </summary>
        private void OnSourcesChanged(object sender, ShapeEventArgs e) {
            if (e.GetShapes() == null) {
                return;
            }
            bool removed = false;
            foreach (PathNode shape in e.GetShapes()) {
                if (sources.Contains(shape)) {
                    sources.Remove(shape);
                    removed = true;
                }
            }
            if (!removed) {
                return;
            }
            outlines.Clear();
            foreach (PathNode source in sources) {
                SetOutlines(source.GetInputs());
            }
            if (sources.Count == 0) {
                base.GetContainer().RemoveElement(this);
            }
            RebuildSceneModels();
        }

        /// <summary>
        /// Any change in a source's geometry rebuilds the displayed models at once. The toolpath
        /// itself waits for the next WriteDiagnostics.
        /// </summary>
        private void OnSourceChanged(object sender, EventArgs e) {
            RebuildSceneModels();
        }

        /// <summary>
        /// Draws the models once per cell of the project's column and row layout, each in its own
        /// pushed transform offset by the spacing. Auto refresh is turned off for the loop and the
        /// caller's setting is restored afterwards.
        /// </summary>
        public override void UpdateGeometry() {
            if (!isShown || !isPrepared || project == null) {
                return;
            }
            bool autoRefresh = bufferManager.Device2().IsAutoRefresh();
            bufferManager.Device2().SetAutoRefresh(false);
            double offsetX = 0d;
            double offsetY = 0d;
            for (int column = 0; column < project.GetColumnCount(); column++) {
                offsetY = 0d;
                for (int row = 0; row < project.GetRowCount(); row++) {
                    bufferManager.Device2().PushTransform();
                    bufferManager.Device2().Translate(offsetX, offsetY, 0d);
                    bufferManager.Device2().ApplyTransform();
                    foreach (SceneModel model in sceneModels) {
                        model.RefreshRenderState();
                    }
                    bufferManager.Device2().PopTransform();
                    offsetY += project.GetRowSpacing();
                    // With zero row and column spacing every copy would land in the same spot, so
                    // the loops stop after the first draw. For example, both spacings 0 gives
                    // offsetY 0 after the first row, which breaks both loops.
                    if (offsetX == 0d && offsetY == 0d) {
                        break;
                    }
                }
                offsetX += project.GetColumnSpacing();
                if (offsetX == 0d && offsetY == 0d) {
                    break;
                }
            }
            bufferManager.Device2().SetAutoRefresh(autoRefresh);
        }

        /// <summary>
        /// Creates the list on first use, then merges items without duplicates. The bounds are
        /// recomputed with refresh on, so the box follows the outlines unless the entity was
        /// loaded.
        /// </summary>
        public void SetOutlines(List<Layer2> items) {
            if (outlines == null) {
                outlines = new List<Layer2>();
            }
            foreach (Layer2 item in items) {
                if (!outlines.Contains(item)) {
                    outlines.Add(item);
                }
            }
            UpdateOutlineBounds(true);
            needsRegeneration = true;
        }

        /// <summary>
        /// Only axes with a positive size are applied. For example, bounds with SizeZ 0 change X
        /// and Y placement and size but keep origin.Z and height.
        /// </summary>
        public override void SetBounds(Rect3D bounds) {
            if (bounds.SizeX > 0d) {
                origin.X = bounds.X;
            }
            if (bounds.SizeY > 0d) {
                origin.Y = bounds.Y;
            }
            if (bounds.SizeZ > 0d) {
                origin.Z = bounds.Z;
            }
            if (bounds.SizeX > 0d) {
                width = bounds.SizeX;
            }
            if (bounds.SizeY > 0d) {
                length = bounds.SizeY;
            }
            if (bounds.SizeZ > 0d) {
                height = bounds.SizeZ;
            }
            settingsChanged = true;
            needsRegeneration = true;
            RefreshView();
        }

        /// <summary>
        /// UpdateState runs first so that a tool is in place. Tolerance and mode are seeded only
        /// for a new entity or a zero tolerance, from the property bag with 0.1 as the millimeter
        /// fallback and 0.004 for other units.
        /// </summary>
        protected override void ApplyDefaults() {
            UpdateState();
            if (!isLoaded || tolerance == 0d) {
                if (project.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter) {
                    tolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595606), 0.1);
                } else {
                    tolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659303), 0.004);
                }
                mode = Mode.Outputs;
            }
            base.ApplyDefaults();
        }

        /// <summary>
        /// Recomputes or skips as WriteDiagnostics decides, and then always renders.
        /// </summary>
        protected override void RefreshAll() {
            WriteDiagnostics();
            RenderSegments();
        }

        /// <summary>
        /// Right after loading, the saved models are kept: the marker is cleared and the models
        /// render without a recompute. Otherwise the method logs, refreshes the tool and recomputes
        /// under the lock.
        /// </summary>
        protected override void WriteDiagnostics() {
            if (loadedIds != null) {
                loadedIds = null;
                settingsChanged = false;
                RenderSegments();
                return;
            }
            FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188681526) + name + StringDecoder.DecodeText(1401822843) });
            DateTime start = DateTime.Now;
            project.GetWorkbook().Notify(name);
            // Waits for a render in progress to release its state, keeping the UI responsive
            // meanwhile, before taking the lock.
            while (isRendering) {
                DispatcherPump.DoEvents();
            }
            if (project != null) {
                project.GetWorkbook().ShowAll();
                // Casts the active operation to a mill tool, so any other operation type throws
                // here.
                tool = (MillTool)project.GetActiveOperation();
            }
            // A model count of zero means the geometry has not been built yet, so the models are
            // built first and the toolpath waits for a later call. Generation also needs outlines
            // and a tool.
            lock (this) {
                UpdateModelDimensions();
                if (isPrepared) {
                    if (sceneModels.Count == 0) {
                        RebuildSceneModels();
                    } else if (outlines.Count > 0 && tool != null) {
                        GenerateToolpath();
                    }
                }
            }
            // Logs the elapsed time as hours, minutes, seconds and milliseconds between decoder
            // separators.
            TimeSpan elapsed = DateTime.Now - start;
            FileLogger.Write(new object[] {
                string.Concat(new object[] {
                    StringDecoder.DecryptString4(1188681505),
                    elapsed.Hours,
                    StringDecoder.DecryptString2(920046913),
                    elapsed.Minutes,
                    StringDecoder.DecryptString4(1188681514),
                    elapsed.Seconds,
                    StringDecoder.DecryptString2(920046913),
                    elapsed.Milliseconds
                })
            });
            project.GetWorkbook().HideAll();
        }

        /// <summary>
        /// Does nothing until outlines exist. The bounds are a running union starting from the
        /// first outline.
        /// </summary>
        private void UpdateOutlineBounds(bool refresh) {
            if (outlines == null || outlines.Count <= 0) {
                return;
            }
            outlineBounds = outlines[0].GetBounds();
            for (int i = 1; i < outlines.Count; i++) {
                outlineBounds.Union(outlines[i].GetBounds());
            }
            // Loaded entities keep their saved box. Otherwise origin, sizes and base Z snap to the
            // union, for example a union from (0,0,-5) of size 40×30×5 gives width 40, length 30,
            // height 5 and baseZ -5.
            if (refresh && !isLoaded) {
                origin = new Point3D(outlineBounds.X, outlineBounds.Y, outlineBounds.Z);
                width = outlineBounds.SizeX;
                length = outlineBounds.SizeY;
                height = outlineBounds.SizeZ;
                baseZ = outlineBounds.Z;
            }
            RefreshView();
        }

        /// <summary>
        /// Marks the entity prepared once outlines exist. It then copies the box to each model,
        /// with model Height taking length and Depth taking height.
        /// </summary>
        private void UpdateModelDimensions() {
            if (outlines == null) {
                return;
            }
            isPrepared = true;
            foreach (SceneModel model in sceneModels) {
                model.OriginX = origin.X;
                model.OriginY = origin.Y;
                model.OriginZ = origin.Z;
                model.Width = width;
                model.Height = length;
                model.Depth = height;
                // The slice depth follows the box height here, so RebuildSceneModels uses the
                // current height after any dimension update.
                sliceDepth = height;
                if (tool != null) {
                    // Anchoring shifts the pattern radius by half the tool's safe height. For
                    // example, a safe height of 6 gives -3 for Inside, +3 for Outside and 0 for
                    // Center, while Custom keeps the user value.
                    switch (anchorMode) {
                        case AnchorMode.Center:
                            toolOffset = 0d;
                            break;
                        case AnchorMode.Inside:
                            toolOffset = -tool.GetSafeHeight() / 2d;
                            break;
                        case AnchorMode.Outside:
                            toolOffset = tool.GetSafeHeight() / 2d;
                            break;
                    }
                }
                model.Visible = true;
            }
        }

        /// <summary>
        /// Returns early when the active operation is unchanged, so the step-over and close flag
        /// are reset only after a tool switch.
        /// </summary>
        public override void UpdateState() {
            if (project == null) {
                return;
            }
            ToolOperation operation = project.GetActiveOperation();
            if (tool == operation) {
                return;
            }
            tool = (MillTool)operation;
            if (tool == null) {
                return;
            }
            // The step-over is a quarter of the safe height, for example 8 gives 2.
            // settingsChanged reports whether that differs from the old value.
            double step = tool.GetSafeHeight() * 0.25;
            settingsChanged = step != stepOver;
            stepOver = step;
            // Open paths are forced for a linear layout that is enabled and for a radial layout
            // that is disabled. Other combinations keep the current close flag.
            if (tool.GetIsActive() == LayoutKind.Linear && tool.GetEnabled()) {
                closePaths = false;
            } else if (tool.GetIsActive() == LayoutKind.Radial && !tool.GetEnabled()) {
                closePaths = false;
            }
        }

        /// <summary>
        /// Skipped while a toolpath is being computed. It syncs dimensions and colors under the
        /// lock, rebuilds the models when flagged, and then invalidates the device outside the
        /// lock.
        /// </summary>
        protected override void RenderSegments() {
            if (isCalculating) {
                return;
            }
            lock (this) {
                isRendering = true;
                UpdateModelDimensions();
                if (outlines != null && outlines.Count > 0) {
                    outlineColor = outlines[0].GetColor();
                }
                foreach (SceneModel model in sceneModels) {
                    if (model.FillColor != displayColor) {
                        model.FillColor = displayColor;
                    }
                }
                if (needsRegeneration) {
                    RebuildSceneModels();
                }
                isRendering = false;
            }
            bufferManager.Device2().Invalidate();
        }

        /// <summary>
        /// Same color sync as in RenderSegments, followed by the base class's color update.
        /// </summary>
        protected override void UpdateColors() {
            if (outlines != null && outlines.Count > 0) {
                outlineColor = outlines[0].GetColor();
            }
            foreach (SceneModel model in sceneModels) {
                if (model.FillColor != displayColor) {
                    model.FillColor = displayColor;
                }
            }
            base.UpdateColors();
        }

        /// <summary>
        /// Used after any setting change so the models match the box before the view redraws.
        /// </summary>
        private void RefreshView() {
            UpdateModelDimensions();
            bufferManager.Device2().Invalidate();
        }

        /// <summary>
        /// For each model it gathers facets from the sources, indexes them in a quadtree, and
        /// places the tool at each point of a centered pattern. Hits become segments and misses
        /// split the path. Afterwards the Z values are adjusted and clamped, minimumZ is tracked
        /// and empty polygons are removed.
        /// </summary>
        private void GenerateToolpath() {
            int lastProgressTick = Environment.TickCount;
            int progressInterval = 100;
            isCalculating = true;
            // The zero check below reads the safe height after this call.
            tool.ApplyOffset(tool.GetSafeHeight(), 1d);
            // A zero safe height aborts with a message. needsRegeneration stays set, so a later
            // render can retry.
            if (tool.GetSafeHeight() == 0d) {
                isCalculating = false;
                MessageBox.Show(StringDecoder.DecodeString3(1596659305));
                return;
            }
            // Starts at the largest double so that any segment lowers it. It stays there when no
            // segment is produced.
            minimumZ = double.MaxValue;
            foreach (SceneModel model in sceneModels) {
                project.GetWorkbook().Notify(StringDecoder.DecodeString2(417595433) + name + StringDecoder.DecryptString3(871140125) + DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871140124)));
                TimerHelper.Delay(250);
                model.ClearPending();
                model.Thickness = origin.Z;
                model.Shapes.Clear();
                model.Annotations.Clear();
                // The sources are stored as annotations on the model before its shapes are
                // regenerated.
                model.Annotations.AddRange(sources);

                // Outputs, anchors or both are collected from every source according to mode.
                List<Facet> facets = new List<Facet>();
                foreach (PathNode source in sources) {
                    if (mode == Mode.Outputs || mode == Mode.Both) {
                        foreach (Layer2 layer in source.GetOutputs()) {
                            facets.AddRange(layer);
                        }
                    }
                    if (mode == Mode.Anchors || mode == Mode.Both) {
                        foreach (Layer2 layer in source.GetAnchors()) {
                            facets.AddRange(layer);
                        }
                    }
                }

                // A model with no facets is skipped.
                if (facets.Count == 0) {
                    continue;
                }
                // The quadtree covers the union of all facets' 2D bounds.
                Rect area = facets[0].GetBounds2D();
                foreach (Facet facet in facets) {
                    area.Union(facet.GetBounds2D());
                }
                QuadRectNode<Facet> index = new QuadRectNode<Facet>(area, 0);
                foreach (Facet facet in facets) {
                    // Indexes only facets whose reference point has positive Z and that have at
                    // least one vertex at or above the box's bottom Z. Facets entirely below the
                    // box are left out.
                    if (facet.GetReference().Z > 0d
                        && (facet.GetVertexA().Z >= origin.Z || facet.GetVertexB().Z >= origin.Z || facet.GetVertexC().Z >= origin.Z)) {
                        index.Insert(facet, facet.GetBounds2D());
                    }
                }

                pathGroups = model.PathGroups;
                model.FillColor = fillColor;
                model.ClearPending();
                project.GetWorkbook().Notify(StringDecoder.DecodeString3(1596659352) + name + StringDecoder.DecryptString(428062736) + DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062737)));

                Polygon2 path = null;
                // Seed for the previous point, placed one unit above the top of the stock bounds
                // at the area's lower corner.
                Point3D previous = new Point3D(area.X, area.Bottom, stockBounds.Z + stockBounds.SizeZ + 1d);
                // Precision is 0.001 in millimeter projects and 0.0001 otherwise.
                double precision = project.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter ? 0.001 : 0.0001;
                // The pattern is centered on (0,0), with a radius of half the width plus the tool
                // offset, and is shifted into the box below.
                List<double[]> points = CurveGeometry.GenerateEllipsePoints(stepOver, width / 2d + toolOffset, precision, tolerance, false);
                Point3D center = new Point3D(0d, 0d, 0d);
                // Drops leading points only, stopping at the first point outside the radius. For
                // example, with skip 1.5 and distances 0, 0.8, 1.6, 0.5, the first two are removed
                // and the later 0.5 stays.
                if (leadInSkip > 0d) {
                    while (points.Count > 0 && Point3DExtensions.Distance2D(center, new Point3D(points[0][0], points[0][1], 0d)) < leadInSkip) {
                        points.RemoveAt(0);
                    }
                }
                double done = 0d;
                double total = points.Count;
                project.GetWorkbook().Notify(string.Concat(new string[] {
                    StringDecoder.DecodeString2(417595433),
                    name,
                    StringDecoder.DecryptString2(920047012),
                    DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062737)),
                    StringDecoder.DecodeString(1390533342)
                }));

                // New path group and path item for this run. Segments are appended to path until a
                // miss starts another item.
                List<List<Polygon2>> groups = model.AddPathGroup();
                path = model.AddPathItem(path);
                foreach (double[] point in points) {
                    done++;
                    // A global cancel stops point processing. The partial paths still go through
                    // the adjustment steps below.
                    if (ShapeElement.CancelRequested) {
                        break;
                    }
                    // Moves the pattern point to the box center. For example, origin.X 10, width
                    // 40 and pattern x -5 give 25.
                    double x = point[0] + origin.X + width / 2d;
                    double y = point[1] + origin.Y + length / 2d;
                    bool hit = false;
                    SpatialBounds position = new SpatialBounds(x, y, origin.Z);
                    // The search square's corner is offset by the tool's GetRotation value and its
                    // sides equal the safe height.
                    Rect searchArea = new Rect(x - tool.GetRotation(), y - tool.GetRotation(), tool.GetSafeHeight(), tool.GetSafeHeight());
                    foreach (Facet facet in index.Query(searchArea)) {
                        // Each candidate facet updates the position by reference, so later facets
                        // work from earlier results. One success is enough to count as a hit.
                        if (tool.GetGeometry().DropOnto(ref position, facet)) {
                            hit = true;
                        }
                    }
                    // Progress is reported at most once every 100 ms, as the processed share in
                    // percent. For example, 50 of 200 points gives 25.
                    if (Environment.TickCount - lastProgressTick > progressInterval && total > 0d) {
                        project.GetWorkbook().Notify(string.Concat(new object[] {
                            StringDecoder.DecryptString4(1188681504),
                            name,
                            StringDecoder.DecryptString(428062736),
                            DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533337)),
                            StringDecoder.DecryptString3(871140241),
                            (int)(done / total * 100d),
                            StringDecoder.DecodeText(1401822957)
                        }));
                        ControlHelpers.Initialize();
                        lastProgressTick = Environment.TickCount;
                    }
                    Point3D target = Point3DExtensions.VectorToPoint(position.GetVector());
                    // With includeOutside, a miss is placed at the box's bottom Z and treated as a
                    // hit, so the path continues instead of breaking.
                    if (!hit && includeOutside) {
                        target = new Point3D(x, y, origin.Z);
                        hit = true;
                    }
                    if (hit) {
                        if (path.Count == 0) {
                            // The first segment of a path starts and ends at the same point, which
                            // anchors the path's start.
                            path.Add(new ArcSegment(target, target, null));
                        } else {
                            path.Add(new ArcSegment(previous, target, null));
                        }
                        previous = target;
                    } else if (path.Count > 0) {
                        // A miss ends the current path, and the next hit begins in a fresh item.
                        path = model.AddPathItem(path);
                    }
                }

                // A positive surface offset is applied to every segment in the new groups. The
                // start, end and, for arcs, center each receive their own Z plus the offset
                // through the setters.
                if (surfaceOffset > 0d) {
                    foreach (List<Polygon2> group in groups) {
                        foreach (Polygon2 polygon in group) {
                            foreach (ArcSegment segment in polygon) {
                                segment.SetStartX(segment.GetStartPoint().Z + surfaceOffset);
                                segment.SetEndX(segment.GetEndPoint().Z + surfaceOffset);
                                if (!segment.IsLine()) {
                                    segment.SetCenterX(segment.GetCenterPoint().Z + surfaceOffset);
                                }
                            }
                        }
                    }
                }

                foreach (List<Polygon2> group in groups) {
                    foreach (Polygon2 polygon in group) {
                        // Each polygon is reduced first. Then any endpoint below the box's bottom
                        // Z is raised to it, so no segment ends beneath the box.
                        polygon.ReduceWithTimeBudget();
                        foreach (ArcSegment segment in polygon) {
                            if (segment.GetStartPoint().Z < origin.Z) {
                                segment.SetStartX(origin.Z);
                            }
                            if (segment.GetEndPoint().Z < origin.Z) {
                                segment.SetEndX(origin.Z);
                            }
                        }
                    }
                }

                // Tracks the lowest endpoint Z across this model's groups. Since minimumZ is reset
                // only once per call, it also covers earlier models.
                foreach (List<Polygon2> group in groups) {
                    foreach (Polygon2 polygon in group) {
                        foreach (ArcSegment segment in polygon) {
                            minimumZ = Math.Min(minimumZ, segment.GetStartPoint().Z);
                            minimumZ = Math.Min(minimumZ, segment.GetEndPoint().Z);
                        }
                    }
                }

                // The adjusted groups are handed back to the model, and a non-empty trailing path
                // is added.
                model.RebuildPathGroups(groups);
                if (path.Count > 0) {
                    model.AddPathItem(path);
                }

                // Walks backward by one after each removal, so the index stays on the element that
                // shifted into the removed slot.
                foreach (List<List<Polygon2>> group in pathGroups) {
                    for (int i = 0; i < group.Count; i++) {
                        List<Polygon2> polygons = group[i];
                        for (int j = 0; j < polygons.Count; j++) {
                            if (polygons[j].Count == 0) {
                                polygons.RemoveAt(j--);
                            }
                        }
                    }
                }
                model.ReleaseCellGrid();
            }
            // Flags are cleared only on normal completion. Early returns and exceptions leave
            // isCalculating as it was set.
            isCalculating = false;
            needsRegeneration = false;
            project.GetWorkbook().HideAll();
        }

        /// <summary>
        /// Rebuilds the displayed geometry from the outlines into the first model, creating it when
        /// none exists. Existing models are cleared first and given baseZ as thickness.
        /// </summary>
        private void RebuildSceneModels() {
            if (outlines == null) {
                return;
            }
            project.GetWorkbook().Notify(StringDecoder.ResolveCachedString(1265197026) + name + StringDecoder.DecodeString(1390533167) + DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533166)));
            // Cleared before the rebuild starts, so a render during this work does not start
            // another rebuild.
            needsRegeneration = false;
            foreach (SceneModel model in sceneModels) {
                model.ClearPending();
                model.Shapes.Clear();
                model.Thickness = baseZ;
            }
            // Depth falls back from sliceDepth to height, then to the layout's Z size, then to 10.
            // For example, 0, 0 and a layout size of 25 give 25.
            double depth = sliceDepth;
            if (depth == 0d) {
                depth = height;
            }
            if (depth == 0d) {
                Rect3D layoutBounds = project.GetWorkbook().Layout().GetBounds();
                depth = layoutBounds.SizeZ;
            }
            if (depth == 0d) {
                depth = 10d;
            }
            SceneModel target;
            if (sceneModels.Count == 0) {
                target = new SceneModel();
                sceneModels.Add(target);
            } else {
                target = sceneModels[0];
            }
            target.Renderer = bufferManager;
            target.FillColor = fillColor;
            target.LineColor = project.GetToolColor();
            target.OriginX = origin.X;
            target.OriginY = origin.Y;
            target.OriginZ = origin.Z;
            target.Width = width;
            target.Height = length;
            target.Depth = depth;
            // The outline layers become the model's shapes, and each facet's split flag is reset
            // before the geometry is rebuilt.
            target.Shapes.AddRange(outlines);
            foreach (Layer2 layer in target.Shapes) {
                foreach (Facet facet in layer) {
                    facet.SetIsSplit(false);
                }
            }
            target.RebuildGeometry(true);
            project.GetWorkbook().HideAll();
        }

        /// <summary>
        /// Called once per saved key. An unknown or null key reads nothing, so the caller must step
        /// over that value. Each case reads exactly the bytes WriteState wrote for it.
        /// </summary>
        protected override void ReadState(BinaryReader reader, string key, Document2 document) {
            boundsChanged = true;
            needsRegeneration = false;
            // Set on every load, even for a null key, so the first WriteDiagnostics after loading
            // renders the saved models instead of recomputing.
            loadedIds = new List<long>();
            if (key == null) {
                return;
            }
            // The table is built lazily and stored in the static field, so later instances reuse
            // it.
            if (stateKeys == null) {
                Dictionary<string, int> keys = new Dictionary<string, int>(22);
                keys.Add(StringDecoder.DecryptString2(920046934), 0);
                keys.Add(StringDecoder.DecryptString3(871140109), 1);
                keys.Add(StringDecoder.DecryptString(428062944), 2);
                keys.Add(StringDecoder.DecodeText(1401822736), 3);
                keys.Add(StringDecoder.DecodeString(1390533161), 4);
                keys.Add(StringDecoder.DecryptString2(920046929), 5);
                keys.Add(StringDecoder.DecryptString3(871140108), 6);
                keys.Add(StringDecoder.DecryptString(428062945), 7);
                keys.Add(StringDecoder.DecodeText(1401822807), 8);
                keys.Add(StringDecoder.DecodeString(1390533336), 9);
                keys.Add(StringDecoder.DecodeString2(417595432), 10);
                keys.Add(StringDecoder.DecryptString(428062742), 11);
                keys.Add(StringDecoder.ResolveCachedString(1265196825), 12);
                keys.Add(StringDecoder.DecryptString2(920047015), 13);
                keys.Add(StringDecoder.DecodeString3(1596659353), 14);
                keys.Add(StringDecoder.DecodeText(1401822958), 15);
                keys.Add(StringDecoder.DecodeString4(978986770), 16);
                keys.Add(StringDecoder.DecryptString3(871140338), 17);
                keys.Add(StringDecoder.DecryptString4(1188681507), 18);
                keys.Add(StringDecoder.DecodeString(1390533339), 19);
                keys.Add(StringDecoder.DecodeString2(417595435), 20);
                keys.Add(StringDecoder.DecryptString(428062953), 21);
                stateKeys = keys;
            }
            int index;
            if (!stateKeys.TryGetValue(key, out index)) {
                return;
            }
            switch (index) {
                case 0:
                    closePaths = reader.ReadBoolean();
                    return;
                case 1:
                    origin = BinaryExtensions.ReadPoint3D(reader);
                    return;
                case 2:
                    width = reader.ReadDouble();
                    return;
                case 3:
                    length = reader.ReadDouble();
                    return;
                case 4:
                    height = reader.ReadDouble();
                    return;
                case 5:
                    stepOver = reader.ReadDouble();
                    return;
                case 6:
                    surfaceOffset = reader.ReadDouble();
                    return;
                case 7:
                    minimumZ = reader.ReadDouble();
                    return;
                case 8:
                    baseZ = reader.ReadDouble();
                    return;
                case 9:
                    // This value is read and discarded so that the stream stays aligned for the
                    // next key.
                    reader.ReadBoolean();
                    return;
                case 10:
                    includeOutside = reader.ReadBoolean();
                    return;
                case 11:
                    outlineColor = BinaryExtensions.ReadColor(reader);
                    return;
                case 12:
                    anchorMode = (AnchorMode)reader.ReadInt32();
                    return;
                case 13:
                    toolOffset = reader.ReadDouble();
                    return;
                case 14:
                    // Another value that is read and discarded, kept only to advance the stream.
                    reader.ReadDouble();
                    return;
                case 15:
                    leadInSkip = reader.ReadDouble();
                    return;
                case 16:
                    tolerance = reader.ReadDouble();
                    return;
                case 17:
                    mode = (Mode)reader.ReadInt32();
                    return;
                case 18:
                    sliceDepth = reader.ReadDouble();
                    return;
                case 19: {
                    // Reads a count followed by that many 64-bit ids, replacing any earlier list.
                    int count = reader.ReadInt32();
                    loadedIds = new List<long>();
                    for (int i = 0; i < count; i++) {
                        loadedIds.Add(reader.ReadInt64());
                    }
                    return;
                }
                case 20: {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++) {
                        // Each saved model is recreated with the current renderer and colors, then
                        // reads its own data and rebuilds its geometry. The path groups end up
                        // pointing at the last model read.
                        SceneModel model = new SceneModel();
                        model.Renderer = bufferManager;
                        model.FillColor = project.GetToolColor();
                        model.LineColor = outlineColor;
                        model.ReadFrom(reader);
                        sceneModels.Add(model);
                        model.RebuildGeometry(true);
                        pathGroups = model.PathGroups;
                    }
                    return;
                }
                case 21: {
                    // Each saved 32-bit id is resolved through the layout's node index and added
                    // as a source. The sources are attached to their canvases once every id has
                    // been read.
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++) {
                        int id = reader.ReadInt32();
                        AddSource(project.GetWorkbook().Layout().GetNodeIndex().GetNode(id));
                    }
                    AttachSources();
                    return;
                }
            }
        }

        /// <summary>
        /// Writes each setting under its key name. Sources are stored as a named count followed by
        /// each node's z-order, and models as a named count followed by each model's own data.
        /// </summary>
        protected override void WriteState(BinaryWriter writer) {
            BinaryExtensions.WriteNamedColor(writer, StringDecoder.DecodeString(1390533162), outlineColor);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681512), closePaths);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871140109), origin);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986986), width);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822736), length);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659308), height);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046929), stepOver);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265197025), surfaceOffset);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062945), minimumZ);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595615), baseZ);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533338), includeOutside);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681516), (int)anchorMode);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140115), toolOffset);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986769), leadInSkip);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822738), sliceDepth);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659354), tolerance);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920047014), (int)mode);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.ResolveCachedString(1265196830), sources.Count);
            foreach (PathNode source in sources) {
                writer.Write(source.GetZOrder());
            }
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString(1390533333), sceneModels.Count);
            foreach (SceneModel model in sceneModels) {
                model.WriteTo(writer);
            }
        }

        /// <summary>
        /// Needs at least one scene model. The first model's polygons are cloned group by group and
        /// then flattened into one list, so later edits do not touch the model.
        /// </summary>
        public override void CollectResults() {
            collectedPaths = new List<Polygon2>();
            List<List<Polygon2>> copies = new List<List<Polygon2>>();
            foreach (List<List<Polygon2>> group in sceneModels[0].PathGroups) {
                List<Polygon2> copy = new List<Polygon2>();
                foreach (List<Polygon2> polygons in group) {
                    foreach (Polygon2 polygon in polygons) {
                        copy.Add(polygon.Clone());
                    }
                }
                copies.Add(copy);
            }
            foreach (List<Polygon2> copy in copies) {
                foreach (Polygon2 polygon in copy) {
                    collectedPaths.Add(polygon);
                }
            }
            base.CollectResults();
        }

        /// <summary>
        /// Works from collectedPaths, so CollectResults must have run first. Each clone gets the
        /// close flag and is prepared at the given depth.
        /// </summary>
        public override List<Polygon2> GenerateHatchLines(double clearanceZ, double depthZ, double feedRate, double plungeRate) {
            List<Polygon2> prepared = new List<Polygon2>();
            foreach (Polygon2 path in collectedPaths) {
                Polygon2 copy = path.Clone();
                copy.IsClosed2(closePaths);
                prepared.Add(PreparePath(copy, depthZ));
            }
            List<Polygon2> result;
            if (splitPaths) {
                result = new List<Polygon2>();
                foreach (Polygon2 path in prepared) {
                    // Splitting uses a clearance of 0.1 in unit scale above clearanceZ and a
                    // threshold of 1.5 times the step-over. For example, a step-over of 2 gives 3.
                    result.AddRange(SplitWithRetracts(path, clearanceZ + CurveGeometry.UnitScale * 0.1, stepOver * 1.5));
                }
            } else {
                result = new List<Polygon2>();
                result.AddRange(prepared);
            }
            return result;
        }
    }
}
