using System;
using System.Globalization;
using System.Windows.Data;
using static Net4Compat;

namespace Whisper.Views;

/// <summary>
/// Translates the float 0..1 utilisation reading into a textual label.
/// Readings below 1% render as "Idle", everything else as a percentage.
/// </summary>
public sealed class GpuUsageTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        float val_f;
        if (value is float) {
            val_f = (float)value;
        } else {
            return string.Empty;
        }
        // Scale to percent and clamp, so a reading of 1.3 still shows as 100%.
        val_f = clamp(val_f * 100f, 0f, 100f);
        if (val_f >= 1f) {
            // Values from 99.5 upwards would round to "100.0%" under F1, so they show as plain
            // "100%" instead.
            if (val_f < 99.5f) {
                return string.Format("{0:F1}%", val_f);
            }
            return "100%";
        }
        // Covers readings under 1%, so 0.004 shows "Idle" rather than "0.4%".
        return "Idle";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
