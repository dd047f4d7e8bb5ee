/*
 * Sequential-layout structs that match native license data, with the status text marshalled as a
 * pointer to a UTF-16 string. The expiration is computed only for time-limited licenses and is
 * null for every other type.
 */
using System;
using System.Runtime.InteropServices;

namespace Whisper.Licensing;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public readonly struct LicenseDetails
{
	[MarshalAs(UnmanagedType.LPWStr)] public readonly string statusText;
	public readonly int statusCode;
	public readonly LicenseInfo license;

	internal LicenseDetails(int code, string text, LicenseInfo lic)
	{
		statusText = text;
		statusCode = code;
		license = lic;
	}
}

[StructLayout(LayoutKind.Sequential)]
public readonly struct LicenseInfo
{
	public readonly LicenseLocation location;
	public readonly LicenseType type;
	private readonly int m_expiration;

	public DateTime? expiration
	{
		get
		{
			if (type != LicenseType.TimeLimited)
				return null;

			const long beginTicks = 116444736000000000L;     // 1 January 1970 (00:00 UTC)
			const long timeoutHours = 24;
			const long timeoutTicks = timeoutHours * TimeSpan.TicksPerHour;
			// m_expiration counts whole 24-hour days from the Unix epoch, so a value of 2 gives 48
			// hours after it. The checked keyword makes an overflowing product throw instead of
			// wrapping.
			TimeSpan timeOffset = TimeSpan.FromTicks(checked(timeoutTicks * m_expiration));
			DateTime epoch = DateTime.FromFileTimeUtc(beginTicks) + timeOffset;
			return epoch;
		}
	}
}
