/*
 * Keeps a 2D camera as a scale factor and a world-space origin offset, and maps between screen
 * pixels and world coordinates with them. A screen point is centred on the host's middle, has Y
 * flipped so world Y grows upward, is divided by scale, and then has origin subtracted;
 * ConvertVectorToScreen runs those steps in reverse. Dragging, wheel zoom and fitting a rectangle
 * each change scale or origin, and Reset pushes both into the host's matrices. ReadState and
 * WriteState save both values as keyed binary entries.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{

    // 2D view with zoom and pan.

    public class ZoomView : ViewBase
    {
        private double scale;
        private Vector2 origin;

        public override double DefaultScale
        {
            get
            {
                return scale;
            }
            set
            {
                // Setting the field directly, as ApplyViewport and RecalculateUnitScale do, skips
                // this scale-changed notification.
                this.scale = value;
                OnScaleChanged(EventArgs.Empty);
            }
        }

        public override System.Windows.Rect ViewBounds
        {
            get
            {
                Vector2 a = ConvertToWorld(0.0, 0.0);
                Vector2 b = ConvertToWorld(host.GetWidth(), host.GetHeight());

                // Width and height use absolute differences, so the size stays non-negative
                // whichever way Y runs between the two screen corners.
                return new System.Windows.Rect(a.X, b.Y, Math.Abs(b.X - a.X), Math.Abs(a.Y - b.Y));
            }
        }

        public override System.Windows.Media.Media3D.Point3D Origin3D
        {
            get
            {
                return new Point3D(origin.X, origin.Y, 0.0);
            }
            set
            {
                // The Z component is dropped because this view is flat.
                origin = new Vector2((float)value.X, (float)value.Y);
                OnPositionChanged(EventArgs.Empty);
            }
        }

        public override System.Windows.Media.Media3D.Point3D Position3D
        {
            get
            {
                Vector2 a = ConvertToWorld(0, 0);
                System.Windows.Media.Media3D.Point3D point = new Point3D(a.X, a.Y, 0);
                return point;
            }
        }

        public override System.Windows.Media.Media3D.Point3D Direction3D
        {
            get
            {
                Vector2 a = ConvertToWorld(host.GetWidth(), host.GetHeight());
                System.Windows.Media.Media3D.Point3D point = new Point3D(a.X, a.Y, 0.0);
                return point;
            }
        }

        public ZoomView(D3DFontHost host)
            : base(host)
        {
            InitializeView();
        }
        void InitializeView()
        {
            scale = 1.0;
            origin = new Vector2(0, 0);
            minZoom = 1;
            maxZoom = 0;
            // Raised after both fields are set, so listeners see the initial scale of 1 and the
            // zero origin.
            OnSizeChanged(EventArgs.Empty);
        }
        public override void Reset()
        {
            host.LoadIdentity();
            host.SwitchMatrix();
            host.LoadIdentity();
            // The translation comes before the zoom, matching ConvertVectorToScreen, which adds
            // origin and then multiplies by scale.
            host.Translate(origin.X, origin.Y, 0.0);
            host.Zoom(scale, scale, 0);
            host.Fit();
            host.Viewport(host.GetWidth(), host.GetHeight(), (int)minZoom, (int)maxZoom);
        }
        public override void ApplyViewport(System.Windows.Media.Media3D.Rect3D bounds)
        {
            ApplyViewport(new System.Windows.Rect(bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY));
        }
        public override void ApplyViewport(System.Windows.Rect bounds)
        {
            double scaleX;
            double scaleY;
            // A rectangle with zero or negative width or height changes nothing, which also avoids
            // dividing by zero.
            if (bounds.Width > 0.0)
            {
                if (bounds.Height > 0)
                {
                    scaleX = host.GetWidth() / bounds.Width;
                    scaleY = host.GetHeight() / bounds.Height;
                    // The smaller axis ratio fits the whole rectangle, and 0.9 leaves a margin.
                    // For example, a 400x100 rectangle in an 800x600 host gives ratios 2 and 6, so
                    // scale becomes 1.8.
                    this.scale = Math.Min(scaleX, scaleY) * 0.9;
                    // Origin is the negated centre of the rectangle, so that centre maps to the
                    // middle of the screen.
                    origin.X = -(float)(bounds.Left + bounds.Width / 2);
                    origin.Y = -(float)(bounds.Top + bounds.Height / 2);
                    host.Refresh();
                    base.ApplyViewport(bounds);
                }
            }
        }
        public override void SetPosition(SlimDX.Vector2 newPosition)
        {
            if (isEnabled)
            {
                // The screen movement is divided by scale to get world units. Y is subtracted
                // because screen Y grows downward while world Y grows upward.
                origin.X = origin.X + (float)((newPosition.X - position.X) / scale);
                origin.Y = origin.Y - (float)((newPosition.Y - position.Y) / scale);
            }
            base.SetPosition(newPosition);
        }
        public override void RecalculateUnitScale(int delta, bool keepCursor = false)
        {
            Vector2 worldPoint;
            // The world point under the cursor is taken before the scale changes, so PanTo can put
            // it back under the cursor afterwards.
            worldPoint = this.ConvertVectorToWorld(position);
            if (delta > 0)
            {
                this.scale += this.scale * 0.2;
            }
            else
            {
                // A delta of zero counts as zooming out. Each step multiplies scale by 1.2 or 0.8.
                this.scale -= this.scale * 0.2;
            }
            if (keepCursor)
            {
                this.PanTo(worldPoint, position);
            }

            // Passes false so the base class does not act on keepCursor again.
            base.RecalculateUnitScale(delta, false);
        }
        public override Vector2 ConvertVectorToWorld(Vector2 screen)
        {
            Vector2 result;
            // Example: in an 800x600 host with scale 2 and origin (10, 0), screen point (500, 300)
            // becomes (100, 0), then (50, 0), then world point (40, 0).
            result.X = screen.X - host.GetWidth() / 2;
            result.Y = host.GetHeight() / 2 - screen.Y;
            result.X = result.X / (float)scale;
            result.Y = result.Y / (float)scale;
            result.X = result.X - origin.X;
            result.Y = result.Y - origin.Y;
            return result;
        }
        public override SlimDX.Vector2 ConvertVectorToScreen(SlimDX.Vector2 world)
        {
            Vector2 result;
            result.X = world.X + origin.X;
            result.Y = world.Y + origin.Y;
            result.X = result.X * (float)scale;
            result.Y = result.Y * (float)scale;
            result.X = result.X + host.GetWidth() / 2;
            result.Y = host.GetHeight() / 2 - result.Y;
            return result;
        }
        private void PanTo(Vector2 world, Vector2 screen)
        {
            Vector2 current;
            current = ConvertVectorToWorld(screen);

            // Lowering origin by the gap raises the world point under the screen point by the same
            // amount, so world lands exactly under screen.
            origin.X = origin.X - (world.X - current.X);
            origin.Y = origin.Y - (world.Y - current.Y);
        }
        public override void ReadState(System.IO.BinaryReader reader)
        {
            string key = reader.ReadString();
            // Reads key and value pairs until one of two ending keys appears. The pairs can come
            // in any order, and the property setters raise their change events.
            while (key != StringDecoder.Decrypt(957506136) && key != StringDecoder.ResolveString(1017064707))
            {
                if (key == StringDecoder.DecodeString6(224053858))
                {
                    this.Origin3D = BinaryHelper.ReadPoint3D(reader);
                }
                else if (key == StringDecoder.DecryptString2(687115438))
                {
                    this.DefaultScale = reader.ReadDouble();
                }
                key = reader.ReadString();
            }
            if (host != null)
            {
                // unitScale is the world width of one screen unit at the restored origin and
                // scale.
                this.unitScale = this.ConvertToWorld(1.0, 0.0).X - this.ConvertToWorld(0.0, 0.0).X;
                OnScaleChanged(EventArgs.Empty);
            }
        }
        public override void WriteState(System.IO.BinaryWriter writer)
        {
            BinaryHelper.WritePoint3D(writer, StringDecoder.DecodeString5(1434660768), this.Origin3D);
            BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064706), this.DefaultScale);
            // This ending key is what stops the loop in ReadState.
            writer.Write(StringDecoder.Decrypt(957506523));
        }
    }
}
