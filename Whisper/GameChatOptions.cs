using System;

namespace Whisper
{
	[Flags]
	public enum GameChatFlags : byte
	{
		Translate = 1,
		FilterWords = 2,
		DeliverTextOnly = 4,
	}

	/// <summary>
	/// The arguments of iWhisperTranscribe.gameChatSession; transcribe may be null.
	/// </summary>
	public readonly struct GameChatOptions
	{
		internal readonly sGameChatOptions options;
		internal readonly iWhisperTranscribe? transcribe;

		public GameChatOptions(sGameChatOptions options, iWhisperTranscribe? transcribe)
		{
			this.options = options;
			this.transcribe = transcribe;
		}

		/// <summary>
		/// 0 gives 0.0 and 255 gives 1.0.
		/// </summary>
		public static float voiceThresholdFloat(byte b) => b / 255.0f;

		public static byte voiceThresholdByte(float f) => (byte)MathF.Round(f * 255.0f);
	}
}
