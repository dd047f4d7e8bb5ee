/*
 * Base for view models that raise PropertyChanged on the application's UI thread.
 * NotifyOfPropertyChange, Notify and Refresh call handlers directly on that thread and post them
 * through the dispatcher from other threads. delayNotification always posts, even on the UI
 * thread, so handlers run after the current work finishes.
 */
namespace Whisper.ViewModels;

/// <summary>
/// https://stackoverflow.com/questions/1315621/implementing-inotifypropertychanged-does-a-better-way-exist
/// </summary>
public abstract class PropertyChangedBase : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// Lets derived classes raise the event through their own dispatcher, as TextSinkThreading
	/// does.
	/// </summary>
	protected PropertyChangedEventHandler? propertyChangedHandler => PropertyChanged;

	public void NotifyOfPropertyChange( string propertyName ) =>
		notify( new PropertyChangedEventArgs( propertyName ) );

	private void notify( PropertyChangedEventArgs pcea )
	{
		var handler = PropertyChanged;
		if( handler == null )
			return;

		Application? app = Application.Current;
		if( !app.CheckAccess() )
			app.Dispatcher.BeginInvoke( handler, this, pcea );
		else
			handler( this, pcea );
	}

	protected void delayNotification( string propertyName )
	{
		if( PropertyChanged != null )
		{
			Application.Current.Dispatcher.BeginInvoke(
				() => OnPropertyChanged( new PropertyChangedEventArgs( propertyName ) ) );
		}
	}

	public void Notify( PropertyChangedEventArgs pcea )
	{
		if( PropertyChanged != null )
		{
			// When there is no current application, the handlers run directly on the calling
			// thread.
			if( Application.Current?.CheckAccess() == false )
			{
				Application.Current.Dispatcher.BeginInvoke(
					() => OnPropertyChanged( pcea ) );
			}
			else
			{
				OnPropertyChanged( pcea );
			}
		}
	}

	[EditorBrowsable( EditorBrowsableState.Never )]
	protected void OnPropertyChanged( PropertyChangedEventArgs e )
	{
		PropertyChanged?.Invoke( this, e );
	}

	public void Refresh()
	{
		// A null property name tells WPF bindings that every property changed.
		notify( new PropertyChangedEventArgs( null ) );
	}
}
