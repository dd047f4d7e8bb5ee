using System.Threading;
using System.Windows.Documents;

namespace Whisper.ViewModels;

/// <summary>
/// One chat text of a <see cref="ChatCaptureTestVM"/>, built from the spans on the session's thread.
/// </summary>
public abstract record GameChatSegment : iTextSegmentVM {
    /// <summary>
    /// Text-only results have no words, and show as one plain run.
    /// </summary>
    public static GameChatSegment create(ChatCaptureTestVM owner, GameChatSpans spans) {
        if (spans.words.IsEmpty)
            return new GameChatSimpleSegment(owner, spans);
        return new GameChatFormattedSegment(owner, spans);
    }

    protected GameChatSegment(ChatCaptureTestVM owner, in GameChatSpans spans) {
        this.owner = owner;
        windowIndex = Interlocked.Increment(ref s_windows);
    }

    public iSegmentsCollection owner { get; }

    /// <summary>
    /// Each chat text comes from a window of its own; they are numbered in arrival order, which
    /// also keeps equal texts from comparing equal.
    /// </summary>
    public int windowIndex { get; }
    private static int s_windows;

    public abstract void makeText(InlineCollection coll, SegmentViewPrefs viewPrefs);

    void iTextSegmentVM.appendFormatted(iRichTextBuilder builder, SegmentViewPrefs viewPrefs) => builder.addPlainText(ToString());
}
