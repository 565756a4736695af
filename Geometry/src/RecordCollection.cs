/*
 * Keeps an ordered list of Toolpath records, ties each one to a DrawingDocument owner, and
 * notifies subscribers when records go through AddRecord or RemoveRecord. Name lookups scan the
 * list in order. Serialize writes a count and then each record. Deserialize first empties the
 * collection through the Store, then reads the records back and hands each one to the Store, so
 * Store must be set before Deserialize is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class RecordCollection : List<Toolpath>
    {
        /// <summary>
        /// The collection's added and removed handlers take the record itself.
        /// </summary>
        public delegate void ItemEventHandler(object sender, Toolpath record);

        private Document2 store;
        private DrawingDocument owner;
        /// <summary>
        /// Multicast delegates that only grow, through the compare-and-swap loops in SubscribeAdded
        /// and SubscribeRemoved.
        /// </summary>
        private ItemEventHandler itemAdded;
        private ItemEventHandler itemRemoved;

        public DrawingDocument Owner
        {
            set
            {
                // Records already in the list are updated here, and AddRecord stamps the owner on
                // records added later.
                owner = value;
                foreach (Toolpath record in this)
                {
                    record.Machine = value;
                }
            }
        }

        public Document2 Store
        {
            set
            {
                store = value;
            }
        }

        public Toolpath this[string name]
        {
            get
            {
                foreach (Toolpath record in this)
                {
                    // Returns the first record whose name matches, or null when none does, so
                    // duplicate names hide every match after the first.
                    if (ArcSegment.StringsEqual(record.Name, name, 1017, 907))
                    {
                        return record;
                    }
                }
                return null;
            }
        }

        public bool HasKey(string name)
        {
            foreach (Toolpath record in this)
            {
                if (ArcSegment.StringsEqual(record.Name, name, 467, 417))
                {
                    return true;
                }
            }
            return false;
        }

        public void SubscribeAdded(ItemEventHandler handler)
        {
            ItemEventHandler current = itemAdded;
            ItemEventHandler original;
            // If another thread changes the field between the read and the exchange,
            // CompareExchange returns the newer delegate and the combine is retried, so no
            // concurrent subscription is lost.
            do
            {
                original = current;
                ItemEventHandler combined = (ItemEventHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref itemAdded, combined, original);
            }
            while (current != original);
        }

        public void SubscribeRemoved(ItemEventHandler handler)
        {
            ItemEventHandler current = itemRemoved;
            ItemEventHandler original;
            do
            {
                original = current;
                ItemEventHandler combined = (ItemEventHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref itemRemoved, combined, original);
            }
            while (current != original);
        }

        protected virtual void OnItemAdded(Toolpath record)
        {
            // Raises the event only when at least one handler has subscribed.
            if (itemAdded != null)
            {
                itemAdded(this, record);
            }
        }

        protected virtual void OnItemRemoved(Toolpath record)
        {
            if (itemRemoved != null)
            {
                itemRemoved(this, record);
            }
        }

        public void AddRecord(Toolpath record)
        {
            // The owner is assigned before the Add and the event, so handlers receive a record
            // already tied to the current owner.
            record.Machine = owner;
            Add(record);
            OnItemAdded(record);
        }

        public void RemoveRecord(Toolpath record)
        {
            Remove(record);
            record.DisposeItems();
            record.Dispose();
            // Handlers receive the record after it has been removed and disposed.
            OnItemRemoved(record);
        }

        public override string ToString()
        {
            string text = "FigCollection.ႼႥ";
            foreach (Toolpath record in this)
            {
                // Starts from the fixed prefix and folds in each record's Name, with a space as
                // the separator.
                text = SplineShape.SelectString(text, record.Name, " ", 18, 105);
            }
            return text;
        }

        public void ReleaseAll()
        {
            foreach (Toolpath record in this)
            {
                record.Recalculate();
            }
            // All Recalculate calls finish before the first ResetItems call.
            foreach (Toolpath record in this)
            {
                record.ResetItems();
            }
        }

        public void Deserialize(BinaryReader reader, DrawingDocument document)
        {
            // This loop relies on each OpenPage call shrinking this collection, and it ends only
            // when Count reaches zero.
            while (Count > 0)
            {
                store.OpenPage(this[0].Name);
            }

            owner = document;
            int count = Polyline3D.ReadInteger(reader, 909, 921);
            for (int i = 0; i < count; i++)
            {
                Toolpath record = new Toolpath(store, "FigCollection.ႼႥ");
                record.Read(reader, document);
                // Records read here reach the Store through AddPage rather than AddRecord, so no
                // ItemAdded event is raised from this collection.
                store.AddPage(record);
                record.RaiseItemsAdded();
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            // The count comes first, and Deserialize reads it back before the records, which
            // follow in list order.
            PrioritizedPlacement.WriteInt(writer, Count, 237, 162);
            foreach (Toolpath record in this)
            {
                record.Write(writer);
            }
        }

        internal static IEnumerator EnumerateCollection(CollectionBase collection, int key1, int key2)
        {
            return collection.GetEnumerator();
        }

        internal static void AttachLoaded(FrameworkElement element, RoutedEventHandler handler, int key1, int key2)
        {
            element.Loaded += handler;
        }

        internal static double GetLengthSquared(ref Vector3D vector, int key1, int key2)
        {
            return vector.LengthSquared;
        }

        internal static int GetWheelDelta(MouseWheelEventArgs args, int key1, int key2)
        {
            return args.Delta;
        }
    }
}
