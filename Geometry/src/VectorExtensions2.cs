/*
 * Vector extension helpers. ComputeBasis fills two vectors perpendicular to a normal, and Cross2D
 * returns a scalar combining two 2D vectors. The remaining methods forward single SlimDX and
 * AvalonDock calls.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using AvalonDock;

namespace Geometry
{
	public static class VectorExtensions2
	{
		/// <summary>
		/// Branches on whichever of |X| and |Y| is larger, so the square root divides by the
		/// components that are not both near zero.
		/// </summary>
		public static void ComputeBasis(this Vector3D normal, ref Vector3D tangent, ref Vector3D bitangent)
		{
			double num;
			if (CurveGeometry.AbsoluteValue(NodeEventArgs.GetVectorX(ref normal, 699, 699)) >= CurveGeometry.AbsoluteValue(TerrainView.GetVectorY(ref normal, 805, 851)))
			{
				num = 1.0 / PathGeometry.SquareRoot(NodeEventArgs.GetVectorX(ref normal, 944, 944) * NodeEventArgs.GetVectorX(ref normal, 985, 985) + ColorPopup.ReadZ(ref normal, 233, 134) * ColorPopup.ReadZ(ref normal, 124, 19), 658, 657);
				ScaledTransform.AssignVectorAxis(ref tangent, -ColorPopup.ReadZ(ref normal, 358, 265) * num, 692, 762);
				ElementSection.SetY(ref tangent, 0.0, 308, 296);
				ScaledTransform.AssignVectorAxis(ref tangent, NodeEventArgs.GetVectorX(ref normal, 940, 940) * num, 528, 607);
				ScaledTransform.AssignVectorAxis(ref bitangent, TerrainView.GetVectorY(ref normal, 179, 197) * ColorPopup.ReadZ(ref tangent, 173, 194), 814, 864);
				ElementSection.SetY(ref bitangent, ColorPopup.ReadZ(ref normal, 438, 473) * NodeEventArgs.GetVectorX(ref tangent, 126, 126) - NodeEventArgs.GetVectorX(ref normal, 752, 752) * ColorPopup.ReadZ(ref tangent, 856, 823), 531, 527);
				bitangent.Z = -TerrainView.GetVectorY(ref normal, 24, 110) * NodeEventArgs.GetVectorX(ref tangent, 531, 531);
			}
			else
			{
				// Here tangent = (0, Z, -Y)/sqrt(Y²+Z²) and bitangent = normal × tangent. For
				// example, normal (0,1,0) gives tangent (0,0,-1) and bitangent (-1,0,0). The
				// bitangent's length equals the normal's, so it is unit only for a unit normal.
				num = 1.0 / Math.Sqrt(normal.Y * normal.Y + normal.Z * normal.Z);
				tangent.X = 0.0;
				tangent.Y = normal.Z * num;
				tangent.Z = -normal.Y * num;
				bitangent.X = normal.Y * tangent.Z - normal.Z * tangent.Y;
				bitangent.Y = -normal.X * tangent.Z;
				bitangent.Z = normal.X * tangent.Y;
			}
		}

		public static double Cross2D(this Vector first, Vector second)
		{
			return PririTra.Script.Cam.GetVectorX(ref first, 127, 115) * CompareWindow.GetVectorY(ref second, 362, 327) - first.Y * second.X;
		}

		/// <summary>
		/// Thin wrappers that return the result of a single library call on the given object.
		/// </summary>
		internal static SlimDX.Direct3D9.Surface GetBackBufferSurface(SlimDX.Direct3D9.Device device, int swapChain, int backBuffer, int key1, int key2)
		{
			return device.GetBackBuffer(swapChain, backBuffer);
		}

		internal static bool CloseContent(ManagedContent content, int key1, int key2)
		{
			return content.Close();
		}
	}
}
