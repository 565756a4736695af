/*
 * Models a rotating cutting tool whose profile is flat, plasma, ball, rounded-corner or tapered,
 * and works out how high that profile sits above points it passes over. ApplyOffset turns
 * diameter, tip radius and tip angle into rings of (radius, height), a deduplicated point cloud
 * and a Quadric, and it caches radius, reachSquared, innerRadiusSquared and taper. GetPathPoints
 * depends on those cached values, so ApplyOffset must run before it. The same fields are saved and
 * loaded as XML attributes, as named binary values and as EntryStore entries, and are exposed
 * through 22 indexed properties. SetHolder builds render meshes once per holder, and SetPosition
 * draws them at the tool's position.
 */
namespace Geometry;

using SlimDX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using TORVITRO.Cam;


/// <summary>
/// A ToolOperation that stores cutter dimensions and feeds, precomputes ring tables for contact
/// tests, and owns the render meshes it creates for its holder.
/// </summary>
public class MillTool : ToolOperation
{
	/// <summary>
	/// Set through SetDepth, property index 4 and all three loaders; it takes part in
	/// IsCompatibleWith.
	/// </summary>
	private double depth;

	private double diameter;

	private double shankDiameter;

	private double fluteLength;

	private double shankLength;

	private double feedRate;

	private double spindleSpeed;

	private double overallLength;

	private bool isBall;

	private double tipRadius;

	private double tipAngle;

	/// <summary>
	/// Half the diameter, but only once ApplyOffset or property index 14 has run; it stays 0 after
	/// construction. GetPathPoints, UpdateGeometry and the ring tables all read it.
	/// </summary>
	private double radius;

	/// <summary>
	/// Half the diameter as of the last ApplyOffset; GetBounds uses only this value, not the live
	/// diameter.
	/// </summary>
	private double boundsRadius;

	private double radiusSquared;

	/// <summary>
	/// The largest squared horizontal distance at which GetPathPoints treats a sample as under the
	/// tool; ApplyOffset sets it equal to radiusSquared.
	/// </summary>
	private double reachSquared;

	/// <summary>
	/// Rounded tools get (radius - tipRadius) squared and tapered tools get tipRadius squared;
	/// inside this squared distance GetPathPoints treats the tool as flat. The Flat, Plasma and
	/// Ball branches leave it unchanged.
	/// </summary>
	private double innerRadiusSquared;

	/// <summary>
	/// ringRadii, ringRadiiSquared and ringHeights are parallel arrays: entry k describes one
	/// horizontal ring of the profile, and each shape's last entry is the full radius.
	/// </summary>
	private double[] ringRadii;

	private double[] ringRadiiSquared;

	private double[] ringHeights;

	/// <summary>
	/// Picks the branch in ApplyOffset, GetPathPoints, UpdateGeometry, SetHolder and the
	/// persistence code; every branch falls back to the plain cylinder behaviour for values it does
	/// not list.
	/// </summary>
	private MillType millType;

	/// <summary>
	/// Each entry is refreshed on every SetPosition call before the meshes are drawn.
	/// </summary>
	private List<ShapeBuilder> shapeBuilders;

	/// <summary>
	/// Meshes created by SetHolder for the current holder; this tool disposes them when the holder
	/// changes.
	/// </summary>
	private List<MeshBuilder> meshes;

	/// <summary>
	/// Points on the profile rings, relative to the tool tip; the first entry is always the origin.
	/// TranslatePoints shifts them.
	/// </summary>
	private List<Point3D> profilePoints;

	private LayoutKind layoutKind;

	private double leadValue;

	private bool reverse;

	private double leadLength;

	/// <summary>
	/// Rebuilt by UpdateGeometry from radius, fluteLength and the tip values, so it reflects radius
	/// as it was at that moment.
	/// </summary>
	protected Quadric geometry;

	protected double allowance;

	protected double offset;

	/// <summary>
	/// Set only by the tapered branch of ApplyOffset and then subtracted from every cone height in
	/// GetPathPoints.
	/// </summary>
	protected double taper;

	/// <summary>
	/// Maps field names to the case numbers in ReadExtra; it is static, built on first use and then
	/// shared by all instances.
	/// </summary>
	private static Dictionary<string, int> extraFieldIndex;

	public double GetToolKind()
	{
		return allowance;
	}

	public double GetProgramName()
	{
		return offset;
	}

	public double GetPasses()
	{
		return depth;
	}

	public void SetDepth(double value)
	{
		depth = value;
	}

	public double GetCutDepth()
	{
		return feedRate;
	}

	public double GetStepOver()
	{
		return spindleSpeed;
	}

	public double GetSafeHeight()
	{
		return diameter;
	}

	public void SetDiameter(double value)
	{
		diameter = value;
	}

	public double GetEnabled()
	{
		return fluteLength;
	}

	public double GetOutputPath()
	{
		return shankLength;
	}

	public double GetLabel()
	{
		return overallLength;
	}

	public MillType GetNotes()
	{
		return millType;
	}

	public void SetShape(MillType value)
	{
		millType = value;
		// isBall is kept in step with the Ball case. Rebuilding the Quadric does not refresh the
		// ring tables; those change only in ApplyOffset.
		isBall = millType == MillType.Ball;
		UpdateGeometry();
	}

	public LayoutKind GetIsActive()
	{
		return layoutKind;
	}

	public double Clone()
	{
		return leadValue;
	}

	public bool GetReverse()
	{
		return reverse;
	}

	public double GetBaseCount()
	{
		return leadLength;
	}

	public double GetThickness()
	{
		return tipRadius;
	}

	public Quadric GetGeometry()
	{
		return geometry;
	}

	public override double GetRotation()
	{
		return radius;
	}

	public MillTool()
	{
		// radius, the ring tables and geometry stay unset until ApplyOffset runs, even though
		// diameter already starts at 1.
		ToolKind = ToolType.Mill;
		millType = MillType.Flat;
		diameter = 1.0;
		profilePoints = new List<Point3D>();
		shapeBuilders = new List<ShapeBuilder>();
		meshes = new List<MeshBuilder>();
		layoutKind = LayoutKind.Default;
		leadValue = 0.0;
		reverse = false;
		leadLength = 0.0;
		allowance = 0.0;
		offset = 0.0;
	}

	/// <summary>
	/// Builds the copy field by field. The ring arrays are shared by reference, and shapeBuilders
	/// entries are added to the new instance's own list. ringRadiiSquared, innerRadiusSquared,
	/// taper, profilePoints, meshes and geometry keep the new instance's initial state until
	/// ApplyOffset runs on it.
	/// </summary>
	protected override ToolOperation CreateEmpty()
	{
		MillTool dest = new MillTool();
		dest.depth = depth;
		dest.diameter = diameter;
		dest.shankDiameter = shankDiameter;
		dest.fluteLength = fluteLength;
		dest.shankLength = shankLength;
		dest.overallLength = overallLength;
		dest.isBall = isBall;
		dest.radius = radius;
		dest.boundsRadius = boundsRadius;
		dest.radiusSquared = radiusSquared;
		dest.reachSquared = reachSquared;
		dest.ringRadii = ringRadii;
		dest.ringHeights = ringHeights;
		dest.millType = millType;
		dest.shapeBuilders.AddRange(shapeBuilders);
		dest.feedRate = feedRate;
		dest.spindleSpeed = spindleSpeed;
		dest.tipRadius = tipRadius;
		dest.tipAngle = tipAngle;
		dest.layoutKind = layoutKind;
		dest.leadValue = leadValue;
		dest.reverse = reverse;
		dest.leadLength = leadLength;
		dest.allowance = allowance;
		dest.offset = offset;
		return dest;
	}

