/*
 * Lists capture devices through the native transcribe object and wraps each entry in a
 * CaptureSourceItem, keeping the device order.
 */
namespace Whisper
{
public static class TranscribeExtensions
{
	public static CaptureSourceItem[] captureSources(this iWhisperTranscribe whisper)
	{
		var devices = WhisperTranscribeExt.listCaptureDevices(whisper);
		var items = new CaptureSourceItem[devices.Length];
		for(int i = 0; i < devices.Length; i++)
			items[i] = new CaptureSourceItem(in devices[i]);
		return items;
	}
}
}
