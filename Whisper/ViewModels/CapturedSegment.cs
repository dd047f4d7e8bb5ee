using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

using Whisper.Capture;

namespace Whisper.ViewModels
{
	/// <summary>
	/// Holds a segment's words as one UTF-8 blob. wordIndex holds one more entry than words: offset
	/// 0, then each word's end, with the last equal to the blob length.
	/// </summary>
	public sealed class CapturedSegment : INotifyPropertyChanged
	{
		/// <summary>
		/// Id of segment assigned by the streaming engine
		/// </summary>
		public int id { get; }

		/// <summary>
		/// Lifespan of segment. When true, may receive
		/// extra text / changes.
		/// </summary>
		public bool mutable { get; private set; }

		// metadata

		/// <summary>
		/// Timestamp of start of first words
		/// </summary>
		public int timeBegin { get; private set; }

		/// <summary>
		/// Timestamp of last word updated. Will advance
		/// for immutable frames.
		/// </summary>
		public int timeEnd { get; private set; }

		/// <summary>
		/// Count of display words (excludes inner working)
		/// </summary>
		public int length => words.Count;

		/// <summary>
		/// Text of i'th display word (no blank)
		/// </summary>
		public string wordText(int idx)
		{
			if (idx < 0 || idx >= words.Count)
				throw new ArgumentOutOfRangeException();
			// With the words "Hi" and "there", wordIndex is [0, 2, 7], so word 1 is bytes 2 to 7.
			var span = CollectionUtils.span(textBlob);
			int ofs = wordIndex[idx];
			int len = wordIndex[idx+1] - ofs;
			span = span.Slice(ofs, len);
			return Net4Compat.GetString(Encoding.UTF8, span);
		}

		public WordMetadata wordMetadata(int idx)
		{
			return words[idx];
		}

		public int utf8Bytes(int idx)
		{
			if (idx < 0 || idx >= words.Count)
				throw new ArgumentOutOfRangeException();
			int p0 = wordIndex[idx];
			int p1 = wordIndex[idx+1];
			return p1 - p0;
		}

		private readonly List<byte> textBlob = new List<byte>();
		private readonly List<int> wordIndex = new List<int>();
		private readonly List<WordMetadata> words = new List<WordMetadata>();

		internal CapturedSegment(int id, LiveCaptureText text, LiveSegmentsCollection owner)
		{
			text.copySegment(id, textBlob, wordIndex, words, out var mutant);
			mutable = mutant;
			this.id = id;
			// The copied segment needs at least one word; an empty one throws here.
			timeBegin = words[0].startText;
			timeEnd = words[words.Count-1].endText;
			this.owner = owner;
		}

		public LiveSegmentsCollection owner { get; }

		static readonly PropertyChangedEventArgs pceaTime = new PropertyChangedEventArgs(nameof(timeEnd));
		static readonly PropertyChangedEventArgs pceaAll = new PropertyChangedEventArgs(/*all*/null);

		internal void update(int id, LiveCaptureText text)
		{
			var sg = text.findSegment(id);
			// Bit 0 is the old mutability, bit 1 the new. Only when both are clear are the new
			// words appended; otherwise earlier text may have changed, so the whole segment is
			// copied again.
			byte flags = (byte)((mutable?1:0) | (sg.mutable?2:0));
			if (flags == 0/*both immutable*/)
			{
				appendFinal(in sg, text);
			}
			else
			{
				text.copySegment(id, textBlob, wordIndex, words, out var mutant);
				mutable = mutant;
				timeBegin = words[0].startText;
				timeEnd = words[words.Count-1].endText;
				reset?.Invoke(this);
				// A null property name tells bindings that every property changed.
				PropertyChanged?.Invoke(this, pceaAll);
			}
		}
		void appendFinal(in SegmentMetadata segment, LiveCaptureText text)
		{
			// The blob length before the append is the base for the new word boundaries.
			int ofsUtf8 = textBlob.Count;
			// Copy new utf8
			Net4Compat.AddRange(textBlob, text.segmentText(in segment));
			// Update boundaries
			text.segmentIndex(in segment, wordIndex, ofsUtf8);
			// Metadata
			Net4Compat.AddRange(words, text.segmentMeta(in segment));
			// timeBegin stays, because an append keeps the first word.
			timeEnd = words[words.Count-1].endText;

			appended?.Invoke(this);
			PropertyChanged?.Invoke(this, pceaTime);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event Action<CapturedSegment> appended;
		public event Action<CapturedSegment> reset;

		bool inGoodShape => goodShape();

		/// <summary>
		/// The boundaries must start at 0 and end at the blob length.
		/// </summary>
		bool goodShape()
		{
			if (wordIndex.Count <= 0)
				return false;

			if (wordIndex[0] != 0)
				return false;
			int idxLast = wordIndex.Count-1;
			if (wordIndex[idxLast] != textBlob.Count)
				return false;
			return true;
		}

		internal void collectFinalText(StringBuilder sb)
		{
			// Only final segments contribute; a mutable one is skipped whole.
			if (mutable)
				return;
			/*
			We access the data here without a lock, because if the application accesses
			this API, the app has already received a signal that the streaming engine
			has stopped and cannot restart. It wouldn't be reasonable to then add a lock
			to every word manipulation.
			*/
			var enc = Encoding.UTF8;
			var utf8 = CollectionUtils.span(textBlob);
			int cap = words.Count;
			bool firstNewLine = true;
			for (int i = 0; i < cap; i++)
			{
				var wmd = words[i];
				if (wmd.status == WordStatus.Good)
				{
					// A line break goes before this segment's first good word, only when the
					// builder already holds text. A segment with no good word adds nothing.
					if (firstNewLine)
					{
						firstNewLine = false;
						if (sb.Length > 0)
							sb.AppendLine();
					}
					int wofs = wordIndex[i];
					int wlen = wordIndex[i+1] - wofs;
					var wutf8 = utf8.Slice(wofs, wlen);
					// Words are appended as stored, with no separator added.
					appendDecoded(sb, wutf8, enc);
				}
			}
		}

		/// <summary>
		/// Decodes UTF-8 bytes and appends the characters to the builder
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void appendDecoded(StringBuilder builder, ReadOnlySpan<byte> utf8, Encoding encoding)
		{
			// Kept out of line, so each stackalloc is freed on return rather than piling up in the
			// caller's loop.
			var len = Net4Compat.GetCharCount(encoding, utf8);
			Span<char> span = stackalloc char[len];
			Net4Compat.GetChars(encoding, utf8, span);
			Net4Compat.Append(builder, span);
		}
	}
}
