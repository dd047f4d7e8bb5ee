/*
 * Calls a native iPerformanceStats object. create reads the virtual table, and the constructor
 * binds slots 3 and 4 to the getMemoryStats and setListener delegates. Each method calls through
 * them and passes the returned status to ErrorCodes.throwForHR.
 */
using ComLight;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Stats
{
	internal sealed class iPerformanceStats_proxy : RuntimeClass, iPerformanceStats, IDisposable
	{
		private readonly iPerformanceStats_native.getMemoryStats m_getMemoryStats;
		private readonly iPerformanceStats_native.setListener m_setListener;

		internal static iPerformanceStats_proxy create(IntPtr nativePointer, bool attach)
		{
			return new iPerformanceStats_proxy(nativePointer, RuntimeClass.readVirtualTable(nativePointer, 2), attach);
		}

		iPerformanceStats_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
			: base(nativePointer, vtbl, attach, PerformanceStatsMarshal.s_iid)
		{
			m_getMemoryStats = Marshal.GetDelegateForFunctionPointer<iPerformanceStats_native.getMemoryStats>(vtbl[3]);
			m_setListener = Marshal.GetDelegateForFunctionPointer<iPerformanceStats_native.setListener>(vtbl[4]);
		}

		MemoryStats iPerformanceStats.getMemoryStats()
		{
			// _RetVal is returned only after throwForHR has checked the status.
			ErrorCodes.throwForHR(m_getMemoryStats(m_nativePointer, out MemoryStats _RetVal));
			return _RetVal;
		}

		void iPerformanceStats.setListener(iPerformanceStatsListener listener)
		{
			// No reference is added for the call: the native side adds its own when it keeps the
			// listener, and releases it when replaced, including by null.
			ErrorCodes.throwForHR(m_setListener(m_nativePointer, PerformanceStatsListenerMarshal.toNative(listener, false)));
			// Keeps the managed listener reachable until the native call has returned, so it is
			// not collected while that call runs.
			GC.KeepAlive(listener);
		}
	}
}
