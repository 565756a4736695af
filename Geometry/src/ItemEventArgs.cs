/*
 * Carries one arbitrary object as the payload of an event notification.
 */
using System;

namespace Geometry {
    public class ItemEventArgs : EventArgs {
        public object Item;
    }
}
