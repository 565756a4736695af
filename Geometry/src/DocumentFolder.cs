/*
 * Keeps a tree of folders in which each node holds key/value properties, drawing documents and
 * child folders, and stores it either as directories on disk or as a tagged binary stream.
 * ScanDirectory builds the tree from a directory. It reads a settings file of key=value lines,
 * recurses into subdirectories and opens matching files as DrawingDocument2 objects. WriteManifest
 * writes the same layout back to disk. ReadFrom and WriteTo encode the tree as tag strings, each
 * followed by its payload, and end each node with a terminator string, so the two methods must
 * change together. Every node and document created while loading gets the same model that was
 * passed to its parent's constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using PdfSharp.Drawing;

namespace Geometry
{
	public class DocumentFolder : DocumentBase
	{
		/// <summary>
		/// Settings of this node. In AddChild and ResolvePaths, the value of a child's first entry
		/// names the child's directory.
		/// </summary>
		private KeyValueList properties;

		/// <summary>
		/// Typed as object, but every method that reads it casts each element to DocumentFolder, so
		/// any other type stored here throws InvalidCastException.
		/// </summary>
		private List<object> children;

		/// <summary>
		/// Holds only the documents directly in this folder, not those of its children.
		/// </summary>
		private List<DrawingDocument2> files;

		private string path;

		/// <summary>
		/// Passed on to every child folder and document created by ScanDirectory and ReadFrom.
		/// </summary>
		private ModelBase model;

		/// <summary>
		/// Returns the live collection, so a caller's changes alter this node directly.
		/// </summary>
		public KeyValueList GetProperties()
		{
			return properties;
		}

		public List<object> GetChildren()
		{
			return children;
		}

		public List<DrawingDocument2> GetFiles2()
		{
			return files;
		}

		public string GetPath()
		{
			return path;
		}

		public void SetPath(string path)
		{
			this.path = path;
		}

		public DocumentFolder(ModelBase model)
		{
			properties = new KeyValueList();
			children = new List<object>();
			files = new List<DrawingDocument2>();
			this.model = model;
			// The starting path is a decoded constant that AddChild and ResolvePaths treat as "not
			// yet assigned".
			path = StringDecoder.DecodeString6(224054228);
		}

		/// <summary>
		/// A negative or out-of-range index throws ArgumentOutOfRangeException from the list.
		/// </summary>
		public DocumentFolder this[int index]
		{
			get
			{
				return (DocumentFolder)children[index];
			}
		}

		public DocumentFolder GetChildAt(int index)
		{
			return this[index];
		}

		/// <summary>
		/// The child's path is derived only when this node has a path other than a decoded
		/// sentinel, the child has no path or still has the default, and the child has at least one
		/// property. For a parent path P, the result is P, then a decoded connector, then the safe
		/// name of the first property's value in lower case.
		/// </summary>
		public void AddChild(DocumentFolder child)
		{
			children.Add(child);
			if (path != null && Gauge.NotEquals(path, StringDecoder.Decrypt(957506102), 390, 494))
			{
				if ((child.path == null || ArcSegment.StringsEqual(child.path, StringDecoder.DecodeString5(1434660460), 199, 181)) && child.properties.Count > 0)
				{
					child.path = path + StringDecoder.DecodeString6(224054039) + PathHelper2.ToSafeName(child.properties[0].Value.ToLower());
				}
			}
		}

		/// <summary>
		/// Applies the AddChild rule to the whole subtree. Each child is recursed into even when
		/// its own path was left as it was, so deeper levels still resolve.
		/// </summary>
		public void ResolvePaths()
		{
			foreach (object item in children)
			{
				DocumentFolder child = (DocumentFolder)item;
				if (path != null && Gauge.NotEquals(path, StringDecoder.DecodeString6(224054228), 672, 712))
				{
					if ((child.path == null || ArcSegment.StringsEqual(child.path, StringDecoder.DecodeString2(1906432652), 388, 502)) && child.properties.Count > 0)
					{
						child.path = SplineShape.SelectString(path, StringDecoder.DecodeString(540082168), PathHelper2.ToSafeName(VertexBufferManager2.ReadSource(child.properties[0].Value, 895, 801)), 742, 669);
					}
				}
				child.ResolvePaths();
			}
		}

		/// <summary>
		/// Searches depth-first. At the first level that directly contains the child, it unlinks
		/// the child, deletes the child's directory and stops; otherwise it asks every child in
		/// turn.
		/// </summary>
		public void RemoveChild(DocumentFolder child)
		{
			if (children.Contains(child))
			{
				children.Remove(child);
				FileHelper.DeleteDirectory(child.GetPath());
				return;
			}
			foreach (object item in children)
			{
				DocumentFolder folderNode = (DocumentFolder)item;
				folderNode.RemoveChild(child);
			}
		}

		/// <summary>
		/// Works like RemoveChild. The disk file name is built from this folder's path, decoded
		/// parts and the document's title, and it is deleted only if it exists.
		/// </summary>
		public void RemoveFile(DrawingDocument2 file)
		{
			if (files.Contains(file))
			{
				files.Remove(file);
				if (FileChecker.FileExists(PathBuilder.Concat(path, StringDecoder.Decrypt(957506090), file.Title, StringDecoder.DecodeString4(1467998967), 824, 870), 905, 939))
				{
					Logger.DeleteFile(PathBuilder.Concat(path, StringDecoder.DecryptString(1890623645), file.Title, StringDecoder.DecodeString2(1906432560), 617, 567), 555, 585);
				}
				return;
			}
			foreach (object item in children)
			{
				DocumentFolder folderNode = (DocumentFolder)item;
				folderNode.RemoveFile(file);
			}
		}

		/// <summary>
		/// Settings, subfolders and files are read only if the directory exists.
		/// </summary>
		public void ScanDirectory(string directory)
		{
			if (Vector3Extensions.DirectoryExists(directory, 839, 777))
			{
				// Stores the directory before anything is read, so WriteManifest later writes back
				// to the same place.
				path = directory;
				if (FileChecker.FileExists(SyntaxColorizer.ConcatStrings(directory, StringDecoder.DecodeString3(1540053363), 734, 710), 372, 342))
				{
					string[] lines = DrawingGroup.ReadLines(SyntaxColorizer.ConcatStrings(directory, StringDecoder.DecodeString(540081953), 426, 434), ScriptEditorWindow.GetUtf8Encoding(486, 452), 992, 954);
					for (int i = 0; i < lines.Length; i++)
					{
						string text = lines[i];
						// Lines whose parsed text starts with a decoded prefix are skipped.
						if (Position3D.TextStartsWith(ViewportControl.ParseText(text, 89, 7), StringDecoder.DecodeString6(224054038), 962, 899))
						{
							continue;
						}
						if (ArcSegment.StringContains(ViewportControl.ParseText(text, 698, 740), StringDecoder.DecodeString3(1540053260), 512, 538))
						{
							string[] source = StringSplitter.Split(text, new char[1]
							{
								'='
							}, 769, 836);
							// A line with two '=' signs, such as "a=b=c", splits into three parts
							// and is ignored.
							if (source.Length == 2)
							{
								properties.SetValue(PathHelper2.NormalizeKey(ViewportControl.ParseText(source[0], 684, 754)), ViewportControl.ParseText(source[1], 122, 36));
							}
						}
					}
				}
			}
			else
			{
				return;
			}
			// Each subdirectory becomes a child that is added before it is scanned, so the
			// children keep the order GetDirectories returns.
			DirectoryInfo[] directories = DirectoryHelper.GetDirectories(new DirectoryInfo(directory), 185, 159);
			for (int j = 0; j < directories.Length; j++)
			{
				DirectoryInfo subDirectory = directories[j];
				DocumentFolder folderNode = new DocumentFolder(model);
				children.Add(folderNode);
				folderNode.ScanDirectory(FileInfoHelper.GetFullName(subDirectory, 246, 220));
			}
			// Opens each file that matches the decoded search pattern as a document of this
			// folder.
			FileInfo[] fileInfos = new DirectoryInfo(directory).GetFiles(StringDecoder.DecodeString4(1467998966));
			for (int k = 0; k < fileInfos.Length; k++)
			{
				FileInfo fileInfo = fileInfos[k];
				DrawingDocument2 document = new DrawingDocument2(model);
				document.Open(fileInfo.FullName);
				files.Add(document);
			}
		}

		public void WriteManifest()
		{
			// A path equal to the decoded value only gets logged; writing still goes on.
			if (ArcSegment.StringsEqual(path, StringDecoder.DecodeString2(1906432652), 49, 67))
			{
				Logger2.Log(new object[1]
				{
					StringDecoder.DecodeString(540082149)
				});
			}
			if (!Vector3Extensions.DirectoryExists(path, 893, 819))
			{
				FileHelper.CreateDirectory(path);
			}
			// Deletes the old settings file so the rewritten one holds only the current
			// properties.
			if (FileChecker.FileExists(SyntaxColorizer.ConcatStrings(path, StringDecoder.DecryptString2(687115773), 90, 66), 569, 539))
			{
				Logger.DeleteFile(SyntaxColorizer.ConcatStrings(path, StringDecoder.DecodeString2(1906432563), 504, 480), 821, 855);
			}
			List<string> list = new List<string>();
			foreach (NamedValue namedValue in properties)
			{
				list.Add(SplineShape.SelectString(namedValue.Name, StringDecoder.DecodeString5(1434660526), namedValue.Value, 416, 475));
			}
			File.WriteAllLines(SyntaxColorizer.ConcatStrings(path, StringDecoder.DecodeString(540081953), 453, 477), list, ScriptEditorWindow.GetUtf8Encoding(773, 807));
			foreach (DrawingDocument2 document in files)
			{
				document.SaveToFile(PathBuilder.Concat(path, StringDecoder.DecodeString6(224054039), document.Title, StringDecoder.Decrypt(957506280), 125, 35));
			}
			foreach (object item in children)
			{
				DocumentFolder folderNode = (DocumentFolder)item;
				folderNode.WriteManifest();
			}
		}

		public void LoadFromFile(string fileName)
		{
			if (FileChecker.FileExists(fileName, 106, 72))
			{
				FileStream fileStream = new FileStream(fileName, FileMode.Open);
				BinaryReader reader = new BinaryReader(fileStream);
				ReadFrom(reader);
				SurfacePlot2.CloseReader(reader, 239, 223);
				fileStream.Close();
			}
		}

		/// <summary>
		/// The first tag is read by LineRenderer.ReadText and the later ones by ReadString. An
		/// unrecognized tag is skipped without reading any payload. If the stream ends before the
		/// terminator, ReadString throws EndOfStreamException.
		/// </summary>
		public void ReadFrom(BinaryReader reader)
		{
			string tag = LineRenderer.ReadText(reader, 317, 297);
			while (tag != StringDecoder.DecodeString3(1540053261))
			{
				if (tag != null)
				{
					if (ArcSegment.StringsEqual(tag, StringDecoder.DecryptString(1890623554), 680, 730))
					{
						string key = LineRenderer.ReadText(reader, 670, 650);
						string value = LineRenderer.ReadText(reader, 386, 406);
						properties.SetValue(key, value);
					}
					else if (ArcSegment.StringsEqual(tag, StringDecoder.DecodeString(540081996), 295, 341))
					{
						DrawingDocument2 document = new DrawingDocument2(model);
						document.ReadContent(reader);
						// A loaded document is marked dirty, so its content is treated as unsaved.
						document.IsDirty = true;
						files.Add(document);
					}
					else if (ArcSegment.StringsEqual(tag, StringDecoder.DecryptString2(687115772), 757, 647))
					{
						DocumentFolder folderNode = new DocumentFolder(model);
						// The nested folder reads up to its own terminator, and this loop then
						// continues with the parent's next tag.
						folderNode.ReadFrom(reader);
						children.Add(folderNode);
					}
				}
				tag = reader.ReadString();
			}
		}

		public void SaveToFile(string fileName)
		{
			if (FileChecker.FileExists(fileName, 344, 378))
			{
				Logger.DeleteFile(fileName, 769, 867);
			}
			FileStream fileStream = new FileStream(fileName, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(fileStream);
			WriteTo(writer);
			writer.Close();
			fileStream.Close();
		}

		/// <summary>
		/// Writes properties, then documents, then children, each behind its tag, and the
		/// terminator last, in the order ReadFrom expects.
		/// </summary>
		public void WriteTo(BinaryWriter writer)
		{
			foreach (NamedValue namedValue in properties)
			{
				RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString5(1434660550), 418, 430);
				RouteGenerator.WriteLabel(writer, namedValue.Name, 644, 648);
				RouteGenerator.WriteLabel(writer, namedValue.Value, 743, 747);
			}
			foreach (DrawingDocument2 document in files)
			{
				RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString6(224054243), 667, 663);
				document.WriteContent(writer);
			}
			foreach (object item in children)
			{
				DocumentFolder folderNode = (DocumentFolder)item;
				RouteGenerator.WriteLabel(writer, StringDecoder.Decrypt(957506283), 710, 714);
				folderNode.WriteTo(writer);
			}
			// BinaryWriter.Write(string) writes a length-prefixed string, which ReadString in
			// ReadFrom reads back.
			writer.Write(StringDecoder.ResolveString(1017064458));
		}

		public override string ToString()
		{
			return properties.GetValue(StringDecoder.Decrypt(957506282));
		}

		[SecuritySafeCritical]
		static DocumentFolder()
		{
			// Sets up the string decoder before any member of this class decodes a constant.
			StringDecoder.Initialize();
		}

		/// <summary>
		/// The two int parameters are not used; the result depends only on the name.
		/// </summary>
		internal static System.Drawing.Color ResolveColor(string name, int key1, int key2)
		{
			return System.Drawing.Color.FromName(name);
		}

		internal static void DrawConnectorLine(XGraphics graphics, XPen pen, XPoint start, XPoint end, int key1, int key2)
		{
			graphics.DrawLine(pen, start, end);
		}

		internal static void DisposeImage(System.Drawing.Image image, int key1, int key2)
		{
			image.Dispose();
		}
	}
}
