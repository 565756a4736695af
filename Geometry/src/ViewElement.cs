/*
 * Serves as the base for a drawable element that holds an owner, a color, a point list and state
 * flags, with virtual hooks for subclasses. Changing Color to a different value calls Render,
 * which calls Update and then OnRefresh. Setting Owner and calling Activate reach the same
 * OnRefresh hook through Invalidate. CheckBounds calls OnAttached for a visible element that is
 * dirty or whose Bounds pass either RectTest against DrawingItem.DefaultBounds. The base hooks are
 * empty and Geometry returns a new empty list, so the drawing behaviour comes from overrides.
 */
namespace Geometry {
    public class ViewElement : System.IDisposable {
        protected VertexBufferManager owner;
        protected System.Windows.Media.Color color;

        public System.Windows.Media.Color Color {
            get {
                return color;
            }
            set {
                // Assigning an equal color returns early and triggers no redraw.
                if (color != value) {
                    color = value;
                    this.Render();
                }
            }
        }

        protected PointList points;
        protected ResourceHandle renderer;
        protected bool isActive;

        public bool IsActive {
            get {
                return isActive;
            }
        }

        protected bool highlighted;
        protected bool selected;

        public bool Selected {
            set {
                selected = value;
            }
        }

        public bool Highlighted {
            set {
                highlighted = value;
            }
        }

        public VertexBufferManager Owner {
            set {
                // The field is assigned before Invalidate, so overrides already see the new owner.
                owner = value;
                this.Invalidate();
            }
        }

        protected System.Windows.Rect bounds;
        protected bool visible;

        public bool Visible {
            get {
                return visible;
            }
            set {
                visible = value;
            }
        }

        protected bool dirty;
        protected object tag;

        public object Tag {
            get {
                return tag;
            }
            set {
                tag = value;
            }
        }

        public static double DefaultScale = 1d;

        public virtual System.Windows.Rect Bounds {
            get {
                return bounds;
            }
        }

        /// <summary>
        /// Starts visible, inactive and not dirty, with an empty point list.
        /// </summary>
        public ViewElement(VertexBufferManager owner) {
            this.owner = owner;
            points = new PointList();
            color = SubmitEventArgs.GetColor(227, 145);
            isActive = false;
            visible = true;
            dirty = false;
        }

        /// <summary>
        /// Only the renderer handle is reset; points and owner are left as they are.
        /// </summary>
        public virtual void Dispose() {
            renderer.Reset();
        }

        public void CheckBounds() {
            System.Windows.Rect defaultBounds = DrawingItem.DefaultBounds;

            // A hidden element skips the check entirely, even when dirty.
            if (visible) {
                if (dirty
                    || XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectTest(ref defaultBounds, this.Bounds, 968,
                        993)
                    || XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectTest(ref defaultBounds, this.Bounds, 978, 1016)) {
                    this.OnAttached();
                }
            }
        }

        /// <summary>
        /// Passes the offsets to OnResized, which is empty in this class.
        /// </summary>
        public void Translate(double x, double y) {
            this.OnResized(x, y);
        }

        protected virtual void OnAttached() {
        }

        protected virtual void OnResized(double x, double y) {
        }

        /// <summary>
        /// Appends without invalidating, so nothing is refreshed until a later Update, Render or
        /// Invalidate.
        /// </summary>
        public void AddPoint(System.Windows.Media.Media3D.Point3D point) {
            points.Add(point);
        }

        public virtual bool Activate() {
            isActive = true;
            this.Invalidate();

            return true;
        }

        /// <summary>
        /// Builds a new empty list on each call; it does not return the points field.
        /// </summary>
        public virtual PointList Geometry {
            get {
                var geometry = new PointList();

                return geometry;
            }
        }

        protected virtual void Invalidate() {
            this.OnRefresh();
        }

        public virtual void Update() {
            this.OnRefresh();
        }

        public virtual void Render() {
            this.Update();
        }

        protected virtual void OnRefresh() {
        }

        /// <summary>
        /// The base element never reports a hit.
        /// </summary>
        public virtual bool HitTest(System.Windows.Media.Media3D.Point3D point) {
            return false;
        }

        public virtual void OnClick(System.Windows.Media.Media3D.Point3D point) {
        }
    }
}
