using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	/// <summary>
	/// A transcribed piece of text, as the native side lays it out: times in 100-nanosecond ticks,
	/// text as a null-terminated UTF-8 string that the native side owns.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct Segment
	{
		readonly long m_start;
		readonly long m_end;
		readonly IntPtr m_text;

		public TimeSpan start => TimeSpan.FromTicks(m_start);
		public TimeSpan end => TimeSpan.FromTicks(m_end);

		/// <summary>
		/// Decoded on every read, so only valid while the native call that delivered the segment
		/// runs.
		/// </summary>
		public string text => Marshal.PtrToStringUTF8(m_text) ?? string.Empty;
	}
}
