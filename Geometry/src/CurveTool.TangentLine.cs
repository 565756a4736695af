/*
 * Builds a two-point line segment, either free or tangent to circles and arcs, and previews it in
 * a two-vertex line buffer held in Slot. With bit 2 of the modifier flags set, clicking a circle
 * or arc fixes firstShape and firstPick, and DrawCurve then calls UpdateTangent on each move to
 * recompute startPoint and endPoint. UpdateTangent uses ComputeTangent for a second round shape,
 * and BeginCurve finishes once Points holds two entries. Without the modifier, the base class
 * collects points and DrawCurve draws a rubber-band segment with an angle and length label.
 * ResetTrail clears the shared fields, and BuildHandles turns the final Points into an AngledLine.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using SlimDX;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;
	public class CurveTool : DecoderBase
	{
		private TextRenderer textRenderer;
		private Shape2 firstShape;
		private Shape2 secondShape;
		private bool started;
		private Point3D startPoint;
		private Point3D endPoint;
		private Point3D firstPick;
		[System.Security.SecuritySafeCritical]
		static CurveTool()
		{
			// The static constructor runs once, before the first instance or static member of this
			// type is used.
			Bootstrap.Initialize();
		}
		public CurveTool(GeometryManager manager) : base(manager)
		{
			// Reserves a two-vertex segment and fills it with two vertices at the origin, so later
			// uploads to Slot replace an existing line.
			Slot = manager.CreateVertexSegment(2, manager.Device().VertexFormat(), false);
			manager.UploadData<ColoredVertex>(Slot, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(606, 524)),
				new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(248, 170))
			});
			NeedsRedraw = true;
			PointCount = 2;
			// Font name and size come from settings; the size falls back to 8 when none is stored.
			textRenderer = manager.Device().CreateTextRenderer(new System.Drawing.Font(FontFactory.Api.GetString(StringDecoder.DecodeString4(877434304), StringDecoder.ResolveString2(2082974094)), FontFactory.Api.GetFloat(StringDecoder.DecodeString4(877434311), 8f)));
		}
		public override void Dispose()
		{
			textRenderer.Dispose();
			base.Dispose();
		}
		protected override void ResetTrail()
		{
			// Collapses the preview line back to two vertices at the origin and clears every piece
			// of tangent state, so the next click starts over.
			Manager.UploadNonEmpty<ColoredVertex>(Slot, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(349, 271)),
				new ColoredVertex(new Point3D(0, 0, 0), TerrainRenderer.PickNamedColor(682, 760))
			});
			started = false;
			firstShape = null;
			secondShape = null;
			NeedsRedraw = true;
			startPoint = default(Point3D);
			endPoint = default(Point3D);
		}
		public override void BeginCurve(Point3D point, Shape2 shape)
		{
			// Modifier bit 2 plus a clicked circle or arc selects tangent mode; any other click
			// follows the plain or already-started paths below.
			if (((int)CommandOptions.GetModifierKeys(721, 648) & 2) > 0 && shape != null && (shape.Layout() == ShapeKind.Circle || shape.Layout() == ShapeKind.Arc))
			{
				// A first round shape is only accepted before any point exists; it fixes the pick
				// location that later selects between tangent candidates.
				if (firstShape == null && Points.Count == 0)
				{
					firstShape = shape;
					started = true;
					firstPick = point;
					UpdateTangent(point, shape);
					Points.Clear();
					Points.Add(startPoint);
				}
				else if (secondShape == null)
				{
					// Also reached when firstShape is null but one free point exists;
					// UpdateTangent then makes a line from that point tangent to the clicked
					// shape.
					secondShape = shape;
					UpdateTangent(point, shape);
					Points.Clear();
					Points.Add(startPoint);
					Points.Add(endPoint);
				}
			}
			else if (firstShape == null)
			{
				base.BeginCurve(point, shape);
			}
			else
			{
				// With a first shape fixed, a click on anything completes the line: a second round
				// shape gives a circle-to-circle tangent, otherwise a tangent from the circle to
				// the clicked point.
				if (secondShape == null)
				{
					secondShape = shape;
				}
				UpdateTangent(point, shape);
				Points.Clear();
				Points.Add(startPoint);
				Points.Add(endPoint);
			}
			// Two points end the command from any branch; the shape references are dropped, but
			// started is only cleared by ResetTrail.
			if (Points.Count == 2)
			{
				IsDone = true;
				firstShape = null;
				secondShape = null;
			}
		}
		public override void DrawCurve(Point3D point, Color color, Shape2 shape)
		{
			// In tangent mode the preview is rebuilt from scratch on every move, so the buffer
			// always shows the current tangent.
			if (started || ((int)CommandOptions.GetModifierKeys(95, 6) & 2) > 0)
			{
				UpdateTangent(point, shape);
				Manager.UploadNonEmpty<ColoredVertex>(Slot, new ColoredVertex[]
				{
					new ColoredVertex(startPoint, color),
					new ColoredVertex(endPoint, color)
				});
			}
			else
			{
				if (Points.Count == 0)
				{
					// With no points there is nothing to preview, and the topology call below is
					// skipped.
					return;
				}
				if (Points.Count == 1)
				{
					Manager.UploadNonEmpty<ColoredVertex>(Slot, new ColoredVertex[]
					{
						new ColoredVertex(Points.LastPoint(), color),
						new ColoredVertex(point, color)
					});
					Vector2 screen = Manager.Device().Camera().Project(CoordinateReader.ReadPointX(ref point, 74, 45), MainWindow.ReadPointY(ref point, 611, 589));
					// The label sits 5 pixels right of and below the cursor's projected screen
					// position.
					Point3D textPosition = new Point3D(screen.X + 5f, screen.Y + 5f, 0);
					// The angle is measured as 360 minus the raw angle and rounded to two
					// decimals; a raw angle of 0 would show 360, so it is mapped to 0 below.
					double angle = AngleMath.Round(360 - PointMath.Angle(Points.LastPoint(), point), 2, 280, 279);
					if (angle == 360)
					{
						angle = 0;
					}
					double length = PointMath.Distance(Points.LastPoint(), point);
					textRenderer.DrawText(SyntaxColorizer.JoinThree(angle.ToString(), StringDecoder.DecodeString(1266591584), RectangleShape.FormatDouble(ref length, CurveMath.LengthFormat, 966, 898), 631, 619), FontFactory.Api.GetColor(StringDecoder.ResolveString2(2082974093), Colors.Black), textPosition);
				}
			}
			Manager.SetTopology(Slot, Manager.Device().LineTopology());
		}
		private void UpdateTangent(Point3D point, Shape2 shape)
		{
			// Takes this branch when the first shape is fixed. A different round shape goes to the
			// two-shape tangent; an empty, same or non-round target uses the single-shape tangent.
			if (firstShape != null)
			{
				if (shape != null && shape != firstShape && (shape.Layout() == ShapeKind.Circle || shape.Layout() == ShapeKind.Arc))
				{
					ComputeTangent(point, shape);
					return;
				}
				// For one fixed circle, the cursor is the far end and startPoint is a tangent
				// point found by Thales: the circle whose diameter runs from the center to the
				// cursor meets the shape at the tangent points. Example: center (0,0), radius 1,
				// cursor (2,0) gives middle (1,0), radius 1, hits (0.5, ±0.866).
				endPoint = point;
				if (firstShape.Layout() == ShapeKind.Circle)
				{
					Point3D center = firstShape.Points2()[0];
					double radius = ((RoundHandle)firstShape).Radius;
					Point3D middle = PointMath.Midpoint(center, point);
					Point3D[] hits = CurveMath.IntersectCircles(center, radius, middle, PointMath.Distance(middle, center));
					// A cursor inside the circle gives no hits, so startPoint keeps its previous
					// value.
					if (hits.Length > 0)
					{
						// Of two tangent points, the one nearer the original pick on the circle
						// wins.
						if (hits.Length == 2 && PointMath.Distance(hits[0], firstPick) > PointMath.Distance(hits[1], firstPick))
						{
							startPoint = hits[1];
						}
						else
						{
							startPoint = hits[0];
						}
					}
				}
				else if (firstShape.Layout() == ShapeKind.Arc)
				{
					// For an arc, the center is the second point of Points2, and only hits that
					// the arc contains count; of two, the one nearer the cursor wins.
					Point3D center = firstShape.Points2()[1];
					double radius = ((ArcShape3)firstShape).Radius;
					Point3D middle = PointMath.Midpoint(center, point);
					Point3D[] hits = CurveMath.IntersectCircles(center, radius, middle, PointMath.Distance(middle, center));
					List<Point3D> onArc = new List<Point3D>();
					foreach (Point3D hit in hits)
					{
						if (firstShape.Contains(hit))
						{
							onArc.Add(hit);
						}
					}
					if (onArc.Count > 0)
					{
						if (onArc.Count == 2 && PointMath.Distance(onArc[0], point) > PointMath.Distance(onArc[1], point))
						{
							startPoint = onArc[1];
						}
						else
						{
							startPoint = onArc[0];
						}
					}
				}
				return;
			}
			if (Points == null || Points.Count <= 0)
			{
				return;
			}
			if (!started)
			{
				// Once started is set, startPoint stays where tangent mode last put it instead of
				// being reset to the first point.
				startPoint = Points[0];
			}
			// Same Thales construction, run from startPoint toward the shape under the cursor; the
			// touch point nearer the cursor becomes endPoint.
			if (shape != null && shape.Layout() == ShapeKind.Circle)
			{
				Point3D center = shape.Points2()[0];
				double radius = ((RoundHandle)shape).Radius;
				Point3D middle = PointMath.Midpoint(center, startPoint);
				Point3D[] hits = CurveMath.IntersectCircles(center, radius, middle, PointMath.Distance(middle, center));
				if (hits.Length > 0)
				{
					if (hits.Length == 2 && PointMath.Distance(hits[0], point) > PointMath.Distance(hits[1], point))
					{
						endPoint = hits[1];
					}
					else
					{
						endPoint = hits[0];
					}
				}
			}
			else if (shape != null && shape.Layout() == ShapeKind.Arc)
			{
				Point3D center = shape.Points2()[1];
				double radius = ((ArcShape3)shape).Radius;
				Point3D middle = PointMath.Midpoint(center, startPoint);
				Point3D[] hits = CurveMath.IntersectCircles(center, radius, middle, PointMath.Distance(middle, center));
				List<Point3D> onArc = new List<Point3D>();
				foreach (Point3D hit in hits)
				{
					if (shape.Contains(hit))
					{
						onArc.Add(hit);
					}
				}
				if (onArc.Count > 0)
				{
					if (onArc.Count == 2 && PointMath.Distance(onArc[0], point) > PointMath.Distance(onArc[1], point))
					{
						endPoint = onArc[1];
					}
					else
					{
						endPoint = onArc[0];
					}
				}
			}
			else
			{
				// Without a round target, the segment simply ends at the cursor.
				endPoint = point;
			}
		}
		/// <summary>
		/// Finds an outer tangent of two circles: both tangent points lie on parallel radii, so
		/// once one is known the other is the second center offset by its radius along the same
		/// angle.
		/// </summary>
		private void ComputeTangent(Point3D point, Shape2 shape)
		{
			Point3D a = default(Point3D);
			Point3D b = default(Point3D);
			double c = 0;
			double d = 0;
			if (firstShape.Layout() == ShapeKind.Circle)
			{
				a = firstShape.Points2()[0];
				c = ((RoundHandle)firstShape).Radius;
			}
			if (firstShape.Layout() == ShapeKind.Arc)
			{
				a = firstShape.Points2()[1];
				c = ((ArcShape3)firstShape).Radius;
			}
			if (shape.Layout() == ShapeKind.Circle)
			{
				b = shape.Points2()[0];
				d = ((RoundHandle)shape).Radius;
			}
			if (shape.Layout() == ShapeKind.Arc)
			{
				b = shape.Points2()[1];
				d = ((ArcShape3)shape).Radius;
			}
			Point3D middle = PointMath.Midpoint(a, b);
			// Equal radii: the tangent points lie ±90 from the line of centers; the candidate
			// nearer firstPick is kept.
			if (c == d)
			{
				Point3D[] candidates =
				{
					PointMath.PolarPoint(a, PointMath.Angle(a, b) + 90, c),
					PointMath.PolarPoint(a, PointMath.Angle(a, b) - 90, c)
				};
				startPoint = CurveMath.Nearest(candidates, firstPick);
				endPoint = PointMath.PolarPoint(b, PointMath.Angle(a, startPoint), d);
			}
			else if (c > d)
			{
				// Larger first radius: a tangent from b to the circle of radius c-d around a gives
				// the radius direction, which is then extended to radius c. Example: a=(0,0), c=3,
				// b=(4,0), d=1 gives hits (1, ±1.732), start (1.5, 2.598), end (4.5, 0.866).
				Point3D[] hits = CurveMath.IntersectCircles(a, c - d, middle, PointMath.Distance(a, middle));
				Point3D nearest = CurveMath.Nearest(hits, firstPick);
				Point3D[] candidates = Line2.IntersectLineCircle(a, nearest, a, c);
				startPoint = CurveMath.Nearest(candidates, firstPick);
				endPoint = PointMath.PolarPoint(b, PointMath.Angle(a, startPoint), d);
			}
			else
			{
				// Mirror case for a larger second radius; here the candidates are chosen by
				// nearness to the cursor rather than firstPick.
				Point3D[] hits = CurveMath.IntersectCircles(b, d - c, middle, PointMath.Distance(b, middle));
				Point3D nearest = CurveMath.Nearest(hits, point);
				Point3D[] candidates = Line2.IntersectLineCircle(b, nearest, b, d);
				endPoint = CurveMath.Nearest(candidates, point);
				startPoint = PointMath.PolarPoint(a, PointMath.Angle(b, endPoint), c);
			}
		}
		public override List<Shape2> BuildHandles(ElementGroup group)
		{
			// Returns a single AngledLine holding the collected points, colored from the group and
			// committed before its renderer is attached.
			List<Shape2> a = new List<Shape2>();
			AngledLine b = new AngledLine(StringDecoder.ResolveString(1296867048), Manager, true);
			b.Points2().AddRange(Points);
			b.Color(group.GetColor());
			b.Commit();
			b.Renderer(group);
			a.Add(b);
			return a;
		}
		public override ColorChangedArgs CreateHint()
		{
			// A hint only exists while exactly one point has been placed; its payload is 0.
			if (Points.Count != 1)
			{
				return null;
			}
			ColorChangedArgs a = new ColorChangedArgs();
			a.Text = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819910));
			a.IsRefresh = true;
			a.Payload = 0;
			return a;
		}
		public override ColorChangedArgs CreateHintAt(Point3D point, Shape2 shape)
		{
			// Hovering a circle or arc takes precedence and yields a hint without a payload.
			if (shape != null && (shape.Layout() == ShapeKind.Circle || shape.Layout() == ShapeKind.Arc))
			{
				ColorChangedArgs a = new ColorChangedArgs();
				a.Text = Localizer.ResourceLookup.Get(StringDecoder.DecodeString5(1122166480));
				a.IsRefresh = true;
				return a;
			}
			if (Points.Count == 1)
			{
				ColorChangedArgs b = new ColorChangedArgs();
				b.Text = Localizer.ResourceLookup.Get(StringDecoder.DecodeString5(1122166487));
				b.IsRefresh = true;
				// The payload is the distance from the first point to the cursor.
				b.Payload = PointMath.Distance(Points[0], point);
				return b;
			}
			return null;
		}
		internal static PlatformID GetPlatform(OperatingSystem system, int first, int second)
		{
			while ((second ^ first) != 125)
			{
			}
			return system.Platform;
		}
		internal static Result TranslateMatrix(SlimDX.Direct3D9.MatrixStack stack, float x, float y, float z, int first, int second)
		{
			while ((second ^ first) != 112)
			{
			}
			return stack.TranslateLocal(x, y, z);
		}
	}
}
