/*
 * Code-behind whose click handler takes the clicked element's CaptureOptionsVM and resets its live
 * filters, doing nothing when either is missing.
 */
using System.Windows;

using Whisper.ViewModels;

namespace Whisper.Views
{
	public partial class CaptureOptionsView
	{
		public CaptureOptionsView()
		{
			InitializeComponent();
		}

		private void resetTokenFilters_click(object sender, RoutedEventArgs e)
		{
			((sender as FrameworkElement)?.DataContext as CaptureOptionsVM)?
				.liveFilters?
				.reset();
		}
	}
}
