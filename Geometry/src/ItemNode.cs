namespace Geometry
{
	/// <summary>
	/// An object whose properties a property editor lists: IFontProvider under another name.
	/// </summary>
	public interface ItemNode : IFontProvider
	{
	}
}
