/*
 * Lays out a string as one row of renderer-supplied glyphs and draws them in 3D. Each draw method
 * walks the text with a pen starting at (0, -font size). Spaces advance the pen by the height
 * value, and characters the renderer has no glyph for are skipped. Every other glyph gets a world
 * transform of scale, then pen offset, then the caller's matrix, before its buffers are sent.
 * Measure repeats the same advance arithmetic without drawing. Text must be assigned before any
 * drawing, because the text field starts out null.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public class TextModel: IDisposable {
        private SceneRenderer renderer;
        private Font font;
        private string text;
        private double spacing;
        private Rect bounds;
        private System.Windows.Media.Color color;
        private double height;
        public double scale;
        private List<List<Point3D>> contours;
        private List<Polyline3D> polylines;
        /// <summary>
        /// Pen position left over from the last DrawTransforms call; Render and RenderWithDepth use
        /// locals instead.
        /// </summary>
        private double cursorX;
        private double cursorY;
        private double advanceSpacing;

        public string Text {
            // Clears the contour and polyline lists only when the string changes, but always
            // re-measures.
            set {
                if (this.text != value) {
                    this.text = value;
                    this.contours.Clear();
                    this.polylines.Clear();
                }
                this.Measure();
            }
        }

        public double Height {
            get {
                return this.height;
            }
        }

        public double Spacing {
            get {
                return this.spacing;
            }
        }

        public System.Windows.Media.Color Color {
            set {
                this.color = value;
            }
        }

        public double Scale {
            get {
                return this.scale;
            }
        }

        public TextModel(SceneRenderer renderer, Font font) {
            this.renderer = renderer;
            this.font = font;
            bounds = System.Windows.Rect.Empty;
            // For a 30-point font, spacing is 6, the space advance (height) is 27 and the glyph
            // scale is 0.1.
            spacing = font.Size * 0.2;
            color = Colors.Red;
            this.height = font.Size * 0.9;
            this.scale = (((double) font.Size) / 300.0);
            contours = new List<List<Point3D>>();
            polylines = new List<Polyline3D>();
        }

        public virtual void Dispose() {
        }

        public GlyphRenderer GetGlyph(int ch) {
            return this.renderer.GetGlyph(font, ch, color);
        }

        public virtual void ResetTransform() {
            this.SetTransform(Matrix3D.Identity);
        }

        public virtual void SetTransform(System.Windows.Media.Media3D.Matrix3D transform) {
            this.Render(this.renderer.ToSlimMatrix(transform));
        }

        public virtual void Render(SlimDX.Matrix transform) {
            double x = 0;
            // y never changes, so every glyph sits on the same row.
            double y = -font.Size;

            renderer.RefreshViewAndMaterial();
            for (int i = 0; i < text.Length; i++) {
                if (text[i] == ' ') {
                    // A space draws nothing and moves the pen by height, not by any glyph width.
                    x += height;
                    continue;
                }

                var glyph = renderer.GetGlyph(font, text[i], color);
                if (glyph == null)
                    continue;

                if (i > 0) {
                    // The pen first shifts by a scaled value this glyph returns for the preceding
                    // character, even when that character was a space.
                    x += glyph.GetValueAt(text[i - 1]) * scale;
                }

                renderer.OnMaterialChanged();
                // A z scale of 0 flattens the glyph before the pen offset and the caller's matrix
                // are applied, so the caller's matrix acts on already positioned text.
                renderer.ScaleWorld(scale, scale, 0d);
                renderer.TranslateWorld(x, y, 0d);
                renderer.MultiplyWorld(transform);
                renderer.ApplyCameraState();

                glyph.WriteIndexBuffer();

                // With scale 0.1 and spacing 6, a glyph with ExtentX 200 moves the pen by 20 + 6 =
                // 26.
                x += glyph.ExtentX * scale + spacing;
            }

            renderer.RefreshWorldAndProjection();
        }

        public virtual void ResetMatrix() {
            this.SetTransformWithDepth(Matrix3D.Identity);
        }

        public virtual void SetTransformWithDepth(System.Windows.Media.Media3D.Matrix3D transform) {
            this.RenderWithDepth(this.renderer.ToSlimMatrix(transform));
        }

        /// <summary>
        /// Same layout as Render, except each glyph sends its buffers with UploadBuffers instead of
        /// WriteIndexBuffer.
        /// </summary>
        public virtual void RenderWithDepth(SlimDX.Matrix transform) {
            double x = 0;
            double y = -font.Size;

            renderer.RefreshViewAndMaterial();
            for (int i = 0; i < text.Length; i++) {
                if (text[i] == ' ') {
                    x += height;
                    continue;
                }

                var glyph = renderer.GetGlyph(font, text[i], color);
                if (glyph == null)
                    continue;

                if (i > 0) {
                    x += glyph.GetValueAt(text[i - 1]) * scale;
                }

                renderer.OnMaterialChanged();
                renderer.ScaleWorld(scale, scale, 0d);
                renderer.TranslateWorld(x, y, 0d);
                renderer.MultiplyWorld(transform);
                renderer.ApplyCameraState();

                glyph.UploadBuffers();

                x += glyph.ExtentX * scale + spacing;
            }

            renderer.RefreshWorldAndProjection();
        }

        public virtual void DrawMatrices(Matrix3D[] transforms, bool filled, bool translate = true) {
            SlimDX.Matrix[] matrixArray = new SlimDX.Matrix[transforms.Length];
            for (int i = 0; i < transforms.Length; i++) {
                matrixArray[i] = this.renderer.ToSlimMatrix(transforms[i]);
            }
            this.DrawTransforms(matrixArray, filled, translate);
        }

        /// <summary>
        /// transforms is indexed by character position, counting spaces and skipped glyphs. It
        /// therefore needs at least as many entries as the text has characters.
        /// </summary>
        public virtual void DrawTransforms(SlimDX.Matrix[] transforms, bool filled, bool translate = true) {
            this.cursorX = 0;
            this.cursorY = -font.Size;
            // With translate false, the pen offset and extra spacing are not applied, so each
            // glyph is placed only by its own matrix.
            this.advanceSpacing = translate ? spacing : 0;

            this.renderer.RefreshViewAndMaterial();
            for (int i = 0; i < text.Length; i++) {
                if (text[i] == ' ') {
                    this.cursorX += height;
                    continue;
                }

                var glyph = this.renderer.GetGlyph(font, text[i], color);
                if (glyph == null)
                    continue;

                if (i > 0) {
                    this.cursorX += glyph.GetValueAt(text[i - 1]) * scale;
                }

                this.renderer.OnMaterialChanged();
                this.renderer.ScaleWorld(this.scale, this.scale, 0d);
                if (translate)
                    this.renderer.TranslateWorld(this.cursorX, this.cursorY, 0d);
                this.renderer.MultiplyWorld(transforms[i]);
                this.renderer.ApplyCameraState();
                // filled picks the buffer call RenderWithDepth uses; otherwise the one Render
                // uses.
                if (filled) {
                    glyph.UploadBuffers();
                } else {
                    glyph.WriteIndexBuffer();
                }

                this.cursorX += glyph.ExtentX * this.scale + this.advanceSpacing;
            }

            this.renderer.RefreshWorldAndProjection();
        }

        /// <summary>
        /// Uses the same advance rules as the draw loops, including spacing after the last glyph.
        /// For "AB" the width is A's extent + spacing + B's value for A + B's extent + spacing, all
        /// extents scaled.
        /// </summary>
        private void Measure() {
            double x = 0;

            for (int i = 0; i < text.Length; i++) {
                if (text[i] == ' ') {
                    x += height;
                } else {
                    var glyph = renderer.GetGlyph(font, text[i], color);
                    if (glyph != null) {
                        if (i > 0) {
                            x += glyph.GetValueAt(text[i - 1]) * scale;
                        }

                        x += glyph.ExtentX * scale + spacing;
                    }
                }
            }

            // The bounds height is the full font size, not the height field.
            bounds = new Rect(0, 0, x, font.Size);
        }

        /// <summary>
        /// Returns only the scaled extent, without the spacing or preceding-character shift that
        /// the draw loops add. Spaces give height and missing glyphs give 0; index must lie inside
        /// the text.
        /// </summary>
        public double GetAdvance(int index) {
            int ch = text[index];
            if (ch == ' ')
                return height;

            var glyph = this.renderer.GetGlyph(font, ch, color);
            if (glyph != null)
                return glyph.ExtentX * scale;

            return 0;
        }
    }
}
