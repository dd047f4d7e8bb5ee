/*
 * Window of the licence helper: its buttons forward to the online activation view model or to
 * licence import, and it serves that view model as iOnlineView, showing its questions, errors,
 * progress and form resets. Form input passes through the input classes first, so only validated
 * values reach the view model, and closing waits for a pending sign-out.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Remoting;

namespace LicenceHelper
{

/// <summary>
/// Licence import, online activation and the portal link; hosts OnlineActivationVM.
/// </summary>
partial class MainWindow : Window, iOnlineView
{
	readonly OnlineActivationVM vm;

	public MainWindow()
	{
		this.InitializeComponent();
		// InitializeComponent comes first, so the forms that clearView and prepareView touch exist
		// before the view model receives this window.
		this.DataContext = this.vm = new OnlineActivationVM(this);
		// The forms have no handlers of their own.
		this.registerForm.submit.Click += registerSubmit_Click;
		this.loginForm.submit.Click += loginSubmit_Click;
		this.loginForm.forgotPassword.Click += forgotPassword_Click;
	}

	void anonEvaluation_Click(object sender, RoutedEventArgs e) => vm.anonEvaluation();
	void showSignin_Click(object sender, RoutedEventArgs e) => vm.viewState = eOnlineViewState.Signin;
	void showRegister_Click(object sender, RoutedEventArgs e) => vm.viewState = eOnlineViewState.Register;
	/// <summary>
	/// Back returns to Anonymous; because clearView gets the state being left, the register or
	/// sign-in form that was shown is emptied.
	/// </summary>
	void back_Click(object sender, RoutedEventArgs e) => vm.viewState = eOnlineViewState.Anonymous;

	// The input classes throw ArgumentException for the first invalid field.
	void registerSubmit_Click(object sender, RoutedEventArgs e)
	{
		try {
			vm.newUser(new RegisterInputs(registerForm));
		} catch (ArgumentException ex) {
			// A null caption makes showError use "Operation failed".
			showError(ex.Message, null);
		}
	}

	void loginSubmit_Click(object sender, RoutedEventArgs e)
	{
		try {
			vm.signin(new LoginInputs(loginForm));
		} catch (ArgumentException ex) {
			showError(ex.Message, null);
		}
	}

	void forgotPassword_Click(object sender, RoutedEventArgs e)
	{
		try {
			// Only the mail box of the sign-in form is validated and passed on.
			vm.forgotPassword(FormUtils.validateMail(loginForm.mail));
		} catch (ArgumentException ex) {
			showError(ex.Message, null);
		}
	}

	void rename_Click(object sender, RoutedEventArgs e) => vm.userRename();
	void verifyMail_Click(object sender, RoutedEventArgs e) => vm.sendVerificationMail();
	void evaluationLicence_Click(object sender, RoutedEventArgs e) => vm.userIssueLicense(false);
	/// <summary>
	/// The flag chooses the licence kind: false for the evaluation licence, true for the permanent
	/// one.
	/// </summary>
	void permanentLicence_Click(object sender, RoutedEventArgs e) => vm.userIssueLicense(true);
	void refresh_Click(object sender, RoutedEventArgs e) => vm.refreshAccountInfo();
	void signOut_Click(object sender, RoutedEventArgs e) => vm.signOut();

	void importUser_Click(object sender, RoutedEventArgs e) => LicenceImport.import(this, false);
	/// <summary>
	/// The two import buttons differ only in this flag.
	/// </summary>
	void importMachine_Click(object sender, RoutedEventArgs e) => LicenceImport.import(this, true);

	/// <summary>
	/// An open session is ended before the window goes: the close is cancelled, and repeated once
	/// the sign-out is over.
	/// </summary>
	async void window_Closing(object? sender, CancelEventArgs e)
	{
		// Without a Task there is nothing to wait for and the close goes ahead; the repeated Close
		// below runs this handler again, and it finishes only once windowClosing gives no Task.
		if (vm.windowClosing() is not Task signout)
			return;
		// Cancel must be set before the await, because the Closing event reads it when the handler
		// first returns there.
		e.Cancel = true;
		await signout;
		// Posted: a sign-out that ended before the await continues inside Closing, where Close
		// throws.
		_ = this.Dispatcher.InvokeAsync(this.Close);
	}

	public void clearView(eOnlineViewState old)
	{
		// Only the two form states hold input, so leaving Anonymous or Authenticated clears
		// nothing.
		if (old == eOnlineViewState.Register)
			registerForm.clear();
		else if (old == eOnlineViewState.Signin)
			loginForm.clear();
	}

	public void prepareView(eOnlineViewState now)
	{
		// The sign-in form starts with the saved mail, or empty when nothing was saved.
		if (now == eOnlineViewState.Signin)
			loginForm.mail.Text = SaveLogin.load() ?? string.Empty;
	}

	public bool confirmOnline() =>
		MessageBox.Show(this, "This contacts the licence server over the Internet.\nContinue?",
			"Online activation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

	public bool activateOnline(string message) =>
		MessageBox.Show(this, message + "\nOpen the web page to choose the licence to activate?",
			"Online activation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

	public void progressBegin(string? status)
	{
		// Disabling the content keeps other commands from starting while the server call runs; a
		// null status gives the default text.
		content.IsEnabled = false;
		progressText.Text = status ?? "Contacting the licence server…";
		progress.Visibility = Visibility.Visible;
	}

	public void progressEnd()
	{
		// Both steps only set values, so a second call, which the interface allows, changes
		// nothing more.
		content.IsEnabled = true;
		progress.Visibility = Visibility.Collapsed;
	}

	public void showError(string message, string? caption) =>
		MessageBox.Show(this, message, caption ?? "Operation failed", MessageBoxButton.OK, MessageBoxImage.Warning);

	public void showInfo(string message, bool windowCloseRequested)
	{
		MessageBox.Show(this, message, "Online activation", MessageBoxButton.OK, MessageBoxImage.Information);
		// This Close goes through window_Closing like any other.
		if (windowCloseRequested)
			this.Close();
	}
}

}
