/*
 * Collects transcribed chat segments and a status line for a test view, and hands out chat
 * sessions bound to itself. Capture callbacks may arrive on any thread. stateChanged and onNewText
 * do their UI work inline on the dispatcher thread, and otherwise queue it with BeginInvoke
 * through delegates cached in the constructor. The record button's visibility and enabled state
 * are both derived from the current game chat state. So setStatusText compares them before and
 * after a change and raises notifications only for those that moved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Whisper.ViewModels;

public sealed class ChatCaptureTestVM : PropertyChangedBase, iSegmentsCollection, iSegmentPrefsHost {
    readonly Dispatcher dispatcher;
    readonly Action<GameChatSegment> pfnAddSegment;
    readonly Dictionary<eGameChatState, string> stateDescriptions;
    StringBuilder? stringBuilder;
    readonly Action<string, eGameChatState> pfnStatusText;
    /// <summary>
    /// Event args are built once and reused for every notification that setStatusText raises, so
    /// raising them allocates nothing.
    /// </summary>
    readonly PropertyChangedEventArgs pceaStatusText = new(nameof(statusText));
    readonly PropertyChangedEventArgs pceaState = new(nameof(gameChatState));
    readonly PropertyChangedEventArgs pceaRecordButton = new(nameof(visRecordButton));
    readonly PropertyChangedEventArgs pceaRecordEnabled = new(nameof(recordButtonEnabled));
    eGameChatState m_gameChatState;

    public ChatCaptureTestVM(Dispatcher dispatcher) {
        this.dispatcher = dispatcher;
        stateDescriptions = EnumDescriptions.dictionary<eGameChatState>();
        statusText = stateDescription(eGameChatState.NoSession);
        segments = new ObservableCollection<GameChatSegment>();
        pfnAddSegment = addSegment;
        pfnStatusText = setStatusText;
        segmentPrefsVm = new GameChatSegmentPrefsVM(this);
    }

    public ObservableCollection<GameChatSegment> segments { get; }

    public iChatSession startSession(iWhisperTranscribe whisper, in GameChatOptions chat) {
        var session = new ChatSession(this, whisper, chat);
        Refresh();
        return session;
    }

    /// <summary>
    /// Runs on the dispatcher thread only; onNewText marshals here when it is called from another
    /// thread.
    /// </summary>
    void addSegment(GameChatSegment text) {
        Whisper.Views.SegmentAutoScroll.addingItem(this);
        segments.Add(text);
    }

    /// <summary>
    /// Falls back to the enum member name when the description table has no entry for the state.
    /// </summary>
    string stateDescription(eGameChatState state) {
        if(stateDescriptions.TryGetValue(state, out var s))
            return s;
        return state.ToString();
    }

    /// <summary>
    /// With a reason, the status reads "description: reason", built in a StringBuilder that is
    /// created on first use and cleared before each use. Without a reason, it is just the
    /// description.
    /// </summary>
    internal void stateChanged(eGameChatState newState, string? why) {
        string desc = stateDescription(newState);

        if(why != null) {
            var builder = stringBuilder ??= new StringBuilder();
            builder.Clear();
            builder.Append(desc);
            builder.Append(": ");
            builder.Append(why);
            desc = builder.ToString();
        }

        if(!dispatcher.CheckAccess())
            dispatcher.BeginInvoke(pfnStatusText, desc, newState);
        else
            setStatusText(desc, newState);
    }

    internal void onNewText(GameChatSpans spans) {
        var segment = GameChatSegment.create(this, spans);
        if(!dispatcher.CheckAccess())
            dispatcher.BeginInvoke(pfnAddSegment, segment);
        else
            addSegment(segment);
    }

    public string statusText { get; private set; }

    /// <summary>
    /// Snapshots button visibility and enabled state before storing the new state, since both are
    /// computed from it. Example: going from Recording to Transcribing keeps the button visible but
    /// disables it. Only recordButtonEnabled is notified, followed by gameChatState and statusText.
    /// </summary>
    void setStatusText(string text, eGameChatState state) {
        var visButton = visRecordButton;
        var enabled = recordButtonEnabled;
        m_gameChatState = state;
        statusText = text;
        var handler = propertyChangedHandler;
        if(handler is null)
            return;
        if(visRecordButton != visButton)
            handler(this, pceaRecordButton);
        if(recordButtonEnabled != enabled)
            handler(this, pceaRecordEnabled);
        handler(this, pceaState);
        propertyChangedHandler?.Invoke(this, pceaStatusText);
    }

    /// <summary>
    /// Sets the state field and text directly, without the per-property notifications that
    /// setStatusText raises, then calls Refresh.
    /// </summary>
    public void resetToIdle() {
        m_gameChatState = eGameChatState.NoSession;
        statusText = stateDescription(eGameChatState.NoSession);
        Refresh();
    }

    public eGameChatState gameChatState => m_gameChatState;

    /// <summary>
    /// Transcribing shows the button, but canRecord returns false for it, so it appears disabled.
    /// States outside these lists give Hidden, which keeps the button's layout space, unlike
    /// Collapsed.
    /// </summary>
    static bool showRecordButton(eGameChatState state) => state switch {
        eGameChatState.Idle
        or eGameChatState.WaitingForVoice
        or eGameChatState.Recording
        or eGameChatState.Transcribing => true,
        _ => false,
    };

    static bool canRecord(eGameChatState state) => state switch {
        eGameChatState.Idle
        or eGameChatState.WaitingForVoice
        or eGameChatState.Recording => true,
        _ => false,
    };

    public Visibility visRecordButton => showRecordButton(gameChatState) ? Visibility.Visible : Visibility.Hidden;

    public bool recordButtonEnabled => canRecord(gameChatState);

    public GameChatSegmentPrefsVM segmentPrefsVm { get; }
    /// <summary>
    /// segmentPrefsVm receives this object as its host in the constructor. These explicit interface
    /// members let it read the prefs, broadcast updates through viewPrefsUpdated and clear the
    /// segment list.
    /// </summary>
    SegmentViewPrefs iSegmentsCollection.segmentViewPrefs => segmentPrefsVm.viewPrefs();
    public event Action<iSegmentsCollection, SegmentViewPrefs>? viewPrefsUpdated;
    void iSegmentPrefsHost.onViewPrefsUpdated(SegmentViewPrefs prefs) => viewPrefsUpdated?.Invoke(this, prefs);
    void iSegmentPrefsHost.clearSegments() => segments.Clear();
}
