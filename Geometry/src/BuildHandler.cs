namespace Geometry
{
    /// <summary>
    /// Handles a change of the curves a builder produced.
    /// </summary>
    public delegate void BuildHandler(object sender, ItemListEventArgs e);
}
