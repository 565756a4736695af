/*
 * Searches a Windows Forms control tree depth-first for a child that passes
 * MarkupNode.IsControlFocused. It also wraps single framework calls that read today's date or the
 * identity matrix, set a line or element width, or join two values.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
	public static class ControlExtensions
	{
		public static bool HasNestedControl(this System.Windows.Forms.Control control)
		{
			// Returns true at the first match, testing each child before descending into it, and
			// returns false only after the whole subtree has been walked.
			System.Collections.IEnumerator enumerator = XmlPostClient.GetChildren(ShapeBody.GetControls(control, 1008, 944), 385, 479);
			try
			{
				while (enumerator.MoveNext())
				{
					System.Windows.Forms.Control child = (System.Windows.Forms.Control)enumerator.Current;
					if (MarkupNode.IsControlFocused(child, 230, 230))
					{
						return true;
					}
					if (HasNestedControl(child))
					{
						return true;
					}
				}
			}
			finally
			{
				// Disposes the enumerator on both the early return and the normal exit.
				System.IDisposable disposable = enumerator as System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return false;
		}

		internal static System.DateTime GetToday(int key, int check)
		{
			return System.DateTime.Today;
		}

		internal static Matrix3D GetIdentityMatrix(int key, int check)
		{
			return Matrix3D.Identity;
		}

		internal static void SetLineWidth(SlimDX.Direct3D9.Line line, float width, int key, int check)
		{
			line.Width = width;
		}

		internal static void SetMinWidth(System.Windows.FrameworkElement element, double width, int key, int check)
		{
			element.MinWidth = width;
		}

		/// <summary>
		/// Null arguments contribute empty strings.
		/// </summary>
		internal static string ConcatValues(object first, object second, int key, int check)
		{
			return string.Concat(first, second);
		}
	}
}
