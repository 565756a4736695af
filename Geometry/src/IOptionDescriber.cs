namespace Geometry
{
	/// <summary>
	/// Tells a settings editor which rows need one of its two special editors. The editors ask
	/// under their own names; the extension methods below map them onto the two members.
	/// </summary>
	public interface IOptionDescriber
	{
		bool IsActive(int index);

		bool IsBusy(int index);
	}

	public static class IOptionDescriberNames
	{
		public static bool HasOptions(this IOptionDescriber describer, int index)
		{
			return describer.IsActive(index);
		}

		public static bool HasSubOptions(this IOptionDescriber describer, int index)
		{
			return describer.IsBusy(index);
		}

		public static bool IsFrameRow(this IOptionDescriber describer, int index)
		{
			return describer.IsActive(index);
		}

		public static bool IsMarkerRow(this IOptionDescriber describer, int index)
		{
			return describer.IsBusy(index);
		}

		public static bool IsFrameOption(this IOptionDescriber describer, int index)
		{
			return describer.IsActive(index);
		}

		public static bool IsMarkerOption(this IOptionDescriber describer, int index)
		{
			return describer.IsBusy(index);
		}
	}
}
