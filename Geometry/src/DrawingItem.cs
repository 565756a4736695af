/*
 * Handles copying, resetting, layout refresh, font creation, point editing and stroke assembly for
 * a drawable geometry item. CreateCopy and Clone2 get an instance from the virtual CreateInstance
 * and copy fields onto it. CopyFrom overwrites this item from another one and then recomputes
 * layout and bounds. DeepCopy instead round-trips the item through Save and Load on an in-memory
 * stream. Finish sets HasMatrix, which gates Refresh2, Update and the redraw request in TryUpdate.
 * The stroke helpers turn groups of items into point lists, and point lists into contours of edges
 * between consecutive points.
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
    public partial class DrawingItem : IDisposable, ICloneable, IPathElement
    {
        /// <summary>
        /// Copies the shared state but not Id, IsHighlighted, IsHidden or Formatter. Previous,
        /// Next, Depth and EndId are copied only when copyLinks is true. Finish is called last, so
        /// the copy ends with HasMatrix set and FinalBounds taken from its Bounds.
        /// </summary>
        public object CreateCopy(bool copyLinks)
        {
            DrawingItem copy = (DrawingItem)this.CreateInstance(true);
            copy.HasCache = this.HasCache;
            // AddRange appends, so these points land after any points already in the copy's list.
            copy.Points.AddRange(this.Points);
            copy.Context = this.Context;
            copy.CurrentColor = this.CurrentColor;
            copy.StrokeColor = this.StrokeColor;
            copy.Index = this.Index;
            copy.Style = this.Style;
            copy.Zoom = this.Zoom;
            copy.Weight = this.Weight;
            copy.Label = this.Label;
            // When the label contains the marker text, it is rebuilt by SelectString from the part
            // before the separator, the separator itself and a fresh ModelBase.NextNumber value.
            // This way the copy does not carry the source's numbered label.
            if (ArcSegment.StringContains(copy.Label, StringDecoder.DecodeString5(1434660462), 212, 206))
            {
                copy.Label = SplineShape.SelectString(PathHelper2.SubstringBefore(copy.Label, StringDecoder.DecodeString2(1906432659)), StringDecoder.DecodeString2(1906432659), ModelBase.NextNumber().ToString(), 716, 695);
            }
            copy.Owner = this.Owner;
            if (copyLinks)
            {
                copy.Previous = this.Previous;
                copy.Next = this.Next;
                copy.Depth = this.Depth;
                copy.EndId = this.EndId;
            }
            copy.Owner = this.Owner;
            copy.IsClosed = this.IsClosed;
            copy.Finish();
            return copy;
        }

        /// <summary>
        /// Unlike CreateCopy, this keeps Id, Formatter, IsHighlighted and every link field, leaves
        /// the label as it is and does not call Finish. ModelBase.Touch runs before any field is
        /// copied.
        /// </summary>
        public object Clone2()
        {
            DrawingItem copy = (DrawingItem)this.CreateInstance(false);
            ModelBase.Touch();
            copy.Id = this.Id;
            copy.HasCache = this.HasCache;
            copy.Points.AddRange(this.Points);
            copy.Context = this.Context;
            copy.CurrentColor = this.CurrentColor;
            copy.StrokeColor = this.StrokeColor;
            copy.IsHighlighted = this.IsHighlighted;
            copy.Index = this.Index;
            copy.Style = this.Style;
            copy.Zoom = this.Zoom;
            copy.IsHidden = this.IsHighlighted;
            copy.Weight = this.Weight;
            copy.Label = this.Label;
            copy.Formatter = this.Formatter;
            copy.Owner = this.Owner;
            copy.Previous = this.Previous;
            copy.Next = this.Next;
            copy.Depth = this.Depth;
            copy.EndId = this.EndId;
            copy.IsClosed = this.IsClosed;
            return copy;
        }

        /// <summary>
        /// The base version returns the item itself and ignores the deep flag.
        /// </summary>
        protected virtual object CreateInstance(bool deep = true)
        {
            return this;
        }

        /// <summary>
        /// Clears the points and handles and sets HasMatrix to false, so Refresh2, Update and the
        /// redraw in TryUpdate do nothing until Finish runs again.
        /// </summary>
        public virtual void Reset()
        {
            this.Points.Clear();
            this.Handles.Clear();
            this.HasMatrix = false;
        }

        /// <summary>
        /// Self-copy is rejected because Points.Clear would empty the source list before AddRange
        /// reads from it, which would lose every point.
        /// </summary>
        public void CopyFrom(DrawingItem source)
        {
            if (object.ReferenceEquals(this, source))
            {
                throw new Exception(StringDecoder.Decrypt(957506055));
            }
            // The CopyExtras hook runs before the shared fields are overwritten.
            this.CopyExtras(source);
            this.HasCache = source.HasCache;
            this.Points.Clear();
            this.Points.AddRange(source.Points);
            this.Id = source.Id;
            this.Context = source.Context;
            this.CurrentColor = source.CurrentColor;
            this.StrokeColor = source.StrokeColor;
            this.Index = source.Index;
            this.IsHidden = source.IsHighlighted;
            this.Style = source.Style;
            this.Zoom = source.Zoom;
            this.Weight = source.Weight;
            this.Label = source.Label;
            this.Owner = source.Owner;
            this.Previous = source.Previous;
            this.Next = source.Next;
            this.IsClosed = source.IsClosed;
            // After the copy, the item is marked dirty and its handles and layout are rebuilt.
            // CachedBounds is reset to Rect.Empty before ComputeBounds, so the stale cache from
            // the old state is not kept.
            this.IsDirty = true;
            this.Handles.Clear();
            this.UpdateLayout();
            this.CachedBounds = Rect.Empty;
            this.ComputeBounds();
        }

        protected virtual void CopyExtras(DrawingItem source)
        {
        }

        /// <summary>
        /// Serializes this item with Save into a memory stream and loads it into an item from
        /// CreateEmpty, using the formatter's context.
        /// </summary>
        public DrawingItem DeepCopy()
        {
            DrawingItem copy = this.CreateEmpty();
            int id = copy.Id;
            string label = copy.Label;
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            this.Save(writer);
            // The stream is rewound so that Load reads from the first byte written by Save.
            memoryStream.Position = 0L;
            BinaryReader reader = new BinaryReader(memoryStream);
            copy.Load(reader, this.Formatter.GetContext());
            SurfacePlot2.CloseReader(reader, 230, 214);
            ItemComparer.CloseWriter(writer, 877, 839);
            memoryStream.Close();
            // Restores the Id and Label that CreateEmpty gave the copy, so it does not take over
            // the source's identity from the loaded data.
            copy.Id = id;
            copy.Label = label;
            return copy;
        }

        /// <summary>
        /// DeepCopy calls members on this result, so it needs a non-null item; the base returns
        /// null.
        /// </summary>
        protected virtual DrawingItem CreateEmpty()
        {
            return null;
        }

        public virtual int[] GetCounts()
        {
            return new int[0];
        }

        public virtual int[] GetSegmentIndices()
        {
            return new int[0];
        }

        /// <summary>
        /// The base ignores index and value. It rebuilds handles, layout and bounds and raises the
        /// change event. A redraw is requested only when a Context exists and the item is finished.
        /// The result is always true.
        /// </summary>
        public virtual bool TryUpdate(int index, object value)
        {
            this.Handles.Clear();
            this.UpdateLayout();
            this.ComputeBounds();
            this.OnChanged(EventArgs.Empty);
            if (this.Context != null && this.HasMatrix)
            {
                this.Context.Context.RequestRedraw();
            }
            return true;
        }

        public virtual object GetValue(int index)
        {
            return null;
        }

        public virtual string GetName(int index)
        {
            return StringDecoder.DecryptString(1890623625);
        }

        public virtual int GetCount()
        {
            return 0;
        }

        public virtual bool IsReady()
        {
            return false;
        }

        public virtual FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// Does nothing unless the item is finished and its Bounds intersect DefaultBounds.
        /// </summary>
        public virtual void Refresh2()
        {
            Rect visibleArea = DefaultBounds;
            if (!this.HasMatrix)
            {
                return;
            }
            if (!visibleArea.IntersectsWith(this.Bounds))
            {
                return;
            }
            // Without annotations, only the Layers handle is registered, at the item's own Index.
            if (this.Annotations == null)
            {
                this.Context.SetIndexRange(this.Layers, this.Index);
                return;
            }
            // Layout is redone only when Scale is above 1 and the camera zoom has changed. The new
            // zoom is stored, so the next call skips this step until the zoom changes again.
            if (this.Zoom != this.Context.Context.GetCamera().GetZoom() && this.Scale > 1.0)
            {
                this.Zoom = this.Context.Context.GetCamera().GetZoom();
                this.UpdateLayout();
            }
            int pass = this.Context.Context.GetNormalPass();
            // Scale above 1 selects the highlight pass, and every annotation is registered at that
            // same pass.
            if (this.Scale > 1.0)
            {
                pass = this.Context.Context.GetHighlightPass();
            }
            foreach (ResourceHandle item in this.Annotations)
            {
                this.Context.SetIndexRange(item, pass);
            }
        }

        public virtual void Update()
        {
            if (this.HasMatrix)
            {
                this.OnUpdated2();
            }
        }

        protected virtual void OnUpdated2()
        {
        }

        /// <summary>
        /// Runs only for highlighted items. IsNotifying blocks re-entry while handles are checked
        /// and is reset in finally, even if CheckBounds throws.
        /// </summary>
        public virtual void RenderItems()
        {
            if (!this.IsHighlighted || this.IsNotifying)
            {
                return;
            }
            this.OnChildrenChanged();
            this.IsNotifying = true;
            try
            {
                // Iterates a snapshot of Handles, so changes made to the list during CheckBounds
                // cannot break the enumeration. Null handles are skipped.
                List<RingMarker> list = new List<RingMarker>(this.Handles);
                foreach (RingMarker current in list)
                {
                    if (current == null)
                    {
                        continue;
                    }
                    current.CheckBounds();
                }
            }
            finally
            {
                this.IsNotifying = false;
            }
        }

        protected virtual void OnRendered()
        {
        }

        /// <summary>
        /// Returns early if the zoom is unchanged and CachedBounds is already set, or if Bounds is
        /// empty. Otherwise it pads Bounds by BaseScale on every side.
        /// </summary>
        protected void ComputeBounds3()
        {
            if (this.Zoom == this.Context.Context.GetCamera().GetZoom() && !ConfigSyncClient.IsRectEmpty(ref this.CachedBounds, 104, 83))
            {
                return;
            }
            if (ConfigSyncClient.IsRectEmpty(ref this.Bounds, 675, 664))
            {
                return;
            }
            double margin = BaseScale;
            try
            {
                // Example: if width and height read 10 and 4 with a margin of 0.5, the cache
                // becomes 11 by 5, shifted 0.5 left and up. It is stored only when both sizes are
                // positive, and any exception leaves the old cache in place.
                double width = KeyboardToolWindow.GetRectWidth(ref this.Bounds, 1021, 906) + 2.0 * margin;
                double height = PolygonShape.RectValue(ref this.Bounds, 144, 177) + 2.0 * margin;
                if (width > 0.0 && height > 0.0)
                {
                    this.CachedBounds = new Rect(PolygonShape.RectValue(ref this.Bounds, 221, 253) - margin, this.Bounds.Y - margin, width, height);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the font name, size (default 2.5), bold and italic from settings and scales the
        /// size by scale. CreateText takes italic before bold.
        /// </summary>
        protected TextLayer CreateBrush(double scale)
        {
            string fontName = SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString6(224054244), StringDecoder.DecryptString(1890623709));
            double size = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506054), 2.5);
            bool bold = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432696), false);
            bool italic = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115627), false);
            return this.Context.Context.CreateText(fontName, size * scale, italic, bold);
        }

        /// <summary>
        /// Uses its own settings keys. Bold and italic are combined as flags, so both set gives
        /// Bold|Italic. The size is converted from millimetres with MillimeterToXUnit.
        /// </summary>
        protected XFont CreateFont(double scale)
        {
            string fontName = SettingsStore2.FieldAccessor.GetString(StringDecoder.Decrypt(957506049), StringDecoder.DecodeString2(1906432699));
            double size = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString4(1467998720), 2.5);
            bool bold = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString5(1434660418), false);
            bool italic = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064607), false);
            XFontStyleEx xFontStyle = XFontStyleEx.Regular;
            if (bold)
            {
                xFontStyle |= XFontStyleEx.Bold;
            }
            if (italic)
            {
                xFontStyle |= XFontStyleEx.Italic;
            }
            return new XFont(fontName, Vector3Extensions.ToDouble(SceneRenderer.MillimeterToXUnit(size, 307, 357), 752, 696), xFontStyle);
        }

        /// <summary>
        /// Keeps only X and Y; the stored Z is always 0.
        /// </summary>
        public virtual void AddPoint(Point3D point)
        {
            this.Points.Add(new Point3D(CurvePath.ExtractX(ref point, 759, 658), ImageLibrary.GetY(ref point, 720, 647), 0.0));
        }

        public virtual void AddCoordinates(double x, double y, double z = 0)
        {
            this.Points.Add(new Point3D(x, y, z));
        }

        /// <summary>
        /// Replaces a point in place; the index must already exist in Points, or List throws.
        /// </summary>
        public virtual void SetPoint(int index, Point3D point)
        {
            this.Points[index] = point;
        }

        /// <summary>
        /// Finish sets HasMatrix, refreshes, then records the resulting Bounds as FinalBounds, and
        /// always returns true.
        /// </summary>
        public virtual bool Finish()
        {
            this.HasMatrix = true;
            this.Refresh();
            this.FinalBounds = this.Bounds;
            return true;
        }

        public virtual List<Point3D> GetPoints(int index = -1)
        {
            return new List<Point3D>();
        }

        /// <summary>
        /// If there are no handles yet, OnChildrenChanged is called first. The index must still be
        /// valid afterwards.
        /// </summary>
        public Point3D GetHandlePoint(int index)
        {
            if (this.Handles.Count == 0)
            {
                this.OnChildrenChanged();
            }
            return this.Handles[index].GetPosition();
        }

        public virtual List<PointList> GetStrokes()
        {
            return new List<PointList>();
        }

        public virtual List<List<Edge>> GetStrokeGroups()
        {
            return new List<List<Edge>>();
        }

        /// <summary>
        /// Merges each group separately and concatenates the results, calling ThreadHelper.DoEvents
        /// after each group.
        /// </summary>
        protected List<PointList> BuildStrokes(List<List<DrawingItem>> groups)
        {
            List<PointList> list = new List<PointList>();
            foreach (List<DrawingItem> current in groups)
            {
                list.AddRange(this.MergeStrokes(current));
                ThreadHelper.DoEvents();
            }
            return list;
        }

        /// <summary>
        /// A group with a single item returns that item's strokes unchanged.
        /// </summary>
        protected List<PointList> MergeStrokes(List<DrawingItem> items)
        {
            if (items.Count == 1)
            {
                return items[0].GetStrokes();
            }
            List<PointList> list = new List<PointList>();
            PointList merged = new PointList();
            PointList last = null;
            foreach (DrawingItem current in items)
            {
                // Only items with exactly one stroke contribute. Each one adds all its points
                // except the last, so a shared endpoint is not added twice.
                List<PointList> strokes = current.GetStrokes();
                if (strokes.Count == 1)
                {
                    last = strokes[0];
                    merged.AddRange(last.GetRange(0, last.Count - 1));
                }
            }
            // The last point of the final contributing stroke closes the list. For example, [A,B]
            // and [B,C] become [A,B] plus C, giving [A,B,C].
            if (last != null)
            {
                merged.Add(last[last.Count - 1]);
            }
            // Removes consecutive equal points. The i-- makes the loop check the same position
            // again against its new neighbour.
            for (int i = 0; i < merged.Count - 1; i++)
            {
                if (PathBuilder2.PointsEqual(merged[i], merged[i + 1], 723, 687))
                {
                    merged.RemoveAt(i--);
                }
            }
            list.Add(merged);
            return list;
        }

        protected List<Contour> ToFigures(List<PointList> strokes)
        {
            List<Contour> list = new List<Contour>();
            foreach (List<Point3D> current in strokes)
            {
                list.Add(this.CreateEdges(current));
            }
            return list;
        }

        /// <summary>
        /// Turns n points into n-1 edges, each from one point to the next. With zero or one point
        /// the contour is empty.
        /// </summary>
        protected Contour CreateEdges(List<Point3D> points)
        {
            Contour contour = new Contour();
            for (int i = 0; i < points.Count - 1; i++)
            {
                contour.Add(new ArcEdge(points[i], points[i + 1], null));
            }
            return contour;
        }

        /// <summary>
        /// When ordered is true, each group is first sorted with OrderVertices before it goes to
        /// BuildChains. The contours from all groups are concatenated.
        /// </summary>
        protected List<Contour> BuildFigures(List<List<DrawingItem>> groups, bool ordered = false)
        {
            List<Contour> list = new List<Contour>();
            foreach (List<DrawingItem> current in groups)
            {
                if (ordered)
                {
                    List<DrawingItem> sorted = OrderVertices(current);
                    list.AddRange(this.BuildChains(sorted));
                }
                else
                {
                    list.AddRange(this.BuildChains(current));
                }
            }
            return list;
        }
    }
}
