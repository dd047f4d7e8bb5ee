/*
 * Turns a managed iGameChatSink into a native-callable object. managedDelegates builds
 * stateChanged and onNewText wrappers that forward to the object and report exceptions as their
 * HResult, and toNative passes them with the IID to ComLight's wrapManagedOneWay. Conversion from
 * a native pointer is rejected unless the pointer is null, which maps to null.
 */
using ComLight;
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	internal static class GameChatSinkMarshal
	{
		/// <summary>
		/// Kept writable so it can be passed by ref to wrapManagedOneWay.
		/// </summary>
		internal static Guid s_iid = new Guid(0x0f8b119a, 0xc63e, 0x49ad, 0x80, 0x86, 0xb2, 0xf9, 0x10, 0xb3, 0x29, 0x76);

		private static readonly Func<iGameChatSink, Delegate[]> s_factory = managedDelegates;

		static private Delegate[] managedDelegates(iGameChatSink obj)
		{
			iGameChatSink_native.stateChanged stateChangedDlg = (_, newState, why) =>
			{
				try
				{
					obj.stateChanged(newState, why);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iGameChatSink_native.onNewText onNewTextDlg = (IntPtr _, in GameChatPointers pointers) =>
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

			return new Delegate[2]{ stateChangedDlg, onNewTextDlg };
		}

		internal static iGameChatSink toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			throw new NotSupportedException("Whisper.iGameChatSink doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iGameChatSink obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		}
	}

}
