/*
 * Handles a mouse press on the editing view. After two early exits it records the press point,
 * then either feeds that point to an active drawing tool, grabs a handle or edge, starts a box
 * selection, or changes the selection according to the modifier keys. The fields isLocked and
 * hasPendingChange, the kn.ToScreen call and the ku anchor are all set before the phase switch.
 * The selection.ႳႰ and Clock2.ႳႭႣ calls run on every path that passes the early exits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class CameraController : BaseTool, CipherBase
	{
		public void HandleMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Both early returns leave isLocked, hasPendingChange and the selection untouched.
			if (!this.Notify)
			{
				return;
			}
			if (this.selection.Ⴜ())
			{
				return;
			}
			// Modifier state is read once at the start. Control wins over Shift in the node
			// branches below because isControlDown is tested first.
			bool isControlDown = (PointCloudReader.ResolveModifiers(653, 756) & ModifierKeys.Control) == ModifierKeys.Control;
			bool isShiftDown = (PointCloudReader.ResolveModifiers(509, 388) & ModifierKeys.Shift) == ModifierKeys.Shift;
			// isLocked stays true for the whole handler and is cleared only after the final
			// selection and Clock2 calls.
			this.isLocked = true;
			this.hasPendingChange = true;
			this.kn.set_Running(true);
			this.binder.ႨႰ();
			// The position is taken relative to sender as a Control, and its X and Y are passed to
			// kn.ToScreen.
			Point p = ExportOptions.GetMousePosition(e, sender as Control, 748, 718);
			this.kn.ToScreen(PairedItemCollection.GetX(ref p, 667, 708), MarkerComparer.GetCoordinate(ref p, 338, 370));
			// ku anchors the rectangles built below. Because ku was just copied from
			// lastMousePosition, Rect(ku, lastMousePosition) starts with zero width and height at
			// that point.
			this.ku = this.lastMousePosition;
			if (this.hasTarget && this.isSnapping)
			{
				this.cornerGizmo.BuildPoints(new Rect(this.ku, this.lastMousePosition));
				this.hasTarget = false;
			}
			this.selection.ႳႨ();
			switch (this.state)
			{
				// Every listed phase shares this branch. Any other phase only passes activeNode,
				// when it is not null, to selection.ႷႷ.
				case CameraController.DragPhase.father:
				case CameraController.DragPhase.child:
				case CameraController.DragPhase.wall:
				case CameraController.DragPhase.line:
				case CameraController.DragPhase.pad:
				case CameraController.DragPhase.box:
				case CameraController.DragPhase.circle:
				case CameraController.DragPhase.text:
				case CameraController.DragPhase.hole:
				case CameraController.DragPhase.note:
				case CameraController.DragPhase.label:
				case CameraController.DragPhase.arc:
				case CameraController.DragPhase.slot:
				case CameraController.DragPhase.polygon:
				case CameraController.DragPhase.spline:
				case CameraController.DragPhase.ellipse:
				case CameraController.DragPhase.image:
				case CameraController.DragPhase.pocket:
				case CameraController.DragPhase.point:
				case CameraController.DragPhase.dimension:
					// With a tool active, the press adds a stroke point at cameraPosition, and the
					// break at the end skips all handle and selection logic.
					if (this.activeTool2 != null)
					{
						this.activeTool2.AddPoint(this.cameraPosition, this.activeNode);
						Hit hit = this.activeTool2.FinishSegment();
						if (hit != null)
						{
							this.ႤႼ(hit);
						}
						if (this.activeTool2.IsFinished())
						{
							this.ႤႣ();
							this.selection.ႳႰ();
							// Last needs SplitStroke to return at least one node; on an empty list
							// Linq throws InvalidOperationException.
							List<PathNode> source = this.activeTool2.SplitStroke(this.selection.ႤႣ());
							this.activeItem2 = source.Last<PathNode>();
							// For a sealed tool whose point count is not one, start is read before
							// Reset and then fed back in: ku takes its X and Y, and AddPoint gets
							// its X with the unchanged Y and Z, so the tool does not restart
							// empty.
							if (this.activeTool2 != null && this.activeTool2.IsSealed() && this.activeTool2.GetPoints().Count != 1)
							{
								Point3D start = this.activeTool2.GetPoints().Ⴓ();
								this.activeTool2.Reset();
								this.ku = new Point(ScriptPanel2.ReadPointX(ref start, 705, 740), PropertyEditorWindow.ReadPointY(ref start, 246, 198));
								this.activeTool2.AddPoint(new Point3D(ScriptPanel2.ReadPointX(ref start, 739, 710), start.Y, start.Z), this.activeNode);
							}
							else if (this.activeTool2 != null)
							{
								this.activeTool2.Reset();
							}
						}
						break;
					}
					if (this.activeHandle != null)
					{
						this.activeHandle.SetEnabled(true);
						this.activeTool = this.activeHandle;
						this.selection.ႷႳ();
						// Only the first group whose Segments contain the handle is passed to the
						// binder. The cast throws InvalidCastException unless the tag is a
						// ShapeElement.
						foreach (OperationList operations in this.groupNodes)
						{
							if (operations.Segments().Contains(this.activeHandle))
							{
								this.binder.ႷႥ(operations);
								this.binder.ႷႷ((ShapeElement)this.activeHandle.GetTag());
								break;
							}
						}
					}
					// This check runs even after a handle is grabbed. A single selected node with
					// an edge index above -1 switches to edge dragging, stores the node in
					// activeItem and clears activeItem2.
					if (this.selection.ႤႷ().Count == 1 && this.selection.ႤႷ()[0].FindNearestEdge(this.cameraPosition) > -1)
					{
						PathNode node = this.selection.ႤႷ()[0];
						this.activeIndex2 = node.FindNearestEdge(this.cameraPosition);
						this.activeItem = node;
						this.activeItem2 = null;
					}
					else if (this.activeHandle == null)
					{
						if (this.activeNode == null)
						{
							// With no node under the cursor, Ctrl or Shift starts a box selection
							// without calling selection.ႷႳ.
							if (isControlDown || isShiftDown)
							{
								this.isBoxSelecting = true;
								this.hasTarget = false;
								this.cornerGizmo.BuildPoints(new Rect(this.ku, this.lastMousePosition));
							}
							else if (this.selection.ႤႷ().Count == 1)
							{
								PathNode single = this.selection.ႤႷ()[0];
								int index = single.FindNearestEdge(this.cameraPosition);
								if (index != -1)
								{
									this.activeItem = single;
									this.activeIndex2 = index;
									this.activeItem2 = null;
								}
								else
								{
									// ႷႳ is skipped when the press lies inside the single node, so
									// the box selection starts with that node still in place.
									if (!single.ContainsPoint(this.cameraPosition))
									{
										this.selection.ႷႳ();
									}
									this.isBoxSelecting = true;
									this.hasTarget = false;
									this.cornerGizmo.BuildPoints(new Rect(this.ku, this.lastMousePosition));
								}
							}
							else
							{
								this.selection.ႷႳ();
								this.isBoxSelecting = true;
								this.hasTarget = false;
								this.cornerGizmo.BuildPoints(new Rect(this.ku, this.lastMousePosition));
							}
						}
						else if (isControlDown)
						{
							if (!this.activeNode.GetIsVisible())
							{
								this.selection.ႷႷ(this.activeNode);
							}
						}
						else if (isShiftDown)
						{
							if (this.activeNode.GetIsVisible())
							{
								this.selection.ႷႰ(this.activeNode);
							}
						}
						else
						{
							this.activeItem2 = null;
							// ႷႳ is skipped when activeNode is already the only selected node.
							if (this.selection.ႤႷ().Count != 1 || this.selection.ႤႷ()[0] != this.activeNode)
							{
								this.selection.ႷႳ();
							}
							if (!this.activeNode.GetIsVisible())
							{
								this.selection.ႷႷ(this.activeNode);
								// activeIndex2 can be -1 here when no edge is near cameraPosition.
								this.activeIndex2 = this.activeNode.FindNearestEdge(this.cameraPosition);
								this.activeItem = this.activeNode;
							}
						}
					}
					break;
				default:
					if (this.activeNode != null)
					{
						this.selection.ႷႷ(this.activeNode);
					}
					break;
			}
			this.selection.ႳႰ();
			Clock2.ႳႭႣ();
			this.isLocked = false;
		}
	}
}
