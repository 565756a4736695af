using System;

namespace Geometry
{
    #region EventArgs

    /// <summary>
    /// Carries the folder and, for item events, the document involved; Item stays null for folder
    /// load events.
    /// </summary>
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
    }
    #endregion
}
