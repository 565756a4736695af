namespace Geometry
{
    /// <summary>
    /// The SVG importer as LayoutState calls it.
    /// </summary>
    public class ႥႤႥ : SvgImporter
    {
        public ႥႤႥ(LayoutState layout, GeometryManager geometryManager) : base(layout, geometryManager)
        {
        }

        public void ႠႷ(string path)
        {
            Import(path);
        }
    }
}
