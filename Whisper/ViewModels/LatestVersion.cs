/*
 * Downloads a short tab-separated text describing the newest release and turns it into a version,
 * a date and a size. The token cancels the running web request. The version is kept both parsed,
 * for comparison, and as the received string, for display.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Whisper.ViewModels;
#nullable enable
/// <summary>
/// Synopsis of latest version available for download/update
/// </summary>
public readonly struct LatestVersion
{
	public readonly Version version;
	public readonly string versionString;
	public readonly string date;
	public readonly string size;
	private readonly bool tlsAvailable;

	public string downloadPage()
	{
		// The scheme of the download page follows whether the version query was made over TLS.
		if (tlsAvailable)
			return "https://updates.example/speech2text/download";
		else
			return @"http://updates.example/speech2text/download";
	}

	static Version parseVersion(string ver)
	{
		static int fixInt(int i) => Math.Max(i, 0); // Clip -1 -> 0
		var v = Version.Parse(ver);
		return new(fixInt(v.Major), fixInt(v.Minor), fixInt(v.Build), fixInt(v.Revision));
	}

	private LatestVersion(string ver, string date, string size, bool tlsAvailable)
	{
		this.version = parseVersion(ver);
		this.versionString = ver;
		this.date = date;
		this.size = size;
		this.tlsAvailable = tlsAvailable;
	}

	private static async Task<(string all,bool tls)> latestString(CancellationToken cancel)
	{
		using (var wc = new WebClient())
		{
			using var _ = cancel.Register(wc.CancelAsync);
			// A failed secure request is not retried over plain HTTP, whose answer could be changed on the way
			return (await wc.DownloadStringTaskAsync(@"https://updates.example/speech2text/latest.txt"), true);
		}
	}

	public static async Task<LatestVersion> queryLatest(CancellationToken cancel)
	{
		var (remote,tlsAvail) = await latestString(cancel);
		// The text must hold at least three tab-separated fields, in the order version, date,
		// size; any further fields are ignored.
		var contents = remote.Split('\t');
		return new LatestVersion(contents[0], contents[1], contents[2], tlsAvail);
	}
}
