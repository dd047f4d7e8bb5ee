/*
 * Lets managed code call a native iFileProgress object: the constructor turns two native vtable
 * entries into delegates, and each interface method invokes one with the stored native pointer as
 * its first argument.
 */
using ComLight;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal sealed class iFileProgress_proxy : RuntimeClass, iFileProgress, IDisposable
	{
		private readonly iFileProgress_native.renderBitmap m_renderBitmap;
		private readonly iFileProgress_native.getUpdateSequence m_getUpdateSequence;

		internal static iFileProgress_proxy create(IntPtr nativePointer, bool attach)
		{
			// Two methods beyond IUnknown, read from slots 3 and 4.
			return new iFileProgress_proxy(nativePointer, RuntimeClass.readVirtualTable(nativePointer, 2), attach);
		}

		iFileProgress_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
			: base(nativePointer, vtbl, attach, FileProgressMarshal.s_iid)
		{
			// These delegate types must match the native method signatures, since they are called
			// through raw function pointers.
			m_renderBitmap = Marshal.GetDelegateForFunctionPointer<iFileProgress_native.renderBitmap>(vtbl[3]);
			m_getUpdateSequence = Marshal.GetDelegateForFunctionPointer<iFileProgress_native.getUpdateSequence>(vtbl[4]);
		}

		void iFileProgress.renderBitmap(IntPtr pixels, int length, int stride, in ProgressBitmapColours colours)
		{
			// The interface method returns void, so the native status code goes to
			// ErrorCodes.throwForHR instead of to the caller.
			ErrorCodes.throwForHR(m_renderBitmap(m_nativePointer, pixels, length, stride, in colours));
		}

		int iFileProgress.getUpdateSequence()
		{
			// The result is returned as is rather than treated as an HRESULT.
			return m_getUpdateSequence(m_nativePointer);
		}
	}
}
