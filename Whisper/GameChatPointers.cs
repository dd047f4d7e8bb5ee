using System;
using System.Runtime.InteropServices;
using Whisper.ViewModels;

namespace Whisper
{
	/// <summary>
	/// Chat text as the native side passes it: pointer and count pairs that stay valid only during
	/// the onNewText call. When words are delivered, wordIndex holds countWords + 1 offsets into
	/// textBlob, the first 0 and the last textLength; text-only results have no words.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly unsafe struct GameChatPointers
	{
		readonly byte* textBlob;
		readonly int textLength;
		readonly int* wordIndex;
		readonly int wordIndexLength;
		readonly WordMetadataPacked* words;
		readonly int countWords;

		public static explicit operator GameChatSpans(in GameChatPointers gcp) => new GameChatSpans(
			new ReadOnlySpan<byte>(gcp.textBlob, gcp.textLength),
			new ReadOnlySpan<int>(gcp.wordIndex, gcp.wordIndexLength),
			new ReadOnlySpan<WordMetadataPacked>(gcp.words, gcp.countWords));
	}

	/// <summary>
	/// Read-only views of one chat text; like <see cref="Capture.LiveCaptureSpans"/> it lives only
	/// on the stack, within the call that gives it.
	/// </summary>
	public readonly ref struct GameChatSpans
	{
		public readonly ReadOnlySpan<byte> textBlob;
		public readonly ReadOnlySpan<int> wordIndex;
		public readonly ReadOnlySpan<WordMetadataPacked> words;

		internal GameChatSpans(ReadOnlySpan<byte> textBlob, ReadOnlySpan<int> wordIndex, ReadOnlySpan<WordMetadataPacked> words)
		{
			this.textBlob = textBlob;
			this.wordIndex = wordIndex;
			this.words = words;
		}
	}
}
