/*
 * Holds the state fields of a WPF ContentControl and declares thirteen events, each backed by a
 * private EventHandler field. Every add and remove accessor updates its field with a lock-free
 * retry loop built on Interlocked.CompareExchange, so subscribers can attach or detach from any
 * thread without taking a lock. The protected On methods raise eleven of these events by copying
 * the field into a local and invoking it synchronously. Controller and CurrentClip expose two
 * fields that outside code can read but not replace, and IsMuted is a write-only flag setter.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Geometry {
    public partial class CalculatorWindow : ContentControl {
        /// <summary>
        /// D3DImage is the WPF ImageSource that presents a Direct3D surface. Because it is a
        /// DispatcherObject, it must be accessed on the thread that created it.
        /// </summary>
        private D3DImage renderImage;
        private SceneRenderer calculatorState;
        private StringDecoder controller;
        /// <summary>
        /// A DispatcherTimer raises Tick on its dispatcher's thread, so tick handlers can touch
        /// dispatcher-bound objects such as renderImage without marshaling.
        /// </summary>
        private DispatcherTimer refreshTimer;
        private bool isLoaded;
        private bool isActive;
        private bool isDirty;
        private bool isActive2;
        private int cel;
        /// <summary>
        /// BackgroundWorker runs DoWork on a thread-pool thread. ProgressChanged and
        /// RunWorkerCompleted are posted back through the synchronization context of the thread
        /// that called RunWorkerAsync, such as the WPF UI thread.
        /// </summary>
        private BackgroundWorker evaluationWorker;
        private bool isExporting;
        private int frameIndex;
        private int frameCount;
        private bool isInitialized2;
        /// <summary>
        /// A Mutex is owned by the thread that acquires it and must be released on that same
        /// thread. Releasing it from another thread throws ApplicationException.
        /// </summary>
        private Mutex gate;
        private bool isInitialized;
        private bool isClosing;
        /// <summary>
        /// Delegate fields like this one hold an event's multicast invocation list. A null field
        /// means nobody is subscribed.
        /// </summary>
        private EventHandler playbackStarted;
        private EventHandler playbackStopped;
        private EventHandler playbackPaused;
        private EventHandler recordingStarted;
        private EventHandler recordingStopped;
        private EventHandler frameChanged;
        private EventHandler exportRequested;
        private EventHandler finishedHandler;
        private EventHandler loaded;
        private EventHandler reset;
        private EventHandler saved;
        private EventHandler cancelled;
        private EventHandler completed;
        private EventHandler muteRequested;
        private EventHandler closed;
        private EventHandler resized;
        private EventHandler fourChanged;
        private EventHandler fiveChanged;
        private EventHandler blurred;
        private EventHandler dragged;
        private EventHandler dropped;
        private EventHandler nextRequested;
        private EventHandler eightChanged;
        private EventHandler rendered;
        private EventHandler refreshed;
        private EventHandler exited;
        private EventHandler entered;
        private EventHandler closeRequested;
        private bool isBusy;
        /// <summary>
        /// Backing field for CurrentClip. Because CurrentClip has a private setter, only members of
        /// this class can assign it.
        /// </summary>
        private CipherBase currentClip;

        /// <summary>
        /// Exposes the calculatorState field. There is no setter, so outside code can read the
        /// reference but cannot replace it.
        /// </summary>
        public SceneRenderer Controller { get { return calculatorState; } }

        /// <summary>
        /// Readable by anyone, but the private setter keeps all writes inside this class.
        /// </summary>
        public CipherBase CurrentClip {
            get { return currentClip; }
            private set { currentClip = value; }
        }

        #region Setter addHandler removeHandler

        /// <summary>
        /// Write-only: the assigned value is stored in isLoaded, and there is no getter to read it
        /// back through this property.
        /// </summary>
        public bool IsMuted { set { isLoaded = value; } }

        /// <summary>
        /// These custom accessors take the place of the compiler-generated ones. Each one builds a
        /// new delegate from a snapshot and commits it only if the field still holds that snapshot.
        /// Otherwise it retries.
        /// </summary>
        public event System.EventHandler PlaybackStarted {
            add {
                // The field is read only once, before the loop. Later passes reuse the value that
                // CompareExchange returned instead of reading the field again.
                System.EventHandler eventHandler = this.playbackStarted;
                System.EventHandler eventHandler2;
                do {
                    // eventHandler2 is the snapshot that the swap compares against. eventHandler
                    // receives whatever the field held at the moment of the swap.
                    eventHandler2 = eventHandler;
                    // Delegates are immutable, so Combine returns a new invocation list and leaves
                    // the old one unchanged. If the snapshot is null, the result is just value. If
                    // value is null, the snapshot is returned as it is.
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    // CompareExchange writes value2 only if the field still equals the snapshot,
                    // and it always returns the field's prior value. Example: the snapshot is A,
                    // but another thread stores A+C first. The call returns A+C, which differs
                    // from A, so the loop runs again and ends with A+C+B instead of losing C.
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.playbackStarted, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            // The remove accessor uses the same retry loop, with Delegate.Remove in place of
            // Combine.
            remove {
                System.EventHandler eventHandler = this.playbackStarted;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    // Remove takes out the last occurrence of value's invocation list. If value
                    // was never added, the snapshot comes back as it is and the swap still
                    // succeeds. Removing the only handler leaves the field null.
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.playbackStarted, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
            
        /// <summary>
        /// Same compare-and-swap pattern over playbackStopped. OnPlaybackStopped raises this event.
        /// </summary>
        public event System.EventHandler PlaybackStopped {
            add {
                System.EventHandler eventHandler = this.playbackStopped;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.playbackStopped, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.playbackStopped;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.playbackStopped, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Same pattern over playbackPaused, raised by OnPlaybackPaused.
        /// </summary>
        public event System.EventHandler PlaybackPaused {
            add {
                System.EventHandler eventHandler = this.playbackPaused;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.playbackPaused, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.playbackPaused;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.playbackPaused, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Same pattern over recordingStarted, raised by OnRecordingStarted.
        /// </summary>
        public event System.EventHandler RecordingStarted {
            add {
                System.EventHandler eventHandler = this.recordingStarted;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.recordingStarted, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.recordingStarted;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.recordingStarted, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern over the recordingStopped field.
        /// </summary>
        public event System.EventHandler RecordingStopped {
            add {
                System.EventHandler eventHandler = this.recordingStopped;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.recordingStopped, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.recordingStopped;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.recordingStopped, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern. These accessors read frameChanged without the this prefix, which refers to
        /// the same field, and OnFrameChanged raises the event.
        /// </summary>
        public event System.EventHandler FrameChanged {
            add {
                System.EventHandler eventHandler = frameChanged;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref frameChanged, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = frameChanged;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref frameChanged, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern over the exportRequested field.
        /// </summary>
        public event System.EventHandler ExportRequested {
            add {
                System.EventHandler eventHandler = this.exportRequested;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.exportRequested, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.exportRequested;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.exportRequested, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Subscribers to IndexChanged are stored in the finishedHandler field. OnIndexChanged
        /// reads that field, so it is the method that raises this event.
        /// </summary>
        public event System.EventHandler IndexChanged {
            add {
                System.EventHandler eventHandler = this.finishedHandler;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.finishedHandler, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.finishedHandler;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.finishedHandler, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// The new modifier hides FrameworkElement.Loaded, which is a routed event. Code holding a
        /// CalculatorWindow-typed reference subscribes here and is called only by OnLoaded. Code
        /// holding a base-typed reference still reaches the routed event.
        /// </summary>
        public new event System.EventHandler Loaded {
            add {
                System.EventHandler eventHandler = this.loaded;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.loaded, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.loaded;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.loaded, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern over the reset field, raised by OnReset.
        /// </summary>
        public event System.EventHandler Reset {
            add {
                System.EventHandler eventHandler = this.reset;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.reset, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.reset;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.reset, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern over the saved field, raised by OnSaved.
        /// </summary>
        public event System.EventHandler Saved {
            add {
                System.EventHandler eventHandler = this.saved;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.saved, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.saved;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.saved, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern over the cancelled field, raised by OnCancelled.
        /// </summary>
        public event System.EventHandler Cancelled {
            add {
                System.EventHandler eventHandler = this.cancelled;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.cancelled, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.cancelled;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.cancelled, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }
        
        /// <summary>
        /// Same pattern over the completed field, raised by OnCompleted.
        /// </summary>
        public event System.EventHandler Completed {
            add {
                System.EventHandler eventHandler = this.completed;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.completed, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove {
                System.EventHandler eventHandler = this.completed;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.completed, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        #endregion addHandler removeHandler


        /// <summary>
        /// The field is copied into a local before the null check. This way, a remove on another
        /// thread that clears the field between the check and the call cannot cause a
        /// NullReferenceException.
        /// </summary>
        protected void OnPlaybackStarted(EventArgs e) {
            System.EventHandler handler = this.playbackStarted;
            // Handlers run synchronously on the caller's thread, in subscription order. If one
            // throws, the later handlers are skipped and the exception reaches the caller of this
            // method.
            if (handler != null) handler(this, e);
        }

        protected void OnPlaybackStopped(EventArgs e) {
            System.EventHandler handler = this.playbackStopped;
            if (handler != null) handler(this, e);
        }

        protected void OnPlaybackPaused(EventArgs e) {
            System.EventHandler handler = this.playbackPaused;
            if (handler != null) handler(this, e);
        }

        protected void OnRecordingStarted(EventArgs e) {
            System.EventHandler handler = this.recordingStarted;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raises only the plain Loaded event declared above, not the routed Loaded event of the
        /// base class.
        /// </summary>
        protected void OnLoaded(EventArgs e) {
            System.EventHandler handler = this.loaded;
            if (handler != null) handler(this, e);
        }

        protected void OnReset(EventArgs e) {
            System.EventHandler handler = this.reset;
            if (handler != null) handler(this, e);
        }

        protected void OnSaved(EventArgs e) {
            System.EventHandler handler = this.saved;
            if (handler != null) handler(this, e);
        }

        protected void OnCancelled(EventArgs e) {
            System.EventHandler handler = this.cancelled;
            if (handler != null) handler(this, e);
        }

        protected void OnCompleted(EventArgs e) {
            System.EventHandler handler = this.completed;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Follows the same snapshot-then-invoke rule for frameChanged, using the local variable to
        /// avoid a race with a concurrent remove.
        /// </summary>
        protected void OnFrameChanged(EventArgs e) {
            EventHandler handler = frameChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Unlike the other raise methods, this one passes num, boxed as an object, as the sender
        /// instead of this. A handler gets the index by casting sender to int. For example,
        /// OnIndexChanged(3) delivers a sender equal to 3.
        /// </summary>
        protected void OnIndexChanged(int num) {
            EventHandler handler = finishedHandler;
            // EventArgs.Empty is a shared instance, so the only allocation per call is the boxing
            // of num.
            if (handler != null) handler(num, EventArgs.Empty);
        }
    }
}
