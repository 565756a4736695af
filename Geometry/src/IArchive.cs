global using Archive = Geometry.IArchive;
global using IPropertyBag = Geometry.IArchive;
global using ElementRecord = Geometry.IArchive;

using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// A shape's element in a structured drawing file. Reading goes node by node: Read moves to
	/// the next node, NodeType, Name and Depth describe it, and the Read methods take its value.
	/// Writing stores named values, points and nested elements. The shapes' load and store
	/// overrides name the same members in more than one way; each pair below is one member.
	/// </summary>
	public interface IArchive
	{
		int Depth();

		int GetDepth();

		int Level();

		bool Read();

		ArchiveNodeType NodeType();

		ArchiveNodeType GetNodeType();

		ArchiveNodeType NodeKind();

		string Name();

		string GetName();

		string ReadKey();

		Point3D ReadPoint();

		string ReadString();

		double ReadDouble();

		int ReadInt();

		int ReadInt32();

		bool ReadBool();

		bool ReadBoolean();

		void Write(string name, object value);

		void WriteValue(string name, object value);

		void WritePoint(Point3D point);

		void BeginElement(string name);

		void EndElement();

		void WriteStartElement(string name);

		void WriteEndElement();
	}
}
