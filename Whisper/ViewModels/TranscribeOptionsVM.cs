/*
 * Backs the transcription options dialog. The constructor loads transcription settings, word
 * filters, file-input options and the last selected tab from the registry key into bindable
 * properties, and close and currentOptions turn those properties back into models.
 * transcribeValues and fileOptions both validate their input and throw ArgumentException when a
 * value is out of range, so callers of close, currentOptions and changedMade can see that
 * exception. changedMade compares the current values against what the registry holds at that
 * moment. Switching the voice activity tactic or the word filter and segment switches raises
 * notifications for the visibility properties that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Whisper.Capture;

namespace Whisper.ViewModels
{
	public sealed class TranscribeOptionsVM : PropertyChangedBase
	{
		public TranscribeOptionsVM( RegistryKey registryKey, iOptionsOwner owner )
		{
			this.registryKey = registryKey;
			this.owner = owner;

			// Word filters get their own view model; file options loaded later are pushed into it
			// through reset.
			LiveTokensFilters wordFilters = TokenFilterModel.load( registryKey );
			this.wordFiltersVM = new LiveTokensFilterVM( wordFilters );

			TranscribeOptionsModel dm = TranscribeOptionsModel.defaults();
			dm.load( registryKey );
			applyValues( dm );

			InputFileOptions fileOptions = FileOptionsModel.load( registryKey );
			applyValues( fileOptions );

			// A stored tab outside the valid range is ignored and the default of zero stays. The
			// backing field is set directly, so loading doesn't write the value straight back to
			// the registry.
			if( registryKey.getDword( "selectedTabIndex" ) is int selectedTabIndex )
			{
				if( selectedTabIndex >= 0 && selectedTabIndex < countTabs )
					m_selectedTabIndex = selectedTabIndex;
			}
		}

		/// <summary>
		/// applyValues sets several backing fields without notifications, so Refresh is needed for
		/// the bindings to pick up the defaults.
		/// </summary>
		internal void reset()
		{
			TranscribeOptionsModel dm = TranscribeOptionsModel.defaults();
			applyValues( dm );

			InputFileOptions fileOptions = FileOptionsModel.defaults();
			applyValues( fileOptions );

			Refresh();
		}

		readonly RegistryKey registryKey;
		public iOptionsOwner owner { get; }

		bool m_beamSearch;
		public bool beamSearch
		{
			get { return m_beamSearch; }
			set
			{
				m_beamSearch = value;
				NotifyOfPropertyChange( nameof( beamSearch ) );
			}
		}

		public string temperatures { get; set; } = string.Empty;
		public string initialPrompt { get; set; } = string.Empty;

		public bool carryInitialPrompt { get; set; }

		public int beamSize { get; set; }

		public int bestOf { get; set; }

		public bool unicodeFilter { get; set; }

		public float beamSearchPatience { get; set; }

		//---

		static string temperaturesPrint( IEnumerable<float> list )
		{
			return string.Join( " ", list );
		}

		/// <summary>
		/// Sorts the list, then compacts the distinct values to the front in place and trims the
		/// tail; e.g. [0.4, 0.2, 0.4, 0] becomes [0, 0.2, 0.4].
		/// </summary>
		static void sortUnique( List<float> list )
		{
			if( list.Count < 1 ) return;

			list.Sort();

			int iLeft = 1;
			float last = list[ 0 ];

			int iRight = 1;

			for( ; iRight != list.Count; iRight++ )
			{
				float elt = list[iRight];
				if( elt != last )
				{
					if( iLeft != iRight )
						list[iLeft] = elt;
					last = elt;
					iLeft++;
				}
			}

			if( iLeft != iRight )
				list.RemoveRange( iLeft, iRight - iLeft );
		}

		static float[] temperaturesParse( string str )
		{
			// Blank input means a single temperature of zero.
			if( string.IsNullOrWhiteSpace( str ) )
				return new float[] { 0.0f };

			var floats = new List<float>();

			// Values are separated by spaces, and this float.TryParse overload uses the current
			// culture's number format.
			string[] substrings = Net4Compat.Split( str, ' ', StringSplitOptions.RemoveEmptyEntries );
			foreach( string item in substrings )
			{
				if( !float.TryParse( item, out float val ) )
					throw new ArgumentException( "Unable to parse string into number: \"" + item + "\"" );

				if( val < 0.0f || val > 1.0f )
					throw new ArgumentException( "Temperature values should be in [ 0.0 .. 1.0 ] interval" );

				floats.Add( val );
			}

			sortUnique( floats );
			return floats.ToArray();
		}

		TranscribeOptionsModel transcribeValues()
		{
			TranscribeOptionsModel res = TranscribeOptionsModel.defaults();

			res.beamSearch = beamSearch;
			res.carryInitialPrompt = carryInitialPrompt;

			// Parsing normalizes the text, so the property is rewritten as sorted, de-duplicated
			// numbers and the view is notified; e.g. "0.4 0 0.4" shows back as "0 0.4". This
			// happens on every call, including calls from changedMade.
			res.temperatures = temperaturesParse( temperatures );
			temperatures = temperaturesPrint( res.temperatures );
			NotifyOfPropertyChange( nameof( temperatures ) );

			res.initialPrompt = initialPrompt;

			res.beamSize = beamSize;
			res.beamSearchPatience = beamSearchPatience;

			if( beamSearch )
			{
				if( beamSize < 2 || beamSize > 16 )
					throw new ArgumentException( "Beam size should be in [ 2 .. 16 ] range" );

				if( beamSearchPatience < 1.0f || beamSearchPatience > 4.0f )
					throw new ArgumentException( "Patience in beam search should be in [ 1.0 .. 4.0 ] range" );

				// After sorting, the first element is the smallest temperature, so this requires
				// the lowest temperature to fall below this small threshold.
				if( res.temperatures[0] >= 6.1035156e-05f )
					throw new ArgumentException( "When beam search is enabled, the first temperature must be zero" );
			}

			// This range is checked whether or not beam search is on, unlike the beam checks
			// above.
			if( bestOf < 1 || bestOf > 32 )
				throw new ArgumentException( "“Best of” parameter should be in [ 1 .. 32 ] range" );

			res.bestOf = bestOf;
			res.unicodeFilter = unicodeFilter;

			return res;
		}

		void applyValues( in TranscribeOptionsModel model )
		{
			beamSearch = model.beamSearch;

			temperatures = temperaturesPrint( model.temperatures );
			initialPrompt = model.initialPrompt;
			carryInitialPrompt = model.carryInitialPrompt;

			beamSize = model.beamSize;
			beamSearchPatience = model.beamSearchPatience;
			bestOf = model.bestOf;

			unicodeFilter = model.unicodeFilter;
		}

		void applyValues( in InputFileOptions model )
		{
			useVoiceActivity = model.useVoiceActivity;
			// These backing fields are set without notifications; reset follows up with Refresh.
			m_wordFilters = model.tacticFlag( eTranscribeTactic.WordFilters );
			m_vadSegments = model.tacticFlag( eTranscribeTactic.VadSegments );
			// The model stores fractions and the view shows percentages: 0.25 in the model reads
			// as 25 here, and fileOptions multiplies by 0.01 on the way back.
			vadThresholdSeek = model.voiceThresholdSeek * 100.0f;
			vadThresholdFilter = model.voiceThresholdFilter * 100.0f;
			maxTemporalRetries = model.maxTemporalRetries;
			wordFiltersVM.reset( model.wordFilters );
		}

		internal void close( bool saveCurrent )
		{
			if( saveCurrent )
			{
				// Transcription values are validated and saved before the file options are built.
				// A bad beam value throws before anything is written, while an exception from
				// fileOptions comes after the transcription values are already saved.
				transcribeValues().save( registryKey );

				InputFileOptions fileOpts = fileOptions();
				FileOptionsModel.save( in fileOpts, registryKey );
			}

			// If either step above throws, this owner notification is skipped.
			owner.optionsClosed();
		}

		const int countTabs = 2;

		internal OptionsModel currentOptions()
		{
			TranscribeOptionsModel transcribeOpts = transcribeValues();
			InputFileOptions fileOpts = fileOptions();

			return new OptionsModel( in transcribeOpts, in fileOpts );
		}

		bool changedTranscribe()
		{
			TranscribeOptionsModel current = transcribeValues();
			TranscribeOptionsModel saved = TranscribeOptionsModel.defaults();
			// The comparison is against what is stored now, not against the values this view model
			// was opened with.
			saved.load( registryKey );

			return !current.equals( saved );
		}

		bool changedFile()
		{
			InputFileOptions fileOpts = fileOptions();
			InputFileOptions fileOptionsSaved = FileOptionsModel.load( registryKey );

			return !fileOpts.equals( in fileOptionsSaved );
		}

		internal bool changedMade()
		{
			return changedTranscribe() || changedFile();
		}

		internal WindowPosition? loadWindowPosition() => TranscribeOptionsModel.windowPosLoad( registryKey );
		internal void saveWindowPosition( WindowPosition pos ) => TranscribeOptionsModel.windowPosSave( registryKey, pos );

		//---

		bool useVoiceActivity;


		/// <summary> Original tactic </summary>
		public bool tacticOriginal { get => !useVoiceActivity;
			set
			{
				// The two tactic properties work as a radio-button pair: setting either one to
				// false is ignored, and only setting one to true switches the tactic.
				if( !value ) return;

				useVoiceActivity = false;
				NotifyOfPropertyChange( nameof( tacticVAD ) );
				NotifyOfPropertyChange( nameof( visVadPrefs ) );
				NotifyOfPropertyChange( nameof( visWordFilters ) );
			}
		}

		/// <summary> Use voice activity </summary>
		public bool tacticVAD { get => useVoiceActivity;
			set
			{
				if( !value ) return;

				useVoiceActivity = true;
				NotifyOfPropertyChange( nameof( tacticOriginal ) );
				NotifyOfPropertyChange( nameof( visVadPrefs ) );
				NotifyOfPropertyChange( nameof( visWordFilters ) );
			}
		}


		public byte maxTemporalRetries { get; set; }

		public Visibility visVadPrefs => useVoiceActivity ? Visibility.Visible : Visibility.Collapsed;

		private bool m_wordFilters = true;

		public bool wordFilters
		{
			get => m_wordFilters;
			set
			{
				m_wordFilters = value;
				NotifyOfPropertyChange( nameof( wordFilters ) );
				NotifyOfPropertyChange( nameof( visWordFilters ) );
			}
		}

		/// <summary>
		/// Hidden rather than Collapsed, so WPF keeps the layout space for these elements.
		/// </summary>
		public Visibility visWordFilters => ( useVoiceActivity && wordFilters ) ? Visibility.Visible : Visibility.Hidden;

		private bool m_vadSegments = true;

		public bool vadSegments
		{
			get => m_vadSegments;
			set
			{
				m_vadSegments = value;
				NotifyOfPropertyChange( nameof( visVadSegments ) );
			}
		}

		public Visibility visVadSegments => m_vadSegments ? Visibility.Visible : Visibility.Hidden;

		public float vadThresholdSeek { get; set; } = 25.0f;
		public float vadThresholdFilter { get; set; } = 50.0f;

		public LiveTokensFilterVM wordFiltersVM { get; }

		InputFileOptions fileOptions()
		{
			// With voice activity off, the options stay at their default: no tactic flags, zero
			// thresholds and no filters.
			InputFileOptions options = default;

			if( useVoiceActivity )
			{
				options.tactic = eTranscribeTactic.UseVoiceActivity | eTranscribeTactic.TemporalFallback;

				// The retry range is only enforced when voice activity is on.
				if( maxTemporalRetries < 2 || maxTemporalRetries > 16 )
					throw new ArgumentException( "Maximum window retries should be in [ 2 .. 16 ] range" );
				options.maxTemporalRetries = maxTemporalRetries;
				options.voiceThresholdSeek = vadThresholdSeek * 0.01f;

				if( vadSegments ) options.tactic |= eTranscribeTactic.VadSegments;
				// Turning on word filters also sets the WordsUnfiltered flag.
				if( wordFilters ) options.tactic |= eTranscribeTactic.WordFilters | eTranscribeTactic.WordsUnfiltered;
				options.voiceThresholdFilter = vadThresholdFilter * 0.01f;

				options.wordFilters = wordFiltersVM.getFilters();

				options.silenceBefore = 100;
				options.silenceAfter = 100;
				options.maxMidSilence = 1000;
			}

			return options;
		}


		int m_selectedTabIndex;
		public int selectedTabIndex { get => m_selectedTabIndex;
			set
			{
				// Each set writes to the registry immediately, regardless of close and saving.
				m_selectedTabIndex = value;
				registryKey.setDword( "selectedTabIndex", value );
			}
		}
	}
}
