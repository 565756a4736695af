#pragma warning disable 1591

namespace Geometry
{
    using Point3D = global::System.Windows.Media.Media3D.Point3D;
    
    
    /// <summary>
    /// Point marker drawn as a single dot or, when the shared flag is set, as a small cross. Vertex
    /// buffers are shared by all instances and keyed by colour.
    /// </summary>
    public class LineEntity : DrawingItem
    {
        
        /// <summary>
        /// Shared drawing mode for every instance. True draws the four-vertex cross, false draws
        /// the single dot.
        /// </summary>
        private static bool initialized;
        
        /// <summary>
        /// These three lists run in parallel. Entry i of each describes the same shared buffer: the
        /// buffer, the colour it was built for, and the zoom its vertices were sized at. They must
        /// always be added to and cleared together.
        /// </summary>
        private static global::System.Collections.Generic.List<ResourceHandle> cachedBuffers;
        
        private static global::System.Collections.Generic.List<global::System.Windows.Media.Color> cachedColors;
        
        private static global::System.Collections.Generic.List<double> cachedZooms;

        static LineEntity()
        {
            initialized = true;
            cachedBuffers = new global::System.Collections.Generic.List<ResourceHandle>();
            cachedColors = new global::System.Collections.Generic.List<global::System.Windows.Media.Color>();
            cachedZooms = new global::System.Collections.Generic.List<double>();
        }
        
        public static bool IsInitialized()
        {
            return initialized;
        }

        /// <summary>
        /// Changing the mode empties the caches, because existing buffers hold the old vertex count
        /// and topology. Setting the same value keeps them.
        /// </summary>
        public static void SetInitialized(bool value)
        {
            if (initialized != value)
            {
                initialized = value;
                ClearCaches();
            }
        }

        public double HandleSize = 5;
        
        /// <summary>
        /// Returns a zero-size rectangle at the minimum corner, because a point has no extent.
        /// </summary>
        public override global::System.Windows.Rect ComputeBounds2()
        {
            Point3D minCorner = this.MinCorner;
            double x = CurvePath.ExtractX(ref minCorner, 306, 343);
            Point3D corner = this.MinCorner;
            return new global::System.Windows.Rect(x, ImageLibrary.GetY(ref corner, 918, 961), 0, 0);
        }
        
        /// <summary>
        /// The marker always starts as an open shape with no element style, using point-list mode.
        /// </summary>
        public LineEntity(string name, VertexBufferManager context, bool initialize = true) : 
                base(name, context, initialize)
        {
            this.Index = context.Context.PointListMode();
            this.Style = ElementKind.None;
            this.IsClosed = false;
            // Only a default label is replaced, by a localized prefix plus a fresh id, so that a
            // name passed in by the caller is kept.
            if (ArcSegment.StringsEqual(this.Label, StringDecoder.DecodeString4(1467998781), 785, 867))
            {
                this.Label = ((Localizer.Creator.GetString(StringDecoder.DecodeString6(224053868)) + StringDecoder.DecodeString6(224054225)) 
                            + ModelBase.NextId().ToString());
            }
        }
        
        protected override object CreateInstance(bool initialize = true)
        {
            var copy = new LineEntity(StringDecoder.DecodeString4(1467998781), this.Context, initialize);
            return copy;
        }
        
        /// <summary>
        /// Copies only the first point, and only when the target is a LineEntity. Any other item
        /// type is left unchanged.
        /// </summary>
        protected override void CopyExtras(DrawingItem item)
        {
            {
                if ((item is LineEntity))
                {
                    LineEntity entity = ((LineEntity)(item));
                    entity.Points.Add(item.Points.FirstPoint());
                    return;
                }
                return;
            }
        }
        
        protected override DrawingItem CreateEmpty()
        {
            return new LineEntity(StringDecoder.ResolveString(1017064632), this.Context);
        }
        
        /// <summary>
        /// Clears all three parallel lists together, so indices stay aligned.
        /// </summary>
        public static void ClearCaches()
        {
            cachedColors.Clear();
            cachedBuffers.Clear();
            cachedZooms.Clear();
        }
        
