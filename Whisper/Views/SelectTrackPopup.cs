/*
 * Shows a modal dialog with a combo box of audio tracks and returns the chosen index, or -1 when
 * the dialog is cancelled or closed. When called from another thread, selectTrack runs the dialog
 * on the owner window's dispatcher thread and waits for the result. Once loaded, the combo box
 * widens itself to fit its longest track name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Whisper.Views
{
	public partial class SelectTrackPopup : Window
	{
		public SelectTrackPopup()
		{
			InitializeComponent();
		}

		private SelectTrackPopup(iAudioTrack[] tracks)
		{
			InitializeComponent();
			this.cbAudioTracks.ItemsSource = tracks;
			this.cbAudioTracks.SelectedIndex = 0;
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			this.selection = this.cbAudioTracks.SelectedIndex;
			this.DialogResult = true;
		}

		private void cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		internal static int selectTrack(iAudioTrack[] tracks, Window owner)
		{
			if(!owner.Dispatcher.CheckAccess())
			{
				Func<int> invocation = ()=>selectTrackDirect(tracks, owner);
				return owner.Dispatcher.Invoke(invocation);
			}
			return selectTrackDirect(tracks, owner);
		}

		internal static int selectTrackDirect(iAudioTrack[] tracks, Window owner)
		{
			SelectTrackPopup dialog = new SelectTrackPopup(tracks);
			dialog.Owner = owner;
			bool? result = dialog.ShowDialog();
			if(result.GetValueOrDefault())
			{
				return dialog.selection;
			}
			return -1;
		}

		private void cbAudioTracks_Loaded(object sender, RoutedEventArgs e)
		{
			ComboBox ctl = this.cbAudioTracks;
			// MinWidth is the widest item text plus 32 device-independent pixels; for example, a
			// widest name 120 wide gives a MinWidth of 152.
			double width = ViewUtils.maximumItemWidth(ctl, strings(ctl.ItemsSource));
			ctl.MinWidth = width + 32;
		}

		internal static IEnumerable<string> strings(System.Collections.IEnumerable source)
		{
			foreach(object x in source)
			{
				yield return x.ToString();
			}
		}

		private int selection = -1;
	}
}
