using System.Windows.Documents;

namespace Whisper.ViewModels
{
	/// <summary>
	/// One segment of a transcribed file. The text is copied, because the native one lasts only
	/// for the call that delivers it.
	/// </summary>
	public sealed class TranscribedSegment : iTextSegmentVM
	{
		/// <summary>
		/// Segments with equal values came from the same transcription window, see
		/// <see cref="TranscribeSinkVM.makeHtmlForClipboard"/>.
		/// </summary>
		public int windowIndex { get; }

		readonly TranscribeSinkVM owner;
		readonly string text;

		internal TranscribedSegment( TranscribeSinkVM owner, in Segment segment )
		{
			this.owner = owner;
			text = segment.text;
			// The engine delivers each transcription window in one onNewText call, and the whole
			// batch is created before any of it is added, so its segments all read the same count.
			windowIndex = owner.segments.Count;
		}

		public override string ToString() => text;

		iSegmentsCollection iTextSegmentVM.owner => owner;

		public void makeText( InlineCollection coll, SegmentViewPrefs viewPrefs )
		{
			coll.Clear();
			coll.Add( new Run( text ) );
		}

		void iTextSegmentVM.appendFormatted( iRichTextBuilder builder, SegmentViewPrefs viewPrefs )
		{
			// Blank segments are left out, as the SubRip and WebVTT writers do.
			if( !string.IsNullOrWhiteSpace( text ) )
				builder.addPlainText( text.Trim() );
		}
	}
}
