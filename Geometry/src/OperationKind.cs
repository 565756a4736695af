namespace Geometry
{
	/// <summary>
	/// Kind of a CAM operation, as read from and written to a file. Each file names a kind in its
	/// own words; the names that stand for one kind share its value, found from the class each
	/// name is set by, cast to or created for. The drawing's operations (SketchElement) take the
	/// codes in the order of DrillOperationList.CreateElement's cases, the other version's
	/// (Shape3D) the same sixteen codes, shared where both name a kind alike.
	/// </summary>
	public enum OperationKind
	{
		Section = 0,
		Sketch = 1,
		Profile = Sketch,
		Layer = Sketch,
		SketchGroup = 2,
		LayerGroup = SketchGroup,
		OpenLayer = SketchGroup,
		ToolPath = 3,
		ToolPathSet = ToolPath,
		Plot = 4,
		Series = Plot,
		Pocket = Plot,
		Drill = 5,
		DrillPath = Drill,
		Hatch = 6,
		Cache = 7,
		PageCache = Cache,
		View = 8,
		Builder = 9,
		Script = 10,
		DrillScript = Script,
		Contour = 11,
		ColorScheme = 12,
		Relief = ColorScheme,
		ContourMap = 13,
		Toolpath = 14,
		Drawing = 15,
		Engraving = Drawing,

		SurfacePlot = 0,
		Slice = SurfacePlot,
		OutlinePath = 1,
		Outline = OutlinePath,
		OutsideProfile = OutlinePath,
		OutlinePathAlt = 2,
		InsideProfile = OutlinePathAlt,
		Bar3DSeries = 3,
		Bar3D = Bar3DSeries,
		TimelineTrackGroup = Pocket,
		DrillToolpath = Drill,
		DrillPattern = Drill,
		DockingGroup = Hatch,
		Milling = Hatch,
		NodeCollection = 7,
		Nodes = NodeCollection,
		ThemeVariant = 8,
		Variant = ThemeVariant,
		CustomCode = ThemeVariant,
		ToolpathGenerator = 9,
		Engrave3D = ToolpathGenerator,
		Drilling = 10,
		ContourLayer = Contour,
		AnimatedPanel = 12,
		Surface = AnimatedPanel,
		ChartSeries3D = 13,
		SectionElement = 14,
		ExtrudedSolid = Engraving,
		Extrude = ExtrudedSolid,

		Line = 16,
		Arc,
		Circle,
		Text,
		Engrave,
		Face,
		Thread
	}
}
