/*
 * Keeps named groups of key/value entries in memory and reads them from, and writes them to, a
 * text file. Load sorts each trimmed line into header text, a group heading, or a key/value line
 * split on '=' and '#'. SelectGroup picks the group that AddEntry and the typed getters work on,
 * so it must run before them. Save writes the header lines first, then each group's heading
 * followed by the text of its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry {
	public class EntryStore {
		private string filePath;

		private Dictionary<string, List<Entry>> groups;

		private List<string> headerLines;

		/// <summary>
		/// Null until SelectGroup runs or Load meets a heading; AddEntry throws while it is null.
		/// </summary>
		private List<Entry> currentGroup;

		/// <summary>
		/// A store that is read from no file; the folders of the library derive from it.
		/// </summary>
		protected EntryStore() {
			groups = new Dictionary<string, List<Entry>>();
			headerLines = new List<string>();
		}

		public EntryStore(string path) {
			filePath = path;
			groups = new Dictionary<string, List<Entry>>();
			headerLines = new List<string>();
			Load();
		}

		/// <summary>
		/// Reuses an existing group or registers a new empty one under the name, so even a group
		/// with no entries gets a heading on Save.
		/// </summary>
		public void SelectGroup(string name)
		{
			if (groups.ContainsKey(name))
			{
				currentGroup = groups[name];
				return;
			}
			currentGroup = new List<Entry>();
			groups[name] = currentGroup;
		}

		public void AddEntry(string key, object value)
		{
			Entry found;
			if (currentGroup == null)
			{
				throw new Exception(StringDecoder.DecryptString4(1188681556));
			}
			found = null;
			// Only the first entry with a matching key is updated, so a duplicate key read from
			// the file keeps its later copies unchanged.
			foreach (Entry entry in currentGroup)
			{
				if (entry.Key == key)
				{
					found = entry;
					break;
				}
			}
			if (found == null)
			{
				found = new Entry();
				found.Key = key;
				currentGroup.Add(found);
			}
			// The value must be non-null because ToString is called on it; 3.5 is stored as its
			// text form, for example "3.5".
			found.Value = value.ToString();
		}

		public string GetValue(string key)
		{
			foreach (Entry entry in currentGroup)
			{
				if (entry.Key == key)
				{
					return entry.Value;
				}
			}
			return null;
		}

		public string GetValueOrDefault(string key, string defaultValue)
		{
			foreach (Entry entry in currentGroup)
			{
				if (entry.Key == key)
				{
					return entry.Value;
				}
			}
			return defaultValue;
		}

		public int GetInt(string key, int defaultValue)
		{
			// Returns the default when the key is missing or its text does not convert: "12" gives
			// 12 and "abc" gives the default. A matching entry with a null Value gives 0, since
			// Convert.ToInt32 treats null as zero.
			foreach (Entry entry in currentGroup)
			{
				if (entry.Key != key)
				{
					continue;
				}
				int result;
				try
				{
					result = Convert.ToInt32(entry.Value);
				}
				catch
				{
					result = defaultValue;
				}
				return result;
			}
			return defaultValue;
		}

		public double GetDouble(string key, double defaultValue)
		{
			foreach (Entry entry in currentGroup)
			{
				if (entry.Key != key)
				{
					continue;
				}
				double result;
				try
				{
					result = Convert.ToDouble(entry.Value);
				}
				catch
				{
					result = defaultValue;
				}
				return result;
			}
			return defaultValue;
		}

		public bool GetBool(string key, bool defaultValue)
		{
			foreach (Entry entry in currentGroup)
			{
				if (entry.Key != key)
				{
					continue;
				}
				bool result;
				try
				{
					// Accepts "true" or "false" in any letter case; "1" throws and so yields the
					// default.
					result = Convert.ToBoolean(entry.Value);
				}
				catch
				{
					result = defaultValue;
				}
				return result;
			}
			return defaultValue;
		}

		public bool Load()
		{
			groups.Clear();
			try
			{
				// A missing file still counts as success, leaving an empty store.
				if (!File.Exists(filePath))
				{
					return true;
				}
				currentGroup = null;
				string[] fileLines = File.ReadAllLines(filePath);
				string[] array2 = fileLines;
				foreach (string text in array2)
				{
					string trimmedLine = text.Trim();
					if (trimmedLine.StartsWith(StringDecoder.DecryptString(428062869)))
					{
						if (currentGroup == null)
						{
							headerLines.Add(trimmedLine);
							continue;
						}
						currentGroup.Add(new Entry(null, null, trimmedLine));
						continue;
					}
					if (trimmedLine.StartsWith(StringDecoder.DecodeText(1401822840)))
					{
						// Drops the first and last characters of the heading to get the group
						// name. A repeated heading replaces the earlier group of that name.
						trimmedLine = StringExtensions2.TrimLastChar(StringExtensions2.TrimFirstChar(trimmedLine));
						currentGroup = new List<Entry>();
						groups[trimmedLine] = currentGroup;
						continue;
					}
					if (!trimmedLine.Contains(StringDecoder.DecryptString3(871140252)))
					{
						continue;
					}
					// Splitting "a = b # c" gives the key "a " with its space kept, the value "b"
					// and the comment "c". In "a=b=c" the second '=' makes "c" the comment, and
					// any parts after the third are dropped.
					string[] lineParts = trimmedLine.Split(new char[2]
					{
						'=',
						'#'
					});
					Entry entry = new Entry();
					if (lineParts.Length > 0)
					{
						entry.Key = lineParts[0];
						if (lineParts.Length > 1)
						{
							entry.Value = lineParts[1].Trim();
						}
						if (lineParts.Length > 2)
						{
							entry.Comment = lineParts[2].Trim();
						}
					}
					currentGroup.Add(entry);
				}
			}
			catch (Exception)
			{
				// Any failure returns false and keeps whatever groups were filled before the
				// error.
				return false;
			}
			return true;
		}

		public bool Save()
		{
			try
			{
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				List<string> list = new List<string>(headerLines);
				bool needsSeparator = false;
				foreach (KeyValuePair<string, List<Entry>> item in groups)
				{
					// Separator lines go between groups, never before the first one.
					if (needsSeparator)
					{
						list.Add(StringDecoder.DecryptString3(871140242));
						list.Add(StringDecoder.DecodeString3(1596659218));
					}
					needsSeparator = true;
					list.Add(StringDecoder.DecodeText(1401822840) + item.Key + StringDecoder.DecodeString(1390533200));
					list.Add(StringDecoder.DecryptString(428062858));
					foreach (Entry item2 in item.Value)
					{
						string text = item2.ToString();
						// Entries whose text is null are left out, and that includes every entry
						// with a null Value.
						if (text != null)
						{
							list.Add(text);
						}
					}
				}
				File.WriteAllLines(filePath, list);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
	public partial class Entry {
		public string Key;

		public string Value;

		public string Comment;

		public Entry()
		{}

		public Entry(string key, string value, string comment)
		{
			this.Key = key;
			this.Value = value;
			this.Comment = comment;
		}

		public override string ToString()
		{
			string result = StringDecoder.ResolveCachedString(1265196957);
			// An entry with no value, or with a value equal to the starting text, produces no
			// line.
			if (this.Value == null || this.Value == StringDecoder.ResolveCachedString(1265196957))
			{
				return null;
			}
			if (this.Key != null)
			{
				result = result + this.Key + StringDecoder.DecodeText(1401822822);
			}
			if (this.Value != null)
			{
				result = result + this.Value;
			}
			if (this.Comment != null)
			{
				// The comment is trimmed and follows a decoded marker after the key and value.
				result = result + StringDecoder.ResolveCachedString(1265196944) + this.Comment.Trim();
			}
			return result;
		}
	}
	public partial class ItemEventArgs : EventArgs {
		public ValueCell Owner;

		public int LineNumber;

		public string Text;

		public string Label;

		public ItemEventArgs(ValueCell owner, int lineNumber, string text, string label)
		{
			this.Owner = owner;
			LineNumber = lineNumber;
			Text = text;
			this.Label = label;
		}
	}
}
