/*
 * The output formats offered for saving a transcript. Each entry holds a display label, a file
 * extension, whether word timestamps are needed, and a factory that opens a writer for a given
 * path.
 */
using System;
using System.Windows.Controls;

namespace Whisper.ViewModels;

public sealed record TextDestinationItem
{
	private TextDestinationItem(string description, string ext, bool timestamps, Func<string, iTextDestination> factory)
	{
		this.description = description;
		fileExtension = ext;
		requiresWordTimestamps = timestamps;
		this.factory = factory;
	}

	public readonly bool requiresWordTimestamps;
	public readonly string fileExtension;
	private readonly string description;
	private readonly Func<string, iTextDestination> factory;

	public override string ToString() => description;

	public iTextDestination createFile(string path) => factory.Invoke(path);

	/// <summary>
	/// Both plain-text entries use "txt" and differ only in timestamps. Every writer listed here
	/// creates its file with a UTF-8 byte order mark.
	/// </summary>
	public static readonly TextDestinationItem[] supportedFormats =
	[
		new TextDestinationItem("UTF-8 text file", "txt", false, path => new TextFileWriter(path, false)),
		new TextDestinationItem("Text with timestamps", "txt", true, path => new TextFileWriter(path, true)),
		new TextDestinationItem("SubRip subtitles", "srt", true, path => new SubRipWriter(path)),
		new TextDestinationItem("WebVTT subtitles", "vtt", true, path => new WebVTTWriter(path)),
	];
}
