/*
 * View model for the live-capture options form: it holds the device, language, mode, latency,
 * past-window and temperature settings the form binds to. The constructor sets defaults, and
 * initialise must run next: it fetches capture sources and languages from the transcriber, picks
 * default selections, then overlays values saved under the "Capture" registry subkey. validate
 * checks the ranges, result turns the settings into a CaptureOptions with times in ticks, and save
 * writes them back to the same subkey.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace Whisper.ViewModels;

public sealed class CaptureOptionsVM:PropertyChangedBase {
	private iWhisperTranscribe? whisper;
	private readonly RegistryKey? customKey;
	private bool m_qualityMode, m_filters;

	public CaptureSourceItem[] captureSources { get;private set; }=Array.Empty<CaptureSourceItem>();
	public LanguageItem[] languageItems { get; private set; } = Array.Empty<LanguageItem>();

	/// <summary>
	/// A non-null fixedQualityMode locks the mode and hides the selector; null starts in quality
	/// mode with the selector shown. The filters view model shares the same registry subkey and
	/// key.
	/// </summary>
	public CaptureOptionsVM(RegistryKey? key=null,bool ?fixedQualityMode=null)
	{
		customKey = key;
		captureLatency=CaptureOptions.defaultCaptureLatency.TotalSeconds;
		pastWindow=CaptureOptions.defaultPastWindow.TotalSeconds;
		temperature = 0.11f;
		liveFilters = new LiveTokensFilterVM( new LiveTokensFilterSource(registryKey,key) );
		if ( fixedQualityMode!=null ) {
			m_qualityMode = fixedQualityMode.Value;
			visModeSelector=Visibility.Collapsed;
		} else {
			m_qualityMode=true;
			visModeSelector=Visibility.Visible;
		}
	}

	public void initialise(iWhisperTranscribe whisper )
	{
		this.whisper = whisper;
		captureSources = whisper.captureSources();
		// Prefers a device with the Communications role, else the first one; this stays null when
		// the list is empty.
		selectedCaptureSource = captureSources.FirstOrDefault(i => i.role.HasFlag(CaptureDeviceRole.Communications)) ?? captureSources.FirstOrDefault();
		languageItems = LanguageItem.supportedLanguages(whisper);
		selectedLanguage = languageItems.FirstOrDefault(i => i.id == "en");
		// Runs after both lists are filled, so saved endpoint and language can be matched; saved
		// entries with no match keep these defaults.
		load();
		m_state=eLiveCaptureState.Idle;
		Refresh();
	}

	public CaptureSourceItem? selectedCaptureSource { get; set; }
	public void refreshSources()
	{
		// Needs initialise to have run first, since whisper is null until then.
		captureSources = whisper!.captureSources();
		if(captureSources.Length>0) {
			// Keeps the previous device if its endpoint is still listed, else falls back to
			// Communications, then the first device; an empty list leaves the old selection as is.
			var sel=selectedCaptureSource?.endpoint;
			if(sel!=null)
				selectedCaptureSource=captureSources.FirstOrDefault(i=>i.endpoint==sel);
			selectedCaptureSource??=captureSources.FirstOrDefault(i=>i.role.HasFlag(CaptureDeviceRole.Communications));
			selectedCaptureSource??=captureSources.First();
		}
		NotifyOfPropertyChange(nameof(captureSources));
		NotifyOfPropertyChange(nameof(selectedCaptureSource));
	}

	public LanguageItem? selectedLanguage { get; set; }

	/// <summary>
	/// Both mode properties share one flag, so each setter notifies both names.
	/// </summary>
	public bool modeLowLatency {
		get => !m_qualityMode;
		set {
			m_qualityMode = !value;
			NotifyOfPropertyChange(nameof(modeLowLatency));
			NotifyOfPropertyChange(nameof(modeQuality));
		}
	}
	public bool modeQuality {
		get => m_qualityMode;
		set {
			m_qualityMode = value;
			NotifyOfPropertyChange(nameof(modeQuality));
			NotifyOfPropertyChange(nameof(modeLowLatency));
		}
	}
	public Visibility visModeSelector { get; }

	public double captureLatency { get; set; }
	public double pastWindow { get; set; }
	public float temperature { get; set; }

	static readonly bool enableFiltersGui=true;
	public Visibility visShowFilters => enableFiltersGui?Visibility.Visible : Visibility.Collapsed;
	public bool showFilters {
		get => m_filters;
		set {
			m_filters = value;
			NotifyOfPropertyChange(nameof(visFilters));
		}
	}

	public LiveTokensFilterVM liveFilters { get; }
	public Visibility visFilters => m_filters?Visibility.Visible : Visibility.Collapsed;

	/// <summary>
	/// Throws when no device is selected, so callers should check validate first.
	/// </summary>
	public CaptureOptions result()
	{
		CaptureOptions ret = new();
		if(selectedCaptureSource==null)
			throw new System.ApplicationException();
		ret.deviceBackend=selectedCaptureSource.backend;
		ret.deviceEndpoint=selectedCaptureSource.endpoint;
		// With no selected language, a null id is passed.
		ret.language=new(selectedLanguage?.id);
		// Seconds become 100 ns ticks; for example, 1.5 s gives 15,000,000.
		ret.captureLatency=TimeSpan.FromSeconds(captureLatency).Ticks;
		ret.temperature=temperature;
		// Low-latency mode always sends a zero past window, whatever pastWindow holds.
		if(m_qualityMode)
			ret.pastWindow=TimeSpan.FromSeconds(pastWindow).Ticks;
		else
			ret.pastWindow=0;
		return ret;
	}

	/// <summary>
	/// Returns the first failing rule's message, or null when all hold; latency must be 0.33–5 s,
	/// past window 0–15 s, temperature 0–1.
	/// </summary>
	public string? validate()
	{
		if( (captureSources?.Length??0)<=0 ) {
			return "This computer doesn't have any microphones";
		}
		if(selectedCaptureSource==null) {
			return "Please select audio capture device";
		}
		if(captureLatency<0.33 || captureLatency>5) {
			return "Capture latency must be in [ 0.33 .. 5 ] seconds interval";
		}
		if(pastWindow<0 || pastWindow>15) {
			return "Past window must be in [ 0 .. 15 ] seconds interval";
		}
		if(temperature<0f || temperature>1f) {
			return "Sampling temperature must be in [ 0 .. 1 ] interval";
		}

		return null;
	}

	internal const string registryKey="Capture";
	public void save()
	{
		using RegistryKey captureKey=(customKey??WhisperRegistry.key).CreateSubKey(registryKey,true);
		// The backend is stored as a byte value; load compares it the same way.
		captureKey.setDword("captureBackend",(byte)(selectedCaptureSource!.backend));
		captureKey.setString("captureEndpoint", selectedCaptureSource.endpoint);
		captureKey.setBool("qualityMode",m_qualityMode);
		// A missing language is saved as "en".
		captureKey.setLanguage(selectedLanguage?.id ?? "en");
		captureKey.setDouble("captureLatency",captureLatency);
		captureKey.setDouble("pastWindow",pastWindow);
		captureKey.setSingle("temperature",temperature);
	}
	public void load()
	{
		using RegistryKey? captureKey=(customKey??WhisperRegistry.key).OpenSubKey(registryKey,false);
		if(captureKey==null)
			return;

		if( captureKey.getDword("captureBackend") is int backend) {
			if( captureKey.getString("captureEndpoint") is string endpoint) {
				// A device matches only on both backend and endpoint; with no match the current
				// selection stays.
				CaptureSourceItem ?item=captureSources.FirstOrDefault(e=> (byte)(e.backend)==backend && e.endpoint==endpoint);
				if(item!=null)
					selectedCaptureSource=item;
			}
		}
		// Read as a DWORD: any non-zero value means quality mode.
		if(captureKey.getDword("qualityMode") is int mode) {
			m_qualityMode=mode!=0;
		}
		if(captureKey.getLanguage() is string langId) {
			LanguageItem? lang=languageItems.FirstOrDefault(e=>e.id==langId);
			if(lang!=null)
				selectedLanguage=lang;
		}
		if(captureKey.getDouble("captureLatency") is double latency) {
			captureLatency=latency;
		}
		if(captureKey.getDouble("pastWindow") is double before) {
			pastWindow=before;
		}
		if(captureKey.getSingle("temperature") is float temp) {
			temperature=temp;
		}
	}

	eLiveCaptureState m_state;
	public eLiveCaptureState state {
		get => m_state;
		set {
			m_state=value;
			NotifyOfPropertyChange(nameof(state));
		}
	}
}
