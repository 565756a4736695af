/*
 * Keeps named string tables (PageItem) in a PairedItemCollection and answers text lookups from the
 * one currently selected. SetFilePath stores a name, picks the page stored under it or under a
 * fixed fallback key, and then raises the saved event. LoadEntries refills the pages either from a
 * markup document or, when disabled or the path is missing, from key=value files in a data folder.
 * The static Instance points at the last manager constructed, and the many lookup methods all
 * forward to GetText.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Geometry
{
	[DefaultMember("Item")]
	public class DocumentManager
	{
		private string currentName;

		private PairedItemCollection pages;

		private PageItem currentPage;

		private string title;

		private string layerName;

		private string filePath;

		private Encoding encoding;

		private bool enabled;

		public static DocumentManager Instance;

		private EventHandler savedHandler;

		[SpecialName]
		public string FilePath()
		{
			return currentName;
		}

		[SpecialName]
		public void SetFilePath(string name)
		{
			this.currentName = name;
			this.ResolveCurrentPage();
			OnSaved();
		}

		private void ResolveCurrentPage()
		{
			// If neither the name nor the fallback key yields a page, currentPage stays null and
			// GetText then returns null for every key.
			currentPage = (PageItem)pages.GetValueByKey(this.currentName);
			if (currentPage == null)
			{
				currentPage = (PageItem)pages.GetValueByKey("Ⴐ0");
			}
		}

		[SpecialName]
		public PairedItemCollection PageStore()
		{
			return pages;
		}

		[SpecialName]
		public string GetText(object key)
		{
			// Example: with a page selected, a key the page lacks gives back its own text, so
			// "Open" returns "Open"; with no page selected the result is null.
			string result;
			if (currentPage != null)
			{
				int keyIndex = currentPage.IndexOfKey(key);
				if (keyIndex > -1)
				{
					result = currentPage.GetItem(keyIndex);
					return result;
				}
				result = key.ToString();
			}
			else
			{
				result = null;
			}
			return result;
		}

		[SpecialName]
		public void Enabled(bool value)
		{
			enabled = value;
		}

		[SpecialName]
		public void AddSaved(EventHandler handler)
		{
			// The compare-exchange loop retries until no other thread replaced the delegate in
			// between, so handlers added concurrently are not lost.
			EventHandler eventHandler = savedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref savedHandler, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public DocumentManager()
			: this("0")
		{
		}

		public DocumentManager(string name)
		{
			enabled = true;
			pages = new PairedItemCollection();
			layerName = AppPaths.DefaultName();
			filePath = AppPaths.SettingsFolder() + "\\Layer.ini";
			// Runs while pages is still empty; no handler is registered yet, so OnSaved does
			// nothing here.
			this.SetFilePath(name);
			encoding = Encoding.UTF8;
			// Each new manager replaces the shared Instance.
			Instance = this;
		}

		public bool LoadEntries(string path)
		{
			if (enabled && File.Exists(path))
			{
				filePath = path;
				// Earlier pages are dropped only on this path, before parsing.
				pages.Clear();
				DocumentFile document = new DocumentFile();
				document.Open(path);
				foreach (MarkupNode item in document.GetChildren())
				{
					// Title is overwritten for every child, so it ends with the last one read.
					title = item.GetAttributes().Find("Name").GetStringValue();
					// Only the first child with a "Layer" child is loaded; the method returns
					// right after it.
					if (item.HasChild("Layer"))
					{
						layerName = item.GetName();
						foreach (MarkupNode item2 in item.GetChildren().Find("Colors").GetChildren())
						{
							// Each child of "Colors" becomes a page named after that child, filled
							// with its own children as name/value entries.
							currentPage = new PageItem();
							foreach (MarkupNode item3 in item2.GetChildren())
							{
								currentPage.Insert(item3.GetName(), item3.GetStringValue());
							}
							pages.SetValue(item2.GetName(), currentPage);
						}
						// Reselects the current name because the previously selected page object
						// was discarded by Clear.
						this.ResolveCurrentPage();
						return true;
					}
				}
				return false;
			}
			// Reached when loading is disabled or the file does not exist; pages is not cleared
			// here.
			string folder = AppPaths.DataFolder() + StringDecoder.DecryptString3(871140254);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, StringDecoder.DecodeString(1390533206)))
				{
					string name = StringExtensions2.Capitalize(StringExtensions2.GetParent(file));
					string[] lines = File.ReadAllLines(file);
					PageItem page = new PageItem();
					foreach (string line in lines)
					{
						// Splitting into at most two parts keeps any further '=' inside the value;
						// lines without '=' are skipped.
						string[] parts = line.Split(new char[] { '=' }, 2);
						if (parts.Length == 2)
						{
							// Drops the value's first and last character before the replacement.
							string value = StringExtensions2.TrimLastChar(StringExtensions2.TrimFirstChar(parts[1])).Replace(StringDecoder.DecryptString3(871140253), StringDecoder.ResolveCachedString(1265196946));
							page.Insert(parts[0], value);
						}
					}
					pages.SetValue(name, page);
				}
			}
			// Returns false even when files were loaded, and currentPage is not reselected.
			return false;
		}

		/// <summary>The translator the program uses (the last one created).</summary>
		public static DocumentManager Catalog
		{
			get { return Instance; }
		}

		/// <summary>The translator the program uses (the last one created).</summary>
		public static DocumentManager Converter
		{
			get { return Instance; }
		}

		/// <summary>
		/// Each of the following eight methods only forwards to GetText.
		/// </summary>
		public string Translate(object key)
		{
			return GetText(key);
		}

		public string GetString(object key)
		{
			return GetText(key);
		}

		public string GetLabel(object key)
		{
			return GetText(key);
		}

		public string GetResource(object key)
		{
			return GetText(key);
		}

		public string Lookup(object key)
		{
			return GetText(key);
		}

		public string Text(object key)
		{
			return GetText(key);
		}

		public string Of(object key)
		{
			return GetText(key);
		}

		public string Localize(object key)
		{
			return GetText(key);
		}

		/// <summary>Called when another language page is selected.</summary>
		public void AddLanguageChanged(EventHandler handler)
		{
			// Shares the delegate with AddSaved, so it fires on every SetFilePath call, even when
			// the name is unchanged.
			AddSaved(handler);
		}

		/// <summary>Called when another language page is selected.</summary>
		public void AddCountryChanged(EventHandler handler)
		{
			AddSaved(handler);
		}

		private void OnSaved()
		{
			if (savedHandler != null)
			{
				EventHandler eventHandler = savedHandler;
				// Raised with empty EventArgs and the manager as sender.
				eventHandler(this, new EventArgs());
			}
		}
	}
}
