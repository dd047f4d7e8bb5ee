using System.Runtime.InteropServices;

namespace Whisper
{
	/// <summary>
	/// Colours of the file progress bitmap, 0xRRGGBB; currentWindowBackground also carries alpha in
	/// the top byte.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ProgressBitmapColours
	{
		public uint voiceZero;
		public uint voiceMax;
		public uint completedVoiceZero;
		public uint completedVoiceMax;
		public uint tokenZeroProb;
		public uint tokenMaxProb;
		public uint currentWindowBackground;
	}
}
