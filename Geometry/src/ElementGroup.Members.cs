using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The names the tools subscribe to the group's events by: a shape deleted is the modified
	/// event RemoveElement raises, entities removed the resized event RemoveElements raises, and
	/// a shape changed the removed event OnElementRemoved raises.
	/// </summary>
	public partial class ElementGroup
	{
		private static ChangeHandler AsChangeHandler(ItemEventHandler2 handler)
		{
			return (ChangeHandler)Delegate.CreateDelegate(typeof(ChangeHandler), handler.Target, handler.Method);
		}

		public void AddShapeDeleted(ItemEventHandler2 handler)
		{
			this.AddModifiedHandler(AsChangeHandler(handler));
		}

		public void RemoveShapeDeleted(ItemEventHandler2 handler)
		{
			this.RemoveModifiedHandler(AsChangeHandler(handler));
		}

		public void AddEntitiesRemoved(ItemEventHandler2 handler)
		{
			this.AddResizedHandler(AsChangeHandler(handler));
		}

		public void RemoveEntitiesRemoved(ItemEventHandler2 handler)
		{
			this.RemoveResizedHandler(AsChangeHandler(handler));
		}

		public void AddShapeChanged(ItemEventHandler2 handler)
		{
			this.AddRemovedHandler(AsChangeHandler(handler));
		}

		public void RemoveShapeChanged(ItemEventHandler2 handler)
		{
			this.RemoveRemovedHandler(AsChangeHandler(handler));
		}

		public Color GetGroupColor()
		{
			return this.GetColor();
		}

		public Color DefaultColor()
		{
			return this.GetColor();
		}

		internal static object GetItemAt(ItemCollection items, int index, int key1, int key2)
		{
			return items[index];
		}

		internal static void SetPointX(ref Point3D point, double value, int key1, int key2)
		{
			point.X = value;
		}

		internal static void SetScriptVariable(TORVITRO.Script.Script script, object name, object value, int key1, int key2)
		{
			script.SetVariable(name, value);
		}
	}
}
