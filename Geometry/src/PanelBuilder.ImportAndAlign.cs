/*
 * Imports an Assimp scene into shapes, stores and loads the part collection, and moves or aligns
 * the current selection. Import walks the node tree recursively: each node's local transform is
 * combined with its parent's, and every face becomes a facet in world coordinates on a new shape's
 * single layer. That shape is then colored from the active child, the material and the vertex
 * colors. Read and Write use a sequence of string tags that ends in "ENDE". Every move and align
 * call goes through ApplyTransform, which works on the selection and then recomputes the bounds.
 */
namespace Geometry
{
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;
	using Assimp.ManagedAssimp;
	using Material = Assimp.ManagedAssimp.Material;

	public partial class PanelBuilder : CadObject
	{
		private void BuildMeshes(Scene scene, Node node, aiMatrix4x4 parentTransform)
		{
			// The local transform goes on the left, so in Matrix3D's row-vector convention it is
			// applied before the parent's. That composed matrix is passed down to the children.
			aiMatrix4x4 transform = this.MultiplyMatrices(node.mTransformation, parentTransform);
			Material[] materials = scene.mMaterials;
			if (node.mNumMeshes > 0)
			{
				foreach (uint meshIndex in node.mMeshes)
				{
					Mesh mesh = scene.mMeshes[meshIndex];
					CompositeShape2 shape = new CompositeShape2(node.mName, materialSource, currentModel, true);
					Layer2 layer;
					shape.GetParts().Add(layer = new Layer2());
					// Only the first three indices of each face are read, so each face becomes one
					// triangle facet.
					foreach (Face face in mesh.mFaces)
					{
						uint[] indices = face.mIndices;
						aiVector3D vertex0 = mesh.mVertices[(int)indices[0]];
						Point3D point0 = this.TransformPoint(transform, new Point3D(vertex0.x, vertex0.y, vertex0.z));
						aiVector3D vertex1 = mesh.mVertices[(int)indices[1]];
						Point3D point1 = this.TransformPoint(transform, new Point3D(vertex1.x, vertex1.y, vertex1.z));
						aiVector3D vertex2 = mesh.mVertices[(int)indices[2]];
						Point3D point2 = this.TransformPoint(transform, new Point3D(vertex2.x, vertex2.y, vertex2.z));
						if (mesh.HasNormals())
						{
							aiVector3D normal0 = mesh.mNormals[(int)indices[0]];
							aiVector3D normal1 = mesh.mNormals[(int)indices[1]];
							aiVector3D normal2 = mesh.mNormals[(int)indices[2]];
							// The facet normal is the plain mean of the three vertex normals and
							// is not renormalized. For example, (0,0,1), (0,0,1) and (0,1,0) give
							// (0, 1/3, 2/3).
							layer.Add(new Facet(point0, point1, point2, new Point3D((normal0.x + normal1.x + normal2.x) / 3, (normal0.y + normal1.y + normal2.y) / 3, (normal0.z + normal1.z + normal2.z) / 3)));
						}
						else
						{
							layer.Add(new Facet(point0, point1, point2));
						}
					}

					// The fill is set in a fixed order, and each later source overrides the
					// earlier one: first the active child's fill, then the material color, then
					// the vertex color.
					shape.SetFillColor(this.ActiveChild.FillColor);

					// The material is looked up by the mesh's material index, and only when that
					// index is within the material array.
					if (mesh.mMaterialIndex < materials.Length)
					{
						Color color = this.GetAverageColor(materials[mesh.mMaterialIndex]);
						shape.SetEnabled(false);
						// An average of pure black keeps the fill that was already set.
						if (color.R != 0 || color.G != 0 || color.B != 0)
						{
							shape.SetFillColor(color);
						}
					}

					// Only the first color of the first color set is used for the whole shape.
					if (mesh.mColors != null && mesh.mColors[0] != null)
					{
						shape.SetEnabled(false);
						aiColor4D vertexColor = mesh.mColors[0][0];
						// Channels in the range 0 to 1 are scaled and truncated to bytes, so r =
						// 0.5 becomes 127.
						shape.SetFillColor(Color.FromArgb((byte)(vertexColor.a * 255f), (byte)(vertexColor.r * 255f), (byte)(vertexColor.g * 255f), (byte)(vertexColor.b * 255f)));
					}

					shape.ApplyHostCanvas(this.ActiveChild);
					shape.Finish();
				}
			}

			if (node.getNumChildren() > 0)
			{
				foreach (Node child in node.getChildren())
				{
					this.BuildMeshes(scene, child, transform);
				}
			}
		}

