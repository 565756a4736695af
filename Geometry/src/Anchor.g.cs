using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public class ShapeVisual : ViewBase2
    {
        double size;
        CutterAction action;

        SeriesStore store;

        static SeriesStore rectStore, circleStore, cylinderStore, planeStore, squareStore, triangleStore;

        static ShapeVisual()
        {
            rectStore = new SeriesStore();
            circleStore = new SeriesStore();
            cylinderStore = new SeriesStore();
            planeStore = new SeriesStore();
            squareStore = new SeriesStore();
            triangleStore = new SeriesStore();
        }

        public static int StrokeWidth()
        {
            return 5;
        }

        public Point3D Position()
        {
            return Points.GetPoint();
        }

        public void SetState(CutterAction value)
        {
            if (this.action == value)
                return;

            this.action = value;

            switch (this.action)
            {
                case CutterAction.Rect:
                    store = ShapeVisual.rectStore;
                    break;

                case CutterAction.Circle:
                    store = ShapeVisual.circleStore;
                    break;

                case CutterAction.Cylinder:
                    store = ShapeVisual.cylinderStore;
                    break;

                case CutterAction.Plane:
                    store = ShapeVisual.planeStore;
                    break;

                 case CutterAction.Square:
                    store = ShapeVisual.squareStore;
                    break;

                case CutterAction.Triangle:
                    store = ShapeVisual.triangleStore;
                    break;
            }

            OnStateChanged();
        }

        public static void ResetAll()
        {
            rectStore.Clear();
            circleStore.Clear();
            cylinderStore.Clear();
            planeStore.Clear();
            squareStore.Clear();
            triangleStore.Clear();
        }

       
        public ShapeVisual(Point3D point, Color color, GeometryManager owner) : base(owner)
        {
            store = ShapeVisual.rectStore;
            this.Tint = color;
            AddPoint(point);
            OnStateChanged();
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();

            Point3D position = Position();

            double extent = (StrokeWidth() + 2) / Context.Device().GetCamera().GetZoom();

            this.Bounds = new Rect(position.X - extent - 1d, position.Y - extent - 1d, (2 * extent) + 2, (2 * extent) + 2);

            if (!this.store.Contains(Tint))
            {
                ColoredVertex[] vertices = this.CreateVertices();

                BufferSlot slot = Context.CreateVertexSegment(vertices.Length, Context.Device().GetVertexFormat(), true);

                Context.UploadData(slot, vertices);

                this.store.Add(this.Tint, Context.Device().GetCamera().GetZoom(), slot);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            Point3D position = Position();

            double extent = (StrokeWidth() + 2) / Context.Device().GetCamera().GetZoom();

            this.Bounds = new Rect(position.X - extent, position.Y - extent, extent * 2, extent * 2);
        }

        protected override void OnInvalidated()
        {
        }

        private void RebuildVertices()
        {
            int index = this.store.IndexOf(this.Tint);

            BufferSlot slot = this.store.GetItem(index);

            this.store.SetWeight(index, Context.Device().GetCamera().GetZoom());

            Context.UploadNonEmpty(slot, this.CreateVertices());
        }

        private ColoredVertex[] CreateVertices()
        {
            ColoredVertex[] vertices;

            this.size = StrokeWidth() / Context.Device().GetCamera().GetZoom();

            switch (action)
            {
                case CutterAction.Square:

                    vertices = new ColoredVertex[18];
                    vertices[0] = new ColoredVertex(new Point3D((-this.size / 2), this.size, 0.0), Tint);
                    vertices[1] = new ColoredVertex(new Point3D(-this.size, 0.0, 0.0), Tint);
                    vertices[2] = new ColoredVertex(new Point3D(-this.size, 0.0, 0.0), Tint);
                    vertices[3] = new ColoredVertex(new Point3D((-this.size / 2), -this.size, 0.0), Tint);
                    vertices[4] = new ColoredVertex(new Point3D((-this.size / 2), -this.size, 0.0), Tint);
                    vertices[5] = new ColoredVertex(new Point3D((this.size / 2), -this.size, 0.0), Tint);
                    vertices[6] = new ColoredVertex(new Point3D((this.size / 2), -this.size, 0.0), Tint);
                    vertices[7] = new ColoredVertex(new Point3D(this.size, 0.0, 0.0), Tint);
                    vertices[8] = new ColoredVertex(new Point3D(this.size, 0.0, 0.0), Tint);
                    vertices[9] = new ColoredVertex(new Point3D((this.size / 2), this.size, 0.0), Tint);
                    vertices[10] = new ColoredVertex(new Point3D((this.size / 2), this.size, 0.0), Tint);
                    vertices[11] = new ColoredVertex(new Point3D((-this.size / 2), this.size, 0.0), Tint);
                    vertices[12] = new ColoredVertex(new Point3D((-this.size / 2), this.size, 0.0), Tint);
                    vertices[13] = new ColoredVertex(new Point3D((-this.size / 2), this.size, 0.0), Tint);
                    vertices[14] = new ColoredVertex(new Point3D(0.0, this.size * 2, 0.0), Tint);
                    vertices[15] = new ColoredVertex(new Point3D(0.0, -this.size * 2, 0.0), Tint);
                    vertices[16] = new ColoredVertex(new Point3D(this.size * 2, 0.0, 0.0), Tint);
                    vertices[17] = new ColoredVertex(new Point3D(-this.size * 2, 0.0, 0.0), Tint);
                    break;


                case CutterAction.Circle:

                    vertices = new ColoredVertex[12];
                    vertices[0] = new ColoredVertex(new Point3D(-this.size, this.size, 0.0), Tint);
                    vertices[1] = new ColoredVertex(new Point3D(this.size, this.size, 0.0), Tint);
                    vertices[2] = new ColoredVertex(new Point3D(this.size, this.size, 0.0), Tint);
                    vertices[3] = new ColoredVertex(new Point3D(-this.size, -this.size, 0.0), Tint);
                    vertices[4] = new ColoredVertex(new Point3D(-this.size, -this.size, 0.0), Tint); 
                    vertices[5] = new ColoredVertex(new Point3D(this.size, -this.size, 0.0), Tint);
                    vertices[6] = new ColoredVertex(new Point3D(this.size, -this.size, 0.0), Tint);
                    vertices[7] = new ColoredVertex(new Point3D(-this.size, this.size, 0.0), Tint);
                    vertices[8] = new ColoredVertex(new Point3D(0.0, this.size * 2, 0.0), Tint);
                    vertices[9] = new ColoredVertex(new Point3D(0.0, -this.size * 2, 0.0), Tint);
                    vertices[10] = new ColoredVertex(new Point3D(this.size * 2, 0.0, 0.0), Tint);
                    vertices[11] = new ColoredVertex(new Point3D(-this.size * 2, 0.0, 0.0), Tint);
                    break;


                case CutterAction.Rect:

                    vertices = new ColoredVertex[12];
                    vertices[0] = new ColoredVertex(new Point3D(-this.size, this.size, 0.0), Tint);
                    vertices[1] = new ColoredVertex(new Point3D(-this.size, -this.size, 0.0), Tint);
                    vertices[2] = new ColoredVertex(new Point3D(-this.size, -this.size, 0.0), Tint);

                    vertices[3] = new ColoredVertex(new Point3D(this.size, -this.size, 0.0), Tint);
                    vertices[4] = new ColoredVertex(new Point3D(this.size, -this.size, 0.0), Tint);
                    vertices[5] = new ColoredVertex(new Point3D(this.size, this.size, 0.0), Tint);

                    vertices[6] = new ColoredVertex(new Point3D(this.size, this.size, 0.0), Tint);
                    vertices[7] = new ColoredVertex(new Point3D(-this.size, this.size, 0.0), Tint);
                    vertices[8] = new ColoredVertex(new Point3D(0.0, this.size * 2, 0.0), Tint);

                    vertices[9] = new ColoredVertex(new Point3D(0.0, -this.size * 2, 0.0), Tint);
                    vertices[10] = new ColoredVertex(new Point3D(this.size * 2, 0.0, 0.0), Tint);
                    vertices[11] = new ColoredVertex(new Point3D(-this.size * 2, 0.0, 0.0), Tint);
                    break;


                case CutterAction.Plane:

                    vertices = new ColoredVertex[12];
                    vertices[0] = new ColoredVertex(new Point3D(this.size * 2, this.size * 2, 0.0), Tint);
                    vertices[1] = new ColoredVertex(new Point3D(this.size * 2, this.size, 0.0), Tint);
                    vertices[2] = new ColoredVertex(new Point3D(this.size * 2, this.size, 0.0), Tint);
                    vertices[3] = new ColoredVertex(new Point3D(this.size, this.size, 0.0), Tint);
                    vertices[4] = new ColoredVertex(new Point3D(this.size, this.size, 0.0), Tint);
                    vertices[5] = new ColoredVertex(new Point3D(this.size, this.size * 2, 0.0), Tint);
                    vertices[6] = new ColoredVertex(new Point3D(this.size, this.size * 2, 0.0), Tint);
                    vertices[7] = new ColoredVertex(new Point3D(this.size * 2, this.size * 2, 0.0), Tint);
                    vertices[8] = new ColoredVertex(new Point3D(0.0, this.size * 2, 0.0), Tint);
                    vertices[9] = new ColoredVertex(new Point3D(0.0, -this.size * 2, 0.0), Tint);
                    vertices[10] = new ColoredVertex(new Point3D(this.size * 2, 0.0, 0.0), Tint);
                    vertices[11] = new ColoredVertex(new Point3D(-this.size * 2, 0.0, 0.0), Tint);
                    break;


                case CutterAction.Cylinder:

                    vertices = new ColoredVertex[12];
                    vertices[0] = new ColoredVertex(new Point3D(-this.size * 2, -this.size, 0.0), Tint);
                    vertices[1] = new ColoredVertex(new Point3D(-this.size, -this.size, 0.0), Tint);
                    vertices[2] = new ColoredVertex(new Point3D(-this.size, -this.size, 0.0), Tint);
                    vertices[3] = new ColoredVertex(new Point3D(-this.size, -this.size * 2, 0.0), Tint);
                    vertices[4] = new ColoredVertex(new Point3D(-this.size, -this.size * 2, 0.0), Tint);
                    vertices[5] = new ColoredVertex(new Point3D(-this.size * 2, -this.size * 2, 0.0), Tint);
                    vertices[6] = new ColoredVertex(new Point3D(-this.size * 2, -this.size * 2, 0.0), Tint);
                    vertices[7] = new ColoredVertex(new Point3D(-this.size * 2, -this.size, 0.0), Tint);
                    vertices[8] = new ColoredVertex(new Point3D(0.0, this.size * 2, 0.0), Tint);
                    vertices[9] = new ColoredVertex(new Point3D(0.0, -this.size * 2, 0.0), Tint);
                    vertices[10] = new ColoredVertex(new Point3D(this.size * 2, 0.0, 0.0), Tint);
                    vertices[11] = new ColoredVertex(new Point3D(-this.size * 2, 0.0, 0.0), Tint);
                    break;


                case CutterAction.Triangle:

                    vertices = new ColoredVertex[4];
                    vertices[0] = new ColoredVertex(new Point3D(0.0, this.size * 3, 0.0), Tint);
                    vertices[1] = new ColoredVertex(new Point3D(0.0, -this.size * 3, 0.0), Tint);
                    vertices[2] = new ColoredVertex(new Point3D(this.size * 3, 0.0, 0.0), Tint);
                    vertices[3] = new ColoredVertex(new Point3D(-this.size * 3, 0.0, 0.0), Tint);
                    break;

                default:
                    vertices = null;
                    break;

            }

            return vertices;
        }

        protected override void OnUpdated()
        {
            int index = this.store.IndexOf(this.Tint);

            if (index == -1)
            {
                this.OnStateChanged();
                return;
            }

            if (this.store.GetWeight(index) != Context.Device().GetCamera().GetZoom())
                this.RebuildVertices();

            BufferSlot slot = this.store.GetItem(index);

            Point3D position = Points.GetPoint();

            Context.Device().PushTransform();
            Context.Device().ResetTransform();
            Context.Device().Translate(position);
            Context.Device().Translate(Context.Device().GetCamera().GetOffset());
            Context.Device().Scale(Context.Device().GetCamera().GetZoom(), Context.Device().GetCamera().GetZoom(), 0d);
            Context.Device().ApplyTransform();

            Context.SetTopology(slot, Context.Device().LineListType());

            Context.Device().PopTransform();
        }
    }
}
