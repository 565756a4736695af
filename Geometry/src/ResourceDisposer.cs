/*
 * Builds and maintains a rectangular block standing on a contour (a Polygon2 of arc and line
 * segments). The block is held as a start point on the contour and an end point a set length away,
 * at right angles to the contour there. Setters and the indexed property interface (GetLabel,
 * GetValue, Invalidate) change its size or position. MoveToPoint and MoveToOffset find the start
 * point, ComputeEndPoint chooses the end point, and UpdateLayout then rebuilds the triangle facets
 * of the top and side layers and the bounds. Outside editing UpdateLayout uses ClipContour to take
 * the stretch of contour under the block, while editing it uses FindNearestIntersection on the two
 * long edges. OnUpdate renders the layers, CanAddPoint snaps a dragged point to the contour,
 * CanTransform applies a matrix, and ReadCustomProperty and WriteExtra store the fields as named
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Linq;

namespace Geometry
{
    /// <summary>
    /// Object that describes a block placed on a contour.
    /// </summary>
    public partial class ResourceDisposer : PathNode
    {
        /// <summary>
        /// Property indices used by GetLabel, GetValue and Invalidate; PropertyCount is what
        /// GetCount reports, one more than the highest index.
        /// </summary>
        private const int PropertyFollowsContour = 0;
        private const int PropertyWidth = 1;
        private const int PropertyLength = 2;
        private const int PropertyDepth = 3;
        private const int PropertyEnabled = 4;
        private const int PropertyColor = 5;
        private const int PropertyCount = 6;

        /// <summary>
        /// When true, the top face follows the stretch of contour under the block and side walls
        /// are added; when false, a fixed set of facets through startPoint and endPoint is built
        /// instead.
        /// </summary>
        private bool followsContour;
        /// <summary>
        /// Holds the facets that TryIntersect hit-tests and GetInputs returns; UpdateLayout clears
        /// and refills it in each branch that builds geometry.
        /// </summary>
        private Layer2 topLayer;
        /// <summary>
        /// Holds the bottom and wall facets; its bounds are joined to the top layer's only when it
        /// has facets.
        /// </summary>
        private Layer2 sideLayer;
        private List<Facet> facets;
        /// <summary>
        /// Mesh of the contour outline, released and recreated by UpdateLayout and drawn by
        /// OnUpdate while the block is highlighted.
        /// </summary>
        private BufferSlice outlineMesh;
        /// <summary>
        /// Wireframe box around Bounds3D, replaced by ComputeBounds2 after each layout and drawn
        /// while the block is highlighted.
        /// </summary>
        private ShapeBuilder highlightBox;
        /// <summary>
        /// MoveToPoint and MoveToOffset return early when this is null, empty, or a single segment
        /// that is not a large arc.
        /// </summary>
        private Polygon2 contour;
        private double width;
        private double depth;
        private double length;
        private double height;
        /// <summary>
        /// startPoint is where the block meets the contour; endPoint lies length away at right
        /// angles to the contour and is given startPoint's Z.
        /// </summary>
        private Point3D startPoint;
        private Point3D endPoint;
        /// <summary>
        /// Set between OnLoaded and OnUnloaded; while it is set, UpdateLayout finds the edge
        /// crossings directly instead of clipping the contour.
        /// </summary>
        private bool isEditing;
        /// <summary>
        /// Set when CanAddPoint moves the start point; OnUnloaded then reports the change and
        /// clears it.
        /// </summary>
        private bool isModified;
        /// <summary>
        /// Distance along the contour last passed to MoveToOffset; it is compared first, so passing
        /// the same value again does nothing.
        /// </summary>
        private double offset;

        /// <summary>
        /// Returns the stored contour field as it is.
        /// </summary>
        public new Polygon2 GetViewBounds() {
            return this.contour;
        }

        /// <summary>
        /// Only stores the outline; nothing is placed or redrawn until a later move or layout.
        /// </summary>
        public void SetContour(Polygon2 value) {
            this.contour = value;
        }

        /// <summary>
        /// SetAngle stores its value as the block's width, and SetOpacity below stores its value as
        /// the depth; neither one redraws.
        /// </summary>
        public new void SetAngle(double value) {
            this.width = value;
        }

        public new void SetOpacity(double value) {
            this.depth = value;
        }

        public void SetLength(double value) {
            this.length = value;
        }

        public void SetHeight(double value) {
            this.height = value;
        }

        /// <summary>
        /// GetPointSet returns the stored distance along the contour.
        /// </summary>
        public new double GetPointSet() {
            return this.offset;
        }

        /// <summary>
        /// Goes through MoveToOffset, so a new distance also places the block and recomputes its
        /// end point.
        /// </summary>
        public void SetOffset(double value) {
            this.MoveToOffset(value);
        }

        // The names the ring builder (PanelBuilder.CreateRings) sets the block by: the outline it
        // follows, its height above the plane, its length and its distance along the outline.
        public void SetPath(Polygon2 value) {
            // Each of these forwards to the matching setter with no further checks.
            this.SetContour(value);
        }

        public void SetElevation(double value) {
            this.SetHeight(value);
        }

        public void SetSize(double value) {
            this.SetLength(value);
        }

        public void SetDistance(double value) {
            this.SetOffset(value);
        }

        /// <summary>
        /// Used to construct the object.
        /// </summary>
        public ResourceDisposer(string name, BufferManager manager, BufferFactory factory, bool register = true) :
                base(name, manager, factory, register)
        {
            // Both layers are created and attached to the manager and factory here, before any
            // layout can use them.
            this.Anchor = ShapeKind.Tab;
            this.facets = new List<Facet>();
            this.topLayer = new Layer2();
            this.topLayer.Attach(manager, factory);
            this.sideLayer = new Layer2();
            this.sideLayer.Attach(manager, factory);
            // A name equal to a fixed decoded string is replaced by a catalog text, a separator
            // string and a running count from CadObject.IncrementLiveCount, so blocks created with
            // that name get numbered names.
            if (this.Name == StringDecoder.ResolveCachedString(1265196957)) {
                this.Name = DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681486)) + StringDecoder.DecryptString4(1188681579) + CadObject.IncrementLiveCount().ToString();
            }
        }

        [System.Security.SecuritySafeCritical]
        static ResourceDisposer() {
            // Runs StringDecoder.Initialize once before the type is first used, because the
            // constructor and the property labels read strings through it.
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Used to release resources.
        /// </summary>
        public override void Dispose() {
            // Releases this block's layer bounds, highlight box and outline mesh before the base
            // class disposes.
            this.ReleaseResources();
            base.Dispose();
        }

        /// <summary>
        /// Shared by Dispose and OnCopied; it clears the bounds on both layers and disposes the
        /// highlight box.
        /// </summary>
        private void ReleaseResources() {
            if (this.topLayer != null) {
                this.topLayer.ClearBounds();
            }

            if (this.sideLayer != null) {
                this.sideLayer.ClearBounds();
            }

            if (this.highlightBox != null)
                this.highlightBox.Dispose();

            if (this.topLayer != null)
                this.Style.ReleaseMesh(this.outlineMesh);
        }

        /// <summary>
        /// Used to get a copy of the object.
        /// </summary>
        protected override object CreateInstance(bool register) {
            // The copy gets its own top layer from the constructor and clones of the side layer
            // and contour; the facets entries and the plain fields are assigned directly.
            ResourceDisposer copy =
        new ResourceDisposer(StringDecoder.DecodeText(1401822842), this.Style, this.Renderer, register);
            copy.sideLayer = this.sideLayer.Clone();
            copy.contour = this.contour.Clone();
            copy.facets.AddRange(this.facets);
            copy.followsContour = this.followsContour;
            copy.width = this.width;
            copy.depth = this.depth;
            copy.length = this.length;
            copy.height = this.height;
            copy.startPoint = this.startPoint;
            copy.endPoint = this.endPoint;
            copy.isEditing = this.isEditing;
            copy.isModified = this.isModified;
            copy.offset = this.offset;
            return copy;
        }

        /// <summary>
        /// Replaces this block's state with the source's: resources are released first, fields are
        /// taken over as in CreateInstance, and Finish runs before the base class handles the copy.
        /// </summary>
        protected override void OnCopied(PathNode source) {
            ResourceDisposer other = (ResourceDisposer)source;
            this.ReleaseResources();
            this.sideLayer = other.sideLayer.Clone();
            this.contour = other.contour.Clone();
            this.facets.AddRange(other.facets);
            this.followsContour = other.followsContour;
            this.width = other.width;
            this.depth = other.depth;
            this.length = other.length;
            this.height = other.height;
            this.startPoint = other.startPoint;
            this.endPoint = other.endPoint;
            this.isEditing = other.isEditing;
            this.isModified = other.isModified;
            this.offset = other.offset;
            this.Finish();
            base.OnCopied(source);
        }

        protected override PathNode CreateEmpty() {
            // Creates a registered block with a fixed name, using this block's style and renderer.
            return new ResourceDisposer(StringDecoder.DecodeString(1390533207), this.Style, this.Renderer, true);
        }

        /// <summary>
        /// Used to get the property names.
        /// </summary>
        public override string GetLabel(int index) {
            // Labels come from StringDecoder for each index; any index outside 0 to 5 gets a
            // fallback label.
            switch (index) {
                case PropertyFollowsContour:
                    return StringDecoder.DecodeString3(1596659276);
                case PropertyWidth:
                    return StringDecoder.DecodeString4(978986995);
                case PropertyLength:
                    return StringDecoder.DecryptString4(1188681473);
                case PropertyDepth:
                    return StringDecoder.DecodeString2(417595635);
                case PropertyEnabled:
                    return StringDecoder.ResolveCachedString(1265196995);
                case PropertyColor:
                    return StringDecoder.DecodeString3(1596659243);
                default:
                    return StringDecoder.DecodeString4(978986909);
            }
        }

        /// <summary>
        /// Used to get the property value.
        /// </summary>
        public override object GetValue(int index) {
            // Indices outside 0 to 5 return null; the boxed values have the types that Invalidate
            // casts back to.
            switch (index) {
                case PropertyFollowsContour:
                    return this.followsContour;
                case PropertyWidth:
                    return this.width;
                case PropertyLength:
                    return this.length;
                case PropertyDepth:
                    return this.depth;
                case PropertyEnabled:
                    return this.IsEnabled;
                case PropertyColor:
                    return this.FillColor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Used to set the property.
        ///
        /// Any changes should be checked for validity
        /// then the drawing should be updated and the
        /// canvas refreshed.
        /// </summary>
        public override bool Invalidate(int index, object value) {
            double newWidth;
            double newLength;
            double newDepth;
            // Each case that breaks out of the switch, whether or not anything changed, falls
            // through to the dirty marking, the base call and a layout, and then returns true; the
            // enabled case returns false both when nothing changes and after it applies a change.
            switch (index) {
                case PropertyFollowsContour:
                    this.followsContour = (bool)value;
                    // followsContour is applied without an unchanged check, so every set rebuilds
                    // and redraws.
                    this.UpdateLayout();
                    this.Style.Device2().Redraw();
                    break;
                case PropertyWidth:
                    // The value is converted with the current width as the fallback, then passed
                    // through ArcSegment.ApplyTrig with fixed arguments before it is compared.
                    newWidth = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.width), 784, 836);
                    if (newWidth == this.width) {
                        break;
                    }

                    this.width = newWidth;
                    // Re-placing from startPoint runs ComputeEndPoint and its layout, and that
                    // layout is how the new width reaches the corner points.
                    this.MoveToPoint(this.startPoint);
                    this.UpdateLayout();
                    this.Style.Device2().Redraw();
                    break;
                case PropertyLength:
                    newLength = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.length), 626, 550);
                    if (newLength == this.length) {
                        break;
                    }

                    this.length = newLength;
                    // Length matters directly here, because ComputeEndPoint puts endPoint length
                    // away from startPoint.
                    this.MoveToPoint(this.startPoint);
                    this.UpdateLayout();
                    this.Style.Device2().Redraw();
                    break;
                case PropertyDepth:
                    // Depth sets the bottom faces at height minus depth; for example, height 10
                    // and depth 4 put them at Z 6.
                    newDepth = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.depth), 818, 870);
                    if (newDepth == this.depth) {
                        break;
                    }

                    this.depth = newDepth;
                    this.MoveToPoint(this.startPoint);
                    this.UpdateLayout();
                    this.Style.Device2().Redraw();
                    break;
                case PropertyEnabled:
                    if (this.IsEnabled == (bool)value) {
                        return false;
                    }

                    // NotifyRedrawn runs before the change and OnChanged after it, but only once
                    // the block has been laid out.
                    if (this.Initialized) {
                        this.NotifyRedrawn();
                    }

                    this.IsEnabled = (bool)value;
                    if (this.GetHostCanvas() != null) {
                        // Changing the enabled state resets the fill color to the host canvas
                        // default when the block has a canvas.
                        this.FillColor = this.GetHostCanvas().GetDefaultColor();
                    }

                    if (this.Initialized) {
                        this.OnChanged(System.EventArgs.Empty);
                        this.UpdateLayout();
                    }

                    return false;
                case PropertyColor:
                    // ColorParser.Parse runs twice, once to compare and once to store; an equal
                    // color breaks out and still reaches the dirty marking below.
                    if (ColorParser.Parse(value) == this.FillColor) {
                        break;
                    }

                    if (this.Initialized) {
                        this.NotifyRedrawn();
                    }

                    this.FillColor = ColorParser.Parse(value);
                    if (this.Initialized) {
                        this.OnChanged(System.EventArgs.Empty);
                        this.UpdateLayout();
                    }

                    break;
            }
            // Both dirty flags are set and the base class is told of the index before the final
            // layout.
            this.IsDirty = true;
            this.IsDirty2 = true;
            base.Invalidate(index, value);
            this.UpdateLayout();
            return true;
        }

        /// <summary>
        /// Fetches the number of properties.
        /// </summary>
        public override int GetCount() {
            return PropertyCount;
        }

        public override int[] GetIndices() {
            // GetIndices returns just the color index while enabled, and GetFlags below returns it
            // while disabled; in the other state each defers to the base class.
            if (this.IsEnabled) {
                int[] indices;
                indices = new int[1];
                indices[0] = PropertyColor;
                return indices;
            }

            else {
                return base.GetIndices();
            }
        }

        public override int[] GetFlags() {
            if (!this.IsEnabled) {
                int[] flags;
                flags = new int[1];
                flags[0] = PropertyColor;
                return flags;
            }

            else {
                return base.GetFlags();
            }
        }

        /// <returns>List of this items control points.</returns>
        public override List<Layer2> GetInputs() {
            // Only the top layer is returned; the side layer is left out.
            List<Layer2> layers =
        new List<Layer2>();
            layers.Add(this.topLayer);
            return layers;
        }

        /// <summary>
        /// Places the object at the passed in point of the contour.
        /// </summary>
        public void MoveToPoint(Point3D point) {
            // The three early returns leave startPoint unchanged: no contour, an empty one, or a
            // single segment that is not a large arc.
            if (this.contour == null) {
                return;
            }

            if (this.contour.Count == 0) {
                return;
            }

            if (this.contour.Count == 1 && !this.contour[0].IsLargeArc) {
                return;
            }

            this.startPoint = point;
            // FindSegmentIndex picks the segment that holds the point; ComputeEndPoint treats -1
            // as not found and then only relays out.
            int index = this.contour.FindSegmentIndex(this.startPoint);
            this.ComputeEndPoint(index);
        }

        /// <summary>
        /// Places the object at the passed in distance along the contour.
        /// </summary>
        public void MoveToOffset(double value) {
            // The offset is stored before the contour checks, so a later call with the same value
            // returns early even if this call could not place the block.
            if (this.offset == value) {
                return;
            }

            this.offset = value;
            if (this.contour == null) {
                return;
            }

            if (this.contour.Count == 0) {
                return;
            }

            if (this.contour.Count == 1 && !this.contour[0].IsLargeArc) {
                return;
            }

            // GetPointAtDistance writes the point into startPoint through the ref parameter and
            // returns the segment index.
            int index = this.contour.GetPointAtDistance(value, ref this.startPoint);
            this.ComputeEndPoint(index);
        }

        /// <summary>
        /// Turns the segment's direction at startPoint into a perpendicular and places endPoint
        /// length along it, on whichever side leaves the contour.
        /// </summary>
        private void ComputeEndPoint(int index) {
            if (index != -1) {
                double bearing = 0;
                ArcSegment segment = this.contour[index];
                // On an arc the direction used is a quarter turn from the bearing from the arc
                // center to the start point, which is tangential, so the block stands at right
                // angles to the arc as it does on a straight segment.
                if (segment.IsLargeArc || segment.IsArc) {
                    bearing = Point3DExtensions.Bearing(segment.GetCenterPoint(), this.startPoint) - 90;
                }
                else {
                    // On a straight segment the bearing runs from the segment's start to its end.
                    bearing = Point3DExtensions.Bearing(segment.GetStartPoint(), segment.GetEndPoint());
                }

                // endPoint starts on the +90 side, and a probe a tenth of the length out tests
                // that side; for example, length 20 gives a probe 2 units out.
                this.endPoint = Point3DExtensions.OffsetByPolar(this.startPoint, bearing + 90, this.length);
                Point3D probe = Point3DExtensions.OffsetByPolar(this.startPoint, bearing + 90, this.length / 10);
                // If the probe lies inside the contour, the -90 side is used when its full-length
                // point lies outside; if both lie inside, the +90 point stays.
                if (this.contour.ContainsPoint(probe)) {
                    Point3D otherEnd = Point3DExtensions.OffsetByPolar(this.startPoint, bearing - 90, this.length);
                    if (!this.contour.ContainsPoint(otherEnd)) {
                        this.endPoint = otherEnd;
                    }
                }

                // endPoint is forced to startPoint's Z.
                this.endPoint.Z = this.startPoint.Z;
            }

            // The layout runs even when index is -1, using the previous end point.
            this.UpdateLayout();
        }

        public override void OnLoaded() {
            // Sets isEditing so that layouts take the editing path while the block is loaded.
            this.isEditing = true;
            base.OnLoaded();
        }

        public override void OnUnloaded() {
            // Leaving edit mode reports a moved block, detaches it from the canvas, clears the
            // flag and relays out on the clipping path, all before the base class unloads.
            this.isEditing = false;
            if (this.isModified) {
                this.NotifyChanged();
                this.DetachFromCanvas();
            }

            this.isModified = false;
            this.UpdateLayout();
            base.OnUnloaded();
        }

        /// <summary>
        /// Used to draw the object.
        /// </summary>
        protected override void UpdateLayout() {
            // The block's axis runs from startPoint to endPoint, and the corners sit width/2 to
            // each side at both ends.
            double bearing = Point3DExtensions.Bearing(this.startPoint, this.endPoint);
            // Bearings of 360 or more are reduced; for example, 450 becomes 90. Values below 0 are
            // left as they are.
            while (bearing >= 360) {
                bearing = bearing - 360;
            }

            Point3D endLeft = Point3DExtensions.OffsetByPolar(this.endPoint, bearing + 90, this.width / 2);
            Point3D startLeft = Point3DExtensions.OffsetByPolar(this.startPoint, bearing + 90, this.width / 2);
            Point3D endRight = Point3DExtensions.OffsetByPolar(this.endPoint, bearing - 90, this.width / 2);
            Point3D startRight = Point3DExtensions.OffsetByPolar(this.startPoint, bearing - 90, this.width / 2);
            // All four top corners are set at the block's height, whatever the contour's Z.
            endLeft.Z = this.height;
            startLeft.Z = this.height;
            endRight.Z = this.height;
            startRight.Z = this.height;
            Point3D first = new Point3D();
            Point3D last = new Point3D();
            bool drawWalls = false;

            // Outside editing, the top follows the clipped stretch of contour between the two long
            // edges; while editing, only the edge crossings are used.
            if (!this.isEditing) {
                // ClipContour takes the left edge and the right edge, each run from end to start;
                // an empty result means an edge missed the contour, and both layers keep their
                // previous facets.
                Polygon2 clipped = this.ClipContour(endLeft, startLeft, endRight, startRight);
                if (clipped.Count > 0) {
                    if (this.followsContour) {
                        first = clipped.First().GetStartPoint();
                        last = clipped.Last().GetEndPoint();
                        // When the clipped stretch starts and ends at the same point, the start
                        // corners are used instead and written into the first and last segments.
                        if (first == last) {
                            first = startLeft;
                            last = startRight;
                            clipped.First().InitStartPoint(startLeft);
                            clipped.Last().InitEndPoint(startRight);
                        }

                        // Three added segments close the stretch through the far corners, making a
                        // polygon whose triangles form the top, each given an upward normal.
                        clipped.Add(new ArcSegment(last, endRight, null));
                        clipped.Add(new ArcSegment(endRight, endLeft, null));
                        clipped.Add(new ArcSegment(endLeft, first, null));

                        List<Point3D[]> triangles = clipped.ToPointArrays();
                        // This branch locks the top layer, as the other branches do.
                        lock (this.topLayer) {
                            this.topLayer.ClearBounds();
                            this.topLayer.Clear();
                            foreach (Point3D[] triangle in triangles) {
                                this.topLayer.Add(new Facet(
                                            triangle[0], triangle[1], triangle[2], new Point3D(0, 0, 1)));
                            }

                            this.topLayer.SetColor(this.FillColor);
                            this.topLayer.RebuildVertices();
                        }

                        drawWalls = true;
                    }
                    else {
                        // Here first and last only set the bottom corners; the top layer gets four
                        // facets through startPoint and endPoint.
                        first = clipped.First().GetStartPoint();
                        last = clipped.Last().GetEndPoint();
                        if (first == last) {
                            first = startLeft;
                            last = startRight;
                        }

                        // The bottom points sit at height minus depth, directly under the matching
                        // top points.
                        Point3D bottomEndLeft = new Point3D(endLeft.X, endLeft.Y, this.height - this.depth);
                        Point3D bottomEndRight = new Point3D(endRight.X, endRight.Y, this.height - this.depth);
                        Point3D bottomFirst = new Point3D(first.X, first.Y, this.height - this.depth);
                        Point3D bottomLast = new Point3D(last.X, last.Y, this.height - this.depth);

                        lock (this.topLayer) {
                            this.topLayer.ClearBounds();
                            this.topLayer.Clear();
                            this.topLayer.Add(new Facet(this.startPoint, bottomEndLeft, this.endPoint));
                            this.topLayer.Add(new Facet(bottomEndLeft, this.startPoint, bottomFirst));
                            this.topLayer.Add(new Facet(this.startPoint, this.endPoint, bottomEndRight));
                            this.topLayer.Add(new Facet(bottomEndRight, bottomLast, this.startPoint));
                            this.topLayer.SetColor(this.FillColor);
                            this.topLayer.RebuildVertices();
                        }

                        lock (this.sideLayer) {
                            this.sideLayer.ClearBounds();
                            this.sideLayer.Clear();
                            this.sideLayer.Add(new Facet(
                                        bottomFirst, bottomLast, bottomEndLeft, new Point3D(0, 0, -1)));
                            this.sideLayer.Add(new Facet(
                                        bottomLast, bottomEndLeft, bottomEndRight, new Point3D(0, 0, -1)));
                            this.sideLayer.Add(new Facet(this.endPoint, bottomEndLeft, bottomEndRight));
                            this.sideLayer.SetColor(this.FillColor);
                            this.sideLayer.Attach(this.Style, this.Renderer);
                            this.sideLayer.RebuildVertices();
                        }
                    }
                }
            }

            else {
                // FindNearestIntersection gives the contour crossing nearest each start corner
                // along its long edge; an edge that misses falls back to the start corner itself.
                bool foundFirst = false;
                bool foundLast = false;
                first = this.FindNearestIntersection(endLeft, startLeft, ref foundFirst);
                last = this.FindNearestIntersection(endRight, startRight, ref foundLast);
                if (!foundFirst) {
                    first = startLeft;
                }

                if (!foundLast) {
                    last = startRight;
                }

                if (this.followsContour) {
                    lock (this.topLayer) {
                        this.topLayer.ClearBounds();
                        this.topLayer.Clear();
                        // Two upward-facing triangles span the two crossings and the two end
                        // corners.
                        this.topLayer.Add(new Facet(first, last, endLeft, new Point3D(0, 0, 1)));
                        this.topLayer.Add(new Facet(
                                    last, endLeft, endRight,
                                    new Point3D(0, 0, 1)));
                        this.topLayer.SetColor(this.FillColor);
                        this.topLayer.RebuildVertices();
                    }

                    drawWalls = true;
                }
                else {
                    Point3D bottomEndLeft = new Point3D(endLeft.X, endLeft.Y, this.height - this.depth);
                    Point3D bottomEndRight = new Point3D(endRight.X, endRight.Y, this.height - this.depth);
                    Point3D bottomFirst = new Point3D(first.X, first.Y, this.height - this.depth);
                    Point3D bottomLast = new Point3D(last.X, last.Y, this.height - this.depth);

                    lock (this.topLayer) {
                        this.topLayer.ClearBounds();
                        this.topLayer.Clear();
                        this.topLayer.Add(new Facet(this.startPoint, bottomEndLeft, this.endPoint));
                        this.topLayer.Add(new Facet(bottomEndLeft, this.startPoint, bottomFirst));
                        this.topLayer.Add(new Facet(this.startPoint, this.endPoint, bottomEndRight));
                        this.topLayer.Add(new Facet(bottomEndRight, bottomLast, this.startPoint));
                        this.topLayer.SetColor(this.FillColor);
                        this.topLayer.RebuildVertices();
                    }

                    lock (this.sideLayer) {
                        this.sideLayer.ClearBounds();
                        this.sideLayer.Clear();
                        this.sideLayer.Add(new Facet(
                                    bottomFirst, bottomLast, bottomEndLeft, new Point3D(0, 0, -1)));
                        this.sideLayer.Add(new Facet(
                                    bottomLast, bottomEndLeft, bottomEndRight, new Point3D(0, 0, -1)));
                        this.sideLayer.Add(new Facet(this.endPoint, bottomEndLeft, bottomEndRight));
                        this.sideLayer.SetColor(this.FillColor);
                        this.sideLayer.RebuildVertices();
                    }
                }
            }

            // The walls join the top edges to points depth below: two bottom triangles, then the
            // far end wall and the two long sides, two triangles each.
            if (drawWalls) {
                Point3D bottomEndLeft = new Point3D(endLeft.X, endLeft.Y, this.height - this.depth);
                Point3D bottomEndRight = new Point3D(endRight.X, endRight.Y, this.height - this.depth);
                Point3D bottomFirst = new Point3D(first.X, first.Y, this.height - this.depth);
                Point3D bottomLast = new Point3D(last.X, last.Y, this.height - this.depth);

                lock (this.sideLayer) {
                    this.sideLayer.ClearBounds();
                    this.sideLayer.Clear();
                    this.sideLayer.Add(new Facet(
                                bottomFirst, bottomLast, bottomEndLeft, new Point3D(0, 0, -1)));
                    this.sideLayer.Add(new Facet(
                                bottomLast, bottomEndLeft, bottomEndRight, new Point3D(0, 0, -1)));
                    this.sideLayer.Add(new Facet(endLeft, bottomEndRight, endRight));
                    this.sideLayer.Add(new Facet(bottomEndRight, endLeft, bottomEndLeft));
                    this.sideLayer.Add(new Facet(first, bottomEndLeft, endLeft));
                    this.sideLayer.Add(new Facet(bottomEndLeft, first, bottomFirst));
                    this.sideLayer.Add(new Facet(endRight, bottomLast, last));
                    this.sideLayer.Add(new Facet(bottomLast, endRight, bottomEndRight));
                    this.sideLayer.SetColor(this.FillColor);
                    this.sideLayer.RebuildVertices();
                }
            }

            // Bounds3D is the top layer's box, widened by the side layer's box when that layer has
            // facets, and the highlight box is rebuilt from it.
            this.Bounds3D = this.topLayer.GetBounds();
            if (this.sideLayer.Count > 0) {
                this.Bounds3D.Union(this.sideLayer.GetBounds());
            }

            this.ComputeBounds2();
            // Initialized is set here, and it enables the notifications that Invalidate sends for
            // enabled and color changes.
            this.Initialized = true;
            // The outline mesh is rebuilt from the contour points in the fill color whenever the
            // contour has segments, with the old mesh released first.
            if (this.contour.Count > 0) {
                Polyline3D outline;
                outline = this.contour.ToPoints();
                this.Style.ReleaseMesh(this.outlineMesh);
                this.outlineMesh = this.Style.CreateMeshFromPoints(outline, this.FillColor);
            }

            base.UpdateLayout();
        }

        protected override void ComputeBounds2() {
            // Disposes the old box before building a wireframe around Bounds3D in
            // PathNode.EndColor.
            if (this.highlightBox != null)
                this.highlightBox.Dispose();
            this.highlightBox = ShapeBuilder.CreateBox(
                this.Style, this.Bounds3D, MeshKind.Wireframe, ColorHelper.ToArgb(PathNode.EndColor));
        }

        /// <summary>
        /// Determines the intersection of the passed in line with the
        /// contour that is closest to the end of the line.
        /// </summary>
        public Point3D FindNearestIntersection(Point3D lineStart, Point3D lineEnd, ref bool found) {
            Point3D nearestPoint = new Point3D();
            // Works on a clone opened with IsClosed2(false), so the stored contour is left as it
            // is.
            Polygon2 path = this.contour.Clone();
            SlopeLine line = new SlopeLine(lineStart, lineEnd);
            path.IsClosed2(false);
            List<Point3D> hits = path.ToPoints(line);

            // found stays false and the result is the default point when the line misses.
            found = false;
            int nearestIndex = 0;

            if (hits.Count > 0) {
                nearestPoint = hits[nearestIndex];
                double nearest = Point3DExtensions.Distance3D(nearestPoint, lineEnd);
                for (int i = 1; i < hits.Count; i++) {
                    // A hit within CurveGeometry.Tolerance of the current nearest hit is skipped
                    // as a repeat; for example, hits 5 and 3 units from lineEnd give the 3-unit
                    // one.
                    if (Point3DExtensions.Distance3D(hits[nearestIndex], hits[i]) > CurveGeometry.Tolerance) {
                        double distance = Point3DExtensions.Distance3D(lineEnd, hits[i]);
                        if (distance < nearest) {
                            nearest = distance;
                            nearestPoint = hits[i];
                            nearestIndex = i;
                        }
                    }
                }

                found = true;
            }
            return nearestPoint;
        }

        /// <summary>
        /// Determines the part of the contour that lies between the two
        /// passed in lines. An empty result is returned when either line
        /// does not cross the contour.
        /// </summary>
        public Polygon2 ClipContour(
            Point3D firstStart,
            Point3D firstEnd,
            Point3D secondStart,
            Point3D secondEnd) {
            // Each edge line is intersected with an opened clone, and the hit nearest that line's
            // end is kept along with the index of the segment it lies on.
            Polygon2 path = this.contour.Clone();
            path.IsClosed2(false);
            int firstIndex = 0;
            List<int> firstIndices = new List<int>();
            bool foundFirst = false;
            bool foundSecond = false;
            SlopeLine line = new SlopeLine(firstStart, firstEnd);
            // ToPointsTracked fills firstIndices in step with the hits, so firstIndices[i] is the
            // segment of hits[i].
            List<Point3D> hits = path.ToPointsTracked(line, firstIndices);
            Point3D firstHit = new Point3D();

            if (hits.Count > 0) {
                firstHit = hits[0];
                firstIndex = firstIndices[0];
                double nearest = Point3DExtensions.Distance3D(firstHit, firstEnd);
                for (int i = 1; i < hits.Count; i++) {
                    double distance = Point3DExtensions.Distance3D(firstEnd, hits[i]);
                    if (distance < nearest) {
                        nearest = distance;
                        firstHit = hits[i];
                        firstIndex = firstIndices[i];
                    }
                }

                foundFirst = true;
            }

            line = new SlopeLine(secondStart, secondEnd);
            int secondIndex = 0;
            List<int> secondIndices = new List<int>();
            hits = path.ToPointsTracked(line, secondIndices);
            Point3D secondHit = new Point3D();

            if (hits.Count > 0) {
                secondHit = hits[0];
                secondIndex = secondIndices[0];
                double nearest = Point3DExtensions.Distance3D(secondHit, secondEnd);
                for (int i = 1; i < hits.Count; i++) {
                    double distance = Point3DExtensions.Distance3D(secondEnd, hits[i]);
                    if (distance < nearest) {
                        nearest = distance;
                        secondHit = hits[i];
                        secondIndex = secondIndices[i];
                    }
                }

                foundSecond = true;
            }

            // Both edges must cross the contour; otherwise an empty polygon tells UpdateLayout to
            // leave the layers as they are.
            if (!foundFirst || !foundSecond) {
                return new Polygon2();
            }

            // Get the intersecting segments.
            Polygon2 result = new Polygon2();
            // When both hits lie on one segment, the part after the first hit is cut at the
            // second; if the second hit is not on that part, the code goes on to the general cases
            // below.
            if (firstIndex == secondIndex) {
                Polygon2 pieces = path[firstIndex].SplitAtPoint(firstHit);
                // When SplitAtPoint returns a single piece, that piece is used whole.
                ArcSegment tail = pieces.Count > 1 ? pieces[1] : pieces[0];
                if (tail.ContainsPoint(secondHit)) {
                    result.Add(tail.SplitAtPoint(secondHit)[0]);
                    return result;
                }
            }

            // Forward case: the part of the first segment after its hit, the whole segments in
            // between, then the part of the second segment before its hit.
            if (firstIndex < secondIndex) {
                Polygon2 parts = path[firstIndex].SplitAtPoint(firstHit);
                if (parts.Count > 1) {
                    result.Add(parts[1]);
                }
                else {
                    result.Add(parts[0]);
                }

                for (int i = firstIndex + 1; i < secondIndex; i++) {
                    result.Add(path[i]);
                }

                parts = path[secondIndex].SplitAtPoint(secondHit);
                result.Add(parts[0]);
            }

            else {
                // Wrap-around case: for example, with five segments, indices 3 and 1 give the tail
                // of 3, segment 4, segment 0 and the head of 1.
                Polygon2 parts = path[firstIndex].SplitAtPoint(firstHit);
                if (parts.Count > 1) {
                    result.Add(parts[1]);
                }
                else {
                    result.Add(parts[0]);
                }

                for (int i = firstIndex + 1; i < path.Count; i++) {
                    result.Add(path[i]);
                }

                for (int i = 0; i < secondIndex; i++) {
                    result.Add(path[i]);
                }

                parts = path[secondIndex].SplitAtPoint(secondHit);
                result.Add(parts[0]);
            }

            return result;
        }

        protected override void OnUpdate() {
            // Each layer is rendered under its own lock, the same locks UpdateLayout takes while
            // refilling it.
            lock (this.topLayer) {
                this.topLayer.Render();
            }

            if (this.sideLayer.Count > 0) {
                lock (this.sideLayer) {
                    this.sideLayer.Render();
                }
            }

            if (this.IsHighlighted && this.highlightBox != null) {
                // While highlighted, the box and outline are drawn with depth testing off so they
                // show through other geometry, and the earlier depth test setting is then put
                // back.
                bool depthTest = this.Style.Device2().IsDepthTestEnabled();
                this.Style.Device2().SetDepthTestEnabled(false);
                this.highlightBox.Refresh();
                this.Style.SetIndexData(this.outlineMesh, this.Style.Device2().GetDrawMode());
                this.Style.Device2().SetDepthTestEnabled(depthTest);
            }

            base.OnUpdate();
        }

        /// <summary>
        /// Determines if the passed in line crosses the top faces
        /// of this object and returns the nearest distance.
        /// </summary>
        public override bool TryIntersect(
            Point3D start,
            Point3D end, ref double distance) {
            // Only top facets are tested; distance ends as the smallest start-to-hit distance, and
            // stays double.MaxValue, with false returned, when nothing is hit.
            bool hit = false;
            distance = double.MaxValue;
            Point3D point = new Point3D();

            foreach (Facet facet in this.topLayer) {
                if (!facet.Intersect(start, end, ref point)) {
                    continue;
                }

                hit = true;
                double pointDistance = Point3DExtensions.Distance3D(start, point);
                if (pointDistance < distance) {
                    distance = pointDistance;
                }
            }

            return hit;
        }

        /// <summary>
        /// Moves the object to the point of the contour nearest to the passed in point.
        /// </summary>
        protected override bool CanAddPoint(Point3D point) {
            // The dragged point is moved to startPoint's Z and projected onto each segment,
            // keeping the projection nearest to it.
            Point3D target = new Point3D(point.X, point.Y, this.startPoint.Z);
            if (this.contour.Count > 0) {
                Point3D nearestPoint = this.startPoint;
                double nearest = double.MaxValue;
                for (int i = 0; i < this.contour.Count; i++) {
                    Point3D candidate = new Point3D();
                    bool valid = false;
                    ArcSegment segment = this.contour[i];
                    if (segment.IsLargeArc) {
                        // A large arc is treated as its full circle: the line from the point
                        // through the center meets the circle in up to two points, and the nearer
                        // one is taken.
                        Point3D[] hits = new SlopeLine(target, segment.GetCenterPoint()).IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        if (hits.Length == 1) {
                            hits[0].Z = target.Z;
                            candidate = hits[0];
                            valid = true;
                        }
                        else if (hits.Length == 2) {
                            hits[0].Z = target.Z;
                            hits[1].Z = target.Z;
                            if (Point3DExtensions.Distance3D(hits[0], target) < Point3DExtensions.Distance3D(hits[1], target)) {
                                candidate = hits[0];
                            }
                            else {
                                candidate = hits[1];
                            }

                            valid = true;
                        }
                    }
                    else if (segment.IsArc) {
                        // For an ordinary arc, only circle crossings that lie on the arc count;
                        // when two lie on it, the nearer one wins.
                        Point3D[] hits = new SlopeLine(target, segment.GetCenterPoint()).IntersectCircle(segment.GetCenterPoint(), segment.Radius);
                        if (hits.Length == 1) {
                            hits[0].Z = target.Z;
                            if (segment.ContainsPoint(hits[0])) {
                                candidate = hits[0];
                                valid = true;
                            }
                        }
                        else if (hits.Length == 2) {
                            hits[0].Z = target.Z;
                            hits[1].Z = target.Z;
                            Polyline3D onArc = new Polyline3D();
                            if (segment.ContainsPoint(hits[0])) {
                                onArc.Add(hits[0]);
                            }

                            if (segment.ContainsPoint(hits[1])) {
                                onArc.Add(hits[1]);
                            }

                            if (onArc.Count == 1) {
                                candidate = onArc[0];
                                valid = true;
                            }
                            else if (onArc.Count == 2) {
                                if (Point3DExtensions.Distance3D(onArc[0], target) < Point3DExtensions.Distance3D(onArc[1], target)) {
                                    candidate = onArc[0];
                                }
                                else {
                                    candidate = onArc[1];
                                }

                                valid = true;
                            }
                        }
                    }
                    else {
                        // For a straight segment, the foot of the perpendicular counts only if it
                        // lies on the segment.
                        candidate = new SlopeLine(segment.GetStartPoint(), segment.GetEndPoint()).ProjectPoint(target);
                        candidate.Z = target.Z;
                        valid = segment.ContainsPoint(candidate);
                    }

                    if (valid) {
                        double distance = Point3DExtensions.Distance3D(candidate, target);
                        if (distance < nearest) {
                            nearestPoint = candidate;
                            nearest = distance;
                        }
                    }
                }

                // With no valid projection, the target becomes the current startPoint.
                target = nearestPoint;
            }

            // shift is the old start minus the new one; the line from the target toward the
            // shifted end point is crossed with the contour, and the crossing nearest the target
            // is chosen.
            Vector3D shift = this.startPoint - target;
            this.startPoint = target;
            Point3D lineStart = new Point3D(target.X, target.Y, this.startPoint.Z);
            Point3D lineEnd = this.endPoint + new Vector3D(shift.X, shift.Y, this.startPoint.Z);
            List<Point3D> crossings = this.contour.ToPoints(new SlopeLine(lineStart, lineEnd));
            Point3D snapped = new Point3D();
            if (crossings.Count > 0) {
                snapped = crossings[0];
                double nearestCrossing = Point3DExtensions.Distance3D(snapped, lineStart);
                for (int i = 1; i < crossings.Count; i++) {
                    double distance = Point3DExtensions.Distance3D(crossings[i], lineStart);
                    if (distance < nearestCrossing) {
                        nearestCrossing = distance;
                        snapped = crossings[i];
                    }
                }
            }

            // MoveToPoint then places the block there; with no crossing, the default point is
            // passed.
            this.MoveToPoint(snapped);
            // A start point that differs from the target marks the block as modified and sends a
            // redraw notice; the method returns true in every case.
            if (this.startPoint != target) {
                this.isModified = true;
                this.NotifyRedrawn();
            }

            return true;
        }

        /// <summary>
        /// Applys a new Matrix3D to the object.
        /// </summary>
        protected override bool CanTransform(
        Matrix3D matrix) {
            // The matrix is applied to the contour segments, both points, the facets list and both
            // layers before the block relays out and passes the matrix to the base class.
            foreach (ArcSegment segment in this.contour) {
                segment.Transform(matrix);
            }

            this.startPoint = matrix.Transform(this.startPoint);
            this.endPoint = matrix.Transform(this.endPoint);

            foreach (Facet facet in this.facets) {
                facet.Transform(matrix);
            }

            this.topLayer.Transform(matrix);
            this.sideLayer.Transform(matrix);

            this.UpdateLayout();

            return base.CanTransform(matrix);
        }

        //
        //  File I/O
        //
        protected override void ReadCustomProperty(
                BinaryReader reader,
                string name, Document2 document) {
            // Each recognised property name reads into its matching field, and a name that matches
            // none reads nothing; the contour entry replaces the contour with a new one read
            // segment by segment.
            if (name == StringDecoder.DecryptString(428062916)) {
                this.width = reader.ReadDouble();
            }
            else
            if (name == StringDecoder.DecodeText(1401822783)) {
                this.depth = reader.ReadDouble();
            }
            else
            if (name == StringDecoder.DecodeString(1390533126)) {
                this.length = reader.ReadDouble();
            }
            else
            if (name == StringDecoder.DecryptString2(920046917)) {
                this.height = reader.ReadDouble();
            }
            else
            if (name == StringDecoder.DecryptString3(871140322)) {
                this.startPoint = BinaryExtensions.ReadPoint3D(reader);
            }
            else
            if (name == StringDecoder.DecryptString(428062917)) {
                this.endPoint = BinaryExtensions.ReadPoint3D(reader);
            }
            else
            if (name == StringDecoder.DecodeText(1401822768)) {
                this.followsContour = reader.ReadBoolean();
            }
            else
            if (name == StringDecoder.DecodeString(1390533121)) {
                this.offset = reader.ReadDouble();
            }
            else
            if (name == StringDecoder.DecryptString2(920046916)) {
                this.contour = new Polygon2();
                this.contour.ReadSegments(reader);
            }
        }

        /// <summary>
        /// Used to write the object's properties to a file.
        /// </summary>
        protected override void WriteExtra(BinaryWriter writer) {
            // Writes the named values, then a name string followed by the contour's segments,
            // which ReadCustomProperty reads back by name.
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595634), this.width);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533120), this.depth);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681472), this.length);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140321), this.height);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString4(978986994), this.startPoint);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeText(1401822769), this.endPoint);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659277), this.followsContour);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046919), this.offset);
            writer.Write(StringDecoder.ResolveCachedString(1265196992));
            this.contour.WriteSegments(writer);
        }

        internal static void WriteString(BinaryWriter writer, string text, int key1, int key2) {
            // Writes the text as a length-prefixed string.
            writer.Write(text);
        }

        internal static void DisposeObject(SlimDX.ComObject target, int key1, int key2) {
            // Disposes the given SlimDX object.
            target.Dispose();
        }

        internal static bool AssembliesDiffer(System.Reflection.Assembly first, System.Reflection.Assembly second, int key1, int key2) {
            // Returns true when the two assembly references differ.
            return first != second;
        }
    }

}
