using System.Diagnostics;
using System.Net;
using Whisper.ViewModels;

namespace Whisper.Tests;

public sealed class UpdateCheckTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("updates").FullName;

	public void Dispose() => Directory.Delete(dir, true);

	// The update server's stand-in, reached through the default proxy, refuses HTTPS
	[Fact]
	public async Task latestVersionOverHttp()
	{
		Directory.CreateDirectory(Path.Combine(dir, "speech2text"));
		File.WriteAllText(Path.Combine(dir, "speech2text", "latest.txt"), "1.12.3\t2026-12-01\t12.5 MB");
		var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "serve.py"), dir, "0" })
			start.ArgumentList.Add(arg);
		using Process server = Process.Start(start)!;
		IWebProxy system = HttpClient.DefaultProxy;
		try
		{
			HttpClient.DefaultProxy = new WebProxy(server.StandardOutput.ReadLine());
			using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
			LatestVersion latest = await LatestVersion.queryLatest(cts.Token);
			Assert.Equal((new Version(1, 12, 3, 0), "1.12.3", "2026-12-01", "12.5 MB"), (latest.version, latest.versionString, latest.date, latest.size));
			Assert.Equal("http://updates.example/speech2text/download", latest.downloadPage());
		}
		finally
		{
			HttpClient.DefaultProxy = system;
			server.Kill();
		}
	}
}
