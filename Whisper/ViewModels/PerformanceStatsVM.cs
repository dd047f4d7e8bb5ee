/*
 * Receives memory statistics from the native performance stats object as its listener and exposes
 * them as the summary text. Updates can arrive on any thread. The summary is stored at once, and
 * the change notification is raised on the given dispatcher.
 */
using Whisper.Stats;

namespace Whisper.ViewModels;

public sealed class PerformanceStatsVM : INotifyPropertyChanged, iPerformanceStatsListener, IDisposable
{
	private readonly Dispatcher dispatcher;
	private iPerformanceStats? native;
	private const string defaultSumary = " ";
	/// <summary>
	/// Built once so each update from another thread reuses the same argument array for
	/// BeginInvoke.
	/// </summary>
	private readonly object[] delegateArgs;
	private readonly PropertyChangedEventArgs pceaSummary = new PropertyChangedEventArgs( nameof( summary ) );

	public PerformanceStatsVM( Dispatcher dispatcher )
	{
		this.dispatcher = dispatcher;
		delegateArgs = new object[] { this, pceaSummary };
	}

	public void subscribe( iWhisperTranscribe whisper )
	{
		// Detaches from the previous stats object before attaching, so only one source feeds this
		// listener.
		native?.setListener( null );
		native = whisper.performanceStats();
		native.setListener( this );
	}

	public void Dispose() => native?.setListener( null );

	/// <summary>
	/// Written on the callback thread and read by the UI thread.
	/// </summary>
	private volatile string m_summary = defaultSumary;
	public string summary => m_summary;

	void iPerformanceStatsListener.statsUpdated( in MemoryStats stats )
	{
		m_summary = stats.ToString() ?? defaultSumary;
		var handler = PropertyChanged;
		if( handler == null )
			return;

		if( !dispatcher.CheckAccess() )
			dispatcher.BeginInvoke( handler, delegateArgs );
		else
			handler( this, pceaSummary );
	}

	public event PropertyChangedEventHandler? PropertyChanged;
}