		private Color GetAverageColor(Material material)
		{
			aiColor3D diffuse;
			material.getProperty("$clr.diffuse", out diffuse);

			aiColor3D ambient;
			material.getProperty("$clr.ambient", out ambient);

			aiColor3D specular;
			material.getProperty("$clr.specular", out specular);
			// Each channel is the mean of the diffuse, ambient and specular values, and alpha is
			// fixed at 1. For example, red values of 0.9, 0.3 and 0 give 0.4.
			return Color.FromScRgb(1f, (diffuse.r + ambient.r + specular.r) / 3f, (diffuse.g + ambient.g + specular.g) / 3f, (diffuse.b + ambient.b + specular.b) / 3f);
		}

		private aiMatrix4x4 MultiplyMatrices(aiMatrix4x4 first, aiMatrix4x4 second)
		{
			return this.ToAiMatrix(this.ToMatrix3D(first) * this.ToMatrix3D(second));
		}

		private Matrix3D ToMatrix3D(aiMatrix4x4 source)
		{
			// The copy is transposed. Assimp keeps the translation in a4, b4 and c4, and here
			// those values land in OffsetX, OffsetY and OffsetZ, where Matrix3D expects them.
			Matrix3D result = new Matrix3D();

			result.M11 = source.a1;
			result.M12 = source.b1;
			result.M13 = source.c1;
			result.M14 = source.d1;

			result.M21 = source.a2;
			result.M22 = source.b2;
			result.M23 = source.c2;
			result.M24 = source.d2;

			result.M31 = source.a3;
			result.M32 = source.b3;
			result.M33 = source.c3;
			result.M34 = source.d3;

			result.OffsetX = source.a4;
			result.OffsetY = source.b4;
			result.OffsetZ = source.c4;
			result.M44 = source.d4;
			return result;
		}

		/// <summary>
		/// This is the exact inverse of ToMatrix3D, but the doubles are narrowed to float.
		/// </summary>
		private aiMatrix4x4 ToAiMatrix(Matrix3D source)
		{
			aiMatrix4x4 result = new aiMatrix4x4();
			result.a1 = (float)source.M11;
			result.b1 = (float)source.M12;
			result.c1 = (float)source.M13;
			result.d1 = (float)source.M14;
			result.a2 = (float)source.M21;
			result.b2 = (float)source.M22;
			result.c2 = (float)source.M23;
			result.d2 = (float)source.M24;
			result.a3 = (float)source.M31;
			result.b3 = (float)source.M32;
			result.c3 = (float)source.M33;
			result.d3 = (float)source.M34;
			result.a4 = (float)source.OffsetX;
			result.b4 = (float)source.OffsetY;
			result.c4 = (float)source.OffsetZ;
			result.d4 = (float)source.M44;
			return result;
		}

		private Point3D TransformPoint(aiMatrix4x4 transform, Point3D point)
		{
			// The matrix is converted again on every call, so the same matrix is converted once
			// for each vertex.
			Matrix3D matrix = this.ToMatrix3D(transform);
			point = matrix.Transform(point);
			return point;
		}

		public void Read(BinaryReader reader, Document2 document)
		{
			string tag = "";
			CadObject.ResetIdentifiers();

			// Files from version 2003 onward start directly with a tag. Older files have the part
			// data first, with no tag in front of it.
			if (Document2.FileVersion >= 2003)
			{
				tag = reader.ReadString();
			}
			else
			{
				Parts.Read(reader, document);
				tag = reader.ReadString();
			}

			// A tag that is not recognized reads nothing more, so the next string is taken as the
			// next tag.
			while (tag != "ENDE")
			{
				switch (tag)
				{
					case "EXTENTSE":
						Parts.Read(reader, document);
						break;

					case "BOUNDSE":
						sceneContext.Camera.Read(reader);
						break;
				}

				tag = reader.ReadString();
			}

			// The bounds are the union of every part's box. If there are no parts, they stay
			// Rect3D.Empty.
			bounds = Rect3D.Empty;
			if (Parts.Count > 0)
			{
				bounds = Parts[0].Bounds3D;
				for (int i = 1; i < Parts.Count; i++)
				{
					bounds.Union(Parts[i].Bounds3D);
				}
			}

			this.OnChanged(EventArgs.Empty);
		}

		public void Write(BinaryWriter writer)
		{
			// The section order here (view, parts, terminator) matches the tags that Read's loop
			// expects.
			writer.Write("BOUNDSE");
			History.GetView().Write(writer);
			writer.Write("EXTENTSE");

			Parts.Write(writer);
			writer.Write("ENDE");
		}

