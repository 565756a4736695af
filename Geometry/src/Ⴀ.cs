namespace Geometry
{
	internal static class Ⴀ
	{
		/// <summary>
		/// The value, or the fallback when the value is null.
		/// </summary>
		internal static string Ⴄ(string value, string fallback)
		{
			return value ?? fallback;
		}
	}
}
