using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Whisper.Views;

/// <summary>
/// Picks a <see cref="Brush"/> for a GPU utilisation reading in the 0..1 range:
/// transparent below the activity threshold, then the low, medium or high brush,
/// switching at 70% and 90%.
/// </summary>
public sealed class GpuUsageBrushConverter : IValueConverter
{
    /// <summary>
    /// Readings below half a percent count as no activity and get no colour at all.
    /// </summary>
    private const float thresholdLow = 0.005f;
    private const float thresholdMedium = 0.7f;
    private const float thresholdHigh = 0.9f;

    public Brush low { get; set; } = Brushes.Transparent;
    public Brush medium { get; set; } = Brushes.Transparent;
    public Brush high { get; set; } = Brushes.Transparent;


    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        float val_f;
        // Anything that is not a boxed float, including null or a double, shows nothing.
        if (value is float) {
            val_f = (float)value;
        } else {
            return Brushes.Transparent;
        }
        // Each band is half-open, so exactly 0.7 picks medium and exactly 0.9 picks high.
        if (val_f < thresholdLow) {
            return Brushes.Transparent;
        }
        if (val_f < thresholdMedium) {
            return low;
        }
        if (val_f < thresholdHigh) {
            return medium;
        }
        return high;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
