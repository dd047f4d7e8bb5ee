/*
 * Exposes a managed iCaptureSink to native code as seven callbacks. managedDelegates builds them
 * in the order declared in iCaptureSink_native, and toNative hands them with the IID to ComLight's
 * wrapManagedOneWay. Each callback forwards its arguments to the managed object and returns 0, or
 * the exception's HResult if the call throws, so no managed exception crosses into native code.
 * Only managed-to-native marshaling is supported.
 */
using ComLight;
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	internal static class CaptureSinkMarshal
	{
		internal static Guid s_iid = new Guid(0x29558d49, 0x2032, 0x47e4, 0xb0, 0x24, 0xe7, 0xb5, 0x21, 0x0a, 0x7f, 0x0d);

		private static readonly Func<iCaptureSink, Delegate[]> s_factory = managedDelegates;

		static private Delegate[] managedDelegates(iCaptureSink obj)
		{
			iCaptureSink_native.shouldCancel shouldCancelDlg = _ =>
			{
				try
				{
					// Uses COM success codes as a boolean: true becomes 0 (S_OK) and false becomes
					// 1 (S_FALSE), so a caller that only tests for failure sees both as success.
					return obj.shouldCancel() ? 0 : 1;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureSink_native.onNewText onNewTextDlg = (IntPtr _, in LiveCapturePointers pointers) =>
			{
				try
				{
					obj.onNewText(in pointers);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureSink_native.onVoiceActivity onVoiceActivityDlg = (_, bitmap) =>
			{
				try
				{
					obj.onVoiceActivity(bitmap);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureSink_native.latencyInfo latencyInfoDlg = (IntPtr _, in LatencyInfo info) =>
			{
				try
				{
					obj.latencyInfo(in info);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureSink_native.gpuUtilisation gpuUtilisationDlg = (_, percentage) =>
			{
				try
				{
					obj.gpuUtilisation(percentage);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureSink_native.transcribeTime transcribeTimeDlg = (_, ticks) =>
			{
				try
				{
					obj.transcribeTime(ticks);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureSink_native.liveFilter liveFilterDlg = (IntPtr _, out IntPtr _RetVal) =>
			{
				try
				{
					// The filter is wrapped with addRef true, following the COM rule that an
					// interface returned through an out parameter holds a reference owned by the
					// caller.
					_RetVal = LiveTokensFilterMarshal.toNative(obj.liveFilter(), true);
					return 0;
				}
				catch (Exception exc)
				{
					// C# requires the out value to be assigned on every path, so on failure native
					// code receives a null pointer alongside the error code.
					_RetVal = IntPtr.Zero;
					return exc.HResult;
				}
			};

			return new Delegate[7]{ shouldCancelDlg, onNewTextDlg, onVoiceActivityDlg, latencyInfoDlg, gpuUtilisationDlg, transcribeTimeDlg, liveFilterDlg };
		}

		internal static iCaptureSink toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			throw new NotSupportedException("Whisper.iCaptureSink doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iCaptureSink obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		}
	}

}
