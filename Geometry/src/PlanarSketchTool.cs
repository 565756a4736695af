/*
 * Draws an arc interactively from picked points, in one of three modes: centre-start-end,
 * start-end-radius or three points. On each cursor move, UpdatePreview briefly appends the cursor
 * to the committed picks and works out the start, centre, end and direction. It then tessellates
 * the arc into arcPoints and uploads it and the guide lines to vertex segments. DrawLabels runs
 * that preview and writes a length, or a radius and sweep, beside the cursor. Render marks the
 * shape complete once enough picks are committed, and CreateRenderItems builds an ArcShape3 from
 * the last computed start, centre, end and direction.
 */
namespace Geometry
{
	using System;

	using System.Windows.Media.Media3D;

	public class PlanarSketchTool : ToolBase
	{
		/// <summary>
		/// Current construction mode; it selects which Compute method UpdatePreview calls and which
		/// prompts CreateToolItem returns.
		/// </summary>
		private ScaleMode mode;
		/// <summary>
		/// Tessellated preview of the arc, rebuilt by BuildArcPoints and copied into previewBuffer
		/// whenever it holds at least two points.
		/// </summary>
		private PointList arcPoints;
		/// <summary>
		/// Arc radius, set from outside by SetBaseLength for start-end-radius and derived from the
		/// picks in the other two modes; shown in the label once two or more picks exist.
		/// </summary>
		private double radius;
		/// <summary>
		/// Vertex segment for the construction guides: a chord between two picks, or a
		/// start-centre-end polyline once three points exist.
		/// </summary>
		private BufferSlot guideSlot;
		/// <summary>
		/// Stays false after construction, so guides appear only after SetState has been called
		/// with one of the three modes.
		/// </summary>
		private bool showGuides;
		/// <summary>
		/// Start, centre and end of the arc as last computed; they persist between previews and
		/// feed both BuildArcPoints and CreateRenderItems.
		/// </summary>
		private Point3D startPoint;
		private Point3D centerPoint;
		private Point3D endPoint;
		/// <summary>
		/// Arc direction passed to the tessellator, to ArcSpan and to the final ArcShape3; it is
		/// set from the Control key or from the order of the angles.
		/// </summary>
		private bool isFlipped;
		private TextRenderer textRenderer;
		/// <summary>
		/// Sweep reported by CurveGeometry.ArcSpan for the current arc, shown in the label after
		/// the radius.
		/// </summary>
		private double sweepAngle;

		[System.Security.SecuritySafeCritical]
		static PlanarSketchTool()
		{
			// Runs once, before the first instance of the type is created or any static member is
			// used.
			Bootstrap.EnsureInitialized();
		}

		public ScaleMode State()
		{
			return this.mode;
		}

		/// <summary>
		/// A mode other than the three handled below changes only mode and leaves pointsNeeded and
		/// showGuides as they were.
		/// </summary>
		public void SetState(ScaleMode mode)
		{
			this.mode = mode;
			// Sets pointsNeeded, the number of picks for this mode: 3 for centre-start-end and three-point,
			// 2 for start-end-radius.
			if (this.mode == ScaleMode.CenterStartEnd)
			{
				this.pointsNeeded = 3;
				this.showGuides = true;
			}
			else
			{
				if (this.mode == ScaleMode.StartEndRadius)
				{
					this.pointsNeeded = 2;
					this.showGuides = true;
				}
				else if (this.mode == ScaleMode.ThreePoints)
				{
					this.pointsNeeded = 3;
					this.showGuides = true;
				}
			}
		}

		public void SetBaseLength(double length)
		{
			// Used only by ComputeStartEndRadius; the other two modes overwrite radius with the
			// distance from centre to start.
			this.radius = length;
		}

