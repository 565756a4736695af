// Stand-in for Assimp.ManagedAssimp's Scene, Node, Mesh, Face and Material (the managed wrapper
// of the Open Asset Import Library): the members the program's importers read, filled by
// Assimp.AssimpImporter.readFile. Both the get-methods and the m-fields are read by the callers.
using System.Collections.Generic;

namespace Assimp.ManagedAssimp
{
	/// <summary>An imported file: its meshes, materials and node tree.</summary>
	public class Scene
	{
		public Mesh[] mMeshes;
		public Material[] mMaterials;
		private readonly Node rootNode;

		internal Scene(Node rootNode, Mesh[] meshes, Material[] materials)
		{
			this.rootNode = rootNode;
			this.mMeshes = meshes;
			this.mMaterials = materials;
		}

		public Node getRootNode()
		{
			return this.rootNode;
		}

		public Mesh getMesh(int index)
		{
			return this.mMeshes[index];
		}

		public Mesh[] getMeshes()
		{
			return this.mMeshes;
		}

		public Material[] getMaterials()
		{
			return this.mMaterials;
		}
	}

	/// <summary>A named node of the scene tree holding indices into the scene's meshes.</summary>
	public class Node
	{
		public string mName;
		public aiMatrix4x4 mTransformation;
		public uint mNumMeshes;
		public uint[] mMeshes;
		private readonly Node[] children;

		internal Node(string name, aiMatrix4x4 transformation, uint[] meshes, Node[] children)
		{
			this.mName = name;
			this.mTransformation = transformation;
			this.mMeshes = meshes;
			this.mNumMeshes = (uint)meshes.Length;
			this.children = children;
		}

		public string getName()
		{
			return this.mName;
		}

		public aiMatrix4x4 getTransformation()
		{
			return this.mTransformation;
		}

		/// <summary>The transformation as it is stored, by rows.</summary>
		public aiMatrix4x4 getTransformRowMajor()
		{
			return this.mTransformation;
		}

		public int getNumMeshes()
		{
			return (int)this.mNumMeshes;
		}

		public uint[] getMeshes()
		{
			return this.mMeshes;
		}

		public int getNumChildren()
		{
			return this.children.Length;
		}

		public Node[] getChildren()
		{
			return this.children;
		}
	}

	/// <summary>
	/// Vertices with optional normals and colours, and the faces that index them. mNormals is null
	/// when the file gives no normals; mColors[0] is null when it gives no vertex colours.
	/// </summary>
	public class Mesh
	{
		public aiVector3D[] mVertices;
		public aiVector3D[] mNormals;
		public aiColor4D[][] mColors;
		public Face[] mFaces;
		public uint mMaterialIndex;

		public uint getMaterialIndex()
		{
			return this.mMaterialIndex;
		}

		public aiVector3D[] getVertices()
		{
			return this.mVertices;
		}

		public aiVector3D getPosition(int index)
		{
			return this.mVertices[index];
		}

		public aiVector3D[] getNormals()
		{
			return this.mNormals;
		}

		public bool HasNormals()
		{
			return this.mNormals != null;
		}

		public bool hasNormals()
		{
			return this.HasNormals();
		}

		public aiColor4D[] getColors(int channel)
		{
			return this.mColors[channel];
		}

		public bool HasVertexColors(int channel)
		{
			return channel < this.mColors.Length && this.mColors[channel] != null;
		}

		public bool hasVertexColors(int channel)
		{
			return this.HasVertexColors(channel);
		}

		public Face[] getFaces()
		{
			return this.mFaces;
		}
	}

	/// <summary>One face: indices into its mesh's vertices.</summary>
	public class Face
	{
		public uint[] mIndices;

		internal Face(uint[] indices)
		{
			this.mIndices = indices;
		}

		public uint[] getIndices()
		{
			return this.mIndices;
		}
	}

	/// <summary>
	/// A material's properties by key ("$clr.ambient", "$clr.diffuse", "$clr.specular" hold an
	/// aiColor3D).
	/// </summary>
	public class Material
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		internal void SetProperty(string key, object value)
		{
			this.properties[key] = value;
		}

		/// <summary>
		/// Gives the property under key. When the material has none of that type, value is the
		/// type's default and the result false.
		/// </summary>
		public bool getProperty<T>(string key, out T value)
		{
			object found;
			if (this.properties.TryGetValue(key, out found) && found is T)
			{
				value = (T)found;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
