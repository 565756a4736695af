/*
 * Applies indexed property edits to a path shape and tracks the source path nodes it is built
 * from. SetProperty maps each index to one field and ignores unchanged or out-of-range values;
 * most geometric edits set isLocked and IsClosed2 before calling ResetAndRedraw, and unknown
 * indices go to the base class. LoadSources first unsubscribes from every host it was listening
 * to, then adds each source through AddShape, then DetachShapes subscribes once per distinct host
 * canvas. The three host handlers keep pathSegments in step with removals and changes. They
 * rebuild Nodes from the remaining segments and remove this shape from its owner once no segments
 * are left.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using PririTra.Script;
using TORVITRO.Cam;
using TORVITRO;

namespace Geometry {
	public partial class PathBuilder2 : ShapeElement {

		/// <summary>
		/// Returns true for indices 1, 3, 16 and 24, false for the other listed indices, and the
		/// base result otherwise. Indices 0, 1 and 13 expect a string array, the bool cases cast
		/// directly, and numeric cases convert with the current value as fallback.
		/// </summary>
		public override bool SetProperty(int index, object value) {
			switch (index) {
				case 0: {
					CutModeKind mode = ParseCutMode(((string[])value)[0]);
					// Re-selecting the current mode returns early, without a redraw.
					if (mode == fillMode) {
						return false;
					}
					fillMode = mode;
					// Only Pocket resets segments and rebuilds groups; any other mode just
					// redraws.
					if (fillMode == CutModeKind.Pocket) {
						ResetSegments();
						RebuildGroups();
					}
					Redraw();
					return false;
				}

				case 1: {
					string name = (string)ApplicationHelpers.GetArrayValue((Array)value, 0, 789, 795);
					// A null name, or one failing the IsDifferent check, leaves engraveMethod
					// unchanged but still returns true.
					if (name != null && CrossShape.IsDifferent(name, StringDecoder.DecodeText(1401822842), 1015, 913)) {
						Engrave3DMethod method = ParseDirection(name);
						if (method != engraveMethod) {
							engraveMethod = method;
							isLocked = true;
							ResetAndRedraw();
						}
					}
					return true;
				}

				case 2: {
					IsHidden = (bool)value;
					return false;
				}

				case 3: {
					IsVisible = (bool)value;
					return true;
				}

				case 4: {
					IsClosed3 = (bool)value;
					IsClosed2 = true;
					// Layers are enabled exactly when IsClosed3 is false, and IsClosed2 is forced
					// true either way.
					foreach (SceneModel layer in Layers) {
						layer.SetAllEnabled(!IsClosed3);
					}
					return false;
				}

				case 5: {
					double resolution = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, Resolution), 82, 6);
					// Zero is accepted for resolution, while thickness below needs a strictly
					// positive value; negative results are dropped silently.
					if (resolution >= 0.0 && resolution != Resolution) {
						Resolution = resolution;
					}
					return false;
				}

				case 6: {
					double thickness = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, Thickness), 928, 1012);
					if (thickness > 0.0 && thickness != Thickness) {
						Thickness = thickness;
					}
					return false;
				}

				case 7: {
					double offset = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, OffsetX), 445, 489);
					// Offsets and width must be strictly positive, so 0 or -2 keeps the old value
					// and skips the reset.
					if (offset > 0.0 && offset != OffsetX) {
						OffsetX = offset;
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 8: {
					double offset = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, OffsetY), 274, 326);
					if (offset > 0.0 && offset != OffsetY) {
						OffsetY = offset;
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 9: {
					double width = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, Width), 18, 70);
					if (width > 0.0 && width != Width) {
						Width = width;
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 10: {
					// The current coordinate is the fallback, so an unusable value compares equal
					// and skips the reset; origin is passed by ref so the setter writes into the
					// field.
					double x = CadObject.EvaluateOrDefault(value, ScriptPanel2.ReadPointX(ref origin, 423, 386));
					if (x != ScriptPanel2.ReadPointX(ref origin, 709, 736)) {
						SpinningShape.SetX(ref origin, x, 52, 53);
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 11: {
					double y = CadObject.EvaluateOrDefault(value, PropertyEditorWindow.ReadPointY(ref origin, 19, 35));
					if (y != PropertyEditorWindow.ReadPointY(ref origin, 535, 551)) {
						PririTra.Script.Layer.SetPointY(ref origin, y, 235, 249);
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 12: {
					double z = CadObject.EvaluateOrDefault(value, PageSummaryComparer.GetZ(ref origin, 442, 471));
					if (z != PageSummaryComparer.GetZ(ref origin, 164, 201)) {
						PendingSplit.SetZ(ref origin, z, 752, 667);
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 13: {
					string name = (string)ApplicationHelpers.GetArrayValue((Array)value, 0, 402, 412);
					if (name != null && CrossShape.IsDifferent(name, StringDecoder.DecodeString2(417595552), 977, 951)) {
						AnchorMode profile = ParseFillStyle(name);
						if (profile != Profile) {
							Profile = profile;
							isLocked = true;
							ResetAndRedraw();
						}
					}
					return false;
				}

				case 14: {
					// Scale and Step have no range check, so any differing value, including zero
					// or negative, triggers a reset.
					double scale = CadObject.EvaluateOrDefault(value, Scale);
					if (scale != Scale) {
						Scale = scale;
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 15: {
					double step = CadObject.EvaluateOrDefault(value, Step);
					if (step != Step) {
						Step = step;
						isLocked = true;
						IsClosed2 = true;
						ResetAndRedraw();
					}
					return false;
				}

				case 16: {
					IsEnabled = (bool)value;
					return true;
				}

				case 17: {
					IsRounded = (bool)value;
					Redraw();
					return false;
				}

				case 18: {
					this.IsEnabled2 = (bool)value;
					Redraw();
					return false;
				}

				case 19: {
					IsInverted = (bool)value;
					Redraw();
					return false;
				}

				case 20: {
					double radius = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, cornerRadius), 924, 968);
					// Radius is kept only within (0, 100]; for example, 150 is rejected, yet
					// Redraw still runs.
					if (radius > 0.0 && radius <= 100.0) {
						cornerRadius = radius;
					}
					Redraw();
					return false;
				}

				case 21: {
					int version = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, Version), 401, 423);
					if (version > 0) {
						Version = version;
					}
					return false;
				}

				case 22: {
					// Math.Abs turns -0.5 into a tolerance of 0.5, while 0 is rejected.
					double distance = Math.Abs(ValueConverter.ToDouble(value, tolerance));
					if (distance > 0.0) {
						tolerance = distance;
					}
					return false;
				}

				case 23: {
					string text = ((Array)value).GetValue(0).ToString();
					// The text is compared with translated labels; anything matching neither falls
					// through to Draft.
					if (text == DocumentManager.Instance.Translate((object)StringDecoder.DecodeString2(417595437))) {
						Quality = Mode.Fine;
					}
					else {
						if (text == DocumentManager.Instance.Translate((object)StringDecoder.DecryptString(428062751))) {
							Quality = Mode.Standard;
						}
						else {
							Quality = Mode.Draft;
						}
					}
					return false;
				}

				case 24: {
					this.isActive = (bool)value;
					return true;
				}

				default: {
					return base.SetProperty(index, value);
				}
			}
		}

		/// <summary>
		/// Clearing subscriptions first stops hosts from a previous load from being subscribed
		/// twice. Pocket is chosen if any source has inputs, otherwise Outline. The rebuild is only
		/// flagged here, not run.
		/// </summary>
		public override void LoadSources(List<PathNode> sources) {
			ConnectHandles ();
			isFrozen = false;
			foreach (PathNode source in sources) {
				AddShape (source);
				if (source.GetInputs ().Count > 0) {
					isFrozen = true;
				}
			}
			DetachShapes ();
			if (isFrozen) {
				fillMode = CutModeKind.Pocket;
			}
			else {
				fillMode = CutModeKind.Outline;
			}
			needsRebuild = true;
		}

		/// <summary>
		/// Duplicates return early, so their inputs are not added to the bodies twice; isFrozen is
		/// only ever set to true here.
		/// </summary>
		public void AddShape(PathNode shape) {
			if (pathSegments.Contains(shape)) {
				return;
			}
			pathSegments.Add(shape);
			SetBodies (shape.GetInputs ());
			if (shape.GetInputs ().Count > 0) {
				isFrozen = true;
			}
		}

		/// <summary>
		/// Calls DetachShape for every segment, which adds the event subscriptions rather than
		/// removing them.
		/// </summary>
		private void DetachShapes() {
			foreach (PathNode node in pathSegments) {
				DetachShape (node);
			}
		}

		private void ConnectHandles() {
			foreach (Layer3 host in connectedNodes) {
				host.Removed -= new ShapeEventHandler(OnShapeRemoved);
				host.Replaced -= new ShapeEventHandler(OnShapeChanged);
				host.Changed -= new ShapeEventHandler(OnSelectionReset);
			}
			connectedNodes.Clear ();
		}

		/// <summary>
		/// Each host canvas is subscribed once; a second shape on the same host returns early, and
		/// a null shape or host is skipped.
		/// </summary>
		private void DetachShape(PathNode shape) {
			if (shape != null) {
				if (shape.GetHostCanvas () != null) {
					if (connectedNodes.Contains (shape.GetHostCanvas ())) {
						return;
					}
					Layer3 host = shape.GetHostCanvas ();
					connectedNodes.Add (host);
					host.Removed += new ShapeEventHandler (OnShapeRemoved);
					host.Replaced += new ShapeEventHandler (OnShapeChanged);
					host.Changed += new ShapeEventHandler (OnSelectionReset);
				}
			}
		}

		/// <summary>
		/// Nodes are rebuilt from scratch from the remaining segments. After the last segment goes,
		/// the owner removes this shape, but RebuildGroups still runs.
		/// </summary>
		private void OnShapeRemoved(object sender, ShapeEventArgs e) {
			if (!pathSegments.Contains (e.GetShape ())) {
				return;
			}
			pathSegments.Remove (e.GetShape ());
			Nodes.Clear ();
			foreach (PathNode node in pathSegments) {
				SetBodies (node.GetInputs ());
			}
			if (pathSegments.Count == 0) {
				base.GetOwner ().RemoveShape (this);
			}
			RebuildGroups();
		}

		/// <summary>
		/// This handler only sets isDirty; any rebuild happens elsewhere.
		/// </summary>
		private void OnShapeChanged(object sender, ShapeEventArgs e) {
			if (e.GetShape () != null) {
				if (pathSegments.Contains (e.GetShape ())) {
					isDirty = true;
				}
			}
		}

		/// <summary>
		/// This is the batch form of OnShapeRemoved. Nodes are rebuilt once after all removals, and
		/// only if at least one listed shape was a segment.
		/// </summary>
		private void OnSelectionReset(object sender, ShapeEventArgs e) {
			if (e.GetShapes() != null) {
				bool removed = false;
				foreach (PathNode shape in e.GetShapes()) {
					if (pathSegments.Contains (shape)) {
						pathSegments.Remove (shape);
						removed = true;
					}
				}
				if (removed) {
					Nodes.Clear ();
					foreach (PathNode node in pathSegments) {
						SetBodies (node.GetInputs ());
					}
					if (pathSegments.Count == 0) {
						base.GetOwner ().RemoveShape (this);
					}
					RebuildGroups();
				}
			}
		}
	}
}
