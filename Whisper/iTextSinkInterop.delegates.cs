/*
 * Native signatures of the text sink's eight callbacks; each receives the object pointer first and
 * returns an HRESULT-style int.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class iTextSinkInterop_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int shouldCancel(IntPtr pUnk);

		/// <summary>
		/// segments points at segmentsCount native records; the delegate leaves it as a raw IntPtr.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int onNewText(IntPtr pUnk, IntPtr segments, int segmentsCount);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int onAudioInfo(IntPtr pUnk, in AudioTrackInterop audioTrack, IntPtr fileProgress);

		/// <summary>
		/// name arrives as a null-terminated UTF-16 string and is converted to a managed string for
		/// the call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int onSpokenLanguage(IntPtr pUnk, uint id, [MarshalAs(UnmanagedType.LPWStr)] string name);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int selectAudioTrack(IntPtr pUnk, out int _RetVal, IntPtr tracks, int tracksCount);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int onFileBegin(IntPtr pUnk, long duration);

		/// <summary>
		/// begin and end are 64-bit values, passed through unchanged.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int onWindowBegin(IntPtr pUnk, long begin, long end);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int onWindowEnd(IntPtr pUnk, long end);
	}
}