		public PlanarSketchTool(GeometryManager manager) : base(manager)
		{
			this.arcPoints = new PointList();
			// The preview and guide segments start as placeholder vertices at the origin;
			// UpdatePreview replaces them once real picks exist.
			this.previewBuffer = manager.CreateVertexSegment(2, manager.Device().WriteOnlyUsage(), true);
			manager.UploadData(this.previewBuffer, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(385, 467)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(81, 3))
			});
			this.guideSlot = manager.CreateVertexSegment(3, manager.Device().WriteOnlyUsage(), true);
			manager.UploadData(this.guideSlot, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(953, 1003)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(552, 634)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(845, 799))
			});
			this.repeating = false;
			this.mode = ScaleMode.CenterStartEnd;
			// The constructor sets pointsNeeded to 3 to match the default centre-start-end mode, as SetState
			// does for that mode.
			this.pointsNeeded = 3;
			// The font name and size come from settings, with 8 passed as the size fallback.
			this.textRenderer = manager.Device().GetTextRenderer(new System.Drawing.Font(FontFactory.Api.GetStringSetting(StringDecoder.ResolveString3(1195820024), StringDecoder.DecryptString(65597057)), FontFactory.Api.GetFloat(StringDecoder.ResolveString3(1195820027), 8f)));
		}

		public override void Dispose()
		{
			// The text renderer belongs to this tool, so it is released here before the base class
			// cleans up.
			this.textRenderer.Dispose();
			base.Dispose();
		}

		public override void Render(Point3D point, Shape2 shape)
		{
			base.Render(point, shape);
			// Once the number of committed picks equals pointsNeeded the shape is marked complete; pointsNeeded is 2
			// for start-end-radius and 3 for the other modes.
			if (this.pointsNeeded == this.pickedPoints.Count)
			{
				this.ShapeComplete = true;
			}
			if (this.ShapeComplete)
			{
				// In start-end-radius mode the arc is recomputed from the two committed picks, now
				// without a provisional cursor point, using the radius set through SetBaseLength.
				if (this.mode == ScaleMode.StartEndRadius)
				{
					this.ComputeStartEndRadius();
				}
			}
		}

		protected override void RebuildLayers()
		{
			// Releases and recreates both segments with origin placeholders, which clears any
			// preview geometry from earlier picks.
			this.geometryManager.ReleaseSegment(this.previewBuffer);
			this.previewBuffer = this.geometryManager.CreateVertexSegment(2, this.geometryManager.Device().WriteOnlyUsage(), true);
			this.geometryManager.UploadData(this.previewBuffer, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(819, 865)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(857, 779))
			});
			this.geometryManager.ReleaseSegment(this.guideSlot);
			this.guideSlot = this.geometryManager.CreateVertexSegment(2, this.geometryManager.Device().WriteOnlyUsage(), true);
			this.geometryManager.UploadData(this.guideSlot, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(286, 332)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), System.Windows.Media.Colors.Black)
			});
		}

		private void UpdatePreview(Point3D point, System.Windows.Media.Color color)
		{
			// With no committed pick there is nothing to preview, so the segments keep their
			// previous contents.
			if (this.pickedPoints.Count > 0)
			{
				// The old arc segment is released before recomputing; previewBuffer is replaced only when at
				// least two arc points exist.
				this.geometryManager.ReleaseSegment(this.previewBuffer);
				this.arcPoints.Clear();
				// The cursor point is appended to pickedPoints as a provisional pick so the Compute methods
				// see a full set of points; it is removed again at the end, so pickedPoints holds only
				// committed picks between calls.
				this.pickedPoints.Add(point);
				ScaleMode currentMode = this.mode;
				switch (currentMode)
				{
				case ScaleMode.CenterStartEnd:
					this.ComputeCenterStartEnd();
					break;
				case ScaleMode.ThreePoints:
					this.ComputeThreePoints();
					break;
				case ScaleMode.StartEndRadius:
					this.ComputeStartEndRadius();
					break;
				}
				if (this.arcPoints.Count > 1)
				{
					this.previewBuffer = this.geometryManager.CreateVertexSegment(this.arcPoints.Count, this.geometryManager.Device().WriteOnlyUsage(), true);
					ColoredVertex[] arcVertices = new ColoredVertex[this.arcPoints.Count];
					for (int i = 0; i < this.arcPoints.Count; i++)
					{
						arcVertices[i] = new ColoredVertex(this.arcPoints[i], color);
					}
					this.geometryManager.UploadData(this.previewBuffer, arcVertices);
				}
				if (this.showGuides)
				{
					// At this point the count includes the cursor, so 2 means one committed pick
					// and the guide is the chord from that pick to the cursor.
					if (this.pickedPoints.Count == 2)
					{
						this.geometryManager.ReleaseSegment(this.guideSlot);
						this.guideSlot = this.geometryManager.CreateVertexSegment(2, this.geometryManager.Device().WriteOnlyUsage(), true);
						this.geometryManager.UploadData(this.guideSlot, new ColoredVertex[]
						{
							new ColoredVertex(this.pickedPoints[0], Shape2.DefaultBackground),
							new ColoredVertex(this.pickedPoints[1], Shape2.DefaultBackground)
						});
					}
					else
					{
						if (this.pickedPoints.Count == 3)
						{
							this.geometryManager.ReleaseSegment(this.guideSlot);
							this.guideSlot = this.geometryManager.CreateVertexSegment(3, this.geometryManager.Device().WriteOnlyUsage(), true);
							this.geometryManager.UploadData(this.guideSlot, new ColoredVertex[]
							{
								new ColoredVertex(this.startPoint, Shape2.DefaultBackground),
								new ColoredVertex(this.centerPoint, Shape2.DefaultBackground),
								new ColoredVertex(this.endPoint, Shape2.DefaultBackground)
							});
						}
					}
				}
				// Removes the provisional cursor point added above; any early exit between the Add
				// and this line would leave a stray pick in pickedPoints.
				this.pickedPoints.RemoveAt(this.pickedPoints.Count - 1);
			}
		}

		public override void DrawLabels(Point3D point, System.Windows.Media.Color color, Shape2 shape)
		{
			// Before the first pick, neither a preview nor a label is drawn.
			if (this.pickedPoints.Count == 0)
			{
				return;
			}
			this.UpdatePreview(point, color);
			if (this.arcPoints.Count > 0)
			{
				SlimDX.Vector2 vector = this.geometryManager.Device().CurrentCamera().DrawingToScreen(CoordinateReader.GetXCoordinate(ref point, 16, 119), MainWindow.ReadPointY(ref point, 633, 599));
				// The label sits 5 pixels right of and below the cursor's screen position.
				Point3D point3D = new Point3D(vector.X + 5f, vector.Y + 5f, 0.0);
				// With one committed pick the label is the distance from that pick to the cursor,
				// rounded to 2 digits; for example, a pick at (0,0) with the cursor at (3,4) gives
				// 5.
				if (this.pickedPoints.Count == 1)
				{
					this.textRenderer.DrawText(AngleMath.RoundToDigits(PointMath.DistanceBetween(this.pickedPoints.FirstVertex(), point), 2, 114, 125).ToString(), FontFactory.Api.GetColorSetting(StringDecoder.ResolveString(1296867144), TerrainRenderer.PickNamedColor(623, 573)), point3D);
				}
				else
				{
					// No radius and sweep label is drawn when DrillOperationList.IsNaNValue is true for
					// the radius.
					if (!DrillOperationList.IsNaNValue(this.radius, 159, 189))
					{
						this.textRenderer.DrawText(AngleMath.RoundToDigits(this.radius, 2, 252, 243).ToString() + StringDecoder.DecodeString(1266591655) + AngleMath.RoundToDigits(this.sweepAngle, 2, 407, 408).ToString() + StringDecoder.ResolveString2(2082974102), FontFactory.Api.GetColorSetting(StringDecoder.DecodeString4(877434313), TerrainRenderer.PickNamedColor(320, 274)), point3D);
					}
				}
				// The primitive type is set on each draw so that the arc vertices are joined as a
				// connected polyline.
				this.geometryManager.SetTopology(this.previewBuffer, this.geometryManager.Device().LineStripPrimitiveType());
			}
			if (this.showGuides)
			{
				this.geometryManager.SetTopology(this.guideSlot, this.geometryManager.Device().LineStripPrimitiveType());
			}
		}

		public override System.Collections.Generic.List<Shape2> CreateRenderItems(ElementGroup group)
		{
			System.Collections.Generic.List<Shape2> list = new System.Collections.Generic.List<Shape2>();
			// The arc is built from the last computed start, centre and end, so it matches the
			// latest preview or Render computation.
			ArcShape3 arc = new ArcShape3(StringDecoder.DecodeString(1266591437), this.geometryManager, true);
			arc.Points2().Add(this.startPoint);
			arc.Points2().Add(this.centerPoint);
			arc.Points2().Add(this.endPoint);
			arc.IsFlipped = this.isFlipped;
			arc.Color(group.GetColor());
			arc.Commit();
			arc.Renderer(group);
			list.Add(arc);
			return list;
		}

		public override ColorChangedArgs CreateToolItem()
		{
			// Three-point mode shows a prompt only when two picks are committed; with any other
			// count it ends up returning null.
			if (this.mode == ScaleMode.ThreePoints)
			{
				if (this.pickedPoints.Count == 2)
				{
					return new ColorChangedArgs
					{
						Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString(1266591591)),
						IsRefresh = true,
						Payload = 0
					};
				}
			}
			if (this.mode == ScaleMode.CenterStartEnd)
			{
				ColorChangedArgs args = new ColorChangedArgs();
				// In centre-start-end mode the prompt text depends on how many picks are committed
				// (0, 1 or 2); with any other count Text stays unset but the args are still
				// returned.
				if (this.pickedPoints.Count == 0)
				{
					args.Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString3(1195820026));
				}
				if (this.pickedPoints.Count == 1)
				{
					args.Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecryptString(65597070));
				}
				if (this.pickedPoints.Count == 2)
				{
					args.Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString3(1195820029));
				}
				args.IsRefresh = true;
				return args;
			}
			// Start-end-radius mode has no prompt.
			return null;
		}

		public override ColorChangedArgs CreateHoverItem(Point3D point, Shape2 shape)
		{
			if (this.mode == ScaleMode.ThreePoints && this.pickedPoints.Count == 2)
			{
				return new ColorChangedArgs
				{
					Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString4(877434312)),
					IsRefresh = true,
					Payload = PointMath.DistanceBetween(this.pickedPoints[0], this.centerPoint)
				};
			}
			return null;
		}

		private bool IsControlPressed()
		{
			// Masks out the Control bit, so the test still holds when Shift or Alt is held as
			// well.
			return (CommandOptions.GetModifierKeys(234, 179) & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
		}

		private void BuildArcPoints()
		{
			// The tessellator receives the start and end with their Z values but the centre only
			// as X and Y; every returned point is flattened to Z = 0 below.
			System.Collections.Generic.List<double[]> collection = CurveMath.TessellateArc(
				CoordinateReader.GetXCoordinate(ref this.startPoint, 630, 529),
				MainWindow.ReadPointY(ref this.startPoint, 860, 882),
				ArcShape3.ExtractZ(ref this.startPoint, 562, 595),
				CoordinateReader.GetXCoordinate(ref this.centerPoint, 129, 230),
				MainWindow.ReadPointY(ref this.centerPoint, 829, 787),
				CoordinateReader.GetXCoordinate(ref this.endPoint, 331, 300),
				MainWindow.ReadPointY(ref this.endPoint, 364, 322),
				ArcShape3.ExtractZ(ref this.endPoint, 629, 532),
				this.isFlipped,
				Shape2.DefaultDepth());
			this.arcPoints.Clear();
			foreach (double[] array in collection)
			{
				this.arcPoints.Add(new Point3D(array[0], array[1], 0.0));
			}
			this.sweepAngle = CurveGeometry.ArcSpan(this.startPoint, this.centerPoint, this.endPoint, this.isFlipped);
			// A sweep of exactly 360 is shown as 0 in the label.
			if (this.sweepAngle == 360.0)
			{
				this.sweepAngle = 0.0;
			}
		}

		private void ComputeCenterStartEnd()
		{
			if (this.pickedPoints.Count == 3)
			{
				// Pick order is centre, then start, then a point that only sets the end's
				// direction.
				this.centerPoint = this.pickedPoints[0];
				this.startPoint = this.pickedPoints[1];
				this.radius = PointMath.DistanceBetween(this.centerPoint, this.startPoint);
				// The end is projected onto the circle along the bearing from the centre to the
				// third pick; for example, centre (0,0), start (3,4) and third pick (10,0) give
				// radius 5 and end (5,0).
				this.endPoint = PointMath.PolarOffset(this.centerPoint, PointMath.BearingTo(this.centerPoint, this.pickedPoints[2]), this.radius);
				// The Control key is read at compute time, so holding it while the cursor moves
				// flips the previewed direction.
				this.isFlipped = this.IsControlPressed();
				this.BuildArcPoints();
			}
		}

		private void ComputeStartEndRadius()
		{
			if (this.pickedPoints.Count != 2)
			{
				return;
			}
			this.startPoint = this.pickedPoints[0];
			this.endPoint = this.pickedPoints[1];
			// The chord's midpoint and a point 10 units away, at 90 degrees to the bearing from
			// the midpoint to the start, define the chord's perpendicular; the 10 only fixes a
			// direction.
			Point3D middle = PointMath.Halfway(this.startPoint, this.endPoint);
			Point3D through = PointMath.PolarOffset(middle, PointMath.BearingTo(middle, this.startPoint) + 90.0, 10.0);
			// Intersects that perpendicular with the circle of the current radius around the start
			// point; a returned point is at radius from start, and the loop below keeps one also
			// within CurveMath.PointEpsilon of radius from end.
			Point3D[] intersections = new Line2(middle, through).IntersectCircle(this.startPoint, this.radius);
			// When IntersectCircle returns no points, centerPoint keeps its previous value and the
			// arc is still rebuilt from it.
			if (intersections.Length > 0)
			{
				if (intersections.Length == 1)
				{
					this.centerPoint = intersections[0];
				}
				else
				{
					foreach (Point3D candidate in intersections)
					{
						// The signed difference is compared, so any candidate whose distance to
						// end is not more than radius plus CurveMath.PointEpsilon is accepted, and the first
						// such candidate wins.
						if (PointMath.DistanceBetween(this.endPoint, candidate) - this.radius < CurveMath.PointEpsilon)
						{
							this.centerPoint = candidate;
							break;
						}
					}
				}
			}
			this.BuildArcPoints();
		}

		private void ComputeThreePoints()
		{
			if (this.pickedPoints.Count != 3)
			{
				return;
			}
			if (!ScriptEditorControl.ArePointsEqual(this.pickedPoints[0], this.pickedPoints[1], 637, 528) || !ScriptEditorControl.ArePointsEqual(this.pickedPoints[0], this.pickedPoints[2], 886, 795) || !ScriptEditorControl.ArePointsEqual(this.pickedPoints[1], this.pickedPoints[2], 488, 389))
			{
				return;
			}
			this.startPoint = this.pickedPoints[0];
			this.endPoint = this.pickedPoints[1];
			// The circumcentre of the three picks is the centre, and the third pick is a
			// through-point that lies on the arc.
			this.centerPoint = CurveMath.Circumcenter(this.pickedPoints[0], this.pickedPoints[1], this.pickedPoints[2]);
			this.radius = PointMath.DistanceBetween(this.centerPoint, this.startPoint);
			double startAngle = PointMath.BearingTo(this.centerPoint, this.startPoint);
			double endAngle = PointMath.BearingTo(this.centerPoint, this.endPoint);
			double throughAngle = PointMath.BearingTo(this.centerPoint, this.pickedPoints[2]);
			// These three orderings are the cyclic rotations of start < end < through. isFlipped
			// is false when, moving by increasing bearing from start, end comes before the
			// through-point. For example, start 0, end 90 and through 180 give false, while
			// through 45 lies between start and end and gives true.
			if ((startAngle > endAngle && startAngle > throughAngle && endAngle < throughAngle)
				|| (startAngle < endAngle && startAngle > throughAngle && endAngle > throughAngle)
				|| (startAngle < endAngle && startAngle < throughAngle && endAngle < throughAngle))
			{
				this.isFlipped = false;
			}
			else
			{
				this.isFlipped = true;
			}
			this.BuildArcPoints();
		}

		internal static bool MeshHasColor(Assimp.ManagedAssimp.Mesh mesh, int channel, int key1, int key2)
		{
			// Reports whether the mesh has vertex colours in the given channel.
			return mesh.hasVertexColors(channel);
		}

		internal static void SetPropertyValue(System.Reflection.PropertyInfo property, object target, object value, object[] index, int key1, int key2)
		{
			// Sets the property on target through reflection, passing index for indexed
			// properties.
			property.SetValue(target, value, index);
		}

		internal static bool IsResultFailure(ref SlimDX.Result result, int key1, int key2)
		{
			// Reports whether the SlimDX result code is a failure.
			return result.IsFailure;
		}
	}
}
