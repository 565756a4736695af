/*
 * Finishes and tracks mouse gestures on a drawing canvas. On release, the handler turns the drag
 * into a rectangle and shuts down any active tool. It commits pending edits on the selected nodes.
 * Then it either zooms the viewport to the rectangle or, depending on the current drag phase, runs
 * the matching selection, editing, drilling or dialog operation, many of them inside an undo
 * group. Afterwards it collapses both axis guide lines, syncs their handles, clears the
 * per-gesture flags and suspends selection updates again. Mouse movement is forwarded to
 * HandleMouseMove under the same guard.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        /// <summary>
        /// Handles every button release on the canvas; no particular mouse button is checked, so
        /// the same gesture logic runs for any button.
        /// </summary>
        public void HandleCanvasMouseUp( object sender, MouseButtonEventArgs e )
        {
            // When notifications are off or the selection is highlighted, nothing is reset: drag
            // points, activeTool and all flags stay exactly as they were.
            if ( !Notify || selection.IsHighlighted )
            {
                return;
            }

            hasPendingChange = false;
            viewport.Running = false;

            // The position is taken relative to the sender, cast with as; the resulting
            // coordinates are only passed to ToScreen.
            Point position = e.GetPosition( sender as Control );

            // The return value of ToScreen is discarded; the drag end is read from
            // lastMousePosition rather than from the release coordinates directly.
            viewport.ToScreen( position.X , position.Y );
            dragEnd = lastMousePosition;

            // Rect built from two points always has non-negative size whatever the drag direction,
            // e.g. start (10,40) and end (30,20) give X 10, Y 20, width 20, height 20.
            Rect rect = new Rect( dragStart , dragEnd );

            if ( activeTool != null )
            {
                // Any active tool is disabled before it is dropped; Sheets2 runs only for route
                // overlays or path builders and only when a binder exists.
                activeTool.SetEnabled( false );

                if ( binder != null && ( activeTool is RouteOverlay || activeTool is PathBuilder ) )
                {
                    binder.Sheets2();
                }
            }

            activeTool = null;

            // Pending edits are committed once per release: each selected node is unloaded and
            // invalidated with redraw suspended around the loop, and activeItem is copied to
            // activeItem2 before activeItem is cleared at the end.
            if ( isDirty )
            {
                isDirty = false;
                Utilities.SuspendRedraw();

                foreach ( PathNode item in selection.Selected )
                {
                    item.OnUnloaded();
                    item.Invalidate2();
                }

                Utilities.ResumeRedraw();
                activeItem2 = activeItem;
            }

            // In snapping mode the rectangle zooms the viewport only when both sides exceed 1e-05,
            // so a plain click with no drag leaves the view unchanged; hasTarget is set either way
            // and selection updates are not resumed on this path.
            if ( isSnapping )
            {
                if ( rect.Width > 1e-05 && rect.Height > 1e-05 )
                {
                    viewport.ApplyViewport( rect );
                }

                hasTarget = true;
            }
            else
            {
                selection.ResumeUpdates();

                // Each phase decides what the release means; phases not listed fall to default and
                // do nothing.
                switch ( state )
                {
                    case DragPhase.None:
                        // In the idle phase a release selects only when a box selection was
                        // started.
                        if ( isBoxSelecting )
                        {
                            SelectWithin( rect );
                        }
                        break;

                    case DragPhase.Edit:
                        selection.EditSelection( cameraPosition );
                        break;

                    case DragPhase.PointDialog:
                        selection.ShowPointDialog( cameraPosition );
                        break;

                    // Connect, SplitEdge, Relax and RelaxFree need exactly two selected nodes and
                    // otherwise do nothing; each call is wrapped in one undo group so it undoes as
                    // a single step.
                    case DragPhase.Connect:
                        if ( selection.Selected.Count == 2 )
                        {
                            Utilities.BeginUndoGroup();
                            selection.GetConnectingItems( angleYaw );
                            Utilities.EndUndoGroup();
                        }
                        break;

                    case DragPhase.SplitEdge:
                        if ( selection.Selected.Count == 2 )
                        {
                            Utilities.BeginUndoGroup();
                            selection.SplitEdge( anglePitch );
                            Utilities.EndUndoGroup();
                        }
                        break;

                    // Relax and RelaxFree differ only in the boolean passed to RelaxNodes.
                    case DragPhase.Relax:
                        if ( selection.Selected.Count == 2 )
                        {
                            Utilities.BeginUndoGroup();
                            selection.RelaxNodes( angleRoll , true );
                            Utilities.EndUndoGroup();
                        }
                        break;

                    case DragPhase.RelaxFree:
                        if ( selection.Selected.Count == 2 )
                        {
                            Utilities.BeginUndoGroup();
                            selection.RelaxNodes( angleRoll , false );
                            Utilities.EndUndoGroup();
                        }
                        break;

                    // Projection needs exactly one selected node; the projected result becomes the
                    // pending target.
                    case DragPhase.Project:
                        if ( selection.Selected.Count == 1 )
                        {
                            Utilities.BeginUndoGroup();
                            SetPendingTarget( selection.ProjectPoint( activeNode , cameraPosition , true ) );
                            Utilities.EndUndoGroup();
                        }
                        break;

                    case DragPhase.Route:
                        if ( selection.Selected.Count == 1 )
                        {
                            Utilities.BeginUndoGroup();
                            selection.RouteFrom( cameraPosition );
                            Utilities.EndUndoGroup();
                        }
                        break;

                    // The curve is hit-tested at the camera position; if it does not become active
                    // the release falls back to box selection, and the break leaves the switch
                    // before isPendingRelease and isBoxSelecting are reset.
                    case DragPhase.Shape:
                    case DragPhase.ShapeRepeat:
                        {
                            curve.HitTest( cameraPosition );

                            Hit hit = curve.CreateInfo();

                            if ( hit != null )
                            {
                                ApplyHit( hit );
                            }

                            if ( !curve.IsActive() )
                            {
                                SelectWithin( rect );
                                break;
                            }

                            Utilities.BeginUndoGroup();
                            Utilities.SuspendRedraw();

                            List<PathNode> children = curve.GetChildren();

                            // Each child is re-hosted on the Layer3 stored in its tag, or on the
                            // selection's active child when the tag is anything else.
                            foreach ( PathNode child in children )
                            {
                                if ( child.GetTag() is Layer3 )
                                {
                                    child.ApplyHostCanvas( (Layer3)child.GetTag() );
                                }
                                else
                                {
                                    child.ApplyHostCanvas( selection.ActiveChild );
                                }
                            }

                            curve.Attach( null );
                            selection.ClearSelection();
                            Utilities.ResumeRedraw();
                            Utilities.EndUndoGroup();

                            // Shape returns to the initial view; ShapeRepeat resets the view state
                            // when a release is pending, otherwise it shows the secondary view.
                            if ( state == DragPhase.Shape )
                            {
                                ShowInitialView();
                            }
                            else if ( isPendingRelease )
                            {
                                ResetViewState();
                            }
                            else
                            {
                                ShowSecondaryView();
                            }

                            isPendingRelease = false;
                            isBoxSelecting = false;
                        }
                        break;

                    case DragPhase.Select:
                    case DragPhase.SelectAlt:
                        SelectWithin( rect );
                        break;

                    case DragPhase.PickSegments:
                        // Segment picking runs only with a non-empty selection, existing hover
                        // items and Ctrl not held.
                        if ( selection.Selected.Count > 0
                            && hoverItems.Count > 0
                            && ( Keyboard.Modifiers & ModifierKeys.Control ) != ModifierKeys.Control )
                        {
                            // Collected segments get the active layer's fill color, are finished
                            // and moved onto that layer, then selected; hoverItems is refilled
                            // with the false variant of the same query.
                            hoverItems = selection.CollectSegments( anglePhase , cameraPosition , true );

                            foreach ( PathNode segment in hoverItems )
                            {
                                segment.SetFillColor( Utilities.GetActiveLayer().FillColor );
                                segment.Finish();
                                segment.ApplyHostCanvas( Utilities.GetActiveLayer() );
                            }

                            if ( hoverItems.Count > 0 )
                            {
                                selection.SelectRange( hoverItems );
                                hoverItems = selection.CollectSegments( anglePhase , cameraPosition , false );
                            }
                            else
                            {
                                hoverItems.Clear();
                            }
                        }
                        break;

                    case DragPhase.MoveOrigin:
                        {
                            // The offset is the negated camera position in the XY plane, and
                            // subtracting it shifts the origin by the camera position: camera
                            // (5,-3) gives offset (-5,3,0), so origin (0,0,0) becomes (5,-3,0)
                            // before the binder regenerates.
                            Point3D offset = new Point3D( -cameraPosition.X , -cameraPosition.Y , 0d );

                            selection.ProcessPath( offset , false );
                            viewport.Origin = (Point3D)( viewport.Origin - offset );
                            binder.Regenerate();
                        }
                        break;

                    case DragPhase.Hatch:
                        // When the curve is done, the grid index saved by the previous hatch
                        // release is restored, radial arrangement runs if the hit test activated
                        // the curve, and the grid's current state is saved for the next release.
                        if ( curve.IsDone() )
                        {
                            gridLayer.SetIndex( lastSnapIndex );
                            curve.HitTest( cameraPosition );

                            if ( curve.IsActive() )
                            {
                                selection.RadialArrange( curve.GetChildren() , gridLayer.IsActive() , gridLayer.IsDone() );
                            }

                            lastSnapIndex = gridLayer.IsDone();
                            isBoxSelecting = false;
                        }
                        else
                        {
                            SelectWithin( rect );
                        }
                        break;

                    case DragPhase.DrillCycle:
                        // Inside this case the second argument is always true; with nothing
                        // selected, the box is selected first and the cycles are added only if
                        // that selected anything.
                        if ( selection.Selected.Count > 0 )
                        {
                            binder.AddDrillCycles( selection , state == DragPhase.DrillCycle );
                        }
                        else
                        {
                            SelectWithin( rect );

                            if ( selection.Selected.Count > 0 )
                            {
                                binder.AddDrillCycles( selection , state == DragPhase.DrillCycle );
                            }
                        }
                        break;

                    case DragPhase.Drill:
                        if ( selection.Selected.Count > 0 )
                        {
                            binder.AddDrillOperations( selection );
                        }
                        else
                        {
                            SelectWithin( rect );

                            if ( selection.Selected.Count > 0 )
                            {
                                binder.AddDrillOperations( selection );
                            }
                        }
                        break;

                    // These pick phases only perform a box selection on release.
                    case DragPhase.Pick7:
                    case DragPhase.Pick9:
                    case DragPhase.Pick10:
                    case DragPhase.Pick11:
                    case DragPhase.Pick12:
                    case DragPhase.Pick13:
                    case DragPhase.Pick16:
                    case DragPhase.Pick25:
                    case DragPhase.Pick28:
                    case DragPhase.Pick35:
                    case DragPhase.Pick36:
                        SelectWithin( rect );
                        break;

                    case DragPhase.Swap:
                        if ( selection.Selected.Count == 2 )
                        {
                            selection.ApplyFromSelection();

                            // The second node is captured before ResetViewState so it can be
                            // reselected on its own afterwards.
                            PathNode kept = selection.Selected[1];

                            ResetViewState();
                            selection.SelectItem( kept );
                        }
                        break;

                    case DragPhase.Face:
                        // The overlay is recentred on the camera position and edited in a modal
                        // dialog; only on OK is it registered and the phase returned to None, so a
                        // cancelled dialog leaves the Face phase active.
                        if ( overlay.Shapes.Count > 0 )
                        {
                            overlay.Origin = cameraPosition;
                            overlay.RecenterShapes();

                            FaceEditorWindow editor = new FaceEditorWindow( overlay );

                            if ( editor.ShowDialog() == true )
                            {
                                selection.RegisterNode( overlay );
                                isBoxSelecting = false;
                                state = DragPhase.None;
                                UpdateToolbar();
                                FileTree.Instance.RefreshChildren();
                            }
                        }
                        else
                        {
                            SelectWithin( rect );
                        }
                        break;

                    default:
                        break;
                }
            }

            // Both guide lines collapse to zero length at the origin after every release that
            // passes the guard, including the snapping path, and each handle is then synced to its
            // line's state and visibility.
            axisLineX.SetEndpoints( new Point3D( 0d , 0d , 0d ) , new Point3D( 0d , 0d , 0d ) );
            axisLineY.SetEndpoints( new Point3D( 0d , 0d , 0d ) , new Point3D( 0d , 0d , 0d ) );

            edgeHandleA.SetPosition( axisLineX.IsActive() );
            edgeHandleA.SetVisible( ( (ChartElement)axisLineX ).IsVisible() );
            edgeHandleB.SetPosition( axisLineY.IsActive() );
            edgeHandleB.SetVisible( ( (ChartElement)axisLineY ).IsVisible() );

            // The selected-items list survives the release only while a second tool is active.
            if ( activeTool2 == null )
            {
                selectedItems.Clear();
            }

            // Per-gesture flags are cleared here so the next press starts from a clean state;
            // activeIndex2 goes back to -1.
            activeItem = null;
            TextHelper = false;
            isMultiSelect = false;
            isPanning = false;
            activeIndex2 = -1;

            // Pairs with ResumeUpdates in the non-snapping branch, so selection updates are live
            // only while a release is being handled.
            selection.SuspendUpdates();
            Clock2.Reset();
        }

        /// <summary>
        /// Uses the same guard as mouse-up and forwards the position with false to the shared move
        /// handler.
        /// </summary>
        public void HandleCanvasMouseMove( object sender , MouseEventArgs e )
        {
            if ( !Notify || selection.IsHighlighted )
            {
                return;
            }

            this.HandleMouseMove( e.GetPosition( sender as Control ) , false );
        }
    }
}
