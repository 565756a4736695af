/*
 * Stores the panel's view state, renderer reference and flags, and the delegate lists behind its
 * events. Public add methods subscribe handlers and protected raise methods call them. Each add
 * method merges the new handler into its backing field with a compare-and-swap loop, so two
 * threads subscribing at once cannot overwrite each other. Each raise method checks its field for
 * null and then invokes it. All raise methods pass the panel as sender except OnExportRequested,
 * which passes an integer.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Geometry
{
    public partial class SettingsPanel : ContentControl
    {
        private D3DImage surfaceImage;
        /// <summary>
        /// Returned as-is by GetRenderer, so callers get null until the field is assigned.
        /// </summary>
        private D3DViewportBase renderer;
        private ViewportController controller;
        private DispatcherTimer refreshTimer;
        /// <summary>
        /// SetPlaying writes the flag it receives into this field.
        /// </summary>
        private bool isBusy;
        private bool isLoaded;
        private bool isBusy2;
        private bool isClosing;
        private bool isActive;
        private int frameCount;
        private BackgroundWorker worker;
        private bool isCancelled;
        private int retryCount;
        private int progress;
        private bool isExporting;
        private Mutex instanceMutex;
        private bool isInitialized;
        private bool isResizing;
        /// <summary>
        /// Backing delegate list for AddFrameRendered and OnFrameRendered; null while no handler is
        /// attached.
        /// </summary>
        private EventHandler expandedHandler;
        private EventHandler playbackStarted;
        private EventHandler playbackStopped;
        private EventHandler pageChanged;
        private EventHandler zoomChanged;
        private EventHandler closedHandler;
        private EventHandler pauseRequested;
        /// <summary>
        /// Filled by AddExportRequested and raised by OnExportRequested.
        /// </summary>
        private EventHandler exportRequested2;
        private EventHandler modeChanged;
        /// <summary>
        /// Filled by AddSelectionChanged and raised by OnSelectionChanged.
        /// </summary>
        private EventHandler resetRequested;
        private EventHandler errorRaised;
        /// <summary>
        /// Filled by AddStatusChanged and raised by OnStatusChanged.
        /// </summary>
        private EventHandler frameReadyHandler;
        private EventHandler closing;
        private EventHandler itemAdded;
        private EventHandler itemRemoved;
        private EventHandler itemMoved;
        private EventHandler itemUpdated;
        private EventHandler dragStarted;
        private EventHandler dragEnded;
        private EventHandler dropped;
        private EventHandler layoutChanged;
        private EventHandler playClickedHandler;
        private EventHandler loaded;
        private EventHandler recordClickedHandler;
        private EventHandler focusChanged;
        private EventHandler exportRequested;
        private EventHandler thumbnailReady;
        private EventHandler cacheCleared;
        /// <summary>
        /// Callers can read it through GetState, but only this class can replace it through the
        /// private SetState.
        /// </summary>
        private ViewState state;

        public ViewState GetState()
        {
            return this.state;
        }
        private void SetState(ViewState value)
        {
            this.state = value;
        }
        public D3DViewportBase GetRenderer()
        {
            return this.renderer;
        }
        public void SetPlaying(bool value)
        {
            this.isBusy = value;
        }
        /// <summary>
        /// Reads the current list, builds a combined list, and stores it only if the field still
        /// holds what was read. If another thread stored a different list in the meantime,
        /// CompareExchange returns that list and the loop retries on top of it. Example: two
        /// threads both read a list with one handler. The first stores a two-handler list; the
        /// second sees a mismatch and combines again, giving three. Combining onto null yields the
        /// new handler alone, and a null value leaves the list unchanged.
        /// </summary>
        public void AddFrameRendered(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.expandedHandler;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.expandedHandler, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Uses the same retrying merge as AddFrameRendered, applied to playbackStarted.
        /// </summary>
        public void AddPlaybackStarted(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.playbackStarted;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.playbackStarted, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Uses the same retrying merge, applied to playbackStopped.
        /// </summary>
        public void AddPlaybackStopped(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.playbackStopped;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.playbackStopped, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Uses the same retrying merge, applied to pageChanged.
        /// </summary>
        public void AddPageChanged(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.pageChanged;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.pageChanged, combined, current);
			}
			while (previous != current);
        }
        public void AddZoomChanged(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = zoomChanged;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref zoomChanged, combined, current);
			}
			while (previous != current);
        }
        public void AddVolumeChanged(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.closedHandler;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.closedHandler, combined, current);
			}
			while (previous != current);
        }
        public void AddSeekRequested(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.pauseRequested;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.pauseRequested, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Merges into exportRequested2, so these handlers receive the integer sender passed by
        /// OnExportRequested.
        /// </summary>
        public void AddExportRequested(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.exportRequested2;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.exportRequested2, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Uses the same retrying merge, applied to modeChanged.
        /// </summary>
        public void AddModeChanged(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.modeChanged;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.modeChanged, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Merges into resetRequested, which is the list OnSelectionChanged invokes.
        /// </summary>
        public void AddSelectionChanged(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.resetRequested;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.resetRequested, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Uses the same retrying merge, applied to errorRaised.
        /// </summary>
        public void AddErrorRaised(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.errorRaised;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.errorRaised, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Merges into frameReadyHandler, which is the list OnStatusChanged invokes.
        /// </summary>
        public void AddStatusChanged(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.frameReadyHandler;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.frameReadyHandler, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Uses the same retrying merge, applied to closing.
        /// </summary>
        public void AddClosing(EventHandler value)
        {
			EventHandler current, combined, previous;
			do
			{
				current = this.closing;
				combined = (EventHandler)Delegate.Combine(current, value);
				previous = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.closing, combined, current);
			}
			while (previous != current);
        }
        /// <summary>
        /// Calls every attached handler synchronously on the calling thread, in the order they were
        /// added. When nothing is attached, it does nothing. If a handler throws, the exception
        /// reaches the caller and the handlers after it do not run.
        /// </summary>
        protected void OnFrameRendered(EventArgs e)
        {
            if (this.expandedHandler != null)
            {
                this.expandedHandler(this, e);
            }
        }
        /// <summary>
        /// Invokes playbackStarted in the same way as OnFrameRendered.
        /// </summary>
        protected void OnPlaybackStarted(EventArgs e)
        {
            if (this.playbackStarted != null)
            {
                this.playbackStarted(this, e);
            }
        }
        /// <summary>
        /// Invokes playbackStopped in the same way as OnFrameRendered.
        /// </summary>
        protected void OnPlaybackStopped(EventArgs e)
        {
            if (this.playbackStopped != null)
            {
                this.playbackStopped(this, e);
            }
        }
        /// <summary>
        /// Invokes pageChanged with the panel as sender.
        /// </summary>
        protected void OnPageChanged(EventArgs e)
        {
            if (this.pageChanged != null)
            {
                this.pageChanged(this, e);
            }
        }
        /// <summary>
        /// Invokes modeChanged with the panel as sender.
        /// </summary>
        protected void OnModeChanged(EventArgs e)
        {
            if (this.modeChanged != null)
            {
                this.modeChanged(this, e);
            }
        }
        /// <summary>
        /// Invokes resetRequested, the list built by AddSelectionChanged.
        /// </summary>
        protected void OnSelectionChanged(EventArgs e)
        {
            if (this.resetRequested != null)
            {
                this.resetRequested(this, e);
            }
        }
        /// <summary>
        /// Invokes errorRaised with the panel as sender.
        /// </summary>
        protected void OnErrorRaised(EventArgs e)
        {
            if (this.errorRaised != null)
            {
                this.errorRaised(this, e);
            }
        }
        /// <summary>
        /// Invokes frameReadyHandler, the list built by AddStatusChanged.
        /// </summary>
        protected void OnStatusChanged(EventArgs e)
        {
            if (this.frameReadyHandler != null)
            {
                this.frameReadyHandler(this, e);
            }
        }
        /// <summary>
        /// Invokes closing with the panel as sender.
        /// </summary>
        protected void OnClosing(EventArgs e)
        {
            if (this.closing != null)
            {
                this.closing(this, e);
            }
        }
        protected void OnZoomChanged(EventArgs e)
        {
            if (this.closedHandler != null)
            {
                this.closedHandler(this, e);
            }
        }
        /// <summary>
        /// Boxes the integer and passes it as the sender, with empty event args. A handler reads it
        /// by casting sender back to int, so a cast to SettingsPanel would fail for this event.
        /// </summary>
        protected void OnExportRequested(int value)
        {
            if (this.exportRequested2 != null)
            {
                this.exportRequested2(value, EventArgs.Empty);
            }
        }
    }
}
