/*
 * Keeps an ordered collection of pages, each a list of sketch elements, along with the selected
 * page, the selected element, a shared template and a dirty flag. Pages are created, removed and
 * reordered through the Pages collection. Each page created or added here gets count handlers that
 * keep ChildCount and the dirty flag in step with its elements. Selection goes through AddElement,
 * which raises the page-added and invalidated notifications unless Suspend is in effect;
 * AddElements wraps a batch in Suspend and Resume so listeners hear once. Changing the template
 * disposes the old one before the new one is handed to every element.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
/// <summary>
/// 図面クラス
/// </summary>
public partial class PageManager
{

    #region フィールド

    /// <summary>
    /// Order matters here: MovePageUp and MovePageDown rearrange it, and Reset empties it from the
    /// front.
    /// </summary>
    protected ItemCollection3 Pages; // 図形グループsの並び
    /// <summary>
    /// Set to true only at the end of the constructor; OnLoaded and OnInvalidated call their
    /// handlers only while it is true.
    /// </summary>
    protected Boolean IsReady;

    /// <summary>
    /// May be null, or may point at a page no longer in Pages; GetSelectedPage replaces it only
    /// when Pages is empty.
    /// </summary>
    protected DrillOperationList SelectedPage;
    /// <summary>
    /// Running total kept by HandleCountIncreased and HandleCountDecreased, not recomputed;
    /// CountAllElements counts afresh instead.
    /// </summary>
    protected Int32 ChildCount;

    /// <summary>
    /// Owned by this manager: DetachTemplate disposes it before it is replaced or cleared.
    /// </summary>
    protected GeometryManager Template; // 画面

    /// <summary>
    /// While true, AddElement skips its notifications; Resume clears it and sends one combined
    /// round.
    /// </summary>
    protected Boolean IsSuspended;
    protected SketchElement SelectedElement;
    protected LayoutBase Catalog;
    protected TORVITRO.GraphicsUnit Unit;

    /// <summary>
    /// Static, so ids come from one counter shared by every PageManager.
    /// </summary>
    static protected Int32 LastId = 0;
    static protected Int32 TileSize = 256;

    /// <summary>
    /// Set by each structural change in this class and cleared only through SetDirty.
    /// </summary>
    private Boolean dirty;

    private EventHandler modified;
    private EventHandler loaded;
    private EventHandler invalidated;
    private PageArgsHandler pageAdded;
    private PageArgsHandler pageRemoved;
    private PageArgsHandler pageChanged;
    private EventHandler moved;
    private ColorChangedHandler refreshed;

    #endregion

    #region プロパティ
    /// <summary>
    /// Increments first and returns the new value, so the first id handed out is 1.
    /// </summary>
    public static int NextId() { return LastId = LastId + 1; }

    public Boolean GetDirty() { return dirty; }
    public void SetDirty(Boolean value) { dirty = value; }


    public ItemCollection3 GetPages() { return Pages; }
    public LayoutBase GetCatalog() { return Catalog; }

    /// <summary>
    /// 図面グループプロパティ
    /// </summary>
    public DrillOperationList GetSelectedPage()
    {
        // A new page is made only when there are no pages at all, named with the localized group
        // word followed by 1; CreatePage also sets dirty and raises Loaded. While any page exists,
        // a null or stale selection is returned as it is.
        if ((SelectedPage == null || Pages.Contains(SelectedPage) == false) && Pages.Count == 0)
            SelectedPage = CreatePage(Localizer.ResourceLookup.GetString("Group") + (Pages.Count + 1).ToString());
        return SelectedPage;
    }
    /// <summary>
    /// 図面グループプロパティ
    /// </summary>
    public void SetSelectedPage(DrillOperationList value)
    {
        // Modified is raised only on a real change, so assigning the current page again is silent;
        // SelectPage raises it every time.
        if (SelectedPage != value)
        {
            SelectedPage = value;
            OnModified(EventArgs.Empty);
        }
    }

    /// <summary>
    /// 図面図形プロパティ
    /// </summary>
    public SketchElement GetSelectedElement() { return SelectedElement; }
    /// <summary>
    /// The old element is deselected first; AddElement then marks the new one selected, stores it
    /// and notifies unless suspended. value must not be null, since AddElement calls Selected on
    /// it.
    /// </summary>
    public void SetSelectedElement(SketchElement value)
    {
        if (SelectedElement != value) // 変わる時
        {
            if (SelectedElement != null)
                SelectedElement.Selected(false);

            AddElement(value);
        }
    }


    /// <summary>
    /// 図面画面プロパティ
    /// </summary>
    public GeometryManager GetTemplate() { return Template; }
    /// <summary>
    /// The order is required: DetachTemplate must see the old Template to dispose it and clear the
    /// field, and only then is the new value stored and passed to every element by AttachTemplate.
    /// </summary>
    public void SetTemplate(GeometryManager value)
    {
        if (Template != value)
        {
            DetachTemplate();
            Template = value;
            AttachTemplate();
        }
    }

    /// <summary>
    /// Sums Count over every page on each call; with no pages the result is 0.
    /// </summary>
    public int CountAllElements()
    {
        int c = 0;

        foreach (DrillOperationList grt in Pages)
        {
            c += grt.Count;
        }
        return c;
    }

    /// <summary>
    /// 図面単位プロパティ
    /// </summary>
    public void SetUnit(TORVITRO.GraphicsUnit value)
    {
        // Only Millimeter and Meter touch SketchElement.Scale; any other unit leaves it as it was.
        // Scale is static, so the change reaches elements of every manager.
        Unit = value;

        if (Unit == TORVITRO.GraphicsUnit.Millimeter)
            SketchElement.Scale = FontFactory.Api.GetDouble("mm", 0.1);
        else if (Unit == TORVITRO.GraphicsUnit.Meter)
            SketchElement.Scale = FontFactory.Api.GetDouble("m", 0.004);
    }

    /// <summary>
    /// Lock-free subscribe: the combined list is stored only if the field still holds the list that
    /// was read; if another thread changed it meanwhile, CompareExchange returns the newer list and
    /// the loop retries with it.
    /// </summary>
    public void AddModified(EventHandler value)
    {
        EventHandler @event = this.modified;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.modified, value2, event2);
        }
        while (@event != event2);
    }

    public void AddLoaded(EventHandler value)
    {
        EventHandler @event = this.loaded;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.loaded, value2, event2);
        }
        while (@event != event2);
    }

    /// <summary>
    /// Delegate.Remove drops the last matching entry; removing a handler that was never added
    /// leaves the list as it was.
    /// </summary>
    public void RemoveLoaded(EventHandler value)
    {
        EventHandler @event = this.loaded;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.loaded, value2, event2);
        }
        while (@event != event2);
    }

    public void RemoveInvalidated(EventHandler value)
    {
        EventHandler @event = this.invalidated;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.invalidated, value2, event2);
        }
        while (@event != event2);
    }

    public void AddInvalidated(EventHandler value)
    {
        EventHandler @event = this.invalidated;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.invalidated, value2, event2);
        }
        while (@event != event2);
    }

    /// <summary>
    /// The page notifications use the same compare-and-swap loop with PageArgsHandler lists.
    /// </summary>
    public void AddPageAdded(PageArgsHandler value)
    {
        PageArgsHandler @event = this.pageAdded;
        PageArgsHandler event2 = null;
        do
        {
            event2 = @event;
            PageArgsHandler value2 = (PageArgsHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<PageArgsHandler>(ref this.pageAdded, value2, event2);
        }
        while (@event != event2);
    }

    public void RemovePageAdded(PageArgsHandler value)
    {
        PageArgsHandler @event = this.pageAdded;
        PageArgsHandler event2 = null;
        do
        {
            event2 = @event;
            PageArgsHandler value2 = (PageArgsHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<PageArgsHandler>(ref this.pageAdded, value2, event2);
        }
        while (@event != event2);
    }

    public void AddPageRemoved(PageArgsHandler value)
    {
        PageArgsHandler @event = this.pageRemoved;
        PageArgsHandler event2 = null;
        do
        {
            event2 = @event;
            PageArgsHandler value2 = (PageArgsHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<PageArgsHandler>(ref this.pageRemoved, value2, event2);
        }
        while (@event != event2);
    }

    public void RemovePageRemoved(PageArgsHandler value)
    {
        PageArgsHandler @event = this.pageRemoved;
        PageArgsHandler event2 = null;
        do
        {
            event2 = @event;
            PageArgsHandler value2 = (PageArgsHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<PageArgsHandler>(ref this.pageRemoved, value2, event2);
        }
        while (@event != event2);
    }

    public void AddPageChanged(PageArgsHandler value)
    {
        PageArgsHandler @event = this.pageChanged;
        PageArgsHandler event2 = null;
        do
        {
            event2 = @event;
            PageArgsHandler value2 = (PageArgsHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<PageArgsHandler>(ref this.pageChanged, value2, event2);
        }
        while (@event != event2);
    }

    public void RemovePageChanged(PageArgsHandler value)
    {
        PageArgsHandler @event = this.pageChanged;
        PageArgsHandler event2 = null;
        do
        {
            event2 = @event;
            PageArgsHandler value2 = (PageArgsHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<PageArgsHandler>(ref this.pageChanged, value2, event2);
        }
        while (@event != event2);
    }

    public void AddMoved(EventHandler value)
    {
        EventHandler @event = this.moved;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.moved, value2, event2);
        }
        while (@event != event2);
    }

    public void RemoveMoved(EventHandler value)
    {
        EventHandler @event = this.moved;
        EventHandler event2 = null;
        do
        {
            event2 = @event;
            EventHandler value2 = (EventHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.moved, value2, event2);
        }
        while (@event != event2);
    }

    /// <summary>
    /// The refresh list carries ColorChangedArgs, built by the three Request methods below.
    /// </summary>
    public void AddRefreshed(ColorChangedHandler value)
    {
        ColorChangedHandler @event = this.refreshed;
        ColorChangedHandler event2 = null;
        do
        {
            event2 = @event;
            ColorChangedHandler value2 = (ColorChangedHandler)System.Delegate.Combine(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<ColorChangedHandler>(ref this.refreshed, value2, event2);
        }
        while (@event != event2);
    }

    public void RemoveRefreshed(ColorChangedHandler value)
    {
        ColorChangedHandler @event = this.refreshed;
        ColorChangedHandler event2 = null;
        do
        {
            event2 = @event;
            ColorChangedHandler value2 = (ColorChangedHandler)System.Delegate.Remove(event2, value);
            @event = System.Threading.Interlocked.CompareExchange<ColorChangedHandler>(ref this.refreshed, value2, event2);
        }
        while (@event != event2);
    }


    /// <summary>
    /// Fires only when there is a subscriber, and ignores IsReady, unlike OnLoaded and
    /// OnInvalidated.
    /// </summary>
    protected virtual void OnModified(System.EventArgs e)
    {
        if (modified != null)
            EventRaiser.Raise(modified, this, e, 438, 449);
    }

    /// <summary>
    /// Subscribers are called only once IsReady is true, but OnLayoutChanged runs on every call, so
    /// an override sees each load even with no subscribers.
    /// </summary>
    protected virtual void OnLoaded(System.EventArgs e)
    {
        if (loaded != null && IsReady == true)
            EventRaiser.Raise(loaded, this, e, 769, 886);
        this.OnLayoutChanged();
    }

    /// <summary>
    /// Handlers are called directly rather than through EventRaiser. e.Details holds the element
    /// when AddElement raises this; Resume and DeselectAllElements pass empty args.
    /// </summary>
    protected virtual void OnPageAdded(StateChangedEventArgs e)
    {
        if (pageAdded != null)
            pageAdded(this, e);
    }


    protected virtual void OnInvalidated(System.EventArgs e)
    {
        if (invalidated != null && IsReady == true)
            EventRaiser.Raise(invalidated, this, e, 841, 830);
    }

    /// <summary>
    /// The args are built only when someone subscribes, and carry the page in Tag.
    /// </summary>
    protected virtual void OnPageRemoved(DrillOperationList page)
    {
        if (pageRemoved != null)
        {
            StateChangedEventArgs saaj_eventarg = new StateChangedEventArgs();
            saaj_eventarg.Tag = page;
            pageRemoved(this, saaj_eventarg);
        }
    }
    protected virtual void OnPageChanged(DrillOperationList page)
    {
        if (pageChanged != null)
        {
            StateChangedEventArgs saaj_eventarg = new StateChangedEventArgs();
            saaj_eventarg.Tag = page;
            pageChanged(this, saaj_eventarg);
        }
    }

    protected virtual void OnMoved(System.EventArgs e)
    {
        if (moved != null)
            EventRaiser.Raise(moved, this, e, 158, 233);
    }

    /// <summary>
    /// Subscribers tell the three kinds of request apart by the flags set on the args.
    /// </summary>
    protected virtual void OnRefreshed(ColorChangedArgs e)
    {
        if (refreshed != null)
            refreshed(this, e);
    }


    #endregion

    #region イベントの発行

    /// <summary>
    /// Sets only IsRefresh to false; every other flag keeps its default.
    /// </summary>
    public void RequestSilentRefresh()
    {
        ColorChangedArgs saaj_eventarg = new ColorChangedArgs();
        saaj_eventarg.IsRefresh = false;
        this.OnRefreshed(saaj_eventarg);
    }

    /// <summary>
    /// Sets both IsRefresh and UseAnimation.
    /// </summary>
    public void RequestFullRefresh()
    {
        ColorChangedArgs saaj_eventarg = new ColorChangedArgs();
        saaj_eventarg.IsRefresh = true;
        saaj_eventarg.UseAnimation = true;
        this.OnRefreshed(saaj_eventarg);
    }

    /// <summary>
    /// Marks the refresh as partial and passes label through as Label.
    /// </summary>
    public void RequestNamedRefresh(string label = "")
    {
        ColorChangedArgs saaj_eventarg = new ColorChangedArgs();
        saaj_eventarg.IsPartial = true;
        saaj_eventarg.Label = label;
        saaj_eventarg.IsRefresh = true;
        this.OnRefreshed(saaj_eventarg);
    }
    #endregion
    #region コンストラクタ
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public PageManager()
    {
        this.Pages = new ItemCollection3(); // 図形リスト
        // The collection is given this manager as its store before any handler is wired.
        this.Pages.SetStore(this);

        // コレクションの要素の数が増減した時に発生
        this.Pages.AddItemAdded(new PageHandler(this.RelayPageRemoved));
        this.Pages.AddItemRemoved(new PageHandler(this.RelayPageChanged));

        // Set last, so Loaded and Invalidated stay silent until construction has finished.
        this.IsReady = true;
    }

    #endregion
    /// <summary>
    /// Disposes any current template and stores a new one from the viewport; unlike SetTemplate, it
    /// does not pass the new template to the elements.
    /// </summary>
    public virtual void LoadTemplate(D3DViewportBase viewport)
    {
        this.DetachTemplate();
        this.Template = viewport.CreateState();
    }

    /// <summary>
    /// Does nothing without a template. Otherwise it calls OnCreated on each element first, then
    /// disposes the template and nulls the field, so a second call returns at once.
    /// </summary>
    public virtual void DetachTemplate()
    {
        if (this.Template == null)
            return;

        // グループリストの解除
        foreach (DrillOperationList saaj_gp in this.Pages)
        {
            foreach (SketchElement saaj_fe in saaj_gp)
                saaj_fe.OnCreated();
        }
        this.Template.Dispose();
        this.Template = null;
    }

    /// <summary>
    /// These two adapt the collection's PageHandler signature to the page notification raisers.
    /// </summary>
    private void RelayPageRemoved(object sender, DrillOperationList page) { this.OnPageRemoved(page); }
    private void RelayPageChanged(object sender, DrillOperationList page) { this.OnPageChanged(page); }

    #region Dispose

    /// <summary>
    /// Disposes each element of each page; Template and the Pages collection are left as they are.
    /// </summary>
    public void Dispose()
    {
        foreach (DrillOperationList saaj_gp in this.Pages)
        {
            foreach (SketchElement saaj_fe in saaj_gp)
                saaj_fe.Dispose();
        }
    }


    #endregion

    /// <summary>
    /// Unlike SetSelectedElement, this does not call Selected(false), so the element keeps its
    /// selected state.
    /// </summary>
    public void ClearSelectedElement()
    {
        this.SelectedElement = null;
    }

    /// <summary>
    /// Closes all pages first. Editing then begins on the selected element only if it is visible
    /// and its page from Stroke2 is either null or visible.
    /// </summary>
    public void SelectNext()
    {
        this.Pages.CloseAll();

        if (SelectedElement != null && SelectedElement.IsVisible2() == true)
        {
            if (SelectedElement.Stroke2() == null || SelectedElement.Stroke2().IsVisible() == true)
                SelectedElement.OnEditBegin();
        }
    }


    public void Invalidate()
    {

        this.OnInvalidated(EventArgs.Empty);
    }

    /// <summary>
    /// Passes the current Template to every element through Material2, then clears the LineAdorner
    /// cache.
    /// </summary>
    private void AttachTemplate()
    {
        foreach (DrillOperationList saaj_gp in this.Pages)
        {
            foreach (SketchElement saaj_fe in saaj_gp)
                saaj_fe.Material2(this.Template);
        }
        LineAdorner.ClearCache();
    }

    /// <summary>
    /// With no pages, creates the first group page and selects it; when pages exist the selection
    /// is left as it is, even if null.
    /// </summary>
    public void EnsureSelectedPage()
    {
        if (Pages.Count == 0)
            this.SelectedPage = CreatePage(Localizer.ResourceLookup.GetString("Group") + (Pages.Count + 1));
    }

    /// <summary>
    /// Builds a free name and registers a new page. Example: the name is null and pages named group
    /// word plus 1, 2 and 4 exist, so number becomes 4; that name is taken, so the loop moves to 5
    /// and stops. A name not taken passes the loop unchanged.
    /// </summary>
    public DrillOperationList CreatePage(string name)
    {
        Int32 number = 0;
        if (name == null || MeshBuilder.StringEquals(name, "Group", 273, 314) == true)
        {
            number = Pages.Count + 1;
            name = Localizer.ResourceLookup.GetString("Group") + number.ToString();
        }
        while (Pages.ContainsName(name) == true)
        {
            number = number + 1;
            name = Localizer.ResourceLookup.GetString("Group") + number.ToString();
        }

        // A page already found under the final name is returned as it is, with no new handlers,
        // colour or events.
        DrillOperationList saaj_c_grt = Pages[name];
        if (saaj_c_grt != null)
            return saaj_c_grt;

        saaj_c_grt = new DrillOperationList(this, name);
        saaj_c_grt.AddCountIncreasedHandler(new CountChangedHandler(this.HandleCountIncreased));
        saaj_c_grt.AddCountDecreasedHandler(new CountChangedHandler(this.HandleCountDecreased));
        // Only the first ten pages, while Count is 0 to 9 before registering, get a colour. It
        // comes from settings keyed by Group plus the coming position, or from MakeColor when
        // FontFactory.Api is null; later pages are black.
        if (Pages.Count < 10)
        {
            if (FontFactory.Api != null)
                saaj_c_grt.HighlightColor(FontFactory.Api.GetColor("Group" + (Pages.Count + 1), TerrainRenderer.PickNamedColor(993, 947)));
            else
                saaj_c_grt.HighlightColor(DrawingImporter.MakeColor(112, 48, 160, 659, 743));
        }
        else
            saaj_c_grt.HighlightColor(System.Windows.Media.Colors.Black);

        // Dirty is set and the page registered before OnLoaded, so Loaded handlers find the new
        // page in Pages.
        this.dirty = true;
        Pages.Register(saaj_c_grt);
        this.OnLoaded(EventArgs.Empty);
        return saaj_c_grt;
    }

    /// <summary>
    /// Unlike CreatePage, this does no name check and raises no Loaded. Each element takes the
    /// page's highlight colour.
    /// </summary>
    public DrillOperationList AddPage(DrillOperationList page)
    {
        page.AddCountIncreasedHandler(new CountChangedHandler(this.HandleCountIncreased));
        page.AddCountDecreasedHandler(new CountChangedHandler(this.HandleCountDecreased));

        foreach (SketchElement saaj_fe in page)
            saaj_fe.FillColor2(page.HighlightColor());

        Pages.Register(page);

        // The page is already registered, so GetSelectedPage creates nothing here and returns the
        // current selection; the new page is selected only if that is null.
        if (GetSelectedPage() == null)
            this.SetSelectedPage(page);


        return page;
    }

    /// <summary>
    /// Returns the old and new index, or an empty array if the page is first or missing. Example: a
    /// page at index 2 moves to 1 and the result is {2, 1}.
    /// </summary>
    public int[] MovePageUp(DrillOperationList page)
    {
        Int32 index;

        index = Pages.IndexOf(page);
        if (index > 0)
        {
            if (index < Pages.Count)
            {
                DrillOperationList item = Pages[index];
                Pages.RemoveAt(index);
                Pages.Insert(index - 1, item);
                this.dirty = true;
                return new Int32[] { index, index - 1 };
            }
        }
        return new Int32[] { };
    }

    /// <summary>
    /// Returns the old and new index, or an empty array when the page is last or missing. Example:
    /// with three pages, index 1 gives {1, 2} and index 2 gives an empty array.
    /// </summary>
    public int[] MovePageDown(DrillOperationList page)
    {
        Int32 index;

        index = Pages.IndexOf(page);
        if (index >= 0)
        {
            if (index < Pages.Count - 1)
            {
                DrillOperationList item = Pages[index];
                Pages.RemoveAt(index);
                Pages.Insert(index + 1, item);
                this.dirty = true;
                return new Int32[] { index, index + 1 };
            }
        }
        return new Int32[] { };
    }

    /// <summary>
    /// Works inside the element's own page from Stroke2, so the element must belong to a page. The
    /// result is {index, index - 1}, or an empty array when the element is first.
    /// </summary>
    public int[] MoveElementUp(SketchElement element)
    {
        DrillOperationList page;
        int index;

        page = element.Stroke2();
        index = page.IndexOf(element);
        if (index > 0)
        {
            if (index < page.Count)
            {
                SketchElement item = page[index];
                page.RemoveAt(index);
                page.Insert(index - 1, item);
                this.dirty = true;
                return new Int32[] { index, index - 1 };
            }
        }
        return new Int32[] { };
    }

    /// <summary>
    /// Same as MoveElementUp but moves towards the end; the last element gives an empty array.
    /// </summary>
    public int[] MoveElementDown(SketchElement element)
    {
        DrillOperationList page;
        int index;

        page = element.Stroke2();
        index = page.IndexOf(element);
        if (index >= 0)
        {
            if (index < page.Count - 1)
            {
                SketchElement item = page[index];
                page.RemoveAt(index);
                page.Insert(index + 1, item);
                this.dirty = true;
                return new Int32[] { index, index + 1 };
            }
        }
        return new Int32[] { };
    }


    /// <summary>
    /// Both count handlers mark the document dirty and keep ChildCount in step.
    /// </summary>
    protected virtual void HandleCountDecreased(object sender, ElementEventArgs2 e)
    {
        this.dirty = true;
        ChildCount--;
    }
    protected virtual void HandleCountIncreased(object sender, ElementEventArgs2 e)
    {
        this.dirty = true;
        ChildCount++;
    }

    /// <summary>
    /// 名前でグループを削除します。
    /// </summary>
    public void RemovePageByName(string name)
    {
        // An unknown name is ignored.
        DrillOperationList page = Pages[name];
        if (page == null)
            return;

        // Always removes index 0 through RemoveElement, so each removal clears a matching
        // selection and raises Invalidated; the loop ends when the page is empty.
        while (page.Count > 0)
            this.RemoveElement(page[0]);

        page.RemoveCountChangedHandler(new CountChangedHandler(this.HandleCountIncreased));
        page.RemoveCountChangedHandler(new CountChangedHandler(this.HandleCountDecreased));
        // SelectedPage is not cleared here and may still point at the removed page; Loaded is
        // raised after the page is gone.
        Pages.Unregister(page);
        this.dirty = true;
        this.OnLoaded(EventArgs.Empty);
    }

    /// <summary>
    /// Raises Modified even when the page is already selected, unlike SetSelectedPage.
    /// </summary>
    public void SelectPage(DrillOperationList page)
    {
        this.SelectedPage = page;
        this.OnModified(EventArgs.Empty);
    }


    /// <summary>
    /// The selection is cleared before removal so it never refers to a removed element; the owning
    /// page does the actual removal.
    /// </summary>
    public void RemoveElement(SketchElement element)
    {
        if (this.SelectedElement == element)
            this.SelectedElement = null;

        element.Stroke2().RemoveOperation(element);
        this.dirty = true;

        this.OnInvalidated(EventArgs.Empty);
    }

    /// <summary>
    /// Each element refreshes its links before the layout hook runs once.
    /// </summary>
    public void ResetAllElements()
    {
        foreach (DrillOperationList saaj_gp in this.Pages)
        {
            foreach (SketchElement saaj_fe in saaj_gp)
                saaj_fe.UpdateLinks();
        }
        this.OnLayoutChanged();
    }

    /// <summary>
    /// Empty hook for subclasses, run by OnLoaded and ResetAllElements.
    /// </summary>
    public virtual void OnLayoutChanged()
    {
    }

    /// <summary>
    /// The new item is built from the current Template and goes into the selected page;
    /// GetSelectedPage creates a page first if none exist.
    /// </summary>
    public SketchElement CreateSnapshot()
    {
        ViewItem saaj_newg = new ViewItem(this.Template);

        this.GetSelectedPage().InsertOperation(saaj_newg, true);
        this.dirty = true;
        return saaj_newg;
    }


    public void Suspend()
    {
        this.IsSuspended = true;
    }

    /// <summary>
    /// Raises one PageAdded with empty args and one Invalidated even when nothing was added. One
    /// call undoes any number of Suspend calls, since the flag is a plain boolean.
    /// </summary>
    public void Resume()
    {
        this.IsSuspended = false;

        this.OnPageAdded(new StateChangedEventArgs());

        this.OnInvalidated(EventArgs.Empty);
    }

    /// <summary>
    /// Marks the element selected and makes it the selection, without deselecting the previous one.
    /// Notifications are skipped while suspended.
    /// </summary>
    public void AddElement(SketchElement element)
    {
        element.Selected(true);
        this.SelectedElement = element;

        if (this.IsSuspended == false)
        {
            StateChangedEventArgs saaj_fe = new StateChangedEventArgs();
            saaj_fe.Details = element;
            this.OnPageAdded(saaj_fe);
            this.OnInvalidated(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Each element is selected in turn, so the last one stays as SelectedElement; an empty list
    /// still produces Resume's notifications.
    /// </summary>
    public void AddElements(System.Collections.Generic.List<SketchElement> elements)
    {
        this.Suspend();

        foreach (SketchElement saaj_temp_fe in elements)
            this.AddElement(saaj_temp_fe);

        this.Resume();
    }

    /// <summary>
    /// Also raises PageAdded with empty args, which UnhighlightAllElements does not.
    /// SelectedElement keeps its reference in both.
    /// </summary>
    public void DeselectAllElements()
    {
        foreach (DrillOperationList saaj_gp in this.Pages)
        {
            foreach (SketchElement saaj_fe in saaj_gp)
                saaj_fe.Selected(false);
        }
        this.OnPageAdded(new StateChangedEventArgs());
        this.OnInvalidated(EventArgs.Empty);
    }

    public void UnhighlightAllElements()
    {
        foreach (DrillOperationList saaj_gp in this.Pages)
        {
            foreach (SketchElement saaj_fe in saaj_gp)
                saaj_fe.Selected(false);
        }
        this.OnInvalidated(EventArgs.Empty);
    }

    /// <summary>
    /// Walks Catalog groups, then shapes, then edges, keeping each RenderBatch whose Timestamp is
    /// in ids. Results follow traversal order, and repeated ids don't repeat results; List.Contains
    /// scans ids for every edge.
    /// </summary>
    public List<RenderBatch> FindElementsByIds(List<long> ids)
    {
        List<RenderBatch> saaj_c_FCs = new List<RenderBatch>();
        foreach (ElementGroup saaj_temp_GP in this.Catalog.GetGroups())
        {
            foreach (Shape2 saaj_temp_EE in saaj_temp_GP)
            {
                foreach (RenderBatch saaj_temp_FC in saaj_temp_EE.GetEdges())
                {
                    if (ids.Contains(saaj_temp_FC.Timestamp()) == true)
                        saaj_c_FCs.Add(saaj_temp_FC);
                }
            }
        }

        return saaj_c_FCs;
    }


    /// <summary>
    /// The members from here to UpdateUnit only forward to the getters, setters, Dispose and
    /// SetUnit above.
    /// </summary>
    public ItemCollection3 GetItems() { return Pages; }

    public ItemCollection3 GetDrillOperations() { return Pages; }

    public DrillOperationList GetCurrentItem() { return GetSelectedPage(); }

    public void SetCurrentItem(DrillOperationList value) { SetSelectedPage(value); }

    public SketchElement CurrentElement() { return SelectedElement; }

    public void Release() { Dispose(); }

    public void UpdateUnit(TORVITRO.GraphicsUnit value) { SetUnit(value); }

    /// <summary>
    /// Drops every page with its elements and starts again with one empty page, as a new document
    /// has. Each page leaves through RemovePageByName, so the window's tree drops its row.
    /// </summary>
    public void Reset()
    {
        while (this.Pages.Count > 0)
            this.RemovePageByName(this.Pages[0].Name());
        // Cleared after the loop because RemovePageByName only drops an element selection it
        // removes and never touches SelectedPage.
        this.SelectedElement = null;
        this.SelectedPage = null;
        this.dirty = true;
        // Creating the fresh page already raises Loaded, so Loaded fires again on the next line,
        // after the selections are settled.
        this.EnsureSelectedPage();
        this.OnLoaded(EventArgs.Empty);
    }
}
}
