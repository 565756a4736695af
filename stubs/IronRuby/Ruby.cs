// Stand-in for IronRuby's Ruby hosting class. No IronRuby runs on the served DLR 1.3.5, so
// CreateEngine hands on to the served IronPython engine: Ruby scripts then run as Python.
using Microsoft.Scripting.Hosting;

namespace IronRuby
{
	public static class Ruby
	{
		public static ScriptEngine CreateEngine()
		{
			return IronPython.Hosting.Python.CreateEngine();
		}
	}
}
