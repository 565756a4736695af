/*
 * Holds content items whose Sort leaves the order unchanged and only raises the
 * SelectedItemsInvalidated handler with null event args.
 */
using System;

namespace Geometry
{
    [global::System.Reflection.DefaultMember("Item")]
    public partial class ContentCollection : ChangeNotifyingCollection
    {
        private EventHandler SelectedItemsInvalidatedEvent;

        public ContentCollection()
        {
        }

        public override void Sort()
        {
            if (SelectedItemsInvalidatedEvent != null) { SelectedItemsInvalidatedEvent(this, null); }
        }
    }
}
