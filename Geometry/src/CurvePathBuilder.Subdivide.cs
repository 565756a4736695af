/*
 * Edits path nodes on the builder in three ways: it cuts the corner where two line nodes meet,
 * moves a node's points to a set distance from an axis through another node, and extends or trims
 * a node's endpoint to the nearest snap point on another node. SubdivideSegment, RelaxNodes and
 * ProjectPoint each call RequestRender before editing, and RequestMeasure on every return path
 * after that call. RelaxNodes reads Selected[0] and Selected[1] directly, while SplitEdge returns
 * an empty list when fewer than two nodes are selected and otherwise passes the first two to
 * SubdivideSegment.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public partial class CurvePathBuilder : CadObject {

        public List<PathNode> SplitEdge(double distance) {
            //選択中の2本の線の角を切り分けます。
            if (Selected.Count < 2) return new List<PathNode>();
            // The result lists the nodes in path order, with the filler shape between them when
            // one was made.
            return SubdivideSegment(Selected[0], Selected[1], distance);
        }

        public List<PathNode> SubdivideSegment(PathNode first, PathNode second, double distance) {
            //2本の線の接続点を指定の距離だけ戻し、間を新しい図形でつなぎます。

            this.RequestRender();

            //接続順を確認
            PathNode a = (first.GetPendingParent() == second) ? first : second;
            // a is the node whose pending parent is the other one; b is whichever node is not a.
            PathNode b = (a == first) ? second : first;

            //接続されていない時は端点の位置で順番を決める
            if (first.GetPendingParent() != second && first.GetParent() != second) {
                // SwapNeighbors runs before the next two comparisons, so they see second in the
                // state the call leaves it in.
                if (first.GetMaxPoint() == second.GetMaxPoint()) second.SwapNeighbors();
                // When neither node is linked to the other, matching endpoints decide the order:
                // if first ends where second starts, first leads, and if first starts where second
                // ends, second leads.
                if (first.GetMaxPoint() == second.GetMinPoint()) {
                    a = first;
                    b = second;
                }
                if (first.GetMinPoint() == second.GetMaxPoint()) {
                    a = second;
                    b = first;
                }
            }

            //移動や矯正の前に座標を求めておく
            Point3D start = a.GetPointSet().FirstPoint();
            Point3D corner = a.GetPointSet().LastPoint();
            Point3D end = b.GetPointSet().LastPoint();

            //接続を切る
            a.SetPendingParent(null);
            // The link is cleared from both sides: a loses its pending parent and b loses its
            // parent.
            b.SetParent(null);

            //配列をリストに格納
            List<PathNode> returnInt = new List<PathNode>();
            returnInt.Add(a);

            //両方が直線の時のみ角を切り分ける
            if (first.GetAnchor() == ShapeKind.Line && second.GetAnchor() == ShapeKind.Line) {
                // int0 is computed from corner, the bearing from corner toward start, and
                // distance; int1 uses the same steps toward end.
                Point3D int0 = Point3DExtensions.OffsetByPolar(corner, Point3DExtensions.Bearing(corner, start), distance);
                Point3D int1 = Point3DExtensions.OffsetByPolar(corner, Point3DExtensions.Bearing(corner, end), distance);
                // Point 1 of a and point 0 of b are moved onto the cut points, which shortens both
                // lines at the corner.
                a.MovePoint(1, int0);
                b.MovePoint(0, int1);

                //切り分けた部分を埋める図形
                SweepShape cutImage = new SweepShape(StringDecoder.DecodeString3(1596659218), Style, true);
                cutImage.AddPoint2(int0);
                cutImage.AddPoint2(int1);
                cutImage.Finish();
                cutImage.ApplyHostCanvas(a.GetHostCanvas());
                // The filler takes the host canvas of a and then has Detach called with each of
                // the two nodes.
                cutImage.Detach(a);
                cutImage.Detach(b);
                returnInt.Add(cutImage);
            }
            returnInt.Add(b);

            // The selection is cleared, so SplitEdge cannot act on the same pair again.
            this.ClearSelection();
            this.RequestMeasure();
            return returnInt;

        }

        public void RelaxNodes(double distance, bool perpendicular) {
            //2番目の図形の点を、1番目の図形の始点を通る軸から指定の距離の位置に移動します
            double angle = perpendicular ? 90 : 0;    //軸の角度
            PathNode int0 = Selected[0];  //軸の基になる図形
            PathNode int1 = Selected[1];  //移動する図形

            this.RequestRender();

            SlopeLine intp = null;  //軸

            if (int1 is ConnectorShape || int1 is ArcShape2) {
                //始点だけを移動する
                intp = new SlopeLine(int0.GetPointSet()[0], Point3DExtensions.OffsetByPolar(int0.GetPointSet()[0], angle, 10d));
                SlopeLine normal = intp.ToPerpendicularLine(int1.GetPointSet()[0]);
                Point3D foot = intp.IntersectWith(normal);
                int1.MovePoint(0, Point3DExtensions.OffsetByPolar(foot, Point3DExtensions.Bearing(foot, int1.GetPointSet()[0]), distance));
            } else if (int1 is BallNode) {
                //半径は保ったまま移動する
                double radius = ((BallNode)int1).GetRadius();
                intp = new SlopeLine(int0.GetPointSet()[0], Point3DExtensions.OffsetByPolar(int0.GetPointSet()[0], angle, 10d));
                SlopeLine normal = intp.ToPerpendicularLine(int1.GetPointSet()[0]);
                Point3D foot = intp.IntersectWith(normal);
                int1.MovePoint(0, Point3DExtensions.OffsetByPolar(foot, Point3DExtensions.Bearing(foot, int1.GetPointSet()[0]), distance));
                ((BallNode)int1).SetRadius(radius);
            } else if (int1 is CompositeShape) {
                //外接矩形の中心を基準に最後の点を移動する
                Rect bounds = int1.ComputeBounds();
                // The center is taken from the bounds; for X=0, Y=0, Width=4, Height=2 it is (2,
                // 1, 0). Only the last edge point, at EdgeCount() - 1, is moved.
                Point3D center = new Point3D(bounds.X + bounds.Width / 2d, bounds.Y + bounds.Height / 2d, 0d);
                intp = new SlopeLine(int0.GetPointSet()[0], Point3DExtensions.OffsetByPolar(int0.GetPointSet()[0], angle, 10d));
                SlopeLine normal = intp.ToPerpendicularLine(center);
                Point3D foot = intp.IntersectWith(normal);
                int1.MovePoint(int1.EdgeCount() - 1, Point3DExtensions.OffsetByPolar(foot, Point3DExtensions.Bearing(foot, center), distance));
            } else {
                //全ての点を移動する
                intp = new SlopeLine(int0.GetPointSet()[0], Point3DExtensions.OffsetByPolar(int0.GetPointSet()[0], angle, 10d));
                for (int i = 0; i < int1.GetPointSet().Count; i++) {
                    SlopeLine normal = intp.ToPerpendicularLine(int1.GetPointSet()[i]);
                    Point3D foot = intp.IntersectWith(normal);
                    int1.MovePoint(i, Point3DExtensions.OffsetByPolar(foot, Point3DExtensions.Bearing(foot, int1.GetPointSet()[i]), distance));
                }
            }

            //画像の再構築
            this.DeselectItem(int1);
            this.RequestMeasure();
        }

        /// <summary>
        /// 画像の端点を伸び縮みさせます。
        /// </summary>
        public PathNode ProjectPoint(PathNode node, Point3D target, bool inPlace = false) {
            if (node == null || !node.IsHitTestable()) return null;

            this.RequestRender();

            List<Point3D> intpl = null;       //判定用のリスト
            PathNode comsrc = null;   //接続先の図形
            int wpn = 0;            //動かす端点の番号
            // The endpoint farther from target stays put. If target is nearer the max point, the
            // last index is moved; with three points that is index 2.
            if (Point3DExtensions.Distance3D(target, node.GetMinPoint()) > Point3DExtensions.Distance3D(target, node.GetMaxPoint())) {    //方向判定
                wpn = node.GetPointSet().Count - 1;
            }

            Point3D wp = new Point3D();
            Point3D wp2 = node.GetPointSet()[wpn];    //動かす端点の座標
            foreach (Layer3 layer in Parts) {
                foreach (PathNode outer in layer) {
                    if (node == outer) continue;
                    // The test is on node, not outer, so for these kinds every candidate is
                    // skipped, comsrc stays null and null is returned.
                    if (node.GetAnchor() == ShapeKind.Dimension ||
                        node.GetAnchor() == ShapeKind.Block ||
                        node.GetAnchor() == ShapeKind.Hatch ||
                        node.GetAnchor() == ShapeKind.Image ||
                        node.GetAnchor() == ShapeKind.Text ||
                        node.GetAnchor() == ShapeKind.Group ||
                        node.GetAnchor() == ShapeKind.Marker) continue;

                    intpl = node.GetSnapPoints(outer, wpn);
                    foreach (Point3D ín in intpl) {
                        //自分の上になく、相手の上にある点のうち、端点に最も近いもの
                        if (node.HitTest(ín) || !outer.HitTest(ín)) continue;
                        // The comsrc null check makes the first valid candidate win, so the
                        // default value of wp is never compared. After that, a candidate replaces
                        // it only when strictly closer to the moving endpoint.
                        if (comsrc == null || Point3DExtensions.Distance3D(ín, wp2) < Point3DExtensions.Distance3D(wp, wp2)) {
                            wp = ín;
                            comsrc = outer;
                        }
                    }
                }
            }

            if (comsrc == null) {
                this.RequestMeasure();
                return null;
            }

            if (inPlace) {
                //対象の図形をそのまま変更する
                this.RecordItem(node);
                Point3D center = new Point3D();
                if (node.GetAnchor() == ShapeKind.Arc) center = ((ArcShape)node).Center();
                node.MovePoint(wpn, wp);
                // For an arc, the center is saved before the endpoint moves and then written into
                // point 1.
                if (node.GetAnchor() == ShapeKind.Arc) node.MovePoint(1, center);
                this.DeselectItem(node);
                this.RequestMeasure();
                return null;
            }

            //コピーを変更して返す
            PathNode copy = (PathNode)node.Clone();
            this.RecordItem(copy);
            Point3D copyCenter = new Point3D();
            if (copy.GetAnchor() == ShapeKind.Arc) copyCenter = ((ArcShape)copy).Center();
            copy.MovePoint(wpn, wp);
            if (copy.GetAnchor() == ShapeKind.Arc) copy.MovePoint(1, copyCenter);

            this.RequestMeasure();
            return copy;
        }
    }
}
