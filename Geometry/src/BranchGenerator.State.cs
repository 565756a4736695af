/*
 * Persists and restores a branch generator's settings as named values in a binary stream, and
 * rebuilds its panel geometry from the current segments. ReadState is called once per stored name:
 * it looks the name up in a shared name-to-index table and reads that one value into a field or
 * collection. WriteState writes the same settings as named entries, then either the panels or the
 * polygon list, depending on the cut mode. BuildContours2 and CollectResults share the Panels
 * list, the first panel of which carries the geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class BranchGenerator : ShapeElement
	{
		/// <summary>
		/// Maps each stored value name to its case index in ReadState; built on the first call and
		/// shared by every instance.
		/// </summary>
		private static Dictionary<string, int> stateKeys;

		/// <summary>
		/// Loads the current segments into the first panel and rebuilds its geometry, creating that
		/// panel if none exists yet.
		/// </summary>
		private void BuildContours2()
		{
			// Without segments there is nothing to show, so the panels are left exactly as they
			// were.
			if (segments == null)
			{
				return;
			}
			Project.GetScene().ShowStatus(SlideGroup.Concatenate(StringDecoder.ResolveCachedString(1265197026), DisplayName, StringDecoder.DecodeString(1390533167), DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390533166)), 236, 227));
			NeedsRefresh = false;
			foreach (SceneModel panel in Panels)
			{
				panel.ClearPending();
				panel.Shapes.Clear();
				// Every panel is emptied and given OriginZ as its thickness before the first panel
				// is refilled below.
				panel.Thickness = OriginZ;
			}
			// A zero StoredDepth is filled from the element's bounds, so later calls reuse that
			// value.
			if (StoredDepth == 0.0)
			{
				StoredDepth = PririTra.Script.Shape.GetSizeZ(ref bounds, 289, 296);
			}
			// The depth falls back step by step: StoredDepth, then BoundsDepth, then the depth of
			// the whole scene model's bounds, then 10. For example, if the bounds give 0 and
			// BoundsDepth is 0 and the scene bounds give 0, the panel depth becomes 10.
			double step = StoredDepth;
			if (step == 0.0)
			{
				step = BoundsDepth;
			}
			if (step == 0.0)
			{
				Rect3D rect3D = Project.GetScene().GetModel().GetBounds();
				step = PririTra.Script.Shape.GetSizeZ(ref rect3D, 349, 340);
			}
			if (step == 0.0)
			{
				step = 10.0;
			}
			SceneModel model = null;
			// Only the first panel is refilled. Other panels stay in the list but were emptied by
			// the loop above.
			if (Panels.Count == 0)
			{
				model = new SceneModel();
				Panels.Add(model);
			}
			else
			{
				model = Panels[0];
			}
			model.Renderer = Renderer;
			model.FillColor = FillColor;
			model.LineColor = Project.GetPanelColor();
			model.OriginX = ScriptPanel2.ReadPointX(ref origin, 701, 664);
			model.OriginY = PropertyEditorWindow.ReadPointY(ref origin, 895, 847);
			model.OriginZ = PageSummaryComparer.GetZ(ref origin, 51, 94);
			model.Width = BoundsWidth;
			model.Height = BoundsHeight;
			model.Depth = step;
			model.Shapes.AddRange(segments);
			// Split flags on every facet are reset, so the rebuild starts from unsplit facets.
			foreach (Layer2 layer in model.Shapes)
			{
				foreach (Facet facet in layer)
				{
					facet.SetIsSplit(false);
				}
			}
			model.RebuildGeometry(true);
			Project.GetScene().Refresh();
		}

		/// <summary>
		/// Restores one named value per call. Names that are null or not in the table leave the
		/// object unchanged apart from the resets at the top.
		/// </summary>
		protected override void ReadState(BinaryReader reader, string name, Document2 document)
		{
			isLoading = true;
			NeedsRefresh = false;
			// The handle id list is replaced with an empty one on every call, before the name is
			// checked.
			handleIds = new List<long>();
			if (name == null)
			{
				return;
			}
			// The table is built only once, so every later call reuses it.
			if (stateKeys == null)
			{
				Dictionary<string, int> Dictionary = new Dictionary<string, int>(24);
				Dictionary.Add(StringDecoder.DecryptString2(920046934), 0);
				Dictionary.Add(StringDecoder.DecryptString3(871140109), 1);
				Dictionary.Add(StringDecoder.DecryptString(428062944), 2);
				Dictionary.Add(StringDecoder.DecodeText(1401822736), 3);
				Dictionary.Add(StringDecoder.DecodeString(1390533161), 4);
				Dictionary.Add(StringDecoder.DecryptString2(920046929), 5);
				Dictionary.Add(StringDecoder.DecryptString3(871140108), 6);
				Dictionary.Add(StringDecoder.DecryptString(428062945), 7);
				Dictionary.Add(StringDecoder.DecodeText(1401822807), 8);
				Dictionary.Add(StringDecoder.DecodeString(1390533160), 9);
				Dictionary.Add(StringDecoder.DecodeString2(417595613), 10);
				Dictionary.Add(StringDecoder.DecryptString(428062950), 11);
				Dictionary.Add(StringDecoder.ResolveCachedString(1265197027), 12);
				Dictionary.Add(StringDecoder.DecryptString2(920046928), 13);
				Dictionary.Add(StringDecoder.DecodeString3(1596659307), 14);
				Dictionary.Add(StringDecoder.DecodeText(1401822737), 15);
				Dictionary.Add(StringDecoder.DecodeString4(978986987), 16);
				Dictionary.Add(StringDecoder.DecryptString3(871140099), 17);
				Dictionary.Add(StringDecoder.DecryptString4(1188681517), 18);
				Dictionary.Add(StringDecoder.DecodeString(1390533163), 19);
				Dictionary.Add(StringDecoder.DecodeString2(417595612), 20);
				Dictionary.Add(StringDecoder.DecryptString(428062951), 21);
				Dictionary.Add(StringDecoder.ResolveCachedString(1265197024), 22);
				Dictionary.Add(StringDecoder.DecryptString2(920046931), 23);
				stateKeys = Dictionary;
			}
			// Unknown names return without reading anything from the stream.
			if (!stateKeys.TryGetValue(name, out var value))
			{
				return;
			}
			switch (value)
			{
			case 0:
				isVisible = SceneElement.ReadFlag(reader, 760, 721);
				break;
			case 1:
				origin = BinaryExtensions.ReadPoint3D(reader);
				break;
			case 2:
				BoundsWidth = ValueChangedArgs.ReadDoubleValue(reader, 136, 242);
				break;
			case 3:
				BoundsHeight = ValueChangedArgs.ReadDoubleValue(reader, 521, 627);
				break;
			case 4:
				BoundsDepth = ValueChangedArgs.ReadDoubleValue(reader, 27, 97);
				break;
			case 5:
				PreviousOffset = ValueChangedArgs.ReadDoubleValue(reader, 643, 761);
				break;
			case 6:
				Gap = ValueChangedArgs.ReadDoubleValue(reader, 365, 279);
				break;
			case 7:
				MinimumDistance = ValueChangedArgs.ReadDoubleValue(reader, 292, 350);
				break;
			case 8:
				OriginZ = ValueChangedArgs.ReadDoubleValue(reader, 905, 1011);
				break;
			case 9:
				mode = (CutModeKind)MainWindow2.ReadInt(reader, 512, 554);
				break;
			// The value is read and discarded. The read still advances the reader past it.
			case 10:
				SceneElement.ReadFlag(reader, 153, 176);
				break;
			case 11:
				isHidden = SceneElement.ReadFlag(reader, 923, 946);
				break;
			case 12:
				Tint = BinaryExtensions.ReadColor(reader);
				break;
			case 13:
				Anchor = (AnchorMode)MainWindow2.ReadInt(reader, 376, 338);
				break;
			case 14:
				isClosed = SceneElement.ReadFlag(reader, 166, 143);
				break;
			case 15:
				OffsetX = ValueChangedArgs.ReadDoubleValue(reader, 16, 106);
				break;
			// Read and discarded, like case 10, which keeps the stream position correct.
			case 16:
				ValueChangedArgs.ReadDoubleValue(reader, 35, 89);
				break;
			case 17:
				Pitch = ValueChangedArgs.ReadDoubleValue(reader, 835, 825);
				break;
			case 18:
				anchor = (Mode)MainWindow2.ReadInt(reader, 515, 553);
				break;
			case 19:
				StoredDepth = ValueChangedArgs.ReadDoubleValue(reader, 88, 34);
				break;
			// Stored as a count followed by that many 64-bit ids.
			case 20:
			{
				int num = MainWindow2.ReadInt(reader, 613, 591);
				handleIds = new List<long>();
				for (int i = 0; i < num; i++)
				{
					handleIds.Add(TaggedBinaryStore.ReadInt64Value(reader, 392, 467));
				}
				break;
			}
			// Each polygon read here also becomes a render buffer in Contours, filled with the
			// current FillColor.
			case 21:
			{
				vertices = new List<Polygon2>();
				MeshExtensions.ReadItems(vertices, reader);
				foreach (Polygon2 polygon in vertices)
				{
					BufferSlice item = Renderer.CreateBuffer(polygon.ToPoints(), FillColor);
					Contours.Add(item);
				}
				break;
			}
			// Each panel read from the stream is added to Panels after any panels already present,
			// and its geometry is rebuilt at once.
			case 22:
			{
				int num2 = MainWindow2.ReadInt(reader, 600, 626);
				for (int j = 0; j < num2; j++)
				{
					SceneModel panel = new SceneModel();
					panel.Renderer = Renderer;
					panel.FillColor = Project.GetPanelColor();
					panel.LineColor = Tint;
					panel.ReadFrom(reader);
					Panels.Add(panel);
					panel.RebuildGeometry(true);
					// Assigned inside the loop, so after several panels it holds the last panel's
					// path groups.
					contourGroups = panel.PathGroups;
				}
				break;
			}
			// Uses raw Int32 reads: a count, then one node id per element. These ids are resolved
			// against the current scene model's nodes.
			case 23:
			{
				int num3 = reader.ReadInt32();
				for (int k = 0; k < num3; k++)
				{
					int faceIndex = reader.ReadInt32();
					AddElement(Project.GetScene().GetModel().GetNodes().FindById(faceIndex));
				}
				// Runs once, after all elements have been added.
				RefreshElements();
				break;
			}
			}
		}

		/// <summary>
		/// Writes each setting under its name. For a field to be restored, its name must be one
		/// that ReadState's table recognises.
		/// </summary>
		protected override void WriteState(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedColor(writer, StringDecoder.DecodeString(1390533162), Tint);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681512), isVisible);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871140109), origin);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986986), BoundsWidth);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822736), BoundsHeight);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659308), BoundsDepth);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046929), PreviousOffset);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265197025), Gap);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062945), MinimumDistance);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595615), OriginZ);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString(1390533160), (int)mode);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681516), (int)Anchor);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871140098), isClosed);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986985), OffsetX);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822738), StoredDepth);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659309), isHidden);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046930), Pitch);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.ResolveCachedString(1265197030), (int)anchor);
			// The slice count is written as a named int. After it come bare z-order ints, one per
			// slice, in list order.
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062953), Slices.Count);
			foreach (PathNode item in Slices)
			{
				IntWriter.WriteInt(writer, item.GetZOrder(), 761, 707);
			}
			// Panels mode stores the panels themselves. Any other mode stores the polygon list,
			// and only if one exists.
			if (mode == CutModeKind.Panels)
			{
				BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062948), Panels.Count);
				foreach (SceneModel item2 in Panels)
				{
					item2.WriteTo(writer);
				}
			}
			else if (vertices != null)
			{
				ResourceDisposer.WriteKey(writer, StringDecoder.DecodeString(1390533157), 140, 185);
				MeshExtensions.WriteItems(vertices, writer);
			}
		}

		/// <summary>
		/// In Panels mode this rebuilds vertices from the first panel's path groups before the base
		/// collection runs. Panels must therefore hold at least one panel in that mode.
		/// </summary>
		public override void CollectResults()
		{
			if (mode == CutModeKind.Panels)
			{
				vertices = new List<Polygon2>();
				List<List<Polygon2>> list = new List<List<Polygon2>>();
				// Each path group is flattened into one list of cloned polygons. For example, a
				// group made of two lists of 3 and 2 polygons yields one list of 5 clones.
				foreach (List<List<Polygon2>> item in Panels[0].PathGroups)
				{
					List<Polygon2> list2 = new List<Polygon2>();
					foreach (List<Polygon2> item2 in item)
					{
						foreach (Polygon2 item3 in item2)
						{
							list2.Add(item3.Clone());
						}
					}
					list.Add(list2);
				}
				// The per-group lists are then concatenated in order, so vertices holds every
				// cloned polygon from all groups.
				foreach (List<Polygon2> item4 in list)
				{
					foreach (Polygon2 item5 in item4)
					{
						vertices.Add(item5);
					}
				}
			}
			// Runs in every mode, after vertices has been refreshed for Panels mode.
			base.CollectResults();
		}
	}
}
