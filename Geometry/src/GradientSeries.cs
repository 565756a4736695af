/*
 * Draws an outline built from a Rect and, when isVisible is set, a blended fill, through the
 * owner's mesh calls. BuildPoints turns the Rect into five points and BuildVertices turns those
 * into colored vertices. Invalidate uploads the vertices into a newly created mesh, while Update
 * rewrites the data of the current mesh. OnAttached draws the fill first, then restores the blend
 * state and draws the outline.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public class GradientSeries : ViewElement
    {
        /// <summary>
        /// When true, BuildVertices adds four fill vertices in fillColor and OnAttached draws them
        /// before the outline. When false, only the outline exists.
        /// </summary>
        private bool isVisible;
        private Color fillColor;

        public void SetIsVisible(bool value)
        {
            this.isVisible = value;
            // This calls Invalidate rather than Update because switching visibility moves the
            // vertex count between points.Count and points.Count + 4, and the mesh is created at
            // that size.
            this.Invalidate();
        }

        public void SetFillColor(Color value)
        {
            fillColor = value;
            this.Invalidate();
        }

        public GradientSeries(Rect rect, VertexBufferManager manager) : base(manager)
        {
            this.BuildPoints(rect);
        }

        public void BuildPoints(Rect rect)
        {
            // The rect is stored in bounds and the point list is rebuilt from scratch, so calling
            // this again replaces the outline rather than extending it.
            bounds = rect;
            points.Clear();
            points.Add(new Point3D(SerialController.SelectRectEdge(ref rect, 824, 862), ItemComparer.GetRectTop(ref rect, 591, 587), 0));
            points.Add(new Point3D(SerialController.SelectRectEdge(ref rect, 655, 744), ItemComparer.GetRectTop(ref rect, 597, 593), 0));
            points.Add(new Point3D(SerialController.SelectRectEdge(ref rect, 782, 873), RectYAccess.GetY(ref rect, 393, 462), 0));
            points.Add(new Point3D(SerialController.SelectRectEdge(ref rect, 418, 452), RectYAccess.GetY(ref rect, 922, 989), 0));
            points.Add(new Point3D(rect.Left, rect.Top, 0));
            if (isActive)
            {
                this.Update();
            }
            else
            {
                this.Invalidate();
            }
        }

        protected override void Invalidate()
        {
            base.Invalidate();
            owner.RemoveMesh(renderer);
            ColoredVertex[] vertices = this.BuildVertices();
            // The mesh is sized from the array. BuildPoints always adds five points, so it holds
            // five vertices when the fill is hidden and nine when it is visible.
            renderer = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
            owner.SetVertexData<ColoredVertex>(renderer, vertices);
        }

        public override void Update()
        {
            base.Update();
            // Only an active element keeps its mesh and gets new data written into it. An inactive
            // one goes through Invalidate and gets a new mesh.
            if (isActive)
            {
                owner.SetIndexData<ColoredVertex>(renderer, this.BuildVertices());
            }
            else
            {
                this.Invalidate();
            }
        }

        private ColoredVertex[] BuildVertices()
        {
            ColoredVertex[] vertices = null;
            if (this.isVisible)
            {
                vertices = new ColoredVertex[points.Count + 4];
                for (int index = 0; index < points.Count; index++)
                {
                    vertices[index] = new ColoredVertex(points[index], color);
                }
                // The fill uses points 0, 1, 3 and 2 in that order, so the triangle strip drawn
                // from index points.Count forms triangles (0,1,3) and (1,3,2) of the outline
                // points. This needs at least four points, which BuildPoints supplies.
                Point3D first = points[0];
                Point3D second = points[1];
                Point3D fourth = points[3];
                vertices[points.Count] = new ColoredVertex(new Point3D(CurvePath.ExtractX(ref first, 7, 98), ImageLibrary.GetY(ref first, 777, 862), PrintSettings.GetPointZ(ref first, 40, 27)), fillColor);
                vertices[points.Count + 1] = new ColoredVertex(new Point3D(CurvePath.ExtractX(ref second, 177, 212), ImageLibrary.GetY(ref second, 291, 372), PrintSettings.GetPointZ(ref second, 819, 768)), fillColor);
                vertices[points.Count + 2] = new ColoredVertex(new Point3D(CurvePath.ExtractX(ref fourth, 570, 607), ImageLibrary.GetY(ref fourth, 48, 103), PrintSettings.GetPointZ(ref fourth, 468, 487)), fillColor);
                vertices[points.Count + 3] = new ColoredVertex(new Point3D(points[2].X, points[2].Y, points[2].Z), fillColor);
            }
            else
            {
                vertices = new ColoredVertex[points.Count];
                for (int index = 0; index < points.Count; index++)
                {
                    vertices[index] = new ColoredVertex(points[index], color);
                }
            }
            return vertices;
        }

        protected override void OnRefresh()
        {
        }

        /// <summary>
        /// Draw order matters. The extra vertices start at points.Count and are drawn as a triangle
        /// strip with the changed blend state, and the outline from index 0 is drawn as a line
        /// strip after that state is restored.
        /// </summary>
        protected override void OnAttached()
        {
            if (this.isVisible)
            {
                // The alpha-blend flag and both blend factors are saved here so they can be put
                // back after the fill. The outline is then drawn with the earlier blending.
                bool alphaBlend = owner.Context.GetAlphaBlendEnabled();
                ChartOption sourceBlend = owner.Context.GetSourceBlend();
                ChartOption destinationBlend = owner.Context.GetDestinationBlend();
                owner.Context.SetAlphaBlendEnabled(true);
                owner.Context.SetSourceBlend(ChartOption.InverseDestinationColor);
                // Below, SetCachedState is restored with the saved destination blend, so here it
                // sets the destination factor.
                owner.Context.SetCachedState(ChartOption.DestinationAlpha);
                // The draw starts at vertex points.Count, the first fill vertex, and draws two
                // triangles, which covers all four fill vertices of the strip.
                owner.WriteIndexPair(renderer, owner.Context.GetTriangleStripType(), points.Count, 2);
                owner.Context.SetAlphaBlendEnabled(alphaBlend);
                owner.Context.SetSourceBlend(sourceBlend);
                owner.Context.SetCachedState(destinationBlend);
                // Draws the outline, four segments through the five points.
                owner.WriteIndexPair(renderer, owner.Context.GetLineStripType(), 0, 4);
            }
            else
            {
                // When hidden, only the outline is drawn.
                owner.SetIndexRange(renderer, owner.Context.GetLineStripType());
            }
        }

        internal static Color GetPaletteColor(int first, int second)
        {
            // The two arguments are combined with XOR, and only results from 96 to 108 pick a
            // named color. For example, first 1 and second 97 give 96 and DimGray, and any other
            // result gives Black.
            switch (second ^ first)
            {
                case 96:
                    return Colors.DimGray;
                case 97:
                    return Colors.SeaShell;
                case 98:
                    return Colors.Gold;
                case 99:
                    return Colors.Khaki;
                case 100:
                    return Colors.Chartreuse;
                case 101:
                    return Colors.LimeGreen;
                case 102:
                    return Colors.DarkGreen;
                case 103:
                    return Colors.Lime;
                case 104:
                    return Colors.SeaGreen;
                case 105:
                    return Colors.MediumSpringGreen;
                case 106:
                    return Colors.Turquoise;
                case 107:
                    return Colors.DarkSlateGray;
                case 108:
                    return Colors.Blue;
                default:
                    return Colors.Black;
            }
        }

        internal static void SetRowHeight(System.Windows.Controls.RowDefinition row, System.Windows.GridLength height, int first, int second)
        {
            row.Height = height;
        }

        /// <summary>
        /// Point3D is a struct, so it is taken by ref for the new Z to reach the caller's value.
        /// </summary>
        internal static void SetPointZ(ref Point3D point, double z, int first, int second)
        {
            point.Z = z;
        }

        internal static void SetDecoratorChild(System.Windows.Controls.Decorator decorator, System.Windows.UIElement child, int first, int second)
        {
            decorator.Child = child;
        }

        internal static void AttachMouseEnter(System.Windows.UIElement element, System.Windows.Input.MouseEventHandler handler, int first, int second)
        {
            element.MouseEnter += handler;
        }
    }
}
