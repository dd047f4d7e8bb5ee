/*
 * Checks the word-filter helpers. It covers the names given to WordStatus flags, tooltips built
 * from packed word metadata, and the filter view-model, which converts between the fractions the
 * filters hold and the percent it shows, then saves each edit to its source. It also checks that
 * file voice thresholds survive a round trip through percent.
 */
using System.Runtime.InteropServices;
using System.Text;
using Whisper.Capture;
using Whisper.ViewModels;
using Whisper.Views;

namespace Whisper.Tests;

public class FilterTests
{
	[Theory]
	[InlineData(WordStatus.Good, "")]
	[InlineData((WordStatus)0x3F, "zero duration, low text probability, low tokens probability, text voice activity, tokens voice activity, combined rule")]
	public void reasonsNameEachFlag(WordStatus status, string expected)
	{
		// Good yields no reasons. 0x3F sets the six low bits, one for each reason listed.
		Assert.Equal(expected, string.Join(", ", LiveCaptureFilters.reasons(status)));
	}

	// Packed as the engine sends chat words: duration, tokens, status, probabilities, voice
	[Theory]
	[InlineData(new byte[] { 37, 0, 1, 0x0A, 200, 0, 255, 51 }, "\" hi\" 1 token, 3 bytes, 370ms duration\nProb 200, voice text 100%, voice tokens 20%\nFilter reason: low text probability, text voice activity")]
	[InlineData(new byte[] { 2, 0, 3, 0, 200, 0, 51, 51 }, "\" hi\" 3 tokens, 3 bytes, 20ms duration\nProb 200, voice 20%")]
	public void wordTooltip(byte[] packed, string expected)
	{
		var sb = new StringBuilder();
		// The bytes are reinterpreted directly as WordMetadataPacked. The final 3 is the byte
		// count, shown as "3 bytes".
		WordDisplayUtils.printTooltip(sb, " hi", MemoryMarshal.Read<WordMetadataPacked>(packed), 3);
		Assert.Equal(expected.Replace("\n", Environment.NewLine), sb.ToString());
	}

	sealed class Source : iLiveTokensFilterSource
	{
		public LiveTokensFilters saved = new(false, 0.5f, null, null, 0.25f);
		public LiveTokensFilters getFilters() => saved;
		public void update(in LiveTokensFilters filters) => saved = filters;
		/// <summary>
		/// Reset returns the defaults without storing them in saved.
		/// </summary>
		public LiveTokensFilters reset() => LiveTokensDefaultFilter.defaultFilter.getFilters();
	}

	// The view-model edits percent, the filters hold fractions
	[Fact]
	public void filterVmConvertsPercent()
	{
		var initial = new LiveTokensFilters(true, 0.35f, null, null, 0.5f);
		// Built from a value rather than a source, so edits have nowhere to be saved.
		var vm = new LiveTokensFilterVM(in initial);
		Assert.Equal((true, true, false, false, true), (vm.zeroDuration, vm.textProbEnabled, vm.tokenProbEnabled, vm.textVadEnabled, vm.tokenVadEnabled));
		// 0.35 and 0.5 are shown as 35 and 50 percent.
		Assert.Equal((35f, 50f), (vm.textProbability, vm.tokenVad));
		Assert.True(vm.getFilters().equals(in initial));

		var source = new Source();
		vm = new LiveTokensFilterVM(source);
		var changed = new List<string?>();
		vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
		// 60 percent is saved to the source as 0.6.
		vm.tokenVad = 60;
		Assert.Equal(0.6f, source.saved.tokenVad);
		vm.textProbEnabled = false;
		// Disabling a filter stores null for its fraction and leaves the other filters as they
		// were.
		Assert.Null(source.saved.textProbability);
		Assert.Equal(0.6f, source.saved.tokenVad);
		// Only the enabled flag raises PropertyChanged; the tokenVad edit raised none.
		Assert.Equal(new[] { "textProbEnabled" }, changed);

		// Reset replaces every bit with the defaults': zero duration and 35% text probability
		vm.reset();
		Assert.Equal((true, true, false), (vm.zeroDuration, vm.textProbEnabled, vm.tokenVadEnabled));
		// Compared to 4 digits because 0.35f times 100 need not be exactly 35.
		Assert.Equal(35f, vm.textProbability, 4);
		Assert.True(vm.getFilters().equals(LiveTokensFilters.defaults()));
	}

	// Saved as a byte, loaded as a fraction, shown by the options dialog as percent and read back
	[Fact]
	public void fileThresholdsSurvivePercent()
	{
		// Every possible saved byte is tried.
		for (int b = 0; b < 256; b++)
		{
			InputFileOptions saved = InputFileOptions.defaults();
			saved.voiceThresholdSeek = saved.voiceThresholdFilter = GameChatOptions.voiceThresholdFloat((byte) b);
			float percent = saved.voiceThresholdSeek * 100.0f;
			InputFileOptions edited = saved;
			// Multiplying by 100 and then by 0.01f is not guaranteed to give back the same float,
			// so equals must accept the result for each byte.
			edited.voiceThresholdSeek = edited.voiceThresholdFilter = percent * 0.01f;
			Assert.True(edited.equals(in saved), $"{b}");
		}
	}
}
