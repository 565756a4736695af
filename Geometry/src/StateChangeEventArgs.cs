/*
 * Holds an event's data in two public fields and groups static helpers that each forward to one
 * WPF, Windows Forms or SlimDX member; in each helper the two int parameters do not affect the
 * result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class StateChangeEventArgs : System.EventArgs
	{
		/// <summary>
		/// Untyped; receivers cast it to whatever type the raiser stored.
		/// </summary>
		public object Payload;

		public ShapeElement Context;
        public StateChangeEventArgs()
        {
        }

		/// <summary>
		/// Each call yields a new Graphics, which the caller should dispose.
		/// </summary>
		internal static System.Drawing.Graphics GetControlGraphics(System.Windows.Forms.Control control, int keyA, int keyB)
		{
			return control.CreateGraphics();
		}

		internal static Vector3D PointDifference(Point3D first, Point3D second, int keyA, int keyB)
		{
			// Vector from second to first: (3,4,0) minus (1,1,0) gives (2,3,0).
			return first - second;
		}

		internal static void SetRowHeight(RowDefinition row, GridLength height, int keyA, int keyB)
		{
			row.Height = height;
		}

		/// <summary>
		/// Passed by ref but only read, so the caller's value is unchanged.
		/// </summary>
		internal static double GetGridLengthValue(ref GridLength length, int keyA, int keyB)
		{
			return length.Value;
		}

        internal static bool IsTimerEnabled(DispatcherTimer timer, int keyA, int keyB)
        {
            return timer.IsEnabled;
        }

        internal static void SetTabStop(Control control, bool isTabStop, int keyA, int keyB)
        {
            control.IsTabStop = isTabStop;
        }

        internal static float DotProduct(Vector2 first, Vector2 second, int keyA, int keyB)
        {
            return Vector2.Dot(first, second);
        }

        internal static void SetSpriteTransform(Sprite sprite, Matrix transform, int keyA, int keyB)
        {
            sprite.Transform = transform;
        }
	}
}
