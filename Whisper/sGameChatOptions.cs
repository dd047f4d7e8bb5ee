using System.Runtime.InteropServices;

namespace Whisper;

#region API data
/// <summary>
/// Field order and types form the native layout and must not be rearranged.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct sGameChatOptions {
	[MarshalAs(UnmanagedType.LPWStr)]
	public string? deviceEndpoint;
	public AudioCaptureBackend deviceBackend;
	public GameChatFlags flags;
	/// <summary>
	/// Stored as one byte; the property converts to and from a float in [ 0.0 .. 1.0 ] through
	/// GameChatOptions.
	/// </summary>
	byte m_voiceDetectionThreshold;	// [ 0.0 .. 1.0 ]
	public float voiceDetectionThreshold {
		readonly get => GameChatOptions.voiceThresholdFloat(m_voiceDetectionThreshold);
		set => m_voiceDetectionThreshold = GameChatOptions.voiceThresholdByte(value);
	}
	public LanguageID language;
	public ushort minDuration;		// Minimum duration (milliseconds) of a single chat segment
	public ushort maxDuration;		// Maximum duration (milliseconds) of a single chat segment
	public ushort pastBuffer;		// Past-buffer 	(milliseconds)
	public ushort maxStartSilence;	// Maximum allowed silence at starting of the chat segment
	public ushort maxMidSilence;	// Maximum allowed silence in the middle of the chat segment
	public Capture.LiveTokensFilters tokensFilters;
}
#endregion
