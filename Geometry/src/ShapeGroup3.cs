using System.Collections.Generic;

namespace Geometry
{
	public class ShapeGroup3 : Outline
	{
		public List<ShapeGroup3> Children;

		public ShapeGroup3()
		{
			Children = new List<ShapeGroup3>();
		}

		public ShapeGroup3(Outline outline)
		{
			var node = outline.First;
			// Closed and tag are copied across, and bounds are recomputed once every node has been
			// appended.
			Closed = outline.ReadClosed();
			TagValue = outline.ReadTag();
			for (; node != null; node = node.Next) AddLast(node.Value);
			this.Children = new List<ShapeGroup3>();
			UpdateBounds();
		}

		public List<Contour> WriteClosed(bool parentFirst = true)
		{
			List<Contour> list = new List<Contour>();
			if (parentFirst) list.Add(ToContour());
			using (var enumerator = this.Children.GetEnumerator())
				while (enumerator.MoveNext()) list.AddRange(enumerator.Current.WriteClosed(parentFirst));
			if (!parentFirst) list.Add(ToContour());
			return list;
		}

		/// <summary>
		/// Returns this outline and every descendant, each oriented for its depth; parentFirst
		/// decides whether a parent comes before or after its subtree.
		/// </summary>
		public List<Contour> CollectOffsetFigures(bool orientation, bool parentFirst = true)
		{
			List<Contour> list = new List<Contour>();
			var contour = this.ToContour();
			contour.EnsureOrientation(orientation);
			if (parentFirst) list.Add(contour);
			using (var enumerator = this.Children.GetEnumerator())
				while (enumerator.MoveNext()) list.AddRange(enumerator.Current.CollectOffsetFigures(!orientation, parentFirst));
			if (!parentFirst) list.Add(contour);
			return list;
		}
	
		// The group's own outline as a contour, under the names the hatch and pocket code use.
		public Contour GetContour()
		{
			return ToContour();
		}

		public Contour GetOutline()
		{
			return ToContour();
		}

		public Contour AsContour()
		{
			return ToContour();
		}

		/// <summary>
		/// A helper the obfuscator moved into this class; the keys are unused and the call goes to
		/// the script's Method.
		/// </summary>
		internal static object InvokeScript(TORVITRO.Script.Script script, object target, string methodName, object[] arguments, int key1, int key2)
		{
			return script.Method(target, methodName, arguments);
		}
	}
}
