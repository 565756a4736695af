/*
 * Builds a box as twelve triangles. CollectCorners turns a Rect3D into eight corner points in
 * Positions. MarkDirty then reads those points back by fixed index and pairs each triangle with an
 * axis-aligned face normal. When an Effect is set, it also adds texture coordinates taken from the
 * same indices, then hands over to the base class. Positions must already hold exactly eight
 * points when MarkDirty runs, so CollectCorners (or another filler) has to come first.
 */
namespace Geometry
{
	using System;
	using System.Windows.Media.Media3D;
	using SlimDX;


	public class CubeMeshBuilder : MeshBuilder3
	{
		// Constructors
		public CubeMeshBuilder(VertexBufferManager manager) : base(manager)
		{
		}

		// Methods
		public override void MarkDirty()
		{
			GeometryBundle vertex3d;
			// Faces is rebuilt from scratch on every call, so calling again replaces the box
			// rather than adding a second one.
			Faces.Clear();
			// The face table below indexes Positions 0 to 7 directly, so any other count is
			// refused before a face is built; Faces is already empty when this throws.
			if (Positions.Count != 8)
			{
				throw new Exception("Nr. of vertices in _vertices must be 8. Is: " + Positions.Count);
			}
			// OnLoaded is overridden with an empty body in this class, so this call does nothing
			// here.
			this.OnLoaded();
			// Each side of the box is two triangles sharing a diagonal. Corner1 to Corner3 are
			// positions, and Corner4 to Corner6 hold the normal for the matching position, the
			// same axis vector for all three. Corners 4, 5, 1 and 0 all have y = rect.Y in
			// CollectCorners, hence (0, -1, 0).
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[4]);
			vertex3d.Corner4 = new Vector3(0f, -1f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[5]);
			vertex3d.Corner5 = new Vector3(0f, -1f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[1]);
			vertex3d.Corner6 = new Vector3(0f, -1f, 0f);
			// Texture coordinates are read only when an Effect is set. TextureCoords must then
			// reach index 7, because it is indexed like Positions, and CollectCorners does not
			// fill it.
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[4]);
				vertex3d.UvB = this.ToVector2(TextureCoords[5]);
				vertex3d.UvC = this.ToVector2(TextureCoords[1]);
			}
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[1]);
			vertex3d.Corner4 = new Vector3(0f, -1f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[0]);
			vertex3d.Corner5 = new Vector3(0f, -1f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[4]);
			vertex3d.Corner6 = new Vector3(0f, -1f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[1]);
				vertex3d.UvB = this.ToVector2(TextureCoords[0]);
				vertex3d.UvC = this.ToVector2(TextureCoords[4]);
			}
			// Corners 3, 7, 6 and 2 all lie at y = rect.Y + rect.SizeY, hence the normal (0, 1,
			// 0).
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[3]);
			vertex3d.Corner4 = new Vector3(0f, 1f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[7]);
			vertex3d.Corner5 = new Vector3(0f, 1f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[6]);
			vertex3d.Corner6 = new Vector3(0f, 1f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[3]);
				vertex3d.UvB = this.ToVector2(TextureCoords[7]);
				vertex3d.UvC = this.ToVector2(TextureCoords[6]);
			}
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[6]);
			vertex3d.Corner4 = new Vector3(0f, 1f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[2]);
			vertex3d.Corner5 = new Vector3(0f, 1f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[3]);
			vertex3d.Corner6 = new Vector3(0f, 1f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[6]);
				vertex3d.UvB = this.ToVector2(TextureCoords[2]);
				vertex3d.UvC = this.ToVector2(TextureCoords[3]);
			}
			// Corners 4, 0, 3 and 7 all lie at x = rect.X, hence the normal (-1, 0, 0).
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[4]);
			vertex3d.Corner4 = new Vector3(-1f, 0f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[0]);
			vertex3d.Corner5 = new Vector3(-1f, 0f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[3]);
			vertex3d.Corner6 = new Vector3(-1f, 0f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[4]);
				vertex3d.UvB = this.ToVector2(TextureCoords[0]);
				vertex3d.UvC = this.ToVector2(TextureCoords[3]);
			}
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[3]);
			vertex3d.Corner4 = new Vector3(-1f, 0f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[7]);
			vertex3d.Corner5 = new Vector3(-1f, 0f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[4]);
			vertex3d.Corner6 = new Vector3(-1f, 0f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[3]);
				vertex3d.UvB = this.ToVector2(TextureCoords[7]);
				vertex3d.UvC = this.ToVector2(TextureCoords[4]);
			}
			// Corners 1, 5, 6 and 2 all lie at x = rect.X + rect.SizeX, hence the normal (1, 0,
			// 0).
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[1]);
			vertex3d.Corner4 = new Vector3(1f, 0f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[5]);
			vertex3d.Corner5 = new Vector3(1f, 0f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[6]);
			vertex3d.Corner6 = new Vector3(1f, 0f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[1]);
				vertex3d.UvB = this.ToVector2(TextureCoords[5]);
				vertex3d.UvC = this.ToVector2(TextureCoords[6]);
			}
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[6]);
			vertex3d.Corner4 = new Vector3(1f, 0f, 0f);
			vertex3d.Corner2 = this.ToVector3(Positions[2]);
			vertex3d.Corner5 = new Vector3(1f, 0f, 0f);
			vertex3d.Corner3 = this.ToVector3(Positions[1]);
			vertex3d.Corner6 = new Vector3(1f, 0f, 0f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[6]);
				vertex3d.UvB = this.ToVector2(TextureCoords[2]);
				vertex3d.UvC = this.ToVector2(TextureCoords[1]);
			}
			// Corners 4, 5, 6 and 7 form the side at z = rect.Z, with normal (0, 0, -1).
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[4]);
			vertex3d.Corner4 = new Vector3(0f, 0f, -1f);
			vertex3d.Corner2 = this.ToVector3(Positions[5]);
			vertex3d.Corner5 = new Vector3(0f, 0f, -1f);
			vertex3d.Corner3 = this.ToVector3(Positions[6]);
			vertex3d.Corner6 = new Vector3(0f, 0f, -1f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[4]);
				vertex3d.UvB = this.ToVector2(TextureCoords[5]);
				vertex3d.UvC = this.ToVector2(TextureCoords[6]);
			}
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[6]);
			vertex3d.Corner4 = new Vector3(0f, 0f, -1f);
			vertex3d.Corner2 = this.ToVector3(Positions[7]);
			vertex3d.Corner5 = new Vector3(0f, 0f, -1f);
			vertex3d.Corner3 = this.ToVector3(Positions[4]);
			vertex3d.Corner6 = new Vector3(0f, 0f, -1f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[6]);
				vertex3d.UvB = this.ToVector2(TextureCoords[7]);
				vertex3d.UvC = this.ToVector2(TextureCoords[4]);
			}
			// Corners 0, 1, 2 and 3 form the side at z = rect.Z + rect.SizeZ, with normal (0, 0,
			// 1).
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[0]);
			vertex3d.Corner4 = new Vector3(0f, 0f, 1f);
			vertex3d.Corner2 = this.ToVector3(Positions[1]);
			vertex3d.Corner5 = new Vector3(0f, 0f, 1f);
			vertex3d.Corner3 = this.ToVector3(Positions[2]);
			vertex3d.Corner6 = new Vector3(0f, 0f, 1f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[0]);
				vertex3d.UvB = this.ToVector2(TextureCoords[1]);
				vertex3d.UvC = this.ToVector2(TextureCoords[2]);
			}
			vertex3d = new GeometryBundle();
			Faces.Add(vertex3d);
			vertex3d.Corner1 = this.ToVector3(Positions[2]);
			vertex3d.Corner4 = new Vector3(0f, 0f, 1f);
			vertex3d.Corner2 = this.ToVector3(Positions[3]);
			vertex3d.Corner5 = new Vector3(0f, 0f, 1f);
			vertex3d.Corner3 = this.ToVector3(Positions[0]);
			vertex3d.Corner6 = new Vector3(0f, 0f, 1f);
			if (Effect != null)
			{
				vertex3d.UvA = this.ToVector2(TextureCoords[2]);
				vertex3d.UvB = this.ToVector2(TextureCoords[3]);
				vertex3d.UvC = this.ToVector2(TextureCoords[0]);
			}
			// Faces holds all twelve triangles by the time the base class is called.
			base.MarkDirty();
		}

		/// <summary>
		/// Fills Positions in the index order MarkDirty expects. Indices 0 to 3 go round the side
		/// at z = Z + SizeZ, from (X, Y) through +X, +X+Y and +Y, and 4 to 7 repeat that at z = Z.
		/// For a rect at (0,0,0) sized (2,3,4), index 2 is (2,3,4) and index 4 is (0,0,0).
		/// </summary>
		public void CollectCorners(Rect3D rect)
		{
			Positions.Clear();
			// MarkDirty writes normals into the faces and does not read this list.
			Normals.Clear();
			Positions.Add(new Point3D((rect.X), (rect.Y), ((rect.Z + rect.SizeZ))));
			Positions.Add(new Point3D(((rect.X + rect.SizeX)), (rect.Y), ((rect.Z + rect.SizeZ))));
			Positions.Add(new Point3D(((rect.X + rect.SizeX)), ((rect.Y + rect.SizeY)), ((rect.Z + rect.SizeZ))));
			Positions.Add(new Point3D((rect.X), ((rect.Y + rect.SizeY)), ((rect.Z + rect.SizeZ))));
			Positions.Add(new Point3D((rect.X), (rect.Y), (rect.Z)));
			Positions.Add(new Point3D(((rect.X + rect.SizeX)), (rect.Y), (rect.Z)));
			Positions.Add(new Point3D(((rect.X + rect.SizeX)), ((rect.Y + rect.SizeY)), (rect.Z)));
			Positions.Add(new Point3D((rect.X), ((rect.Y + rect.SizeY)), (rect.Z)));
		}

		protected override void OnLoaded()
		{
		}
	}
}
