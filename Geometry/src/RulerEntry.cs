/*
 * Defines an entry that exposes a visibility flag, a width offset and a UI element through
 * getters. It also defines an event-argument class carrying one entry, and a list that holds
 * entries and two handler delegates. Handlers are combined into those delegates with a lock-free
 * retry loop, so concurrent registrations are not lost. IndexOfEntry reports an entry's position
 * in the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;


namespace Geometry
{
    public class RulerEntry
    {
        bool Animation;
        UIElement _el;
        double AnimationFactor;

        public bool GetVisible()
        {
            return Animation;
        }

        public double GetOffset()
        {
            return AnimationFactor;
        }

        public UIElement GetElement()
        {
            return _el;
        }
    }
    public class EntryEventArgs : EventArgs
    {
        public RulerEntry Entry;

        internal static void SetFocusable(System.Windows.UIElement element, bool focusable, int key1, int key2)
        {
            element.Focusable = focusable;
        }
    }

    public class EntryList
    {

        List<RulerEntry> cameras;
        EntryHandler _Render;
        EntryHandler _ParmaChanged;

        public EntryList()
        {
            cameras = new List<RulerEntry>();
        }

        public void AddHandler(EntryHandler value)
        {
            EntryHandler oldHandler;
            EntryHandler currentHandler;

            // The loop reads the field, combines in the handler, and swaps only if the field still
            // holds what was read. If another thread changed it meanwhile, CompareExchange returns
            // the newer value and the loop retries with it.
            oldHandler = _Render;
            do
            {
                currentHandler = oldHandler;
                EntryHandler newHandler = (EntryHandler)System.Delegate.Combine(currentHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange(ref _Render, newHandler, currentHandler);
            } while (oldHandler != currentHandler);
        }

        public void RemoveHandler(EntryHandler value)
        {
            EntryHandler oldHandler;
            EntryHandler currentHandler;

            // This is the same retry loop as AddHandler, aimed at the second delegate field;
            // Delegate.Combine appends the handler to it.
            oldHandler = _ParmaChanged;
            do
            {
                currentHandler = oldHandler;
                EntryHandler newHandler = (EntryHandler)System.Delegate.Combine(currentHandler, value);
                oldHandler = System.Threading.Interlocked.CompareExchange(ref _ParmaChanged, newHandler, currentHandler);
            } while (oldHandler != currentHandler);
        }

        public int IndexOfEntry(RulerEntry entry)
        {
            // Returns -1 when the entry is not in the list.
            return cameras.IndexOf(entry);
        }
    }

}
