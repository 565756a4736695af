namespace Geometry
{
	internal static class StringFallback
	{
		/// <summary>
		/// The value, or the fallback when the value is null.
		/// </summary>
		internal static string Coalesce(string value, string fallback)
		{
			return value ?? fallback;
		}
	}
}
