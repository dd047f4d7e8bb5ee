using Microsoft.Win32;

namespace Whisper
{
/// <summary>
/// Lets the user choose a folder, with the system's folder dialog.
/// </summary>
public sealed class FolderPicker
{
	/// <summary>
	/// Full path of the chosen folder, once ShowDialog returned true.
	/// </summary>
	public string? ResultPath { get; private set; }

	/// <summary>
	/// True when a folder was chosen, false when cancelled; a failing dialog throws.
	/// </summary>
	public bool? ShowDialog( Window owner, bool throwOnError )
	{
		var dialog = new OpenFolderDialog();
		if( dialog.ShowDialog( owner ) != true )
			return false;
		ResultPath = dialog.FolderName;
		return true;
	}
}
}
