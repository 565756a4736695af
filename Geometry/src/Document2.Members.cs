namespace Geometry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;

using TORVITRO;

/// <summary>
/// The document half of Document2 that OperationSet and the toolpaths build on: sheets of Toolpath pages,
/// the selected item, the data source and the change notifications (moved over from the left-out Document2.Constructor.cs).
/// </summary>
public partial class Document2 {
	protected RecordCollection sheets;
	protected ModelBase model;
	protected bool notifyEnabled; //if false, doesn't raise Refreshed and Activated events
	protected Toolpath activePage;
	protected int pageOffset;
	private bool isDirty;
	protected VertexBufferManager dataSource;
	protected bool updatesPaused;
	protected GraphicsUnit units;
	protected Shape3D selectedItem = null;
	protected List<Shape3D> selection;
	protected static int instanceCounter = 0; //static object id count
	protected static int defaultCapacity = 0x100;
	private EventHandler modified;
	private EventHandler refreshed;
	private EventHandler activated;
	private global::ItemEventHandler selectionChanged;
	private global::ItemEventHandler pageAdded;
	private global::ItemEventHandler pageRemoved;
	private EventHandler resized;
	private ActionHandler changing;

	/// <summary>
	/// Not interlocked; ids start at 1 and are shared by all documents.
	/// </summary>
	public static int NextInstanceId() {
		return instanceCounter += 1;
	}
	public List<Shape3D> GetSelection() {
		return selection;
	}

	public bool GetIsDirty() {
		return isDirty;
	}
	public void SetIsDirty(bool value) {
		isDirty = value;
	}

	public RecordCollection GetSheets() {
		return sheets;
	}

	public ModelBase GetDocument() {
		return model;
	}
	///<summary>Gets the active layer in the image</summary>
	public Toolpath GetActivePage() {
		// Falls back when no page is set or the cached page is no longer in the sheet collection.
		// A default page is created only when there are no sheets at all, so a stale page is still
		// returned while other sheets exist.
		if (activePage == null || !sheets.Contains(activePage)) {
			if (sheets.Count == 0)
				activePage = CreatePage(string.Concat(Localizer.Creator.Translate(StringDecoder.DecodeString(540082095)), StringDecoder.DecodeString(540082094)));
		}
		return activePage;
	}
	public void SetActivePage(Toolpath page) {
		if (activePage != page) {
			activePage = page;
			OnModified(EventArgs.Empty);
		}
	}
	public Shape3D GetSelectedItem() {
		return selectedItem;
	}
	/// <summary>Gets or sets the active mask in the image</summary>
	public void SetSelectedItem(Shape3D item) {
		if (selectedItem != item) {
			if (selectedItem != null) selectedItem.SetSelected(false);
			SelectItem(item);
		}
	}

	public VertexBufferManager GetDataSource() => dataSource;

