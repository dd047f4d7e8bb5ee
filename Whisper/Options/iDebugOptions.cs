using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper.Options
{
	/// <summary>
	/// Wraps native iDebugOptions objects; only the native-to-managed direction is used.
	/// </summary>
	internal static class DebugOptionsMarshal
	{
		internal static readonly Guid s_iid = new Guid("017ad644-840e-40af-a3ef-59308e984647");

		internal static iDebugOptions toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			return iDebugOptions_proxy.create(nativePointer, attach);
		}
	}
}
