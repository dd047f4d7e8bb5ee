using System.Collections.Generic;
using System.Windows.Media;

namespace Whisper.Views;

/// <summary>
/// Cache mapping a probability colour (packed 0x00RRGGBB, see <see cref="ColourInterpolator"/>)
/// to a frozen <see cref="Brush"/>, so the same colour reuses one brush instance.
/// </summary>
internal static class ProbabilityBrushes
{
    // Keyed by the packed 0x00RRGGBB colour. Returned brushes are frozen and shared.
    private static readonly Dictionary<uint, Brush> dict = new();

    /// <summary>Acquire a brush whose colour corresponds to <paramref name="prob"/>.</summary>
    public static Brush brush(float prob)
    {
        // Probabilities that map to the same colour share a cache entry, so the cache holds at
        // most one brush per distinct colour.
        uint rgb = ColourInterpolator.colour(prob);
        if (dict.TryGetValue(rgb, out Brush brush)) {
            return brush;
        }
        byte r = (byte)((rgb >> 16) & 0xFF);
        byte g = (byte)((rgb >> 8) & 0xFF);
        byte b = (byte)(rgb & 0xFF);
        var raw = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Frozen brushes cannot change, so one instance can be shared by every caller.
        raw.Freeze();
        dict[rgb] = raw;
        return raw;
    }

    /// <summary>
    /// Equivalent of <see cref="brush"/> for a probability scaled to 0..255.
    /// </summary>
    public static Brush percentage(byte val)
    {
        // Maps 0..255 to 0..1, so 255 becomes 1.0 and 128 becomes about 0.502.
        return brush((1f / 255f) * val);
    }
}
