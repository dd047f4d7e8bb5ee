using System;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	/// <summary>
	/// Live capture text as the native side passes it: pointer and count pairs that stay valid only
	/// during the onNewText call. wordIndex holds countWords + 1 offsets into textBlob, the first
	/// 0 and the last textLength; segments refer to their words by position.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly unsafe struct LiveCapturePointers
	{
		readonly byte* textBlob;
		readonly int textLength;
		readonly int* wordIndex;
		readonly int wordIndexLength;
		readonly WordMetadata* words;
		readonly int countWords;
		readonly SegmentMetadata* segments;
		readonly int countSegments;

		public static implicit operator LiveCaptureSpans(in LiveCapturePointers lcp) => new LiveCaptureSpans(
			new ReadOnlySpan<byte>(lcp.textBlob, lcp.textLength),
			new ReadOnlySpan<int>(lcp.wordIndex, lcp.wordIndexLength),
			new ReadOnlySpan<WordMetadata>(lcp.words, lcp.countWords),
			new ReadOnlySpan<SegmentMetadata>(lcp.segments, lcp.countSegments));
	}
}
