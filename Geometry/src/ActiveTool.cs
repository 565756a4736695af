namespace Geometry
{
    /// <summary>
    /// A tool that draws into the 3-D view: a simulation or a toolpath preview. The view hands
    /// it its render source and asks it to draw once per frame.
    /// </summary>
    public interface ActiveTool
    {
        bool IsReady();

        void Dispose();

        void Flush();

        void SetDetailLevel(int level);

        void SetSource(D3DFontHost host);
    }
}
