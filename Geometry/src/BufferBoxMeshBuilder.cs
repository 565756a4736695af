/*
 * Builds a twelve-triangle box mesh from eight corner points. AddBoxPoints fills the inherited
 * positions list from a Rect3D: four corners on the upper z plane (indices 0 to 3), then the same
 * four on the lower plane (4 to 7). Initialize must run after that. It checks for exactly eight
 * positions and rebuilds the triangles list with two triangles per face. Each triangle carries
 * three corners and one fixed face normal per corner, plus texture coordinates from texCoords at
 * the same indices when an effect is set. It then hands over to the base class.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Rect3D = System.Windows.Media.Media3D.Rect3D;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;

namespace Geometry
{
	/// <summary>
	/// Every face names its corners by the index order AddBoxPoints produces, so changing that
	/// order separates faces from their normals.
	/// </summary>
	public class BufferBoxMeshBuilder : BufferMeshBuilder
	{

		/// <summary>
		/// Passes the buffer manager straight to the base; the box corners are supplied later
		/// through AddBoxPoints.
		/// </summary>
		public BufferBoxMeshBuilder(BufferManager bufferManager)
			: base(bufferManager)
		{ }

		/// <summary>
		/// Each face is a quad split along one diagonal into two triangles that share it; the north
		/// face, for example, uses corners 4,5,1 and 1,0,4, sharing edge 1-4. Corner1 to Corner3
		/// hold positions and Corner4 to Corner6 the matching normals, all three equal within a
		/// face.
		/// </summary>
		public override void Initialize()
		{
			GeometryBuffer2 triangle;
			// Cleared first, so calling Initialize again replaces the previous twelve triangles
			// instead of appending more.
			triangles.Clear();
			// Every face below indexes positions 0 to 7 directly, so fewer than eight points would
			// index out of range and extra points would be ignored; the check fails early and
			// reports the actual count.
			if (positions.Count != 8)
				throw new Exception("Assertion: points.Count == 8   , " + positions.Count);
			
			OnReset();
			
			#region north
			
			// North is the y = Y side (corners 0, 1, 4, 5), so its normal points along negative y.
			// For a box at the origin sized 2 by 3 by 4, corner 4 is (0,0,0), 5 is (2,0,0) and 1
			// is (2,0,4).
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[4]);
			triangle.Corner4 = new SlimDX.Vector3(0, -1, 0);
			triangle.Corner2 = ToVector3(positions[5]);
			triangle.Corner5 = new SlimDX.Vector3(0, -1, 0);
			triangle.Corner3 = ToVector3(positions[1]);
			triangle.Corner6 = new SlimDX.Vector3(0, -1, 0);
			
			// Texture coordinates are filled only when an effect is set; otherwise TexCoordA to
			// TexCoordC keep whatever GeometryBuffer2 starts with.
			if (effect != null)
			{
				// Each corner's texture coordinate uses the same index as its position, so
				// texCoords needs at least eight entries whenever an effect is set.
				triangle.TexCoordA = ToVector2(texCoords[4]);
				triangle.TexCoordB = ToVector2(texCoords[5]);
				triangle.TexCoordC = ToVector2(texCoords[1]);
			}
			
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[1]);
			triangle.Corner4 = new SlimDX.Vector3(0, -1, 0);
			triangle.Corner2 = ToVector3(positions[0]);
			triangle.Corner5 = new SlimDX.Vector3(0, -1, 0);
			triangle.Corner3 = ToVector3(positions[4]);
			triangle.Corner6 = new SlimDX.Vector3(0, -1, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[1]);
				triangle.TexCoordB = ToVector2(texCoords[0]);
				triangle.TexCoordC = ToVector2(texCoords[4]);
			}
			
			#endregion north
			
			#region south
			
			// South is the y = Y + SizeY side (corners 2, 3, 6, 7), with its normal along positive
			// y.
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[3]);
			triangle.Corner4 = new SlimDX.Vector3(0, 1, 0);
			triangle.Corner2 = ToVector3(positions[7]);
			triangle.Corner5 = new SlimDX.Vector3(0, 1, 0);
			triangle.Corner3 = ToVector3(positions[6]);
			triangle.Corner6 = new SlimDX.Vector3(0, 1, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[3]);
				triangle.TexCoordB = ToVector2(texCoords[7]);
				triangle.TexCoordC = ToVector2(texCoords[6]);
			}
			
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[6]);
			triangle.Corner4 = new SlimDX.Vector3(0, 1, 0);
			triangle.Corner2 = ToVector3(positions[2]);
			triangle.Corner5 = new SlimDX.Vector3(0, 1, 0);
			triangle.Corner3 = ToVector3(positions[3]);
			triangle.Corner6 = new SlimDX.Vector3(0, 1, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[6]);
				triangle.TexCoordB = ToVector2(texCoords[2]);
				triangle.TexCoordC = ToVector2(texCoords[3]);
			}
			
			#endregion south
			
			#region west
			
			// West is the x = X side (corners 0, 3, 4, 7), with its normal along negative x.
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[4]);
			triangle.Corner4 = new SlimDX.Vector3(-1, 0, 0);
			triangle.Corner2 = ToVector3(positions[0]);
			triangle.Corner5 = new SlimDX.Vector3(-1, 0, 0);
			triangle.Corner3 = ToVector3(positions[3]);
			triangle.Corner6 = new SlimDX.Vector3(-1, 0, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[4]);
				triangle.TexCoordB = ToVector2(texCoords[0]);
				triangle.TexCoordC = ToVector2(texCoords[3]);
			}
			
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[3]);
			triangle.Corner4 = new SlimDX.Vector3(-1, 0, 0);
			triangle.Corner2 = ToVector3(positions[7]);
			triangle.Corner5 = new SlimDX.Vector3(-1, 0, 0);
			triangle.Corner3 = ToVector3(positions[4]);
			triangle.Corner6 = new SlimDX.Vector3(-1, 0, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[3]);
				triangle.TexCoordB = ToVector2(texCoords[7]);
				triangle.TexCoordC = ToVector2(texCoords[4]);
			}
			
			#endregion west
			
			#region east
			
			// East is the x = X + SizeX side (corners 1, 2, 5, 6), with its normal along positive
			// x.
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[1]);
			triangle.Corner4 = new SlimDX.Vector3(1, 0, 0);
			triangle.Corner2 = ToVector3(positions[5]);
			triangle.Corner5 = new SlimDX.Vector3(1, 0, 0);
			triangle.Corner3 = ToVector3(positions[6]);
			triangle.Corner6 = new SlimDX.Vector3(1, 0, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[1]);
				triangle.TexCoordB = ToVector2(texCoords[5]);
				triangle.TexCoordC = ToVector2(texCoords[6]);
			}
			
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[6]);
			triangle.Corner4 = new SlimDX.Vector3(1, 0, 0);
			triangle.Corner2 = ToVector3(positions[2]);
			triangle.Corner5 = new SlimDX.Vector3(1, 0, 0);
			triangle.Corner3 = ToVector3(positions[1]);
			triangle.Corner6 = new SlimDX.Vector3(1, 0, 0);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[6]);
				triangle.TexCoordB = ToVector2(texCoords[2]);
				triangle.TexCoordC = ToVector2(texCoords[1]);
			}
			
			#endregion east
			
			#region bottom
			
			// Bottom is the z = Z plane (corners 4 to 7), with its normal along negative z.
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[4]);
			triangle.Corner4 = new SlimDX.Vector3(0, 0, -1);
			triangle.Corner2 = ToVector3(positions[5]);
			triangle.Corner5 = new SlimDX.Vector3(0, 0, -1);
			triangle.Corner3 = ToVector3(positions[6]);
			triangle.Corner6 = new SlimDX.Vector3(0, 0, -1);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[4]);
				triangle.TexCoordB = ToVector2(texCoords[5]);
				triangle.TexCoordC = ToVector2(texCoords[6]);
			}
			
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[6]);
			triangle.Corner4 = new SlimDX.Vector3(0, 0, -1);
			triangle.Corner2 = ToVector3(positions[7]);
			triangle.Corner5 = new SlimDX.Vector3(0, 0, -1);
			triangle.Corner3 = ToVector3(positions[4]);
			triangle.Corner6 = new SlimDX.Vector3(0, 0, -1);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[6]);
				triangle.TexCoordB = ToVector2(texCoords[7]);
				triangle.TexCoordC = ToVector2(texCoords[4]);
			}
			
			#endregion bottom
			
			#region top
			
			// Top is the z = Z + SizeZ plane (corners 0 to 3), with its normal along positive z.
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[0]);
			triangle.Corner4 = new SlimDX.Vector3(0, 0, 1);
			triangle.Corner2 = ToVector3(positions[1]);
			triangle.Corner5 = new SlimDX.Vector3(0, 0, 1);
			triangle.Corner3 = ToVector3(positions[2]);
			triangle.Corner6 = new SlimDX.Vector3(0, 0, 1);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[0]);
				triangle.TexCoordB = ToVector2(texCoords[1]);
				triangle.TexCoordC = ToVector2(texCoords[2]);
			}
			
			triangle = new GeometryBuffer2();
			this.triangles.Add(triangle);
			
			triangle.Corner1 = ToVector3(positions[2]);
			triangle.Corner4 = new SlimDX.Vector3(0, 0, 1);
			triangle.Corner2 = ToVector3(positions[3]);
			triangle.Corner5 = new SlimDX.Vector3(0, 0, 1);
			triangle.Corner3 = ToVector3(positions[0]);
			triangle.Corner6 = new SlimDX.Vector3(0, 0, 1);
			
			if (effect != null)
			{
				triangle.TexCoordA = ToVector2(texCoords[2]);
				triangle.TexCoordB = ToVector2(texCoords[3]);
				triangle.TexCoordC = ToVector2(texCoords[0]);
			}
			
			#endregion top
			
			
			// Reached only after the count check has passed and all twelve triangles are in the
			// list.
			base.Initialize();    // always at the end of this function
		}

		/// <summary>
		/// Replaces the corner list with the eight corners of box, top plane first. With X, Y and Z
		/// at 0 and sizes 2, 3, 4, index 0 is (0,0,4), 1 is (2,0,4), 2 is (2,3,4) and 3 is (0,3,4);
		/// indices 4 to 7 repeat those x and y values at z = 0. No triangles are rebuilt here, so
		/// Initialize must follow.
		/// </summary>
		public void AddBoxPoints(Rect3D box)
		{
			positions.Clear();
			// The normals list is emptied too; Initialize takes face normals from its own
			// constants rather than from this list.
			normals.Clear();
			
			positions.Add(new Point3D(box.X, box.Y, box.Z + box.SizeZ));
			positions.Add(new Point3D(box.X + box.SizeX, box.Y, box.Z + box.SizeZ));
			positions.Add(new Point3D(box.X + box.SizeX, box.Y + box.SizeY, box.Z + box.SizeZ));
			positions.Add(new Point3D(box.X, box.Y + box.SizeY, box.Z + box.SizeZ));
			positions.Add(new Point3D(box.X, box.Y, box.Z));
			positions.Add(new Point3D(box.X + box.SizeX, box.Y, box.Z));
			positions.Add(new Point3D(box.X + box.SizeX, box.Y + box.SizeY, box.Z));
			positions.Add(new Point3D(box.X, box.Y + box.SizeY, box.Z));
		}

		/// <summary>
		/// Nothing to reset, since the box keeps no state beyond the inherited lists; Initialize
		/// calls this before it fills triangles.
		/// </summary>
		protected override void OnReset()
		{
		}
	}
	
}
