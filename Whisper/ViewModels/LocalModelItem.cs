/*
 * Wraps one local model file with a display name for the picker. The name is the file name without
 * extension, with hyphens turned into spaces, followed by the size. getModels takes sizes from the
 * downloader's list of available models when that list can be read. Otherwise it scans the folder
 * for .cgml files and measures each one on disk.
 */
using static Whisper.ViewModels.WhisperDownloader;

namespace Whisper.ViewModels;

public sealed class LocalModelItem
{
	public readonly string path;
	private readonly string displayName;

	internal string fileName => Path.GetFileNameWithoutExtension( path );

	internal bool nameEqual( string that ) => 
		Path.GetFileNameWithoutExtension( path )
			.Equals( that, StringComparison.OrdinalIgnoreCase );

	private static string formatDisplayName( string name, long bytes )
	{
		name = name.Replace( '-', ' ' );
		// 1073741824 bytes is 1 GB here; for example, 1610612736 bytes shows as "1.50 GB".
		if( bytes >= 1073741824 )
		{
			double gb = bytes * (1.0 / 1073741824);
			return $"{name}, {gb:F2} GB";
		}
		else
		{
			// Rounds up to whole MB, so 1500000 bytes gives (1500000 + 1048575) / 1048576 = 2 MB,
			// and 0 bytes gives 0 MB. The cast cannot overflow because this branch only sees sizes
			// under 1 GB.
			int mb = checked( (int)bytes + 1048575 ) / 1048576;
			return $"{name}, {mb} MB";
		}
	}

	private LocalModelItem( string path )
	{
		this.path = path;

		string name = Path.GetFileNameWithoutExtension( path );
		long size = new FileInfo( path ).Length;
		displayName = formatDisplayName( name, size );
	}

	private LocalModelItem( string path, string name, long bytes )
	{
		this.path = path;
		displayName = formatDisplayName( name, bytes );
	}

	/// <summary>
	/// Keeps the order of the available list and skips entries whose file is absent. The size comes
	/// from the list, not from the file.
	/// </summary>
	internal static LocalModelItem[] createDownloaded( AvailableModel[] available, string folder )
	{
		var list = new List<LocalModelItem>( available.Length );
		foreach( AvailableModel m in available )
		{
			string path = Path.Combine( folder, m.id + ".cgml" );
			if( File.Exists( path ) )
				list.Add( new LocalModelItem( path, m.id, m.bytes ) );
		}
		return list.ToArray();
	}

	public override string ToString() => displayName;

	public static LocalModelItem[] getModels( string folder )
	{
		if( !Directory.Exists( folder ) )
			return Array.Empty<LocalModelItem>();

		// When the list is readable, .cgml files that are not in it are left out.
		AvailableModel[]? available = AvailableModels.read( folder );
		if( available != null )
			return createDownloaded( available, folder );

		// The fallback scan builds each item from a path, so the size is read from disk.
		string[] paths = Directory.GetFiles( folder, "*.cgml" );
		if( paths.Length == 0 )
			return Array.Empty<LocalModelItem>();

		var result = new LocalModelItem[paths.Length];
		for( int i = 0; i < paths.Length; ++i )
			result[i] = new LocalModelItem( paths[i] );
		return result;
	}
}
