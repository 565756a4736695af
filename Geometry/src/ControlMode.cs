namespace Geometry
{
    /// <summary>
    /// The beam solver's control mode; it is only reset to its default.
    /// </summary>
    public enum ControlMode
    {
    }
}
