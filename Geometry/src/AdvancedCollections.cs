/*
 * Provides an array-slicing helper, a hit-test wrapper and a CollectionBase list that raises
 * change handlers around every insert, remove and replace. Each pre-hook raises its handler before
 * the base hook runs, and each completion hook raises its handler after the base hook runs, so
 * listeners can react both before and after a change. Two subclasses implement Sort by taking a
 * snapshot with ToArray, sorting it with a comparer, clearing the list and re-adding every item
 * through CopyTo. As a result, a sort shows up to listeners as a series of insert notifications.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Geometry
{

    public static class GetTextWidth
    {
        /// <summary>
        /// Copies count elements starting at first into a new array of the same element type. For
        /// example, first 1 and count 2 on a four-element array yields its second and third
        /// elements. Array.Copy throws if the range runs past the end.
        /// </summary>
        public static Array Slice(this Array array, int first, int count)
        {
            Type elementType = array.GetType().GetElementType();
            Array slice = Array.CreateInstance(elementType, count);
            Array.Copy(array, first, slice, 0, count);

            return slice;
        }

        /// <summary>
        /// Returns the top-most hit that VisualTreeHelper.HitTest finds at point, measured in
        /// reference's coordinates.
        /// </summary>
        internal static System.Windows.Media.HitTestResult HitTestVisual(System.Windows.Media.Visual reference, System.Windows.Point point, int key1, int key2)
        {
            return System.Windows.Media.VisualTreeHelper.HitTest(reference, point);
        }
    }

    public partial class ChangeNotifyingCollection : CollectionBase
    {
        public ChangeNotifyingCollection()
        {
        }

        protected override void OnInsert(int index, Object value)
        {
            // Raised before base.OnInsert, so handlers see the item before it enters the list.
            if (InsertingEvent != null) { InsertingEvent(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, value)); }
            base.OnInsert(index, value);
        }

        protected override void OnInsertComplete(int index, Object value)
        { base.OnInsertComplete(index, value);
            if (InsertedEvent != null) { InsertedEvent(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, value)); }
        }

        protected override void OnRemove(int index, Object value)
        {
            if (RemovingEvent != null) { RemovingEvent(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, value)); }
            base.OnRemove(index, value);
        }

        protected override void OnRemoveComplete(int index, Object value)
        {
            base.OnRemoveComplete(index, value);
            if (RemovedEvent != null) { RemovedEvent(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, value)); }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            // Replacements are reported as Refresh and carry only the new value, so handlers do
            // not receive the old one.
            if (ChangingEvent != null) { ChangingEvent(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, newValue)); }
            base.OnSet(index, oldValue, newValue);
        }

        protected override void OnSetComplete(int index, Object oldValue, Object newValue)
        { base.OnSetComplete(index, oldValue, newValue);
            if (ChangedEvent != null) { ChangedEvent(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, newValue)); }
        }


        /// <summary>
        /// While true, Add rejects values the list already contains. Add is the only member that
        /// reads it.
        /// </summary>
        private bool _isSorted = false;
        private CollectionChangeEventHandler InsertingEvent;
        private CollectionChangeEventHandler InsertedEvent;
        private CollectionChangeEventHandler RemovingEvent;
        private CollectionChangeEventHandler RemovedEvent;
        private CollectionChangeEventHandler ChangingEvent;
        private CollectionChangeEventHandler ChangedEvent;
        /// <summary>
        /// Returns the new index, or -1 when _isSorted is set and an equal value (by Equals) is
        /// already present.
        /// </summary>
        public virtual Int32 Add(Object value)
        {
            if (_isSorted)
            {
                if ( List.Contains(value) ) { return -1; }
                else { return List.Add(value); }
            }
            else
            {
                return List.Add(value);
            }
        }

        /// <summary>
        /// Appends each element through Add, so per-item insert handlers fire and the duplicate
        /// check applies. A null element is added as an empty string instead. The lock on List is
        /// held for the whole loop.
        /// </summary>
        public void CopyTo(System.Array values)
        {
            lock (List)
            {
                foreach (object value in values)
                {
                    if(value == null) { Add( "" ); }
                    else Add(value);
                }
            }
        }

        /// <summary>
        /// Does nothing here; the sorting subclasses override it and call it first.
        /// </summary>
        public virtual void Sort() { }
        public override String ToString()
        {
            String result = "SortedStringList(";
            foreach (object o in this)
            {
                result += o.ToString();
            }
            if (result == ",") { return "[Empty String List]"; }
            return result;
        }

        public System.Array ToArray()
        {
            // The returned array is a snapshot, so later changes to the collection do not alter
            // it.
            Object[] items = new Object[List.Count];

            for (int i = 0; i < items.Length; i++)
            {
                items[i] = List[i];
            }

            return items;
        }
    }

    [System.Reflection.DefaultMember("Item")]
    public class SortableCollection : ChangeNotifyingCollection
    {
        public SortableCollection()
        {
        }

        public override void Sort()
        {
            base.Sort();
            if (List.Count <= 1) return;
            System.Array arr = ToArray();
            // Orders strings ignoring case, so "b", "A" becomes "A", "b".
            Array.Sort( arr, new CaseInsensitiveComparer() );
            // Clear runs CollectionBase's clear hooks, which this class does not override, so no
            // Removed handlers fire. CopyTo then raises one Inserted notification per item, in
            // sorted order.
            this.Clear();
            CopyTo(arr);
        }
    }

    [System.Reflection.DefaultMember("Item")]
    public partial class SortedCollection : ChangeNotifyingCollection
    {
        public SortedCollection()
        {
        }

        public override void Sort()
        {
            base.Sort();
            if (List.Count <= 1) return;
            System.Array arr = ToArray();
            // Every element must box the same numeric type for NumericComparer to order it.
            Array.Sort(arr, new NumericComparer());
            this.Clear();
            CopyTo(arr);
        }
    }
}
