/*
 * Calls a native iWhisperFactory object through delegates bound to its virtual table. create reads
 * four method entries, and the constructor binds indices 3 to 6, after the three IUnknown slots of
 * the COM layout. Each interface method calls its delegate on the stored native pointer and passes
 * the returned status to ErrorCodes.throwForHR, converting outputs such as the loaded model
 * pointer into managed objects.
 */
using ComLight;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Whisper.Licensing;

namespace Whisper
{
	internal sealed class iWhisperFactory_proxy : RuntimeClass, iWhisperFactory, IDisposable
	{
		private readonly iWhisperFactory_native.listGraphicAdapters m_listGraphicAdapters;
		private readonly iWhisperFactory_native.checkLicense m_checkLicense;
		private readonly iWhisperFactory_native.loadModel m_loadModel;
		private readonly iWhisperFactory_native.connectToServer m_connectToServer;

		internal static iWhisperFactory_proxy create(IntPtr nativePointer, bool attach)
		{
			// Four methods plus the three IUnknown entries give seven slots, indices 0 through 6.
			return new iWhisperFactory_proxy(nativePointer, RuntimeClass.readVirtualTable(nativePointer, 4), attach);
		}

		iWhisperFactory_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
			: base(nativePointer, vtbl, attach, WhisperFactoryMarshal.s_iid)
		{
			m_listGraphicAdapters = Marshal.GetDelegateForFunctionPointer<iWhisperFactory_native.listGraphicAdapters>(vtbl[3]);
			m_checkLicense = Marshal.GetDelegateForFunctionPointer<iWhisperFactory_native.checkLicense>(vtbl[4]);
			m_loadModel = Marshal.GetDelegateForFunctionPointer<iWhisperFactory_native.loadModel>(vtbl[5]);
			m_connectToServer = Marshal.GetDelegateForFunctionPointer<iWhisperFactory_native.connectToServer>(vtbl[6]);
		}

		void iWhisperFactory.listGraphicAdapters(iGraphicAdaptersSink sink)
		{
			// The sink is wrapped without an added reference, and GC.KeepAlive keeps it reachable
			// until the native call has returned.
			ErrorCodes.throwForHR(m_listGraphicAdapters(m_nativePointer, Whisper.GraphicAdaptersSinkMarshal.toNative(sink, false)));
			GC.KeepAlive(sink);
		}

		Whisper.Licensing.LicenseType iWhisperFactory.checkLicense()
		{
			ErrorCodes.throwForHR(m_checkLicense(m_nativePointer, out Whisper.Licensing.LicenseType _RetVal));
			return _RetVal;
		}

		iWhisperTranscribe iWhisperFactory.loadModel(in WhisperOptions options)
		{
			ErrorCodes.throwForHR(m_loadModel(m_nativePointer, out IntPtr _RetVal, in options));
			// The returned pointer goes to WhisperTranscribeMarshal.toManaged with attach set to
			// true.
			return WhisperTranscribeMarshal.toManaged(_RetVal, true);
		}

		void iWhisperFactory.connectToServer(string host, IntPtr events, int timeout)
		{
			ErrorCodes.throwForHR(m_connectToServer(m_nativePointer, host, events, timeout));
		}
	}
}
