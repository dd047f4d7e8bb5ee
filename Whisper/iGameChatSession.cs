/*
 * Maps iGameChatSession between native and managed forms, with null mapping to null. A non-null
 * native pointer is wrapped by iGameChatSession_proxy.create, while a managed object converts back
 * only when it is a RuntimeClass, yielding its existing native pointer.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class GameChatSessionMarshal
	{
		internal static readonly Guid s_iid = new Guid(0x2804ba8a, 0x3d8e, 0x4fe6, 0xb9, 0xdb, 0x36, 0xb2, 0xe9, 0x7c, 0xd2, 0x30);

		internal static iGameChatSession toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			return iGameChatSession_proxy.create(nativePointer, attach);
		}

		internal static IntPtr toNative(iGameChatSession obj, bool addRef)
		{
			if (obj == null)
				return IntPtr.Zero;

			if (obj is RuntimeClass ercw)
				return ercw.nativePointer;

			throw new NotSupportedException("Whisper.iGameChatSession doesn't support managed to native marshaling direction");
		}
	}

}
