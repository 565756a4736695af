/*
 * Lays out a string of glyphs from a font host along a single line and draws each glyph under a
 * caller-supplied transform. Each pass walks the text left to right, keeping a running horizontal
 * cursor. A space adds a fixed width. Any other character fetches a glyph from the host, adds a
 * scaled adjustment that depends on the previous character, draws the glyph at the cursor, then
 * advances by the glyph's scaled PositionX plus a spacing gap. UpdateBounds repeats the same walk
 * without drawing to size the text; SetText runs it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class TextRunRenderer : IDisposable
    {
        private D3DFontHost host;
        private System.Drawing.Font font;
        private string text = string.Empty;
        private double spacing;
        private System.Windows.Rect bounds;
        private System.Windows.Media.Color color;
        private double spaceWidth;
        /// <summary>
        /// Multiplies every glyph-space value before it becomes a layout value. For a 12-point font
        /// this is 12 / 300 = 0.04, so a glyph PositionX of 500 advances the cursor by 20.
        /// </summary>
        public double Scale;
        /// <summary>
        /// Cleared in SetText together with pointLists whenever the text changes.
        /// </summary>
        private List<List<Point3D>> outlines;
        private List<PointList> pointLists;
        /// <summary>
        /// Per-call layout state for RenderBatch, held in fields rather than locals; each
        /// RenderBatch call resets it at the start.
        /// </summary>
        private double cursorX;
        private double baselineY;
        private double advanceSpacing;

        public TextRunRenderer(D3DFontHost host, System.Drawing.Font font)
        {
            this.host = host;
            this.font = font;
            bounds = PririTra.Script.Face3D.GetEmptyRect(299, 270);
            spacing = ArcShape4.GetFontSize(font, 257, 267) * 0.2;
            color = SubmitEventArgs.GetColor(839, 821);
            spaceWidth = ArcShape4.GetFontSize(font, 300, 294) * 0.9;
            // Glyph metrics from the host are multiplied by this factor, so the layout scales
            // linearly with the font size.
            Scale = font.Size / 300.0;
            outlines = new List<List<Point3D>>();
            pointLists = new List<PointList>();
        }

        public void SetText(string value)
        {
            // The cached lists are dropped only when Gauge.NotEquals reports a difference. The
            // bounds are recomputed either way, so a color change made since the last call is
            // picked up by the glyph lookups.
            if (Gauge.NotEquals(text, value, 750, 646))
            {
                text = value;
                outlines.Clear();
                pointLists.Clear();
            }

            UpdateBounds();
        }

        public double GetLineHeight()
        {
            return spaceWidth;
        }

        public double GetDescent()
        {
            return spacing;
        }

        public void SetColor(System.Windows.Media.Color value)
        {
            color = value;
        }

        public double GetScale()
        {
            return Scale;
        }

        public virtual void Dispose()
        {
        }

        public GeometryLayer GetGlyph(int code)
        {
            return host.GetGlyph(font, code, color);
        }

        public virtual void RenderIdentity()
        {
            Render(Tool.IdentityMatrix(941, 987));
        }

        public virtual void Render(Matrix3D matrix)
        {
            Render(host.ToSlimMatrix(matrix));
        }

        public virtual void Render(SlimDX.Matrix matrix)
        {
            double x = 0.0;
            // The baseline starts at the negated value GetFontSize returns, so glyphs sit below
            // the y origin of the supplied matrix.
            double y = -ArcShape4.GetFontSize(font, 220, 214);
            host.RefreshMetrics();

            for (int i = 0; i < text.Length; i++)
            {
                if (PropertyEditorWindow.GetCharAt(text, i, 217, 187) == ' ')
                {
                    x += spaceWidth;
                    continue;
                }

                int code = PropertyEditorWindow.GetCharAt(text, i, 501, 407);
                GeometryLayer glyph = host.GetGlyph(font, code, color);
                if (glyph == null)
                {
                    // A character with no glyph is skipped without moving the cursor.
                    continue;
                }

                // The previous character is looked up even when it was a space or had no glyph.
                // Index 0 has no previous character, so it gets no adjustment.
                if (i > 0)
                {
                    x += glyph.GetSourceValue(PropertyEditorWindow.GetCharAt(text, i - 1, 210, 176)) * Scale;
                }

                // The transform is rebuilt for each glyph in this order: scale into layout units,
                // move to the cursor, then apply the caller's matrix. Changing the order would
                // scale the cursor offset or the caller's matrix.
                host.ResetTransform();
                host.ScaleTransform(Scale, Scale, 0.0);
                host.TranslateTransform(x, y, 0.0);
                host.MultiplyTransform(matrix);
                host.DrawGlyphs();
                glyph.UpdateIndices();
                x += glyph.PositionX * Scale + spacing;
            }

            // Runs once after the loop, including when the text is empty and no glyph was drawn.
            host.ReleaseAll();
        }

        public virtual void DrawIdentity()
        {
            Draw(Tool.IdentityMatrix(658, 740));
        }

        public virtual void Draw(Matrix3D matrix)
        {
            Draw(host.ToSlimMatrix(matrix));
        }

        public virtual void Draw(SlimDX.Matrix matrix)
        {
            double x = 0.0;
            double y = -ArcShape4.GetFontSize(font, 190, 180);
            host.RefreshMetrics();

            for (int i = 0; i < text.Length; i++)
            {
                if (PropertyEditorWindow.GetCharAt(text, i, 656, 754) == ' ')
                {
                    x += spaceWidth;
                    continue;
                }

                int code = PropertyEditorWindow.GetCharAt(text, i, 108, 14);
                GeometryLayer glyph = host.GetGlyph(font, code, color);
                if (glyph == null)
                {
                    continue;
                }

                if (i > 0)
                {
                    x += glyph.GetSourceValue(PropertyEditorWindow.GetCharAt(text, i - 1, 830, 860)) * Scale;
                }

                host.ResetTransform();
                host.ScaleTransform(Scale, Scale, 0.0);
                host.TranslateTransform(x, y, 0.0);
                host.MultiplyTransform(matrix);
                host.DrawGlyphs();
                glyph.RegisterBuffers();
                x += glyph.PositionX * Scale + spacing;
            }

            host.ReleaseAll();
        }

        public virtual void RenderBatch(Matrix3D[] matrices, bool register, bool applySpacing = true)
        {
            SlimDX.Matrix[] converted = new SlimDX.Matrix[matrices.Length];
            for (int i = 0; i < matrices.Length; i++)
            {
                converted[i] = host.ToSlimMatrix(matrices[i]);
            }

            RenderBatch(converted, register, applySpacing);
        }

        public virtual void RenderBatch(SlimDX.Matrix[] matrices, bool register, bool applySpacing = true)
        {
            cursorX = 0.0;
            baselineY = -ArcShape4.GetFontSize(font, 381, 375);
            advanceSpacing = applySpacing ? spacing : 0.0;
            host.RefreshMetrics();

            for (int i = 0; i < text.Length; i++)
            {
                if (PropertyEditorWindow.GetCharAt(text, i, 38, 68) == ' ')
                {
                    cursorX += spaceWidth;
                    continue;
                }

                int code = PropertyEditorWindow.GetCharAt(text, i, 412, 510);
                GeometryLayer glyph = host.GetGlyph(font, code, color);
                if (glyph == null)
                {
                    continue;
                }

                if (i > 0)
                {
                    cursorX += glyph.GetSourceValue(PropertyEditorWindow.GetCharAt(text, i - 1, 947, 977)) * Scale;
                }

                host.ResetTransform();
                host.ScaleTransform(Scale, Scale, 0.0);
                // When applySpacing is false, no cursor translation is applied and the advance gap
                // is zero. Each glyph is then placed purely by its own matrix; cursorX still
                // accumulates but is not used for placement.
                if (applySpacing)
                {
                    host.TranslateTransform(cursorX, baselineY, 0.0);
                }

                host.MultiplyTransform(matrices[i]);
                host.DrawGlyphs();
                // register picks the per-glyph call: true behaves like Draw, and false behaves
                // like Render.
                if (register)
                {
                    glyph.RegisterBuffers();
                }
                else
                {
                    glyph.UpdateIndices();
                }

                cursorX += glyph.PositionX * Scale + advanceSpacing;
            }

            host.ReleaseAll();
        }

        private void UpdateBounds()
        {
            double width = 0.0;

            for (int i = 0; i < SuggestionBox.GetLength(text, 189, 152); i++)
            {
                if (PropertyEditorWindow.GetCharAt(text, i, 438, 468) == ' ')
                {
                    width += spaceWidth;
                    continue;
                }

                int code = PropertyEditorWindow.GetCharAt(text, i, 245, 151);
                GeometryLayer glyph = host.GetGlyph(font, code, color);
                if (glyph == null)
                {
                    continue;
                }

                if (i > 0)
                {
                    width += glyph.GetSourceValue(PropertyEditorWindow.GetCharAt(text, i - 1, 227, 129)) * Scale;
                }

                // The total width includes the trailing gap after the last glyph.
                width += glyph.PositionX * Scale + spacing;
            }

            // The height is the raw font size, whereas the width is built from scaled glyph
            // metrics.
            bounds = new System.Windows.Rect(0.0, 0.0, width, (double)font.Size);
        }

        public double MeasureOffset(int index)
        {
            int code = PropertyEditorWindow.GetCharAt(text, index, 544, 578);
            if ((ushort)code == 32)
            {
                return spaceWidth;
            }

            GeometryLayer glyph = host.GetGlyph(font, code, color);
            if (glyph == null)
            {
                // A character with no glyph reports zero width, matching the layout loops, which
                // skip it without advancing.
                return 0.0;
            }

            return glyph.PositionX * Scale;
        }
    }
}
