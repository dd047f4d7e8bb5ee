namespace Whisper.Audio;

/// <summary>
/// A track that the engine described with AudioTrackInterop; lists show its description.
/// </summary>
internal sealed class AudioTrack : iAudioTrack
{
	public string name { get; }
	public string language { get; }
	public string codec { get; }
	public int sampleRate { get; }
	public byte channels { get; }
	public int stream { get; }

	public AudioTrack(in AudioTrackInterop track)
	{
		name = track.name ?? string.Empty;
		language = track.language ?? string.Empty;
		codec = track.codec ?? string.Empty;
		sampleRate = track.sampleRate;
		channels = track.channels;
		stream = track.stream;
	}

	public override string ToString() => this.formatDescription();
}
