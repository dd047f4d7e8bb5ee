/*
 * Shows a link to a path on a fixed web host. On click it checks whether port 443 completes a TLS
 * handshake within about two seconds, then opens the URL over https if it does, or over http
 * otherwise, in the default browser. The displayed text and the copied URL always use http.
 */
using System;
using System.Diagnostics;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LicenceHelper.Views
{
public partial class Link : UserControl
{
	private const string webServerHost = "software-portal.example";
	private string m_url = string.Empty;
	private bool awaiting;
	public Link()
	{
		this.InitializeComponent();
	}
		
	public string url
	{
		get => this.m_url;
		set
		{
			this.m_url = value;
			this.button.Content = "http://" + webServerHost + value;
		}
	}
		
	public string label
	{
		get => this.tbLabel.Text;
		set => this.tbLabel.Text = value;
	}
		
	public string tooltip
	{
		get => (this.button.ToolTip as string) ?? string.Empty;
		set => this.button.ToolTip = value;
	}
		
	private void button_Click(object sender, RoutedEventArgs e) => openWebLink(this.m_url);
		
	private async void openWebLink(string web) {
		// Clicks are ignored while a probe is running.
		if (awaiting)
			return;
		try {
			awaiting = true;
			bool hasCertificate = false;
			try {
				// Any probe error counts as having no certificate.
				hasCertificate = await hasTlsCertificate();
			} catch { }
			finally {
				// The flag is cleared once the probe ends, before the browser is started.
				awaiting = false;
			}

			var url = (hasCertificate ? "https" : "http") + "://" + webServerHost + web;
			var info = new ProcessStartInfo(url) {
				UseShellExecute = true
			};
			using (Process.Start(info))
				;
		}
		catch (Exception exc)
		{
			var window = Window.GetWindow(this);
			var message = exc.Message.Trim();
			message = "Unable to open the URL.\n" + message;
			MessageBox.Show(window, message, "Operation failed", MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}

	/// <summary>
	/// The probe runs on the thread pool and reports through a TaskCompletionSource. The connect
	/// races a 2048 ms delay, and a connect that has not completed successfully by then yields
	/// false. A handshake that fails certificate or host checks throws and also yields false.
	/// </summary>
	static Task<bool> hasTlsCertificate()
	{
		var tcs = new TaskCompletionSource<bool>();
		ThreadPool.QueueUserWorkItem(static async state =>
		{
			TaskCompletionSource<bool> tcs = (TaskCompletionSource<bool>) state;
			try {
				using var client = new TcpClient();
				using var tDelay = Task.Delay(2048);
				using var tConnect = client.ConnectAsync(webServerHost, 443);
				await Task.WhenAny(tDelay, tConnect).ConfigureAwait(false);
				if (tConnect.Status != TaskStatus.RanToCompletion) {
					tcs.SetResult(false);
					return;
				}
				using (var sslStream = new SslStream(client.GetStream(), leaveInnerStreamOpen: false))
				{
					sslStream.AuthenticateAsClient(webServerHost);
					tcs.SetResult(true);
				}
			} catch {
				// TrySetResult avoids a second-completion exception if disposal throws after
				// SetResult(true).
				tcs.TrySetResult(false);
			}
		}, tcs);
		return tcs.Task;
	}

	/// <summary>
	/// Copies the http form regardless of the probe.
	/// </summary>
	private void menuCopyUrl_Click(object sender, RoutedEventArgs e) => Clipboard.SetText("http://" + webServerHost + m_url);
}

}
