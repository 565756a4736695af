// The other version names this base MillToolpath (its main window sets the tools, units and
// cutter size on it and hands it to its G-code generator the same way).
global using MillToolpath = Geometry.ContentGrid;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// The base of the stock simulations (TerrainRenderer, StrokeRenderer): a grid laid over the
    /// stock's extent, and a cutter that is moved along the toolpath and cuts the stock at each
    /// step. Subclasses build and draw the grid and apply the cuts.
    /// </summary>
    public abstract partial class ContentGrid : ViewBase, ActiveTool
    {
        protected D3DViewportBase viewport;

        protected int columns;

        protected int rows;

        protected double cellSize;

        protected double minX;

        protected double minY;

        protected double minZ;

        protected double maxX;

        protected double maxY;

        protected double maxZ;

        protected double depth;

        protected float textureColumns;

        protected float textureRows;

        protected int effectIndex;

        protected ToolShape tool;

        protected Vector toolOffset;

        protected bool wireframe;

        protected bool cutThrough;

        protected int lastTick;

        private D3DFontHost source;

        private ToolLibrary tools;

        private bool metric;

        private bool extendedItems;

        private int detailLevel;

        private Point3D toolPosition;

        private bool hasToolPosition;

        private double stepSize;

        protected ContentGrid(D3DViewportBase viewport)
            : base(null)
        {
            this.viewport = viewport;
            this.tool = new ToolShape(1.0, false);
            this.cellSize = 1.0;
            this.textureColumns = 1f;
            this.textureRows = 1f;
        }

        internal static void AttachMouseLeave(UIElement element, MouseEventHandler handler, int key1, int key2)
        {
            element.MouseLeave += handler;
        }

        internal static void AddDragOverHandler(UIElement element, DragEventHandler handler, int key1, int key2)
        {
            element.DragOver += handler;
        }

        internal static string Concat(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static string ConcatStrings(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        // The tool and the units

        /// <summary>
        /// The library the program's tool changes name their tools from (SelectTool).
        /// </summary>
        public void SetTools(ToolLibrary library)
        {
            tools = library;
        }

        /// <summary>
        /// A tool change of the program: the grid cuts on with the library's tool of that name (its
        /// first tool when none has it), of its radius and, for a ball-end mill, with a ball end.
        /// </summary>
        internal void SelectTool(string name)
        {
            if (tools == null || tools.Count == 0)
                return;
            CamOperation cutter = tools.FindByName(name) ?? tools[0];
            MillTool mill = cutter as MillTool;
            if (mill != null && mill.Diameter > 0.0)
                tool = new ToolShape(mill.Diameter / 2.0, mill.get_Style() == TORVITRO.Cam.MillType.Ball);
        }

        public void SetMetric(bool isMetric)
        {
            metric = isMetric;
        }

        /// <summary>
        /// The step the tool cuts along a move at: the caller passes a tenth of the finest
        /// cutter's radius (the other version names it SetStepSize). The cutter itself comes from
        /// the program's tool changes (SelectTool).
        /// </summary>
        public void SetToolRadius(double radius)
        {
            stepSize = radius;
        }

        public void ShowBasicItems()
        {
            extendedItems = false;
        }

        public void ShowExtendedItems()
        {
            extendedItems = true;
        }

        // ActiveTool

        public void SetSource(D3DFontHost host)
        {
            source = host;
        }

        /// <summary>
        /// True once a render source is set.
        /// </summary>
        public bool IsReady()
        {
            return source != null;
        }

        public void SetDetailLevel(int level)
        {
            detailLevel = level;
        }

        /// <summary>
        /// Draws what the simulation has built up.
        /// </summary>
        public void Flush()
        {
            FlushSegments();
            RenderContent();
        }

        public virtual void Dispose()
        {
            source = null;
            hasToolPosition = false;
        }

        // The grid

        /// <summary>
        /// Lays the grid over the stock from (x, y) with the given width and height: the stock
        /// top is at Z 0 and its bottom one tenth of its shorter side below. The cells get
        /// smaller with each detail level; the last column and row end on the stock's edge.
        /// </summary>
        public virtual void Arrange(double x, double y, double width, double height)
        {
            minX = x;
            minY = y;
            maxX = x + width;
            maxY = y + height;
            maxZ = 0.0;
            depth = Math.Min(width, height) / 10.0;
            minZ = maxZ - depth;
            cellSize = Math.Max(width, height) / (100.0 * (detailLevel + 1));
            columns = (int)Math.Ceiling(width / cellSize) + 1;
            rows = (int)Math.Ceiling(height / cellSize) + 1;
            textureColumns = columns - 1;
            textureRows = rows - 1;
            // The cutter's footprint is taken to the grid's own corner, where column and row 0 lie.
            toolOffset = new Vector(x, y);
            hasToolPosition = false;
            BuildGrid(x, y, width, height);
        }

        /// <summary>
        /// Builds the grid's geometry once it is laid out; a simulation that draws no grid of its
        /// own (StrokeRenderer) lays none.
        /// </summary>
        protected virtual void BuildGrid(double x, double y, double width, double height)
        {
        }

        /// <summary>
        /// Moves the tool to point. Unless moveOnly is set, the tool cuts along the way, at the
        /// step SetToolRadius gave, or at half a cell without one.
        /// </summary>
        protected virtual void ProcessPoint(Point3D point, bool moveOnly)
        {
            if (!moveOnly && hasToolPosition)
            {
                Vector3D path = point - toolPosition;
                double step = stepSize > 0.0 ? stepSize : cellSize / 2.0;
                int steps = Math.Max(1, (int)Math.Ceiling(path.Length / step));
                for (int i = 1; i <= steps; i++)
                {
                    Cut(toolPosition + path * ((double)i / steps), i == steps);
                }
            }
            toolPosition = point;
            hasToolPosition = true;
        }

        /// <summary>
        /// One cut of the tool at position; the base records only when it happened.
        /// </summary>
        protected virtual void Cut(Point3D position, bool notify)
        {
            BeginCut();
            if (notify)
                InvalidateContent();
        }

        /// <summary>
        /// Each cut (TerrainRenderer's too, which cuts on its own) records when it happened and
        /// asks for a frame, so the stock is seen as it is cut.
        /// </summary>
        protected void BeginCut()
        {
            lastTick = Environment.TickCount;
            RequestFrame();
        }

        /// <summary>
        /// The unit normal of the triangle first, second, third.
        /// </summary>
        protected Vector3 ComputeNormal(Vector3 first, Vector3 second, Vector3 third)
        {
            Vector3 normal = Vector3.Cross(second - first, third - first);
            normal.Normalize();
            return normal;
        }

        // Drawing

        /// <summary>
        /// Extra geometry drawn before the grid; the base has none.
        /// </summary>
        protected virtual void FlushSegments()
        {
        }

        /// <summary>
        /// The grid itself; the base has none to draw.
        /// </summary>
        protected virtual void RenderContent()
        {
        }

        /// <summary>
        /// Asks for a new frame.
        /// </summary>
        protected virtual void InvalidateContent()
        {
            RequestFrame();
        }

        /// <summary>
        /// The render source, or without one (version A's view sets none) the viewport the grid
        /// draws in, which draws a stock simulation only when asked.
        /// </summary>
        private void RequestFrame()
        {
            if (source != null)
                source.Refresh();
            else
                viewport.Lock();
        }

        public virtual void LoadSettings()
        {
            ApplySettings();
        }

        /// <summary>
        /// The colour scheme picked in the settings panel: the simulation reads its colours again
        /// and then draws anew.
        /// </summary>
        public override void ApplyTheme()
        {
            LoadSettings();
        }

        public override void UpdateLayoutState()
        {
            InvalidateContent();
        }

        public virtual void ApplySettings()
        {
            InvalidateContent();
        }

        /// <summary>
        /// The cutter as the grid sees it: a flat or ball end of the given radius, its tip at the
        /// tool position.
        /// </summary>
        protected class ToolShape
        {
            private double radius;

            private bool ball;

            public ToolShape(double radius, bool ball)
            {
                this.radius = radius;
                this.ball = ball;
            }

            public bool IsBall
            {
                get { return ball; }
            }

            /// <summary>
            /// The footprint around the tip.
            /// </summary>
            public Rect GetBounds()
            {
                return new Rect(-radius, -radius, 2.0 * radius, 2.0 * radius);
            }

            /// <summary>
            /// Where the cutter, with its tip at tip, leaves the grid column whose bottom and
            /// current top are given: { x, y, new top Z }, or null when it does not reach below
            /// the top there.
            /// </summary>
            public float[] Intersect(Vector3 tip, Vector3 bottom, Vector3 top)
            {
                double dx = top.X - tip.X;
                double dy = top.Y - tip.Y;
                double distanceSquared = dx * dx + dy * dy;
                if (distanceSquared > radius * radius)
                    return null;
                double z = tip.Z;
                if (ball)
                    z += radius - Math.Sqrt(radius * radius - distanceSquared);
                if (z >= top.Z)
                    return null;
                return new float[] { top.X, top.Y, (float)z };
            }
        }
    }
}
