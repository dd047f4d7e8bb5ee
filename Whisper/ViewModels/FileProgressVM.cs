/*
 * Polls an iFileProgress source on a 100 ms background-priority dispatcher timer and raises
 * updateRequested only when the source's update sequence changes. A view can then redraw by
 * calling renderBitmap, which passes the fixed colour set. setSource takes an extra COM reference
 * on the calling thread and marshals to the dispatcher. There, setSourceImpl disposes the previous
 * source and starts or stops the timer.
 */
using System;
using System.Windows.Threading;
using ComLight;

namespace Whisper.ViewModels;

public sealed class FileProgressVM {
    const int msUpdateFrequency = 100;
    readonly DispatcherTimer timer;
    readonly ProgressBitmapColours colours;
    iFileProgress? source;
    readonly Action<iFileProgress?> pfnSetSource;
    int version = -1;

    public FileProgressVM(Dispatcher dispatcher) {
        var period = TimeSpan.FromMilliseconds(msUpdateFrequency);
        timer = new DispatcherTimer(period, DispatcherPriority.Background, timer_Tick, dispatcher);
        // This DispatcherTimer constructor starts the timer, so it is stopped here until a source
        // is set.
        timer.Stop();
        pfnSetSource = setSourceImpl;

        colours.voiceZero = 0xffffff;
        colours.voiceMax = 0x77ff8e;

        colours.completedVoiceZero = 0x84b28b;
        colours.completedVoiceMax = 0x06b025;

        colours.tokenZeroProb = 0xff8877;
        colours.tokenMaxProb = 0xaaffcc;

        colours.currentWindowBackground = 0x667700ff;
    }

    public void setSource(iFileProgress? source) {
        // Retaining before BeginInvoke keeps the object alive while the call is queued;
        // setSourceImpl then owns and later disposes that reference.
        if(source != null)
            ((RuntimeClass)source).retainObject();
        if(!timer.Dispatcher.CheckAccess())
            timer.Dispatcher.BeginInvoke(pfnSetSource, source);
        else
            setSourceImpl(source);
    }

    void setSourceImpl(iFileProgress? source) {
        if(source != null) {
            // Setting the same source again releases the extra reference that setSource took.
            if(this.source != null)
                this.source.Dispose();
            this.source = source;
            updateRequested?.Invoke();
            version = source.getUpdateSequence();
            if(!timer.IsEnabled)
                timer.Start();
        } else {
            // Clearing an already empty source returns early, so no extra updateRequested fires.
            if(this.source == null)
                return;
            this.source.Dispose();
            this.source = null;
            if(timer.IsEnabled)
                timer.Stop();
            updateRequested?.Invoke();
        }
    }

    void timer_Tick(object? sender, EventArgs e) {
        if(source == null)
            return;

        int newVersion = source.getUpdateSequence();
        if(newVersion == version)
            return;
        version = newVersion;
        updateRequested?.Invoke();
    }

    internal bool hasSource => source != null;
    internal event Action? updateRequested;

    /// <summary>
    /// Valid only while hasSource is true; the null-forgiving dereference throws otherwise.
    /// </summary>
    internal void renderBitmap(nint pixels, int width, int stride) =>
        source!.renderBitmap(pixels, width, stride, in colours);
}
