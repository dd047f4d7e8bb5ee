using Microsoft.Win32;

namespace Whisper
{
/// <summary>
/// The application's registry key, HKEY_CURRENT_USER\Software\Speech to Text, created on first use.
/// </summary>
public static class WhisperRegistry
{
	const string subkey = @"Software\Speech to Text";

	public static RegistryKey key { get; } = Registry.CurrentUser.CreateSubKey( subkey, true );

	/// <summary>
	/// Opens the subkey for writing, creating it when absent; the caller disposes it.
	/// </summary>
	public static RegistryKey createSubKey( string name ) => key.CreateSubKey( name, true );

	/// <summary>
	/// Opens the subkey read-only, or returns null when it doesn't exist.
	/// </summary>
	public static RegistryKey? openSubKey( string name ) => key.OpenSubKey( name, false );
}
}
