/*
 * Keeps the Live Captions view prefs in memory, read once in the constructor from the LiveSegments
 * registry subkey. On save, only values that differ from the current ones are written.
 */
using Microsoft.Win32;

namespace Whisper.ViewModels {
/// <summary> Simple `iLiveSegmentPrefs` implementation for Live Captions window. </summary>
internal sealed class LiveSegmentPrefs : iLiveSegmentPrefs {
    private const string subkey = "LiveSegments";

    SegmentViewPrefs iLiveSegmentPrefs.load() => this.current;
    void iLiveSegmentPrefs.save(in SegmentViewPrefs viewPrefs) {
        // Unchanged prefs skip the registry entirely.
        if (viewPrefs == current)
            return;

        using RegistryKey key = WhisperRegistry.createSubKey(subkey);
        if (viewPrefs.wordHighlight != this.current.wordHighlight) {
            // The highlight mode is stored as a dword of its byte value.
            key.setDword(highlight, (byte)viewPrefs.wordHighlight);
        }
        if (viewPrefs.showFilteredOut != this.current.showFilteredOut) {
            key.setBool(filtered, viewPrefs.showFilteredOut);
        }

        this.current = viewPrefs;
    }

    public LiveSegmentPrefs() {
        this.current = default;
        using RegistryKey key = WhisperRegistry.openSubKey(subkey);
        // Without the subkey, the default prefs stay.
        if (key == null)
            return;

        //
        // Retrieve saved options.
        //
        var h = current.wordHighlight;
        bool f = current.showFilteredOut;

        // A missing or unreadable value keeps the default highlight.
        if (key.getEnum<eWordHighlight>(highlight) is eWordHighlight saved)
            h = saved;

        if (key.getBool(filtered)) // doesn't overwrite default value unless true.
            f = true;

        this.current = new(h, f);
    }
    #region Registry key names
    private const string highlight = "highlight",
                         filtered  = "filtered";
    #endregion

    SegmentViewPrefs current;
}
}
