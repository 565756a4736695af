/*
 * Takes a typed value and applies it according to the current DragPhase. UpdateCamera and
 * UpdateOverlay first store the converted value in the field for the current phase. If the active
 * tool is one of the known tools, they then pass the value to that tool and split off a finished
 * stroke once the tool reports it is done. ProcessPathChanges runs the operation for the current
 * phase on the selection. If that yields points, they are logged; otherwise a mode is restarted.
 * The StartMode methods clear the selection, set the phase and show a prompt, which sets up the
 * state the other methods switch on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Linq;
using System.Windows;

namespace Geometry
{
	public partial class CameraController : BaseTool, CipherBase
	{
		/// <summary>
		/// Handles one input value and, when apply is true, commits it to the active tool. For yaw,
		/// pitch, spin, roll and phase, only a converted value above zero replaces the stored
		/// angle. A value of 30 sets the angle to 30, while 0 or -5 leaves the previous angle in
		/// place.
		/// </summary>
		public void UpdateCamera(object value, bool apply = false)
		{
			switch (this.state)
			{
			case DragPhase.YawInput:
			{
				double yaw = ValueConverter.ToDouble(value, this.angleYaw);
				if (yaw > 0.0)
				{
					this.angleYaw = yaw;
				}
				break;
			}
			case DragPhase.PitchInput:
			{
				double pitch = ValueConverter.ToDouble(value, this.anglePitch);
				if (pitch > 0.0)
				{
					this.anglePitch = pitch;
				}
				break;
			}
			case DragPhase.RotateInput:
				if (apply)
				{
					// The rotation is stored as 360 minus the converted angle, and the loop below
					// brings it down to 360 or less. For example, a converted -45 gives 405, and
					// one pass of the loop turns that into 45.
					this.angleTrack.SetRotation(360.0 - ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 149, 193));
					while (this.angleTrack.IsActive() > 360.0)
					{
						this.angleTrack.SetRotation(this.angleTrack.IsActive() - 360.0);
					}
					// When the curve is active, each child node is moved onto a host: its own
					// Layer3 tag if it has one, otherwise the selection's active child. Layout and
					// redraw are suspended around the moves and resumed after the curve is
					// detached and the selection cleared.
					if (this.curve.IsActive())
					{
						Utilities.SuspendLayout();
						Utilities.SuspendRedraw();
						foreach (PathNode node in this.curve.GetChildren())
						{
							if (node.GetTag() is Layer3)
							{
								node.ApplyHostCanvas((Layer3)node.GetTag());
							}
							else
							{
								node.ApplyHostCanvas(this.selection.ActiveChild);
							}
						}
						this.curve.Attach(null);
						this.selection.ClearSelection();
						Utilities.ResumeLayout();
						Utilities.ResumeRedraw();
						// Whichever view call runs, both the pending-release and box-select flags
						// end up false.
						if (this.isPendingRelease)
						{
							this.ResetViewState();
						}
						else
						{
							this.ShowSecondaryView();
						}
						this.isPendingRelease = false;
						this.isBoxSelecting = false;
					}
				}
				break;
			case DragPhase.DepthInput:
				// Unlike the angle phases, depth takes any converted value, including zero and
				// negatives.
				this.depthOffset = ValueConverter.ToDouble(value, this.depthOffset);
				break;
			case DragPhase.SpinInput:
			{
				double spin = ValueConverter.ToDouble(value, this.angleSpin);
				if (spin > 0.0)
				{
					this.angleSpin = spin;
				}
				break;
			}
			case DragPhase.RollInput:
			// Both roll phases write the same angleRoll field.
			case DragPhase.RollInputAlt:
			{
				double roll = ValueConverter.ToDouble(value, this.angleRoll);
				if (roll > 0.0)
				{
					this.angleRoll = roll;
				}
				break;
			}
			case DragPhase.PhaseInput:
			{
				double phase = ValueConverter.ToDouble(value, this.anglePhase);
				if (phase > 0.0)
				{
					this.anglePhase = phase;
				}
				break;
			}
			}
			// The remaining steps depend on an active tool; with none, only the phase field above
			// has changed.
			if (this.activeTool2 == null)
			{
				return;
			}
			if (this.activeTool2 == this.previousSegment && apply)
			{
				// Places a point at the converted distance from the tool's first point, along the
				// bearing from that point toward cameraPosition. A first point must already exist.
				double distance = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 955, 1007);
				Point3D target = Point3DExtensions.OffsetByPolar(this.activeTool2.GetPoints()[0], Point3DExtensions.Bearing(this.activeTool2.GetPoints()[0], this.cameraPosition), distance);
				this.activeTool2.AddPoint(target, this.activeNode);
			}
			if (this.activeTool2 == this.curveTool && apply)
			{
				double diameter = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 895, 811);
				// The tool is held in Adjusting while its radius changes to half the converted
				// diameter (10 gives 5). All its points are then cleared and only the start point
				// is re-added, so the tool rebuilds from the start with the new radius. The
				// earlier mode is restored afterwards.
				TrajectoryMode previousMode = this.curveTool.State;
				this.curveTool.State = TrajectoryMode.Adjusting;
				this.curveTool.Radius = diameter / 2.0;
				Point3D start = this.activeTool2.GetPoints()[0];
				this.activeTool2.GetPoints().Clear();
				this.activeTool2.AddPoint(start, this.activeNode);
				this.curveTool.State = previousMode;
			}
			if (this.activeTool2 == this.fillTool && apply)
			{
				double length = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 712, 668);
				// Needs at least two points. The second point is removed and added back after
				// SegmentLength is set, so it is re-placed under the new length.
				EditorMode previousMode = this.fillTool.State;
				this.fillTool.State = EditorMode.Adjusting;
				Point3D second = this.fillTool.GetPoints()[1];
				this.fillTool.SegmentLength = length;
				this.fillTool.GetPoints().RemoveAt(1);
				this.activeTool2.AddPoint(second, this.activeNode);
				this.fillTool.State = previousMode;
			}
			// The label offset is set whether or not apply is true.
			if (this.activeTool2 == this.labelRenderer)
			{
				this.labelRenderer.SetOffsetX(ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 926, 970));
			}
			if (!this.activeTool2.IsFinished())
			{
				return;
			}
			// SplitStroke turns the finished stroke into nodes under the active child, and
			// activeItem2 takes the last one. Last() needs at least one node in the returned list.
			this.selection.SuspendUpdates();
			List<PathNode> nodes = this.activeTool2.SplitStroke(this.selection.ActiveChild);
			this.activeItem2 = nodes.Last();
			// A sealed tool that holds other than exactly one point restarts from its last point,
			// so the next stroke continues where this one ended, and mousePosition is moved to
			// match. Any other tool is simply reset.
			if (this.activeTool2 != null && this.activeTool2.IsSealed() && this.activeTool2.GetPoints().Count != 1)
			{
				Point3D last = this.activeTool2.GetPoints().LastPoint();
				this.activeTool2.Reset();
				mousePosition = new Point(ScriptPanel2.ReadPointX(ref last, 659, 694), PropertyEditorWindow.ReadPointY(ref last, 12, 60));
				this.activeTool2.AddPoint(new Point3D(last.X, last.Y, last.Z), this.activeNode);
			}
			else if (this.activeTool2 != null)
			{
				this.activeTool2.Reset();
			}
			this.Redraw();
		}

		/// <summary>
		/// Second-axis counterpart of UpdateCamera. Depth writes scaleY with no check, while spin
		/// replaces offsetY only with a positive value.
		/// </summary>
		public void UpdateOverlay(object value, bool apply = false)
		{
			switch (this.state)
			{
			case DragPhase.DepthInput:
				this.scaleY = ValueConverter.ToDouble(value, this.scaleY);
				break;
			case DragPhase.SpinInput:
			{
				double offset = ValueConverter.ToDouble(value, this.offsetY);
				if (offset > 0.0)
				{
					this.offsetY = offset;
				}
				break;
			}
			}
			if (this.activeTool2 == null)
			{
				return;
			}
			if (this.activeTool2 == this.labelRenderer)
			{
				// For the label tool, the Y value is the final input: with apply true, it marks
				// the tool finished, so the split below runs in the same call.
				this.labelRenderer.SetOffsetY(ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 1001, 957));
				if (apply)
				{
					this.activeTool2.SetFinished(true);
				}
			}
			if (!this.activeTool2.IsFinished())
			{
				return;
			}
			this.selection.SuspendUpdates();
			List<PathNode> nodes = this.activeTool2.SplitStroke(this.selection.ActiveChild);
			this.activeItem2 = nodes.Last();
			if (this.activeTool2 != null && this.activeTool2.IsSealed() && this.activeTool2.GetPoints().Count != 1)
			{
				Point3D last = this.activeTool2.GetPoints().LastPoint();
				this.activeTool2.Reset();
				mousePosition = new Point(ScriptPanel2.ReadPointX(ref last, 271, 298), PropertyEditorWindow.ReadPointY(ref last, 305, 257));
				// Here the new start point takes its X and Y from the read calls and keeps only Z
				// from the last point, whereas UpdateCamera copies the last point whole.
				this.activeTool2.AddPoint(new Point3D(ScriptPanel2.ReadPointX(ref last, 930, 903), PropertyEditorWindow.ReadPointY(ref last, 146, 162), last.Z), this.activeNode);
			}
			else if (this.activeTool2 != null)
			{
				this.activeTool2.Reset();
			}
			this.Redraw();
		}

		/// <summary>
		/// Runs the operation for the current phase on the selection. The final RestoreCursor runs
		/// for every phase, including phases not listed. Pocket and PhaseInput leave points null;
		/// Plasma and Mill store points but do not act on them.
		/// </summary>
		public void ProcessPathChanges()
		{
			List<Point3D> points = null;
			Utilities.ShowWaitCursor();
			switch (this.state)
			{
			// Pocket always re-enters pocket mode after adding its operation, whatever the result.
			case DragPhase.Pocket:
				Utilities.ShowWaitCursor();
				this.binder.AddPocketOperation(this.selection, true);
				this.binder.IsDirty();
				Utilities.RestoreCursor();
				this.StartModeSeven();
				break;
			case DragPhase.Plasma:
				Utilities.ShowWaitCursor();
				this.binder.AddPlasmaOperation(this.selection, true);
				points = this.binder.IsDirty();
				Utilities.RestoreCursor();
				break;
			case DragPhase.Mill:
				Utilities.ShowWaitCursor();
				this.binder.AddMillOperation(this.selection, true);
				points = this.binder.IsDirty();
				Utilities.RestoreCursor();
				break;
			case DragPhase.Boring:
				Utilities.ShowWaitCursor();
				this.binder.AddBoringOperation(this.selection, true);
				points = this.binder.IsDirty();
				Utilities.RestoreCursor();
				// Non-empty points go to the history log with a translated status message. Null or
				// empty points restart Boring mode so the user can choose again. Slot, Contour and
				// FaceMill follow the same pattern, each with its own StartMode method.
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871139934)));
				}
				else
				{
					this.StartModeTwelve();
				}
				break;
			case DragPhase.Slot:
				Utilities.ShowWaitCursor();
				this.binder.AddSlotOperation(this.selection, true);
				points = this.binder.IsDirty();
				Utilities.RestoreCursor();
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401823199)));
				}
				else
				{
					this.StartModeNine();
				}
				break;
			case DragPhase.Contour:
				Utilities.ShowWaitCursor();
				this.binder.AddContourOperation(this.selection, true);
				points = this.binder.IsDirty();
				Utilities.RestoreCursor();
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046739)));
				}
				else
				{
					this.StartModeSixteen();
				}
				break;
			case DragPhase.FaceMill:
				Utilities.ShowWaitCursor();
				this.binder.AddFaceMillOperation(this.selection, true);
				points = this.binder.IsDirty();
				Utilities.RestoreCursor();
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecryptString(428063021)));
				}
				else
				{
					this.StartModeThirteen();
				}
				break;
			case DragPhase.PhaseInput:
				Utilities.SetBusy(true);
				break;
			// The view cases get their points from the selection instead of the binder. If no
			// points come back, they export in place of restarting a mode.
			case DragPhase.PrimaryView:
				Utilities.ShowWaitCursor();
				this.selection.ShowPrimaryView(true);
				points = this.selection.CollectPointsAlt();
				Utilities.RestoreCursor();
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871139934)));
				}
				else
				{
					this.ExportPoints();
				}
				break;
			case DragPhase.SecondaryView:
				Utilities.ShowWaitCursor();
				this.selection.ShowSecondaryView(true);
				points = this.selection.CollectPointsAlt();
				Utilities.RestoreCursor();
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046739)));
				}
				else
				{
					this.ExportMesh();
				}
				break;
			case DragPhase.TertiaryView:
				Utilities.ShowWaitCursor();
				this.selection.ShowTertiaryView(true);
				points = this.selection.CollectPointsAlt();
				Utilities.RestoreCursor();
				if (points != null && points.Count > 0)
				{
					this.historyLog.SetPoints(points, true);
					this.ShowStatus(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871139934)));
				}
				else
				{
					this.ExportImage();
				}
				break;
			}
			Utilities.RestoreCursor();
		}

		/// <summary>
		/// Each StartMode method clears the selection before changing phase, so the phase starts
		/// with nothing selected. The operation modes pass true for the last two prompt flags;
		/// Trace and Select pass false.
		/// </summary>
		public void StartModeSeven()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Pocket;
			this.ShowPrompt(StringDecoder.DecodeString(1390533529), false, false, true, true);
		}

		public void StartModeFifteen()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Trace;
			this.ShowPrompt(StringDecoder.DecryptString2(920046749), false, false, false, false);
		}

		public void StartModeTen()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Plasma;
			this.ShowPrompt(StringDecoder.DecodeString2(417595660), false, false, true, true);
		}

		public void StartModeEleven()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Mill;
			this.ShowPrompt(StringDecoder.DecryptString3(871139933), false, false, true, true);
		}

		public void StartModeTwelve()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Boring;
			this.ShowPrompt(StringDecoder.DecodeString3(1596659646), false, false, true, true);
		}

		public void StartModeThirteen()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.FaceMill;
			this.ShowPrompt(StringDecoder.DecryptString(428063023), false, false, true, true);
		}

		public void StartModeEight()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Select;
			this.ShowPrompt(StringDecoder.DecryptString(428063010), false, false, false, false);
		}

		public void StartModeNine()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Slot;
			this.ShowPrompt(StringDecoder.DecodeText(1401823185), false, false, true, true);
		}

		public void StartModeSixteen()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Contour;
			this.ShowPrompt(StringDecoder.ResolveCachedString(1265196576), false, false, true, true);
		}

		/// <summary>
		/// Only switches to Idle; the selection and any prompt are left as they are.
		/// </summary>
		public void SetModeSeventeen()
		{
			this.state = DragPhase.Idle;
		}

		/// <summary>
		/// Acts only when exactly one item is selected and its anchor is Reference. It clears that
		/// item's reference through Expirable and resets the view.
		/// </summary>
		public void ClearSingleSelection()
		{
			if (this.selection.Selected.Count != 1)
			{
				return;
			}
			if (this.selection.Selected[0].GetAnchor() != ElementKind.Reference)
			{
				return;
			}
			((object)this.selection.Selected[0] as Expirable).SetReference(null);
			this.ResetViewState();
		}

		public void ResetSelection2()
		{
			this.selection.CreateGroup();
		}

		public void ClearSelectionCache()
		{
			this.selection.GetFilteredItems();
		}

		/// <summary>
		/// isAttached is set false here, true by FreezeInput, and from the CodeChecker rule by
		/// RefreshFrozenState.
		/// </summary>
		public void UnfreezeInput()
		{
			this.isAttached = false;
		}

		public void FreezeInput()
		{
			this.isAttached = true;
		}

		public void RefreshFrozenState()
		{
			this.isAttached = CodeChecker.Instance.ValidateRuleNine();
		}

		/// <summary>
		/// Pending mode also creates a new DiagramDocument overlay bound to the selection, and
		/// passes true as the first prompt flag, which the other StartMode methods do not.
		/// </summary>
		public void BeginPendingOperation()
		{
			this.selection.ClearSelection();
			this.state = DragPhase.Pending;
			this.overlay = new DiagramDocument(this.selection);
			this.ShowPrompt(StringDecoder.DecryptString3(871139932), true, false, false, true);
		}

		/// <summary>
		/// Takes no action when raised.
		/// </summary>
		private void HandleTick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Forwards the Hit unchanged to HandleHit.
		/// </summary>
		private void HandleNotification(object sender, Hit hit)
		{
			this.HandleHit(hit);
		}
	}
}
