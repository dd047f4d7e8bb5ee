/*
 * Provides the registration form control with a reset method. RegisterInputs checks the mail, a
 * password of at least 8 characters typed twice identically, and an optional display name in its
 * constructor, and it throws ArgumentException with a user-facing message at the first failure.
 */
using System;
using System.Windows.Controls;

namespace Remoting;

public partial class RegisterForm : UserControl
{
	public RegisterForm()
	{
		this.InitializeComponent();
	}

	public void clear()
	{
		this.mail.Text = string.Empty;
		this.displayName.Text = string.Empty;
		this.password1.Password = string.Empty;
		this.password2.Password = string.Empty;
	}
}

sealed class RegisterInputs
{
	public readonly string mail, password, displayName;

	public RegisterInputs(RegisterForm form) {
		this.mail = form.mail.Text;
		if (string.IsNullOrWhiteSpace(this.mail))
			throw new ArgumentException("Email address is required");
		// validateMail replaces the raw text with the normalised address and writes it back into
		// the box.
		this.mail = FormUtils.validateMail(form.mail);
		
		this.password = form.password1.Password;
		if (string.IsNullOrWhiteSpace(this.password))
			throw new ArgumentException("Password is required");
		if (this.password.Length < 8)
			throw new ArgumentException("Password must be at least 8 characters");
		if (this.password != form.password2.Password)
			throw new ArgumentException("Passwords do not match");

		this.displayName = form.displayName.Text;
		// A blank or whitespace-only display name becomes empty, and names of up to 254 characters
		// are accepted.
		if (string.IsNullOrWhiteSpace(this.displayName))
			this.displayName = string.Empty;
		else if (displayName.Length > 254)
			throw new ArgumentException("Display name is too long");
	}
}
