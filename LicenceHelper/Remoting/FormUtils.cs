/*
 * Checks that an e-mail address is present and well formed using MailAddress, and turns every
 * failure into an ArgumentException; the TextBox overload also writes the normalised address back
 * into the box.
 */
using System;
using System.Net.Mail;
using System.Windows.Controls;

namespace Remoting;

static class FormUtils
{
	public static string validateMail(TextBox textBox) {
		var mail = validateMail(textBox.Text);
		textBox.Text = mail;
		return mail;
	}

	public static string validateMail(string mail) {
		if (string.IsNullOrWhiteSpace(mail))
			throw new ArgumentException("Email address is required");
		try
		{
			var emailAddress = new MailAddress(mail);
			mail = emailAddress.Address;
		}
		catch (Exception exc)
		{
			throw new ArgumentException("Invalid email address format", exc);
		}
		return mail;
	}
}
