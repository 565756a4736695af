// Stand-in for SlimDX.Direct3D9's Font, Sprite and Line (the D3DX text and line drawers): plain
// stand-ins that hold what is set and draw nothing. Font.MeasureString measures with GDI, so the
// layout that depends on it still works. Only the members the program calls.
using System.Drawing;

namespace SlimDX.Direct3D9
{
	public class Font : ComObject
	{
		private readonly System.Drawing.Font font;

		public Font(Device device, System.Drawing.Font font)
		{
			this.font = font;
		}

		/// <summary>The bounds of text drawn from (0, 0), measured with the GDI font it was made from.</summary>
		public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format)
		{
			Size size = System.Windows.Forms.TextRenderer.MeasureText(text, font);
			return new Rectangle(0, 0, size.Width, size.Height);
		}

		/// <summary>Draws nothing; returns the height of the text, as DrawText does.</summary>
		public int DrawString(Sprite sprite, string text, int x, int y, Color color)
		{
			return MeasureString(sprite, text, DrawTextFormat.NoClip).Height;
		}

		/// <summary>The same, with the colour packed as 0xAARRGGBB.</summary>
		public int DrawString(Sprite sprite, string text, int x, int y, int color)
		{
			return DrawString(sprite, text, x, y, Color.FromArgb(color));
		}
	}

	public class Sprite : ComObject
	{
		public Sprite(Device device)
		{
			Transform = Matrix.Identity;
		}

		public Matrix Transform { get; set; }

		public Result Begin(SpriteFlags flags)
		{
			return Result.Ok;
		}

		public Result End()
		{
			return Result.Ok;
		}
	}

	public class Line : ComObject
	{
		public Line(Device device)
		{
			Width = 1f;
		}

		public bool Antialias { get; set; }

		public bool GLLines { get; set; }

		public float Width { get; set; }

		public Result DrawTransformed(Vector3[] vertices, Matrix transform, Color4 color)
		{
			return Result.Ok;
		}
	}
}
