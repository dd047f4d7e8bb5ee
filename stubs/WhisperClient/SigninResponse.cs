// Stand-in for the licence server's sign-in response, with the fields the program reads.
namespace WhisperClient;

public struct SigninResponse
{
	public Guid session;
	public string displayName;
	public bool mailVerified;
	/// <summary>Payments go to the sandbox instead of real money</summary>
	public bool fakeMoney;

	/// <summary>Nonzero when the issued permanent licence can be moved to another computer</summary>
	public byte transferable;
	/// <summary>The LicenseType issued to this account</summary>
	public byte issued;
	/// <summary>Windows FILETIME of the issue: 100 ns ticks since 1601 UTC</summary>
	public ulong issuedTimestamp;
	/// <summary>Purchased licence types, bit n for LicenseType n</summary>
	public ulong available;
}
