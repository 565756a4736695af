namespace Geometry
{
	public partial class StringDecoder
	{
		// The classes' static constructors call the decoder's start-up under these names; it is the
		// resource resolver hook, InstallResourceResolver.
		internal static void Initialize()
		{
			InstallResourceResolver();
		}

		internal static void ႣႷ()
		{
			InstallResourceResolver();
		}

		internal static void EnsureLoaded()
		{
			InstallResourceResolver();
		}

		internal static void ႣႳ(ref System.Windows.Rect rect, double width, double height, int key1, int key2)
		{
			InflateRect(ref rect, width, height, key1, key2);
		}
	}
}
