using System.Windows.Forms;

namespace Geometry
{
    /// <summary>
    /// An outline: text drawn from the font's own outlines, with the dimensions it is cut with
    /// (width, height, depth, profile and offset; the thickness is the node's own). Files older than 2002 keep their
    /// text as outlines too. The text itself is a TextElement's; the dimensions start from the
    /// values the last finished outline left in the settings.
    /// </summary>
    public class NativeOutline : TextElement
    {
        private double width;
        private double height;
        private double depth;
        private double profile;
        private double offset;

        public NativeOutline(string name, BufferManager owner, bool register = true) : base(name, owner, register)
        {
            // The same keys CurvePathBuilder.EditSelection writes the finished outline's
            // dimensions under.
            width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046751), 0.0);
            height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401823189), 0.0);
            depth = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139920), 0.0);
            profile = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533530), 0.0);
            offset = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595648), 0.0);
        }

        // The text, under the names the outline's users give it

        public string GetText()
        {
            return IsInitialized();
        }

        public void SetText(string value)
        {
            base.Text(value);
        }

        public new string Text
        {
            set { base.Text(value); }
        }

        /// <summary>
        /// The name the outline is known by: its text.
        /// </summary>
        public string GetShapeName()
        {
            return IsInitialized();
        }

        public string GetFontFamily()
        {
            return IsRedrawPending();
        }

        public void SetFontFamily(string value)
        {
            SetName(value);
        }

        public string Font
        {
            set { SetName(value); }
        }

        public double GetFontSize()
        {
            return GetName();
        }

        public void SetFontSize(double value)
        {
            FontSize(value);
        }

        public double Size
        {
            set { FontSize(value); }
        }

        public bool GetBold()
        {
            return GetTag();
        }

        public void SetBold(bool value)
        {
            base.Bold(value);
        }

        public new bool Bold
        {
            set { base.Bold(value); }
        }

        public bool GetItalic()
        {
            return GetLayoutBounds();
        }

        public void SetItalic(bool value)
        {
            base.Italic(value);
        }

        public new bool Italic
        {
            set { base.Italic(value); }
        }

        /// <summary>
        /// True while the outline waits to be built again.
        /// </summary>
        public bool IsStale()
        {
            return IsDirty;
        }

        // The dimensions

        public double GetWidth()
        {
            return width;
        }

        public double GetHeight()
        {
            return height;
        }

        public double GetDepth()
        {
            return depth;
        }

        public double GetProfile()
        {
            return profile;
        }

        public double GetOffset()
        {
            return offset;
        }

        internal static bool IsNaN(double value, int key1, int key2)
        {
            return double.IsNaN(value);
        }

        internal static void SetHeight(Control control, int height, int key1, int key2)
        {
            control.Height = height;
        }
    }
}
