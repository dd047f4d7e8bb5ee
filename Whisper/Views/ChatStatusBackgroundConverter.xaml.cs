/*
 * Maps a chat state enum value to a solid background brush for WPF bindings. The brushes sit in an
 * array indexed by the enum's integer value, and the six settable properties let markup replace
 * single entries. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// Converter for <see cref="MainWindowVM.chatState"/>.
	/// </summary>
	public sealed class ChatStatusBackgroundConverter : IValueConverter
	{
		/// <summary>
		/// Splits a 0xRRGGBB value into bytes; for 0xCCEEDD the shifts give r=0xCC, g=0xEE, b=0xDD,
		/// with alpha fixed at fully opaque.
		/// </summary>
		private static Brush brush(int rgb)
		{
			byte r = (byte)(rgb >> 16);
			byte g = (byte)(rgb >>  8);
			byte b = (byte)(rgb      );  
			return new SolidColorBrush(Color.FromArgb(255, r, g, b));
		}

		/// <summary>
		/// Lookups cast the enum to int, so this order must follow the enum's numeric values, as
		/// the properties below assume.
		/// </summary>
		private readonly Brush[] brushes =
		[
			brush(0xCCCCCC), // noSession
			brush(0xCCEEDD), // idle
			brush(0x99FFAA), // waitingVoice
			brush(0x22FF55), // recording
			brush(0x88FF33), // transcribing
			brush(0xFFCC66), // failed
		];

		public Brush noSession
		{
			get => brushes[(int)eGameChatState.NoSession];
			set => brushes[(int)eGameChatState.NoSession] = value;
		}
		public Brush idle
		{
			get => brushes[(int)eGameChatState.Idle];
			set => brushes[(int)eGameChatState.Idle] = value;
		}
		public Brush waitingVoice
		{
			get => brushes[(int)eGameChatState.WaitingForVoice];
			set => brushes[(int)eGameChatState.WaitingForVoice] = value;
		}
		public Brush recording
		{
			get => brushes[(int)eGameChatState.Recording];
			set => brushes[(int)eGameChatState.Recording] = value;
		}
		public Brush transcribing
		{
			get => brushes[(int)eGameChatState.Transcribing];
			set => brushes[(int)eGameChatState.Transcribing] = value;
		}
		public Brush failed
		{
			get => brushes[(int)eGameChatState.Failed];
			set => brushes[(int)eGameChatState.Failed] = value;
		}

		object? IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Input that is not a chat state, including null, yields null instead of a brush.
			if (value is eGameChatState state)
				return brushes[(int)state];
			return null;
		}

		object? IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
