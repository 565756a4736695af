using System;

namespace Geometry
{
    /// <summary>
    /// A tool's request to the view: the prompt text and value to show, and what the view is to
    /// do about selection, undo and redrawing.
    /// </summary>
    public class EditRequestArgs : EventArgs
    {
        public string Text { get; set; }

        public string Label { get; set; }

        public string Message { get; set; }

        public object Tag { get; set; }

        public object Source { get; set; }

        public DrawingItem Range { get; set; }

        public bool IsRequested { get; set; }

        public bool KeepUndo { get; set; }

        public bool IsRefresh { get; set; }

        public bool ClearsSelection { get; set; }

        public bool ForceRedraw { get; set; }

        public bool IsSuccess { get; set; }

        public bool IsCancelled { get; set; }

        public bool IsHandled { get; set; }

        public bool IsSilent { get; set; }

        public bool IsFocused { get; set; }

        public bool IsCaretMoved { get; set; }

        public bool IsLineBreak { get; set; }

        public bool IsPreview { get; set; }
    }
}
