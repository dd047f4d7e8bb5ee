using System.Runtime.InteropServices;

namespace Whisper.Capture
{
	/// <summary>
	/// Metadata of one live captured word, as the native side lays it out. Times are in 10 ms
	/// units.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct WordMetadata
	{
		public readonly int startText;
		public readonly int endText;
		public readonly int countTokens;
		/// <summary>
		/// Average probability of the word's text tokens, and of all its tokens, in [ 0.0 .. 1.0 ]
		/// </summary>
		public readonly float probabilityText;
		public readonly float probabilityTokens;
		public readonly ushort durationText;
		public readonly WordStatus status;
		/// <summary>
		/// Voice activity under the word's text tokens, and under all its tokens, 0..255 for 0..100%
		/// </summary>
		public readonly byte voiceText;
		public readonly byte voiceTokens;
	}
}
