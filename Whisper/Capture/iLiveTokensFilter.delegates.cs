/*
 * Native signature of the live token filter's getFilters: thiscall on the object pointer, filters
 * returned by out parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Capture
{
	internal static class iLiveTokensFilter_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int getFilters(IntPtr pUnk, out LiveTokensFilters _RetVal);
	}
}
