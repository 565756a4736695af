namespace Geometry
{
    public delegate void ViewEventHandler(object sender, ViewEventArgs e);

    public delegate void UndoAction(UndoEntry entry);

    public delegate void SampleAddHandler(object sender, double[] point, bool isRapid, bool isSelected, int line);

    public delegate void ForcesChangedHandler(object sender, double[] point, bool isRapid, bool isSelected, int line);

    public delegate void PointAddedHandler(object sender, double[] point, bool isRapid, bool isArc, int line);

    public delegate void ElementHandler(object sender, ElementEventArgs e);

    public delegate void EntryHandler(object sender, EntryEventArgs e);

    public delegate void SubmitEventHandler(object sender, SubmitEventArgs e);

    public delegate void PageLoadedEventHandler(object sender, PageLoadedEventArgs e);

    public delegate void RenderCallback(object sender, System.Windows.Media.DrawingContext drawingContext);
}
