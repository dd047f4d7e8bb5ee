using System;
using System.Runtime.InteropServices;
using Whisper.Audio;
using Whisper.ViewModels;

namespace Whisper
{
	/// <summary>
	/// What the engine reports while it transcribes a file, passed on to an iTextSink, to its
	/// iTextProgressSink part when it has one, and the new segments also to the destination. The
	/// destination stays the caller's to dispose.
	/// </summary>
	public sealed class TextSinkInterop : iTextSinkInterop
	{
		readonly iTextSink sink;
		readonly iTextProgressSink? progress;
		readonly iTextDestination? destination;

		public TextSinkInterop(iTextSink sink, iTextDestination? destination = null)
		{
			this.sink = sink;
			progress = sink as iTextProgressSink;
			this.destination = destination;
		}

		bool iTextSinkInterop.shouldCancel() => sink.shouldCancel();

		/// <summary>
		/// Segment reads its text from native memory, so the list is used only within this call.
		/// </summary>
		unsafe void iTextSinkInterop.onNewText(IntPtr segments, int segmentsCount)
		{
			Segment[] list = new ReadOnlySpan<Segment>((void*)segments, segmentsCount).ToArray();
			sink.onNewText(list);
			destination?.addSegments(list);
		}

		void iTextSinkInterop.onAudioInfo(in AudioTrackInterop audioTrack, iFileProgress fileProgress) =>
			sink.onAudioInfo(new AudioTrack(in audioTrack), fileProgress);

		void iTextSinkInterop.onSpokenLanguage(uint id, string name) =>
			sink.onSpokenLanguage(LanguageID.unpack(id), name);

		int iTextSinkInterop.selectAudioTrack(IntPtr tracks, int tracksCount)
		{
			var list = new iAudioTrack[tracksCount];
			int size = Marshal.SizeOf<AudioTrackInterop>();
			for(int i = 0; i < tracksCount; i++)
				list[i] = new AudioTrack(Marshal.PtrToStructure<AudioTrackInterop>(tracks + i * size));
			return sink.selectAudioTrack(list);
		}

		void iTextSinkInterop.onFileBegin(long duration) =>
			progress?.onFileBegin(TimeSpan.FromTicks(duration));

		void iTextSinkInterop.onWindowBegin(long begin, long end) =>
			progress?.onWindowBegin(TimeSpan.FromTicks(begin), TimeSpan.FromTicks(end));

		void iTextSinkInterop.onWindowEnd(long end) =>
			progress?.onWindowEnd(TimeSpan.FromTicks(end));
	}
}
