/*
 * Saves and restores a toolpath shape's settings and geometry as named fields, and rebuilds its
 * contour list from them. WriteTo writes each setting under its own key, then the layer z-orders,
 * then either the stroke meshes or the contours. ReadFrom is called with one field name at a time,
 * turns that name into an index through a table built on first use, and sets the matching member.
 * Read-back strokes and contours also fill Strokes, StrokeGroups and Fragments. Rebuild flattens
 * the first stroke's segment groups, or the stored cells in Outline mode, into Cells, and
 * GetLayerCount counts those same contours.
 */
using TORVITRO.Cam;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO;
using Color = System.Windows.Media.Color;
using System.IO;
using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;
using Colors = System.Windows.Media.Colors;

namespace Geometry
{
	public partial class ToolpathGenerator : Shape3D
	{
		/// <summary>
		/// Maps each stored field name to the case index used by ReadFrom; it stays null until
		/// GetFieldKeys first runs.
		/// </summary>
		private static Dictionary<string, int> fieldKeys;

		/// <summary>
		/// Builds the 29-entry name-to-index table on the first call and returns the same
		/// dictionary on every later call. Each index from 0 to 28 has exactly one case in
		/// ReadFrom's switch.
		/// </summary>
		private static Dictionary<string, int> GetFieldKeys()
		{
			if (fieldKeys == null)
			{
				Dictionary<string, int> keys = new Dictionary<string, int>(29);
				keys.Add(StringDecoder.Decrypt(957506217), 0);
				keys.Add(StringDecoder.DecryptString2(687115700), 1);
				keys.Add(StringDecoder.DecryptString(1890623550), 2);
				keys.Add(StringDecoder.DecodeString5(1434660585), 3);
				keys.Add(StringDecoder.DecodeString(540082113), 4);
				keys.Add(StringDecoder.Decrypt(957506216), 5);
				keys.Add(StringDecoder.DecryptString2(687115607), 6);
				keys.Add(StringDecoder.DecryptString(1890623551), 7);
				keys.Add(StringDecoder.DecodeString5(1434660386), 8);
				keys.Add(StringDecoder.DecodeString(540082042), 9);
				keys.Add(StringDecoder.DecodeString4(1467998901), 10);
				keys.Add(StringDecoder.DecryptString(1890623548), 11);
				keys.Add(StringDecoder.DecodeString3(1540053322), 12);
				keys.Add(StringDecoder.Decrypt(957506219), 13);
				keys.Add(StringDecoder.ResolveString(1017064500), 14);
				keys.Add(StringDecoder.DecodeString5(1434660352), 15);
				keys.Add(StringDecoder.DecodeString6(224054100), 16);
				keys.Add(StringDecoder.DecryptString2(687115695), 17);
				keys.Add(StringDecoder.DecodeString2(1906432524), 18);
				keys.Add(StringDecoder.DecodeString(540082041), 19);
				keys.Add(StringDecoder.DecodeString4(1467998900), 20);
				keys.Add(StringDecoder.DecryptString(1890623511), 21);
				keys.Add(StringDecoder.DecodeString3(1540053323), 22);
				keys.Add(StringDecoder.Decrypt(957506113), 23);
				keys.Add(StringDecoder.ResolveString(1017064503), 24);
				keys.Add(StringDecoder.DecodeString5(1434660586), 25);
				keys.Add(StringDecoder.DecodeString6(224054099), 26);
				keys.Add(StringDecoder.DecryptString2(687115597), 27);
				keys.Add(StringDecoder.DecodeString2(1906432523), 28);
				fieldKeys = keys;
			}
			return fieldKeys;
		}

