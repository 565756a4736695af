/*
 * Builds connectors from collected points. The constructor allocates a two-vertex preview buffer.
 * CreateChildren turns the gathered points into one committed Connector2, colored and rendered by
 * the given ElementGroup. The two static helpers return the arrow cursor and the item count
 * whatever keys they are given.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using AvalonDock;
using Geometry;

namespace Geometry
{
    public class ConnectorGroup : DecoderBase
    {
        #region constructor
        public ConnectorGroup(GeometryManager drawing)
            : base(drawing)
        {
            previewSlot = drawing.CreateVertexSegment(2, drawing.Device().VertexFormat(), false);
            isText = false;
            member = 1;
        }

        public override void AttachTo(Point3D startPoint, Shape2 parent)
        {
            base.AttachTo(startPoint, parent);
            fittingText = true;
        }
        #endregion //constructor
        #region Interface Implementation
        public override List<Shape2> CreateChildren(ElementGroup gas)
        {
            List<Shape2> temp = new List<Shape2>();
            // Each call returns a list holding exactly one connector that carries all collected
            // points.
            Connector2 n = new Connector2(StringDecoder.DecodeString3(1419167300), manager, true);
            n.Points2().AddRange(points);
            n.Color(gas.GetColor());
            // Commit runs after the points and color are set and before the renderer is attached.
            n.Commit();
            n.Renderer(gas);
            temp.Add(n);
            return temp;
        }
        #endregion //Interface Implementation

        internal static System.Windows.Input.Cursor GetCursorFor(int key1, int key2)
        {
            return System.Windows.Input.Cursors.Arrow;
        }

        internal static int GetItemCount(System.Windows.Controls.ItemCollection items, int key1, int key2)
        {
            return items.Count;
        }
    }
}
