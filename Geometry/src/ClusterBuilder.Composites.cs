/*
 * Cleans and builds drawing items for the model. RemoveDuplicates drops near-degenerate lines,
 * arcs and circles and keeps the first of any items whose points match forwards or backwards.
 * ReloadItems replaces all items with contours from a tessellated shape. The EditPoint methods add
 * a single label or chain through a dialog and write its values to SettingsStore2. The Open…Dialog
 * methods start or extend a composite held in activeChild, which stays alive across calls until
 * CollectPoints finishes it or ClearActiveEditor drops it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Compares each input item only with items already kept, so for a set of duplicates the
        /// earliest in the list survives. The cost is quadratic in the item count.
        /// </summary>
        public List<DrawingItem> RemoveDuplicates(List<DrawingItem> items)
        {
            var list = new List<DrawingItem>();
            using (List<DrawingItem>.Enumerator enumerator = items.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    // Lines with Rotation below Epsilon, arcs with near-zero Angle and circles
                    // with near-zero radius are skipped before any comparison. They never enter
                    // the result, so they can't be matched against either.
                    if (enumerator.Current.Transform == ElementKind.Line && enumerator.Current.Rotation < Tolerances.Epsilon) {
                        continue;
                    }
                    if (enumerator.Current.Transform == ElementKind.Arc && ((ArcItem)enumerator.Current).Angle < Tolerances.Epsilon) {
                        continue;
                    }
                    if (enumerator.Current.Transform == ElementKind.Circle && ((CircleShape)enumerator.Current).GetRadius() < Tolerances.Epsilon) {
                        continue;
                    }
                    var duplicate = false;
                    List<DrawingItem>.Enumerator enumerator2 = list.GetEnumerator();
                    try {
                        while (enumerator2.MoveNext()) {
                            DrawingItem q = enumerator2.Current;
                            // Items with different point counts can never match, whatever their
                            // kind.
                            if (enumerator.Current.Points.Count != q.Points.Count) {
                                continue;
                            }
                            var pointsMatch = true;
                            var i = 0;
                            while (i < enumerator.Current.Points.Count) {
                                if (VectorMath.Distance(enumerator.Current.Points[i], q.Points[i]) > Tolerances.Epsilon) {
                                    pointsMatch = false;
                                    break;
                                }
                                i++;
                            }
                            // The second pass pairs point j with point Count-1-j of the kept item,
                            // so a line A→B matches a kept line B→A.
                            if (!pointsMatch) {
                                pointsMatch = true;
                                var j = 0;
                                while (j < enumerator.Current.Points.Count) {
                                    if (VectorMath.Distance(enumerator.Current.Points[j], q.Points[q.Points.Count - j - 1]) > Tolerances.Epsilon) {
                                        pointsMatch = false;
                                        break;
                                    }
                                    j++;
                                }
                            }
                            // Neither order matched within Epsilon, so the next kept item is
                            // tried.
                            if (!pointsMatch) {
                                continue;
                            }
                            // From here the loop ends after the first kept item whose points
                            // matched, whether or not that item is declared a duplicate. Circles
                            // also need exactly equal radii; no tolerance is used here.
                            if (enumerator.Current.Transform == ElementKind.Circle && q.Transform == ElementKind.Circle) {
                                duplicate = ((CircleShape)enumerator.Current).GetRadius() == ((CircleShape)q).GetRadius();
                                break;
                            }
                            // Arcs need exactly equal angles. sameStart uses exact point equality,
                            // not Epsilon.
                            if (enumerator.Current.Transform == ElementKind.Arc && q.Transform == ElementKind.Arc) {
                                var arc = (ArcItem)enumerator.Current;
                                var other = (ArcItem)q;
                                if (arc.Angle == other.Angle) {
                                    var sameStart = enumerator.Current.Points[0] == q.Points[0];
                                    // With equal Mirrored flags, the start points must coincide.
                                    // With different flags, they must differ. Example: an
                                    // unmirrored arc A→B and a mirrored arc B→A give sameStart
                                    // false and differing flags, so it counts as a duplicate.
                                    duplicate = arc.Mirrored == other.Mirrored ? sameStart : !sameStart;
                                }
                                break;
                            }
                            // Any other pairing, including items of different kinds, counts as a
                            // duplicate once the points match.
                            duplicate = true;
                            break;
                        }
                    }
                    finally {
                        enumerator2.Dispose();
                    }
                    if (!duplicate) {
                        list.Add(enumerator.Current);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Replaces every item with the shape's contours. The undo state is saved before
        /// ClearItems, so the clear and reload can be undone together. Each new item is finished
        /// and put on the current layer before RebuildItems runs. The returned list holds the same
        /// objects that were added.
        /// </summary>
        public List<DrawingItem> ReloadItems(Shape3D shape) {
            BeginReload();
            SaveUndoState();
            ClearItems();
            var contours = shape.Tessellate(0.0, 0.0, 0.0, 0.0);
            var list = ConvertToContours(contours);
            foreach (var q in list)
            {
                q.Finish();
                q.Layer = GetCurrentLayer();
                // Called once per converted contour.
                Diagnostics2.Tick();
            }
            // Marks the document modified even when the shape produced no contours.
            documentState.SetModified(true);
            RebuildItems();
            ClearSelection();
            UpdateView();
            return list;
        }

        /// <summary>
        /// Creates a label at the given point and shows it in a modal ConfigWindow. Nothing is
        /// added unless DialogResult is exactly true and the NeedsRedraw check passes, so a
        /// cancelled dialog leaves the model unchanged.
        /// </summary>
        public void EditPoint(Point3D point) {
            LabelShape label;
            label = new LabelShape(StringDecoder.DecryptString(1890623625), document, true);
            label.AddPoint(point);
            var dialog = new ConfigWindow();
            dialog.SetModel(label);
            dialog.ShowDialog();
            if (dialog.DialogResult == true) {
                if (label.NeedsRedraw != StringDecoder.DecodeString5(1434660460)) {
                    // The undo state is saved before the label is finished and added, so undo
                    // removes it.
                    SaveUndoState();
                    label.Finish();
                    label.Layer = GetCurrentLayer();
                    ClearSelection();
                    ResetTool();
                    AddItem(label);
                    // Writes six of the label's properties to SettingsStore2 under decoded keys.
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.Decrypt(957506541), label.StrokeWidth);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString5(1434660801), label.IsBold);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecryptString2(687115411), label.Extent);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString(540081730), label.Name);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053876), label.IsVisible);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432793), label.Width);
                }
            }
        }

        /// <summary>
        /// Same flow as EditPoint but for a ChainSegment. It adds the chain only on a confirmed
        /// dialog that passes the PathSpec check, then stores seven of its properties.
        /// </summary>
        public void EditSecondaryPoint(Point3D point)
        {
            ChainSegment chain;
            chain = new ChainSegment(StringDecoder.DecodeString2(1906432652), document, true);
            chain.AddPoint(point);
            var dialog = new ConfigWindow();
            dialog.SetModel(chain);
            dialog.ShowDialog();
            if (dialog.DialogResult == true) {
                if (chain.PathSpec != StringDecoder.DecodeString3(1540053451)) {
                    SaveUndoState();
                    chain.Finish();
                    chain.Layer = GetCurrentLayer();
                    ClearSelection();
                    ResetTool();
                    AddItem(chain);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString4(1467999107), chain.FontSize);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053097), chain.Bold);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064749), chain.Italic);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053875), chain.FontName);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.Decrypt(957506540), chain.Width);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString5(1434660802), chain.ItemSpacing);
                    SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecryptString2(687115410), chain.IsClosed3);
                }
            }
        }

        /// <summary>
        /// Requires at least two selected items, because indexes 0 and 1 are read without a count
        /// check. Only a Chain first item paired with a second item that is neither Chain nor None
        /// is linked; every other combination returns with no change.
        /// </summary>
        public void MergeFirstPair() {
            if (selectedItems[0].Transform != ElementKind.Chain) {
                return;
            }
            var chain = (ChainSegment)selectedItems[0];
            var item = selectedItems[1];
            if (item.Transform == ElementKind.Chain) {
                return;
            }
            if (item.Transform == ElementKind.None) {
                return;
            }
            chain.SetParent(item);
        }

        /// <summary>
        /// On the first call, or when activeChild holds another kind, a new HatchItem replaces
        /// activeChild and an edit request is raised. Later calls reuse it, so repeated calls keep
        /// adding the current selection as boundaries until CollectPoints or ClearActiveEditor.
        /// </summary>
        public void OpenPrimaryDialog()
        {
            if (activeChild == null || activeChild.Transform != ElementKind.SheetPart)
            {
                activeChild = new HatchItem(StringDecoder.DecodeString4(1467998781), document, true);
                var args = new EditRequestArgs();
                args.Text = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432770)), StringDecoder.DecodeString2(1906432585), Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432792)), 1020, 896);
                args.IsRequested = true;
                args.ClearsSelection = true;
                args.KeepUndo = true;
                RequestEdit(args);
            }
            // The cast relies on activeChild being a HatchItem whenever its Transform is
            // SheetPart.
            var sheet = (HatchItem)activeChild;
            sheet.AddBoundaries(GetSelection());
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Same pattern as OpenPrimaryDialog, but it builds a FillRegion, checked by ShapeGroup,
        /// and adds the selection as items.
        /// </summary>
        public void OpenSecondaryDialog()
        {
            if (activeChild == null || activeChild.Transform != ElementKind.ShapeGroup)
            {
                activeChild = new FillRegion(StringDecoder.DecryptString2(687115555), document, true);
                var args = new EditRequestArgs();
                args.Text = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660804)), StringDecoder.DecodeString5(1434660485), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660803)), 417, 477);
                args.IsRequested = true;
                args.ClearsSelection = true;
                args.KeepUndo = true;
                RequestEdit(args);
            }
            var group = (FillRegion)activeChild;
            group.AddItems(GetSelection());
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Same pattern again, with a DrawingGroup, checked by DrawingGroup, to which the selection
        /// is appended as children.
        /// </summary>
        public void OpenTertiaryDialog()
        {
            if (activeChild == null || activeChild.Transform != ElementKind.DrawingGroup)
            {
                activeChild = new DrawingGroup(StringDecoder.ResolveString(1017064632), document, true);
                var args = new EditRequestArgs();
                args.Text = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053074)), StringDecoder.DecodeString3(1540053258), Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053098)), 943, 979);
                args.IsRequested = true;
                args.ClearsSelection = true;
                args.KeepUndo = true;
                RequestEdit(args);
            }
            var group = (DrawingGroup)activeChild;
            group.AppendChildren(GetSelection());
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Drops the composite being built without finishing or adding it.
        /// </summary>
        public void ClearActiveEditor()
        {
            activeChild = null;
        }

        /// <summary>
        /// Closes the composite in activeChild. It saves undo, resets its mirror or closed flag,
        /// and gets a list from CollectEndpoints on its Anchor. The result is null when there is no
        /// active composite or its kind matches none of the three branches.
        /// </summary>
        public List<Point3D> CollectPoints() {
            List<Point3D> list = null;
            if (activeChild != null) {
                var noRedrawNeeded = true;
                SaveUndoState();
                if (activeChild.Transform == ElementKind.SheetPart) {
                    ((HatchItem)activeChild).SetMirrored(false);
                    noRedrawNeeded = !((HatchItem)activeChild).NeedsRedraw;
                    list = CollectEndpoints(((HatchItem)activeChild).Anchor);
                }
                if (activeChild.Transform == ElementKind.ShapeGroup) {
                    ((FillRegion)activeChild).SetMirrored(false);
                    noRedrawNeeded = !((FillRegion)activeChild).NeedsRedraw;
                    list = CollectEndpoints(((FillRegion)activeChild).get_Anchor());
                }
                if (activeChild.Transform == ElementKind.DrawingGroup) {
                    ((DrawingGroup)activeChild).SetClosed(false);
                    noRedrawNeeded = !((DrawingGroup)activeChild).NeedsRedraw;
                    list = CollectEndpoints(((DrawingGroup)activeChild).get_Anchor());
                }
                // Finishes the composite only when it needs no redraw and the list is empty.
                // Example: a list of two points skips finishing, and the list is returned to the
                // caller.
                if (noRedrawNeeded && list != null && list.Count == 0) {
                    activeChild.Layer = GetCurrentLayer();
                    if (activeChild.Transform == ElementKind.DrawingGroup) {
                        (activeChild as DrawingGroup).get_Points();
                    }
                    activeChild.Finish();
                }
                ClearSelection();
            }
            // Cleared in every case, so a composite that was not finished is discarded, and the
            // next Open…Dialog call starts a new one.
            activeChild = null;
            return list;
        }
    }
}
