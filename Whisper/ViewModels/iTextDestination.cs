using System;
using System.Collections.Generic;

namespace Whisper.ViewModels
{
	/// <summary>
	/// A transcript file being written; disposing it completes the file.
	/// </summary>
	public interface iTextDestination : IDisposable
	{
		void addSegments(IReadOnlyList<Segment> segments);
	}
}
