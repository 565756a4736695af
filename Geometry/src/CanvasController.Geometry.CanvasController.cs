/*
 * Handles user input for the canvas: rectangle selection, keyboard nudging and shortcuts, and
 * switching among drawing tools and edit modes. Each tool activation stores the tool in activeTool
 * and then calls ResetState, which clears that tool's points, cancels any model operation and
 * returns currentMode to None. Mode requests instead cancel the operation and set currentMode.
 * Those that need a number raise OnStateChanged with a ColorChangedArgs carrying the current value
 * and a localized prompt. Keyboard moves are bracketed: the first arrow press of a run saves an
 * undo state and begins a move, and the next key release ends it.
 */
#pragma warning disable 1591

namespace Geometry
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Controls;
    using PririTra;
    using TORVITRO;
    
    /// <summary>
    /// Normale Cad-Implementation
    /// </summary>
    public partial class CanvasController : ColorPickerBase, IViewportHost
    {
        #region normale Steuerung

		/// <summary>
		/// Elemente innerhalb eines Rechtecks auswählen
		/// </summary>
		/// <param name="rect"></param>
		private void SelectPointsInRect(Rect rect)
		{
			// Modifier state comes from CommandOptions.GetModifierKeys, not Keyboard.Modifiers;
			// each flag is true only when its bit is set in the returned mask.
			bool ctrl, shift;
			ctrl = (CommandOptions.GetModifierKeys(375, 464) & ModifierKeys.Control) == ModifierKeys.Control;
			shift = (CommandOptions.GetModifierKeys(380, 467) & ModifierKeys.Shift) == ModifierKeys.Shift;
			// The collected items are always cleared first.
			isBusy2 = false;
			collectedItems.Clear();
			// Without Shift the selection is rebuilt from scratch: the model selection is cleared
			// and shapes inside the rectangle are added, so an empty rectangle leaves nothing
			// selected. With Shift, shapes inside it are removed from the current selection.
			if (!shift)
			{
				canvasModel.ClearSelection();
				// Holding Ctrl, or having a node under the pointer, keeps the running model
				// operation alive; otherwise it is cancelled before the new selection is built.
				if (!ctrl && hoverNode == null)
					canvasModel.CancelOperation();
				foreach (ElementGroup group in eventSource)
				{
					// Hidden groups are skipped entirely in this branch.
					if (!group.GetIsVisible())
						continue;
					foreach (Shape2 shape in group)
					{
						// A shape is added only when its IsVisible() returns false and its Bounds2
						// rectangle lies wholly inside rect; Rect.Contains(Rect) rejects shapes
						// that merely cross the edge.
						if (!shape.IsVisible() && rect.Contains(shape.Bounds2()))
							canvasModel.AddToSelection(shape);
					}
				}
			}
			else
			{
				// This branch does not check group visibility, so shapes in groups whose
				// GetIsVisible() is false can also leave the selection.
				foreach (ElementGroup group in eventSource)
				{
					foreach (Shape2 shape in group)
					{
						// Removal needs IsVisible() true and full containment, the same Contains
						// test as in the other branch.
						if (shape.IsVisible() && rect.Contains(shape.Bounds2()))
							canvasModel.RemoveFromSelection(shape);
					}
				}
			}
			// UpdateSelection runs in both branches, after all adds or removals, so the model is
			// told about the finished selection once.
			canvasModel.UpdateSelection();
		}
        /// <summary>
        /// Taste gedrückt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys are ignored unless both isReady and isRotating2 are set; HandleKeyUp uses the
            // same guard, so a move begun here is only ended while both still hold.
            if (!this.isReady)
                return;
            if (!this.isRotating2)
                return;

            // The nudge step is read through GetDouble with 5.0 passed as the default value.
            double a = FontFactory.Api.GetDouble(StringDecoder.DecodeString5(1122166478), 5.0);

            // Ctrl gives a fine step a tenth as large: 5.0 becomes 0.5 per key event.
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                a /= 10;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Right:
                    // isRepeating makes only the first press of a run save one undo state and call
                    // BeginMove; auto-repeated key-down events then only add offsets, so a long
                    // press is undone in one step. HandleKeyUp clears the flag and calls EndMove.
                    if (!isRepeating)
                    {
                        isRepeating = true;
                        canvasModel.SaveUndoState();
                        canvasModel.BeginMove();
                    }
                    // Right offsets the selection by +a on X; with the default step and no Ctrl
                    // that is 5 units per event.
                    canvasModel.ArrangeLevel(this.canvasModel.GetSelection(), new Point3D(a, 0, 0), true);
                    RaiseFromKeyboard();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Left:
                    if (!isRepeating)
                    {
                        isRepeating = true;
                        canvasModel.SaveUndoState();
                        canvasModel.BeginMove();
                    }
                    // Left is the mirror of Right, -a on X.
                    canvasModel.ArrangeLevel(this.canvasModel.GetSelection(), new Point3D(-a, 0, 0), true);
                    RaiseFromKeyboard();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Up:
                    if (!isRepeating)
                    {
                        isRepeating = true;
                        canvasModel.SaveUndoState();
                        canvasModel.BeginMove();
                    }
                    // Up passes +a on Y and Down passes -a on Y; Z is never changed by the arrow
                    // keys.
                    canvasModel.ArrangeLevel(this.canvasModel.GetSelection(), new Point3D(0, a, 0), true);
                    RaiseFromKeyboard();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Down:
                    if (!isRepeating)
                    {
                        isRepeating = true;
                        canvasModel.SaveUndoState();
                        canvasModel.BeginMove();
                    }
                    canvasModel.ArrangeLevel(this.canvasModel.GetSelection(), new Point3D(0, -a, 0), true);
                    RaiseFromKeyboard();
                    e.Handled = true;
                    break;
                // Escape resets the view but leaves e.Handled false, so the key keeps routing to
                // other handlers.
                case System.Windows.Input.Key.Escape:
                    ResetView();
                    break;
                case System.Windows.Input.Key.Add:
                    // Add and Subtract rescale by the same amount, 120, in opposite directions.
                    Model.Rescale(120, false);
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Subtract:
                    Model.Rescale(-120, false);
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Space:
                    // Space holds RectYHelper on only while pressed; HandleKeyUp clears it on
                    // release.
                    this.RectYHelper = true;
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.R:
                    // R starts UpdateStroke around the selection's centre and then raises the same
                    // keyboard notification as the arrow moves.
                    UpdateStroke();
                    RaiseFromKeyboard();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.H:
                    if (e.Key == System.Windows.Input.Key.H)
                    {
                        // H and V call ArrangeRoot and ArrangeRootAlternate, both with true.
                        canvasModel.ArrangeRoot(true);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.V:
                    if (e.Key == System.Windows.Input.Key.V)
                    {
                        canvasModel.ArrangeRootAlternate(true);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.A:
                    // Plain A processes pending commands; Ctrl+A is left unhandled here and acted
                    // on in HandleKeyUp as ShowAll.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    {
                        ProcessPendingCommands();
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.M:
                    // M without Ctrl runs the workflow; Ctrl+M is left unhandled.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    {
                        RunWorkflow();
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
            // The display is invalidated after every key that passes the guards, handled or not.
            Display.Invalidate();
        }
        /// <summary>
        /// Taste losgelassen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleKeyUp(object sender, KeyEventArgs e)
        {
            if (!this.isReady)
                return;
            if (!this.isRotating2)
                return;

            bool ctrl;
            ctrl = (CommandOptions.GetModifierKeys(680, 753) & ModifierKeys.Control) == ModifierKeys.Control;
            // Ctrl+A shows everything on release, pairing with HandleKeyDown, which skips A when
            // Ctrl is held.
            if (ctrl && e.Key == System.Windows.Input.Key.A)
                canvasModel.ShowAll();
            // Releasing any key, not only an arrow, ends a running move and closes the run started
            // in HandleKeyDown.
            if (isRepeating)
            {
                isRepeating = false;
                canvasModel.EndMove();
            }
            if (e.Key == System.Windows.Input.Key.Space)
                this.RectYHelper = false;
            Display.Invalidate();
        }

        /// <summary>
        /// Neuaufbau anfordern
        /// </summary>
        public void MarkDirty()
        {
            // Both flags are raised; ResetState clears hasErrors again but leaves isDirty3 as it
            // is.
            isDirty3 = true;
            hasErrors = true;
        }

        #endregion

        #region 3D - Modell

        #region allgemeine Plan-Einstellungen

        /// <summary>
        /// Plan-Einstellungen werden verändert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleActionBarChanged(object sender, System.EventArgs e)
        {
            // The action bar may be null, so both handlers check before touching it.
            if (actionBar != null)
                actionBar.Refresh();
        }
        #endregion

        /// <summary>
        /// Plan-Nummer etc. wird verändert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateActionBar(object sender, System.EventArgs e)
        {
            if (actionBar != null)
            {
                // The bar shows only in edit mode once idleSeconds exceeds five times the view
                // scale: at scale 2 it needs more than 10 idle seconds, at 0.5 more than 2.5.
                actionBar.SetIsVisible((this.isEditMode) && (idleSeconds > (5.0 * Display.GetView().GetScale())));
                actionBar.Refresh();
            }
        }
        #endregion

        #region 3D - Neu zeichnen
        /// <summary>
        /// Zeichenablauf auf Anfang setzen
        /// </summary>
        private void ResetState()
        {
            // Works on whatever activeTool holds now, so callers assign the new tool first and its
            // point list is the one cleared; resetting before the assignment would empty the
            // previous tool's points instead.
            isBusy2 = false;
            hasErrors = false;
            activeTool.GetPoints().Clear();
            canvasModel.CancelOperation();
            collectedItems.Clear();
            currentMode = EditMode.None;
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivateOrbitTool()
        {
            activeTool = anchorShape;
            ResetState();
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivatePanTool2()
        {
            activeTool = cursorShape;
            ResetState();
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivateZoomTool()
        {
            activeTool = zoomTool;
            ResetState();
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivateRotateTool()
        {
            activeTool = rotateTool;
            ResetState();
        }
        /// <summary>
        /// Spline zeichnen
        /// </summary>
        public void ActivateSplineTool()
        {
            activeTool = splineTool;
            // The spline type is set to NaturalCubic on every activation, replacing any other type
            // set on splineTool before.
            splineTool.SetSplineType(SplineType.NaturalCubic);
            ResetState();
        }
        /// <summary>
        /// Werkzeug mit Status aktivieren
        /// </summary>
        public void SetPerspectiveProjection()
        {
            activeTool = projectionTool;
            // Perspective and orthographic share projectionTool and differ only in the State set
            // before the reset.
            projectionTool.State = HandleMode.CenterRadius;
            ResetState();
        }
        /// <summary>
        /// Werkzeug mit Status aktivieren
        /// </summary>
        public void SetOrthographicProjection()
        {
            activeTool = projectionTool;
            projectionTool.State = HandleMode.ThreePoints;
            ResetState();
        }
        /// <summary>
        /// Werkzeug mit Status aktivieren
        /// </summary>
        public void SetFlatShading()
        {
            activeTool = scaleShape;
            // Flat and smooth shading share scaleShape and differ only in the ShadingKind passed
            // to SetState.
            scaleShape.SetState(ShadingKind.Flat);
            ResetState();
        }
        /// <summary>
        /// Werkzeug mit Status aktivieren
        /// </summary>
        public void SetSmoothShading()
        {
            activeTool = scaleShape;
            scaleShape.SetState(ShadingKind.Smooth);
            ResetState();
        }
        /// <summary>
        /// Werkzeug mit Status aktivieren
        /// </summary>
        public void SetWireframeDisplay()
        {
            activeTool = displayTool;
            // Wireframe and solid share displayTool and differ only in the DisplayKind passed to
            // SetState.
            displayTool.SetState(DisplayKind.Wireframe);
            ResetState();
        }
        /// <summary>
        /// Werkzeug mit Status aktivieren
        /// </summary>
        public void SetSolidDisplay()
        {
            activeTool = displayTool;
            displayTool.SetState(DisplayKind.Solid);
            ResetState();
        }
        /// <summary>
        /// Modus setzen
        /// </summary>
        public void RequestFitView()
        {
            // Unlike the tool activations, mode requests leave activeTool, its points and
            // collectedItems untouched and only cancel the operation before switching currentMode.
            canvasModel.CancelOperation();
            currentMode = EditMode.FitView;
        }
        /// <summary>
        /// Modus setzen
        /// </summary>
        public void RequestCenterView()
        {
            canvasModel.CancelOperation();
            currentMode = EditMode.CenterView;
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivateMeasureTool()
        {
            activeTool = measureTool;
            ResetState();
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivatePickTool()
        {
            activeTool = pickTool;
            ResetState();
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivateCutTool()
        {
            activeTool = cutTool;
            ResetState();
        }
        /// <summary>
        /// Werkzeug aktivieren
        /// </summary>
        public void ActivateClipTool()
        {
            activeTool = clipTool;
            ResetState();
        }

        /// <summary>
        /// Auswahl um ihren Mittelpunkt bearbeiten
        /// </summary>
        private void UpdateStroke()
        {
            int i;
            // With an empty selection it returns before any state changes, so the mode and
            // animation flags stay as they were.
            if (canvasModel.GetSelection().Count <= 0)
                return;

            isAnimating = true;
            currentMode = EditMode.Stroke;
            // connectorTarget is pointed at progressRunner, which is reset and then frozen before
            // the hit test.
            connectorTarget = progressRunner;
            progressRunner.Reset();
            connectorTarget.Freeze();

            // The first shape seeds the bounds and each further shape widens them. Example: shapes
            // spanning (0,0)-(10,10) and (20,30)-(40,50) give bounds (0,0)-(40,50).
            Rect bounds = canvasModel.GetSelection()[0].ComputeBounds2();
            for (i = 1; i < canvasModel.GetSelection().Count; i++)
                bounds.Union(canvasModel.GetSelection()[i].ComputeBounds2());

            // The centre is Left + Width/2 and Top + Height/2; for the bounds above that is (20,
            // 25).
            StartPoint = new System.Windows.Point((bounds.Left + bounds.Width / 2), (bounds.Top + bounds.Height / 2));

            // The same centre, at Z = 0, is passed to the hit test.
            connectorTarget.HitTest(new Point3D((bounds.Left + bounds.Width / 2), (bounds.Top + bounds.Height / 2), 0));
            // SelectBetween gets anchorPoint for both ends, a zero-length span at Z = 0.
            connectorTarget.SelectBetween(new Point3D(anchorPoint.X, anchorPoint.Y, 0), new Point3D(anchorPoint.X, anchorPoint.Y, 0));
            Display.Invalidate();
        }
		#region RequestYawChange - Wert abfragen

		/// <summary>
		/// Modus setzen und Wert abfragen
		/// </summary>
		public void RequestYawChange()
		{
			// Each value request cancels the operation, switches mode and raises OnStateChanged
			// with the current value as Payload and a localized prompt, with IsRefresh and
			// ForceUpdate both set.
			ColorChangedArgs dre;
			canvasModel.CancelOperation();
			currentMode = EditMode.Yaw;
			dre = new ColorChangedArgs();
			dre.Payload = deltaX;
			dre.Text = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209634));
			dre.IsRefresh = true;
			dre.ForceUpdate = true;
			OnStateChanged(dre);
		}
		#endregion
		#region RequestPitchChange - Wert abfragen

		/// <summary>
		/// Modus setzen und Wert abfragen
		/// </summary>
		public void RequestPitchChange()
		{
			ColorChangedArgs dre;
			canvasModel.CancelOperation();
			currentMode = EditMode.Pitch;
			dre = new ColorChangedArgs();
			// Pitch starts from deltaY, as yaw starts from deltaX.
			dre.Payload = deltaY;
			dre.Text = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974108));
			dre.IsRefresh = true;
			dre.ForceUpdate = true;
			OnStateChanged(dre);
		}
		#endregion

		#region CutTool - Wert abfragen

		/// <summary>
		/// Modus setzen und Wert abfragen
		/// </summary>
		public void CutTool()
		{
			ColorChangedArgs dre;
			canvasModel.CancelOperation();
			currentMode = EditMode.Cut;
			dre = new ColorChangedArgs();
			// CutTool and RequestRollChange both start the prompt from deltaZ.
			dre.Payload = deltaZ;
			dre.Text = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867141));
			dre.IsRefresh = true;
			dre.ForceUpdate = true;
			OnStateChanged(dre);
		}
		#endregion
		#region RequestRollChange - Wert abfragen

		/// <summary>
		/// Modus setzen und Wert abfragen
		/// </summary>
		public void RequestRollChange()
		{
			ColorChangedArgs dre;
			canvasModel.CancelOperation();
			currentMode = EditMode.Roll;
			dre = new ColorChangedArgs();
			dre.Payload = deltaZ;
			dre.Text = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195820020));
			dre.IsRefresh = true;
			dre.ForceUpdate = true;
			OnStateChanged(dre);
		}
		#endregion
		#region PickTool - Modus setzen

		/// <summary>
		/// Modus setzen
		/// </summary>
		public void PickTool()
		{
			// PickTool, RectXHelper and RequestSnapshot only switch mode and raise no prompt.
			canvasModel.CancelOperation();
			currentMode = EditMode.Pick;
		}
		#endregion
		#region RectXHelper - Modus setzen

		/// <summary>
		/// Modus setzen
		/// </summary>
		public void RectXHelper()
		{
			canvasModel.CancelOperation();
			currentMode = EditMode.RectX;
		}
		#endregion
		#region RequestPanChange - Wert abfragen

		/// <summary>
		/// Modus setzen und Wert abfragen
		/// </summary>
		public void RequestPanChange()
		{
			ColorChangedArgs dre;
			canvasModel.CancelOperation();
			currentMode = EditMode.Contour;
			dre = new ColorChangedArgs();
			// The prompt starts from the contour distance, depthOffset.
			dre.Payload = depthOffset;
			dre.Text = Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513980));
			dre.IsRefresh = true;
			dre.ForceUpdate = true;
			OnStateChanged(dre);
		}
		#endregion
		#region RequestSnapshot - Modus setzen

		/// <summary>
		/// Modus setzen
		/// </summary>
		public void RequestSnapshot()
		{
			canvasModel.CancelOperation();
			currentMode = EditMode.Snapshot;
		}
		#endregion
        #endregion
    }
}
#pragma warning restore 1591
