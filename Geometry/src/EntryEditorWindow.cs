using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The parameter dialog of ParameterEditorWindow, opened for the entries about to be placed.
    /// </summary>
    public class EntryEditorWindow : ParameterEditorWindow
    {
        public EntryEditorWindow(Document3 document) : base(document)
        {
        }

        /// <summary>
        /// The X scale, M11, for key XOR 92; M31 for 93, which the plain-scale checks test against
        /// 0 between OffsetZ and M32.
        /// </summary>
        internal static double GetMatrixComponent(ref Matrix3D matrix, int key1, int key2)
        {
            if ((key1 ^ key2) == 93)
                return matrix.M31;
            return matrix.M11;
        }
    }
}
