/*
 * View model for online activation. It holds one of four view states and the signed-in account,
 * runs each RemoteCalls request on the thread pool while the view shows progress, and reports
 * errors through the view. Changing viewState clears the old view, prepares the new one and raises
 * PropertyChanged for every property, so the visibility flags, title and tooltip are reread.
 * Signing in creates a UserAccountVM from the response, and signing out or closing the window
 * drops it. PermanentLicenseStatus reduces a SigninResponse to a single permanent-licence state.
 */
using Whisper.Licensing;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using WhisperClient;

namespace Remoting;

public sealed class OnlineActivationVM : INotifyPropertyChanged
{
	readonly iOnlineView view;
	readonly RemoteCalls remoteCalls;
	/// <summary>
	/// An empty property name tells WPF bindings that all properties changed.
	/// </summary>
	readonly PropertyChangedEventArgs pceaAll = new PropertyChangedEventArgs(string.Empty);
	eOnlineViewState m_viewState;

	internal OnlineActivationVM(iOnlineView view)
	{
		this.view = view;
		this.remoteCalls = new RemoteCalls(view);
		this.m_viewState = eOnlineViewState.Anonymous;
	}

	internal eOnlineViewState viewState
	{
		get => m_viewState;
		set
		{
			// Setting the current state again does nothing: the view is not cleared and no
			// notification is raised.
			if (m_viewState == value)
				return;
			// clearView runs before the field changes, so it receives the state being left.
			view.clearView(m_viewState);
			m_viewState = value;
			view.prepareView(value);
			this.PropertyChanged?.Invoke(this, pceaAll);
		}
	}

	Visibility visibility(eOnlineViewState vs) =>
		this.m_viewState == vs ? Visibility.Visible : Visibility.Collapsed;
	public Visibility visAnon => visibility(eOnlineViewState.Anonymous);
	public Visibility visRegister => visibility(eOnlineViewState.Register);
	public Visibility visSignin => visibility(eOnlineViewState.Signin);
	public Visibility visAuthenticated => visibility(eOnlineViewState.Authenticated);

	public string contentTitle => this.m_viewState switch {
		eOnlineViewState.Anonymous => "Online software activation",
		eOnlineViewState.Register => "Create account",
		eOnlineViewState.Signin => "Sign into your account",
		eOnlineViewState.Authenticated => this.authenticatedTitle(),
		_ => string.Empty
	};

	string authenticatedTitle() => this.userAccount?.fakeMoney == true ? "Authenticated (sandbox)" : "Authenticated";

	/// <summary>
	/// Returns false when the user declines to go online or when pfn throws; in that case the
	/// trimmed exception message is shown.
	/// </summary>
	async Task<bool> withProgress(Func<Task> pfn, bool confirmOnline) {
		if (confirmOnline && !this.view.confirmOnline())
			return false;
		this.view.progressBegin(null);
		try {
			await Task.Run(pfn);
			this.view.progressEnd();
			return true;
		} catch (Exception exc) {
			this.view.progressEnd();
			string message = exc.Message.Trim();
			this.view.showError(message, null);
			return false;
		} finally {
			this.view.progressEnd();
		}
	}

	/// <summary>
	/// Like withProgress, but it returns pfn's result. Null means the user declined or the call
	/// failed, which is why T is limited to value types.
	/// </summary>
	async Task<T?> remoteCall<T>(Func<Task<T>> pfn, bool confirmOnline) where T: struct {
		if (confirmOnline && !this.view.confirmOnline())
			return null;
		this.view.progressBegin(null);
		try {
			var result = await Task.Run(pfn);
			this.view.progressEnd();
			return result;
		} catch (Exception exc) {
			this.view.progressEnd();
			string message = exc.Message.Trim();
			this.view.showError(message, null);
			return null;
		} finally {
			this.view.progressEnd();
		}
	}

	internal async void anonEvaluation() {
		if (!await this.withProgress(remoteCalls.anonEvaluation, confirmOnline: true))
			return;
		this.view.showInfo("Evaluation licence successfully obtained.\nPlease restart the program.", true);
	}

	internal async void newUser(RegisterInputs inputs) {
		if (!await this.withProgress(() => this.remoteCalls.newUser(inputs), confirmOnline: true))
			return;
		SaveLogin.save(inputs.mail);
		this.viewState = eOnlineViewState.Signin;
	}

	public UserAccountVM? userAccount { get; private set; }

	internal async void signin(LoginInputs inputs) {
		// The type pattern rejects the null that remoteCall returns when the user declined or the
		// call failed.
		if (await remoteCall(() => remoteCalls.signin(inputs), confirmOnline: true) is not SigninResponse response)
			return;

		SaveLogin.save(inputs.mail);
		this.userAccount = new(response);
		viewState = eOnlineViewState.Authenticated;
	}

