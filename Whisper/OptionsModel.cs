using Whisper.ViewModels;

namespace Whisper
{
/// <summary>
/// The options the transcribe dialog currently holds: decoding options and file options.
/// </summary>
public sealed class OptionsModel
{
	public readonly TranscribeOptionsModel transcribe;
	public readonly InputFileOptions file;

	public OptionsModel( in TranscribeOptionsModel transcribe, in InputFileOptions file )
	{
		this.transcribe = transcribe;
		this.file = file;
	}
}
}
