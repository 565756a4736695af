/*
 * Copies, cuts and pastes drawing items through a binary file in the data directory, working on
 * the view held in statusBar. RefreshView and ReloadAndReport clone the selection and write it
 * with SaveItemsToFile; ReloadAndReport also removes it from documentModel. ExportShapes reads
 * items back with ReadItemsFromFile, converts them between surface and polyline form depending on
 * which view is active, offsets them and selects them. The file holds an integer count followed,
 * for each item, by an integer ShapeKind and the item's own saved data. Most commands do nothing
 * unless a particular docking content is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PririTra.Script;
using Microsoft.Win32;
using Geometry;

namespace Geometry
{
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow
    {
        #region Implementation
        /// <summary>
        /// Pastes stored items into the current view after converting, layering and offsetting
        /// them, inside one suspended update.
        /// </summary>
        private void ExportShapes( object sender, RoutedEventArgs e ) {
            if ( statusBar == null )
                return;

            // Returns before BeginUpdate and Suspend, so no Resume or EndUpdate is owed on this
            // path.
            if ( GCodeGenerator.GetActiveContent( dockingManager, 385, 496 ) != documentContent2
                && GCodeGenerator.GetActiveContent( dockingManager, 741, 660 ) != consolePanel ) return;

            statusBar.BeginUpdate();
            var items = new List<DrawingItem>();
            breakpointManager.Suspend();

            foreach ( object item in ReadItemsFromFile() )
                if ( item is DrawingItem ) items.Add( item as DrawingItem );
            statusBar.BeginUpdate();
            // Later steps change only these clones, never the items as they were read.
            items = statusBar.CloneItems( items );
            for ( int i = 0; i < items.Count; i++ ) {
                // Surfaces pasted into documentModel are replaced by one polyline per contour.
                if ( items[i].Transform == ShapeKind.Surface && statusBar == documentModel ) {
                    foreach ( Contour contour in ( items[i] as SurfaceModel ).Points ) {
                        var polyline = new Polyline3D( StringDecoder.DecodeString5(1434660460), statusBar.GetDocument(), true );
                        foreach ( Point3D point in contour.ToPoints() )
                            polyline.Points.Add( new Point3D( point.X, point.Y, 0 ) );
                        polyline.Finish();
                        items.Add( polyline );
                    }
                    // Removing the item and stepping i back lets the element that shifts into slot
                    // i be examined next. Items appended at the end are also visited, because
                    // Count is read again on each pass.
                    items.RemoveAt( i-- );
                } else {
                    // In any other case, only items that are not yet rendered are turned into a
                    // surface, and only when the view is activeDrawing.
                    if ( items[i].IsRendered || statusBar != activeDrawing ) continue;

                    List<PointList> strokes = items[i].GetStrokes();
                    var surface = new SurfaceModel( StringDecoder.DecryptString2(687115555), statusBar.GetDocument(), true );
                    foreach ( PointList stroke in strokes )
                        if ( stroke.Count > 1 ) surface.AddContour( new Contour( stroke ) );
                    surface.Finish();
                    surface.SetReady( true );
                    items.Add( surface );
                    items.RemoveAt( i-- );
                }
            }
            if ( items.Count > 0 ) {
                // isCancelled stays true while layers are assigned and items are moved, and is
                // cleared before the new selection is made.
                isCancelled = true;
                // Script values that are not set default to 0, so with neither value set the
                // offset is (0, 0, 0) and items stay in place.
                var offset = new Point3D( this.activeScript.GetDouble(StringDecoder.ResolveString(1017064936),0), this.activeScript.GetDouble(StringDecoder.DecodeString(540081803),0), 0 );
                bool autoRefresh = documentModel.GetAutoRefresh();
                // Auto refresh is off only while layers are assigned, then restored to its earlier
                // value.
                documentModel.SetAutoRefresh( false );
                foreach ( DrawingItem item in items ) {
                    item.Layer = statusBar.GetActiveLayer();
                    Diagnostics2.DoEvents();
                }
                documentModel.SetAutoRefresh( autoRefresh );
                foreach ( DrawingItem item in items ) {
                    // Rendered items are not moved by the offset.
                    if ( !item.IsRendered )
                        item.Translate3( offset, true );
                    Diagnostics2.DoEvents();
                }
                statusBar.ClearSelection();
                isCancelled = false;

                statusBar.SelectItems( items );
                Logger2.Write( new[] { PanelSettings.JoinParts( StringDecoder.DecodeString2(1906432962), items.Count, StringDecoder.DecodeString4(1467999051), 982, 931 ) } );
            }

            // Resume and EndUpdate pair with Suspend and BeginUpdate above. BeginUpdate is called
            // twice there, so EndUpdate is called twice here.
            breakpointManager.Resume();
            statusBar.EndUpdate();
            statusBar.EndUpdate();
            documentController.Focus();
            statusBar.GetCanvas().Update(true);
            statusBar.Redraw();
        }

        private void RefreshView( object sender, RoutedEventArgs e ) {
            // The list is cleared before the check, so it stays empty when the check fails.
            pendingItems.Clear();
            if ( GCodeGenerator.GetActiveContent( dockingManager, 33, 80 ) != documentContent2
                && GCodeGenerator.GetActiveContent( dockingManager, 341, 292 ) != consolePanel )
                return;

            // Stores clones, so later edits to the selection do not change what was saved.
            pendingItems.AddRange( statusBar.CloneItems( statusBar.GetSelection() ) );
            SaveItemsToFile(pendingItems);

            Logger2.Write(new []{StringDecoder.DecodeString3(1540053141) + statusBar.GetSelection().Count+ StringDecoder.ResolveString(1017064939)});
        }

        private void ReloadAndReport( object sender, RoutedEventArgs e ) {
            pendingItems.Clear();
            if ( GCodeGenerator.GetActiveContent( dockingManager, 271, 382 ) == documentContent2 ) {
                pendingItems.AddRange( statusBar.CloneItems( statusBar.GetSelection() ) );
                // Items are removed only when the view is documentModel; in any other case this
                // behaves as a copy.
                if ( statusBar == documentModel )
                    documentModel.RemoveItems( statusBar.GetSelection() );

                SaveItemsToFile( pendingItems );
                Logger2.Write(new []{ PanelSettings.JoinParts( StringDecoder.DecodeString(540081802), statusBar.GetSelection().Count, StringDecoder.DecryptString(1890623772), 25, 108 ) } );
            }

            // The canvas update and redraw run whether or not the check passed.
            statusBar.GetCanvas().Update(true);

            statusBar.Redraw();
        }

        private void FilterSelectedElements( object sender, RoutedEventArgs e ) {
            var visibleItems = new List<DrawingItem>();
            // Selects every non-hidden item across all layers, replacing the current selection.
            foreach ( var layer in statusBar.GetLayers() ) {
                foreach ( var item in layer )
                    if ( !item.IsHidden )
                        visibleItems.Add( item );
            }
            statusBar.ClearSelection();
            statusBar.SelectItems( visibleItems );
        }

        private void ApplyLinkedSelection( object sender, RoutedEventArgs e ) {
            statusBar.ClearSelection();
            statusBar.SelectRange( statusBar.GetActiveLayer() );
        }

        private void ResetDocument( object sender, RoutedEventArgs e ) {
            statusBar.Reset();
        }

        private void ShowItemCount( object sender, RoutedEventArgs e ) {
            if ( GCodeGenerator.GetActiveContent( dockingManager, 129, 240 ) != documentContent2 ) return;

            // The count is logged before DeleteSelection, while the selection still holds it.
            Logger2.Write(new []{ PanelSettings.JoinParts( StringDecoder.DecodeString3(1540053142), statusBar.GetSelection().Count, StringDecoder.ResolveString(1017064939), 521, 636 ) } );
            statusBar.DeleteSelection();
        }
        #endregion


        #region Private
        private void SaveItemsToFile( List<object> items ) {
            try {
                // Any existing file at this path is deleted and then recreated, so each save
                // replaces the previous contents.
                var path = SyntaxColorizer.ConcatStrings(AppInfo.GetDataDirectory(), StringDecoder.DecodeString2(1906432989), 579, 603);
                if ( FileChecker.FileExists( path, 353, 323 ) )
                    Logger.DeleteFile(path, 631, 533);

                FileStream stream = null;
                BinaryWriter writer = null;

                try {
                    stream = new FileStream( path, FileMode.Create );
                    writer = new BinaryWriter( stream );
                    statusBar.BeginUpdate();
                    // The leading count tells ReadItemsFromFile how many kind and payload pairs
                    // follow.
                    PrioritizedPlacement.WriteInt( writer, items.Count, 659, 732 );

                    // The cast happens per element; an element that is not a DrawingItem throws,
                    // and the outer catch logs the message.
                    foreach ( DrawingItem item in items ) {
                        PrioritizedPlacement.WriteInt(writer, (int) item.Transform, 460, 387);
                        item.Save( writer );
                    }
                } finally {
                    if ( writer != null )
                        ItemComparer.CloseWriter(writer, 786, 824);
                    if ( stream != null )
                        Dot.CloseStream(stream, 110, 76);
                    statusBar.EndUpdate();
                }
            } catch ( Exception ex ) {
                // Save failures are only logged, so callers go on as if the save succeeded.
                Logger2.Write( new[] { ex.Message } );
            }
        }

        private List<DrawingItem> ReadItemsFromFile() {
            List<DrawingItem> items = new List<DrawingItem>();
            var path = SyntaxColorizer.ConcatStrings(AppInfo.GetDataDirectory(), StringDecoder.DecryptString2(687115350), 391, 415);
            // A missing file gives an empty list, and the paste then does nothing visible.
            if (!FileChecker.FileExists( path, 628, 598 ))
                return items;

            FileStream stream = null;
            BinaryReader reader = null;

            try {
                stream = new FileStream( path, FileMode.Open );
                reader = new BinaryReader( stream );
                int count = Polyline3D.ReadInteger(reader, 160, 180);
                statusBar.BeginUpdate();
                for ( int i = 0; i < count; i++ ) {
                    // The kind read first chooses which item type CreateItem builds; a null result
                    // skips Load and Add for that entry.
                    var item = ShapeGroup2.CreateItem((ShapeKind) Polyline3D.ReadInteger(reader, 97, 117), statusBar.GetDocument(), statusBar.GetViewPort());
                    if ( item == null )
                        continue;

                    item.Load( reader, dialogService);
                    items.Add( item );

                    // Progress is the share of items finished. With 4 items it shows 0, 25, 50 and
                    // 75; a count of 0 or less skips the loop and never divides.
                    statusBar.SetStatus(SyntaxColorizer.ConcatStrings(((int) (i * 100d / count)).ToString(), StringDecoder.DecodeString4(1467999050), 861, 837));
                    Diagnostics2.DoEvents();
                }
            } finally {
                if ( reader != null )
                    reader.Close();
                if ( stream != null )
                    stream.Close();
                statusBar.EndUpdate();
            }
            return items;
        }
        #endregion
    }
}
