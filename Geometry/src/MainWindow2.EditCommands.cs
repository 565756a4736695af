/*
 * Handlers for the edit and geometry menu commands of the main window. Each handler forwards to
 * the shared `activeTask`, `documentTree` or `breakpointList` objects. Handlers that need numbers
 * first fill a dialog's source object or text box. They act only when `ShowDialog` returns true,
 * then read the edited values back. The page handlers call `autoRecoveryService.SetModified(true)`
 * after their change. The unit switch rescales geometry before flipping the stored unit, so the
 * factor is chosen from the old unit.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Media3D;

    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Lists each layer of `activeTask.Parts` in the dialog and applies the chosen layer to the
        /// current selection. `SetModified(true)` is reached whether the dialog is accepted or
        /// cancelled.
        /// </summary>
        private void OnOpenPagesClick(object sender, RoutedEventArgs e)
        {
            DigitChecker dialog = new DigitChecker();
            dialog.Title = Convert.ToString(this.helpMenuItem.Header);
            foreach (Layer3 layer in this.activeTask.Parts)
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = layer.Name;
                // The tag keeps the layer object itself, so the selected item can be cast straight
                // back to `Layer3` without a lookup by name.
                item.Tag = layer;
                dialog.LayerList.Items.Add(item);
            }
            // An empty `Parts` collection leaves the list empty; the guard stops `Items[0]` from
            // throwing in that case.
            if (dialog.LayerList.Items.Count > 0)
            {
                ((ListBoxItem) dialog.LayerList.Items[0]).IsSelected = true;
            }
            if (dialog.ShowDialog() == true)
            {
                ListBoxItem selected = (ListBoxItem) dialog.LayerList.SelectedItem;
                // The user can clear the preselection, so `SelectedItem` may be null even after
                // the dialog is accepted.
                if (selected != null)
                {
                    this.activeTask.ApplyToSelection((Layer3) selected.Tag);
                }
            }
            this.autoRecoveryService.SetModified(true);
        }

        private void OnResetPagesClick(object sender, RoutedEventArgs e)
        {
            this.documentTree.ResetPages();
            this.autoRecoveryService.SetModified(true);
        }

        private void OnClearPagesClick(object sender, RoutedEventArgs e)
        {
            this.documentTree.ClearPages();
            this.autoRecoveryService.SetModified(true);
        }

        /// <summary>
        /// Calls `activeTask.GetGroups` and marks the document modified; the next three handlers
        /// follow the same pattern with other `activeTask` calls.
        /// </summary>
        private void OnAddPageClick(object sender, RoutedEventArgs e)
        {
            this.activeTask.GetGroups();
            this.autoRecoveryService.SetModified(true);
        }

        private void OnRemovePageClick(object sender, RoutedEventArgs e)
        {
            this.activeTask.GetTexts();
            this.autoRecoveryService.SetModified(true);
        }

        private void OnMovePageUpClick(object sender, RoutedEventArgs e)
        {
            this.activeTask.GetPrimitives();
            this.autoRecoveryService.SetModified(true);
        }

        private void OnMovePageDownClick(object sender, RoutedEventArgs e)
        {
            this.activeTask.GetAllNodes();
            this.autoRecoveryService.SetModified(true);
        }

        /// <summary>
        /// Toggles between millimetres and inches and rescales existing geometry so its physical
        /// size is kept. Going from millimetres to inches, a 100 mm edge becomes 100 × 0.0393700787
        /// ≈ 3.937; going back, 3.937 × 25.4 = 100.
        /// </summary>
        private void OnUnitChangeClick(object sender, RoutedEventArgs e)
        {
            // The initial 1.0 never survives, because both branches below assign `factor`.
            double factor = 1.0;
            if (this.dockHost.GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
            {
                // 0.03937007874015748 is 1 / 25.4, the inverse of the inch-to-millimetre factor in
                // the other branch.
                factor = 0.03937007874015748;
            }
            else
            {
                factor = 25.4;
            }
            this.activeTask.InvalidateLayout();
            // In document mode the nodes of every layer are scaled through `documentTree`;
            // otherwise `breakpointList` gets the same factor on all three axes. Each path stores
            // an undo state before it changes anything.
            if (this.dockHost.IsDocumentMode())
            {
                this.documentTree.StoreUndo();
                List<PathNode> nodes = new List<PathNode>();
                foreach (Layer3 layer in this.documentTree.GetLayers())
                {
                    // Each `Layer3` is cast to a sequence of `PathNode`, so the nodes of all
                    // layers are collected into one list and scaled in a single call.
                    nodes.AddRange((IEnumerable<PathNode>) layer);
                }
                this.documentTree.ScaleNodes(nodes, factor, factor);
            }
            else
            {
                this.breakpointList.StoreUndo();
                this.breakpointList.TranslateBy(factor, factor, factor);
            }
            // The unit is flipped only after scaling; `GetUnit` still returns the old unit here,
            // which keeps this test consistent with the one that chose `factor`.
            if (this.dockHost.GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
            {
                this.dockHost.SetUnit(TORVITRO.GraphicsUnit.Inch);
            }
            else
            {
                this.dockHost.SetUnit(TORVITRO.GraphicsUnit.Millimeter);
            }
            // Defaults are reapplied and the task redrawn once the new unit is in place.
            this.ApplyDefaults();
            this.activeTask.Invalidate();
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            this.documentTree.SelectAll();
        }

        private void OnSortPagesClick(object sender, RoutedEventArgs e)
        {
            this.documentTree.SortPages();
        }

        private void OnInvertSelectionClick(object sender, RoutedEventArgs e)
        {
            this.documentTree.InvertSelection();
        }

        /// <summary>
        /// The three handlers below call `AlignToDepth` with a vertical alignment value; the three
        /// "Distribute" handlers after them pass the same values to `AlignVertical` instead.
        /// </summary>
        private void OnTopAlignClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignToDepth(VerticalAlignment.Top);
        }

        private void OnCenterVerticalAlignClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignToDepth(VerticalAlignment.Center);
        }

        private void OnBottomAlignClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignToDepth(VerticalAlignment.Bottom);
        }

        private void OnBottomDistributeClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignVertical(VerticalAlignment.Bottom);
        }

        private void OnCenterDistributeClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignVertical(VerticalAlignment.Center);
        }

        private void OnTopDistributeClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignVertical(VerticalAlignment.Top);
        }

        private void OnRightAlignClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignHorizontal(HorizontalAlignment.Right);
        }

        private void OnCenterHorizontalAlignClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignHorizontal(HorizontalAlignment.Center);
        }

        private void OnLeftAlignClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.AlignHorizontal(HorizontalAlignment.Left);
        }

        private void OnFlipHorizontalClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.ReflowItems();
        }

        private void OnFlipVerticalClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.ScheduleUpdate();
        }

        private void OnRotateClick(object sender, RoutedEventArgs e)
        {
            this.breakpointList.RefreshBounds();
        }

        /// <summary>
        /// The dialog edits a `MotionController` seeded from the current bounds of
        /// `breakpointList`.
        /// </summary>
        private void OnDrawRectangleClick(object sender, RoutedEventArgs e)
        {
            DialogWindow dialog = new DialogWindow();
            MotionController size = new MotionController();
            // Seeds the dialog with the current bounds on each axis. SaveStartPosition records
            // these as the starting values. The scaling then uses PosU, PosV and PosW rather
            // than the edited PosX, PosY and PosZ.
            Rect3D boundsX = this.breakpointList.GetBounds();
            size.PosX = boundsX.SizeX;
            Rect3D boundsY = this.breakpointList.GetBounds();
            size.PosY = boundsY.SizeY;
            Rect3D boundsZ = this.breakpointList.GetBounds();
            size.PosZ = boundsZ.SizeZ;
            size.SaveStartPosition();
            dialog.SetSource(size);
            // On cancel the method returns before `TranslateBy`, so `breakpointList` is untouched.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            this.breakpointList.TranslateBy(size.PosU, size.PosV, size.PosW);
        }

        /// <summary>
        /// A fresh `ScaledTransform` is edited in the dialog. Its three scale values go to
        /// `Translate` only when the dialog is accepted.
        /// </summary>
        private void OnDrawLineClick(object sender, RoutedEventArgs e)
        {
            DialogWindow dialog = new DialogWindow();
            ScaledTransform transform = new ScaledTransform();
            dialog.SetSource(transform);
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            this.breakpointList.Translate(transform.ReadScaleX(), transform.ReadScaleY(), transform.ReadScaleZ());
        }

        /// <summary>
        /// Prompts for one number and passes it to `AddFrontFace`. `OnEditLabelClick` and
        /// `OnEditSizeClick` repeat this for the right and upper faces.
        /// </summary>
        private void OnAddSectionClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Catalog.GetString(StringDecoder.DecryptString2(920046684)));
            dialog.SetInputText(StringDecoder.DecodeText(1401822994));
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // Cancel returns before `UndoScope.Begin`, so every `Begin(false)` here is matched by
            // the `End(false)` two lines down.
            UndoScope.Begin(false);
            this.breakpointList.AddFrontFace(ValueConverter.ToDouble(dialog.GetInputText().Replace(StringDecoder.DecryptString3(871140216), StringDecoder.ResolveCachedString(1265196938)), 0d));
            UndoScope.End(false);
        }

        private void OnEditLabelClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595620)));
            dialog.SetInputText(StringDecoder.ResolveCachedString(1265196794));
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            UndoScope.Begin(false);
            this.breakpointList.AddRightFace(ValueConverter.ToDouble(dialog.GetInputText().Replace(StringDecoder.DecodeString3(1596659436), StringDecoder.DecodeString(1390533478)), 0d));
            UndoScope.End(false);
        }

        private void OnEditSizeClick(object sender, RoutedEventArgs e)
        {
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871139846)));
            dialog.SetInputText(StringDecoder.DecodeString(1390533409));
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            UndoScope.Begin(false);
            this.breakpointList.AddUpperFace(ValueConverter.ToDouble(dialog.GetInputText().Replace(StringDecoder.DecryptString(428062862), StringDecoder.DecodeString4(978986890)), 0d));
            UndoScope.End(false);
        }

        /// <summary>
        /// Builds shapes around the Z axis through the selection's bounds, using a radius entered
        /// in the options dialog.
        /// </summary>
        private void OnApplyTransformClick(object sender, RoutedEventArgs e)
        {
            // An empty task selection is refreshed first. The method stops only if
            // `breakpointList` still reports an empty selection, because there are no bounds to
            // measure.
            if (this.activeTask.Selected.Count == 0)
            {
                this.activeTask.RefreshSelection();
            }
            if (this.breakpointList.GetSelection().Count == 0)
            {
                return;
            }
            Rect3D bounds = this.breakpointList.GetBounds(this.breakpointList.GetSelection());
            OptionsDialog dialog = new OptionsDialog();
            dialog.Title = Convert.ToString(this.debugMenuItem4.Header);
            // Half the depth of the selection is offered as the default radius; a selection 30
            // deep shows "15". `ToString` formats with the current culture.
            double half = bounds.SizeZ / 2d;
            dialog.InputTextBox.Text = half.ToString();
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The centre keeps X and Y at 0, and its Z comes from `ChartPanel.SelectAxis` applied
            // to the bounds.
            Point3D center = new Point3D(0d, 0d, ChartPanel.SelectAxis(ref bounds, 572, 514));
            dialog.InputTextBox.Text = dialog.InputTextBox.Text.Replace(StringDecoder.DecodeText(1401823077), StringDecoder.DecodeString2(417595557));
            double radius = ValueConverter.ToDouble(dialog.InputTextBox.Text, 1d);
            // Each `== true` turns an indeterminate (null) check state into false.
            this.breakpointList.CreateShapes(
                center,
                new Point3D(0d, 0d, 1d),
                radius,
                dialog.FirstCheckBox.IsChecked == true,
                dialog.SecondCheckBox.IsChecked == true,
                dialog.SecondOptionRadio.IsChecked == true);
        }

        private void OnCreatePointsClick(object sender, RoutedEventArgs e)
        {
            // Values and labels are matched by index: entry i of `GetLabels` names entry i of
            // `GetValues`. The defaults are the origin, the point (50, 0, 0) and the integer 10.
            ValueCollection values = new ValueCollection();
            values.GetValues().AddRange(new object[] {
                new Point3D(0d, 0d, 0d),
                new Point3D(50d, 0d, 0d),
                10
            });
            values.GetLabels().AddRange(new string[] {
                StringDecoder.DecryptString3(871139845),
                StringDecoder.DecryptString2(920046687),
                StringDecoder.DecodeString(1390533408)
            });
            DialogWindow dialog = new DialogWindow();
            // The dialog is locked before the source is attached.
            dialog.SetLocked(true);
            dialog.SetSource(values);
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            this.breakpointList.CreateCylinder(
                ValueConverter.ToPoint3D(values.GetValues()[0]),
                ValueConverter.ToPoint3D(values.GetValues()[1]),
                ValueConverter.ToDouble(values.GetValues()[2], 0d));
        }

        private void OnCreateBoxClick(object sender, RoutedEventArgs e)
        {
            // Three size entries default to 10 each; after OK the box is created at
            // `default(Point3D)`, the origin (0, 0, 0), with the edited width, height and depth.
            ValueCollection values = new ValueCollection();
            values.GetValues().AddRange(new object[] { 10d, 10d, 10d });
            values.GetLabels().AddRange(new string[] {
                StringDecoder.DecryptString(428063228),
                StringDecoder.DecryptString3(871139844),
                StringDecoder.DecryptString2(920046686)
            });
            DialogWindow dialog = new DialogWindow();
            dialog.SetSource(values);
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            this.breakpointList.CreateBox(
                default(Point3D),
                new Size3D(
                    ValueConverter.ToDouble(values.GetValues()[0], 0d),
                    ValueConverter.ToDouble(values.GetValues()[1], 0d),
                    ValueConverter.ToDouble(values.GetValues()[2], 0d)));
        }
    }
}
