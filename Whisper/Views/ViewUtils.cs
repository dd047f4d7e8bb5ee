/*
 * View helpers that format a byte on a 0–255 scale as a percentage, measure the widest string a
 * control would render, and build a string from a Unicode code point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Whisper.Views
{
	public static class ViewUtils
	{
		public static string formatPercentage(byte val)
		{
			float fval = val;
			fval = fval * 1/255f * 100;
			// Example: 200 maps to 78.43 and shows as "78%"; 20 maps to 7.84 and shows as "7.8%",
			// keeping one decimal for values up to 25.
			if(val>25)
			{
				int w = (int)Math.Round(fval);
				return string.Format("{0}%", w);
			} else
			{
				return string.Format("{0:F1}%", fval);
			}
		}

		public static double maximumItemWidth(Control control, IEnumerable<string> items)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			Typeface typeface = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);
			double fontSize = control.FontSize;
			double dpi = VisualTreeHelper.GetDpi(control).PixelsPerDip;
			double maxWidth = 0;

			foreach(string item in items)
			{
				FormattedText text = new FormattedText(item, culture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, dpi);
				maxWidth = Math.Max(maxWidth, text.Width);
			}
			return maxWidth;
		}

		public static string iconString(uint symbol)
		{
			if(symbol <= 0xFFFF)
			{
				return new string((char)symbol,1);
			}
			// Code points above 0xFFFF become a UTF-16 surrogate pair; for example, 0x1F600 gives
			// 0xD83D and 0xDE00.
			uint val = symbol - 0x10000U;
			char hs = (char)(0xD800 + (val >> 10));
			char ld = (char)(0xDC00 + (val & 1023));
			return new string(new char[]{hs, ld});
		}
	}
}
