/*
 * Holds a color picker's state and pushes it to a layout and a display. Two colors live in
 * ColorHolder; writing either one runs OnUpdated, which adjusts some colors, repaints the display
 * and target, and then raises Updated. The Raise methods each build a ColorChangedArgs with a
 * different set of flags and send it through StateChanged. The view-style calls Redraw, Refresh,
 * UpdateDisplay and UpdateSelection all go through RefreshDisplay. ColorHolder, Display and target
 * are used without null checks, so they must be assigned before a color is written.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class ColorPickerBase
    {
        /// <summary>
        /// Acts as the rendering switch: the IsInitialized setter and SetRenderingEnabled both
        /// write it, and RefreshDisplay reads it.
        /// </summary>
        protected bool isInitialized;
        /// <summary>
        /// Written by Suspend, Resume and SetEnabled.
        /// </summary>
        protected bool IsSuspended;
        protected ViewportBase model;
        protected LayoutBase target;
        protected PageManager palette;
        protected GeometryManager PointerStart;
        protected GeometryManager PointerEnd;
        /// <summary>
        /// Backing store for both colors: BaseColor is CurrentColor and HighlightColor is
        /// PreviousColor.
        /// </summary>
        protected GridRenderer ColorHolder;
        protected D3DViewportBase Display;
        protected Point startPoint;
        protected Point endPoint;

        public event EventHandler ColorChanged;
        public event EventHandler Dismissed;
        public event EventHandler Updated;
        /// <summary>
        /// The only event here that carries ColorChangedArgs; every Raise method ends up on it.
        /// </summary>
        public event ColorChangedHandler StateChanged;

        public ColorPickerBase()
        {
        }

        public bool IsInitialized
        {
            get { return this.isInitialized; }
            set { this.isInitialized = value; }
        }

        public ViewportBase Model
        {
            get { return this.model; }
            set { this.model = value; }
        }

        public virtual LayoutBase Target
        {
            get { return null; }
            set { this.target = value; }
        }

        public virtual PageManager Palette
        {
            get { return null; }
            set { this.palette = value; }
        }

        /// <summary>
        /// The setter stores the value and then runs OnUpdated, which can replace the value it just
        /// stored.
        /// </summary>
        public Color CurrentColor
        {
            get { return this.ColorHolder.BaseColor; }
            set
            {
                this.ColorHolder.BaseColor = value;
                this.OnUpdated(EventArgs.Empty);
            }
        }

        public Color PreviousColor
        {
            get { return this.ColorHolder.HighlightColor; }
            set
            {
                this.ColorHolder.HighlightColor = value;
                this.OnUpdated(EventArgs.Empty);
            }
        }

        public Point StartPoint
        {
            get { return this.startPoint; }
            set { this.startPoint = value; }
        }

        public Point EndPoint
        {
            get { return this.endPoint; }
            set { this.endPoint = value; }
        }

        public virtual bool IsEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// The two substitutions run before the equality test, so the test sees the adjusted
        /// colors. The first check rewrites BaseColor to gray 170, and the second check then
        /// compares that new value.
        /// </summary>
        protected void OnUpdated(EventArgs e)
        {
            if (this.ColorHolder.BaseColor == ValueChangedEventArgs.MapColor(269, 367))
            {
                this.ColorHolder.BaseColor = Color.FromRgb(170, 170, 170);
            }

            if (this.ColorHolder.BaseColor == ValueChangedEventArgs.MapColor(327, 293))
            {
                this.ColorHolder.HighlightColor = Color.FromRgb(200, 200, 200);
            }

            // When the colors match, the target gets the inverse of the color. For example, (10,
            // 200, 255) becomes (245, 55, 0).
            if (this.ColorHolder.BaseColor == this.ColorHolder.HighlightColor)
            {
                this.Display.SetBackground(this.ColorHolder.BaseColor);
                // All three locals hold the same BaseColor, and each one supplies a single channel
                // to the inverse.
                Color red = this.CurrentColor;
                Color green = this.CurrentColor;
                Color blue = this.CurrentColor;
                this.target.SetColor(Color.FromRgb(
                    (byte)(255 - red.R),
                    (byte)(255 - green.G),
                    (byte)(255 - blue.B)));
            }
            else
            {
                this.Display.SetBackground(Colors.Black);
                this.target.SetColor(Colors.White);
            }

            // The null check lets the update run with no subscribers without throwing.
            if (this.Updated != null)
            {
                this.Updated(this, e);
            }
        }

        protected void OnDismissed(EventArgs e)
        {
            if (this.Dismissed != null)
            {
                this.Dismissed(this, e);
            }
        }

        protected void OnStateChanged(ColorChangedArgs e)
        {
            if (this.StateChanged != null)
            {
                this.StateChanged(this, e);
            }
        }

        /// <summary>
        /// IsRefresh is set to its default, so subscribers get args with every flag false and Text
        /// null.
        /// </summary>
        public void RaiseQuietly()
        {
            ColorChangedArgs args = new ColorChangedArgs();
            args.IsRefresh = false;
            this.OnStateChanged(args);
        }

        /// <summary>
        /// The message goes into Text as given, without the Localizer lookup that RaiseDetailed and
        /// RaiseTextChanged apply.
        /// </summary>
        public void RaiseWithMessage(string message = "")
        {
            ColorChangedArgs args = new ColorChangedArgs();
            args.IsPartial = true;
            args.IsRefresh = true;
            args.Text = message;
            this.OnStateChanged(args);
        }

        public void RaiseFromKeyboard()
        {
            ColorChangedArgs args = new ColorChangedArgs();
            args.IsFromKeyboard = true;
            this.OnStateChanged(args);
        }

        /// <summary>
        /// text is treated as a resource key; the string found through Localizer.ResourceLookup
        /// becomes Text, and the four flags are copied as given.
        /// </summary>
        public void RaiseDetailed(string text, bool forceUpdate, bool useAnimation, bool replaceValue, bool skipTransition)
        {
            ColorChangedArgs args = new ColorChangedArgs();
            args.IsRefresh = true;
            args.Text = Localizer.ResourceLookup.GetString(text);
            args.ForceUpdate = forceUpdate;
            args.ReplaceValue = replaceValue;
            args.UseAnimation = useAnimation;
            args.SkipTransition = skipTransition;
            this.OnStateChanged(args);
        }

        public void RaiseTextChanged(string text)
        {
            ColorChangedArgs args = new ColorChangedArgs();
            args.IsRefresh = true;
            args.Text = Localizer.ResourceLookup.GetString(text);
            this.OnStateChanged(args);
        }

        /// <summary>
        /// The caller's own instance is passed on, so every subscriber sees, and can change, that
        /// same object.
        /// </summary>
        public void RaiseWithArgs(ColorChangedArgs args)
        {
            this.OnStateChanged(args);
        }

        public void Suspend()
        {
            this.IsSuspended = true;
        }

        public void Resume()
        {
            this.IsSuspended = false;
        }

        /// <summary>
        /// An empty Rect3D is skipped, so the model keeps its current bounds instead of taking an
        /// empty box.
        /// </summary>
        public void SyncModel()
        {
            Rect3D bounds = this.target.GetBounds();
            if (!bounds.IsEmpty)
            {
                this.model.ApplyBounds(this.target.GetBounds());
            }
        }

        /// <summary>
        /// Fits the view to everything the document holds (SyncModel).
        /// </summary>
        public void ZoomExtents()
        {
            this.SyncModel();
        }

        /// <summary>
        /// Locks the display only when it exists and either rendering is on or force is set. For
        /// example, after SetRenderingEnabled(false), Redraw(false) does nothing but Redraw(true)
        /// still locks.
        /// </summary>
        public void RefreshDisplay(bool force = false)
        {
            if (this.Display != null && (this.isInitialized || force))
            {
                this.Display.Lock();
            }
        }

        // The calls a document makes on the view it is shown in (LayoutBase.GetView).

        /// <summary>
        /// The document the view shows.
        /// </summary>
        public LayoutBase GetScene()
        {
            return this.Target;
        }

        /// <summary>
        /// The device the view draws on.
        /// </summary>
        public D3DViewportBase GetCanvas()
        {
            return this.Display;
        }

        /// <summary>
        /// The camera over the page: its origin and the rectangle it shows.
        /// </summary>
        public ViewportBase GetPage()
        {
            return this.model;
        }

        /// <summary>
        /// Redraw, Refresh, UpdateDisplay and UpdateSelection are identical passes to
        /// RefreshDisplay.
        /// </summary>
        public void Redraw(bool force)
        {
            this.RefreshDisplay(force);
        }

        public void Refresh(bool force)
        {
            this.RefreshDisplay(force);
        }

        public void UpdateDisplay(bool force)
        {
            this.RefreshDisplay(force);
        }

        public void UpdateSelection(bool force)
        {
            this.RefreshDisplay(force);
        }

        /// <summary>
        /// While rendering is off, a change of the document draws nothing unless forced (see
        /// RefreshDisplay).
        /// </summary>
        public void SetRenderingEnabled(bool value)
        {
            // Writes the same field as the IsInitialized setter.
            this.isInitialized = value;
        }

        /// <summary>
        /// While the view is disabled it takes no pointer input (CanvasController.DragSelection
        /// moves nothing).
        /// </summary>
        public void SetEnabled(bool value)
        {
            // Shares the IsSuspended field with Suspend and Resume.
            this.IsSuspended = value;
        }

        /// <summary>
        /// The document the view shows is marked changed.
        /// </summary>
        public void SetModified(bool value)
        {
            // Forwards the flag to target, which must already be assigned.
            this.target.SetModified(value);
        }

        /// <summary>
        /// Builds the color with alpha first through Color.FromArgb.
        /// </summary>
        internal static Color CreateColor(byte a, byte r, byte g, byte b, int key1, int key2)
        {
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Returns the rectangle's Location, its corner with the smallest X, Y and Z.
        /// </summary>
        internal static Point3D GetLocation(ref Rect3D rect, int key1, int key2)
        {
            return rect.Location;
        }

        /// <summary>
        /// File.Copy without an overwrite flag throws an IOException if destination already exists.
        /// </summary>
        internal static void CopyFile(string source, string destination, int key1, int key2)
        {
            File.Copy(source, destination);
        }
    }
}
