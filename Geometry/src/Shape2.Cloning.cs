/*
 * Cloning, copying and serialization for Shape2, plus helpers for layout, bounds, fonts, points
 * and joining child shapes into polylines and arc paths. Both clone methods get their target from
 * the overridable CreateInstance and copy fields into it; CloneWithOptions then activates it
 * through Commit, while Clone2 leaves it inactive. Serialize round-trips this shape through an
 * in-memory binary stream into a subclass-supplied snapshot. Enabled, Bounds, ClipRect,
 * ScaleFactor and Annotations are shared state: Commit enables the shape, and UpdateLayout,
 * Invalidate2 and TryUpdate's redraw act only on enabled shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    public partial class Shape2 : IDisposable, ICloneable, ItemNode
    {
        /// <summary>
        /// Copies the visual state into the instance from CreateInstance(true) and calls Commit, so
        /// the clone is returned enabled with its geometry and MarginRect refreshed. The anchor,
        /// linkedEnd, column and endIndex links are copied only when isLayerProto is true.
        /// </summary>
        public object CloneWithOptions(bool isLayerProto)
        {
            // The base CreateInstance returns the current object, so subclasses supply the
            // separate instance by overriding it.
            Shape2 c = (Shape2)CreateInstance(true);
            c.IsSelected = IsSelected;
            c.Points.AddRange(Points);
            c.Context = Context;
            c.FillColor = FillColor;
            c.FillColor2 = FillColor2;
            c.Index = Index;
            c.LayoutState = LayoutState;
            c.ScaleFactor = ScaleFactor;
            c.OpacityValue = OpacityValue;
            c.Label = Label;
            // When the label contains the text resolved from the StringDecoder key, the part kept
            // by PathHelper.TextBefore is followed by the separator and a fresh
            // LayoutBase.NextNumber(), so each such clone gets a new numeric suffix.
            if (ConfigCheck.ContainsText(c.Label, StringDecoder.DecryptString(65597236)))
            {
                string separator = StringDecoder.DecodeString3(1419167315);
                c.Label = PathHelper.TextBefore(c.Label, separator) + separator + LayoutBase.NextNumber().ToString();
            }
            c.tag = tag;
            if (isLayerProto)
            {
                c.anchor = anchor;
                c.linkedEnd = linkedEnd;
                c.column = column;
                c.endIndex = endIndex;
            }
            c.HoveredFlag = HoveredFlag;
            c.Commit();
            return c;
        }

        /// <summary>
        /// Copies everything CloneWithOptions copies, plus GroupId, NeedsLayout, metadata and the
        /// four link fields, with no isLayerProto switch. Commit is not called, so the clone is
        /// returned without being enabled or rebuilt.
        /// </summary>
        public object Clone2()
        {
            Shape2 c = (Shape2)CreateInstance(false);
            LayoutBase.Prepare();
            c.GroupId = GroupId;
            c.IsSelected = IsSelected;
            c.Points.AddRange(Points);
            c.Context = Context;
            c.FillColor = FillColor;
            c.FillColor2 = FillColor2;
            c.NeedsLayout = NeedsLayout;
            c.Index = Index;
            c.LayoutState = LayoutState;
            c.ScaleFactor = ScaleFactor;
            // Runs after NeedsLayout is assigned and passes the source's NeedsLayout value.
            c.IsVisible(NeedsLayout);
            c.OpacityValue = OpacityValue;
            c.Label = Label;
            c.metadata = metadata;
            c.tag = tag;
            c.anchor = anchor;
            c.linkedEnd = linkedEnd;
            c.column = column;
            c.endIndex = endIndex;
            c.HoveredFlag = HoveredFlag;
            return c;
        }

        protected virtual object CreateInstance(bool isLayerProto = true)
        {
            return this;
        }

        public virtual void Reset()
        {
            Points.Clear();
            Annotations.Clear();
            Enabled = false;
        }

        /// <summary>
        /// Overwrites this shape's state with Sh's state, then drops the annotations, resets
        /// ClipRect and recomputes bounds.
        /// </summary>
        public void CopyFrom(Shape2 Sh)
        {
            // Self-copy is refused because Points.Clear() would empty the source list before
            // AddRange reads it, leaving no points.
            if (this == Sh)
                throw new Exception("no way!");
            // The hook runs before any field is overwritten, so an override still sees this
            // shape's previous values.
            OnCopied(Sh);
            IsSelected = Sh.IsSelected;
            Points.Clear();
            Points.AddRange(Sh.Points);
            GroupId = Sh.GroupId;
            Context = Sh.Context;
            FillColor = Sh.FillColor;
            FillColor2 = Sh.FillColor2;
            Index = Sh.Index;
            IsVisible(Sh.NeedsLayout);
            LayoutState = Sh.LayoutState;
            ScaleFactor = Sh.ScaleFactor;
            OpacityValue = Sh.OpacityValue;
            Label = Sh.Label;
            tag = Sh.tag;
            anchor = Sh.anchor;
            linkedEnd = Sh.linkedEnd;
            HoveredFlag = Sh.HoveredFlag;
            IsInitialized = true;
            Annotations.Clear();
            RefreshIfNeeded();
            // An empty ClipRect makes the next UpdateBounds rebuild the clip instead of taking its
            // early return.
            ClipRect = Rect.Empty;
            ComputeBounds();
        }

        protected virtual void OnCopied(Shape2 Sh) { }

        /// <summary>
        /// Writes this shape with Write into a MemoryStream, rewinds it and reads it back into the
        /// shape from CreateSnapshot, using the document from metadata. The base CreateSnapshot
        /// returns null, so a subclass must override it for this to work.
        /// </summary>
        public Shape2 Serialize()
        {
            Shape2 S = CreateSnapshot();
            // GroupId and Label are saved before ReadFrom and restored afterwards, so the round
            // trip cannot replace them.
            int groupId = S.GroupId;
            string label = S.Label;
            MemoryStream stream = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(stream);
            Write(BW);

            // Rewinding is needed because the writer leaves the position at the end of the written
            // data.
            stream.Position = 0;
            BinaryReader R = new BinaryReader(stream);
            S.ReadFrom(R, metadata.GetDocument());

            R.Close();
            BW.Close();
            stream.Close();
            S.GroupId = groupId;
            S.Label = label;
            return S;
        }

        protected virtual Shape2 CreateSnapshot() { return null; }

        public virtual int[] GetOutlineIndices() { return new int[0]; }
        public virtual int[] GetFaceIndices() { return new int[0]; }
        /// <summary>
        /// The base ignores index and value: it rebuilds annotations and bounds, raises the change
        /// event and redraws only when a Context exists and the shape is enabled. It returns true
        /// in every case.
        /// </summary>
        public virtual bool TryUpdate(int index, object value)
        {
            Annotations.Clear();
            RefreshIfNeeded();
            ComputeBounds();
            OnChanged(EventArgs.Empty);
            if (Context != null && Enabled) Context.Device().Redraw();
            return true;
        }
        public virtual object GetAttribute(int Property) { return null; }
        public virtual string GetLabel(int Property) { return "Error on propertie read"; }
        public virtual int GetCount() { return 0; }
        public virtual bool HasFill() { return false; }
        public virtual System.Windows.Media.FontFamily GetFontFamily(int Property) { return null; }

        /// <summary>
        /// Assigns draw topologies for the shape's buffers when it is enabled and its Bounds
        /// overlap DefaultBounds. A shape without Segments has its Brush set using Index instead.
        /// </summary>
        public virtual void UpdateLayout()
        {
            Rect visibleArea = DefaultBounds;
            if (!Enabled)
                return;
            // Skips only when Bounds is entirely outside the visible area; partial overlap still
            // gets a layout.
            if (!visibleArea.Contains(Bounds) && !visibleArea.IntersectsWith(Bounds))
                return;
            if (Segments == null)
            {
                Context.SetTopology(Brush, Index);
                return;
            }
            // For lines with ScaleX above 1, a zoom change stores the new zoom and rebuilds
            // geometry, and the wide-line topology is used instead of the plain one.
            if (ScaleFactor != Context.Device().View().Zoom() && ScaleX > 1)
            {
                ScaleFactor = Context.Device().View().Zoom();
                RefreshIfNeeded();
            }
            int topology = Context.Device().LineTopology();
            if (ScaleX > 1)
                topology = Context.Device().WideLineTopology();
            foreach (BufferSlot segment in Segments)
                Context.SetTopology(segment, topology);
        }

        public virtual void Invalidate2()
        {
            if (Enabled)
                OnInvalidate();
        }

        protected virtual void OnInvalidate() { }

        /// <summary>
        /// IsUpdating prevents re-entry while adorners are being measured, and the finally block
        /// clears it even if a Measure throws.
        /// </summary>
        public virtual void RenderChildren()
        {
            if (!NeedsLayout || IsUpdating)
                return;
            OnChanged();
            IsUpdating = true;
            try
            {
                // Iterates over a copy so that changes to Annotations made during Measure do not
                // break the enumeration.
                List<ResizeAdorner> adorners = new List<ResizeAdorner>(Annotations);
                foreach (ResizeAdorner adorner in adorners)
                    adorner.Measure();
            }
            finally
            {
                IsUpdating = false;
            }
        }

        protected virtual void OnRender() { }

        /// <summary>
        /// Inflates Bounds by DefaultMargin on every side to form ClipRect. With Bounds
        /// (10,20,100,50) and margin 5, ClipRect becomes (5,15,110,60).
        /// </summary>
        protected void UpdateBounds()
        {
            // Nothing is recomputed when the zoom is unchanged and a clip already exists.
            if (ScaleFactor == Context.Device().View().Zoom() && !ClipRect.IsEmpty)
                return;
            if (Bounds.IsEmpty)
                return;
            double margin = DefaultMargin;
            try
            {
                double width = Bounds.Width + 2 * margin;
                double height = Bounds.Height + 2 * margin;
                // A negative margin that gives a width or height of zero or less leaves ClipRect
                // as it was; any exception is swallowed as well.
                if (width > 0 && height > 0)
                    ClipRect = new Rect(Bounds.X - margin, Bounds.Y - margin, width, height);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the font name, size (default 2.5), bold and italic settings from FontFactory.Api
        /// and scales the size; note that CreateTextRenderer takes italic before bold.
        /// </summary>
        protected TextRenderer CreateText(double scale)
        {
            string fontName = FontFactory.Api.GetString(StringDecoder.DecodeString5(1122166564), StringDecoder.Decode(1825513481));
            double fontSize = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296867035), 2.5);
            bool bold = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167356), false);
            bool italic = FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591362), false);
            return Context.Device().CreateTextRenderer(fontName, fontSize * scale, italic, bold);
        }

        protected XFont CreateFont(double scale)
        {
            string fontName = FontFactory.Api.GetString(StringDecoder.ResolveString(1296867034), StringDecoder.DecodeString3(1419167359));
            double fontSize = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819644), 2.5);
            bool bold = FontFactory.Api.GetBool(StringDecoder.DecryptString(65597286), false);
            bool italic = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434006), false);
            XFontStyleEx style = XFontStyleEx.Regular;
            if (bold)
                style |= XFontStyleEx.Bold;
            if (italic)
                style |= XFontStyleEx.Italic;
            // The size is rounded by GridColumnHelper.RoundValue and converted with
            // DirectoryHelper.ToEmSize before the XFont is built.
            return new XFont(fontName, DirectoryHelper.ToEmSize(GridColumnHelper.RoundValue(fontSize)), style);
        }

        public virtual void AddPoint(Point3D point)
        {
            // Drops the Z coordinate, so every point added here lies in the plane z = 0.
            Points.Add(new Point3D(point.X, point.Y, 0));
        }

        public virtual void AddCoordinate(double x, double y, double z = 0)
        {
            Points.Add(new Point3D(x, y, z));
        }

        public virtual void SetPoint2(int index, Point3D point)
        {
            // The index must already exist in Points, or the list indexer throws.
            Points[index] = point;
        }

        public virtual bool Commit()
        {
            Enabled = true;
            RefreshGeometry();
            MarginRect = Bounds;
            return true;
        }

        public virtual List<Point3D> GetPoints(int pointstopass = -1) { return new List<Point3D>(); }
        public Point3D GetPoint(int Pointindex)
        {
            // OnChanged runs when there are no annotations yet; Pointindex must then be a valid
            // Annotations index.
            if (Annotations.Count == 0)
                OnChanged();
            return Annotations[Pointindex].Origin();
        }
        public virtual List<PointList> GetSegments() { return new List<PointList>(); }
        public virtual List<List<PathSegment>> GetPolylines() { return new List<List<PathSegment>>(); }

        protected List<PointList> BuildSegments(List<List<Shape2>> ListList)
        {
            List<PointList> LstDiLst = new List<PointList>();
            foreach (List<Shape2> LstMX in ListList)
            {
                LstDiLst.AddRange(BuildSegmentsFrom(LstMX));
                // Called after each group's segments are added.
                Initializer.DoEvents();
            }
            return LstDiLst;
        }

        /// <summary>
        /// A single shape's segments are returned as they are. Otherwise, shapes that give exactly
        /// one line are joined into one polyline, and shapes giving no lines or several lines are
        /// skipped.
        /// </summary>
        protected List<PointList> BuildSegmentsFrom(List<Shape2> LstMX)
        {
            List<PointList> _list;
            PointList _Polyl;
            PointList lastLine;
            if (LstMX.Count == 1)
            {
                _list = LstMX[0].GetSegments();
                return _list;
            }
            _list = new List<PointList>();
            _Polyl = new PointList();
            lastLine = null;
            foreach (Shape2 S in LstMX)
            {
                List<PointList> LstOfLines = S.GetSegments();
                if (LstOfLines.Count == 1)
                {
                    lastLine = LstOfLines[0];
                    // Each line is added without its last point, so shared endpoints appear once:
                    // [p0,p1] then [p1,p2] add p0,p1, then the final p2 below gives [p0,p1,p2].
                    _Polyl.AddRange(lastLine.GetRange(0, lastLine.Count - 1));
                }
            }
            if (lastLine != null)
                _Polyl.Add(lastLine[lastLine.Count - 1]);
            // Removes consecutive equal points; i-- re-checks the same position after a removal,
            // so runs such as p,p,p collapse to one p.
            for (int i = 0; i < _Polyl.Count - 1; i++)
            {
                if (_Polyl[i] == _Polyl[i + 1])
                    _Polyl.RemoveAt(i--);
            }
            // With no joinable shapes, the result is still a list holding one empty polyline.
            _list.Add(_Polyl);
            return _list;
        }

        protected List<SegmentPath> ToPolygons(List<PointList> lines)
        {
            List<SegmentPath> paths = new List<SegmentPath>();
            foreach (List<Point3D> line in lines)
                paths.Add(ToPolygon(line));
            return paths;
        }

        /// <summary>
        /// Links each pair of consecutive points with an Arc2, so n points give n-1 arcs and fewer
        /// than two points give an empty path.
        /// </summary>
        protected SegmentPath ToPolygon(List<Point3D> points)
        {
            SegmentPath path = new SegmentPath();
            for (int i = 0; i < points.Count - 1; i++)
                path.Add(new Arc2(points[i], points[i + 1], null));
            return path;
        }

        protected List<SegmentPath> BuildPolygons(List<List<Shape2>> ListList, bool reorder = false)
        {
            List<SegmentPath> paths = new List<SegmentPath>();
            foreach (List<Shape2> LstMX in ListList)
            {
                // With reorder set, ReorderNodes orders each group before CollectChains; otherwise
                // the group is chained in its given order.
                if (reorder)
                {
                    List<Shape2> ordered = ReorderNodes(LstMX);
                    paths.AddRange(CollectChains(ordered));
                }
                else
                    paths.AddRange(CollectChains(LstMX));
            }
            return paths;
        }
    }
}
