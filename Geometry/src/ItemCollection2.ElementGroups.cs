using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Threading;
using System.IO;
using System.Reflection;


using SlimDX;

using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Linq;
	
namespace Geometry
{
	[DefaultMember ("Item")]
	public partial class ItemCollection2: List <ElementGroup>, IDisposable
	{
		/// <summary>
		/// The LayoutBase that Load uses to select and add layers; set_Host has to supply it before
		/// Load runs.
		/// </summary>
		LayoutBase host;
		public LayoutBase Owner () { return this .host; }
		public void set_Host (LayoutBase host) { this .host = host; }

		/// <summary>
		/// Prepare, Refresh, Validate and ResetLayout each only forward one call to every group, in
		/// list order.
		/// </summary>
		public void Prepare ()
		{
			foreach (ElementGroup i in this)
				i.RenderAll ();
		}

		public void Refresh ()
		{
			foreach (ElementGroup i in this)
				i.UpdateAll ();
		}

		public void Validate ()
		{
			foreach (ElementGroup i in this)
				i.ReleaseAll ();
		}

		/// <summary>
		/// Linear scan that returns the first group whose name matches under ordinal string
		/// equality, or null if none does.
		/// </summary>
		public ElementGroup FindByName (string name)
		{
			foreach (ElementGroup i in this)
				if (i.GetName () == name)
					return i;

			return null;
		}

		public bool Contains (string name)
		{
			foreach (ElementGroup i in this)
				if (i.GetName () == name)
					return true;

			return false;
		}

		/// <summary>
		/// Searches every shape of every group in list order, so where z-indices repeat the
		/// earliest match wins; returns null if no shape matches.
		/// </summary>
		public Shape2 FindElementByKey (int key)
		{
			foreach (ElementGroup i in this)
			{
				foreach (Shape2 j in i)
				{
					if (j.ZIndex () == key)
						return j;
				}
			}

			return null;
		}

		/// <summary>
		/// Starts from the first group's rectangle and unions in the rest, so (0,0,10,10) and
		/// (5,5,10,10) give (0,0,15,15); an empty list gives Rect.Empty.
		/// </summary>
		public Rect Bounds ()
		{
			if (Count <= 0)
				return Rect.Empty;

			Rect bounds = this [0].GetBoundingRect ();

			for (int i = 1; i < Count; i++)
			{
				bounds.Union (this [i].GetBoundingRect ());
			}

			return bounds;
		}

		/// <summary>
		/// Same union as Bounds, over 3D boxes, with Rect3D.Empty for an empty list.
		/// </summary>
		public Rect3D Bounds3D ()
		{
			if (Count <= 0)
				return Rect3D.Empty;

			Rect3D bounds = this [0].GetBounds3D ();

			for (int i = 1; i < Count; i++)
			{
				bounds.Union (this [i].GetBounds3D ());
			}

			return bounds;
		}

		public void ResetLayout ()
		{
			foreach (ElementGroup i in this)
			{
				i.RefreshAll ();
			}
		}

		/// <summary>
		/// Dispose of any application resources.
		/// </summary>
		public virtual void Dispose ()
		{
			foreach (ElementGroup i in this)
				i.Dispose ();
		}

