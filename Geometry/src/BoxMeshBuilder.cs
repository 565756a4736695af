/*
 * Builds a twelve-triangle box mesh from eight corner positions. SetBoxCorners fills the corners
 * from a Rect3D in the order the faces rely on. Initialize must come afterwards: it checks the
 * count, emits two triangles per side through AddFace and passes the faces to the base builder.
 */
using System;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry {
	// the eight corners: 0..3 on the upper face (Z + SizeZ), 4..7 on the lower face (Z)
	public class BoxMeshBuilder : MeshBuilder {
		public BoxMeshBuilder( GeometryManager manager ) : base( manager ) {
		}

		/// <summary>
		/// Faces are cleared before the count check, so a failed call leaves no triangles and
		/// repeated calls never accumulate them.
		/// </summary>
		public override void Initialize( ) {
			faces.Clear( );
			if( positions.Count != 8 )
				throw new Exception( string.Format( StringDecoder.DecodeString4( 877433952 ), positions.Count ) );
			OnReleasing( );

			// Each pair splits one side along a diagonal; corners 4, 5, 1 and 0 all lie at the
			// minimum Y, hence the -Y normal.
			AddFace( 4, 5, 1, new Vector3( 0, -1, 0 ) );
			AddFace( 1, 0, 4, new Vector3( 0, -1, 0 ) );

			AddFace( 3, 7, 6, new Vector3( 0, 1, 0 ) );
			AddFace( 6, 2, 3, new Vector3( 0, 1, 0 ) );

			AddFace( 4, 0, 3, new Vector3( -1, 0, 0 ) );
			AddFace( 3, 7, 4, new Vector3( -1, 0, 0 ) );

			AddFace( 1, 5, 6, new Vector3( 1, 0, 0 ) );
			AddFace( 6, 2, 1, new Vector3( 1, 0, 0 ) );

			AddFace( 4, 5, 6, new Vector3( 0, 0, -1 ) );
			AddFace( 6, 7, 4, new Vector3( 0, 0, -1 ) );

			AddFace( 0, 1, 2, new Vector3( 0, 0, 1 ) );
			AddFace( 2, 3, 0, new Vector3( 0, 0, 1 ) );

			base.Initialize( );
		}

		/// <summary>
		/// Corners 1 to 3 take positions and 4 to 6 the same flat normal. Texture coordinates use
		/// the same indices, so texCoords then needs at least eight entries.
		/// </summary>
		void AddFace( int i0, int i1, int i2, Vector3 normal ) {
			GeometryBuffer2 face = new GeometryBuffer2( );
			faces.Add( face );
			face.Corner1 = ToVector3( positions[i0] );
			face.Corner4 = normal;
			face.Corner2 = ToVector3( positions[i1] );
			face.Corner5 = normal;
			face.Corner3 = ToVector3( positions[i2] );
			face.Corner6 = normal;
			if( effect != null ) {
				face.TexCoordA = ToVector2( texCoords[i0] );
				face.TexCoordB = ToVector2( texCoords[i1] );
				face.TexCoordC = ToVector2( texCoords[i2] );
			}
		}

		/// <summary>
		/// For X, Y and Z all 0 and sizes 1, 2, 3, corner 2 is (1, 2, 3) and corner 4 is (0, 0, 0).
		/// Normals are not refilled because AddFace supplies its own.
		/// </summary>
		public void SetBoxCorners( Rect3D Rect3D ) {
			positions.Clear( );
			normals.Clear( );
			positions.Add( new Point3D( Rect3D.X, Rect3D.Y, Rect3D.Z + Rect3D.SizeZ ) );
			positions.Add( new Point3D( Rect3D.X + Rect3D.SizeX, Rect3D.Y, Rect3D.Z + Rect3D.SizeZ ) );
			positions.Add( new Point3D( Rect3D.X + Rect3D.SizeX, Rect3D.Y + Rect3D.SizeY, Rect3D.Z + Rect3D.SizeZ ) );
			positions.Add( new Point3D( Rect3D.X, Rect3D.Y + Rect3D.SizeY, Rect3D.Z + Rect3D.SizeZ ) );
			positions.Add( new Point3D( Rect3D.X, Rect3D.Y, Rect3D.Z ) );
			positions.Add( new Point3D( Rect3D.X + Rect3D.SizeX, Rect3D.Y, Rect3D.Z ) );
			positions.Add( new Point3D( Rect3D.X + Rect3D.SizeX, Rect3D.Y + Rect3D.SizeY, Rect3D.Z ) );
			positions.Add( new Point3D( Rect3D.X, Rect3D.Y + Rect3D.SizeY, Rect3D.Z ) );
		}

		protected override void OnReleasing( ) {
		}
	}
}
