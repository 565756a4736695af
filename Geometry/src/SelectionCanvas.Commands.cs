/*
 * Handles selection, keyboard and command switching for the canvas, with all changes going through
 * ActiveTool. Rectangle selection walks the groups in CursorState and their items, and wraps its
 * changes in BeginSelectionChange and EndSelectionChange. The key handlers act only when isBusy
 * and isSnapping are both set. Arrow keys nudge the selection, and the ShowLabels flag pairs the
 * BeginMove and SaveUndoState done on the first nudge with the EndMove done on key-up. Tool
 * methods assign ArmTrigger before ResetCommandState runs, and the Start*Input methods set a
 * ViewState and raise OnActionRequested.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class SelectionCanvas : StyledTextControl, IEditable
	{
		/// <summary>
		/// With Shift held, items hit by area are toggled in every group, whatever the group's
		/// visibility. Otherwise hit items are added, but only from groups whose GetVisible is
		/// true. Hidden items are skipped in both cases.
		/// </summary>
		private void SelectInRect(Rect area)
		{
			bool controlHeld = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
			this.IsLocked = false;
			// The lock and NodeList are reset before any selection change, so an unfinished node
			// sequence never outlives a rubber-band selection.
			NodeList.Clear();
			// The Begin/End bracket wraps both branches, so ActiveTool sees the whole sweep as one
			// change.
			ActiveTool.BeginSelectionChange();
			if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
			{
				foreach (ShapeGroup2 group in this.CursorState)
				{
					foreach (DrawingItem item in group)
					{
						if (!item.IsHidden && area.IntersectsWith(item.Bounds))
						{
							ActiveTool.ToggleItem(item);
						}
					}
				}
			}
			else
			{
				// The earlier selection is kept when Control is held or a PrimaryNode exists, so
				// the new hits are added to it.
				if (!controlHeld && this.PrimaryNode == null)
				{
					ActiveTool.ClearSelection();
				}
				using (List<ShapeGroup2>.Enumerator enumerator = this.CursorState.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ShapeGroup2 group2 = enumerator.Current;
						if (group2.GetVisible())
						{
							foreach (DrawingItem item2 in group2)
							{
								if (!item2.IsHidden && area.IntersectsWith(item2.Bounds))
								{
									ActiveTool.SelectItem(item2);
								}
							}
						}
					}
				}
			}
			ActiveTool.EndSelectionChange();
		}

		public void HandleKeyDown(object sender, KeyEventArgs e)
		{
			if(!this.isBusy)
				return;
			if (this.isSnapping)
			{
				// The nudge step comes from settings and defaults to 5.0. With Control held it is
				// divided by ten, so the default becomes 0.5.
				double value = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString6(224053882), 5.0);
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					value /= 10.0;
				}
				if (e.Key == Key.Right)
				{
					// Only the first arrow press of a hold starts a move and saves undo. Repeated
					// key-downs find ShowLabels already true, so one undo entry covers the whole
					// nudge until key-up.
					if (!ShowLabels)
					{
						ShowLabels = true;
						this.ActiveTool.BeginMove();
						this.ActiveTool.SaveUndoState();
					}
					// Right moves by +value on X. The Left, Up and Down branches use -X, +Y and
					// -Y.
					this.ActiveTool.CutContours(this.ActiveTool.GetSelectedDrawingItems(), new Point3D(value, 0.0, 0.0), true);
					this.RequestRefresh();
					e.Handled = true;
				}
				else if (e.Key == Key.Left)
				{
					if (!ShowLabels)
					{
						ShowLabels = true;
						this.ActiveTool.BeginMove();
						this.ActiveTool.SaveUndoState();
					}
					this.ActiveTool.CutContours(this.ActiveTool.GetSelectedDrawingItems(), new Point3D(-value, 0.0, 0.0), true);
					this.RequestRefresh();
					e.Handled = true;
				}
				else if (e.Key == Key.Up)
				{
					if (!ShowLabels)
					{
						ShowLabels = true;
						this.ActiveTool.BeginMove();
						this.ActiveTool.SaveUndoState();
					}
					this.ActiveTool.CutContours(this.ActiveTool.GetSelectedDrawingItems(), new Point3D(0.0, value, 0.0), true);
					this.RequestRefresh();
					e.Handled = true;
				}
				else if (e.Key == Key.Down)
				{
					if (!ShowLabels)
					{
						ShowLabels = true;
						this.ActiveTool.BeginMove();
						this.ActiveTool.SaveUndoState();
					}
					this.ActiveTool.CutContours(this.ActiveTool.GetSelectedDrawingItems(), new Point3D(0.0, -value, 0.0), true);
					this.RequestRefresh();
					e.Handled = true;
				}
				else if (e.Key == Key.Escape)
				{
					// Escape resets the canvas but leaves e.Handled false, so the key still
					// reaches other handlers.
					this.Reset();
				}
				else if (e.Key == Key.Add)
				{
					// ±120 is the WPF mouse-wheel delta for one notch, so each press zooms like
					// one wheel step.
					BackgroundBrush.ZoomBy(120, false);
					e.Handled = true;
				}
				else if (e.Key == Key.Subtract)
				{
					BackgroundBrush.ZoomBy(-120, false);
					e.Handled = true;
				}
				else if (e.Key == Key.Space)
				{
					// IsLoaded stays true only while Space is held. HandleKeyUp clears it on
					// release.
					this.IsLoaded = true;
					e.Handled = true;
				}
				else if (e.Key == Key.R)
				{
					this.UpdatePathPreview();
					this.RequestRefresh();
					e.Handled = true;
				}
				else if (e.Key == Key.H)
				{
					this.ActiveTool.UpdateModel(true);
					e.Handled = true;
				}
				else if (e.Key == Key.V)
				{
					this.ActiveTool.AddDefaultPanels(true);
					e.Handled = true;
				}
				else if (e.Key == Key.A)
				{
					// Plain A and M act here. Ctrl+A is left to HandleKeyUp, which selects all on
					// release.
					if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
					{
						this.HandleStateChange();
						e.Handled = true;
					}
				}
				else if (e.Key == Key.M)
				{
					if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
					{
						this.ExecutePipeline();
						e.Handled = true;
					}
				}
				// The surface is redrawn after every key while snapping, even when nothing was
				// handled.
				Surface.Redraw();
			}
		}

		public void HandleKeyUp(object sender, KeyEventArgs e)
		{
			if(!this.isBusy)
				return;
			if (this.isSnapping)
			{
				bool controlHeld = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
				if (controlHeld)
				{
					if (e.Key == Key.A)
					{
						this.ActiveTool.SelectAll();
					}
				}
				// Releasing any key, not just an arrow, ends a move in progress.
				if (ShowLabels)
				{
					ShowLabels = false;
					this.ActiveTool.EndMove();
				}
				if (e.Key == Key.Space)
				{
					this.IsLoaded = false;
				}
				Surface.Redraw();
			}
		}

		/// <summary>
		/// Sets both IsAnimating and IsEnabledState.
		/// </summary>
		public void MarkDirty()
		{
			this.IsAnimating = true;
			this.IsEnabledState = true;
		}

		private void OnPanelClosed(object sender, EventArgs e)
		{
			if (this.SidePanel != null)
			{
				this.SidePanel.Update();
			}
		}

		private void OnPanelUpdated(object sender, EventArgs e)
		{
			if (this.SidePanel != null)
			{
				// The panel shows only when GeometryHelper is set and CurrentScale exceeds five
				// times the surface scale. For a transform scale of 2, CurrentScale must be above
				// 10.
				this.SidePanel.Visible(this.GeometryHelper && this.CurrentScale > 5.0 * Surface.GetTransform().GetScale());
				this.SidePanel.Update();
			}
		}

		/// <summary>
		/// Clears the points of whatever ArmTrigger currently holds, so callers assign the new
		/// trigger first. It also drops the selection and node list and returns to Idle.
		/// </summary>
		private void ResetCommandState()
		{
			this.IsLocked = false;
			this.IsEnabledState = false;
			this.ArmTrigger.Points.Clear();
			this.ActiveTool.ClearSelection();
			this.NodeList.Clear();
			this.CurrentViewMode = ViewState.Idle;
		}

		public void UseDefaultTool()
		{
			this.ArmTrigger = this.TickerLabel;
			this.ResetCommandState();
		}

		public void UsePolylineTool()
		{
			this.ArmTrigger = this.BinderField;
			this.ResetCommandState();
		}

		public void UseCircleTool()
		{
			this.ArmTrigger = this.ScaleAxis;
			this.ResetCommandState();
		}

		public void UseRectangleTool()
		{
			this.ArmTrigger = this.RulerAxis;
			this.ResetCommandState();
		}

		/// <summary>
		/// The curve type is set before the reset, so the armed spline tool starts as natural
		/// cubic.
		/// </summary>
		public void UseSplineTool()
		{
			this.ArmTrigger = this.LegendAxis;
			this.LegendAxis.CurveType = PririTra.SplineType.NaturalCubic;
			this.ResetCommandState();
		}

		public void UseLinearDimension()
		{
			this.ArmTrigger = this.Annotations;
			// Both dimension commands share Annotations and differ only in the SplineKind passed
			// to SetState.
			this.Annotations.SetState(SplineKind.Linear);
			this.ResetCommandState();
		}

		public void UseAlignedDimension()
		{
			this.ArmTrigger = this.Annotations;
			this.Annotations.SetState(SplineKind.Aligned);
			this.ResetCommandState();
		}

		public void UseSolidHatch()
		{
			this.ArmTrigger = this.Gauge;
			// Both hatch commands share Gauge and differ only in the HatchStyle assigned.
			this.Gauge.State = HatchStyle.Solid;
			this.ResetCommandState();
		}

		public void UsePatternHatch()
		{
			this.ArmTrigger = this.Gauge;
			this.Gauge.State = HatchStyle.Pattern;
			this.ResetCommandState();
		}

		public void UseSnapToEnd()
		{
			this.ArmTrigger = this.Meter;
			// Both snap commands share Meter and differ only in the TrimMode passed to
			// SetArcState.
			this.Meter.SetArcState(TrimMode.End);
			this.ResetCommandState();
		}

		public void UseSnapToMid()
		{
			this.ArmTrigger = this.Meter;
			this.Meter.SetArcState(TrimMode.Mid);
			this.ResetCommandState();
		}

		/// <summary>
		/// Exit, Confirm, Apply, Cancel and Commit only clear the selection and change the view
		/// mode. ArmTrigger and its points stay as they are.
		/// </summary>
		public void ExitCommand()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Exiting;
		}

		public void ConfirmCommand()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Confirming;
		}

		public void UseMoveTool()
		{
			this.ArmTrigger = this.Legend;
			this.ResetCommandState();
		}

		public void UseRotateTool()
		{
			this.ArmTrigger = this.Tooltip;
			this.ResetCommandState();
		}

		public void UseScaleTool()
		{
			this.ArmTrigger = this.Highlighter;
			this.ResetCommandState();
		}

		public void UseMirrorTool()
		{
			this.ArmTrigger = this.Crosshair;
			this.ResetCommandState();
		}

		private void UpdatePathPreview()
		{
			// Does nothing when nothing is selected.
			if (this.ActiveTool.GetSelectedDrawingItems().Count > 0)
			{
				this.IsSnapped = true;
				this.CurrentViewMode = ViewState.Previewing;
				// Selection now refers to Zoom, so resetting Zoom also resets what Selection.Begin
				// starts on.
				this.Selection = this.Zoom;
				this.Zoom.Reset();
				this.Selection.Begin();
				Rect bounds = this.ActiveTool.GetSelectedDrawingItems()[0].ComputeBounds2();
				for (int i = 1; i < this.ActiveTool.GetSelectedDrawingItems().Count; i++)
				{
					// The bounds of all selected items are unioned. For (0,0,10,10) and
					// (20,0,10,10) the union is (0,0,30,10), giving a center of (15,5) for
					// ViewportOrigin and TryStart.
					bounds.Union(this.ActiveTool.GetSelectedDrawingItems()[i].ComputeBounds2());
				}
				ViewportOrigin = new Point(bounds.X + bounds.Width / 2.0, bounds.Y + bounds.Height / 2.0);
				this.Selection.TryStart(new Point3D(bounds.X + bounds.Width / 2.0, bounds.Y + bounds.Height / 2.0, 0.0));
				this.Selection.TryComplete(new Point3D(box.X, box.Y, 0.0), new Point3D(box.X, box.Y, 0.0));
				Surface.Redraw();
			}
		}

		public void StartLengthInput()
		{
			// Each input prompt clears the selection, enters its ViewState and raises an edit
			// request. The request's Tag carries the current value, here StrokeWidth, and its Text
			// is a translated prompt.
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.LengthInput;
			EditRequestArgs args = new EditRequestArgs();
			args.Tag = this.StrokeWidth;
			args.Text = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053073));
			args.IsRequested = true;
			args.IsRefresh = true;
			this.OnActionRequested(args);
		}

		public void StartAngleInput()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.AngleInput;
			EditRequestArgs args = new EditRequestArgs();
			args.Tag = this.Opacity;
			args.Text = Localizer.Creator.Translate(StringDecoder.DecodeString(540081734));
			args.IsRequested = true;
			args.IsRefresh = true;
			this.OnActionRequested(args);
		}

		public void StartOffsetInput()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.OffsetInput;
			EditRequestArgs args = new EditRequestArgs();
			args.Tag = this.Padding;
			args.Text = Localizer.Creator.Translate(StringDecoder.Decrypt(957506548));
			args.IsRequested = true;
			args.IsRefresh = true;
			this.OnActionRequested(args);
		}

		public void StartRadiusInput()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.RadiusInput;
			EditRequestArgs args = new EditRequestArgs();
			// Radius input sends Padding as its Tag, the same value offset input uses.
			args.Tag = this.Padding;
			args.Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999112));
			args.IsRequested = true;
			args.IsRefresh = true;
			this.OnActionRequested(args);
		}

		public void ApplyLastCommand()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Applying;
		}

		public void CancelLastCommand()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Cancelling;
		}

		public void StartDistanceInput()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.DistanceInput;
			EditRequestArgs args = new EditRequestArgs();
			// Distance input sends Margin as the current value.
			args.Tag = this.Margin;
			args.Text = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623777));
			args.IsRequested = true;
			args.IsRefresh = true;
			this.OnActionRequested(args);
		}

		public void CommitDrawing()
		{
			this.ActiveTool.ClearSelection();
			this.CurrentViewMode = ViewState.Committing;
		}
	}
}
