/*
 * Feeds a LiveCaptureSink with onNewText calls built in unmanaged memory, and checks how segments
 * are added, updated in place, appended to and dropped. send builds four arrays: text bytes, word
 * end offsets, 28-byte word records and 16-byte segment records. It stores their pointers and
 * counts in a 64-byte block read as LiveCapturePointers, and frees everything after the call.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using Whisper.Capture;
using Whisper.ViewModels;

namespace Whisper.Tests;

public class LiveTextTests
{
	sealed class Sink : LiveCaptureSink
	{
		public Sink(int maxOldSegments = 65536) : base(LiveTokensDefaultFilter.defaultFilter, maxOldSegments) { }
	}

	/// <summary>
	/// Sends one onNewText call to the sink, with the spans in native memory as the engine passes
	/// them. A word starting with '~' is filtered out; words start 1 s apart, in 10 ms units.
	/// </summary>
	static void send(iCaptureSink sink, params (int id, bool mutable, string[] words)[] segments)
	{
		var text = new List<byte>();
		// The offsets start at 0 and each word adds its end, so word k spans index[k] to index[k +
		// 1]. For example, " Hello" and " wor" give [0, 6, 10].
		var index = new List<int> { 0 };
		var words = new List<byte>();
		var segs = new List<byte>();
		foreach (var (id, mutable, list) in segments)
		{
			byte[] sm = new byte[16];
			BinaryPrimitives.WriteInt32LittleEndian(sm, id);
			// The segment's first word is its index into the offsets.
			BinaryPrimitives.WriteInt32LittleEndian(sm.AsSpan(4), index.Count - 1);
			BinaryPrimitives.WriteInt32LittleEndian(sm.AsSpan(8), list.Length);
			sm[12] = mutable ? (byte)1 : (byte)0;
			segs.AddRange(sm);
			foreach (string w in list)
			{
				text.AddRange(Encoding.UTF8.GetBytes(w.TrimStart('~')));
				index.Add(text.Count);
				byte[] wm = new byte[28];
				// After the Add, index.Count is 2 for the first word, which gives a start of 200
				// and an end of 250.
				BinaryPrimitives.WriteInt32LittleEndian(wm, index.Count * 100);
				BinaryPrimitives.WriteInt32LittleEndian(wm.AsSpan(4), index.Count * 100 + 50);
				// Byte 22 holds the status; a '~' word is marked with low text probability.
				wm[22] = w.StartsWith('~') ? (byte)WordStatus.TextProbability : (byte)0;
				words.AddRange(wm);
			}
		}
		var blocks = new List<IntPtr>();
		byte[] lcp = new byte[64];
		void put(int slot, byte[] data, int count)
		{
			// One extra byte means even an empty array gets a distinct allocation.
			IntPtr p = Marshal.AllocHGlobal(data.Length + 1);
			blocks.Add(p);
			Marshal.Copy(data, 0, p, data.Length);
			// Slot i sits at offset i * 16: an 8-byte pointer, then a 4-byte count.
			BinaryPrimitives.WriteInt64LittleEndian(lcp.AsSpan(slot * 16), p);
			BinaryPrimitives.WriteInt32LittleEndian(lcp.AsSpan(slot * 16 + 8), count);
		}
		put(0, text.ToArray(), text.Count);
		put(1, MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(index)).ToArray(), index.Count);
		// Word and segment counts are numbers of records, not bytes.
		put(2, words.ToArray(), words.Count / 28);
		put(3, segs.ToArray(), segs.Count / 16);
		try
		{
			sink.onNewText(MemoryMarshal.Read<LiveCapturePointers>(lcp));
		}
		finally
		{
			// The memory is freed after the call, so anything the sink keeps must already have
			// been copied.
			blocks.ForEach(Marshal.FreeHGlobal);
		}
	}

	static string words(CapturedSegment s) =>
		string.Concat(Enumerable.Range(0, s.length).Select(s.wordText));

	[Fact]
	public void segmentsAreAddedUpdatedAndAppended()
	{
		var sink = new Sink();
		send(sink, (1, true, [" Hello", " wor"]));
		CapturedSegment first = Assert.Single(sink.segments);
		Assert.True(sink.anySegments);
		Assert.False(sink.anyFinalSegments);
		Assert.Equal("", sink.collectFinalText());

		int resets = 0, appends = 0;
		first.reset += _ => resets++;
		// Resending id 1 replaces its words in place, which raises reset once on the same object.
		send(sink, (1, true, [" Hello", " wörld", "~ um"]), (2, false, [" Next"]));
		Assert.Equal(1, resets);
		Assert.Same(first, sink.segments[0]);
		// The filtered word " um" still shows among the words.
		Assert.Equal(" Hello wörld um", words(first));
		// Word 1, " wörld", is 7 UTF-8 bytes because ö takes two.
		Assert.Equal(7, first.utf8Bytes(1));
		Assert.True(sink.anyFinalSegments);

		// A final segment sent again appends its new words; one without words is ignored
		CapturedSegment second = sink.segments[1];
		second.appended += _ => appends++;
		// The empty mutable segment 3 must not add a third segment.
		send(sink, (1, false, [" Hello", " wörld", "~ um"]), (2, false, [" part", " two"]), (3, true, []));
		Assert.Equal(2, resets);
		Assert.Equal(1, appends);
		Assert.Equal(2, sink.segments.Count);
		Assert.Equal(" Next part two", words(second));
		// A segment's end time is the end of its last word.
		Assert.Equal(second.wordMetadata(2).endText, second.timeEnd);
		// The final text leaves out the filtered " um" and puts a newline between segments.
		Assert.Equal(" Hello wörld" + Environment.NewLine + " Next part two", sink.collectFinalText());
	}

	[Fact]
	public void oldestFinalSegmentsAreDropped()
	{
		var sink = new Sink(maxOldSegments: 1);
		// With one old segment allowed, the test expects final segment 1 to be dropped, leaving
		// ids 2 and 3.
		send(sink, (1, false, [" a"]), (2, true, [" b"]), (3, false, [" c"]));
		Assert.Equal(new[] { 2, 3 }, sink.segments.Select(s => s.id));
	}
}
