/*
 * Capture settings laid out in order for the native side, with default latency and past window;
 * durations travel as ticks, so the 0.5 s default is 5,000,000 ticks.
 */
using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	[StructLayout(LayoutKind.Sequential)]
	public struct CaptureOptions
	{
		public static readonly TimeSpan defaultCaptureLatency = TimeSpan.FromSeconds(0.5);
		public static readonly TimeSpan defaultPastWindow = TimeSpan.FromSeconds(5);

		[MarshalAs(UnmanagedType.LPWStr)]
		public string deviceEndpoint;
		// Ticks
		public long captureLatency;
		// Ticks; zero disables the past window
		public long pastWindow;
		public float temperature;
		public LanguageID language;
		public AudioCaptureBackend deviceBackend;
	}
}
