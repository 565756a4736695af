using System;
using System.Diagnostics;
using SlimDX.Direct3D9;

namespace Geometry
{
	/// <summary>
	/// Times a piece of work between Start and Stop. It also holds the text helpers the
	/// obfuscator moved here: placeholder replacement, joining and case changes.
	/// </summary>
	public class TextFormatter
	{
		private readonly Stopwatch stopwatch = new Stopwatch();

		public void Start()
		{
			stopwatch.Reset();
			stopwatch.Start();
		}

		public void Stop()
		{
			stopwatch.Stop();
		}

		public TimeSpan GetElapsed()
		{
			return stopwatch.Elapsed;
		}

		public void StartTimer()
		{
			Start();
		}

		public void StopTimer()
		{
			Stop();
		}

		public TimeSpan GetElapsedTime()
		{
			return GetElapsed();
		}

		/// <summary>
		/// The text with every occurrence of the placeholder replaced by the value.
		/// </summary>
		internal static string Replace(string text, string placeholder, string value, int key1, int key2)
		{
			return text.Replace(placeholder, value);
		}

		internal static string Format(string text, string placeholder, string value, int key1, int key2)
		{
			return text.Replace(placeholder, value);
		}

		internal static string FormatText(string text, string placeholder, string value, int key1, int key2)
		{
			return text.Replace(placeholder, value);
		}

		internal static string ReplaceText(string text, string placeholder, string value, int key1, int key2)
		{
			return text.Replace(placeholder, value);
		}

		internal static string ReplacePlaceholder(string text, string placeholder, string value, int key1, int key2)
		{
			return text.Replace(placeholder, value);
		}

		internal static string Compose(string text, string placeholder, string value)
		{
			return text.Replace(placeholder, value);
		}

		internal static string Combine(string first, string second, string third, int key1, int key2)
		{
			return first + second + third;
		}

		internal static string Concat(string first, string second, string third, int key1, int key2)
		{
			return first + second + third;
		}

		internal static string ToUpperCase(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string ToUpper(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string ToUpperText(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string Normalize(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string ToText(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string ToText(string text)
		{
			return text.ToUpper();
		}

		internal static string Format(string text)
		{
			return text.ToUpper();
		}

		internal static string GetStartupOptions(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string FormatCommand(string text, int key1, int key2)
		{
			return text.ToUpper();
		}

		internal static string ToLowerCase(string text, int key1, int key2)
		{
			return text.ToLower();
		}

		internal static string GetDescription(AdapterDetails details, int key1, int key2)
		{
			return details.Description;
		}

		/// <summary>
		/// The colour number a drawing record gets when it names none: 256, "by layer".
		/// </summary>
		internal static int ByLayerColorIndex(int key1, int key2)
		{
			return 256;
		}
	}
}
