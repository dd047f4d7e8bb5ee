/*
 * Runs at most one live capture session at a time and brings its results onto the UI dispatcher.
 * startCapture creates a Sink and runs whisper.captureAudio on a thread-pool task. The Sink
 * forwards text, latency, GPU and timing callbacks to this object, and voice activity to the live
 * indicator and voice-activity status. handleSession awaits that task and puts everything back to
 * idle. Segment batches and property changes arriving off the UI thread are marshalled to the
 * dispatcher. Disposing the returned session sets the flag reported by shouldCancel.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using Whisper.Capture;
using Whisper.Views;

namespace Whisper.ViewModels {
public sealed class LiveCaptureVM : LiveCaptureSink {
    protected override iLiveSegmentPrefs liveSegmentPrefs { get; } = new LiveSegmentPrefs();

    public LiveCaptureVM(Dispatcher dispatcher, iLiveTokensFilter filters, int maxOldSegments = 65_536) : base(filters, maxOldSegments) {
        this.dispatcher = dispatcher;
        // Converts the method to a delegate once, so every marshalled call reuses it.
        this.pfnNewSegments = addSegments;
    }

    public iLiveCaptureSession startCapture(iWhisperTranscribe whisper, CaptureOptions options, object debugEventSink) {
        if (captureRunning)
            throw new InvalidOperationException("Another session is already running");

        // Created on the first session and reused by later ones.
        if (voiceActivityStatus == null) {
            voiceActivityStatus = new VoiceActivityStatusVM(dispatcher);
            notifyChange(nameof(voiceActivityStatus));
        }

        Sink? s = new Sink(this, voiceActivityStatus);
        sessionStarting();
        // Created before start, so voice-activity callbacks from the capture task already find the
        // indicator.
        this.liveIndicator   = s.createLiveIndicator(dispatcher, msBlinkFrequency: 750);
        notifyChange(nameof(liveIndicator));
        s.start(whisper, options);
        handleSession(s.task);
        return s;
    }

    /// <summary>
    /// An exception from the capture task is shown to the user. The finally block always clears the
    /// running state and puts the indicators back to idle.
    /// </summary>
    private async void handleSession(Task task) {
        try {
            // This runs synchronously before the first await, so captureRunning is already true
            // when startCapture returns and a second call throws.
            captureRunning = true;
            notifyChange(nameof(captureRunning));
            this.onCaptureRunning?.Invoke(true);

            await Task.Delay(10);
            await task;
        }
        catch (Exception ex) {
            // The exception message is trimmed before it is shown.
            MessageBox.Show(ex.Message.Trim(), "Live capture failed", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally {
            captureRunning = false;
            sessionCompleted();

            this.onCaptureRunning?.Invoke(false);
            this.liveIndicator?.resetToIdle();
            this.liveIndicator = null;

            notifyChange(nameof(captureRunning));
            notifyChange(nameof(liveIndicator));
            this.voiceActivityStatus?.resetToIdle();
        }
    }

    public bool captureRunning { get; private set; }

    public event Action<bool> onCaptureRunning;

    public VoiceActivityStatusVM voiceActivityStatus { get; private set; } = null;
    public LiveIndicatorVM liveIndicator { get; private set; } = null;

    public event Action onUpdateBegin;
    public event Action onUpdateEnd;

    private readonly Dispatcher dispatcher;
    private readonly Action<LiveCaptureText> pfnNewSegments;

    /// <summary>
    /// Skips allocating event args when nobody listens.
    /// </summary>
    private void notifyChange(string propertyName) {
        if (propertyChangedHandler == null)
            return;
        raiseChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected override bool checkAccess() => dispatcher.CheckAccess();

    protected override void addingNewSegment() => SegmentAutoScroll.addingItem(this);

    #region Atomic changes
    /// <summary>
    /// Invoke blocks the capture thread until the segments are added on the UI thread.
    /// </summary>
    internal override void addNewSegments(LiveCaptureText newSegments) {
        if (!dispatcher.CheckAccess())
            dispatcher.Invoke(pfnNewSegments, newSegments);
        else
            addSegments(newSegments);
    }

    internal override void addSegments(LiveCaptureText newSegments) {
        onUpdateBegin?.Invoke();
        base.addSegments(newSegments);
        onUpdateEnd?.Invoke();
    }

    /// <summary>
    /// Unlike segment batches, property changes from other threads are queued with BeginInvoke and
    /// not waited for.
    /// </summary>
    protected override void raiseChanged(PropertyChangedEventHandler handler, PropertyChangedEventArgs pcea) {
        if (dispatcher.CheckAccess())
            base.raiseChanged(handler, pcea);
        else
            _ = dispatcher.BeginInvoke(handler, this, pcea);
    }
    #endregion

    private class Sink : iCaptureSink, iLiveCaptureSession, IDisposable {
        /// <summary>
        /// Throws ApplicationException if start has not run yet.
        /// </summary>
        public Task task => this.m_task ?? throw new ApplicationException();
        public Sink(iCaptureSink owner, VoiceActivityStatusVM vad) {
            this.owner = owner;
            this.vad = vad;
        }

        internal void start(iWhisperTranscribe whisper, CaptureOptions options) {
            // The lambda captures a copy of options, which is then passed by in on the thread-pool
            // thread.
            m_task = Task.Run(() => whisper.captureAudio(in options, this));
        }

        bool iCaptureSink.shouldCancel() => m_cancel;
        void iCaptureSink.onNewText(in LiveCapturePointers lcp) => owner.onNewText(in lcp);
        /// <summary>
        /// Each voice-activity report both advances the blinking indicator and updates the VAD
        /// status; either may be null.
        /// </summary>
        void iCaptureSink.onVoiceActivity(ulong bitmap) {
            liveIndicator?.postUpdate();
            vad?.onVoiceActivity(bitmap);
        }
        /// <summary>
        /// Only raises the cancel flag; it does not wait for the task to finish.
        /// </summary>
        public void Dispose() => m_cancel = true;

        internal LiveIndicatorVM createLiveIndicator(Dispatcher dispatcher, int msBlinkFrequency = 750)
            => this.liveIndicator = new LiveIndicatorVM(dispatcher, msBlinkFrequency);

        void iCaptureSink.latencyInfo(in Whisper.LatencyInfo info) => owner.latencyInfo(in info);
        void iCaptureSink.gpuUtilisation(float percentage) => owner.gpuUtilisation(percentage);
        void iCaptureSink.transcribeTime(long ticks) => owner.transcribeTime(ticks);
        iLiveTokensFilter iCaptureSink.liveFilter() => owner.liveFilter();

        private readonly iCaptureSink owner;
        LiveIndicatorVM? liveIndicator;
        private readonly VoiceActivityStatusVM vad;
        
        private Task m_task;
        /// <summary>
        /// Volatile because Dispose writes the flag on one thread while the capture thread reads it
        /// through shouldCancel.
        /// </summary>
        private volatile bool m_cancel = false;
    }
}
}
