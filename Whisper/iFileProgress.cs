/*
 * Converts between native iFileProgress pointers and managed objects, with null mapping to null
 * either way. A native pointer becomes an iFileProgress_proxy, and a managed object can go back
 * only if it is a RuntimeClass, whose stored native pointer is returned.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class FileProgressMarshal
	{
		internal static readonly Guid s_iid = new Guid(0x75e93cbd, 0x2e28, 0x49dd, 0x86, 0x6b, 0x5e, 0x7c, 0xde, 0xa5, 0xf4, 0x49);

		internal static iFileProgress toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			return iFileProgress_proxy.create(nativePointer, attach);
		}

		internal static IntPtr toNative(iFileProgress obj, bool addRef)
		{
			if (obj == null)
				return IntPtr.Zero;

			if (obj is RuntimeClass ercw)
				return ercw.nativePointer;

			throw new NotSupportedException("Whisper.iFileProgress doesn't support managed to native marshaling direction");
		}
	}

}
