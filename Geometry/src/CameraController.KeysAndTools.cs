/*
 * Handles keyboard input and tool or mode switching for the editor camera controller. Key-down
 * nudges the selection along X or Y by a configurable step, zooms the view or starts other
 * commands, and key-up ends a nudge by clearing isMoving and asking for a measure pass. Tool
 * methods assign activeTool2 first and then call ResetSelection, so no half-built points or
 * selection carry over to the new tool. The Raise methods set a DragPhase and open a value prompt
 * through ShowInput, and SelectWithin applies a finished selection rectangle.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Input;




/***************

Logic regarding the dynamic inputs

****************/
using PririTra;

namespace Geometry
{
    public partial class CameraController
    {
        /// <summary>
        /// Applies a finished box selection. Without Shift it adds matching nodes, and with Shift
        /// it removes them. A node matches only when its layout bounds fit entirely inside the
        /// rectangle.
        /// </summary>
        void SelectWithin(Rect bounds)
        {
            // Grows the rectangle by one pixel per side in view units so nodes lying exactly on
            // the edge still count as contained; e.g. a 100x50 box at pixel size 0.5 becomes
            // 101x51.
            bounds.Inflate(view.PixelSize(), view.PixelSize());

            bool control = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            isBoxSelecting = false;
            selectedItems.Clear();
            // Selection changes are batched between BeginDeferred and EndDeferred; both branches
            // fall through to the single EndDeferred call.
            selection.BeginDeferred();

            if (!shift)
            {
                // The prior selection is kept when Control is held or an active item exists, so a
                // Control drag adds to it.
                if (!control && activeItem == null)
                    selection.ClearSelection();


                foreach (Layer3 layer in elements)
                {
                    // Hidden layers are skipped when adding, while the Shift branch below walks
                    // every layer without this check.
                    if (!layer.IsVisible)
                        continue;

                    foreach (PathNode node in layer)
                        if (!node.GetIsVisible() && bounds.Contains(node.GetLayoutBounds()))
                        {
                            selection.SelectItem(node);
                        }
                }

            }
            else
            {
                foreach (Layer3 layer in elements)
                {
                    foreach (PathNode node in layer)
                        if (node.GetIsVisible() && bounds.Contains(node.GetLayoutBounds()))
                        {
                            selection.DeselectItem(node);
                        }
                }
            }
            selection.EndDeferred();

        }

        public void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored unless Notify is set and the pointer is over the editor
            // (isHovering); the same guards open OnEditorKeyUp.
            if (!this.Notify)
                return;

            if (!this.isHovering)
                return;


