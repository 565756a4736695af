/*
 * Scans lines until a terminator. For each line matching an element marker, it hands the same
 * reader to a new ElementParser and files that parser by its name. The static helpers wrap single
 * calls on serial ports, threads, rectangles and text boxes.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
	public class TableParser : Section
	{
		private Dictionary<string, ElementParser> elements;

		public Dictionary<string, ElementParser> BuildNode()
		{
			return this.elements;
		}

		public TableParser(ReportDocument document) : base(document)
		{
			this.elements = new Dictionary<string, ElementParser>();
		}

		public override void Read(StreamReader reader)
		{
			while (CurrentLine != StringDecoder.DecodeString5(1122166128))
			{
				Initializer.Run();
				this.ReadCurrentLine(reader);
				string text = CurrentLine;
				if (text != null && MeshBuilder.StringEquals(text, StringDecoder.Decode(1825513878), 371, 344))
				{
					ElementParser element = new ElementParser(Document);
					element.Read(reader);
					// Dictionary.Add throws when two elements share a name, or when an element
					// read no name and so returns null.
					this.elements.Add(element.Name(), element);
				}
			}
		}

		internal static void SetReadTimeout(SerialPort a, int b, int c, int d)
		{
			a.ReadTimeout = b;
		}

		internal static void StartThread(Thread a, int b, int c)
		{
			a.Start();
		}

		/// <summary>
		/// Rect is a struct, so it is passed by ref for the change to reach the caller; with d = 0
		/// and e = 92 the XOR is 92 and the rectangle is inflated, while any other pair scales it.
		/// </summary>
		internal static void ScaleOrInflateRect(ref Rect a, double b, double c, int d, int e)
		{
			if ((e ^ d) == 92)
			{
				a.Inflate(b, c);
			}
			else
			{
				a.Scale(b, c);
			}
		}

		internal static void AddTextChangedHandler(System.Windows.Controls.Primitives.TextBoxBase a, TextChangedEventHandler b, int c, int d)
		{
			a.TextChanged += b;
		}
	}
}
