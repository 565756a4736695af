namespace Geometry
{
    /// <summary>
    /// Raised by a group collection with the group that was added or removed.
    /// </summary>
    public delegate void ChangeCallback(object sender, ElementGroup group);
}
