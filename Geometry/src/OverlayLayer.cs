/*
 * Keeps a four-setting overlay layer (z-index, width, column, height) together with a list of
 * child shapes taken from the scene. The list fills on Freeze and empties on Reset. ApplyValue,
 * GetValue and GetName read and write the settings through one shared index scheme, 0 to 3, and
 * the explicit IFontProvider members pass through to them. ShowOptions opens a dialog bound to
 * this instance. The static helpers hand back a WPF or SlimDX value only when their two key
 * arguments XOR to a set constant.
 */
namespace Geometry
{
    public class OverlayLayer : ViewElement, ItemNode
    {
        /// <summary>
        /// GetChildren returns this same list object, so callers see it grow on Freeze and empty on
        /// Reset.
        /// </summary>
        private System.Collections.Generic.List<Shape2> children;
        private int zIndex, column;
        private double width, height;
        public int ZIndex { get { return zIndex; } set { zIndex = value; } }
        public int Column { get { return column; } set { column = value; } }
        public double Width { get { return width; } set { width = value; } }
        public double Height { get { return height; } set { height = value; } }

        public OverlayLayer(LayoutState layout, GeometryManager manager) : base(layout, manager)
        {
            this.children = new System.Collections.Generic.List<Shape2>();
            // ApplyValue rejects zero for zIndex and column, so zero for them comes only from here
            // or from the property setters.
            zIndex = 0; this.column = 0; width = 0; height = 0;
        }

        public override System.Collections.Generic.List<Shape2> GetChildren()
        {
            return children;
        }

        public override void Freeze()
        {
            base.Freeze();
            // The list is not cleared here, so each Freeze appends the scene's current shapes
            // after whatever the list already holds.
            children.AddRange(scene.GetShapes());
        }

        public override void Reset()
        {
            // The flags and the child list are cleared before base.Reset runs.
            isFrozen = false;
            isReady = false;
            children.Clear();
            base.Reset();
        }

        public bool ShowOptions()
        {
            var window = new OverlayWindow();
            window.LoadSource(this);
            // ShowDialog returns a nullable bool, and a null result counts as false.
            return window.ShowDialog() ?? false;
        }

        /// <summary>
        /// Each value is converted with the current field as the fallback. Int settings are kept
        /// only if the result is above zero, and double settings only if it is zero or more;
        /// anything else leaves the field unchanged. Every path, including an unknown index,
        /// returns true.
        /// </summary>
        public virtual bool ApplyValue(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // For example, a result of 3 sets zIndex to 3, while 0 or a negative result
                    // keeps the old zIndex.
                    int newZIndex = StateTracker.AbsOrSign(ValueConverter2.ToInt(value, zIndex), 0x1df, 0x1fd);
                    if (newZIndex > 0)
                    {
                        zIndex = newZIndex;
                        break;
                    }
                    return true;

                case 1:
                    double newWidth = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, width), 0x56,
                        0x4c);
                    if (newWidth >= 0)
                    {
                        width = newWidth;
                        break;
                    }
                    return true;

                case 2:
                    int newColumn = StateTracker.AbsOrSign(ValueConverter2.ToInt(value, column), 0x342, 0x360);
                    if (newColumn > 0)
                    {
                        column = newColumn;
                        break;
                    }
                    return true;

                case 3:
                    double newHeight = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, height), 0x2f3,
                        0x2e9);
                    if (newHeight >= 0)
                    {
                        height = newHeight;
                        break;
                    }
                    return true;
            }

            return true;
        }

        /// <summary>
        /// Uses the same index mapping as ApplyValue and returns a boxed value; any other index
        /// gives null.
        /// </summary>
        public virtual object GetValue(int index)
        {
            switch (index)
            {
                case 0: return zIndex;
                case 1: return width;
                case 2: return column;
                case 3: return height;
            }

            return null;
        }

        public virtual string GetName(int index)
        {
            switch (index)
            {
                // Each index gets its own label from StringDecoder.
                case 0: return StringDecoder.ResolveString2(2082973801);
                case 1: return StringDecoder.Decode(1825513517);
                case 2: return StringDecoder.ResolveString(1296867006);
                case 3: return StringDecoder.DecryptString(65597304);
            }

            // Any index outside 0 to 3 gets this fallback label.
            return StringDecoder.DecodeString(1266591437);
        }

        public virtual int GetLayerKind()
        {
            // Through IFontProvider.GetCount this 4 is reported as the count, which matches
            // indices 0 to 3.
            return 4;
        }

        public virtual bool CanMerge()
        {
            return false;
        }
        public virtual System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }
        public virtual int[] GetSizes()
        {
            return new int[] { };
        }
        public virtual int[] GetOffsets()
        {
            return new int[] { };
        }
        internal static void SetElementName(System.Windows.FrameworkElement element, string name, int key1, int key2)
        {
            // Only when key1 XOR key2 equals the given constant is the name set; otherwise the
            // element stays unchanged.
            if ((key2 ^ key1) == 0xb)
            {
                element.Name = name;
            }
        }
        internal static double GetImageHeight(System.Windows.Media.ImageSource source, int key1, int key2)
        {
            // On a key mismatch this returns 0, and the source is not read.
            return ((key2 ^ key1) == 0x63) ? (source.Height) : 0;
        }
        internal static System.Windows.IInputElement GetFocusedElement(int key1, int key2)
        {
            return ((key2 ^ key1) == 0x70) ? (System.Windows.Input.Keyboard.FocusedElement) : null;
        }
        internal static SlimDX.Direct3D9.Surface GetBackBufferSurface(SlimDX.Direct3D9.Device device, int swapChain, int backBuffer, int key1, int key2)
        {
            return ((key2 ^ key1) == 63) ? (device.GetBackBuffer(swapChain, backBuffer)) : null;
        }

        /// <summary>
        /// These forward to the public virtual methods, so a subclass override also changes the
        /// IFontProvider behaviour.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.ApplyValue(index, value); }
        string IFontProvider.GetLabel(int index) { return this.GetName(index); }
        int IFontProvider.GetCount() { return this.GetLayerKind(); }
        bool IFontProvider.IsModified() { return this.CanMerge(); }
        int[] IFontProvider.GetIndexList() { return this.GetSizes(); }
        int[] IFontProvider.FormatHelper() { return this.GetOffsets(); }
    }
}
