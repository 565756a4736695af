/*
 * Reads and writes the builder's state as a tagged binary stream, then prepares the loaded nodes.
 * Load resets identifiers and entries, then reads tags until it meets one of two end tags,
 * dispatching each to read a count, the parts, the viewport or the entries. It then resolves node
 * references, turns batching off and recomputes bounds. Save writes the viewport, parts, entries
 * and count, each behind its own tag, then a closing string.
 */
using System.IO;

namespace Geometry
{
	public partial class CurvePathBuilder : CadObject
	{
		public void Load(BinaryReader reader, Document2 document)
		{
			CadObject.ResetIdentifiers();
			this.dirty = false;
			if (Document2.FormatVersion == 2002)
			{
				Parts.ReadFrom(reader, document);
			}
			// The dirty flag is kept false while the format-2002 parts are read, then restored
			// from savedDirty.
			this.dirty = this.savedDirty;
			PendingCount = 0;
			// Each overlay is disposed before the list is cleared, so no overlay of an old entry
			// survives into the new ones.
			foreach (PageSetup entry in this.entries)
			{
				entry.DisposeOverlay();
			}
			this.entries.Clear();
			string tag = OperationList.ReadString(reader, 561, 594);
			while (CrossShape.IsDifferent(tag, StringDecoder.DecryptString(428062913), 470, 432)
				&& CrossShape.IsDifferent(tag, StringDecoder.ResolveCachedString(1265196583), 497, 407))
			{
				if (tag != null)
				{
					if (PolylineVisual3D.StringEquals(tag, StringDecoder.DecodeString2(417595651), 111, 5))
					{
						LiveCount = MainWindow2.ReadInt(reader, 398, 420);
					}
					else if (PolylineVisual3D.StringEquals(tag, StringDecoder.DecryptString4(1188681459), 195, 169))
					{
						Parts.ReadFrom(reader, document);
						// A parts section sets LiveCount to 1, but a count tag read after it
						// overwrites that value.
						LiveCount = 1;
					}
					else if (PolylineVisual3D.StringEquals(tag, StringDecoder.DecodeString4(978986958), 23, 125))
					{
						if (History != null)
						{
							History.GetViewport().Load(reader);
						}
						else
						{
							// With no History, the viewport data is still read into a throwaway
							// control so the reader moves past it.
							ViewportBase viewport = new ViewportControl(null);
							viewport.Load(reader);
						}
					}
					else if (PolylineVisual3D.StringEquals(tag, StringDecoder.DecodeString3(1596659635), 523, 609))
					{
						this.entries.ReadFrom(reader);
					}
				}
				tag = OperationList.ReadString(reader, 978, 945);
			}
			foreach (Layer3 layer in Parts)
			{
				foreach (PathNode node in layer)
				{
					node.ResolveReferences();
					node.SetBatching(false);
				}
			}
			this.bounds = Parts.GetBounds();
		}

		public override void OnLoaded()
		{
			PendingCount = 0;
			// IdCounter ends one above the highest z-order and is never below 257: with z-orders
			// 10 and 300 it becomes 301, and with none above 256 it becomes 257.
			IdCounter = 256;
			foreach (Layer3 layer in Parts)
			{
				foreach (PathNode node in layer)
				{
					// The six kinds skipped here are finished only in the activeNodes loop below.
					if (node.GetAnchor() != ShapeKind.Dubins
						&& node.GetAnchor() != ShapeKind.Map
						&& node.GetAnchor() != ShapeKind.RabbitStart
						&& node.GetAnchor() != ShapeKind.RabbitEnd
						&& node.GetAnchor() != ShapeKind.Triangle
						&& node.GetAnchor() != ShapeKind.Square)
					{
						node.Finish();
					}
					if (IdCounter < node.GetZOrder())
					{
						IdCounter = node.GetZOrder();
					}
					PendingCount++;
				}
			}
			IdCounter++;
			foreach (PathNode node in this.staleNodes)
			{
				if (((NativeOutline)(object)node).IsStale())
				{
					node.Invalidate();
				}
			}
			foreach (PathNode node in this.activeNodes)
			{
				if (node.GetAnchor() == ShapeKind.RabbitStart)
				{
					node.Finish();
					node.Invalidate();
				}
				if (node.GetAnchor() == ShapeKind.Map)
				{
					node.Finish();
					node.Invalidate();
				}
				if (node.GetAnchor() == ShapeKind.Dubins)
				{
					node.Finish();
					node.Invalidate();
				}
				if (node.GetAnchor() == ShapeKind.RabbitEnd)
				{
					node.Finish();
					node.Invalidate();
				}
				// Triangle and Square nodes are finished but, unlike the four kinds above, not
				// invalidated.
				if (node.GetAnchor() == ShapeKind.Triangle)
				{
					node.Finish();
				}
				if (node.GetAnchor() == ShapeKind.Square)
				{
					node.Finish();
				}
			}
			this.bounds = Parts.GetBounds();
		}

		public void Save(BinaryWriter writer)
		{
			ResourceDisposer.WriteString(writer, StringDecoder.DecryptString2(920046750), 639, 586);
			if (History != null)
			{
				History.GetViewport().Save(writer);
			}
			else
			{
				ViewportBase viewport = new ViewportControl(null);
				viewport.Save(writer);
			}
			ResourceDisposer.WriteString(writer, StringDecoder.DecodeString(1390533525), 355, 342);
			Parts.WriteTo(writer);
			ResourceDisposer.WriteString(writer, StringDecoder.DecodeString2(417595650), 981, 992);
			this.entries.WriteTo(writer);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062970), LiveCount);
			// The closing string is written with the writer's own length-prefixed string format,
			// not through the tag helper.
			writer.Write(StringDecoder.DecryptString2(920046745));
		}
	}
}
