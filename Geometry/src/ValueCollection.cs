global using PresentParameterQuery = Geometry.ValueStore;

using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Named values, as ValueStore keeps them, with the names read as labels.
    /// PresentParameterQuery is ValueStore under another name.
    /// </summary>
    public class ValueCollection : ValueStore
    {
        public List<string> GetLabels()
        {
            return GetNames();
        }

        internal static Point3D TransformPoint(Point3D point, Matrix3D matrix, int key1, int key2)
        {
            return matrix.Transform(point);
        }
    }
}
