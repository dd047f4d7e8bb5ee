using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// Icons for <see cref="eGameChatTextStatus"/> displayed in the main window's toast notifications.
	/// </summary>
	public static class GameChatToastIcons
	{
		/// <summary>
		/// Indexed by eGameChatTextStatus value; the order must follow that enum.
		/// </summary>
		private static readonly string[] statusIcons =
		[
			ViewUtils.iconString(0xF87B),
			ViewUtils.iconString(0xE74F),
			ViewUtils.iconString(0xE8CE),
			ViewUtils.iconString(0xE783),
		];

		public static string getIcon(this eGameChatTextStatus status)
		{
			int i = (int)status;
			// No range check, so a status past the table throws.
			return statusIcons[i];
		}

		public static readonly string pasteIcon = ViewUtils.iconString(0xE77F);
	}
}
