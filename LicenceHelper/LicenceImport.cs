/*
 * Lets the user pick a zip archive and reads its "SoftwareLicence.bin" entry into memory. It
 * validates the licence and saves it either per-user or machine-wide, then reports the outcome in
 * a message box. It returns true only when the licence was saved.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using WhisperActivate;

namespace LicenceHelper
{

static class LicenceImport {

	public static bool import(Window window, bool localMachine)
	{
		var ofd = new OpenFileDialog() { Title = "Import Licence", Filter = "Zip archives|*.zip", };
		// A cancelled or closed dialog returns false without showing any message.
		if (!ofd.ShowDialog(window).GetValueOrDefault())
			return false;

		try
		{
			using (var archiveStream = File.OpenRead(ofd.FileName))
			using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read))
			{
				var se = archive.GetEntry("SoftwareLicence.bin");
				if (se == null)
					throw new ArgumentException("The archive does not contain a software licence");
				byte[] licenseContent;
				using (var sr = se.Open())
				{
					// The buffer is sized from the entry's uncompressed length, and ReadExactly
					// fills all of it.
					licenseContent = new byte[se.Length];
					Net4Compat.ReadExactly(sr, licenseContent);
				}

				// If validation throws, the save below is skipped, so a rejected licence is never
				// stored.
				LicenseUtils.validateLicense(licenseContent);
				LicenseUtils.saveLicense(userLicense: !localMachine, licenseContent);
			}
			MessageBox.Show(window,
				"Successfully imported the licence.\nPlease restart the application.",
				"Import successful", MessageBoxButton.OK, MessageBoxImage.Information);
			return true;
		}
		catch (Exception exc)
		{
			// Every failure lands here, including a missing entry, a bad archive and a validation
			// error.
			var message = "Unable to import the licence.\n" + exc.Message;
			MessageBox.Show(window, message, "Import unsuccessful", MessageBoxButton.OK, MessageBoxImage.Warning);
			return false;
		}
	}
}

}
