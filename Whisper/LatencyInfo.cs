using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	/// <summary>
	/// Status and latency of the latest live capture window. A value is true once a window has a
	/// status other than Empty; the default value is false.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct LatencyInfo
	{
		// Ticks
		readonly long m_latency;
		public readonly WindowStatus status;

		public TimeSpan latency => TimeSpan.FromTicks(m_latency);

		public static implicit operator bool(in LatencyInfo info) => info.status != WindowStatus.Empty;
	}
}
