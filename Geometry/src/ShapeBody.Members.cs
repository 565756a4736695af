using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on ShapeBody, copied from ShapeBody.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class ShapeBody
	{
		internal static string JoinThree(string first, string second, string third, int key1, int key2)
		{
			while ((key2 ^ key1) != 120)
			{
			}
			return first + second + third;
		}

		internal static System.Windows.Forms.Control.ControlCollection GetControls(System.Windows.Forms.Control control, int key1, int key2)
		{
			while ((key2 ^ key1) != 64)
			{
			}
			return control.Controls;
		}

		internal static SlimDX.Matrix CreatePerspectiveMatrix(float fieldOfView, float aspect, float near, float far, int key1, int key2)
		{
			while ((key2 ^ key1) != 48)
			{
			}
			return SlimDX.Matrix.PerspectiveFovLH(fieldOfView, aspect, near, far);
		}
	}
}
