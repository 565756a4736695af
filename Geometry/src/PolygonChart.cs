using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
namespace Geometry
{
    /// <summary>Contiene información sobre una cota en 2D.</summary>
    public class PolygonChart: ViewBase2
    {
        /// <summary>
        /// Off by default, so a new chart's buffer holds only the outline vertices until labels are
        /// turned on.
        /// </summary>
        private bool showLabels=false;
        /// <summary>Establece si la cota se mostrará.</summary>
        /// <param name="value">True -> Mostrar, False -> Ocultar</param>
        public void SetShowLabels(bool value)
        {
            // Switching this changes the vertex count by four, so the buffer is rebuilt rather
            // than refilled.
            this.showLabels=value;
            this.OnStateChanged();
        }
        private Color borderColor;
        /// <summary>Color de la cota.</summary>
        /// <param name="value">Color.</param>
        public void SetBorderColor(Color value)
        {
            // Rebuilt so the four extra vertices take the new colour; with labels hidden the
            // colour is kept but not drawn.
            this.borderColor=value;
            this.OnStateChanged();
        }
        /// <summary>Inicializa la cota.</summary>
        /// <param name="bounds">Caja minima contenedora.</param>
        /// <param name="manager">Administrador de geometría.</param>
        public PolygonChart(Rect bounds,GeometryManager manager):base(manager)
        {
            this.BuildOutline(bounds);
        }
        /// <summary>Contiene la cota dentro del rectangulo proporcionado.</summary>
        /// <param name="bounds">Rectangulo que hay que contener.</param>
        public void BuildOutline(Rect bounds)
        {
            Bounds=bounds;
            Points.Clear();
            // Five points form a strip whose last point returns to the top-left corner, closing
            // the outline without a closing primitive.
            Points.Add(new Point3D(ViewItem.ReadRectEdge(ref bounds,442,451),FolderNode.ReadRectEdge(ref bounds,99,32),0));
            Points.Add(new Point3D(RenderBatch.GetRightEdge(ref bounds,759,696),FolderNode.ReadRectEdge(ref bounds,280,347),0));
            Points.Add(new Point3D(RenderBatch.GetRightEdge(ref bounds,628,571),ViewItem.ReadRectEdge(ref bounds,559,597),0));
            Points.Add(new Point3D(ViewItem.ReadRectEdge(ref bounds,1023,902),ViewItem.ReadRectEdge(ref bounds,610,536),0));
            Points.Add(new Point3D(bounds.Left,bounds.Top,0));
            // A closed element refills its existing buffer; otherwise the buffer is created from
            // scratch.
            if(IsClosed)this.Refresh();
            else this.OnStateChanged();
        }
        /// <summary>Crea todas las superficies que constituyen al objeto.</summary>
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            // The old segment is released before a new one replaces it, so a rebuild never keeps
            // two buffers for one element.
            Context.ReleaseSegment(Resources);
            ColoredVertex[] vertices=this.BuildVertices();
            // The buffer is sized exactly to this vertex array, which is why a change in vertex
            // count must come through here and not through Refresh.
            Resources=Context.CreateVertexSegment(vertices.Length,Context.Device().VertexFormat(),false);
            Context.UploadData(Resources,vertices);
        }
        /// <summary>Regenera todas las superficies que constituyen al objeto.</summary>
        public override void Refresh()
        {
            base.Refresh();
            if(IsClosed)
            {
                // Refilling in place only works while the vertex count matches the buffer created
                // in OnStateChanged.
                Context.UploadNonEmpty(Resources,this.BuildVertices());
                return;
            }
            this.OnStateChanged();
        }
        /// <summary>Genera la configuraciones para cada superficie.</summary>
        /// <returns>Superficies.</returns>
        private ColoredVertex[] BuildVertices()
        {
            ColoredVertex[] vertices=null;
            if(!this.showLabels)
            {
                vertices=new ColoredVertex[Points.Count];
                for(var index=0;index<Points.Count;index++)
                    vertices[index]=new ColoredVertex(Points[index],Tint);
            }
            else
            {
                // Four extra vertices follow the outline: 5 points give 9 vertices, with the
                // extras at indices 5 to 8.
                vertices=new ColoredVertex[Points.Count+4];
                for(var index=0;index<Points.Count;index++)
                    vertices[index]=new ColoredVertex(Points[index],Tint);
                // The extras copy points 0,1 and then 3,2, giving two separate segments: one along
                // the first edge and one along the opposite edge.
                vertices[Points.Count+0]=new ColoredVertex(new Point3D(Points[0].X,Points[0].Y,Points[0].Z),borderColor);
                vertices[Points.Count+1]=new ColoredVertex(new Point3D(Points[1].X,Points[1].Y,Points[1].Z),borderColor);
                vertices[Points.Count+2]=new ColoredVertex(new Point3D(Points[3].X,Points[3].Y,Points[3].Z),borderColor);
                vertices[Points.Count+3]=new ColoredVertex(new Point3D(Points[2].X,Points[2].Y,Points[2].Z),borderColor);
            }
            return vertices;
        }
        /// <summary>Genera configuraciones en 3D.</summary>
        protected override void OnInvalidated()
        {
        }
        /// <summary>Genera configuraciones en 2D.</summary>
        protected override void OnUpdated()
        {
            // Without labels the whole buffer is drawn as one strip, so 5 points give 4 connected
            // edges.
            if(!this.showLabels)
            {
                Context.SetTopology(Resources,Context.Device().LineStrip());
                return;
            }
            {
                // The current blend state is captured so it can be put back after the highlight is
                // drawn; later draws then see the device as it was.
                var blend=Context.Device().IsAlphaBlendEnabled();
                var source=Context.Device().GetSourceBlend();
                var destination=Context.Device().GetDestinationBlend();
                Context.Device().SetAlphaBlendEnabled(true);
                Context.Device().SetSourceBlend(RenderState2.InverseDestinationColor);
                Context.Device().SetDestinationBlend(RenderState2.DestinationAlpha);
                // Starts at vertex Points.Count and draws 2 line-list primitives, which uses
                // exactly the 4 appended highlight vertices.
                Context.SetOffsetRange(Resources,Context.Device().LineList(),Points.Count,2);
                Context.Device().SetAlphaBlendEnabled(blend);
                Context.Device().SetSourceBlend(source);
                Context.Device().SetDestinationBlend(destination);
            }
            // Drawn after the blend state is restored; 4 strip primitives from vertex 0 use the 5
            // outline points and never reach the highlight vertices.
            Context.SetOffsetRange(Resources,Context.Device().LineStrip(),0,4);
        }
        /// <summary>Mide el tamaño de una cadena.</summary>
        /// <param name="graphics">Tarjeta grafica virtual.</param>
        /// <param name="text">Cadena.</param>
        /// <param name="font">Fuente.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        /// <returns>Tamaño de la cadena.</returns>
        internal static XSize MeasureText(XGraphics graphics,string text,XFont font,int key1,int key2)
        {
            for(;;)
            {
                // Returns only when key1 XOR key2 equals this case value; for any other pair the
                // loop never exits and the call never returns.
                switch(key2^key1)
                {
                    case 0x0000003A:
                        return graphics.MeasureString(text,font);
                }
            }
        }
        /// <summary>Asígna el valor de una ventana superior.</summary>
        /// <param name="window">Ventana a establecer.</param>
        /// <param name="topmost">True -> Activar ventana, False -> Desactivar ventana</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        internal static void SetTopmost(Window window,bool topmost,int key1,int key2)
        {
            for(;;)
            {
                // Only the matching key pair sets Topmost; any other pair keeps the loop running
                // forever.
                switch(key2^key1)
                {
                    case 0x00000011:
                        window.Topmost=topmost;
                        return;
                }
            }
        }
    }
}
