/*
 * Builds the one-line text that describes an audio track. It starts with the stream number, then
 * adds the name and the language when they are not blank, then the sample rate, the channel layout
 * and the codec.
 */
namespace Whisper.Audio;

internal static class AudioTrackExt
{
	public static string formatDescription(this iAudioTrack track)
	{
		var sb = new System.Text.StringBuilder();

		sb.AppendFormat("#{0}: ", track.stream);
		if (!string.IsNullOrWhiteSpace(track.name))
			sb.AppendFormat("{0}, ", track.name);
		if (!string.IsNullOrWhiteSpace(track.language))
			sb.AppendFormat("{0}, ", track.language);
		printTechnical(sb, track);
		return sb.ToString();
	}

	private static void printTechnical(System.Text.StringBuilder sb, iAudioTrack track)
	{
		if (track.sampleRate != 0)
		{
			double khz = track.sampleRate / 1e3;
			// Rounds to one decimal place using the default round-half-to-even rule, so 22050 Hz
			// gives 220.5, which rounds to 220, and prints as "22 kHz".
			khz = System.Math.Round(khz * 10) / 10;
			sb.AppendFormat("{0} kHz ", khz);
		}

		switch (track.channels)
		{
			case 1: sb.Append("mono "); break;
			case 2: sb.Append("stereo "); break;
			case 6: sb.Append("5.1 surround "); break;
			case 0: break;
			default: sb.AppendFormat("{0} channels ", track.channels); break;
		}
		sb.Append(track.codec);
	}
}
