/*
 * Turns the nodes of one layer into polygons once, caches them, and on each hatch request
 * re-angles and clips the cached polygons into a new list. The layer, optimize flag and
 * closeChains flag are exposed as indexed properties 0 to 2 ahead of the base element's
 * properties, and are saved as named entries. CollectResults empties the cache so the next request
 * rebuilds from the layer. The layer must be set before IsComplex, GetNodes, WriteState or a first
 * build, since each of them dereferences it.
 */
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public class PageCache : ShapeElement
	{

		private Layer3 layer;
		/// <summary>
		/// Null means the cache is not built yet; it is filled by the first GenerateHatchLines
		/// call.
		/// </summary>
		private List<Polygon2> cachedSegments;
		/// <summary>
		/// Read from settings when the element is created, and true when the setting is absent.
		/// </summary>
		private bool closeChains;
		static PageCache()
		{
			StringDecoder.Initialize();
		}
		public void SetLayer(Layer3 layer)
		{
			this.layer = layer;
		}
		public override bool IsComplex()
		{
			// Strictly more than 1000 nodes counts as complex, so a layer of exactly 1000 does
			// not.
			return (this.layer.Count > 1000);
		}
		public PageCache(BufferManager owner)
			: base(owner)
		{
			kind = ChartState.Cached;
			name = ShapeBody.JoinThree(DocumentManager.Instance.GetText(StringDecoder.ResolveCachedString(1265196801)), StringDecoder.ResolveCachedString(1265196950), Workbook.NextId().ToString(), 255, 135);
			closeChains = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595440), true);
		}
		public override void Dispose()
		{
			base.Dispose();
		}
		protected override ShapeElement CreateCopy()
		{
			return new PageCache(owner);
		}
		public override object GetPropertyValue(int index)
		{
			switch (index)
			{
				case 0:
					{
						// Slot 0 holds the current layer's name and each page layer follows; with
						// 3 page layers the array has 4 entries.
						string[] names = new string[scene.GetDocument().GetPage().GetLayers().Count + 1];
						names[0] = this.layer.Name;
						for (int i = 0; i < scene.GetDocument().GetPage().GetLayers().Count; i++)
						{
							names[i + 1] = scene.GetDocument().GetPage().GetLayers()[i].Name;
						}
						return names;
					}
				case 1:
					return optimize;
				case 2:
					return closeChains;
			}
			return base.GetPropertyValue(index);
		}
		public override string GetPropertyName(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecodeString3(1596659263);
				case 1:
					return StringDecoder.DecodeString4(978986764);
				case 2:
					return StringDecoder.DecryptString4(1188681513);
			}
			return base.GetPropertyName(index);
		}
		public override int GetPropertyCount()
		{
			// Indexes 0 to 2 are handled here, and any other index is passed to the base
			// unchanged.
			return 3 + base.GetPropertyCount();
		}
		public override bool SetProperty(int index, object value)
		{
			switch (index)
			{
				case 0:
					// Only element 0 is used, looked up by name among the current page's layers.
					this.layer = scene.GetDocument().GetPage().GetLayers().FindLayer(((string[])value)[0]);
					return true;
				case 1:
					optimize = (bool)value;
					return true;
				case 2:
					closeChains = (bool)value;
					return true;
			}
			return base.SetProperty(index, value);
		}
		protected override void ReadState(BinaryReader reader, string key, Document2 version)
		{
			// A null key is ignored, and an unrecognised key falls through every branch without
			// reading anything.
			if (key == null)
			{
				return;
			}
			if (key == StringDecoder.DecryptString2(920046966))
			{
				optimize = SceneElement.ReadFlag(reader, 339, 378);
			}
			else if (key == StringDecoder.DecodeString3(1596659330))
			{
				this.layer = scene.GetDocument().GetPage().GetLayers().FindLayer(reader.ReadString());
			}
			else if (key == StringDecoder.DecodeText(1401822815))
			{
				closeChains = reader.ReadBoolean();
			}
		}
		protected override void WriteState(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401822814), optimize);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString3(1596659330), this.layer.Name);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681512), closeChains);
		}
		public override void CollectResults()
		{
			// The next GenerateHatchLines call rebuilds the polygons from the layer's current
			// nodes.
			cachedSegments = null;
		}
		public override List<Polygon2> GenerateHatchLines(double spacing, double angle, double offset, double margin)
		{
			if (cachedSegments != null)
			{
				List<Polygon2> collection = new List<Polygon2>();
				foreach (Polygon2 cached in cachedSegments)
				{
					// The cache keeps the unclipped paths; each call sets them to this pass's depth in
					// place and returns freshly clipped paths in a new list.
					cached.TransformSegments(angle);
					collection.Add(this.ClipPolygon(cached, spacing, angle, offset, margin));
				}
				return collection;
			}
			cachedSegments = new List<Polygon2>();
			List<PathNode> nodes = new List<PathNode>();
			foreach (PathNode item in this.layer)
			{
				nodes.Add(item);
				// Lets the dispatcher process pending messages while a large layer is enumerated.
				DispatcherPump.DoEvents();
			}
			foreach (List<PathNode> polyline in PathNode.SplitPaths(nodes, false))
			{
				List<Polygon2> polygons = this.BuildPolygons(polyline);
				DispatcherPump.DoEvents();
				foreach (Polygon2 polygon in polygons)
				{
					// The closure setting is applied to each polygon before it is angled and
					// cached.
					polygon.IsClosed2(closeChains);
					polygon.TransformSegments(angle);
					cachedSegments.Add(polygon);
				}
			}
			// Merging runs once over the whole unclipped set and its result replaces the cache, so
			// reused calls return merged paths.
			if (optimize)
			{
				cachedSegments = this.OptimizeSegments(cachedSegments);
			}
			// The cache is now non-null, so this call takes the reuse branch, and a first call
			// returns its output the same way later calls do.
			return this.GenerateHatchLines(spacing, angle, offset, margin);
		}
		public override List<PathNode> GetNodes()
		{
			// Builds a new list from the layer on each call.
			return this.layer.ToList();
		}
	}
}
