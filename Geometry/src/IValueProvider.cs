namespace Geometry
{
    /// <summary>
    /// A property source that keeps some of its entries out of the editor or read-only there.
    /// </summary>
    public interface IValueProvider
    {
        bool IsHidden(int index);

        bool IsReadOnly(int index);
    }

    /// <summary>
    /// The two checks under the names some editors call them by.
    /// </summary>
    public static class ValueProviderChecks
    {
        public static bool IsEntryHidden(this IValueProvider provider, int index)
        {
            return provider.IsHidden(index);
        }

        public static bool IsEntryReadOnly(this IValueProvider provider, int index)
        {
            return provider.IsReadOnly(index);
        }
    }
}
