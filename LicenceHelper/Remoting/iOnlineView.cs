namespace Remoting;

enum eOnlineViewState : byte
{
	Anonymous,
	Register,
	Signin,
	Authenticated,
}

/// <summary>
/// The window that hosts the online panel; OnlineActivationVM calls it on the UI thread.
/// </summary>
interface iOnlineView
{
	/// <summary>Called with the state being left, before the change</summary>
	void clearView(eOnlineViewState old);
	/// <summary>Called with the new state, after the change</summary>
	void prepareView(eOnlineViewState now);

	/// <summary>Asks the user whether to contact the licence server</summary>
	bool confirmOnline();

	/// <summary>progressEnd may come more than once for one progressBegin</summary>
	void progressBegin(string? status);
	void progressEnd();

	void showError(string message, string? caption);
	void showInfo(string message, bool windowCloseRequested);

	/// <summary>Asks whether to open the activation web page</summary>
	bool activateOnline(string message);
}