		/// <summary>
		/// Handles one named field per call and reads only that field's data from the reader. A
		/// null name or a name that is not in the table leaves the reader where it is, after the
		/// resets below.
		/// </summary>
		protected override void ReadFrom(BinaryReader reader, string name, DrawingDocument document)
		{
			// These resets run on every call, before the key lookup, so each field read starts
			// with the job ready, disabled and with a key id list, created if missing.
			IsReady = true;
			IsEnabled = false;
			KeyIds = KeyIds ?? new List<long>();
			int fieldIndex;
			if (name == null || !GetFieldKeys().TryGetValue(name, out fieldIndex))
			{
				return;
			}
			// Each case reads exactly the bytes its field was written with, so a wrong case would
			// shift every later read in the stream.
			switch (fieldIndex)
			{
				case 0:
					IsVisible = ElementList.ReadFlag(reader, 627, 603);
					break;
				case 1:
					IsLocked = ElementList.ReadFlag(reader, 575, 535);
					break;
				case 2:
					IsSolid = ElementList.ReadFlag(reader, 245, 221);
					break;
				case 3:
					Weight = BinaryHelpers.ReadBinaryDouble(reader, 586, 566);
					break;
				case 4:
					IsInverted = ElementList.ReadFlag(reader, 957, 917);
					break;
				case 5:
					origin = BinaryHelper.ReadPoint3D(reader);
					break;
				case 6:
					Margin = BinaryHelpers.ReadBinaryDouble(reader, 334, 306);
					break;
				case 7:
					Offset = BinaryHelpers.ReadBinaryDouble(reader, 916, 1000);
					break;
				case 8:
					Density = BinaryHelpers.ReadBinaryDouble(reader, 270, 370);
					break;
				case 9:
					Pitch = BinaryHelpers.ReadBinaryDouble(reader, 469, 425);
					break;
				case 10:
					Bias = BinaryHelpers.ReadBinaryDouble(reader, 942, 978);
					break;
				case 11:
					Gap = BinaryHelpers.ReadBinaryDouble(reader, 271, 371);
					break;
				case 12:
					mode = (FillStyle)Polyline3D.ReadInteger(reader, 304, 292);
					break;
				case 13:
					engraveMethod = (Engrave3DMethod)Polyline3D.ReadInteger(reader, 402, 390);
					break;
				case 14:
					IsMirrored = ElementList.ReadFlag(reader, 55, 31);
					break;
				case 15:
					IsFlipped = ElementList.ReadFlag(reader, 512, 552);
					break;
				case 16:
					color = BinaryHelper.ReadColor(reader);
					break;
				case 17:
					Edge = (Alignment2)Polyline3D.ReadInteger(reader, 67, 87);
					break;
				case 18:
					Thickness2 = BinaryHelpers.ReadBinaryDouble(reader, 1010, 910);
					break;
				case 19:
					rotation = BinaryHelpers.ReadBinaryDouble(reader, 386, 510);
					break;
				case 20:
					IsClosed = ElementList.ReadFlag(reader, 87, 127);
					break;
				case 21:
					Repeat = Polyline3D.ReadInteger(reader, 975, 987);
					break;
				case 22:
					tolerance = BinaryHelpers.ReadBinaryDouble(reader, 855, 811);
					break;
				case 23:
					Travel = (Alignment)Polyline3D.ReadInteger(reader, 469, 449);
					break;
				case 24:
					Height = BinaryHelpers.ReadBinaryDouble(reader, 585, 565);
					break;
				case 25:
					{
						// The key id list is replaced, not appended to, so an earlier read is
						// discarded; a count of zero or less leaves it empty.
						int keyCount = Polyline3D.ReadInteger(reader, 140, 152);
						KeyIds = new List<long>();
						for (int i = 0; i < keyCount; i++)
						{
							KeyIds.Add(SplashWindow.ReadLong(reader, 970, 986));
						}
						break;
					}
				case 26:
					{
						// Each mesh gets the current color as its edge color, so a color field
						// read earlier in the stream is used here. Meshes are added to Strokes
						// without clearing it.
						int strokeCount = Polyline3D.ReadInteger(reader, 585, 605);
						for (int i = 0; i < strokeCount; i++)
						{
							GridMesher mesher = new GridMesher();
							mesher.Tessellator(scene);
							// Fill color comes from the canvas default, not from any stored field.
							mesher.FillColor(canvas.GetDefaultColor());
							mesher.EdgeColor(color);
							mesher.Read(reader);
							Strokes.Add(mesher);
							// The mesh is rebuilt after its data is read so that SegmentGroups
							// below returns groups for the loaded geometry.
							mesher.Rebuild(true);
							// This is overwritten on every pass, so after the loop it holds the
							// groups of the last mesh read.
							StrokeGroups = mesher.SegmentGroups();
						}
						break;
					}
				case 27:
					// Cells is replaced, but each contour adds a new fragment to Fragments, which
					// is not cleared first.
					Cells = new List<Contour>();
					MeshExtensions.ReadElements(Cells, reader);
					foreach (Contour current in Cells)
					{
						Fragments.Add(scene.CreateFragment(current.ToPoints(), base.color));
					}
					break;
				case 28:
					{
						// Count and ids are read as raw Int32 values, with no helper call in
						// between.
						int layerCount = reader.ReadInt32();
						for (int i = 0; i < layerCount; i++)
						{
							int zOrder = reader.ReadInt32();
							// Each id is looked up under the default layer of the document's root.
							RegisterLayer(canvas.GetDocument().GetRoot().DefaultLayer().FindItemById(zOrder));
						}
						// Called once, after every layer in the stream has been registered.
						AttachLayers();
						break;
					}
			}
		}

