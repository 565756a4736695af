namespace Geometry
{
	/// <summary>
	/// A script whose source lives in a file; the code editor saves its text there.
	/// </summary>
	public interface IScriptEvents
	{
		string ScriptPath();
	}

	public static class IScriptEventsNames
	{
		public static string FilePath(this IScriptEvents script)
		{
			return script.ScriptPath();
		}
	}
}
