/*
 * Stores labeled items in an untyped list and copies the collection by cloning each item; static
 * helpers forward to PDFsharp units, AvalonEdit highlighting and WPF drag events.
 */
using System;
using System.Collections;
using System.Windows;
using PdfSharp.Drawing;
using ICSharpCode.AvalonEdit.Highlighting;


namespace Geometry {
    [System.Reflection.DefaultMember("Item")]
    public class ItemCollection2 : LabeledItem {
        public ItemCollection2()
            : base("Base Collection", "XCadObjectCollection") {
            Items = new ArrayList();
        }

        /// <summary>
        /// Each item's own Clone is called, so the copy holds new item objects in the same order.
        /// </summary>
        public override object Clone() {
            ItemCollection2 collection = new ItemCollection2();
            for (int index = 0; index < Items.Count; index++) {
                collection.Add((LabeledItem)GetItem(index).Clone());
            }
            return collection;
        }

        public void Add(LabeledItem pCadObj) {
            Items.Add(pCadObj);
        }

        /// <summary>
        /// An index at or past Count yields null; a negative index reaches ArrayList and throws.
        /// </summary>
        public LabeledItem GetItem(int Index) {
            if (Index < Items.Count) {
                return (LabeledItem)Items[Index];
            } else {
                return null;
            }
        }

        internal static XUnit MillimetersToXUnit(double pValue, int key1, int key2) {
            return XUnit.FromMillimeter(pValue);
        }

        internal static HighlightingManager GetHighlightingManager(int key1, int key2) {
            return HighlightingManager.Instance;
        }

        /// <summary>
        /// The handler is added, so attaching twice runs it twice per drag-over.
        /// </summary>
        internal static void AttachDragOver(UIElement pE, DragEventHandler cb, int key1, int key2) {
            pE.DragOver += cb;
        }

        protected ArrayList Items;
    }
}
