/*
 * Kinds of licence, stored in one byte; zero names no kind.
 */
namespace Whisper.Licensing;

public enum LicenseType : byte
{
	TimeLimited = 1,
	NonCommercial = 2,
	Desktop = 3,
	Basic = 4,
	Developer = 5,
}
