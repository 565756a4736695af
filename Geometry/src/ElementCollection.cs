using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	/// <summary>
	/// Essentially, a list of shapes. But also implements events and calculates the bounding region.
	/// </summary>
	[DefaultMember("Item")]
	public class ElementCollection : List<ShapeGroup2>, IDisposable
	{
		private ModelBase owner;

		private ElementEventHandler itemAdded;

		private ElementEventHandler changed;

		private ElementEventHandler itemRemoved;

		public ModelBase GetOwner()
		{
			return owner;
		}

		public void SetOwner(ModelBase owner)
		{
			this.owner = owner;
		}

		public void ArrangeAll()
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				item.RefreshVisibility();
			}
		}

		public void MeasureAll()
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				item.UpdateItems();
			}
		}

		public void ResetAll()
		{
			ShapeGroup2 group = null;
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				group = item;
				group.ResetItems();
			}
		}

		/// <summary>
		///             Gets shapes by name.
		///             </summary>
		/// \param[in] Shape name.
		/// \return Shapes.
		public ShapeGroup2 FindByName(string name)
		{
			// Returns the first group whose name matches, or null if there is none, so a repeated
			// name only finds its first group.
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				if (ArcSegment.StringsEqual(item.GetTitle(), name, 1020, 910))
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		///             Checks if a shape exists by its name.
		///             </summary>
		/// \param[in] Shape Name.
		/// \return true if shape found, otherwise false.
		public bool ContainsName(string name)
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				if (ArcSegment.StringsEqual(item.GetTitle(), name, 225, 147))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches on ZOrder and returns the first item found across all groups in list order, or
		/// null if none matches.
		/// </summary>
		public DrawingItem FindNodeByKey(int key)
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				foreach (DrawingItem item2 in item)
				{
					if (item2.ZOrder == key)
					{
						return item2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The item with a saved id, under the names the readers of saved links use (as GroupList
		/// has them for version A's groups).
		/// </summary>
		public DrawingItem FindById(int id)
		{
			return FindNodeByKey(id);
		}

		public DrawingItem GetById(int id)
		{
			return FindNodeByKey(id);
		}

		public DrawingItem FindItem(int id)
		{
			return FindNodeByKey(id);
		}

		public DrawingItem FindByZOrder(int zOrder)
		{
			return FindNodeByKey(zOrder);
		}

		/// <summary>
		///             Gets the bounding box of this collection.
		///             </summary>
		public Rect GetBounds()
		{
			// Starts from the first group's bounds rather than Rect.Empty and unions the rest onto
			// it. An empty list returns Rect.Empty.
			if (Count > 0)
			{
				Rect bounds = base[0].GetBounds();
				for (int i = 1; i < Count; i++)
				{
					MotionDevice.Union(ref bounds, base[i].GetBounds(), 402, 507);
				}
				return bounds;
			}
			return Rect.Empty;
		}

		/// <summary>
		///             Gets the bounding box of this collection (3D).
		///             </summary>
		public Rect3D GetBounds3D()
		{
			// Same seeding as GetBounds, in 3D. An empty list returns Rect3D.Empty.
			if (Count > 0)
			{
				Rect3D bounds = base[0].GetBounds3D();
				for (int i = 1; i < Count; i++)
				{
					DrillToolpath2.Union(ref bounds, base[i].GetBounds3D(), 813, 816);
				}
				return bounds;
			}
			return Rect3D.Empty;
		}

		public void UpdateAll()
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				item.EndEdits();
			}
		}

		/// <summary>
		/// Disposes every group but leaves them in the list. Handlers stay registered.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				item.Dispose();
			}
		}

		/// <summary>
		///             Registers a function that is called when a shape is added.
		///             </summary>
		/// \param[in] Function to call.
		public void AddItemAddedHandler(ElementEventHandler handler)
		{
			// Lock-free subscribe: the combined delegate is stored only if the field still holds
			// the value it was built from, otherwise the loop retries with the newer value. No
			// concurrent add or remove is lost.
			ElementEventHandler current = itemAdded;
			ElementEventHandler previous;
			do
			{
				previous = current;
				ElementEventHandler value = (ElementEventHandler)DelegateCombiner.Combine(previous, handler, 638, 514);
				current = Interlocked.CompareExchange(ref itemAdded, value, previous);
			}
			while (current != (object)previous);
		}

		/// <summary>
		/// Same compare-and-swap retry as the add methods. Removing a handler that was never added
		/// leaves the field as it was.
		/// </summary>
		public void RemoveItemAddedHandler(ElementEventHandler handler)
		{
			ElementEventHandler current = itemAdded;
			ElementEventHandler previous;
			do
			{
				previous = current;
				ElementEventHandler value = (ElementEventHandler)DelegateRemover.Remove(previous, handler, 133, 167);
				current = Interlocked.CompareExchange(ref itemAdded, value, previous);
			}
			while (current != (object)previous);
		}

		public void AddChangedHandler(ElementEventHandler handler)
		{
			ElementEventHandler current = changed;
			ElementEventHandler previous;
			do
			{
				previous = current;
				ElementEventHandler value = (ElementEventHandler)DelegateCombiner.Combine(previous, handler, 94, 34);
				current = Interlocked.CompareExchange(ref changed, value, previous);
			}
			while (current != (object)previous);
		}

		public void RemoveChangedHandler(ElementEventHandler handler)
		{
			ElementEventHandler current = changed;
			ElementEventHandler previous;
			do
			{
				previous = current;
				ElementEventHandler value = (ElementEventHandler)DelegateRemover.Remove(previous, handler, 1002, 968);
				current = Interlocked.CompareExchange(ref changed, value, previous);
			}
			while (current != (object)previous);
		}

		/// <summary>
		///             Registers a function that is called when a shape is deleted.
		///             </summary>
		/// \param[in] Function to call.
		public void AddItemRemovedHandler(ElementEventHandler handler)
		{
			ElementEventHandler current = itemRemoved;
			ElementEventHandler previous;
			do
			{
				previous = current;
				ElementEventHandler value = (ElementEventHandler)DelegateCombiner.Combine(previous, handler, 452, 440);
				current = Interlocked.CompareExchange(ref itemRemoved, value, previous);
			}
			while (current != (object)previous);
		}

		public void RemoveItemRemovedHandler(ElementEventHandler handler)
		{
			ElementEventHandler current = itemRemoved;
			ElementEventHandler previous;
			do
			{
				previous = current;
				ElementEventHandler value = (ElementEventHandler)DelegateRemover.Remove(previous, handler, 246, 212);
				current = Interlocked.CompareExchange(ref itemRemoved, value, previous);
			}
			while (current != (object)previous);
		}

		/// <summary>
		///             Invokes any registered functions that a shape has been added.
		///             </summary>
		/// \param[in] Shape added.
		protected virtual void OnItemAdded(ShapeGroup2 group)
		{
			// Reads the field twice, so a handler removed on another thread between the check and
			// the call can leave it null at the call.
			if (itemAdded != null)
			{
				itemAdded(this, group);
			}
		}

		protected virtual void OnChanged(ShapeGroup2 group)
		{
			if (changed != null)
			{
				changed(this, group);
			}
		}

		/// <summary>
		///             Invokes any registered functions that a shape has been deleted.
		///             </summary>
		/// \param[in] Shape deleted.
		protected virtual void OnItemRemoved(ShapeGroup2 group)
		{
			if (itemRemoved != null)
			{
				itemRemoved(this, group);
			}
		}

		/// <summary>
		///             Adds a shape to the list.
		///             </summary>
		/// \param[in] Shape to add.
		public void AddItem(ShapeGroup2 group)
		{
			// The group is already in the list when the added handlers run. Duplicates are not
			// checked.
			Add(group);
			OnItemAdded(group);
		}

		/// <summary>
		///             Removes a shape from the list.
		///             </summary>
		/// \param[in] Shape to remove.
		public void RemoveItem(ShapeGroup2 group)
		{
			// Removed is raised even when the group was not in the list.
			Remove(group);
			OnItemRemoved(group);
		}

		/// <summary>
		///             Converts the object to a string.
		///             </summary>
		public override string ToString()
		{
			// Builds the text by folding each group's name into it in list order.
			string text = StringDecoder.Decrypt(957506102);
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				text = SplineShape.SelectString(text, item.GetTitle(), StringDecoder.Decrypt(957506329), 755, 648);
			}
			return text;
		}

		/// <summary>
		///             Loads all shapes from a file.
		///             </summary>
		/// \param[in] IO stream.
		public void ReadItems(BinaryReader reader, DrawingDocument document)
		{
			// Empties the list through the owner rather than Clear, so each group is removed the
			// owner's way. Each pass takes index 0, so this loop only ends if RemoveGroup actually
			// takes that group out of this list; a name the owner cannot match would loop forever.
			while (Count > 0)
			{
				owner.RemoveGroup(base[0].GetTitle());
			}
			// The stored count comes first, matching WriteItems, which writes Count before the
			// groups. A count of zero or less leaves the list empty.
			int count = Polyline3D.ReadInteger(reader, 981, 961);
			for (int i = 0; i < count; i++)
			{
				ShapeGroup2 group = new ShapeGroup2(owner, StringDecoder.DecryptString2(687115555));
				// Changed is raised before the group has read its data, so handlers see it with
				// only its constructed name.
				OnChanged(group);
				group.ReadFrom(reader, document);
				// The group is added through the owner, not AddItem, after it has been read, so it
				// is only added with its data loaded.
				owner.AddGroup(group);
				// Runs after the group is in the owner, so dependents are refreshed against the
				// new group.
				group.RefreshDependents();
			}
		}

		/// <summary>
		/// Reads the layers, under the name the document's loader uses.
		/// </summary>
		public void Load(BinaryReader reader, DrawingDocument document)
		{
			ReadItems(reader, document);
		}

		/// <summary>
		/// The bounding box of all layers, under the name the document's loader uses.
		/// </summary>
		public Rect GetExtents()
		{
			return GetBounds();
		}

		/// <summary>
		///             Saves all shapes to a file.
		///             </summary>
		/// \param[in] IO stream.
		public void WriteItems(BinaryWriter writer)
		{
			// The count written here must match the number of groups that follow, because
			// ReadItems reads exactly that many.
			PrioritizedPlacement.WriteInt(writer, Count, 82, 29);
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				item.GetTitle(writer);
			}
		}

		/// <summary>
		///             Draws each shape.
		///             </summary>
		/// \param[in] Device context.
		/// \param[in] Zoom level.
		/// \param[in] Region.
		public void Draw(XGraphics graphics, double zoom, Rect region)
		{
			foreach (ShapeGroup2 item in (List<ShapeGroup2>)this)
			{
				item.Draw(graphics, zoom, region);
			}
		}
	}
}
