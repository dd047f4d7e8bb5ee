/*
 * Calls a native iDebugOptions object from managed code. create reads the object's virtual table,
 * and the constructor turns its slots into the delegates declared in iDebugOptions_native. Each
 * interface method calls its delegate with the native pointer and passes the returned status to
 * ErrorCodes.throwForHR.
 */
using ComLight;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Options
{
	internal sealed class iDebugOptions_proxy : RuntimeClass, iDebugOptions, IDisposable
	{
		private readonly iDebugOptions_native.setLoggingFlags m_setLoggingFlags;
		private readonly iDebugOptions_native.saveLiveAudio m_saveLiveAudio;
		private readonly iDebugOptions_native.saveLiveWindows m_saveLiveWindows;

		internal static iDebugOptions_proxy create(IntPtr nativePointer, bool attach)
		{
			return new iDebugOptions_proxy(nativePointer, RuntimeClass.readVirtualTable(nativePointer, 3), attach);
		}

		iDebugOptions_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
			: base(nativePointer, vtbl, attach, DebugOptionsMarshal.s_iid)
		{
			// Slots 0 to 2 hold the IUnknown methods, so this interface's own methods start at
			// slot 3, in the order the native interface declares them; a wrong order would call
			// the wrong function.
			m_setLoggingFlags = Marshal.GetDelegateForFunctionPointer<iDebugOptions_native.setLoggingFlags>(vtbl[3]);
			m_saveLiveAudio = Marshal.GetDelegateForFunctionPointer<iDebugOptions_native.saveLiveAudio>(vtbl[4]);
			m_saveLiveWindows = Marshal.GetDelegateForFunctionPointer<iDebugOptions_native.saveLiveWindows>(vtbl[5]);
		}

		void iDebugOptions.setLoggingFlags(eDebugLoggingFlags flags)
		{
			ErrorCodes.throwForHR(m_setLoggingFlags(m_nativePointer, flags));
		}

		void iDebugOptions.saveLiveAudio(string completeAudio, string folderWindowDumps, bool keepSilence)
		{
			ErrorCodes.throwForHR(m_saveLiveAudio(m_nativePointer, completeAudio, folderWindowDumps, keepSilence));
		}

		void iDebugOptions.saveLiveWindows(string path)
		{
			ErrorCodes.throwForHR(m_saveLiveWindows(m_nativePointer, path));
		}
	}
}
