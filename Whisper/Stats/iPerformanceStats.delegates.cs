/*
 * Native signatures for the performance statistics interface and its listener: thiscall, the
 * object pointer first, an int status returned; MemoryStats goes out by reference from
 * getMemoryStats and in by reference to statsUpdated.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Stats
{
	internal static class iPerformanceStats_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int getMemoryStats(IntPtr pUnk, out MemoryStats _RetVal);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int setListener(IntPtr pUnk, IntPtr listener);
	}

	internal static class iPerformanceStatsListener_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int statsUpdated(IntPtr pUnk, in MemoryStats stats);
	}
}
