/*
 * Keeps colors, numeric values and resource handles in three parallel lists, so one index names
 * one entry across all three. AddEntry appends to each list and Clear empties each, which keeps
 * their counts equal. A caller finds an index with IndexOfColor and then reads or changes that
 * entry with GetItem, GetValue or SetValue. The static helpers each forward to a single library
 * member.
 */
using System;
using System.Windows.Media;

namespace Geometry
{
    internal sealed class ColorPalette
    {
        private System.Collections.Generic.List<ResourceHandle> handles = new System.Collections.Generic.List<ResourceHandle>();
        private System.Collections.Generic.List<System.Windows.Media.Color> colors = new System.Collections.Generic.List<System.Windows.Media.Color>();
        private System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();

        public void Clear()
        {
            this.colors.Clear();
            this.handles.Clear();
            this.values.Clear();
        }

        public bool ContainsColor(System.Windows.Media.Color color)
        {
            return colors.Contains(color);
        }

        public ResourceHandle GetItem(int index)
        {
            return this.handles[index];
        }

        public void SetValue(int index, double value)
        {
            values[index] = value;
        }

        public double GetValue(int index)
        {
            return values[index];
        }

        /// <summary>
        /// Appending to all three lists together keeps their indexes aligned. Duplicate colors are
        /// accepted, and IndexOfColor then finds only the earliest one.
        /// </summary>
        public void AddEntry(System.Windows.Media.Color color, double value, ResourceHandle handle)
        {
            this.colors.Add(color);
            this.values.Add(value);
            this.handles.Add(handle);
        }

        /// <summary>
        /// Returns -1 when the color is absent, and passing -1 on to GetItem or GetValue throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int IndexOfColor(System.Windows.Media.Color color)
        {
            return this.colors.IndexOf(color);
        }

        internal static void AttachSelectionChanged(System.Windows.Forms.ListBox listBox, System.EventHandler handler, int first, int second)
        {
            listBox.SelectedIndexChanged += handler;
        }

        internal static System.Text.StringBuilder AppendText(System.Text.StringBuilder builder, string text, int first, int second)
        {
            return builder.Append(text);
        }

        internal static void WriteValue(System.IO.BinaryWriter writer, long value, int first, int second)
        {
            writer.Write(value);
        }
    }
}
