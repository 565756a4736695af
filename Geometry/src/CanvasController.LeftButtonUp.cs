/*
 * Finishes a left-button press on the canvas by committing whatever the current edit mode gathered
 * during the press, then resetting the per-press state; mouse moves go to drag selection. A
 * release builds a rectangle from the press points, drops the highlighted handle, and recalculates
 * changed shapes. It then either applies that rectangle as the view or ends the interaction and
 * dispatches on currentMode. Multi-step edits sit inside BeginUndoGroup/EndUndoGroup so one undo
 * reverts them. Cleanup then collapses both camera segments, resets flags and redraws.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class CanvasController : ColorPickerBase, IViewportHost
	{
		public void OnMouseButtonReleased(object sender, MouseButtonEventArgs e)
		{
			// A release while the controller is not ready does nothing, so none of the cleanup at the end
			// runs either.
			if (!this.isReady)
			{
				return;
			}
			this.Model.IsDragging = this.isDirtyY = false;
			Point point = e.GetPosition(sender as Control);
			this.Model.ToScreen(point.X, point.Y);
			this.EndPoint = this.anchorPoint;
			// Rect normalizes its corners, so any drag direction gives a non-negative size: a
			// start of (10,10) and an end of (4,6) give X=4, Y=6, Width=6, Height=4.
			Rect rect = new Rect(this.StartPoint, this.EndPoint);
			// Only PathOutline or ArcPattern handles trigger commander.GetCatalog, and only when a
			// commander exists.
			if (this.activeHandle != null)
			{
				this.activeHandle.SetIsHighlighted(false);
				if (this.commander != null && (this.activeHandle is PathOutline || this.activeHandle is ArcPattern))
				{
					this.commander.GetCatalog();
				}
			}
			this.activeHandle = null;
			// Each selected shape is deactivated and then recalculated inside one
			// BeginUpdate/EndUpdate bracket. focusNode copies hoverNode here because hoverNode is
			// set to null during cleanup.
			if (this.isDirty)
			{
				this.isDirty = false;
				this.Target.BeginUpdate();
				foreach (Shape2 shape in this.canvasModel.GetSelectedShapes())
				{
					shape.OnDeactivated();
					shape.Recalculate();
				}
				this.Target.EndUpdate();
				this.focusNode = this.hoverNode;
			}
			// The rectangle becomes the view only when both sides exceed 1E-05, so a click without
			// a drag applies nothing. EndInteraction and the mode switch are skipped on this
			// branch.
			if (this.hasErrors)
			{
				if (rect.Width > 1E-05 && rect.Height > 1E-05)
				{
					this.Model.ApplyViewRect(rect);
				}
				this.isDirty3 = true;
			}
			else
			{
				this.canvasModel.EndInteraction();
				// Modes not listed here do nothing on release.
				switch (this.currentMode)
				{
					case EditMode.Select:
						if (this.isBusy2)
						{
							this.SelectPointsInRect(rect);
						}
						break;
					case EditMode.EditPoint:
						this.canvasModel.EditExistingPoint(this.cursorPosition3D);
						break;
					case EditMode.AddPoint:
						this.canvasModel.EditNewPoint(this.cursorPosition3D);
						break;
					case EditMode.Join:
						// Join, Route, BendIn and BendOut need exactly two selected shapes. BendIn
						// and BendOut differ only in the flag passed to AdjustBends.
						if (this.canvasModel.GetSelectedShapes().Count == 2)
						{
							this.Target.BeginUndoGroup();
							this.canvasModel.JoinSelected(this.deltaX);
							this.Target.EndUndoGroup();
						}
						break;
					case EditMode.Route:
						if (this.canvasModel.GetSelectedShapes().Count == 2)
						{
							this.Target.BeginUndoGroup();
							this.canvasModel.BuildRoute(this.deltaY);
							this.Target.EndUndoGroup();
						}
						break;
					case EditMode.BendIn:
						if (this.canvasModel.GetSelectedShapes().Count == 2)
						{
							this.Target.BeginUndoGroup();
							this.canvasModel.AdjustBends(this.deltaZ, true);
							this.Target.EndUndoGroup();
						}
						break;
					case EditMode.BendOut:
						if (this.canvasModel.GetSelectedShapes().Count == 2)
						{
							this.Target.BeginUndoGroup();
							this.canvasModel.AdjustBends(this.deltaZ, false);
							this.Target.EndUndoGroup();
						}
						break;
					case EditMode.InsertPoint:
						// InsertPoint and Slice need exactly one selected shape; the point that
						// InsertPoint returns becomes the preview node.
						if (this.canvasModel.GetSelectedShapes().Count == 1)
						{
							this.Target.BeginUndoGroup();
							this.SetPreviewNode(this.canvasModel.InsertPoint(this.dragNode, this.cursorPosition3D, true));
							this.Target.EndUndoGroup();
						}
						break;
					case EditMode.Slice:
						if (this.canvasModel.GetSelectedShapes().Count == 1)
						{
							this.Target.BeginUndoGroup();
							this.canvasModel.SliceAt(this.cursorPosition3D);
							this.Target.EndUndoGroup();
						}
						break;
					case EditMode.Connect:
					case EditMode.ConnectAlternate:
						// Non-null marker args from the hit test are raised through
						// OnStateChanged. When the target is ready, each child is rendered with
						// its own ElementGroup tag if it has one, otherwise with the active group.
						// The target is then emptied with Populate(null).
						this.connectorTarget.HitTest(this.cursorPosition3D);
						ColorChangedArgs args = this.connectorTarget.CreateMarker();
						if (args != null)
						{
							this.OnStateChanged(args);
						}
						if (this.connectorTarget.IsReady())
						{
							this.Target.BeginUndoGroup();
							this.Target.BeginUpdate();
							List<Shape2> children = this.connectorTarget.GetChildren();
							foreach (Shape2 child in children)
							{
								if (child.Tag() is ElementGroup)
								{
									child.Renderer((ElementGroup)child.Tag());
								}
								else
								{
									child.Renderer(this.canvasModel.GetActiveGroup());
								}
							}
							this.connectorTarget.Populate(null);
							this.canvasModel.UpdateSelection();
							this.Target.EndUpdate();
							this.Target.EndUndoGroup();
							// Connect always starts the main task. ConnectAlternate clears state
							// while animating and otherwise starts the secondary task. Both flags
							// reset afterwards.
							if (this.currentMode == EditMode.Connect)
							{
								this.StartMainTask();
							}
							else if (this.isAnimating)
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
						else
						{
							this.SelectPointsInRect(rect);
						}
						break;
					case EditMode.Mirror:
					case EditMode.Rotate:
					case EditMode.Array:
					case EditMode.Scale:
					case EditMode.Profile:
					case EditMode.Engrave:
					case EditMode.Face:
					case EditMode.Pocket:
					case EditMode.Offset:
					case EditMode.Trim:
					case EditMode.Group:
					case EditMode.Chamfer:
					case EditMode.Fillet:
						// These modes only gather points by rectangle on release.
						this.SelectPointsInRect(rect);
						break;
					case EditMode.Contour:
						// The first extraction (true) is applied if it is non-empty. A second
						// extraction (false) then replaces pendingNodes.
						if (this.canvasModel.GetSelectedShapes().Count > 0 && this.pendingNodes.Count > 0)
						{
							this.pendingNodes = this.canvasModel.ExtractContours(this.depthOffset, this.cursorPosition3D, true);
							if (this.pendingNodes.Count > 0)
							{
								this.canvasModel.ApplyContours(this.pendingNodes);
								this.pendingNodes = this.canvasModel.ExtractContours(this.depthOffset, this.cursorPosition3D, false);
							}
							else
							{
								this.pendingNodes.Clear();
							}
						}
						break;
					case EditMode.SetOrigin:
						// The cursor becomes the new zero while Origin keeps the total shift. For
						// a cursor at (5,3), the offset is (-5,-3,0), every shape moves by it, and
						// an origin of (0,0,0) becomes (5,3,0).
						Point3D offset = new Point3D(-this.cursorPosition3D.X, -this.cursorPosition3D.Y, 0.0);
						this.canvasModel.ArrangeAll(offset, false);
						Point3D newOrigin = (Point3D)(this.Model.Origin - offset);
						this.Model.Origin = newOrigin;
						this.commander.UpdatePaths();
						break;
					case EditMode.Pattern:
						// lastGridStep carries gridState's frozen state over to the next release
						// in this mode.
						if (this.connectorTarget.IsFrozen())
						{
							this.gridState.SetInputValue(this.lastGridStep);
							this.connectorTarget.HitTest(this.cursorPosition3D);
							if (this.connectorTarget.IsReady())
							{
								this.canvasModel.ArrangeRadially(this.connectorTarget.GetChildren(), this.gridState.IsReady(), this.gridState.IsFrozen());
							}
							this.lastGridStep = this.gridState.IsFrozen();
							this.isBusy2 = false;
						}
						else
						{
							this.SelectPointsInRect(rect);
						}
						break;
					case EditMode.Drill:
					case EditMode.DrillAll:
						// Without a selection, the rectangle is tried first, and drill operations
						// are added only if it selected something; DrillAll passes true.
						if (this.canvasModel.GetSelectedShapes().Count > 0)
						{
							this.commander.AddDrillOperations(this.canvasModel, this.currentMode == EditMode.DrillAll);
						}
						else
						{
							this.SelectPointsInRect(rect);
							if (this.canvasModel.GetSelectedShapes().Count > 0)
							{
								this.commander.AddDrillOperations(this.canvasModel, this.currentMode == EditMode.DrillAll);
							}
						}
						break;
					case EditMode.Replace:
						// After the removal, the entry at index 1 is kept, state is cleared and
						// that shape is selected again.
						if (this.canvasModel.GetSelectedShapes().Count == 2)
						{
							this.canvasModel.RemoveSelectedElement();
							Shape2 remaining = this.canvasModel.GetSelectedShapes()[1];
							this.ClearState();
							this.canvasModel.Select(remaining);
						}
						break;
					case EditMode.PlaceEntries:
						// A cancelled dialog leaves the mode unchanged. Acceptance prepares the
						// model, returns to Select and flushes the file tree.
						if (this.cameraController.Items.Count > 0)
						{
							this.cameraController.Origin = this.cursorPosition3D;
							this.cameraController.ApplyOriginToItems();
							EntryEditorWindow dialog = new EntryEditorWindow(this.cameraController);
							if (dialog.ShowDialog() == true)
							{
								this.canvasModel.Prepare(this.cameraController);
								this.isBusy2 = false;
								this.currentMode = EditMode.Select;
								this.RaiseQuietly();
								FileTree.Instance.FlushAll();
							}
						}
						else
						{
							this.SelectPointsInRect(rect);
						}
						break;
				}
			}
			// Both camera segments are collapsed to zero length at the origin. Each mesh then
			// copies its camera's closed state and visibility.
			this.cameraLeft.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
			this.cameraRight.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
			this.leftMesh.SetOrigin(this.cameraLeft.GetIsClosed());
			this.leftMesh.SetIsVisible(((ViewBase2)this.cameraLeft).GetIsVisible());
			this.rightMesh.SetOrigin(this.cameraRight.GetIsClosed());
			this.rightMesh.SetIsVisible(((ViewBase2)this.cameraRight).GetIsVisible());
			// collectedItems survives the release only while a tool is active.
			if (this.activeTool == null)
			{
				this.collectedItems.Clear();
			}
			// These resets run in every mode, including the view-rectangle branch.
			this.hoverNode = null;
			this.isCanvasFocused = false;
			this.isChanged = false;
			this.isBusy = false;
			this.selectedIndex = -1;
			this.canvasModel.ClearHover();
			this.Display.Redraw();
		}

		public void OnMouseMoved(object sender, MouseEventArgs e)
		{
			if (!this.isReady)
			{
				return;
			}
			// The position is taken relative to the sender and passed with false.
			this.DragSelection(e.GetPosition(sender as Control), false);
		}
	}
}
