/*
 * Looks once, at construction, for ModelDownloader.exe next to the executing assembly; visible
 * collapses when the file is absent. launch checks the file again and starts it, adding
 * /MousePointer unless ignoreCursor is set.
 */
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Whisper.ViewModels;

public sealed class DownloaderVM {
    readonly string? exe;
    public Visibility visible => exe == null ? Visibility.Collapsed : Visibility.Visible;

    public DownloaderVM() { exe = findBinary(); }

    static string? findBinary() {
        string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "ModelDownloader.exe");
        return File.Exists(path) ? path : null;
    }

    public void launch(bool ignoreCursor) {
        if(exe == null || !File.Exists(exe))
            return;
        var start = ignoreCursor ? new ProcessStartInfo(exe) : new(exe, "/MousePointer");
        start.WindowStyle = ProcessWindowStyle.Normal;
        start.UseShellExecute = false;
        // Disposing only releases the Process handle; the started program keeps running.
        using var process = Process.Start(start);
    }
}