	internal async void forgotPassword(string mail) {
		if (!await this.withProgress(() => this.remoteCalls.forgotPassword(mail), confirmOnline: true))
			return;
	}

	internal async void signOut() {
		// Without a session there is nothing to end on the server, so only the view state changes.
		if (this.userAccount?.sessionToken is not Guid session) {
			this.viewState = eOnlineViewState.Signin;
			return;
		}
		// The result is ignored, so the account is dropped even if the server sign-out failed.
		await withProgress(() => remoteCalls.signout(session), confirmOnline: false);
		this.userAccount = null;
		this.viewState = eOnlineViewState.Signin;
	}

	/// <summary>
	/// Returns null when no session exists, so the caller has nothing to wait for. Otherwise it
	/// returns a sign-out task that swallows errors and always clears userAccount.
	/// </summary>
	internal Task? windowClosing() {
		if (this.userAccount?.sessionToken is not Guid id)
			return null;
		return signoutAsync();
		async Task<bool> signoutAsync() {
			this.view.progressBegin(null);
			try {
				await Task.Run(() => remoteCalls.signout(id));
				this.view.progressEnd();
				return true;
			} catch (Exception) {
				this.view.progressEnd();
				return false;
			} finally {
				this.userAccount = null;
			}
		}
	}

	internal async void userRename() {
		if (this.userAccount?.sessionToken is not Guid id) {
			this.view.showError("Not signed in", null);
			return;
		}

		string name = this.userAccount.displayName;
		// Names longer than 64 characters are rejected locally before any request is sent.
		if (name.Length > 64) {
			view.showError("The display name is too long.\nIt should be below 64 characters.", null);
			return;
		}
		// The local account is updated only after the server accepted the new name.
		if (await this.withProgress(() => remoteCalls.setDisplayName(id, name), confirmOnline: false))
			this.userAccount.displayNameUpdated(name);
	}

	internal async void sendVerificationMail() {
		if (this.userAccount?.sessionToken is not Guid id) {
			this.view.showError("Not signed in", null);
			return;
		}

		// Null means the request failed or was not made. True means a verification mail was sent
		// and the user must sign in again.
		if (await this.remoteCall(() => remoteCalls.validateMail(id), confirmOnline: false) is not bool needReverify)
			return;
		if (needReverify) {
			this.view.showInfo("Please check your e-mail, and click on the link.\n"
				+ "If there’s no link, wait a bit and check your junk mail folder.\n"
				+ "Then sign-in again.",
				windowCloseRequested: false);
			this.signOut();
		} else {
			this.view.showInfo("The e-mail address has been already verified",
				windowCloseRequested: false);
		}
	}

	/// <summary>
	/// On failure this shows the error and returns fallbackLink instead of throwing, so the caller
	/// always has a URL to open.
	/// </summary>
	internal async Task<string> purchaseLink(Guid sess) {
		this.view.progressBegin(null);
		try {
			var url = await Task.Run(() => remoteCalls.makePurshaseLink(sess));
			this.view.progressEnd();
			return url;
		} catch (Exception exc) {
			this.view.progressEnd();
			view.showError(exc.Message, null);
			return remoteCalls.fallbackLink;
		}
	}

	internal async Task<string> activateLink(Guid sess) {
		this.view.progressBegin(null);
		try {
			var url = await Task.Run(() => remoteCalls.makeActivateLink(sess));
			this.view.progressEnd();
			return url;
		} catch (Exception exc) {
			this.view.progressEnd();
			view.showError(exc.Message, null);
			return remoteCalls.fallbackLink;
		}
	}

	/// <summary>
	/// Requires a signed-in user with a verified mail. For a permanent licence, PurchaseRequired
	/// opens the purchase page and Complicated opens the activation page after the user confirms;
	/// other states go on to request a licence. An evaluation licence always uses the Desktop type.
	/// </summary>
	internal async void userIssueLicense(bool permanent)
	{
		if (this.userAccount is not UserAccountVM user) {
			this.view.showError("Not signed in", null);
			return;
		}
		if (!user.mailVerified) {
			this.view.showError("Please verify your e-mail address before generating software licenses.", null);
			return;
		}

		var permStatus = user.permanentStatus;
		if (permanent)
			switch (permStatus.state) {
			case ePermanentState.PurchaseRequired:
				var purchaseUrl = await this.purchaseLink(user.sessionToken);
				var purchaseInfo = new ProcessStartInfo(purchaseUrl) {
					UseShellExecute = true
				};
				// The using block disposes the returned Process handle at once, and it tolerates a
				// null return.
				using (Process.Start(purchaseInfo))
					;
				return;
			case ePermanentState.Complicated:
				if (!view.activateOnline("You have multiple licence types purchased."))
					return;
				var activateUrl = await this.activateLink(user.sessionToken);
				var activateInfo = new ProcessStartInfo(activateUrl) {
					UseShellExecute = true
				};
				using (Process.Start(activateInfo))
					;
				return;
		}
		LicenseType type;
		if (permanent) {
			if (permanentLicenceType(permStatus) is not LicenseType lic)
				return;
			type = lic;
		} else {
			type = LicenseType.Desktop;
		}
		var session = user.sessionToken;
		if (!await this.withProgress(() => this.remoteCalls.userIssueLicense(session, type), confirmOnline: false))
			return;
		var message = (permanent ? "Permanent" : "Evaluation") + " licence successfully obtained.\nPlease restart the program.";
		this.view.showInfo(message, true);
	}

