namespace Whisper
{
public static partial class Startup
{
	/// <summary>
	/// SHA-512 of the released Whisper.amd64.dll. This repository doesn't hold that library, so the
	/// value is all zero: no file matches it, and start-up stops at checkNativeLibrary.
	/// </summary>
	static readonly byte[] nativeLibraryHash = new byte[64];
}
}