		ChangeCallback itemAdded;
		/// <summary>
		/// Lock-free subscribe: it builds the combined delegate and installs it only if the field
		/// still holds the value it read. If another thread changed the field first, it retries
		/// with the new value.
		/// </summary>
		public void add_ItemAdded (ChangeCallback value)
		{
			ChangeCallback current = itemAdded;
			ChangeCallback previous;

			do
			{
				previous = current;
				current = Interlocked.CompareExchange <ChangeCallback> (ref itemAdded, previous + value, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Same retry loop as subscribing, but subtracts the delegate.
		/// </summary>
		public void remove_ItemAdded (ChangeCallback value)
		{
			ChangeCallback current = itemAdded;
			ChangeCallback previous;

			do
			{
				previous = current;
				current = Interlocked.CompareExchange <ChangeCallback> (ref itemAdded, previous - value, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Same subscribe and unsubscribe pattern as ItemAdded.
		/// </summary>
		ChangeCallback itemLoaded;
		public void add_ItemLoaded (ChangeCallback value)
		{
			ChangeCallback current = this.itemLoaded;
			ChangeCallback previous;

			do
			{
				previous = current;
				current = Interlocked.CompareExchange <ChangeCallback> (ref this.itemLoaded, previous + value, previous);
			}
			while (current != previous);
		}

		public void remove_ItemLoaded (ChangeCallback value)
		{
			ChangeCallback current = this.itemLoaded;
			ChangeCallback previous;

			do
			{
				previous = current;
				current = Interlocked.CompareExchange <ChangeCallback> (ref this.itemLoaded, previous - value, previous);
			}
			while (current != previous);
		}
		
		/// <summary>
		/// Same subscribe and unsubscribe pattern as ItemAdded.
		/// </summary>
		ChangeCallback itemRemoved;
		public void add_ItemRemoved (ChangeCallback value)
		{
			ChangeCallback current = this.itemRemoved;
			ChangeCallback previous;

			do
			{
				previous = current;
				current = Interlocked.CompareExchange <ChangeCallback> (ref this.itemRemoved, previous + value, previous);
			}
			while (current != previous);
		}

		public void remove_ItemRemoved (ChangeCallback value)
		{
			ChangeCallback current = this.itemRemoved;
			ChangeCallback previous;

			do
			{
				previous = current;
				current = Interlocked.CompareExchange <ChangeCallback> (ref this.itemRemoved, previous - value, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Handlers receive this collection as the sender, along with the group.
		/// </summary>
		protected virtual void OnItemAdded (ElementGroup group)
		{
			if (itemAdded != null)
				itemAdded (this, group);
		}

		protected virtual void OnItemLoaded (ElementGroup group)
		{
			if (this.itemLoaded != null)
				this.itemLoaded (this, group);
		}

		protected virtual void OnItemRemoved (ElementGroup group)
		{
			if (this.itemRemoved != null)
				this.itemRemoved (this, group);
		}

		/// <summary>
		/// List.Add alone raises nothing, so adding through this method is what notifies ItemAdded
		/// subscribers.
		/// </summary>
		public void AddItem (ElementGroup group)
		{
			Add (group);
			OnItemAdded (group);
		}

		public void RemoveItem (ElementGroup group)
		{
			// The result of Remove is ignored, so ItemRemoved fires whether or not the group was
			// in the list.
			Remove (group);
			OnItemRemoved (group);
		}


		public override string ToString ()
		{
			// Each name is followed by a newline; an empty list yields an empty string.
			string text = String.Empty;

			foreach (ElementGroup i in this)
			{
				text += i.GetName () + "\n";
			}

			return text;
		}

		public void Load (BinaryReader reader, DrillDocument document)
		{
			// The default layer a reset leaves is dropped before the file's layers are loaded.
			if (Count > 0)
				this.host.SelectLayer (this [0].GetName ());

			// The Int32 layer count that Save writes first.
			int count = reader.ReadInt32 ();

			for (int i = 0; i < count; i++)
			{
				ElementGroup group = new ElementGroup (this.host, StringDecoder.DecodeString (1266591437));
				// Handlers see the new group before ReadFrom fills it.
				OnItemLoaded (group);
				group.ReadFrom (reader, document);
				// The layer is added through the host rather than AddItem.
				this.host.AddLayer (group);
				// Indices are recalculated only after the group's contents have been read.
				group.RecalculateIndices ();
			}

		}

		/// <summary>
		/// Writes an Int32 count followed by each group in list order, which is the order Load
		/// reads them back.
		/// </summary>
		public void Save (BinaryWriter writer)
		{
			writer.Write (this.Count); /// layer count

			foreach (ElementGroup i in this)
				i.WriteTo (writer);
		}

		/// <summary>
		/// Draws the groups in list order, passing the same scale and area to each.
		/// </summary>
		public void Draw (XGraphics graphics, double scale, Rect area)
		{
			foreach (ElementGroup i in this)
				i.Draw (graphics, scale, area);
		}

		/// <summary>
		/// Delegates to XUnit.FromMillimeter, so 25.4 mm gives one inch, which is 72 points.
		/// </summary>
		internal static XUnit MillimetersToXUnit(double pValue, int key1, int key2) {
			return XUnit.FromMillimeter(pValue);
		}
	}
}
