using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	/// <summary>
	/// Voice activity options of a file transcription, passed to the native side as is.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct InputFileOptions
	{
		public eTranscribeTactic tactic;
		public byte maxTemporalRetries;
		// Milliseconds
		public ushort silenceBefore;
		public ushort silenceAfter;
		public ushort maxMidSilence;
		// [ 0.0 .. 1.0 ]
		public float voiceThresholdSeek;
		public float voiceThresholdFilter;
		public LiveTokensFilters wordFilters;

		public static InputFileOptions defaults()
		{
			InputFileOptions res = default;
			res.tactic = eTranscribeTactic.UseVoiceActivity | eTranscribeTactic.VadSegments | eTranscribeTactic.WordFilters | eTranscribeTactic.TemporalFallback;
			res.maxTemporalRetries = 4;
			res.silenceBefore = 100;
			res.silenceAfter = 100;
			res.maxMidSilence = 1000;
			res.voiceThresholdSeek = 0.25f;
			res.voiceThresholdFilter = 0.5f;
			res.wordFilters = LiveTokensFilters.defaults();
			return res;
		}

		public readonly bool tacticFlag(eTranscribeTactic bit) => (tactic & bit) != 0;

		public readonly bool useVoiceActivity => tacticFlag(eTranscribeTactic.UseVoiceActivity);

		/// <summary>
		/// Without voice activity the other fields have no effect (the options dialog leaves them
		/// zero), so two such options are equal whatever those fields hold. WordsUnfiltered is left
		/// out: the dialog sets it along with WordFilters, and it isn't saved.
		/// </summary>
		public readonly bool equals(in InputFileOptions that)
		{
			if(!useVoiceActivity && !that.useVoiceActivity)
				return true;
			const eTranscribeTactic derived = eTranscribeTactic.WordsUnfiltered;
			return (tactic & ~derived) == (that.tactic & ~derived) &&
				maxTemporalRetries == that.maxTemporalRetries &&
				silenceBefore == that.silenceBefore &&
				silenceAfter == that.silenceAfter &&
				maxMidSilence == that.maxMidSilence &&
				// Compared as saved: a byte, which the dialog's percent round trip keeps
				GameChatOptions.voiceThresholdByte(voiceThresholdSeek) == GameChatOptions.voiceThresholdByte(that.voiceThresholdSeek) &&
				GameChatOptions.voiceThresholdByte(voiceThresholdFilter) == GameChatOptions.voiceThresholdByte(that.voiceThresholdFilter) &&
				wordFilters.equals(in that.wordFilters);
		}
	}
}
