using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper
{
	internal static class iFileProgress_native
	{
		/// <summary>
		/// pixels is a caller-owned pixel buffer, described by length and stride.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal unsafe delegate int renderBitmap(IntPtr pUnk, IntPtr pixels, int length, int stride, in ProgressBitmapColours colours);

		/// <summary>
		/// Returns a plain int rather than an HRESULT.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		internal delegate int getUpdateSequence(IntPtr pUnk);
	}
}
