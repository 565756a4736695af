/*
 * Turns an imported Assimp scene into model groups, and handles the model's saved state and
 * placement. ProcessNode walks the node tree depth first. It composes each node's transform with
 * its parent's, bakes the result into every triangle vertex and gives each mesh a color. The
 * matrix helpers move values between the Assimp and WPF matrix layouts for that step. ReadData and
 * WriteData stream the groups and camera state as tagged sections. The translate and align methods
 * build shapes on demand, move every drawable by a translation matrix, then refresh the bounds and
 * raise change events.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Assimp.ManagedAssimp;

namespace Geometry
{
    public partial class AssimpModel : LayoutBase
    {
        /// <summary>
        /// Called with the parent's accumulated matrix. Each mesh of the node becomes its own
        /// ModelGroup holding a single RenderBatch of triangles in final, already transformed
        /// coordinates.
        /// </summary>
        private void ProcessNode(Scene scene, Node node, aiMatrix4x4 matrix)
        {
            // Node transform comes first and the parent's second, so with WPF's row-vector
            // convention a point gets its local transform before the parent's.
            aiMatrix4x4 temp = MultiplyTransforms(node.getTransformation(), matrix);
            Assimp.ManagedAssimp.Material[] materials = scene.getMaterials();
            if (node.getNumMeshes() > 0)
            {
                foreach (uint i in node.getMeshes())
                {
                    Mesh curMesh = scene.getMeshes()[(int)i];
                    ModelGroup group = new ModelGroup(node.getName(), Material, Texture, true);

                    RenderBatch tri = new RenderBatch();
                    group.GetChildren().Add(tri);

                    Face[] faces = curMesh.getFaces();
                    for (int j = 0; j < faces.Length; j++)
                    {
                        Face face = faces[j];
                        // Only the first three indices of each face are read, so each face is
                        // handled as one triangle.
                        uint[] jj = face.getIndices();

                        aiVector3D v1 = curMesh.getVertices()[jj[0]];
                        Point3D p1 = TransformPoint(temp, new Point3D(v1.x, v1.y, v1.z));
                        aiVector3D v2 = curMesh.getVertices()[jj[1]];
                        Point3D p2 = TransformPoint(temp, new Point3D(v2.x, v2.y, v2.z));
                        aiVector3D v3 = curMesh.getVertices()[jj[2]];
                        Point3D p3 = TransformPoint(temp, new Point3D(v3.x, v3.y, v3.z));

                        if (curMesh.HasNormals())
                        {
                            aiVector3D vV1 = curMesh.getNormals()[jj[0]];
                            aiVector3D vV2 = curMesh.getNormals()[jj[1]];
                            aiVector3D vV3 = curMesh.getNormals()[jj[2]];
                            // The face normal is the plain average of the three vertex normals and
                            // is not rescaled to unit length; normals (0,0,1), (0,0,1) and (0,1,0)
                            // give (0, 1/3, 2/3).
                            tri.Add(new MeshFace(p1, p2, p3, new Point3D((vV1.x + vV2.x + vV3.x) / 3f, (vV1.y + vV2.y + vV3.y) / 3f, (vV1.z + vV2.z + vV3.z) / 3f)));
                        }
                        else
                            tri.Add(new MeshFace(p1, p2, p3));
                    }

                    // Colors are layered: the owner's color first, then the material average if it
                    // is not black, then the first vertex color, so later steps override earlier
                    // ones.
                    group.Color(OwnerGroup().GetColor());

                    int matIndex = (int)curMesh.getMaterialIndex();
                    // A material index past the end of the scene's material array leaves the
                    // owner's color in place.
                    if (matIndex < materials.Length)
                    {
                        System.Windows.Media.Color c = GetAverageColor(materials[matIndex]);

                        group.IsReady(false);
                        // A pure black average is treated as no material color and is not applied.
                        if (c.R != 0 || c.G != 0 || c.B != 0)
                            group.Color(c);
                    }

                    if (curMesh.HasVertexColors(0))
                    {
                        group.IsReady(false);
                        // Only the first color of vertex color set 0 is used for the whole mesh.
                        aiColor4D color = curMesh.getColors(0)[0];
                        // Channels in the 0 to 1 range are scaled and truncated to bytes; 0.5
                        // becomes 127.
                        group.Color(System.Windows.Media.Color.FromArgb((byte)(color.a * 255f), (byte)(color.r * 255f), (byte)(color.g * 255f), (byte)(color.b * 255f)));
                    }

                    group.Renderer(OwnerGroup());
                    group.Commit();
                }
            }

            if (node.getNumChildren() > 0)
            {
                foreach (Node n in node.getChildren())
                {
                    // Children receive the combined matrix, so transforms accumulate down the
                    // whole hierarchy.
                    ProcessNode(scene, n, temp);
                }
            }
        }

        private System.Windows.Media.Color GetAverageColor(Assimp.ManagedAssimp.Material m)
        {
            aiColor3D diffuse = new aiColor3D();
            m.getProperty<aiColor3D>(StringDecoder.DecodeString4(877434099), out diffuse);
            aiColor3D specular = new aiColor3D();
            m.getProperty<aiColor3D>(StringDecoder.DecodeString3(1419167236), out specular);
            aiColor3D reflective = new aiColor3D();
            m.getProperty<aiColor3D>(StringDecoder.DecodeString2(673209581), out reflective);
            // Averages the diffuse, specular and reflective colors per channel with full alpha in
            // linear scRGB. For example, (0.9,0,0), (0.3,0.3,0.3) and (0,0,0) give (0.4,0.1,0.1).
            return System.Windows.Media.Color.FromScRgb(1f, (diffuse.r + specular.r + reflective.r) / 3f, (diffuse.g + specular.g + reflective.g) / 3f, (diffuse.b + specular.b + reflective.b) / 3f);
        }

        private aiMatrix4x4 MultiplyTransforms(aiMatrix4x4 m1, aiMatrix4x4 m2)
        {
            // Goes through WPF's Matrix3D for the product and converts back, so the result is
            // rounded to float again.
            return ToAiMatrix(Matrix3D.Multiply(ToMatrix3D(m1), ToMatrix3D(m2)));
        }

        private Matrix3D ToMatrix3D(aiMatrix4x4 m)
        {
            // Assimp's a1, b1, c1, d1 fill WPF's first row, so letters become columns and numbers
            // become rows. The a4, b4 and c4 values land in the translation offsets that WPF keeps
            // in its fourth row.
            Matrix3D temp = new Matrix3D();
            temp.M11 = m.a1;
            temp.M12 = m.b1;
            temp.M13 = m.c1;
            temp.M14 = m.d1;
            temp.M21 = m.a2;
            temp.M22 = m.b2;
            temp.M23 = m.c2;
            temp.M24 = m.d2;
            temp.M31 = m.a3;
            temp.M32 = m.b3;
            temp.M33 = m.c3;
            temp.M34 = m.d3;
            temp.OffsetX = m.a4;
            temp.OffsetY = m.b4;
            temp.OffsetZ = m.c4;
            temp.M44 = m.d4;
            return temp;
        }

        private aiMatrix4x4 ToAiMatrix(Matrix3D m)
        {
            aiMatrix4x4 temp = new aiMatrix4x4();
            temp.a1 = (float)m.M11;
            temp.b1 = (float)m.M12;
            temp.c1 = (float)m.M13;
            temp.d1 = (float)m.M14;
            temp.a2 = (float)m.M21;
            temp.b2 = (float)m.M22;
            temp.c2 = (float)m.M23;
            temp.d2 = (float)m.M24;
            temp.a3 = (float)m.M31;
            temp.b3 = (float)m.M32;
            temp.c3 = (float)m.M33;
            temp.d3 = (float)m.M34;
            temp.a4 = (float)m.OffsetX;
            temp.b4 = (float)m.OffsetY;
            temp.c4 = (float)m.OffsetZ;
            temp.d4 = (float)m.M44;
            return temp;
        }

        /// <summary>
        /// transfrom a point to hierarchical 3d point.
        /// </summary>
        private Point3D TransformPoint(aiMatrix4x4 m, Point3D p)
        {
            // The matrix is converted again on every call, once per vertex.
            Matrix3D vector = ToMatrix3D(m);
            p = vector.Transform(p);
            return p;

        }

        public void ReadData(BinaryReader reader, DrillDocument document)
        {
            string name;
            // Files with a version below 2003 store one groups block ahead of the tagged sections.
            ModelBase.BeginLoad();
            if (DrillDocument.VersionNumber < 2003)
            {
                groups.ReadFrom(reader, document);
            }

            name = reader.ReadString();
            // Reads tag strings until the terminating tag. One tag loads groups and another
            // restores the camera; any other tag is passed over and the next string is read. If
            // the stream ends before the terminator, BinaryReader throws EndOfStreamException.
            while (name != StringDecoder.ResolveString3(1195819538))
            {
                if (name == StringDecoder.Decode(1825513514))
                {
                    groups.ReadFrom(reader, document);
                }
                else if (name == StringDecoder.DecodeString2(673209580))
                {
                    Header.Camera().LoadState(reader);
                }
                name = reader.ReadString();
            }

            //Grab extents
            bounds = Rect3D.Empty;
            // Bounds are the union of every group's 3D bounds, and stay Rect3D.Empty when there
            // are no groups.
            if (groups.Count > 0)
            {
                bounds = groups[0].GetBounds3D();
                for (int i = 1; i < groups.Count; i++)
                {
                    bounds.Union(groups[i].GetBounds3D());
                }
            }
            OnChanged(EventArgs.Empty);
        }

        public void WriteData(BinaryWriter writer)
        {
            // Layout written is a tag, the camera state, a second tag, the groups, then a closing
            // tag.
            writer.Write(StringDecoder.ResolveString3(1195819541));
            viewport.Camera().SaveState(writer);
            writer.Write(StringDecoder.DecodeString5(1122166581));

            groups.WriteTo(writer);
            writer.Write(StringDecoder.DecodeString(1266591395));
        }

        public override void Rebuild()
        {
            // Starts from 256 and rises to the highest shape ZIndex, then adds one. Shapes at 10
            // and 300 give 301; if all are below 256 the result is 257.
            ModelBase.MaxZIndex = 256;

            foreach (ElementGroup group in groups)
            {
                foreach (Shape2 shape in group)
                {
                    shape.Commit();
                    if (ModelBase.MaxZIndex < shape.ZIndex())
                        ModelBase.MaxZIndex = shape.ZIndex();
                }
            }
            ModelBase.MaxZIndex++;
        }

        public void TransformChildren(Matrix3D m)
        {
            // Shapes are built lazily. If building still yields none there is nothing to move, so
            // no events are raised.
            if (drawables.Count == 0)
                BuildShapes();
            if (drawables.Count == 0)
                return;

            // PrepareTransform runs before any shape is changed. Afterwards every drawable gets
            // the same matrix and is invalidated, and bounds are recomputed from the groups.
            PrepareTransform();
            foreach (Shape2 t in drawables)
            {
                t.ApplyTransform(m);
                t.Invalidate();
            }
            bounds = groups.GetBounds3D();
            OnChanged(EventArgs.Empty);
            OnSelectedChanged();
        }

        public void Translate2(double x, double y, double z)
        {
            TranslateBy(new Vector3D(x, y, z));
        }

        public void TranslateBy(Vector3D t)
        {
            Matrix3D matrix = Matrix3D.Identity;
            // Starting from identity keeps the matrix a pure translation.
            matrix.Translate(t);
            TransformChildren(matrix);
        }

        public void AlignHorizontally(HorizontalAlignment align)
        {
            if (drawables.Count == 0)
                BuildShapes();
            if (drawables.Count == 0)
                return;

            // Extents are measured before the move. The offset shifts the chosen edge or center
            // onto X = 0. With X=2 and SizeX=6, Left gives -2, Center -5 and Right -8.
            Rect3D extents = ComputeBounds(drawables);
            Vector3D offset = new Vector3D(0, 0, 0);
            // An alignment without a case leaves the offset at zero, yet the zero translation is
            // still applied.
            switch (align)
            {
                case HorizontalAlignment.Left:
                    offset.X = -extents.X;
                    break;
                case HorizontalAlignment.Center:
                    offset.X = -(extents.X + extents.SizeX / 2);
                    break;
                case HorizontalAlignment.Right:
                    offset.X = -(extents.X + extents.SizeX);
                    break;
            }

            // updatematrix runs only after the translation has been applied to the shapes.
            TranslateBy(offset);
            updatematrix();
        }

        public void AlignVertically(VerticalAlignment align)
        {
            if (drawables.Count == 0)
                BuildShapes();
            if (drawables.Count == 0)
                return;

            // Same scheme on Y: Top moves the minimum Y to zero, Center the middle and Bottom the
            // maximum.
            Rect3D extents = ComputeBounds(drawables);
            Vector3D offset = new Vector3D(0, 0, 0);
            switch (align)
            {
                case VerticalAlignment.Top:
                    offset.Y = -extents.Y;
                    break;
                case VerticalAlignment.Center:
                    offset.Y = -(extents.Y + extents.SizeY / 2);
                    break;
                case VerticalAlignment.Bottom:
                    offset.Y = -(extents.Y + extents.SizeY);
                    break;
            }

            TranslateBy(offset);
            updatematrix();
        }

        public void AlignDepth(VerticalAlignment align)
        {
            if (drawables.Count == 0)
                BuildShapes();
            if (drawables.Count == 0)
                return;

            Rect3D extents = ComputeBounds(drawables);
            Vector3D offset = new Vector3D(0, 0, 0);
            // Reuses VerticalAlignment for depth: Top, Center and Bottom move the minimum, middle
            // and maximum Z onto zero.
            switch (align)
            {
                case VerticalAlignment.Top:
                    offset.Z = -extents.Z;
                    break;
                case VerticalAlignment.Center:
                    offset.Z = -(extents.Z + extents.SizeZ / 2);
                    break;
                case VerticalAlignment.Bottom:
                    offset.Z = -(extents.Z + extents.SizeZ);
                    break;
            }

            TranslateBy(offset);
            updatematrix();
        }
    }
}
