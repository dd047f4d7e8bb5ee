using System.Globalization;

namespace Whisper.ViewModels;

/// <summary>
/// The models that the downloader has placed in the models folder, listed in a manifest there, and
/// notifications when they change.
/// </summary>
public static class WhisperDownloader
{
	/// <summary>
	/// Text file in the models folder with one line per model: the id, which is the file name
	/// without ".cgml", a tab, and the size in bytes. For example "base-en\t147964211".
	/// </summary>
	internal const string manifestFileName = "models.txt";

	public readonly struct AvailableModel
	{
		public readonly string id;
		public readonly long bytes;

		public AvailableModel( string id, long bytes )
		{
			this.id = id;
			this.bytes = bytes;
		}
	}

	public static class AvailableModels
	{
		/// <summary>
		/// Null when the folder has no manifest, or it can't be read or has a malformed line; blank
		/// lines are skipped.
		/// </summary>
		public static AvailableModel[]? read( string folder )
		{
			string path = Path.Combine( folder, manifestFileName );
			if( !File.Exists( path ) )
				return null;

			string[] lines;
			try
			{
				lines = File.ReadAllLines( path );
			}
			catch( IOException )
			{
				// Most likely the downloader is writing it; the write raises another notification.
				return null;
			}

			var list = new List<AvailableModel>( lines.Length );
			foreach( string line in lines )
			{
				if( string.IsNullOrWhiteSpace( line ) )
					continue;
				string[] fields = line.Split( '\t' );
				if( fields.Length != 2 || fields[ 0 ].Length == 0 ||
					!long.TryParse( fields[ 1 ], NumberStyles.None, CultureInfo.InvariantCulture, out long bytes ) )
					return null;
				list.Add( new AvailableModel( fields[ 0 ], bytes ) );
			}
			return list.ToArray();
		}
	}

	public interface iModelsAvailable
	{
		/// <summary>
		/// The folder to watch. When the implementation raises PropertyChanged, the watch follows a
		/// new value.
		/// </summary>
		string localModelsFolder { get; }

		/// <summary>
		/// Called on the subscribed window's thread after the manifest or a model file in the folder
		/// changed.
		/// </summary>
		void modelsAvailable();
	}

	public static class ModelsAvailable
	{
		static readonly Dictionary<Window, Watcher> watchers = new();

		/// <summary>
		/// One subscription per window; a second one replaces the first.
		/// </summary>
		public static void subscribe( Window window, iModelsAvailable sink )
		{
			unsubscribe( window );
			watchers.Add( window, new Watcher( window.Dispatcher, sink ) );
		}

		public static void unsubscribe( Window window )
		{
			if( watchers.Remove( window, out Watcher? watcher ) )
				watcher.Dispose();
		}

		sealed class Watcher : IDisposable
		{
			readonly Dispatcher dispatcher;
			readonly iModelsAvailable sink;
			readonly FileSystemWatcher watcher;
			int m_pending;
			bool m_disposed;

			public Watcher( Dispatcher dispatcher, iModelsAvailable sink )
			{
				this.dispatcher = dispatcher;
				this.sink = sink;
				// A folder can only be watched once it exists; with no models yet, the downloader
				// fills it later.
				string folder = sink.localModelsFolder;
				Directory.CreateDirectory( folder );
				watcher = new FileSystemWatcher( folder );
				watcher.Filters.Add( manifestFileName );
				watcher.Filters.Add( "*.cgml" );
				watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
				watcher.Created += onChanged;
				watcher.Changed += onChanged;
				watcher.Renamed += onChanged;
				watcher.EnableRaisingEvents = true;
				if( sink is INotifyPropertyChanged npc )
					npc.PropertyChanged += onPropertyChanged;
			}

			void onPropertyChanged( object? sender, PropertyChangedEventArgs e )
			{
				string folder = sink.localModelsFolder;
				if( !m_disposed && folder != watcher.Path && Directory.Exists( folder ) )
					watcher.Path = folder;
			}

			/// <summary>
			/// Runs on a pool thread. A download raises many events; while one notification is queued,
			/// later events add none.
			/// </summary>
			void onChanged( object sender, FileSystemEventArgs e )
			{
				if( Interlocked.Exchange( ref m_pending, 1 ) == 0 )
					dispatcher.InvokeAsync( notify, DispatcherPriority.Background );
			}

			void notify()
			{
				Volatile.Write( ref m_pending, 0 );
				if( !m_disposed )
					sink.modelsAvailable();
			}

			public void Dispose()
			{
				m_disposed = true;
				watcher.Dispose();
				if( sink is INotifyPropertyChanged npc )
					npc.PropertyChanged -= onPropertyChanged;
			}
		}
	}
}
