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

		public void apply( Window window )
		{
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Left = left;
			window.Top = top;
		}
	}
}
