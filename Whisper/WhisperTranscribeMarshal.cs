/*
 * Wraps a native COM-style object as a managed iWhisperTranscribe: the proxy reads the object's
 * virtual table and turns each method slot into a delegate. Each interface method calls its
 * delegate with the native pointer and turns a failing HRESULT into an exception. Managed sinks
 * and callbacks are handed over as native pointers and kept alive until the call returns, and
 * returned interface pointers are wrapped by their own marshalers. WhisperTranscribeMarshal
 * converts in both directions, but only native-backed objects can go back to native.
 */
using System;
using System.Runtime.InteropServices;
using ComLight;
using Whisper.Options;
using Whisper.Stats;

namespace Whisper
{
internal sealed class iWhisperTranscribe_proxy : RuntimeClass, iWhisperTranscribe
{
	internal static iWhisperTranscribe_proxy create(IntPtr nativePointer, bool attach)
	{
		// The constructor reads slots 3 through 11, so the table must hold at least 12 entries;
		// the first three are not bound here.
		return new iWhisperTranscribe_proxy(nativePointer, readVirtualTable(nativePointer, 9), attach);
	}

	private iWhisperTranscribe_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
		: base(nativePointer, vtbl, attach, WhisperTranscribeMarshal.s_iid)
	{
		// Slot order must match the native interface's method order; a shifted index would call
		// the wrong native function with mismatched arguments.
		m_getModelVersion = (iWhisperTranscribe_native.getModelVersion)Marshal.GetDelegateForFunctionPointer(vtbl[3 ], typeof(iWhisperTranscribe_native.getModelVersion));
		m_supportedLanguages = (iWhisperTranscribe_native.supportedLanguages)Marshal.GetDelegateForFunctionPointer(vtbl[4 ], typeof(iWhisperTranscribe_native.supportedLanguages));
		m_transcribeFile = (iWhisperTranscribe_native.transcribeFile)Marshal.GetDelegateForFunctionPointer(vtbl[5 ], typeof(iWhisperTranscribe_native.transcribeFile));
		m_listCaptureDevices = (iWhisperTranscribe_native.listCaptureDevices)Marshal.GetDelegateForFunctionPointer(vtbl[6 ], typeof(iWhisperTranscribe_native.listCaptureDevices));
		m_captureAudio = (iWhisperTranscribe_native.captureAudio)Marshal.GetDelegateForFunctionPointer(vtbl[7 ], typeof(iWhisperTranscribe_native.captureAudio));
		m_gameChatSession = (iWhisperTranscribe_native.gameChatSession)Marshal.GetDelegateForFunctionPointer(vtbl[8 ], typeof(iWhisperTranscribe_native.gameChatSession));
		m_audioFileInfo = (iWhisperTranscribe_native.audioFileInfo)Marshal.GetDelegateForFunctionPointer(vtbl[9 ], typeof(iWhisperTranscribe_native.audioFileInfo));
		m_performanceStats = (iWhisperTranscribe_native.performanceStats)Marshal.GetDelegateForFunctionPointer(vtbl[10 ], typeof(iWhisperTranscribe_native.performanceStats));
		m_debugOptions = (iWhisperTranscribe_native.debugOptions)Marshal.GetDelegateForFunctionPointer(vtbl[11 ], typeof(iWhisperTranscribe_native.debugOptions));
	}

	ModelVersion iWhisperTranscribe.getModelVersion()
	{
		ErrorCodes.throwForHR(m_getModelVersion(m_nativePointer, out ModelVersion ver));
		return ver;
	}

	void iWhisperTranscribe.supportedLanguages(pfnSupportedLanguage pfn, IntPtr pv)
	{
		ErrorCodes.throwForHR(m_supportedLanguages(m_nativePointer, pfn, pv));
		// Keeps the callback delegate reachable until the native call has returned, so the garbage
		// collector can't reclaim it while native code may still invoke it.
		GC.KeepAlive(pfn);
	}

	void iWhisperTranscribe.transcribeFile(in InputFileOptions fileOptions, string path, iTextSinkInterop sink, IntPtr options)
	{
		// The sink is converted with addRef false; the KeepAlive below keeps the managed sink
		// alive for the duration of the call.
		ErrorCodes.throwForHR(m_transcribeFile(m_nativePointer, in fileOptions, path, TextSinkInteropMarshal.toNative(sink, false), options));
		GC.KeepAlive(sink);
	}

