/*
 * Lets native code report graphics adapters into a managed iGraphicAdaptersSink through resize and
 * setItem callbacks, which forward to the object and return 0 or the exception's HResult. toNative
 * wraps the object with these delegates and the IID via ComLight's wrapManagedOneWay; the reverse
 * direction accepts only null.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class GraphicAdaptersSinkMarshal
	{
		internal static Guid s_iid = new Guid(0xd85d70b3, 0x4def, 0x4bfb, 0x9d, 0x3e, 0x7e, 0x1b, 0x58, 0x50, 0x02, 0x40);

		/// <summary>
		/// Created once from the method group, so each toNative call reuses the same Func rather
		/// than allocating a new delegate.
		/// </summary>
		private static readonly Func<iGraphicAdaptersSink, Delegate[]> s_factory = managedDelegates;

		static private Delegate[] managedDelegates(iGraphicAdaptersSink obj)
		{
			iGraphicAdaptersSink_native.resize resizeDlg = (_, count) =>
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

			iGraphicAdaptersSink_native.setItem setItemDlg = (_, idx, name) =>
			{
				try
				{
					obj.setItem(idx, name);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			return new Delegate[2]{ resizeDlg, setItemDlg };
		}

		internal static iGraphicAdaptersSink toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			throw new NotSupportedException("Whisper.iGraphicAdaptersSink doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iGraphicAdaptersSink obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		}
	}

}