        /// <summary>
        /// Property indices: 0 is X, 1 is Y, 2 is the whole position, 3 is the cached flag and 4 is
        /// the stroke colour. Z is always reset to 0.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        Point3D current = this.Points[0];
                        // An unparsable value keeps the current X, because that is passed as the
                        // fallback.
                        double x = ModelBase.ToDouble(value, CurvePath.ExtractX(ref current, 485, 384));
                        Point3D point = this.Points[0];
                        this.Points[0] = new Point3D(x, ImageLibrary.GetY(ref point, 60, 107), 0);
                        break;
                    }
                case 1:
                    {
                        Point3D point = this.Points[0];
                        double x = CurvePath.ExtractX(ref point, 376, 285);
                        Point3D current = this.Points[0];
                        this.Points[0] = new Point3D(x, ModelBase.ToDouble(value, ImageLibrary.GetY(ref current, 101, 50)), 0);
                        break;
                    }
                case 2:
                    this.MovePoint(0, ValueConverter2.ToPoint(value, this.Points[0]));
                    break;
                // Setting the flag to its current value returns false straight away and skips the
                // base update. A change also returns false, but only after the work below is done.
                case 3:
                    if (this.HasCache == (bool)value)
                    {
                        return false;
                    }
                    // Invalidate before the change and notify after it, so the old and new areas
                    // are both redrawn.
                    if (this.HasMatrix)
                    {
                        this.OnInvalidated();
                    }
                    this.HasCache = (bool)value;
                    if (this.Layer != null)
                    {
                        // When a layer is present, a flag change also resets the stroke colour to
                        // the layer tint.
                        this.StrokeColor = this.Layer.GetTint();
                    }
                    if (this.HasMatrix)
                    {
                        this.OnChanged(global::System.EventArgs.Empty);
                        this.UpdateLayout();
                    }
                    return false;
                case 4:
                    // The colour is only applied when it actually differs, which avoids needless
                    // invalidation.
                    if (ColorPickerControl2.ColorsDiffer(ValueConverter.ToColor(value), this.StrokeColor, 706, 679))
                    {
                        if (this.HasMatrix)
                        {
                            this.OnInvalidated();
                        }
                        this.StrokeColor = ValueConverter.ToColor(value);
                        if (this.HasMatrix)
                        {
                            this.OnChanged(global::System.EventArgs.Empty);
                            this.UpdateLayout();
                        }
                    }
                    break;
            }
            base.TryUpdate(index, value);
            return true;
        }
        
        /// <summary>
        /// Index 2 has no single value and falls through to null, as do unknown indices.
        /// </summary>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        Point3D first = this.Points.FirstPoint();
                        return CurvePath.ExtractX(ref first, 928, 965);
                    }
                case 1:
                    {
                        Point3D first = this.Points.FirstPoint();
                        return ImageLibrary.GetY(ref first, 343, 256);
                    }
                case 3:
                    return this.HasCache;
                case 4:
                    return this.StrokeColor;
            }
            return null;
        }
        
        public override string GetName(int index)
        {
            string name;
            switch (index)
            {
                case 0:
                    {
                        name = StringDecoder.DecodeString3(1540053112);
                        break;
                    }
                case 1:
                    {
                        name = StringDecoder.ResolveString(1017064729);
                        break;
                    }
                case 2:
                    {
                        name = StringDecoder.DecodeString4(1467998781);
                        break;
                    }
                case 3:
                    {
                        name = StringDecoder.DecodeString6(224054149);
                        break;
                    }
                case 4:
                    {
                        name = StringDecoder.DecodeString2(1906432702);
                        break;
                    }
                default:
                    {
                        name = StringDecoder.DecodeString4(1467998781);
                        break;
                    }
            }
            return name;
        }
        
        public override int GetCount()
        {
            return 5;
        }
        
        /// <summary>
        /// The second group, index 4 (colour), is only offered while the flag is set.
        /// </summary>
        public override int[] GetCounts()
        {
            int[] cursor;
            if (!this.HasCache)
            {
                cursor = new int[] {
                            2};
            } else
            {
                cursor = new int[] {
                            2,
                            4};
            }
            return cursor;
        }
        
        /// <summary>
        /// Returns a copy of the points, so callers cannot change this marker's own list.
        /// </summary>
        public override global::System.Collections.Generic.List<PointList> GetStrokes()
        {
            global::System.Collections.Generic.List<PointList> strokes = new global::System.Collections.Generic.List<PointList>();
            strokes.Add(this.Points.Clone());
            return strokes;
        }
        
        /// <summary>
        /// Builds a new shared buffer only for a colour not seen before. Buffers for known colours
        /// are reused by Refresh2.
        /// </summary>
        protected override void Refresh()
        {
            if (!LineEntity.cachedColors.Contains(this.CurrentColor))
            {
                if (LineEntity.IsInitialized())
                {
                    // Four vertices for the cross, one for the dot. This must match the length
                    // BuildVertices returns in the same mode.
                    this.Layers = this.Context.CreatePointMesh(4, this.Context.Context.VertexFormat, false);
                } else
                {
                    this.Layers = this.Context.CreatePointMesh(1, this.Context.Context.VertexFormat, false);
                }
                this.Context.SetVertexData(this.Layers, this.BuildVertices());
                LineEntity.cachedBuffers.Add(this.Layers);
                LineEntity.cachedColors.Add(this.CurrentColor);
                // Records the zoom the vertices were sized at, so Refresh2 can tell when they are
                // stale.
                LineEntity.cachedZooms.Add(this.Context.Context.View().GetZoom());
            }
        }
        
        protected override void UpdateLayout()
        {
            this.CachedBounds = ((global::PririTra.Script.Face3D.GetEmptyBounds(849, 884)));
            this.ComputeBounds();
            base.UpdateLayout();
        }
        
        /// <summary>
        /// Vertices sit around the origin and are placed at the point by a translation at draw
        /// time. The cross arm length is HandleSize divided by zoom, so with zoom 2 the arms are
        /// 2.5 units long. The later zoom scale then keeps it about 5 units on screen.
        /// </summary>
        private ColoredVertex[] BuildVertices()
        {
            this.ComputeBounds();
            if (LineEntity.IsInitialized())
            {
                ColoredVertex[] vertices = new ColoredVertex[4];
                double size = (this.HandleSize / this.Context.Context.View().GetZoom());
                vertices[0] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-size, 0, 0), this.CurrentColor);
                vertices[1] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(size, 0, 0), this.CurrentColor);
                vertices[2] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, size, 0), this.CurrentColor);
                vertices[3] = new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, -size, 0), this.CurrentColor);
                return vertices;
            } else
            {
                return new ColoredVertex[] {
                            new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0, 0, 0), this.CurrentColor)};
            }
        }
        
        protected override void OnChildrenChanged()
        {
            // Only one handle is ever created. It is recreated after OnPointMoved clears the list.
            if ((this.Handles.Count == 0))
            {
                this.Handles.Add(new RingMarker(this.Points.FirstPoint(), this.Context));
            }
        }
        
        /// <summary>
        /// Assumes the colour is already cached. An index of -1 here would throw.
        /// </summary>
        private void UpdateCachedBuffer()
        {
            int index;
            index = LineEntity.cachedColors.IndexOf(this.CurrentColor);
            this.Layers = LineEntity.cachedBuffers[index];
            LineEntity.cachedZooms[index] = this.Context.Context.View().GetZoom();
            this.Context.SetIndexData(this.Layers, this.BuildVertices());
        }

        public override void Refresh2()
        {
            // The cache lookup is by colour only. Markers of the same colour share one buffer, so
            // buffer contents depend on the zoom alone.
            int index = LineEntity.cachedColors.IndexOf(this.CurrentColor);
            if ((index == -1))
            {
                this.Refresh();
            } else
            {
                // The buffer is rebuilt when the zoom has changed since it was built, so the cross
                // stays a constant screen size.
                if ((LineEntity.cachedZooms[index] != this.Context.Context.View().GetZoom()))
                {
                    this.UpdateCachedBuffer();
                }
                this.Layers = LineEntity.cachedBuffers[index];
                Point3D position = this.Points.FirstPoint();
                // The transform is pushed and popped around the draw so that other items keep
                // their own matrix.
                this.Context.Context.PushMatrix();
                this.Context.Context.LoadIdentity();
                this.Context.Context.Translate(position);
                this.Context.Context.Translate(this.Context.Context.View().Offset());
                this.Context.Context.Scale(this.Context.Context.View().GetZoom(), this.Context.Context.View().GetZoom(), 0);
                this.Context.Context.ApplyMatrix();
                if (LineEntity.IsInitialized())
                {
                    // The cross is drawn as a line list (two segments from four vertices), the dot
                    // as a point list.
                    this.Context.SetIndexRange(this.Layers, this.Context.Context.LineListMode());
                } else
                {
                    this.Context.SetIndexRange(this.Layers, this.Context.Context.PointListMode());
                }
                this.Context.Context.PopMatrix();
            }
        }
        
        public override bool HitTest(System.Windows.Media.Media3D.Point3D point)
        {
            // The hit radius is a fixed DrawingItem value, compared against the distance to the
            // single point.
            return (VectorMath.Distance(point, this.Points.FirstPoint()) < DrawingItem.AltScale);
        }
        
        public override void OnPointChanged(int index, System.Windows.Media.Media3D.Point3D offset)
        {
            base.OnPointChanged(index, offset);
            // Applies the offset to X and Y of the first point only. The index argument is ignored
            // here.
            global::System.Windows.Media.Media3D.Point3D point = this.Points[0];
            ChartSeries3D.SetAxis(ref point, (CurvePath.ExtractX(ref point, 560, 597) + CurvePath.ExtractX(ref offset, 12, 105)), 286, 294);
            point.Y = ImageLibrary.GetY(ref point, 147, 196) + ImageLibrary.GetY(ref offset, 330, 285);
            this.Points[0] = point;
            this.Handles[0].SetPosition(point);
            this.UpdateLayout();
        }
        
        protected override void OnPointMoved(int index, System.Windows.Media.Media3D.Point3D point)
        {
            this.Points[index] = point;
            // The handle list is emptied, and OnChildrenChanged adds a fresh handle at the new
            // position.
            this.Handles.Clear();
            this.UpdateLayout();
            base.OnPointMoved(index, point);
        }
        
        public override global::System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D> GetPoints(int index)
        {
            System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D> points = new global::System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D>();
            // Points are returned only for index -1. Any other index gives an empty list.
            if ((index == -1))
            {
                points.Add(this.Points.FirstPoint());
            }
            return points;
        }
        
        protected override void OnRecordApplied(IPropertyBag record)
        {
            int depth = record.GetDepth();
            // Reads child elements until the reader rises above the starting depth. A matching
            // element name adds a point, and any other element is passed to ReadId.
            do
            {
                record.Read();
                if ((record.GetNodeType() == 0))
                {
                    string name;
                    if (((name = record.GetName()) != null)
                                && ArcSegment.StringsEqual(name, StringDecoder.DecryptString(1890623648), 190, 204))
                    {
                        this.Points.Add(record.ReadPoint());
                    } else
                    {
                        this.ReadId(record);
                    }
                }
            } while (record.GetDepth() >= depth);
        }
        
        protected override void OnRecordRead(IPropertyBag record)
        {
            record.Write(StringDecoder.ResolveString(1017064668), this.Points.FirstPoint());
        }
        
        protected override void OnLoadProperty(System.IO.BinaryReader reader, string name, DrawingDocument document)
        {
            string key;
            if (((key = name) != null))
            {
                if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString6(224054257), 802, 848))
                {
                    this.Points.Add(BinaryHelper.ReadPoint(reader));
                } else
                {
	                // This entry is read and discarded, so that the stream stays aligned for the
	                // properties after it.
	                if (ArcSegment.StringsEqual(key, StringDecoder.DecryptString2(687115647), 423, 469))
                    {
                        reader.ReadBoolean();
                    }
                }
            }
        }
        
        protected override void OnSave(global::System.IO.BinaryWriter writer)
        {
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString2(1906432674), this.Points.FirstPoint());
        }
        
        protected override void RenderFallback(global::PdfSharp.Drawing.XGraphics graphics, double width, global::TORVITRO.GraphicsUnit unit, double scale, global::System.Windows.Rect clip)
        {
            // Printed only when either rectangle comparison holds against the clip.
            if (XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref clip, this.Bounds, 404, 445)
                        || XamlGeneratedNamespace.GeneratedInternalTypeHelper.CompareRects(ref clip, this.Bounds, 677, 655))
            {
                global::PdfSharp.Drawing.XPen pen = new global::PdfSharp.Drawing.XPen(global::PririTra.Script.GGScriptInterface.MakeColor(Gauge.GetAlpha(ref this.StrokeColor, 586, 546), ColorChannelReader.GetRed(ref this.StrokeColor, 685, 689), ConcaveSurface.GetGreen(ref this.StrokeColor, 635, 522), ((global::PririTra.Script.Polygon3D.GetBlue(ref this.StrokeColor, 846, 839))), 644, 641), width);
                Point3D left = this.Points[0];
                // The point is printed as a short horizontal stroke half the pen width long,
                // centred on it. With width 2 it runs from to X+0.5.
                double startX = CurvePath.ExtractX(ref left, 339, 310) - (width / 4);
                Point3D leftY = this.Points[0];
                global::PdfSharp.Drawing.XPoint start = this.ToPageCoords(startX, ImageLibrary.GetY(ref leftY, 516, 595), unit, scale);
                global::PdfSharp.Drawing.XPoint end = this.ToPageCoords((this.Points[0].X + (width / 4)), this.Points[0].Y, unit, scale);
                graphics.DrawLine(pen, start, end);
            }
        }
    }
}
#pragma warning restore 1591
