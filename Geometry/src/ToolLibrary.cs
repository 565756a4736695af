/*
 * Holds a list of tool operations together with two text values. It finds tools by program name
 * and can insert or replace them. It also reads and writes the list in a binary stream, and saves
 * each named tool to its own file in the tools directory. WriteTo and ReadFrom use the same
 * layout: a count, then a kind integer and the tool data for each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using TORVITRO.Cam;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class ToolLibrary : List<ToolOperation>
	{
		/// <summary>
		/// Returned by Name(). It is built from the data directory in the constructor, and
		/// RebuildIndex deletes it as a file path.
		/// </summary>
		private string vCodeName;

		/// <summary>
		/// Returned by Description(). RebuildIndex copies it into every tool's notes.
		/// </summary>
		private string vPath;

		public string Name()
		{
			return vCodeName;
		}

		public void SetName(string value)
		{
			vCodeName = value;
		}

		public string Description()
		{
			return vPath;
		}

		public void SetDescription(string value)
		{
			vPath = value;
		}

		public ToolLibrary()
		{
			vCodeName = PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString2(417595409), 565, 573);
			vPath = StringDecoder.ResolveCachedString(1265196957);
		}

		/// <summary>
		/// Each tool is cloned individually, so changing the copy does not touch the originals. The
		/// constructor's default text values are then overwritten with this library's values.
		/// </summary>
		public ToolLibrary Clone()
		{
			ToolLibrary library = new ToolLibrary();
			foreach (ToolOperation tool in this)
			{
				library.Add(tool.Clone());
			}
			library.vPath = vPath;
			library.vCodeName = vCodeName;
			return library;
		}

		/// <summary>
		/// Returns the first tool whose program name matches name. It also returns a tool whose
		/// name equals one fixed value when name equals another fixed value. Returns null when
		/// nothing matches.
		/// </summary>
		public ToolOperation FindByName(string name)
		{
			foreach (ToolOperation tool in this)
			{
				if (PolylineVisual3D.StringEquals(tool.GetProgramName(), name, 31, 117))
				{
					return tool;
				}
				if (PolylineVisual3D.StringEquals(tool.GetProgramName(), StringDecoder.DecodeString(1390533345), 826, 848)
					&& PolylineVisual3D.StringEquals(name, StringDecoder.DecodeString2(417595552), 59, 81))
				{
					return tool;
				}
			}
			return null;
		}

		/// <summary>
		/// Only the first tool with a matching program name is replaced; if none matches, the tool
		/// is appended.
		/// </summary>
		public void Upsert(string name, ToolOperation tool)
		{
			bool flag = false;
			for (int i = 0; i < Count; i++)
			{
				if (PolylineVisual3D.StringEquals(this[i].GetProgramName(), name, 853, 831))
				{
					this[i] = tool;
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				Add(tool);
			}
		}

		private void AddDefaultTool()
		{
			MillTool tool = new MillTool();
			tool.SetProgramName(StringDecoder.DecryptString2(920047002));
			tool.SetShape(MillType.Flat);
			// A setting of 1 selects diameter 6.0 and safe height 3.0; any other value selects
			// 0.25 and 0.125.
			if (PropertyBag2.Instance.GetInt(StringDecoder.DecryptString3(871140165)) == 1)
			{
				tool.SetDiameter(6.0);
				tool.SetCutDepth(2000.0);
				tool.SetDepth(2000.0);
				tool.SetSafeHeight(3.0);
			}
			else
			{
				tool.SetDiameter(0.25);
				tool.SetCutDepth(80.0);
				tool.SetDepth(80.0);
				tool.SetSafeHeight(0.125);
			}
			tool.SetPasses(0);
			Add(tool);
		}

		/// <summary>
		/// Only entries with type 0 are loaded, as MillTool. A loaded tool is marked inactive, then
		/// copied into an existing tool of the same name or added if none exists.
		/// </summary>
		public void ReadFrom(BinaryReader reader)
		{
			int count = MainWindow2.ReadInt(reader, 479, 501);
			for (int i = 0; i < count; i++)
			{
				int toolType = MainWindow2.ReadInt(reader, 744, 706);
				if (toolType != 0)
				{
					continue;
				}
				MillTool tool = new MillTool();
				tool.ReadBinary(reader);
				tool.SetIsActive(false);
				if (FindByName(tool.GetProgramName()) == null)
				{
					Add(tool);
				}
				else
				{
					FindByName(tool.GetProgramName()).CopyFrom(tool);
				}
			}
		}

		public void RebuildIndex()
		{
			foreach (ToolOperation item in this)
			{
				item.SetNotes(vPath);
			}
			try
			{
				try
				{
					FileUtilities.DeleteQuietly(vCodeName);
					// Runs a command line from the tools directory before the tool files are
					// written.
					FileUtilities.TryRunCommandLine(PageEnumerator.JoinText(AppPaths.GetToolsDirectory(), StringDecoder.DecodeString(1390533278), 95, 87));
					AppPaths.BeginFileUpdate(false);
					List<string> names = new List<string>();
					foreach (ToolOperation item in this)
					{
						string name = item.GetProgramName();
						// Tools without a program name are neither saved nor listed.
						if (name == null)
						{
							continue;
						}
						item.SaveToFile(SlideGroup.Concatenate(AppPaths.GetToolsDirectory(), StringDecoder.DecryptString2(920047079), name, StringDecoder.DecodeText(1401822893), 443, 436));
						names.Add(name);
					}
					FileUtilities.TryWriteLines(PageEnumerator.JoinText(AppPaths.GetToolsDirectory(), StringDecoder.DecodeString(1390533273), 889, 881), names.ToArray());
				}
				catch (Exception ex)
				{
					FileLogger.Write(new object[1]
					{
						StringDecoder.DecryptString4(1188681718) + AxisBuffer.GetExceptionMessage(ex, 562, 590)
					});
				}
			}
			finally
			{
				// Runs even after a logged exception, so every BeginFileUpdate call gets its
				// matching EndFileUpdate.
				AppPaths.EndFileUpdate(false);
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			IntWriter.WriteInt(writer, Count, 437, 399);
			foreach (ToolOperation item in this)
			{
				int num = (int)item.GetToolKind();
				IntWriter.WriteInt(writer, num, 5, 63);
				item.WriteBinary(writer);
			}
		}

		[System.Security.SecuritySafeCritical]
		static ToolLibrary()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Only the element's IsVisible is returned; the two integers are ignored.
		/// </summary>
		internal static bool IsElementVisible(UIElement element, int first, int second)
		{
			return element.IsVisible;
		}
	}
}
