/*
 * Lays out a string as a row of glyph meshes fetched from a D3DViewportBase and draws it. The
 * constructor derives the spacing values and Scale from the font. SetText stores the string and
 * recomputes its width through Measure. The draw methods walk the same string with a pen position
 * that starts at zero and moves right after each character. Measure, DrawFilled and DrawOutlined
 * share one advance rule, so the measured width matches what they draw. DrawAll adds one matrix
 * per character and a choice between the filled and outlined calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Geometry
{
    public class TextPathRenderer : IDisposable
    {
        D3DViewportBase viewport;
        System.Drawing.Font font;
        string text = string.Empty;
        /// <summary>
        /// Extra gap added after every drawn glyph. It is 0.2 times a font-size value and is
        /// returned by GetBaseOffset.
        /// </summary>
        double spaceOffset;
        System.Windows.Rect textBounds;
        System.Windows.Media.Color color;
        /// <summary>
        /// Advance used for a space instead of a glyph mesh. It is 0.9 times a font-size value and
        /// is returned by GetAdvanceWidth.
        /// </summary>
        double spaceWidth;
        /// <summary>
        /// Factor from glyph units to layout units, the font size divided by 300. A 12-point font
        /// gives 0.04, so a glyph advance of 500 moves the pen 20.
        /// </summary>
        public double Scale;
        List<List<System.Windows.Media.Media3D.Point3D>> Points;
        List<PointList> charpolygons;
        /// <summary>
        /// Pen state for DrawAll, kept in fields. mX is reset at the start of each call, and
        /// letterOffset is either spaceOffset or zero.
        /// </summary>
        double mX, mY, letterOffset;

        public void SetText(string value)
        {
            // The cached lists are cleared only when the string changes. Measure still runs on
            // every call, so passing the same value again refreshes textBounds.
            if (value != text)
            {
                text = value;
                Points.Clear();
                charpolygons.Clear();
            }
            Measure();
        }

        public double GetBaseOffset()
        {
            return spaceOffset;
        }

        public double GetScale()
        {
            return Scale;
        }

        public void SetColor(System.Windows.Media.Color value)
        {
            // The color is passed into every later GetGlyphMesh call, so it takes effect on the
            // next draw or measure.
            color = value;
        }

        public double GetAdvanceWidth()
        {
            return spaceWidth;
        }

        /// <summary>
        /// The font is never reassigned after this, so spaceOffset and spaceWidth stay fixed for
        /// the instance. Scale is a public field that callers can change.
        /// </summary>
        public TextPathRenderer(D3DViewportBase tr, Font DefaultFont)
        {
            viewport = tr;
            font = DefaultFont;
            textBounds = PointCloudReader.CreateEmptyRect(111, 50);
            spaceOffset = (double)PririTra.Script.Polygon3D.FontSizeOf(DefaultFont, 565, 614) * 0.2;
            color = TerrainRenderer.PickNamedColor(155, 201);
            spaceWidth = (double)PririTra.Script.Polygon3D.FontSizeOf(DefaultFont, 884, 807) * 0.90;
            Scale = DefaultFont.Size / 300.0 * 1.0;
            Points = new List<List<System.Windows.Media.Media3D.Point3D>>();
            charpolygons = new List<PointList>();
        }

        public ToolpathMesh GetGlyph(int charactercode)
        {
            return viewport.GetGlyphMesh(font, charactercode, color);
        }

        public virtual void DrawFilledDefault()
        {
            DrawFilled(ItemEventArgs.ResolveMatrix(751, 665));
        }

        public virtual void DrawFilled(System.Windows.Media.Media3D.Matrix3D m)
        {
            DrawFilled(viewport.ConvertMatrix(m));
        }

        public virtual void DrawFilled(SlimDX.Matrix m)
        {
            var x = (double)0f;
            // The pen starts at x = 0, with y set to the negated font-size value. y stays the same
            // for the whole line.
            var y = -(double)PririTra.Script.Polygon3D.FontSizeOf(font, 569, 618);

            viewport.RefreshScene();
            for (var i = 0; i < text.Length; i += 1)
            {
                // Spaces never fetch a mesh; they only move the pen by spaceWidth.
                if (text[i] == ' ')
                {
                    x += spaceWidth;
                    continue;
                }
                var charactercode = text[i];
                var charpolygons = viewport.GetGlyphMesh(font, charactercode, color);

                // A character with no mesh is skipped and the pen does not move.
                if (charpolygons == null)
                {
                    continue;
                }
                // For every glyph after the first, the pen is shifted by the value the current
                // mesh gives for the preceding character, scaled by Scale. The preceding character
                // may be a space.
                if (i > 0)
                {
                    x += charpolygons.GetSourceValue(text[i - 1]) * Scale;
                }
                // Each glyph gets the same steps: push, apply Scale in x and y with zero in z,
                // place it at the pen, load the caller's matrix, then render.
                viewport.PushMatrix();
                viewport.ScaleLocal(Scale, Scale, 0d);
                viewport.Scale(x, y, 0d);
                viewport.LoadMatrix(m);
                viewport.RenderScene();
                charpolygons.RebuildIndexBuffer();
                // Example: with Scale 0.04, OffsetX 500 and spaceOffset 2, the pen moves from 0 to
                // 22 before the next character.
                x += charpolygons.OffsetX() * Scale + spaceOffset;
            }
            viewport.FinishScene();
        }

        public virtual void DrawOutlinedDefault()
        {
            DrawOutlined(ItemEventArgs.ResolveMatrix(273, 359));
        }

        public virtual void DrawOutlined(System.Windows.Media.Media3D.Matrix3D m)
        {
            DrawOutlined(viewport.ConvertMatrix(m));
        }

        public virtual void DrawOutlined(SlimDX.Matrix m)
        {
            var x = (double)0f;
            var y = -(double)PririTra.Script.Polygon3D.FontSizeOf(font, 348, 271);

            viewport.RefreshScene();
            for (var i = 0; i < text.Length; i += 1)
            {
                if (text[i] == ' ')
                {
                    x += spaceWidth;
                    continue;
                }
                var charactercode = text[i];
                var charpolygons = viewport.GetGlyphMesh(font, charactercode, color);

                if (charpolygons == null)
                {
                    continue;
                }
                if (i > 0)
                {
                    x += charpolygons.GetSourceValue(text[i - 1]) * Scale;
                }
                viewport.PushMatrix();
                viewport.ScaleLocal(Scale, Scale, 0d);
                viewport.Scale(x, y, 0d);
                viewport.LoadMatrix(m);
                viewport.RenderScene();
                // This method calls Refresh on the mesh where DrawFilled calls RebuildIndexBuffer.
                // The layout steps around that call are identical.
                charpolygons.Refresh();
                x += charpolygons.OffsetX() * Scale + spaceOffset;
            }
            viewport.FinishScene();
        }


        public virtual void DrawAll(System.Windows.Media.Media3D.Matrix3D[] sm, bool outlined, bool letterspace = true)
        {
            // Converts the matrices in order, so index i still pairs with character i of the text.
            var matrixArray = new SlimDX.Matrix[sm.Length];
            for (var i = 0; i < sm.Length; i += 1)
            {
                matrixArray[i] = viewport.ConvertMatrix(sm[i]);
            }
            DrawAll(matrixArray, outlined, letterspace);
        }

        public virtual void DrawAll(SlimDX.Matrix[] m, bool outlined, bool letterspace = true)
        {
            mX = 0d;
            mY = -(double)PririTra.Script.Polygon3D.FontSizeOf(font, 792, 843);
            // When letterspace is false, the pen position is never applied and no gap is added, so
            // each glyph is placed by its matrix alone. mX still accumulates.
            letterOffset = letterspace ? spaceOffset : 0d;

            viewport.RefreshScene();
            for (var i = 0; i < text.Length; i += 1)
            {
                if (text[i] == ' ')
                {
                    mX += spaceWidth;
                    continue;
                }

                var charactercode = text[i];

                var charpolygons = viewport.GetGlyphMesh(font, charactercode, color);

                if (charpolygons == null)
                {
                    continue;
                }
                if (i > 0)
                {
                    mX += charpolygons.GetSourceValue(text[i - 1]) * Scale;
                }

                viewport.PushMatrix();
                viewport.ScaleLocal(Scale, Scale, 0d);   // Use same size for every matrix.

                if (letterspace)
                {
                    viewport.Scale(mX, mY, 0d);
                }

                // The matrix is chosen by character index, counting spaces and skipped characters.
                // m needs an entry for every index up to the last drawn character, or an
                // IndexOutOfRangeException is thrown.
                viewport.LoadMatrix(m[i]);
                viewport.RenderScene();

                // Refresh matches DrawOutlined and RebuildIndexBuffer matches DrawFilled.
                if (outlined)
                {
                    charpolygons.Refresh();
                }
                else
                {
                    charpolygons.RebuildIndexBuffer();
                }

                mX += charpolygons.OffsetX() * Scale + letterOffset;
            }
            viewport.FinishScene();
        }

        /// <summary>
        /// Repeats the pen arithmetic of DrawFilled without drawing. The final pen x becomes the
        /// width of textBounds, and the font size becomes its height.
        /// </summary>
        void Measure()
        {
            double width = 0d;

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ')
                {
                    width += spaceWidth;
                    continue;
                }
                var charpolygons = viewport.GetGlyphMesh(font, text[i], color);
                if (charpolygons == null)
                {
                    continue;
                }
                if (i > 0)
                {
                    width += charpolygons.GetSourceValue(text[i - 1]) * Scale;
                }
                width += charpolygons.OffsetX() * Scale + spaceOffset;
            }
            textBounds = new System.Windows.Rect(0d, 0d, width, (double)font.Size);
        }

        /// <summary>
        /// Returns one character's advance on its own, with no pair adjustment and no spaceOffset,
        /// so summing these over a string differs from Measure. An index outside the text throws.
        /// </summary>
        public double MeasureCharacter(int index)
        {
            int charactercode = text[index];
            if (charactercode == ' ')
            {
                return spaceWidth;
            }
            var charpolygons = viewport.GetGlyphMesh(font, charactercode, color);
            if (charpolygons == null)
            {
                return 0d;
            }
            return charpolygons.OffsetX() * Scale;
        }

        public virtual void Dispose()
        {
        }

    }
}
