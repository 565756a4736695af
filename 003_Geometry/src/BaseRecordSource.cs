namespace Geometry
{
    /// <summary>
    /// An object whose properties an editor lists. The classes that carry it name their
    /// property members differently in each version of the program (GetPropertyName,
    /// GetSlotName, GetSettingKey, GetLabel and so on), so the interface holds none of them.
    /// </summary>
    public interface BaseRecordSource
    {
    }
}
