using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class CanvasController : ColorPickerBase, IViewportHost
	{
		/// <summary>
		/// Handles a left-button press on the canvas: advances or completes the active drawing tool, picks
		/// a clicked group or shape, applies Ctrl/Shift selection, or starts a rubber-band outline.
		/// Returns at once unless the controller is ready.
		/// </summary>
		public void OnCanvasLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if(this.isReady == false) return;
			bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control, isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
			this.isDirty2 = true;
			Model.IsDragging = (isDirtyY = true);
			commander.DeselectAllElements();
			Point position = e.GetPosition(sender as Control);
			Model.ToScreen(position.X, position.Y);
			StartPoint = anchorPoint;
			if(this.isDirty3 != false && this.hasErrors != false)
			{
				marquee.BuildOutline(new Rect(StartPoint, anchorPoint));
				this.isDirty3 = false;
			}
			// Model updates are batched from here. The completion path calls EndUpdate early so
			// the new shapes are built outside the batch and then opens it again, so the final
			// EndUpdate closes one batch on every path.
			canvasModel.BeginUpdate();
			if(currentMode == EditMode.Select
				|| currentMode == EditMode.Line
				|| currentMode == EditMode.Polyline
				|| currentMode == EditMode.Circle
				|| currentMode == EditMode.Rectangle
				|| currentMode == EditMode.Drill
				|| currentMode == EditMode.Pocket
				|| currentMode == EditMode.Move
				|| currentMode == EditMode.Measure
				|| currentMode == EditMode.Rotate
				|| currentMode == EditMode.Scale
				|| currentMode == EditMode.Text
				|| currentMode == EditMode.Point
				|| currentMode == EditMode.Arc
				|| currentMode == EditMode.Bezier
				|| currentMode == EditMode.Ellipse
				|| currentMode == EditMode.Dimension
				|| currentMode == EditMode.Polygon
				|| currentMode == EditMode.Spline
				|| currentMode == EditMode.Slot)
			{
				if(activeTool != null)
				{
					// The release point becomes the tool's next vertex.
					activeTool.AddPoint(cursorPosition3D, dragNode);
					ColorChangedArgs status = activeTool.TakeStatus();
					if(status != null)
					{
						this.OnStateChanged(status);
					}
					if(activeTool.IsComplete())
					{
						this.RaiseQuietly();
						canvasModel.EndUpdate();
						List<Shape2> created = activeTool.CreateShapes(canvasModel.GetActiveLayer());
						// Last() throws if CreateShapes returns an empty list.
						focusNode = created.Last();
						canvasModel.BeginUpdate();
						// A continuing tool with more than one point restarts from the last point,
						// so consecutive segments share a vertex; with exactly one point it just
						// resets.
						if(activeTool != null && activeTool.CanContinue() && activeTool.GetPlacedPoints().Count != 1)
						{
							Point3D last = activeTool.GetPlacedPoints().LastPoint();
							activeTool.Reset();
							StartPoint = new Point(last.X, last.Y);
							activeTool.AddPoint(new Point3D(last.X, last.Y, last.Z), dragNode);
						}
						else if(activeTool != null)
						{
							activeTool.Reset();
						}
					}
				}
				else
				{
					if(activeGroup != null)
					{
						activeGroup.SetIsHighlighted(true);
						activeHandle = activeGroup;
						canvasModel.ClearSelection();
						foreach(DrillOperationList layer in layers)
						{
							if(layer.Segments().Contains(activeGroup))
							{
								commander.SetSelectedPage(layer);
								commander.SetSelectedElement((SketchElement)activeGroup.GetTag());
								break;
							}
						}
					}
					// A single selected shape with a vertex near the cursor gives that vertex for
					// editing instead of changing the shape selection.
					if(canvasModel.GetHits().Count == 1 && canvasModel.GetHits()[0].FindNearestIndex(cursorPosition3D) > -1)
					{
						Shape2 hit = canvasModel.GetHits()[0];
						selectedIndex = hit.FindNearestIndex(cursorPosition3D);
						hoverNode = hit;
						focusNode = null;
					}
					else if(activeGroup == null)
					{
						if(dragNode != null)
						{
							// Ctrl adds the dragged shape and Shift removes it. Neither clears the
							// rest of the selection.
							if(isControl == true)
							{
								if(!dragNode.IsVisible())
								{
									canvasModel.Select(dragNode);
								}
							}
							else if(isShift == true)
							{
								if(dragNode.IsVisible())
								{
									canvasModel.Deselect(dragNode);
								}
							}
							else
							{
								focusNode = null;
								// Clicking the only selected shape keeps the current selection;
								// any other click replaces it.
								if(!(canvasModel.GetHits().Count == 1 && canvasModel.GetHits()[0] == dragNode))
								{
									canvasModel.ClearSelection();
								}
								if(dragNode != null && !dragNode.IsVisible())
								{
									canvasModel.Select(dragNode);
									selectedIndex = dragNode.FindNearestIndex(cursorPosition3D);
									hoverNode = dragNode;
								}
							}
						}
						else if(isControl == true || isShift == true)
						{
							this.isBusy2 = true;
							this.isDirty3 = false;
							marquee.BuildOutline(new Rect(StartPoint, anchorPoint));
						}
						else if(canvasModel.GetHits().Count != 1)
						{
							canvasModel.ClearSelection();
							this.isBusy2 = true;
							this.isDirty3 = false;
							marquee.BuildOutline(new Rect(StartPoint, anchorPoint));
						}
						else
						{
							Shape2 shape = canvasModel.GetHits()[0];
							int index = shape.FindNearestIndex(cursorPosition3D);
							if(index != -1)
							{
								hoverNode = shape;
								selectedIndex = index;
								focusNode = null;
							}
							else
							{
								// A click on empty space clears the selection before the band
								// starts; a click on the shape body keeps it.
								if(shape.HitTest(cursorPosition3D) == false)
								{
									canvasModel.ClearSelection();
								}
								this.isBusy2 = true;
								this.isDirty3 = false;
								marquee.BuildOutline(new Rect(StartPoint, anchorPoint));
							}
						}
					}
				}
			}
			else if(dragNode != null)
			{
				canvasModel.Select(dragNode);
			}
			canvasModel.EndUpdate();
			Display.Redraw();
			this.isDirty2 = false;
		}
	}
}
