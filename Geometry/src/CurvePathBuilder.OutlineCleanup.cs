/*
 * Rebuilds selected path elements into new outline paths and swaps them in for the originals. The
 * shared flow copies the input, groups connected elements with GroupConnected and flattens each
 * group into a Polygon2 with FlattenSegments. It may simplify or re-segment those polygons, then
 * builds new PathNode items and removes the source groups. Each new item is colored, finished and
 * attached to ActiveChild, and ImproveOrderWithin reorders them with a tolerance from
 * GetUnitScale. ArrangeSegments instead splits curves into two-point sweep shapes, and
 * RemoveMarkedItems strips matching figures from groups and the top level and logs the count.
 */
using System.Collections.Generic;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        /// <summary>
        /// Runs the shared flow with PolygonClipper.Simplify applied after flattening, so the new
        /// polylines come from the simplified shapes while removal still uses the original groups
        /// in lProfileArray.
        /// </summary>
        public override List<PathNode> FilterGroups(List<PathNode> items)
        {
            this.OnRendered();
            // GroupConnected receives a copy, so whatever it does to its list does not reach the
            // caller's list.
            List<PathNode> lProfile = new List<PathNode>(items);
            List<List<PathNode>> lProfileArray = GroupConnected(lProfile);
            List<Polygon2> EntityPolylineArray = FlattenSegments(lProfileArray);
            EntityPolylineArray = PolygonClipper.Simplify(EntityPolylineArray);

            List<PathNode> lAllOp = BuildPolylines(EntityPolylineArray);

            #region 第一轮，处理封线槽型

            // The selection is cleared and the new items are not selected afterwards in this
            // method.
            this.ClearSelection();
            foreach (List<PathNode> lItem in lProfileArray)
            {
                // Each connected group that was flattened is removed, so only the rebuilt
                // polylines stand in for it.
                this.RemoveItemsFrom(lItem);
            }
            #endregion

            #region 2轮 铣封线的槽型部分

            foreach (PathNode Item in lAllOp)
            {
                // Color comes from ActiveChild and each item is attached to it after Finish, so
                // ActiveChild has to be non-null here or the GetColor call throws.
                Item.SetFillColor(this.ActiveChild.GetColor());
                Item.Finish();
                Item.ApplyHostCanvas(this.ActiveChild);
            }

            #endregion
            #region 封线槽型
            // Ordering tolerance is 0.001 when Unit is Millimeter and 0.01 for any other unit.
            double dispose = this.GetUnitScale();
            this.ImproveOrderWithin(lAllOp, dispose, true);
            this.OnMeasured();
            #endregion


            return lAllOp;
        }

        /// <summary>
        /// Like FilterGroups, but each polygon is turned into elements by BuildElements and colored
        /// and ordered on its own.
        /// </summary>
        public override List<PathNode> FilterTexts(List<PathNode> items)
        {
            this.OnRendered();
            List<PathNode> lProfile = new List<PathNode>(items);
            List<List<PathNode>> lProfileArray = GroupConnected(lProfile);
            List<Polygon2> EntityPolylineArray = FlattenSegments(lProfileArray);
            
            // Uses the alternate simplification, unlike FilterGroups, and the cleaned list then
            // feeds the per-outline element moves below.
            EntityPolylineArray = PolygonClipper.SimplifyAlternate(EntityPolylineArray);

            this.ClearSelection();
            // The result holds the element moves of each outline, appended in the loop.
            List<PathNode> lAllOp = new List<PathNode>();

            foreach (Polygon2 Item in EntityPolylineArray)
            {
                List<PathNode> lTemp = BuildElements(Item);
                lAllOp.AddRange(lTemp);

                #region 第一轮，处理封线槽型

                // This removal of the source groups sits inside the per-polygon loop, so it runs
                // once per polygon and not at all when EntityPolylineArray is empty.
                foreach (List<PathNode> lCololProfile in lProfileArray)
                {
                    this.RemoveItemsFrom(lCololProfile);
                }

                #endregion
                #region 2轮 铣封线的槽型部分

                foreach (PathNode iOp in lTemp)
                {
                    iOp.SetFillColor(this.ActiveChild.GetColor());
                    iOp.Finish();
                    iOp.ApplyHostCanvas(this.ActiveChild);
                }
                #endregion

                #region 封线槽型

                double dispose = this.GetUnitScale();
                // Ordering is done only within each outline's element moves.
                this.ImproveOrderWithin(lTemp, dispose, true);
                #endregion
            }

            // OnMeasured runs once, after every outline has been handled.
            this.OnMeasured();
            return lAllOp;

        }

        /// <summary>
        /// 将槽型轨迹封线
        /// </summary>
        /// <returns></returns>
        public List<PathNode> ArrangeDefault()
        {
            // Works on the current selection; ArrangeItems copies the list at its start, before it
            // clears the selection.
            return ArrangeItems(this.Selected);
        }

        /// <summary>
        /// Same flow as FilterGroups but with no simplification, so polylines are built straight
        /// from the flattened polygons.
        /// </summary>
        public List<PathNode> ArrangeItems(List<PathNode> items)
        {
            this.OnRendered();
            List<PathNode> lProfile = new List<PathNode>(items);
            List<List<PathNode>> lProfileArray = GroupConnected(lProfile);
            List<Polygon2> EntityPolylineArray = FlattenSegments(lProfileArray);

            List<PathNode> lAllOp = BuildPolylines(EntityPolylineArray);

            this.ClearSelection();

            #region 第一轮，处理封线槽型

            foreach (List<PathNode> lCololProfile in lProfileArray)
            {
                this.RemoveItemsFrom(lCololProfile);
            }

            #endregion
            #region 2轮 铣封线的槽型部分

            foreach (PathNode item in lAllOp)
            {
                item.SetFillColor(this.ActiveChild.GetColor());
                item.Finish();
                item.ApplyHostCanvas(this.ActiveChild);
            }

            #endregion

            #region 封线槽型

            double dispose = this.GetUnitScale();
            this.ImproveOrderWithin(lAllOp, dispose, true);

            #endregion

            this.OnMeasured();
            return lAllOp;

        }

        /// <summary>
        /// G代码，单线程小圆弧
        /// </summary>
        /// <returns></returns>
        public List<PathNode> ArrangeDefaultCompact()
        {
            return ArrangeGrouped(this.Selected);
        }

        /// <summary>
        /// G代码，单线程小圆弧
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<PathNode> ArrangeGrouped(List<PathNode> items)
        {
            this.OnRendered();
            List<PathNode> lProfile = new List<PathNode>(items);
            List<List<PathNode>> lProfileArray = GroupConnected(lProfile);
            List<Polygon2> EntityPolylineArray = FlattenSegments(lProfileArray);

            // ConvertToKeys turns the polygons into 3D point polylines, which the loop below
            // rebuilds as polygons of straight segments.
            List<Polyline3D> lOutPloyooo = MeshExtensions.ConvertToKeys(EntityPolylineArray);

            List<Polygon2> lAllEntityArray = new List<Polygon2>();
            foreach (Polyline3D itemLine in lOutPloyooo)
            {
                Polygon2 Item = new Polygon2();
                // Each consecutive point pair becomes one ArcSegment with a null third argument,
                // so a polyline of 5 points yields 4 segments; one with a single point yields an
                // empty polygon that is still added.
                for (int i = 0; i < itemLine.Count - 1; i++)
                {
                    Item.Add(new ArcSegment(itemLine[i], itemLine[i + 1], null));
                }
                lAllEntityArray.Add(Item);
            }

            List<PathNode> lAllOp = BuildPolylines(lAllEntityArray);
            this.ClearSelection();
            foreach (List<PathNode> lCololProfile in lProfileArray)
            {
                this.RemoveItemsFrom(lCololProfile);
            }

            foreach (PathNode Item in lAllOp)
            {
                Item.SetFillColor(this.ActiveChild.GetColor());
                Item.Finish();
                Item.ApplyHostCanvas(this.ActiveChild);
            }
            #region 封线槽型
            double dispose = this.GetUnitScale();
            this.ImproveOrderWithin(lAllOp, dispose, true);
            #endregion


            this.OnMeasured();
            return lAllOp;
        }
        /// <summary>
        /// 封线槽型小圆弧
        /// </summary>
        /// <returns></returns>
        public List<PathNode> ArrangeDefaultGrouped()
        {
            return ArrangeSegments(this.Selected);
        }

        /// <summary>
        /// 封线槽型小圆弧
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<PathNode> ArrangeSegments(List<PathNode> items)
        {
            // Polylines and curves go to lProfile for splitting; every other element goes to
            // lArmation and is only re-selected at the end.
            List<PathNode> lProfile = new List<PathNode>(), lArmation = new List<PathNode>();
            foreach (PathNode iTrack in items)
            {

                if (iTrack.GetAnchor() == ElementKind.Polyline || iTrack.GetAnchor() == ElementKind.Curve)
                {
                    lProfile.Add(iTrack);
                    continue;
                }
                lArmation.Add(iTrack);
            } 
            this.OnRendered();

            List<PathNode> lAllOp = new List<PathNode>();
            this.ClearSelection();
            foreach (PathNode iTrack in lProfile)
            {
                List<Polyline3D> lPloyooo = iTrack.GetSegments();

                foreach (Polyline3D Item in lPloyooo)
                {
                    for (int i = 0; i < Item.Count - 1; i++)
                    {
                        // Each consecutive point pair of every segment list becomes its own
                        // two-point SweepShape, colored from and attached to the source element's
                        // host canvas rather than ActiveChild.
                        SweepShape Op = new SweepShape(StringDecoder.DecryptString3(871140242), this.Style, true);
                        Op.AddPoint2(Item[i]);
                        Op.AddPoint2(Item[i + 1]);
                        Op.SetFillColor(iTrack.GetHostCanvas().GetColor());
                        Op.ApplyHostCanvas(iTrack.GetHostCanvas());
                        lAllOp.Add(Op);
                    }
                }
            }
            // Finish is called only after all shapes have been built.
            foreach (PathNode Item in lAllOp)
            {
                Item.Finish();
            }

            #region 铣卡槽
            // Only the split polylines and curves are removed; the elements in lArmation stay.
            this.RemoveItemsFrom(lProfile);

            #endregion
            #region 铣封线的槽型部分
            // Unlike the other passes, this one leaves the new shapes and the untouched elements
            // selected, and skips ImproveOrderWithin.
            this.SelectRange(lAllOp);
            this.SelectRange(lArmation);

            #endregion
            this.OnMeasured();
            return lAllOp;
        }
        /// <summary>
        /// Returns the tolerance passed to ImproveOrderWithin: 0.001 for Millimeter, 0.01
        /// otherwise.
        /// </summary>
        protected double GetUnitScale()
        {
            if (this.Unit == TORVITRO.GraphicsUnit.Millimeter)
            {
                return 0.001;
            }
            return 0.01;
        }

        /// <summary>
        /// Splits items into Group-kind elements and the rest, removes matching figures from each
        /// group's IsInitialized collection and from the builder, and adds every removal to num.
        /// </summary>
        private void RemoveMarkedItems(List<PathNode> items)
        {
            this.OnRendered();
            this.InvalidateLayout();
            List<PathNode> s = new List<PathNode>();
            List<PathNode> lPloyooo = new List<PathNode>();
            #region 第一步、优化标记点，分开
            foreach (PathNode Item in items)
            {
                if (Item.GetAnchor() == ElementKind.Group)
                {
                    lPloyooo.Add(Item);
                    continue;
                }
                s.Add(Item);
            }
            #endregion

            #region 第二步、处理槽型+格口
            int num = 0;
            #endregion

            // The foreach casts each Group-kind item to CompositeShape, so such an item of another
            // type throws InvalidCastException.
            foreach (CompositeShape iStyle in lPloyooo)
            {
                // Matches from each group's own IsInitialized collection are removed from that
                // collection, so the group stays but loses those members.
                List<PathNode> lProfile = ExtractMatchingFigures(iStyle.IsInitialized);
                num += lProfile.Count;

                #region 处理卡槽

                foreach (PathNode iTool in lProfile)
                {
                    iStyle.IsInitialized.Remove(iTool);
                }
                #endregion
            }

            #region 封线槽型
            List<PathNode> lList = ExtractMatchingFigures(s);
            num += lList.Count;
            // RemoveItemsFrom is skipped when no top-level item matched.
            if (lList.Count > 0)
            {
                this.RemoveItemsFrom(lList);
            }
            #endregion
            // Logs the total count; which text is chosen depends on whether more than one
            // top-level item matched, not on the total.
            FileLogger.Write(new object[] { PageEnumerator.JoinText(num.ToString(), lList.Count > 1 ? StringDecoder.DecryptString3(871139921) : StringDecoder.DecryptString4(1188681471), 979, 987) });
            this.OnMeasured();
            this.Invalidate();
        }
    }
}
