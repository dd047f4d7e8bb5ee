/*
 * Lets native code call a managed iCaptureDeviceSink. managedDelegates wraps the object's resize
 * and setItem in native-callable delegates, and each wrapper returns 0 or the thrown exception's
 * HResult. toNative hands those delegates and the interface IID to ComLight's wrapManagedOneWay.
 * Only the managed-to-native direction works; toManaged accepts nothing but a null pointer.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class CaptureDeviceSinkMarshal
	{
		/// <summary>
		/// Not readonly because toNative passes it by ref, which C# forbids for a static readonly
		/// field outside the static constructor.
		/// </summary>
		internal static Guid s_iid = new Guid(0x6472928e, 0x55c8, 0x470b, 0x95, 0x32, 0x98, 0x76, 0x04, 0xfe, 0xf0, 0x79);

		private static readonly Func<iCaptureDeviceSink, Delegate[]> s_factory = managedDelegates;

		static private Delegate[] managedDelegates(iCaptureDeviceSink obj)
		{
			iCaptureDeviceSink_native.resize resizeDlg = (_, count) =>
			{
				try
				{
					obj.resize(count);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iCaptureDeviceSink_native.setItem setItemDlg = (IntPtr _, int idx, in CaptureDevice dev) =>
			{
				try
				{
					obj.setItem(idx, in dev);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			return new Delegate[2]{ resizeDlg, setItemDlg };
		}

		internal static iCaptureDeviceSink toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			throw new NotSupportedException("Whisper.iCaptureDeviceSink doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iCaptureDeviceSink obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		}
	}

}
