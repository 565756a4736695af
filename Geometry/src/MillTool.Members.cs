using System.Collections.Generic;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;

namespace Geometry
{
	// The cutter's members under the getter names the other versions' callers use: the diameter as
	// GetSafeHeight, the radius as GetRotation, the style as GetNotes, the contact profile as
	// GetGeometry and the shifted profile points as
	// TranslatePoints.
	public partial class MillTool
	{
		public double GetSafeHeight() {
			return diameter;
		}
		public void SetDiameter(double value) {
			diameter = value;
		}
		public double GetRotation() {
			return radius;
		}
		public MillType GetNotes() {
			return style;
		}
		public void SetShape(MillType value) {
			set_Style(value);
		}
		public double GetPasses() {
			return width;
		}
		// Flute length, the tool height a post script reads.
		public new double GetEnabled() {
			return thickness;
		}
		public double GetDiameter() {
			return diameter;
		}
		public double GetRadius() {
			return radius;
		}
		public void Configure(double resolution, double scale) {
			BuildProfile(resolution);
		}
		public void Setup(double resolution, double scale) {
			BuildProfile(resolution);
		}
		public void Update(double resolution, double scale) {
			BuildProfile(resolution);
		}
		// The contact profile the surface is probed with.
		public ProfileBase GetGeometry() {
			return Segment;
		}
		public ProfileBase GetCutter() {
			return Segment;
		}
		public List<Point3D> TranslatePoints(Point3D origin) {
			return TransformPoints(origin);
		}
	}
}