            // The nudge step is read from the property bag with 5 as the default; Control divides
            // it by ten, so the default becomes 0.5.
            double step = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196591), 5);

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                step /= 10;

            if (e.Key == Key.Right)
            {
                // The first arrow press of a nudge enters moving mode once, requesting a render
                // and resetting the selected items before any offset is applied; OnEditorKeyUp
                // leaves this mode.
                if (!isMoving)
                {
                    isMoving = true;
                    selection.RequestRender();
                    selection.ResetSelected();
                }

                // Every key-repeat event applies the step again, so Right gives +X, Left -X, Up +Y
                // and Down -Y, each followed by a view update.
                selection.ApplyLayout(selection.Selected, new Point3D(step, 0, 0), true);
                UpdateView();
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                if (!isMoving)
                {
                    isMoving = true;
                    selection.RequestRender();
                    selection.ResetSelected();
                }

                selection.ApplyLayout(selection.Selected, new Point3D(-step, 0, 0), true);
                UpdateView();
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                if (!isMoving)
                {
                    isMoving = true;
                    selection.RequestRender();
                    selection.ResetSelected();
                }

                selection.ApplyLayout(selection.Selected, new Point3D(0, step, 0), true);
                UpdateView();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (!isMoving)
                {
                    isMoving = true;
                    selection.RequestRender();
                    selection.ResetSelected();
                }

                selection.ApplyLayout(selection.Selected, new Point3D(0, -step, 0), true);
                UpdateView();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape refreshes the view state but leaves e.Handled unset, so the routed key
                // event keeps travelling to other handlers.
                RefreshViewState();
            }
            else if (e.Key == Key.Add)
            {
                // Plus and minus zoom by equal and opposite amounts.
                view.Zoom(120, false);
                e.Handled = true;
            }
            else if (e.Key == Key.Subtract)
            {
                view.Zoom(-120, false);
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // isDirty2 is true only while Space is held; OnEditorKeyUp clears it on release.
                isDirty2 = true;
                e.Handled = true;
            }
            else if (e.Key == Key.R)
            {
                // R starts a rotation around the selection's centre (see UpdateCurvePoints) and
                // refreshes the view.
                UpdateCurvePoints();
                UpdateView();
                e.Handled = true;
            }
            else if (e.Key == Key.H)
            {
                selection.ArrangeRoot(true);
                e.Handled = true;
            }
            else if (e.Key == Key.V)
            {
                selection.ArrangeRootAlt(true);
                e.Handled = true;
            }
            else if (e.Key == Key.A)
            {
                // A and M act only without Control; Control+A is left to OnEditorKeyUp, which
                // refreshes the selection on release.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                {
                    ProcessPathChanges();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.M)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                {
                    RunStateMachine();
                    e.Handled = true;
                }
            }

            // A redraw is requested after any key, handled or not, once the two guards at the top
            // have passed.
            Clock2.RequestRedraw();



        }


        public void OnEditorKeyUp(object sender, KeyEventArgs e)
        {
            if (!this.Notify)
                return;

            if (!this.isHovering)
                return;


            bool control = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            if (control && e.Key == Key.A)
                selection.RefreshSelection();

            // Releasing any key ends a nudge, not only an arrow key; the measure request follows
            // the moves made during key-down.
            if (isMoving)
            {
                isMoving = false;
                selection.RequestMeasure();
            }

            if (e.Key == Key.Space)
                isDirty2 = false;

            Clock2.RequestRedraw();
        }

        public void MarkDirty()
        {
            hasTarget = true;
            // isSnapping stays set until ResetSelection clears it on the next tool change.
            isSnapping = true;
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            // When host is null the refresh is skipped.
            if (this.host != null)
                host.Refresh();
        }

        void OnTimerTick(object sender, EventArgs e)
        {
            if (this.host != null)
            {
                // host is shown only when the camera is linked and startLength exceeds five pixels
                // in the active view's units; e.g. at pixel size 0.2 startLength must be over 1.0.
                this.host.SetVisible(this.isCameraLinked && startLength > 5 * Clock2.ActiveView().PixelSize());

                this.host.Refresh();
            }
        }

            

        #region Modes of command input

        /// <summary>
        /// Shared reset for every tool switch: clears the box-select and snapping flags, the
        /// current tool's collected points, both selection collections and the drag phase. Because
        /// it reads activeTool2, the callers assign the new tool first, and it is the new tool's
        /// points that get cleared.
        /// </summary>
        void ResetSelection()
        {
            isBoxSelecting = false;
            isSnapping = false;
            activeTool2.GetPoints().Clear();
            selection.ClearSelection();

            selectedItems.Clear();
            state = DragPhase.None;

        }
        public void UseSelectTool()
        {
            activeTool2 = previousSegment;

            ResetSelection();
        }
        public void UseLineTool()
        {
            activeTool2 = labelRenderer;
            ResetSelection();
        }
        public void UseArcTool()
        {
            activeTool2 = arcTool;
            ResetSelection();
        }
        public void UseRectTool()
        {
            activeTool2 = axisRenderer;
            ResetSelection();
        }
        public void UseSplineTool()
        {
            activeTool2 = legendRenderer;
            // The spline tool is always put into natural cubic mode when chosen.
            legendRenderer.CurveKind = SplineType.NaturalCubic;
            ResetSelection();
        }
        public void SetCurveModeLinear()
        {
            activeTool2 = curveTool;
            // curveTool and fillTool are configured through State, while joinTool is configured
            // through SetMode.
            curveTool.State = TrajectoryMode.Wall;
            ResetSelection();
        }
        public void SetCurveModeCubic()
        {
            activeTool2 = curveTool;
            curveTool.State = TrajectoryMode.Door;
            ResetSelection();
        }
        public void SetFillModeNone()
        {
            activeTool2 = fillTool;
            fillTool.State = EditorMode.Rectangular;
            ResetSelection();
        }

        public void SetFillModeSolid()
        {
            activeTool2 = fillTool;
            fillTool.State = EditorMode.Round;
            ResetSelection();
        }

        public void SetJoinModeMiter()
        {
            activeTool2 = joinTool;
            joinTool.SetMode(Phase.Rectangular);
            ResetSelection();
        }
        public void SetJoinModeRound()
        {
            activeTool2 = joinTool;
            joinTool.SetMode(Phase.Round);
            ResetSelection();
        }

        /// <summary>
        /// Rotate, Scale, Mirror, Offset and Trim only clear the selection and set the drag phase;
        /// unlike tool switches they keep activeTool2, its points and selectedItems.
        /// </summary>
        public void EnterRotateState()
        {
            selection.ClearSelection();
            state = DragPhase.Rotate;
        }

        public void EnterScaleState()
        {
            selection.ClearSelection();
            state = DragPhase.Scale;
        }

        public void UseTextTool()
        {
            activeTool2 = cornerTool;
            ResetSelection();
        }
        public void UseImageTool()
        {
            activeTool2 = textTool;
            ResetSelection();
        }
        public void UseGroupTool()
        {
            activeTool2 = imageTool;
            ResetSelection();
        }
        public void UseHatchTool()
        {
            activeTool2 = groupTool;
            ResetSelection();
        }
        #endregion

        /// <summary>
        /// Starts a free rotation of the selection, and does nothing when nothing is selected. The
        /// pivot is the centre of the union of all selected bounds; e.g. bounds (0,0,10,10) and
        /// (20,0,10,10) unite to (0,0,30,10), giving centre (15,5).
        /// </summary>
        void UpdateCurvePoints()
        {
            if (selection.Selected.Count > 0)
            {
                isPendingRelease = true;

                state = DragPhase.FreeRotate;
                curve = angleTrack;

                // angleTrack is reset and completed before use so no earlier track state remains,
                // then hit-tested at the pivot and given a zero-length drag at the last mouse
                // position.
                angleTrack.Reset();
                curve.Complete();

                Rect bounds = selection.Selected[0].ComputeBounds();
                // The loop starts at 1 because the first item's bounds seed the union.
                for (int index = 1; index < selection.Selected.Count; index++)
                {
                    bounds.Union(selection.Selected[index].ComputeBounds());
                }

                rotationCenter = new Point(bounds.X + bounds.Width / 2, bounds.Top + bounds.Height / 2);


                curve.HitTest(new Point3D(bounds.X + bounds.Width / 2, bounds.Top + bounds.Height / 2, 0));
                curve.Drag(new Point3D(lastMousePosition.X, lastMousePosition.Y, 0), new Point3D(lastMousePosition.X, lastMousePosition.Y, 0));




                Clock2.RequestRedraw();
            }
        }

        /// <summary>
        /// Each Raise method clears the selection, sets its own drag phase and opens an editable
        /// prompt holding a stored value and a translated label.
        /// </summary>
        public void RaiseLengthChanged()
        {

            selection.ClearSelection();
            state = DragPhase.Object;

            Hit input = new Hit();
            input.Value = this.angleYaw;
            input.Label = DocumentManager.Catalog.Translate("Object");

            input.IsEditable = true;

            input.ShowValue = true;

            ShowInput(input);
        }


        public void RaiseHeightChanged()
        {

            selection.ClearSelection();
            state = DragPhase.Component;

            Hit input = new Hit();
            input.Value = this.anglePitch;
            input.Label = DocumentManager.Catalog.Translate("Script");

            input.IsEditable = true;

            input.ShowValue = true;

            ShowInput(input);
        }





        public void RaiseAngleChanged()
        {

            selection.ClearSelection();
            state = DragPhase.Text;

            Hit input = new Hit();
            input.Value = this.angleRoll;
            input.Label = DocumentManager.Catalog.Translate("Text");

            input.IsEditable = true;

            input.ShowValue = true;

            ShowInput(input);
        }

        public void RaiseRadiusChanged()
        {
            selection.ClearSelection();
            state = DragPhase.Dimension;

            Hit input = new Hit();
            input.Value = this.angleRoll;
            input.Label = DocumentManager.Catalog.Translate("Dimension");

            input.IsEditable = true;

            input.ShowValue = true;

            ShowInput(input);
        }
        public void EnterMirrorState()
        {
            selection.ClearSelection();
            state = DragPhase.Mirror;
        }

        public void EnterOffsetState()
        {
            selection.ClearSelection();
            state = DragPhase.Offset;
        }

        /// <summary>
        /// Unlike the other prompts, this one shows X, Y and Z fields rather than a single value.
        /// </summary>
        public void RaiseOffsetChanged()
        {

            selection.ClearSelection();
            state = DragPhase.Dxf;

            Hit input = new Hit();
            input.Value = this.anglePhase;
            input.Label = DocumentManager.Catalog.Translate("DXF");

            input.IsEditable = true;

            input.ShowX = true;

            input.ShowY = true;

            input.ShowZ = true;

            ShowInput(input);
        }


        public void EnterTrimState()
        {
            selection.ClearSelection();
            state = DragPhase.Trim;
        }

    }
}
