global using GeometrySerializer = Geometry.FileInfoHelper;
global using GdiCleanup = Geometry.FileInfoHelper;

using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PdfSharp.Drawing;

namespace Geometry {
	
	/// <summary>
	/// The 2D point and colour reads and writes of the layer files, which are those of
	/// BinaryExtensions (GeometrySerializer and GdiCleanup are this class under other names),
	/// and helpers moved here; the two trailing ints are ignored.
	/// </summary>
	public static class FileInfoHelper{
		
		public static Point ReadPoint (BinaryReader reader) {
			return reader.ReadPoint();
		}
		
		public static void WritePoint (BinaryWriter writer, Point point) {
			writer.WritePoint(point );
		}
		
		public static Color ReadColor (BinaryReader reader) {
			return reader.ReadColor();
		}
		
		public static void WriteColor (BinaryWriter writer, Color color) {
			writer.WriteColor(color );
		}
		
		
		internal static string GetFullName (DirectoryInfo directory, int key1, int key2) {
			return directory.FullName;
		}
		
		internal static void ExitLock (object target, int key1, int key2) {
			Monitor.Exit(target );
		}
		
		internal static void ExitMonitor (object target, int key1, int key2) {
			Monitor.Exit(target );
		}
		
		internal static uint[] GetMeshIndices (Assimp.ManagedAssimp.Node node, int key1, int key2) {
			return node.getMeshes();
		}
		
		internal static void SetLeft (Window window, double left, int key1, int key2) {
			window.Left = left;
		}
		
		internal static void SetText (ICSharpCode.AvalonEdit.TextEditor editor, string text, int key1, int key2) {
			editor.Text = text;
		}
		
		/// <summary>
		/// Opens the editor's search through the Find command.
		/// </summary>
		internal static void StartSearch (ICSharpCode.AvalonEdit.TextEditor editor, string title) {
			ApplicationCommands.Find.Execute(title, editor );
		}
		
		internal static void DrawEllipse (XGraphics graphics, XPen pen, double x, double y, double width, double height, int key1, int key2) {
			graphics.DrawEllipse(pen, x, y, width, height );
		}
		
		internal static Application GetApplication (int key1, int key2) {
			return Application.Current;
		}
	}
}
