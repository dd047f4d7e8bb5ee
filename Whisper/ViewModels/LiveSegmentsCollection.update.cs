using Whisper.Capture;

namespace Whisper.ViewModels
{
	public abstract partial class LiveSegmentsCollection
	{
		/// <summary>
		/// Applies one batch of capture text: segments with new ids are appended, known ones are
		/// updated, then the oldest final segments beyond maxOldSegments are dropped.
		/// Segments without words are skipped, there is nothing to show for them.
		/// </summary>
		internal virtual void addSegments(LiveCaptureText newSegments)
		{
			foreach (var sm in newSegments.spans().segments)
			{
				if (sm.countWords <= 0)
					continue;
				var existing = findSegment(sm.id);
				if (existing is not null)
				{
					existing.update(sm.id, newSegments);
					continue;
				}
				var segment = new CapturedSegment(sm.id, newSegments, this);
				addingNewSegment();
				segments.Add(segment);
			}
			trimOldSegments();
			updateFlags();
		}

		/// <summary>
		/// Searches from the end, where the segments that still change are.
		/// </summary>
		private CapturedSegment? findSegment(int id)
		{
			for (int i = segments.Count - 1; i >= 0; i--)
			{
				if (segments[i].id == id)
					return segments[i];
			}
			return null;
		}

		private void trimOldSegments()
		{
			int countOld = 0;
			foreach (var s in segments)
			{
				if (!s.mutable)
					countOld++;
			}
			for (int i = 0; countOld > maxOldSegments && i < segments.Count;)
			{
				if (segments[i].mutable)
				{
					i++;
					continue;
				}
				segments.RemoveAt(i);
				countOld--;
			}
		}
	}
}
