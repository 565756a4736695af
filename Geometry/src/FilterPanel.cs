using System;
using System.ComponentModel;
using System.Resources;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using System.Windows.Interop;
using SlimDX;
using System.Runtime.CompilerServices;
using AvalonDock;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media.TextFormatting;
namespace Geometry
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class FilterPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
    {
        D3DImage imageSource;
        D3DFontHost contentHost;
        ViewportController filterModel;
        DispatcherTimer refreshTimer;
        bool isActive;
        bool hasPendingUpdate;
        bool isDirty;
        bool isBusy2;
        bool isDragging;
        int retryCount;
        BackgroundWorker worker;
        bool isBusy;
        int attemptCount;
        int volumeLevel;
        bool isShuffled;
        Mutex instanceMutex;
        bool isFullscreen;
        bool isPopupOpen;
        EventHandler closeHandler;
        EventHandler pageUnloadedHandler;
        EventHandler zoomChangedHandler;
        EventHandler resetHandler;
        EventHandler seekRequestedHandler;
        EventHandler copyHandler;
        EventHandler pasteHandler;
        EventHandler StartRequested;
        EventHandler SeekRequested;
        EventHandler previousRequestedHandler;
        EventHandler LoadRequested;
        EventHandler ExitRequested;
        EventHandler MuteRequested;
        EventHandler snapshotRequestedHandler;
        EventHandler rotateRequestedHandler;
        EventHandler flipRequestedHandler;
        EventHandler ButtonStateHelper;
        EventHandler VolumeDownRequested;
        EventHandler loadedHandler;
        EventHandler PlayRequested;
        EventHandler PauseRequested;
        EventHandler StopRequested;
        EventHandler RewindRequested;
        EventHandler ForwardRequested;
        EventHandler FullscreenRequested;
        EventHandler PreviousRequested;
        EventHandler NextRequested;
        EventHandler CloseRequested;
        bool isComponentLoaded;
        IEditable currentTrack;
        internal System.Windows.Controls.Grid rootGrid;
        internal System.Windows.Controls.RowDefinition contentRow;
        internal MarqueeControl toolbar;
        internal System.Windows.Controls.Primitives.ToggleButton ExpandToggle;
        internal System.Windows.Controls.StackPanel ItemsPanel;
        internal System.Windows.Controls.Button PresetButtonOne;
        internal System.Windows.Controls.Button PresetButtonTwo;
        internal System.Windows.Controls.Button stopButton;
        internal System.Windows.Controls.Button PresetButtonFour;
        internal System.Windows.Controls.Button PresetButtonFive;
        internal System.Windows.Controls.Button PresetButtonSix;
        internal LayoutSlot ProgressIndicator;
        internal System.Windows.Controls.Grid RootGrid;
        internal System.Windows.Controls.Label StatusLabel;
        internal System.Windows.Controls.Border timeBorder;
        internal System.Windows.Controls.Border TitleBorder;
        internal System.Windows.Controls.TextBlock elapsedText;
        internal System.Windows.Controls.TextBlock durationText;
        internal System.Windows.Controls.Border DetailsBorder;
        internal System.Windows.Controls.TextBlock seekText;
        internal System.Windows.Controls.TextBlock seekHintText;
        internal System.Windows.Controls.TextBlock StatusText;
        internal System.Windows.Controls.Border FooterBorder;
        internal System.Windows.Controls.TextBlock titleText;
        internal System.Windows.Controls.TextBlock artistText;
        internal System.Windows.Controls.Border artistBorder;
        internal System.Windows.Controls.TextBlock albumText;
        internal System.Windows.Controls.TextBlock genreText;
        internal System.Windows.Controls.TextBlock yearText;
        internal System.Windows.Controls.TextBlock ratingText;
        internal System.Windows.Controls.TextBlock trackText;
        internal System.Windows.Controls.TextBlock discText;
        internal System.Windows.Controls.TextBlock lengthText;
        internal System.Windows.Controls.Border FrameBorder;
        internal System.Windows.Controls.TextBlock pathLabel;
        internal System.Windows.Controls.TextBlock pathCaption;
        internal System.Windows.Controls.TextBox SearchBox;
        internal System.Windows.Controls.TextBlock nameCaption;
        internal System.Windows.Controls.TextBox nameBox;
        internal System.Windows.Controls.TextBlock sizeCaption;
        internal System.Windows.Controls.TextBox sizeBox;
        internal System.Windows.Controls.Border ActionsBorder;
        internal System.Windows.Controls.TextBlock sizeText;
        internal System.Windows.Controls.TextBlock hashText;
        internal System.Windows.Controls.TextBlock codecText;
        internal System.Windows.Controls.TextBlock bitrateText;
        internal System.Windows.Controls.TextBlock channelsText;
        internal System.Windows.Controls.TextBlock sampleText;
        internal System.Windows.Controls.TextBlock formatText;
        internal System.Windows.Controls.Border ContentBorder;
        internal System.Windows.Controls.TextBlock layerText;
        internal System.Windows.Controls.TextBlock frameText;
        internal System.Windows.Controls.TextBlock fpsText;
        internal System.Windows.Controls.TextBlock ratioText;
        internal System.Windows.Controls.TextBlock infoTitleText;
        internal System.Windows.Controls.TextBlock infoBodyText;
        internal System.Windows.Controls.TextBlock infoFooterText;
        internal System.Windows.Controls.Border RangeBorder;
        internal StatusIndicator leftProgress;
        internal StatusIndicator rightProgress;
        internal StatusIndicator topProgress;
        internal StatusIndicator bottomProgress;
        internal System.Windows.Controls.Border ValueBorder;
        internal System.Windows.Controls.TextBlock progressText;
        internal System.Windows.Controls.TextBlock startLabel;
        internal System.Windows.Controls.TextBox startBox;
        internal System.Windows.Controls.TextBlock endLabel;
        internal System.Windows.Controls.TextBox InputBox;
        internal System.Windows.Controls.TextBlock stepLabel;
        internal System.Windows.Controls.TextBox stepBox;
        internal System.Windows.Controls.Border SearchBorder;
        internal System.Windows.Controls.TextBlock rangeLabel;
        internal System.Windows.Controls.TextBlock rangeUnitLabel;
        internal System.Windows.Controls.TextBox FirstValueBox;
        internal System.Windows.Controls.TextBlock volumeLabel;
        internal System.Windows.Controls.TextBox SecondValueBox;
        internal System.Windows.Controls.TextBlock balanceLabel;
        internal System.Windows.Controls.TextBox ThirdValueBox;
        internal System.Windows.Controls.Border balanceBorder;
        internal System.Windows.Controls.WrapPanel buttonWrap;
        internal System.Windows.Controls.Button KeyButtonOne;
        internal System.Windows.Controls.Button ClearButton;
        internal System.Windows.Controls.Button KeyButtonThree;
        internal System.Windows.Controls.Button resetButton;
        internal System.Windows.Controls.Button ApplyButton;
        internal System.Windows.Controls.Button KeyButtonSix;
        internal System.Windows.Controls.Button exitButton;
        internal System.Windows.Controls.Button KeyButtonSeven;
        internal System.Windows.Controls.Primitives.ToggleButton FirstToggle;
        internal System.Windows.Controls.Primitives.ToggleButton OptionToggleTwo;
        internal System.Windows.Controls.Primitives.ToggleButton OptionToggleThree;
        internal System.Windows.Controls.Button FirstButton;
        internal System.Windows.Controls.Button KeyButtonNine;
        internal System.Windows.Controls.WrapPanel FirstWrapPanel;
        internal System.Windows.Controls.WrapPanel SecondWrapPanel;
        internal System.Windows.Controls.Button KeyButtonTen;
        internal System.Windows.Controls.Button KeyButtonEleven;
        internal System.Windows.Controls.Button KeyButtonTwelve;
        internal System.Windows.Controls.WrapPanel ThirdWrapPanel;
        internal System.Windows.Controls.Primitives.ToggleButton FourthToggle;
        internal System.Windows.Controls.Primitives.ToggleButton FifthToggle;
        internal System.Windows.Controls.Primitives.ToggleButton OptionToggleSix;
        internal System.Windows.Controls.Primitives.ToggleButton OptionToggleSeven;
        internal System.Windows.Controls.Button KeyButtonThirteen;
        internal System.Windows.Controls.Button FourthButton;
        internal System.Windows.Controls.Button KeyButtonFifteen;

        private void SetCurrentTrack(IEditable value)
        {
            this.currentTrack = value;
        }

        public IEditable GetCurrentTrack()
        {
            return this.currentTrack;
        }

        public D3DFontHost GetModel()
        {
            return contentHost;
        }

        public void SetIsActive(bool value)
        {
            isActive = value;
        }

        public void AddPageLoadedHandler(EventHandler value)
        {
            EventHandler current = this.closeHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.closeHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddPageUnloadedHandler(EventHandler value)
        {
            EventHandler current = this.pageUnloadedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.pageUnloadedHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddZoomChangedHandler(EventHandler value)
        {
            EventHandler current = this.zoomChangedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.zoomChangedHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddVolumeChangedHandler(EventHandler value)
        {
            EventHandler current = this.resetHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.resetHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddSeekRequestedHandler(EventHandler value)
        {
            EventHandler current = seekRequestedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref seekRequestedHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddPlayRequestedHandler(EventHandler value)
        {
            EventHandler current = this.copyHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.copyHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddPauseRequestedHandler(EventHandler value)
        {
            EventHandler current = this.pasteHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.pasteHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddStopRequestedHandler(EventHandler value)
        {
            EventHandler current = this.StartRequested;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.StartRequested, combined, previous);
            }
            while (current != previous);
        }

        public void AddNextRequestedHandler(EventHandler value)
        {
            EventHandler current = this.SeekRequested;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.SeekRequested, combined, previous);
            }
            while (current != previous);
        }

        public void AddPreviousRequestedHandler(EventHandler value)
        {
            EventHandler current = this.previousRequestedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.previousRequestedHandler, combined, previous);
            }
            while (current != previous);
        }

        public void AddMuteRequestedHandler(EventHandler value)
        {
            EventHandler current = this.LoadRequested;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.LoadRequested, combined, previous);
            }
            while (current != previous);
        }

        public void AddFullscreenRequestedHandler(EventHandler value)
        {
            EventHandler current = this.ExitRequested;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.ExitRequested, combined, previous);
            }
            while (current != previous);
        }

        public void AddRecordRequestedHandler(EventHandler value)
        {
            EventHandler current = this.MuteRequested;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.MuteRequested, combined, previous);
            }
            while (current != previous);
        }

        protected void OnPageLoaded(EventArgs e)
        {
            if (this.closeHandler != null)
                this.closeHandler(this, e);
        }

        protected void OnPageUnloaded(EventArgs e)
        {
            if (this.pageUnloadedHandler != null)
                this.pageUnloadedHandler(this, e);
        }

        protected void OnZoomChanged(EventArgs e)
        {
            if (this.zoomChangedHandler != null)
                this.zoomChangedHandler(this, e);
        }

        protected void OnVolumeChanged(EventArgs e)
        {
            if (this.resetHandler != null)
                this.resetHandler(this, e);
        }

        protected void OnNextRequested(EventArgs e)
        {
            if (this.SeekRequested != null)
                this.SeekRequested(this, e);
        }

        protected void OnPreviousRequested(EventArgs e)
        {
            if (this.previousRequestedHandler != null)
                this.previousRequestedHandler(this, e);
        }

        protected void OnMuteRequested(EventArgs e)
        {
            if (this.LoadRequested != null)
                this.LoadRequested(this, e);
        }

        protected void OnFullscreenRequested(EventArgs e)
        {
            if (this.ExitRequested != null)
                this.ExitRequested(this, e);
        }

        protected void OnRecordRequested(EventArgs e)
        {
            if (this.MuteRequested != null)
                this.MuteRequested(this, e);
        }

        protected void OnPlayRequested(EventArgs e)
        {
            if (this.copyHandler != null)
                this.copyHandler(this, e);
        }

        protected void OnStopRequested(int value)
        {
            if (this.StartRequested != null)
                this.StartRequested(value, EventArgs.Empty);
        }
    }
}
