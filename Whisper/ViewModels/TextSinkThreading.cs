/*
 * Implements the threading hooks of TextSinkBase with one dispatcher. Property changes run
 * directly on the dispatcher thread and are posted asynchronously from other threads. New segments
 * are delivered with a blocking Invoke, so the native caller waits until addSegments has run. The
 * file progress view model uses the same dispatcher.
 */
namespace Whisper.ViewModels;

/// <summary>
/// A base class for the live transcription display controls.
/// Adds the dispatcher for event and segment callbacks from native code.
/// </summary>
public abstract class TextSinkThreading<T> : TextSinkBase<T> where T : class
{
	private readonly Dispatcher dispatcher;
	/// <summary>
	/// Created once so each batch of segments does not allocate a new delegate.
	/// </summary>
	private readonly Action<IReadOnlyList<T>> pfnAddSegments;

	public TextSinkThreading( Dispatcher dispatcher )
	{
		this.dispatcher = dispatcher;
		pfnAddSegments = new Action<IReadOnlyList<T>>( addSegments );
		fileProgress = new FileProgressVM( dispatcher );
	}

	protected sealed override void notifyChanged( PropertyChangedEventArgs eventArgs )
	{
		PropertyChangedEventHandler? handler = propertyChangedHandler;
		if( handler == null )
			return;

		if( dispatcher.CheckAccess() )
			handler( this, eventArgs );
		else
			dispatcher.BeginInvoke( handler, this, eventArgs );
	}

	protected sealed override bool checkAccess() =>
		dispatcher.CheckAccess();

	protected sealed override void addNewSegments( IReadOnlyList<T> newSegments )
	{
		// Invoke blocks the calling thread until the segments are added.
		dispatcher.Invoke( pfnAddSegments, newSegments );
	}

	public FileProgressVM fileProgress { get; }

	protected override void setFileProgress( iFileProgress? progress ) =>
		fileProgress.setSource( progress );
}
