/*
 * Keeps an ordered collection of sheets (OperationList), each a list of ShapeElement cells, and
 * tracks the active sheet, the current cell, a list of selected items, a dirty flag and a
 * BufferManager filter that is attached to every cell. Methods that change structure reorder or
 * remove sheets and cells, set isDirty and raise notifications through private delegate fields,
 * which the Add/Remove handler methods update with a compare-exchange retry loop. A default sheet
 * is created on demand through FindOrCreateSheet when the collection is empty. SetCurrentCell
 * holds back its notifications between BeginUpdate and EndUpdate, so a batch raises one item-added
 * and one modified event. Replacing the filter always runs ClearAll first, so cells reset their
 * segments and the old filter is disposed before the new one is attached.
 */
using System;
using System.Collections.Generic;
namespace Geometry
{
	public class Workbook
	{
		/// <summary>
		/// Ordered sheet collection; the constructor hooks its ItemAdded and ItemRemoved events so
		/// that sheet additions and removals reach the itemChanged and itemRemoved subscribers.
		/// </summary>
		protected EntryCollection Sheets;
		/// <summary>
		/// Set true by the constructor; the refreshed and modified events are raised only while it
		/// is true.
		/// </summary>
		protected bool isLoaded;
		/// <summary>
		/// Cached active sheet; ActiveSheet() checks it against Sheets before returning it.
		/// </summary>
		protected OperationList activeSheet;
		/// <summary>
		/// Incremented and decremented by the per-sheet item added and removed handlers.
		/// </summary>
		protected int sheetCount;
		/// <summary>
		/// Attached to every cell by AttachFilter and disposed and set to null by ClearAll.
		/// </summary>
		protected BufferManager filter;
		/// <summary>
		/// While true, SetCurrentCell selects cells without raising item-added or modified.
		/// </summary>
		protected bool isUpdating;
		protected ShapeElement currentCell;
		protected CadObject layout;
		/// <summary>
		/// Set true by structural changes; only IsDirty(false) clears it.
		/// </summary>
		private bool isDirty;
		/// <summary>
		/// Chooses the static ShapeElement.Tolerance in Unit().
		/// </summary>
		protected TORVITRO.GraphicsUnit unit;
		/// <summary>
		/// AddSelectedItem keeps this free of duplicates.
		/// </summary>
		protected List<ShapeElement> selectedItems;
		/// <summary>
		/// Shared by every Workbook; it starts at 0, so the first NextId() call returns 1.
		/// </summary>
		protected static int nextId;
		/// <summary>
		/// Set to 256 by the static constructor.
		/// </summary>
		protected static int maxSize;
		/// <summary>
		/// Multicast delegate fields; each is replaced as a whole by a compare-exchange loop, never
		/// edited in place.
		/// </summary>
		private EventHandler selectionChanged;
		private EventHandler refreshed;
		private EventHandler modified;
		private StateChangeEventHandler itemAdded;
		private StateChangeEventHandler itemChanged;
		private StateChangeEventHandler itemRemoved;
		private EventHandler sheetsChanged;
		private HitEventHandler updated;
		private EventHandler saved;
		/// <summary>
		/// Pre-increments the shared counter: successive calls return 1, 2, 3, and so on.
		/// </summary>
		public static int NextId()
		{
			return nextId += 1;
		}
		/// <summary>
		/// Returns the field itself, so callers that change the list change the workbook's
		/// selection.
		/// </summary>
		public List<ShapeElement> SelectedItems()
		{
			return selectedItems;
		}
		public bool IsDirty()
		{
			return isDirty;
		}
		public void IsDirty(bool value)
		{
			isDirty = value;
		}
		public EntryCollection Sheets2()
		{
			return Sheets;
		}
		public CadObject Layout()
		{
			return layout;
		}
		/// <summary>
		/// Returns the cached sheet only if Sheets still contains it. If the collection is empty, a
		/// default sheet is created and cached. If sheets exist but the cached one is not among
		/// them, the cached value (possibly null) is returned unchanged.
		/// </summary>
		public OperationList ActiveSheet()
		{
			bool hasCachedSheet = activeSheet != null;
			OperationList result;
			if (hasCachedSheet)
			{
				bool sheetStillListed = Sheets.Contains(activeSheet);
				if (sheetStillListed)
				{
					result = activeSheet;
					return result;
				}
			}
			bool noSheets = Sheets.Count == 0;
			if (noSheets)
			{
				// FindOrCreateSheet adds the new sheet to Sheets and raises refreshed;
				// selection-changed is not raised here.
				activeSheet = FindOrCreateSheet(PageEnumerator.JoinText(DocumentManager.Instance.GetString(StringDecoder.DecodeText(1401822770)), StringDecoder.DecodeText(1401822771), 946, 954));
			}
			result = activeSheet;
			return result;
		}
		/// <summary>
		/// Raises selection-changed only when the reference differs; SetActiveSheet raises it every
		/// time.
		/// </summary>
		public void ActiveSheet(OperationList value)
		{
			bool isNewSheet = activeSheet != value;
			if (isNewSheet)
			{
				activeSheet = value;
				OnSelectionChanged(System.EventArgs.Empty);
			}
		}
		public ShapeElement CurrentCell()
		{
			return currentCell;
		}
		/// <summary>
		/// Assigning the same cell does nothing. Otherwise the previous cell is deselected first,
		/// because SetCurrentCell only selects. The value must not be null, since SetCurrentCell
		/// calls SetSelected on it; use ClearCurrentCell to clear.
		/// </summary>
		public void CurrentCell(ShapeElement value)
		{
			bool isNewCell = currentCell != value;
			if (isNewCell)
			{
				bool hadCurrentCell = currentCell != null;
				if (hadCurrentCell)
				{
					currentCell.SetSelected(false);
				}
				SetCurrentCell(value);
			}
		}
		public BufferManager Filter()
		{
			return filter;
		}
		/// <summary>
		/// Assigning the same instance does nothing, so a live filter is never disposed and then
		/// reattached. Otherwise ClearAll resets every cell and disposes the old filter before the
		/// new one is attached to all cells.
		/// </summary>
		public void Filter(BufferManager value)
		{
			bool isNewFilter = filter != value;
			if (isNewFilter)
			{
				ClearAll();
				filter = value;
				AttachFilter();
			}
		}
		/// <summary>
		/// Sums each sheet's Count: sheets holding 3 and 5 cells give 8, and no sheets give 0.
		/// </summary>
		public int TotalCellCount()
		{
			int cellCount = 0;
			using (List<OperationList>.Enumerator enumerator = Sheets.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					OperationList list = enumerator.Current;
					cellCount += list.Count;
				}
			}
			return cellCount;
		}
		/// <summary>
		/// Only Millimeter and Inch change the static tolerance, which applies to all shapes. The
		/// defaults are 0.1 and 0.004 when the setting is absent. Any other unit is stored but
		/// leaves Tolerance as it was.
		/// </summary>
		public void Unit(TORVITRO.GraphicsUnit value)
		{
			unit = value;
			bool isMillimeter = unit == TORVITRO.GraphicsUnit.Millimeter;
			if (isMillimeter)
			{
				ShapeElement.Tolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986999), 0.1);
			}
			else
			{
				bool isInch = unit == TORVITRO.GraphicsUnit.Inch;
				if (isInch)
				{
					ShapeElement.Tolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196993), 0.004);
				}
			}
		}
		/// <summary>
		/// Reads the current delegate, builds the combined one and publishes it with
		/// CompareExchange. If another thread replaced the field between the read and the exchange,
		/// the returned value differs from the one read and the loop retries with the new value.
		/// </summary>
		public void AddSelectionChangedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = selectionChanged;
				EventHandler handler = (EventHandler)SlideGroup.CombineDelegates(eventHandler, value, 552, 549);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectionChanged, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		public void AddRefreshedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = refreshed;
				EventHandler handler = (EventHandler)SlideGroup.CombineDelegates(eventHandler, value, 669, 656);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref refreshed, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		/// <summary>
		/// Same retry pattern as AddSelectionChangedHandler, removing value from the refreshed
		/// delegate.
		/// </summary>
		public void RemoveRefreshedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = refreshed;
				EventHandler handler = (EventHandler)XPointComparer.RemoveDelegate(eventHandler, value, 98, 96);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref refreshed, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		public void AddModifiedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = modified;
				EventHandler handler = (EventHandler)SlideGroup.CombineDelegates(eventHandler, value, 617, 612);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref modified, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		public void AddSheetAddedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = modified;
				EventHandler handler = (EventHandler)XPointComparer.RemoveDelegate(eventHandler, value, 948, 950);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref modified, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		public void AddItemAddedHandler(StateChangeEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				StateChangeEventHandler handler = itemAdded;
				StateChangeEventHandler combined = (StateChangeEventHandler)(object)SlideGroup.CombineDelegates(handler, value, 77, 64);
				StateChangeEventHandler handler2 = System.Threading.Interlocked.CompareExchange<StateChangeEventHandler>(ref itemAdded, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		/// <summary>
		/// Same retry pattern, removing value from the itemAdded delegate.
		/// </summary>
		public void RemoveItemAddedHandler(StateChangeEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				StateChangeEventHandler handler = itemAdded;
				StateChangeEventHandler combined = (StateChangeEventHandler)(object)XPointComparer.RemoveDelegate(handler, value, 814, 812);
				StateChangeEventHandler handler2 = System.Threading.Interlocked.CompareExchange<StateChangeEventHandler>(ref itemAdded, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void AddItemChangedHandler(StateChangeEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				StateChangeEventHandler handler = itemChanged;
				StateChangeEventHandler combined = (StateChangeEventHandler)(object)SlideGroup.CombineDelegates(handler, value, 142, 131);
				StateChangeEventHandler handler2 = System.Threading.Interlocked.CompareExchange<StateChangeEventHandler>(ref itemChanged, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void AddItemRemovedHandler(StateChangeEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				StateChangeEventHandler handler = itemChanged;
				StateChangeEventHandler combined = (StateChangeEventHandler)(object)XPointComparer.RemoveDelegate(handler, value, 135, 133);
				StateChangeEventHandler handler2 = System.Threading.Interlocked.CompareExchange<StateChangeEventHandler>(ref itemChanged, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void RemoveItemRemovedHandler(StateChangeEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				StateChangeEventHandler handler = itemRemoved;
				StateChangeEventHandler combined = (StateChangeEventHandler)(object)SlideGroup.CombineDelegates(handler, value, 748, 737);
				StateChangeEventHandler handler2 = System.Threading.Interlocked.CompareExchange<StateChangeEventHandler>(ref itemRemoved, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void RemoveItemChangedHandler(StateChangeEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				StateChangeEventHandler handler = itemRemoved;
				StateChangeEventHandler combined = (StateChangeEventHandler)(object)XPointComparer.RemoveDelegate(handler, value, 542, 540);
				StateChangeEventHandler handler2 = System.Threading.Interlocked.CompareExchange<StateChangeEventHandler>(ref itemRemoved, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void AddSheetsChangedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = this.sheetsChanged;
				EventHandler handler = (EventHandler)SlideGroup.CombineDelegates(eventHandler, value, 891, 886);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.sheetsChanged, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		public void RemoveSheetsChangedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = this.sheetsChanged;
				EventHandler handler = (EventHandler)XPointComparer.RemoveDelegate(eventHandler, value, 328, 330);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.sheetsChanged, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		/// <summary>
		/// Same retry pattern for the updated delegate, which carries a Hit instead of EventArgs.
		/// </summary>
		public void AddUpdatedHandler(HitEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				HitEventHandler handler = updated;
				HitEventHandler combined = (HitEventHandler)(object)SlideGroup.CombineDelegates(handler, value, 821, 824);
				HitEventHandler handler2 = System.Threading.Interlocked.CompareExchange<HitEventHandler>(ref updated, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void RemoveUpdatedHandler(HitEventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				HitEventHandler handler = updated;
				HitEventHandler combined = (HitEventHandler)(object)XPointComparer.RemoveDelegate(handler, value, 143, 141);
				HitEventHandler handler2 = System.Threading.Interlocked.CompareExchange<HitEventHandler>(ref updated, combined, handler);
				changedByOtherThread = (handler2 != handler);
			}
			while (changedByOtherThread);
		}
		public void RemoveSavedHandler(EventHandler value)
		{
			bool changedByOtherThread;
			do
			{
				EventHandler eventHandler = saved;
				EventHandler handler = (EventHandler)SlideGroup.CombineDelegates(eventHandler, value, 600, 597);
				EventHandler eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref saved, handler, eventHandler);
				changedByOtherThread = (eventHandler2 != eventHandler);
			}
			while (changedByOtherThread);
		}
		/// <summary>
		/// Skips the call when there are no subscribers.
		/// </summary>
		protected virtual void OnSelectionChanged(System.EventArgs e)
		{
			bool hasHandlers = selectionChanged != null;
			if (hasHandlers)
			{
				MillTool.InvokeEvent(selectionChanged, this, e, 909, 925);
			}
		}
		public virtual void OnSaved()
		{
			bool hasHandlers = saved != null;
			if (hasHandlers)
			{
				MillTool.InvokeEvent(saved, this, System.EventArgs.Empty, 760, 744);
			}
		}
		/// <summary>
		/// The refreshed handlers run only while isLoaded is true, but OnLoaded runs every time,
		/// even with no subscribers.
		/// </summary>
		protected virtual void OnRefreshed(System.EventArgs e)
		{
			bool hasHandlers = refreshed != null;
			if (hasHandlers)
			{
				bool loaded = isLoaded;
				if (loaded)
				{
					MillTool.InvokeEvent(refreshed, this, e, 406, 390);
				}
			}
			OnLoaded();
		}
		/// <summary>
		/// Invokes the delegate directly with the caller's args. EndUpdate and ResetCells pass
		/// empty args, and SetCurrentCell sets Context to the cell.
		/// </summary>
		protected virtual void OnItemAdded(StateChangeEventArgs e)
		{
			bool hasHandlers = itemAdded != null;
			if (hasHandlers)
			{
				itemAdded(this, e);
			}
		}
		/// <summary>
		/// Gated by isLoaded in the same way as OnRefreshed, but without the OnLoaded call.
		/// </summary>
		protected virtual void OnModified(System.EventArgs e)
		{
			bool hasHandlers = modified != null;
			if (hasHandlers)
			{
				bool loaded = isLoaded;
				if (loaded)
				{
					MillTool.InvokeEvent(modified, this, e, 176, 160);
				}
			}
		}
		/// <summary>
		/// Wraps the sheet in Payload. OnCollectionItemAdded raises this when Sheets gains a sheet.
		/// </summary>
		protected virtual void OnItemChanged(OperationList sheet)
		{
			bool hasHandlers = itemChanged != null;
			if (hasHandlers)
			{
				StateChangeEventArgs args = new StateChangeEventArgs();
				args.Payload = sheet;
				itemChanged(this, args);
			}
		}
		protected virtual void OnItemRemoved(OperationList sheet)
		{
			bool hasHandlers = itemRemoved != null;
			if (hasHandlers)
			{
				StateChangeEventArgs args = new StateChangeEventArgs();
				args.Payload = sheet;
				itemRemoved(this, args);
			}
		}
		protected virtual void OnSheetsChanged(System.EventArgs e)
		{
			bool hasHandlers = sheetsChanged != null;
			if (hasHandlers)
			{
				MillTool.InvokeEvent(sheetsChanged, this, e, 301, 317);
			}
		}
		/// <summary>
		/// The Hit's flags tell subscribers whether to refresh, show everything or display a
		/// message.
		/// </summary>
		protected virtual void OnUpdated(Hit hit)
		{
			bool hasHandlers = updated != null;
			if (hasHandlers)
			{
				updated(this, hit);
			}
		}
		/// <summary>
		/// Refresh false with ShowAll left at its default; ShowAll differs only by setting ShowAll
		/// true.
		/// </summary>
		public void HideAll()
		{
			Hit hit = new Hit();
			hit.Refresh = false;
			OnUpdated(hit);
		}
		public void ShowAll()
		{
			Hit hit = new Hit();
			hit.Refresh = false;
			hit.ShowAll = true;
			OnUpdated(hit);
		}
		/// <summary>
		/// The only Hit with Refresh true; it carries the message, which is empty by default.
		/// </summary>
		public void Notify(string message = "")
		{
			Hit hit = new Hit();
			hit.HasMessage = true;
			hit.Message = message;
			hit.Refresh = true;
			OnUpdated(hit);
		}
		/// <summary>
		/// The collection events are wired before any sheet exists, so the first added sheet
		/// already notifies. isLoaded starts true, so gated events fire from the start.
		/// </summary>
		public Workbook()
		{
			Sheets = new EntryCollection();
			Sheets.Source = this;
			Sheets.ItemAdded += new OperationListEventHandler(OnCollectionItemAdded);
			Sheets.ItemRemoved += new OperationListEventHandler(OnCollectionItemRemoved);
			isLoaded = true;
			selectedItems = new List<ShapeElement>();
		}
		/// <summary>
		/// ClearAll runs first so the previous filter is disposed before the renderer's new state
		/// block replaces it and is attached to every cell.
		/// </summary>
		public virtual void LoadFrom(SceneRenderer renderer)
		{
			ClearAll();
			filter = renderer.CreateStateBlock();
			AttachFilter();
		}
		/// <summary>
		/// Does nothing when there is no filter. Otherwise it resets the segments of every cell,
		/// then disposes and drops the filter. Sheets and cells stay in place.
		/// </summary>
		public virtual void ClearAll()
		{
			bool noFilter = filter == null;
			if (!noFilter)
			{
				List<OperationList>.Enumerator enumerator = Sheets.GetEnumerator();
				while (enumerator.MoveNext())
				{
					OperationList current = enumerator.Current;
					List<ShapeElement>.Enumerator enumerator2 = current.GetEnumerator();
					while (enumerator2.MoveNext())
					{
						ShapeElement current2 = enumerator2.Current;
						current2.ResetSegments();
					}
				}
				filter.Dispose();
				filter = null;
			}
		}
		private void OnCollectionItemAdded(object sender, OperationList e)
		{
			OnItemChanged(e);
		}
		private void OnCollectionItemRemoved(object sender, OperationList e)
		{
			OnItemRemoved(e);
		}
		/// <summary>
		/// Disposes each cell in every sheet; the sheets and cells remain listed.
		/// </summary>
		public void Dispose()
		{
			foreach (OperationList current in Sheets)
			{
				foreach (ShapeElement current2 in current)
				{
					current2.Dispose();
				}
			}
		}
		/// <summary>
		/// Unlike the CurrentCell setter, this neither deselects the cell nor raises events.
		/// </summary>
		public void ClearCurrentCell()
		{
			currentCell = null;
		}
		/// <summary>
		/// After closing entries, the current shape is rebuilt only if it has no segments (what
		/// ShapeElement.ClearContours reports; it clears nothing) and it has no parent list or its
		/// parent list is selected.
		/// </summary>
		public void CloseEntries()
		{
			Sheets.CloseEntries();
			bool hasCurrentCell = currentCell != null;
			if (hasCurrentCell)
			{
				bool hasNoSegments = currentCell.ClearContours();
				if (hasNoSegments)
				{
					bool hasParentList = currentCell.GetParentList() != null;
					// The || short-circuits, so Selected() is called only when a parent list
					// exists.
					if (!hasParentList || currentCell.GetParentList().Selected())
					{
						currentCell.UpdateGeometry();
					}
				}
			}
		}
		public void NotifyModified()
		{
			OnModified(System.EventArgs.Empty);
		}
		/// <summary>
		/// Gives each cell the current filter, then clears the ArrowShape cache.
		/// </summary>
		private void AttachFilter()
		{
			foreach (OperationList current in Sheets)
			{
				foreach (ShapeElement current2 in current)
				{
					current2.AttachOwner(filter);
				}
			}
			ArrowShape.ClearCache();
		}
		/// <summary>
		/// Creates the default sheet only when there are no sheets. It overwrites activeSheet
		/// without raising selection-changed.
		/// </summary>
		public void RefreshSheets()
		{
			bool noSheets = Sheets.Count == 0;
			if (noSheets)
			{
				activeSheet = FindOrCreateSheet(PageEnumerator.JoinText(DocumentManager.Instance.GetString(StringDecoder.DecodeString(1390533130)), StringDecoder.DecodeString(1390533128), 445, 437));
			}
		}
		/// <summary>
		/// Looks up a sheet by name and creates one if none matches. A null name, or one equal to
		/// the special marker, gets an automatic name. A sheet found by name is returned with no
		/// dirty flag and no events. A new sheet gets handlers, a colour and copied settings, and
		/// is then added, after which refreshed is raised.
		/// </summary>
		public OperationList FindOrCreateSheet(string name)
		{
			int sheetNumber = 0;
			bool useAutoName = name == null || PolylineVisual3D.StringEquals(name, StringDecoder.DecryptString3(871140242), 883, 793);
			if (useAutoName)
			{
				// Numbering starts at Count + 1 and goes up until the name is unused: with two
				// sheets and a name ending in 3 already taken, it tries 3 and then 4.
				sheetNumber = Sheets.Count + 1;
				name = ShapeBody.JoinThree(DocumentManager.Instance.GetString(StringDecoder.DecodeString3(1596659278)), StringDecoder.DecodeString3(1596659207), sheetNumber.ToString(), 843, 819);
				while (Sheets.ContainsName(name))
				{
					sheetNumber++;
					name = ShapeBody.JoinThree(DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986998)), StringDecoder.DecodeString4(978986992), sheetNumber.ToString(), 704, 696);
				}
			}
			OperationList list = Sheets.FindByName(name);
			bool sheetExists = list != null;
			if (sheetExists)
			{
				return list;
			}
			list = new OperationList(this, name);
			list.AddItemAddedHandler(new PageLoadedEventHandler(OnSheetAddedEvent));
			list.AddItemRemovedHandler(new PageLoadedEventHandler(OnSheetRemovedEvent));
			// Count is read before the new sheet is added, so 10 existing sheets means the 11th
			// and later sheets get the fixed named colour.
			bool atLeastTenSheets = Sheets.Count >= 10;
			if (atLeastTenSheets)
			{
				list.DisplayColor(StrokeRenderer.SelectNamedColor(758, 709));
			}
			else
			{
				bool hasPropertyBag = PropertyBag2.Instance != null;
				if (hasPropertyBag)
				{
					// The setting key ends with the new sheet's 1-based position: with 2 existing
					// sheets it ends in "3". The named colour is the fallback when the setting is
					// missing.
					list.DisplayColor(PropertyBag2.Instance.GetColorOrDefault(PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659279), (Sheets.Count + 1).ToString(), 663, 671), StrokeRenderer.SelectNamedColor(521, 570)));
				}
				else
				{
					// Fixed RGB colour, used only when no PropertyBag2 instance exists.
					list.DisplayColor(ArcGeometry.ColorFromRgb(112, 48, 160, 201, 170));
				}
			}
			this.isDirty = true;
			// Settings are copied from the cached entry before the sheet joins the collection.
			list.CopyFrom(CacheStore.Instance.FindByKey(StringDecoder.DecryptString4(1188681475)));
			Sheets.AddEntry(list);
			OnRefreshed(System.EventArgs.Empty);
			return list;
		}
		/// <summary>
		/// Adds a sheet that already exists after recolouring each of its cells to the sheet's
		/// display colour. There is no duplicate check.
		/// </summary>
		public OperationList AddSheet(OperationList sheet)
		{
			sheet.AddItemAddedHandler(new PageLoadedEventHandler(OnSheetAddedEvent));
			sheet.AddItemRemovedHandler(new PageLoadedEventHandler(OnSheetRemovedEvent));
			using (List<ShapeElement>.Enumerator enumerator = sheet.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ShapeElement current = enumerator.Current;
					current.SetColor(sheet.DisplayColor());
				}
			}
			Sheets.AddEntry(sheet);
			// Sheets is no longer empty at this point, so ActiveSheet() creates no default sheet.
			// It returns null only when no sheet was cached, and in that case this sheet becomes
			// active.
			bool noActiveSheet = ActiveSheet() == null;
			if (noActiveSheet)
			{
				ActiveSheet(sheet);
			}
			return sheet;
		}
		/// <summary>
		/// Returns {old, new} indices, for example index 2 gives {2, 1}. It returns an empty array
		/// for the first sheet or one that is absent, since IndexOf gives -1.
		/// </summary>
		public int[] MoveSheetBefore(OperationList sheet)
		{
			int sheetIndex = Sheets.IndexOf(sheet);
			bool hasSheetBefore = sheetIndex > 0;
			int[] result;
			if (hasSheetBefore)
			{
				OperationList item = Sheets[sheetIndex];
				Sheets.RemoveAt(sheetIndex);
				Sheets.Insert(sheetIndex - 1, item);
				this.isDirty = true;
				result = new int[]
				{
					sheetIndex,
					sheetIndex - 1
				};
			}
			else
			{
				result = new int[0];
			}
			return result;
		}
		/// <summary>
		/// Checks for absence explicitly; with 4 sheets, index 3 is last and gives an empty array,
		/// while index 1 gives {1, 2}.
		/// </summary>
		public int[] MoveSheetAfter(OperationList sheet)
		{
			int sheetIndex = Sheets.IndexOf(sheet);
			bool sheetFound = sheetIndex >= 0;
			int[] result;
			if (sheetFound)
			{
				bool isLastSheet = sheetIndex >= Sheets.Count - 1;
				if (isLastSheet)
				{
					result = new int[0];
					return result;
				}
				OperationList item = Sheets[sheetIndex];
				Sheets.RemoveAt(sheetIndex);
				Sheets.Insert(sheetIndex + 1, item);
				this.isDirty = true;
				result = new int[]
				{
					sheetIndex,
					sheetIndex + 1
				};
			}
			else
			{
				result = new int[0];
			}
			return result;
		}
		/// <summary>
		/// The cell must have a parent list, because its index is looked up there. The result has
		/// the same {old, new} shape as MoveSheetBefore.
		/// </summary>
		public int[] MoveCellUp(ShapeElement cell)
		{
			OperationList list = cell.GetParentList();
			int cellIndex = list.IndexOf(cell);
			bool hasCellBefore = cellIndex > 0;
			int[] result;
			if (hasCellBefore)
			{
				ShapeElement item = list[cellIndex];
				list.RemoveAt(cellIndex);
				list.Insert(cellIndex - 1, item);
				this.isDirty = true;
				result = new int[]
				{
					cellIndex,
					cellIndex - 1
				};
			}
			else
			{
				result = new int[0];
			}
			return result;
		}
		/// <summary>
		/// Returns an empty array for a cell that is missing or last; otherwise the cell swaps with
		/// its successor and the result is {index, index + 1}.
		/// </summary>
		public int[] MoveCellDown(ShapeElement cell)
		{
			OperationList list = cell.GetParentList();
			int cellIndex = list.IndexOf(cell);
			bool cellMissing = cellIndex < 0;
			int[] result;
			if (cellMissing)
			{
				result = new int[0];
			}
			else
			{
				bool isLastCell = cellIndex >= list.Count - 1;
				if (isLastCell)
				{
					result = new int[0];
				}
				else
				{
					ShapeElement item = list[cellIndex];
					list.RemoveAt(cellIndex);
					list.Insert(cellIndex + 1, item);
					this.isDirty = true;
					result = new int[]
					{
						cellIndex,
						cellIndex + 1
					};
				}
			}
			return result;
		}
		protected virtual void OnSheetRemovedEvent(object sender, PageLoadedEventArgs e)
		{
			this.isDirty = true;
			sheetCount--;
		}
		protected virtual void OnSheetAddedEvent(object sender, PageLoadedEventArgs e)
		{
			this.isDirty = true;
			sheetCount++;
		}
		/// <summary>
		/// Does nothing for an unknown name. Otherwise it removes every cell of the named sheet,
		/// then the sheet itself, marks the workbook dirty and raises refreshed.
		/// </summary>
		public void ReloadSheets(string name)
		{
			OperationList list = Sheets.FindByName(name);
			bool sheetMissing = list == null;
			if (!sheetMissing)
			{
				// Always removes index 0, so the loop ends only because each RemoveItem call takes
				// that cell out of the list. Each pass also raises modified.
				while (list.Count > 0)
				{
					RemoveItem(list[0]);
				}
				list.RemoveItemAddedHandler(new PageLoadedEventHandler(OnSheetAddedEvent));
				list.RemoveItemAddedHandler(new PageLoadedEventHandler(OnSheetRemovedEvent));
				Sheets.RemoveEntry(list);
				this.isDirty = true;
				OnRefreshed(System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Sets the sheet without checking that Sheets contains it and always raises
		/// selection-changed.
		/// </summary>
		public void SetActiveSheet(OperationList sheet)
		{
			activeSheet = sheet;
			OnSelectionChanged(System.EventArgs.Empty);
		}
		/// <summary>
		/// Drops the current-cell reference without deselecting it when it is the removed item. The
		/// item must have a parent list.
		/// </summary>
		public void RemoveItem(ShapeElement item)
		{
			bool isCurrentCell = currentCell == item;
			if (isCurrentCell)
			{
				currentCell = null;
			}
			item.GetParentList().RemoveOperation(item);
			this.isDirty = true;
			OnModified(System.EventArgs.Empty);
		}
		/// <summary>
		/// Calls Refresh on each cell, then the OnLoaded hook.
		/// </summary>
		public void ClearSelection()
		{
			foreach (OperationList current in Sheets)
			{
				foreach (ShapeElement current2 in current)
				{
					current2.Refresh();
				}
			}
			OnLoaded();
		}
		/// <summary>
		/// Empty hook called after OnRefreshed and ClearSelection; subclasses override it.
		/// </summary>
		public virtual void OnLoaded()
		{
		}
		/// <summary>
		/// Wraps the current filter in a SettingsHelper and adds it to the active sheet, which
		/// creates the default sheet if none exists.
		/// </summary>
		public ShapeElement CreateFilterResult()
		{
			SettingsHelper item = new SettingsHelper(filter);
			ActiveSheet().AddOperation(item, true);
			this.isDirty = true;
			return item;
		}
		public void AddSelectedItem(ShapeElement item)
		{
			bool notYetSelected = !selectedItems.Contains(item);
			if (notYetSelected)
			{
				selectedItems.Add(item);
			}
		}
		/// <summary>
		/// The Contains check makes this a no-op for items that are not selected.
		/// </summary>
		public void RemoveSelectedItem(ShapeElement item)
		{
			bool alreadySelected = selectedItems.Contains(item);
			if (alreadySelected)
			{
				selectedItems.Remove(item);
			}
		}
		/// <summary>
		/// Not nested: a single EndUpdate clears the flag, however many BeginUpdate calls came
		/// before it.
		/// </summary>
		public void BeginUpdate()
		{
			isUpdating = true;
		}
		/// <summary>
		/// Raises item-added with empty args and modified once, even if nothing changed during the
		/// batch.
		/// </summary>
		public void EndUpdate()
		{
			isUpdating = false;
			OnItemAdded(new StateChangeEventArgs());
			OnModified(System.EventArgs.Empty);
		}
		/// <summary>
		/// Selects the cell without deselecting the previous one. AddCells([a, b, c]) leaves a, b
		/// and c all selected with c current, and raises one item-added (empty Context) plus one
		/// modified.
		/// </summary>
		public void SetCurrentCell(ShapeElement cell)
		{
			cell.SetSelected(true);
			currentCell = cell;
			bool updating = isUpdating;
			if (!updating)
			{
				StateChangeEventArgs args = new StateChangeEventArgs();
				args.Context = cell;
				OnItemAdded(args);
				OnModified(System.EventArgs.Empty);
			}
		}
		public void AddCells(List<ShapeElement> cells)
		{
			BeginUpdate();
			using (List<ShapeElement>.Enumerator enumerator = cells.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ShapeElement current = enumerator.Current;
					SetCurrentCell(current);
				}
			}
			EndUpdate();
		}
		/// <summary>
		/// Deselects every cell but leaves the currentCell field set, then raises item-added with
		/// empty args and modified.
		/// </summary>
		public void ResetCells()
		{
			foreach (OperationList current in Sheets)
			{
				foreach (ShapeElement current2 in current)
				{
					current2.SetSelected(false);
				}
			}
			OnItemAdded(new StateChangeEventArgs());
			OnModified(System.EventArgs.Empty);
		}
		/// <summary>
		/// Same deselection as ResetCells, but raises only modified.
		/// </summary>
		public void NotifyCellsChanged()
		{
			foreach (OperationList current in Sheets)
			{
				foreach (ShapeElement current2 in current)
				{
					current2.SetSelected(false);
				}
			}
			OnModified(System.EventArgs.Empty);
		}
		/// <summary>
		/// Walks every part of the layout, each node in the part and each node's inputs, and keeps
		/// the inputs whose Timestamp is in the list. Results follow traversal order, and an input
		/// reached through several nodes appears once per path. layout must be non-null.
		/// </summary>
		public List<Layer2> FindMatchingItems(List<long> timestamps)
		{
			List<Layer2> list = new List<Layer2>();
			using (List<Layer3>.Enumerator enumerator = layout.Parts.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Layer3 current = enumerator.Current;
					using (LinkedList<PathNode>.Enumerator enumerator2 = current.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							PathNode current2 = enumerator2.Current;
							using (List<Layer2>.Enumerator enumerator3 = current2.GetInputs().GetEnumerator())
							{
								while (enumerator3.MoveNext())
								{
									Layer2 current3 = enumerator3.Current;
									bool timestampListed = timestamps.Contains(current3.Timestamp);
									if (timestampListed)
									{
										list.Add(current3);
									}
								}
							}
						}
					}
				}
			}
			return list;
		}
		/// <summary>
		/// Runs once before Workbook is first used: StringDecoder is initialized before the counter
		/// starts at 0 and maxSize is set to 256.
		/// </summary>
		static Workbook()
		{
			StringDecoder.Initialize();
			nextId = 0;
			maxSize = 256;
		}
	}
}
