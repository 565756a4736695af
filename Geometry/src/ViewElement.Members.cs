namespace Geometry {
    /// <summary>
    /// The coloured, selectable, hideable items of the 3D view that derive from ViewElement and
    /// draw through a VertexBufferManager: their state and virtual hooks, from the other
    /// version's copy of the class (ViewElement.cs). Subclasses supply geometry, bounds, hit
    /// testing and refresh behaviour through the hooks.
    /// </summary>
    public partial class ViewElement {
        protected VertexBufferManager owner;
        protected System.Windows.Media.Color color;

        public System.Windows.Media.Color Color()
        {
            return color;
        }

        public void Color(System.Windows.Media.Color value)
        {
            // Re-renders only when the colour actually changes, so setting the same colour
            // costs nothing.
            if (color != value) {
                color = value;
                this.Render();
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

        public void Highlighted(bool value)
        {
            highlighted = value;
        }

        /// <summary>
        /// Setting a new owner invalidates the element so it refreshes against that owner.
        /// </summary>
        public void Owner(VertexBufferManager value)
        {
            owner = value;
            this.Invalidate();
        }

        protected System.Windows.Rect bounds;
        protected bool visible;

        public bool Visible()
        {
            return visible;
        }

        public void Visible(bool value)
        {
            visible = value;
        }

        protected bool dirty;
        protected object tag;

        public object Tag()
        {
            return tag;
        }

        public void Tag(object value)
        {
            tag = value;
        }

        public static double DefaultScale = 1d;

        public virtual System.Windows.Rect Bounds()
        {
            return bounds;
        }

        public ViewElement(VertexBufferManager owner) {
            this.owner = owner;
            points = new PointList();
            color = SubmitEventArgs.GetColor(227, 145);
            isActive = false;
            visible = true;
            dirty = false;
        }

        /// <summary>
        /// Hidden elements are never reattached; visible ones are when dirty or when either bounds
        /// test on the current bounds passes.
        /// </summary>
        public void CheckBounds() {
            System.Windows.Rect defaultBounds = DrawingItem.DefaultBounds;

            if (visible) {
                if (dirty
                    || XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectTest(ref defaultBounds, this.Bounds(), 968,
                        993)
                    || XamlGeneratedNamespace.GeneratedInternalTypeHelper.RectTest(ref defaultBounds, this.Bounds(), 978, 1016)) {
                    this.OnAttached();
                }
            }
        }

        /// <summary>
        /// Forwards to OnResized; the base does nothing, so movement depends entirely on the
        /// subclass.
        /// </summary>
        public void Translate(double x, double y) {
            this.OnResized(x, y);
        }

        protected virtual void OnAttached() {
        }

        protected virtual void OnResized(double x, double y) {
        }

        public void AddPoint(System.Windows.Media.Media3D.Point3D point) {
            points.Add(point);
        }

        /// <summary>
        /// Marks the element active and refreshes it; the base always reports success.
        /// </summary>
        public virtual bool Activate() {
            isActive = true;
            this.Invalidate();

            return true;
        }

        /// <summary>
        /// The base returns a new empty list on every call rather than the stored points.
        /// </summary>
        public virtual PointList Geometry()
        {
            var geometry = new PointList();

            return geometry;
        }

        /// <summary>
        /// Invalidate, Update and Render all end in OnRefresh in the base, so overriding OnRefresh
        /// covers all three paths.
        /// </summary>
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

        public virtual void OnClick(System.Windows.Media.Media3D.Point3D point) {
        }

        // The callers' names: the draw pass (CheckBounds draws a visible element that is dirty or
        // in view), the colour, the points the element stands on (snap candidates), the selection.
        public void Redraw() {
            this.CheckBounds();
        }

        public void Draw() {
            this.CheckBounds();
        }

        public void UpdateMarker() {
            this.CheckBounds();
        }

        public void SetColor(System.Windows.Media.Color value) {
            this.Color(value);
        }

        public PointList GetPoints() {
            return points;
        }

        public void SetSelected(bool value) {
            this.Selected = value;
        }
    }
}
