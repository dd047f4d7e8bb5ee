using Whisper;

namespace Remoting;

/// <summary>
/// Remembers the e-mail of the last registration or sign-in, for the sign-in form.
/// </summary>
static class SaveLogin
{
	const string valueName = "licenceLogin";

	public static void save(string mail) =>
		WhisperRegistry.key.setString(valueName, mail);

	public static string? load() =>
		WhisperRegistry.key.getString(valueName);
}
