namespace Geometry
{
	public partial class CanvasController
	{
		/// <summary>
		/// The drawing or editing command the canvas runs. None is 0.
		/// </summary>
		// The canvas's files name one mode differently where they set it and where they test it;
		// those names share one value (below the list). The pairs come from what each place does
		// with the mode (the same field or runner), and from the same places of the other
		// version's twin, SelectionCanvas.
		public enum EditMode
		{
			None,
			Move,
			Line,
			Polyline,
			Circle,
			Rectangle,
			Pocket,
			Measure,
			Rotate,
			Text,
			Point,
			Arc,
			Bezier,
			Ellipse,
			Dimension,
			Polygon,
			Spline,
			Slot,
			Mirror,
			Array,
			Profile,
			Engrave,
			Face,
			Offset,
			Trim,
			Group,
			Chamfer,
			Fillet,
			Contour,
			DrillAll,
			Insert,
			Pan,
			Zoom,
			DrawLine,
			Main,
			Secondary,
			Range,
			Extent,
			Preview,
			Export,
			Change,
			Transform,
			Style,
			Arrow,
			Idle,
			Edit,
			FitView,
			CenterView,
			Yaw,
			Pitch,
			Cut,
			Roll,
			Pick,
			RectX,
			Snapshot,

			// The default mode, which the drawing tools run in (ResetState, ClearState): the
			// select command sets it and a click hands the point to the tool or selects.
			Select = None,
			// Typed deltaX, deltaY and deltaZ, and the two-shape edits that use them on release.
			Join = Yaw,
			OffsetX = Yaw,
			Route = Pitch,
			OffsetY = Pitch,
			BendIn = Cut,
			OffsetZ = Cut,
			BendOut = Roll,
			Elevation = Roll,
			// Edits at the clicked point; their commands only set the mode.
			InsertPoint = Pick,
			Link = Pick,
			Slice = RectX,
			SetOrigin = Snapshot,
			EditPoint = FitView,
			AddPoint = CenterView,
			// The contour distance (depthOffset): its preview on move and its contours on release.
			Depth = Contour,
			Extend = Contour,
			// The runners: the task runner, and the rotating runner of the R key and the rotate
			// task; the grid runner.
			Connect = Main,
			ConnectStart = Main,
			ConnectAlternate = Secondary,
			ConnectDrag = Secondary,
			Stroke = Secondary,
			Pattern = Preview,
			// The typed sizes of the range (lastScaleY, lastSkew) and extent (extentX, extentY)
			// tasks.
			Scale = Range,
			Resize = Extent,
			// The entries collected and placed after BeginEdit (cameraController).
			Collect = Edit,
			PlaceEntries = Edit,
			// ResetTool keeps the selected drill; the shape picked next joins it, and the release
			// acts on the two.
			Replace = Idle,
			// The drilling command: drill operations on the picked shapes, with point snapping.
			Drill = Text,
			DrawPolyline = Text
		}
	}
}
