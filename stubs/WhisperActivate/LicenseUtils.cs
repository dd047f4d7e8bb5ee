// Stand-in for the vendor's licence validation and licence store: it refuses every licence.
namespace WhisperActivate;

static class LicenseUtils
{
	static Exception refused() => new InvalidOperationException("The licence was refused.");

	public static void validateLicense(byte[] licence) => throw refused();

	/// <summary>userLicense picks the per-user store over the machine-wide one.</summary>
	public static void saveLicense(bool userLicense, byte[] licence) => throw refused();
}
