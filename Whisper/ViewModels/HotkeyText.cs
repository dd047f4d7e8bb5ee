namespace Whisper.ViewModels;

/// <summary>
/// A hotkey as HotkeyTextView shows it, such as "Ctrl + Alt + D", and the device it dictates from.
/// </summary>
public sealed class HotkeyText
{
	/// <summary>
	/// A run of text; when isSymbol is set, text is a glyph of the Segoe MDL2 Assets font.
	/// </summary>
	public readonly struct Slice
	{
		public readonly string text;
		public readonly bool isSymbol;

		public Slice( string text, bool isSymbol )
		{
			this.text = text;
			this.isSymbol = isSymbol;
		}
	}

	public IEnumerable<Slice> slices => m_slices;
	public string? device { get; }

	readonly List<Slice> m_slices = new();

	/// <summary>
	/// Modifiers come first, in the order Win, Ctrl, Alt, Shift; keys with a key-cap glyph in the
	/// icon font show that glyph.
	/// </summary>
	public HotkeyText( eKeyModifiers modifiers, Key key, string? device )
	{
		if( modifiers.HasFlag( eKeyModifiers.Win ) )
			add( "Win", false );
		if( modifiers.HasFlag( eKeyModifiers.Control ) )
			add( "Ctrl", false );
		if( modifiers.HasFlag( eKeyModifiers.Alt ) )
			add( "Alt", false );
		if( modifiers.HasFlag( eKeyModifiers.Shift ) )
			add( glyphShift, true );

		switch( key )
		{
			case Key.Enter:
				add( glyphEnter, true );
				break;
			case Key.Back:
				add( glyphBackspace, true );
				break;
			default:
				add( new KeyConverter().ConvertToInvariantString( key )!, false );
				break;
		}
		this.device = device;
	}

	void add( string text, bool isSymbol )
	{
		if( m_slices.Count > 0 )
			m_slices.Add( new Slice( " + ", false ) );
		m_slices.Add( new Slice( text, isSymbol ) );
	}

	const string glyphBackspace = "\uE750";
	const string glyphEnter = "\uE751";
	const string glyphShift = "\uE752";
}
