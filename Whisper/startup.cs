/*
 * Application start-up first checks the native library file against a stored SHA-512 hash, then
 * initialises the factory and records the license type, which adds a suffix to window titles.
 * Start-up failures that are license errors launch a helper program found next to the assembly and
 * exit. Other errors show a message box and exit with the exception's HRESULT.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using Whisper.Licensing;

namespace Whisper
{
public static partial class Startup
{
	public static void onStartup(StartupEventArgs eventArgs)
	{
		// Runs before WhisperFactory.startup so a mismatched library file throws before
		// initialisation.
		checkNativeLibrary();
		licenseType = WhisperFactory.startup();
	}

	public static LicenseType licenseType { get; private set; }

	public static void setEvaluationTitle(Window window)
	{
		var title = licenseType switch {
			LicenseType.NonCommercial => " - Personal",
			LicenseType.TimeLimited => " - Evaluation",
			_ => null
		};
		if(title != null)
			window.Title += title;
	}

	[DoesNotReturn]
	public static void handleException(Exception ex)
	{
		if(StartupUtils.licenseException(ex))
		{
			var LicenceHelper = activationBinary();
			if(LicenceHelper != null && File.Exists(LicenceHelper))
			{
				var psi = new ProcessStartInfo(LicenceHelper);
				psi.WindowStyle = ProcessWindowStyle.Normal;
				psi.UseShellExecute = false;
				using var process = Process.Start(psi);
				// Exits with code 0 right after starting the helper, without waiting for it.
				Environment.Exit(0);
			}
		}

		MessageBox.Show(ex.Message.Trim(), "Unable to initialise the tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
		Environment.Exit(ex.HResult);
	}

	private static string activationBinary()
	{
		var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		var path = Path.Combine(dir, "LicenceHelper.exe");
		if(File.Exists(path))
			return path;
		return null;
	}

#region Native library hash
	static void checkNativeLibrary()
	{
		var path = Assembly.GetExecutingAssembly().Location;
		path = Path.GetDirectoryName(path);
		path = Path.Combine(path, "Whisper.amd64.dll");
		using var sha512 = SHA512.Create();
		using var dll = File.OpenRead(path);
		var hash = sha512.ComputeHash(dll);
		// Any change to the file's bytes changes the hash and makes startup throw.
		if(nativeLibraryHash.SequenceEqual(hash))
			return;
		throw new ApplicationException();
	}
#endregion
}
}
