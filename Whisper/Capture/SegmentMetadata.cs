using System.Runtime.InteropServices;

namespace Whisper.Capture
{
	/// <summary>
	/// One live captured segment, as the native side lays it out: its words are countWords
	/// consecutive entries of the words span, starting at firstWord.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct SegmentMetadata
	{
		/// <summary>
		/// Id of the segment assigned by the streaming engine
		/// </summary>
		public readonly int id;
		public readonly int firstWord;
		public readonly int countWords;
		readonly byte m_mutable;

		/// <summary>
		/// True while the engine may still rewrite the segment
		/// </summary>
		public bool mutable => m_mutable != 0;
	}
}
