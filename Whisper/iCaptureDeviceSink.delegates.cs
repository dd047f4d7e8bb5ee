/*
 * Native signatures of the two sink callbacks. Each takes the object pointer pUnk first and
 * returns an HRESULT-style int, and setItem receives the CaptureDevice by read-only reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class iCaptureDeviceSink_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int resize(IntPtr pUnk, int count);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int setItem(IntPtr pUnk, int idx, in CaptureDevice dev);
	}
}
