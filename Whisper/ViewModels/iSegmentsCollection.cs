using System;
using System.Windows.Documents;

namespace Whisper.ViewModels
{
	/// <summary>
	/// A collection of segments shown with shared view preferences.
	/// </summary>
	public interface iSegmentsCollection
	{
		SegmentViewPrefs segmentViewPrefs { get; }
		event Action<iSegmentsCollection, SegmentViewPrefs>? viewPrefsUpdated;
	}

	/// <summary>
	/// Owner of the segments behind a <see cref="GameChatSegmentPrefsVM"/>.
	/// </summary>
	internal interface iSegmentPrefsHost
	{
		void onViewPrefsUpdated(SegmentViewPrefs viewPrefs);
		void clearSegments();
	}

	/// <summary>
	/// A view told when the view preferences of its segments' collection change.
	/// </summary>
	public interface iSegmentViewPrefsUpdated
	{
		void viewPrefsUpdated(iSegmentsCollection sink, SegmentViewPrefs prefs);
	}

	/// <summary>
	/// A segment shown by <see cref="Views.SegmentView"/>.
	/// </summary>
	internal interface iTextSegmentVM
	{
		iSegmentsCollection owner { get; }

		/// <summary>
		/// Replaces the inlines with the segment's text, formatted with the preferences
		/// </summary>
		void makeText(InlineCollection coll, SegmentViewPrefs viewPrefs);

		/// <summary>
		/// Segments with equal values came from the same transcription window.
		/// </summary>
		int windowIndex { get; }

		void appendFormatted(iRichTextBuilder builder, SegmentViewPrefs viewPrefs);
	}
}
