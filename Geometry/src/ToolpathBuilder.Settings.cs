/*
 * Applies parameter edits to a ToolpathBuilder and keeps its tracked shapes in step with their
 * renderers. TrySetParam maps a numeric index to one setting and checks the incoming value. It
 * stores the value only when it differs from the current one, and for settings that change
 * geometry it flags bounds and dirty state and calls Rebuild. ApplyHandles resets tracking: it
 * unsubscribes from old renderers, adds each shape to Layers while building segments from its
 * edges, subscribes to each distinct renderer, and picks Contour or Outline mode. The three event
 * handlers prune Layers and rebuild segments, and OnEditBegin stacks layer views along Z and
 * pushes annotations to the material view.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;

    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// Indices 0 to 24 are handled here and any other index goes to the base class; cases 1, 3,
        /// 16 and 24 return true on every path, and every other case handled here returns false.
        /// </summary>
        public override bool TrySetParam(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // The value must be a string array; only its first element is parsed.
                    var newMode = this.ParseMode(((string[])value)[0]);
                    // An unchanged mode returns early, so neither the Contour setup below nor
                    // UpdateLinks runs.
                    if (newMode == this.mode)
                    {
                        return false;
                    }
                    this.mode = newMode;
                    // Only a switch into Contour reruns OnCreated and RebuildLayers; switching to
                    // any other mode just refreshes links.
                    if (this.mode == EngraveMode.Contour)
                    {
                        this.OnCreated();
                        this.RebuildLayers();
                    }
                    this.UpdateLinks();
                    return false;
                case 1:
                    // Only the first element of the array is read; a null entry leaves the method
                    // unchanged.
                    var methodText = (string)((Array)value).GetValue(0);
                    if (methodText == null)
                    {
                        return true;
                    }
                    // Text that fails the Drill2.MatchesName check is ignored rather than parsed.
                    if (!Drill2.MatchesName(methodText, StringDecoder.DecodeString2(673209530), 416, 391))
                    {
                        return true;
                    }
                    var method = this.ParseDirection(methodText);
                    if (method == this.engraveMethod)
                    {
                        return true;
                    }
                    this.engraveMethod = method;
                    // A new direction changes the bounds, so the flag is raised before Rebuild.
                    this.boundsChanged = true;
                    this.Rebuild();
                    return true;
                case 2:
                    this.IsFilled2 = (bool)value;
                    return false;
                case 3:
                    this.IsClosed2 = (bool)value;
                    return true;
                case 4:
                    this.IsMirrored = (bool)value;
                    this.isDirty = true;
                    // Layer visibility is the inverse of IsMirrored: turning mirroring on hides
                    // every layer in Layers2. The element is marked dirty but not rebuilt.
                    foreach (var layer in this.Layers2)
                    {
                        layer.ApplyVisibility(!this.IsMirrored);
                    }
                    return false;
                case 5:
                    // Math.Abs turns a negative entry into its magnitude, so -30 is stored as 30.
                    var angle = Math.Abs(ValueConverter2.ToDouble(value, this.Angle));
                    if (angle >= 0 && angle != this.Angle)
                    {
                        this.Angle = angle;
                    }
                    return false;
                case 6:
                    // Zero is rejected; -2.5 becomes 2.5 and is stored if it differs from the
                    // current depth.
                    var depth = Math.Abs(ValueConverter2.ToDouble(value, this.Depth3));
                    if (depth > 0 && depth != this.Depth3)
                    {
                        this.Depth3 = depth;
                    }
                    return false;
                case 7:
                    // Width, height and pitch share one pattern: a strictly positive magnitude
                    // that differs from the current value is stored, then bounds and dirty flags
                    // are set and the path is rebuilt.
                    var width = Math.Abs(LayoutBase.ToDouble(value, this.Width));
                    if (width > 0 && width != this.Width)
                    {
                        this.Width = width;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 8:
                    var height = Math.Abs(LayoutBase.ToDouble(value, this.Height));
                    if (height > 0 && height != this.Height)
                    {
                        this.Height = height;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 9:
                    var pitch = Math.Abs(LayoutBase.ToDouble(value, this.Pitch));
                    if (pitch > 0 && pitch != this.Pitch)
                    {
                        this.Pitch = pitch;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 10:
                    // Origin coordinates are not made absolute, so negative values and zero are
                    // accepted as long as they differ from the current one.
                    var x = LayoutBase.ToDouble(value, this.origin.X);
                    if (x != this.origin.X)
                    {
                        this.origin.X = x;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 11:
                    var y = LayoutBase.ToDouble(value, this.origin.Y);
                    if (y != this.origin.Y)
                    {
                        this.origin.Y = y;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 12:
                    var z = LayoutBase.ToDouble(value, this.origin.Z);
                    if (z != this.origin.Z)
                    {
                        this.origin.Z = z;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 13:
                    // Validated like case 1, but every path here returns false.
                    var alignmentText = (string)((Array)value).GetValue(0);
                    if (alignmentText == null)
                    {
                        return false;
                    }
                    if (!Drill2.MatchesName(alignmentText, StringDecoder.DecodeString(1266591437), 651, 684))
                    {
                        return false;
                    }
                    var alignment = this.ParseAlignment(alignmentText);
                    if (alignment == this.Alignment)
                    {
                        return false;
                    }
                    this.Alignment = alignment;
                    this.boundsChanged = true;
                    this.Rebuild();
                    return false;
                case 14:
                    // Tolerance and feed have no sign or range check; any differing value is
                    // stored and triggers a rebuild.
                    var tolerance = LayoutBase.ToDouble(value, this.Tolerance);
                    if (tolerance != this.Tolerance)
                    {
                        this.Tolerance = tolerance;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 15:
                    var feed = LayoutBase.ToDouble(value, this.Feed);
                    if (feed != this.Feed)
                    {
                        this.Feed = feed;
                        this.boundsChanged = true;
                        this.isDirty = true;
                        this.Rebuild();
                    }
                    return false;
                case 16:
                    this.IsEnabled = (bool)value;
                    return true;
                case 17:
                    this.HasBorder = (bool)value;
                    // Border, hatch and two-sided flags only refresh links and do not rebuild
                    // geometry.
                    this.UpdateLinks();
                    return false;
                case 18:
                    this.IsHatched = (bool)value;
                    this.UpdateLinks();
                    return false;
                case 19:
                    this.IsTwoSided = (bool)value;
                    this.UpdateLinks();
                    return false;
                case 20:
                    // The magnitude must lie in (0, 100]: -40 becomes 40 and is kept, while 150 is
                    // dropped. UpdateLinks runs either way.
                    var overlap = Math.Abs(ValueConverter2.ToDouble(value, this.Overlap));
                    if (overlap > 0 && overlap <= 100)
                    {
                        this.Overlap = overlap;
                    }
                    this.UpdateLinks();
                    return false;
                case 21:
                    // Repeat takes the integer magnitude; zero leaves the current count.
                    var repeat = Math.Abs(ValueConverter2.ToInt32(value, this.Repeat));
                    if (repeat > 0)
                    {
                        this.Repeat = repeat;
                    }
                    return false;
                case 22:
                    var speed = Math.Abs(ValueConverter2.ToDouble(value, this.Speed));
                    if (speed > 0)
                    {
                        this.Speed = speed;
                    }
                    return false;
                case 23:
                    // The first element is compared as text with two localized resource strings;
                    // any text matching neither sets the corner to End.
                    var cornerText = ((Array)value).GetValue(0).ToString();
                    if (cornerText == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591309)))
                    {
                        this.Corner = AlignMode.Middle;
                    }
                    else if (cornerText == Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167284)))
                    {
                        this.Corner = AlignMode.Start;
                    }
                    else
                    {
                        this.Corner = AlignMode.End;
                    }
                    return false;
                case 24:
                    this.IsSelected2 = (bool)value;
                    return true;
                default:
                    return base.TrySetParam(index, value);
            }
        }

        /// <summary>
        /// DetachHandles must run first so Cuts is empty before RebuildHandles subscribes again;
        /// otherwise renderers would keep old handlers. Layers itself is not cleared, so shapes
        /// added earlier stay and are subscribed again too.
        /// </summary>
        public override void ApplyHandles(List<Shape2> shapes)
        {
            this.DetachHandles();
            this.isPreview = false;
            foreach (var shape in shapes)
            {
                this.AddShapeTree(shape);
                if (shape.GetEdges().Count > 0)
                {
                    this.isPreview = true;
                }
            }
            this.RebuildHandles();
            // The mode is assigned directly here, so the OnCreated, RebuildLayers and UpdateLinks
            // steps that TrySetParam runs on a mode change do not happen.
            if (this.isPreview == true)
            {
                this.mode = EngraveMode.Contour;
            }
            else
            {
                this.mode = EngraveMode.Outline;
            }
            this.IsSelected = true;
        }

        /// <summary>
        /// A shape already in Layers is skipped, so its segments are never built twice. isPreview
        /// is only ever set here, never cleared.
        /// </summary>
        public void AddShapeTree(Shape2 shape)
        {
            if (this.Layers.Contains(shape))
            {
                return;
            }
            this.Layers.Add(shape);
            this.BuildSegment(shape.GetEdges());
            if (shape.GetEdges().Count > 0)
            {
                this.isPreview = true;
            }
        }

        /// <summary>
        /// Subscribes every shape in Layers, including shapes kept from earlier calls.
        /// </summary>
        void RebuildHandles()
        {
            foreach (var shape in this.Layers)
            {
                this.SubscribeShape(shape);
            }
        }
        
        /// <summary>
        /// Removes the same three handlers that SubscribeShape adds, from every renderer in Cuts,
        /// then empties Cuts.
        /// </summary>
        void DetachHandles()
        {
            foreach (var group in this.Cuts)
            {
                group.RemoveModifiedHandler(this.OnShapesRemoved);
                group.RemoveMovedHandler(this.OnShapeAdded);
                group.RemoveResizedHandler(this.OnShapeChanged);
            }
            this.Cuts.Clear();
        }

        /// <summary>
        /// Shapes that are null or lack a renderer are skipped, and a renderer already in Cuts is
        /// not subscribed again, so a renderer shared by several shapes gets one set of handlers.
        /// Its modified, moved and resized events go to OnShapesRemoved, OnShapeAdded and
        /// OnShapeChanged.
        /// </summary>
        void SubscribeShape(Shape2 shape)
        {
            if (shape == null)
            {
                return;
            }
            if (shape.Renderer() == null)
            {
                return;
            }
            if (this.Cuts.Contains(shape.Renderer()))
            {
                return;
            }

            var group = shape.Renderer();
            this.Cuts.Add(group);
            group.AddModifiedHandler(this.OnShapesRemoved);
            group.AddMovedHandler(this.OnShapeAdded);
            group.AddResizedHandler(this.OnShapeChanged);
        }

        /// <summary>
        /// Runs on a renderer's modified event and acts only when the event target is a tracked
        /// shape.
        /// </summary>
        void OnShapesRemoved(object sender, EntityEventArgs e)
        {
            if (this.Layers.Contains(e.Target()))
            {
                this.Layers.Remove(e.Target());
                // Cuts2 is emptied and segments are rebuilt from the shapes still in Layers, so
                // none of the removed shape's segments remain.
                this.Cuts2.Clear();
                foreach (var shape in this.Layers)
                {
                    this.BuildSegment(shape.GetEdges());
                }
                // With no shapes left, the element takes itself out of Stroke2, and RebuildLayers
                // still runs afterwards.
                if (this.Layers.Count == 0)
                {
                    base.Stroke2().Remove(this);
                }
                this.RebuildLayers();
            }
        }

        /// <summary>
        /// Runs on a renderer's moved event. A tracked target makes the element remove itself from
        /// Stroke2 and leaves Layers unchanged.
        /// </summary>
        void OnShapeAdded(object sender, EntityEventArgs e)
        {
            if (e.Target() == null)
            {
                return;
            }
            if (this.Layers.Contains(e.Target()))
            {
                base.Stroke2().Remove(this);
            }
        }

        /// <summary>
        /// Runs on a renderer's resized event, which carries a collection of entities; every
        /// tracked one is removed from Layers.
        /// </summary>
        void OnShapeChanged(object sender, EntityEventArgs e)
        {
            if (e.Entities() == null)
            {
                return;
            }
            var removed = false;
            foreach (var shape in e.Entities())
            {
                if (this.Layers.Contains(shape))
                {
                    this.Layers.Remove(shape);
                    removed = true;
                }
            }
            // Segments and layers are rebuilt only when at least one shape was actually removed.
            if (removed == true)
            {
                this.Cuts2.Clear();
                foreach (var remaining in this.Layers)
                {
                    this.BuildSegment(remaining.GetEdges());
                }
                if (this.Layers.Count == 0)
                {
                    base.Stroke2().Remove(this);
                }
                this.RebuildLayers();
            }
        }

        public override void OnEditBegin()
        {
            // Work is skipped unless the element is both visible and dirty; isDirty is not reset
            // here.
            if (this.IsVisible && this.IsDirty)
            {
                var offset = 0.0;
                // Layers are stacked along Z at a running offset: sizes 2, 3 and 1 place the views
                // at offsets 0, 2 and 5.
                foreach (var layer in this.Layers2)
                {
                    layer.UpdateView(0, 0, offset);
                    offset += layer.GetSizeZ();
                }
                // The current auto-refresh setting is saved and turned off while each annotation's
                // topology is set, then restored to the saved value rather than forced on.
                var autoRefresh = this.Material.GetView().GetAutoRefresh();
                this.Material.GetView().SetAutoRefresh(false);
                foreach (var slot in this.Annotations)
                {
                    this.Material.SetTopology(slot, this.Material.GetView().CurrentLayer());
                }
                this.Material.GetView().SetAutoRefresh(autoRefresh);
            }
        }
    }
}
