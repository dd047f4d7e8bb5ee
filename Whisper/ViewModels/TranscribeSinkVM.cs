/*
 * Collects transcribed segments for a window, using the window's dispatcher for threading, and
 * renders them as RTF or as clipboard HTML. Both builders are created on first use and then
 * reused; makeRichText clears the chosen builder and lets each segment append itself with the
 * current view preferences. A null result means no text was produced. View preference changes from
 * the segment preferences view model are forwarded through viewPrefsUpdated.
 */
using System;
using System.Windows;

namespace Whisper.ViewModels
{
#nullable enable
	public class TranscribeSinkVM : TextSinkThreading<TranscribedSegment>, iSegmentsCollection, iSegmentPrefsHost
	{
		public TranscribeSinkVM( Window window )
			: base( window.Dispatcher )
		{
			this.window = window;
			segmentPrefsVm = new GameChatSegmentPrefsVM( this );
		}

		readonly Window      window;

		protected override TranscribedSegment createItem( in Segment segment )
		{
			return new TranscribedSegment( this, in segment );
		}

		protected override int selectAudioTrack( iAudioTrack[]? tracks )
		{
			// Lets the user pick one of the tracks in a popup owned by this window and returns
			// that index.
			return Whisper.Views.SelectTrackPopup.selectTrack( tracks, window );
		}

		//---

		public GameChatSegmentPrefsVM segmentPrefsVm { get; }

		SegmentViewPrefs iSegmentsCollection.segmentViewPrefs => segmentPrefsVm.viewPrefs();

		public event Action<iSegmentsCollection, SegmentViewPrefs>? viewPrefsUpdated;

		void iSegmentPrefsHost.onViewPrefsUpdated( SegmentViewPrefs viewPrefs )
		{
			if( viewPrefsUpdated != null )
				viewPrefsUpdated( this, viewPrefs );
		}

		void iSegmentPrefsHost.clearSegments() => segments.Clear();

		// ---

		private string makeRichText( iRichTextBuilder builder, int? windowIndex )
		{
			builder.clear();
			SegmentViewPrefs viewPrefs = segmentPrefsVm.viewPrefs();

			foreach( iTextSegmentVM tsi in segments )
			{
				// A null windowIndex takes every segment; otherwise only segments whose
				// windowIndex matches are included.
				if( windowIndex is not int wi || wi == tsi.windowIndex )
					tsi.appendFormatted( builder, viewPrefs );
			}

			return builder.anyText ? builder.result() : null;
		}

		RtfBuilder? rtfBuilder;

		public string makeRichText()
		{
			if( rtfBuilder == null )
				rtfBuilder = new RtfBuilder();

			return makeRichText( rtfBuilder, null );
		}

		HtmlBuilder? htmlBuilder;

		public string makeHtmlForClipboard( int? windowIndex )
		{
			if( htmlBuilder == null )
				htmlBuilder = new HtmlBuilder();

			return makeRichText( htmlBuilder, windowIndex );
		}

		public string? segmentHtmlForClipboard( TranscribedSegment ts )
		{
			if( htmlBuilder == null )
				htmlBuilder = new HtmlBuilder();

			iRichTextBuilder builder = htmlBuilder;
			// Clearing first is required because a previous result left the whole HTML document in
			// the builder.
			builder.clear();

			SegmentViewPrefs viewPrefs = segmentPrefsVm.viewPrefs();

			( (iTextSegmentVM)ts ).appendFormatted( builder, viewPrefs );

			return builder.anyText ? builder.result() : null;
		}
	}
}
