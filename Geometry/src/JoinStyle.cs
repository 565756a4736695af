namespace Geometry
{
    /// <summary>
    /// How corners are joined. Files store it as its int value.
    /// A MillTool's Corner holds one of three values (None, Round, Chamfer: 0, 1, 2); the
    /// toolpath builders name the two set values Round/Inside/Rounded and Chamfer/Bevel/Sharp/Outside/Chamfered.
    /// </summary>
    public enum JoinStyle
    {
        None = 0,
        Round = 1,
        Chamfer = 2,
        Bevel = 2,
        Inside = 1,
        Outside = 2,
        Sharp = 2,
        Miter = 3,
        Rounded = 1,
        Chamfered = 2
    }
}
