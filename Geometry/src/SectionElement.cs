namespace Geometry
{
	/// <summary>
	/// Shape of the section kind, as Toolpath.CreateShape makes it when it reads one from a file.
	/// Only the kind is set; no file holds the class's own body, and nothing built calls more of it
	/// (Toolpath leaves shapes of this kind out of the export check).
	/// </summary>
	public class SectionElement : Shape3D
	{
		public SectionElement(VertexBufferManager manager) : base(manager)
		{
			this.model = OperationKind.SectionElement;
		}
	}
}
