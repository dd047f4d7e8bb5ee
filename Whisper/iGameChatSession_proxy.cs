/*
 * Wraps a native iGameChatSession pointer. create reads the virtual table with a method count of
 * one, and the constructor binds entry 3, the first after the three IUnknown slots of the COM
 * layout. speechToText invokes that delegate on the stored native pointer and passes the returned
 * status to ErrorCodes.throwAndReturnBool.
 */
using ComLight;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal sealed class iGameChatSession_proxy : RuntimeClass, iGameChatSession, IDisposable
	{
		private readonly iGameChatSession_native.speechToText m_speechToText;

		internal static iGameChatSession_proxy create(IntPtr nativePointer, bool attach)
		{
			return new iGameChatSession_proxy(nativePointer, RuntimeClass.readVirtualTable(nativePointer, 1), attach);
		}

		iGameChatSession_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
			: base(nativePointer, vtbl, attach, GameChatSessionMarshal.s_iid)
		{
			m_speechToText = Marshal.GetDelegateForFunctionPointer<iGameChatSession_native.speechToText>(vtbl[3]);
		}

		bool iGameChatSession.speechToText()
		{
			return ErrorCodes.throwAndReturnBool(m_speechToText(m_nativePointer));
		}
	}
}
