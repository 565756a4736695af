/*
 * Holds one static window reference that callers register through ImageBinder and can later read
 * or close. The remaining internal statics each wrap a single framework member.
 */
using System.ComponentModel;
using System.Security;
using System.Windows;

namespace Geometry
{
	public static class WindowHelpers
	{
		private static Window mainWindow;

		public static Window GetMainWindow()
		{
			return mainWindow;
		}

		/// <summary>
		/// Only stores the window for GetMainWindow and CloseMainWindow; a later call replaces the
		/// earlier reference.
		/// </summary>
		public static void ImageBinder(Window window)
		{
			WindowHelpers.mainWindow = window;
		}

		/// <summary>
		/// Does nothing if no window was registered; the field still holds the reference after
		/// closing.
		/// </summary>
		public static void CloseMainWindow()
		{
			if (mainWindow != null)
			{
				ShapeBase.CloseWindow(mainWindow, 545, 526);
			}
		}

		[SecuritySafeCritical]
		static WindowHelpers()
		{
			StringDecoder.Initialize();
		}

		internal static void AttachDoWork(BackgroundWorker worker, DoWorkEventHandler handler, int check1, int check2)
		{
			worker.DoWork += handler;
		}

		internal static System.Drawing.Color GetControlColor(int check1, int check2)
		{
			return System.Drawing.SystemColors.Control;
		}

		internal static WindowStyle GetWindowStyle(Window window, int check1, int check2)
		{
			return window.WindowStyle;
		}

		internal static void SetBorderThickness(System.Windows.Controls.Control control, Thickness thickness, int check1, int check2)
		{
			control.BorderThickness = thickness;
		}

		internal static System.Windows.Point MultiplyPoint(System.Windows.Point point, System.Windows.Media.Matrix matrix, int check1, int check2)
		{
			// The full matrix is applied, so its offset translates the point as well.
			return System.Windows.Point.Multiply(point, matrix);
		}
	}
}
