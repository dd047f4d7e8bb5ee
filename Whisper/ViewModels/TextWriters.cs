/*
 * Writers that save transcript segments to a file, one per format. Plain text can carry bracketed
 * timestamps, SubRip uses numbered cues with comma millisecond separators, and WebVTT has a header
 * and uses dots. The base class creates the file and owns the UTF-8 StreamWriter. Batches can be
 * added until Dispose flushes and closes it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Whisper.ViewModels;

internal abstract class TextWriterBase : iTextDestination, IDisposable
{
	protected readonly System.IO.StreamWriter writer;

	public TextWriterBase(string path, bool bom)
	{
		System.IO.Stream stream = System.IO.File.Create(path);
		try
		{
			// The second argument makes invalid text, such as a lone surrogate, throw instead of
			// being replaced silently.
			Encoding encoding = new UTF8Encoding(bom, true);
			writer = new System.IO.StreamWriter(stream, encoding);
		}
		catch
		{
			// If building the encoder or writer fails, the new stream is closed before rethrowing;
			// the created file stays on disk.
			stream.Dispose();
			throw;
		}
	}

	void iTextDestination.addSegments(IReadOnlyList<Segment> segments) => addSegments(segments);

	void IDisposable.Dispose()
	{
		writer.Flush();
		writer.Dispose();
	}

	protected abstract void addSegments(IReadOnlyList<Segment> segments);

	protected void printTime(TimeSpan time, bool comma)
	{
		// Hours include whole days, so 1 day, 2 h, 3 min and 4.005 s prints as "26:03:04,005" with
		// a comma. The checked keyword throws on overflow.
		int h = checked(time.Days * 24 + time.Hours);
		char sep = comma ? ',' : '.';
		writer.Write("{0:00}:{1:00}:{2:00}{3}{4:000}", h, time.Minutes, time.Seconds, sep, time.Milliseconds);
	}
}

internal sealed class TextFileWriter : TextWriterBase
{
	private readonly bool timestamps;

	public TextFileWriter(string path, bool timestamps)
		: base(path, true)
	{
		this.timestamps = timestamps;
	}

	protected override void addSegments(IReadOnlyList<Segment> segments)
	{
		foreach (var seg in segments)
		{
			if (timestamps)
			{
				writer.Write('[');
				printTime(seg.start, false);
				writer.Write(" --> ");
				printTime(seg.end, false);
				writer.Write("]  ");
			}
			writer.WriteLine(seg.text.Trim());
		}
	}
}

internal sealed class SubRipWriter : TextWriterBase
{
	/// <summary>
	/// The cue number carries on across batches, and the pre-increment makes the first cue 1.
	/// </summary>
	private int idx;

	public SubRipWriter(string path) : base(path, true) { }

	protected override void addSegments(IReadOnlyList<Segment> segments)
	{
		foreach (var seg in segments)
		{
			// Blank segments are skipped and use no cue number, so the numbers stay consecutive.
			if (string.IsNullOrWhiteSpace(seg.text))
				continue;
			writer.WriteLine(++idx);
			printTime(seg.start, true);
			writer.Write(" --> ");
			printTime(seg.end, true);
			writer.WriteLine();
			writer.WriteLine(seg.text.Trim());
			writer.WriteLine();
		}
	}
}

internal sealed class WebVTTWriter : TextWriterBase
{
	public WebVTTWriter(string path) : base(path, true)
	{
		writer.WriteLine("WEBVTT");
		writer.WriteLine();
	}

	protected override void addSegments(IReadOnlyList<Segment> segments)
	{
		foreach (var seg in segments)
		{
			if (string.IsNullOrWhiteSpace(seg.text))
				continue;
			printTime(seg.start, false);
			writer.Write(" --> ");
			printTime(seg.end, false);
			writer.WriteLine();
			writer.WriteLine(seg.text.Trim());
			writer.WriteLine();
		}
	}
}
