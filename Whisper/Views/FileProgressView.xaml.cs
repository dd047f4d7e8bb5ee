/*
 * Draws a file's transcription progress into a two-pixel-tall writable bitmap that is stretched
 * with nearest-neighbor scaling. A grid size change recreates the bitmap when its device-pixel
 * width differs, then redraws it. The current view model's updateRequested event also causes a
 * redraw, once a bitmap exists. Drawing is handed to the view model's renderBitmap, or the buffer
 * is zeroed when there is no view model or source.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// Renders a bitmap with the transcription progress of a file.
	/// </summary>
	public unsafe partial class FileProgressView
	{
		public FileProgressView()
		{
			InitializeComponent();
			RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
			setViewModel(DataContext as FileProgressVM);
			DataContextChanged += control_DataContextChanged;
		}

		private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) =>
			setViewModel(e.NewValue as FileProgressVM);

		private FileProgressVM? viewModel;

		private void setViewModel(FileProgressVM? vm)
		{
			if (ReferenceEquals(vm, viewModel))
				return;
			if (viewModel is not null)
				viewModel.updateRequested -= viewModel_update;
			viewModel = vm;
			if (vm is not null)
				vm.updateRequested += viewModel_update;
		}

		private void viewModel_update()
		{
			if (bitmap is not null)
				renderBitmap(bitmap);
		}

		private WriteableBitmap? bitmap;

		private int computePixelWidth(double wpf)
		{
			DpiScale dpi = VisualTreeHelper.GetDpi(this);
			// Converts device-independent units to physical pixels, so a width of 300 at 150%
			// scaling gives 450.
			return (int)Math.Round(wpf * dpi.DpiScaleX);
		}

		private void grid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			int newWidth = computePixelWidth(e.NewSize.Width);
			if (bitmap is null || bitmap.PixelWidth!=newWidth)
			{
				bitmap = new WriteableBitmap(newWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
				image.Source = bitmap;
			}

			renderBitmap(bitmap);
		}

		private const int pixelHeight = 2;
		private void renderBitmap(WriteableBitmap bitmap)
		{
			int width = bitmap.PixelWidth;
			bitmap.Lock();
			try
			{
				if (viewModel is not null && viewModel.hasSource)
				{
					viewModel.renderBitmap(bitmap.BackBuffer, width, bitmap.BackBufferStride);
				}
				else
				{
					// Stride is in bytes, so stride times two rows divided by 4 counts the 32-bit
					// Pbgra32 pixels to clear to transparent.
					Span<uint> pixels = new(bitmap.BackBuffer.ToPointer(), bitmap.BackBufferStride * pixelHeight / 4);
					pixels.Clear();
				}
			}
			finally
			{
				var rect = new Int32Rect(0, 0, width, pixelHeight);
				bitmap.AddDirtyRect(rect);
				bitmap.Unlock();
			}
		}
	}
}
