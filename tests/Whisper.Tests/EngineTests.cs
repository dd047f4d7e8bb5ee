/*
 * Runs the program's wrappers over the speech engine against files written into a temporary
 * folder. Each test writes what it needs (a 16-byte zero model file, synthetic WAV audio), loads a
 * model through WhisperFactory and drives one feature: adapter listing, the licence check at
 * startup, language lists, capture sources, file transcription to subtitles, live capture, chat
 * sessions and performance stats. Engine settings go in through the C library's setenv, so they
 * stay set for later tests in the same process. xUnit builds a new instance for each test, so each
 * test gets its own folder, which Dispose deletes recursively.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Whisper.Capture;
using Whisper.ViewModels;

namespace Whisper.Tests;

/// <summary>
/// The program joined to the engine stand-in. One class, so the tests that set the engine's
/// environment settings never run at the same time.
/// </summary>
public sealed class EngineTests : IDisposable
{
	// .NET keeps its own copy of the environment on Linux, the engine reads the C library's
	[DllImport("libc.so.6")]
	static extern int setenv(string name, string value, int overwrite);

	/// <summary>
	/// A new folder for each test instance, so files from one test never show up in another test's
	/// capture-source listing.
	/// </summary>
	readonly string dir = Directory.CreateTempSubdirectory("engine").FullName;

	/// <summary>
	/// Recursive delete removes the model, WAV and subtitle files together with the folder.
	/// </summary>
	public void Dispose() => Directory.Delete(dir, true);

	iWhisperTranscribe loadModel(string fileName, pfnProgressCallback? progress = null)
	{
		string path = Path.Combine(dir, fileName);
		File.WriteAllBytes(path, new byte[16]);
		// The null-forgiving operator passes a null callback through unchanged when the caller
		// gives none.
		return WhisperFactory.loadModel(new WhisperOptions { modelPath = path, loadProgressCallback = progress! });
	}

	/// <summary>16 kHz mono 16-bit PCM: a 440 Hz tone during each burst, silence elsewhere</summary>
	string writeWav(string fileName, double seconds, params (double begin, double end)[] bursts)
	{
		// For example, 0.1 s gives 1600 samples and 3200 data bytes.
		const int rate = 16000;
		int count = (int)(seconds * rate);
		string path = Path.Combine(dir, fileName);
		using var w = new BinaryWriter(File.Create(path));
		w.Write("RIFF"u8);
		// The RIFF size counts everything after this field: the 36 remaining header bytes plus the
		// data. For 0.1 s that is 36 + 3200 = 3236.
		w.Write(36 + count * 2);
		w.Write("WAVEfmt "u8);
		// The fmt chunk is 16 bytes: format tag 1 (PCM), 1 channel, sample rate, byte rate, block
		// align and bits per sample.
		w.Write(16);
		w.Write((short)1);
		w.Write((short)1);
		w.Write(rate);
		// Byte rate is 32000, two bytes for each mono 16-bit sample.
		w.Write(rate * 2);
		w.Write((short)2);
		w.Write((short)16);
		w.Write("data"u8);
		w.Write(count * 2);
		for(int i = 0; i < count; i++)
		{
			double t = (double)i / rate;
			// Each burst is half-open, [begin, end), so bursts that touch don't overlap by a
			// sample.
			bool tone = bursts.Any(b => t >= b.begin && t < b.end);
			// The amplitude of 16000 is about half of the 16-bit full scale of 32767, so the sine
			// never clips.
			w.Write(tone ? (short)(Math.Sin(2 * Math.PI * 440 * t) * 16000) : (short)0);
		}
		return path;
	}

	[Fact]
	public void adaptersWithRepeatedNames()
	{
		// The second "GPU A" repeats a name, so the list must tell the two entries apart.
		setenv("WHISPER_STANDIN_ADAPTERS", "GPU A|GPU B|GPU A", 1);
		GraphicAdapterItem[] items = GraphicAdapterItem.list();
		// The assertions expect the repeated name to be displayed with a "#2" suffix and to be
		// stored as the preference "2", while unique names stay as they are.
		Assert.Equal(["GPU A", "GPU B", "GPU A #2"], items.Select(i => i.ToString()));
		Assert.Equal(["GPU A", "GPU B", "2"], items.Select(i => i.pref));
	}

	[Fact]
	public void startupRefusedForLicence()
	{
		// Startup is expected to throw, and licenseException must recognise the exception as a
		// licence refusal.
		Exception ex = Assert.ThrowsAny<Exception>(() => WhisperFactory.startup());
		Assert.True(StartupUtils.licenseException(ex));
	}

	[Fact]
	public void loadModelAndLanguages()
	{
		var options = new WhisperOptions { modelPath = Path.Combine(dir, "missing.bin") };
		Assert.Throws<FileNotFoundException>(() => WhisperFactory.loadModel(options));

		var progress = new List<double>();
		// The callback records each progress value and returns 0 each time.
		using(iWhisperTranscribe multilingual = loadModel("ggml-base.bin", v => { progress.Add(v); return 0; }))
		{
			LanguageItem[] languages = LanguageItem.supportedLanguages(multilingual);
			// The first entry is expected to be autodetect, with an empty id.
			Assert.Equal("", languages[0].id);
			Assert.Equal("Autodetect", languages[0].ToString());
			Assert.Contains(languages, l => l.id == "de");
		}
		// Loading is expected to end by reporting exactly 1.0.
		Assert.Equal(1.0, progress.Last());

		using iWhisperTranscribe english = loadModel("ggml-base.en.bin");
		// The model file whose name ends in ".en" is expected to offer "en" only.
		Assert.Equal(["en"], LanguageItem.supportedLanguages(english).Select(l => l.id));
	}

	[Fact]
	public void captureSourcesFromWavFolder()
	{
		writeWav("b.wav", 0.1);
		string a = writeWav("a.wav", 0.1);
		// This file has a .wav name but holds text, and it is expected to be left out of the two
		// sources.
		File.WriteAllText(Path.Combine(dir, "notes.wav"), "not audio");
		setenv("WHISPER_STANDIN_CAPTURE", dir, 1);
		using iWhisperTranscribe model = loadModel("model.bin");
		CaptureSourceItem[] sources = model.captureSources();
		Assert.Equal(["a.wav", "b.wav"], sources.Select(s => s.ToString()));
		// The endpoint is the full path that writeWav returned, not the displayed file name.
		Assert.Equal(a, sources[0].endpoint);
	}

	/// <summary>
	/// A text sink that keeps each segment's text as a string, can cancel after a set count, and
	/// keeps the file-progress object the engine hands it.
	/// </summary>
	sealed class FileSink : TextSinkBase<string>
	{
		/// <summary>
		/// int.MaxValue means the sink never cancels.
		/// </summary>
		public int cancelAfter = int.MaxValue;
		public iFileProgress? fileProgress;

		/// <summary>
		/// A new token is built on each read, already cancelled once the count is reached. With
		/// cancelAfter = 1 it reads as cancelled right after the first segment is added.
		/// </summary>
		protected override CancellationToken cancelToken => new CancellationToken(segments.Count >= cancelAfter);
		protected override string createItem(in Segment segment) => segment.text;
		// Waits, as the view model's Invoke does, for another thread that reads the progress meanwhile
		protected override void addNewSegments(IReadOnlyList<string> newSegments)
		{
			// The progress getter runs on a thread-pool task while this call is still in progress.
			// The test fails if that read doesn't finish within 5 s.
			Assert.True(Task.Run(() => progress).Wait(TimeSpan.FromSeconds(5)));
			addSegments(newSegments);
		}
		protected override void notifyChanged(PropertyChangedEventArgs eventArgs) { }
		/// <summary>
		/// Returning true makes the base class treat every call as coming from its own thread.
		/// </summary>
		protected override bool checkAccess() => true;
		protected override void setFileProgress(iFileProgress fileProgress) => this.fileProgress = fileProgress;
	}

	/// <summary>
	/// SRT writes milliseconds after a comma and VTT after a dot. The replace lets one invariant
	/// parse read both: "00:00:01,000" becomes 1 s.
	/// </summary>
	static TimeSpan parseTime(string s) => TimeSpan.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);

	[Theory]
	[InlineData("srt")]
	[InlineData("vtt")]
	public void transcribeFileToSubtitles(string ext)
	{
		// A 6 s file with tones from 1 to 2 s and from 3.5 to 4.5 s, which should give two cues.
		string wav = writeWav("two.wav", 6, (1, 2), (3.5, 4.5));
		using iWhisperTranscribe model = loadModel("model.bin");
		TextDestinationItem format = TextDestinationItem.supportedFormats.First(f => f.fileExtension == ext);
		string path = Path.Combine(dir, "out." + ext);
		var sink = new FileSink();
		using(iTextDestination dest = format.createFile(path))
			model.transcribeFile(InputFileOptions.defaults(), wav, new TextSinkInterop(sink, dest), IntPtr.Zero);

		// Each match captures the start time, the end time and the single text line of one cue.
		var cues = Regex.Matches(File.ReadAllText(path), @"([\d:]+[,.]\d{3}) --> ([\d:]+[,.]\d{3})\n(.+)\n");
		Assert.Equal(2, cues.Count);
		double[] expected = [1, 2, 3.5, 4.5];
		// i / 2 picks the cue and 1 + i % 2 picks the start or end group. For example, i = 3 reads
		// the end of cue 1, which must fall within 4.5 ± 0.15 s.
		for(int i = 0; i < 4; i++)
			Assert.InRange(parseTime(cues[i / 2].Groups[1 + i % 2].Value).TotalSeconds, expected[i] - 0.15, expected[i] + 0.15);
		// The text written to the file must match, in order, the segments the sink collected.
		Assert.Equal(sink.segments, cues.Select(m => m.Groups[3].Value));
		Assert.Equal(1.0, sink.progress.completed);
		Assert.Equal("en", sink.spokenLanguage!.id);
		Assert.Equal("#1: 16 kHz mono PCM", sink.audioTrack!.ToString());

		// Only the maximum-probability token colour is set, so a pixel of that colour can only
		// come from marked text.
		var colours = new ProgressBitmapColours { tokenMaxProb = 0x123456 };
		// 200 pixels form two rows of 100, the width passed to renderBitmap.
		uint[] pixels = new uint[200];
		GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
		sink.fileProgress!.renderBitmap(pin.AddrOfPinnedObject(), 100, 400, in colours);
		// The pin is only needed while the native call writes into the array.
		pin.Free();
		// The second row marks the text, the first region is at 25% of the file
		Assert.Equal(0xFF123456u, pixels[100 + 25]);

		// A second run that cancels after one segment must stop transcription early.
		var cancelling = new FileSink { cancelAfter = 1 };
		model.transcribeFile(InputFileOptions.defaults(), wav, new TextSinkInterop(cancelling), IntPtr.Zero);
		Assert.Single(cancelling.segments);
	}

	/// <summary>
	/// A live-capture sink that also observes its own text updates, counting every mutable segment
	/// it is shown.
	/// </summary>
	sealed class LiveSink : LiveCaptureSink, iLiveTextObserver
	{
		public int mutableSeen;

		public LiveSink() : base(LiveTokensDefaultFilter.defaultFilter)
		{
			// The sink registers itself as its observer, so each onNewText reaches the count.
			liveTextObserver = this;
		}

		void iLiveTextObserver.onNewText(LiveCaptureSpans spans)
		{
			foreach(var s in spans.segments)
				mutableSeen += s.mutable ? 1 : 0;
		}
	}

	[Fact]
	public void liveCaptureCollectsFinalText()
	{
		// 2.2 s of audio with tones from 0.2 to 0.8 s and from 1.2 to 1.7 s.
		string wav = writeWav("live.wav", 2.2, (0.2, 0.8), (1.2, 1.7));
		using iWhisperTranscribe model = loadModel("model.bin");
		var sink = new LiveSink();
		// Latency is given in ticks: 0.2 s is 2,000,000 ticks.
		var options = new CaptureOptions { deviceEndpoint = wav, captureLatency = TimeSpan.FromSeconds(0.2).Ticks };
		// The assertions follow this call directly, so the test relies on captureAudio returning
		// only after the whole file has been processed.
		model.captureAudio(in options, sink);

		// Mutable segments must have been seen along the way, yet at the end both segments must be
		// final.
		Assert.True(sink.mutableSeen > 0);
		Assert.Equal(2, sink.segments.Count);
		Assert.All(sink.segments, s => Assert.False(s.mutable));
		// The final text is split on newlines and trimmed, to drop the leading spaces of the
		// segments.
		Assert.Equal(["[speech 1]", "[speech 2]"], sink.collectFinalText().Split('\n').Select(s => s.Trim()));
	}

	/// <summary>
	/// Records chat state changes and the first delivered text.
	/// </summary>
	sealed class ChatSink : iGameChatSink
	{
		/// <summary>
		/// The list is guarded by a lock because the test reads it under the same lock.
		/// </summary>
		public readonly List<eGameChatState> states = new();
		/// <summary>
		/// TrySetResult keeps only the first text; later deliveries are ignored.
		/// </summary>
		public readonly TaskCompletionSource<string> text = new();

		void iGameChatSink.stateChanged(eGameChatState newState, string why)
		{
			lock(states)
				states.Add(newState);
		}

		/// <summary>
		/// The pointers are converted to spans and the text blob is decoded as UTF-8.
		/// </summary>
		void iGameChatSink.onNewText(in GameChatPointers pointers) =>
			text.TrySetResult(Net4Compat.GetString(System.Text.Encoding.UTF8, ((GameChatSpans)pointers).textBlob));
	}

	[Fact]
	public void chatSessionTurnsSpeechIntoText()
	{
		string wav = writeWav("chat.wav", 1.2, (0.2, 0.6));
		using iWhisperTranscribe model = loadModel("model.bin");
		var options = new sGameChatOptions { deviceEndpoint = wav, flags = GameChatFlags.DeliverTextOnly, maxDuration = 5000 };
		var sink = new ChatSink();
		using iGameChatSession session = model.gameChatSession(sink, new GameChatOptions(options, null));
		// speechToText only reports that it started; the text arrives on the sink, and the test
		// waits up to 10 s for it.
		Assert.True(session.speechToText());
		Assert.True(sink.text.Task.Wait(10_000));
		Assert.Equal("[speech 1]", sink.text.Task.Result.Trim());
		// Other states are filtered out, and Recording and Transcribing must each occur once, in
		// that order.
		lock(sink.states)
			Assert.Equal([eGameChatState.Recording, eGameChatState.Transcribing], sink.states.Where(s => s is eGameChatState.Recording or eGameChatState.Transcribing));
	}

	/// <summary>
	/// Keeps the text of the last stats it was given.
	/// </summary>
	sealed class StatsListener : Stats.iPerformanceStatsListener
	{
		public string? summary;
		void Stats.iPerformanceStatsListener.statsUpdated(in Stats.MemoryStats stats) => summary = stats.ToString();
	}

	[Fact]
	public void performanceStatsReachListener()
	{
		using iWhisperTranscribe model = loadModel("model.bin");
		using Stats.iPerformanceStats stats = model.performanceStats();
		var listener = new StatsListener();
		stats.setListener(listener);
		// The listener is cleared straight after being set. The assertion then expects it to have
		// already received stats equal to a fresh getMemoryStats.
		stats.setListener(null!);
		Assert.Equal(stats.getMemoryStats().ToString(), listener.summary);
	}
}
