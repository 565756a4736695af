/*
 * Holds a tree of folders, each with metadata, child folders and diagram documents, and moves that
 * tree between memory, a directory on disk and a single binary stream. LoadFromDirectory and
 * SaveIndex mirror the directory layout: an index file holds the metadata, subdirectories become
 * child folders, and matching files become documents. WriteTo and ReadFrom use tagged string
 * records for metadata, documents and folders, closed by an end tag. AttachChild and
 * ResolveChildPaths give children without a path one built from the parent's path and the child's
 * first metadata value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class Folder : ItemModel
	{
		[System.Runtime.CompilerServices.SpecialName]
		public PropertyBag3 Metadata()
		{
			return this.metadata;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public System.Collections.Generic.List<object> Folders()
		{
			return this.folders;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public System.Collections.Generic.List<DiagramDocument> Files() // Files
		{
			return this.files;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string Path() // Path
		{
			return this.path;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetPath(string path) // Path
		{
			this.path = path;
		}

		public Folder(CadObject owner)
		{
			this.metadata = new PropertyBag3();
			this.folders = new System.Collections.Generic.List<object>();
			this.files = new System.Collections.Generic.List<DiagramDocument>();
			this.owner = owner;
			this.path = StringDecoder.ResolveCachedString(1265196957);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Folder GetItem(int index)
		{
			// Throws if the index is out of range, or if the entry at it is not a Folder, since
			// the list is typed as object.
			return (Folder)this.folders[index];
		}

		public void AttachChild(Folder folder)
		{
			// The child is added even when no path can be derived for it.
			this.folders.Add(folder);
			if (this.path != null && this.path != StringDecoder.DecodeString(1390533207))
			{
				if (folder.path == null || folder.path == StringDecoder.DecryptString(428062858))
				{
					if (folder.metadata.Count > 0)
					{
						// The child's first metadata value is lowercased and sanitized and then
						// appended to the parent path after a joining string; a child with no
						// metadata keeps its empty or null path.
						folder.path = this.path + StringDecoder.ResolveCachedString(1265196882) + StringExtensions2.Sanitize(folder.metadata[0].Value.ToLower());
					}
				}
			}
		}

		public void ResolveChildPaths()
		{
			foreach (Folder sub in this.folders)
			{
				// Compares with the same value the constructor assigns, so a parent still on its
				// default path passes nothing down. Its children are still visited below.
				if (this.path != null && this.path != StringDecoder.ResolveCachedString(1265196957))
				{
					if (sub.path == null || sub.path == StringDecoder.DecodeString3(1596659218))
					{
						if (sub.metadata.Count > 0)
						{
							sub.path = this.path + StringDecoder.DecodeText(1401822823) + StringExtensions2.Sanitize(sub.metadata[0].Value.ToLower());
						}
					}
				}
				// Recursion happens after this child's path is set, so grandchildren build on the
				// path just derived.
				sub.ResolveChildPaths();
			}
		}

		public void RemoveFolder(Folder folder)
		{
			// Only the first folder in the tree that holds the target acts. The search goes depth
			// first, and every branch is tried until a match.
			if (this.folders.Contains(folder))
			{
				this.folders.Remove(folder);
				// The directory is deleted using the child's current path, so a child with no
				// derived path has no matching directory.
				FileUtilities.TryDeleteDirectory(folder.Path(), true);
			}
			else
			{
				foreach (Folder sub in this.folders)
				{
					sub.RemoveFolder(folder);
				}
			}
		}

		public void RemoveFile(DiagramDocument file)
		{
			if (this.files.Contains(file))
			{
				this.files.Remove(file);
				// IsPlainFileName returns true for a null title, so only titles with invalid
				// file-name characters skip deletion.
				if (IsPlainFileName(file.Title) && File.Exists(this.path + StringDecoder.DecodeString(1390533192) + file.Title + StringDecoder.DecodeString4(978986841)))
				{
					File.Delete(this.path + StringDecoder.DecryptString3(871140228) + file.Title + StringDecoder.DecodeString3(1596659409));
				}
			}
			else
			{
				foreach (Folder sub in this.folders)
				{
					sub.RemoveFile(file);
				}
			}
		}

		public void LoadFromDirectory(string path)
		{
			if (Directory.Exists(path))
			{
				// The path is only taken when the directory exists; otherwise the folder is left
				// untouched.
				this.path = path;
				if (File.Exists(path + StringDecoder.DecryptString4(1188681703)))
				{
					string[] lines = File.ReadAllLines(path + StringDecoder.DecodeText(1401822909), System.Text.Encoding.UTF8);
					foreach (string line in lines)
					{
						if (ShapeFileImporter.MatchesAffix(line.Trim(), StringDecoder.ResolveCachedString(1265196883), 360, 338))
						{
							continue;
						}
						if (!line.Trim().Contains(StringDecoder.DecryptString4(1188681702)))
						{
							continue;
						}
						string[] parts = line.Split(new char[] { '=' });
						// A line whose value itself contains '=' splits into more than two parts
						// and is dropped.
						if (parts.Length == 2)
						{
							// Keys are capitalized on load, so keys differing only in case map to
							// the same capitalized key.
							this.metadata.SetProperty(StringExtensions2.Capitalize(parts[0].Trim()), parts[1].Trim());
						}
					}
				}
			}
			else
			{
				return;
			}
			DirectoryInfo[] directories = new DirectoryInfo(path).GetDirectories();
			foreach (DirectoryInfo directory in directories)
			{
				Folder sub = new Folder(owner);
				// The child is added to the list before loading, so a failed load still leaves it
				// in the tree.
				this.folders.Add(sub);
				sub.LoadFromDirectory(PromptShape.GetNameOrExtension(directory, 555, 535));
			}
			FileInfo[] fileInfos = new DirectoryInfo(path).GetFiles(StringDecoder.DecodeString4(978986840));
			foreach (FileInfo fileInfo in fileInfos)
			{
				DiagramDocument document = new DiagramDocument(owner);
				document.ReadDocument(fileInfo.FullName);
				this.files.Add(document);
			}
		}

		public void SaveIndex()
		{
			if (this.path == StringDecoder.DecodeString3(1596659218))
			{
				// Only logs; the save goes on with that path.
				FileLogger.Write(new object[] { StringDecoder.DecodeText(1401822842) });
			}
			if (!Directory.Exists(this.path))
			{
				FileUtilities.TryRunCommandLine(this.path);
			}
			// Any old index is deleted before the rewrite, so the index ends up holding only the
			// current metadata.
			if (File.Exists(this.path + StringDecoder.DecryptString2(920047083)))
			{
				File.Delete(this.path + StringDecoder.DecodeString3(1596659410));
			}
			List<string> lines = new List<string>();
			foreach (NamedItem item in this.metadata)
			{
				lines.Add(item.Name + StringDecoder.DecryptString(428062804) + item.Value);
			}
			System.IO.File.WriteAllLines(this.path + StringDecoder.DecodeText(1401822909), lines, System.Text.Encoding.UTF8);
			foreach (DiagramDocument file in this.files)
			{
				// Documents whose titles hold invalid file-name characters stay in memory but are
				// not written.
				if (!IsPlainFileName(file.Title))
				{
					continue;
				}
				file.SaveFile(this.path + StringDecoder.ResolveCachedString(1265196882) + file.Title + StringDecoder.DecodeString(1390533265));
			}
			foreach (Folder sub in this.folders)
			{
				sub.SaveIndex();
			}
		}

		public void LoadFromFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
				System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
				this.ReadFrom(reader);
				reader.Close();
				stream.Close();
			}
		}

		public void ReadFrom(System.IO.BinaryReader reader)
		{
			string tag = reader.ReadString();
			// Reading stops only at the end tag. A tag matching none of the three cases is
			// skipped, and the next string is read as a tag.
			while (tag != StringDecoder.DecryptString4(1188681625))
			{
				if (tag == StringDecoder.DecryptString3(871140178))
				{
					string name = reader.ReadString();
					string value = reader.ReadString();
					this.metadata.SetProperty(name, value);
				}
				else if (tag == StringDecoder.DecodeText(1401822910))
				{
					DiagramDocument document = new DiagramDocument(owner);
					document.ReadContent(reader);
					// Documents read from a stream are marked dirty, which differs from directory
					// loading, which does not set the flag.
					document.IsDirty = true;
					this.files.Add(document);
				}
				else if (tag == StringDecoder.DecryptString2(920047082))
				{
					Folder sub = new Folder(owner);
					// Nested folders are read in place: the child reads its own records up to its
					// own end tag before this loop goes on.
					sub.ReadFrom(reader);
					this.folders.Add(sub);
				}
				tag = reader.ReadString();
			}
		}

		public void SaveToFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}
			// Only the stream and writer are closed on success; an exception from WriteTo leaves
			// them open.
			System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			this.WriteTo(writer);
			writer.Close();
			stream.Close();
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			foreach (NamedItem item in this.metadata)
			{
				writer.Write(StringDecoder.DecryptString(428062805));
				writer.Write(item.Name);
				writer.Write(item.Value);
			}
			foreach (DiagramDocument file in this.files)
			{
				writer.Write(StringDecoder.ResolveCachedString(1265196880));
				file.WriteContent(writer);
			}
			foreach (Folder sub in this.folders)
			{
				writer.Write(StringDecoder.DecodeString(1390533264));
				sub.WriteTo(writer);
			}
			// The end tag is written after every record, so each nested WriteTo closes its own
			// level, matching ReadFrom's loop.
			writer.Write(StringDecoder.DecodeString2(417595502));
		}

		public override string ToString()
		{
			// The display text is the value of one metadata key.
			return this.metadata.GetValue(StringDecoder.DecodeString(1390533267));
		}

		private static bool IsPlainFileName(string name)
		{
			// Null names count as plain.
			return name == null || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
		}

		private PropertyBag3 metadata;

		private System.Collections.Generic.List<object> folders;

		private System.Collections.Generic.List<DiagramDocument> files;

		private string path;

		private CadObject owner;
	}
}
