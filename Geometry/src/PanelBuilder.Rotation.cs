/*
 * Replaces contour sets with simplified outlines, moves and rotates content through 3D matrices,
 * and turns the current selection about the centre of its combined bounds. FilterTexts projects
 * the view bounds of each contour set to 2D polygons, flattens and simplifies them, then builds
 * one new contour set per polygon and removes the originals, between calls to OnRendered and
 * OnMeasured. Translate and RotateAroundAxis each start from an identity matrix, fold one
 * transformation into it and pass it to ApplyTransform. The three face methods share one pattern:
 * refresh an empty selection, normalize the angle, find the centre of the bounds and rotate about
 * one world axis.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;

namespace Geometry
{   
    public partial class PanelBuilder : CadObject
    {
        public override List<PathNode> FilterTexts(List<PathNode> items)
        {
            OnRendered();
            List<PathNode> objsNew = new List<PathNode>();
            List<PathNode> result = new List<PathNode>();
            List<Polygon2> posList = new List<Polygon2>();
            double toolD = 0;

            foreach (PathNode element in items)
            {
                // Only ContourSet entries are used; any other node is neither copied to the result
                // nor removed.
                if (element.GetAnchor() != ShapeKind.ContourSet)
                    continue;

                posList.AddRange(MeshExtensions.ProjectItems(((ContourSet)element).GetViewBounds()));

                objsNew.Add(element);
            }

            // With no projected polygons the method returns an empty list and leaves the input
            // items in place.
            if (posList.Count == 0)
            {
                return result;
            }

            // toolD is read from the start point of the first segment of the first polygon before
            // ApplyValueToAll sets every polygon to 0, and TransformSegments later passes it back
            // to each simplified polygon.
            var boundsPos = posList[0][0].GetStartPoint();

            toolD = PageSummaryComparer.GetZ(ref boundsPos, 628, 537);

            MeshExtensions.ApplyValueToAll(posList, 0d);

            // SimplifyAlternate can change how many polygons there are, so the result holds one
            // contour set per simplified polygon, not one per input item.
            posList = OutlineClipper.SimplifyAlternate(posList);

            ClearSelection();

            foreach (var item in posList)
            {
                item.TransformSegments(toolD);

                var guide = new ContourSet(
StringDecoder.DecodeString(1390533207), Style, true);

                guide.GetViewBounds().Add(item);

                // Each new contour takes the next colour from ActiveChild, so neighbouring
                // outlines get different colours.
                guide.SetFillColor(this.ActiveChild.NextColor());

                guide.GetAnchor();

                guide.SetLoaded(true);
                
                guide.ApplyHostCanvas(this.ActiveChild);

                result.Add(guide);
            }

            ClearSelection();
            // The originals are removed only after every replacement has been built.
            RemoveItemsFrom(objsNew);
            OnMeasured();

            return result;
        }

        public void TranslateBy(double x, double y, double z)
        {
            Translate(new Vector3D(x, y, z));
        }

        public void Translate(Vector3D offset)
        {
            Matrix3D identity = ControlExtensions.GetIdentityMatrix(
65, 10);
            Matrix3D matrix = identity;
            ResourceReader.ApplyScale(ref matrix, offset, 95, 109);
            this.ApplyTransform(matrix);
        }

        /// <summary>
        /// Brings the angle into 0 to 360 degrees, keeping 360 itself. For example, -30 becomes
        /// 330, and 725 becomes 365 and then 5.
        /// </summary>
        private double NormalizeAngle(double angle)
        {
            while (angle < 0)
                angle += 360;
            while (angle > 360)
                angle -= 360;

            return angle;
        }

        public void RotateAroundAxis(Vector3D center, Vector3D axis, double angle)
        {
            Matrix3D matrix = ControlExtensions.GetIdentityMatrix(
516, 591);
            double normalized = NormalizeAngle(angle);

            // The WPF Quaternion constructor takes the angle in degrees.
            Quaternion rotation = new Quaternion(axis, normalized);
            // The rotation is applied about the given centre, converted to a point, not about the
            // origin.
            StrokeRenderer.RotateMatrixAt(ref matrix, rotation, Point3DExtensions.VectorToPoint(center), 1021, 1001);
            this.ApplyTransform(matrix);
        }

        public void AddUpperFace(double angle)
        {
            // The selection is refreshed once. If it is still empty the method returns, so
            // GetBounds never receives an empty list.
            if (Selected.Count == 0)
                RefreshSelection();
            if (Selected.Count == 0)
                return;

            angle = NormalizeAngle(angle);

            Rect3D bounds = GetBounds(Selected);
            // Each coordinate of the centre adds half the bounds size on that axis to the value
            // ChartPanel.SelectAxis reads from the bounds. The rotation is about the Z axis.
            Vector3D center = new Vector3D(ChartPanel.SelectAxis(ref bounds, 760, 708) + ValueConverter.GetSizeX(ref bounds, 936, 928) / 2, ChartPanel.SelectAxis(ref bounds, 350, 355) + ScriptWindow.GetSizeY(ref bounds, 485, 437) / 2, ChartPanel.SelectAxis(ref bounds, 985, 999) + bounds.SizeZ / 2);

            RotateAroundAxis(center, new Vector3D(0, 0, 1), angle);
        }

        public void AddRightFace(double angle)
        {
            if (Selected.Count == 0)
                RefreshSelection();
            if (Selected.Count == 0)
                return;

            angle = NormalizeAngle(angle);

            Rect3D bounds = GetBounds(Selected);
            Vector3D center = new Vector3D(ChartPanel.SelectAxis(ref bounds, 718, 754) + ValueConverter.GetSizeX(ref bounds, 991, 983) / 2, ChartPanel.SelectAxis(ref bounds, 723, 750) + ScriptWindow.GetSizeY(ref bounds, 26, 74) / 2, ChartPanel.SelectAxis(ref bounds, 451, 509) + bounds.SizeZ / 2);

            // Same centre computation as AddUpperFace, but the rotation is about the X axis.
            RotateAroundAxis(center, new Vector3D(1, 0, 0), angle);
        }

        public void AddFrontFace(double angle)
        {
            if (Selected.Count == 0)
                RefreshSelection();
            if (Selected.Count == 0)
                return;

            angle = NormalizeAngle(angle);

            Rect3D bounds = GetBounds(Selected);
            Vector3D center = new Vector3D(
ChartPanel.SelectAxis(ref bounds, 486, 474) + ValueConverter.GetSizeX(ref bounds, 841, 833) / 2, ChartPanel.SelectAxis(ref bounds, 254, 195) + ScriptWindow.GetSizeY(ref bounds, 801, 881) / 2, ChartPanel.SelectAxis(ref bounds, 956, 898) + bounds.SizeZ / 2);

            // Rotation about the Y axis.
            RotateAroundAxis(center, new Vector3D(0, 1, 0), angle);
        }
        
        public void BuildDemoScene()
        {
            var p = new GridLayoutPanel(StringDecoder.DecryptString(
428062912), Style);
            // Three points define the first shape; IntersectArc later uses exactly these three.
            p.GetPointSet().Add(new Point3D(10, 10, 10));
            p.GetPointSet().Add(new Point3D(20, 20, 10));
            p.GetPointSet().Add(new Point3D(20, 15, 40));

            p.SetFillColor(StrokeRenderer.SelectNamedColor(
752, 715));
            p.Finish();

            this.ActiveChild.AddLast(p);

            var w = new SceneView(
StringDecoder.DecodeString2(417595646), Style);

            // The fifth point repeats the first, outlining a 200 by 200 square at height 20 that
            // SetClosed also marks as closed.
            w.GetPointSet().Add(new Point3D(-100, -100, 20));
            w.GetPointSet().Add(new Point3D(100, -100, 20));
            w.GetPointSet().Add(new Point3D(100, 100, 20));
            w.GetPointSet().Add(new Point3D(-100, 100, 20));
            w.GetPointSet().Add(new Point3D(-100, -100, 20));

            w.SetFillColor(PageSummaryComparer.MakeColor(128, 0, 255, 0, 418, 397));
            w.SetClosed(true);
            w.Finish();

            this.ActiveChild.AddLast(w);

            // Only the first three points of each shape are passed.
            var v = ArcGeometry.IntersectArc(
w.GetPointSet()[0], w.GetPointSet()[1], w.GetPointSet()[2],
p.GetPointSet()[0], p.GetPointSet()[1], p.GetPointSet()[2]);

            // A segment is added only when exactly two points come back; any other count is logged
            // together with IsArcCrossing's result for the same six points.
            if(v.Length == 2)
            {
                {
                    var t = new SceneElement(StringDecoder.ResolveCachedString(1265197007), Style);

                    t.GetPointSet().Add(v[0]);
                    t.GetPointSet().Add(v[1]);

                    t.SetFillColor(StyledShape.PickColor(61, 89));
                    t.Finish();

                    this.ActiveChild.AddLast(t);
                }
            }
            else
            {
                FileLogger.Write(new object[] { StringDecoder.DecryptString3(
871140333) + ArcGeometry.IsArcCrossing(w.GetPointSet()[0], w.GetPointSet()[1], w.GetPointSet()[2],
p.GetPointSet()[0], p.GetPointSet()[1], p.GetPointSet()[2]) });
            }
        }

        public Rect3D GetBounds(List<PathNode> items)
        {
            // The list must hold at least one item. The first item's bounds seed the union, and
            // that item is unioned again in the loop, which leaves the bounds unchanged.
            Rect3D bounds = items[0].GetBounds3D();
            foreach (var item in items)
                ScriptPanel.UnionBounds(ref bounds, item.GetBounds3D(), 653, 652);
            return bounds;
        }

        public List<PathNode> CreateShapes(Point3D start, Point3D end, double distance, bool flag1, bool flag2, bool flag3 = true)
        {
            // Builds surfaces from the current selection with the given points, distance and
            // flags; flag3 defaults to true.
            return BuildSurfaces(Selected, start, end, distance, flag1, flag2, flag3);
        }
    }
}
