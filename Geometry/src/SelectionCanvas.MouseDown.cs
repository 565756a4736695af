/*
 * Handles a mouse press on the canvas. It reads the Control and Shift modifiers, marks the canvas
 * as refreshing and dragging, opens an edit on the data source, and converts the press position to
 * world coordinates. In the listed drawing and editing view modes, an existing ArmTrigger takes
 * the point first, reports any request it produces, and is reset once done. Without a trigger, the
 * press either picks the hovered tracker, picks a vertex of the single selected item, selects
 * RootNode, or starts a rubber-band rectangle through ActiveOverlay. Other modes only add RootNode
 * to the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class SelectionCanvas : StyledTextControl, IEditable
	{
		public void OnCanvasMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (!this.isBusy)
			{
				return;
			}
			if (this.ActiveTool.IsFrozen())
			{
				return;
			}
			// Modifier state is read once here, so every branch below sees the same Control/Shift
			// combination.
			bool controlDown = (ZigzagPattern.ReadModifierKeys(974, 972) & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
			bool shiftDown = (ZigzagPattern.ReadModifierKeys(273, 275) & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;
			// isRefreshing stays true until the last line; the early returns above happen before
			// it is set.
			this.isRefreshing = true;
			this.BackgroundBrush.IsCapturing = this.IsDragging = true;
			this.DataSource.BeginEdit();
			System.Windows.Point position = MousePositionHelper.GetPosition(e, sender as System.Windows.Controls.Control, 214, 169);
			this.BackgroundBrush.ConvertToWorld(MotionDevice.GetX(ref position, 66, 38), Utilities.GetY(ref position, 55, 119));
			// Both corners start at the same point, giving a zero-size rectangle that later mouse
			// moves can grow.
			this.SelectionCorner = this.box;
			this.ViewportOrigin = this.SelectionCorner;
			// A pending animated overlay is rebuilt from the coincident corners before its flag is
			// cleared.
			if (this.IsAnimating && this.IsEnabledState)
			{
				this.ActiveOverlay.BuildPoints(new System.Windows.Rect(this.ViewportOrigin, this.SelectionCorner));
				this.IsAnimating = false;
			}
			this.ActiveTool.UpdateHover();
			switch (this.CurrentViewMode)
			{
				case SelectionCanvas.ViewState.Select:
				case SelectionCanvas.ViewState.Line:
				case SelectionCanvas.ViewState.Polyline:
				case SelectionCanvas.ViewState.Rectangle:
				case SelectionCanvas.ViewState.Circle:
				case SelectionCanvas.ViewState.Arc:
				case SelectionCanvas.ViewState.Ellipse:
				case SelectionCanvas.ViewState.Spline:
				case SelectionCanvas.ViewState.Text:
				case SelectionCanvas.ViewState.Polygon:
				case SelectionCanvas.ViewState.Point:
				case SelectionCanvas.ViewState.Dimension:
				case SelectionCanvas.ViewState.Move:
				case SelectionCanvas.ViewState.Rotate:
				case SelectionCanvas.ViewState.Scale:
				case SelectionCanvas.ViewState.Mirror:
				case SelectionCanvas.ViewState.Offset:
				case SelectionCanvas.ViewState.Trim:
				case SelectionCanvas.ViewState.Extend:
				case SelectionCanvas.ViewState.Fillet:
					// While ArmTrigger exists, the press only feeds it a point, and the break
					// skips all selection handling below.
					if (this.ArmTrigger != null)
					{
						this.ArmTrigger.AddPoint(this.CameraTarget, this.RootNode);
						EditRequestArgs request = this.ArmTrigger.GetResult();
						if (request != null)
						{
							this.OnActionRequested(request);
						}
						// When the trigger completes, the last queried segment becomes
						// SecondaryNode; Last() throws if the query returns an empty list.
						if (this.ArmTrigger.IsDone)
						{
							this.RequestClear();
							this.ActiveTool.EndUpdate();
							List<DrawingItem> segments = this.ArmTrigger.QuerySegments(this.ActiveTool.GetSegmentQuery());
							this.SecondaryNode = segments.Last();
							if (this.ArmTrigger != null)
							{
								// An aborted trigger that does not hold exactly one point restarts
								// from its first point. That point becomes ViewportOrigin and is
								// added again, so the next press continues from it.
								if (this.ArmTrigger.IsAborted && this.ArmTrigger.Points.Count != 1)
								{
									Point3D firstPoint = this.ArmTrigger.Points.GetFirst();
									this.ArmTrigger.Reset();
									this.ViewportOrigin = new System.Windows.Point(CurvePath.ExtractX(ref firstPoint, 439, 466), ImageLibrary.GetY(ref firstPoint, 765, 682));
									this.ArmTrigger.AddPoint(new Point3D(CurvePath.ExtractX(ref firstPoint, 696, 733), firstPoint.Y, firstPoint.Z), this.RootNode);
								}
								else
								{
									this.ArmTrigger.Reset();
								}
							}
						}
						break;
					}
					if (this.HoverTracker != null)
					{
						this.HoverTracker.Highlighted(true);
						this.DragTracker = this.HoverTracker;
						this.ActiveTool.ClearSelection();
						// Only the first toolpath that contains the hovered tracker becomes the
						// active page, and the tracker's tag is selected as a Shape3D.
						foreach (Toolpath toolpath in this.ActiveAnimator)
						{
							if (toolpath.Points.Contains(this.HoverTracker))
							{
								this.DataSource.SetActivePage(toolpath);
								this.DataSource.SetSelectedItem((Shape3D)this.HoverTracker.Tag());
								break;
							}
						}
					}
					// FindNearestIndex returns -1 when no vertex is near CameraTarget. A hit at
					// index 2, for example, sets ItemCount to 2 and PrimaryNode to that item,
					// which keeps it ready for vertex dragging.
					if (this.ActiveTool.GetSelectedDrawingItems().Count == 1 && this.ActiveTool.GetSelectedDrawingItems()[0].FindNearestIndex(this.CameraTarget) > -1)
					{
						DrawingItem item = this.ActiveTool.GetSelectedDrawingItems()[0];
						this.ItemCount = item.FindNearestIndex(this.CameraTarget);
						this.PrimaryNode = item;
						this.SecondaryNode = null;
					}
					else if (this.HoverTracker == null)
					{
						if (this.RootNode == null)
						{
							// With nothing under the cursor, a press with a modifier starts a
							// locked rectangle without clearing the current selection.
							if (controlDown || shiftDown)
							{
								this.IsLocked = true;
								this.IsAnimating = false;
								this.ActiveOverlay.BuildPoints(new System.Windows.Rect(this.ViewportOrigin, this.SelectionCorner));
							}
							else if (this.ActiveTool.GetSelectedDrawingItems().Count != 1)
							{
								this.ActiveTool.ClearSelection();
								this.IsLocked = true;
								this.IsAnimating = false;
								this.ActiveOverlay.BuildPoints(new System.Windows.Rect(this.ViewportOrigin, this.SelectionCorner));
							}
							else
							{
								DrawingItem item = this.ActiveTool.GetSelectedDrawingItems()[0];
								int index = item.FindNearestIndex(this.CameraTarget);
								if (index != -1)
								{
									this.PrimaryNode = item;
									this.ItemCount = index;
									this.SecondaryNode = null;
								}
								else
								{
									// A press inside the single selected item but away from its
									// vertices keeps the item selected while a rectangle starts.
									if (!item.HitTest(this.CameraTarget))
									{
										this.ActiveTool.ClearSelection();
									}
									this.IsLocked = true;
									this.IsAnimating = false;
									this.ActiveOverlay.BuildPoints(new System.Windows.Rect(this.ViewportOrigin, this.SelectionCorner));
								}
							}
						}
						else if (controlDown)
						{
							// Control adds RootNode only when it is visible, while Shift below
							// removes it only when it is hidden.
							if (!this.RootNode.IsHidden)
							{
								this.ActiveTool.AddToSelection(this.RootNode);
							}
						}
						else if (shiftDown)
						{
							if (this.RootNode.IsHidden)
							{
								this.ActiveTool.RemoveFromSelection(this.RootNode);
							}
						}
						else
						{
							this.SecondaryNode = null;
							// A plain press replaces the selection unless RootNode is already the
							// only selected item. In that case it stays selected and its nearest
							// vertex index is recorded.
							if (this.ActiveTool.GetSelectedDrawingItems().Count != 1 || !object.ReferenceEquals(this.ActiveTool.GetSelectedDrawingItems()[0], this.RootNode))
							{
								this.ActiveTool.ClearSelection();
							}
							if (!this.RootNode.IsHidden)
							{
								this.ActiveTool.AddToSelection(this.RootNode);
								this.ItemCount = this.RootNode.FindNearestIndex(this.CameraTarget);
								this.PrimaryNode = this.RootNode;
							}
						}
					}
					break;
				default:
					// Other view modes skip hover and vertex handling and only extend the
					// selection.
					if (this.RootNode != null)
					{
						this.ActiveTool.AddToSelection(this.RootNode);
					}
					break;
			}
			// EndUpdate and Redraw run after every branch, including the ArmTrigger break.
			this.ActiveTool.EndUpdate();
			this.Surface.Redraw();
			this.isRefreshing = false;
		}
	}
}
