/*
 * Turns one chat segment's packed UTF-8 text and per-word metadata into display words, and those
 * words into WPF Run inlines. The constructor decodes every word once, precomputing its text and
 * tooltip, and keeps a default string built only from Good words. makeText then renders from that
 * stored array with whatever prefs it is given. GameChatSegmentPrefsVM holds the highlight mode
 * and show-filtered flag and hands a fresh SegmentViewPrefs to its host whenever either changes.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace Whisper.ViewModels {
internal sealed record GameChatFormattedSegment : GameChatSegment {
    private readonly string defaultText;
    private readonly Word[] words;

    /// <summary>
    /// defaultText keeps only the words that passed the filters, as makeText shows them with the
    /// default prefs.
    /// </summary>
    public GameChatFormattedSegment(ChatCaptureTestVM owner, in GameChatSpans spans) : base(owner, spans) {
        var encoding = Encoding.UTF8;
        // tempBuffer is created on the first segment and reused afterwards. Both scratch
        // collections still hold the previous segment's data, so they are cleared first.
        var goodText = tempBuffer ??= new List<byte>();
        list.Clear();
        goodText.Clear();
        for (int i = 0; i < spans.words.Length; i++) {
            // Word i spans bytes wordIndex[i] up to wordIndex[i+1] of textBlob, so wordIndex needs
            // at least one more entry than words. For example, offsets 0, 5, 11 give words of 5
            // and 6 bytes.
            int ofs = spans.wordIndex[i];
            var utf8 = spans.textBlob.Slice(ofs, spans.wordIndex[i + 1] - ofs);
            var meta = spans.words[i];
            list.Add(new Word(Net4Compat.GetString(encoding, utf8), in meta, utf8.Length));
            // Only the raw bytes of Good words are appended, with no separator added. They are
            // decoded as one string after the loop.
            if (meta.status == WordStatus.Good)
                Net4Compat.AddRange(goodText, utf8);
        }
        // ToArray copies the words out, so the next segment can clear the shared list safely.
        words = list.ToArray();
        defaultText = Net4Compat.GetString(encoding, CollectionUtils.span(goodText));
    }

    /// <summary>
    /// Returns the filtered default text, which leaves out every word that isn't Good.
    /// </summary>
    public override string ToString() => defaultText;

    /// <summary>
    /// Rebuilds the inlines from scratch on every call, so changing the view prefs only needs
    /// another call. Words whose status isn't Good are dropped unless showFilteredOut is set.
    /// </summary>
    public override void makeText(InlineCollection coll, SegmentViewPrefs viewPrefs) {
        coll.Clear();
        foreach (var word in words) {
            if (word.metadata.status != WordStatus.Good && !viewPrefs.showFilteredOut)
                continue;
            var run = new Run(word.text);
            // Formatting depends on both the word's metadata and the chosen highlight mode.
            WordDisplayUtils.applyFormatting(run, word.metadata, viewPrefs.wordHighlight);
            run.ToolTip = word.tooltip;
            coll.Add(run);
        }
    }

    /// <summary>
    /// Runs once per word, from the Word constructor, so makeText never rebuilds tooltips.
    /// </summary>
    private static string wordTooltip(string text, in WordMetadataPacked meta, int utfBytes) {
        WordDisplayUtils.printTooltip(sb, text, meta, utfBytes);
        return sb.ToString();
    }

    private readonly struct Word {
        public readonly string text;
        public readonly string tooltip;
        public readonly WordMetadataPacked metadata;

        public Word(string text, in WordMetadataPacked metadata, int utfBytes) {
            this.text = text;
            this.metadata = metadata;
            this.tooltip = wordTooltip(text, metadata, utfBytes);
        }
    }

    // Scratch shared by all instances: segments are built one at a time, on the session's thread.
    private static readonly StringBuilder sb = new();
    private static readonly List<Word> list = new();
    private static List<byte> tempBuffer = null;
}

public sealed class GameChatSegmentPrefsVM : PropertyChangedBase {
    private static readonly EnumItem<eWordHighlight>[] s_highlightItems = EnumItem<eWordHighlight>.reflect();
    private EnumItem<eWordHighlight> m_highlight;
    private bool m_showFiltered;

    public PrefsItem[] highlightItems => s_highlightItems;
    /// <summary>
    /// Unlike showFilteredOut, this setter notifies the host even when the same item is selected
    /// again.
    /// </summary>
    public PrefsItem selectedHighlightItem {
        get => m_highlight;
        set {
            m_highlight = (EnumItem<eWordHighlight>)value;
            host.onViewPrefsUpdated(viewPrefs());
        }
    }

    public bool showFilteredOut {
        get => m_showFiltered;
        set {
            if (value != m_showFiltered) {
                m_showFiltered = value;
                host.onViewPrefsUpdated(viewPrefs());
            }
        }
    }

    internal readonly iSegmentPrefsHost host;

    internal GameChatSegmentPrefsVM(iSegmentPrefsHost host) {
        this.host = host;
        // The default highlight is the reflected item at index 1, so the enum must have at least
        // two items.
        this.m_highlight = s_highlightItems[1];
    }
    /// <summary>
    /// Builds a new value from the current fields on every call.
    /// </summary>
    internal SegmentViewPrefs viewPrefs() => new(m_highlight.value, m_showFiltered);
}
}
