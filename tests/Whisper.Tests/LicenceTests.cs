/*
 * Checks licence logic built from a SigninResponse: the permanent-licence state, type and text an
 * account shows, and the single-bit helper that picks a purchased type from the mask. It also
 * checks mail validation and the order of view calls from the online activation view-model, using
 * a fake view that records each call.
 */
using Remoting;
using Whisper.Licensing;
using WhisperClient;

namespace Whisper.Tests;

public class LicenceTests
{
	/// <summary>
	/// Zero in the issued field, used here to mean no licence.
	/// </summary>
	const byte noLicence = 0;

	[Fact]
	public void issuedPermanentLicenceWins()
	{
		// A UTC FILETIME, as the response carries it.
		long fileTime = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
		var response = new SigninResponse
		{
			issued = (byte) LicenseType.Developer,
			issuedTimestamp = (ulong) fileTime,
			available = 1UL << (int) LicenseType.Basic,
			transferable = 1,
		};
		var account = new UserAccountVM(response);
		// The issued Developer licence wins over the purchased Basic, so no available type is
		// reported.
		var status = account.permanentStatus;
		Assert.Equal(ePermanentState.Issued, status.state);
		Assert.Equal(LicenseType.Developer, status.issuedType);
		// The issue time is shown in local time.
		DateTime local = DateTime.FromFileTimeUtc(fileTime).ToLocalTime();
		Assert.Equal(local, status.issuedTimestamp);
		Assert.Null(status.availableType);
		// The format "g" follows the current culture, so the expected text is built the same way.
		Assert.Equal($"Permanent licence: Developer, issued {local:g}, transferable", account.permanentLicence);
	}

	// An issued evaluation licence is not permanent, so the purchased types decide
	[Theory]
	[InlineData(noLicence, 0UL, (byte) ePermanentState.PurchaseRequired, null)]
	[InlineData((byte) LicenseType.Desktop, 1UL << (int) LicenseType.Basic, (byte) ePermanentState.Available, LicenseType.Basic)]
	[InlineData(noLicence, (1UL << (int) LicenseType.Basic) | (1UL << (int) LicenseType.Developer), (byte) ePermanentState.Complicated, null)]
	public void purchasedTypesGiveState(byte issued, ulong available, byte state, LicenseType? type)
	{
		// One purchased bit gives Available with that type, no bits give PurchaseRequired, and two
		// bits give Complicated. None of the three counts as issued.
		var status = new PermanentLicenseStatus(new SigninResponse { issued = issued, available = available });
		Assert.Equal((ePermanentState) state, status.state);
		Assert.Equal(type, status.availableType);
		Assert.False(status.issued);
	}

	[Fact]
	public void singleBitIndex()
	{
		// Every bit position from 0 to 63 must map to its index.
		for (int k = 0; k < 64; k++)
			Assert.Equal((byte?) k, PermanentLicenseStatus.singleBitIndex(1UL << k));
		Assert.Null(PermanentLicenseStatus.singleBitIndex(0));
		// Zero and a mask with two bits (63 and 0) both give null.
		Assert.Null(PermanentLicenseStatus.singleBitIndex(0x8000_0000_0000_0001));
	}

	// Named argument: without it the compiler weighs the TextBox overload, and WPF isn't referenced
	[Theory]
	[InlineData(" ")]
	[InlineData("user.example.com")]
	public void validateMailRejects(string mail) =>
		Assert.Throws<ArgumentException>(() => FormUtils.validateMail(mail: mail));

	[Fact]
	public void validateMailNormalises() =>
		Assert.Equal("user@example.com", FormUtils.validateMail(mail: "User <user@example.com>"));

	/// <summary>Records the calls of OnlineActivationVM; they come from the thread pool.</summary>
	sealed class FakeView : iOnlineView
	{
		/// <summary>
		/// The answer that confirmOnline gives, deciding whether activation goes ahead.
		/// </summary>
		readonly bool online;
		public FakeView(bool online) => this.online = online;

		public readonly List<string> calls = new List<string>();
		public readonly TaskCompletionSource<string> error = new TaskCompletionSource<string>();

		void add(string call)
		{
			lock (calls)
				calls.Add(call);
		}

		public void clearView(eOnlineViewState old) => add(nameof(clearView));
		public void prepareView(eOnlineViewState now) => add(nameof(prepareView));
		public bool confirmOnline()
		{
			add(nameof(confirmOnline));
			return online;
		}
		public void progressBegin(string? status) => add(nameof(progressBegin));
		public void progressEnd() => add(nameof(progressEnd));
		public void showError(string message, string? caption)
		{
			add(nameof(showError));
			error.TrySetResult(message);
		}
		public void showInfo(string message, bool windowCloseRequested) => add(nameof(showInfo));
		public bool activateOnline(string message)
		{
			add(nameof(activateOnline));
			// Always declines the online activation prompt.
			return false;
		}
	}

	[Fact]
	public async Task evaluationIsRefused()
	{
		var view = new FakeView(true);
		// anonEvaluation returns before the work ends, so the test waits up to 10 s for the error.
		new OnlineActivationVM(view).anonEvaluation();
		string message = await view.error.Task.WaitAsync(TimeSpan.FromSeconds(10));

		Assert.Contains("refused", message);
		lock (view.calls)
		{
			// Only the first four calls are fixed, so later calls don't break the test.
			Assert.Equal(new[] { "confirmOnline", "progressBegin", "progressEnd", "showError" }, view.calls.Take(4));
			Assert.DoesNotContain("showInfo", view.calls);
		}
	}

	[Fact]
	public void evaluationDeclinedStaysOffline()
	{
		var view = new FakeView(false);
		new OnlineActivationVM(view).anonEvaluation();
		// Checked at once, with no wait, so declining is expected to end the work synchronously
		// after confirmOnline.
		Assert.Equal(new[] { "confirmOnline" }, view.calls);
	}
}
