/*
 * Holds plain text decoded once, in the constructor, as UTF-8 from the spans' text blob, or an
 * empty string when the blob is empty. makeText replaces the inlines with a single Run of that
 * text and ignores the view prefs.
 */
using System.Text;
using System.Windows.Documents;

namespace Whisper.ViewModels;
internal sealed record GameChatSimpleSegment : GameChatSegment {
    readonly string text;

    public override string ToString() => text;
    public GameChatSimpleSegment(ChatCaptureTestVM owner, in GameChatSpans spans) : base(owner, spans) {
        var memory = spans.textBlob;
        if(!memory.IsEmpty) {
            var encoding = Encoding.UTF8;
            text = Net4Compat.GetString(encoding, memory);
        } else
            text = string.Empty;
    }

    public override void makeText(InlineCollection coll, SegmentViewPrefs viewPrefs) {
        coll.Clear();
        coll.Add(new Run(text));
    }
}
