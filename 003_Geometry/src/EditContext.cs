namespace Geometry
{
    /// <summary>
    /// One undo or redo record handed to the main window's undo handlers: the action code, the
    /// data it concerns (a shape or group copy), the parent group and the index in it.
    /// </summary>
    public class EditContext
    {
        private object data;
        private int action;
        private object parent;
        private int index;

        public EditContext(object data, int action)
        {
            this.data = data;
            this.action = action;
        }

        public EditContext(object data, int action, int index)
        {
            this.data = data;
            this.action = action;
            this.index = index;
        }

        public EditContext(object data, int action, object parent, int index)
        {
            this.data = data;
            this.action = action;
            this.parent = parent;
            this.index = index;
        }

        public int GetAction()
        {
            return action;
        }

        public object GetData()
        {
            return data;
        }

        public object GetParent()
        {
            return parent;
        }

        public int GetIndex()
        {
            return index;
        }
    }
}
