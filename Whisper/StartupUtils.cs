using System;

namespace Whisper
{
	public static class StartupUtils
	{
		const int CLASS_E_NOTLICENSED = unchecked((int)0x80040112);

		/// <summary>
		/// True when the native library refused to start for lack of a valid licence.
		/// </summary>
		public static bool licenseException(Exception ex) => ex.HResult == CLASS_E_NOTLICENSED;
	}
}
