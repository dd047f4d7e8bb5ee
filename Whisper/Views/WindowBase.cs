/*
 * Base window that applies the application-wide "windowStyle" resource to each derived window when
 * it is constructed.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Whisper.Views
{
	public abstract class WindowBase : Window
	{
		public WindowBase()
		{
			this.Style = (Style)Application.Current.FindResource("windowStyle");
		}
	}
}
