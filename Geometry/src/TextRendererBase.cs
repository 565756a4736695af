/*
 * Base for drawing text. It stores a font, the renderer, a transform, a layer and an enabled flag,
 * and leaves measuring and drawing to virtual methods whose base versions do nothing or return an
 * empty Rect. Two static helpers pick a matrix component from a pair of keys and replace
 * substrings.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class TextRendererBase : IDisposable
    {
        protected System.Drawing.Font font;

        protected SceneRenderer context;

        protected Matrix3D transform;

        protected int layer;

        private bool isEnabled;

        public Matrix3D Transform
        {
            set
            {
                transform = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        public int Layer
        {
            get
            {
                return layer;
            }
            set
            {
                layer = value;
            }
        }

        public TextRendererBase(SceneRenderer context, System.Drawing.Font font)
        {
            this.font = font;
            this.context = context;
            // New instances start with an identity transform, enabled, on layer 0.
            transform = Matrix3D.Identity;
            IsEnabled = true;
            layer = 0;
        }

        public virtual void Dispose()
        {
        }

        public virtual Rect MeasureText(string text)
        {
            return default(Rect);
        }

        public void DrawText(string text, System.Windows.Media.Color color, Point3D point)
        {
            // Only X and Y are passed on, and the point's Z is ignored.
            DrawText(text, color, point.X, point.Y);
        }

        public virtual void DrawText(string text, System.Windows.Media.Color color, double x, double y)
        {
        }

        /// <summary>
        /// A component of the matrix chosen by the keys: M23, M34, OffsetX (M41) or M31.
        /// </summary>
        internal static double GetMatrixComponent(ref System.Windows.Media.Media3D.Matrix3D matrix, int key1, int key2)
        {
            // The keys are combined with XOR, so their order does not matter. For example, keys 1
            // and 8 give 9 and select M23, and any result other than 9, 11 or 12 falls through to
            // M31.
            if ((key1 ^ key2) == 9)
            {
                return matrix.M23;
            }
            if ((key1 ^ key2) == 11)
            {
                return matrix.M34;
            }
            if ((key1 ^ key2) == 12)
            {
                return matrix.OffsetX;
            }
            return matrix.M31;
        }

        internal static string ReplaceText(string text, string oldValue, string newValue, int key1, int key2)
        {
            // Replaces every occurrence of oldValue with newValue using string.Replace.
            return text.Replace(oldValue, newValue);
        }
    }
}
