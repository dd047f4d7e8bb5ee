/*
 * Native signatures of iGameChatSink's callbacks: stateChanged takes the new state and a reason
 * string, and onNewText takes a GameChatPointers by reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	internal static class iGameChatSink_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int stateChanged(IntPtr pUnk, eGameChatState newState, string why);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int onNewText(IntPtr pUnk, in GameChatPointers pointers);
	}
}
