/*
 * Carries typed values and command completions from the editing UI into the canvas's current mode
 * and its active drawing tool. UpdateRotation and UpdateScale first store the parsed value in the
 * field that the current mode edits. They then pass the value to the active tool, and once that
 * tool reports it is complete they prepare a snapshot, build shapes into the active group, and
 * either clear or re-seed the tool's preview. ProcessPendingCommands applies the operation for the
 * current mode: a non-empty point list goes to gridBuilder with a status text, while a null or
 * empty list re-activates a tool or opens a dialog. Every Activate method follows the same order:
 * clear the selection, set currentMode, then call RaiseDetailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CanvasController : ColorPickerBase, IViewportHost
    {
        /// <summary>
        /// Applies one typed value to whichever setting the current mode edits; when the active
        /// tool is complete, it also turns the tool into shapes. The rotation and tool-specific
        /// branches act only when apply is true, while the cursor branch acts on every call.
        /// </summary>
        public void UpdateRotation(object value, bool apply = false)
        {
            // Each Offset, Depth and Scale case passes the field's current value as ParseDouble's
            // second argument and stores the result only if it is above zero, so zero or negative
            // input leaves the field unchanged; for example, with deltaX at 1, an input of 2.5
            // sets it to 2.5, and an input of -3 leaves it at 1.
            switch (this.currentMode)
            {
                case EditMode.OffsetX:
                    double offsetX = ValueConverter2.ParseDouble(value, this.deltaX);
                    if (offsetX > 0.0)
                    {
                        this.deltaX = offsetX;
                    }
                    break;
                case EditMode.OffsetY:
                    double offsetY = ValueConverter2.ParseDouble(value, this.deltaY);
                    if (offsetY > 0.0)
                    {
                        this.deltaY = offsetY;
                    }
                    break;
                case EditMode.OffsetZ:
                // OffsetZ and Elevation share one field, so typing in either mode changes deltaZ.
                case EditMode.Elevation:
                    double offsetZ = ValueConverter2.ParseDouble(value, this.deltaZ);
                    if (offsetZ > 0.0)
                    {
                        this.deltaZ = offsetZ;
                    }
                    break;
                case EditMode.Depth:
                    double depth = ValueConverter2.ParseDouble(value, this.depthOffset);
                    if (depth > 0.0)
                    {
                        this.depthOffset = depth;
                    }
                    break;
                case EditMode.Scale:
                    double scaleY = ValueConverter2.ParseDouble(value, this.lastScaleY);
                    if (scaleY > 0.0)
                    {
                        this.lastScaleY = scaleY;
                    }
                    break;
                // Unlike the other cases, Resize stores the parsed value with no positive check,
                // so zero or negative extents are accepted.
                case EditMode.Resize:
                    this.extentX = ValueConverter2.ParseDouble(value, this.extentX);
                    break;
                case EditMode.Secondary:
                    if (apply)
                    {
                        // The stored angle is 360 minus the adjusted typed value. The loop then
                        // subtracts 360 for as long as IsReady() reports more than 360; if
                        // IsReady() returns the angle that was set, 800 becomes 440 and then 80.
                        this.progressRunner.SetAngle(360 - MeshBuilder.AbsoluteValue(ValueConverter2.ParseDouble(value, 0.0), 630, 620));
                        while (this.progressRunner.IsReady() > 360)
                        {
                            this.progressRunner.SetAngle(this.progressRunner.IsReady() - 360);
                        }
                        // BeginUpdate and SuspendLayout here are matched by ResumeLayout and
                        // EndUpdate in reverse order below, so every child is re-rendered between
                        // the two pairs.
                        if (this.connectorTarget.IsReady())
                        {
                            this.Target.BeginUpdate();
                            this.Target.SuspendLayout();

                            List<Shape2> list = this.connectorTarget.GetChildren();
                            foreach (Shape2 current in list)
                            {
                                // A child whose tag is an ElementGroup renders into that group,
                                // and any other child renders into the model's active group.
                                if (current.Tag() is ElementGroup)
                                {
                                    current.Renderer((ElementGroup)current.Tag());
                                }
                                else
                                {
                                    current.Renderer(this.canvasModel.GetActiveGroup());
                                }
                            }
                            // The children list is read before Populate(null), so every child is
                            // rendered before the target is cleared and the selection is dropped.
                            this.connectorTarget.Populate(null);
                            this.canvasModel.ClearSelection();
                            this.Target.ResumeLayout();
                            this.Target.EndUpdate();
                            // isAnimating decides between ClearState and StartSecondaryTask, and
                            // then both flags are reset so the next call starts from false.
                            if (this.isAnimating)
                            {
                                this.ClearState();
                            }
                            else
                            {
                                this.StartSecondaryTask();
                            }
                            this.isAnimating = false;
                            this.isBusy2 = false;
                        }
                    }
                    break;
            }

            // With no active tool, only the mode field above changes; every branch below calls
            // into activeTool.
            if (this.activeTool == null)
            {
                return;
            }
            // Moves from the first placed point toward the 3D cursor by the typed distance and
            // adds the result as the next point, so at least one point must already be placed.
            if (this.activeTool == this.anchorShape && apply)
            {
                double distance = MeshBuilder.AbsoluteValue(ValueConverter2.ParseDouble(value, 0.0), 442, 416);
                Point3D target = PointMath.MoveAlong(this.activeTool.GetPlacedPoints()[0], PointMath.Direction(this.activeTool.GetPlacedPoints()[0], this.cursorPosition3D), distance);
                this.activeTool.AddPoint(target, this.dragNode);
            }
            // The tool is switched to Symmetric just long enough to re-add its first point with
            // Length set to half the thickness; for example, a thickness of 8 gives a Length of 4.
            // Its previous HandleMode is then restored.
            if (this.activeTool == this.projectionTool && apply)
            {
                double thickness = MeshBuilder.AbsoluteValue(ValueConverter2.ParseDouble(value, 0.0), 49, 43);
                HandleMode previousHandleMode = this.projectionTool.State;
                this.projectionTool.State = HandleMode.Symmetric;
                this.projectionTool.Length = thickness / 2.0;
                Point3D point3D = this.activeTool.GetPlacedPoints()[0];
                this.activeTool.GetPlacedPoints().Clear();
                this.activeTool.AddPoint(point3D, this.dragNode);
                this.projectionTool.State = previousHandleMode;
            }
            // The second point is saved, the base length is set in Fixed mode, and the point is
            // removed and re-added so the tool rebuilds with the new width. The previous ScaleMode
            // is restored afterwards, and the tool needs at least two points.
            if (this.activeTool == this.scaleShape && apply)
            {
                double width = MeshBuilder.AbsoluteValue(ValueConverter2.ParseDouble(value, 0.0), 859, 833);
                ScaleMode previousScaleMode = this.scaleShape.State();
                this.scaleShape.SetState(ScaleMode.Fixed);
                Point3D endPoint = this.scaleShape.Points[1];
                this.scaleShape.SetBaseLength(width);
                this.scaleShape.Points.RemoveAt(1);
                this.activeTool.AddPoint(endPoint, this.dragNode);
                this.scaleShape.SetState(previousScaleMode);
            }
            // Unlike the branches above, the cursor branch ignores apply and updates the X offset
            // on every call.
            if (this.activeTool == this.cursorShape)
            {
                this.cursorShape.SetOffsetX(MeshBuilder.AbsoluteValue(ValueConverter2.ParseDouble(value, 0.0), 600, 578));
            }
            // An incomplete tool stops here, so shapes are created only once the tool reports it
            // is complete.
            if (!this.activeTool.IsComplete())
            {
                return;
            }
            // PrepareSnapshot runs before CreateShapes, so it sees the model without the new
            // shapes.
            this.canvasModel.PrepareSnapshot();
            List<Shape2> shapes = this.activeTool.CreateShapes(this.canvasModel.GetActiveGroup());
            // Last() throws on an empty sequence, so CreateShapes must return at least one shape.
            this.focusNode = shapes.Last<Shape2>();
            // When a preview exists and the number of placed points is not one, the last point is
            // read before ClearPreview and re-added as a fresh point and as StartPoint, so the
            // next shape continues from where this one ended. Otherwise the preview is simply
            // cleared.
            if (this.activeTool != null && this.activeTool.HasPreview() && this.activeTool.GetPlacedPoints().Count != 1)
            {
                Point3D lastPoint = this.activeTool.GetPlacedPoints().LastPoint();
                this.activeTool.ClearPreview();
                this.StartPoint = new Point(lastPoint.X, lastPoint.Y);
                this.activeTool.AddPoint(new Point3D(lastPoint.X, lastPoint.Y, lastPoint.Z), this.dragNode);
            }
            else if (this.activeTool != null)
            {
                this.activeTool.ClearPreview();
            }
            this.RaiseQuietly();
        }

        /// <summary>
        /// Counterpart to UpdateRotation for the second value: Resize sets extentY, and Scale
        /// stores a positive skew. For the cursor tool it sets the Y offset and commits the tool
        /// when apply is true, then follows the same completion sequence as UpdateRotation.
        /// </summary>
        public void UpdateScale(object value, bool apply = false)
        {
            switch (this.currentMode)
            {
                case EditMode.Resize:
                    this.extentY = ValueConverter2.ParseDouble(value, this.extentY);
                    break;
                case EditMode.Scale:
                    double skew = ValueConverter2.ParseDouble(value, this.lastSkew);
                    if (skew > 0.0)
                    {
                        this.lastSkew = skew;
                    }
                    break;
            }

            if (this.activeTool == null)
            {
                return;
            }
            if (this.activeTool == this.cursorShape)
            {
                // The Y offset changes on every call, but SetCommitted runs only when apply is
                // true.
                this.cursorShape.SetOffsetY(MeshBuilder.AbsoluteValue(ValueConverter2.ParseDouble(value, 0.0), 935, 957));
                if (apply)
                {
                    this.activeTool.SetCommitted(true);
                }
            }
            // The completion steps below repeat UpdateRotation's: snapshot, create shapes, focus
            // the last shape, then either chain from the last point or clear the preview.
            if (!this.activeTool.IsComplete())
            {
                return;
            }
            this.canvasModel.PrepareSnapshot();
            List<Shape2> list = this.activeTool.CreateShapes(this.canvasModel.GetActiveGroup());
            this.focusNode = list.Last<Shape2>();
            if (this.activeTool != null && this.activeTool.HasPreview() && this.activeTool.GetPlacedPoints().Count != 1)
            {
                Point3D point3D = this.activeTool.GetPlacedPoints().LastPoint();
                this.activeTool.ClearPreview();
                this.StartPoint = new Point(point3D.X, point3D.Y);
                this.activeTool.AddPoint(new Point3D(point3D.X, point3D.Y, point3D.Z), this.dragNode);
            }
            else if (this.activeTool != null)
            {
                this.activeTool.ClearPreview();
            }
            this.RaiseQuietly();
        }

        /// <summary>
        /// Dispatches on currentMode to apply one pending operation. Tool modes go through
        /// commander and model modes through canvasModel, and the returned point list decides
        /// between showing results and going back to the tool.
        /// </summary>
        public void ProcessPendingCommands()
        {
            List<Point3D> list = null;
            switch (this.currentMode)
            {
                // Move commits and calls GetPages without keeping its result, then always returns
                // to the move tool, whatever the commit produced.
                case EditMode.Move:
                    this.commander.Commit(this.canvasModel);
                    this.commander.GetPages();
                    this.ActivateMoveTool();
                    return;
                // Each tool mode applies its operation and reads the resulting points; a null or
                // empty list re-activates the same tool, and otherwise the points go to
                // gridBuilder and a translated status text is raised.
                case EditMode.Arrow:
                    this.commander.ApplyEngraving(this.canvasModel);
                    list = this.commander.GetPages();
                    if (list == null || list.Count <= 0)
                    {
                        this.ActivateArrowTool();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597060)));
                    return;
                case EditMode.Line:
                    this.commander.ApplyFacing(this.canvasModel);
                    list = this.commander.GetPages();
                    if (list == null || list.Count <= 0)
                    {
                        this.ActivateLineTool();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195820022)));
                    return;
                case EditMode.Rectangle:
                    this.commander.ApplyRoughing(this.canvasModel);
                    list = this.commander.GetPages();
                    if (list == null || list.Count <= 0)
                    {
                        this.ActivateRectangleTool();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513979)));
                    return;
                case EditMode.Ellipse:
                    this.commander.ApplyThreading(this.canvasModel);
                    list = this.commander.GetPages();
                    if (list == null || list.Count <= 0)
                    {
                        this.ActivateEllipseTool();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434326)));
                    return;
                case EditMode.Polygon:
                    this.commander.ApplyBoring(this.canvasModel);
                    list = this.commander.GetPages();
                    if (list == null || list.Count <= 0)
                    {
                        this.ActivatePolygonTool();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591579)));
                    return;
                case EditMode.Pan:
                    this.commander.ApplyProfile(this.canvasModel);
                    list = this.commander.GetPages();
                    if (list == null || list.Count <= 0)
                    {
                        this.ActivatePanTool();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166484)));
                    return;
                // Change, Transform and Style apply the model's current edit and read the points
                // through GetPointsAndNotify. When no points come back they open their own dialog
                // instead of re-activating a tool.
                case EditMode.Change:
                    this.canvasModel.ApplyCurrentChange();
                    list = this.canvasModel.GetPointsAndNotify();
                    if (list == null || list.Count <= 0)
                    {
                        this.ShowFirstDialog();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166484)));
                    return;
                case EditMode.Transform:
                    this.canvasModel.ApplyCurrentTransform();
                    list = this.canvasModel.GetPointsAndNotify();
                    if (list == null || list.Count <= 0)
                    {
                        this.ShowSecondDialog();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597060)));
                    return;
                case EditMode.Style:
                    this.canvasModel.ApplyCurrentStyle();
                    list = this.canvasModel.GetPointsAndNotify();
                    if (list == null || list.Count <= 0)
                    {
                        this.ShowThirdDialog();
                        return;
                    }
                    this.gridBuilder.SetPoints(list, true);
                    this.RaiseTextChanged(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434326)));
                    return;
                // Any other mode, including Select, Text, Edit and Idle, does nothing here.
                default:
                    return;
            }
        }

        private void OnIdle(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passes the event args unchanged to OnStateChanged.
        /// </summary>
        private void OnStatusChanged(object sender, ColorChangedArgs e)
        {
            this.OnStateChanged(e);
        }

        /// <summary>
        /// Clearing the selection before switching modes means no shape stays selected under the
        /// new tool. Tool modes pass true for the last two RaiseDetailed flags.
        /// </summary>
        public void ActivateMoveTool()
        {
            this.canvasModel.ClearSelection();
            this.currentMode = EditMode.Move;
            this.RaiseDetailed(StringDecoder.ResolveString(1296867143), false, false, true, true);
        }

        /// <summary>
        /// Select passes false for all four RaiseDetailed flags, as Text does below.
        /// </summary>
        public void ActivateSelectTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Select;
            RaiseDetailed(StringDecoder.DecodeString(1266591578), false, false, false, false);
        }

        /// <summary>
        /// After the layout has been loaded the view goes back to selecting, as SceneViewport's
        /// call of this name does.
        /// </summary>
        public void EnterSelectMode()
        {
            // Delegates unchanged, so selection clearing and the raised notification match
            // ActivateSelectTool exactly.
            this.ActivateSelectTool();
        }

        public void ActivateLineTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Line;
            RaiseDetailed(StringDecoder.DecodeString4(877434325), false, false, true, true);
        }

        public void ActivateRectangleTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Rectangle;
            RaiseDetailed(StringDecoder.Decode(1825513978), false, false, true, true);
        }

        public void ActivateEllipseTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Ellipse;
            RaiseDetailed(StringDecoder.DecodeString3(1419167707), false, false, true, true);
        }

        public void ActivatePolygonTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Polygon;
            RaiseDetailed(StringDecoder.DecryptString(65597063), false, false, true, true);
        }

        public void ActivateTextTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Text;
            RaiseDetailed(StringDecoder.DecryptString(65597061), false, false, false, false);
        }

        public void ActivateArrowTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Arrow;
            RaiseDetailed(StringDecoder.ResolveString2(2082974104), false, false, true, true);
        }

        public void ActivatePanTool()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Pan;
            RaiseDetailed(StringDecoder.DecodeString5(1122166472), false, false, true, true);
        }

        /// <summary>
        /// Unlike the Activate methods, this keeps the selection and raises no notification; it
        /// only sets the mode to Idle.
        /// </summary>
        public void ResetTool()
        {
            currentMode = EditMode.Idle;
        }

        public void RefreshSelectionState()
        {
            // Acts only when exactly one item is selected and its layout kind is Drill; that
            // item's Parent is set to null and ClearState runs.
            if (canvasModel.GetSelection().Count != 1 || canvasModel.GetSelection()[0].Layout() != ShapeKind.Drill)
            {
                return;
            }
            (canvasModel.GetSelection()[0] as Drill2).Parent = null;
            this.ClearState();
        }

        public void CommitEdits()
        {
            canvasModel.GetRootElement();
        }

        public void FlushEdits()
        {
            canvasModel.GetElements();
        }

        public void DisableHistory()
        {
            // After this call isSuspended is false, and after EnableHistory it is true; what each
            // state means is decided by the code that reads the flag.
            this.isSuspended = false;
        }

        public void EnableHistory()
        {
            this.isSuspended = true;
        }

        /// <summary>
        /// The Geometry menu's pair (the other version's EnableTools/DisableTools at the same
        /// place): Undo lets every handle take the pointer moves, Redo only path outlines.
        /// </summary>
        public void Undo()
        {
            // Undo sets isSuspended to true through EnableHistory, and Redo sets it to false
            // through DisableHistory.
            this.EnableHistory();
        }

        public void Redo()
        {
            this.DisableHistory();
        }

        /// <summary>
        /// Every call replaces cameraController with a new Document3 built on canvasModel, and this
        /// is the only Activate-style method that passes true as the first RaiseDetailed flag.
        /// </summary>
        public void BeginEdit()
        {
            canvasModel.ClearSelection();
            currentMode = EditMode.Edit;
            cameraController = new Document3(canvasModel);
            RaiseDetailed(StringDecoder.DecodeString4(877434324), true, false, false, true);
        }
    }
}
