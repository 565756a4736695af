/*
 * Builds a flat-shaded cylinder or truncated cone along the Z axis. Configure sets the radii,
 * height and capping, and SetSegments sets the ring resolution. Initialize then samples a unit
 * circle every 360/segments degrees and scales it by each radius. It writes fan caps and a
 * two-triangle-per-segment side straight into faces before calling the base builder. Positions and
 * normals are left empty, since each triangle carries its own corners.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry {
	// the lower ring lies at z = 0, the upper ring at the given height
	public partial class CylinderMeshBuilder : MeshBuilder {
		double bottomRadius;
		double topRadius;
		double height;
		double segments;
		double offset;
		bool capped;

		public void SetSegments( int value ) {
			segments = value;
		}
		public void SetOffset( int value ) {
			offset = value;
		}

		public CylinderMeshBuilder( GeometryManager manager ) : base( manager ) {
			// Until Configure runs, the radii and height keep their default of zero and capping
			// stays off.
			segments = offset = 36d;
		}

		public override void Initialize( ) {
			faces.Clear( );
			positions.Clear( );
			normals.Clear( );
			// With 36 segments the step is 10 degrees, giving points at 0, 10, and so on up to
			// 350.
			double angle = 360d / segments;
			List<Point3D> ControlPoints = new List<Point3D>( );
			for( double degree = 0; degree < 360; degree += angle ) {
				double rad = AngleMath.ToRadians( degree );
				ControlPoints.Add( new Point3D( Math.Cos( rad ), Math.Sin( rad ), 0 ) );
			}
			// Repeating the first point closes the ring, so each loop joins point i to i+1 over
			// Count - 1 segments without wrapping.
			ControlPoints.Add( ControlPoints[0] );

			if( capped ) {
				// lower cap
				for( int i = 0; i < ControlPoints.Count - 1; ++i ) {
					GeometryBuffer2 face = new GeometryBuffer2( );
					faces.Add( face );
					Point3D ControlPoint = ControlPoints[i + 0];
					face.Corner1 = new Vector3( (float)( ControlPoint.X * bottomRadius ), (float)( ControlPoint.Y * bottomRadius ), 0 );
					face.Corner4 = new Vector3( 0, 0, -1 );
					ControlPoint = ControlPoints[i + 1];
					face.Corner2 = new Vector3( (float)( ControlPoint.X * bottomRadius ), (float)( ControlPoint.Y * bottomRadius ), 0 );
					face.Corner5 = new Vector3( 0, 0, -1 );
					face.Corner3 = new Vector3( 0, 0, 0 );
					face.Corner6 = new Vector3( 0, 0, -1 );
				}
				// upper cap
				for( int i = 0; i < ControlPoints.Count - 1; ++i ) {
					GeometryBuffer2 face = new GeometryBuffer2( );
					faces.Add( face );
					Point3D ControlPoint = ControlPoints[i + 0];
					face.Corner1 = new Vector3( (float)( ControlPoint.X * topRadius ), (float)( ControlPoint.Y * topRadius ), (float)height );
					face.Corner4 = new Vector3( 0, 0, 1 );
					ControlPoint = ControlPoints[i + 1];
					face.Corner2 = new Vector3( (float)( ControlPoint.X * topRadius ), (float)( ControlPoint.Y * topRadius ), (float)height );
					face.Corner5 = new Vector3( 0, 0, 1 );
					face.Corner3 = new Vector3( 0, 0, (float)height );
					face.Corner6 = new Vector3( 0, 0, 1 );
				}
			}

			// side
			for( int i = 0; i < ControlPoints.Count - 1; ++i ) {
				GeometryBuffer2 face = new GeometryBuffer2( );
				faces.Add( face );
				Point3D ControlPoint = ControlPoints[i + 0];
				face.Corner1 = new Vector3( (float)( ControlPoint.X * bottomRadius ), (float)( ControlPoint.Y * bottomRadius ), 0 );
				ControlPoint = ControlPoints[i + 1];
				face.Corner2 = new Vector3( (float)( ControlPoint.X * bottomRadius ), (float)( ControlPoint.Y * bottomRadius ), 0 );
				face.Corner3 = new Vector3( (float)( ControlPoint.X * topRadius ), (float)( ControlPoint.Y * topRadius ), (float)height );
				// All three corners share one normal derived from this triangle, so the side is
				// shaded flat rather than smoothly.
				face.Corner4 = face.Corner5 = face.Corner6 = ComputeNormal( face.Corner1, face.Corner2, face.Corner3 );

				face = new GeometryBuffer2( );
				faces.Add( face );
				face.Corner1 = new Vector3( (float)( ControlPoint.X * topRadius ), (float)( ControlPoint.Y * topRadius ), (float)height );
				ControlPoint = ControlPoints[i + 0];
				face.Corner2 = new Vector3( (float)( ControlPoint.X * topRadius ), (float)( ControlPoint.Y * topRadius ), (float)height );
				face.Corner3 = new Vector3( (float)( ControlPoint.X * bottomRadius ), (float)( ControlPoint.Y * bottomRadius ), 0 );
				face.Corner4 = face.Corner5 = face.Corner6 = ComputeNormal( face.Corner1, face.Corner2, face.Corner3 );
			}

			base.Initialize( );
		}

		/// <summary>
		/// Must precede Initialize, which reads these fields. Capped defaults to true here,
		/// although the field starts out false.
		/// </summary>
		public void Configure( double bottomRadius, double topRadius, double height, bool capped = true ) {
			this.bottomRadius = bottomRadius;
			this.topRadius = topRadius;
			this.height = height;
			this.capped = capped;
		}
	}
}
