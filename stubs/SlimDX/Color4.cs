// Stand-in for SlimDX's Color4 and Plane: computes for real. Only the members the program calls.
using System;

namespace SlimDX
{
	/// <summary>A colour as four floats from 0 to 1; the constructor takes alpha first.</summary>
	public struct Color4
	{
		public float Alpha;
		public float Red;
		public float Green;
		public float Blue;

		public Color4(float alpha, float red, float green, float blue)
		{
			Alpha = alpha;
			Red = red;
			Green = green;
			Blue = blue;
		}

		/// <summary>From a packed 0xAARRGGBB value.</summary>
		public Color4(int argb)
		{
			Alpha = ((argb >> 24) & 0xFF) / 255f;
			Red = ((argb >> 16) & 0xFF) / 255f;
			Green = ((argb >> 8) & 0xFF) / 255f;
			Blue = (argb & 0xFF) / 255f;
		}

		public Color4(System.Drawing.Color color)
			: this(color.ToArgb())
		{
		}

		/// <summary>Packs the colour as 0xAARRGGBB, each channel clamped to 0..1 and scaled to 0..255.</summary>
		public int ToArgb()
		{
			return (ToByte(Alpha) << 24) | (ToByte(Red) << 16) | (ToByte(Green) << 8) | ToByte(Blue);
		}

		private static int ToByte(float value)
		{
			if (value < 0f)
			{
				value = 0f;
			}
			if (value > 1f)
			{
				value = 1f;
			}
			return (int)(value * 255f + 0.5f);
		}
	}

	/// <summary>A plane a*x + b*y + c*z + d = 0, with (a, b, c) the normal.</summary>
	public struct Plane
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 point, Vector3 normal)
		{
			Normal = normal;
			D = -Vector3.Dot(normal, point);
		}
	}
}
