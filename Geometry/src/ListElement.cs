/*
 * An edit element that, once frozen, turns a picked line shape into an axis and fills its list
 * with each selected shape's Duplicate against that axis. Every Populate disposes and drops the
 * previous results first, so only the latest pick's copies are kept, and readiness is set only
 * when the picked shape is a line. GetChildren returns clones, so callers receive their own
 * objects while the held ones stay owned here. Release calls UpdateLayout on the held shapes. The
 * two static helpers wrap a TimeSpan comparison and an XmlWriter element write.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Windows;
using Microsoft.Win32;
using SlimDX.Direct3D9;
using System.Xml;

namespace Geometry
{
    public class ListElement : ViewElement
    {
        private List<Shape2> shapes;
        public ListElement(LayoutState layout, GeometryManager manager)
            : base(layout, manager)
        {
            this.shapes = new List<Shape2>();
        }

        /// <summary>
        /// Ignored until Freeze has run; a null or non-line pick still disposes the earlier results
        /// and leaves isReady false.
        /// </summary>
        public override void Populate(Shape2 shape)
        {
            if (this.isFrozen)
            {
                this.isReady = false;
                using (List<Shape2>.Enumerator enumerator = this.shapes.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Shape2 item = enumerator.Current;
                        item.Dispose();
                    }
                }
                this.shapes.Clear();
                if (shape != null)
                {
                    if (shape.Layout() == ShapeKind.Line)
                    {
                        // The axis runs from the picked shape's MinPoint to its MaxPoint.
                        Line2 axis = new Line2(shape.MinPoint(), shape.MaxPoint());
                        using (IEnumerator<Shape2> selection = this.scene.GetSelection().GetEnumerator())
                        {
                            while (selection.MoveNext())
                            {
                                Shape2 selected = selection.Current;
                                this.shapes.Add(selected.Duplicate(axis, false));
                            }
                        }
                        this.isReady = true;
                    }
                }
            }
        }

        public override List<Shape2> GetChildren()
        {
            List<Shape2> result = new List<Shape2>();
            using (List<Shape2>.Enumerator enumerator = this.shapes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Shape2 item = enumerator.Current;
                    result.Add((Shape2)item.Clone());
                }
            }
            return result;
        }
        public override void Release()
        {
            using (List<Shape2>.Enumerator enumerator = this.shapes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Shape2 item = enumerator.Current;
                    item.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Inclusive: equal spans return true.
        /// </summary>
        internal static bool IsTimeAtLeast(TimeSpan value, TimeSpan limit, int key1, int key2)
        {
            return value >= limit;
        }

        /// <summary>
        /// Writes one element named by name whose text content is value, escaped by the writer.
        /// </summary>
        internal static void WriteEntry(XmlWriter writer, string name, string value, int key1, int key2)
        {
            writer.WriteElementString(name, value);
        }
    }
}
