/*
 * Native signatures of the iDebugOptions methods as the proxy calls them through the virtual
 * table: thiscall, the object pointer first, an int status returned.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Options
{
	internal static class iDebugOptions_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int setLoggingFlags(IntPtr pUnk, eDebugLoggingFlags flags);

		/// <summary>
		/// Both paths travel as UTF-16 strings and keepSilence as one byte.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int saveLiveAudio(IntPtr pUnk, [MarshalAs(UnmanagedType.LPWStr)] string completeAudio, [MarshalAs(UnmanagedType.LPWStr)] string folderWindowDumps, [MarshalAs(UnmanagedType.U1)] bool keepSilence);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int saveLiveWindows(IntPtr pUnk, [MarshalAs(UnmanagedType.LPWStr)] string path);
	}
}
