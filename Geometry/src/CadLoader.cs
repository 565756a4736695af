/*
 * Imports a loaded drawing into the shape groups of a ClusterBuilder. LoadFile runs the base
 * loader, then ImportEntities asks the user in ItemSelectionWindow which layers and entity kinds
 * to bring in, creates a group per chosen layer and passes each record on those layers to
 * ImportRecord. ImportRecord turns each record kind into a DrawingItem, expands block references
 * by cloning, transforming and re-importing their records, and hands polylines to ImportPolyline,
 * which splits them into straight runs and bulge arcs built by AddBulgeArc. Every item then goes
 * through AddItem, which stamps the record handle and colour and filters or converts degenerate
 * items before AddToGroup attaches them. Much of this flows through fields (handle, colour, text
 * formatting, dialog options), so each step relies on values left by the record being imported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Per-import state lives in instance fields, so one loader works through one file at a time;
	/// the handle and colour fields always describe the record currently inside ImportRecord.
	/// </summary>
	public class CadLoader : DrawingLoader
	{
		/// <summary>
		/// Taken once from the builder in the constructor; LoadFile and ImportEntities index and
		/// enumerate it directly.
		/// </summary>
		private ElementCollection groups;
		private VertexBufferManager document;
		/// <summary>
		/// Assigned when the ScriptDocument entry is met during the second pass over entries; block
		/// references look their definitions up here, so it is null until that entry has been seen.
		/// </summary>
		private ScriptDocument blocks;
		/// <summary>
		/// Reset per LoadFile and raised for each imported record and for each extra polyline or
		/// bulge arc, giving numbered names.
		/// </summary>
		private int shapeCounter;
		/// <summary>
		/// fontName, isItalic, isBold, textHeight and text are written by ParseFormatting and the
		/// text branches of ImportRecord and carry over from one text record to the next until
		/// overwritten.
		/// </summary>
		private string fontName;
		private bool isItalic;
		private bool isBold;
		private double textHeight;
		private string text;
		/// <summary>
		/// Colour of the record being imported, set by UpdateColor and applied to items in AddItem.
		/// </summary>
		private Color currentColor;
		private ClusterBuilder builder;
		private DrawingItem lastItem;
		/// <summary>
		/// Handle of the record most recently entered in ImportRecord; AddItem copies it to Tag and
		/// ZOrder, so every polyline run and bulge arc split from one record shares that record's
		/// handle.
		/// </summary>
		private string handle;
		/// <summary>
		/// When true, AddItem sets the Z of every point to 0.
		/// </summary>
		private bool flatten;
		private bool firstOption;
		private bool importTexts;
		private bool importShapes;
		private bool importPoints;
		/// <summary>
		/// Read from the dialog; when on, AddToGroup puts items into one ItemGroup per layer
		/// instead of setting Layer directly, and ImportEntities may wrap whole layers after
		/// joining.
		/// </summary>
		private bool groupByLayer;
		/// <summary>
		/// Read from the dialog; when on, ImportEntities regroups every layer's items into chains
		/// found by builder.SplitIntoGroups.
		/// </summary>
		private bool joinShapes;
		/// <summary>
		/// One ItemGroup per layer, created on the first item AddToGroup receives for that layer
		/// while groupByLayer is on.
		/// </summary>
		private Dictionary<ShapeGroup2, ItemGroup> layerComposites;
		/// <summary>
		/// -1 means no colour code was seen; a colour code from ParseFormatting sets it, and since
		/// nothing here resets it, it overrides the colour of that text record and of every later
		/// text record.
		/// </summary>
		private int textColorIndex = -1;

		/// <summary>
		/// Runs StringDecoder.Initialize once, before the first CadLoader is built or any static
		/// member is used, so the key lookups below have what they need.
		/// </summary>
		static CadLoader()
		{
			StringDecoder.Initialize();
		}

		public CadLoader(ClusterBuilder clusterBuilder, VertexBufferManager manager)
		{
			// groups and builder are kept side by side: groups is enumerated, builder creates,
			// finds and removes groups.
			groups = clusterBuilder.GetGroups();
			document = manager;
			builder = clusterBuilder;
			layerComposites = new Dictionary<ShapeGroup2, ItemGroup>();
		}

		public void SetSuppressed(bool value)
		{
			// Only AddItem reads this flag.
			flatten = value;
		}

		public void SetQuiet(bool value)
		{
			// Has exactly the same effect as SetSuppressed.
			this.SetSuppressed(value);
		}

		public override void LoadFile(string path)
		{
			// Times base loading plus the whole import; the elapsed time is logged once
			// everything, including the empty-group cleanup, is done.
			TextFormatter stopwatch = new TextFormatter();
			stopwatch.Start();
			base.LoadFile(path);
			// Reset before importing so numbered names start fresh for each file.
			shapeCounter = 0;
			ImportEntities();
			// The first group is dropped only when it holds nothing and another group exists, so a
			// load never removes the last group.
			if (groups.Count > 1 && groups[0].Count == 0)
			{
				builder.RemoveGroup(groups[0].GetTitle());
			}
			stopwatch.Stop();
			Logger2.Log(stopwatch.GetElapsed());
		}

		private void ImportEntities()
		{
			// Names from the tables are added without a duplicate check; names found on records
			// are added only if not yet present.
			List<string> layerNames = new List<string>();
			foreach (ShapeEntry table in sheet.GetTables())
			{
				foreach (ConfigRecord layer in table.CreateCopy())
				{
					layerNames.Add(layer.GetName());
				}
			}
			foreach (DrawingEntry entry in entries)
			{
				if (!(entry is ScriptBlock))
				{
					continue;
				}
				foreach (ProfileRecord record in ((ScriptBlock)entry).CreateCopy())
				{
					// Records lacking this key add no name to the dialog's list.
					if (!record.GetValues().ContainsKey(StringDecoder.DecodeString5(1434660747)))
					{
						continue;
					}
					string layerName = (string)DictionaryExtensions.GetValueOrNull(record.GetValues(), StringDecoder.DecodeString2(1906432855));
					if (!layerNames.Contains(layerName))
					{
						layerNames.Add(layerName);
					}
				}
			}

			// ShowDialog blocks until the window closes; all options and the selected layer list
			// are read from it afterwards.
			ItemSelectionWindow dialog = new ItemSelectionWindow(layerNames);
			dialog.ShowDialog();
			firstOption = dialog.GetOptionOneChecked();
			importTexts = dialog.GetOptionThreeChecked();
			// An unticked first setting sets the flag on the owner's options. A ticked one leaves it as
			// it is.
			if (dialog.firstSettingBox.IsChecked == false)
			{
				groups.GetOwner().GetOptions().SetFlag(true);
			}
			// IsChecked is a nullable bool, so an indeterminate box counts as unchecked here.
			groupByLayer = dialog.secondSettingBox.IsChecked == true;
			joinShapes = dialog.thirdSettingBox.IsChecked == true;
			importShapes = dialog.GetOptionFourChecked();
			importPoints = dialog.GetOptionFiveChecked();

			foreach (ShapeEntry table in sheet.GetTables())
			{
				foreach (ConfigRecord layer in table.CreateCopy())
				{
					if (!dialog.GetSelectedItems().Contains(layer.GetName()))
					{
						continue;
					}
					// A group is created for every selected table layer before any record is
					// imported, so layers with no records still get a group.
					ShapeGroup2 group = builder.AddGroup(layer.GetName());
					// The tint is applied only when the layer carries a colour value; otherwise
					// the group keeps whatever tint AddGroup gave it.
					if (layer.GetValues().ContainsKey(StringDecoder.DecodeString3(1540053313)))
					{
						group.SetTint(GetColor((int)layer.GetValues()[StringDecoder.DecodeString6(224053817)]));
					}
					if (!layer.GetValues().ContainsKey(StringDecoder.DecodeString4(1467998255)))
					{
						continue;
					}
					string lineType = (string)layer.GetValues()[StringDecoder.ResolveString(1017064796)];
					// One particular line-type name, like a layer with no line-type value, leaves
					// the group without a dash profile.
					if (lineType == StringDecoder.DecryptString2(687115555))
					{
						continue;
					}
					foreach (ShapeEntry lineTable in sheet.GetTables())
					{
						foreach (ImageRecord pattern in lineTable.Segments())
						{
							if (pattern.GetName() != lineType)
							{
								continue;
							}
							// A pattern needs at least two values to become a profile: for values
							// [0.5, -0.25] the dashes become [0.5, 0.25] and the flag passed to
							// Profile is false because the first value is not negative.
							if (pattern.GetFloats().Length > 1 && group != null)
							{
								double[] dashes = new double[pattern.GetFloats().Length];
								for (int i = 0; i < pattern.GetFloats().Length; i++)
								{
									dashes[i] = Math.Abs(pattern.GetFloats()[i]);
								}
								group.SetSelection(new Profile(lineType, dashes, pattern.GetFloats()[0] < 0f));
							}
							// Stops at the first matching pattern in a table; a match in a later
							// table sets the profile again.
							break;
						}
					}
				}
			}

			// Second pass over entries: the ScriptDocument is captured here, so block references
			// in records that come before it in entries find blocks still null.
			foreach (DrawingEntry entry in entries)
			{
				if (entry is ScriptDocument)
				{
					blocks = (ScriptDocument)entry;
				}
				if (!(entry is ScriptBlock))
				{
					continue;
				}
				foreach (ProfileRecord record in ((ScriptBlock)entry).CreateCopy())
				{
					// Records without a layer value are filed under this default name and imported
					// only if that name was selected.
					string layerName = StringDecoder.DecodeString4(1467998826);
					if (record.GetValues().ContainsKey(StringDecoder.DecodeString2(1906432855)))
					{
						layerName = (string)DictionaryExtensions.GetValueOrNull(record.GetValues(), StringDecoder.DecryptString(1890623844));
					}
					if (!dialog.GetSelectedItems().Contains(layerName))
					{
						continue;
					}
					// A record layer missing from the tables gets its group created on first use.
					ShapeGroup2 group = builder.GetGroups().FindByName(layerName);
					if (group == null)
					{
						group = builder.AddGroup(layerName);
					}
					ImportRecord(record, group);
				}
			}

			// Joining first breaks every existing composite back into its children, then lets
			// builder.SplitIntoGroups form chains from the whole flat list of the layer.
			if (joinShapes)
			{
				foreach (ShapeGroup2 group in groups)
				{
					List<DrawingItem> items = new List<DrawingItem>();
					// A copy is enumerated because the loop reassigns Layer on the items it
					// visits.
					foreach (DrawingItem item in new List<DrawingItem>(group))
					{
						if (item.Transform == ElementKind.Composite)
						{
							foreach (DrawingItem child in ((ItemGroup)item).NeedsRedraw)
							{
								items.Add(child);
							}
							// The composite itself is detached; only its children go on into
							// chaining.
							item.Layer = null;
						}
						else
						{
							items.Add(item);
						}
					}
					foreach (List<DrawingItem> chain in builder.SplitIntoGroups(items))
					{
						// A chain of two or more items becomes a new composite on the layer; a
						// single item is put straight back on the layer.
						if (chain.Count > 1)
						{
							foreach (DrawingItem member in chain)
							{
								member.Layer = null;
							}
							ItemGroup composite = new ItemGroup(StringDecoder.DecryptString2(687115555), document, true);
							composite.NeedsRedraw.AddRange(chain);
							composite.Layer = group;
						}
						else
						{
							chain[0].Layer = group;
						}
					}
				}

				// Only applies when joining is also on: each layer with more than one entry is
				// then wrapped whole into one more composite.
				if (groupByLayer)
				{
					foreach (ShapeGroup2 group in groups)
					{
						if (group.Count <= 1)
						{
							continue;
						}
						ItemGroup composite = new ItemGroup(StringDecoder.DecryptString2(687115555), document, true);
						composite.NeedsRedraw.AddRange(group);
						foreach (DrawingItem item in new List<DrawingItem>(group))
						{
							item.Layer = null;
						}
						composite.Layer = group;
					}
				}
			}

			// Every item left on a group is finished once, after all importing and regrouping.
			foreach (ShapeGroup2 group in groups)
			{
				foreach (DrawingItem item in group)
				{
					item.Finish();
				}
			}
		}

		/// <summary>
		/// Converts one record into at most one item, chosen by the record's kind; polylines and
		/// block references add their items through other methods and leave item null here. A
		/// failure inside a branch is logged and the record is skipped, unless the item and add
		/// flag were already set.
		/// </summary>
		private void ImportRecord(ProfileRecord record, ShapeGroup2 group)
		{
			bool add = false;
			DrawingItem item = null;
			Dictionary<string, object> values = record.GetValues();
			// Counted for every record, including block contents imported through recursion.
			shapeCounter++;
			string name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString2(1906432895));
			// This lookup sits outside every try, so a record without a handle throws out of
			// ImportRecord and out of the import loop.
			handle = (string)values[StringDecoder.DecodeString(540081627)];
			// Without a name value, the name comes from the record kind with a placeholder
			// replaced by the handle.
			if (name == null)
			{
				name = PathHelper2.ToDisplayName(record.GetName()).Replace(StringDecoder.DecryptString2(687116076), handle);
			}
			if (name.EndsWith(StringDecoder.Decrypt(957505557)))
			{
				name = name + shapeCounter.ToString();
			}
			// Runs before the kind is examined so AddItem sees this record's colour; the text
			// branches run it again after adjusting the colour value.
			UpdateColor(record);
			string kind = record.GetName();

			// add is set only after both end points are read, so a line whose coordinates fail is
			// never added.
			if (kind == StringDecoder.DecodeString4(1467999037))
			{
				try
				{
					item = new LineItem(name, document, true);
					item.AddCoordinates(Converter.ToDouble(values[StringDecoder.DecodeString5(1434659963)], 0d), Converter.ToDouble(values[StringDecoder.DecodeString5(1434659965)], 0d), 0d);
					item.AddCoordinates(Converter.ToDouble(values[StringDecoder.DecodeString4(1467998253)], 0d), Converter.ToDouble(values[StringDecoder.DecodeString4(1467998267)], 0d), 0d);
					add = importShapes;
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.DecryptString2(687116078) + ex.Message);
				}
			}
			else if (kind == StringDecoder.ResolveString(1017064799))
			{
				try
				{
					item = new LineEntity(name, document, true);
					item.AddCoordinates(Converter.ToDouble(values[StringDecoder.DecodeString6(224053804)], 0d), Converter.ToDouble(values[StringDecoder.DecodeString6(224053801)], 0d), 0d);
					// Single-point records are kept only when point import is on.
					add = importPoints;
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.DecodeString4(1467998252) + ex.Message);
				}
			}
			else if (kind == StringDecoder.DecodeString2(1906432894))
			{
				try
				{
					add = importShapes;
					CircleShape circle = new CircleShape(name, document, true);
					item = circle;
					circle.AddCoordinates(Converter.ToDouble(values[StringDecoder.DecodeString2(1906432891)], 0d), Converter.ToDouble(values[StringDecoder.DecodeString2(1906432872)], 0d), 0d);
					circle.Radius = Converter.ToDouble(values[StringDecoder.DecodeString4(1467998251)], 0d);
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.DecodeString3(1540053046) + ex.Message);
				}
			}
			else if (kind == StringDecoder.DecodeString3(1540053037))
			{
				try
				{
					add = importShapes;
					ArcItem arc = new ArcItem(name, document, true);
					item = arc;
					// The arc is stored as three points: start, centre, end. Both angles are
					// negated before PolarPoint places the ends on the circle.
					Point3D center = new Point3D(Converter.ToDouble(values[StringDecoder.DecodeString4(1467998250)], 0d), Converter.ToDouble(values[StringDecoder.DecodeString4(1467998270)], 0d), 0d);
					double radius = Converter.ToDouble(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString2(1906432890)), 0d);
					double startAngle = Converter.ToDouble(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString3(1540053047)), 0d);
					Point3D start = VectorMath.PolarPoint(center, -startAngle, radius);
					double endAngle = Converter.ToDouble(DictionaryExtensions.GetValueOrNull(values, StringDecoder.ResolveString(1017064511)), 0d);
					arc.AddPoint(start);
					arc.AddPoint(center);
					arc.AddPoint(VectorMath.PolarPoint(center, -endAngle, radius));
					arc.Angle = radius;
					arc.Mirrored = false;
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.Decrypt(957505556) + ex.Message);
				}
			}
			else if (kind == StringDecoder.DecodeString6(224053816))
			{
				try
				{
					add = importShapes;
					ArcShape4 ellipse = new ArcShape4(name, document, true);
					item = ellipse;
					Point3D center = new Point3D(Converter.ToDouble(values[StringDecoder.DecryptString(1890624151)], 0d), Converter.ToDouble(values[StringDecoder.DecryptString(1890624148)], 0d), 0d);
					ellipse.AddPoint(center);
					if ((string)values[StringDecoder.DecodeString3(1540053010)] == StringDecoder.DecryptString2(687116065))
					{
						Logger2.Mark();
					}
					// The axis value is relative, so adding the centre gives the axis end point.
					// For an offset of (3, 4) the distance is 5, the major axis 10, and a ratio
					// value of 0.5 gives a minor axis of 5.
					Point3D axisEnd = new Point3D(Converter.ToDouble(values[StringDecoder.DecodeString3(1540053040)], 0d) + center.X, Converter.ToDouble(values[StringDecoder.DecodeString2(1906432885)], 0d) + center.Y, 0d);
					double majorAxis = VectorMath.Distance(center, axisEnd) * 2d;
					double minorAxis = Converter.ToDouble(values[StringDecoder.DecodeString(540081601)], 0d) * majorAxis;
					ellipse.SetWidth(minorAxis);
					ellipse.SetHeight(majorAxis);
					ellipse.Width = 360d - VectorMath.AngleBetween(center, axisEnd);
					ellipse.SetStartAngle(Converter.ToDouble(values[StringDecoder.DecodeString6(224053726)], 0d));
					ellipse.SetEndAngle(Converter.ToDouble(values[StringDecoder.DecodeString5(1434660391)], 6.283185307179586));
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.DecryptString2(687116064) + ex.Message);
				}
			}
			else if (kind == StringDecoder.DecodeString4(1467998254))
			{
				try
				{
					add = importShapes;
					// ImportPolyline adds its own items and item stays null, so the final add
					// check does nothing for polylines.
					ImportPolyline(record, group);
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.DecodeString4(1467998249) + ex.Message);
				}
			}
			else if (kind == StringDecoder.ResolveString(1017064810))
			{
				try
				{
					add = importShapes;
					ImportPolyline(record, group);
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.Decrypt(957505559) + ex.Message);
				}
			}
			else if (kind == StringDecoder.DecodeString2(1906432889) || kind == StringDecoder.DecodeString3(1540053032))
			{
				try
				{
					add = true;
					LabelShape label = new LabelShape(name, document, true);
					item = label;
					// ParseFormatting resets fontName, so a font value on the record, read just
					// below, takes precedence over any font code in the text.
					text = ParseFormatting(Converter.ToText(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString6(224053975))));
					textHeight = (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString4(1467998248));
					label.AddCoordinates((double)values[StringDecoder.DecodeString6(224053804)], (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.Decrypt(957505582)), 0d);
					if (values.ContainsKey(StringDecoder.DecodeString2(1906432865)))
					{
						fontName = (string)values[StringDecoder.DecryptString(1890624149)];
					}
					label.Name = fontName;
					// Label size is the text height times a scale factor from the record.
					label.StrokeWidth = textHeight * (double)values[StringDecoder.DecodeString4(1467998271)];
					label.Width = (double)values[StringDecoder.Decrypt(957505569)];
					label.Text = text;
					label.IsWrapped = false;
					int horizontal = 0;
					int vertical = 0;
					if (values.ContainsKey(StringDecoder.ResolveString(1017064798)))
					{
						horizontal = (int)values[StringDecoder.DecodeString4(1467998247)];
					}
					if (values.ContainsKey(StringDecoder.DecryptString(1890624146)))
					{
						vertical = (int)values[StringDecoder.DecryptString2(687116067)];
					}
					// Horizontal value 4 centres both ways and forces the vertical value to 2,
					// which the next switch also maps to Center; any other unlisted value keeps
					// the label's default alignment.
					switch (horizontal)
					{
						case 1:
							label.HorizontalAlignment = HorizontalAlignment.Center;
							break;
						case 2:
							label.HorizontalAlignment = HorizontalAlignment.Right;
							break;
						case 4:
							label.HorizontalAlignment = HorizontalAlignment.Center;
							label.VerticalAlignment = VerticalAlignment.Center;
							vertical = 2;
							break;
					}
					switch (vertical)
					{
						case 0:
							label.VerticalAlignment = VerticalAlignment.Stretch;
							break;
						case 1:
							label.VerticalAlignment = VerticalAlignment.Top;
							break;
						case 2:
							label.VerticalAlignment = VerticalAlignment.Center;
							break;
						case 3:
							label.VerticalAlignment = VerticalAlignment.Bottom;
							break;
					}
					// A non-default alignment moves the anchor to the record's alignment point
					// when it has one; otherwise the insertion point stays.
					if ((vertical > 0 || horizontal > 0) && values.ContainsKey(StringDecoder.DecryptString2(687116066)))
					{
						label.Points[0] = new Point3D((double)values[StringDecoder.DecodeString(540081600)], (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString6(224053725)), 0d);
					}
					// Writing the parsed colour index into the record before calling UpdateColor
					// again makes the inline colour win over the record's own.
					if (textColorIndex != -1)
					{
						values[StringDecoder.DecodeString(540081857)] = textColorIndex;
					}
					UpdateColor(record);
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.Decrypt(957505558) + ex.Message);
				}
				add = importTexts;
			}
			else if (kind == StringDecoder.DecodeString6(224053727))
			{
				try
				{
					add = true;
					LabelShape label = new LabelShape(name, document, true);
					item = label;
					text = ParseFormatting(Converter.ToText(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString(540081615))));
					textHeight = (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.Decrypt(957505553));
					label.AddCoordinates((double)values[StringDecoder.DecodeString(540081614)], (double)values[StringDecoder.DecodeString6(224053724)], 0d);
					label.Text = text;
					label.Name = fontName;
					if (values.ContainsKey(StringDecoder.Decrypt(957505553)))
					{
						label.StrokeWidth = textHeight * (double)values[StringDecoder.DecodeString5(1434659945)];
					}
					label.IsBold = isBold;
					label.IsItalic = isItalic;
					label.Width = (double)values[StringDecoder.DecodeString4(1467998732)];
					// A zero rotation is replaced by the angle of the direction vector when one is
					// given; a zero vector keeps rotation 0.
					if (label.Width == 0d)
					{
						double directionX = 0d;
						double directionY = 0d;
						if (values.ContainsKey(StringDecoder.Decrypt(957505552)))
						{
							directionX = (double)values[StringDecoder.DecodeString(540081613)];
						}
						if (values.ContainsKey(StringDecoder.DecodeString4(1467998246)))
						{
							directionY = (double)values[StringDecoder.DecodeString6(224053723)];
						}
						if (directionX != 0d || directionY != 0d)
						{
							Point3D target = new Point3D(label.Points[0].X + directionX, label.Points[0].Y + directionY, 0d);
							label.Width = 360d - VectorMath.AngleBetween(label.Points[0], target);
						}
					}
					int alignment = 0;
					if (values.ContainsKey(StringDecoder.DecryptString(1890624147)))
					{
						alignment = (int)values[StringDecoder.DecryptString2(687116069)];
					}
					// Values 1 to 9 form a 3 by 3 grid read row by row: 1–3 bottom, 4–6 centre,
					// 7–9 top, each running left, centre, right. Other values leave the defaults.
					switch (alignment)
					{
						case 1:
							label.HorizontalAlignment = HorizontalAlignment.Left;
							label.VerticalAlignment = VerticalAlignment.Bottom;
							break;
						case 2:
							label.HorizontalAlignment = HorizontalAlignment.Center;
							label.VerticalAlignment = VerticalAlignment.Bottom;
							break;
						case 3:
							label.HorizontalAlignment = HorizontalAlignment.Right;
							label.VerticalAlignment = VerticalAlignment.Bottom;
							break;
						case 4:
							label.HorizontalAlignment = HorizontalAlignment.Left;
							label.VerticalAlignment = VerticalAlignment.Center;
							break;
						case 5:
							label.HorizontalAlignment = HorizontalAlignment.Center;
							label.VerticalAlignment = VerticalAlignment.Center;
							break;
						case 6:
							label.HorizontalAlignment = HorizontalAlignment.Right;
							label.VerticalAlignment = VerticalAlignment.Center;
							break;
						case 7:
							label.HorizontalAlignment = HorizontalAlignment.Left;
							label.VerticalAlignment = VerticalAlignment.Top;
							break;
						case 8:
							label.HorizontalAlignment = HorizontalAlignment.Center;
							label.VerticalAlignment = VerticalAlignment.Top;
							break;
						case 9:
							label.HorizontalAlignment = HorizontalAlignment.Right;
							label.VerticalAlignment = VerticalAlignment.Top;
							break;
					}
					label.IsWrapped = false;
					if (textColorIndex != -1)
					{
						values[StringDecoder.DecodeString6(224053817)] = textColorIndex;
					}
					UpdateColor(record);
				}
				catch (Exception ex)
				{
					Logger2.Log(StringDecoder.DecodeString4(1467998245) + ex.Message);
				}
				add = importTexts;
			}
			else if (kind == StringDecoder.DecryptString2(687116079))
			{
				// Block references add nothing themselves; each record of the named block is
				// cloned, moved into place and imported recursively, so nested references expand
				// in turn.
				try
				{
					double offsetX = (double)values[StringDecoder.ResolveString(1017064807)];
					double offsetY = (double)values[StringDecoder.DecodeString5(1434659965)];
					double offsetZ = (double)values[StringDecoder.DecodeString6(224053722)];
					double scaleX = (double)values[StringDecoder.DecryptString2(687116068)];
					double scaleY = (double)values[StringDecoder.DecodeString2(1906432884)];
					double scaleZ = (double)values[StringDecoder.DecodeString(540081612)];
					double rotation = (double)values[StringDecoder.DecodeString4(1467998732)];
					string blockName = (string)values[StringDecoder.DecryptString(1890624144)];
					// A reference to an unknown block adds nothing; a null blocks field throws
					// here and the exception is logged.
					if (blocks.CreateCopy().ContainsKey(blockName))
					{
						foreach (ProfileRecord source in blocks.CreateCopy()[blockName].CreateCopy())
						{
							ProfileRecord copy = source.Clone();
							Dictionary<string, object> copyValues = copy.GetValues();
							// The reference's layer, when it has one, is copied onto every clone.
							if (values.ContainsKey(StringDecoder.ResolveString(1017064813)))
							{
								copyValues[StringDecoder.DecryptString2(687115487)] = values[StringDecoder.ResolveString(1017064813)];
							}
							// A nested reference inherits this reference's scale and rotation in
							// place of its own.
							if (copy.GetName() == StringDecoder.DecodeString2(1906432887))
							{
								copyValues[StringDecoder.DecryptString(1890624145)] = scaleX;
								copyValues[StringDecoder.DecodeString(540081611)] = scaleY;
								copyValues[StringDecoder.DecryptString2(687116071)] = scaleZ;
								copyValues[StringDecoder.DecodeString5(1434659959)] = rotation;
							}

							// Coordinate pairs are gathered from keys ending in either of two
							// suffixes, keyed by the name before the suffix; a later key for the
							// same name sets the Y of the stored point.
							Dictionary<string, Point3D> points = new Dictionary<string, Point3D>();
							foreach (string key in copyValues.Keys)
							{
								if (!points.ContainsKey(key) && key.EndsWith(StringDecoder.DecodeString6(224053721)))
								{
									if (points.ContainsKey(Converter.Before(key, StringDecoder.DecodeString(540081603))))
									{
										Point3D point = points[Converter.Before(key, StringDecoder.DecryptString2(687116070))];
										point.Y = (double)copyValues[key];
										points[Converter.Before(key, StringDecoder.DecodeString6(224053721))] = point;
									}
									else
									{
										points[Converter.Before(key, StringDecoder.DecodeString6(224053721))] = new Point3D((double)copyValues[key], 0d, 0d);
									}
								}
								if (!points.ContainsKey(key) && key.EndsWith(StringDecoder.DecryptString2(687116089)))
								{
									if (points.ContainsKey(Converter.Before(key, StringDecoder.DecodeString4(1467998244))))
									{
										Point3D point = points[Converter.Before(key, StringDecoder.DecodeString2(1906432867))];
										point.Y = (double)copyValues[key];
										points[Converter.Before(key, StringDecoder.DecryptString2(687116089))] = point;
									}
									else
									{
										points[Converter.Before(key, StringDecoder.DecryptString2(687116089))] = new Point3D((double)copyValues[key], 0d, 0d);
									}
								}
							}

							// Matrix3D applies its operations in call order: scale first, then
							// rotation about Z, whose Quaternion angle is in degrees, then
							// translation.
							Matrix3D matrix = Matrix3D.Identity;
							matrix.Scale(new Vector3D(scaleX, scaleY, scaleZ));
							matrix.Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), rotation));
							matrix.Translate(new Vector3D(offsetX, offsetY, offsetZ));
							foreach (KeyValuePair<string, Point3D> pair in points)
							{
								Point3D transformed = matrix.Transform(pair.Value);
								copyValues[pair.Key + StringDecoder.DecodeString5(1434659946)] = transformed.X;
								copyValues[pair.Key + StringDecoder.DecodeString(540081610)] = transformed.Y;
							}

							// Rotated kinds add the reference rotation to their own and take
							// |scaleX| as their scale.
							if (copy.GetName() == StringDecoder.DecodeString(540081609) || copy.GetName() == StringDecoder.DecodeString3(1540053041))
							{
								copyValues[StringDecoder.DecodeString5(1434659959)] = (double)copyValues[StringDecoder.DecodeString(540081647)] + rotation;
								copyValues[StringDecoder.ResolveString(1017064706)] = Math.Abs(scaleX);
							}
							if (copy.GetName() == StringDecoder.DecryptString2(687116088))
							{
								// Radii are scaled by |scaleX| only: a radius of 2 under scaleX of
								// -3 becomes 6.
								copyValues[StringDecoder.DecodeString4(1467998251)] = (double)copyValues[StringDecoder.ResolveString(1017064769)] * Math.Abs(scaleX);
							}
							if (copy.GetName() == StringDecoder.ResolveString(1017064768))
							{
								// Arc angles have the rotation subtracted, matching the negation
								// applied when arcs are built above.
								copyValues[StringDecoder.DecodeString2(1906432890)] = (double)copyValues[StringDecoder.DecodeString3(1540053042)] * Math.Abs(scaleX);
								copyValues[StringDecoder.DecodeString3(1540053047)] = (double)copyValues[StringDecoder.DecodeString6(224053726)] - rotation;
								copyValues[StringDecoder.DecryptString(1890623733)] = (double)copyValues[StringDecoder.DecodeString5(1434660391)] - rotation;
							}
							// A clone with its own layer goes to that layer's group; otherwise it
							// stays in the reference's group.
							if (copyValues.ContainsKey(StringDecoder.DecodeString4(1467998258)))
							{
								ImportRecord(copy, builder.GetGroups().FindByName((string)copyValues[StringDecoder.DecryptString(1890623844)]));
							}
							else
							{
								ImportRecord(copy, group);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger2.Log(string.Concat(StringDecoder.DecodeString2(1906432886), ex.Message));
				}
			}
			else if (kind == StringDecoder.DecodeString2(1906432888))
			{
				try
				{
					add = importShapes;
					SplineShape spline = new SplineShape(name, document, true);
					item = spline;
					spline.Kind = PririTra.SplineType.Bezier;
					// Bit 8 of the flags switches the curve to a B-spline and bit 1 closes it;
					// other bits are ignored.
					int flags = (int)values[StringDecoder.DecodeString4(1467998261)];
					if ((flags & 8) == 8)
					{
						spline.Kind = PririTra.SplineType.BSpline;
					}
					int count = (int)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString6(224054151));
					for (int i = 0; i < count; i++)
					{
						Point3D point = new Point3D(
							Converter.ToDouble(values[string.Concat(StringDecoder.DecryptString2(687115633), i.ToString(), StringDecoder.DecryptString(1890624150))], 0d),
							Converter.ParseDouble(DictionaryExtensions.GetValueOrNull(values, string.Concat(StringDecoder.DecodeString6(224054257), i.ToString(), StringDecoder.DecodeString4(1467998244)))),
							Converter.ParseDouble(DictionaryExtensions.GetValueOrNull(values, string.Concat(StringDecoder.DecodeString3(1540053049), i.ToString(), StringDecoder.DecodeString6(224053720)))));
						item.AddPoint(point);
					}
					if ((flags & 1) == 1)
					{
						spline.IsClosed = true;
					}
				}
				catch (Exception ex)
				{
					Logger2.Log(string.Concat(StringDecoder.Decrypt(957505555), ex.Message));
				}
			}

			// Both a built item and a set add flag are needed; the add flags come from the dialog
			// options.
			if (item != null && add)
			{
				Diagnostics2.Tick();
				AddItem(group, item);
			}
		}

		/// <summary>
		/// Walks the vertex entries, collecting straight segments into one PolylineItem and
		/// emitting an arc for each segment with a nonzero bulge, which ends the current run. With
		/// vertices A, B, C and bulges 0, 0.5, 0: B joins A's run, then the bulge on B emits
		/// polyline A–B, starts a new run at C and adds arc B–C; pending is then false, so the lone
		/// C run is never added.
		/// </summary>
		private void ImportPolyline(ProfileRecord record, ShapeGroup2 group)
		{
			// A polyline without vertices adds nothing.
			if (record.GetEntries().Count <= 0)
			{
				return;
			}
			Dictionary<string, object> values = record.GetValues();
			string name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString2(1906432895));
			if (name == null)
			{
				name = record.GetName().Replace(StringDecoder.Decrypt(957505557), (shapeCounter++).ToString());
			}
			DrawingItem polyline = new PolylineItem(name, document, true);
			// pending is true while the open run has points that still need to be added.
			bool pending = true;
			Point3D previous = new Point3D((double)record.GetEntries()[0].GetValues()[StringDecoder.DecodeString5(1434659947)], (double)record.GetEntries()[0].GetValues()[StringDecoder.DecodeString(540081608)], 0d);
			Point3D current = default(Point3D);
			polyline.AddPoint(previous);
			int pointCount = 1;
			double bulge = 0d;
			for (int i = 1; i < record.GetEntries().Count; i++)
			{
				current = new Point3D((double)record.GetEntries()[i].GetValues()[StringDecoder.DecryptString(1890624157)], (double)record.GetEntries()[i].GetValues()[StringDecoder.DecodeString3(1540053043)], 0d);
				// A segment's bulge is read from the vertex it starts at, index i - 1.
				bulge = (double)record.GetEntries()[i - 1].GetValues()[StringDecoder.DecodeString5(1434659940)];
				if (bulge == 0d)
				{
					polyline.AddPoint(current);
					pointCount++;
					pending = true;
				}
				else
				{
					// Only a run with two or more points is emitted; a one-point run just moves
					// its point to the current vertex.
					if (pointCount > 1)
					{
						AddItem(group, polyline);
						name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString5(1434660556));
						if (name == null)
						{
							name = record.GetName().Replace(StringDecoder.DecodeString4(1467998243), (shapeCounter++).ToString());
						}
						polyline = new PolylineItem(name, document, true);
						polyline.AddPoint(current);
						pointCount = 1;
					}
					else
					{
						polyline.Points[0] = current;
					}
					// The arc gets the style value of the first vertex for every segment.
					AddBulgeArc(group, previous, current, bulge, record, (string)record.GetEntries()[0].GetValues()[StringDecoder.DecodeString5(1434660737)]);
					pending = false;
				}
				previous = current;
				if (i % 500 == 0)
				{
					ThreadHelper.DoEvents();
				}
			}

			// Bit 1 of the flags closes the polyline with one more segment from the last vertex
			// back to the first, using the last vertex's bulge.
			if (((int)values[StringDecoder.DecodeString4(1467998261)] & 1) == 1)
			{
				pending = true;
				current = new Point3D((double)record.GetEntries()[0].GetValues()[StringDecoder.DecodeString2(1906432869)], (double)record.GetEntries()[0].GetValues()[StringDecoder.DecodeString3(1540053043)], 0d);
				bulge = (double)record.GetEntries()[record.GetEntries().Count - 1].GetValues()[StringDecoder.DecodeString2(1906432881)];
				if (bulge == 0d)
				{
					polyline.AddPoint(current);
					pointCount++;
					pending = true;
				}
				else
				{
					if (pointCount > 1)
					{
						AddItem(group, polyline);
						name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString2(1906432895));
						if (name == null)
						{
							name = record.GetName().Replace(StringDecoder.Decrypt(957505557), (shapeCounter++).ToString());
						}
						polyline = new PolylineItem(name, document, true);
						polyline.AddPoint(current);
						pointCount = 1;
					}
					else
					{
						polyline.AddPoint(current);
					}
					AddBulgeArc(group, previous, current, bulge, record, (string)record.GetEntries()[0].GetValues()[StringDecoder.DecodeString6(224053818)]);
					pending = false;
				}
			}

			// A run of one point reaches AddItem too, but AddItem keeps single-point items only
			// for other kinds.
			if (pending)
			{
				AddItem(group, polyline);
			}
		}

		/// <summary>
		/// Builds the arc for one bulged segment, treating the bulge as the tangent of a quarter of
		/// the arc's included angle. For start (0,0), end (2,0) and bulge 0.5: chord 2, half-angle
		/// 2·atan 0.5 with sine 0.8, radius 1.25, offset 0.75, so the centre is (1, 0.75). A bulge
		/// of 1 gives radius 1, offset 0 and a centre at the chord's midpoint.
		/// </summary>
		private void AddBulgeArc(ShapeGroup2 group, Point3D start, Point3D end, double bulge, ProfileRecord record, string style)
		{
			double chord = Math.Sqrt((end.X - start.X) * (end.X - start.X) + (end.Y - start.Y) * (end.Y - start.Y));
			double halfAngle = Math.Atan(bulge) * 2d;
			double radius = Math.Abs(chord / (2d * Math.Sin(halfAngle)));
			double centerOffset = Math.Sqrt(radius * radius - chord / 2d * (chord / 2d));
			double direction;
			// A vertical chord has no defined slope, so its direction is set to ±π/2 by whether
			// the end lies below the start.
			if (start.X.Equals(end.X))
			{
				direction = end.Y < start.Y ? -1.5707963267948966 : 1.5707963267948966;
			}
			else
			{
				direction = Math.Atan((end.Y - start.Y) / (end.X - start.X));
				// Atan covers only -π/2 to π/2; adding π puts chords running toward smaller X in
				// the other half-plane.
				if (end.X < start.X)
				{
					direction += Math.PI;
				}
			}
			double deltaX;
			double deltaY;
			// The sign and size of the bulge choose the side of the chord on which the centre
			// lies: bulges above 1 or between -1 and 0 use one side, all others the opposite side.
			if (bulge > 1d || (bulge < 0d && bulge > -1d))
			{
				deltaX = (end.X - start.X) / 2d + Math.Cos(direction - 1.5707963267948966) * centerOffset;
				deltaY = (end.Y - start.Y) / 2d + Math.Sin(direction - 1.5707963267948966) * centerOffset;
			}
			else
			{
				deltaX = (end.X - start.X) / 2d - Math.Cos(direction - 1.5707963267948966) * centerOffset;
				deltaY = (end.Y - start.Y) / 2d - Math.Sin(direction - 1.5707963267948966) * centerOffset;
			}
			ArcItem arc = new ArcItem(StringDecoder.DecryptString2(687116091) + (shapeCounter++).ToString(), document, true);
			Point3D center = new Point3D(start.X + deltaX, start.Y + deltaY, 0d);
			arc.AddPoint(start);
			arc.AddPoint(center);
			arc.AddPoint(end);
			// Zero or negative bulges give mirrored arcs.
			arc.Mirrored = bulge <= 0d;
			AddItem(group, arc);
		}

		/// <summary>
		/// Every item, whether from ImportRecord, a polyline run or a bulge arc, is finished here
		/// before attaching. The handle is parsed as hexadecimal, so "1A" gives ZOrder 26; one
		/// particular handle value is not parsed.
		/// </summary>
		private void AddItem(ShapeGroup2 group, DrawingItem item)
		{
			item.Tag = handle;
			if (handle != StringDecoder.Decrypt(957506102))
			{
				item.ZOrder = int.Parse(handle, NumberStyles.HexNumber);
			}
			// An item without points is dropped after tagging and keeps its default colour.
			if (item.Points.Count == 0)
			{
				return;
			}
			if (flatten)
			{
				for (int i = 0; i < item.Points.Count; i++)
				{
					item.Points[i] = new Point3D(item.Points[i].X, item.Points[i].Y, 0d);
				}
			}
			// Items whose colour differs from the layer tint are marked through IsReady(false).
			if (currentColor != group.GetTint())
			{
				item.IsReady(false);
			}
			// Of single-point items, only these four kinds are kept; any other one-point item,
			// such as a one-vertex polyline run, is dropped.
			if (item.Points.Count == 1)
			{
				if (item is LineEntity || item is CircleShape || item is ArcShape4 || item is LabelShape)
				{
					AddToGroup(item, group);
				}
			}
			else if (item.Points.Count == 2 && (item is PolylineItem || item is SplineShape))
			{
				LineItem line = new LineItem(StringDecoder.ResolveString(1017064632), document, true);
				line.Points.AddRange(item.Points);
				item = line;
				AddToGroup(item, group);
			}
			else if (item is LineItem)
			{
				// An LineItem whose Rotation is not positive is kept only when point import is
				// on, and then as a LineEntity at its first point.
				if (((LineItem)item).Rotation > 0d)
				{
					AddToGroup(item, group);
				}
				else if (importPoints)
				{
					LineEntity point = new LineEntity(item.Name, document, true);
					point.Color = item.Color;
					point.AddPoint(item.Points.GetFirst());
					AddToGroup(point, group);
				}
			}
			else
			{
				AddToGroup(item, group);
			}
			// Set even when the item was dropped above, so lastItem can point to an item not on
			// any group.
			item.Color = currentColor;
			lastItem = item;
		}

		/// <summary>
		/// Without groupByLayer an item joins its layer directly; with it, the item is appended to
		/// that layer's shared composite, whose Layer was set when it was created.
		/// </summary>
		private void AddToGroup(DrawingItem item, ShapeGroup2 group)
		{
			if (!groupByLayer)
			{
				item.Layer = group;
				return;
			}
			ItemGroup composite;
			layerComposites.TryGetValue(group, out composite);
			if (composite == null)
			{
				composite = new ItemGroup(StringDecoder.ResolveString(1017064632), document, true);
				layerComposites[group] = composite;
				composite.Layer = group;
			}
			composite.NeedsRedraw.Add(item);
		}

		/// <summary>
		/// Priority: an explicit colour index other than 0 or 256 on the record; else the colour of
		/// the record's layer in the sheet; else the default, which GetColor(-1) makes black.
		/// </summary>
		private void UpdateColor(ProfileRecord record)
		{
			currentColor = GetColor(-1);
			Dictionary<string, object> values = record.GetValues();
			if (values.ContainsKey(StringDecoder.DecodeString2(1906432880)))
			{
				int index = (int)values[StringDecoder.ResolveString(1017064888)];
				if (index != 0 && index != 256)
				{
					currentColor = GetColor((int)values[StringDecoder.DecodeString(540081857)]);
					return;
				}
			}
			if (sheet == null || !values.ContainsKey(StringDecoder.DecodeString(540081591)))
			{
				return;
			}
			ConfigRecord layer = sheet.FindLayer((string)values[StringDecoder.DecryptString2(687115487)]);
			if (layer != null && layer.GetValues().ContainsKey(StringDecoder.DecryptString2(687115577)))
			{
				currentColor = GetColor((int)layer.GetValues()[StringDecoder.DecryptString2(687115577)]);
			}
		}

		/// <summary>
		/// Replaces fixed sequences, unwraps braced text, then repeatedly strips a leading block of
		/// formatting codes, turning hex escapes into characters and applying the codes to the
		/// bold, italic, font, colour and height fields.
		/// </summary>
		private string ParseFormatting(string source)
		{
			string result = source.Replace(StringDecoder.DecodeString(540081590), StringDecoder.ResolveString(1017064632))
				.Replace(StringDecoder.ResolveString(1017064771), StringDecoder.DecodeString(540082150))
				.Replace(StringDecoder.DecodeString(540081589), StringDecoder.ResolveString(1017064624));
			// The font is reset to a default on every call, so a font code applies only to the
			// text it appears in.
			fontName = StringDecoder.DecodeString2(1906432699);
			if (result.StartsWith(StringDecoder.DecodeString5(1434659941)) && result.EndsWith(StringDecoder.DecryptString2(687116090)))
			{
				result = Converter.Normalize(Converter.Unwrap(result));
			}
			while (result.StartsWith(StringDecoder.DecodeString(540082168)))
			{
				string codes = Converter.Before(result, StringDecoder.DecodeString2(1906432594));
				result = Converter.After(result, StringDecoder.DecodeString3(1540053964));
				while (result.IndexOf(StringDecoder.ResolveString(1017064770)) > -1)
				{
					int index = result.IndexOf(StringDecoder.DecodeString4(1467998242));
					// Exactly four hex digits follow the escape: "00B0" becomes the character
					// U+00B0, and every occurrence of that escape is replaced at once.
					string hex = result.Substring(index + 3, 4);
					char character = (char)int.Parse(hex, NumberStyles.HexNumber);
					result = result.Replace(StringDecoder.DecodeString(540081588) + hex, character.ToString());
				}
				result = result.Replace(StringDecoder.DecodeString3(1540053965), StringDecoder.DecryptString2(687115555))
					.Replace(StringDecoder.DecryptString2(687116093), StringDecoder.DecodeString3(1540053451));
				foreach (string part in Converter.Split(codes, StringDecoder.DecodeString6(224053719)))
				{
					string code = part;
					// A leading backslash on a code is dropped before the code letter is read.
					if (code[0] == '\\')
					{
						code = Converter.From(part, 1);
					}
					switch (code[0])
					{
						case 'B':
						case 'b':
							// The letter is case-insensitive and any second character other than
							// '0' turns the style on: "b1" sets bold, "b0" clears it.
							isBold = code[1] != '0';
							break;
						case 'C':
						case 'c':
							// Sets the colour index that the text branches of ImportRecord write
							// back into the record.
							textColorIndex = Converter.ParseInt(Converter.From(code, 1));
							break;
						case 'F':
						case 'f':
							fontName = Converter.From(code, 1);
							break;
						case 'I':
						case 'i':
							isItalic = code[1] != '0';
							break;
						case 'P':
						case 'p':
							textHeight = Converter.ParseDouble(Converter.From(code, 1));
							break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Indices 5 to 9 map to fixed named colours and 1 to 4 come from helper lookups; every
		/// other index, including -1 and 0, gives black.
		/// </summary>
		private Color GetColor(int index)
		{
			switch (index)
			{
				case 1:
					return BufferBase.ResolveNamedColor(276, 374);
				case 2:
					return PathImporter.PickColor(282, 375);
				case 3:
					return BufferBase.ResolveNamedColor(824, 850);
				case 4:
					return SubmitEventArgs.GetColor(202, 177);
				case 5:
					return Colors.Blue;
				case 6:
					return Colors.Magenta;
				case 7:
					return Colors.Black;
				case 8:
					return Colors.Gray;
				case 9:
					return Colors.LightGray;
				default:
					return Colors.Black;
			}
		}

		/// <summary>
		/// Closes whichever element is currently open on writer.
		/// </summary>
		internal static void EndXmlElement(System.Xml.XmlWriter writer, int key1, int key2)
		{
			writer.WriteEndElement();
		}
	}
}
