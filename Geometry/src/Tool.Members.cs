namespace Geometry
{
    public partial class Tool
    {
        // The canvas's names: the reference item picked, the two measured points, the request
        // for the point and item under the cursor.
        public void SetReference(DrawingItem item)
        {
            this.Attach(item);
        }

        public void Measure(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end)
        {
            this.TryComplete(start, end);
        }

        public EditRequestArgs CreateRequest(System.Windows.Media.Media3D.Point3D point, DrawingItem item)
        {
            return this.GetCursorAt(point, item);
        }

        internal static SlimDX.Matrix IdentityMatrix(int key1, int key2)
        {
            return SlimDX.Matrix.Identity;
        }
    }
}
