/*
 * Drives a blinking live indicator from update calls. The first call moves from Idle to Blink1,
 * and later calls toggle between Blink1 and Blink2 at most once per blink period. Each status
 * change is posted to the dispatcher as PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;


namespace Whisper.ViewModels {

public sealed class LiveIndicatorVM : INotifyPropertyChanged {
    #region INPC boilerplate
    public event PropertyChangedEventHandler PropertyChanged;
    public eLiveIndicatorStatus status { get; private set; }

    public LiveIndicatorVM(Dispatcher dispatcher, int msBlinkFrequency) {
        this.dispatcher = dispatcher;
        // The period is limited to 100 to 2000 ms.
        this.blinkFrequency = msBlinkFrequency.clamp(min: 100, max: 2_000);
        this.changedEventArgs = new PropertyChangedEventArgs(nameof(status));
        this.changedCallback = updateCallback;
    }

    private void updateCallback() => PropertyChanged?.Invoke(this, changedEventArgs);

    private readonly PropertyChangedEventArgs changedEventArgs;
    private readonly Action changedCallback;
    #endregion

    public void postUpdate() {
        long now = Net4Compat.tickCount64;
        bool notify;

        if (status == eLiveIndicatorStatus.Idle) {
            status = eLiveIndicatorStatus.Blink1;
            notify = true;
            this.nextBlink = now + this.blinkFrequency;
        }
        else {
            notify = now >= this.nextBlink;
            if (notify) {
                status = status == eLiveIndicatorStatus.Blink1
                       ? eLiveIndicatorStatus.Blink2
                       : eLiveIndicatorStatus.Blink1;

                // Example with a 750 ms period: if nextBlink was 1000 and now is 1100, nextBlink
                // becomes 1750 and the cadence is kept. If now is 2000, being 256 ms or more late,
                // it restarts at 2750.
                if (now - 256 < this.nextBlink) {
                    this.nextBlink += this.blinkFrequency;
                } else {
                    this.nextBlink = now + this.blinkFrequency;
                }
            }
        }

        // Nothing is posted when no one is subscribed.
        if (notify && PropertyChanged != null)
            dispatcher.BeginInvoke(this.changedCallback);
    }

    internal void resetToIdle() {
        this.status = eLiveIndicatorStatus.Idle;
        // Raised synchronously when already on the dispatcher thread.
        if (!dispatcher.CheckAccess()) {
            dispatcher.BeginInvoke(this.changedCallback);
        } else {
            updateCallback();
        }
    }

    private readonly Dispatcher dispatcher;
    private readonly int       blinkFrequency;
    private          long      nextBlink;
}
}
