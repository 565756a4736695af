/*
 * Extends a list of scene buffers with a shortcut to its most recently added entry.
 */
namespace Geometry {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Windows.Media.Media3D;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;

    public partial class BufferList : System.Collections.Generic.List<SceneBuffer>
    {

        #region Class Interface

        #region Class Properties

        #region Class Accessors
        /// <summary>
        /// On an empty list Count - 1 is -1 and the indexer throws ArgumentOutOfRangeException, so
        /// callers test Count first.
        /// </summary>
        public SceneBuffer LastBuffer
        {
            get
            {
                return this[Count - 1];
            }
        }

        #endregion

        #endregion

        #endregion

    }

}
