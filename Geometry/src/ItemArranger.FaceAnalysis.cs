/*
 * Lines drawing items up against the first item of a list, and recentres grouped items on the
 * centroid of a surface outline. Each AnalyzeFaceSet method reads the first item's bounds once.
 * For every later item it builds a new Matrix3D, puts a translation along one component into it
 * through DrillToolpath2.TranslateMatrix, and applies it, all between BeginUpdate and EndUpdate.
 * The matching RunFaceAnalysis method passes in the class's items list. ComputeSurfaceMoments
 * builds one translation and applies it to the items of every group in groups. The last three
 * static helpers act on a control or script only when two int arguments XOR to a set value.
 */
namespace Geometry
{
    public partial class ItemArranger : ModelBase
    {
        /// <summary>
        /// Moves every item after the first along the third vector component so that its GetRect3DZ
        /// plus GetRectSize reading equals the first item's.
        /// </summary>
        public void AnalyzeFaceSetI(System.Collections.Generic.List<DrawingItem> list)
        {
            // A list with zero or one item is left untouched, and BeginUpdate is not called.
            if (list.Count > 1)
            {
                BeginUpdate();
                // The first item is the fixed reference: its bounds are read once here and it is
                // never transformed.
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    double dx = 0, dy = 0;
                    // Worked example: the reference reads 10 + 4 = 14 and the item reads 3 + 2 =
                    // 5, so dz = 9 and the item moves by +9.
                    double dz = BinaryHelpers.GetRect3DZ(ref bounds, 424, 485) + Win32Api.Gdi.GetRectSize(ref bounds, 320, 300) -
                                (BinaryHelpers.GetRect3DZ(ref itemBounds, 262, 331) + Win32Api.Gdi.GetRectSize(ref itemBounds, 235, 135));
                    // Only the third component is non-zero, so the item keeps its other two
                    // coordinates.
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.Vector3D(dx, dy, dz), 368, 328);
                    list[i].ApplyTransform(matrix);
                }
                // There is no try/finally, so EndUpdate is skipped if any ApplyTransform throws.
                EndUpdate();
            }
        }
        /// <summary>
        /// Runs the A alignment on the class's own items list.
        /// </summary>
        public void RunFaceAnalysisA() { AnalyzeFaceSetA(items); }
        public void AnalyzeFaceSetA(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    double dx = 0, dy = 0;
                    // Only the GetRect3DZ readings are compared. For example, reference 5 and item
                    // 8 give dz = -3.
                    double dz = BinaryHelpers.GetRect3DZ(ref bounds, 53, 120) -
                                BinaryHelpers.GetRect3DZ(ref itemBounds, 521, 580);
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.Vector3D(dx, dy, dz), 78, 118);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisB() { AnalyzeFaceSetB(items); }
        public void AnalyzeFaceSetB(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    // The offset goes into the first vector component and comes from the GetRectX
                    // readings alone.
                    double dx = SceneLayer2.GetRectX(ref bounds, 1018, 1022) -
                                SceneLayer2.GetRectX(ref itemBounds, 681, 685), dy = 0, dz = 0;
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 741, 733);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisC() { AnalyzeFaceSetC(items); }
        public void AnalyzeFaceSetC(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    // Matches the GetRectX plus ReadSizeX sums. For example, 2 + 6 = 8 against 1 +
                    // 3 = 4 gives dx = 4.
                    double dx = SceneLayer2.GetRectX(ref bounds, 593, 597) + RouteGenerator.ReadSizeX(ref bounds, 642, 742) -
                                (SceneLayer2.GetRectX(ref itemBounds, 85, 81) +
                                RouteGenerator.ReadSizeX(ref itemBounds, 840, 812)), dy = 0, dz = 0;
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 355, 347);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisD() { AnalyzeFaceSetD(items); }
        public void AnalyzeFaceSetD(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    double dx = 0;
                    // The offset goes into the second vector component and comes from the
                    // GetRectSize readings alone.
                    double dy = Win32Api.Gdi.GetRectSize(ref bounds, 344, 307) -
                                Win32Api.Gdi.GetRectSize(ref itemBounds, 253, 150);
                    double dz = 0;
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 795, 803);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisE() { AnalyzeFaceSetE(items); }
        public void AnalyzeFaceSetE(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    double dx = 0;
                    // Matches the GetRectSize plus GetRectHeight sums of the reference and the
                    // item along the second component.
                    double dy = Win32Api.Gdi.GetRectSize(ref bounds, 359, 268) +
                                SubmitEventArgs.GetRectHeight(ref bounds, 720, 693) -
                                (Win32Api.Gdi.GetRectSize(ref itemBounds, 78, 37) +
                                SubmitEventArgs.GetRectHeight(ref itemBounds, 2, 103));
                    double dz = 0;
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 862, 870);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisF() { AnalyzeFaceSetF(items); }
        public void AnalyzeFaceSetF(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    // Uses half of ReadSizeX. For example, the reference gives 0 + 10 / 2 = 5 and
                    // the item gives 20 + 4 / 2 = 22, so dx = -17.
                    double dx = SceneLayer2.GetRectX(ref bounds, 627, 631) +
                                RouteGenerator.ReadSizeX(ref bounds, 945, 981) / 2 -
                                (SceneLayer2.GetRectX(ref itemBounds, 20, 16) +
                                RouteGenerator.ReadSizeX(ref itemBounds, 708, 672) / 2),
                           dy = 0,
                           dz = 0;
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 733, 741);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisG() { AnalyzeFaceSetG(items); }
        public void AnalyzeFaceSetG(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    double dx = 0;
                    // Same halved-sum rule as F, applied along the second component with
                    // GetRectSize and GetRectHeight.
                    double dy = Win32Api.Gdi.GetRectSize(ref bounds, 804, 847) +
                                SubmitEventArgs.GetRectHeight(ref bounds, 373, 272) / 2 -
                                (Win32Api.Gdi.GetRectSize(ref itemBounds, 985, 946) +
                                SubmitEventArgs.GetRectHeight(ref itemBounds, 205, 168) / 2),
                           dz = 0;
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 814, 790);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        public void RunFaceAnalysisH() { AnalyzeFaceSetH(items); }
        public void AnalyzeFaceSetH(System.Collections.Generic.List<DrawingItem> list)
        {
            if (list.Count > 1)
            {
                BeginUpdate();
                System.Windows.Media.Media3D.Rect3D bounds = list[0].GetBounds3D2();
                for (int i = 1; i < list.Count; ++i)
                {
                    System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
                    System.Windows.Media.Media3D.Rect3D itemBounds = list[i].GetBounds3D2();
                    // The halved-sum rule along the third component. For example, 4 + 6 / 2 = 7
                    // against 1 + 2 / 2 = 2 gives dz = 5.
                    double dx = 0,
                           dy = 0, 
                           dz = BinaryHelpers.GetRect3DZ(ref bounds, 763, 694) +
                                Win32Api.Gdi.GetRectSize(ref bounds, 174, 194) / 2 -
                                (BinaryHelpers.GetRect3DZ(ref itemBounds, 796, 849) +
                                Win32Api.Gdi.GetRectSize(ref itemBounds, 818, 862) / 2);
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(dx, dy, dz), 847, 887);
                    list[i].ApplyTransform(matrix);
                }
                EndUpdate();
            }
        }
        /// <summary>
        /// Builds one translation and applies it to every grouped item. The translation comes from
        /// the area-weighted centre of the first contour of the first surface item, or, when no
        /// usable surface exists, from half the first item's bounds. It then refreshes the view.
        /// </summary>
        public void ComputeSurfaceMoments()
        {
            SurfaceModel surface = null;
            // With an empty items list nothing is moved and UpdateView is not called.
            if (items.Count > 0)
            {
                foreach (DrawingItem item in items)
                {
                    // Takes the first item whose Transform equals ElementKind.Surface. Because the
                    // cast uses "as", an item of another type yields null, and the else branch
                    // runs.
                    if (item.Transform == ElementKind.Surface)
                    {
                        surface = item as SurfaceModel;
                        break;
                    }
                }
                System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();

                // A surface with no contours also falls through to the bounds-based branch.
                if (surface != null && surface.Points.Count > 0)
                {
                    // Only the first contour is used; any further contours in Points are ignored.
                    Contour contour = surface.Points[0];

                    double area = 0,
                           centerX = 0,
                           centerY = 0;

                    System.Collections.Generic.List<
                        System.Windows.Media.Media3D.Point3D> points =
                            contour.ToPoints();
                    // With fewer than three points, area and both centre values stay 0, so the
                    // translation built below is zero.
                    if (points.Count > 2)
                    {
                        // Shoelace sums over the pairs (0,1) through (n-2,n-1). For example,
                        // readings (0,0),(2,0),(2,2),(0,2),(0,0) give cross terms 0, 4, 4, 0, so
                        // area = 8 / 2 = 4. centerX = (0 + 16 + 8 + 0) / 24 = 1 and centerY
                        // likewise = 1.
                        for (int index = 0; index < points.Count - 1; ++index)
                        {
                            System.Windows.Media.Media3D.Point3D current = points[index];
                            System.Windows.Media.Media3D.Point3D next = points[index + 1];
                            double cross = CurvePath.ExtractX(ref current, 658, 759) *
                                           ImageLibrary.GetY(ref next, 955, 1004) -
                                           CurvePath.ExtractX(ref next, 471, 434) *
                                           ImageLibrary.GetY(ref current, 570, 621);
                            area += cross;
                            centerX += (CurvePath.ExtractX(ref current, 849, 820) +
                                        CurvePath.ExtractX(ref next, 88, 61)) * cross;
                            centerY += (ImageLibrary.GetY(ref current, 767, 680) +
                                        ImageLibrary.GetY(ref next, 0, 87)) * cross;
                        }
                        // The summed cross products equal twice the signed area, so halving gives
                        // the signed area. Its sign follows the order of the points.
                        area /= 2;
                        // The zero test keeps a degenerate, zero-area outline from dividing by
                        // zero; its centre is taken as 0.
                        centerX = area != 0 ? centerX / (6 * area) : 0;
                        centerY = area != 0 ? centerY / (6 * area) : 0;
                    }
                    // Negating the centre moves it to 0 in the first two components, and the third
                    // component is left alone.
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(-centerX, -centerY, 0), 403, 427);
                }
                else
                {
                    // Fallback: the shift is minus half of the first item's ReadSizeX and
                    // GetRectHeight readings. For example, sizes 8 and 6 give the vector (-4, -3,
                    // 0).
                    System.Windows.Media.Media3D.Rect3D bounds = items[0].GetBounds3D2();
                    DrillToolpath2.TranslateMatrix(ref matrix, new System.Windows.Media.Media3D.
                        Vector3D(-RouteGenerator.ReadSizeX(ref bounds, 620, 520) / 2,
                        -SubmitEventArgs.GetRectHeight(ref bounds, 303, 330) / 2, 0), 560, 520);
                }
                BeginUpdate();
                // The matrix goes to the items inside groups, not to the items list it was
                // computed from.
                foreach (ShapeGroup2 group in groups)
                {
                    foreach (DrawingItem groupItem in group)
                        groupItem.ApplyTransform(matrix);
                }
                EndUpdate();
                // UpdateView runs only after EndUpdate, once all groups have been transformed.
                this.UpdateView();
            }
        }
        internal static void DetachClickHandler(System.Windows.Controls.Primitives.ButtonBase a, System.Windows.RoutedEventHandler b, int c, int d)
        {
            // The handler is removed only when d XOR c equals 60; otherwise the button is left as
            // it is.
            if ((d ^ c) == 60)
                a.Click -= b;
        }
        internal static void SetTextSelection(System.Windows.Controls.TextBox a, int b, int c, int d)
        {
            // An XOR of 74 sets SelectionLength to b, 73 sets SelectionStart to b, and any other
            // value changes nothing.
            if ((d ^ c) == 74)
                a.SelectionLength = b;
            else
            if ((d ^ c) == 73)
                a.SelectionStart = b;
        }
        internal static bool IsScriptProcessed(TORVITRO.Script.Script a, int b, int c)
        {
            // The loop body changes neither b nor c, so the method returns a.Processed only when c
            // XOR b is 73 on entry; any other pair keeps it in the loop.
            while ((c ^ b) != 73)
            {
            }
            return a.Processed;
        }
    }
}
