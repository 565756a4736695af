using System;
using System.Windows;

namespace Geometry
{
    public class Connector
    {
        /// <summary>
        /// Receives the calls Propagate makes; the constructor sets it, and Propagate throws a
        /// NullReferenceException if it is null.
        /// </summary>
        public GeometryManager Host;
        private BufferSlot anchor;
        /// <summary>
        /// When set, Propagate ignores Length and passes Anchor with this instead.
        /// </summary>
        private BufferBase target;
        private int length;

        public BufferSlot Anchor
        {
            get { return this.anchor; }
            set { this.anchor = value; }
        }

        public BufferBase Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        public int Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        public Connector(GeometryManager host)
        {
            this.Host = host;
        }

        /// <summary>
        /// Chooses one of two host calls by whether Target is set: with a target it hands Host the
        /// Anchor and Target pair, without one the Anchor and Length; Anchor is passed on unchecked
        /// either way.
        /// </summary>
        public void Propagate()
        {
            if (this.Target != null)
            {
                this.Host.SetElementRange(this.Anchor, this.Target);
            }
            else
            {
                this.Host.SetTopology(this.Anchor, this.Length);
            }
        }

        /// <summary>
        /// Each helper below has the same precondition: key1 XOR key2 must equal the constant in
        /// its loop, here 56 (for example 8 and 48), or the empty loop never exits and the call
        /// hangs.
        /// </summary>
        internal static long ReadPackedLong(System.IO.BinaryReader reader, int key1, int key2)
        {
            while ((key2 ^ key1) != 56)
            {
            }
            return reader.ReadInt64();
        }

        /// <summary>
        /// Replaces every occurrence of oldChar once the keys XOR to 46.
        /// </summary>
        internal static string ReplaceChar(string text, char oldChar, char newChar, int key1, int key2)
        {
            while ((key2 ^ key1) != 46)
            {
            }
            return text.Replace(oldChar, newChar);
        }

        internal static void RotateGraphics(PdfSharp.Drawing.XGraphics graphics, double angle, int key1, int key2)
        {
            while ((key2 ^ key1) != 115)
            {
            }
            graphics.RotateTransform(angle);
        }

        internal static bool RectContains(ref Rect rect, System.Windows.Point point, int key1, int key2)
        {
            while ((key2 ^ key1) != 119)
            {
            }
            return rect.Contains(point);
        }

        internal static float DotProduct(SlimDX.Vector2 left, SlimDX.Vector2 right, int key1, int key2)
        {
            while ((key2 ^ key1) != 41)
            {
            }
            return SlimDX.Vector2.Dot(left, right);
        }

        internal static int GetRowCount(System.Windows.Controls.RowDefinitionCollection rows, int key1, int key2)
        {
            while ((key2 ^ key1) != 33)
            {
            }
            return rows.Count;
        }

        /// <summary>
        /// Same effect as assigning Anchor directly.
        /// </summary>
        public void SetAnchor(BufferSlot value)
        {
            this.Anchor = value;
        }

        /// <summary>The primitive type Propagate passes on as the topology.</summary>
        public void SetPrimitive(int value)
        {
            // The value is read only by Propagate, and only while Target is null.
            this.Length = value;
        }
    }
}
