/*
 * Provides a flat pan-and-zoom view over a host viewport using a scalar zoom and a 2D origin
 * offset. ProjectPoint maps screen points to scene points and UnprojectPoint maps them back.
 * Validate hands these values to the host's transform stack. Panning in UpdatePosition, stepwise
 * zooming in Rescale and rectangle fitting in ApplyViewRect all work by changing zoom and origin.
 * LoadState and SaveState persist both values as named records that end with a marker string.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;

#pragma warning disable

namespace Geometry
{
    public class PlotView : ViewportBase
    {
        /// <summary>
        /// Scene-to-screen scale factor; ProjectPoint divides by it and UnprojectPoint multiplies
        /// by it.
        /// </summary>
        private Double zoom;
        /// <summary>
        /// Scene translation added to a scene point before zooming, so the scene point at -origin
        /// sits at the host's centre.
        /// </summary>
        private Vector2 origin;

        public override Double Zoom()
        {
            return this.zoom;
        }

        public override void Zoom(Double value)
        {
            this.zoom = value;
            this.OnScrolled(EventArgs.Empty);
        }
        
        public override Rect ViewRect
        {
            get
            {
                // The host's corners are converted through ToScreen, and the absolute differences
                // keep the width and height non-negative whichever way either axis runs.
                Vector2 topLeft =
                    this.ToScreen(
                        0,
                        0);
                Vector2 bottomRight =
                    this.ToScreen(
                        Host.Width(),
                        Host.Height());
                return new Rect(
                        topLeft.X,
                        bottomRight.Y,
                        Math.Abs(bottomRight.X - topLeft.X),
                        Math.Abs(topLeft.Y - bottomRight.Y));
            }
        }
        
        public override Point3D Origin
        {
            get
            {
                return
                    new Point3D(
                        origin.X,
                        origin.Y,
                        0);
            }
            set
            {
                // Z is dropped and X and Y are narrowed to Single, so reading Origin back always
                // gives Z = 0.
                origin =
                    new Vector2(
                        (Single)value.X,
                        (Single)value.Y);
                this.OnZoomed(EventArgs.Empty);
            }
        }

        public override Point3D Center()
        {
            Vector2 topLeft =
                this.ToScreen(
                    0,
                    0);
            Vector2 bottomRight =
                this.ToScreen(
                    Host.Width(),
                    Host.Height());
            return
                new Point3D(
                    topLeft.X,
                    topLeft.Y,
                    0);
        }

        public override Point3D Pivot
        {
            get
            {
                this.ToScreen(
                    0,
                    0);
                Vector2 bottomRight =
                    this.ToScreen(
                        Host.Width(),
                        Host.Height());
                return
                    new Point3D(
                        bottomRight.X,
                        bottomRight.Y,
                        0);
            }
        }

        public PlotView(D3DViewportBase host) :
            base(
                host)
        {
            this.InitializeView();
        }
        
        /// <summary>
        /// Starts with unit zoom and no offset, so scene (0,0) maps to the host's centre.
        /// </summary>
        private void InitializeView()
        {
            this.zoom = 1;
            this.origin =
                new Vector2(
                    0,
                    0);
            this.MinScale = 1;
            this.MaxScale = 0;
            this.OnRotated(EventArgs.Empty);
        }

        public override void Validate()
        {
            // The view transform is stored before origin and zoom are applied, and the world
            // transform is stored after them, so the two snapshots differ by exactly this view's
            // offset and scale.
            Host.PushMatrix();
            Host.StoreViewTransform();
            Host.PushMatrix();
            Host.Scale(this.origin.X, this.origin.Y, 0);
            Host.ScaleLocal(
                this.zoom,
                this.zoom,
                0);
            Host.StoreWorldTransform();
            Host.SetViewportTransform(
                Host.Width(),
                Host.Height(),
                (Int32)this.MinScale,
                (Int32)this.MaxScale);
        }
        
        public override void ApplyBounds(Rect3D bounds)
        {
            this.ApplyViewRect(
                new Rect(
                    bounds.Location.X,
                    bounds.Location.Y,
                    bounds.SizeX,
                    bounds.SizeY));
        }
        
        public override void ApplyViewRect(Rect rect)
        {
            // A rectangle with zero or negative width or height leaves the view unchanged, which
            // also avoids dividing by zero.
            if (rect.Width > 0 && rect.Height > 0)
            {
                // Example: a 800x600 host and a 400x200 rect give scaleX 2 and scaleY 3. The
                // smaller value times 0.9 gives zoom 1.8, so the whole rect fits with a margin.
                Double scaleX = Host.Width() / rect.Width;
                Double scaleY = Host.Height() / rect.Height;
                this.zoom =
                    Math.Min(
                        scaleX,
                        scaleY) * 0.9;
                // Negating the rect centre makes ProjectPoint return that centre for the host's
                // middle pixel. For the rect above, the origin is (-200, -100).
                this.origin.X =
                    -((Single)(rect.Left + (rect.Width / 2)));
                this.origin.Y =
                    -((Single)(rect.Top + (rect.Height / 2)));
                Host.Lock();
                base.ApplyViewRect(rect);
            }
        }
        
        public override void UpdatePosition(Vector2 position)
        {
            if (this.IsTracking)
            {
                // Screen deltas are divided by zoom to turn them into scene units. Y is subtracted
                // because screen Y grows downward while scene Y grows upward. Position is read
                // before base.UpdatePosition runs, so the delta uses the value held before that
                // call.
                this.origin.X +=
                    (Single)((position.X - this.Position.X) / this.zoom);
                this.origin.Y -=
                    (Single)((position.Y - this.Position.Y) / this.zoom);
            }
            base.UpdatePosition(position);
        }

        public override void Rescale(
            Int32 delta,
            Boolean keepPoint = false)
        {
            // The scene point under the cursor is taken before zoom changes so that
            // KeepPointUnderCursor can restore it afterwards.
            Vector2 anchor =
                this.ProjectPoint(
                    this.Position);
            // A positive delta multiplies zoom by 1.2, and zero or a negative delta multiplies it
            // by 0.8. One step out followed by one step in gives 0.96 rather than 1.
            if (delta > 0)
            {
                this.zoom +=
                    (this.zoom * 0.2);
            }
            else
            {
                this.zoom -=
                    (this.zoom * 0.2);
            }
            if (keepPoint)
            {
                this.KeepPointUnderCursor(
                    anchor,
                    this.Position);
            }
            base.Rescale(
                delta,
                false);
        }
        
        /// <summary>
        /// Преобразует переданную точку относительно центра визуального элемента
        /// в координаты сцены.
        /// </summary>
        /// <param name="point">
        /// Точка.
        /// </param>
        /// <returns>
        /// Точка, преобразованная в координаты сцены.
        /// </returns>
        public override Vector2 ProjectPoint(Vector2 point)
        {
            // Example: with a 800x600 host, zoom 2 and origin (10,-5), screen (500,200) becomes
            // centre-relative (100,100). Dividing by zoom gives (50,50), and subtracting the
            // origin gives scene (40,55).
            Vector2 result = default(Vector2);
            result.X =
                point.X - (Host.Width() / 2);
            result.Y =
                (Host.Height() / 2) - point.Y;
            result.X /=
                (Single)this.zoom;
            result.Y /=
                (Single)this.zoom;
            result.X -=
                this.origin.X;
            result.Y -=
                this.origin.Y;
            return
                result;
        }

        /// <summary>
        /// Преобразует переданную точку из координат сцены
        /// в координаты визуального элемента.
        /// </summary>
        /// <param name="point">
        /// Точка.
        /// </param>
        /// <returns>
        /// Точка, преобразованная в координаты визуального элемента.
        /// </returns>
        public override Vector2 UnprojectPoint(Vector2 point)
        {
            Vector2 result = default(Vector2);
            // Exact inverse of ProjectPoint. Scene (40,55) with the same settings gives (50,50),
            // then (100,100) after zooming, then screen (500,200).
            result.X =
                point.X + this.origin.X;
            result.Y =
                point.Y + this.origin.Y;
            result.X *=
                (Single)this.zoom;
            result.Y *=
                (Single)this.zoom;
            result.X =
                result.X + (Host.Width() / 2);
            result.Y =
                (Host.Height() / 2) - result.Y;
            return
                result;
        }

        /// <summary>
        /// Shifts origin by the gap between where scenePoint was and where screenPoint now
        /// projects, so screenPoint projects to scenePoint again. Example: with a 800x600 host,
        /// cursor (500,300) and zoom raised from 1 to 1.2, the anchor is (100,0) and current is
        /// (83.33,0). origin.X drops by 16.67, so the cursor again projects to 100.
        /// </summary>
        private void KeepPointUnderCursor(Vector2 scenePoint, Vector2 screenPoint)
        {
            Vector2 current = this.ProjectPoint(screenPoint);
            this.origin.X -= (scenePoint.X - current.X);
            this.origin.Y -= (scenePoint.Y - current.Y);
        }

        public override void LoadState(BinaryReader reader)
        {
            String name = reader.ReadString();
            // Name/value records are read until one of two end markers appears, and records may
            // arrive in any order.
            while (name != StringDecoder.ResolveString(1296866907)
                && name != StringDecoder.DecodeString4(877434161))
            {
                if (name == "Zoom")
                {
                    // Going through Zoom and Origin raises their notifications for each record
                    // read.
                    this.Zoom(
                        reader.ReadDouble());
                }
                else if (name == "Offset")
                {
                    this.Origin =
                        new Point3D(
                            reader.ReadDouble(),
                            reader.ReadDouble(),
                            reader.ReadDouble());
                }
                name = reader.ReadString();
            }
            if (Host != null)
            {
                // UnitWidth is the screen distance covered by one scene unit along X, computed
                // after the loaded zoom and origin are in place.
                UnitWidth =
                    this.ToScreen(
                        1,
                        0).X - this.ToScreen(
                                0,
                                0).X;
                this.OnScrolled(EventArgs.Empty);
            }
        }

        public override void SaveState(BinaryWriter writer)
        {
            Point3D point = this.Origin;
            // Writes the offset before the zoom, then the end marker that LoadState stops on.
            writer.Write("Offset");
            writer.Write((Double)point.X);
            writer.Write((Double)point.Y);
            writer.Write((Double)point.Z);
            writer.Write("Zoom");
            writer.Write(this.Zoom());
            writer.Write(StringDecoder.ResolveString(1296867161));
        }
    }
}
