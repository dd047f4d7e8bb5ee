/*
 * Turns a chat state into an icon string for WPF bindings by indexing a static table of icon
 * characters. Other input and states past the table's end get a default icon.
 */
using System;
using System.Windows.Data;
using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// Converter for <see cref="MainWindowVM.chatState"/>.
	/// </summary>
	public sealed class ChatStatusToIconConverter : IValueConverter
	{
		private static readonly string defaultResult = ViewUtils.iconString(0xE739);

		private static readonly string[] icons =
		[
			ViewUtils.iconString(0xF781),
			ViewUtils.iconString(0xEC54),
			ViewUtils.iconString(0xEC55),
			ViewUtils.iconString(0xE1D6),
			ViewUtils.iconString(0xEC56),
			ViewUtils.iconString(0xE7BA),
		];

		private static string convert(eGameChatState state)
		{
			
			// States past the end of the table, such as index 6 with six icons, fall back to the
			// default icon.
			int index = (int)state;
			if (index < icons.Length)
				return icons[index];
			return defaultResult;
		}

		object? IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is eGameChatState state)
				return convert(state);
			return defaultResult;
		}

		object? IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
