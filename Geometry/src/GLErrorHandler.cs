using System.Collections.Generic;

namespace Geometry
{
	/// <summary>
	/// A stack of error-reporting states. PushError saves the current state and sets a new one;
	/// PopError restores the saved one, so every push must be matched by a pop.
	/// </summary>
	internal static class GLErrorHandler
	{
		private static readonly Stack<bool> saved = new Stack<bool>();

		private static bool reportErrors = true;

		internal static bool ReportErrors
		{
			get { return reportErrors; }
		}

		internal static void PushError(bool report)
		{
			saved.Push(reportErrors);
			reportErrors = report;
		}

		internal static void PopError(bool report)
		{
			reportErrors = saved.Pop();
		}
	}
}