		public override void OnLoaded()
		{
			// The counter ends one above the largest z-order of any loaded node, with 256 as the
			// floor. A largest z-order of 300 gives 301, and if no node is above 256 the result is
			// 257.
			CadObject.IdCounter = 256;
			foreach (Layer3 layer in this.Parts)
			{
				foreach (PathNode node in layer)
				{
					node.Finish();
					if (CadObject.IdCounter < node.GetZOrder())
					{
						CadObject.IdCounter = node.GetZOrder();
					}
				}
			}

			CadObject.IdCounter++;
		}

		public void ApplyTransform(Matrix3D matrix)
		{
			// If nothing is selected, the selection is refreshed. If it is still empty, the call
			// does nothing.
			if (Selected.Count == 0)
			{
				this.RefreshSelection();
				if (Selected.Count == 0)
				{
					return;
				}
			}

			this.OnRendered();
			foreach (PathNode node in this.Selected)
			{
				node.ApplyTransform(matrix);
				node.Invalidate();
			}

			// The part bounds are updated before the total bounds are read, so the total reflects
			// the moved nodes.
			Parts.UpdateBounds();
			bounds = Parts.GetBounds3D();
			this.OnChanged(EventArgs.Empty);
			this.OnMeasured();
		}

		public void Translate(double x, double y, double z)
		{
			this.TranslateBy(new Vector3D(x, y, z));
		}

		public void TranslateBy(Vector3D offset)
		{
			// A new Matrix3D starts as the identity, so the result is a pure translation.
			Matrix3D matrix = new Matrix3D();
			matrix.Translate(offset);
			this.ApplyTransform(matrix);
		}

		public void AlignHorizontal(System.Windows.HorizontalAlignment alignment)
		{
			if (Selected.Count == 0)
			{
				this.RefreshSelection();
				if (Selected.Count == 0)
				{
					return;
				}
			}

			// The offset moves the chosen edge or center of the selection's bounding box onto X =
			// 0. For a box with X = 10 and SizeX = 4, Left gives -10, Center gives -12 and Right
			// gives -14. Any other alignment value leaves the offset at zero, but the selection is
			// still translated and cleared.
			Rect3D area = this.GetBounds(Selected);
			Vector3D offset = new Vector3D(0, 0, 0);
			switch (alignment)
			{
				case System.Windows.HorizontalAlignment.Left:
				{
					offset.X = -area.X;
					break;
				}

				case System.Windows.HorizontalAlignment.Center:
				{
					offset.X = -(area.X + area.SizeX / 2);
					break;
				}

				case System.Windows.HorizontalAlignment.Right:
				{
					offset.X = -(area.X + area.SizeX);
					break;
				}
			}

			this.TranslateBy(offset);
			this.ClearSelection();
		}

		public void AlignVertical(System.Windows.VerticalAlignment alignment)
		{
			if (Selected.Count == 0)
			{
				this.RefreshSelection();
				if (Selected.Count == 0)
				{
					return;
				}
			}

			// Top uses the smallest Y, and Bottom uses the largest.
			Rect3D area = this.GetBounds(Selected);
			Vector3D offset = new Vector3D(0, 0, 0);
			switch (alignment)
			{
				case System.Windows.VerticalAlignment.Top:
				{
					offset.Y = -area.Y;
					break;
				}

				case System.Windows.VerticalAlignment.Center:
				{
					offset.Y = -(area.Y + area.SizeY / 2);
					break;
				}

				case System.Windows.VerticalAlignment.Bottom:
				{
					offset.Y = -(area.Y + area.SizeY);
					break;
				}
			}

			this.TranslateBy(offset);
			this.ClearSelection();
		}

		public void AlignToDepth(System.Windows.VerticalAlignment alignment)
		{
			if (Selected.Count == 0)
			{
				this.RefreshSelection();
				if (Selected.Count == 0)
				{
					return;
				}
			}

			// VerticalAlignment is reused here for the Z axis. Top moves the smallest Z to 0, and
			// Bottom moves the largest Z to 0.
			Rect3D area = this.GetBounds(Selected);
			Vector3D offset = new Vector3D(0, 0, 0);
			switch (alignment)
			{
				case System.Windows.VerticalAlignment.Top:
				{
					offset.Z = -area.Z;
					break;
				}

				case System.Windows.VerticalAlignment.Center:
				{
					offset.Z = -(area.Z + area.SizeZ / 2);
					break;
				}

				case System.Windows.VerticalAlignment.Bottom:
				{
					offset.Z = -(area.Z + area.SizeZ);
					break;
				}
			}

			this.TranslateBy(offset);
			this.ClearSelection();
		}
	}
}
