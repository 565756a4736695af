/*
 * Holds a name and a text value, and raises PropertyChanged when the value changes. The name is
 * fixed at construction after passing through PathHelper2.Normalize. Small static helpers forward
 * WPF and SlimDX calls and return their results.
 */
namespace Geometry
{
    using System.ComponentModel;

    public class NamedValue : INotifyPropertyChanged
    {
        private string name;

        private string valueText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public string Value
        {
            get
            {
                return this.valueText;
            }

            set
            {
                // The field is written and the event raised only when Gauge.NotEquals reports a
                // difference, so assigning the same value again notifies no one.
                if (Gauge.NotEquals(this.valueText, value, 100, 12))
                {
                    this.valueText = value;
                    OnPropertyChanged(StringDecoder.DecodeString4(1467998964));
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is invoked.
            if (PropertyChanged != null)
            {
                ExtrudedSolid.InvokePropertyChanged(PropertyChanged, this, new PropertyChangedEventArgs(propertyName), 146, 202);
            }
        }

        /// <summary>
        /// Name and value stay null, and since Name has no setter it stays null for this instance.
        /// </summary>
        public NamedValue()
        {
        }

        public NamedValue(string name, string value)
        {
            this.name = PathHelper2.Normalize(name);
            this.valueText = value;
        }

        internal static void InvalidateElement(System.Windows.UIElement element, int key1, int key2)
        {
            element.InvalidateVisual();
        }

        internal static System.Windows.WindowStyle GetWindowStyle(System.Windows.Window window, int key1, int key2)
        {
            return window.WindowStyle;
        }

        /// <summary>
        /// Returns the Result of DrawPrimitives for the given primitive type, start vertex and
        /// primitive count.
        /// </summary>
        internal static SlimDX.Result RenderPrimitives(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.PrimitiveType primitiveType, int startVertex, int primitiveCount, int key1, int key2)
        {
            return device.DrawPrimitives(primitiveType, startVertex, primitiveCount);
        }

        internal static SlimDX.Result ScaleMatrix(SlimDX.Direct3D9.MatrixStack stack, float x, float y, float z, int key1, int key2)
        {
            // Returns the Result of scaling the matrix stack by x, y and z.
            return stack.Scale(x, y, z);
        }
    }
}
