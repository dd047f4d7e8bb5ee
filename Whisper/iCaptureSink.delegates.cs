/*
 * Native-side signatures for iCaptureSink's seven callbacks; each receives the object pointer as
 * pUnk and returns an HRESULT-style int.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	internal static class iCaptureSink_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int shouldCancel(IntPtr pUnk);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int onNewText(IntPtr pUnk, in LiveCapturePointers pointers);

		/// <summary>
		/// bitmap arrives as a 64-bit unsigned value and is passed to onVoiceActivity unchanged.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int onVoiceActivity(IntPtr pUnk, ulong bitmap);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int latencyInfo(IntPtr pUnk, in LatencyInfo info);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int gpuUtilisation(IntPtr pUnk, float percentage);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int transcribeTime(IntPtr pUnk, long ticks);

		/// <summary>
		/// The result comes back through an out pointer rather than the return value, which carries
		/// the status code.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int liveFilter(IntPtr pUnk, out IntPtr _RetVal);
	}
}
