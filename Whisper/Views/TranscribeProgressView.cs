/*
 * Draws transcription progress as three star-sized grid columns for completed work, work pending
 * beyond completed, and the remainder. The columns are recomputed each time the progress
 * dependency property changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Whisper.ViewModels;

namespace Whisper.Views
{
	public partial class TranscribeProgressView : UserControl
	{
		public TranscribeProgressView()
		{
			InitializeComponent();
		}

		public TranscribeProgress progress
		{
			get
			{
				return (TranscribeProgress)GetValue(progressProperty);
			}
			set
			{
				SetValue(progressProperty, value);
			}
		}

		/// <summary>
		/// Defaults to TranscribeProgress.empty; the static callback forwards only values that are
		/// TranscribeProgress to the instance method.
		/// </summary>
		public static readonly DependencyProperty progressProperty = DependencyProperty.Register("progress", typeof(TranscribeProgress), typeof(TranscribeProgressView),
			new PropertyMetadata(TranscribeProgress.empty, onProgressChanged));

		private static void onProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(d is TranscribeProgressView ctl && e.NewValue is TranscribeProgress progress)
			{
				ctl.onProgressChanged(progress);
			}
		}

		private void onProgressChanged(TranscribeProgress newProgress)
		{
			this.colCompleted.Width = new GridLength(newProgress.completed, GridUnitType.Star);

			// Example: completed 0.3 and pending 0.5 give widths 0.3, 0.2 and 0.5; a pending value
			// below completed makes the middle column zero.
			double pending = Math.Max(newProgress.pending - newProgress.completed, 0);
			this.colPending.Width = new GridLength(pending, GridUnitType.Star);

			double left = 1 - (newProgress.completed + pending);
			this.colLeft.Width = new GridLength(left, GridUnitType.Star);
		}
	}
}
