/*
 * Holds an ordered list of Layer3 layers and applies list-wide operations to them: bulk resets and
 * refreshes, lookups by name or z-order, combined 2D and 3D bounds, PDF drawing, and binary save
 * and load. Additions and removals made through AddItem and RemoveElement raise the added and
 * removed notifications, and ReadFrom raises the created notification for each layer it rebuilds.
 * The owner must be set through SetOwner before ReadFrom runs, because loading clears and
 * re-adopts layers through that owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using PdfSharp.Drawing;

namespace Geometry
{
	[DefaultMember("Item")]
	public partial class ElementList : List<Layer3>, IDisposable
	{
		/// <summary>
		/// Owner that ReadFrom uses to clear the list by name and to adopt each loaded layer; null
		/// until SetOwner is called.
		/// </summary>
		private CadObject owner;

		/// <summary>
		/// Delegate chains behind the three notifications; each is null while no handler is
		/// attached, and each is changed only through its Add/Remove method pair.
		/// </summary>
		private ItemsChangedHandler itemAdded;

		private ItemsChangedHandler itemCreated;

		private ItemsChangedHandler itemRemoved;

		public CadObject GetOwner()
		{
			return owner;
		}

		public void SetOwner(CadObject value)
		{
			this.owner = value;
		}

		public void ArrangeItems()
		{
			foreach (Layer3 item in this)
			{
				item.ResetPositions();
			}
		}

		public void MeasureItems()
		{
			foreach (Layer3 item in this)
			{
				item.RefreshAll();
			}
		}

		public void UpdateItems()
		{
			foreach (Layer3 item in this)
			{
				item.ResetTransforms();
			}
		}

		/// <summary>
		/// Compares names exactly and returns the first match in list order, so a later layer with
		/// a duplicate name is never found; returns null when nothing matches or the list is empty.
		/// </summary>
		public Layer3 FindElement(string name)
		{
			foreach (Layer3 item in this)
			{
				if (item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		public bool ContainsElement(string name)
		{
			foreach (Layer3 item in this)
			{
				if (item.Name == name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds nothing: it walks each layer's path nodes in list order and returns the first whose
		/// z-order equals order, or null if none does.
		/// </summary>
		public PathNode AddElement(int order)
		{
			foreach (Layer3 item in this)
			{
				foreach (PathNode item2 in item)
				{
					if (item2.GetZOrder() == order)
					{
						return item2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// An empty list yields Rect.Empty rather than the zero-sized default Rect at the origin;
		/// otherwise the first layer's bounds seed the result and each later layer's bounds are
		/// folded in through ExpandToInclude.
		/// </summary>
		public Rect GetBounds()
		{
			Rect empty = default(Rect);
			if (Count > 0)
			{
				empty = this[0].Bounds;
				for (int i = 1; i < Count; i++)
				{
					VectorExtensions.ExpandToInclude(ref empty, this[i].Bounds, 168, 234);
				}
				return empty;
			}
			return Rect.Empty;
		}

		/// <summary>
		/// Same pattern as GetBounds in 3D: an empty list gives Rect3D.Empty, else the first layer
		/// seeds the result and the rest are merged through UnionBounds.
		/// </summary>
		public Rect3D GetBounds3D()
		{
			Rect3D empty = default(Rect3D);
			if (Count > 0)
			{
				empty = this[0].Bounds3D;
				for (int i = 1; i < Count; i++)
				{
					ScriptPanel.UnionBounds(ref empty, this[i].Bounds3D, 817, 816);
				}
				return empty;
			}
			return Rect3D.Empty;
		}

		public void ResetAll()
		{
			foreach (Layer3 item in this)
			{
				item.DetachAll();
			}
		}

		public virtual void Dispose()
		{
			foreach (Layer3 item in this)
			{
				item.Dispose();
			}
		}

		/// <summary>
		/// Lock-free update: builds the combined chain from a snapshot and swaps it in only if the
		/// field still holds that snapshot; if another thread changed it meanwhile, the loop
		/// retries with the newer value, so no concurrent subscription is lost.
		/// </summary>
		public void AddItemAddedHandler(ItemsChangedHandler value)
		{
			ItemsChangedHandler eventHandler = itemAdded;
			ItemsChangedHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				ItemsChangedHandler combined = (ItemsChangedHandler)SlideGroup.CombineDelegates(eventHandler2, value, 713, 708);
				eventHandler = Interlocked.CompareExchange(ref itemAdded, combined, eventHandler2);
			}
			while (eventHandler != (object)eventHandler2);
		}

		/// <summary>
		/// Mirror of the add loop, swapping in the chain with value removed and retrying while the
		/// field keeps changing underneath.
		/// </summary>
		public void RemoveItemAddedHandler(ItemsChangedHandler value)
		{
			ItemsChangedHandler eventHandler = itemAdded;
			ItemsChangedHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				ItemsChangedHandler remaining = (ItemsChangedHandler)XPointComparer.RemoveDelegate(eventHandler2, value, 21, 23);
				eventHandler = Interlocked.CompareExchange(ref itemAdded, remaining, eventHandler2);
			}
			while (eventHandler != (object)eventHandler2);
		}

		public void AddItemCreatedHandler(ItemsChangedHandler value)
		{
			ItemsChangedHandler eventHandler = itemCreated;
			ItemsChangedHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				ItemsChangedHandler combined = (ItemsChangedHandler)SlideGroup.CombineDelegates(eventHandler2, value, 304, 317);
				eventHandler = Interlocked.CompareExchange(ref itemCreated, combined, eventHandler2);
			}
			while (eventHandler != (object)eventHandler2);
		}

		public void RemoveItemCreatedHandler(ItemsChangedHandler value)
		{
			ItemsChangedHandler eventHandler = itemCreated;
			ItemsChangedHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				ItemsChangedHandler remaining = (ItemsChangedHandler)XPointComparer.RemoveDelegate(eventHandler2, value, 614, 612);
				eventHandler = Interlocked.CompareExchange(ref itemCreated, remaining, eventHandler2);
			}
			while (eventHandler != (object)eventHandler2);
		}

		public void AddItemRemovedHandler(ItemsChangedHandler value)
		{
			ItemsChangedHandler eventHandler = itemRemoved;
			ItemsChangedHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				ItemsChangedHandler combined = (ItemsChangedHandler)SlideGroup.CombineDelegates(eventHandler2, value, 714, 711);
				eventHandler = Interlocked.CompareExchange(ref itemRemoved, combined, eventHandler2);
			}
			while (eventHandler != (object)eventHandler2);
		}

		public void RemoveItemRemovedHandler(ItemsChangedHandler value)
		{
			ItemsChangedHandler eventHandler = itemRemoved;
			ItemsChangedHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				ItemsChangedHandler remaining = (ItemsChangedHandler)XPointComparer.RemoveDelegate(eventHandler2, value, 415, 413);
				eventHandler = Interlocked.CompareExchange(ref itemRemoved, remaining, eventHandler2);
			}
			while (eventHandler != (object)eventHandler2);
		}

		/// <summary>
		/// Handlers receive this list as sender and the affected layer.
		/// </summary>
		protected virtual void OnItemAdded(Layer3 item)
		{
			if (itemAdded != null)
			{
				itemAdded(this, item);
			}
		}

		protected virtual void OnItemCreated(Layer3 item)
		{
			if (itemCreated != null)
			{
				itemCreated(this, item);
			}
		}

		protected virtual void OnItemRemoved(Layer3 item)
		{
			if (itemRemoved != null)
			{
				itemRemoved(this, item);
			}
		}

		/// <summary>
		/// The layer is already in the list when handlers run, so they can find it with
		/// FindElement.
		/// </summary>
		public void AddItem(Layer3 item)
		{
			Add(item);
			OnItemAdded(item);
		}

		/// <summary>
		/// The removed notification is raised even when the layer was not in the list and Remove
		/// changed nothing.
		/// </summary>
		public void RemoveElement(Layer3 item)
		{
			Remove(item);
			OnItemRemoved(item);
		}

		/// <summary>
		/// Starts from a fixed prefix and appends each layer name followed by a separator, in list
		/// order.
		/// </summary>
		public override string ToString()
		{
			string text = StringDecoder.DecodeString(1390533207);
			foreach (Layer3 item in this)
			{
				text = ShapeBody.JoinThree(text, item.Name, StringDecoder.DecodeString(1390533497), 953, 961);
			}
			return text;
		}

		public void ReadFrom(BinaryReader reader, Document2 document)
		{
			// Terminates only because each SelectNamedItem call takes the first layer out of this
			// list; the list must be empty before loading.
			while (Count > 0)
			{
				owner.SelectNamedItem(this[0].Name);
			}
			int layerCount = MainWindow2.ReadInt(reader, 500, 478);
			for (int i = 0; i < layerCount; i++)
			{
				// The created notification fires before the layer's data is read, so handlers see
				// a fresh, unloaded layer.
				Layer3 layer = new Layer3(owner, StringDecoder.DecryptString2(920046895));
				OnItemCreated(layer);
				layer.ReadFrom(reader, document);
				// The layer is handed to the owner rather than added here, and reattached only
				// after its data is in place.
				owner.AdoptItem(layer);
				layer.ReattachAll();
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			// The count is written first because ReadFrom reads it to know how many layers follow.
			writer.Write(Count);
			foreach (Layer3 item in this)
			{
				item.WriteTo(writer);
			}
		}

		/// <summary>
		/// Layers are drawn in list order with the same scale and area passed to each.
		/// </summary>
		public void Draw(XGraphics graphics, double scale, Rect area)
		{
			foreach (Layer3 item in this)
			{
				item.Draw(graphics, scale, area);
			}
		}

		internal static int GetControlWidth(System.Windows.Forms.Control control, int check1, int check2)
		{
			return control.Width;
		}

		internal static StringBuilder AppendText(StringBuilder builder, string text, int check1, int check2)
		{
			return builder.Append(text);
		}

		internal static Point GetBottomRight(ref Rect rect, int check1, int check2)
		{
			return rect.BottomRight;
		}

		internal static object GetTimerTag(DispatcherTimer timer, int check1, int check2)
		{
			return timer.Tag;
		}
	}
}
