/*
 * Keeps an ordered linked list of PathNode elements that belong to one CadObject owner, and pushes
 * layer-wide settings (fill color, a scale with its derived line weight, and a Section2 frame)
 * down to every child when those settings change. List operations and setters raise events so that
 * listeners can follow additions, removals, bulk changes and refreshes. A four-slot indexed
 * property surface (0 color, 1 lock, 2 scale, 3 frame) serves generic editors through GetProperty,
 * TrySetProperty and GetPropertyName. ReadFrom and WriteTo stream the layer as keyed records that
 * end in a terminator key. After loading, ReattachAll rebuilds parent links from stored ids with
 * FindById, which also searches the owner's other layers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    [System.Reflection.DefaultMember("Item")]
    public partial class Layer3 : LinkedList<PathNode>, IDisposable, BaseRecordSource, ICloneable
    {
        /// <summary>
        /// Returned by ToString. Setting it through Name raises Refreshed.
        /// </summary>
        private string name;
        /// <summary>
        /// Changing it through ApplyFillColor repaints enabled children. Clone and ReadFrom assign
        /// it directly, which leaves existing children untouched.
        /// </summary>
        private Color fillColor;
        private bool isVisible;
        private bool isLocked;
        private CadObject owner;
        /// <summary>
        /// OnRemoved checks this flag. AddRange clears it while detaching each node from its host
        /// canvas, so no Removed event is raised during that call.
        /// </summary>
        private bool notifyRemoval;
        /// <summary>
        /// Holds the value exposed as Opacity and passed to children by ApplyScale. The constructor
        /// starts it at 0.35.
        /// </summary>
        private double scale;
        /// <summary>
        /// Always derived from scale by ApplyScale as 1, 2 or 3, and passed to children together
        /// with scale.
        /// </summary>
        private double lineWeight;
        /// <summary>
        /// Section2 outline given to every child through SetOutline. Null means the children get no
        /// outline.
        /// </summary>
        private Section2 frame;
        /// <summary>
        /// Set from CadObject.NextIdentifier at construction. Clone copies it, so a clone reports
        /// the same ZOrder. ReadFrom overwrites it with the stored value.
        /// </summary>
        private int zOrder;
        /// <summary>
        /// Only filled by ReadFrom. WriteTo writes its text when it is not null.
        /// </summary>
        private object tag;
        /// <summary>
        /// ReadFrom sets it to the document being loaded before any keys are read.
        /// </summary>
        private Document2 pattern;

        /// <summary>
        /// Insert and ReattachAll raise Added. AddElement and CreateElement raise Replaced and
        /// Moved without changing the list. AddRange and ClearAll raise Changed once with the whole
        /// affected list.
        /// </summary>
        public event ShapeEventHandler Added;
        public event ShapeEventHandler Removed;
        public event ShapeEventHandler Moved;
        public event ShapeEventHandler Replaced;
        public event ShapeEventHandler Changed;
        public event EventHandler Invalidated;
        public event EventHandler Refreshed;
        public event EventHandler Loaded;

        public string Name {
            get { return name; }
            set {
                name = value;
                OnRefreshed(EventArgs.Empty);
            }
        }

        public Color FillColor {
            get { return fillColor; }
            set {
                // ApplyFillColor does nothing when the color is unchanged, but Refreshed is raised
                // either way.
                ApplyFillColor(value);
                OnRefreshed(EventArgs.Empty);
            }
        }

        public bool IsVisible {
            get { return isVisible; }
            set {
                isVisible = value;
                // The owner must be non-null here. Visibility also gates ResetPositions,
                // RefreshAll, ResetTransforms and Draw, so hidden layers skip that per-child work.
                owner.RaiseUpdated();
                OnInvalidated(EventArgs.Empty);
            }
        }

        public bool IsLocked {
            get { return isLocked; }
            set {
                isLocked = value;
                OnRefreshed(EventArgs.Empty);
            }
        }

        public BufferManager GetStyle()
        {
            // OnRefreshed checks this for null before using it.
            return owner.Style;
        }

        public CadObject Owner {
            get { return owner; }
        }

        public Rect3D Bounds3D {
            get {
                // The first child's box seeds the union. An empty layer yields Rect3D.Empty
                // instead of a box at the origin.
                if (Count > 0)
                {
                    Rect3D bb = First.Value.GetBounds3D();
                    var node = First.Next;
                    while (node != null)
                    {
                        bb.Union(node.Value.GetBounds3D());
                        node = node.Next;
                    }
                    return bb;
                }
                return Rect3D.Empty;
            }
        }

        public Section2 Frame {
            get { return frame; }
            set { SetFrame(value); }
        }

        public double Opacity {
            // Returns the raw scale value, for example 0.35 for a new layer.
            get { return scale; }
        }

        public int ZOrder {
            get { return zOrder; }
        }

        public Document2 Pattern {
            get { return pattern; }
            set { pattern = value; }
        }

        protected virtual void OnLoaded()
        {
            if (Loaded != null) Loaded(this, EventArgs.Empty);
        }

        protected virtual void OnAdded(ShapeEventArgs args)
        {
            if (Added != null) Added(this, args);
        }

        protected virtual void OnRemoved(ShapeEventArgs args)
        {
            // Removed is suppressed while notifyRemoval is false, even when handlers are attached.
            if (Removed != null && notifyRemoval) Removed(this, args);
        }

        protected virtual void OnReplaced(ShapeEventArgs args)
        {
            if (Replaced != null) Replaced(this, args);
        }

        protected virtual void OnMoved(ShapeEventArgs args)
        {
            if (Moved != null) Moved(this, args);
        }

        public void AddElement(PathNode node)
        {
            // Raises Replaced for the node without inserting it into this list.
            this.OnReplaced(new ShapeEventArgs(this, node, false));
        }

        public void CreateElement(PathNode node)
        {
            // Raises Moved for the node without inserting it into this list.
            this.OnMoved(new ShapeEventArgs(this, node, false));
        }

        protected virtual void OnChanged(ShapeEventArgs args)
        {
            if (Changed != null) Changed(this, args);
        }

        protected void OnInvalidated(EventArgs args)
        {
            if (Invalidated != null) Invalidated(this, args);
        }

        protected void OnRefreshed(EventArgs args)
        {
            if (GetStyle() != null)
            {
                var camera = GetStyle().Device2().Camera;
            }
            if (Refreshed != null) Refreshed(this, args);
        }

        /// <summary>
        /// Matches the id against each child's GetZOrder in this layer first. When searchAllLayers
        /// is true it then checks the owner's other layers, calling them with false so the search
        /// goes only one level deep. Returns null when nothing matches.
        /// </summary>
        public PathNode FindById(long id, bool searchAllLayers = true)
        {
            foreach (var n in this)
            {
                if (n.GetZOrder() == id)
                {
                    return n;
                }
            }
            if (searchAllLayers)
            {
                // Every entry in owner.Parts is cast to Layer3, so a part of any other type throws
                // InvalidCastException here.
                foreach (Layer3 layer in owner.Parts)
                {
                    // Skips this layer because it was already scanned above.
                    if (layer == this) continue;
                    PathNode found = layer.FindById(id, false);
                    if (found != null) return found;
                }
            }

            return null;
        }

        public Layer3(CadObject owner, string name)
        {
            this.owner = owner;
            this.name = name;
            // A new layer is visible and unlocked, and has no frame.
            isVisible = true;
            fillColor = StrokeRenderer.SelectNamedColor(184, 139);
            notifyRemoval = true;
            // The scale field starts at 0, so 0.35 differs and is applied, which gives lineWeight
            // 1 because 0.35 is below 0.7. The list is still empty, so no child receives it.
            ApplyScale(0.35);
            zOrder = CadObject.NextIdentifier();
        }

        public virtual void Dispose()
        {
            // Disposes each child but leaves it in the list.
            foreach (var x in this) x.Dispose();
        }

        public List<PathNode> ToList()
        {
            // Snapshot in list order. Later changes to the layer do not affect the returned list.
            var list = new List<PathNode>();
            foreach (var x in this) list.Add(x);
            return list;
        }

        public object Clone()
        {
            // Copies settings only. Children, tag, pattern and event handlers are not copied, and
            // the copy shares the same owner and frame instance. The constructor's fresh zOrder is
            // replaced by this layer's value.
            var copy = new Layer3(owner, name);
            copy.isVisible = isVisible;
            copy.fillColor = fillColor;
            copy.isLocked = isLocked;
            copy.scale = scale;
            copy.lineWeight = lineWeight;
            copy.frame = frame;
            copy.zOrder = zOrder;
            return copy;
        }

        public object CloneAs(string newName)
        {
            // Same as Clone except for the name passed to the constructor.
            var copy = new Layer3(owner, newName);
            copy.isVisible = isVisible;
            copy.fillColor = fillColor;
            copy.isLocked = isLocked;
            copy.scale = scale;
            copy.lineWeight = lineWeight;
            copy.frame = frame;
            copy.zOrder = zOrder;
            return copy;
        }

        public virtual int[] GetLinkIds()
        {
            // Returns the scale and frame indices {2, 3} only when the owner is a PanelBuilder.
            // Otherwise it returns an empty array.
            if (owner is PanelBuilder)
            {
                return new int[] { 2, 3 };
            }
            return new int[0];
        }

        public virtual int[] GetDefaultIds()
        {
            return new int[0];
        }

        /// <summary>
        /// Returns the value for one of the four indexed properties. Any other index yields null.
        /// </summary>
        public object GetProperty(int index)
        {
            switch (index)
            {
                case 0:
                    return fillColor;
                case 1:
                    return isLocked;
                case 2:
                    {
                        // Slot 0 holds the current scale formatted as text with a suffix, and
                        // slots 1 to 9 are fixed strings. TrySetProperty reads slot 0 back when
                        // the array is passed in.
                        var scales = new string[10];
                        scales[0] = scale.ToString(StringDecoder.DecryptString4(1188681453)) + StringDecoder.DecryptString4(1188681452);
                        scales[1] = StringDecoder.DecodeString(1390533520);
                        scales[2] = StringDecoder.DecodeText(1401823148);
                        scales[3] = StringDecoder.DecryptString(428063065);
                        scales[4] = StringDecoder.DecryptString3(871139946);
                        scales[5] = StringDecoder.DecryptString2(920046820);
                        scales[6] = StringDecoder.DecodeString(1390533523);
                        scales[7] = StringDecoder.DecodeText(1401823149);
                        scales[8] = StringDecoder.DecryptString(428063070);
                        scales[9] = StringDecoder.DecodeString3(1596659625);
                        return scales;
                    }
                case 3:
                    {
                        // Slot 0 is reserved for the current frame name, so three sections give an
                        // array of four names, with sections in slots 1 to 3.
                        var names = new string[SectionList.Instance.Count + 1];
                        for (int i = 1; i < names.Length; i++)
                        {
                            names[i] = SectionList.Instance[i - 1].Name();
                        }
                        // When no section with the default name exists, the null BuildSections
                        // returns is dereferenced here.
                        if (frame != null)
                            names[0] = frame.Name();
                        else
                            names[0] = SectionList.Instance.BuildSections(StringDecoder.DecodeString4(978986577)).Name();
                        return names;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Labels for indices 0 to 3. Any other index gets a single fallback label.
        /// </summary>
        public string GetPropertyName(int index)
        {
            switch (index)
            {
                case 0: return StringDecoder.DecodeString3(1596659243);
                case 1: return StringDecoder.DecodeString4(978986576);
                case 2: return StringDecoder.DecryptString4(1188681455);
                case 3: return StringDecoder.DecodeString2(417595677);
                default: return StringDecoder.ResolveCachedString(1265196957);
            }
        }

        public int GetPointCount()
        {
            // Matches the four property indices 0 to 3 handled by GetProperty and TrySetProperty.
            return 4;
        }

        /// <summary>
        /// Returns true for every index, including unknown ones, which change nothing.
        /// </summary>
        public bool TrySetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // A string is converted with ObjectConverter.ToColor. Any value that is
                    // neither a string nor a Color throws InvalidCastException at the cast below.
                    if (value is string)
                        FillColor = ObjectConverter.ToColor(value);
                    else
                        FillColor = (Color)value;
                    break;
                case 1:
                    // Sets the field directly instead of going through IsLocked, but raises the
                    // same Refreshed event.
                    isLocked = (bool)value;
                    OnRefreshed(EventArgs.Empty);
                    break;
                case 2:
                    {
                        // A value that is not an array leaves the scale unchanged, yet Refreshed
                        // is still raised.
                        double newScale = scale;
                        if (value is Array)
                        {
                            string text = (string)((Array)value).GetValue(0);
                            // Keeps only the text before a separator, then parses it with 0 as
                            // fallback. For example, a parsed 0.7 gives lineWeight 2, and
                            // unparsable text gives scale 0 and lineWeight 1.
                            text = StringExtensions2.TakeBefore(text, StringDecoder.DecodeString4(978986992));
                            newScale = ValueConverter.ToDouble(text, 0d);
                        }
                        ApplyScale(newScale);
                        OnRefreshed(EventArgs.Empty);
                        break;
                    }
                case 3:
                    {
                        // Expects an array whose element 0 is a string, as produced by GetProperty
                        // index 3. Other shapes throw on the casts.
                        string frameName = (string)((Array)value).GetValue(0);
                        SetFrameByName(frameName);
                        OnRefreshed(EventArgs.Empty);
                        break;
                    }
            }
            return true;
        }

        public bool CanGroup()
        {
            // Exposed as IFontProvider.IsModified, so that call always reports false.
            return false;
        }

        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        private void ApplyFillColor(Color color)
        {
            // Repeating the current color does not mark the owner changed or touch any child.
            if (fillColor != color)
            {
                // The owner is flagged first, and the field is updated before the loop so the
                // layer already reports the new color while children change.
                owner.OrderChanged = true;
                fillColor = color;
                // Updates are resumed for the child loop and suspended again afterwards, then
                // RaiseUpdated signals the change once.
                owner.ResumeUpdates();
                foreach (PathNode n in this)
                {
                    // Disabled children keep their own color.
                    if (n.GetEnabled()) n.SetFillColor(color);
                }
                owner.SuspendUpdates();
                owner.RaiseUpdated();
            }
        }

        public void ResetPositions()
        {
            // Calls Render on each child only while the layer is visible.
            if (isVisible)
            {
                foreach (var x in this) x.Render();
            }
        }

        public void RefreshAll()
        {
            // Calls Update on each child only while the layer is visible.
            if (isVisible)
            {
                foreach (var x in this) x.Update();
            }
        }

        public void ResetTransforms()
        {
            // Calls Flush on each child only while the layer is visible.
            if (isVisible)
            {
                foreach (var x in this) x.Flush();
            }
        }

        public Rect Bounds {
            get
            {
                // Unions the children's layout bounds. For example, (0,0,10,10) and (20,5,5,5)
                // give (0,0,25,10). An empty layer yields Rect.Empty.
                if (Count > 0)
                {
                    var rt = First.Value.GetLayoutBounds();
                    var node = First.Next;
                    while (node != null)
                    {
                        rt.Union(node.Value.GetLayoutBounds());
                        node = node.Next;
                    }
                    return rt;
                }
                else
                {
                    return Rect.Empty;
                }
            }
        }

        public void DetachAll()
        {
            // Calls Initialize on each child. The children stay in the list.
            foreach (var x in this) x.Initialize();
        }

        //子を追加します
        public void Insert(PathNode node)
        {
            // Appends at the end, so later inserts come after earlier ones in Draw and WriteTo.
            // Duct nodes get a fixed weight 1 and scale 0.35 and a section looked up by a fixed
            // name. Every other node takes the layer's current weight, scale and frame.
            owner.OrderChanged = true;
            this.AddLast(node);
            if (node.GetAnchor() == ShapeKind.Duct)
            {
                node.SetScale(1d, 0.35);
                node.SetOutline(SectionList.Instance.BuildSections(StringDecoder.DecodeString(1390533522)));
            }
            else
            {
                node.SetScale(lineWeight, scale);
                node.SetOutline(frame);
            }
            this.OnAdded(new ShapeEventArgs(this, node, false));
        }

        public void Detach(PathNode obj)
        {
            // Unlinks in both directions: the removed node loses its parent and pending parent,
            // and those neighbours drop their links back to it, so no node keeps pointing at a
            // detached element.
            owner.OrderChanged = true;
            this.Remove(obj);
            var prev = obj.GetParent();
            var next = obj.GetPendingParent();
            obj.SetParent(null);
            obj.SetPendingParent(null);
            if (prev != null) prev.SetPendingParent(null);
            if (next != null) next.SetParent(null);

            // Removed is raised while the node still has its host canvas, which is cleared only
            // afterwards.
            this.OnRemoved(new ShapeEventArgs(this, obj, false));
            obj.ApplyHostCanvas(null);
        }

        /// <summary>
        /// Removes every node in objs from this layer with the same unlinking as Detach.
        /// LinkedList.Remove returns false for a node not in the list, so such nodes are still
        /// unlinked without an error.
        /// </summary>
        public void AddRange(List<PathNode> objs)
        {
            owner.OrderChanged = true;
            foreach (var obj in objs)
            {
                this.Remove(obj);
                var prev = obj.GetParent();
                var next = obj.GetPendingParent();
                obj.SetParent(null);
                obj.SetPendingParent(null);
                // While the host canvas is cleared, any OnRemoved call raises nothing. A single
                // Changed event with the whole list follows the loop in place of per-node events.
                notifyRemoval = false;
                obj.ApplyHostCanvas(null);
                notifyRemoval = true;
                if (prev != null) prev.SetPendingParent(null);
                if (next != null) next.SetParent(null);
            }
            this.OnChanged(new ShapeEventArgs(objs));
        }

        public void ClearAll()
        {
            owner.OrderChanged = true;
            // Snapshot taken before removal, because the list is emptied below and the Changed
            // event must still carry every removed node.
            var copyList = new List<PathNode>(this);

            while (Count > 0)
            {
                // Always takes the current first node, since removing while enumerating the list
                // would be invalid.
                var p = First.Value;
                Remove(p);
                var prev = p.GetParent();
                var next = p.GetPendingParent();
                p.SetParent(null);
                p.SetPendingParent(null);
                p.ApplyHostCanvas(null);
                if (prev != null) prev.SetPendingParent(null);
                if (next != null) next.SetParent(null);
            }
            // No Removed event is raised per node. The owner update comes first, then one Changed
            // event.
            owner.RaiseUpdated();
            this.OnChanged(new ShapeEventArgs(copyList));
        }

        public override string ToString()
        {
            return name;
        }

        public void ReadFrom(BinaryReader reader, Document2 document)
        {
            pattern = document;

            // Reads key strings until one of two terminator keys appears. Each recognised key is
            // followed by its value in the stream.
            string key = reader.ReadString();
            while (key != StringDecoder.DecryptString2(920046971) && key != StringDecoder.DecodeString3(1596659626))
            {
                if (key == StringDecoder.DecodeString(1390533197))
                {
                    this.name = reader.ReadString();
                }
                else if (key == StringDecoder.DecryptString2(920046890))
                {
                    // Assigned directly, so no child is recoloured and no event is raised.
                    fillColor = BinaryExtensions.ReadColor(reader);
                }
                else if (key == StringDecoder.DecryptString3(871139945))
                {
                    isVisible = reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecryptString(428063071))
                {
                    this.isLocked = reader.ReadBoolean();
                }
                else if (key == StringDecoder.DecodeText(1401823150))
                {
                    // Goes through ApplyScale, so lineWeight is recomputed from the stored scale.
                    this.ApplyScale(reader.ReadDouble());
                }
                else if (key == StringDecoder.DecodeString(1390533517))
                {
                    zOrder = reader.ReadInt32();
                }
                else if (key == StringDecoder.DecryptString2(920046823))
                {
                    tag = reader.ReadString();
                }
                else if (key == StringDecoder.DecryptString3(871139944))
                {
                    // The count is followed by that many records, each made of a ShapeKind as
                    // Int32 and then the node's own data.
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        // CreateShape returns null for an unrecognised kind, and then no node data
                        // is read for that entry.
                        PathNode node = this.CreateShape((ShapeKind)reader.ReadInt32());
                        if (node != null)
                        {
                            node.Deserialize(reader, document);
                            // Nodes are attached by ApplyHostCanvas instead of Insert, so Added is
                            // not raised here. Parent links are restored later by ReattachAll.
                            node.ApplyHostCanvas(this);
                            this.OnLoaded();
                        }
                        // Runs DispatcherPump.DoEvents after every entry, whether or not a node
                        // was created.
                        DispatcherPump.DoEvents();
                    }
                }
                else if (key == StringDecoder.DecryptString(428063068))
                {
                    // A saved frame is matched to the shared SectionList by name. When the
                    // name already exists, the existing instance is used and the stored definition
                    // is dropped, so two layers naming the same section share one object.
                    var section = new Section2();
                    section.Read(reader);
                    if (SectionList.Instance.BuildSections(section.Name()) == null)
                    {
                        SectionList.Instance.Add(section);
                        this.SetFrame(section);
                    }
                    else
                    {
                        this.SetFrame(SectionList.Instance.BuildSections(section.Name()));
                    }
                }
                key = reader.ReadString();
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            // Writes name, color, visibility, lock, scale and zOrder as named values, then the
            // optional tag and frame, then the elements.
            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString4(1188681454), this.name);
            BinaryExtensions.WriteNamedColor(writer, StringDecoder.DecryptString3(871140047), fillColor);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986583), isVisible);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401823151), this.isLocked);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659571), scale);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920046822), zOrder);
            if (tag != null)
            {
                writer.Write(tag.ToString());
            }

            // A frame is written as a key string followed by the Section2 data, and is omitted
            // when there is none.
            if (frame != null)
            {
                writer.Write(StringDecoder.DecryptString2(920046817));
                frame.Write(writer);
            }
            // Each element is written as its ShapeKind as an int followed by its own serialized
            // data, the same layout ReadFrom's element branch reads.
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659627), Count);
            foreach (var x in this)
            {
                writer.Write((int)x.GetAnchor());
                x.Serialize(writer);
                DispatcherPump.DoEvents();
            }
            // Terminator key that ends the record loop when the layer is read back.
            writer.Write(StringDecoder.DecodeText(1401823136));
        }

        public void ReattachAll()
        {
            // First pass: resolves stored parent and pending ids, where a negative id means no
            // link. FindById also searches the owner's other layers, so those layers must already
            // hold their nodes, and an id found nowhere sets the link to null.
            foreach (PathNode n in this)
            {
                if (n.GetParentZOrder() >= 0)
                {
                    n.SetParent(FindById(n.GetParentZOrder(), true));
                }
                if (n.GetPendingZOrder() >= 0)
                {
                    n.SetPendingParent(FindById(n.GetPendingZOrder(), true));
                }
            }
            // Second pass: raises Added for every node only after all links are set, so handlers
            // see complete links.
            foreach (PathNode n in this)
            {
                this.OnAdded(new ShapeEventArgs(this, n, false));
            }
        }

        /// <summary>
        /// Builds an empty node for a stored kind, using the owner's Style. Composite and Resource
        /// cast the owner to PanelBuilder and throw InvalidCastException for any other owner. An
        /// unknown kind returns null.
        /// </summary>
        private PathNode CreateShape(ShapeKind kind)
        {
            switch (kind)
            {
                case ShapeKind.Connector: return new ConnectorShape(StringDecoder.ResolveCachedString(1265196957), owner.Style, true);
                case ShapeKind.Sweep: return new SweepShape(StringDecoder.DecryptString2(920046895), owner.Style, true);
                case ShapeKind.Path: return new PathShape(StringDecoder.DecodeString4(978986909), owner.Style, true);
                case ShapeKind.Arc: return new ArcNode(StringDecoder.DecodeText(1401822842), owner.Style, true);
                case ShapeKind.Ball: return new BallNode(StringDecoder.DecodeString3(1596659218), owner.Style, true);
                case ShapeKind.EllipticArc: return new EllipseNode(StringDecoder.DecryptString4(1188681552), owner.Style, true);
                case ShapeKind.Spline: return new SplineNode(StringDecoder.DecryptString3(871140242), owner.Style, true);
                case ShapeKind.Text:
                    // The Text kind maps to TextElement when Document2.FormatVersion is 2002 or
                    // higher, and to NativeOutline otherwise.
                    if (Document2.FormatVersion >= 2002u)
                        return new TextElement(StringDecoder.DecodeString3(1596659218), owner.Style, true);
                    return new NativeOutline(StringDecoder.DecryptString2(920046895), owner.Style, true);
                case ShapeKind.Outline: return new NativeOutline(StringDecoder.DecodeText(1401822842), owner.Style, true);
                case ShapeKind.Composite: return new CompositeShape2(StringDecoder.DecodeString3(1596659218), owner.Style, ((PanelBuilder)owner).GetRenderer(), true);
                case ShapeKind.Group: return new GroupNode(StringDecoder.DecodeString4(978986909), owner.Style, true);
                case ShapeKind.Mesh: return new MeshGroup(StringDecoder.DecryptString3(871140242), owner.Style, true);
                case ShapeKind.Measure: return new MeasureAnnotation(StringDecoder.DecryptString4(1188681552), owner.Style, true);
                case ShapeKind.Folder: return new RadialDimension(StringDecoder.DecodeString(1390533207), owner.Style, true);
                case ShapeKind.Duct: return new DuctSegment(StringDecoder.DecryptString(428062858), owner.Style, true);
                case ShapeKind.AngularDimension: return new AngleDimensionNode(StringDecoder.DecodeString2(417595552), owner.Style, true);
                case ShapeKind.ShapeGroup: return new PathGroup(StringDecoder.ResolveCachedString(1265196957), owner.Style, true);
                case ShapeKind.Sketch: return new Sketch(StringDecoder.DecryptString2(920046895), owner.Style, true);
                case ShapeKind.Resource: return new ResourceDisposer(StringDecoder.DecryptString3(871140242), owner.Style, ((PanelBuilder)owner).GetRenderer(), true);
                case ShapeKind.Contour: return new ContourSet(StringDecoder.DecodeString2(417595552), owner.Style, true);
                default: return null;
            }
        }

        /// <summary>
        /// The same kind mapping as CreateShape, but it takes style and factory from the caller.
        /// The factory is used only for Composite and Resource and may be null.
        /// </summary>
        public static PathNode Create(ShapeKind kind, BufferManager style, BufferFactory factory = null)
        {
            switch (kind)
            {
                case ShapeKind.Connector: return new ConnectorShape(StringDecoder.DecodeString(1390533207), style, true);
                case ShapeKind.Sweep: return new SweepShape(StringDecoder.DecodeString2(417595552), style, true);
                case ShapeKind.Path: return new PathShape(StringDecoder.DecryptString2(920046895), style, true);
                case ShapeKind.Arc: return new ArcNode(StringDecoder.ResolveCachedString(1265196957), style, true);
                case ShapeKind.Ball: return new BallNode(StringDecoder.DecryptString(428062858), style, true);
                case ShapeKind.EllipticArc: return new EllipseNode(StringDecoder.DecodeText(1401822842), style, true);
                case ShapeKind.Spline: return new SplineNode(StringDecoder.DecodeString3(1596659218), style, true);
                case ShapeKind.Text:
                    if (Document2.FormatVersion >= 2002u)
                        return new TextElement(StringDecoder.DecryptString(428062858), style, true);
                    return new NativeOutline(StringDecoder.DecodeString2(417595552), style, true);
                case ShapeKind.Outline: return new NativeOutline(StringDecoder.ResolveCachedString(1265196957), style, true);
                case ShapeKind.Composite: return new CompositeShape2(StringDecoder.DecryptString(428062858), style, factory, true);
                case ShapeKind.Group: return new GroupNode(StringDecoder.DecryptString2(920046895), style, true);
                case ShapeKind.Mesh: return new MeshGroup(StringDecoder.DecodeString3(1596659218), style, true);
                case ShapeKind.Measure: return new MeasureAnnotation(StringDecoder.DecodeText(1401822842), style, true);
                case ShapeKind.Folder: return new RadialDimension(StringDecoder.DecodeString4(978986909), style, true);
                case ShapeKind.Duct: return new DuctSegment(StringDecoder.DecryptString4(1188681552), style, true);
                case ShapeKind.AngularDimension: return new AngleDimensionNode(StringDecoder.DecryptString3(871140242), style, true);
                case ShapeKind.ShapeGroup: return new PathGroup(StringDecoder.DecodeString(1390533207), style, true);
                case ShapeKind.Sketch: return new Sketch(StringDecoder.DecodeString2(417595552), style, true);
                case ShapeKind.Resource: return new ResourceDisposer(StringDecoder.DecodeString(1390533207), style, factory, true);
                case ShapeKind.Contour: return new ContourSet(StringDecoder.DecryptString3(871140242), style, true);
                default: return null;
            }
        }

        /// <summary>
        /// オブジェクト一覧を描く
        /// </summary>
        public void Draw(XGraphics g, double drawScale, Rect boundingView)
        {
            // Draws each child in list order with the owner's Unit, and draws nothing while the
            // layer is hidden.
            if (isVisible)
            {
                foreach (var x in this)
                    x.Draw(g, owner.Unit, drawScale, boundingView);
            }
        }

        private void ApplyScale(double newScale)
        {
            // Passing the current value does nothing. Thresholds: below 0.7 gives weight 1, 0.7 up
            // to 1.4 gives 2, 1.4 and above gives 3. For example, 1.0 gives 2 and 1.4 gives 3.
            if (scale != newScale)
            {
                scale = newScale;
                lineWeight = 1d;
                if (newScale >= 0.7) lineWeight = 2d;
                if (newScale >= 1.4) lineWeight = 3d;

                foreach (var n in this)
                {
                    n.SetScale(lineWeight, newScale);
                }
            }
        }

        private void SetFrameByName(string frameName)
        {
            Section2 section = null;
            // One reserved name means no frame. Any other name is looked up in SectionList, and an
            // unknown name also yields null, which clears the children's outlines.
            if (frameName != StringDecoder.DecodeString3(1596659628))
            {
                section = SectionList.Instance.BuildSections(frameName);
            }
            this.SetFrame(section);
        }

        private void SetFrame(Section2 newFrame)
        {
            // Children are updated only when the frame instance changes. Setting the same instance
            // again leaves them untouched.
            if (newFrame != frame)
            {
                if (newFrame == null)
                {
                    foreach (var x in this) x.SetOutline(null);
                }
                else
                {
                    foreach (var x in this) x.SetOutline(newFrame);
                }
            }
            frame = newFrame;
        }

        /// <summary>
        /// Explicit IFontProvider members delegate to the public methods: SetValue to
        /// TrySetProperty, GetValue to GetProperty, GetLabel to GetPropertyName, GetCount to
        /// GetPointCount, IsModified to CanGroup, GetIndexList to GetLinkIds, and FormatHelper to
        /// GetDefaultIds.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TrySetProperty(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetProperty(index); }
        string IFontProvider.GetLabel(int index) { return this.GetPropertyName(index); }
        int IFontProvider.GetCount() { return this.GetPointCount(); }
        bool IFontProvider.IsModified() { return this.CanGroup(); }
        int[] IFontProvider.GetIndexList() { return this.GetLinkIds(); }
        int[] IFontProvider.FormatHelper() { return this.GetDefaultIds(); }
    }
}
