using System.Globalization;
using Microsoft.Win32;

namespace Whisper
{
/// <summary>
/// Typed registry values. Integers and booleans are DWORDs, booleans 1 or 0; doubles and floats are
/// strings in the invariant culture, which round-trip exactly. Getters return null, or false, when
/// the value is missing or of another kind.
/// </summary>
public static class RegistryExt
{
	const string valLanguage = "language";

	public static int? getDword( this RegistryKey key, string name ) =>
		key.GetValue( name ) is int i ? i : null;

	public static void setDword( this RegistryKey key, string name, int value ) =>
		key.SetValue( name, value, RegistryValueKind.DWord );

	public static string? getString( this RegistryKey key, string name ) =>
		key.GetValue( name ) as string;

	public static void setString( this RegistryKey key, string name, string value ) =>
		key.SetValue( name, value, RegistryValueKind.String );

	public static bool getBool( this RegistryKey key, string name ) =>
		key.getDword( name ) is int i && i != 0;

	public static void setBool( this RegistryKey key, string name, bool value ) =>
		key.setDword( name, value ? 1 : 0 );

	/// <summary>
	/// Same as getBool, except a missing value reads as true.
	/// </summary>
	public static bool getBoolDefaultTrue( this RegistryKey key, string name ) =>
		key.getDword( name ) != 0;

	public static void setBoolDefaultTrue( this RegistryKey key, string name, bool value ) =>
		key.setBool( name, value );

	public static double? getDouble( this RegistryKey key, string name )
	{
		if( key.getString( name ) is string s &&
			double.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d ) )
			return d;
		return null;
	}

	public static void setDouble( this RegistryKey key, string name, double value ) =>
		key.setString( name, value.ToString( "R", CultureInfo.InvariantCulture ) );

	public static float? getSingle( this RegistryKey key, string name )
	{
		if( key.getString( name ) is string s &&
			float.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f ) )
			return f;
		return null;
	}

	public static void setSingle( this RegistryKey key, string name, float value ) =>
		key.setString( name, value.ToString( "R", CultureInfo.InvariantCulture ) );

	/// <summary>
	/// The language code, such as "en", in the "language" value.
	/// </summary>
	public static string? getLanguage( this RegistryKey key ) =>
		key.getString( valLanguage );

	public static void setLanguage( this RegistryKey key, string id ) =>
		key.setString( valLanguage, id );

	/// <summary>
	/// Reads a DWORD as the enum value with that number.
	/// </summary>
	public static T? getEnum<T>( this RegistryKey key, string name ) where T : struct, Enum
	{
		if( key.getDword( name ) is int i )
			return (T)Enum.ToObject( typeof( T ), i );
		return null;
	}

	/// <summary>
	/// A missing value is not an error.
	/// </summary>
	public static void deleteValue( this RegistryKey key, string name ) =>
		key.DeleteValue( name, false );

	/// <summary>
	/// Stores the full path as an expandable string.
	/// </summary>
	public static void setPath( this RegistryKey key, string name, string path ) =>
		key.SetValue( name, Path.GetFullPath( path ), RegistryValueKind.ExpandString );
}
}
