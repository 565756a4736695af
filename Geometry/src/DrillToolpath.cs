/*
 * Builds and keeps the toolpath for one source shape: point operations become a single marker, and
 * circle operations become inside or outside rings, concentric pocket rings or a spiral. Property
 * edits and canvas events set fields and request a rebuild; RefreshAll then regenerates the
 * display polylines and the machining passes, RenderSegments turns polylines into meshes and
 * arrows, and UpdateOverlays rebuilds lead-ins, entry markers and tabs on top of the passes.
 * GenerateHatchLines and GetSegmentsAlternate split the passes at finishPassIndex into rough and
 * finish sets, and BuildPasses turns each set into depth-adjusted output. WriteState and ReadState
 * persist the state as keyed records, and passes must be read back before the overlay records that
 * index into them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

using TORVITRO;
using TORVITRO.Cam;

namespace Geometry
{
	public partial class DrillToolpath : ShapeElement
	{
		/// <summary>
		/// Maps persisted key names to the switch cases in ReadState. It is shared by every
		/// instance and built the first time ReadState gets a non-null key.
		/// </summary>
		private static Dictionary<string, int> stateKeys;

		/// <summary>
		/// Chooses which generator RefreshAll runs, which marker state ApplyOperation sets, and
		/// which branch BuildPasses takes.
		/// </summary>
		private DrillOperation operation;
		/// <summary>
		/// Set by the constructor and by ReadState, written back by WriteState and returned by
		/// ClearEdges; the geometry code never reads it.
		/// </summary>
		private double peckDepth;
		/// <summary>
		/// Read and written only by the state stream methods.
		/// </summary>
		private double dwellTime;
		private double retractOffset;
		/// <summary>
		/// The shape the toolpath is built from. Every circle generator casts it to BallNode.
		/// Change it only through SetSourceShape, so the canvas handlers follow the current shape.
		/// </summary>
		private PathNode sourceShape;
		/// <summary>
		/// Display geometry. RenderSegments turns each entry into a mesh and a direction arrow.
		/// Dispose sets it to null, and RefreshAll then returns at once.
		/// </summary>
		private List<Polyline3D> polylines;
		private List<BufferSlice> meshes;
		private List<ArrowShape> arrows;
		/// <summary>
		/// Point marker used by the drilling-type operations. ApplyOperation disposes it and sets
		/// it to null for every contour operation.
		/// </summary>
		private GeometricShape marker;
		/// <summary>
		/// Winding that RenderSegments forces onto closed polylines, and direction flag for every
		/// ArcSegment. Its default comes from a stored setting, and the generators may override it
		/// from the tool.
		/// </summary>
		private bool clockwise;
		/// <summary>
		/// Machining passes, one Polygon2 per ring or spiral. Lead-ins, tabs, entry markers and
		/// finishPassIndex all refer to entries by their index in this list.
		/// </summary>
		private List<Polygon2> passes;
		/// <summary>
		/// Index of the first finish pass. Passes below it are rough passes; 0 means there is no
		/// rough/finish split.
		/// </summary>
		private int finishPassIndex;
		/// <summary>
		/// With passEnd this forms the half-open range [passStart, passEnd) that BuildPasses emits.
		/// Only the spiral branch reads the range.
		/// </summary>
		private int passStart;
		private int passEnd;
		/// <summary>
		/// Radial step to the first pocket ring and inset of the spiral from the circle edge.
		/// UpdateState sets it to half the tool diameter when the tool supplies zero.
		/// </summary>
		private double stepOver;
		/// <summary>
		/// Point tolerance handed to CurveGeometry.GenerateCirclePoints. ApplyDefaults falls back
		/// to 0.1 for millimetre projects and 0.004 otherwise.
		/// </summary>
		private double spiralTolerance;
		/// <summary>
		/// Radius at which pocket rings stop; 0 lets the rings run down toward the centre.
		/// </summary>
		private double coreRadius;
		private double allowance;
		private double finishAllowance;
		private List<PathBuilder> leadIns;
		/// <summary>
		/// Passes with lead-ins or entry splits already applied. BuildPasses builds the list
		/// lazily, it is reused across depth calls, and CollectResults drops it.
		/// </summary>
		private List<Polygon2> cachedPasses;
		/// <summary>
		/// Zero disables lead-ins, and UpdateEntryMarkers then uses entry markers instead.
		/// </summary>
		private double leadLength;
		private bool leadReverse;
		private double leadRadius;
		/// <summary>
		/// Taken from the tool's GetSafeHeight, which every generator uses as the cutter diameter.
		/// It also sets the default tab width and height.
		/// </summary>
		private double toolDiameter;
		private double targetHeight;
		private bool ready;
		private int tabCount;
		private double tabWidth;
		private double tabHeight;
		private List<PolygonShape> tabs;
		private List<RouteOverlay> entryMarkers;
		/// <summary>
		/// Tool cached from the project. UpdateState refreshes the derived lead, step and tab
		/// values only when the project's current tool differs from this one.
		/// </summary>
		private MillTool millTool;

		/// <summary>
		/// Returns the current operation and changes nothing.
		/// </summary>
		public DrillOperation ClearConnectors()
		{
			return this.operation;
		}

		/// <summary>
		/// Goes through ApplyOperation, so the marker state and the project notification stay in
		/// step with the field.
		/// </summary>
		public void SetOperation(DrillOperation value)
		{
			this.ApplyOperation(value);
		}

		public double ClearEdges()
		{
			return this.peckDepth;
		}

		/// <summary>
		/// Routes through SetSourceShape, which moves the canvas handlers over and requests a
		/// rebuild.
		/// </summary>
		public void SetTool2(PathNode value)
		{
			this.SetSourceShape(value);
		}

		/// <summary>
		/// Returns the drill point: the first point of the source shape, or its second point when
		/// the shape is an Arc, the same rule CreateMarker uses. sourceShape must not be null.
		/// </summary>
		public Point3D ClearMarkers()
		{
			Point3D result = default(Point3D);

			if (this.sourceShape.GetAnchor() != ShapeKind.Arc)
			{
				result = this.sourceShape.GetPointSet().First();
			}
			else
			{
				result = this.sourceShape.GetPointSet()[1];
			}

			// Only Target changes the point. It is passed by reference to PendingSplit.SetZ
			// together with targetHeight.
			if (this.operation == DrillOperation.Target)
			{
				PendingSplit.SetZ(ref result, this.targetHeight, 886, 797);
			}

			return result;
		}

		public bool IsReady()
		{
			return this.ready;
		}

		/// <summary>
		/// true selects SpiralOutside only when the source is a Circle; false, a null shape or any
		/// other shape kind gives Drilling. The method writes the field directly, so ApplyOperation
		/// does not run and the project is not notified.
		/// </summary>
		public void SetSpiralMode(bool value)
		{
			if (value)
			{
				if (this.sourceShape != null)
				{
					if (this.sourceShape.GetAnchor() == ShapeKind.Circle)
					{
						this.operation = DrillOperation.SpiralOutside;
					}
					else
					{
						this.operation = DrillOperation.Drilling;
					}
				}
				else
				{
					this.operation = DrillOperation.Drilling;
				}
			}
			else
			{
				this.operation = DrillOperation.Drilling;
			}
		}

		/// <summary>
		/// Starts as a Drilling toolpath with empty display, pass and overlay lists. The
		/// tool-derived values stay unset until UpdateState sees a tool.
		/// </summary>
		public DrillToolpath(BufferManager owner) : base(owner)
		{
			this.toolpathType = ChartState.Drilling;
			this.operation = DrillOperation.Drilling;
			this.peckDepth = 0.0;
			this.retractOffset = 0.0;
			this.polylines = new List<Polyline3D>();
			this.meshes = new List<BufferSlice>();
			this.arrows = new List<ArrowShape>();
			// The stored setting decides the default direction; it falls back to clockwise when
			// the setting is absent.
			this.clockwise = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString3(871140346), true);
			this.passes = new List<Polygon2>();
			this.usesSpiral = false;
			this.leadLength = 0.0;
			this.leadIns = new List<PathBuilder>();
			this.leadReverse = false;
			this.tabCount = 0;
			this.tabWidth = 1.0;
			this.tabs = new List<PolygonShape>();
			this.entryMarkers = new List<RouteOverlay>();
			// The display name joins a translated label, a separator and the next Workbook id.
			this.name = ShapeBody.JoinThree(DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978987007)), StringDecoder.DecodeString4(978986992), Workbook.NextId().ToString(), 70, 62);
			this.ready = true;
		}

		/// <summary>
		/// Runs base.Dispose first, then frees the meshes, polylines and arrows and sets their
		/// lists to null. The overlay lists are only emptied, so ClearOverlays and AttachOwner can
		/// still walk them afterwards.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (this.polylines != null)
			{
				foreach (Polyline3D current in this.polylines)
				{
					current.Clear();
				}
				this.polylines = null;
			}
			if (this.meshes != null)
			{
				foreach (BufferSlice current2 in this.meshes)
				{
					this.bufferManager.ReleaseMesh(current2);
				}
				this.meshes = null;
			}
			if (this.arrows != null)
			{
				foreach (ArrowShape current3 in this.arrows)
				{
					current3.Dispose();
				}
				this.arrows = null;
			}
			this.ClearOverlays();
		}

		/// <summary>
		/// Empties all three overlay lists, taking each overlay out of the project's overlay
		/// collection before disposing it.
		/// </summary>
		private void ClearOverlays()
		{
			this.ClearContours();
			this.ClearIslands();
			this.ClearBosses();
		}

		/// <summary>
		/// Despite its name, this acts on leadIns: each lead-in is removed from the project
		/// overlays and disposed, and then the list is emptied.
		/// </summary>
		public void ClearContours()
		{
			foreach (ChartElement current in this.leadIns)
			{
				this.project.GetOverlays().Remove(current);
				current.Dispose();
			}
			this.leadIns.Clear();
		}

		/// <summary>
		/// Acts on tabs in the same way ClearContours acts on lead-ins.
		/// </summary>
		public void ClearIslands()
		{
			foreach (ChartElement current in this.tabs)
			{
				this.project.GetOverlays().Remove(current);
				current.Dispose();
			}
			this.tabs.Clear();
		}

		/// <summary>
		/// Acts on entryMarkers in the same way ClearContours acts on lead-ins.
		/// </summary>
		public void ClearBosses()
		{
			foreach (ChartElement current in this.entryMarkers)
			{
				this.project.GetOverlays().Remove(current);
				current.Dispose();
			}
			this.entryMarkers.Clear();
		}

		public override BufferManager GetOwner()
		{
			return base.GetOwner();
		}

		/// <summary>
		/// Points every overlay at the new owner before the base class switches over. The null
		/// checks skip lists that are not yet set.
		/// </summary>
		public override void AttachOwner(BufferManager owner)
		{
			if (this.entryMarkers != null)
			{
				foreach (RouteOverlay current in this.entryMarkers)
				{
					current.SetContext(owner);
				}
			}
			if (this.tabs != null)
			{
				foreach (PolygonShape current2 in this.tabs)
				{
					current2.SetContext(owner);
				}
			}
			if (this.leadIns != null)
			{
				foreach (PathBuilder current3 in this.leadIns)
				{
					current3.SetContext(owner);
				}
			}
			base.AttachOwner(owner);
		}

		/// <summary>
		/// Makes a fresh default instance on the same buffer manager. No fields are copied here.
		/// </summary>
		protected override ShapeElement CreateCopy()
		{
			return new DrillToolpath(this.bufferManager);
		}

		/// <summary>
		/// When the shape actually changes, the three canvas handlers are removed from the old
		/// shape's canvas and added to the new one. Removal works with new delegate instances
		/// because delegates compare equal by target and method.
		/// </summary>
		private void SetSourceShape(PathNode shape)
		{
			if (this.sourceShape != shape)
			{
				if (this.sourceShape != null)
				{
					if (this.sourceShape.GetHostCanvas() != null)
					{
						this.sourceShape.GetHostCanvas().RemoveShapeRemovedHandler(new ShapeEventHandler(this.OnShapeRemoved));
						this.sourceShape.GetHostCanvas().RemoveShapesRemovedHandler(new ShapeEventHandler(this.OnShapesRemoved));
						this.sourceShape.GetHostCanvas().RemoveShapeChangedHandler(new ShapeEventHandler(this.OnShapeChanged));
					}
				}
				this.sourceShape = shape;
				if (this.sourceShape != null)
				{
					if (this.sourceShape.GetHostCanvas() != null)
					{
						this.sourceShape.GetHostCanvas().AddShapeRemovedHandler(new ShapeEventHandler(this.OnShapeRemoved));
						this.sourceShape.GetHostCanvas().AddShapesRemovedHandler(new ShapeEventHandler(this.OnShapesRemoved));
						this.sourceShape.GetHostCanvas().AddShapeChangedHandler(new ShapeEventHandler(this.OnShapeChanged));
					}
				}
			}
			// Runs on every call, even when the shape is unchanged, but is skipped while loading
			// so ReadState does not trigger generation.
			if (!this.isLoading)
			{
				this.RequestRebuild();
			}
		}

		/// <summary>
		/// Handles removal of a batch of shapes. If the batch contains the source, the toolpath
		/// detaches from it and takes itself out of the toolpath list.
		/// </summary>
		private void OnShapesRemoved(object sender, ShapeEventArgs e)
		{
			foreach (PathNode current in e.GetShapes())
			{
				if (current == this.sourceShape)
				{
					// Once sourceShape is null, no later entry in the same batch matches it, so
					// removal happens at most once per batch.
					this.SetSourceShape(null);
					base.GetToolpathList().RemoveToolpath(this);
				}
			}
		}

		private void OnShapeRemoved(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() == this.sourceShape)
			{
				this.SetSourceShape(null);
				base.GetToolpathList().RemoveToolpath(this);
			}
		}

		/// <summary>
		/// Only sets needsRebuild, so a burst of shape edits leads to a single later rebuild
		/// instead of one per event.
		/// </summary>
		private void OnShapeChanged(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() != null)
			{
				if (e.GetShape() == this.sourceShape)
				{
					this.needsRebuild = true;
				}
			}
		}

		/// <summary>
		/// Places the geometry for each copy in the project's column-by-row array by translating it
		/// with the accumulated spacing. For 2 columns, 3 rows, column spacing 10 and row spacing
		/// 5, the offsets are (0,0), (0,5), (0,10), (10,0), (10,5), (10,10).
		/// </summary>
		public override void UpdateGeometry()
		{
			if (this.visible)
			{
				if (this.project != null)
				{
					this.isUpdating = true;
					double offsetX = 0.0;
					double offsetY = 0.0;
					for (int column = 0; column < this.project.GetColumnCount(); column++)
					{
						offsetY = 0.0;
						for (int row = 0; row < this.project.GetRowCount(); row++)
						{
							// Each copy pushes a transform and pops it again below, so the
							// translations never add up on the device.
							this.bufferManager.Device2().PushTransform();
							this.bufferManager.Device2().Translate(offsetX, offsetY, 0.0);
							this.bufferManager.Device2().ApplyTransform();
							// A point operation moves its marker bounds; contour operations
							// reapply each mesh with the current transform instead.
							if (this.marker != null)
							{
								Rect rect = this.marker.GetBounds();
								PropertyBag4.OffsetRect(ref rect, offsetX, offsetY, 857, 783);
								this.marker.UpdateBounds(rect);
							}
							else
							{
								foreach (BufferSlice current in this.meshes)
								{
									this.bufferManager.SetIndexData(current, this.bufferManager.Device2().CurrentTransform());
								}
							}
							foreach (PathBuilder current2 in this.leadIns)
							{
								Rect rect2 = current2.GetBounds();
								PropertyBag4.OffsetRect(ref rect2, offsetX, offsetY, 724, 642);
								current2.UpdateBounds(rect2);
							}
							foreach (PolygonShape current3 in this.tabs)
							{
								Rect rect3 = current3.GetBounds();
								PropertyBag4.OffsetRect(ref rect3, offsetX, offsetY, 4, 82);
								current3.UpdateBounds(rect3);
							}
							foreach (RouteOverlay current4 in this.entryMarkers)
							{
								Rect rect4 = current4.GetBounds();
								PropertyBag4.OffsetRect(ref rect4, offsetX, offsetY, 228, 178);
								current4.UpdateBounds(rect4);
							}
							this.bufferManager.Device2().PopTransform();
							offsetY += this.project.GetRowSpacing();
							// With zero row spacing the first column stops after one row. With
							// zero column spacing as well, the outer loop stops after one column,
							// so a single copy is placed.
							if (offsetX == 0.0 && offsetY == 0.0)
							{
								break;
							}
						}
						offsetX += this.project.GetColumnSpacing();
						if (offsetX == 0.0 && offsetY == 0.0)
						{
							break;
						}
					}
					this.isUpdating = false;
				}
			}
		}

		/// <summary>
		/// Revalidates arrow bounds only while direction arrows are shown.
		/// </summary>
		public override void Invalidate()
		{
			if (this.visible)
			{
				this.isUpdating = true;
				if (this.showDirection)
				{
					foreach (ArrowShape current in this.arrows)
					{
						current.ValidateBounds();
					}
				}
				this.isUpdating = false;
			}
		}

		/// <summary>
		/// Runs UpdateState first so the tool-derived fields are set before the defaults are taken.
		/// The tolerance and allowances are not reset while loading, which keeps the values read
		/// from the stream.
		/// </summary>
		protected override void ApplyDefaults()
		{
			this.UpdateState();
			if (!this.isLoading)
			{
				if (this.project.GetSettings().GetUnit() == GraphicsUnit.Millimeter)
				{
					this.spiralTolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822735), 0.1);
				}
				else
				{
					this.spiralTolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533182), 0.004);
				}
				this.allowance = this.project.GetAllowance();
				this.finishAllowance = this.project.GetFinishAllowance();
			}
			base.ApplyDefaults();
		}

		/// <summary>
		/// Picks up a changed project allowance. For plasma tools it maps the operations missing
		/// from the plasma menu to ones that remain: SpiralInside, SpiralOutside and OffsetInside
		/// become Inside, and OffsetOutside becomes Outside.
		/// </summary>
		public override void UpdateState2()
		{
			if (!this.isLoading)
			{
				bool flag = this.allowance != this.project.GetAllowance();
				if (this.allowance != this.project.GetAllowance())
				{
					this.allowance = this.project.GetAllowance();
					this.finishAllowance = this.project.GetFinishAllowance();
				}
				if (this.millTool.GetNotes() == MillType.Plasma)
				{
					if (this.operation == DrillOperation.SpiralInside || this.operation == DrillOperation.SpiralOutside || this.operation == DrillOperation.OffsetInside)
					{
						this.operation = DrillOperation.Inside;
						flag = true;
					}
					else
					{
						if (this.operation == DrillOperation.OffsetOutside)
						{
							this.operation = DrillOperation.Outside;
							flag = true;
						}
					}
				}
				if (flag)
				{
					// Even when something changed, the rebuild depends on a stored setting that
					// defaults to true.
					if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659321), true))
					{
						this.RequestRebuild();
					}
				}
			}
			base.UpdateState2();
		}

		/// <summary>
		/// Derives lead, diameter, allowance, step and tab values from the tool only when the tool
		/// object changes. The cast throws if the current tool is not a MillTool.
		/// </summary>
		public override void UpdateState()
		{
			if (this.project != null)
			{
				if (this.project.GetCurrentTool() != null)
				{
					ToolOperation tool = this.project.GetCurrentTool();
					if (this.millTool != tool)
					{
						this.millTool = (MillTool)tool;
						this.leadLength = this.millTool.Clone();
						// A tool whose Clone() value is zero has no lead-ins, so the lead radius
						// falls back to the cutter diameter and reverse is switched off.
						if (this.millTool.Clone() == 0.0)
						{
							this.leadReverse = false;
							this.leadRadius = this.millTool.GetSafeHeight();
						}
						else
						{
							this.leadReverse = this.millTool.GetReverse();
							this.leadRadius = this.millTool.GetBaseCount();
						}
						this.toolDiameter = this.millTool.GetSafeHeight();
						this.allowance = this.millTool.GetToolKind();
						this.stepOver = this.millTool.GetLabel();
						// For example, diameter 6 with a label value of 0 gives tab width 12, tab
						// height 6 and stepOver 3.
						this.tabWidth = this.toolDiameter * 2.0;
						this.tabHeight = this.toolDiameter;
						if (this.stepOver == 0.0)
						{
							this.stepOver = this.toolDiameter / 2.0;
						}
					}
					if (!this.isLoading)
					{
						// Recomputed on every non-loading call, even when the tool is unchanged,
						// so surface height changes reach Target points.
						this.targetHeight = this.project.GetSurfaceHeight() + CurveGeometry.UnitScale;
					}
				}
			}
			base.UpdateState();
		}

		/// <summary>
		/// The point operations map onto marker states; any other value disposes the marker, so
		/// contour toolpaths show none. The project is told only when the value really changes.
		/// </summary>
		private void ApplyOperation(DrillOperation value)
		{
			if (this.marker != null)
			{
				// When no marker exists yet, nothing happens here, and CreateMarker calls this
				// method again once the marker is made.
				switch (value)
				{
				case DrillOperation.Drilling:
					this.marker.SetState(ShapeState.Drill);
					break;
				case DrillOperation.PeckDrilling:
					this.marker.SetState(ShapeState.PeckDrill);
					break;
				case DrillOperation.Tapping:
					this.marker.SetState(ShapeState.Tap);
					break;
				case DrillOperation.Boring:
					this.marker.SetState(ShapeState.Bore);
					break;
				case DrillOperation.Manual:
					this.marker.SetState(ShapeState.Manual);
					break;
				case DrillOperation.Target:
					this.marker.SetState(ShapeState.Target);
					break;
				default:
					this.marker.Dispose();
					this.marker = null;
					break;
				}
			}
			if (this.operation != value)
			{
				this.operation = value;
				if (this.project != null)
				{
					this.project.OnToolpathChanged(this);
				}
			}
		}

		/// <summary>
		/// Regenerates everything from the source shape and the current tool, logging the start and
		/// end of the rebuild. With no source or project, only the display polylines are cleared.
		/// </summary>
		protected override void RefreshAll()
		{
			if (this.polylines == null)
			{
				return;
			}
			if (this.sourceShape == null || this.project == null)
			{
				this.polylines.Clear();
				return;
			}

			object[] array = new object[1];
			array[0] = ShapeBody.JoinThree(StringDecoder.DecodeString3(1596659322), this.name, StringDecoder.DecryptString(428062961), 385, 505);
			FileLogger.Write(array);
			if (!this.isLoading)
			{
				this.project.GetGenerator().ShowProgress(this.name);
			}

			// Meshes and arrows are released before regeneration because the generators add new
			// arrows and RenderSegments adds new meshes.
			foreach (BufferSlice current in this.meshes)
			{
				this.bufferManager.ReleaseMesh(current);
			}
			this.meshes.Clear();

			foreach (ArrowShape current2 in this.arrows)
			{
				current2.Dispose();
			}
			this.arrows.Clear();

			this.UpdateState();
			// While loading, only point operations rebuild their marker. Contour polylines and
			// passes come from the stream through ReadState and are kept as they are.
			if (this.isLoading)
			{
				switch (this.operation)
				{
				case DrillOperation.Drilling:
				case DrillOperation.Tapping:
				case DrillOperation.Boring:
				case DrillOperation.Manual:
				case DrillOperation.PeckDrilling:
				case DrillOperation.Target:
					this.usesSpiral = false;
					this.CreateMarker();
					break;
				}
			}
			else
			{
				// Each contour generator appends to polylines and replaces passes, so the display
				// list is emptied first.
				this.polylines.Clear();
				switch (this.operation)
				{
				case DrillOperation.Drilling:
				case DrillOperation.Tapping:
				case DrillOperation.Boring:
				case DrillOperation.Manual:
				case DrillOperation.PeckDrilling:
				case DrillOperation.Target:
					this.usesSpiral = false;
					this.CreateMarker();
					break;
				case DrillOperation.Inside:
					this.CreateInsidePasses();
					break;
				case DrillOperation.Outside:
					this.CreateOutsidePasses();
					break;
				case DrillOperation.OffsetInside:
					this.CreatePocketPasses(true);
					break;
				case DrillOperation.OffsetOutside:
					this.CreatePocketPasses(false);
					break;
				case DrillOperation.SpiralInside:
					this.usesSpiral = true;
					this.CreateSpiralPasses(true);
					break;
				case DrillOperation.SpiralOutside:
					this.usesSpiral = true;
					this.CreateSpiralPasses(false);
					break;
				}
			}
			// RenderSegments disposes the arrows the generators made and makes one per polyline
			// that has more than one point.
			this.RenderSegments();
			if (!this.isLoading)
			{
				// Spiral operations get no overlays; for the other contour operations the overlays
				// are cleared and rebuilt against the new passes.
				if (this.operation == DrillOperation.Inside || this.operation == DrillOperation.Outside || this.operation == DrillOperation.OffsetOutside || this.operation == DrillOperation.OffsetInside)
				{
					this.ClearOverlays();
					this.UpdateOverlays();
				}
				(this.project.GetGenerator() as ToolpathGenerator).Sheets2();
				this.project.GetGenerator().HideProgress();
			}

			object[] array2 = new object[1];
			array2[0] = StringDecoder.DecodeString(1390533177);
			FileLogger.Write(array2);
		}

		/// <summary>
		/// Rebuilds meshes and arrows from polylines, forcing each path into the set winding first,
		/// and recolours the marker and overlays.
		/// </summary>
		protected override void RenderSegments()
		{
			if (this.marker != null)
			{
				this.marker.SetColor(this.isSelected ? ShapeElement.SelectedColor : this.color);
			}
			foreach (BufferSlice current in this.meshes)
			{
				this.bufferManager.ReleaseMesh(current);
			}
			this.meshes.Clear();
			foreach (ArrowShape current2 in this.arrows)
			{
				current2.Dispose();
			}
			this.arrows.Clear();
			foreach (Polyline3D current3 in this.polylines)
			{
				// An open spiral keeps its generated direction. A spiral whose first and last
				// points are equal is forced like any other closed path.
				if ((this.operation != DrillOperation.SpiralInside && this.operation != DrillOperation.SpiralOutside) || ChartModel.Point3DEquals(current3.First(), current3.Last(), 915, 1019))
				{
					if (this.clockwise)
					{
						PointListExtensions.EnsureClockwise(current3);
					}
					else
					{
						PointListExtensions.EnsureCounterClockwise(current3);
					}
				}
				// Single-point polylines get neither a mesh nor an arrow.
				if (current3.Count > 1)
				{
					this.meshes.Add(this.bufferManager.CreateMeshFromPoints(current3, this.isSelected ? ShapeElement.SelectedColor : this.color));
					this.AddDirectionArrow(current3);
				}
			}
			foreach (PathBuilder current4 in this.leadIns)
			{
				current4.SetColor(this.color);
			}
			foreach (PolygonShape current5 in this.tabs)
			{
				current5.SetColor(this.color);
			}
			foreach (RouteOverlay current6 in this.entryMarkers)
			{
				current6.SetColor(this.color);
			}
		}

		/// <summary>
		/// Pushes currentColor to every mesh, arrow, overlay and the marker before the base class
		/// runs.
		/// </summary>
		protected override void UpdateColors()
		{
			foreach (BufferSlice current in this.meshes)
			{
				this.bufferManager.SetVertexColor(current, this.currentColor);
			}
			foreach (ArrowShape current2 in this.arrows)
			{
				current2.SetColor(this.currentColor);
			}
			foreach (PathBuilder current3 in this.leadIns)
			{
				current3.SetColor(this.currentColor);
			}
			foreach (PolygonShape current4 in this.tabs)
			{
				current4.SetColor(this.currentColor);
			}
			foreach (RouteOverlay current5 in this.entryMarkers)
			{
				current5.SetColor(this.currentColor);
			}
			if (this.marker != null)
			{
				this.marker.SetColor(this.currentColor);
			}

			base.UpdateColors();
		}

		/// <summary>
		/// Puts the arrow on the middle segment of the path. With 8 points, i = 3 and num = 4, so
		/// the arrow runs from the midpoint of points 3–4 to point 4. With 2 points the segment is
		/// 0–1.
		/// </summary>
		private void AddDirectionArrow(Polyline3D polyline)
		{
			if (polyline != null)
			{
				if (polyline.Count > 1)
				{
					int i = polyline.Count / 2 - 1;
					int num = i + 1;
					if (i < 0)
					{
						i = 0;
					}
					if (num >= polyline.Count)
					{
						i--;
					}
					num = i + 1;
					// The winding is forced here too, because generators call this before
					// RenderSegments has run, and the arrow must point the way the path runs.
					if ((this.operation != DrillOperation.SpiralInside && this.operation != DrillOperation.SpiralOutside) || ChartModel.Point3DEquals(polyline.First(), polyline.Last(), 215, 191))
					{
						if (this.clockwise)
						{
							PointListExtensions.EnsureClockwise(polyline);
						}
						else
						{
							PointListExtensions.EnsureCounterClockwise(polyline);
						}
					}
					// A failure to build the arrow is logged and does not stop the toolpath build.
					try
					{
						this.arrows.Add(new ArrowShape(Point3DExtensions.Midpoint(polyline[i], polyline[num]), polyline[num], this.isSelected ? ShapeElement.SelectedColor : this.color, this.bufferManager));
					}
					catch (Exception ex)
					{
						object[] array = new object[1];
						array[0] = AxisBuffer.GetExceptionMessage(ex, 294, 346);
						FileLogger.Write(array);
					}
				}
			}
		}

		private void AddPolyline(Polyline3D polyline, bool addArrow = true)
		{
			this.polylines.Add(polyline);
			if (addArrow)
			{
				this.AddDirectionArrow(polyline);
			}
		}

		/// <summary>
		/// Samples a circle of the given radius around the BallNode centre at Z = 0 and appends it
		/// to the display list. The polyline is returned so the pocket code can remember its first
		/// and last rings.
		/// </summary>
		private Polyline3D AddCircle(double radius, bool addArrow = true)
		{
			BallNode ball = (BallNode)this.sourceShape;
			Point3D center = ball.GetCenter();
			double centerX = ScriptPanel2.ReadPointX(ref center, 356, 321);
			List<double[]> list = CurveGeometry.SampleArcCircle(centerX, PropertyEditorWindow.ReadPointY(ref center, 501, 453), radius, 0.5);
			Polyline3D result = new Polyline3D();
			foreach (double[] current in list)
			{
				result.Add(new Point3D(current[0], current[1], 0.0));
			}
			this.AddPolyline(result, addArrow);
			return result;
		}

		/// <summary>
		/// Called only for point operations, which ApplyOperation maps to a marker state, so the
		/// marker still exists when it is coloured.
		/// </summary>
		private void CreateMarker()
		{
			this.ClearContours();
			Point3D point = this.sourceShape.GetPointSet().First();
			if (this.sourceShape.GetAnchor() == ShapeKind.Arc)
			{
				point = this.sourceShape.GetPointSet()[1];
			}
			// The marker is recreated only when it is missing or its origin differs from the drill
			// point; otherwise it is reused.
			if (this.marker == null || ItemEditorWindow.PointsDiffer(this.marker.Origin(), point, 65, 53))
			{
				if (this.marker != null)
					this.marker.Dispose();
				this.marker = new GeometricShape(point, this.isSelected ? ShapeElement.SelectedColor : this.color, this.bufferManager);
			}
			this.ApplyOperation(this.operation);
			this.marker.SetColor(this.isSelected ? ShapeElement.SelectedColor : this.color);
		}

		/// <summary>
		/// Tool direction Clockwise gives clockwise, CounterClockwise gives counter-clockwise, and
		/// any other setting keeps the current value. With an allowance, a rough ring comes first
		/// and the finish ring second, so finishPassIndex is 1.
		/// </summary>
		private void CreateInsidePasses()
		{
			if (this.millTool.GetIsActive() == LayoutKind.Clockwise)
			{
				this.clockwise = true;
			}
			else
			{
				if (this.millTool.GetIsActive() == LayoutKind.CounterClockwise)
				{
					this.clockwise = false;
				}
			}
			this.toolDiameter = this.millTool.GetSafeHeight();
			BallNode ball = (BallNode)this.sourceShape;
			this.passes.Clear();
			Point3D center = ball.GetCenter();
			double num = 0.0;
			// For radius 10, diameter 4 and allowance 0.5, the rough ring is at 10 - 2 - 0.5 = 7.5
			// and the finish ring at 8.
			if (this.allowance > 0.0)
			{
				num = ball.GetRadius() - this.millTool.GetSafeHeight() / 2.0 - this.allowance;
				this.AddCircle(num, true);
				Polygon2 polygon = new Polygon2();
				this.passes.Add(polygon);
				// The arc starts and ends at (cx + r, cy) around the centre, so one segment makes
				// a full circle.
				polygon.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 570, 543) + num, PropertyEditorWindow.ReadPointY(ref center, 929, 913), 0.0, ScriptPanel2.ReadPointX(ref center, 142, 171), PropertyEditorWindow.ReadPointY(ref center, 420, 404), 0.0, ScriptPanel2.ReadPointX(ref center, 113, 84) + num, PropertyEditorWindow.ReadPointY(ref center, 595, 611), 0.0, this.clockwise, null));
				polygon.IsClosed(true);
				this.finishPassIndex = 1;
			}
			num = ball.GetRadius() - this.millTool.GetSafeHeight() / 2.0;
			this.AddCircle(num, true);
			Polygon2 polygon2 = new Polygon2();
			this.passes.Add(polygon2);
			polygon2.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 599, 626) + num, PropertyEditorWindow.ReadPointY(ref center, 959, 911), 0.0, ScriptPanel2.ReadPointX(ref center, 85, 112), center.Y, 0.0, center.X + num, center.Y, 0.0, this.clockwise, null));
			polygon2.IsClosed(true);
		}

		/// <summary>
		/// The tool direction is inverted compared with the inside case, and the rings are marked
		/// open with IsClosed(false).
		/// </summary>
		private void CreateOutsidePasses()
		{
			if (this.millTool.GetIsActive() == LayoutKind.Clockwise)
			{
				this.clockwise = false;
			}
			else
			{
				if (this.millTool.GetIsActive() == LayoutKind.CounterClockwise)
				{
					this.clockwise = true;
				}
			}
			this.ClearContours();
			BallNode ball = (BallNode)this.sourceShape;
			this.passes.Clear();
			Point3D center = ball.GetCenter();
			double num = 0.0;
			// For radius 10, diameter 4 and allowance 0.5, the rough ring is at 10 + 2 + 0.5 =
			// 12.5 and the finish ring at 12.
			if (this.allowance > 0.0)
			{
				num = ball.GetRadius() + this.millTool.GetSafeHeight() / 2.0 + this.allowance;
				this.AddCircle(num, true);
				Polygon2 polygon = new Polygon2();
				this.passes.Add(polygon);
				polygon.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 478, 507) + num, PropertyEditorWindow.ReadPointY(ref center, 161, 145), 0.0, ScriptPanel2.ReadPointX(ref center, 515, 550), PropertyEditorWindow.ReadPointY(ref center, 814, 798), 0.0, ScriptPanel2.ReadPointX(ref center, 815, 778) + num, PropertyEditorWindow.ReadPointY(ref center, 832, 880), 0.0, this.clockwise, null));
				polygon.IsClosed(false);
				this.finishPassIndex = 1;
			}
			num = ball.GetRadius() + this.millTool.GetSafeHeight() / 2.0;
			this.AddCircle(num, true);
			Polygon2 polygon2 = new Polygon2();
			this.passes.Add(polygon2);
			polygon2.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 1018, 991) + num, PropertyEditorWindow.ReadPointY(ref center, 451, 499), 0.0, ScriptPanel2.ReadPointX(ref center, 663, 690), center.Y, 0.0, center.X + num, center.Y, 0.0, this.clockwise, null));
			polygon2.IsClosed(false);
		}

		/// <summary>
		/// Lays concentric full-circle rings from the edge inward. The first step is stepOver and
		/// later steps are maxStep, which is the tool's label value, or the tool radius when that
		/// is zero, capped at the diameter.
		/// </summary>
		private void CreatePocketPasses(bool inside = true)
		{
			// A Default tool direction leaves clockwise unchanged, even for inside pockets.
			// Otherwise the tool direction is used and inverted for inside.
			if (this.millTool.GetIsActive() != LayoutKind.Default)
			{
				if (this.millTool.GetIsActive() == LayoutKind.Clockwise)
				{
					this.clockwise = true;
				}
				else
				{
					if (this.millTool.GetIsActive() == LayoutKind.CounterClockwise)
					{
						this.clockwise = false;
					}
				}
				if (inside)
				{
					this.clockwise = !this.clockwise;
				}
			}
			this.passes.Clear();
			BallNode ball = (BallNode)this.sourceShape;
			Point3D center = ball.GetCenter();
			double radius = ball.GetRadius();
			double toolRadius = this.millTool.GetSafeHeight() / 2.0;
			double maxStep = this.millTool.GetLabel();
			this.toolDiameter = this.millTool.GetSafeHeight();
			if (maxStep == 0.0)
			{
				maxStep = toolRadius;
			}
			if (maxStep > this.millTool.GetSafeHeight())
			{
				maxStep = this.millTool.GetSafeHeight();
			}

			Polyline3D firstCircle = null;
			Polyline3D lastCircle = null;
			// limit is the smallest radius a ring may have before the clamp below. Inside pockets
			// with both a core and an allowance add the allowance to it.
			double step = this.stepOver;
			double limit = this.coreRadius;
			if (this.allowance > 0.0)
			{
				if (inside)
				{
					if (this.coreRadius > 0.0)
					{
						limit += this.allowance;
					}
				}
				else
				{
					// With an allowance, outside pockets first add the finish ring at radius -
					// toolRadius. radius is then reset so that the first loop ring lands at
					// finishRadius - allowance.
					double finishRadius = radius - toolRadius;
					lastCircle = this.AddCircle(radius - toolRadius, false);
					Polygon2 finishPass = new Polygon2();
					this.passes.Add(finishPass);
					finishPass.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 76, 105) + finishRadius, PropertyEditorWindow.ReadPointY(ref center, 802, 786), 0.0, ScriptPanel2.ReadPointX(ref center, 832, 869), PropertyEditorWindow.ReadPointY(ref center, 292, 276), 0.0, ScriptPanel2.ReadPointX(ref center, 710, 739) + finishRadius, PropertyEditorWindow.ReadPointY(ref center, 239, 223), 0.0, this.clockwise, null));
					finishPass.IsClosed(true);
					step = maxStep;
					radius = finishRadius - this.allowance + step;
					if (firstCircle == null)
					{
						firstCircle = lastCircle;
					}
				}
			}
			// A ring is added only if another full step would still leave at least one step above
			// limit. For radius 10, stepOver 2, maxStep 3 and limit 0 this gives rings 8 and 5,
			// and the clamp below adds 3.
			while (radius > step + limit && radius - step >= step + limit)
			{
				radius -= step;
				lastCircle = this.AddCircle(radius, false);
				Polygon2 pass = new Polygon2();
				this.passes.Add(pass);
				pass.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 686, 651) + radius, PropertyEditorWindow.ReadPointY(ref center, 343, 359), 0.0, ScriptPanel2.ReadPointX(ref center, 560, 533), PropertyEditorWindow.ReadPointY(ref center, 874, 858), 0.0, ScriptPanel2.ReadPointX(ref center, 562, 535) + radius, PropertyEditorWindow.ReadPointY(ref center, 570, 522), 0.0, this.clockwise, null));
				pass.IsClosed(true);
				if (firstCircle == null)
				{
					firstCircle = lastCircle;
				}
				step = maxStep;
			}
			// The last ring is clamped to step + limit, so the innermost ring sits exactly one
			// step above the limit.
			if (radius > step + limit)
			{
				radius = step + limit;
				lastCircle = this.AddCircle(radius, false);
				Polygon2 lastPass = new Polygon2();
				this.passes.Add(lastPass);
				lastPass.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 62, 27) + radius, PropertyEditorWindow.ReadPointY(ref center, 621, 605), 0.0, ScriptPanel2.ReadPointX(ref center, 832, 869), PropertyEditorWindow.ReadPointY(ref center, 924, 940), 0.0, ScriptPanel2.ReadPointX(ref center, 290, 263) + radius, PropertyEditorWindow.ReadPointY(ref center, 677, 661), 0.0, this.clockwise, null));
				lastPass.IsClosed(true);
				if (firstCircle == null)
				{
					firstCircle = lastCircle;
				}
			}
			// The core ring keeps the cutter edge at coreRadius.
			if (inside && this.coreRadius > 0.0 && this.allowance > 0.0)
			{
				radius = this.coreRadius + toolRadius;
				lastCircle = this.AddCircle(radius, false);
				Polygon2 corePass = new Polygon2();
				this.passes.Add(corePass);
				corePass.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref center, 280, 317) + radius, PropertyEditorWindow.ReadPointY(ref center, 690, 642), 0.0, center.X, center.Y, 0.0, center.X + radius, center.Y, 0.0, this.clockwise, null));
				corePass.IsClosed(true);
				if (firstCircle == null)
				{
					firstCircle = lastCircle;
				}
			}
			// Outside pockets reverse the pass order, so the finish ring added first is cut last.
			if (inside)
			{
				this.AddDirectionArrow(firstCircle);
			}
			else
			{
				this.AddDirectionArrow(lastCircle);
				this.passes.Reverse();
			}
			// With an allowance, the final pass is the finish pass.
			if (this.allowance > 0.0)
			{
				this.finishPassIndex = this.passes.Count - 1;
			}
		}

		/// <summary>
		/// Builds one spiral between the centre and radius - stepOver, then adds a closing full
		/// circle. For outside with an allowance, a separate finish circle is added and
		/// finishPassIndex becomes 1.
		/// </summary>
		private void CreateSpiralPasses(bool inside = true)
		{
			if (this.millTool.GetIsActive() != LayoutKind.Default)
			{
				if (this.millTool.GetIsActive() == LayoutKind.Clockwise)
				{
					this.clockwise = true;
				}
				else
				{
					if (this.millTool.GetIsActive() == LayoutKind.CounterClockwise)
					{
						this.clockwise = false;
					}
				}
				if (inside)
				{
					this.clockwise = !this.clockwise;
				}
			}
			this.ClearContours();
			BallNode ball = (BallNode)this.sourceShape;
			Point3D center = ball.GetCenter();
			double radius = ball.GetRadius();
			double offset = this.stepOver;
			double pitch = this.millTool.GetLabel();
			// pitch follows the same rule as maxStep in the pocket code, except that its zero
			// fallback is stepOver.
			if (pitch == 0.0)
			{
				pitch = offset;
			}
			if (pitch > this.millTool.GetSafeHeight())
			{
				pitch = this.millTool.GetSafeHeight();
			}
			// The generated points are offsets from the centre; the spiral polyline starts at the
			// centre itself.
			List<double[]> points = CurveGeometry.GenerateCirclePoints(pitch, ball.GetRadius() - offset, this.spiralTolerance, false);
			Polyline3D spiral = new Polyline3D();
			spiral.Add(ball.GetCenter());
			Point3D previous = ball.GetCenter();
			// When inside differs from clockwise, the X offsets are mirrored, which reverses the
			// spiral's winding.
			if (inside == this.clockwise)
			{
				foreach (double[] current in points)
				{
					Point3D point = new Point3D(ScriptPanel2.ReadPointX(ref center, 37, 0) + current[0], PropertyEditorWindow.ReadPointY(ref center, 291, 275) + current[1], 0.0);
					// Points closer than MinimumPointSpacing to the last kept point are dropped.
					if (Point3DExtensions.Distance3D(previous, point) > ShapeElement.MinimumPointSpacing)
					{
						spiral.Add(point);
						previous = point;
					}
				}
			}
			else
			{
				foreach (double[] current2 in points)
				{
					Point3D point2 = new Point3D(ScriptPanel2.ReadPointX(ref center, 494, 459) - current2[0], PropertyEditorWindow.ReadPointY(ref center, 1014, 966) + current2[1], 0.0);
					if (Point3DExtensions.Distance3D(previous, point2) > ShapeElement.MinimumPointSpacing)
					{
						spiral.Add(point2);
						previous = point2;
					}
				}
			}
			// Inside spirals are reversed so they run from the outer end into the centre.
			if (inside)
			{
				spiral.Reverse();
			}
			double limit = radius - offset;
			// An outside spiral with an allowance is trimmed to radius - stepOver - allowance. The
			// i-- keeps the index on the element that shifts down after each removal.
			if (!inside && this.allowance > 0.0)
			{
				limit -= this.allowance;
				for (int i = 0; i < spiral.Count; i++)
				{
					if (Point3DExtensions.Distance3D(spiral[i], ball.GetCenter()) > limit)
					{
						spiral.RemoveAt(i--);
					}
				}
			}
			// A deep copy goes to the display list because the spiral is copied again into the
			// pass below.
			this.AddPolyline(spiral.DeepCopy(), true);
			this.AddCircle(limit, true);
			this.passes.Clear();
			Polygon2 pass = new Polygon2();
			pass.AppendPoints(spiral.DeepCopy(), null);
			this.passes.Add(pass);
			// Inside spirals start with a full circle at the spiral's first point, inserted before
			// the spiral. Outside spirals end with a full circle at its last point.
			if (inside)
			{
				Point3D start = spiral.First();
				pass.Insert(0, new ArcSegment(ScriptPanel2.ReadPointX(ref start, 893, 856), PropertyEditorWindow.ReadPointY(ref start, 216, 232), 0.0, ScriptPanel2.ReadPointX(ref center, 695, 658), PropertyEditorWindow.ReadPointY(ref center, 209, 225), 0.0, ScriptPanel2.ReadPointX(ref start, 213, 240), PropertyEditorWindow.ReadPointY(ref start, 436, 388), 0.0, this.clockwise, null));
				return;
			}
			Point3D end = spiral.Last();
			pass.Add(new ArcSegment(ScriptPanel2.ReadPointX(ref end, 577, 612), PropertyEditorWindow.ReadPointY(ref end, 921, 937), 0.0, ScriptPanel2.ReadPointX(ref center, 788, 817), PropertyEditorWindow.ReadPointY(ref center, 654, 702), 0.0, ScriptPanel2.ReadPointX(ref end, 280, 317), PropertyEditorWindow.ReadPointY(ref end, 723, 739), 0.0, this.clockwise, null));
			if (this.allowance > 0.0)
			{
				// The finish circle starts at radius - stepOver on the bearing of the spiral end.
				// For radius 10, stepOver 2 and allowance 0.5, the spiral stops at 7.5 and the
				// finish circle runs at 8.
				Point3D finishPoint = Point3DExtensions.OffsetByPolar(ball.GetCenter(), Point3DExtensions.Bearing(ball.GetCenter(), end), radius - offset);
				Polygon2 finishPass = new Polygon2();
				finishPass.Add(new ArcSegment(finishPoint.X, finishPoint.Y, 0.0, center.X, center.Y, 0.0, finishPoint.X, finishPoint.Y, 0.0, this.clockwise, null));
				this.passes.Add(finishPass);
				this.AddCircle(ball.GetRadius() - offset, true);
				this.finishPassIndex = 1;
			}
		}

		/// <summary>
		/// Entry markers are used only when there are no lead-ins and the operation is one of the
		/// four ring operations; in every other case they are cleared.
		/// </summary>
		private void UpdateEntryMarkers()
		{
			if (this.leadLength == 0.0)
			{
				if (this.operation == DrillOperation.Outside || this.operation == DrillOperation.Inside || this.operation == DrillOperation.OffsetOutside || this.operation == DrillOperation.OffsetInside)
				{
					this.entryMarkers = this.CreateRouteOverlays(this.entryMarkers, this.passes);
					return;
				}
			}
			this.ClearBosses();
		}

		private void UpdateLeadIns()
		{
			if (this.leadLength > 0.0)
			{
				// The flag is false only for Outside.
				bool flag = this.operation != DrillOperation.Outside;
				this.leadIns = this.CreateLeadIns(this.leadIns, this.passes, this.leadLength, this.leadRadius, flag, this.leadReverse);
			}
			else
			{
				this.ClearContours();
			}
		}

		private void UpdateTabs()
		{
			if (this.tabCount > 0)
			{
				this.tabs = this.CreateTabs(this.tabs, this.passes, this.tabCount, this.tabWidth, this.toolDiameter);
				return;
			}
			this.ClearIslands();
		}

		/// <summary>
		/// Lead-ins are updated before entry markers, because entry markers are only built when
		/// leadLength is zero; tabs come last.
		/// </summary>
		private void UpdateOverlays()
		{
			this.UpdateLeadIns();
			this.UpdateEntryMarkers();
			this.UpdateTabs();
			(this.project.GetGenerator() as ToolpathGenerator).Sheets2();
		}

		/// <summary>
		/// Properties 6 and 7 (tab width and height) are added when tabs exist, and 4 and 5 (lead
		/// reverse and radius) when lead-ins exist, ahead of the base order.
		/// </summary>
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (this.tabCount > 0)
			{
				list.AddRange(new int[]{6, 7});
			}
			if (this.leadLength > 0.0)
			{
				list.AddRange(new int[]{4, 5});
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		/// <summary>
		/// Index 0 returns the operation choices as translated labels: the current operation first,
		/// then Manual, drilling variants only for non-plasma tools, Target, and the circle
		/// operations only when the source is a Circle. Other indexes up to 12 return fields, and
		/// any higher index goes unchanged to the base.
		/// </summary>
		public override object GetPropertyValue(int index)
		{
			// Without a source shape, every index returns null, including the base's.
			if (this.sourceShape == null)
			{
				return null;
			}
			switch (index)
			{
			case 0:
				{
					List<string> result = new List<string>();
					result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString4(1188681535), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(this.operation, 749, 663), 397, 488), 539, 531)));
					result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString3(871140345), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Manual, 415, 485), 564, 593), 706, 714)));
					if (this.millTool.GetNotes() != MillType.Plasma)
					{
						result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString3(871140345), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Drilling, 914, 1000), 525, 616), 154, 146)));
						result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString(428062966), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.PeckDrilling, 738, 664), 784, 885), 626, 634)));
						result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.ResolveCachedString(1265197055), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Tapping, 809, 851), 308, 337), 841, 833)));
						result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString4(978987006), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Boring, 423, 477), 494, 395), 568, 560)));
					}
					result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString2(417595599), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Target, 477, 423), 129, 228), 123, 115)));
					if (this.sourceShape.GetAnchor() == ShapeKind.Circle)
					{
						result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString2(417595599), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Inside, 296, 338), 665, 764), 805, 813)));
						result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659323), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Outside, 432, 458), 340, 305), 109, 101)));
						if (this.millTool.GetNotes() != MillType.Plasma)
						{
							result.Add(DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString3(871140345), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.OffsetInside, 667, 737), 11, 110), 458, 450)));
							result.Add(DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062966) + DrillOperation.OffsetOutside.ToString().ToUpper()));
							result.Add(DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822720) + DrillOperation.SpiralInside.ToString().ToUpper()));
							result.Add(DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533176) + DrillOperation.SpiralOutside.ToString().ToUpper()));
						}
					}
					return result.ToArray();
				}
			case 1:
				return this.clockwise;
			case 2:
				return this.leadLength;
			case 3:
				return this.tabCount;
			case 4:
				return this.leadReverse;
			case 5:
				return this.leadRadius;
			case 6:
				return this.tabWidth;
			case 7:
				return this.tabHeight;
			case 8:
				return this.coreRadius;
			case 9:
				return this.targetHeight;
			case 10:
				return this.ready;
			case 11:
				return this.stepOver;
			case 12:
				return this.spiralTolerance;
			}
			return base.GetPropertyValue(index);
		}

		/// <summary>
		/// Names for indexes 0–12 line up with GetPropertyValue and SetProperty; any other index
		/// goes to the base.
		/// </summary>
		public override string GetPropertyName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString2(417595598);
			case 1:
				return StringDecoder.ResolveCachedString(1265197052);
			case 2:
				return StringDecoder.DecodeString3(1596659324);
			case 3:
				return StringDecoder.DecodeString4(978987005);
			case 4:
				return StringDecoder.DecryptString4(1188681534);
			case 5:
				return StringDecoder.DecodeString2(417595585);
			case 6:
				return StringDecoder.ResolveCachedString(1265197053);
			case 7:
				return StringDecoder.DecodeString3(1596659325);
			case 8:
				return StringDecoder.DecodeString4(978987004);
			case 9:
				return StringDecoder.DecryptString4(1188681521);
			case 10:
				return StringDecoder.DecodeString2(417595584);
			case 11:
				return StringDecoder.ResolveCachedString(1265197042);
			case 12:
				return StringDecoder.DecodeString3(1596659326);
			}
			return base.GetPropertyName(index);
		}

		/// <summary>
		/// The 13 own properties take indexes 0–12, ahead of the base's properties.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 13 + base.GetPropertyCount();
		}

		/// <summary>
		/// Applies a property edit. Some cases request a full rebuild, some only rebuild the
		/// overlays on the current passes, and some only store the value.
		/// </summary>
		public override bool SetProperty(int index, object value)
		{
			switch (index)
			{
			case 0:
				{
					// The value is an array whose element 0 is compared with each operation's
					// translated label. Text that matches none leaves the operation unchanged, but
					// the overlays are still cleared and a rebuild requested.
					string text = (string)ApplicationHelpers.GetArrayValue((Array)value, 0, 377, 375);
					if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString3(871140345), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Drilling, 957, 967), 266, 367), 256, 264)), 768, 874))
					{
						this.ApplyOperation(DrillOperation.Drilling);
					}
					else
					{
						if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659323), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.PeckDrilling, 617, 531), 353, 260), 824, 816)), 130, 232))
						{
							this.ApplyOperation(DrillOperation.PeckDrilling);
						}
						else
						{
							if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeText(1401822720), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Manual, 527, 629), 323, 294), 935, 943)), 423, 461))
							{
								this.ApplyOperation(DrillOperation.Manual);
							}
							else
							{
								if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString4(978987006), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Tapping, 183, 205), 4, 97), 27, 19)), 495, 389))
								{
									this.ApplyOperation(DrillOperation.Tapping);
								}
								else
								{
									if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString2(920046914), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Boring, 415, 485), 439, 466), 879, 871)), 747, 641))
									{
										this.ApplyOperation(DrillOperation.Boring);
									}
									else
									{
										if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString2(417595599), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Inside, 358, 284), 279, 370), 665, 657)), 934, 972))
										{
											this.ApplyOperation(DrillOperation.Inside);
										}
										else
										{
											if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString3(871140345), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Outside, 452, 446), 756, 657), 757, 765)), 1007, 901))
											{
												this.ApplyOperation(DrillOperation.Outside);
											}
											else
											{
												if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659323), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.OffsetInside, 223, 165), 596, 561), 246, 254)), 514, 616))
												{
													this.ApplyOperation(DrillOperation.OffsetInside);
												}
												else
												{
													if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString(428062966), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.OffsetOutside, 719, 693), 360, 269), 850, 858)), 359, 269))
													{
														this.ApplyOperation(DrillOperation.OffsetOutside);
													}
													else
													{
														if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecryptString4(1188681535), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.SpiralInside, 552, 594), 563, 598), 224, 232)), 69, 47))
														{
															this.ApplyOperation(DrillOperation.SpiralInside);
														}
														else
														{
															if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.DecodeText(1401822720), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.SpiralOutside, 694, 716), 438, 467), 974, 966)), 829, 855))
															{
																this.ApplyOperation(DrillOperation.SpiralOutside);
															}
															else
															{
																if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(PageEnumerator.JoinText(StringDecoder.ResolveCachedString(1265197055), Facet.ToUpperText(ChangeNotifyingCollection.ItemToString(DrillOperation.Target, 212, 174), 897, 996), 481, 489)), 801, 843))
																{
																	this.ApplyOperation(DrillOperation.Target);
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					this.ClearOverlays();
					this.RequestRebuild();
					return false;
				}
			case 1:
				this.clockwise = (bool)value;
				this.RequestRebuild();
				return true;
			case 2:
				{
					// A changed lead length redraws and rebuilds the overlays at once over the
					// existing passes, without regenerating the rings.
					double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.leadLength), 404, 448);
					if (num != this.leadLength)
					{
						// When lead-ins go from off to on and the tool's Clone() value is zero,
						// the lead radius starts at the cutter diameter.
						if (this.leadLength == 0.0 && this.millTool.Clone() == 0.0)
						{
							this.leadRadius = this.millTool.GetSafeHeight();
						}
						this.leadLength = num;
						this.ClearContours();
						this.RenderSegments();
						this.UpdateOverlays();
					}
					return false;
				}
			case 3:
				{
					int num2 = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, this.tabCount), 869, 851);
					if (num2 != this.tabCount)
					{
						this.tabCount = num2;
						// Zero tab sizes default from the diameter, for example diameter 6 gives
						// width 12 and height 6.
						if (this.tabWidth == 0.0)
						{
							this.tabWidth = this.toolDiameter * 2.0;
						}
						if (this.tabHeight == 0.0)
						{
							this.tabHeight = this.toolDiameter;
						}
						this.ClearIslands();
						this.RequestRebuild();
					}
					return false;
				}
			case 4:
				this.leadReverse = (bool)value;
				this.ClearContours();
				this.RequestRebuild();
				return true;
			case 5:
				{
					double num = Math.Abs(ValueConverter.ToDouble(value, this.leadRadius));
					if (num != this.leadRadius)
					{
						this.leadRadius = num;
						this.ClearContours();
						this.RenderSegments();
						this.UpdateOverlays();
					}
					return false;
				}
			case 6:
				{
					double num = Math.Abs(ValueConverter.ToDouble(value, this.tabWidth));
					if (num != this.tabWidth)
					{
						this.tabWidth = num;
						this.ClearIslands();
						this.RenderSegments();
						this.UpdateOverlays();
					}
					return true;
				}
			case 7:
				{
					double num = Math.Abs(ValueConverter.ToDouble(value, this.tabHeight));
					if (num != this.tabHeight)
					{
						// Zero is ignored. Height is only read by BuildPasses, so nothing is
						// redrawn.
						if (num > 0.0)
						{
							this.tabHeight = num;
						}
					}
					return true;
				}
			case 8:
				{
					double num = Math.Abs(ValueConverter.ToDouble(value, this.coreRadius));
					if (num != this.coreRadius)
					{
						this.coreRadius = num;
						this.RequestRebuild();
					}
					return true;
				}
			case 9:
				{
					// Stored without a rebuild; ClearMarkers reads it whenever the Target point is
					// asked for.
					double num = Math.Abs(ValueConverter.ToDouble(value, this.targetHeight));
					if (num != this.targetHeight)
					{
						this.targetHeight = num;
					}
					return true;
				}
			case 10:
				this.ready = (bool)value;
				return true;
			case 11:
				{
					double num = Math.Abs(ValueConverter.ToDouble(value, this.stepOver));
					if (num != this.stepOver)
					{
						this.stepOver = num;
						this.RequestRebuild();
					}
					return false;
				}
			case 12:
				{
					double num = Math.Abs(ValueConverter.ToDouble(value, this.spiralTolerance));
					if (num != this.spiralTolerance)
					{
						this.spiralTolerance = num;
						this.RequestRebuild();
					}
					return false;
				}
			}
			return base.SetProperty(index, value);
		}

		/// <summary>
		/// Reads one keyed record and ignores unknown keys. The colour reset at the end runs on
		/// every call, including calls with a null key.
		/// </summary>
		protected override void ReadState(BinaryReader reader, string key, Document2 document)
		{
			if (key != null)
			{
				if (DrillToolpath.stateKeys == null)
				{
					Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
					dictionary.Add(StringDecoder.DecodeString2(417595587), 0);
					dictionary.Add(StringDecoder.DecodeString3(1596659255), 1);
					dictionary.Add(StringDecoder.DecryptString4(1188681520), 2);
					dictionary.Add(StringDecoder.ResolveCachedString(1265197003), 3);
					dictionary.Add(StringDecoder.DecodeString4(978986927), 4);
					dictionary.Add(StringDecoder.DecodeString2(417595586), 5);
					dictionary.Add(StringDecoder.DecodeString3(1596659327), 6);
					dictionary.Add(StringDecoder.DecryptString4(1188681523), 7);
					dictionary.Add(StringDecoder.ResolveCachedString(1265197018), 8);
					dictionary.Add(StringDecoder.DecodeString4(978986979), 9);
					dictionary.Add(StringDecoder.DecryptString3(871140344), 10);
					dictionary.Add(StringDecoder.DecryptString4(1188681522), 11);
					dictionary.Add(StringDecoder.DecodeString(1390533179), 12);
					dictionary.Add(StringDecoder.DecodeString2(417595589), 13);
					dictionary.Add(StringDecoder.DecryptString(428062967), 14);
					dictionary.Add(StringDecoder.ResolveCachedString(1265197043), 15);
					dictionary.Add(StringDecoder.DecryptString2(920046925), 16);
					dictionary.Add(StringDecoder.DecodeString3(1596659312), 17);
					DrillToolpath.stateKeys = dictionary;
				}
				int index;
				if (DrillToolpath.stateKeys.TryGetValue(key, out index))
				{
					switch (index)
					{
					case 0:
						this.operation = (DrillOperation)MainWindow2.ReadInt(reader, 717, 743);
						break;
					case 1:
						this.peckDepth = ValueChangedArgs.ReadDoubleValue(reader, 227, 153);
						break;
					case 2:
						this.dwellTime = ValueChangedArgs.ReadDoubleValue(reader, 156, 230);
						break;
					case 3:
						this.retractOffset = ValueChangedArgs.ReadDoubleValue(reader, 734, 676);
						break;
					case 4:
						this.clockwise = SceneElement.ReadFlag(reader, 19, 58);
						break;
					case 5:
						this.ready = SceneElement.ReadFlag(reader, 678, 655);
						break;
					case 6:
						this.targetHeight = ValueChangedArgs.ReadDoubleValue(reader, 625, 523);
						break;
					case 7:
						this.stepOver = ValueChangedArgs.ReadDoubleValue(reader, 346, 288);
						break;
					case 8:
						this.spiralTolerance = ValueChangedArgs.ReadDoubleValue(reader, 315, 321);
						break;
					case 9:
						this.allowance = ValueChangedArgs.ReadDoubleValue(reader, 885, 783);
						break;
					case 10:
						this.finishAllowance = ValueChangedArgs.ReadDoubleValue(reader, 619, 529);
						break;
					case 11:
						{
							int num3 = MainWindow2.ReadInt(reader, 840, 866);
							// The id is resolved through the generator's document. SetSourceShape
							// hooks the canvas handlers and requests a rebuild only if isLoading
							// is false.
							this.SetSourceShape(this.project.GetGenerator().GetDocument().GetShapes().FindById(num3));
							break;
						}
					case 12:
						// Lists read from the stream replace the current lists rather than
						// extending them.
						this.polylines = new List<Polyline3D>();
						PolylineExtensions.ReadPolylines(this.polylines, reader);
						break;
					case 13:
						this.passes = new List<Polygon2>();
						MeshExtensions.ReadItems(this.passes, reader);
						break;
					case 14:
						this.finishPassIndex = MainWindow2.ReadInt(reader, 930, 904);
						break;
					case 15:
						{
							int num4 = MainWindow2.ReadInt(reader, 954, 912);
							// Shared lead settings come once, followed by one record per lead-in.
							// Lead-in n is tied to passes[n], so passes must already be read and
							// must hold at least that many entries.
							if (num4 > 0)
							{
								this.leadLength = ValueChangedArgs.ReadDoubleValue(reader, 76, 54);
								this.leadReverse = SceneElement.ReadFlag(reader, 420, 397);
								this.leadRadius = ValueChangedArgs.ReadDoubleValue(reader, 727, 685);
								this.toolDiameter = ValueChangedArgs.ReadDoubleValue(reader, 846, 820);
								for (int num5 = 0; num5 < num4; num5++)
								{
									PathBuilder leadIn = new PathBuilder(this.bufferManager);
									leadIn.SetSegments(this.passes[num5]);
									leadIn.Load(reader);
									this.leadIns.Add(leadIn);
									leadIn.SetTag(this);
									this.project.GetOverlays().Add(leadIn);
								}
							}
							break;
						}
					case 16:
						{
							int num4 = MainWindow2.ReadInt(reader, 177, 155);
							if (num4 > 0)
							{
								this.tabCount = MainWindow2.ReadInt(reader, 691, 665);
								this.tabWidth = ValueChangedArgs.ReadDoubleValue(reader, 966, 956);
								this.tabHeight = ValueChangedArgs.ReadDoubleValue(reader, 876, 790);
								for (int num5 = 0; num5 < num4; num5++)
								{
									PolygonShape tab = new PolygonShape(this.bufferManager);
									tab.Load(reader);
									// Each tab finds its pass through the DragIndex stored in its
									// own record, not through its position in the list.
									tab.Segments(this.passes[tab.DragIndex()]);
									this.tabs.Add(tab);
									((ChartElement)tab).SetTag(this);
									this.project.GetOverlays().Add((ChartElement)tab);
								}
							}
							break;
						}
					case 17:
						{
							// Entry marker n is tied to passes[n] before its state is loaded.
							int num4 = reader.ReadInt32();
							for (int num5 = 0; num5 < num4; num5++)
							{
								RouteOverlay entryMarker = new RouteOverlay(this.bufferManager);
								entryMarker.Route = this.passes[num5];
								entryMarker.LoadState(reader);
								this.entryMarkers.Add(entryMarker);
								entryMarker.SetTag(this);
								this.project.GetOverlays().Add(entryMarker);
							}
							break;
						}
					}
				}
			}
			// Plain point operations with a source take the project's default colour after every
			// record.
			if (this.operation == DrillOperation.Drilling || this.operation == DrillOperation.Boring || this.operation == DrillOperation.Manual || this.operation == DrillOperation.Tapping)
			{
				if (this.sourceShape != null)
				{
					if (this.project != null)
					{
						this.color = this.project.GetDefaultColor();
					}
				}
			}
		}

		/// <summary>
		/// Writes every field as a named record. Passes are written before the lead-in, tab and
		/// entry-marker records that refer to them by index, and sourceShape must not be null when
		/// the last record is written.
		/// </summary>
		protected override void WriteState(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062881), (int)this.operation);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595588), this.peckDepth);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533178), this.dwellTime);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681525), this.retractOffset);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871140351), this.clockwise);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986978), this.ready);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822721), this.targetHeight);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659313), this.stepOver);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046956), this.spiralTolerance);
			PolylineExtensions.WriteNamedPolylines(writer, StringDecoder.ResolveCachedString(1265197040), this.polylines);
			MeshExtensions.WriteNamedItems(writer, StringDecoder.DecryptString(428062964), this.passes);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595591), this.finishPassIndex);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533173), this.allowance);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681524), this.finishAllowance);
			// The written count comes from the list, and records are written only while that count
			// is positive. Readers rely on both agreeing.
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString3(871140350), this.leadIns.Count);
			if (this.leadIns.Count > 0)
			{
				// Shared lead settings are written once, ahead of the records, in the order
				// ReadState reads them.
				MeshSlicer.WriteDouble(writer, this.leadLength, 215, 171);
				MeasureInputWindow.WriteFlag(writer, this.leadReverse, 809, 866);
				MeshSlicer.WriteDouble(writer, this.leadRadius, 53, 73);
				MeshSlicer.WriteDouble(writer, this.toolDiameter, 943, 979);
				foreach (PathBuilder current in this.leadIns)
				{
					current.Save(writer);
				}
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659314), this.tabs.Count);
			if (this.tabs.Count > 0)
			{
				// Tab count, width and height come once, before the tab records, matching the read
				// order in ReadState.
				IntWriter.WriteInt32(writer, this.tabCount, 328, 370);
				MeshSlicer.WriteDouble(writer, this.tabWidth, 859, 807);
				MeshSlicer.WriteDouble(writer, this.tabHeight, 721, 685);
				foreach (PolygonShape current2 in this.tabs)
				{
					current2.Save(writer);
				}
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681527), this.entryMarkers.Count);
			if (this.entryMarkers.Count > 0)
			{
				foreach (RouteOverlay current3 in this.entryMarkers)
				{
					current3.SaveState(writer);
				}
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401822722), this.sourceShape.GetZOrder());
		}

		/// <summary>
		/// Drops the cached passes so the next BuildPasses picks up the current overlays.
		/// </summary>
		public override void CollectResults()
		{
			this.cachedPasses = null;
		}

		/// <summary>
		/// Sets up the rough set [0, finishPassIndex). With no split or a zero allowance, all
		/// passes are included: for 3 passes, finishPassIndex 2 and allowance 0.5 this gives passes
		/// 0–1, and GetSegmentsAlternate gives pass 2.
		/// </summary>
		public override List<Polygon2> GenerateHatchLines(double safeHeight, double depth, double feedRate, double plungeRate)
		{
			this.passStart = 0;
			this.passEnd = this.finishPassIndex;
			if (this.passEnd == 0 || this.allowance == 0.0)
			{
				this.passEnd = this.passes.Count;
			}
			return this.BuildPasses(safeHeight, depth, feedRate, plungeRate);
		}

		/// <summary>
		/// Returns the finish range [finishPassIndex, Count), or an empty list when there is no
		/// split.
		/// </summary>
		public override List<Polygon2> GetSegmentsAlternate(double safeHeight, double depth, double feedRate, double plungeRate)
		{
			if (this.finishPassIndex > 0)
			{
				this.passStart = this.finishPassIndex;
				this.passEnd = this.passes.Count;
				return this.BuildPasses(safeHeight, depth, feedRate, plungeRate);
			}
			return new List<Polygon2>();
		}

		/// <summary>
		/// Ring operations emit the cached passes with their entry splits or lead-ins, cutting
		/// around tabs below the tab top. Spiral operations emit passStart to passEnd. Manual with
		/// a plasma tool emits one point pass, and every other operation returns an empty list.
		/// </summary>
		private List<Polygon2> BuildPasses(double safeHeight, double depth, double feedRate, double plungeRate)
		{
			List<Polygon2> list = new List<Polygon2>();
			switch (this.operation)
			{
			case DrillOperation.Inside:
			case DrillOperation.Outside:
			case DrillOperation.OffsetInside:
			case DrillOperation.OffsetOutside:
				if (this.leadIns.Count == 0)
				{
					// One cached entry per entry marker, each pass split at its marker. The tab
					// loop below indexes this cache by pass number, so it assumes one marker per
					// pass.
					if (this.cachedPasses == null)
					{
						this.cachedPasses = new List<Polygon2>();
						foreach (RouteOverlay current in this.entryMarkers)
						{
							this.cachedPasses.Add(current.IsActive().SplitAt(current.IsVisible(), current.GetTag()));
						}
					}
					// Tabs apply only once the cut goes below stock bottom + tabHeight; shallower
					// depths take the plain path below.
					if (this.tabCount > 0 && depth < this.project.GetStockBottom() + this.tabHeight)
					{
						double tabTop = this.project.GetStockBottom() + this.tabHeight;
						for (int i = 0; i < this.passes.Count; i++)
						{
							Polygon2 polygon = this.cachedPasses[i].Clone();
							polygon.IsClosed2(this.clockwise);
							// A single full-circle arc is split into two half arcs that meet at
							// start.X - 2r. For example, a start of (15,0) with radius 5 splits at
							// (5,0).
							if (polygon.Count == 1 && polygon[0].IsLargeArc)
							{
								Point3D start = polygon[0].GetStartPoint();
								Polygon2 split = new Polygon2();
								split.Add(new ArcSegment(polygon[0].GetStartPoint(), polygon[0].GetCenterPoint(), new Point3D(ScriptPanel2.ReadPointX(ref start, 579, 614) - polygon[0].Radius * 2.0, PropertyEditorWindow.ReadPointY(ref start, 274, 290), PageSummaryComparer.GetZ(ref start, 980, 953)), this.clockwise, null));
								split.Add(new ArcSegment(new Point3D(ScriptPanel2.ReadPointX(ref start, 602, 639) - polygon[0].Radius * 2.0, PropertyEditorWindow.ReadPointY(ref start, 377, 329), PageSummaryComparer.GetZ(ref start, 902, 1003)), polygon[0].GetCenterPoint(), polygon[0].GetStartPoint(), this.clockwise, null));
								polygon = split;
							}
							polygon.TransformSegments(depth);
							List<PolygonShape> tabShapes = new List<PolygonShape>();
							foreach (PolygonShape current2 in this.tabs)
							{
								// Only tabs on this pass are copied onto the depth-adjusted ring,
								// placed at the tab's X and Y at the current depth, and disposed
								// after ApplyTabs.
								if (current2.IsActive() == this.passes[i])
								{
									PolygonShape tab = new PolygonShape(this.bufferManager);
									tab.Segments(polygon);
									Point3D tabPoint = current2.CurrentPoint();
									tab.BeginDrag(new Point3D(ScriptPanel2.ReadPointX(ref tabPoint, 19, 54), PropertyEditorWindow.ReadPointY(ref tabPoint, 357, 341), depth), this.tabWidth, this.toolDiameter);
									tabShapes.Add(tab);
								}
							}
							if (tabShapes.Count > 0)
							{
								list.AddRange(this.ApplyTabs(tabShapes, polygon, depth, tabTop));
								foreach (PolygonShape current3 in tabShapes)
								{
									current3.Dispose();
								}
							}
							else
							{
								list.Add(polygon);
							}
						}
						List<Polygon2> result = new List<Polygon2>();
						// The first piece approaches from safeHeight; later pieces only rise to
						// the tab top between cuts.
						bool first = true;
						foreach (Polygon2 current4 in list)
						{
							if (first)
							{
								result.Add(this.CreatePass(current4, safeHeight, depth, feedRate, plungeRate));
								first = false;
							}
							else
							{
								result.Add(this.CreatePass(current4, tabTop, depth, feedRate, plungeRate));
							}
						}
						return result;
					}
				}
				else if (this.cachedPasses == null)
				{
					// With lead-ins, the cache holds the passes joined with their lead-ins, and
					// tabs are not applied.
					this.cachedPasses = this.BuildLeadInPasses(this.leadIns, this.passes);
				}
				foreach (Polygon2 current5 in this.cachedPasses)
				{
					current5.TransformSegments(depth);
					list.Add(this.CreatePass(current5, safeHeight, depth, feedRate, plungeRate));
				}
				return list;
			case DrillOperation.SpiralInside:
			case DrillOperation.SpiralOutside:
				// Indexes passes directly, so passStart and passEnd must already be set by
				// GenerateHatchLines or GetSegmentsAlternate.
				for (int j = this.passStart; j < this.passEnd; j++)
				{
					this.passes[j].TransformSegments(depth);
					list.Add(this.CreatePass(this.passes[j], safeHeight, depth, feedRate, plungeRate));
				}
				return list;
			case DrillOperation.Manual:
				if (this.millTool.GetNotes() == MillType.Plasma)
				{
					Polygon2 pointPass = new Polygon2();
					pointPass.Add(new ArcSegment(this.ClearMarkers(), this.ClearMarkers(), null));
					list.Add(pointPass);
				}
				return list;
			}
			return list;
		}

		/// <summary>
		/// Wraps the single drill point from ClearMarkers in a list.
		/// </summary>
		public List<Point3D> GetPointList()
		{
			return new List<Point3D>
			{
				this.ClearMarkers()
			};
		}

		/// <summary>
		/// Shows the control when check XOR key is 16 and hides it when the result is 15; any other
		/// result leaves it untouched. For example, key 5 and check 21 give 16, so the control is
		/// shown.
		/// </summary>
		internal static void ShowOrHide(System.Windows.Forms.Control control, int key, int check)
		{
			switch (check ^ key)
			{
			case 16:
				control.Show();
				break;
			case 15:
				control.Hide();
				break;
			}
		}
	}
}
