// Part of the stand-in for Assimp.AssimpImporter (managed wrapper of the Open Asset Import
// Library): reads a Wavefront OBJ file into a Scene. Read: v (x y z, optionally followed by r g b
// vertex colours), vn, vt (counted only, for the indices), f with any of the index forms v, v/vt,
// v/vt/vn and v//vn, negative (relative) indices, o and g (one child node each), usemtl and
// mtllib (Ka, Kd and Ks of each newmtl). Other statements (l, p, s, ...) are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Assimp.ManagedAssimp;

namespace Assimp
{
	internal class ObjReader
	{
		/// <summary>The faces of one group that use one material, with their own vertex list.</summary>
		private class MeshBuilder
		{
			public readonly List<aiVector3D> Vertices = new List<aiVector3D>();
			public readonly List<aiVector3D> Normals = new List<aiVector3D>();
			public readonly List<aiColor4D> Colors = new List<aiColor4D>();
			public readonly List<Face> Faces = new List<Face>();
			public readonly Dictionary<long, uint> Corners = new Dictionary<long, uint>();
			public bool HasNormals;
			public bool HasColors;
			public string Material;
		}

		private class Group
		{
			public string Name;
			public readonly List<uint> Meshes = new List<uint>();
		}

		private readonly List<aiVector3D> positions = new List<aiVector3D>();
		private readonly List<aiColor4D?> positionColors = new List<aiColor4D?>();
		private readonly List<aiVector3D> normals = new List<aiVector3D>();
		private int texCoordCount;
		private readonly List<Material> materials = new List<Material>();
		private readonly Dictionary<string, uint> materialIndex = new Dictionary<string, uint>();
		private readonly List<MeshBuilder> meshes = new List<MeshBuilder>();
		private readonly List<Group> groups = new List<Group>();
		private readonly Dictionary<string, MeshBuilder> meshByKey = new Dictionary<string, MeshBuilder>();
		private Group currentGroup;
		private string currentMaterial = string.Empty;
		private readonly bool triangulate;

		private ObjReader(bool triangulate)
		{
			this.triangulate = triangulate;
		}

		internal static Scene Read(string path, aiPostProcessSteps steps)
		{
			// SortByPType needs no work of its own: only f statements make faces, and with
			// Triangulate every face is a triangle.
			ObjReader reader = new ObjReader((steps & aiPostProcessSteps.Triangulate) != 0);
			reader.ReadObj(path);
			return reader.BuildScene(Path.GetFileNameWithoutExtension(path));
		}