	public void SetDataSource(VertexBufferManager source) {
		if (dataSource != source) {
			Unbind();
			dataSource = source;
			ApplyDataSource();
		}
	}
	public int GetTotalItemCount() {
		int total = 0;
		foreach (Toolpath page in sheets)
			total += page.Count;
		return total;
	}
	/// <summary>
	/// The tolerance is global to Shape3D, not kept per document. Only millimetres and inches
	/// change it; any other unit leaves the previous tolerance in place. The defaults are 0.1 mm
	/// and 0.004 in, roughly the same length.
	/// </summary>
	public void SetUnits(GraphicsUnit unit) {
		units = unit;
		if (units == GraphicsUnit.Millimeter) {
			Shape3D.Tolerance = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString4(1467998815), 0.1d);
		} else if (units == GraphicsUnit.Inch) {
			Shape3D.Tolerance = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString6(224054147), 0.004d);
		}
	}

	public void AddModified(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.modified;
		// Lock-free subscription. The CompareExchange loop retries until no other thread has
		// replaced the delegate between reading and writing it, so concurrent adds are never lost.
		do {
			original = current;
			updated = (EventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref modified, updated, original);
		} while (current != original);
	}
	public void AddRefreshed(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.refreshed;
		do {
			original = current;
			updated = (EventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref refreshed, updated, original);
		} while (current != original);
	}
	public void RemoveRefreshed(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.refreshed;
		do {
			original = current;
			updated = (EventHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref refreshed, updated, original);
		} while (current != original);
	}
	public void AddActivated(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.activated;
		do {
			original = current;
			updated = (EventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref activated, updated, original);
		} while (current != original);
	}
	public void RemoveActivated(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.activated;
		do {
			original = current;
			updated = (EventHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref activated, updated, original);
		} while (current != original);
	}
	public void AddSelectionChanged(global::ItemEventHandler handler) {
		global::ItemEventHandler current, original, updated;
		current = this.selectionChanged;
		do {
			original = current;
			updated = (global::ItemEventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<global::ItemEventHandler>(ref selectionChanged, updated, original);
		} while (current != original);
	}
	public void RemoveSelectionChanged(global::ItemEventHandler handler) {
		global::ItemEventHandler current, original, updated;
		current = this.selectionChanged;
		do {
			original = current;
			updated = (global::ItemEventHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<global::ItemEventHandler>(ref selectionChanged, updated, original);
		} while (current != original);
	}
	public void AddPageAdded(global::ItemEventHandler handler) {
		global::ItemEventHandler current, original, updated;
		current = this.pageAdded;
		do {
			original = current;
			updated = (global::ItemEventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<global::ItemEventHandler>(ref pageAdded, updated, original);
		} while (current != original);
	}
	public void RemovePageAdded(global::ItemEventHandler handler) {
		global::ItemEventHandler current, original, updated;
		current = this.pageAdded;
		do {
			original = current;
			updated = (global::ItemEventHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<global::ItemEventHandler>(ref pageAdded, updated, original);
		} while (current != original);
	}
	public void AddPageRemoved(global::ItemEventHandler handler) {
		global::ItemEventHandler current, original, updated;
		current = this.pageRemoved;
		do {
			original = current;
			updated = (global::ItemEventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<global::ItemEventHandler>(ref pageRemoved, updated, original);
		} while (current != original);
	}
	public void RemovePageRemoved(global::ItemEventHandler handler) {
		global::ItemEventHandler current, original, updated;
		current = this.pageRemoved;
		do {
			original = current;
			updated = (global::ItemEventHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<global::ItemEventHandler>(ref pageRemoved, updated, original);
		} while (current != original);
	}
	public void AddResized(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.resized;
		do {
			original = current;
			updated = (EventHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref this.resized, updated, original);
		} while (current != original);
	}
	public void RemoveResized(EventHandler handler) {
		EventHandler current, original, updated;
		current = this.resized;
		do {
			original = current;
			updated = (EventHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref this.resized, updated, original);
		} while (current != original);
	}
	public void AddChanging(ActionHandler handler) {
		ActionHandler current, original, updated;
		current = this.changing;
		do {
			original = current;
			updated = (ActionHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange<ActionHandler>(ref changing, updated, original);
		} while (current != original);
	}
	public void RemoveChanging(ActionHandler handler) {
		ActionHandler current, original, updated;
		current = this.changing;
		do {
			original = current;
			updated = (ActionHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange<ActionHandler>(ref changing, updated, original);
		} while (current != original);
	}
	protected virtual void OnModified(EventArgs e) {
		// The field is read twice, so a handler removed on another thread between the check and
		// the call can make this throw.
		if (modified != null) {
			modified(this, e);
		}
	}
	/// <summary>
	/// notifyEnabled silences only the subscribers. OnStateUpdated still runs on every refresh.
	/// </summary>
	protected virtual void OnRefreshed(EventArgs e) {
		if (refreshed != null) {
			if (notifyEnabled)
				refreshed(this, e);
		}
		this.OnStateUpdated();
	}
	protected virtual void OnSelectionChanged(ObjectEventArgs e) {
		if (selectionChanged != null) {
			selectionChanged(this, e);
		}
	}
	protected virtual void OnActivated(EventArgs e) {
		if (activated != null) {
			if (notifyEnabled)
				activated(this, e);
		}
	}
	protected virtual void OnPageAdded(Toolpath page) {
		if (pageAdded != null) {
			ObjectEventArgs args = new ObjectEventArgs();
			args.Payload = page;
			pageAdded(this, args);
		}
	}
	protected virtual void OnPageRemoved(Toolpath page) {
		if (pageRemoved != null) {
			ObjectEventArgs args = new ObjectEventArgs();
			args.Payload = page;
			pageRemoved(this, args);
		}
	}
	protected virtual void OnResized(EventArgs e) {
		if (this.resized != null) {
			this.resized(this, e);
		}
	}
	protected virtual void OnChanging(EditRequestArgs e) {
		if (changing != null) {
			changing(this, e);
		}
	}
	public void NotifyChange() {
		EditRequestArgs args = new EditRequestArgs();
		args.IsRequested = false;
		OnChanging(args);
	}
	public void NotifySilentChange() {
		EditRequestArgs args = new EditRequestArgs();
		args.IsRequested = false;
		args.KeepUndo = true;
		OnChanging(args);
	}
	/// <summary>
	/// IsRequested true marks a named edit that should be recorded with its message.
	/// NotifySilentChange sets KeepUndo instead.
	/// </summary>
	public void NotifyNamedChange(string message = "") {
		EditRequestArgs args = new EditRequestArgs();
		args.IsSuccess = true;
		args.Message = message;
		args.IsRequested = true;
		OnChanging(args);
	}


	/// <summary>
	/// The existing data source is released first, so binding again never leaves two live render
	/// targets.
	/// </summary>
	public virtual void BindTo(D3DFontHost host) {
		Unbind();
		dataSource = host.CreateRenderTarget();
		ApplyDataSource();
	}
	/// <summary>
	/// Item sections are cleared before the source is disposed, so no item keeps parts that came
	/// from a disposed buffer manager.
	/// </summary>
	public virtual void Unbind() {
		if (dataSource != null) {
			foreach (Toolpath page in sheets) {
				foreach (Shape3D item in page) {
					item.ClearSections();
				}
			}
			dataSource.Dispose();
			dataSource = null;
		}
	}

	private void OnSheetAdded(object sender, Toolpath page) {
		OnPageAdded(page);
	}

	private void OnSheetRemoved(object sender, Toolpath page) {
		OnPageRemoved(page);
	}

	///<summary>Disposes resources used by the image</summary>
	public void Dispose() {
		foreach (Toolpath page in sheets) {
			foreach (Shape3D item in page) {
				item.Dispose();
			}
		}
	}
	///<summary>Sets no mask object as active mask in image</summary>
	public void ClearSelection() {
		selectedItem = null;
	}
	/// <summary>
	/// Only a locked selected item is repositioned, and only when it has no page or its page is
	/// active.
	/// </summary>
	public void Arrange() {
		sheets.ReleaseAll();
		if (selectedItem != null) {
			if (selectedItem.IsLocked()) {
				if (selectedItem.GetCanvas() == null || selectedItem.GetCanvas().IsActive)
					selectedItem.PositionLayers();
			}
		}
	}
	public void Activate() {
		OnActivated(EventArgs.Empty);
	}

	/// <summary>
	/// Every item is pointed at the new source and the cached arcs are dropped, because they were
	/// built against the old source.
	/// </summary>
	private void ApplyDataSource() {
		foreach (Toolpath page in sheets) {
			foreach (Shape3D item in page) {
				item.SetScene(dataSource);
			}
		}
		CachedArcs.ClearCache();
	}

	public void EnsureActivePage() {
		if (sheets.Count == 0)
			activePage = CreatePage(string.Concat(Localizer.Creator.Translate(StringDecoder.DecodeString(540082095)), StringDecoder.DecodeString(540082094)));
	}

	public Toolpath CreatePage(string name) {
		int number = 0;
		// With no name given, a numbered name is built from sheets.Count + 1 and the number is
		// raised until the name is free. For example, with pages numbered 1 and 3 and two sheets,
		// number 3 is taken, so the name uses 4.
		if (name == null || name == StringDecoder.DecryptString2(687115555)) {
			number = sheets.Count + 1;
			name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.ResolveString(1017064683)), StringDecoder.ResolveString(1017064589), number.ToString(), 730, 673);
			while (sheets.HasKey(name)) {
				number = number + 1;
				name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString6(224054146)), StringDecoder.DecodeString6(224054225), number.ToString(), 209, 170);
			}
		}
		// A name that already exists returns that page unchanged. Handlers are not attached twice,
		// and no refresh is raised.
		Toolpath page = sheets[name];
		if (page != null)
			return page;
		page = new Toolpath(this, name);
		page.ItemAdded += new CacheEntryEventHandler(this.IncrementPageCount);
		page.ItemRemoved += new CacheEntryEventHandler(this.DecrementPageCount);
		// Only the first ten pages get a configured colour, keyed by page number; from the
		// eleventh page on every page is black.
		if (sheets.Count >= 10) {
			page.Color = Colors.Black;
		} else if (SettingsStore2.FieldAccessor != null) {
			page.Color = SettingsStore2.FieldAccessor.GetColor(string.Concat(StringDecoder.ResolveString(1017064682), (sheets.Count + 1).ToString()), SubmitEventArgs.GetColor(281, 363));
		} else {
			page.Color = ColorFactory.FromRgb(112, 48, 160, 1005, 1002);
		}
		// The page is marked dirty before it is added, so handlers raised by AddRecord already see
		// the document as changed.
		isDirty = true;
		sheets.AddRecord(page);
		OnRefreshed(EventArgs.Empty);
		return page;
	}

	public Toolpath AddPage(Toolpath page) {
		page.ItemAdded += new CacheEntryEventHandler(this.IncrementPageCount);
		page.ItemRemoved += new CacheEntryEventHandler(this.DecrementPageCount);
		// Items take the page's colour when the page joins the document.
		foreach (Shape3D item in page) {
			item.SetColor(page.Color);
		}
		sheets.AddRecord(page);
		// GetActivePage runs after the record is added, so it only creates a default page when the
		// sheet collection is still empty.
		if (GetActivePage() == null)
			SetActivePage(page);
		return page;
	}
	///<summary>Moves the provided layer down within the image's layers list</summary>
	public int[] MovePageUp(Toolpath page) {
		int index = sheets.IndexOf(page);
		if (index > 0 && index < sheets.Count) {
			Toolpath moved = sheets[index];
			sheets.RemoveAt(index);
			sheets.Insert(index - 1, moved);
			isDirty = true;
			return new int[2] { index, index - 1 };
		} else {
			return new int[0];
		}
	}
	///<summary>Moves the provided layer up within the image's layers list</summary>
	public int[] MovePageDown(Toolpath page) {
		int index = sheets.IndexOf(page);
		if (index >= 0 && index < sheets.Count - 1) {
			Toolpath moved = sheets[index];
			sheets.RemoveAt(index);
			sheets.Insert(index + 1, moved);
			isDirty = true;
			return new int[2] { index, index + 1 };
		} else {
			return new int[0];
		}
	}
	///<summary>Moves the provided mask down within the image's masks list</summary>
	public int[] MoveItemUp(Shape3D item) {
		Toolpath page = item.GetCanvas();
		int index = page.IndexOf(item);
		if (index > 0 && index < page.Count) {
			Shape3D moved = page[index];
			page.RemoveAt(index);
			page.Insert(index - 1, moved);
			isDirty = true;
			return new int[2] { index, index - 1 };
		} else {
			return new int[0];
		}
	}
	///<summary>Moves the provided mask up within the image's masks list</summary>
	public int[] MoveItemDown(Shape3D item) {
		Toolpath page = item.GetCanvas();
		int index = page.IndexOf(item);
		if (index >= 0 && index < page.Count - 1) {
			Shape3D moved = page[index];
			page.RemoveAt(index);
			page.Insert(index + 1, moved);
			isDirty = true;
			return new int[2] { index, index + 1 };
		} else {
			return new int[0];
		}
	}

	/// <summary>
	/// pageOffset counts items added minus items removed across pages subscribed through CreatePage
	/// or AddPage.
	/// </summary>
	protected virtual void DecrementPageCount(object sender, CacheEntryEventArgs e) {
		isDirty = true;
		pageOffset -= 1;
	}

	protected virtual void IncrementPageCount(object sender, CacheEntryEventArgs e) {
		isDirty = true;
		pageOffset += 1;
	}

	///<summary>Removes the layer from the image with the provided name if it exists</summary>
	public void OpenPage(string name) {
		Toolpath page = sheets[name];
		if (page != null) {
			// Items are always removed from index 0 until the page is empty, because RemoveItem
			// shrinks the page and would upset an index that counts upward. Each removal also
			// fires Activated.
			while (page.Count > 0)
				RemoveItem(page[0]);
			// Unsubscribing with a new delegate works because delegate equality compares the
			// target and method, not the instance.
			page.ItemAdded -= new CacheEntryEventHandler(this.IncrementPageCount);
			page.ItemRemoved -= new CacheEntryEventHandler(this.DecrementPageCount);
			sheets.RemoveRecord(page);
			isDirty = true;
			OnRefreshed(EventArgs.Empty);
		}
	}
	///<summary>Sets the provided layer as active layer in image</summary>
	public void ChangeActivePage(Toolpath page) {
		activePage = page;
		OnModified(EventArgs.Empty);
	}
	///<summary>Removes the provided mask from the image</summary>
	public void RemoveItem(Shape3D item) {
		// The selection is cleared before deletion, so selectedItem never refers to an item that
		// has left its page. The selection list is not touched.
		if (selectedItem == item)
			selectedItem = null;
		item.GetCanvas().DeleteItem(item);
		isDirty = true;
		OnActivated(EventArgs.Empty);
	}
	public void ResetItems() {
		foreach (Toolpath page in sheets) {
			foreach (Shape3D item in page) {
				item.UpdateLayout();
			}
		}
		OnStateUpdated();
	}
	///<summary>Forces update of image</summary>
	public virtual void OnStateUpdated() {
	}
	public Shape3D CreateSnapshot() {
		ThemeVariant item = new ThemeVariant(dataSource);
		this.GetActivePage().AddItem(item, true);
		isDirty = true;
		return item;
	}
	///<summary>Adds a provided mask to the image</summary>
	public void AddSelectedItem(Shape3D item) {
		if (!selection.Contains(item)) {
			selection.Add(item);
		}
	}
	///<summary>Removes a provided mask from the image</summary>
	public void RemoveSelectedItem(Shape3D item) {
		// Loops until the item is gone, since the list may hold duplicates if it was added without
		// AddSelectedItem.
		while (selection.Contains(item)) {
			selection.Remove(item);
		}
	}
	///<summary>Advises image to ignore changes until EndUpdate method is called</summary>
	public void BeginUpdate() {
		updatesPaused = true;
	}
	///<summary>Advises image to stop ignoring changes</summary>
	public void EndUpdate() {
		updatesPaused = false;
		OnSelectionChanged(new ObjectEventArgs());
		OnActivated(EventArgs.Empty);
	}
	///<summary>Adds a provided mask to the selection of the image</summary>
	public void SelectItem(Shape3D item) {
		item.SetSelected(true);
		selectedItem = item;
		if (!updatesPaused) {
			ObjectEventArgs args = new ObjectEventArgs();
			args.Info = item;
			OnSelectionChanged(args);
			OnActivated(EventArgs.Empty);
		}
	}
	/// <summary>
	/// Each item is marked selected, but selectedItem ends up as the last one. Earlier items are
	/// not deselected here, and an empty list still raises the notifications from EndUpdate.
	/// </summary>
	public void AddItems(List<Shape3D> items) {
		BeginUpdate();
		foreach (Shape3D item in items) {
			SelectItem(item);
		}
		EndUpdate();
	}
	///<summary>Removes mask selection from those within the image</summary>
	public void ClearItems() {
		foreach (Toolpath page in sheets) {
			foreach (Shape3D item in page) {
				item.SetSelected(false);
			}
		}
		OnSelectionChanged(new ObjectEventArgs());
		OnActivated(EventArgs.Empty);
	}
	public void ValidateItems() {
		foreach (Toolpath page in sheets) {
			foreach (Shape3D item in page) {
				item.SetSelected(false);
			}
		}
		OnActivated(EventArgs.Empty);
	}

	/// <summary>
	/// Matches by Timestamp, which serves as the id. An empty id list returns an empty list.
	/// </summary>
	public List<FaceGroup> FindItemsByIds(List<long> ids) {
		List<FaceGroup> found = new List<FaceGroup>();
		// The model's drawing items, those of all its groups.
		foreach (DrawingItem drawingItem in model.GetItemList()) {
			foreach (FaceGroup face in drawingItem.GetInputs()) {
				if (ids.Contains(face.Timestamp))
					found.Add(face);
			}
		}
		return found;
	}

	public static string VersionName;
	public static uint Version;

	/// <summary>
	/// StringDecoder.Initialize must run before any decode call in this class.
	/// </summary>
	static Document2() {
		StringDecoder.Initialize();
		VersionName = StringDecoder.DecodeString4(978986596);
		// Version is derived from VersionName by replacing a substring and parsing the result
		// as an unsigned integer.
		Version = uint.Parse(VersionName.Replace(StringDecoder.DecryptString(428062870), StringDecoder.DecodeString4(978986909)));
	}

	/// <summary>
	/// The format version of the file being read: DrawingDocument.Version holds it while a file
	/// loads, and Version (the program's own) otherwise.
	/// </summary>
	public static uint FileVersion => DrawingDocument.Version;
	public static uint FormatVersion => DrawingDocument.Version;
	public static uint LoadingVersion => DrawingDocument.Version;

	private string fileName;

	public string FileName() {
		return fileName;
	}

	// The toolpaths report their generation here: the text shown while they run.
	private string progressText;
	private bool progressVisible;

	public void ShowProgress(string text) {
		progressText = text;
		progressVisible = true;
	}
	public void HideProgress() {
		progressVisible = false;
	}
	public void ResetProgress() {
		progressText = null;
	}
	public void StartProgress(string text) { ShowProgress(text); }
	public void ClearProgressText() { ResetProgress(); }
	public void EndProgress() { HideProgress(); }
	// The same under the names the surface and series operations call it by.
	public void Begin(string text) { ShowProgress(text); }
	public void ShowStatus(string text) { ShowProgress(text); }
	public void Reset() { ResetProgress(); }
	public void End() { HideProgress(); }

	public VertexBufferManager GetViewport() => dataSource;

	public ModelBase GetRoot() {
		return model;
	}

	public ModelBase GetDocumentModel() {
		return model;
	}

	// The names the canvas calls the document by: a frame's arrange pass, a refresh after the
	// origin moves, and the change notice given when a drag begins.
	public void ArrangeFrame() { Arrange(); }
	public void Refresh() { ResetItems(); }
	public void BeginEdit() { NotifyChange(); }
}
