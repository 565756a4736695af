namespace Geometry
{
    /// <summary>
    /// An object whose properties an editor lists: the property source of IFontProvider under
    /// the name the older windows give it. The classes that carry it name their property
    /// members differently in each version of the program (GetPropertyName, GetSlotName,
    /// GetSettingKey, GetLabel and so on); BaseRecordSource.Names.cs maps the editors' names
    /// onto the eight IFontProvider members.
    /// </summary>
    public interface BaseRecordSource : IFontProvider
    {
    }
}
