/*
 * Tests LatestVersion.queryLatest against a local Python server that acts as a proxy, and tests
 * cancellation against a listener that never replies. Both tests change process-wide settings
 * (WebRequest.DefaultWebProxy and the ServicePointManager certificate callback), and each restores
 * them in finally.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Whisper.ViewModels;

namespace Whisper.Tests;

#pragma warning disable SYSLIB0014 // the proxy and certificate check of WebClient's requests
public sealed class UpdateCheckTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("updates").FullName;

	public void Dispose() => Directory.Delete(dir, true);

	/// <summary>A certificate for updates.example; the tests trust it where they say so</summary>
	X509Certificate2 writeCertificate()
	{
		using RSA key = RSA.Create(2048);
		// A self-signed certificate whose subject and alternative DNS name both match the server
		// name.
		var request = new CertificateRequest("CN=updates.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		var names = new SubjectAlternativeNameBuilder();
		names.AddDnsName("updates.example");
		request.CertificateExtensions.Add(names.Build());
		// Valid from one day before now to one day after, so clock skew doesn't fail it.
		X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
		// The server script reads the certificate and key from these PEM files.
		File.WriteAllText(Path.Combine(dir, "cert.pem"), cert.ExportCertificatePem());
		File.WriteAllText(Path.Combine(dir, "key.pem"), key.ExportPkcs8PrivateKeyPem());
		return cert;
	}

	/// <summary>
	/// Trusts only a certificate with exactly this hash; null trusts nothing.
	/// </summary>
	static RemoteCertificateValidationCallback trust(X509Certificate2? cert) =>
		(_, presented, _, _) => cert != null && presented?.GetCertHashString() == cert.GetCertHashString();

	// The update server's stand-in, reached through the default proxy over its HTTPS tunnel; a
	// secure request that fails is not retried over plain HTTP
	[Fact]
	public async Task latestVersionOverHttps()
	{
		Directory.CreateDirectory(Path.Combine(dir, "speech2text"));
		// Tab-separated version, date and size, which queryLatest splits into fields.
		File.WriteAllText(Path.Combine(dir, "speech2text", "latest.txt"), "1.12.3\t2026-12-01\t12.5 MB");
		X509Certificate2 cert = writeCertificate();
		var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
		// Arguments are the script, the folder to serve, port 0, the certificate and the key.
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "serve.py"), dir, "0", Path.Combine(dir, "cert.pem"), Path.Combine(dir, "key.pem") })
			start.ArgumentList.Add(arg);
		using Process server = Process.Start(start)!;
		IWebProxy? system = WebRequest.DefaultWebProxy;
		try
		{
			// The script's first line of output is used as the proxy address.
			WebRequest.DefaultWebProxy = new WebProxy(server.StandardOutput.ReadLine());
			using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
			// With nothing trusted, the HTTPS request must fail.
			ServicePointManager.ServerCertificateValidationCallback = trust(null);
			await Assert.ThrowsAnyAsync<Exception>(() => LatestVersion.queryLatest(cts.Token));

			ServicePointManager.ServerCertificateValidationCallback = trust(cert);
			LatestVersion latest = await LatestVersion.queryLatest(cts.Token);
			// Three version parts give a Version whose revision is 0.
			Assert.Equal((new Version(1, 12, 3, 0), "1.12.3", "2026-12-01", "12.5 MB"), (latest.version, latest.versionString, latest.date, latest.size));
			Assert.Equal("https://updates.example/speech2text/download", latest.downloadPage());
		}
		finally
		{
			ServicePointManager.ServerCertificateValidationCallback = null;
			WebRequest.DefaultWebProxy = system;
			server.Kill();
		}
	}

	// The caller's token cancels the request in flight, here to a server that never answers
	[Fact]
	public async Task cancelStopsTheCheck()
	{
		// Port 0 lets the system pick a free port. The listener accepts nothing, so requests hang.
		var silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		IWebProxy? system = WebRequest.DefaultWebProxy;
		try
		{
			WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");
			// Cancels after 500 ms; WaitAsync gives the query up to 20 s to notice.
			using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
			Task query = LatestVersion.queryLatest(cts.Token);
			WebException ex = await Assert.ThrowsAsync<WebException>(() => query.WaitAsync(TimeSpan.FromSeconds(20)));
			// Cancellation must surface as a WebException with status RequestCanceled.
			Assert.Equal(WebExceptionStatus.RequestCanceled, ex.Status);
		}
		finally
		{
			WebRequest.DefaultWebProxy = system;
			silent.Stop();
		}
	}
}
