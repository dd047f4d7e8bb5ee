using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Whisper.ViewModels;

namespace Whisper.Views;

/// <summary>
/// Converts <see cref="eLiveIndicatorStatus"/> to the corresponding
/// brush. The colour for each state is exposed as a property so the
/// indicator can be restyled per context.
/// </summary>
public sealed class LiveIndicatorBrushConverter : IValueConverter
{
    /// <summary>Brush used when the live indicator is inactive.</summary>
    public Brush IdleBrush { get; set; } = Brushes.DarkGray;
    /// <summary>Brush used for the first "live" blink phase.</summary>
    public Brush Blink1Brush { get; set; } = Brushes.GreenYellow;
    /// <summary>Brush used for the second "live" blink phase.</summary>
    public Brush Blink2Brush { get; set; } = Brushes.YellowGreen;

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value of another type, such as null before binding, shows the idle brush.
        if (value is eLiveIndicatorStatus) {
            switch ((eLiveIndicatorStatus)value) {
                case eLiveIndicatorStatus.Blink1:
                    return Blink1Brush;
                case eLiveIndicatorStatus.Blink2:
                    return Blink2Brush;
                case eLiveIndicatorStatus.Idle:
                // Unknown enum values fall back to idle rather than throwing.
                default:
                    return IdleBrush;
            }
        } else {
            return IdleBrush;
        }
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
