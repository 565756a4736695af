/*
 * Builds and caches stroke outlines for the characters of one GDI font, and reads that font's
 * kerning pairs. The constructor gets a device context from a 1x1 bitmap, creates a native font
 * handle and loads every kerning pair once. GetGlyph then builds a character's StrokeBuilder on
 * first request and reuses it. Both native handles stay open until Dispose, so glyphs must be
 * requested before disposal.
 */
namespace Geometry{
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;


	public class GlyphCache : IDisposable
	{
		public Win32Api.KERNINGPAIR[] KerningPairs()
		{
			return kerningTable;
		}

		public GlyphCache(Font font)
		{
			this.glyphs = new Dictionary<int, StrokeBuilder>();
			this.font = font;
			this.scale = 0.0;
			this.flipY = false;
			Bitmap bitmap = new Bitmap(1, 1);
			this.graphics = Graphics.FromImage(bitmap);
			GraphicsSetup.Apply(bitmap, 426, 387);
			try
			{
				// If this throws, the error is shown and hdc stays zero. The font handle is still
				// created in finally, and kerning loading still runs.
				this.hdc = this.graphics.GetHdc();
			}
			catch (Exception ex)
			{
				AppUtility.ShowError(ex.Message);
			}
			finally
			{
				this.hFont = this.font.ToHfont();
			}
			this.LoadKerningPairs();
		}

		public void Dispose()
		{
			Win32Api.Gdi.DeleteObject(this.hFont);
			this.graphics.ReleaseHdc(this.hdc);
			this.graphics.Dispose();
		}

		private void LoadKerningPairs()
		{
			Win32Api.Gdi.SelectObject(this.hdc, this.hFont);
			// The first call, with no buffer, only returns how many pairs exist, which sizes both
			// the array and the unmanaged buffer. The second call fills the buffer and returns the
			// count it actually copied.
			int kerningPairs = Win32Api.Gdi.GetKerningPairs(this.hdc, 0, IntPtr.Zero);
			this.kerningTable = new Win32Api.KERNINGPAIR[kerningPairs];
			IntPtr intPtr = Marshal.AllocHGlobal(kerningPairs * Marshal.SizeOf(typeof(Win32Api.KERNINGPAIR)));
			kerningPairs = Win32Api.Gdi.GetKerningPairs(this.hdc, kerningPairs, intPtr);
			int num = 0;
			int num2 = Marshal.SizeOf(typeof(Win32Api.KERNINGPAIR));
			for (int i = 0; i < kerningPairs; i++)
			{
				this.kerningTable[i] = (Win32Api.KERNINGPAIR)Marshal.PtrToStructure(new IntPtr(intPtr.ToInt64() + num), typeof(Win32Api.KERNINGPAIR));
				num += num2;
			}
			Marshal.FreeHGlobal(intPtr);
		}

		private StrokeBuilder CreateGlyph(char character)
		{
			StrokeBuilder result = null;
			Win32Api.GLYPHMETRICS gLYPHMETRICS = default(Win32Api.GLYPHMETRICS);
			Win32Api.MAT2 mAT = default(Win32Api.MAT2);
			// Identity transform, so the outline comes back unscaled and unrotated.
			mAT.eM11.value = 1;
			mAT.eM12.value = 0;
			mAT.eM21.value = 0;
			mAT.eM22.value = 1;
			uint num = 0u;
			Win32Api.Gdi.SelectObject(this.hdc, this.hFont);
			// With a null buffer, this call returns the number of bytes needed; the next call
			// fills a buffer of that size.
			int num2 = (int)Win32Api.Gdi.GetGlyphOutlineW(this.hdc, (uint)character, 2u, out gLYPHMETRICS, 0u, IntPtr.Zero, ref mAT);
			IntPtr intPtr = Marshal.AllocHGlobal(num2);
			Win32Api.Gdi.GetGlyphOutlineW(this.hdc, (uint)character, 2u, out gLYPHMETRICS, (uint)num2, intPtr, ref mAT);
			result = new StrokeBuilder(this.hdc, (uint)character, (uint)gLYPHMETRICS.gmBlackBoxX, (uint)gLYPHMETRICS.gmBlackBoxY, new System.Windows.Point((double)gLYPHMETRICS.gmptGlyphOrigin.x, (double)gLYPHMETRICS.gmptGlyphOrigin.y), (int)gLYPHMETRICS.gmCellIncX, (int)gLYPHMETRICS.gmCellIncY);
			// Converts the raw outline into a flat native array of num points, which must be
			// released with FreeGlyphCoordinates after copying.
			IntPtr intPtr2 = TrueTypeInterop.GetT2Outline(this.hdc, intPtr, (uint)num2, out num);
			int num3 = 0;
			int num4 = Marshal.SizeOf(typeof(Win32Api.GPOINT));
			Win32Api.GPOINT[] array = new Win32Api.GPOINT[num];
			for (int i = 0; i < (int)num; i++)
			{
				array[i] = (Win32Api.GPOINT)Marshal.PtrToStructure(new IntPtr(intPtr2.ToInt64() + num3), typeof(Win32Api.GPOINT));
				num3 += num4;
			}
			TrueTypeInterop.FreeGlyphCoordinates(intPtr2);
			Marshal.FreeHGlobal(intPtr);
			int num5 = 1;
			result.StartStroke();
			for (int j = 0; j < array.Length; j++)
			{
				// When a point's c value differs from the previous one, the current stroke is
				// rendered and a new one is started before the point is added. Because num5 starts
				// at 1, a first point with another c value renders the initial empty stroke.
				if (num5 != (int)array[j].c)
				{
					result.RenderCurves();
					result.StartStroke();
				}
				result.AddPoint(new System.Windows.Point((double)array[j].x, (double)array[j].y));
				if (num5 != (int)array[j].c)
				{
					num5 = (int)array[j].c;
				}
			}
			result.RenderCurves();
			if (this.flipY)
			{
				result.FlipYAxis();
			}
			// A glyph with no outline points leaves one empty stroke, which is cleared so that
			// Strokes is empty.
			if (result.Strokes.Count == 1)
			{
				if (result.Strokes[0].Count == 0)
				{
					result.Strokes.Clear();
				}
			}
			for (int i = 0; i < this.kerningTable.Length; i++)
			{
				// Stores the kern amount, keyed by the preceding character, for every pair whose
				// second character is this one.
				if (this.kerningTable[i].wSecond == (short)character)
				{
					result.SetValue((int)this.kerningTable[i].wFirst, (int)this.kerningTable[i].iKernAmount);
				}
			}
			return result;
		}

		public StrokeBuilder GetGlyph(char character)
		{
			if (!this.glyphs.ContainsKey((int)character))
			{
				this.glyphs.Add((int)character, this.CreateGlyph(character));
			}
			return this.glyphs[(int)character];
		}

		private Font font;
		private Dictionary<int, StrokeBuilder> glyphs;
		private double scale;
		private bool flipY;
		private IntPtr hdc;
		private IntPtr hFont;
		private Graphics graphics;
		private Win32Api.KERNINGPAIR[] kerningTable;
	}
}
