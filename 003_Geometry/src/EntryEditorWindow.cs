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
        /// The X scale, M11.
        /// </summary>
        internal static double GetMatrixComponent(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M11;
        }
    }
}
