using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on CurvePathBuilder, copied from CurvePathBuilder.Gears.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class CurvePathBuilder
	{
		internal static SlimDX.Matrix CreateOrthoMatrix(float width, float height, float nearPlane, float farPlane, int key1, int key2)
		{
			return SlimDX.Matrix.OrthoLH(width, height, nearPlane, farPlane);
		}
	}
}