	public override void CopyFrom(ToolOperation source)
	{
		// Base fields are copied first. A source that is not a MillTool contributes only those,
		// and the tool-specific fields keep their values.
		base.CopyFrom(source);
		if (source is MillTool other)
		{
			depth = other.depth;
			diameter = other.diameter;
			shankDiameter = other.shankDiameter;
			fluteLength = other.fluteLength;
			shankLength = other.shankLength;
			overallLength = other.overallLength;
			isBall = other.isBall;
			radius = other.radius;
			boundsRadius = other.boundsRadius;
			radiusSquared = other.radiusSquared;
			reachSquared = other.reachSquared;
			ringRadii = other.ringRadii;
			ringHeights = other.ringHeights;
			millType = other.millType;
			// Appends to the existing list, so builders already held stay in front of the copied
			// ones.
			shapeBuilders.AddRange(other.shapeBuilders);
			feedRate = other.feedRate;
			spindleSpeed = other.spindleSpeed;
			tipAngle = other.tipAngle;
			tipRadius = other.tipRadius;
			layoutKind = other.layoutKind;
			leadValue = other.leadValue;
			reverse = other.reverse;
			leadLength = other.leadLength;
			allowance = other.allowance;
			offset = other.offset;
		}
	}

	/// <summary>
	/// Rebuilds all derived shape data from diameter, tipRadius and tipAngle. resolution is
	/// truncated to an integer ring count, and scale is stored in Angle, which SetPosition
	/// multiplies positions by.
	/// </summary>
	public override void ApplyOffset(double resolution, double scale = 1.0)
	{
		Angle = scale;
		int count = (int)resolution;
		// radius and boundsRadius both track the diameter from here on; for example, diameter 10
		// gives radius 5, radiusSquared 25 and reachSquared 25.
		radius = (boundsRadius = diameter / 2.0);
		radiusSquared = radius * radius;
		reachSquared = radiusSquared;
		profilePoints.Clear();
		// Flat and Plasma tools have count + 6 rings, all at height 0. Slots 0 and 2 to 5 are
		// fixed fractions of the radius near the centre, followed by evenly spaced radii and
		// finally the full radius.
		if (millType == MillType.Flat || millType == MillType.Plasma)
		{
			ringRadii = new double[count + 6];
			ringRadiiSquared = new double[count + 6];
			ringHeights = new double[count + 6];
			ringRadii[0] = 0.0;
			ringRadii[2] = 0.005 * radius;
			ringRadii[3] = 0.01 * radius;
			ringRadii[4] = 0.03 * radius;
			ringRadii[5] = 0.05 * radius;
			// With count 4 and radius 5 this writes slots 6, 7 and 8 as 1.25, 2.5 and 3.75, and
			// slot 9, the last of 10, gets 5.
			for (int i = 0; i < count - 1; i++)
			{
				ringRadii[i + 6] = radius * (double)(i + 1) / (double)count;
			}
			ringRadii[ringRadii.Length - 1] = radius;
			for (int j = 0; j < count; j++)
			{
				ringRadiiSquared[j] = ringRadii[j] * ringRadii[j];
			}
		}
		if (millType == MillType.Ball)
		{
			List<double> heights = new List<double>();
			// The ball profile uses half as many even steps. Its heights are four very small fixed
			// fractions of the radius, then values that grow with each step, then an even spread
			// up to the radius.
			count = (int)(resolution / 2.0);
			double height = 0.0;
			double ringRadius = 0.0;
			int step = 0;
			heights.Add(radius / 100.0);
			heights.Add(radius / 75.0);
			heights.Add(radius / 50.0);
			heights.Add(radius / 30.0);
			// The loop adds the value held from the previous pass before computing the next one,
			// so the first value added is 0. With resolution 10 (count 5) it runs 7 times and adds
			// 0, r/7.5, r/6.5, r/5.5, r/4.5, r/3.5 and r/2.5.
			while (step < (int)((double)count * 1.4))
			{
				heights.Add(height);
				height = radius / ((double)count * 1.5 - (double)step);
				step++;
			}
			// The remaining span above the last added height is cut into count equal steps. In the
			// example above the last height is 0.4r, so the step is 0.12r; starting from r/1.5
			// plus that step, it adds 0.787r and 0.907r before reaching r.
			double increment = (radius - heights[heights.Count - 1]) / (double)count;
			height += increment;
			while (height < radius)
			{
				heights.Add(height);
				height += increment;
			}
			// One extra slot is reserved so the last ring can be forced to the full radius at
			// height radius.
			ringRadii = new double[heights.Count + 1];
			ringRadiiSquared = new double[heights.Count + 1];
			ringHeights = new double[heights.Count + 1];
			for (int k = 0; k < heights.Count; k++)
			{
				// A horizontal line at height heights[k] is intersected with a circle of the tool
				// radius centred one radius above the tip, which is the ball's side profile.
				SlopeLine line = new SlopeLine(0.0, heights[k], 1.0, heights[k]);
				Point3D[] hits = line.IntersectCircle(new Point3D(0.0, radius, 0.0), radius);
				// When the line misses the circle, ringRadius keeps the value from the previous
				// height, or 0 for the first one.
				if (hits.Length > 0)
				{
					ringRadius = ArcSegment.ApplyTrig(ScriptPanel2.ReadPointX(ref hits[0], 565, 528), 31, 75);
				}
				ringRadii[k] = ringRadius;
				ringRadiiSquared[k] = ringRadius * ringRadius;
				ringHeights[k] = heights[k];
			}
			ringRadii[ringRadii.Length - 1] = radius;
			ringRadiiSquared[ringRadiiSquared.Length - 1] = radiusSquared;
			ringHeights[ringHeights.Length - 1] = radius;
		}
		// Tapered tools have count + 1 rings. Heights run in equal steps from tipHeight up to
		// fullHeight, and each ring radius is TrigValue of the half angle times the unshifted
		// height, capped at radius.
		if (millType == MillType.Triangle)
		{
			ringRadii = new double[count + 1];
			ringRadiiSquared = new double[count + 1];
			ringHeights = new double[count + 1];
			double tipHeight = tipRadius / IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 826, 869);
			double fullHeight = diameter / 2.0 / IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 59, 100);
			double coneHeight = fullHeight - tipHeight;
			double height = tipHeight;
			double ringRadius = tipRadius;
			// Stored heights are measured from tipHeight, so the first ring sits at 0 with radius
			// tipRadius. With count 4, the stored heights are 0, coneHeight/4, coneHeight/2 and
			// 3·coneHeight/4, and the final slot holds coneHeight.
			for (int m = 0; m < count; m++)
			{
				ringRadii[m] = ringRadius;
				ringRadiiSquared[m] = ringRadius * ringRadius;
				ringHeights[m] = height - tipHeight;
				height = tipHeight + coneHeight / (double)count * (double)(m + 1);
				ringRadius = IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 853, 778) * height;
				if (ringRadius > radius)
				{
					ringRadius = radius;
				}
			}
			ringRadii[count] = radius;
			ringRadiiSquared[count] = radiusSquared;
			ringHeights[count] = coneHeight;
			// Inside tipRadius the tapered tool is treated as flat, and taper is the offset
			// GetPathPoints subtracts from the cone height beyond it.
			innerRadiusSquared = tipRadius * tipRadius;
			taper = tipRadius / IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 581, 538);
		}
		// Rounded tools have 2·count + 6 rings: a flat core of radius (radius - tipRadius) sampled
		// like the Flat case, followed by rings that climb the corner arc from height 0 towards
		// tipRadius.
		if (millType == MillType.Rounded)
		{
			ringRadii = new double[count * 2 + 6];
			ringRadiiSquared = new double[count * 2 + 6];
			ringHeights = new double[count * 2 + 6];
			double ringRadius = radius - tipRadius;
			ringRadii[0] = 0.0;
			ringRadii[1] = 0.005 * ringRadius;
			ringRadii[2] = 0.01 * ringRadius;
			ringRadii[3] = 0.025 * ringRadius;
			ringRadii[4] = 0.05 * ringRadius;
			ringRadii[5] = 0.06 * ringRadius;
			// These core radii fill slots 6 to count + 4, reaching (count - 1)/count of the core
			// radius.
			for (int n = 0; n < count - 1; n++)
			{
				ringRadii[n + 6] = ringRadius * (double)(n + 1) / (double)count;
			}
			double height = 0.0;
			// Each pass stores the ring computed on the previous pass, so slot count + 5 holds the
			// core edge at height 0. With count 3, slots 8 to 10 get heights 0, tipRadius/4 and
			// tipRadius/3.
			for (int p = 0; p < count; p++)
			{
				ringRadii[p + count + 5] = ringRadius;
				ringRadiiSquared[p + count + 5] = ringRadius * ringRadius;
				ringHeights[p + count + 5] = height;
				height = tipRadius / (double)(count + 1 - p);
				// The ring's radius is the arc's horizontal reach at this height, derived from
				// ComputeAngle and Cosine and then shifted out by the core radius.
				double arcAngle = ShapeBody.ComputeAngle((tipRadius - height) / tipRadius, 83, 12);
				double arcRadius = tipRadius * SlopeLine.Cosine(arcAngle, 891, 768);
				ringRadius = arcRadius + (radius - tipRadius);
			}
			// The outermost ring is the full radius at height tipRadius, the top of the corner
			// arc.
			ringRadii[ringRadii.Length - 1] = radius;
			ringRadiiSquared[ringRadiiSquared.Length - 1] = radiusSquared;
			ringHeights[ringHeights.Length - 1] = tipRadius;
			innerRadiusSquared = (radius - tipRadius) * (radius - tipRadius);
		}
		// The origin is always added first, so the centre appears once even when several rings
		// have radius 0.
		profilePoints.Add(default(Point3D));
		for (int q = 0; q < ringRadii.Length; q++)
		{
			// A ring of radius 0 adds a single centre point at its height instead of sampling a
			// circle.
			if (ringRadii[q] == 0.0)
			{
				profilePoints.Add(new Point3D(0.0, 0.0, ringHeights[q]));
				continue;
			}
			// Points are sampled around each ring, with the sample count taken from
			// AngleMath.Evaluate of 64 scaled by the ring's share of the full radius.
			foreach (double[] item in CurveGeometry.SampleArcCircleByCount(0.0, 0.0, ringRadii[q], AngleMath.Evaluate(64.0 * ringRadii[q] / radius, 64.0, 571, 601)))
			{
				// Tiny coordinates are snapped to 0 first, so near-duplicates from the sampling
				// compare equal in the check below.
				Point3D point = SnapToZero(item[0], item[1], ringHeights[q]);
				bool found = false;
				foreach (Point3D existing in profilePoints)
				{
					if (ChartModel.Point3DEquals(existing, point, 444, 468))
					{
						found = true;
						break;
					}
				}
				// Each new point is compared with every point already kept, so repeated points on
				// shared rings are stored only once.
				if (!found)
				{
					profilePoints.Add(point);
				}
			}
		}
		// The Quadric is rebuilt last so it uses the radius computed above.
		UpdateGeometry();
	}

	/// <summary>
	/// Keeps each coordinate when ArcSegment.ApplyTrig of it is greater than 1E-08 and replaces it
	/// with 0 otherwise.
	/// </summary>
	private Point3D SnapToZero(double x, double y, double z)
	{
		return new Point3D((ArcSegment.ApplyTrig(x, 392, 476) > 1E-08) ? x : 0.0, (ArcSegment.ApplyTrig(y, 378, 302) > 1E-08) ? y : 0.0, (ArcSegment.ApplyTrig(z, 829, 873) > 1E-08) ? z : 0.0);
	}

	/// <summary>
	/// Returns a square of side 2·boundsRadius centred on the tool axis, passed through
	/// StringDecoder.Inflate with a tenth of boundsRadius on each axis. For example, boundsRadius 5
	/// starts as Rect(-5, -5, 10, 10) with an inflate amount of 0.5.
	/// </summary>
	public override Rect GetBounds()
	{
		Rect bounds = new Rect(-boundsRadius, -boundsRadius, 2.0 * boundsRadius, 2.0 * boundsRadius);
		StringDecoder.Inflate(ref bounds, boundsRadius / 10.0, boundsRadius / 10.0, 281, 349);
		return bounds;
	}

	/// <summary>
	/// Runs StringDecoder.Initialize once, before the first use of the type, since every persisted
	/// name in this class comes from StringDecoder.
	/// </summary>
	[SecuritySafeCritical]
	static MillTool()
	{
		StringDecoder.Initialize();
	}

	/// <summary>
	/// Returns the point the tool rests on when its tip is at origin and sample lies under it, or
	/// null when sample is out of reach, not above origin, or level with it. A hit higher than the
	/// tool surface wins and is returned unchanged; otherwise sample's X and Y are returned with
	/// the surface height.
	/// </summary>
	public override float[] GetPathPoints(Vector3 origin, Vector3 hit, Vector3 sample)
	{
		// A sample exactly level with the tip never produces a point, whatever the shape.
		if (sample.Z == origin.Z)
		{
			return null;
		}
		double dx = sample.X - origin.X;
		double dy = sample.Y - origin.Y;
		double distanceSquared = dx * dx + dy * dy;
		// Flat and Plasma tools have a flat bottom, so the contact height inside the reach is
		// origin.Z.
		if (millType == MillType.Flat || millType == MillType.Plasma)
		{
			if (distanceSquared <= reachSquared)
			{
				if (hit.Z > origin.Z)
				{
					return new float[3] { hit.X, hit.Y, hit.Z };
				}
				if (sample.Z > origin.Z)
				{
					return new float[3] { sample.X, sample.Y, origin.Z };
				}
			}
			return null;
		}
		if (millType == MillType.Ball)
		{
			if (distanceSquared <= reachSquared && sample.Z > origin.Z)
			{
				// The ball surface is lifted above the tip by an amount derived from the
				// horizontal distance over the radius, via Cosine and ApplyTrig; at distance 0
				// this is the lift for a zero ratio.
				double arcAngle = SlopeLine.Cosine(PathGeometry.SquareRoot(distanceSquared, 171, 168) / radius, 563, 591);
				double lift = radius - radius * ArcSegment.ApplyTrig(arcAngle, 479, 394);
				double height = lift + origin.Z;
				if (hit.Z > height)
				{
					return new float[3] { hit.X, hit.Y, hit.Z };
				}
				if (sample.Z > height)
				{
					return new float[3] { sample.X, sample.Y, (float)height };
				}
			}
			return null;
		}
		if (millType == MillType.Rounded)
		{
			if (distanceSquared <= reachSquared && sample.Z > origin.Z)
			{
				// Over the flat core of a rounded tool the result is the same as for a Flat tool.
				if (distanceSquared <= innerRadiusSquared)
				{
					if (hit.Z > origin.Z)
					{
						return new float[3] { hit.X, hit.Y, hit.Z };
					}
					if (sample.Z > origin.Z)
					{
						return new float[3] { sample.X, sample.Y, origin.Z };
					}
					return null;
				}
				// edgeOffset measures how far past the core edge the sample lies, on the corner's
				// scale. With radius 5, tipRadius 1 and distance 4.5, it is 1 - 0.5 = 0.5, so 0.5
				// goes into Cosine.
				double edgeOffset = tipRadius - (radius - PathGeometry.SquareRoot(distanceSquared, 744, 747));
				double arcAngle = SlopeLine.Cosine(edgeOffset / tipRadius, 95, 35);
				double lift = tipRadius - tipRadius * ArcSegment.ApplyTrig(arcAngle, 443, 494);
				double height = lift + origin.Z;
				if (hit.Z > height)
				{
					return new float[3] { hit.X, hit.Y, hit.Z };
				}
				if (sample.Z > height)
				{
					return new float[3] { sample.X, sample.Y, (float)height };
				}
			}
			return null;
		}
		// Every remaining type, including Triangle, takes the tapered path: flat inside tipRadius
		// and a cone outside.
		if (distanceSquared <= reachSquared && sample.Z > origin.Z)
		{
			if (distanceSquared <= innerRadiusSquared)
			{
				if (hit.Z > origin.Z)
				{
					return new float[3] { hit.X, hit.Y, hit.Z };
				}
				if (sample.Z > origin.Z)
				{
					return new float[3] { sample.X, sample.Y, origin.Z };
				}
				return null;
			}
			// The cone height grows with horizontal distance divided by TrigValue of the half
			// angle, and then taper is subtracted.
			double lift = PathGeometry.SquareRoot(distanceSquared, 889, 890) / IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 562, 621);
			double height = lift - taper + origin.Z;
			if (hit.Z > height)
			{
				return new float[3] { hit.X, hit.Y, hit.Z };
			}
			if (sample.Z > height)
			{
				return new float[3] { sample.X, sample.Y, (float)height };
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a new list of the profile points shifted by origin; it is empty until ApplyOffset
	/// has run at least once.
	/// </summary>
	public List<Point3D> TranslatePoints(Point3D origin)
	{
		List<Point3D> list = new List<Point3D>();
		foreach (Point3D item in profilePoints)
		{
			list.Add(new Point3D(item.X + origin.X, item.Y + origin.Y, item.Z + origin.Z));
		}
		return list;
	}

	/// <summary>
	/// Flat tools take GetFlatPathPoints, and every other type defers to the base class.
	/// </summary>
	public override float[] GetPathPointsForHolder(Vector3 origin, Vector3 direction, Facet facet)
	{
		return (millType != MillType.Flat) ? base.GetPathPointsForHolder(origin, direction, facet) : GetFlatPathPoints(origin, direction, facet);
	}

	private float[] GetFlatPathPoints(Vector3 origin, Vector3 direction, Facet facet)
	{
		return null;
	}

	/// <summary>
	/// Chooses the Quadric for the current type from radius and fluteLength. Flat, Plasma and any
	/// unlisted type get a Cylinder, and a tapered tool with no tip radius gets a plain
	/// ConicSegment instead of the composite with taper.
	/// </summary>
	private void UpdateGeometry()
	{
		switch (millType)
		{
		case MillType.Ball:
			geometry = new Sphere(radius, fluteLength);
			break;
		case MillType.Rounded:
			geometry = new LinearSegment(radius, tipRadius, fluteLength);
			break;
		case MillType.Triangle:
			if (tipRadius == 0.0)
			{
				geometry = new ConicSegment(radius, tipAngle, fluteLength);
			}
			else
			{
				geometry = new CompositeSegment(radius, fluteLength, tipRadius, tipAngle, taper);
			}
			break;
		default:
			geometry = new Cylinder(radius, fluteLength);
			break;
		}
	}

	/// <summary>
	/// Loads ten tool fields from attributes after the base fields, with 0 or false as the fallback
	/// passed to ValueConverter. feedRate, spindleSpeed, layout, lead, allowance and offset are
	/// left as they were.
	/// </summary>
	public override void ReadXml(XmlTextReader reader)
	{
		base.ReadXml(reader);
		depth = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecryptString4(1188681715), 5, 104), 0.0);
		diameter = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecodeText(1401822930), 823, 858), 0.0);
		shankDiameter = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecryptString2(920047005), 965, 936), 0.0);
		fluteLength = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecodeString2(417595420), 220, 177), 0.0);
		shankLength = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecryptString3(871140172), 632, 533), 0.0);
		isBall = ValueConverter.ToBoolean(HatchPattern.ReadAttribute(reader, StringDecoder.DecodeString3(1596659374), 576, 557), false);
		overallLength = ValueConverter.ToDouble(HatchPattern.ReadAttribute(reader, StringDecoder.DecodeText(1401822931), 1003, 902), 0.0);
		// The type is stored as its integer value and cast back without a range check.
		millType = (MillType)ValueConverter.ToInt32(HatchPattern.ReadAttribute(reader, StringDecoder.ResolveCachedString(1265196835), 264, 357), 0);
		tipRadius = ValueConverter.ToDouble(reader.GetAttribute(StringDecoder.DecryptString2(920047004)), 0.0);
		tipAngle = ValueConverter.ToDouble(reader.GetAttribute(StringDecoder.DecodeString2(417595423)), 0.0);
		// The Quadric is rebuilt here, but radius is not recomputed from the loaded diameter; that
		// needs ApplyOffset.
		UpdateGeometry();
	}

	/// <summary>
	/// Writes the same ten fields after the base attributes, using each value's default ToString,
	/// which follows the current culture.
	/// </summary>
	public override void WriteXml(XmlTextWriter writer)
	{
		base.WriteXml(writer);
		DrawingLayer.WriteAttribute(writer, StringDecoder.DecryptString4(1188681715), depth.ToString(), 952, 1004);
		DrawingLayer.WriteAttribute(writer, StringDecoder.ResolveCachedString(1265196832), diameter.ToString(), 618, 574);
		DrawingLayer.WriteAttribute(writer, StringDecoder.DecodeString4(978986798), shankDiameter.ToString(), 1004, 952);
		DrawingLayer.WriteAttribute(writer, StringDecoder.DecodeString2(417595420), fluteLength.ToString(), 593, 517);
		DrawingLayer.WriteAttribute(writer, StringDecoder.DecodeString3(1596659375), shankLength.ToString(), 739, 695);
		DrawingLayer.WriteAttribute(writer, StringDecoder.DecryptString4(1188681714), isBall.ToString(), 278, 322);
		DrawingLayer.WriteAttribute(writer, StringDecoder.ResolveCachedString(1265196833), overallLength.ToString(), 665, 717);
		writer.WriteAttributeString(StringDecoder.DecodeString4(978986797), ((int)millType).ToString());
		writer.WriteAttributeString(StringDecoder.DecryptString(428062758), tipRadius.ToString());
		writer.WriteAttributeString(StringDecoder.DecodeText(1401822932), tipAngle.ToString());
	}

	protected override void ReadExtra(BinaryReader reader, string name)
	{
		// A null name is ignored before the lookup table is touched.
		if (name == null)
		{
			return;
		}
		// The name table is built once, on the first call, and reused by all later reads.
		if (extraFieldIndex == null)
		{
			Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
			dictionary.Add(StringDecoder.DecodeText(1401822933), 0);
			dictionary.Add(StringDecoder.DecodeString(1390533352), 1);
			dictionary.Add(StringDecoder.DecryptString2(920047005), 2);
			dictionary.Add(StringDecoder.DecryptString3(871140163), 3);
			dictionary.Add(StringDecoder.DecryptString(428062759), 4);
			dictionary.Add(StringDecoder.DecodeText(1401822934), 5);
			dictionary.Add(StringDecoder.DecodeString(1390533355), 6);
			dictionary.Add(StringDecoder.DecryptString2(920047007), 7);
			dictionary.Add(StringDecoder.DecryptString3(871140162), 8);
			dictionary.Add(StringDecoder.DecryptString(428062756), 9);
			dictionary.Add(StringDecoder.ResolveCachedString(1265196838), 10);
			dictionary.Add(StringDecoder.DecryptString2(920047006), 11);
			dictionary.Add(StringDecoder.DecodeString3(1596659360), 12);
			dictionary.Add(StringDecoder.DecodeText(1401822935), 13);
			dictionary.Add(StringDecoder.DecodeString4(978986796), 14);
			dictionary.Add(StringDecoder.DecryptString3(871140161), 15);
			dictionary.Add(StringDecoder.DecryptString4(1188681717), 16);
			dictionary.Add(StringDecoder.DecodeString(1390533354), 17);
			extraFieldIndex = dictionary;
		}
		// Unknown names return without reading anything from the reader.
		if (!extraFieldIndex.TryGetValue(name, out var value))
		{
			return;
		}
		switch (value)
		{
		case 0:
			// Most doubles go through ValueChangedArgs.ReadDoubleValue, while the tip angle and
			// the later fields use the reader directly; each case must match the type WriteExtra
			// wrote under the same name.
			depth = ValueChangedArgs.ReadDoubleValue(reader, 572, 582);
			break;
		case 1:
			diameter = ValueChangedArgs.ReadDoubleValue(reader, 645, 767);
			break;
		case 2:
			shankDiameter = ValueChangedArgs.ReadDoubleValue(reader, 140, 246);
			break;
		case 3:
			fluteLength = ValueChangedArgs.ReadDoubleValue(reader, 773, 895);
			break;
		case 4:
			shankLength = ValueChangedArgs.ReadDoubleValue(reader, 1004, 918);
			break;
		case 5:
			isBall = reader.ReadBoolean();
			break;
		case 6:
			overallLength = ValueChangedArgs.ReadDoubleValue(reader, 44, 86);
			break;
		case 7:
			millType = (MillType)MainWindow2.ReadInt(reader, 94, 116);
			break;
		case 8:
			feedRate = ValueChangedArgs.ReadDoubleValue(reader, 516, 638);
			break;
		case 9:
			spindleSpeed = ValueChangedArgs.ReadDoubleValue(reader, 184, 194);
			break;
		case 10:
			tipRadius = ValueChangedArgs.ReadDoubleValue(reader, 690, 712);
			break;
		case 11:
			tipAngle = reader.ReadDouble();
			break;
		case 12:
			layoutKind = (LayoutKind)reader.ReadInt32();
			break;
		case 13:
			leadValue = reader.ReadDouble();
			break;
		case 14:
			reverse = reader.ReadBoolean();
			break;
		case 15:
			leadLength = reader.ReadDouble();
			break;
		case 16:
			allowance = reader.ReadDouble();
			break;
		case 17:
			offset = reader.ReadDouble();
			break;
		}
	}

	/// <summary>
	/// Writes 18 named values, one per ReadExtra case, each with the helper for its type. ReadExtra
	/// looks fields up by name, so the order here is not what links the two.
	/// </summary>
	protected override void WriteExtra(BinaryWriter writer)
	{
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920047001), depth);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196832), diameter);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062757), shankDiameter);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595420), fluteLength);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533349), shankLength);
		BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681714), isBall);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140160), overallLength);
		BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString4(978986797), (int)millType);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822888), feedRate);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659361), spindleSpeed);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920047004), tipRadius);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196839), tipAngle);
		BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062810), (int)layoutKind);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595422), leadValue);
		BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533348), reverse);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681716), leadLength);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140145), allowance);
		BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986786), offset);
	}

	/// <summary>
	/// Reads numeric fields with 0 or false defaults. Shape and layout are stored as text,
	/// upper-cased and compared with known names; text that matches none, or null text, leaves the
	/// current value.
	/// </summary>
	protected override void ReadCustomParameters(EntryStore store)
	{
		depth = store.GetDouble(StringDecoder.DecryptString3(871140167), 0.0);
		diameter = store.GetDouble(StringDecoder.DecodeString(1390533351), 0.0);
		shankDiameter = store.GetDouble(StringDecoder.DecryptString(428062811), 0.0);
		fluteLength = store.GetDouble(StringDecoder.DecryptString2(920047000), 0.0);
		shankLength = store.GetDouble(StringDecoder.DecodeText(1401822889), 0.0);
		overallLength = store.GetDouble(StringDecoder.DecryptString3(871140166), 0.0);
		feedRate = store.GetDouble(StringDecoder.DecodeString(1390533350), 0.0);
		spindleSpeed = store.GetDouble(StringDecoder.DecryptString(428062808), 0.0);
		tipRadius = store.GetDouble(StringDecoder.DecryptString2(920047003), 0.0);
		tipAngle = store.GetDouble(StringDecoder.DecodeText(1401822890), 0.0);
		// The default passed here is used when the entry is absent, so it goes through the same
		// comparison as a stored value.
		string text = store.GetValueOrDefault(StringDecoder.DecodeString2(417595408), StringDecoder.DecodeText(1401822891));
		string upper = Facet.ToUpperText(text, 918, 1011);
		if (upper != null)
		{
			if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecodeString(1390533344), 432, 474))
			{
				millType = MillType.Flat;
			}
			else if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecodeString2(417595411), 3, 105))
			{
				millType = MillType.Ball;
			}
			else if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecryptString(428062809), 391, 493))
			{
				millType = MillType.Plasma;
			}
			else if (PolylineVisual3D.StringEquals(upper, StringDecoder.ResolveCachedString(1265196836), 563, 601))
			{
				millType = MillType.Rounded;
			}
			else if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecryptString2(920047077), 503, 413))
			{
				millType = MillType.Triangle;
			}
		}
		text = store.GetValueOrDefault(StringDecoder.DecodeString(1390533347), StringDecoder.DecodeString3(1596659363));
		upper = Facet.ToUpperText(text, 762, 671);
		if (upper != null)
		{
			if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecryptString4(1188681719), 144, 250))
			{
				layoutKind = LayoutKind.Default;
			}
			else if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecodeString(1390533346), 78, 36))
			{
				layoutKind = LayoutKind.Alternate;
			}
			else if (PolylineVisual3D.StringEquals(upper, StringDecoder.DecodeString2(417595413), 67, 41))
			{
				layoutKind = LayoutKind.Custom;
			}
		}
		leadValue = store.GetDouble(StringDecoder.DecryptString3(871140186), 0.0);
		reverse = store.GetBool(StringDecoder.DecodeString(1390533276), false);
		leadLength = store.GetDouble(StringDecoder.DecodeText(1401822892), 0.0);
		allowance = store.GetDouble(StringDecoder.DecryptString3(871140185), 0.0);
		offset = store.GetDouble(StringDecoder.DecodeString(1390533279), 0.0);
	}

	/// <summary>
	/// Mirrors ReadCustomParameters, writing shape and layout as text chosen by switch. A value
	/// outside the listed cases writes no entry for that field.
	/// </summary>
	protected override void WriteCustomParameters(EntryStore store)
	{
		store.AddEntry(StringDecoder.DecryptString3(871140167), depth);
		store.AddEntry(StringDecoder.DecryptString(428062815), diameter);
		store.AddEntry(StringDecoder.DecodeText(1401822894), shankDiameter);
		store.AddEntry(StringDecoder.DecodeString(1390533272), fluteLength);
		store.AddEntry(StringDecoder.DecryptString2(920047078), shankLength);
		store.AddEntry(StringDecoder.DecryptString3(871140166), overallLength);
		store.AddEntry(StringDecoder.DecryptString(428062812), feedRate);
		store.AddEntry(StringDecoder.DecodeText(1401822895), spindleSpeed);
		store.AddEntry(StringDecoder.DecodeString(1390533275), tipRadius);
		store.AddEntry(StringDecoder.DecryptString2(920047072), tipAngle);
		switch (millType)
		{
		case MillType.Flat:
			store.AddEntry(StringDecoder.ResolveCachedString(1265196837), StringDecoder.DecryptString3(871140191));
			break;
		case MillType.Ball:
			store.AddEntry(StringDecoder.DecryptString4(1188681705), StringDecoder.DecryptString2(920047075));
			break;
		case MillType.Plasma:
			store.AddEntry(StringDecoder.DecodeString3(1596659367), StringDecoder.DecodeString(1390533274));
			break;
		case MillType.Rounded:
			store.AddEntry(StringDecoder.DecodeString2(417595408), StringDecoder.DecodeText(1401822881));
			break;
		case MillType.Triangle:
			store.AddEntry(StringDecoder.DecodeString4(978986835), StringDecoder.DecryptString(428062813));
			break;
		}
		// A further fixed entry is always written between the shape and layout entries.
		store.AddEntry(StringDecoder.DecryptString4(1188681704), StringDecoder.DecryptString2(920047074));
		switch (layoutKind)
		{
		case LayoutKind.Default:
			store.AddEntry(StringDecoder.DecodeString(1390533347), StringDecoder.DecodeString3(1596659363));
			break;
		case LayoutKind.Alternate:
			store.AddEntry(StringDecoder.DecodeText(1401822882), StringDecoder.DecodeString2(417595412));
			break;
		case LayoutKind.Custom:
			store.AddEntry(StringDecoder.DecryptString(428062802), StringDecoder.DecodeString4(978986834));
			break;
		}
		store.AddEntry(StringDecoder.DecryptString2(920047085), leadValue);
		store.AddEntry(StringDecoder.DecryptString3(871140190), reverse);
		store.AddEntry(StringDecoder.DecryptString(428062803), leadLength);
		store.AddEntry(StringDecoder.DecodeText(1401822883), allowance);
		store.AddEntry(StringDecoder.DecodeString(1390533279), offset);
	}

	/// <summary>
	/// Builds the display meshes for the current type and then passes the holder on to the base
	/// class. Meshes are rebuilt only when the list is empty, so calling again with the same holder
	/// reuses them.
	/// </summary>
	public override void SetHolder(BufferManager holder)
	{
		// The cast to object makes this a reference comparison; switching to another holder
		// disposes every mesh made for the previous one.
		if ((object)holder != Holder)
		{
			foreach (MeshBuilder item in meshes)
			{
				item.Dispose();
			}
			meshes.Clear();
		}
		// Every mesh in this method uses 180 segments around its axis.
		int segments = 180;
		double scale = CurveGeometry.UnitScale / 2.0;
		if (meshes.Count == 0)
		{
			switch (millType)
			{
			case MillType.Plasma:
			{
				// The plasma display is five stacked pieces whose sizes come from
				// CurveGeometry.UnitScale, not from the tool's diameter. Each piece is translated
				// up by a fixed multiple of UnitScale before it is built.
				CircleMeshBuilder circle = new CircleMeshBuilder(holder);
				circle.Configure(scale * 2.5, scale * 10.0, CurveGeometry.UnitScale * 10.0, true);
				circle.SetColor(StyledShape.PickColor(629, 534));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				circle.Configure(scale * 15.0, scale * 20.0, CurveGeometry.UnitScale * 10.0, true);
				circle.SetColor(PageCache.GetColor(223, 255));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				Matrix3D transform = ControlExtensions.GetIdentityMatrix(783, 836);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, CurveGeometry.UnitScale * 10.0), 826, 884);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				circle.Configure(scale * 20.0, scale * 20.0, CurveGeometry.UnitScale * 20.0, true);
				circle.SetColor(PageCache.GetColor(849, 881));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				transform = ControlExtensions.GetIdentityMatrix(17, 90);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, CurveGeometry.UnitScale * 20.0), 242, 188);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				circle.Configure(scale * 20.0, scale * 17.5, CurveGeometry.UnitScale * 15.0, true);
				circle.SetColor(StrokeRenderer.SelectNamedColor(968, 1020));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				transform = ControlExtensions.GetIdentityMatrix(499, 440);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, CurveGeometry.UnitScale * 40.0), 151, 217);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				circle.Configure(scale * 17.5, scale * 17.5, CurveGeometry.UnitScale * 100.0, true);
				circle.SetColor(StrokeRenderer.SelectNamedColor(379, 335));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				transform = ControlExtensions.GetIdentityMatrix(165, 238);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, CurveGeometry.UnitScale * 55.0), 223, 145);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				break;
			}
			case MillType.Flat:
			{
				// The flute piece starts at the tip, with two radii of half the diameter and a
				// length of fluteLength, or 10 when fluteLength is not positive.
				CircleMeshBuilder circle = new CircleMeshBuilder(holder);
				circle.Configure(diameter / 2.0, diameter / 2.0, (fluteLength > 0.0) ? fluteLength : 10.0, true);
				circle.SetColor(LinePrimitive.GetNamedColor(1014, 977));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				circle.Build();
				meshes.Add(circle);
				// The shank uses shankDiameter when it is positive and the cutting diameter
				// otherwise, and it is moved up to sit on top of the flute.
				circle = new CircleMeshBuilder(holder);
				circle.SetSegmentCount(segments);
				circle.SetColor(StrokeRenderer.SelectNamedColor(19, 39));
				circle.Configure(((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, ((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, (fluteLength > 0.0) ? shankLength : 40.0, true);
				circle.Initialize();
				Matrix3D transform = ControlExtensions.GetIdentityMatrix(121, 50);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, (fluteLength > 0.0) ? fluteLength : 10.0), 830, 880);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				break;
			}
			case MillType.Ball:
			{
				// The ball piece is scaled to the tool radius and lifted by one radius, so its
				// lowest point lands on the tip.
				TorusMeshBuilder ball = new TorusMeshBuilder(holder);
				ball.SetScale(diameter / 2.0);
				ball.SetColor(ElementBuilder.ResolveColor(110, 124));
				ball.SetRingCount(segments);
				ball.SetSegmentCount(segments);
				ball.Initialize();
				Matrix3D transform = ControlExtensions.GetIdentityMatrix(118, 61);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, diameter / 2.0), 985, 919);
				ball.ApplyTransform(transform);
				ball.Build();
				meshes.Add(ball);
				CircleMeshBuilder circle = new CircleMeshBuilder(holder);
				// The straight part of the ball flute starts one radius up, so its length is the
				// flute length, or 10, minus that radius.
				circle.Configure(diameter / 2.0, diameter / 2.0, (fluteLength > 0.0) ? (fluteLength - diameter / 2.0) : (10.0 - diameter / 2.0), true);
				circle.SetColor(ElementBuilder.ResolveColor(729, 715));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				transform = ControlExtensions.GetIdentityMatrix(449, 394);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, diameter / 2.0), 36, 106);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				circle.Configure(((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, ((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, (fluteLength > 0.0) ? shankLength : 40.0, true);
				circle.SetColor(StrokeRenderer.SelectNamedColor(966, 1010));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				transform = ControlExtensions.GetIdentityMatrix(681, 738);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, (fluteLength > 0.0) ? fluteLength : 10.0), 571, 629);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				break;
			}
			case MillType.Triangle:
			{
				// Uses the same tip and cone heights as the tapered branch of ApplyOffset, so the
				// drawn cone spans tipRadius to half the diameter over coneHeight.
				double tipHeight = tipRadius / IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 261, 346);
				double fullHeight = diameter / 2.0 / IntWriter.TrigValue(CurveGeometry.ToRadians(tipAngle / 2.0), 561, 622);
				double coneHeight = fullHeight - tipHeight;
				CircleMeshBuilder circle = new CircleMeshBuilder(holder);
				circle.Configure(tipRadius, diameter / 2.0, coneHeight, true);
				circle.SetColor(SweepShape.PickColor(500, 483));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				// The tapered tool's shank falls back to 50 when shankLength is not positive, and
				// it sits on top of the cone.
				circle.Configure(((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, ((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, (shankLength > 0.0) ? shankLength : 50.0, true);
				circle.SetColor(StrokeRenderer.SelectNamedColor(855, 867));
				circle.SetSegmentCount(segments);
				circle.Initialize();
				Matrix3D transform = ControlExtensions.GetIdentityMatrix(595, 536);
				PointExtensions.TranslateMatrix(ref transform, new Vector3D(0.0, 0.0, coneHeight), 200, 134);
				circle.ApplyTransform(transform);
				circle.Build();
				meshes.Add(circle);
				break;
			}
			case MillType.Rounded:
			{
				// Apart from fixed gold and silver colours and a directly built translation
				// matrix, the rounded tool is drawn like the Flat tool.
				CircleMeshBuilder circle = new CircleMeshBuilder(holder);
				circle.Configure(diameter / 2.0, diameter / 2.0, (fluteLength > 0.0) ? fluteLength : 10.0, true);
				circle.SetColor(Colors.Gold);
				circle.SetSegmentCount(segments);
				circle.Initialize();
				circle.Build();
				meshes.Add(circle);
				circle = new CircleMeshBuilder(holder);
				circle.SetSegmentCount(segments);
				circle.SetColor(Colors.Silver);
				circle.Configure(((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, ((shankDiameter > 0.0) ? shankDiameter : diameter) / 2.0, (fluteLength > 0.0) ? shankLength : 40.0, true);
				circle.Initialize();
				Matrix3D matrix3D = Matrix3D.Identity;
				matrix3D.Translate(new Vector3D(0.0, 0.0, (fluteLength > 0.0) ? fluteLength : 10.0));
				circle.ApplyTransform(matrix3D);
				circle.Build();
				meshes.Add(circle);
				break;
			}
			}
		}
		base.SetHolder(holder);
	}

	/// <summary>
	/// Moves the tool and, when a holder is attached, redraws its builders and meshes at that
	/// position.
	/// </summary>
	public override void SetPosition(Point3D position)
	{
		base.SetPosition(position);
		if (Holder != null)
		{
			Holder.Device2().PushMatrix();
			Holder.Device2().LoadIdentity();
			// The translation starts from identity and uses the position scaled by Angle, the
			// scale passed to ApplyOffset, with Z negated.
			Holder.Device2().Translate(ScriptPanel2.ReadPointX(ref position, 598, 627) * Angle, PropertyEditorWindow.ReadPointY(ref position, 966, 1014) * Angle, (0.0 - PageSummaryComparer.GetZ(ref position, 421, 456)) * Angle);
			Holder.Device2().ApplyWorld();
			// PopMatrix runs in finally so the pushed matrix is removed even if a Refresh or Draw
			// throws.
			try
			{
				foreach (ShapeBuilder item in shapeBuilders)
				{
					item.Refresh();
				}
				foreach (MeshBuilder item2 in meshes)
				{
					item2.Draw();
				}
			}
			finally
			{
				Holder.Device2().PopMatrix();
			}
		}
	}

	/// <summary>
	/// Returns 20 and 21 when leadValue is positive and 6 when allowance is positive. For example,
	/// leadValue 2 with allowance 0.5 gives [20, 21, 6], and both at 0 give an empty array.
	/// </summary>
	public override int[] GetGroupIds()
	{
		List<int> list = new List<int>();
		if (leadValue > 0.0)
		{
			list.AddRange(new int[2] { 20, 21 });
		}
		if (allowance > 0.0)
		{
			list.Add(6);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Applies a value to the property at index, which has the same numbering as GetPropertyValue
	/// and GetPropertyName. Indices 1, 5, 6 and 19 return false, and all other indices, including
	/// unknown ones, return true. None of these changes reruns ApplyOffset, so the derived tables
	/// keep their old values until it is called.
	/// </summary>
	public override bool TrySetProperty(int index, object value)
	{
		switch (index)
		{
		case 0:
			ToolName = (string)value;
			return true;
		case 1:
			// The value is an array, and only its first element, the chosen display text, is
			// parsed.
			millType = ParseMillType(ChangeNotifyingCollection.ItemToString(ApplicationHelpers.GetArrayValue((Array)value, 0, 971, 965), 155, 225));
			return false;
		case 2:
			Passes = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, 0), 301, 283);
			return true;
		case 3:
			CutDepth = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 825, 877);
			return true;
		case 4:
			depth = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 149, 193);
			break;
		case 5:
		{
			double newAllowance = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 17, 69);
			// A new allowance is kept only when it does not exceed the diameter; with diameter 6,
			// a value of 8 leaves allowance unchanged.
			if (newAllowance <= diameter)
			{
				allowance = newAllowance;
			}
			return false;
		}
		case 6:
			offset = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 32, 116);
			return false;
		case 7:
			SafeHeight = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 310, 354);
			return true;
		case 8:
			StepOver = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 753, 677);
			return true;
		case 9:
			Enabled = (bool)value;
			return true;
		case 10:
			tipRadius = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 208, 132);
			// The tip radius is clamped to the range 0 to half the diameter; with diameter 6, a
			// value of 4 becomes 3.
			if (tipRadius < 0.0)
			{
				tipRadius = 0.0;
			}
			if (tipRadius > diameter / 2.0)
			{
				tipRadius = diameter / 2.0;
			}
			break;
		case 11:
			tipAngle = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 12, 88);
			// An angle of 0 becomes 1 and anything at or above 90 becomes 89, so 120 is stored as
			// 89.
			if (tipAngle == 0.0)
			{
				tipAngle = 1.0;
			}
			if (tipAngle >= 90.0)
			{
				tipAngle = 89.0;
			}
			break;
		case 12:
			feedRate = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 371, 295);
			break;
		case 13:
			spindleSpeed = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 441, 493);
			break;
		case 14:
		{
			double newDiameter = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 697, 749);
			// A non-positive diameter is ignored, but radius is recomputed either way from
			// whichever diameter remains.
			if (newDiameter > 0.0)
			{
				diameter = newDiameter;
			}
			radius = diameter / 2.0;
			break;
		}
		case 15:
			shankDiameter = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 651, 735);
			break;
		case 16:
			fluteLength = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 25, 77);
			break;
		case 17:
			shankLength = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 117, 33);
			break;
		case 18:
		{
			string text = ChangeNotifyingCollection.ItemToString(ApplicationHelpers.GetArrayValue((Array)value, 0, 362, 356), 179, 201);
			layoutKind = LayoutKind.Default;
			// Both comparisons run in turn, so if the text matched both catalog entries, Custom
			// would win; unmatched text gives Default.
			if (text == DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681707)))
			{
				layoutKind = LayoutKind.Alternate;
			}
			if (text == DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681706)))
			{
				layoutKind = LayoutKind.Custom;
			}
			break;
		}
		case 19:
			leadValue = Math.Abs(ValueConverter.ToDouble(value, 0.0));
			// The first nonzero lead value seeds leadLength with the diameter; for example,
			// diameter 6, leadLength 0 and value -3 give leadValue 3 and leadLength 6.
			if (leadLength == 0.0)
			{
				leadLength = diameter;
			}
			return false;
		case 20:
			reverse = (bool)value;
			break;
		case 21:
			leadLength = Math.Abs(ValueConverter.ToDouble(value, 0.0));
			break;
		}
		return true;
	}

	/// <summary>
	/// Returns the current value for index, or null outside 0 to 21. Indices 1 and 18 return string
	/// arrays whose first element is the current choice, followed by the options as catalog texts.
	/// </summary>
	public override object GetPropertyValue(int index)
	{
		switch (index)
		{
		case 0:
			return ToolName;
		case 1:
			return new string[6]
			{
				DocumentManager.Catalog.GetText(GetMillTypeKey(millType)),
				DocumentManager.Catalog.GetText(StringDecoder.DecryptString(428062800)),
				DocumentManager.Catalog.GetText(StringDecoder.DecryptString3(871140189)),
				DocumentManager.Catalog.GetText(StringDecoder.DecryptString2(920047084)),
				DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390533269)),
				DocumentManager.Catalog.GetText(StringDecoder.DecodeText(1401822884))
			};
		case 2:
			return Passes;
		case 3:
			return CutDepth;
		case 4:
			return depth;
		case 5:
			return allowance;
		case 6:
			return offset;
		case 7:
			return SafeHeight;
		case 8:
			return StepOver;
		case 9:
			return Enabled;
		case 10:
			return tipRadius;
		case 11:
			return tipAngle;
		case 12:
			return feedRate;
		case 13:
			return spindleSpeed;
		case 14:
			return diameter;
		case 15:
			return shankDiameter;
		case 16:
			return fluteLength;
		case 17:
			return shankLength;
		case 18:
		{
			string[] result = new string[4];
			string text = StringDecoder.DecodeString(1390533268);
			if (layoutKind == LayoutKind.Alternate)
			{
				text = StringDecoder.DecodeString3(1596659416);
			}
			if (layoutKind == LayoutKind.Custom)
			{
				text = StringDecoder.DecodeString(1390533271);
			}
			result[0] = DocumentManager.Catalog.GetText(text);
			result[1] = DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681709));
			result[2] = DocumentManager.Catalog.GetText(StringDecoder.DecodeString3(1596659416));
			result[3] = DocumentManager.Catalog.GetText(StringDecoder.DecodeString2(417595415));
			return result;
		}
		case 19:
			return leadValue;
		case 20:
			return reverse;
		case 21:
			return leadLength;
		default:
			return null;
		}
	}

	/// <summary>
	/// Returns the property name for index 0 to 21 and passes any other index to GetDefaultName.
	/// </summary>
	public override string GetPropertyName(int index)
	{
		return index switch
		{
			0 => StringDecoder.DecodeString4(978986833), 
			1 => StringDecoder.DecryptString4(1188681708), 
			2 => StringDecoder.DecodeString2(417595414), 
			3 => StringDecoder.ResolveCachedString(1265196890), 
			4 => StringDecoder.DecodeString3(1596659417), 
			5 => StringDecoder.DecodeString4(978986832), 
			6 => StringDecoder.DecryptString4(1188681711), 
			7 => StringDecoder.DecodeString2(417595497), 
			8 => StringDecoder.ResolveCachedString(1265196891), 
			9 => StringDecoder.DecodeString3(1596659418), 
			10 => StringDecoder.DecodeString4(978986839), 
			11 => StringDecoder.DecryptString4(1188681480), 
			12 => StringDecoder.DecodeString2(417595496), 
			13 => StringDecoder.ResolveCachedString(1265196888), 
			14 => StringDecoder.DecodeString3(1596659419), 
			15 => StringDecoder.DecodeString4(978986838), 
			16 => StringDecoder.DecryptString4(1188681710), 
			17 => StringDecoder.DecodeString2(417595499), 
			18 => StringDecoder.ResolveCachedString(1265196889), 
			19 => StringDecoder.DecodeString3(1596659324), 
			20 => StringDecoder.DecodeString4(978986837), 
			21 => StringDecoder.DecryptString4(1188681697), 
			_ => GetDefaultName(index), 
		};
	}

	/// <summary>
	/// The number of indexed properties; it must match the case ranges in TrySetProperty,
	/// GetPropertyValue and GetPropertyName.
	/// </summary>
	public override int GetTotalLength()
	{
		return 22;
	}

	/// <summary>
	/// Gives the catalog key whose text becomes the first element of property 1's array; unlisted
	/// types get a separate fallback key.
	/// </summary>
	private string GetMillTypeKey(MillType type)
	{
		return type switch
		{
			MillType.Flat => StringDecoder.DecodeText(1401822885), 
			MillType.Ball => StringDecoder.DecryptString2(920047084), 
			MillType.Rounded => StringDecoder.DecryptString3(871140189), 
			MillType.Triangle => StringDecoder.DecodeString(1390533269), 
			MillType.Plasma => StringDecoder.DecryptString(428062801), 
			_ => StringDecoder.DecryptString2(920046895), 
		};
	}

	/// <summary>
	/// Maps a display text back to a type by comparing it with catalog texts in order, with Plasma
	/// compared using ==; text that matches none gives Flat.
	/// </summary>
	private MillType ParseMillType(string text)
	{
		if (PolylineVisual3D.StringEquals(DocumentManager.Catalog.GetText(StringDecoder.DecodeText(1401822886)), text, 186, 208))
		{
			return MillType.Ball;
		}
		if (PolylineVisual3D.StringEquals(DocumentManager.Catalog.GetText(StringDecoder.DecodeString2(417595498)), text, 841, 803))
		{
			return MillType.Flat;
		}
		if (PolylineVisual3D.StringEquals(DocumentManager.Catalog.GetText(StringDecoder.DecodeText(1401822887)), text, 144, 250))
		{
			return MillType.Rounded;
		}
		if (PolylineVisual3D.StringEquals(DocumentManager.Catalog.GetText(StringDecoder.DecodeString2(417595501)), text, 278, 380))
		{
			return MillType.Triangle;
		}
		if (DocumentManager.Catalog.GetText(StringDecoder.DecodeText(1401822884)) == text)
		{
			return MillType.Plasma;
		}
		return MillType.Flat;
	}

	/// <summary>
	/// Returns a fixed key string for the current type, with a separate fallback for unlisted
	/// types.
	/// </summary>
	public string GetShapeKey()
	{
		return millType switch
		{
			MillType.Flat => StringDecoder.DecodeString3(1596659420), 
			MillType.Ball => StringDecoder.ResolveCachedString(1265196894), 
			MillType.Rounded => StringDecoder.DecodeString4(978986836), 
			MillType.Triangle => StringDecoder.DecryptString4(1188681696), 
			MillType.Plasma => StringDecoder.DecodeString2(417595500), 
			_ => StringDecoder.ResolveCachedString(1265196957), 
		};
	}

	/// <summary>
	/// Expects other to be a MillTool, because the as cast gives null for any other type and the
	/// first field access would then throw. It compares nine fields for exact equality; tip,
	/// layout, lead, allowance and offset values are not compared.
	/// </summary>
	protected override bool IsCompatibleWith(ToolOperation other)
	{
		if (depth != (other as MillTool).depth)
		{
			return false;
		}
		if (diameter != (other as MillTool).diameter)
		{
			return false;
		}
		if (shankDiameter != (other as MillTool).shankDiameter)
		{
			return false;
		}
		if (fluteLength != (other as MillTool).fluteLength)
		{
			return false;
		}
		if (shankLength != (other as MillTool).shankLength)
		{
			return false;
		}
		if (feedRate != (other as MillTool).feedRate)
		{
			return false;
		}
		if (spindleSpeed != (other as MillTool).spindleSpeed)
		{
			return false;
		}
		if (overallLength != (other as MillTool).overallLength)
		{
			return false;
		}
		if (millType != (other as MillTool).millType)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// These static helpers forward to a single framework call; their key arguments are not used.
	/// </summary>
	internal static Type GetObjectType(object value, int key1, int key2)
	{
		return value.GetType();
	}

	internal static int GetPointerSize(int key1, int key2)
	{
		return IntPtr.Size;
	}

	internal static void InvokeCollectionChanged(CollectionChangeEventHandler handler, object sender, CollectionChangeEventArgs args, int key1, int key2)
	{
		handler.Invoke(sender, args);
	}

	internal static void InvokeEvent(EventHandler handler, object sender, EventArgs args, int key1, int key2)
	{
		handler.Invoke(sender, args);
	}

	/// <summary>
	/// The key arguments choose the comparison: when key1 XOR key2 is 17 the result is left &gt;
	/// right, and otherwise left &lt; right.
	/// </summary>
	internal static bool CompareDecimals(decimal left, decimal right, int key1, int key2)
	{
		if ((key2 ^ key1) == 17)
		{
			return left > right;
		}
		return left < right;
	}

	internal static string GetFolderPathOf(Environment.SpecialFolder folder, int key1, int key2)
	{
		return Environment.GetFolderPath(folder);
	}

	internal static void CloseWindow(Window window, int key1, int key2)
	{
		window.Close();
	}

	internal static void SetWindowLeft(Window window, double left, int key1, int key2)
	{
		window.Left = left;
	}
}
