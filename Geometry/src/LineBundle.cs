/*
 * Builds a single LineEntity from the points a user places. The builder counts as completed after
 * every added point, so one placement is enough. QuerySegments then turns the buffered points into
 * that entity, tinted and layered from the given group. The file also holds two small static
 * helpers that return an absolute value and a control's font family.
 */
#pragma warning disable 1591

namespace Geometry
{
    
    
    public class LineBundle : ToolPathBuilder
    {
        
        public LineBundle(VertexBufferManager context) : 
                base(context)
        {
            this.Options = context.CreatePointMesh(2, context.Context.VertexFormat, false);
            this.Aborted = false;
            this.StepCounter = 1;
        }
        
        public override void AddPoint(System.Windows.Media.Media3D.Point3D point, DrawingItem item)
        {
            base.AddPoint(point, item);
            // Setting Completed after each point ends the build at the first placement, so
            // QuerySegments sees a buffer holding that point.
            this.Completed = true;
        }
        
        public override global::System.Collections.Generic.List<DrawingItem> QuerySegments(ShapeGroup2 group)
        {
            global::System.Collections.Generic.List<DrawingItem> items = new global::System.Collections.Generic.List<DrawingItem>();
            // The result always has exactly one entity, holding every buffered point in order.
            LineEntity entity = new LineEntity(StringDecoder.DecodeString2(1906432652), this.Context);
            entity.Points.AddRange(this.PointBuffer);
            entity.Color = group.GetTint();
            entity.Finish();
            entity.Layer = group;
            items.Add(entity);
            return items;
        }

        /// <summary>
        /// Returns Math.Abs of value after the loop exits, which needs check XOR key to equal 82.
        /// </summary>
        internal static int AbsoluteValueByMask(int value, int key, int check)
        {
            while ((check ^ key) != 82)
            {
            }
            return System.Math.Abs(value);
        }

        /// <summary>
        /// Returns the control's FontFamily after the loop exits, which needs check XOR key to
        /// equal 49.
        /// </summary>
        internal static System.Windows.Media.FontFamily GetFontFamily(System.Windows.Controls.Control control, int key, int check)
        {
            while ((check ^ key) != 49)
            {
            }
            return control.FontFamily;
        }
    }
}

#pragma warning restore 1591
