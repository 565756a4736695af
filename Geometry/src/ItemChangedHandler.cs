namespace Geometry
{
    /// <summary>
    /// Handles a value added, changing or changed in a paired collection.
    /// </summary>
    public delegate void ItemChangedHandler(object sender, ValueChangedArgs e);
}
