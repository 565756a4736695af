/*
 * Builds the model's 3D layers from an imported Assimp scene, reads and writes the model's tagged
 * binary block, and moves or aligns the selection. ProcessNode walks the node tree depth-first and
 * passes each node's accumulated world matrix down to its children, using the matrix helpers to
 * convert between Assimp and WPF layouts. The transform and align operations share one path: when
 * nothing is selected they select everything, then go through ApplyTransform, which brackets the
 * edit with BeginChange/EndChange and recomputes the cached bounds.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Assimp.ManagedAssimp;

namespace Geometry
{
	public partial class ItemArranger : ModelBase
	{
		private void ProcessNode(Scene scene, Node node, aiMatrix4x4 parentTransform)
		{
			// The local matrix is multiplied before the parent's, so under WPF's row-vector
			// convention a vertex gets the node transform first and then the parent's. For
			// example, a node translation of (1,0,0) under a parent translation of (0,2,0) maps
			// the origin to (1,2,0).
			aiMatrix4x4 transform = this.MultiplyTransforms(BitmapIconHelper.GetTransformation(node, 571, 629), parentTransform);
			Assimp.ManagedAssimp.Material[] materials = ToolPathBuilder.GetMaterials(scene, 878, 882);
			if (ElementInfo.GetMeshCount(node, 678, 709) > 0)
			{
				uint[] meshIndices = FileInfoHelper.GetMeshIndices(node, 187, 158);
				for (int i = 0; i < meshIndices.Length; i++)
				{
					uint meshIndex = meshIndices[i];
					Mesh mesh = ScriptEditorView.GetMesh(scene, (int)meshIndex, 763, 663);
					// Each mesh becomes its own layer holding a single face group, so one node
					// with several meshes yields several layers.
					SceneLayer layer = new SceneLayer(ShapeItem.GetNodeName(node, 281, 369), this.frontMaterial, this.backMaterial, true);
					FaceGroup group = new FaceGroup();
					layer.GetChildren().Add(group);
					Face[] faces = MeshReader.GetFaces(mesh, 34, 107);
					for (int f = 0; f < faces.Length; f++)
					{
						// Only the first three indices of each face are read, and each becomes one
						// triangle in the group.
						uint[] indices = FaceReader.GetIndices(faces[f], 793, 802);
						aiVector3D v0 = CamOperation.GetVertexPosition(mesh, (int)indices[0], 643, 759);
						Point3D p0 = this.TransformPoint(transform, new Point3D((double)v0.x, (double)v0.y, (double)v0.z));
						aiVector3D v1 = CamOperation.GetVertexPosition(mesh, (int)indices[1], 354, 278);
						Point3D p1 = this.TransformPoint(transform, new Point3D((double)v1.x, (double)v1.y, (double)v1.z));
						aiVector3D v2 = CamOperation.GetVertexPosition(mesh, (int)indices[2], 779, 895);
						Point3D p2 = this.TransformPoint(transform, new Point3D((double)v2.x, (double)v2.y, (double)v2.z));
						if (CursorManager.HasNormals(mesh, 195, 196))
						{
							aiVector3D n0 = ValueConverter2.GetNormal(mesh, (int)indices[0], 128, 221);
							aiVector3D n1 = ValueConverter2.GetNormal(mesh, (int)indices[1], 979, 910);
							aiVector3D n2 = ValueConverter2.GetNormal(mesh, (int)indices[2], 881, 812);
							// The stored normal is the plain mean of the three vertex normals and
							// is not renormalised.
							group.Add(new Edge2(p0, p1, p2, new Point3D((double)((n0.x + n1.x + n2.x) / 3f), (double)((n0.y + n1.y + n2.y) / 3f), (double)((n0.z + n1.z + n2.z) / 3f))));
						}
						else
						{
							group.Add(new Edge2(p0, p1, p2));
						}
					}
					// Colour precedence: the active layer's tint, then a non-black material
					// average, then the first vertex colour of set 0, with later sources
					// overwriting earlier ones.
					layer.Color = this.GetActiveLayer().GetTint();
					if (mesh.mMaterialIndex < materials.Length)
					{
						Color color = this.AverageMaterialColor(materials[mesh.mMaterialIndex]);
						layer.IsReady = false;
						// A material whose average is exactly black leaves the tint in place. For
						// example, all-zero ambient, diffuse and specular keep the active layer's
						// colour.
						if (color.R != 0 || color.G != 0 || color.B != 0)
						{
							layer.Color = color;
						}
					}
					if (PathMath.HasVertexColors(mesh, 0, 875, 819))
					{
						layer.IsReady = false;
						aiColor4D vertexColor = PolygonShape.GetVertexColors(mesh, 0, 118, 93)[0];
						// Vertex colour channels are floats scaled to bytes, so 1.0 becomes 255.
						// Only element 0 of the set is used, so one vertex colours the whole
						// layer.
						layer.Color = Color.FromArgb((byte)(vertexColor.a * 255f), (byte)(vertexColor.r * 255f), (byte)(vertexColor.g * 255f), (byte)(vertexColor.b * 255f));
					}
					layer.Layer = this.GetActiveLayer();
					layer.Finish();
				}
			}
			if (node.getNumChildren() > 0)
			{
				Node[] children = node.getChildren();
				for (int c = 0; c < children.Length; c++)
				{
					// Children get this node's accumulated transform, not the original parent's.
					this.ProcessNode(scene, children[c], transform);
				}
			}
		}

		/// <summary>
		/// Returns the per-channel mean of the ambient, diffuse and specular colours as an opaque
		/// scRGB colour. For example, red values of 0.3, 0.9 and 0 give 0.4.
		/// </summary>
		private Color AverageMaterialColor(Assimp.ManagedAssimp.Material material)
		{
			aiColor3D a = default(aiColor3D);
			material.getProperty<aiColor3D>("$clr.ambient", out a);
			aiColor3D a2 = default(aiColor3D);
			material.getProperty<aiColor3D>("$clr.diffuse", out a2);
			aiColor3D a3 = default(aiColor3D);
			material.getProperty<aiColor3D>("$clr.specular", out a3);
			return Color.FromScRgb(1f, (a.r + a2.r + a3.r) / 3f, (a.g + a2.g + a3.g) / 3f, (a.b + a2.b + a3.b) / 3f);
		}

		private aiMatrix4x4 MultiplyTransforms(aiMatrix4x4 first, aiMatrix4x4 second)
		{
			return this.ToAiMatrix(Matrix3D.Multiply(this.ToMatrix3D(first), this.ToMatrix3D(second)));
		}

		private Matrix3D ToMatrix3D(aiMatrix4x4 matrix)
		{
			// Assimp's a1..d1 column goes into WPF's first row, so a4, b4 and c4 end up as
			// OffsetX/Y/Z. This is what lets Matrix3D.Transform apply the translation.
			return new Matrix3D(matrix.a1, matrix.b1, matrix.c1, matrix.d1, matrix.a2, matrix.b2, matrix.c2, matrix.d2, matrix.a3,
				matrix.b3, matrix.c3, matrix.d3, matrix.a4, matrix.b4, matrix.c4, matrix.d4);
		}

		/// <summary>
		/// Inverse of ToMatrix3D, narrowing each element back to float.
		/// </summary>
		private aiMatrix4x4 ToAiMatrix(Matrix3D matrix)
		{
			aiMatrix4x4 result = default(aiMatrix4x4);
			result.a1 = (float)matrix.M11;
			result.b1 = (float)matrix.M12;
			result.c1 = (float)matrix.M13;
			result.d1 = (float)matrix.M14;
			result.a2 = (float)matrix.M21;
			result.b2 = (float)matrix.M22;
			result.c2 = (float)matrix.M23;
			result.d2 = (float)matrix.M24;
			result.a3 = (float)matrix.M31;
			result.b3 = (float)matrix.M32;
			result.c3 = (float)matrix.M33;
			result.d3 = (float)matrix.M34;
			result.a4 = (float)matrix.OffsetX;
			result.b4 = (float)matrix.OffsetY;
			result.c4 = (float)matrix.OffsetZ;
			result.d4 = (float)matrix.M44;
			return result;
		}

		private Point3D TransformPoint(aiMatrix4x4 transform, Point3D point)
		{
			// The matrix is converted again on every call, which means once per vertex during
			// import.
			Matrix3D a = this.ToMatrix3D(transform);
			return a.Transform(point);
		}

		public void ReadFrom(BinaryReader reader, DrawingDocument document)
		{
			ModelBase.BeginRead();
			// Older documents store the layers block before the tagged section.
			if (DrawingDocument.Version < 2003u)
			{
				this.layers.ReadFrom(reader, document);
			}
			string tag = reader.ReadString();
			// Reads tag strings until the closing tag. Only two tags are acted on: one that loads
			// layers and one that loads the view state.
			while (tag != StringDecoder.DecodeString4(1467998823))
			{
				if (tag == StringDecoder.DecryptString(1890623740))
				{
					this.layers.ReadFrom(reader, document);
				}
				else if (tag == StringDecoder.DecodeString3(1540053407))
				{
					this.context.GetView().ReadFrom(reader);
				}
				tag = reader.ReadString();
			}
			// The bounds are rebuilt as the union of every layer's bounds, and stay Rect3D.Empty
			// when there are no layers.
			this.bounds = Rect3D.Empty;
			if (this.layers.Count > 0)
			{
				this.bounds = this.layers[0].GetBounds3D();
				for (int i = 1; i < this.layers.Count; i++)
				{
					this.bounds.Union(this.layers[i].GetBounds3D());
				}
			}
			this.OnChanged(EventArgs.Empty);
		}

		public void WriteTo(BinaryWriter writer)
		{
			// Writes a tag before the camera block and another before the layers block, then a
			// closing tag.
			writer.Write(StringDecoder.DecodeString4(1467998822));
			this.viewHost.GetCamera().WriteTo(writer);
			writer.Write(StringDecoder.DecodeString6(224054154));
			this.layers.WriteTo(writer);
			writer.Write(StringDecoder.DecryptString2(687115593));
		}

		public override void ComputeLimits()
		{
			// After the loop, NextZOrder is one above the largest item ZOrder, but never lower
			// than 257. For example, items at 300 and 120 give 301.
			ModelBase.NextZOrder = 256;
			foreach (ShapeGroup2 layer in this.layers)
			{
				foreach (DrawingItem item in layer)
				{
					item.Finish();
					if (ModelBase.NextZOrder < item.ZOrder)
					{
						ModelBase.NextZOrder = item.ZOrder;
					}
				}
			}
			ModelBase.NextZOrder++;
		}

		public void ApplyTransform(Matrix3D matrix)
		{
			// An empty selection means "apply to everything". The second check returns when the
			// model itself holds no items.
			if (this.selectedItems.Count == 0)
			{
				this.SelectAll();
			}
			if (this.selectedItems.Count == 0)
			{
				return;
			}
			this.BeginChange();
			foreach (DrawingItem item in this.selectedItems)
			{
				item.ApplyTransform(matrix);
				item.Reset2();
			}
			// The layers are updated before the bounds are re-read, so the bounds reflect the
			// moved items.
			this.layers.Update();
			this.bounds = this.layers.GetBounds3D();
			this.OnChanged(EventArgs.Empty);
			this.EndChange();
		}

		public void Translate2(double x, double y, double z)
		{
			this.ApplyTranslation(new Vector3D(x, y, z));
		}

		public void ApplyTranslation(Vector3D offset)
		{
			// Builds a pure translation and reuses ApplyTransform, so the selection fallback and
			// change bracketing apply here too.
			Matrix3D matrix3D = Matrix3D.Identity;
			matrix3D.Translate(offset);
			this.ApplyTransform(matrix3D);
		}

		public void AlignHorizontal(HorizontalAlignment alignment)
		{
			if (this.selectedItems.Count == 0)
			{
				this.SelectAll();
			}
			if (this.selectedItems.Count == 0)
			{
				return;
			}
			// Bounds are taken over the selection only. The offset moves the chosen edge or centre
			// onto X = 0. For example, X = 10 and SizeX = 4 give -10 for Left, -12 for Center and
			// -14 for Right.
			Rect3D rect3D = this.GetBounds(this.selectedItems);
			Vector3D offset = new Vector3D(0.0, 0.0, 0.0);
			switch (alignment)
			{
			case HorizontalAlignment.Left:
				offset.X = -rect3D.X;
				break;
			case HorizontalAlignment.Center:
				offset.X = -(rect3D.X + rect3D.SizeX / 2.0);
				break;
			case HorizontalAlignment.Right:
				offset.X = -(rect3D.X + rect3D.SizeX);
				break;
			}
			this.ApplyTranslation(offset);
			// Refreshes the selection after the move.
			this.RefreshSelection();
		}

		public void AlignVertical(VerticalAlignment alignment)
		{
			if (this.selectedItems.Count == 0)
			{
				this.SelectAll();
			}
			if (this.selectedItems.Count == 0)
			{
				return;
			}
			Rect3D rect3D = this.GetBounds(this.selectedItems);
			Vector3D offset = new Vector3D(0.0, 0.0, 0.0);
			switch (alignment)
			{
			case VerticalAlignment.Top:
				// Same scheme on Y: Top uses the minimum Y and Bottom uses the maximum.
				offset.Y = -rect3D.Y;
				break;
			case VerticalAlignment.Center:
				offset.Y = -(rect3D.Y + rect3D.SizeY / 2.0);
				break;
			case VerticalAlignment.Bottom:
				offset.Y = -(rect3D.Y + rect3D.SizeY);
				break;
			}
			this.ApplyTranslation(offset);
			this.RefreshSelection();
		}

		public void AlignDepth(VerticalAlignment alignment)
		{
			if (this.selectedItems.Count == 0)
			{
				this.SelectAll();
			}
			if (this.selectedItems.Count == 0)
			{
				return;
			}
			Rect3D rect3D = this.GetBounds(this.selectedItems);
			Vector3D offset = new Vector3D(0.0, 0.0, 0.0);
			switch (alignment)
			{
			case VerticalAlignment.Top:
				// Depth reuses VerticalAlignment: Top maps to minimum Z and Bottom to maximum Z.
				offset.Z = -rect3D.Z;
				break;
			case VerticalAlignment.Center:
				offset.Z = -(rect3D.Z + rect3D.SizeZ / 2.0);
				break;
			case VerticalAlignment.Bottom:
				offset.Z = -(rect3D.Z + rect3D.SizeZ);
				break;
			}
			this.ApplyTranslation(offset);
			this.RefreshSelection();
		}
	}
}
