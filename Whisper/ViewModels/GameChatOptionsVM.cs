/*
 * Edits live chat capture settings: capture device, language, translation, voice detection
 * threshold, duration and silence limits, and word filters. Values load from and save to a
 * ChatOptions subkey of the custom key when one is given, otherwise of WhisperRegistry.key.
 * Durations are seconds in the properties, whole milliseconds as DWORDs in the registry, and
 * ushort milliseconds in the options that result builds. result runs validate first and throws
 * ArgumentException with its message on invalid input.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using ComLight;

namespace Whisper.ViewModels;

public sealed class GameChatOptionsVM : PropertyChangedBase {
    readonly iWhisperTranscribe whisper;
    readonly bool multilingual;
    readonly RegistryKey? customKey;
    readonly LiveTokensFilterSource filterSource;
    public CaptureSourceItem[] captureSources { get; private set; } = Array.Empty<CaptureSourceItem>();
    public CaptureSourceItem? selectedCaptureSource { get; set; }
    internal const string registryKey = "ChatOptions";
    internal const string valCaptureBackend = "captureBackend";
    internal const string valCaptureEndpoint = "captureEndpoint";
    const string valUseFilters = "useFilters";
    const string valVadThreshold = "voiceDetectionThreshold";
    const string valMinDuration = "minimumDuration";
    const string valMaxDuration = "maximumDuration";
    const string valPastBuffer = "pastBuffer";
    const string valMaxStartSilence = "maxStartSilence";
    const string valMaxMidSilence = "maxMidSilence";
    bool m_useFilters = true;

    public GameChatOptionsVM(iWhisperTranscribe whisper, RegistryKey? customKey = null) {
        this.whisper = whisper;
        this.customKey = customKey;
        captureSources = TranscribeExtensions.captureSources(whisper);
        // The default device is one with the Communications role, or else the first listed. With
        // no devices it stays null, which validate reports.
        selectedCaptureSource = captureSources.FirstOrDefault(i => i.role.HasFlag(CaptureDeviceRole.Communications)) ?? captureSources.FirstOrDefault();

        multilingual = whisper.getModelVersion().multilingual;
        languageItems = LanguageItem.supportedLanguages(whisper);
        selectedLanguage = languageItems.FirstOrDefault(i => i.id == "en");

        filterSource = new LiveTokensFilterSource(registryKey, customKey);
        var currentFilters = filterSource.getFilters();
        liveFilters = new LiveTokensFilterVM(currentFilters);

        // load matches saved values against captureSources and languageItems, so both must be
        // filled before this call.
        load();
        updatedLanguage(selectedLanguage);
    }

    /// <summary>
    /// Keeps the current device when its endpoint is still listed, otherwise falls back to a
    /// Communications device, then to the first one. When the new list is empty, the previous
    /// selection is left as it was.
    /// </summary>
    public void refreshSources() {
        captureSources = TranscribeExtensions.captureSources(whisper);
        if(captureSources.Length > 0) {
            string? sel = selectedCaptureSource?.endpoint;
            if(sel != null)
                selectedCaptureSource = captureSources.FirstOrDefault(i => i.endpoint == sel);
            selectedCaptureSource ??= captureSources.FirstOrDefault(i => i.role.HasFlag(CaptureDeviceRole.Communications));
            selectedCaptureSource ??= captureSources.First();
        }
        NotifyOfPropertyChange(nameof(captureSources));
        NotifyOfPropertyChange(nameof(selectedCaptureSource));
    }

    public LanguageItem[] languageItems { get; }
    public LanguageItem? selectedLanguage {
        get { return m_selectedLanguage; }
        set {
            m_selectedLanguage = value;
            updatedLanguage(value);
        }
    }
    LanguageItem? m_selectedLanguage;

    /// <summary>
    /// Translation is enabled for any language other than English, including no selection: a null
    /// item gives null != "en", which is true. The notification fires only on an actual change.
    /// </summary>
    void updatedLanguage(LanguageItem? item) {
        bool value = item?.id != "en";
        if(translateEnabled != value) {
            translateEnabled = value;
            NotifyOfPropertyChange(nameof(translateEnabled));
        }
    }

    public Visibility visTranslate => multilingual ? Visibility.Visible : Visibility.Collapsed;
    public bool translateEnabled { get; private set; }
    public bool translateChecked { get; set; }

    public float voiceDetectionThreshold { get; set; } = 0.5f;
    public double minimumDuration { get; set; } = 2;
    public double maximumDuration { get; set; } = 15;
    public double pastBuffer { get; set; } = 0.5;
    public double maxStartSilence { get; set; } = 1;
    public double maxMidSilence { get; set; } = 1.5;

    public bool useFilters {
        get { return m_useFilters; }
        set {
            m_useFilters = value;
            NotifyOfPropertyChange(nameof(useFilters));
        }
    }

    public LiveTokensFilterVM liveFilters { get; }

    /// <summary>
    /// Each stored value is optional, and a missing one keeps the current property value. Durations
    /// are stored in milliseconds, so 1500 loads as 1.5 seconds.
    /// </summary>
    public void load() {
        using var key = (customKey ?? WhisperRegistry.key).OpenSubKey(registryKey, false);
        if(key is null)
            return;
        if(key.getDword(valCaptureBackend) is int backend) {
            var endpoint = key.getString(valCaptureEndpoint);
            if(endpoint != null) {
                // A saved device is restored only when both its backend and its endpoint match a
                // current source.
                var match = captureSources.FirstOrDefault(e => (byte)e.backend == backend && e.endpoint == endpoint);
                if(match != null)
                    selectedCaptureSource = match;
            }
        }
        if(key.getLanguage() is string lang) {
            var match = languageItems.FirstOrDefault(e => e.id == lang);
            if(match != null)
                selectedLanguage = match;
        }
        // A stored translate flag is ignored for models that are not multilingual.
        if(multilingual && key.getBool("translate"))
            translateChecked = true;

        if(key.getDword(valVadThreshold) is int vadp)
            voiceDetectionThreshold = GameChatOptions.voiceThresholdFloat(checked((byte)vadp));
        if(key.getDword(valMinDuration) is int minDur)
            minimumDuration = minDur / 1000.0;
        if(key.getDword(valMaxDuration) is int maxDur)
            maximumDuration = maxDur / 1000.0;
        if(key.getDword(valPastBuffer) is int pastBuf)
            pastBuffer = pastBuf / 1000.0;
        if(key.getDword(valMaxStartSilence) is int maxStartSil)
            maxStartSilence = maxStartSil / 1000.0;
        if(key.getDword(valMaxMidSilence) is int maxMidSil)
            maxMidSilence = maxMidSil / 1000.0;
        if(key.getDword(valUseFilters) is int useFltrs)
            m_useFilters = (useFltrs != 0);
    }

    public void save() {
        using var key = (customKey ?? WhisperRegistry.key).CreateSubKey(registryKey, true);
        key.setDword(valCaptureBackend, (byte)selectedCaptureSource.backend);
        key.setString(valCaptureEndpoint, selectedCaptureSource.endpoint);
        key.setLanguage(selectedLanguage?.id ?? "en");
        key.setBool("translate", multilingual && translateChecked);

        key.setDword(valCaptureBackend, (byte)selectedCaptureSource.backend);

        // Rounds to whole milliseconds, for example 1.5 s to 1500 and 0.0004 s to 0. The checked
        // cast throws OverflowException if the value does not fit in an int.
        void saveMilliseconds(string name, double seconds) {
            double rounded = Math.Round(seconds * 1000.0);
            key.setDword(name, checked((int)rounded));
        }
        saveMilliseconds(valMinDuration, minimumDuration);
        saveMilliseconds(valMaxDuration, maximumDuration);
        saveMilliseconds(valPastBuffer, pastBuffer);
        saveMilliseconds(valMaxStartSilence, maxStartSilence);
        saveMilliseconds(valMaxMidSilence, maxMidSilence);

        key.setDword(valVadThreshold, GameChatOptions.voiceThresholdByte(voiceDetectionThreshold));
        key.setDword(valUseFilters, (useFilters ? 1 : 0));
        var updatedFilters = liveFilters.getFilters();
        // Filters are persisted through filterSource, which was constructed from the same subkey
        // name and custom key.
        filterSource.save(in updatedFilters);
    }

    /// <summary>
    /// Returns the message of the first failed check in this order, or null when all pass. Range
    /// checks are inclusive, and maximumDuration is checked against minimumDuration as well as
    /// against the 29 second cap.
    /// </summary>
    public string? validate() {
        if((captureSources?.Length ?? 0) <= 0)
            return "This computer doesn't have any microphones";
        if(selectedCaptureSource == null)
            return "Please select audio capture device";
        if(voiceDetectionThreshold < 0f || voiceDetectionThreshold > 1f)
            return "Voicer activity detection threshold should be in [ 0 .. 1 ] interval";
        if(minimumDuration < 1.0 || minimumDuration > 5.0)
            return "Minimum audio duration should be in [ 1 .. 5 ] seconds interval";
        if(maximumDuration < minimumDuration || maximumDuration > 29.0)
            return "Maximum audio duration should be ≥ minimum duration, and ≤ 29 seconds";
        if(pastBuffer < 0.0 || pastBuffer > 15.0)
            return "Past buffer should be in [ 0 .. 15 ] seconds interval";
        if(maxStartSilence < 0.0 || maxStartSilence > 5.0)
            return "Maximum start silence should be in [ 0 .. 5 ] seconds interval";
        if(maxMidSilence < 0.0 || maxMidSilence > 2.0)
            return "Maximum silence should be in [ 0 .. 2 ] seconds interval";
        return null;
    }

    public GameChatOptions result(bool forProductionUse) {
        // After validate, the largest value is 29 s, or 29000 ms, below the ushort limit of 65535,
        // so this checked cast cannot overflow for validated input.
        ushort milliseconds(double seconds) => checked((ushort)(int)Math.Round(seconds * 1000.0));

        if(validate() is string error)
            throw new ArgumentException(error);
        var options = new sGameChatOptions();
        options.deviceBackend = selectedCaptureSource!.backend;
        options.deviceEndpoint = selectedCaptureSource!.endpoint;
        // With no selected language, the id passed to LanguageID is null.
        options.language = new LanguageID(selectedLanguage?.id);
        if(multilingual && translateChecked)
            options.flags |= GameChatFlags.Translate;
        options.voiceDetectionThreshold = voiceDetectionThreshold;
        options.minDuration = milliseconds(minimumDuration);
        options.maxDuration = milliseconds(maximumDuration);
        options.pastBuffer = milliseconds(pastBuffer);
        options.maxStartSilence = milliseconds(maxStartSilence);
        options.maxMidSilence = milliseconds(maxMidSilence);
        // Filter tokens are copied into the options only when filtering is on.
        if(useFilters) {
            options.flags |= GameChatFlags.FilterWords;
            options.tokensFilters = liveFilters.getFilters();
        }
        // Production use adds DeliverTextOnly on top of the other flags.
        if(forProductionUse)
            options.flags |= GameChatFlags.DeliverTextOnly;

        return new GameChatOptions(options, null);
    }
}
