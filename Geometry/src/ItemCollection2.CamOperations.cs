/*
 * Keeps a list of CAM operations, mostly mill cutters, with a process-wide first instance and
 * label-based lookup. Reload merges cutters from the data folder into the list: entries whose
 * label already exists are updated in place and new ones are appended. If the list is still empty
 * afterwards, a default cutter is added. ExportNames writes each operation to its own file and
 * writes a list of their names. Write and Read move the same collection through a binary stream as
 * a count followed by a kind and a body for each item.
 */
using TORVITRO.Cam;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace Geometry
{
	public class ItemCollection2 : List<CamOperation>
	{
		/// <summary>
		/// Path built in the constructor; ExportNames creates this directory before saving.
		/// </summary>
		private string folder;

		/// <summary>
		/// Set by the first collection ever constructed and never replaced, so copies made later by
		/// Clone do not take it over.
		/// </summary>
		public static ItemCollection2 Instance;

		public bool HasItems()
		{
			return Count > 0;
		}

		public ItemCollection2()
		{
			folder = SyntaxColorizer.ConcatStrings(AppInfo.GetUserDataPath(), StringDecoder.Decrypt(957506285), 357, 381);
			if (Instance == null)
			{
				Instance = this;
			}
		}

		/// <summary>
		/// Deep copy: each operation is cloned, so changing the copy leaves this list's items
		/// untouched.
		/// </summary>
		public ItemCollection2 Clone()
		{
			ItemCollection2 copy = new ItemCollection2();
			foreach (CamOperation operation in this)
			{
				copy.Add(operation.Clone());
			}
			return copy;
		}

		/// <summary>
		/// Lookup returns the first operation whose label matches, or null if none does. Assignment
		/// replaces only the first match and silently does nothing when the label is absent; it
		/// never adds.
		/// </summary>
		public CamOperation this[string label]
		{
			get
			{
				foreach (CamOperation current in this)
				{
					if (ArcSegment.StringsEqual(current.GetLabel(), label, 714, 696))
					{
						return current;
					}
				}
				return null;
			}
			set
			{
				int i = 0;
				while (true)
				{
					if (i >= Count)
					{
						return;
					}
					if (ArcSegment.StringsEqual(base[i].GetLabel(), label, 514, 624))
					{
						break;
					}
					i++;
				}
				base[i] = value;
			}
		}

		/// <summary>
		/// Fallback cutter used only when Reload leaves the list empty. A stored setting equal to 1
		/// selects the larger set of speed, depth, length and tolerance; any other value selects
		/// the smaller set.
		/// </summary>
		private void AddDefaultCutter()
		{
			MillCutter cutter = new MillCutter();
			cutter.SetLabel(StringDecoder.DecodeString6(224054046));
			cutter.SetShapeType(MillType.Flat);
			if (SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString4(1467998973)) == 1)
			{
				cutter.SetSpeed(6.0);
				cutter.SetDepth(2000.0);
				cutter.SetLength(2000.0);
				cutter.SetTolerance(3.0);
			}
			else
			{
				cutter.SetSpeed(0.25);
				cutter.SetDepth(80.0);
				cutter.SetLength(80.0);
				cutter.SetTolerance(0.125);
			}
			cutter.SetOrder(0);
			Add(cutter);
		}

		/// <summary>
		/// Runs before any member is used, so the string lookups in the constructor and methods are
		/// ready.
		/// </summary>
		[SecuritySafeCritical]
		static ItemCollection2()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// The list is not cleared first, so operations missing from disk stay in it. Files are
		/// read from a names list and then from a folder scan, and both passes merge by label. Any
		/// exception stops loading and is logged, and EndUpdate still runs.
		/// </summary>
		public void Reload()
		{
			try
			{
				AppInfo.BeginUpdate(false);
				string dataPath = AppInfo.GetDataPath();
				if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(dataPath, StringDecoder.DecryptString(1890623563), 574, 550), 108, 34))
				{
					if (FileChecker.FileExists(SyntaxColorizer.ConcatStrings(dataPath, StringDecoder.DecodeString6(224054045), 538, 514), 198, 228))
					{
						string[] array = SceneLayer2.LoadLines(SyntaxColorizer.ConcatStrings(dataPath, StringDecoder.DecryptString(1890623560), 826, 802), 934, 935);
						for (int i = 0; i < array.Length; i++)
						{
							string name = array[i];
							string value = PathBuilder.Concat(dataPath, StringDecoder.DecodeString6(224054044), name, StringDecoder.DecodeString2(1906432571), 593, 527);
							if (!FileChecker.FileExists(value, 952, 922))
							{
								continue;
							}
							if (!IsOfType(value, StringDecoder.DecodeString5(1434660528)))
							{
								continue;
							}
							MillCutter cutter = new MillCutter();
							cutter.Load(value);
							if (this[cutter.GetLabel()] != null)
							{
								this[cutter.GetLabel()].CopyFrom(cutter);
							}
							else
							{
								Add(cutter);
							}
						}
					}
					string[] files = MarqueeControl.FindFiles(SyntaxColorizer.ConcatStrings(dataPath, StringDecoder.DecodeString4(1467998972), 823, 815), StringDecoder.DecodeString4(1467998971), 758, 680);
					for (int j = 0; j < files.Length; j++)
					{
						string text = files[j];
						if (!IsOfType(text, StringDecoder.DecryptString2(687115749)))
						{
							continue;
						}
						MillCutter cutter = new MillCutter();
						cutter.Load(text);
						if (this[cutter.GetLabel()] != null)
						{
							this[cutter.GetLabel()].CopyFrom(cutter);
						}
						else
						{
							Add(cutter);
						}
					}
				}
			}
			catch (Exception ex)
			{
				object[] array5 = new object[1];
				array5[0] = StringDecoder.DecryptString(1890623561) + ex.Message;
				Logger2.Log(array5);
			}
			finally
			{
				AppInfo.EndUpdate(false);
			}
			// Checked after the try block, so a failed load still produces at least one cutter.
			if (Count == 0)
			{
				AddDefaultCutter();
			}
		}

		/// <summary>
		/// Opens the file, selects a section, and compares the value it reads there with the
		/// requested type.
		/// </summary>
		private bool IsOfType(string path, string type)
		{
			DialogService reader = new DialogService(path);
			reader.SelectSection(StringDecoder.DecryptString2(687115750));
			return ArcSegment.StringsEqual(reader.ReadValue(StringDecoder.ResolveString(1017064457), type), type, 496, 386);
		}

		/// <summary>
		/// Expects the layout produced by Write. Only entries whose kind is Mill are turned into
		/// cutters and merged by label.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			int count = Polyline3D.ReadInteger(reader, 282, 270);
			for (int i = 0; i < count; i++)
			{
				ToolType toolType = (ToolType)Polyline3D.ReadInteger(reader, 578, 598);
				if (toolType != ToolType.Mill)
				{
					continue;
				}
				MillCutter cutter = new MillCutter();
				cutter.ReadBinary(reader);
				if (this[cutter.GetLabel()] != null)
				{
					this[cutter.GetLabel()].CopyFrom(cutter);
				}
				else
				{
					Add(cutter);
				}
			}
		}

		/// <summary>
		/// File names come from labels with every invalid character and each space replaced by '_'.
		/// For example, "End mill 1" becomes "End_mill_1". Operations without a label are skipped.
		/// Two labels that sanitize alike get the same file name and appear twice in the list.
		/// </summary>
		public void ExportNames()
		{
			try
			{
				FileHelper.EnsureDirectory(folder);
				FileHelper.DeleteFile(SyntaxColorizer.ConcatStrings(AppInfo.GetDataPath(), StringDecoder.DecryptString2(687115769), 927, 903));
				AppInfo.BeginUpdate(false);
				List<string> list = new List<string>();
				foreach (CamOperation current in this)
				{
					string text = current.GetLabel();
					if (text == null)
					{
						continue;
					}
					char[] array = AppSettings2.GetInvalidNameChars(847, 876);
					for (int i = 0; i < array.Length; i++)
					{
						text = OffsetPathBuilder.ReplaceChar(text, array[i], '_', 406, 477);
					}
					text = OffsetPathBuilder.ReplaceChar(text, ' ', '_', 743, 684);
					current.Save(PathBuilder.Concat(AppInfo.GetDataPath(), StringDecoder.DecodeString3(1540053366), text, StringDecoder.ResolveString(1017064456), 698, 740));
					list.Add(text);
				}
				FileHelper.WriteAllLines(SyntaxColorizer.ConcatStrings(AppInfo.GetDataPath(), StringDecoder.DecodeString2(1906432570), 163, 187), list.ToArray());
			}
			catch (Exception ex)
			{
				object[] array2 = new object[1];
				array2[0] = StringDecoder.DecryptString2(687115768) + ex.Message;
				Logger2.Log(array2);
			}
			finally
			{
				AppInfo.EndUpdate(false);
			}
		}

		/// <summary>
		/// The count written is every item, and each item is preceded by its tool kind as an int.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			PrioritizedPlacement.WriteInt(writer, Count, 546, 621);
			foreach (CamOperation operation in this)
			{
				PrioritizedPlacement.WriteInt(writer, (int)operation.GetToolKind(), 647, 712);
				operation.WriteBinary(writer);
			}
		}
	}
}
