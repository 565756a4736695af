/*
 * Event data that carries either one drawing item with its owning group and a ready flag, or a
 * whole list of items. Each public constructor fills only its own fields and leaves the others
 * null, so a handler must read the getters that match the constructor used.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class ArcEventArgs : EventArgs
    {
        private ShapeGroup2 context;
        private DrawingItem element;
        private List<DrawingItem> elements;
        public bool IsReady;

        public DrawingItem GetElement()
        {
            return this.element;
        }

        public void SetElement(DrawingItem element)
        {
            this.element = element;
        }

        public ShapeGroup2 GetContext()
        {
            return this.context;
        }

        public void SetContext(ShapeGroup2 context)
        {
            this.context = context;
        }

        public List<DrawingItem> GetElements()
        {
            return this.elements;
        }

        public void SetElements(List<DrawingItem> elements)
        {
            this.elements = elements;
        }

        /// <summary>
        /// IsReady defaults to false, and this is the only constructor that can set it.
        /// </summary>
        public ArcEventArgs(ShapeGroup2 context, DrawingItem element, bool isReady = false)
        {
            this.SetElement(element);
            this.SetContext(context);
            this.IsReady = isReady;
        }

        /// <summary>
        /// For EntityEventArgs, version A's form, which carries its shapes in its own members.
        /// </summary>
        protected ArcEventArgs()
        {
        }

        /// <summary>
        /// Leaves the single element and the context null, so GetElement and GetContext return null
        /// for lists.
        /// </summary>
        public ArcEventArgs(List<DrawingItem> elements)
        {
            this.SetElements(elements);
        }

        internal static System.Windows.Controls.ColumnDefinition GetColumn(System.Windows.Controls.ColumnDefinitionCollection columns, int index, int key1, int key2)
        {
            return columns[index];
        }

        /// <summary>
        /// A start equal to the text's length gives an empty string, and a larger start throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string SubstringFrom(string text, int start, int key1, int key2)
        {
            return text.Substring(start);
        }
    }
}
