/*
 * Runs the shared startup step, passes any failure of it to the shared handler, then shows the
 * main window with its evaluation title.
 */
using System.Windows;

namespace SpeechToText
{
public partial class App : Application
{
	protected override void OnStartup( StartupEventArgs e )
	{
		base.OnStartup( e );
		try
		{
			Whisper.Startup.onStartup( e );
		}
		catch( Exception ex )
		{
			Whisper.Startup.handleException( ex );
		}
		var window = new MainWindow();
		Whisper.Startup.setEvaluationTitle( window );
		window.Show();
	}
}
}
