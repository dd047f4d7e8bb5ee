using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Text;
using System.Windows;

using Whisper.Capture;
using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// View of a <see cref="CapturedSegment"/> and its individually timestamped words.
	/// </summary>
	/// <remarks>
	/// We have to do the generation in procedural code, which sucks because of the code-behind,
	/// but it's more efficient than binding through <see cref="BoundTimedWord"/> with each word's state.
	/// </remarks>
	public partial class CapturedSegmentView : UserControl, iSegmentViewPrefsUpdated
	{
		/// <summary>
		/// Loaded once and merged into every instance, so all segment views share one dictionary.
		/// </summary>
		private static readonly ResourceDictionary sharedDictionary = loadSharedDictionary();
		private static readonly SegmentViewPrefsDispatcher<CapturedSegmentView> prefUpdates = new();

		private CapturedSegment? currentSegment;
		private bool loaded;

		/// <summary>Number of words from model that have been generated in <see cref="textBlock"/> so far.</summary>
		private int wordsGenerated;


		public CapturedSegmentView()
		{
			// Merged before InitializeComponent so the XAML can resolve resources from it.
			includeDictionary(this);
			InitializeComponent();
			DataContextChanged += control_dataContextChanged;
			// The DataContext can already be set before the handler is attached, so the current
			// value is handled directly.
			dataContextChanged(DataContext as CapturedSegment);
			Loaded += control_Loaded;
			Unloaded += control_Unloaded;
		}

		private static void includeDictionary(UserControl control)
		{
			control.Resources.MergedDictionaries.Add(sharedDictionary);
		}

		private static ResourceDictionary loadSharedDictionary()
		{
			Uri uri = new Uri(@"pack://application:,,,/Whisper.wpf;component/Views/CaptureSegmentResources.xaml", UriKind.Absolute);
			return new ResourceDictionary { Source = uri };
		}

		/// <summary>
		/// Event subscriptions exist only while loaded; the Loaded and Unloaded handlers balance
		/// them so the dispatcher counter stays right.
		/// </summary>
		private void subscribe(CapturedSegment segment)
		{
			segment.appended += segment_appended;
			segment.reset += segment_reset;
			prefUpdates.subscribe(segment.owner, this);
		}

		private void unsubscribe(CapturedSegment segment)
		{
			segment.appended -= segment_appended;
			segment.reset -= segment_reset;
			prefUpdates.unsubscribe(segment.owner, this);
		}

		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			if (currentSegment is not null)
				subscribe(currentSegment);
			loaded = true;
		}

		private void control_Unloaded(object sender, RoutedEventArgs e)
		{
			if (currentSegment is not null)
				unsubscribe(currentSegment);
			loaded = false;
		}


		/// <summary>
		/// Common functinon, needed to handle the corner case that DataContext is changed while unloaded.
		/// </summary>
		private void dataContextChanged(CapturedSegment? segment)
		{
			// If this is a model update to a model we already have, we must do nothing to not mess up the
			// the counting of words that we've appended to the view. This getting wrong prevents us from adding
			// new words to the view model on new data, even if the data is updated correctly on the model side.
			if (ReferenceEquals(currentSegment, segment))
				return;

			if (currentSegment is not null)
			{
				// Only a loaded view is subscribed, so only then is there something to undo.
				if (loaded)
					unsubscribe(currentSegment);
				currentSegment = null;
			}

			textBlock.Inlines.Clear();
			wordsGenerated = 0;

			if (segment is null)
				return;

			currentSegment = segment;
			if (loaded)
				subscribe(segment);
			// Renders all words the segment already has, since wordsGenerated is zero here.
			segment_appended(segment);
		}

		private void control_dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			dataContextChanged(e.NewValue as CapturedSegment);
		}


		/// <summary>
		/// Segments can only grow, so we know how far we've already generated text, because
		/// we remember the count of generated words.
		/// </summary>
		private void segment_appended(CapturedSegment segment)
		{
			var prefs = segment.owner.segmentViewPrefs;

			// Continues from the last rendered word; filtered-out words that are hidden are
			// skipped but still counted in wordsGenerated.
			for (int i = wordsGenerated; i < segment.length; ++i)
			{
				var meta = segment.wordMetadata(i);
				if (meta.status != WordStatus.Good && !prefs.showFilteredOut) continue;
				var text = segment.wordText(i);
				// Note: Run and other Inlines must be added into a container exactly once
				var run = new Run(text);
				applyFormatting(run, in meta, prefs.wordHighlight);
				run.ToolTip = tooltipText(segment, i, text, in meta);
				textBlock.Inlines.Add(run);
			}
			// Set to the full length, not the number of runs added, because hidden words must not
			// be visited again.
			wordsGenerated = segment.length;
		}

		/// <summary>
		/// A reset can shrink or rewrite the words, so everything is rebuilt from zero.
		/// </summary>
		private void segment_reset(CapturedSegment segment)
		{
			textBlock.Inlines.Clear();
			wordsGenerated = 0;
			segment_appended(segment);
		}


		/// <summary>
		/// Static and reused by every view; this assumes all calls come from the UI thread.
		/// </summary>
		private static StringBuilder? sbTooltip = null;

		private string tooltipText(CapturedSegment segment, int idx, string text, in WordMetadata meta)
		{
			string tokens = meta.countTokens.pluralString("token");
			string bytes = segment.utf8Bytes(idx).pluralString("byte");
			// Times appear to be in 10ms units: a begin of 250 shows as 2.5s, and a duration of 12
			// as 120ms.
			int begin = meta.startText - segment.timeBegin;
			ushort duration = meta.durationText;
			var prob = meta.probabilityText;

			sbTooltip ??= new StringBuilder();
			var sb = sbTooltip;
			sb.Clear();
			sb.AppendFormat("\"{0}\" {1}, {2}\n{3}ms from {4}s", text, tokens, bytes, duration * 10, begin / 100.0);
			sb.AppendLine();
			sb.AppendFormat("Prob {0}", prob);
			// Shows both voice levels only when they differ, otherwise a single value.
			if (meta.voiceText != meta.voiceTokens)
				sb.AppendFormat(", voice text {0}, voice tokens {1}", ViewUtils.formatPercentage(meta.voiceText), ViewUtils.formatPercentage(meta.voiceTokens));
			else
				sb.AppendFormat(", voice {0}", ViewUtils.formatPercentage(meta.voiceText));
			if (meta.status != WordStatus.Good)
			{
				sb.AppendLine();
				sb.Append("Filter reason: ");
				sb.AppendJoin(", ", LiveCaptureFilters.reasons(meta.status));
			}

			return sb.ToString();
		}


		/// <summary>
		/// Assigns text effects to a run that represents a word and its state in
		/// a <see cref="CapturedSegment"/>.
		/// </summary>
		private static void applyFormatting(Run run, in WordMetadata meta, eWordHighlight wordHighlight)
		{
			// Words with any filter flag are struck through; they only reach here when
			// showFilteredOut is on.
			if (meta.status != WordStatus.Good)
				run.TextDecorations = TextDecorations.Strikethrough;

			switch (wordHighlight)
			{
			case eWordHighlight.ProbsText:
				run.Background = ProbabilityBrushes.brush(meta.probabilityText);
				break;
			case eWordHighlight.ProbsTokens:
				run.Background = ProbabilityBrushes.brush(meta.probabilityTokens);
				break;
			case eWordHighlight.VoiceText:
				run.Background = ProbabilityBrushes.percentage(meta.voiceText);
				break;
			case eWordHighlight.VoiceTokens:
				run.Background = ProbabilityBrushes.percentage(meta.voiceTokens);
				break;
			case eWordHighlight.None:
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(wordHighlight));
			}
		}

		/// <summary>
		/// New preferences can change both which words show and their highlight, so the whole
		/// segment is rebuilt.
		/// </summary>
		void iSegmentViewPrefsUpdated.viewPrefsUpdated(iSegmentsCollection sink, SegmentViewPrefs prefs)
		{
			if (currentSegment is not CapturedSegment segment)
				return;
			segment_reset(segment);
		}
	}
}
