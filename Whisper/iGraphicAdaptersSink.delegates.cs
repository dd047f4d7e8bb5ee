/*
 * Native signatures for the adapter list sink; setItem receives each name as a null-terminated
 * UTF-16 string, which is converted to a managed string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class iGraphicAdaptersSink_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int resize(IntPtr pUnk, int count);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int setItem(IntPtr pUnk, int idx, [MarshalAs(UnmanagedType.LPWStr)] string name);
	}
}
