/*
 * Turns any non-null binding value into Visible. Null becomes Collapsed, or Hidden when hide is
 * set so the layout space stays reserved. Converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Whisper.Views;

public sealed class ObjectToVisibilityConverter : IValueConverter
{
    public bool hide
    {
        get;
        set;
    }

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null) {
            return Visibility.Visible;
        }
        if (hide) {
            return Visibility.Hidden;
        }
        return Visibility.Collapsed;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
