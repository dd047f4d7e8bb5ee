/*
 * Marshals iWhisperFactory in both directions and also implements ICustomMarshaler, so it can be
 * named in a MarshalAs attribute. A native pointer becomes an iWhisperFactory_proxy, and a managed
 * RuntimeClass object yields its stored native pointer.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;
using Whisper.Licensing;

namespace Whisper
{
	internal sealed class WhisperFactoryMarshal : ICustomMarshaler
	{
		internal static readonly Guid s_iid = new Guid(0xc57bbabc, 0xf8dd, 0x42c9, 0x89, 0xb7, 0xba, 0x9e, 0xd9, 0x39, 0xbf, 0x17);

		private static readonly ICustomMarshaler s_instance = new WhisperFactoryMarshal();

		internal static iWhisperFactory toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			return iWhisperFactory_proxy.create(nativePointer, attach);
		}

		internal static IntPtr toNative(iWhisperFactory obj, bool addRef)
		{
			if (obj == null)
				return IntPtr.Zero;

			if (obj is RuntimeClass ercw)
				return ercw.nativePointer;

			throw new NotSupportedException("Whisper.iWhisperFactory doesn't support managed to native marshaling direction");
		}

		void ICustomMarshaler.CleanUpManagedData(object obj) {}
		void ICustomMarshaler.CleanUpNativeData(IntPtr ptr) {}
		/// <summary>
		/// Returns the pointer size: 8 bytes in a 64-bit process, 4 in a 32-bit one.
		/// </summary>
		int ICustomMarshaler.GetNativeDataSize() => Marshal.SizeOf<IntPtr>();
		object ICustomMarshaler.MarshalNativeToManaged(IntPtr native) => toManaged(native, true);
		IntPtr ICustomMarshaler.MarshalManagedToNative(object obj) => toNative(obj as iWhisperFactory, false);

		/// <summary>
		/// The runtime obtains custom marshalers through this static method; the cookie is ignored
		/// and one shared instance serves all uses.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			return s_instance;
		}
	}
}
