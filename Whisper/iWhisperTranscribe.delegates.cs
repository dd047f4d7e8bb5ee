/*
 * Delegate types matching the native iWhisperTranscribe methods: each takes the native object
 * pointer first, uses the thiscall convention and returns an int status. Sinks and option blocks
 * travel as raw IntPtr values, and parameters named _RetVal carry results back out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class iWhisperTranscribe_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int getModelVersion(IntPtr pUnk, out ModelVersion _RetVal);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int supportedLanguages(IntPtr pUnk, pfnSupportedLanguage pfn, IntPtr pv);

		/// <summary>
		/// The in modifier passes InputFileOptions by reference, and the path is marshalled as a
		/// null-terminated UTF-16 string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int transcribeFile(IntPtr pUnk, in InputFileOptions fileOptions, [MarshalAs(UnmanagedType.LPWStr)] string path, IntPtr sink, IntPtr options);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int listCaptureDevices(IntPtr pUnk, IntPtr sink);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int captureAudio(IntPtr pUnk, in CaptureOptions options, IntPtr sink);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int gameChatSession(IntPtr pUnk, out IntPtr _RetVal, IntPtr sink, in sGameChatOptions options, IntPtr transcribe);

		/// <summary>
		/// The path is passed as UTF-16, and pfn as a native function pointer, so its delegate must
		/// stay alive until the call returns.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int audioFileInfo(IntPtr pUnk, [MarshalAs(UnmanagedType.LPWStr)] string path, out long duration, [MarshalAs(UnmanagedType.FunctionPtr)] pfnAudioTracks pfn, IntPtr context);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int performanceStats(IntPtr pUnk, out IntPtr _RetVal);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int debugOptions(IntPtr pUnk, out IntPtr _RetVal);
	}
}
