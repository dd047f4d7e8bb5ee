using System;
using System.Collections.Generic;

namespace Whisper.Capture
{
	/// <summary>
	/// Owned copy of the live capture data.
	/// </summary>
	/// <remarks>
	/// wordIndex has one entry per word plus a last one equal to the length of textBlob, so word i
	/// is the UTF-8 text between wordIndex[i] and wordIndex[i+1]; a segment's words are countWords
	/// consecutive entries starting at its firstWord.
	/// </remarks>
	internal sealed class LiveCaptureText
	{
		private readonly List<byte> textBlob = new();
		private readonly List<int> wordIndex = new();
		private readonly List<WordMetadata> words = new();
		private readonly List<SegmentMetadata> segments = new();

		public void clear()
		{
			textBlob.Clear();
			wordIndex.Clear();
			words.Clear();
			segments.Clear();
		}

		/// <summary>
		/// Copies the spans. The collection clears this object before each batch, so the offsets and
		/// word numbers of the spans stay valid as they are.
		/// </summary>
		public void add(LiveCaptureSpans spans)
		{
			Net4Compat.AddRange(textBlob, spans.textBlob);
			Net4Compat.AddRange(wordIndex, spans.wordIndex);
			Net4Compat.AddRange(words, spans.words);
			Net4Compat.AddRange(segments, spans.segments);
		}

		/// <summary>
		/// Views of the data held; they become stale on the next clear or add.
		/// </summary>
		public LiveCaptureSpans spans() => new LiveCaptureSpans(
			CollectionUtils.span(textBlob),
			CollectionUtils.span(wordIndex),
			CollectionUtils.span(words),
			CollectionUtils.span(segments));

		public SegmentMetadata findSegment(int id)
		{
			foreach (var sm in CollectionUtils.span(segments))
			{
				if (sm.id == id)
					return sm;
			}
			throw new KeyNotFoundException($"No live segment with id {id}");
		}

		/// <summary>
		/// Replaces the content of the lists with the segment's text, word boundaries and metadata.
		/// </summary>
		public void copySegment(int id, List<byte> textBlob, List<int> wordIndex, List<WordMetadata> words, out bool mutable)
		{
			var sm = findSegment(id);
			textBlob.Clear();
			wordIndex.Clear();
			words.Clear();

			Net4Compat.AddRange(textBlob, segmentText(in sm));
			wordIndex.Add(0);
			segmentIndex(in sm, wordIndex, 0);
			Net4Compat.AddRange(words, segmentMeta(in sm));
			mutable = sm.mutable;
		}

		public ReadOnlySpan<byte> segmentText(in SegmentMetadata segment)
		{
			int begin = wordIndex[segment.firstWord];
			int end = wordIndex[segment.firstWord + segment.countWords];
			return CollectionUtils.span(textBlob).Slice(begin, end - begin);
		}

		/// <summary>
		/// Appends the end offsets of the segment's words, for a copy of its text placed at ofsUtf8;
		/// the list must already end with ofsUtf8, the start of the first word.
		/// </summary>
		public void segmentIndex(in SegmentMetadata segment, List<int> wordIndex, int ofsUtf8)
		{
			int first = segment.firstWord;
			int shift = ofsUtf8 - this.wordIndex[first];
			wordIndex.reserveExtra(segment.countWords);
			for (int i = 1; i <= segment.countWords; i++)
				wordIndex.Add(this.wordIndex[first + i] + shift);
		}

		public ReadOnlySpan<WordMetadata> segmentMeta(in SegmentMetadata segment) =>
			CollectionUtils.span(words).Slice(segment.firstWord, segment.countWords);
	}
}
