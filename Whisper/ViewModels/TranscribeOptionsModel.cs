using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace Whisper.ViewModels
{
	/// <summary>
	/// Decoding options of the transcribe dialog, saved in the "Transcribe" subkey of the application
	/// key, each value named after its field. The dialog's window position is kept there too.
	/// </summary>
	public struct TranscribeOptionsModel
	{
		public bool beamSearch;
		public bool carryInitialPrompt;
		public float[] temperatures;
		public string initialPrompt;
		public int beamSize;
		public float beamSearchPatience;
		public int bestOf;
		public bool unicodeFilter;

		const string subkey = "Transcribe";
		const string valWindowLeft = "windowLeft";
		const string valWindowTop = "windowTop";

		/// <summary>
		/// Greedy sampling with the usual fallback temperatures; the beam values apply once beam search
		/// is turned on.
		/// </summary>
		public static TranscribeOptionsModel defaults()
		{
			TranscribeOptionsModel res = default;
			res.temperatures = new float[] { 0.0f, 0.2f, 0.4f, 0.6f, 0.8f, 1.0f };
			res.initialPrompt = string.Empty;
			res.beamSize = 5;
			res.beamSearchPatience = 1.0f;
			res.bestOf = 5;
			return res;
		}

		/// <summary>
		/// Values missing from the registry keep what this instance holds; the flags are false in
		/// defaults(), so a missing flag reads as false.
		/// </summary>
		public void load( RegistryKey appKey )
		{
			using RegistryKey? key = appKey.OpenSubKey( subkey, false );
			if( key == null )
				return;

			beamSearch = key.getBool( nameof( beamSearch ) );
			carryInitialPrompt = key.getBool( nameof( carryInitialPrompt ) );
			if( key.getString( nameof( temperatures ) ) is string t && parseTemperatures( t ) is float[] parsed )
				temperatures = parsed;
			if( key.getString( nameof( initialPrompt ) ) is string prompt )
				initialPrompt = prompt;
			if( key.getDword( nameof( beamSize ) ) is int bs )
				beamSize = bs;
			if( key.getSingle( nameof( beamSearchPatience ) ) is float patience )
				beamSearchPatience = patience;
			if( key.getDword( nameof( bestOf ) ) is int best )
				bestOf = best;
			unicodeFilter = key.getBool( nameof( unicodeFilter ) );
		}

		/// <summary>
		/// Null unless every item parses; the registry holds them in the invariant culture.
		/// </summary>
		static float[]? parseTemperatures( string str )
		{
			string[] items = str.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
			if( items.Length == 0 )
				return null;
			var res = new float[ items.Length ];
			for( int i = 0; i < items.Length; i++ )
				if( !float.TryParse( items[ i ], NumberStyles.Float, CultureInfo.InvariantCulture, out res[ i ] ) )
					return null;
			return res;
		}

		public readonly void save( RegistryKey appKey )
		{
			using RegistryKey key = appKey.CreateSubKey( subkey, true );
			key.setBool( nameof( beamSearch ), beamSearch );
			key.setBool( nameof( carryInitialPrompt ), carryInitialPrompt );
			key.setString( nameof( temperatures ),
				string.Join( " ", temperatures.Select( t => t.ToString( "R", CultureInfo.InvariantCulture ) ) ) );
			key.setString( nameof( initialPrompt ), initialPrompt );
			key.setDword( nameof( beamSize ), beamSize );
			key.setSingle( nameof( beamSearchPatience ), beamSearchPatience );
			key.setDword( nameof( bestOf ), bestOf );
			key.setBool( nameof( unicodeFilter ), unicodeFilter );
		}

		public readonly bool equals( in TranscribeOptionsModel that )
		{
			return beamSearch == that.beamSearch &&
				carryInitialPrompt == that.carryInitialPrompt &&
				temperatures.AsSpan().SequenceEqual( that.temperatures ) &&
				initialPrompt == that.initialPrompt &&
				beamSize == that.beamSize &&
				beamSearchPatience == that.beamSearchPatience &&
				bestOf == that.bestOf &&
				unicodeFilter == that.unicodeFilter;
		}

		/// <summary>
		/// Null when no position was saved.
		/// </summary>
		public static WindowPosition? windowPosLoad( RegistryKey appKey )
		{
			using RegistryKey? key = appKey.OpenSubKey( subkey, false );
			if( key?.getDword( valWindowLeft ) is int left && key.getDword( valWindowTop ) is int top )
				return new WindowPosition( left, top );
			return null;
		}

		public static void windowPosSave( RegistryKey appKey, WindowPosition pos )
		{
			using RegistryKey key = appKey.CreateSubKey( subkey, true );
			key.setDword( valWindowLeft, pos.left );
			key.setDword( valWindowTop, pos.top );
		}
	}
}