		/// <summary>
		/// Each field is written under its own key so ReadFrom can look it up by name. Stroke
		/// meshes take priority: contours are written only when there are no strokes and the
		/// contour list is not null.
		/// </summary>
		protected override void WriteTo(BinaryWriter writer)
		{
			// Color is written before the stroke meshes, which case 26 of ReadFrom relies on for
			// each mesh's edge color when fields come back in stream order.
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540082040), IsVisible);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString2(1906432522), IsLocked);
			BinaryHelper.WriteBool(writer, StringDecoder.DecryptString2(687115703), IsSolid);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString6(224054098), Weight);
			BinaryHelper.WriteColor(writer, StringDecoder.DecodeString5(1434660587), color);
			BinaryHelper.WriteBool(writer, StringDecoder.ResolveString(1017064645), IsInverted);
			BinaryHelper.WritePoint3D(writer, StringDecoder.Decrypt(957506216), origin);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString3(1540053438), Margin);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623551), Offset);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998794), Density);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082042), Pitch);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432766), Bias);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115693), Gap);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString6(224054097), (int)mode);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660580), (int)engraveMethod);
			BinaryHelper.WriteBool(writer, StringDecoder.ResolveString(1017064500), IsMirrored);
			BinaryHelper.WriteBool(writer, StringDecoder.Decrypt(957506218), IsFlipped);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString3(1540053316), (int)Edge);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623549), Thickness2);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998899), rotation);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString(540082023), IsClosed);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString2(1906432517), Repeat);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115682), tolerance);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString6(224054096), (int)Travel);
			BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString5(1434660581), Height);
			// The count goes under a named key, and the z-orders follow it with no key of their
			// own.
			BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064646), Layers.Count);
			// Only the z-order of each layer is written, which is what the layer case in
			// ReadFrom looks up again.
			foreach (DrawingItem current3 in Layers)
			{
				PrioritizedPlacement.WriteInt(writer, current3.ZOrder, 73, 6);
			}
			// If there is at least one stroke, only the meshes are written and Cells is skipped,
			// even when it holds contours.
			if (Strokes.Count > 0)
			{
				BinaryHelper.WriteInt(writer, StringDecoder.DecodeString(540082022), Strokes.Count);
				foreach (GridMesher current2 in Strokes)
				{
					current2.Write(writer);
				}
			}
			else if (Cells != null)
			{
				// This uses the same key that maps to case 27 in ReadFrom, so the contours come
				// back into Cells.
				RouteGenerator.WriteLabel(writer, StringDecoder.DecryptString2(687115597), 482, 494);
				MeshExtensions.WriteElements(Cells, writer);
			}
		}

		/// <summary>
		/// Builds one contour list per group. In Outline mode the only group is a copy of Cells. In
		/// any other mode the groups come from the first stroke's segment groups, so Strokes must
		/// hold at least one mesh. The groups are then flattened back into a new Cells list and
		/// NeedsRebuild is cleared before the base rebuild runs.
		/// </summary>
		public override void Rebuild()
		{
			List<List<Contour>> list = new List<List<Contour>>();
			if (mode == FillStyle.Outline)
			{
				list.Add(new List<Contour>(Cells));
			}
			else
			{
				// The parts of each segment group are joined into one list, so a group with parts
				// [a, b] and [c] becomes [a, b, c].
				foreach (List<List<Contour>> group in Strokes[0].SegmentGroups())
				{
					List<Contour> contours = new List<Contour>();
					foreach (List<Contour> part in group)
					{
						foreach (Contour current in part)
						{
							contours.Add(current);
						}
					}
					list.Add(contours);
				}
			}
			// The reversal applies only to a mirrored shape that is either inverted with the
			// Horizontal method or not inverted with method value 0.
			if (IsMirrored && ((IsInverted && engraveMethod == Engrave3DMethod.Horizontal) || (!IsInverted && engraveMethod == 0)))
			{
				foreach (List<Contour> contours in list)
				{
					// The order inside each group is reversed and every contour's direction is
					// flipped, but the groups keep their order. For example, groups [a, b] and [c]
					// become [b', a'] and [c'], which gives Cells = b', a', c'.
					contours.Reverse();
					foreach (Contour current in contours)
					{
						current.ReverseDirection(true);
					}
				}
			}
			Cells = new List<Contour>();
			foreach (List<Contour> contours in list)
			{
				foreach (Contour current in contours)
				{
					Cells.Add(current);
				}
			}
			NeedsRebuild = false;
			base.Rebuild();
		}

		/// <summary>
		/// Counts every contour in every part of every segment group of the first stroke. For
		/// example, parts holding 2 and 3 contours give 5. With no strokes the count is 0. In
		/// Outline mode the stroke count is replaced by Cells.Count, so Cells must not be null
		/// there.
		/// </summary>
		public override int GetLayerCount()
		{
			int contourCount = 0;
			if (Strokes.Count > 0)
			{
				foreach (List<List<Contour>> group in Strokes[0].SegmentGroups())
				{
					foreach (List<Contour> part in group)
					{
						foreach (Contour current in part)
						{
							contourCount++;
						}
					}
				}
			}
			if (mode == FillStyle.Outline)
			{
				contourCount = Cells.Count;
			}
			return contourCount;
		}

		/// <summary>
		/// Tab support is switched on for this shape in every case.
		/// </summary>
		public override bool UsesTabs()
		{
			return true;
		}
	}
}
