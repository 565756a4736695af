/*
 * Base for the per-cell editors of a track view. It holds the current value as an untyped object,
 * along with a lock flag and a host border, and defines virtual hooks that subclasses override to
 * build and redraw their control. SetValue stores a value and calls RefreshDisplay, subclasses
 * raise ValueChanged through OnValueChanged when the user edits, and SetIsLocked calls
 * UpdateEnabledState. SetContainer places the control in a border and ClearContainer detaches it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Geometry
{
    public class ValueEditorBase : System.Windows.Controls.UserControl
    {
        protected TrackView page;
        protected object propertyTagValue;
        protected object oldValue;
        protected string formatString = null;
        protected string textFormat = null;
        protected bool isLocked = false;
        protected System.Windows.Controls.Grid rootGrid = null;
        protected System.Windows.Controls.Border containerBorder = null;

        public object GetValue()
        {
            return propertyTagValue;
        }

        public void SetValue(object value)
        {
            // This compares references, so a newly boxed number equal to the stored one still
            // counts as different and triggers a refresh.
            if (propertyTagValue != value)
            {
                propertyTagValue = value;
                RefreshDisplay();
            }
        }

        public string GetTextFormat() { return textFormat; }

        public void SetTextFormat(string value) { textFormat = value; }

        public bool GetIsLocked()
        {
            return isLocked;
        }

        public void SetIsLocked(bool value)
        {
            isLocked = value;
            UpdateEnabledState();
        }

        private EventHandler m_ValueChangedHandler;

        public void AddValueChanged(EventHandler value)
        {
            // Lock-free subscribe: combine the new handler with the current list and swap the
            // result in only if no other thread changed the field meanwhile; otherwise retry with
            // the list that thread stored.
            EventHandler valueChangedHandler = m_ValueChangedHandler;
            EventHandler eventHandler;
            do
            {
                eventHandler = valueChangedHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                valueChangedHandler = Interlocked.CompareExchange(ref m_ValueChangedHandler, value2, eventHandler);
            } while (valueChangedHandler != eventHandler);
        }

        public void RemoveValueChanged(EventHandler value)
        {
            EventHandler valueChangedHandler = m_ValueChangedHandler;
            EventHandler eventHandler;
            do
            {
                eventHandler = valueChangedHandler;
                // Removing a handler that is not subscribed leaves the list unchanged.
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                valueChangedHandler = Interlocked.CompareExchange(ref m_ValueChangedHandler, value2, eventHandler);
            } while (valueChangedHandler != eventHandler);
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            // The field is null when nobody is subscribed, and then nothing is raised.
            m_ValueChangedHandler?.Invoke(this, e);
        }

        public ValueEditorBase(TrackView trackView)
        {
            page = trackView;
            // This is null if the template has no element named PART_Grid or if that element is
            // not a Grid.
            rootGrid = trackView.Template.FindName("PART_Grid", trackView) as Grid;
        }

        public virtual void BuildLayout()
        {
        }

        public virtual void SetContainer(Border border)
        {
            containerBorder = border;
        }

        public virtual void ClearContainer()
        {
            if (containerBorder != null)
            {
                // A WPF element can have only one parent, so the child is detached before the
                // editor's control can be placed in another border.
                containerBorder.Child = null;
                containerBorder = null;
            }
        }

        public virtual void ApplyFontFamily(FontFamily fontFamily) { }

        protected virtual void RefreshDisplay()
        {
        }

        protected virtual string FormatValue()
        {
            // A null value formats as an empty string. The typed branches apply formatString, so
            // int 7 with "D3" gives "007", and a null formatString gives the general format.
            if (propertyTagValue == null)
            {
                return string.Empty;
            }
            if (propertyTagValue is int)
            {
                return ((int)propertyTagValue).ToString(formatString);
            }
            if (propertyTagValue is float)
            {
                return ((float)propertyTagValue).ToString(formatString);
            }
            if (propertyTagValue is double)
            {
                return ((double)propertyTagValue).ToString(formatString);
            }
            if (propertyTagValue is DateTime)
            {
                return ((DateTime)propertyTagValue).ToString(formatString);
            }
            return propertyTagValue.ToString();
        }

        public virtual void ApplySize(double width, double height)
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void Validate()
        {
        }

        protected virtual void UpdateEnabledState()
        {
        }
    
        /// <summary>
        /// Helpers the obfuscator moved into this class; the two trailing ints are ignored.
        /// </summary>
        internal static int ReadInt32(byte[] bytes, int index, int key1, int key2)
        {
            // Reads four bytes starting at index in the machine's byte order and throws if fewer
            // than four bytes remain.
            return BitConverter.ToInt32(bytes, index);
        }

        internal static void WriteElementStart(System.Xml.XmlWriter writer, string name, int key1, int key2)
        {
            // The caller must close this element with a matching WriteEndElement.
            writer.WriteStartElement(name);
        }
    }
}
