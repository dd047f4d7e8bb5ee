/*
 * Shows a modeless options window bound to a TranscribeOptionsVM and exposes it to callers through
 * iOptionsWindow. The window restores its saved position on SourceInitialized and stores it while
 * closing. OK and saveCurrent call the view model's close(true) before closing. Cancel and Dispose
 * call close(false), and the Closed event also calls close(false). Losing activation pushes a
 * focused text box's pending text into its binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using ComLight;
using Whisper.ViewModels;
using System.ComponentModel;

namespace Whisper.Views
{
	public partial class TranscribeOptionsPopup : WindowBase, iOptionsWindow, IDisposable
	{
		public TranscribeOptionsPopup()
		{
			InitializeComponent();
		}

		private TranscribeOptionsPopup(TranscribeOptionsVM vm, Window owner)
		{
			InitializeComponent();
			DataContext = vm;
			Owner = owner;

			Closed += popup_Closed;
			Closing += popup_Closing;
			SourceInitialized += popup_SourceInitialized;
			Deactivated += popup_Deactivated;
		}

		private void popup_SourceInitialized(object? sender, EventArgs e)
		{
			WindowPosition? pos = (DataContext as TranscribeOptionsVM)?.loadWindowPosition();
			if(pos!=null)
			{
				pos.Value.apply(this);
			}
		}

		private void popup_Closing(object? sender, CancelEventArgs e)
		{
			WindowPosition pos = new WindowPosition(this);
			(DataContext as TranscribeOptionsVM)?.saveWindowPosition(pos);
		}

		private void popup_Closed(object? sender, EventArgs e)
		{
			(DataContext as TranscribeOptionsVM)?.close(false);
		}

		/// <summary>
		/// Returns right after Show without waiting; the caller keeps the returned iOptionsWindow
		/// to query, save or dispose the open window.
		/// </summary>
		public static iOptionsWindow showDialog(Window ownerWindow, RegistryKey appKey, iOptionsOwner owner)
		{
			TranscribeOptionsVM vm = new TranscribeOptionsVM(appKey, owner);
			TranscribeOptionsPopup window = new TranscribeOptionsPopup(vm, ownerWindow);
			window.ShowActivated = true;
			window.Show();
			return window;
		}

		/// <summary>
		/// Casts DataContext directly, so it throws if the context is not a TranscribeOptionsVM,
		/// unlike the event handlers that use as.
		/// </summary>
		private TranscribeOptionsVM viewModel
		{
			get
			{
				return (TranscribeOptionsVM)DataContext;
			}
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				viewModel.close(true);
				this.Close();
			}
			catch(Exception ex)
			{
				string msg = ex.Message.Trim();
				msg = "Unable to save the preferences\n" + msg;
				MessageBox.Show(this.Owner, msg, "", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void cancel_Click(object sender, RoutedEventArgs e)
		{
			viewModel.close(false);
			this.Close();
		}

		private void reset_Click(object sender, RoutedEventArgs e)
		{
			viewModel.reset();
		}

		OptionsModel iOptionsWindow.currentOptions
		{
			get
			{
				return viewModel.currentOptions();
			}
		}

		bool iOptionsWindow.changedMade
		{
			get
			{
				return viewModel.changedMade();
			}
		}

		void iOptionsWindow.saveCurrent()
		{
			viewModel.close(true);
			this.Close();
		}

		void iOptionsWindow.bringToFront()
		{
			this.Activate();
		}

		void IDisposable.Dispose()
		{
			viewModel.close(false);
			this.Close();
		}

		private void popup_Deactivated(object sender, EventArgs e)
		{
			if(!(Keyboard.FocusedElement is TextBox txt))
			{
				return;
			}
			// expr is null when the focused TextBox's Text property has no binding, and then
			// nothing is updated.
			var expr = txt.GetBindingExpression(TextBox.TextProperty);
			expr?.UpdateSource();
		}

		private void resetWordFilters_click(object sender, RoutedEventArgs e)
		{
			TranscribeOptionsVM dataContext = (TranscribeOptionsVM)this.DataContext;
			dataContext.wordFiltersVM.reset();
		}
	}
}
