/*
 * Marshals the performance statistics interfaces in both directions. A native iPerformanceStats
 * pointer becomes a proxy, or null when it is zero; a managed listener becomes a native object
 * whose only entry forwards to statsUpdated.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper.Stats
{
	/// <summary>
	/// Wraps native iPerformanceStats objects; only the native-to-managed direction is used.
	/// </summary>
	internal static class PerformanceStatsMarshal
	{
		internal static readonly Guid s_iid = new Guid("ea1741ba-e871-4988-bffc-ee620003d2c0");

		internal static iPerformanceStats toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			return iPerformanceStats_proxy.create(nativePointer, attach);
		}
	}

	/// <summary>
	/// Exposes managed iPerformanceStatsListener implementations to native code as a one-way
	/// wrapper.
	/// </summary>
	internal static class PerformanceStatsListenerMarshal
	{
		/// <summary>
		/// Not readonly, because it is passed by ref to wrapManagedOneWay.
		/// </summary>
		internal static Guid s_iid = new Guid("74f077e7-c31a-407f-9f71-c4cfc0f9b4db");

		/// <summary>
		/// One factory serves every wrapped listener, building that listener's own delegates.
		/// </summary>
		private static readonly Func<iPerformanceStatsListener, Delegate[]> s_factory = managedDelegates;

		static private Delegate[] managedDelegates(iPerformanceStatsListener obj)
		{
			// Exceptions are caught so they never reach native code; the native caller gets 0 on
			// success or the exception's HResult.
			iPerformanceStatsListener_native.statsUpdated statsUpdatedDlg = (IntPtr _, in MemoryStats stats) =>
			{
				try
				{
					obj.statsUpdated(in stats);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			return new Delegate[1]{ statsUpdatedDlg };
		}

		internal static IntPtr toNative(iPerformanceStatsListener obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		}
	}
}
