global using EditContext = Geometry.UndoEntry;

namespace Geometry
{
    /// <summary>
    /// One step on UndoManager's stacks: the action code, the state before and after, the
    /// object the step belongs to and an index. Group markers have no state. The main window's
    /// undo handlers take it under the name EditContext.
    /// </summary>
    public class UndoEntry
    {
        private object before;

        private object after;

        private int action;

        private object parent;

        private int index;

        public UndoEntry(object before, int action)
        {
            this.before = before;
            this.action = action;
        }

        public UndoEntry(object before, int action, int index)
        {
            this.before = before;
            this.action = action;
            this.index = index;
        }

        public UndoEntry(object before, int action, object parent, int index)
        {
            this.before = before;
            this.action = action;
            this.parent = parent;
            this.index = index;
        }

        public int GetAction()
        {
            return action;
        }

        public object GetBefore()
        {
            return before;
        }

        /// <summary>
        /// The state the step started from, as the undo handlers read it.
        /// </summary>
        public object GetData()
        {
            return before;
        }

        public object GetAfter()
        {
            return after;
        }

        public void SetAfter(object value)
        {
            after = value;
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
