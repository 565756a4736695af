/*
 * Turns the items of a chosen group into toolpath contours and exposes three editable settings:
 * the source group, a flag that turns on sorting by nearest end, and contour orientation.
 * Tessellate builds the contours once, caches them, and re-places the cached list on later calls
 * until FlattenFacets clears the cache. SetPropertyValue and ReadFrom change the same three fields
 * by name lookup against the document's layers, and WriteTo saves them under string keys.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace Geometry
{
	public class NodeCollection : Shape3D
	{
		public void SetItems(ShapeGroup2 items)
		{
			this.items = items;
		}

		public override bool IsOverLimit()
		{
			// More than 1000 items in the group counts as over the limit; exactly 1000 does not.
			return this.items.Count > 1000;
		}

		public NodeCollection(VertexBufferManager manager) : base(manager)
		{
			this.model = OperationKind.Nodes;
			// The name combines a translated label with the next document instance id.
			this.name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString6(224054084)), StringDecoder.DecodeString6(224054225), Document2.NextInstanceId().ToString(), 193, 186);
			// Orientation defaults to true when the settings store has no stored value.
			this.orientContours = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064480), true);
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override Shape3D Clone()
		{
			// The new instance gets only this.scene; this method copies none of the fields below.
			return new NodeCollection(this.scene);
		}

		public override object GetItem(int index)
		{
			switch (index)
			{
			case 0:
				// For two layers the result has three entries: the current group's name at index
				// 0, then both layer names in order.
				var layers = this.canvas.GetModel().GetDocument().GetLayers();
				string[] names = new string[layers.Count + 1];
				names[0] = this.items.GetName();
				for (int i = 0; i < layers.Count; i++)
				{
					names[i + 1] = layers[i].GetName();
				}
				return names;
			case 1:
				return this.canEdit;
			case 2:
				return this.orientContours;
			default:
				return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString2(1906432682);
			case 1:
				return StringDecoder.DecodeString4(1467998884);
			case 2:
				return StringDecoder.DecodeString3(1540053409);
			default:
				return base.GetLabel(index);
			}
		}

		public override int GetPropertyCount()
		{
			// Indices 0 to 2 belong to this class; the rest fall through to the base.
			return 3 + base.GetPropertyCount();
		}

		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
			case 0:
				// The group is replaced by looking up the chosen name among the document's layers.
				this.items = this.canvas.GetModel().GetDocument().GetLayers().FindByName((string)SplashWindow.GetElement((Array)value, 0, 565, 519));
				return true;
			case 1:
				this.canEdit = (bool)value;
				return true;
			case 2:
				this.orientContours = (bool)value;
				return true;
			default:
				return base.SetPropertyValue(index, value);
			}
		}

		protected override void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
		{
			if (key == null)
			{
				// A null key carries no value, so nothing is read.
				return;
			}
			if (ArcSegment.StringsEqual(key, StringDecoder.DecryptString2(687115645), 925, 1007))
			{
				this.canEdit = ElementList.ReadFlag(reader, 1002, 962);
			}
			else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString2(1906432543), 172, 222))
			{
				this.items = this.canvas.GetModel().GetDocument().GetLayers().FindByName(reader.ReadString());
			}
			else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString(540082113), 14, 124))
			{
				this.orientContours = reader.ReadBoolean();
			}
		}

		protected override void WriteTo(BinaryWriter writer)
		{
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540082114), this.canEdit);
			BinaryHelper.WriteString(writer, StringDecoder.DecodeString2(1906432543), this.items.GetName());
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053410), this.orientContours);
		}

		public override void FlattenFacets()
		{
			// Dropping the cache makes the next Tessellate call rebuild from the current items.
			this.contours = null;
		}

		public override List<Contour> Tessellate(double x, double offset, double y, double z)
		{
			// Cached path: the cache holds the contours before any ramp, so each call moves them
			// in place to its own offset and places them afresh; the first build sorts the cache
			// with SortByNearestEnd and then places it here too.
			if (this.contours != null)
			{
				List<Contour> list = new List<Contour>();
				foreach (Contour contour in this.contours)
				{
					contour.OffsetAll(offset);
					list.Add(this.AddRamp(contour, x, offset, y, z));
				}
				return list;
			}
			// The cache is assigned only once the build is done, so an exception during it (CheckAbort
			// runs queued window messages) leaves it null and the next call builds again.
			List<Contour> built = new List<Contour>();
			List<DrawingItem> drawingItems = new List<DrawingItem>();
			// The group is copied into a list so GroupChains can join connected items into chains.
			foreach (DrawingItem item in this.items)
			{
				drawingItems.Add(item);
				ThreadHelper.CheckAbort();
			}
			foreach (List<DrawingItem> chain in DrawingItem.GroupChains(drawingItems, false))
			{
				List<Contour> chainContours = this.BuildContours(chain);
				ThreadHelper.CheckAbort();
				foreach (Contour contour in chainContours)
				{
					// Each contour's direction is set from the orientContours flag before it is
					// offset.
					contour.EnsureOrientation(this.orientContours);
					contour.OffsetAll(offset);
					built.Add(contour);
				}
			}
			if (this.canEdit)
			{
				// Sorting happens only when canEdit is set; otherwise contours keep chain order.
				built = this.SortByNearestEnd(built);
			}
			this.contours = built;
			// With the cache now set, this call takes the cached path above.
			return this.Tessellate(x, offset, y, z);
		}

		public override List<DrawingItem> GetNodes()
		{
			return this.items.ToList();
		}

		static NodeCollection()
		{
			// Runs before any member, so the decoded strings are ready for the constructor and
			// property code.
			StringDecoder.Initialize();
		}

		private ShapeGroup2 items;

		/// <summary>
		/// A null value means the contours must be rebuilt.
		/// </summary>
		private List<Contour> contours;

		private bool orientContours;
	}
}
