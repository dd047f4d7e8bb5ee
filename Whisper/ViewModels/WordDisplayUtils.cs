/*
 * Turns packed per-word metadata into display formatting. wordFormat picks strike-through and one
 * highlight value according to the chosen highlight mode, and its result is used both for WPF runs
 * here and by the HTML builder. printTooltip writes a word's details into a StringBuilder the
 * caller supplies, and print formats a TimeSpan as a short clock string.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Documents;

namespace Whisper.ViewModels
{
#nullable enable
	internal readonly struct WordFormatting
	{
		public bool shouldHighlight => highlight >= 0.0f;

		public readonly float highlight; // [ 0.0 .. 1.0 ] or [ -1.0 ] if shown without highlight
		public readonly bool strike;

		// Those types are too risky to mistake, better to have them hand-written
		public WordFormatting( bool strike )
		{
			highlight = -1.0f;
			this.strike = strike;
		}

		public WordFormatting( bool strike, float prob )
		{
			highlight = prob;
			this.strike = strike;
		}

		/// <summary>
		/// Maps 0..255 onto 0..1; e.g. 128 gives about 0.502 and 255 gives 1.0.
		/// </summary>
		public WordFormatting( bool strike, byte prob )
		{
			highlight = prob * ( 1.0f / 255.0f );
			this.strike = strike;
		}
	}

	public static class WordDisplayUtils
	{
		// GUI magic for [ 0.0 .. 1.0 ] value to pretty colour,
		// Set WPF style brush and formatting options
		internal static WordFormatting wordFormat( in WordMetadataPacked meta, eWordHighlight wordHighlight )
		{
			// Any non-zero filter status strikes the word through.
			bool strike = meta.status != 0;

			switch( wordHighlight )
			{
			// The constructor overload follows the type of each metadata field, so byte fields are
			// scaled from 0..255 and float fields pass through unchanged.
			case eWordHighlight.None       : return new( strike );
			case eWordHighlight.ProbsText  : return new( strike, meta.probabilityText );
			case eWordHighlight.ProbsTokens: return new( strike, meta.probabilityTokens );
			case eWordHighlight.VoiceText  : return new( strike, meta.voiceText );
			case eWordHighlight.VoiceTokens: return new( strike, meta.voiceTokens );
			default: throw new ArgumentOutOfRangeException( nameof( wordHighlight ) );
			}
		}

		internal static void applyFormatting( Run run, in WordMetadataPacked meta, eWordHighlight wordHighlight )
		{
			WordFormatting wordFormating = wordFormat( meta, wordHighlight );

			// These properties are only ever set, never cleared, so a reused Run keeps any earlier
			// decoration or background.
			if( wordFormating.strike )
				run.TextDecorations = System.Windows.TextDecorations.Strikethrough;

			if( wordFormating.shouldHighlight )
				run.Background = Whisper.Views.ProbabilityBrushes.brush( wordFormating.highlight );
		}

		internal static void printTooltip( System.Text.StringBuilder sb, string text, in WordMetadataPacked meta, int utfBytes )
		{
			string tokensCS = MiscUtils.pluralString( meta.countTokens, "token" );
			string utfBytesCS = MiscUtils.pluralString( utfBytes, "byte" );
			// The duration is stored in 10 ms units; e.g. 37 prints as 370ms.
			ushort durationCs = meta.durationText;
			float prob = meta.probabilityText;

			sb.Clear();
			sb.AppendFormat( "\"{0}\" {1}, {2}, {3}ms duration", text, tokensCS, utfBytesCS, durationCs * 10 );
			sb.AppendLine();

			sb.AppendFormat( "Prob {0}", prob );

			// When the two voice values are equal, only one of them is shown.
			if( meta.voiceText != meta.voiceTokens )
			{
				sb.AppendFormat( ", voice text {0}, voice tokens {1}", Whisper.Views.ViewUtils.formatPercentage( meta.voiceText ), Whisper.Views.ViewUtils.formatPercentage( meta.voiceTokens ) );
			}
			else
				sb.AppendFormat( ", voice {0}", Whisper.Views.ViewUtils.formatPercentage( meta.voiceText ) );

			if( meta.status != 0 )
			{
				sb.AppendLine();

				sb.Append( "Filter reason: " );
				Net4Compat.AppendJoin( sb, ", ", Views.LiveCaptureFilters.reasons( meta.status ) );
			}
		}

		public static string print( this TimeSpan ts )
		{
			if( ts < TimeSpan.Zero ) throw new ArgumentOutOfRangeException();

			// Output is mm:ss under an hour and hh:mm:ss under a day.
			if( ts.Ticks < TimeSpan.TicksPerHour )
				return ts.ToString( @"mm\:ss" );

			// For example, 90 minutes prints as 01:30:00.
			if( ts.Ticks < TimeSpan.TicksPerDay )
				return ts.ToString( @"hh\:mm\:ss" );

			// 24 hours or more
			int hours = (int)( ts.Ticks / TimeSpan.TicksPerHour );
			return $"{hours}:{ts:mm\\:ss}";
		}
	}
}
