using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// What a tool or view reports back: the prompt and input fields to show, the values typed,
    /// and which parts of the drawing changed.
    /// </summary>
    public class Hit : EventArgs
    {
        public object Value { get; set; }

        public bool Visible { get; set; }

        public bool IsEditable { get; set; }

        public bool Partial { get; set; }

        public string Text { get; set; }

        public bool Enabled { get; set; }

        public bool ShowValue { get; set; }

        public PathNode Element { get; set; }

        public string Label { get; set; }

        public string Message { get; set; }

        public string Hint { get; set; }

        public bool CanSelect { get; set; }

        public bool ShowAxis { get; set; }

        public bool Success { get; set; }

        public bool Handled { get; set; }

        public bool HasMessage { get; set; }

        public string HostText { get; set; }

        public bool ShowHost { get; set; }

        public object FirstValue { get; set; }

        public object SecondValue { get; set; }

        public string FirstCaption { get; set; }

        public string SecondCaption { get; set; }

        public string Caption { get; set; }

        public object Detail { get; set; }

        public string DetailLabel { get; set; }

        public string Title { get; set; }

        public bool Closable { get; set; }

        public object Resource { get; set; }

        public double Size { get; set; }

        public bool Snap { get; set; }

        public object Format { get; set; }

        public double Height { get; set; }

        public bool Horizontal { get; set; }

        public bool ShowLabel { get; set; }

        public bool Filled { get; set; }

        public bool Show { get; set; }

        public bool ShowAll { get; set; }

        public bool ShowIsometric { get; set; }

        public bool ShowFront { get; set; }

        public bool ShowSide { get; set; }

        public bool ShowTop { get; set; }

        public bool ShowReset { get; set; }

        public bool ShowX { get; set; }

        public bool ShowY { get; set; }

        public bool ShowZ { get; set; }

        public bool SliderOnly { get; set; }

        public bool Deselect { get; set; }

        public bool Refresh { get; set; }

        public bool UpdateStatus { get; set; }

        public bool UpdateProgress { get; set; }

        public string StatusText { get; set; }

        public string Name { get; set; }

        public bool LayoutChanged { get; set; }

        public bool StyleChanged { get; set; }

        public bool ContentChanged { get; set; }

        public bool GeometryChanged { get; set; }

        public bool SelectionChanged { get; set; }

        public bool AppearanceChanged { get; set; }

        public string help { get; set; }

        public bool needKeyboard { get; set; }

        public object Prompt { get; set; }

        public bool Ⴃ { get; set; }

        internal static double GetM14(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M14;
        }
    }
}
