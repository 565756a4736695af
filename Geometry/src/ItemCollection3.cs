/*
 * Keeps an ordered list of drill operation lists tied to one document and a page manager, and
 * notifies subscribers when items are registered or unregistered. SetContext and Register give
 * each item the current document through Settings. Save writes a count followed by each item, and
 * Load reads that layout back. For each item it reads, Load builds the item and hands it to the
 * page manager. SetStore must be called before Load, because Load uses the page manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using PdfSharp.Drawing;

namespace Geometry
{
	public class ItemCollection3 : List<DrillOperationList>
	{
		private PageManager pageManager;

		private DrillDocument document;

		private PageHandler itemAdded;

		private PageHandler itemRemoved;

		public void SetContext(DrillDocument value)
		{
			document = value;
			foreach (DrillOperationList item in this)
				item.Settings(value);
		}

		public void SetStore(PageManager value)
		{
			this.pageManager = value;
		}

		/// <summary>
		/// Returns the first item whose Name matches according to MeshBuilder.StringEquals, or null
		/// when no item matches or the list is empty.
		/// </summary>
		public DrillOperationList this[string name]
		{
			get
			{
				DrillOperationList found = default(DrillOperationList);
				foreach (DrillOperationList item in this)
				{
					if (MeshBuilder.StringEquals(item.Name(), name, 672, 651))
					{
						found = item;
						return found;
					}
				}
				return null;
			}
		}

		public bool ContainsName(string name)
		{
			bool found = default(bool);
			foreach (DrillOperationList item in this)
			{
				if (MeshBuilder.StringEquals(item.Name(), name, 280, 307))
				{
					found = true;
					return found;
				}
			}
			return false;
		}

		/// <summary>
		/// Combines the handler with a snapshot of the field and retries CompareExchange until no
		/// other thread changed the field in between, so concurrent subscriptions are not lost.
		/// </summary>
		public void AddItemAdded(PageHandler handler)
		{
			PageHandler current = itemAdded;
			PageHandler previous;
			do
			{
				previous = current;
				PageHandler combined = (PageHandler) Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref itemAdded, combined, previous);
			} while (current != previous);
		}

		public void AddItemRemoved(PageHandler handler)
		{
			PageHandler current = itemRemoved;
			PageHandler previous;
			do
			{
				previous = current;
				PageHandler combined = (PageHandler) Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref itemRemoved, combined, previous);
			} while (current != previous);
		}

		/// <summary>
		/// With no subscribers the field is null, and nothing is raised.
		/// </summary>
		protected virtual void OnItemAdded(DrillOperationList item)
		{
			if (itemAdded != null)
				itemAdded(this, item);
		}

		protected virtual void DelegateHelper(DrillOperationList item)
		{
			if (itemRemoved != null)
				itemRemoved(this, item);
		}

		public void Register(DrillOperationList item)
		{
			// The document is applied before adding, so handlers receive an item that is already
			// configured.
			item.Settings(document);
			Add(item);
			OnItemAdded(item);
		}

		public void Unregister(DrillOperationList item)
		{
			// Subscribers are notified last, after the item is removed and disposed.
			Remove(item);
			item.ClearOperations();
			item.Dispose();
			DelegateHelper(item);
		}

		public override string ToString()
		{
			string text = "";
			foreach (DrillOperationList item in this)
				text = text + item.Name() + "] ";
			return text;
		}

		public void CloseAll()
		{
			// Every item disposes its operations before any item is reset.
			foreach (DrillOperationList item in this)
				item.DisposeOperations();
			foreach (DrillOperationList item1 in this)
				item1.ResetAll();
		}

		public void Load(BinaryReader reader, DrillDocument doc)
		{
			// When the list is not empty, the page named after its first item is removed from the
			// page manager.
			if (Count > 0)
				this.pageManager.RemovePageByName(this[0].Name());
			document = doc;
			int count = reader.ReadInt32();
			int i = 0;
			while (i < count)
			{
				DrillOperationList item = new DrillOperationList(this.pageManager, "dummy");
				item.ReadFrom(reader, doc);
				this.pageManager.AddPage(item);
				item.NotifyAll();
				i ++;
			}
		}

		public void Save(BinaryWriter writer)
		{
			writer.Write(Count);
			foreach (DrillOperationList item in this)
				item.WriteTo(writer);
		}

		internal static double GetPointX(ref XPoint point, int key1, int key2)
		{
			return point.X;
		}

		internal static void ReleaseGraphicsHandle(Graphics graphics, IntPtr hdc, int key1, int key2)
		{
			graphics.ReleaseHdc(hdc);
		}
	}
}