	void iWhisperTranscribe.listCaptureDevices(iCaptureDeviceSink sink)
	{
		ErrorCodes.throwForHR(m_listCaptureDevices(m_nativePointer, CaptureDeviceSinkMarshal.toNative(sink, false)));
		GC.KeepAlive(sink);
	}

	void iWhisperTranscribe.captureAudio(in CaptureOptions options, iCaptureSink sink)
	{
		ErrorCodes.throwForHR(m_captureAudio(m_nativePointer, in options, CaptureSinkMarshal.toNative(sink, false)));
		GC.KeepAlive(sink);
	}

	iGameChatSession iWhisperTranscribe.gameChatSession(iGameChatSink sink, in sGameChatOptions options, IntPtr transcribe)
	{
		ErrorCodes.throwForHR(m_gameChatSession(m_nativePointer, out IntPtr pvRes, GameChatSinkMarshal.toNative(sink, false), in options, transcribe));
		GC.KeepAlive(sink);
		// attach is true, so the proxy adopts the reference returned through the out pointer
		// instead of adding another; the same holds for the other returned interfaces.
		return GameChatSessionMarshal.toManaged(pvRes, true);
	}

	void iWhisperTranscribe.audioFileInfo(string path, out long duration, pfnAudioTracks pfn, IntPtr context)
	{
		ErrorCodes.throwForHR(m_audioFileInfo(m_nativePointer, path, out duration, pfn, context));
		// The track callback is kept alive past the call because native code may invoke it during
		// audioFileInfo.
		GC.KeepAlive(pfn);
	}

	iPerformanceStats iWhisperTranscribe.performanceStats()
	{
		ErrorCodes.throwForHR(m_performanceStats(m_nativePointer, out IntPtr pvRes));
		return PerformanceStatsMarshal.toManaged(pvRes, true);
	}

	iDebugOptions iWhisperTranscribe.debugOptions()
	{
		ErrorCodes.throwForHR(m_debugOptions(m_nativePointer, out IntPtr pvRes));
		return DebugOptionsMarshal.toManaged(pvRes, true);
	}

private readonly iWhisperTranscribe_native.getModelVersion m_getModelVersion;
private readonly iWhisperTranscribe_native.supportedLanguages m_supportedLanguages;
private readonly iWhisperTranscribe_native.transcribeFile m_transcribeFile;
private readonly iWhisperTranscribe_native.listCaptureDevices m_listCaptureDevices;
private readonly iWhisperTranscribe_native.captureAudio m_captureAudio;
private readonly iWhisperTranscribe_native.gameChatSession m_gameChatSession;
private readonly iWhisperTranscribe_native.audioFileInfo m_audioFileInfo;
private readonly iWhisperTranscribe_native.performanceStats m_performanceStats;
private readonly iWhisperTranscribe_native.debugOptions m_debugOptions;
}

internal static class WhisperTranscribeMarshal
{
	internal static iWhisperTranscribe toManaged(IntPtr nativePointer, bool attach)
	{
		// A null native pointer maps to a null interface rather than a proxy.
		if(nativePointer == IntPtr.Zero)
			return null;
		return iWhisperTranscribe_proxy.create(nativePointer, attach);
	}

	internal static IntPtr toNative(iWhisperTranscribe obj, bool addRef)
	{
		if(obj == null)
			return IntPtr.Zero;
		// Only objects that already wrap a native pointer can go back; that pointer is returned as
		// is.
		if(obj is RuntimeClass rt)
			return rt.nativePointer;
		throw new System.NotSupportedException("Whisper.iWhisperTranscribe doesn't support managed to native marshaling direction");
	}

	/// <summary>
	/// Interface ID passed to the base RuntimeClass for every proxy this class creates.
	/// </summary>
	internal static readonly Guid s_iid = new Guid(0x2457b019, 0x8e9e, 0x4c5b, 0xba, 0x0c, 0xd9, 0xb9, 0x93, 0xfb, 0xd2, 0x06);
}
}
