/*
 * Starts printing the given document by calling its Print method directly.
 */
namespace Geometry
{
    public partial class ContourMapView : SketchElement
    {
        internal static void Print(System.Drawing.Printing.PrintDocument doc, int key1, int key2)
        {
            doc.Print();
        }
    }
}