		private static IEnumerable<string[]> ReadStatements(string path)
		{
			string pending = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw;
				int comment = line.IndexOf('#');
				if (comment >= 0)
				{
					line = line.Substring(0, comment);
				}
				line = line.Trim();
				if (pending != null)
				{
					line = pending + " " + line;
					pending = null;
				}
				if (line.EndsWith("\\"))
				{
					pending = line.Substring(0, line.Length - 1);
					continue;
				}
				if (line.Length > 0)
				{
					yield return line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			if (pending != null && pending.Trim().Length > 0)
			{
				yield return pending.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		private static float ParseFloat(string text)
		{
			return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static string RestOf(string[] tokens)
		{
			return string.Join(" ", tokens, 1, tokens.Length - 1);
		}

		private void ReadObj(string path)
		{
			foreach (string[] tokens in ReadStatements(path))
			{
				switch (tokens[0])
				{
					case "v":
						this.positions.Add(new aiVector3D { x = ParseFloat(tokens[1]), y = ParseFloat(tokens[2]), z = ParseFloat(tokens[3]) });
						if (tokens.Length >= 7)
						{
							this.positionColors.Add(new aiColor4D { r = ParseFloat(tokens[4]), g = ParseFloat(tokens[5]), b = ParseFloat(tokens[6]), a = 1f });
						}
						else
						{
							this.positionColors.Add(null);
						}
						break;
					case "vn":
						this.normals.Add(new aiVector3D { x = ParseFloat(tokens[1]), y = ParseFloat(tokens[2]), z = ParseFloat(tokens[3]) });
						break;
					case "vt":
						this.texCoordCount++;
						break;
					case "f":
						this.ReadFace(tokens);
						break;
					case "o":
					case "g":
						this.StartGroup(tokens.Length > 1 ? RestOf(tokens) : string.Empty);
						break;
					case "usemtl":
						this.currentMaterial = tokens.Length > 1 ? RestOf(tokens) : string.Empty;
						break;
					case "mtllib":
						for (int i = 1; i < tokens.Length; i++)
						{
							string library = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), tokens[i]);
							// A missing material library leaves the meshes without colours.
							if (File.Exists(library))
							{
								this.ReadMtl(library);
							}
						}
						break;
				}
			}
		}

		private void ReadMtl(string path)
		{
			Material material = null;
			foreach (string[] tokens in ReadStatements(path))
			{
				switch (tokens[0])
				{
					case "newmtl":
						material = new Material();
						this.materialIndex[RestOf(tokens)] = (uint)this.materials.Count;
						this.materials.Add(material);
						break;
					case "Ka":
						SetColor(material, "$clr.ambient", tokens);
						break;
					case "Kd":
						SetColor(material, "$clr.diffuse", tokens);
						break;
					case "Ks":
						SetColor(material, "$clr.specular", tokens);
						break;
				}
			}
		}

		/// <summary>Sets an "r g b" colour; a single value stands for all three channels.</summary>
		private static void SetColor(Material material, string key, string[] tokens)
		{
			if (material == null || tokens.Length < 2 || tokens[1] == "spectral" || tokens[1] == "xyz")
			{
				return;
			}
			float r = ParseFloat(tokens[1]);
			float g = tokens.Length > 3 ? ParseFloat(tokens[2]) : r;
			float b = tokens.Length > 3 ? ParseFloat(tokens[3]) : r;
			material.SetProperty(key, new aiColor3D { r = r, g = g, b = b });
		}

		private void StartGroup(string name)
		{
			this.currentGroup = new Group { Name = name };
			this.groups.Add(this.currentGroup);
		}

		/// <summary>
		/// Turns an OBJ index (1-based, or negative counting back from the last one read) into a
		/// 0-based index into a list of count items.
		/// </summary>
		private static int ResolveIndex(string text, int count)
		{
			int index = int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
			int resolved = index < 0 ? count + index : index - 1;
			if (resolved < 0 || resolved >= count)
			{
				throw new InvalidDataException("OBJ index " + text + " is out of range (" + count + " defined).");
			}
			return resolved;
		}

		private MeshBuilder CurrentMesh()
		{
			if (this.currentGroup == null)
			{
				this.StartGroup(string.Empty);
			}
			string key = this.groups.Count + "\n" + this.currentMaterial;
			MeshBuilder mesh;
			if (!this.meshByKey.TryGetValue(key, out mesh))
			{
				mesh = new MeshBuilder { Material = this.currentMaterial };
				this.meshByKey[key] = mesh;
				this.currentGroup.Meshes.Add((uint)this.meshes.Count);
				this.meshes.Add(mesh);
			}
			return mesh;
		}

		private void ReadFace(string[] tokens)
		{
			MeshBuilder mesh = this.CurrentMesh();
			uint[] corners = new uint[tokens.Length - 1];
			for (int i = 1; i < tokens.Length; i++)
			{
				string[] parts = tokens[i].Split('/');
				int position = ResolveIndex(parts[0], this.positions.Count);
				if (parts.Length > 1 && parts[1].Length > 0)
				{
					ResolveIndex(parts[1], this.texCoordCount);
				}
				int normal = -1;
				if (parts.Length > 2 && parts[2].Length > 0)
				{
					normal = ResolveIndex(parts[2], this.normals.Count);
				}
				corners[i - 1] = AddCorner(mesh, position, normal);
			}
			if (!this.triangulate)
			{
				mesh.Faces.Add(new Face(corners));
				return;
			}
			for (int i = 1; i + 1 < corners.Length; i++)
			{
				mesh.Faces.Add(new Face(new uint[] { corners[0], corners[i], corners[i + 1] }));
			}
		}

		/// <summary>Gives the mesh vertex for a position/normal pair, adding it on first use.</summary>
		private uint AddCorner(MeshBuilder mesh, int position, int normal)
		{
			long key = ((long)position << 32) | (uint)(normal + 1);
			uint vertex;
			if (mesh.Corners.TryGetValue(key, out vertex))
			{
				return vertex;
			}
			vertex = (uint)mesh.Vertices.Count;
			mesh.Corners[key] = vertex;
			mesh.Vertices.Add(this.positions[position]);
			mesh.Normals.Add(normal >= 0 ? this.normals[normal] : default(aiVector3D));
			mesh.HasNormals |= normal >= 0;
			aiColor4D? color = this.positionColors[position];
			mesh.Colors.Add(color ?? new aiColor4D { r = 1f, g = 1f, b = 1f, a = 1f });
			mesh.HasColors |= color.HasValue;
			return vertex;
		}

		private Scene BuildScene(string name)
		{
			Mesh[] sceneMeshes = new Mesh[this.meshes.Count];
			for (int i = 0; i < sceneMeshes.Length; i++)
			{
				MeshBuilder builder = this.meshes[i];
				uint material;
				sceneMeshes[i] = new Mesh
				{
					// A usemtl name no library defines indexes past the materials, so no colour.
					mMaterialIndex = this.materialIndex.TryGetValue(builder.Material, out material) ? material : (uint)this.materials.Count,
					mVertices = builder.Vertices.ToArray(),
					mNormals = builder.HasNormals ? builder.Normals.ToArray() : null,
					mColors = new aiColor4D[][] { builder.HasColors ? builder.Colors.ToArray() : null },
					mFaces = builder.Faces.ToArray()
				};
			}
			List<Node> children = new List<Node>();
			foreach (Group group in this.groups)
			{
				// A group that got no faces becomes no node.
				if (group.Meshes.Count > 0)
				{
					children.Add(new Node(group.Name, aiMatrix4x4.Identity, group.Meshes.ToArray(), new Node[0]));
				}
			}
			Node root = new Node(name, aiMatrix4x4.Identity, new uint[0], children.ToArray());
			return new Scene(root, sceneMeshes, this.materials.ToArray());
		}
	}
}
