using System.Runtime.InteropServices;

namespace Whisper.ViewModels
{
	/// <summary>
	/// Metadata of one chat word, packed into 8 bytes as the native side lays it out.
	/// Probabilities and voice activity are 0..255 for [ 0.0 .. 1.0 ].
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct WordMetadataPacked
	{
		/// <summary>
		/// Duration in 10 ms units
		/// </summary>
		public readonly ushort durationText;
		public readonly byte countTokens;
		public readonly WordStatus status;
		public readonly byte probabilityText;
		public readonly byte probabilityTokens;
		public readonly byte voiceText;
		public readonly byte voiceTokens;
	}
}
