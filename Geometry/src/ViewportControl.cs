/*
 * Keeps a 2D orthographic view as one uniform scale and a world-space origin, and converts points
 * between screen pixels and world coordinates. Transform and Project are inverses built from the
 * host's size, the scale and the origin. Zooming, panning and fitting to a rectangle all change
 * only these two fields, and Reset pushes them to the host as a translate-then-scale followed by
 * an orthographic projection. Load and Save keep the same two values as named entries in a binary
 * stream.
 */
namespace Geometry
{
    using SlimDX;
    using System;
    using System.IO;
    using System.Security;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public class ViewportControl : ViewportBase
    {
        private double scale;
        /// <summary>
        /// Added to world points before scaling, so the world point equal to -origin lands at the
        /// screen centre.
        /// </summary>
        private Vector2 origin;

        public override double Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                // Assigned without a range check; zero or a negative value reaches the divisions
                // in Transform and MoveTo.
                this.scale = value;
                this.OnChanged(EventArgs.Empty);
            }
        }

        public override System.Windows.Rect Bounds
        {
            get
            {
                Vector2 vector = this.ToScreen(0.0, 0.0);
                Vector2 vector2 = this.ToScreen((double)Host.Width, (double)Host.Height);
                // Both corners of the host window are passed through ToScreen. X comes from the
                // first corner and Y from the second, and each size comes from the difference of
                // the two corners' coordinates.
                return new System.Windows.Rect((double)vector.X, (double)vector2.Y, (double)PdfGraphicsList.GetAbsolute(vector2.X - vector.X, 635, 556), (double)PdfGraphicsList.GetAbsolute(vector.Y - vector2.Y, 175, 248));
            }
        }

        public override Point3D Origin
        {
            get
            {
                return new Point3D((double)this.origin.X, (double)this.origin.Y, 0.0);
            }
            set
            {
                this.origin = new Vector2((float)ScriptPanel2.ReadPointX(ref value, 535, 562), (float)PropertyEditorWindow.ReadPointY(ref value, 258, 306));
                this.OnScaleChanged(EventArgs.Empty);
            }
        }

        public override Point3D Anchor
        {
            get
            {
                Vector2 vector = this.ToScreen(0.0, 0.0);
                // The far-corner result is discarded; only the (0,0) corner sets the anchor.
                this.ToScreen((double)Host.Width, (double)Host.Height);
                return new Point3D((double)vector.X, (double)vector.Y, 0.0);
            }
        }

        public override Point3D Pivot
        {
            get
            {
                // The (0,0) result is discarded; the pivot is the mapped (Width, Height) corner.
                this.ToScreen(0.0, 0.0);
                Vector2 vector = this.ToScreen((double)Host.Width, (double)Host.Height);
                return new Point3D((double)vector.X, (double)vector.Y, 0.0);
            }
        }

        public ViewportControl(SceneRenderer renderer) : base(renderer)
        {
            this.InitializeView();
        }

        private void InitializeView()
        {
            this.scale = 1.0;
            this.origin = new Vector2(0f, 0f);
            ZoomMin = 1f;
            // These are cast to int and passed to SetOrthographic by Reset.
            ZoomMax = 0f;
            this.OnPositionChanged(EventArgs.Empty);
        }

        public override void Reset()
        {
            Host.OnMaterialChanged();
            Host.OnViewUpdated();
            Host.OnMaterialChanged();
            // The translation is applied before the scale, matching Project, which adds the origin
            // before multiplying by the scale.
            Host.Translate((double)this.origin.X, (double)this.origin.Y, 0.0);
            Host.ScaleBy(this.scale, this.scale, 0.0);
            Host.OnProjectionUpdated();
            Host.SetOrthographic((double)Host.Width, (double)Host.Height, (int)ZoomMin, (int)ZoomMax);
        }

        public override void FrameBounds(Rect3D bounds)
        {
            // Only the X and Y extents of the box are used; depth is dropped.
            this.ApplyViewport(new System.Windows.Rect(ChartPanel.SelectAxis(ref bounds, 651, 695), ChartPanel.SelectAxis(ref bounds, 602, 615), bounds.SizeX, bounds.SizeY));
        }

        public override void ApplyViewport(System.Windows.Rect rect)
        {
            // A rectangle whose sizes are not both positive is ignored, which also prevents the
            // division by zero below.
            if (SortKeyComparer.GetRectEdge(ref rect, 740, 754) > 0.0 && TimelineView.GetRectDimension(ref rect, 342, 353) > 0.0)
            {
                double num = ((double)Host.Width) / SortKeyComparer.GetRectEdge(ref rect, 391, 401);
                double num2 = ((double)Host.Height) / TimelineView.GetRectDimension(ref rect, 717, 762);
                // The smaller ratio makes the whole rectangle fit, and the 0.9 factor leaves a
                // margin. For example, with an 800x600 host and a 200x100 rect the ratios are 4
                // and 6, so the scale becomes 3.6.
                this.scale = Polyline3D.Min(num, num2, 977, 923) * 0.9;
                this.origin.X = -((float)(TimelineView.GetRectDimension(ref rect, 770, 820) + (SortKeyComparer.GetRectEdge(ref rect, 253, 235) / 2.0)));
                // Negating the rect's vertical midpoint places that midpoint at the screen centre
                // through Project.
                this.origin.Y = -((float)(rect.Top + (rect.Height / 2.0)));
                Host.RenderFrame();
                base.ApplyViewport(rect);
            }
        }

        public override void MoveTo(Vector2 position)
        {
            if (this.IsEnabled)
            {
                // The screen movement since Offset is divided by the scale to give world units. Y
                // is subtracted because screen Y grows downward while world Y grows upward.
                this.origin.X += (float)((position.X - this.Offset.X) / this.scale);
                this.origin.Y -= (float)((position.Y - this.Offset.Y) / this.scale);
            }
            // Runs even when disabled, so the base class still receives the position.
            base.MoveTo(position);
        }

        public override void Recalculate(int delta, bool keepCursor = false)
        {
            // The world point under the cursor is captured before the scale changes, so it can be
            // pinned afterwards.
            Vector2 oldWorldMouse = this.Transform(this.Offset);
            if (delta > 0)
            {
                // Each step changes the scale by 20%, so 1.0 goes to 1.2 or to 0.8. A zero delta
                // also zooms out, and one step in followed by one step out gives 0.96, not 1.0.
                this.scale += this.scale * 0.2;
            }
            else
            {
                this.scale -= this.scale * 0.2;
            }
            if (keepCursor)
            {
                // The origin is moved so that the captured world point maps back under the cursor.
                this.ShiftOrigin(oldWorldMouse, this.Offset);
            }
            base.Recalculate(delta, false);
        }

        public override Vector2 Transform(Vector2 screenPoint)
        {
            Vector2 vector = new Vector2();
            vector.X = screenPoint.X - (Host.Width / 2);
            // Y is flipped here. With an 800x600 host, scale 2 and origin (10,0), screen (500,300)
            // becomes (100,0), then (50,0), then (40,0).
            vector.Y = (Host.Height / 2) - screenPoint.Y;
            vector.X = vector.X / ((float)this.scale);
            vector.Y = vector.Y / ((float)this.scale);
            vector.X -= this.origin.X;
            vector.Y -= this.origin.Y;
            return vector;
        }

        public override Vector2 Project(Vector2 worldPoint)
        {
            Vector2 vector = new Vector2();
            vector.X = worldPoint.X + this.origin.X;
            vector.Y = worldPoint.Y + this.origin.Y;
            vector.X *= (float) this.scale;
            vector.Y *= (float) this.scale;
            vector.X += Host.Width / 2;
            // This undoes Transform. World (40,0) becomes (50,0), then (100,0), then screen
            // (500,300).
            vector.Y = (Host.Height / 2) - vector.Y;
            return vector;
        }

        private void ShiftOrigin(Vector2 worldPoint, Vector2 screenPoint)
        {
            Vector2 vector = this.Transform(screenPoint);
            // Transform subtracts the origin, so lowering the origin by (old - new) makes
            // Transform return the old world point at the same screen position.
            this.origin.X -= worldPoint.X - vector.X;
            this.origin.Y -= worldPoint.Y - vector.Y;
        }

        public override void Load(System.IO.BinaryReader reader)
        {
            string key = OperationList.ReadKey(reader, 15, 108);
            // Reads key and value pairs in any order until either end key appears. A key that
            // matches neither name consumes no value before the next key is read.
            while (CrossShape.IsDifferent(key, StringDecoder.DecodeString(1390533221), 1013, 915) && CrossShape.IsDifferent(key, StringDecoder.DecodeString2(417595754), 538, 636))
            {
                if (key != null)
                {
                    if (PolylineVisual3D.StringEquals(key, StringDecoder.ResolveCachedString(1265196616), 675, 713))
                    {
                        // The property setters are used here so that their change events fire for
                        // loaded values.
                        this.Origin = BinaryExtensions.ReadPoint3D(reader);
                    }
                    else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecryptString2(920046766), 472, 434))
                    {
                        this.Scale = ValueChangedArgs.ReadDoubleValue(reader, 825, 835);
                    }
                }
                key = OperationList.ReadKey(reader, 291, 320);
            }
            if (Host != null)
            {
                // Records how many screen units one world unit spans along X. This is computed
                // only when a host exists.
                UnitWidth = this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X;
                this.OnChanged(EventArgs.Empty);
            }
        }

        public override void Save(System.IO.BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString(428063055), this.Origin);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595757), this.Scale);
            ResourceDisposer.WriteString(writer, StringDecoder.DecodeString(1390533510), 845, 888);
        }

        internal static int ReadMouseX(System.Windows.Forms.MouseEventArgs a, int b, int c)
        {
            return a.X;
        }

        internal static void ApplyRotation(ref Matrix3D a, System.Windows.Media.Media3D.Quaternion b, int c, int d)
        {
            // Matrix3D is a struct, so it is passed by ref to make the rotation reach the caller's
            // matrix.
            a.Rotate(b);
        }

        internal static bool AdvanceAttribute(System.Xml.XmlReader a, int b, int c)
        {
            return a.MoveToNextAttribute();
        }

        internal static System.Windows.Input.Cursor GetDefaultProxy(int a, int b)
        {
            return System.Windows.Input.Cursors.Arrow;
        }

        internal static double ReadWindowTop(System.Windows.Window a, int b, int c)
        {
            return a.Top;
        }

        /// <summary>
        /// Runs once, before the first use of any member of this type, so StringDecoder.Initialize
        /// precedes the key lookups in Load and Save.
        /// </summary>
        [SecuritySafeCritical]
        static ViewportControl()
        {
            StringDecoder.Initialize();
        }
    }
}
