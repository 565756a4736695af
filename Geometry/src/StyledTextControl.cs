using System;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// The base of the views of the item-based versions (SelectionCanvas): the document shown
    /// (ForegroundBrush), the pages it is machined with (the border brush), the host it is drawn
    /// on (Surface), its view (BackgroundBrush), the background gradient (ColorScheme), the two
    /// render targets of the selection (CaretPosition, SelectionRange), the corners of the drag
    /// rectangle, and the requests it sends to the window. It is ColorPickerBase of version A
    /// (the base of CanvasController and SceneViewport) for those versions' types.
    /// </summary>
    public class StyledTextControl
    {
        protected bool IsUpdating;
        protected ModelBase ForegroundBrush;
        protected Document2 borderBrush;
        protected ViewBase BackgroundBrush;
        protected D3DFontHost Surface;
        protected GradientBar ColorScheme;
        protected VertexBufferManager CaretPosition;
        protected VertexBufferManager SelectionRange;
        protected Point ViewportOrigin;
        protected Point SelectionCorner;

        private ActionHandler actionRequested;
        private EventHandler backgroundChanged;

        public StyledTextControl()
        {
        }

        /// <summary>
        /// The far corner of the drag rectangle, under the name the pointer code uses.
        /// </summary>
        protected Point ViewportAnchor
        {
            get { return this.SelectionCorner; }
            set { this.SelectionCorner = value; }
        }

        public virtual ModelBase GetForegroundBrush()
        {
            return this.ForegroundBrush;
        }

        public virtual void SetForegroundBrush(ModelBase value)
        {
            this.ForegroundBrush = value;
        }

        public virtual Document2 GetBorderBrush()
        {
            return this.borderBrush;
        }

        public virtual void SetBorderBrush(Document2 value)
        {
            this.borderBrush = value;
        }

        /// <summary>
        /// True while nothing is in progress in the view; the views narrow it down.
        /// </summary>
        public virtual bool IsOverflowing()
        {
            return !this.IsUpdating;
        }

        // Events

        public void AddActionRequested(ActionHandler handler) { this.actionRequested += handler; }

        public void RemoveActionRequested(ActionHandler handler) { this.actionRequested -= handler; }

        public void AddBackgroundChanged(EventHandler handler) { this.backgroundChanged += handler; }

        public void RemoveBackgroundChanged(EventHandler handler) { this.backgroundChanged -= handler; }

        protected void OnActionRequested(EditRequestArgs e)
        {
            if (this.actionRequested != null)
                this.actionRequested(this, e);
        }

        protected void OnBackgroundChanged(EventArgs e)
        {
            if (this.backgroundChanged != null)
                this.backgroundChanged(this, e);
        }

        // Requests to the window

        /// <summary>
        /// Ends the input: no request, no kept step.
        /// </summary>
        public void RequestClear()
        {
            EditRequestArgs args = new EditRequestArgs();
            args.IsRequested = false;
            this.OnActionRequested(args);
        }

        /// <summary>
        /// A change made from the keyboard: it is kept, and finishing it is the only action.
        /// </summary>
        public void RequestRefresh()
        {
            EditRequestArgs args = new EditRequestArgs();
            args.IsRequested = false;
            args.KeepUndo = true;
            this.OnActionRequested(args);
        }

        /// <summary>
        /// Shows a message as the result of a finished step.
        /// </summary>
        public void RequestText(string message)
        {
            EditRequestArgs args = new EditRequestArgs();
            args.IsSuccess = true;
            args.Message = message;
            args.IsRequested = true;
            this.OnActionRequested(args);
        }

        /// <summary>
        /// Shows a prompt that is already translated.
        /// </summary>
        public void RequestLabel(string text)
        {
            EditRequestArgs args = new EditRequestArgs();
            args.IsRequested = true;
            args.Text = text;
            this.OnActionRequested(args);
        }

        /// <summary>
        /// Starts an input step: the text is a resource key, and each flag shows one of the
        /// window's buttons (reset, finish, apply, options).
        /// </summary>
        public void RequestEdit(string text, bool forceRedraw, bool keepUndo, bool clearsSelection, bool isRefresh)
        {
            EditRequestArgs args = new EditRequestArgs();
            args.IsRequested = true;
            args.Text = Localizer.ResourceLookup.GetString(text);
            args.ForceRedraw = forceRedraw;
            args.KeepUndo = keepUndo;
            args.ClearsSelection = clearsSelection;
            args.IsRefresh = isRefresh;
            this.OnActionRequested(args);
        }
    }
}
