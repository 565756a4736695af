/*
 * Holds a colour stop's offset, colour, easing handle, weight, opacity and points; ToString
 * formats the offset, colour and opacity.
 */
using System.Windows.Controls.Primitives;

using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry { 
    sealed partial class ColorStop  {
        public double Offset;
        public System.Windows.Media.Color Color;
        public ResourceHandle Easing;
        public double Weight;
        public double Opacity;
        public override string ToString () {
            return CursorManager.Format(StringDecoder.DecodeString3(1540053093), this.Offset, Color, this.Opacity, 966, 971);
        }
        public PointList Details = new PointList();

        [System.Security.SecuritySafeCritical]
        static ColorStop() {
            // The static constructor runs before the class is first used, so this setup comes
            // before ToString decodes its format string.
            StringDecoder.Initialize();
        }
    }
}
