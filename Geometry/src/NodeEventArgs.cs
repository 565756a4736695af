/*
 * Carries the folder and document involved in a FileTree event; NodeLoaded sets only Node, so Item
 * can be null. Also holds two helpers acting on a Vector3D passed by reference.
 */
using System;

namespace Geometry
{
    #region EventArgs

    public class NodeEventArgs : EventArgs
    {
        private Folder node;
        private DiagramDocument item;

        #region Properties

        public Folder Node
        {
            set { node = value; }
            get { return node; }
        }

        public DiagramDocument Item
        {
            set { item = value; }
            get { return item; }
        }

        #endregion

        internal static double GetVectorX(ref System.Windows.Media.Media3D.Vector3D vector, int key1, int key2)
        {
            return vector.X;
        }

        internal static void NormalizeVector(ref System.Windows.Media.Media3D.Vector3D vector, int key1, int key2)
        {
            // Normalizes the caller's vector in place because it is passed by ref.
            vector.Normalize();
        }
    }
    #endregion
}
