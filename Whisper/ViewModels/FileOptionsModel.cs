/*
 * Loads and saves file transcription options in an Options subkey of an application registry key.
 * load starts from defaults(), which turns the voice activity bits on and word filters off. It
 * then overwrites each tactic flag, VAD threshold, retry count and word filters from stored
 * values. Thresholds are kept as byte DWORDs converted by GameChatOptions helpers, and the checked
 * casts throw OverflowException for stored values outside 0..255.
 */
using Microsoft.Win32;

namespace Whisper.ViewModels;

public static class FileOptionsModel {
    const string subkey = "Options";
    const string valLegacyMode = "legacyTranscribeTactic";
    const string vadSegments = "vadSegments";
    const string wordFilters = "wordFilters";
    const string vadThresholdSeek = "vadThresholdSeek";
    const string vadThresholdFilter = "vadThresholdFilter";
    internal const eTranscribeTactic voiceActivityBits = eTranscribeTactic.UseVoiceActivity | eTranscribeTactic.TemporalFallback;

    internal static InputFileOptions defaults() {
        var defaults = InputFileOptions.defaults();
        defaults.tactic |= voiceActivityBits;
        defaults.tactic &= ~eTranscribeTactic.WordFilters;
        return defaults;
    }

    public static InputFileOptions load(RegistryKey? appKey) {
        var options = defaults();
        using var key = appKey?.OpenSubKey(subkey, false);
        // A null application key or a missing subkey yields the defaults unchanged.
        if(key is null)
            return options;
        // The legacy flag is stored inverted and drives both UseVoiceActivity and
        // TemporalFallback. save writes it from UseVoiceActivity alone, so after a save and reload
        // TemporalFallback follows that bit.
        setTacticBits(ref options, voiceActivityBits, !RegistryExt.getBool(key, valLegacyMode));
        setTacticBits(ref options, eTranscribeTactic.VadSegments, RegistryExt.getBoolDefaultTrue(key, vadSegments));
        setTacticBits(ref options, eTranscribeTactic.WordFilters, RegistryExt.getBool(key, wordFilters));
        if(RegistryExt.getDword(key, vadThresholdSeek) is int threshold)
            options.voiceThresholdSeek = GameChatOptions.voiceThresholdFloat(checked((byte)threshold));
        if(RegistryExt.getDword(key, vadThresholdFilter) is int filterThreshold)
            options.voiceThresholdFilter = GameChatOptions.voiceThresholdFloat(checked((byte)filterThreshold));
        if(RegistryExt.getDword(key, "maxTemporalRetries") is int retries)
            options.maxTemporalRetries = checked((byte)retries);
        options.wordFilters = TokenFilterModel.load(key);
        return options;
    }

    internal static void save(this in InputFileOptions values, RegistryKey appKey) {
        using var key = appKey.CreateSubKey(subkey, true);
        key.setBool(valLegacyMode, !values.tacticFlag(eTranscribeTactic.UseVoiceActivity));
        key.setBoolDefaultTrue(vadSegments, values.tacticFlag(eTranscribeTactic.VadSegments));
        key.setBool(wordFilters, values.tacticFlag(eTranscribeTactic.WordFilters));
        key.setDword(vadThresholdSeek, GameChatOptions.voiceThresholdByte(values.voiceThresholdSeek));
        key.setDword(vadThresholdFilter, GameChatOptions.voiceThresholdByte(values.voiceThresholdFilter));
        key.setDword("maxTemporalRetries", values.maxTemporalRetries);
        TokenFilterModel.save(in values.wordFilters, key);
    }

    /// <summary>
    /// Example: with tactic = VadSegments, bit = WordFilters and val = false, only WordFilters is
    /// cleared and VadSegments stays set; val = true ORs the bit in.
    /// </summary>
    internal static void setTacticBits(ref InputFileOptions options, eTranscribeTactic bit, bool val) {
        if(val)
            options.tactic |= bit;
        else
            options.tactic &= ~bit;
    }
}
