namespace Whisper.ViewModels
{
	/// <summary>
	/// Top-left corner of a window in device-independent pixels, rounded to whole pixels.
	/// </summary>
	public readonly struct WindowPosition
	{
		public readonly int left, top;

		internal WindowPosition( int left, int top )
		{
			this.left = left;
			this.top = top;
		}

		/// <summary>
		/// Takes the restore bounds, so a minimized or maximized window gives its normal position.
		/// </summary>
		public WindowPosition( Window window )
		{
			Rect rc = window.RestoreBounds;
			left = (int)Math.Round( rc.Left );
			top = (int)Math.Round( rc.Top );
		}

		/// <summary>
		/// A position outside the desktop, such as one on a monitor since removed, is skipped and the
		/// window opens where it otherwise would.
		/// </summary>
		public void apply( Window window )
		{
			if( left < SystemParameters.VirtualScreenLeft || top < SystemParameters.VirtualScreenTop ||
				left >= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth ||
				top >= SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight )
				return;
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Left = left;
			window.Top = top;
		}
	}
}
