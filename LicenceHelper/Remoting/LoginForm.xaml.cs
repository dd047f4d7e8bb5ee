/*
 * Provides the login form control with a reset method. LoginInputs reads and checks the form's
 * mail and password in its constructor and throws ArgumentException at the first problem, so a
 * constructed instance always holds valid inputs.
 */
using System;
using System.Windows.Controls;

namespace Remoting;

public partial class LoginForm : UserControl
{
	public LoginForm()
	{
		this.InitializeComponent();
	}

	public void clear()
	{
		this.mail.Text = string.Empty;
		this.password.Password = string.Empty;
	}
}

sealed class LoginInputs
{
	public readonly string mail, password;

	public LoginInputs(LoginForm form)
	{
		// This call also replaces the text box contents with the normalised address.
		this.mail = FormUtils.validateMail(form.mail);

		this.password = form.password.Password;
		if (string.IsNullOrWhiteSpace(this.password))
			throw new ArgumentException("Password is required");
		if (this.password.Length < 8)
			throw new ArgumentException("Password must be at least 8 characters");
	}
}
