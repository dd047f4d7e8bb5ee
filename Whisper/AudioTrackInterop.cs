using System.Runtime.InteropServices;

namespace Whisper
{
	/// <summary>
	/// An audio track of the source file. The strings are copied into managed memory when the
	/// native side passes the track, so the values stay valid after the callback.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct AudioTrackInterop
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string name;
		/// <summary>
		/// BCP-47 language code
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string language;
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string codec;
		public readonly int sampleRate;
		public readonly int stream;
		public readonly byte channels;
	}
}
