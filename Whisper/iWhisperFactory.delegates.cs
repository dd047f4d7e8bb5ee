/*
 * Native signatures of the factory methods; interface and value results come back through out
 * parameters, while the int return carries the status.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Whisper.Licensing;

namespace Whisper
{
	internal static class iWhisperFactory_native
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int listGraphicAdapters(IntPtr pUnk, IntPtr sink);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int checkLicense(IntPtr pUnk, out Whisper.Licensing.LicenseType _RetVal);

		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int loadModel(IntPtr pUnk, out IntPtr _RetVal, in WhisperOptions options);

		/// <summary>
		/// host is passed as a null-terminated narrow string; events is forwarded as a raw pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int connectToServer(IntPtr pUnk, [MarshalAs(UnmanagedType.LPStr)] string host, IntPtr events, int timeout);
	}
}
