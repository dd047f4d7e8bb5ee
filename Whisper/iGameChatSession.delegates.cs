/*
 * Delegate type for calling the native speechToText function pointer, object pointer first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class iGameChatSession_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int speechToText(IntPtr pUnk);
	}
}
