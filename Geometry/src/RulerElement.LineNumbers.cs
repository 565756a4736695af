/*
 * Draws a column of line numbers. The constructor measures a sample string once to fix the
 * per-digit width and the line height. OnRender reuses those values to place each number directly
 * below the previous one, and the first and last line setters choose which range is drawn. The
 * Number accessors simply forward to the Line ones.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
	public class RulerElement : FrameworkElement
	{
		private int firstLine;

		private int lastLine;

		private int lineCount;

		private double digitWidth;

		private double lineHeight;

		private int maxDigits;

		public int GetFirstLine() => firstLine;

		public void SetFirstLine(int value)
		{
			firstLine = value;
		}

		public int GetLastLine() => lastLine;

		public void SetLastLine(int value)
		{
			lastLine = value;
		}

		public int GetFirstNumber() => GetFirstLine();

		public void SetFirstNumber(int value) => SetFirstLine(value);

		public int GetLastNumber() => GetLastLine();

		public void SetLastNumber(int value) => SetLastLine(value);

		public RulerElement()
		{
			firstLine = 0;
			lastLine = 0;
			lineCount = 0;
			maxDigits = 0;
			base.Width = 0.0;
			string sample = StringDecoder.ResolveString(1296866820);
			FormattedText sampleText = new FormattedText(sample, ArcShape3.GetCulture(StringDecoder.DecodeString2(673209442), 405, 440), FlowDirection.LeftToRight, new Typeface(StringDecoder.ResolveString2(2082973913)), 13.0, new SolidColorBrush(ColorPickerBase.CreateColor(255, 180, 180, 180, 819, 836)));
			// digitWidth and lineHeight are the only spacing values OnRender uses, so they are
			// measured once here rather than on every render.
			digitWidth = MainWindow.MeasureExtent(sampleText, 436, 510) / 36.0;
			lineHeight = sampleText.Height;
		}

		protected override void OnRender(DrawingContext dc)
		{
			Point position = new Point(0.0, 0.0);
			// firstLine is exclusive, and the loop stops at whichever of lastLine and lineCount is
			// smaller. With firstLine 0, lastLine 3 and lineCount 10 it draws 1, 2 and 3; if
			// lineCount is 0, nothing is drawn.
			for (int line = firstLine + 1; line <= lastLine && line <= lineCount; line++)
			{
				string lineText = line.ToString();
				FormattedText text = new FormattedText(lineText, ArcShape3.GetCulture(StringDecoder.ResolveString(1296866827), 997, 968), FlowDirection.LeftToRight, new Typeface(StringDecoder.ResolveString3(1195819680)), 13.0, new SolidColorBrush(ColorPickerBase.CreateColor(255, 180, 180, 180, 659, 740)));
				// X is maxDigits minus the helper's result for lineText, multiplied by digitWidth,
				// plus a margin of 4. A smaller result therefore shifts the number further right.
				ClickBinder2.SetX(ref position, (maxDigits - RouteConnector2.GetTextLength(lineText, 884, 825)) * digitWidth + 4.0, 323, 374);
				ScriptPlotter.DrawLabel(dc, text, position, 974, 932);
				position.Y = CoordinateReader.GetY(ref position, 114, 7) + lineHeight;
			}
		}

		[SecuritySafeCritical]
		static RulerElement()
		{
			Bootstrap.Initialize();
		}

		internal static Assembly LoadAssemblyFile(string path, int key, int check)
		{
			switch (check ^ key)
			{
			case 97:
				return Assembly.LoadFile(path);
			default:
				return null;
			}
		}

		internal static void AttachMouseDown(UIElement element, MouseButtonEventHandler handler, int key, int check)
		{
			if ((check ^ key) == 45)
			{
				element.MouseDown += handler;
			}
		}

		internal static bool HasProcessExited(Process process, int key, int check)
		{
			switch (check ^ key)
			{
			case 7:
				return process.HasExited;
			default:
				return false;
			}
		}
	}
}
