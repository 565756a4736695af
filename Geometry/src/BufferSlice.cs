/*
 * Describes one allocation in a scene buffer as a mutable struct, so every assignment or list
 * insertion makes an independent copy.
 */
namespace Geometry {
    using System.Drawing;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Windows.Media.Media3D;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;

    public struct BufferSlice
    {

        #region Class Interface

        #region Properties
        /// <summary>
        /// True when Start is zero, whether for a default slice or after Reset.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Start == 0;
            }
        }

        /// <summary>
        /// The vertex count the slice was asked for, which AllocateMesh keeps in Start.
        /// </summary>
        public int VertexCount
        {
            get
            {
                return Start;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears only Start, and only on this copy; any other copy of the slice, such as the one
        /// stored in Meshes, still reads as non-empty.
        /// </summary>
        public void Reset()
        {
            Start = 0;
        }
        #endregion

        #endregion

        #region Class Variables

        #region General Variables

        #region Byteplacers
        public BufferUsage Kind;
        public int Size;
        /// <summary>
        /// Start is filled with the requested vertex count, so a request for zero vertices yields a
        /// slice that already reads as empty.
        /// </summary>
        public int Start;
        public int Base;
        public int Handle;
        public SceneBuffer Source;
        public int Extra;
        #endregion

        #endregion

        #endregion

    }
}
