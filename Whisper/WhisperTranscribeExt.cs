using System;
using System.Collections.Generic;

namespace Whisper
{
	/// <summary>
	/// The forms of the iWhisperTranscribe methods that the view models call.
	/// </summary>
	public static class WhisperTranscribeExt
	{
		sealed class CaptureDevices : iCaptureDeviceSink
		{
			public CaptureDevice[] devices = Array.Empty<CaptureDevice>();

			void iCaptureDeviceSink.resize(int count) => devices = new CaptureDevice[count];
			void iCaptureDeviceSink.setItem(int idx, in CaptureDevice dev) => devices[idx] = dev;
		}

		public static CaptureDevice[] listCaptureDevices(iWhisperTranscribe whisper)
		{
			var sink = new CaptureDevices();
			whisper.listCaptureDevices(sink);
			return sink.devices;
		}

		/// <summary>
		/// The (id, name) pairs in the order the model lists them.
		/// </summary>
		public static IEnumerable<(string id, string name)> supportedLanguages(this iWhisperTranscribe whisper)
		{
			var list = new List<(string, string)>();
			whisper.supportedLanguages((id, name, pv) =>
			{
				list.Add((id, name));
				return 0;
			});
			return list;
		}

		public static iGameChatSession gameChatSession(this iWhisperTranscribe whisper, iGameChatSink sink, in GameChatOptions options)
		{
			return whisper.gameChatSession(sink, in options.options, WhisperTranscribeMarshal.toNative(options.transcribe, false));
		}
	}
}
