using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Media.Animation;

using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// With <see cref="GpuComputePrefsVM.savePreferences"/>, OK puts all <see cref="DeviceVM.savePreference"/>
	/// values into <see cref="GpuComputePrefsVM.devicePreferences"/> and saves it into the user settings file,
	/// or Cancel to discard changes.
	/// </summary>
	public partial class GpuComputePrefsPopup : WindowBase
	{
		public GpuComputePrefsPopup()
		{
			InitializeComponent();
		}


		private void ok_click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as GpuComputePrefsVM;
			// Closes with true only when saving succeeds; a missing view model counts as a
			// failure.
			DialogResult = vm?.savePreferences() ?? false;
		}

		private void cancel_click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Resets the view model only; the window stays open until OK or Cancel.
		/// </summary>
		private void reset_click(object sender, RoutedEventArgs e)
		{
			(DataContext as GpuComputePrefsVM)?.reset();
		}
	}
}
