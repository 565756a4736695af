namespace Geometry
{
    /// <summary>
    /// What the mouse currently does in the 3-D view.
    /// </summary>
    public enum InteractionMode
    {
        Idle,
        Select,
        Move,
        Sliced,
        Locked
    }
}
