/*
 * Stores live token filter settings as named values in a "Filters" subkey, one value per filter
 * member. tryLoad returns null when the subkey is absent, and load falls back to the defaults in
 * that case. save writes every field. A null float deletes its value, so reading back yields null
 * again.
 */
namespace Whisper.ViewModels;

internal static class TokenFilterModel
{
	private const string subkey = "Filters";

	public static Capture.LiveTokensFilters? tryLoad( Microsoft.Win32.RegistryKey? baseKey )
	{
		// A null base key or a missing subkey both produce null.
		using( Microsoft.Win32.RegistryKey? key = baseKey?.OpenSubKey( subkey ) )
		{
			if( key == null )
				return null;

			bool zeroDuration = RegistryExt.getBool( key, nameof( Capture.LiveTokensFilters.zeroDuration ) );
			float? textProbability = RegistryExt.getSingle( key, nameof( Capture.LiveTokensFilters.textProbability ) );
			float? tokenProbability = RegistryExt.getSingle( key, nameof( Capture.LiveTokensFilters.tokenProbability ) );
			float? textVad = RegistryExt.getSingle( key, nameof( Capture.LiveTokensFilters.textVad ) );
			float? tokenVad = RegistryExt.getSingle( key, nameof( Capture.LiveTokensFilters.tokenVad ) );
			return new Capture.LiveTokensFilters( zeroDuration, textProbability, tokenProbability, textVad, tokenVad );
		}
	}

	public static Capture.LiveTokensFilters load( Microsoft.Win32.RegistryKey baseKey ) =>
		tryLoad( baseKey ) ?? Capture.LiveTokensFilters.defaults();

	public static void save( this in Capture.LiveTokensFilters filters, Microsoft.Win32.RegistryKey baseKey )
	{
		// Opens the subkey for writing and creates it when missing.
		Microsoft.Win32.RegistryKey key = baseKey.CreateSubKey( subkey, true );
		try
		{
			RegistryExt.setBool( key, nameof( Capture.LiveTokensFilters.zeroDuration ), filters.zeroDuration );
			setFloat( nameof( Capture.LiveTokensFilters.textProbability ), filters.textProbability );
			setFloat( nameof( Capture.LiveTokensFilters.tokenProbability ), filters.tokenProbability);
			setFloat( nameof( Capture.LiveTokensFilters.textVad ), filters.textVad );
			setFloat( nameof( Capture.LiveTokensFilters.tokenVad ), filters.tokenVad );
		}
		finally
		{
			// The local setFloat captures key, so it must only be called inside the try, before
			// disposal.
			key?.Dispose();
		}

		void setFloat( string name, float? val )
		{
			if( val == null )
			{
				RegistryExt.deleteValue( key, name );
				return;
			}

			float x = val.Value;
			// Keeps three decimals, so 0.12345 becomes 123.45, rounds to 123, and is stored as
			// 0.123.
			x = MathF.Round( x * 1000 ) / 1000;
			RegistryExt.setSingle( key, name, x );
		}
	}
}
