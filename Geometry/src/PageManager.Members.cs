namespace Geometry
{
/// <summary>
/// The names the operations call their drawing by while they compute: a named refresh shows
/// the step in progress, a full refresh the running animation and a silent refresh ends it;
/// the drawing's shapes are read from the catalog.
/// </summary>
public partial class PageManager
{
    public void ShowTaskLabel(string label) { RequestNamedRefresh(label); }

    public void SetStatus(string label) { RequestNamedRefresh(label); }

    public void BeginTask(string label) { RequestNamedRefresh(label); }

    public void ShowStatus(string text) { RequestNamedRefresh(text); }

    public void ShowMessage(string text) { RequestNamedRefresh(text); }

    public void AnimateRefresh() { RequestFullRefresh(); }

    public void BeginWait() { RequestFullRefresh(); }

    public void ShowProgress() { RequestFullRefresh(); }

    public void FinishTask() { RequestSilentRefresh(); }

    public void EndWait() { RequestSilentRefresh(); }

    public void EndTask() { RequestSilentRefresh(); }

    public void Refresh() { RequestSilentRefresh(); }

    public void ClearPreview() { Invalidate(); }

    public LayoutBase GetScene() { return Catalog; }

    public LayoutBase GetDocument() { return Catalog; }

    public LayoutBase GetModel() { return Catalog; }

    public LayoutBase GetLayoutCatalog() { return Catalog; }

    public ItemCollection3 GetOperationLists() { return Pages; }
}
}