	/// <summary>
	/// Available yields the single purchased type and Issued re-requests the type already issued;
	/// every other state yields null.
	/// </summary>
	LicenseType? permanentLicenceType(in PermanentLicenseStatus permStatus)
	{
		switch (permStatus.state)
		{
		case ePermanentState.Available:
			return permStatus.availableType.Value;
		case ePermanentState.Issued:
			return permStatus.issuedType;
		default:
			return null;
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// On success the account is rebuilt from the fresh response and all bindings are refreshed.
	/// </summary>
	internal async void refreshAccountInfo() {
		if (userAccount is not UserAccountVM user) {
			this.view.showError("Not signed in", null);
			return;
		}

		this.view.progressBegin(null);
		try {
			var session = user.sessionToken;
			var response = await Task.Run(() => remoteCalls.refreshAccount(session));
			this.view.progressEnd();
			this.userAccount = new(response);
			this.PropertyChanged?.Invoke(this, pceaAll);
		} catch (Exception exc) {
			this.view.progressEnd();
			string message = exc.Message.Trim();
			this.view.showError(message, null);
			// 0x80070005 is the Win32 access-denied HRESULT, which sends the user back to sign-in;
			// unchecked is needed because the value exceeds int.MaxValue.
			if (exc.HResult == unchecked((int) 0x80070005))
				viewState = eOnlineViewState.Signin;
		} finally {
			this.view.progressEnd();
		}
	}

	/// <summary>
	/// Null when no one is signed in.
	/// </summary>
	public string refreshButtonTooltip {
		get => this.userAccount?.refreshButtonTooltip;
	}
}

readonly partial struct PermanentLicenseStatus
{
	/// <summary>
	/// Set, in local time, only when the issued type is permanent.
	/// </summary>
	public readonly DateTime? issuedTimestamp;
	public readonly LicenseType issuedType;
	public readonly ePermanentState state;
	public readonly LicenseType? availableType;
	public readonly bool transferAvailable;

	public bool issued => issuedTimestamp != null;

	/// <summary>
	/// available is a bitmap of purchasable types, where the bit index is the LicenseType value.
	/// For example, 0 gives PurchaseRequired, 0b100 gives Available with type 2, and 0b110 gives
	/// Complicated.
	/// </summary>
	public PermanentLicenseStatus(in SigninResponse response)
	{
		issuedTimestamp = null;
		availableType = null;

		this.transferAvailable = response.transferable != 0;
		this.issuedType = (LicenseType) response.issued;
		if (isPermanent(this.issuedType)) {
			// FromFileTimeUtc reads the value as 100-nanosecond ticks since 1601 UTC.
			var utc = DateTime.FromFileTimeUtc((long) response.issuedTimestamp);
			utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
			this.issuedTimestamp = utc.ToLocalTime();
			state = ePermanentState.Issued;
		} else if (response.available == 0) {
			state = ePermanentState.PurchaseRequired;
		} else if (singleBitIndex(response.available) is byte index) {
			this.availableType = (LicenseType) index;
			state = ePermanentState.Available;
		} else {
			state = ePermanentState.Complicated;
		}
	}

	static bool isPermanent(LicenseType type) => type switch {
		LicenseType.Basic or LicenseType.Developer => true,
		_ => false
	};

	/// <summary>
	/// Returns the index of the only set bit, or null for zero or several bits. For example, 8
	/// gives 3, while 6 gives null.
	/// </summary>
	public static byte? singleBitIndex(ulong bitmap) {
		if (bitmap == 0)
			return null;
		// bitmap & (bitmap - 1) clears the lowest set bit, so a nonzero result means more than one
		// bit was set.
		if ((bitmap & (bitmap - 1)) != 0)
			return null;
		// Multiplying by a power of two shifts the constant left by the bit index, and the top six
		// bits of the product select that index from the table.
		return deBruijnIndex64[((bitmap * 0x03_F7_9D_71_B4_CB_0A_89) >> (64-6)) & 0x3F];
	}
}
