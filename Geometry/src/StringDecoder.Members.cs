namespace Geometry
{
	public partial class StringDecoder
	{
		// The classes' static constructors call the decoder's start-up under these names; it is the
		// resource resolver hook, InstallResourceResolver.
		/// <summary>
		/// Set once the resource resolver is hooked, so it is hooked only once.
		/// </summary>
		private static bool ႣႥ;

		/// <summary>
		/// A resource the runtime cannot find is looked up in the assembly that asked for it.
		/// </summary>
		private static System.Reflection.Assembly ႣႣ(object sender, System.ResolveEventArgs args)
		{
			return PlotSeries.ResolveRequestingAssembly(args, 35, 64);
		}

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
