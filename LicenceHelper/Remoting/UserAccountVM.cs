using System;
using System.ComponentModel;
using WhisperClient;

namespace Remoting;

/// <summary>
/// The signed-in account, built from the server's sign-in or refresh response.
/// </summary>
public sealed class UserAccountVM : INotifyPropertyChanged
{
	public Guid sessionToken { get; }
	public bool mailVerified { get; }
	public bool fakeMoney { get; }
	internal PermanentLicenseStatus permanentStatus { get; }
	public string refreshButtonTooltip { get; }

	/// <summary>The permanent licence line of the account panel</summary>
	public string permanentLicence => permanentStatus.state switch {
		ePermanentState.Issued => $"Permanent licence: {permanentStatus.issuedType}, issued {permanentStatus.issuedTimestamp:g}"
			+ (permanentStatus.transferAvailable ? ", transferable" : string.Empty),
		ePermanentState.Available => $"Permanent licence available to issue: {permanentStatus.availableType}",
		ePermanentState.Complicated => "Several permanent licence types available to issue",
		_ => "Permanent licence: purchase required",
	};

	string m_displayName;

	public UserAccountVM(in SigninResponse r)
	{
		this.sessionToken = r.session;
		this.m_displayName = r.displayName ?? string.Empty;
		this.mailVerified = r.mailVerified;
		this.fakeMoney = r.fakeMoney;
		this.permanentStatus = new PermanentLicenseStatus(r);
		this.refreshButtonTooltip = $"Reload the account from the licence server.\nLast loaded at {DateTime.Now:t}";
	}

	/// <summary>Edited by the user, and sent to the server by OnlineActivationVM.userRename</summary>
	public string displayName
	{
		get => m_displayName;
		set
		{
			if (m_displayName == value)
				return;
			m_displayName = value;
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(displayName)));
		}
	}

	/// <summary>
	/// The server has accepted the name; the box shows it even when edited again meanwhile.
	/// </summary>
	public void displayNameUpdated(string name) => this.displayName = name;

	public event PropertyChangedEventHandler? PropertyChanged;
}
