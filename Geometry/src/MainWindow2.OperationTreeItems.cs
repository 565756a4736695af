/*
 * Keeps a WPF TreeView in step with the program's operation lists and their operations. Each
 * top-level item is tagged with an OperationList and each child item is tagged with one operation.
 * The handlers react to list events: an added operation gets a new child with an icon taken from a
 * resource Button, a removed one loses its child and focus moves to a neighbour, and the handler
 * detached with RemoveItemMovedHandler redraws a small overlay icon. When a whole list goes away,
 * its three handlers are detached and its top-level item is removed. Several methods assume that
 * top-level items appear in the same order as compileService.GetOperationLists().
 */
namespace Geometry
{
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    public partial class MainWindow2 : Window, IComponentConnector
    {
        /// <summary>
        /// Setzt Breite des verschachtelten Border-Elements so dass es quadratisch ist.
        /// </summary>
        private void SyncBorderWidth(object sender, SizeChangedEventArgs e)
        {
            // The first Border descendant of the item is found, and then the first Border inside
            // that one. Both lookups index [0], so each level needs at least one Border. Setting
            // Width to ActualHeight makes it square: a height of 24 gives a width of 24.
            TreeViewItem _lastClickedTVI = sender as TreeViewItem;
            Border _b = ElementSearch.FindDescendantsOfType(_lastClickedTVI, typeof(Border))[0] as Border;
            _b = (ElementSearch.FindDescendantsOfType(_b, typeof(Border))[0] as Border);
            _b.Width = _b.ActualHeight;
        }

        /// <summary>
        /// Aktualisiert Farbe und Sichtbarkeit des Eintrags der Liste.
        /// </summary>
        private void RefreshItemStyles(object sender, EventArgs e)
        {
            // The explicit cast means the sender must be an OperationList, or an
            // InvalidCastException is thrown.
            OperationList _i = (OperationList)sender;
            // Only the currently active script is selected again, so that the selection reflects
            // its new state.
            if (this.activeScript == _i)
            {
                this.SelectElement(sender);
            }

            this.UpdateCommandStates();
            // Finds the top-level item whose Tag is this same list instance (reference comparison)
            // and stops at the first match.
            foreach (TreeViewItem _tvi in this.documentContext.GetTreeItems())
                if (_tvi.Tag == _i)
                {
                    // The border found here takes the list's display colour.
                    Border _b = ElementSearch.FindNamedElement(_tvi, StringDecoder.DecodeString3(1596659339)) as Border;
                    _b.BorderBrush = new SolidColorBrush(_i.DisplayColor());
                    _b = ElementSearch.FindNamedElement(_tvi, StringDecoder.ResolveCachedString(1265196722)) as Border;
                    // This second named border is visible only while the list is disabled and is
                    // collapsed when it is enabled.
                    _b.Visibility = _i.Enabled() ? Visibility.Collapsed : Visibility.Visible;
                    break;
                }
        }

        /// <summary>
        /// Entfernt den Eintrag der Liste und setzt den Fokus auf den vorherigen Eintrag.
        /// </summary>
        private void FocusSelectedItem(object sender, StateChangeEventArgs e)
        {
            // The payload is the list being removed.
            OperationList _i = e.Payload as OperationList;
            // All three handlers are detached so the removed list no longer changes the tree.
            _i.RemoveItemAddedHandler(this.AddOperationItem);
            _i.RemoveItemRemovedHandler(this.ReorderItem);
            _i.RemoveItemMovedHandler(this.BuildItemIcon);
            for (int _n = 0; _n < this.documentContext.OperationTree.Items.Count; ++_n)
                if (((TreeViewItem)this.documentContext.OperationTree.Items[_n]).Tag == _i)
                {
                    // The index found in OperationTree.Items is used on GetTreeItems(), so both
                    // must hold the items in the same order.
                    this.documentContext.GetTreeItems().RemoveAt(_n);
                    // Moves to the previous entry. Removing index 2 selects index 1, while
                    // removing index 0 gives -1 and selects nothing.
                    --_n;
                    if (_n >= 0)
                    {
                        ((TreeViewItem)this.documentContext.OperationTree.Items[_n]).IsSelected = true;
                        ((TreeViewItem)this.documentContext.OperationTree.Items[_n]).Focus();
                    }
                    // Only the first matching item is removed, which also stops the loop before
                    // the adjusted index is checked again.
                    break;
                }
        }

        /// <summary>
        /// Fügt unter dem Eintrag der zugehörigen Liste ein neues Item ein.
        /// </summary>
        private void AddOperationItem(object sender, PageLoadedEventArgs e)
        {
            // An event without an operation adds nothing.
            if (e.Info == null) return;

            TreeViewItem _item = new TreeViewItem();
            _item.Tag = e.Info;
            // This is the fallback resource key, and it stays in use for any kind or drill
            // operation that no case below matches.
            string _key = StringDecoder.ResolveCachedString(1265196723);

            // ClearMarkers gives the operation's kind, which picks the resource key for its icon.
            switch (e.Info.ClearMarkers())
            {
                case ChartState.Contour:
                    _key = StringDecoder.DecryptString3(871140042);
                    break;

                case ChartState.Pocket:
                case ChartState.Clearing:
                    {
                        // Pocket and Clearing are both cast to PipeModel, and the boolean from
                        // ClearConnectors chooses between two keys.
                        PipeModel _pipe = (PipeModel)e.Info;
                        _key = _pipe.ClearConnectors() ? StringDecoder.DecodeText(1401823063) : StringDecoder.DecryptString(428063156);
                    }
                    break;

                case ChartState.Engraving:
                    _key = StringDecoder.DecodeText(1401823062);
                    break;

                case ChartState.Facing:
                    _key = StringDecoder.DecodeString(1390533407);
                    break;

                case ChartState.Drill:
                    {
                        // This inner switch has no default, so a DrillOperation value not listed
                        // keeps the fallback key from above.
                        DrillToolpath _drill = (DrillToolpath)e.Info;
                        switch (_drill.ClearConnectors())
                        {
                            case TORVITRO.Cam.DrillOperation.Drilling:
                                _key = StringDecoder.DecodeString4(978986660);
                                break;

                            case TORVITRO.Cam.DrillOperation.Tapping:
                                _key = StringDecoder.DecryptString3(871140020);
                                break;

                            case TORVITRO.Cam.DrillOperation.Boring:
                                _key = StringDecoder.DecodeString3(1596659515);
                                break;

                            case TORVITRO.Cam.DrillOperation.Manual:
                                _key = StringDecoder.DecodeString2(417595825);
                                break;

                            case TORVITRO.Cam.DrillOperation.PeckDrilling:
                                _key = StringDecoder.DecryptString2(920046621);
                                break;

                            case TORVITRO.Cam.DrillOperation.Target:
                                _key = StringDecoder.DecryptString(428063158);
                                break;
                        }
                    }
                    break;

                case ChartState.Slotting:
                    _key = StringDecoder.DecryptString2(920046623);
                    break;

                case ChartState.Threading:
                    _key = StringDecoder.DecodeString(1390533406);
                    break;

                case ChartState.DrillPattern:
                    {
                        // Unlike the single-drill case, unlisted operations here get their own
                        // default key.
                        DrillToolpath2 _drill = (DrillToolpath2)e.Info;
                        switch (_drill.ClearConnectors())
                        {
                            case TORVITRO.Cam.DrillOperation.Drilling:
                                _key = StringDecoder.DecodeString4(978986660);
                                break;

                            case TORVITRO.Cam.DrillOperation.Tapping:
                                _key = StringDecoder.DecodeText(1401823061);
                                break;

                            case TORVITRO.Cam.DrillOperation.Boring:
                                _key = StringDecoder.DecryptString(428063159);
                                break;

                            case TORVITRO.Cam.DrillOperation.Manual:
                                _key = StringDecoder.DecodeString(1390533404);
                                break;

                            case TORVITRO.Cam.DrillOperation.PeckDrilling:
                                _key = StringDecoder.DecryptString2(920046621);
                                break;

                            case TORVITRO.Cam.DrillOperation.Target:
                                _key = StringDecoder.DecryptString3(871140043);
                                break;

                            default:
                                _key = StringDecoder.DecryptString2(920046620);
                                break;
                        }
                    }
                    break;

                default:
                    _key = StringDecoder.DecodeText(1401823016);
                    break;
            }
            // The resource must be a Button, and its Content is used as the icon in the item
            // header.
            Button _button = (Button)this.documentContext.Resources[_key];
            // IsReady is passed on so that the header can show whether the operation is ready.
            _item.Header = this.CreateItemHeader(e.Info.IsReady(), (UIElement)_button.Content);

            TreeViewItem _tvi = null;
            // The source list's position in GetOperationLists() is used directly as the index of
            // its top-level tree item.
            int parentIdx = this.compileService.GetOperationLists().IndexOf(e.Source);
            _tvi = this.documentContext.OperationTree.Items[parentIdx] as TreeViewItem;

            _tvi.Items.Add(_item);
            // While the dock host is suspended, the item is added but nothing is recomputed or
            // selected.
            if (this.dockHost.IsSuspended())
                return;
            // The recompute runs first, and only then is the new operation made active and
            // selected.
            this.compileService.Recompute();
            this.compileService.SetActiveElement(e.Info);
            this.SelectElement(e.Info);
        }

        /// <summary>
        /// Entfernt das Item und setzt den Fokus auf den nächsten Eintrag.
        /// </summary>
        private void ReorderItem(object sender, PageLoadedEventArgs e)
        {
            // Returns early when the source list is not found or its index lies beyond the
            // top-level items.
            if (this.compileService.GetOperationLists().IndexOf(e.Source) < 0
                || this.compileService.GetOperationLists().IndexOf(e.Source) >= this.documentContext.OperationTree.Items.Count)
                return;

            TreeViewItem _tvi = this.documentContext.OperationTree.Items[this.compileService.GetOperationLists().IndexOf(e.Source)] as TreeViewItem;
            // _c is the scan position, and _d holds the index of the matching child, or -1 if none
            // is found.
            int _c = 0, _d = -1;
            while (_c < _tvi.Items.Count)
            {
                TreeViewItem _t = _tvi.Items[_c] as TreeViewItem;
                if (_t.Tag == e.Info)
                {
                    _d = _c;
                    break;
                }
                ++_c;
            }
            if (_d != -1)
            {
                // After removal, the item that followed now sits at index _d. If the removed child
                // was the last one, _d is clamped to the new last child. With 3 children, removing
                // index 2 leaves 2 and focuses index 1, and removing the only child leaves _d at
                // -1, so nothing is focused.
                _tvi.Items.RemoveAt(_d);
                if (_d >= _tvi.Items.Count)
                    _d = _tvi.Items.Count - 1;
                if (_d >= 0 && _d < _tvi.Items.Count)
                    (_tvi.Items[_d] as TreeViewItem).Focus();
            }

            // The document is refreshed even when no matching child was found.
            this.RefreshDocument(null, false);
        }

        /// <summary>
        /// Aktualisiert das Symbol des zugehörigen Items.
        /// </summary>
        private void BuildItemIcon(object sender, PageLoadedEventArgs e)
        {
            ChartState _kind = e.Info.ClearMarkers();
            // Only Drill, DrillPattern and Pocket get an overlay icon, and Clearing is left
            // unchanged here even though the add handler treats it like Pocket.
            if (_kind != ChartState.Drill && _kind != ChartState.DrillPattern && _kind != ChartState.Pocket)
                return;

            // If the operation has no tree item yet, there is nothing to update.
            var _p = this.FindTreeItem(e.Info);
            if (_p == null)
                return;

            // This fallback key is kept only if none of the cases below sets a key.
            string _key = StringDecoder.ResolveCachedString(1265196957);
            switch (_kind)
            {
                case ChartState.Drill:
                    {
                        // Here the Drill switch has a default key, whereas the one in
                        // AddOperationItem does not.
                        DrillToolpath _drill = (DrillToolpath)e.Info;
                        switch (_drill.ClearConnectors())
                        {
                            case TORVITRO.Cam.DrillOperation.Drilling:
                                _key = StringDecoder.DecryptString2(920046622);
                                break;

                            case TORVITRO.Cam.DrillOperation.Tapping:
                                _key = StringDecoder.DecryptString(428063157);
                                break;

                            case TORVITRO.Cam.DrillOperation.Boring:
                                _key = StringDecoder.DecryptString3(871140041);
                                break;

                            case TORVITRO.Cam.DrillOperation.Manual:
                                _key = StringDecoder.DecodeText(1401823017);
                                break;

                            case TORVITRO.Cam.DrillOperation.PeckDrilling:
                                _key = StringDecoder.DecodeString(1390533401);
                                break;

                            case TORVITRO.Cam.DrillOperation.Target:
                                _key = StringDecoder.DecryptString2(920046617);
                                break;

                            default:
                                _key = StringDecoder.DecodeString(1390533400);
                                break;
                        }
                    }
                    break;

                case ChartState.DrillPattern:
                    {
                        DrillToolpath2 _drill = (DrillToolpath2)e.Info;
                        switch (_drill.ClearConnectors())
                        {
                            case TORVITRO.Cam.DrillOperation.Drilling:
                                _key = StringDecoder.DecryptString3(871140040);
                                break;

                            case TORVITRO.Cam.DrillOperation.Tapping:
                                _key = StringDecoder.DecodeText(1401823061);
                                break;

                            case TORVITRO.Cam.DrillOperation.Boring:
                                _key = StringDecoder.DecryptString(428063159);
                                break;

                            case TORVITRO.Cam.DrillOperation.Manual:
                                _key = StringDecoder.DecodeString(1390533404);
                                break;

                            case TORVITRO.Cam.DrillOperation.PeckDrilling:
                                _key = StringDecoder.DecryptString2(920046621);
                                break;

                            case TORVITRO.Cam.DrillOperation.Target:
                                _key = StringDecoder.DecryptString3(871140043);
                                break;

                            default:
                                _key = StringDecoder.DecryptString2(920046620);
                                break;
                        }
                    }
                    break;

                case ChartState.Pocket:
                    {
                        PipeModel _pipe = (PipeModel)e.Info;
                        _key = _pipe.ClearConnectors() ? StringDecoder.DecodeText(1401823063) : StringDecoder.DecryptString(428063156);
                    }
                    break;
            }
            // The Button's content is passed through CloneFromXaml, and the result becomes the
            // overlay.
            Button _button = (Button)this.documentContext.Resources[_key];
            UIElement _el = ElementSearch.CloneFromXaml((UIElement)_button.Content);
            // The scale is applied before the translation, so a 20x20 icon is drawn as 12x12 with
            // its top-left corner at (10, 10).
            TransformGroup _transf = new TransformGroup();
            _transf.Children.Add(new ScaleTransform(0.6, 0.6));
            _transf.Children.Add(new TranslateTransform(10, 10));
            _el.RenderTransform = _transf;
            // The icon is assigned as the named Border's single Child, which replaces any overlay
            // set before.
            Border _b1 = ElementSearch.FindNamedElement(_p, StringDecoder.DecryptString2(920046616)) as Border;
            _b1.Child = _el;
        }
    }
}
