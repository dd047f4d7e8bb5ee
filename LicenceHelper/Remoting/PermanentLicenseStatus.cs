namespace Remoting;

enum ePermanentState : byte
{
	/// <summary>No permanent licence issued, and none purchased</summary>
	PurchaseRequired,
	/// <summary>Exactly one licence type purchased</summary>
	Available,
	/// <summary>A permanent licence was issued</summary>
	Issued,
	/// <summary>Several licence types purchased</summary>
	Complicated,
}

readonly partial struct PermanentLicenseStatus
{
	/// <summary>
	/// Bit position by the top 6 bits of (1UL &lt;&lt; k) * 0x03F79D71B4CB0A89, for singleBitIndex.
	/// </summary>
	static readonly byte[] deBruijnIndex64 = {
		 0,  1, 48,  2, 57, 49, 28,  3, 61, 58, 50, 42, 38, 29, 17,  4,
		62, 55, 59, 36, 53, 51, 43, 22, 45, 39, 33, 30, 24, 18, 12,  5,
		63, 47, 56, 27, 60, 41, 37, 16, 54, 35, 52, 21, 44, 32, 23, 11,
		46, 26, 40, 15, 34, 20, 31, 10, 25, 14, 19,  9, 13,  8,  7,  6,
	};
}
