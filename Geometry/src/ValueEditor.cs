/*
 * The base class of the value editors. It holds the value, previous value, format, caption and
 * read-only flag, and defines virtual hooks for subclasses. Value(object) calls UpdateDisplay only
 * when it gets a different object, and IsReadOnly(bool) always calls UpdateEnabledState.
 * Subclasses call OnValueChanged after a user edit, which notifies handlers added with
 * AddValueChanged and removed lock-free with RemoveValueChanged. AttachToBorder and
 * DetachFromBorder track the Border that hosts the editor's visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PdfSharp.Drawing;

namespace Geometry
{
    public class ValueEditor : UserControl
    {
        protected PageStrip context;
        protected object value;
        protected object previousValue;
        protected string format;
        protected string caption;
        protected Grid layoutGrid;
        protected Border border;
        protected bool isReadOnly;
        /// <summary>
        /// Backing delegate for the value-changed notifications; changed only through the
        /// compare-exchange loops below.
        /// </summary>
        private EventHandler valueChanged;

        public object Value()
        {
            return value;
        }

        public void Value(object newValue)
        {
            // Compares references: boxed values are separate objects, so calling Value(true) twice
            // refreshes the display both times, and only the very same object is skipped.
            if (value != newValue)
            {
                value = newValue;
                this.UpdateDisplay();
            }
        }

        public string Caption()
        {
            return caption;
        }

        public void Caption(string newCaption)
        {
            caption = newCaption;
        }

        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        public void IsReadOnly(bool readOnly)
        {
            // Refreshes the enabled state even when the flag is unchanged.
            isReadOnly = readOnly;
            this.UpdateEnabledState();
        }

        public void AddValueChanged(EventHandler handler)
        {
            EventHandler current;
            EventHandler original;
            EventHandler combined;
            current = this.valueChanged;
            do
            {
                original = current;
                combined = (EventHandler)SlideGroup.CombineDelegates(original, handler, 271, 258);
                // Swaps in the combined delegate only if the field still holds what was read; if
                // another thread changed it in between, the loop retries with the newer value, so
                // no registration is lost.
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, combined, original);
            } while (current != original);
        }

        public void RemoveValueChanged(EventHandler handler)
        {
            EventHandler current;
            EventHandler original;
            EventHandler remaining;
            current = this.valueChanged;
            do
            {
                original = current;
                remaining = (EventHandler)XPointComparer.RemoveDelegate(original, handler, 952, 954);
                // Same retry pattern as AddValueChanged, so a removal racing with an add keeps
                // both changes.
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, remaining, original);
            } while (current != original);
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            if (this.valueChanged != null)
            {
                MillTool.InvokeEvent(this.valueChanged, this, e, 261, 277);
            }
        }

        public ValueEditor(PageStrip owner)
        {
            context = owner;
            // The "as" cast leaves layoutGrid null when the found element is missing or is not a
            // Grid.
            layoutGrid = ElementSearch.FindNamedElement(owner, StringDecoder.DecodeString4(978986560)) as Grid;
        }

        public virtual void AttachHandlers()
        {
        }

        public virtual void AttachToBorder(Border target)
        {
            border = target;
        }

        public virtual void DetachFromBorder()
        {
            if (border != null)
            {
                // Removes the editor's visual from the border before the reference is dropped; a
                // second call finds border null and does nothing.
                PackageHeader.SetDecoratorChild(border, null, 248, 242);
            }
            border = null;
        }

        public virtual void ApplyFontFamily(FontFamily fontFamily)
        {
        }

        protected virtual void UpdateDisplay()
        {
        }

        protected virtual string FormatValue()
        {
            // Types are tested in order: null, int, float, double and DateTime use the format
            // field, and everything else falls back to ToString without it. For example 3.5 goes
            // to FormatDouble, 3.5f to FormatSingle, and a long value ignores format.
            if (value == null)
            {
                return StringDecoder.DecodeString(1390533207);
            }
            if (value is int)
            {
                int intValue = (int)value;
                return Facet.FormatInt(ref intValue, format, 561, 519);
            }
            if (value is float)
            {
                float floatValue = (float)value;
                return EntryCollection.FormatSingle(ref floatValue, format, 972, 937);
            }
            if (value is double)
            {
                double doubleValue = (double)value;
                return GeometryBuilder.FormatDouble(ref doubleValue, format, 778, 808);
            }
            if (value is DateTime)
            {
                DateTime dateValue = (DateTime)value;
                // With a null format, DateTime.ToString uses the general "G" pattern.
                return dateValue.ToString(format);
            }
            return value.ToString();
        }

        public virtual void OnSizeChanged(double width, double height)
        {
        }

        public virtual void OnAttached()
        {
        }

        public virtual void OnDetached()
        {
        }

        protected virtual void UpdateEnabledState()
        {
        }

        public virtual void FocusEditor()
        {
        }

        internal static void DrawConnector(XGraphics graphics, XPen pen, XPoint start, XPoint end, int key1, int key2)
        {
            graphics.DrawLine(pen, start, end);
        }

        internal static object GetSelectedTreeItem(TreeView treeView, int key1, int key2)
        {
            return treeView.SelectedItem;
        }

        /// <summary>
        /// The edited value under the name the editors use.
        /// </summary>
        protected object currentValue
        {
            get { return this.value; }
            // Unlike Value(object), assigning here skips both the change check and UpdateDisplay,
            // so the shown state is not refreshed.
            set { this.value = value; }
        }
    }
}
