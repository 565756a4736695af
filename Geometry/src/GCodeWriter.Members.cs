namespace Geometry
{
    /// <summary>
    /// The helpers other classes call on GCodeWriter, copied from GCodeWriter.cs: the writer itself
    /// is the other version's PostGenerator and stays out of the build (not-built.txt).
    /// </summary>
    public partial class GCodeWriter
    {
        internal static System.Windows.ResourceDictionary GetResources(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Resources;
        }

        internal static void Synchronize(int key1, int key2)
        {
            Initializer.DoEvents();
        }
    }
}
