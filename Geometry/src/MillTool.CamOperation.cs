/*
 * Models a milling cutter as a CAM operation: it holds the cutter's dimensions and cutting
 * settings, turns them into a stepped radial profile and point cloud, tests mesh vertices against
 * that profile, and builds and draws display meshes. BuildProfile fills the parallel radii,
 * radiiSquared and heights arrays and the points list, then calls UpdateProfile to rebuild
 * Segment. IntersectRay and TransformPoints read that data, so BuildProfile has to run before
 * them. BuildToolpaths creates the meshes once per GeometryManager, and Draw renders them at a
 * position. The same settings move through XML, binary and property-store serializers and through
 * an index-based parameter interface whose indices 0 to 21 match across SetParameter, GetParameter
 * and GetParameterName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SlimDX;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;
using TORVITRO.Motion;

namespace Geometry
{
	public partial class MillTool : CamOperation
	{
		private double width;
		private double diameter;
		private double shankDiameter;
		private double thickness;
		private double height;
		private double overlap;
		private double clearance;
		private double feed;
		private bool isBall;
		private double depth;
		private double angle;
		private double radius;
		private double boundsRadius;
		/// <summary>
		/// Derived values: BuildProfile sets radius, boundsRadius, radiusSquared and
		/// flatRadiusSquared from diameter, and index 14 of SetParameter also sets radius. Until
		/// one of those runs they hold the double default of 0.
		/// </summary>
		private double radiusSquared;
		private double flatRadiusSquared;
		/// <summary>
		/// Parallel arrays in which entry i is a ring of the tool surface. A point within radii[i]
		/// of the axis belongs to the ring, whose surface lies heights[i] above the tip. Each style
		/// branch of BuildProfile allocates new arrays rather than writing into existing ones.
		/// </summary>
		private double[] radii;
		private double[] radiiSquared;
		private double[] heights;
		private MillType style;
		/// <summary>
		/// models is drawn by Draw and copied by Clone and AssignFrom. meshes is owned by
		/// BuildToolpaths, which disposes it when the manager changes.
		/// </summary>
		private List<CuboidModel> models;
		private List<MeshBuilder> meshes;
		/// <summary>
		/// Profile point cloud built by BuildProfile: the origin, then every ring's circle points
		/// with near-duplicates removed. TransformPoints reads it.
		/// </summary>
		private List<Point3D> points;
		private JoinStyle corner;
		private double speed;
		private bool useCoolant;
		private double plunge;
		/// <summary>
		/// Segment is rebuilt by UpdateProfile from the current style, radius, depth, angle and
		/// thickness. Tolerance is accepted by parameter index 5 only when it is no larger than
		/// diameter, and a positive Tolerance adds code 6 in GetCodes.
		/// </summary>
		protected ProfileBase Segment;
		protected double Tolerance;
		protected double Offset;

		public double get_Tolerance() {
			return Tolerance;
		}
		public double get_Offset() {
			return Offset;
		}
		// These hide the CamOperation properties of the same names; callers reach those through a
		// cast to CamOperation.
		public new double Width {
			get { return width; }
			set { this.width = value; }
		}
		public new double Overlap {
			get { return overlap; }
		}
		public new double Clearance {
			get { return clearance; }
		}
		public new double Diameter {
			get { return diameter; }
			set { this.diameter = value; }
		}
		public new double Thickness {
			get { return thickness; }
		}
		public new double Height {
			get { return height; }
		}
		/// <summary>
		/// Returns the field filled by the serializers and copied by Clone. Parameter index 7
		/// writes and reads the inherited Feed member instead, so the two can differ.
		/// </summary>
		public double get_Feed() {
			return feed;
		}
		public MillType get_Style() {
			return style;
		}
		/// <summary>
		/// Keeps isBall in step with style and rebuilds Segment. The radii arrays and points are
		/// not rebuilt, so BuildProfile must still be called before IntersectRay relies on the new
		/// shape.
		/// </summary>
		public void set_Style(MillType value) {
			style = value;
			isBall = style == MillType.Ball;
			UpdateProfile();
		}
		public JoinStyle Corner {
			get { return corner; }
		}
		public double Speed {
			get { return speed; }
		}
		public bool UseCoolant {
			get { return useCoolant; }
		}
		public double Plunge {
			get { return plunge; }
		}
		public double get_Depth() {
			return depth;
		}
		public ProfileBase get_Segment() {
			return Segment;
		}
		/// <summary>
		/// Returns 0 until BuildProfile or parameter index 14 has derived it from diameter.
		/// </summary>
		public override double Radius {
			get { return radius; }
		}
		/// <summary>
		/// Starts as a flat cutter of diameter 1 with speed, plunge, tolerance and offset at zero
		/// and no coolant. Radius and the profile arrays stay unset until BuildProfile runs.
		/// </summary>
		public MillTool()
		{
			Tool = ToolType.Mill;
			style = MillType.Flat;
			diameter = 1;
			points = new List<Point3D>();
			models = new List<CuboidModel>();
			meshes = new List<MeshBuilder>();
			corner = JoinStyle.None;
			speed = 0.0;
			useCoolant = false;
			plunge = 0;
			Tolerance = 0;
			Offset = 0;
		}
		/// <summary>
		/// Copies every scalar setting into a fresh tool. The clone's own models list receives this
		/// tool's model references. points and meshes start empty in the clone, so it needs
		/// BuildProfile and BuildToolpaths before use.
		/// </summary>
		protected override CamOperation Clone() {
			MillTool tool = new MillTool();
			tool.width = width;
			tool.diameter = diameter;
			tool.shankDiameter = shankDiameter;
			tool.thickness = thickness;
			tool.height = height;
			tool.feed = feed;
			tool.isBall = isBall;
			tool.radius = radius;
			tool.boundsRadius = boundsRadius;
			tool.radiusSquared = radiusSquared;
			tool.flatRadiusSquared = flatRadiusSquared;
			// These assignments share the arrays by reference. That stays harmless because
			// BuildProfile gives each tool new arrays instead of editing these.
			tool.radii = radii;
			tool.radiiSquared = radiiSquared;
			tool.heights = heights;
			tool.style = style;
			// Copies the references into the clone's own list, so adding to or removing from one
			// list leaves the other alone while the model objects themselves are shared.
			tool.models.AddRange(this.models);
			tool.overlap = overlap;
			tool.clearance = clearance;
			tool.depth = depth;
			tool.angle = angle;
			tool.corner = corner;
			tool.speed = speed;
			tool.useCoolant = useCoolant;
			tool.plunge = plunge;
			tool.Tolerance = Tolerance;
			tool.Offset = Offset;
			return tool;
		}
		/// <summary>
		/// The base part is always assigned. The MillTool fields change only when the source is
		/// itself a MillTool; for any other operation they keep their current values.
		/// </summary>
		public override void AssignFrom(CamOperation operation) {
			base.AssignFrom(operation);
			if (operation is MillTool) {
				MillTool tool = (MillTool) operation;
				this.width = tool.width;
				diameter = tool.diameter;
				shankDiameter = tool.shankDiameter;
				thickness = tool.thickness;
				height = tool.height;
				feed = tool.feed;
				isBall = tool.isBall;
				radius = tool.radius;
				boundsRadius = tool.boundsRadius;
				radiusSquared = tool.radiusSquared;
				flatRadiusSquared = tool.flatRadiusSquared;
				radii = tool.radii;
				radiiSquared = tool.radiiSquared;
				heights = tool.heights;
				style = tool.style;
				models.AddRange(tool.models);
				this.angle = tool.angle;
				depth = tool.depth;
				corner = tool.corner;
				speed = tool.speed;
				useCoolant = tool.useCoolant;
				plunge = tool.plunge;
				Tolerance = tool.Tolerance;
				Offset = tool.Offset;
			}
		}
		/// <summary>
		/// Resolution is the number of evenly spaced rings across the radius (halved for Ball). A
		/// few very small rings near the axis are added first so contact close to the centre is
		/// resolved finely.
		/// </summary>
		public override void BuildProfile(double resolution = 10) {
			double segments = 64;
			double maxSegments = 64;
			// Truncates the resolution, so 10.9 gives 10 rings. All arrays below are sized from
			// this count.
			int steps = (int) resolution;
			this.radius = boundsRadius = this.diameter / 2;
			radiusSquared = radius * radius;
			flatRadiusSquared = radiusSquared;
			points.Clear();
			// Flat bottom: every height stays 0. With resolution 10 the arrays hold 16 entries.
			// Index 0 and index 1 (never assigned) are 0, indices 2 to 5 are 0.5%, 1%, 3% and 5%
			// of radius, indices 6 to 14 are 0.1r to 0.9r, and index 15 is the full radius.
			if (style == MillType.Flat || style == MillType.Plasma) {
				radii = new double[steps + 6];
				radiiSquared = new double[steps + 6];
				heights = new double[steps + 6];
				radii[0] = 0;
				radii[2] = 0.005 * radius;
				radii[3] = 0.01 * radius;
				radii[4] = 0.03 * radius;
				radii[5] = 0.05 * radius;
				// Runs steps − 1 times, filling indices 6 through steps + 4. The final index is
				// set separately just below.
				for (int i = 0; i < steps - 1; i++) {
					radii[i + 6] = radius * (i + 1) / steps;
				}
				radii[radii.Length - 1] = radius;
				for (int i = 0; i < steps; i++) {
					radiiSquared[i] = radii[i] * radii[i];
				}
			}
			// Ball nose: heights are sampled along the ball's vertical axis, and the ring radius
			// at each height is the half-width of a circle of radius r centred r above the tip.
			if (style == MillType.Ball) {
				List<double> levels = new List<double>();
				// With resolution 10, steps is 5.
				steps = (int)(resolution / 2);
				double level = 0;
				double halfWidth = 0;
				// Four fine levels close to the tip (r/100, r/75, r/50, r/30) come first, so the
				// list is not in ascending height order.
				levels.Add(radius / 100);
				levels.Add(radius / 75);
				levels.Add(radius / 50);
				levels.Add(radius / 30);
				// Adds the previous level before computing the next one, so the first value
				// appended is 0. With steps = 5 this loop runs 7 times and appends 0, r/7.5,
				// r/6.5, r/5.5, r/4.5, r/3.5 and r/2.5.
				for (int i = 0; i < (int)(steps * 1.4); i++) {
					levels.Add(level);
					level = radius / (steps * 1.5 - i);
				}
				// Fills the rest of the height evenly. With steps = 5 the last level is 0.4r, so
				// step is 0.12r and levels 0.52r, 0.64r, 0.76r, 0.88r and so on are appended while
				// below radius.
				double step = (radius - levels[levels.Count - 1]) / steps;
				level = levels[levels.Count - 1] + step;
				while (level < radius) {
					levels.Add(level);
					level += step;
				}
				radii = new double[levels.Count + 1];
				radiiSquared = new double[levels.Count + 1];
				heights = new double[levels.Count + 1];
				for (int i = 0; i < levels.Count; i++) {
					// A horizontal line at this height is intersected with the ball circle, and
					// the first hit's |X| is the ring radius. For a height h this half-width is
					// sqrt(2rh − h²); for example h = 0.4r gives 0.8r.
					Line2 line = new Line2(0, levels[i], 1, levels[i]);
					Point3D[] hits = line.IntersectCircle(new Point3D(0, radius, 0), radius);
					// When the line misses the circle, halfWidth keeps the previous ring's value.
					if (hits.Length > 0) {
						halfWidth = Math.Abs(hits[0].X);
					}
					radii[i] = halfWidth;
					radiiSquared[i] = halfWidth * halfWidth;
					heights[i] = levels[i];
				}
				// The extra last entry closes the profile at the full radius, at a height of one
				// radius above the tip.
				radii[radii.Length - 1] = radius;
				radiiSquared[radiiSquared.Length - 1] = radiusSquared;
				heights[heights.Length - 1] = radius;
			}
			// Tapered (V) cutter: the first ring is a flat tip of radius depth at height 0, then
			// rings widen evenly up the cone until they reach the tool radius.
			if (style == MillType.Triangle) {
				radii = new double[steps + 1];
				radiiSquared = new double[steps + 1];
				heights = new double[steps + 1];
				// Both heights are computed from half the included angle. tipHeight is measured
				// from the cone apex to where the cone is depth wide, and fullHeight is where it
				// is radius wide. Subtracting gives the usable cone length.
				double tipHeight = depth / AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle / 2), 791, 843);
				double fullHeight = diameter / 2 / AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle / 2), 598, 522);
				double coneHeight = fullHeight - tipHeight;
				double coneLevel = tipHeight;
				double ringRadius = depth;
				// Each iteration writes the current ring and then computes the next. Stored
				// heights are offsets from the flat tip, spaced coneHeight / steps apart.
				for (int i = 0; i < steps; i++) {
					radii[i] = ringRadius;
					radiiSquared[i] = ringRadius * ringRadius;
					heights[i] = coneLevel - tipHeight;
					coneLevel = tipHeight + coneHeight / steps * (i + 1);
					// The ring radius grows in proportion to the level along the cone and is
					// capped at radius, so rings past the full width stay at the tool radius.
					ringRadius = AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle / 2), 148, 200) * coneLevel;
					if (ringRadius > radius) {
						ringRadius = radius;
					}
				}
				// The final ring is the full radius at the top of the cone.
				radii[steps] = radius;
				radiiSquared[steps] = radiusSquared;
				heights[steps] = coneHeight;
			}
			// Corner-radius cutter: depth acts as the corner radius. The flat bottom spans radius
			// − depth and the corner rings rise from height 0 to depth.
			if (style == MillType.Rounded) {
				radii = new double[steps * 2 + 6];
				radiiSquared = new double[steps * 2 + 6];
				heights = new double[steps * 2 + 6];
				// Flat-bottom radius. For example, radius 5 and depth 1 give 4.
				double ringRadius = radius - depth;
				radii[0] = 0;
				radii[1] = 0.005 * ringRadius;
				radii[2] = 0.01 * ringRadius;
				radii[3] = 0.025 * ringRadius;
				radii[4] = 0.05 * ringRadius;
				radii[5] = 0.06 * ringRadius;
				// As in the flat branch, this fills indices 6 through steps + 4. The corner loop
				// below continues from index steps + 5, so the two ranges meet without overlap.
				for (int i = 0; i < steps - 1; i++) {
					radii[i + 6] = ringRadius * (i + 1) / steps;
				}
				double ringHeight = 0;
				// The first corner entry is the edge of the flat bottom at height 0. Later entries
				// take the height and radius computed in the previous pass.
				for (int i = 0; i < steps; i++) {
					radii[i + steps + 5] = ringRadius;
					radiiSquared[i + steps + 5] = ringRadius * ringRadius;
					heights[i + steps + 5] = ringHeight;
					// Heights grow as depth / (steps + 1 − i), so with steps = 10 the stored
					// heights are 0, depth/11, depth/10, … depth/3. Samples crowd toward the
					// bottom of the corner.
					ringHeight = depth / (steps + 1 - i);
					double arc = LayoutHelper.Evaluate((depth - ringHeight) / depth, 454, 496);
					double reach = depth * ScriptPlotter.CosOrSqrt(arc, 785, 893);
					ringRadius = reach + (radius - depth);
				}
				// The last entry places the full radius at the top of the corner, height depth.
				radii[radii.Length - 1] = radius;
				radiiSquared[radiiSquared.Length - 1] = radiusSquared;
				heights[heights.Length - 1] = depth;
			}
			// The origin is always the first point, so the cloud has at least one entry even for a
			// zero-radius tool.
			points.Add(new Point3D());
			for (int i = 0; i < radii.Length; i++) {
				// A zero-radius ring would be a single point, so only the axis point at that
				// height is added.
				if (radii[i] == 0.0) {
					points.Add(new Point3D(0, 0, heights[i]));
					continue;
				}
				// Smaller rings get fewer circle points. The count starts from 64 × ring radius /
				// radius (a ring at half the radius asks for 32) and is passed with maxSegments as
				// the limit.
				List<double[]> circle = CurveMath.CirclePoints(0, 0, radii[i], Interpolator.Limit(segments * radii[i] / radius, maxSegments, 563, 573));
				foreach (double[] coordinates in circle) {
					// Rounding tiny coordinates to exactly 0 lets points that differ only by
					// floating-point noise match in the equality test below.
					Point3D point = CleanPoint(coordinates[0], coordinates[1], heights[i]);
					bool found = false;
					// Linear search over all points so far. Building the cloud is quadratic in the
					// point count, which grows with the resolution.
					foreach (Point3D existing in points) {
						if (ScriptEditorControl.ArePointsEqual(existing, point, 371, 287)) {
							found = true;
							break;
						}
					}
					if (!found) {
						points.Add(point);
					}
				}
			}
			UpdateProfile();
		}
		/// <summary>
		/// Zeroes any component whose magnitude is at most 1e-8. For example, a circle point at 90°
		/// with X around 6e-17 becomes X = 0.
		/// </summary>
		private Point3D CleanPoint(double x, double y, double z) {
			return new Point3D((Math.Abs(x) > 1E-08) ? x : 0, (Math.Abs(y) > 1E-08) ? y : 0, (Math.Abs(z) > 1E-08) ? z : 0);
		}
		/// <summary>
		/// Starts from the square that encloses the cutter circle around the axis (diameter 10
		/// gives −5, −5, 10, 10) and passes it with a margin of a tenth of the radius. boundsRadius
		/// is only set by BuildProfile.
		/// </summary>
		public override System.Windows.Rect GetBounds() {
			System.Windows.Rect result = new System.Windows.Rect(-boundsRadius, -boundsRadius, 2 * boundsRadius, 2 * boundsRadius);
			TableParser.ScaleOrInflateRect(ref result, boundsRadius / 10, boundsRadius / 10, 989, 897);
			return result;
		}
		/// <summary>
		/// position is the tool tip and vertex the mesh vertex being tested. The planar distance
		/// between them decides whether the vertex is under the tool. Returns the resulting X, Y, Z
		/// as a float array, or null when the tool doesn't affect the vertex.
		/// </summary>
		public override float[] IntersectRay(Vector3 position, Vector3 previous, Vector3 vertex) {
			// A vertex exactly at tip height is never returned.
			if (vertex.Z == position.Z) {
				return null;
			}
			double dx = vertex.X - position.X;
			double dy = vertex.Y - position.Y;
			double distanceSquared = dx * dx + dy * dy;
			// Flat and plasma tools are tested as a single disc using flatRadiusSquared; the ring
			// arrays are not consulted. For example, radius 5, tip (0,0,2) and vertex (3,4,7) give
			// a distance squared of 25, which is inside the disc, so the result is (3,4,2) when
			// previous.Z is not above 2.
			if (style == MillType.Flat || style == MillType.Plasma) {
				if (!(distanceSquared <= flatRadiusSquared)) {
					return null;
				}
				// When previous lies above the tip, previous is returned unchanged, taking
				// priority over the vertex.
				if (previous.Z > position.Z) {
					return new float[] { previous.X, previous.Y, previous.Z };
				}
				// A vertex above the tip keeps its X and Y and is moved to the tip height.
				if (vertex.Z > position.Z) {
					return new float[] { vertex.X, vertex.Y, position.Z };
				}
				return null;
			}
			// Shaped tools: rings are scanned in array order and the first one that both covers
			// the vertex horizontally and lies at or below it decides. Its surface height becomes
			// the returned Z.
			for (int i = 0; i < radii.Length; i++) {
				if (distanceSquared <= radiiSquared[i] && vertex.Z >= position.Z + heights[i]) {
					if (previous.Z > position.Z) {
						return new float[] { previous.X, previous.Y, previous.Z };
					}
					if (vertex.Z > position.Z) {
						return new float[] { vertex.X, vertex.Y, (float)(position.Z + heights[i]) };
					}
					return null;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns a new list with each profile point shifted by offset; the stored points are
		/// unchanged. It is empty until BuildProfile has run.
		/// </summary>
		public List<Point3D> TransformPoints(Point3D offset) {
			List<Point3D> list = new List<Point3D>();
			foreach (Point3D point in points) {
				list.Add(new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z));
			}
			return list;
		}
		/// <summary>
		/// Flat tools use their own handler; every other style, plasma included, falls through to
		/// the base implementation.
		/// </summary>
		public override float[] IntersectTool(Vector3 position, Vector3 direction, MeshFace face) {
			switch (style) {
			case MillType.Flat:
				return IntersectFlatTool(position, direction, face);
			default:
				return base.IntersectTool(position, direction, face);
			}
		}
		private float[] IntersectFlatTool(Vector3 position, Vector3 direction, MeshFace face) {
			return null;
		}
		/// <summary>
		/// Chooses the Segment shape for the current style using radius, depth, angle and thickness
		/// as they are now. Plasma and any unlisted style leave Segment as it was.
		/// </summary>
		private void UpdateProfile() {
			switch (style) {
			case MillType.Flat:
				Segment = new SlopedProfile(radius, thickness);
				return;
			case MillType.Ball:
				Segment = new Bootstrap(radius, thickness);
				return;
			case MillType.Rounded:
				Segment = new ColorConverter(radius, depth, thickness);
				return;
			case MillType.Triangle:
				// With a nonzero depth the tapered tool is a composite of the cone followed by a
				// flat tip of radius depth. With zero depth the cone alone is used.
				if (depth != 0.0) {
					ArcTrajectory cone = new ArcTrajectory(radius, angle, thickness);
					SlopedProfile tip = new SlopedProfile(depth, thickness);
					CompositeTrajectory composite = new CompositeTrajectory(radius, thickness);
					Segment = composite;
					composite.GetSegments().Add(cone);
					composite.GetSegments().Add(tip);
					return;
				}
				Segment = new ArcTrajectory(radius, angle, thickness);
				return;
			default:
				return;
			}
		}
		/// <summary>
		/// Reads only the attributes below, with 0 or false when missing. Overlap, clearance,
		/// corner, speed, coolant, plunge, tolerance and offset keep their current values.
		/// </summary>
		public override void ReadXml(XmlTextReader reader) {
			base.ReadXml(reader);
			width = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.DecodeString2(673209348)), 0d);
			diameter = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.ResolveString2(2082973836)), 0d);
			shankDiameter = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.DecodeString(1266591344)), 0d);
			thickness = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.DecodeString4(877433881)), 0d);
			height = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.Decode(1825513715)), 0d);
			isBall = ValueConverter2.ToBool(reader.GetAttribute(StringDecoder.DecodeString3(1419167487)), false);
			feed = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.ResolveString2(2082973827)), 0d);
			style = (MillType)ValueConverter2.ToInt(reader.GetAttribute(StringDecoder.DecodeString5(1122166743)), 0);
			depth = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.DecodeString(1266591359)), 0d);
			angle = ValueConverter2.ToDouble(reader.GetAttribute(StringDecoder.DecodeString4(877433880)), 0d);
			// Rebuilds Segment from the new style, but radius is not recomputed here, so the
			// Segment uses whatever radius the tool already held until BuildProfile runs.
			UpdateProfile();
		}
		/// <summary>
		/// Writes the same ten settings that ReadXml reads, after the base attributes, using each
		/// value's default ToString form.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer) {
			base.WriteXml(writer);
			writer.WriteAttributeString(StringDecoder.DecodeString2(673209348), width.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString5(1122166736), diameter.ToString());
			writer.WriteAttributeString(StringDecoder.ResolveString3(1195819771), shankDiameter.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString4(877433881), thickness.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString3(1419167486), height.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString2(673209351), isBall.ToString());
			writer.WriteAttributeString(StringDecoder.DecodeString5(1122166737), feed.ToString());
			writer.WriteAttributeString(StringDecoder.ResolveString3(1195819770), ((int)style).ToString());
			writer.WriteAttributeString(StringDecoder.DecryptString(65597342), depth.ToString());
			writer.WriteAttributeString(StringDecoder.ResolveString2(2082973826), angle.ToString());
		}
		/// <summary>
		/// Called once per named field. Each recognised name consumes exactly the bytes for its
		/// type: 8 for a double, 4 for an Int32 enum, 1 for a bool. An unrecognised name reads
		/// nothing from the stream.
		/// </summary>
		protected override void ReadBinaryField(BinaryReader reader, string name) {
			if (name == null) {
				return;
			}
			// The value types here must match those used by WriteBinary for the same field, or the
			// reader will be misaligned for every following field.
			if (name == StringDecoder.ResolveString2(2082973825))
				width = reader.ReadDouble();
			else if (name == StringDecoder.ResolveString(1296866911))
				diameter = reader.ReadDouble();
			else if (name == StringDecoder.DecodeString(1266591344))
				shankDiameter = reader.ReadDouble();
			else if (name == StringDecoder.Decode(1825513714))
				thickness = reader.ReadDouble();
			else if (name == StringDecoder.DecryptString(65597343))
				height = reader.ReadDouble();
			else if (name == StringDecoder.ResolveString2(2082973824))
				isBall = reader.ReadBoolean();
			else if (name == StringDecoder.ResolveString(1296866910))
				feed = reader.ReadDouble();
			else if (name == StringDecoder.DecodeString(1266591358))
				style = (MillType)reader.ReadInt32();
			else if (name == StringDecoder.Decode(1825513713))
				overlap = reader.ReadDouble();
			else if (name == StringDecoder.DecryptString(65597340))
				clearance = reader.ReadDouble();
			else if (name == StringDecoder.DecodeString5(1122166738))
				depth = reader.ReadDouble();
			else if (name == StringDecoder.DecodeString(1266591357))
				angle = reader.ReadDouble();
			else if (name == StringDecoder.DecodeString3(1419167481))
				corner = (JoinStyle)reader.ReadInt32();
			else if (name == StringDecoder.ResolveString2(2082973831))
				speed = reader.ReadDouble();
			else if (name == StringDecoder.ResolveString3(1195819773))
				useCoolant = reader.ReadBoolean();
			else if (name == StringDecoder.Decode(1825513712))
				plunge = reader.ReadDouble();
			else if (name == StringDecoder.DecodeString2(673209350))
				Tolerance = reader.ReadDouble();
			else if (name == StringDecoder.ResolveString(1296866924))
				Offset = reader.ReadDouble();
		}
		/// <summary>
		/// Writes all 18 settings as named fields: style and corner as ints, isBall and useCoolant
		/// as bools, the rest as doubles. ReadBinaryField reads them back in any order by name.
		/// </summary>
		protected override void WriteBinary(BinaryWriter writer) {
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591356), width);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166736), diameter);
			PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597341), shankDiameter);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433881), thickness);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296866909), height);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209351), isBall);
			PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513615), feed);
			PointSerializer.WriteInt(writer, StringDecoder.ResolveString3(1195819770), (int)style);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973830), overlap);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167480), clearance);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591359), depth);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166739), angle);
			PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597338), (int)corner);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433887), speed);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866908), useCoolant);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209345), plunge);
			PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513614), Tolerance);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819772), Offset);
		}
		/// <summary>
		/// Numeric settings default to 0 and useCoolant to false when a key is absent. Neither
		/// BuildProfile nor UpdateProfile is called afterwards.
		/// </summary>
		protected override void ReadProperties(ControlFocusHelper properties) {
			width = properties.GetDouble(StringDecoder.Decode(1825513613), 0d);
			diameter = properties.GetDouble(StringDecoder.ResolveString(1296866851), 0d);
			shankDiameter = properties.GetDouble(StringDecoder.DecryptString(65597339), 0d);
			thickness = properties.GetDouble(StringDecoder.DecodeString(1266591355), 0d);
			height = properties.GetDouble(StringDecoder.ResolveString2(2082973829), 0d);
			feed = properties.GetDouble(StringDecoder.Decode(1825513612), 0d);
			overlap = properties.GetDouble(StringDecoder.ResolveString(1296866850), 0d);
			clearance = properties.GetDouble(StringDecoder.DecryptString(65597336), 0d);
			depth = properties.GetDouble(StringDecoder.DecodeString(1266591354), 0d);
			angle = properties.GetDouble(StringDecoder.ResolveString2(2082973828), 0d);
			// The stored style text is normalised before comparison. A value matching none of the
			// five names leaves style unchanged.
			string styleName = MotionScript.NormalizeText(properties.GetString(StringDecoder.DecodeString4(877433886), StringDecoder.ResolveString2(2082973947)), 343, 358);
			if (styleName == StringDecoder.ResolveString(1296866849))
				style = MillType.Flat;
			else if (styleName == StringDecoder.DecodeString4(877433885))
				style = MillType.Ball;
			else if (styleName == StringDecoder.DecryptString(65597337))
				style = MillType.Plasma;
			else if (styleName == StringDecoder.DecodeString5(1122166748))
				style = MillType.Rounded;
			else if (styleName == StringDecoder.DecodeString(1266591353))
				style = MillType.Triangle;
			// Same pattern for the corner join: three names are recognised and anything else keeps
			// the current corner.
			string cornerName = MotionScript.NormalizeText(properties.GetString(StringDecoder.ResolveString(1296866848), StringDecoder.DecodeString3(1419167483)), 133, 180);
			if (cornerName == StringDecoder.DecodeString2(673209357))
				corner = JoinStyle.None;
			else if (cornerName == StringDecoder.ResolveString(1296866855))
				corner = JoinStyle.Round;
			else if (cornerName == StringDecoder.DecodeString4(877433884))
				corner = JoinStyle.Chamfer;
			speed = properties.GetDouble(StringDecoder.Decode(1825513611), 0d);
			useCoolant = properties.GetBool(StringDecoder.ResolveString(1296866854), false);
			plunge = properties.GetDouble(StringDecoder.ResolveString2(2082973946), 0d);
			Tolerance = properties.GetDouble(StringDecoder.Decode(1825513610), 0d);
			Offset = properties.GetDouble(StringDecoder.ResolveString(1296866853), 0d);
		}
		/// <summary>
		/// Writes the same settings as ReadProperties. Style and corner are stored as text chosen
		/// by a switch, so a value outside the listed cases writes nothing for that key.
		/// </summary>
		protected override void WriteProperties(ControlFocusHelper properties) {
			properties.SetValue(StringDecoder.Decode(1825513613), width);
			properties.SetValue(StringDecoder.DecryptString(65597414), diameter);
			properties.SetValue(StringDecoder.ResolveString2(2082973945), shankDiameter);
			properties.SetValue(StringDecoder.ResolveString(1296866852), thickness);
			properties.SetValue(StringDecoder.DecodeString(1266591352), height);
			properties.SetValue(StringDecoder.Decode(1825513612), feed);
			properties.SetValue(StringDecoder.DecryptString(65597415), overlap);
			properties.SetValue(StringDecoder.ResolveString2(2082973944), clearance);
			properties.SetValue(StringDecoder.ResolveString(1296866859), depth);
			properties.SetValue(StringDecoder.DecodeString(1266591239), angle);
			switch (style) {
			case MillType.Flat:
				properties.SetValue(StringDecoder.DecodeString5(1122166749), StringDecoder.Decode(1825513609));
				break;
			case MillType.Ball:
				properties.SetValue(StringDecoder.DecodeString2(673209344), StringDecoder.DecodeString(1266591238));
				break;
			case MillType.Rounded:
				properties.SetValue(StringDecoder.DecodeString4(877433886), StringDecoder.ResolveString2(2082973951));
				break;
			case MillType.Triangle:
				properties.SetValue(StringDecoder.ResolveString3(1195819775), StringDecoder.DecryptString(65597412));
				break;
			case MillType.Plasma:
				properties.SetValue(StringDecoder.DecodeString3(1419167482), StringDecoder.ResolveString(1296866858));
				break;
			}
			properties.SetValue(StringDecoder.DecodeString2(673209347), StringDecoder.DecodeString(1266591237));
			switch (corner) {
			case JoinStyle.None:
				properties.SetValue(StringDecoder.ResolveString(1296866848), StringDecoder.DecodeString3(1419167483));
				break;
			case JoinStyle.Round:
				properties.SetValue(StringDecoder.ResolveString2(2082973950), StringDecoder.DecodeString4(877433875));
				break;
			case JoinStyle.Chamfer:
				properties.SetValue(StringDecoder.DecryptString(65597413), StringDecoder.ResolveString3(1195819774));
				break;
			}
			properties.SetValue(StringDecoder.DecodeString(1266591236), speed);
			properties.SetValue(StringDecoder.Decode(1825513608), useCoolant);
			properties.SetValue(StringDecoder.DecryptString(65597410), plunge);
			properties.SetValue(StringDecoder.ResolveString2(2082973949), Tolerance);
			properties.SetValue(StringDecoder.ResolveString(1296866853), Offset);
		}
		/// <summary>
		/// Meshes belong to one manager. A different manager than Target causes the old meshes to
		/// be disposed and rebuilt for the new one.
		/// </summary>
		public override void BuildToolpaths(GeometryManager manager) {
			if (!ReferenceEquals(manager, Target)) {
				foreach (MeshBuilder mesh in meshes) {
					mesh.Dispose();
				}
				meshes.Clear();
			}
			int segments = 180;
			double unit = CurveMath.UnitScale / 2;
			// Meshes are built only when the list is empty, so with the same manager later changes
			// to diameter or style don't reach the display meshes.
			if (meshes.Count == 0) {
				Matrix3D transform;
				switch (style) {
				// Flat cutter: a cylinder of the cutter radius, thickness long (10 when thickness
				// is 0 or less), with the shank stacked on top. The shank's diameter falls back to
				// the cutter diameter when shankDiameter is 0.
				case MillType.Flat:
				{
					CylinderMeshBuilder cutter = new CylinderMeshBuilder(manager);
					cutter.Configure(diameter / 2, diameter / 2, thickness > 0 ? thickness : 10, true);
					cutter.SetColor(TerrainRenderer.PickNamedColor(742, 693));
					cutter.SetSegments(segments);
					cutter.Initialize();
					cutter.RebuildBuffers();
					meshes.Add(cutter);
					CylinderMeshBuilder shank = new CylinderMeshBuilder(manager);
					shank.SetSegments(segments);
					shank.SetColor(ColorConverter.PickColor(927, 1019));
					// The shank length uses height only when thickness is positive and otherwise
					// 40. The check is on thickness, not height.
					shank.Configure((shankDiameter > 0 ? shankDiameter : diameter) / 2, (shankDiameter > 0 ? shankDiameter : diameter) / 2, thickness > 0 ? height : 40, true);
					shank.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, thickness > 0 ? thickness : 10));
					shank.TransformGeometry(transform);
					shank.RebuildBuffers();
					meshes.Add(shank);
					break;
				}
				// Ball cutter: the ball part is scaled to the radius and lifted by one radius, and
				// the straight flute starts one radius up and is shortened by the same amount. For
				// example, diameter 6 and thickness 20 give a flute from 3 to 20 and the shank
				// from 20 upward.
				case MillType.Ball:
				{
					RibbonMeshBuilder tip = new RibbonMeshBuilder(manager);
					tip.SetScale(diameter / 2);
					tip.SetColor(PageCache.ColorFor(26, 61));
					tip.SetSegmentCount(segments);
					tip.SetStepCount(segments);
					tip.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, diameter / 2));
					tip.TransformGeometry(transform);
					tip.RebuildBuffers();
					meshes.Add(tip);
					CylinderMeshBuilder cutter = new CylinderMeshBuilder(manager);
					cutter.Configure(diameter / 2, diameter / 2, thickness > 0 ? thickness - diameter / 2 : 10 - diameter / 2, true);
					cutter.SetColor(PageCache.ColorFor(448, 487));
					cutter.SetSegments(segments);
					cutter.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, diameter / 2));
					cutter.TransformGeometry(transform);
					cutter.RebuildBuffers();
					meshes.Add(cutter);
					CylinderMeshBuilder shank = new CylinderMeshBuilder(manager);
					shank.Configure((shankDiameter > 0 ? shankDiameter : diameter) / 2, (shankDiameter > 0 ? shankDiameter : diameter) / 2, thickness > 0 ? height : 40, true);
					shank.SetColor(ColorConverter.PickColor(144, 244));
					shank.SetSegments(segments);
					shank.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, thickness > 0 ? thickness : 10));
					shank.TransformGeometry(transform);
					shank.RebuildBuffers();
					meshes.Add(shank);
					break;
				}
				case MillType.Rounded:
				{
					CylinderMeshBuilder cutter = new CylinderMeshBuilder(manager);
					cutter.Configure(diameter / 2, diameter / 2, thickness > 0 ? thickness : 10, true);
					cutter.SetColor(Colors.Gold);
					cutter.SetSegments(segments);
					cutter.Initialize();
					cutter.RebuildBuffers();
					meshes.Add(cutter);
					CylinderMeshBuilder shank = new CylinderMeshBuilder(manager);
					shank.SetSegments(segments);
					shank.SetColor(Colors.Silver);
					shank.Configure((shankDiameter > 0 ? shankDiameter : diameter) / 2, (shankDiameter > 0 ? shankDiameter : diameter) / 2, thickness > 0 ? height : 40, true);
					shank.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, thickness > 0 ? thickness : 10));
					shank.TransformGeometry(transform);
					shank.RebuildBuffers();
					meshes.Add(shank);
					break;
				}
				// Tapered cutter: the same tipHeight and fullHeight computation as BuildProfile
				// gives the cone length, and the shank starts at the top of the cone.
				case MillType.Triangle:
				{
					double tipHeight = depth / AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle / 2), 722, 654);
					double fullHeight = diameter / 2 / AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle / 2), 28, 64);
					double coneHeight = fullHeight - tipHeight;
					CylinderMeshBuilder cone = new CylinderMeshBuilder(manager);
					// The cone runs from radius depth at the bottom to the tool radius at the top,
					// over coneHeight.
					cone.Configure(depth, diameter / 2, coneHeight, true);
					cone.SetColor(TerrainRenderer.PickNamedColor(757, 683));
					cone.SetSegments(segments);
					cone.Initialize();
					cone.RebuildBuffers();
					meshes.Add(cone);
					CylinderMeshBuilder shank = new CylinderMeshBuilder(manager);
					// Unlike the other styles, the shank length here falls back to 50 when height
					// itself is 0 or less.
					shank.Configure((shankDiameter > 0 ? shankDiameter : diameter) / 2, (shankDiameter > 0 ? shankDiameter : diameter) / 2, height > 0 ? height : 50, true);
					shank.SetColor(ColorConverter.PickColor(423, 451));
					shank.SetSegments(segments);
					shank.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, coneHeight));
					shank.TransformGeometry(transform);
					shank.RebuildBuffers();
					meshes.Add(shank);
					break;
				}
				// Plasma torch: five stacked cylinders sized only from CurveMath.UnitScale (U),
				// independent of diameter. They occupy 0–10U, 10–20U, 20–40U, 40–55U and 55–155U,
				// with end radii stepping from 1.25U up to 10U and back to 8.75U.
				case MillType.Plasma:
				{
					CylinderMeshBuilder mesh = new CylinderMeshBuilder(manager);
					// unit is half of U, so unit × 2.5 is a radius of 1.25U.
					mesh.Configure(unit * 2.5, unit * 10, CurveMath.UnitScale * 10, true);
					mesh.SetColor(SpriteList.GetNamedColor(559, 550));
					mesh.SetSegments(segments);
					mesh.Initialize();
					mesh.RebuildBuffers();
					meshes.Add(mesh);
					mesh = new CylinderMeshBuilder(manager);
					mesh.Configure(unit * 15, unit * 20, CurveMath.UnitScale * 10, true);
					mesh.SetColor(ConvertHelper.CreateColor(491, 428));
					mesh.SetSegments(segments);
					mesh.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, CurveMath.UnitScale * 10));
					mesh.TransformGeometry(transform);
					mesh.RebuildBuffers();
					meshes.Add(mesh);
					mesh = new CylinderMeshBuilder(manager);
					mesh.Configure(unit * 20, unit * 20, CurveMath.UnitScale * 20, true);
					mesh.SetColor(ConvertHelper.CreateColor(328, 271));
					mesh.SetSegments(segments);
					mesh.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, CurveMath.UnitScale * 20));
					mesh.TransformGeometry(transform);
					mesh.RebuildBuffers();
					meshes.Add(mesh);
					mesh = new CylinderMeshBuilder(manager);
					mesh.Configure(unit * 20, unit * 17.5, CurveMath.UnitScale * 15, true);
					mesh.SetColor(ColorConverter.PickColor(754, 662));
					mesh.SetSegments(segments);
					mesh.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, CurveMath.UnitScale * 40));
					mesh.TransformGeometry(transform);
					mesh.RebuildBuffers();
					meshes.Add(mesh);
					mesh = new CylinderMeshBuilder(manager);
					mesh.Configure(unit * 17.5, unit * 17.5, CurveMath.UnitScale * 100, true);
					mesh.SetColor(ColorConverter.PickColor(206, 170));
					mesh.SetSegments(segments);
					mesh.Initialize();
					transform = Matrix3D.Identity;
					transform.Translate(new Vector3D(0, 0, CurveMath.UnitScale * 55));
					mesh.TransformGeometry(transform);
					mesh.RebuildBuffers();
					meshes.Add(mesh);
					break;
				}
				}
			}
			// The base build runs every time, including when the meshes were reused.
			base.BuildToolpaths(manager);
		}
		/// <summary>
		/// Draws the meshes at position after the base drawing. Nothing tool-specific is drawn when
		/// there is no Target.
		/// </summary>
		public override void Draw(Point3D position) {
			base.Draw(position);
			if (Target == null) {
				return;
			}
			// Z is negated in the translation. The push here is matched by the pop in the finally
			// block, so the device's matrix stack is restored even if rendering throws.
			Target.Device().PushMatrix();
			Target.Device().Translate(position.X, position.Y, -position.Z);
			Target.Device().ApplyMatrix();
			try {
				foreach (CuboidModel model in models) {
					model.Refresh();
				}
				foreach (MeshBuilder mesh in meshes) {
					mesh.Render();
				}
			} finally {
				Target.Device().PopMatrix();
			}
		}
		/// <summary>
		/// Returns codes 20 and 21 when a spindle speed is set and code 6 when Tolerance is
		/// positive. For example, speed 1000 with tolerance 0 gives {20, 21}, and an all-zero tool
		/// gives an empty array.
		/// </summary>
		public override int[] GetCodes() {
			List<int> codes = new List<int>();
			if (speed > 0) {
				codes.AddRange(new int[] { 20, 21 });
			}
			if (Tolerance > 0) {
				codes.Add(6);
			}
			return codes.ToArray();
		}
		/// <summary>
		/// Applies one editor value by index. Numeric inputs pass through Math.Abs, so negatives
		/// become positive. Indices 1, 5, 6 and 19 return false, every other index returns true,
		/// and unknown indices change nothing.
		/// </summary>
		public override bool SetParameter(int index, object value) {
			switch (index) {
			case 0:
				Label = (string)value;
				return true;
			case 1:
				// The value is an array whose first element is the chosen display name. This
				// writes the field directly, so isBall and Segment are not updated as set_Style
				// would do.
				style = ParseStyle(((Array)value).GetValue(0).ToString());
				return false;
			case 2:
				Count = StateTracker.AbsOrSign(ValueConverter2.ToInt(value, 0), 815, 781);
				return true;
			case 3:
				// Depth here is the inherited member, separate from the private depth field set by
				// index 10.
				Depth = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 4:
				width = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 5:
			{
				// A tolerance larger than diameter is ignored. With diameter 6, a value of 2 is
				// stored and 8 is dropped.
				double tolerance = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				if (tolerance <= diameter) {
					Tolerance = tolerance;
				}
				return false;
			}
			case 6:
				Offset = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return false;
			case 7:
				Feed = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 8:
				Stepover = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 9:
				Enabled = (bool)value;
				return true;
			case 10:
				depth = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				// The corner or tip size is capped at the radius. With diameter 6, an input of 5
				// becomes 3.
				if (depth > diameter / 2) {
					depth = diameter / 2;
				}
				return true;
			case 11:
				angle = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				// The angle is kept between 1 and 89 degrees. For example, −120 becomes 120 after
				// Math.Abs and is then clamped to 89.
				if (angle == 0) {
					angle = 1;
				}
				if (angle >= 90) {
					angle = 89;
				}
				return true;
			case 12:
				overlap = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 13:
				clearance = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 14:
			{
				double size = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				if (size > 0) {
					diameter = size;
				}
				// radius is refreshed even when a zero size leaves diameter unchanged.
				// boundsRadius, the ring arrays and the meshes wait for BuildProfile and
				// BuildToolpaths.
				radius = diameter / 2;
				return true;
			}
			case 15:
				shankDiameter = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 16:
				thickness = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 17:
				height = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			case 18:
			{
				// Matches the chosen display text against translated names. Anything unrecognised,
				// including the first option, leaves the corner at None.
				string cornerName = ((Array)value).GetValue(0).ToString();
				corner = JoinStyle.None;
				if (cornerName == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209346))) {
					corner = JoinStyle.Round;
				}
				if (cornerName == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209469))) {
					corner = JoinStyle.Chamfer;
				}
				return true;
			}
			case 19:
				speed = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				// Setting a speed also gives plunge a default equal to the diameter, but only when
				// plunge is still 0.
				if (plunge == 0) {
					plunge = diameter;
				}
				return false;
			case 20:
				useCoolant = (bool)value;
				return true;
			case 21:
				plunge = Math.Abs(ValueConverter2.ToDouble(value, 0d));
				return true;
			default:
				return true;
			}
		}
		/// <summary>
		/// Mirrors SetParameter's indices. Indices 1 and 18 return the current choice first,
		/// followed by the list of options, all translated. Unknown indices return null.
		/// </summary>
		public override object GetParameter(int index) {
			switch (index) {
			case 0:
				return Label;
			case 1:
				// Element 0 is the current style's translated name and the next five are the
				// selectable styles.
				return new string[] {
					Localizer.ResourceLookup.Translate(GetStyleName(style)),
					Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597411)),
					Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513607)),
					Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591235)),
					Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866857)),
					Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973948))
				};
			case 2:
				return Count;
			case 3:
				return Depth;
			case 4:
				return width;
			case 5:
				return Tolerance;
			case 6:
				return Offset;
			case 7:
				return Feed;
			case 8:
				return Stepover;
			case 9:
				return Enabled;
			case 10:
				return depth;
			case 11:
				return angle;
			case 12:
				return overlap;
			case 13:
				return clearance;
			case 14:
				return diameter;
			case 15:
				return shankDiameter;
			case 16:
				return thickness;
			case 17:
				return height;
			case 18:
			{
				// The first element reflects the current corner and the remaining three are the
				// choices offered.
				string current = StringDecoder.ResolveString(1296866856);
				if (corner == JoinStyle.Round) {
					current = StringDecoder.DecodeString3(1419167477);
				}
				if (corner == JoinStyle.Chamfer) {
					current = StringDecoder.ResolveString(1296866863);
				}
				return new string[] {
					Localizer.ResourceLookup.Translate(current),
					Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209468)),
					Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167477)),
					Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433874))
				};
			}
			case 19:
				return speed;
			case 20:
				return useCoolant;
			case 21:
				return plunge;
			default:
				return null;
			}
		}
		/// <summary>
		/// Indices 0 to 21 have fixed names here. Any other index is passed on to
		/// GetExtraParameterName.
		/// </summary>
		public override string GetParameterName(int index) {
			switch (index) {
			case 0:
				return StringDecoder.ResolveString3(1195819649);
			case 1:
				return StringDecoder.DecodeString2(673209471);
			case 2:
				return StringDecoder.DecodeString4(877433873);
			case 3:
				return StringDecoder.DecodeString5(1122166761);
			case 4:
				return StringDecoder.DecodeString3(1419167424);
			case 5:
				return StringDecoder.ResolveString3(1195819730);
			case 6:
				return StringDecoder.DecodeString2(673209384);
			case 7:
				return StringDecoder.DecodeString4(877433914);
			case 8:
				return StringDecoder.DecodeString5(1122166750);
			case 9:
				return StringDecoder.DecodeString3(1419167476);
			case 10:
				return StringDecoder.ResolveString3(1195819648);
			case 11:
				return StringDecoder.DecodeString2(673209584);
			case 12:
				return StringDecoder.DecodeString4(877433872);
			case 13:
				return StringDecoder.DecodeString5(1122166751);
			case 14:
				return StringDecoder.DecodeString3(1419167479);
			case 15:
				return StringDecoder.ResolveString3(1195819651);
			case 16:
				return StringDecoder.DecodeString2(673209470);
			case 17:
				return StringDecoder.DecodeString4(877433879);
			case 18:
				return StringDecoder.DecodeString5(1122166744);
			case 19:
				return StringDecoder.DecodeString3(1419167253);
			case 20:
				return StringDecoder.ResolveString3(1195819650);
			case 21:
				return StringDecoder.DecodeString2(673209465);
			default:
				return GetExtraParameterName(index);
			}
		}
		public override int GetVersion() {
			return 22;
		}
		/// <summary>
		/// Supplies the current-choice entry for parameter index 1. A style outside the five listed
		/// gets a separate fallback name.
		/// </summary>
		private string GetStyleName(MillType value) {
			switch (value) {
			case MillType.Flat:
				return StringDecoder.ResolveString2(2082973939);
			case MillType.Ball:
				return StringDecoder.DecodeString(1266591235);
			case MillType.Rounded:
				return StringDecoder.Decode(1825513607);
			case MillType.Triangle:
				return StringDecoder.ResolveString(1296866857);
			case MillType.Plasma:
				return StringDecoder.DecryptString(65597408);
			default:
				return StringDecoder.DecodeString(1266591437);
			}
		}
		/// <summary>
		/// Compares the display text with each translated style name in turn. Text matching none of
		/// them yields Flat.
		/// </summary>
		private MillType ParseStyle(string name) {
			if (Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973938)) == name) {
				return MillType.Ball;
			}
			if (Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433878)) == name) {
				return MillType.Flat;
			}
			if (Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973937)) == name) {
				return MillType.Rounded;
			}
			if (Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433877)) == name) {
				return MillType.Triangle;
			}
			if (Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973948)) == name) {
				return MillType.Plasma;
			}
			return MillType.Flat;
		}
		/// <summary>
		/// Gives a per-style type name, with a fallback for any style not listed.
		/// </summary>
		public string GetTypeName() {
			switch (style) {
			case MillType.Flat:
				return StringDecoder.DecodeString3(1419167478);
			case MillType.Ball:
				return StringDecoder.DecodeString5(1122166745);
			case MillType.Rounded:
				return StringDecoder.ResolveString3(1195819653);
			case MillType.Triangle:
				return StringDecoder.DecodeString2(673209464);
			case MillType.Plasma:
				return StringDecoder.DecodeString4(877433876);
			default:
				return StringDecoder.DecodeString5(1122166639);
			}
		}
		/// <summary>
		/// Compares nine settings with exact double equality. Depth, angle, corner, speed, coolant,
		/// plunge, tolerance and offset are not compared, so tools that differ only in those count
		/// as equivalent.
		/// </summary>
		protected override bool IsEquivalent(CamOperation operation) {
			MillTool other = operation as MillTool;
			return width == other.width
				&& diameter == other.diameter
				&& shankDiameter == other.shankDiameter
				&& thickness == other.thickness
				&& height == other.height
				&& overlap == other.overlap
				&& clearance == other.clearance
				&& feed == other.feed
				&& style == other.style;
		}
		/// <summary>
		/// Picks a named colour from the XOR of the two arguments, for results 80 through 86.
		/// </summary>
		internal static Color GetColor(int a, int b) {
			while (true) {
				switch (b ^ a) {
				case 80:
					return Colors.Brown;
				case 81:
					return Colors.Peru;
				case 82:
					return Colors.AntiqueWhite;
				case 83:
					return Colors.FloralWhite;
				case 84:
					return Colors.YellowGreen;
				case 85:
					return Colors.Lime;
				case 86:
					return Colors.SpringGreen;
				}
			}
		}

		/// <summary>
		/// Closes the given window; any closing handlers it has run as part of this call.
		/// </summary>
		internal static void CloseWindow(System.Windows.Window window, int key1, int key2)
		{
			window.Close();
		}

		/// <summary>
		/// Returns the path from Environment.GetFolderPath for the given special folder, which
		/// depends on the current user and platform.
		/// </summary>
		internal static string GetFolderPathOf(Environment.SpecialFolder folder, int key1, int key2)
		{
			return Environment.GetFolderPath(folder);
		}

		/// <summary>
		/// Returns the runtime type of value; a null value throws NullReferenceException.
		/// </summary>
		internal static Type GetObjectType(object value, int key1, int key2)
		{
			return value.GetType();
		}

		/// <summary>
		/// Invokes every handler attached to the delegate synchronously, in order, with the given
		/// sender and args; a null handler throws.
		/// </summary>
		internal static void InvokeEvent(EventHandler handler, object sender, EventArgs args, int key1, int key2)
		{
			handler.Invoke(sender, args);
		}
	}
}
