/*
 * Writes segments to each export format and compares the file byte for byte. Segments are laid out
 * in native memory, as the engine lays them out, with UTF-8 text that Dispose frees only after
 * every test destination has been closed. Two addSegments batches check that output continues
 * across calls.
 */
using System.Runtime.InteropServices;
using System.Text;
using Whisper.ViewModels;

namespace Whisper.Tests;

public sealed class ExportTests : IDisposable
{
	/// <summary>
	/// The text pointers stay alive until Dispose, because each Segment refers to them.
	/// </summary>
	readonly List<IntPtr> texts = new();
	readonly string dir = Directory.CreateTempSubdirectory("export").FullName;

	public void Dispose()
	{
		foreach(IntPtr p in texts)
			Marshal.ZeroFreeCoTaskMemUTF8(p);
		Directory.Delete(dir, true);
	}

	/// <summary>A segment as the engine lays it out, its text in native UTF-8 memory</summary>
	Segment segment(TimeSpan start, TimeSpan end, string text)
	{
		IntPtr p = Marshal.StringToCoTaskMemUTF8(text);
		texts.Add(p);
		// Three 64-bit fields (start ticks, end ticks, text pointer) are read as a Segment, which
		// takes this to be its layout.
		Span<long> raw = stackalloc long[3] { start.Ticks, end.Ticks, p };
		return MemoryMarshal.Read<Segment>(MemoryMarshal.AsBytes(raw));
	}

	// Two batches: a segment and a blank one, then one past a day (hours don't wrap)
	[Theory]
	[InlineData(0, "txt", "Hello wörld\n\nNext\n")]
	[InlineData(1, "txt", "[00:00:00.000 --> 00:00:01.500]  Hello wörld\n[00:00:01.500 --> 00:00:02.000]  \n[25:02:03.004 --> 25:02:04.004]  Next\n")]
	[InlineData(2, "srt", "1\n00:00:00,000 --> 00:00:01,500\nHello wörld\n\n2\n25:02:03,004 --> 25:02:04,004\nNext\n\n")]
	[InlineData(3, "vtt", "WEBVTT\n\n00:00:00.000 --> 00:00:01.500\nHello wörld\n\n25:02:03.004 --> 25:02:04.004\nNext\n\n")]
	public void exportWritesFormat(int format, string ext, string expected)
	{
		TextDestinationItem item = TextDestinationItem.supportedFormats[format];
		Assert.Equal(ext, item.fileExtension);
		string path = Path.Combine(dir, "out." + ext);
		// 1 day, 1 h, 2 min, 3 s and 4 ms, written as 25:02:03.004 in the expected output.
		TimeSpan late = new TimeSpan(1, 1, 2, 3, 4);
		using(iTextDestination dest = item.createFile(path))
		{
			dest.addSegments([segment(TimeSpan.Zero, TimeSpan.FromMilliseconds(1500), " Hello wörld"),
				segment(TimeSpan.FromMilliseconds(1500), TimeSpan.FromSeconds(2), " ")]);
			dest.addSegments([segment(late, late + TimeSpan.FromSeconds(1), " Next ")]);
		}
		byte[] bytes = File.ReadAllBytes(path);
		// The file must start with the 3-byte UTF-8 preamble, so the comparison skips it.
		Assert.Equal(Encoding.UTF8.Preamble.ToArray(), bytes[..3]);
		// The expected text uses \n, which is swapped for the platform newline the writer emits.
		Assert.Equal(expected.Replace("\n", Environment.NewLine), Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
	}
}
