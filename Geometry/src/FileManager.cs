/*
 * Keeps a tree of DocumentFolder nodes under a root built from the model, tracks a current folder,
 * and raises events when the current folder changes or when documents and folders are added,
 * removed or changed. ScanDirectories fills the root from the subdirectories of basePath. OpenPath
 * loads a folder from a file and either attaches it under the current folder or merges it into the
 * current folder. Handler registration uses compare-exchange loops, so concurrent subscriptions do
 * not overwrite each other. Bulk changes are bracketed by the model's BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
namespace Geometry
{
	public class FileManager
	{
		private DocumentFolder root;
		private string basePath;
		private DocumentFolder current;
		private ModelBase model;
		private EventHandler changed;
		private ItemHandler itemChanged;
		private ItemHandler itemAdded;
		private ItemHandler itemRemoved;
		/// <summary>
		/// Only the first FileManager constructed is stored here; later instances leave it
		/// unchanged.
		/// </summary>
		public static FileManager Instance;
		public void AddChanged(EventHandler handler)
		{
			EventHandler a;
			EventHandler b;
			EventHandler c;
			// Reads the delegate, combines it with the handler, and stores the result only if the
			// field still holds the value that was read; if another thread changed it meanwhile,
			// the loop retries with that newer value.
			for(a = changed;;)
			{
				b = a;
				c = (EventHandler)DelegateCombiner.Combine(b, handler, 557, 593);
				a = Interlocked.CompareExchange<EventHandler>(ref changed, c, b);
				if(a == (object)b)
				{
					break;
				}
			}
		}
		public void AddItemChanged(ItemHandler handler)
		{
			ItemHandler a;
			ItemHandler b;
			ItemHandler c;
			for(a = itemChanged;;)
			{
				b = a;
				c = (ItemHandler)DelegateCombiner.Combine(b, handler, 813, 849);
				a = Interlocked.CompareExchange<ItemHandler>(ref itemChanged, c, b);
				if(a == (object)b)
				{
					break;
				}
			}
		}
		public void AddItemAdded(ItemHandler handler)
		{
			ItemHandler a;
			ItemHandler b;
			ItemHandler c;
			for(a = itemAdded;;)
			{
				b = a;
				c = (ItemHandler)DelegateCombiner.Combine(b, handler, 175, 211);
				a = Interlocked.CompareExchange<ItemHandler>(ref itemAdded, c, b);
				if(a == (object)b)
				{
					break;
				}
			}
		}
		public List<object> GetItems()
		{
			return this.root.GetChildren();
		}
		public DocumentFolder GetCurrent()
		{
			// Falls back to the first top-level folder, so an empty root leaves current as
			// whatever root[0] gives.
			if(this.current == null)
			{
				this.current = this.root[0];
			}
			return this.current;
		}
		/// <summary>
		/// Assigning the folder that is already current raises nothing.
		/// </summary>
		public void SetCurrent(DocumentFolder node)
		{
			if(this.current != node)
			{
				this.current = node;
				if(changed != null)
				{
					SettingsStore.RaiseEvent(changed, this, EventArgs.Empty, 182, 212);
				}
			}
		}
		public DocumentFolder GetRoot()
		{
			return this.root;
		}
		public FileManager(ModelBase model)
		{
			if(Instance == null)
			{
				Instance = this;
			}
			this.model = model;
			this.root = new DocumentFolder(model);
			// basePath is the application directory joined with a fixed segment; ScanDirectories
			// and RenameItem build paths from it.
			this.basePath = SyntaxColorizer.ConcatStrings(AppInfo.GetAppDirectory(), StringDecoder.DecodeString(540081954), 104, 112);
		}
		public void AddItem(DrawingDocument2 document)
		{
			ItemEventArgs2 a;
			// GetCurrent may set current to root[0] here if nothing was selected yet.
			this.GetCurrent().GetFiles2().Add(document);
			if(this.itemAdded != null)
			{
				a = new ItemEventArgs2();
				// The event carries the document as source and the receiving folder as item.
				a.SetSource(document);
				a.SetItem(this.GetCurrent());
				this.itemAdded.Invoke(this, a);
			}
		}
		public void RemoveItem(DrawingDocument2 document)
		{
			ItemEventArgs2 a;
			this.GetCurrent().RemoveFile(document);
			if(this.itemRemoved != null)
			{
				a = new ItemEventArgs2();
				a.SetSource(document);
				a.SetItem(this.GetCurrent());
				this.itemRemoved.Invoke(this, a);
			}
		}
		public void RenameItem(DocumentFolder node)
		{
			ItemEventArgs2 a;
			// The node is always attached to the current folder, even when the path check below
			// fails.
			this.GetCurrent().AddChild(node);
			// A path is only assigned when the node has none (null or equal to a fixed string) and
			// has at least one property, because the name is taken from the first property's
			// value.
			if((node.GetPath() == null || ArcSegment.StringsEqual(node.GetPath(), StringDecoder.ResolveString(1017064632), 631, 517)) && node.GetProperties().Count > 0)
			{
				node.SetPath(SplineShape.SelectString(this.basePath, StringDecoder.DecodeString5(1434660466), PathHelper2.ExtractName(VertexBufferManager2.ReadSource(node.GetProperties()[0].Value, 86, 8)), 367, 276));
			}
			if(this.itemChanged != null)
			{
				a = new ItemEventArgs2();
				a.SetItem(node);
				this.itemChanged.Invoke(this, a);
			}
		}
		public void RemoveNode(DocumentFolder node)
		{
			// Only top-level folders own a directory that is deleted here; deeper nodes are passed
			// to each top-level folder's RemoveChild instead.
			if(this.root.GetChildren().Contains(node))
			{
				this.root.GetChildren().Remove(node);
				FileHelper.Delete(node.GetPath(), true);
			}
			else
			{
				foreach(DocumentFolder a in this.root.GetChildren())
				{
					a.RemoveChild(node);
				}
			}
		}
		public void ResetCurrent()
		{
			// With current equal to root, OpenPath takes its attach branch instead of merging.
			this.current = this.root;
		}
		public void ScanDirectories()
		{
			DocumentFolder b;
			DirectoryInfo[] d;
			int e;
			DirectoryInfo c;
			this.model.BeginUpdate();
			if(Vector3Extensions.DirectoryExists(this.basePath, 765, 691))
			{
				d = DirectoryHelper.GetDirectories(new DirectoryInfo(this.basePath), 11, 45);
				// Each subdirectory becomes a new child of root, which then scans its own contents
				// from the full directory path.
				for(e = 0;e < d.Length;e++)
				{
					c = d[e];
					b = new DocumentFolder(this.model);
					this.root.AddChild(b);
					b.ScanDirectory(FileInfoHelper.GetFullName(c, 787, 825));
				}
			}
			// current moves to root[0] only when root's own file list is non-empty.
			if(this.root.GetFiles2().Count > 0)
			{
				this.current = this.root[0];
			}
			this.model.EndUpdate();
		}
		public void RefreshAll()
		{
			DocumentFolder a;
			// The try surrounds the whole loop, so the first failing WriteManifest is logged and
			// the remaining folders are not written.
			try
			{
				using(List<object>.Enumerator c = this.root.GetChildren().GetEnumerator())
				{
					while(c.MoveNext())
					{
						a = (DocumentFolder)c.Current;
						a.WriteManifest();
					}
				}
			}
			catch(Exception b)
			{
				Logger2.Log(new object[]
				{
					MotionDevice.GetMessage(b, 6, 37)
				});
			}
		}
		public void OpenPath(string path)
		{
			DocumentFolder a;
			this.model.BeginUpdate();
			a = new DocumentFolder(this.model);
			a.LoadFromFile(path);
			// A selected subfolder receives the loaded content merged into it; with root current,
			// the loaded folder is attached as a new child.
			if(this.GetCurrent() != this.GetRoot())
			{
				this.MergeFolder(this.GetCurrent(), a);
			}
			else
			{
				this.RenameItem(a);
				a.ResolvePaths();
			}
			this.model.EndUpdate();
			Logger2.Log(new object[]
			{
				StringDecoder.DecryptString(1890623557)
			});
		}
		public void OpenCurrentPath(string path)
		{
			DocumentFolder a;
			a = this.GetCurrent();
			// The current folder is written to the given path.
			a.SaveToFile(path);
		}
		private void MergeFolder(DocumentFolder target, DocumentFolder source)
		{
			NamedValue a;
			// AddItem and RenameItem work on the current folder, so current is pointed at target
			// before anything is added.
			this.SetCurrent(target);
			using(List<NamedValue>.Enumerator e = source.GetProperties().GetEnumerator())
			{
				while(e.MoveNext())
				{
					a = e.Current;
					// Properties already present on the target keep their values; only missing
					// names are copied.
					if(!target.GetProperties().ContainsKey(a.Name))
					{
						target.GetProperties().SetValue(a.Name, a.Value);
					}
				}
			}
			DocumentFolder b;
			DocumentFolder c;
			using(List<object>.Enumerator g = source.GetChildren().GetEnumerator())
			{
				while(g.MoveNext())
				{
					b = (DocumentFolder)g.Current;
					// Children match by their Creator property value; a match is merged
					// recursively, and current is then reset because the recursion moved it to the
					// child.
					c = this.FindFolder(target.GetChildren(), b);
					if(c != null)
					{
						this.MergeFolder(c, b);
						this.SetCurrent(target);
					}
					else
					{
						this.RenameItem(b);
						b.ResolvePaths();
					}
				}
			}
			DrawingDocument2 d;
			using(List<DrawingDocument2>.Enumerator h = source.GetFiles2().GetEnumerator())
			{
				while(h.MoveNext())
				{
					d = h.Current;
					// Documents whose Title already exists in the target are skipped.
					if(this.ContainsDocument(target.GetFiles2(), d))
					{
						continue;
					}
					this.AddItem(d);
				}
			}
		}
		private DocumentFolder FindFolder(List<object> folders, DocumentFolder folder)
		{
			DocumentFolder a;
			using(List<object>.Enumerator c = folders.GetEnumerator())
			{
				while(c.MoveNext())
				{
					a = (DocumentFolder)c.Current;
					// The first folder whose Creator property equals the given folder's is
					// returned; null means no match.
					if(ArcSegment.StringsEqual(a.GetProperties().GetValue(Localizer.Creator.GetKey()), folder.GetProperties().GetValue(Localizer.Creator.GetKey()), 53, 71))
					{
						return a;
					}
				}
			}
			return null;
		}
		private bool ContainsDocument(List<DrawingDocument2> documents, DrawingDocument2 document)
		{
			DrawingDocument2 a;
			using(List<DrawingDocument2>.Enumerator c = documents.GetEnumerator())
			{
				while(c.MoveNext())
				{
					a = c.Current;
					if(ArcSegment.StringsEqual(a.Title, document.Title, 627, 513))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
