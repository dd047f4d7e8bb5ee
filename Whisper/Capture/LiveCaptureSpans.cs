/*
 * Bundles four read-only spans (a byte text blob, an int word index, word metadata and segment
 * metadata) into one stack-only value that only this assembly can construct.
 */
using System;

namespace Whisper.Capture
{
	public readonly ref struct LiveCaptureSpans
	{
		public readonly ReadOnlySpan<byte>      textBlob;
		public readonly ReadOnlySpan<int>       wordIndex;
		public readonly ReadOnlySpan<WordMetadata>    words;
		public readonly ReadOnlySpan<SegmentMetadata> segments;

		internal LiveCaptureSpans(
			ReadOnlySpan<byte>      textBlob,
			ReadOnlySpan<int>       wordIndex,
			ReadOnlySpan<WordMetadata>    words,
			ReadOnlySpan<SegmentMetadata> segments)
		{
			this.textBlob = textBlob;
			this.wordIndex = wordIndex;
			this.words = words;
			this.segments = segments;
		}
	}
}
