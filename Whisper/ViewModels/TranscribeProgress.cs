namespace Whisper.ViewModels
{
	/// <summary>
	/// Progress of a transcription as fractions of the file, in [ 0.0 .. 1.0 ]: completed is the
	/// part done, pending the end of the window in work.
	/// </summary>
	public readonly struct TranscribeProgress
	{
		public readonly double completed;
		public readonly double pending;

		public TranscribeProgress(double completed, double pending)
		{
			this.completed = completed;
			this.pending = pending;
		}

		public static readonly TranscribeProgress empty = new TranscribeProgress(0, 0);
	}
}
