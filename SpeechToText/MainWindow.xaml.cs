/*
 * Shows a model screen until a Whisper model is loaded, either the one loaded last time or one the
 * user picks, then swaps to tabs that share that model: file transcription, live capture, a chat
 * capture test and performance statistics. File transcription and chat recording run on worker
 * tasks, while live and chat sessions end when disposed. The closed flag lets late completions
 * skip their error boxes and drop a model that arrives too late; closing ends the sessions and
 * releases the model after the tasks still using it finish.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Whisper;
using Whisper.ViewModels;
using Whisper.Views;

namespace SpeechToText
{
/// <summary>
/// First the model screen; once a model is loaded, the tabs with the jobs that use it.
/// </summary>
public partial class MainWindow : WindowBase, iOptionsOwner
{
	readonly ModelConfigVM modelConfig;
	/// <summary>
	/// Null while the model screen is up; OnClosed tells the two screens apart by it.
	/// </summary>
	iWhisperTranscribe? whisper;
	/// <summary>
	/// Set in OnClosed; handlers resuming after an await check it.
	/// </summary>
	bool closed;

	TranscribeSinkVM? transcribeSink;
	iOptionsWindow? optionsWindow;
	/// <summary>
	/// Kept so OnClosed can wait for the last transcription before it disposes the model.
	/// </summary>
	Task? transcribeTask;
	bool transcribing;

	CaptureOptionsVM? captureOptions;
	LiveCaptureVM? liveCapture;
	iLiveCaptureSession? captureSession;

	GameChatOptionsVM? chatOptions;
	ChatCaptureTestVM? chatTest;
	iChatSession? chatSession;
	/// <summary>
	/// Same role for the last recording started by record_Click.
	/// </summary>
	Task? recordTask;

	PerformanceStatsVM? performanceStats;

	public MainWindow()
	{
		InitializeComponent();
		modelConfig = new ModelConfigVM( this );
		modelScreen.DataContext = modelConfig;
		Loaded += window_Loaded;
	}

	async void window_Loaded( object sender, RoutedEventArgs e )
	{
		iWhisperTranscribe loaded;
		try
		{
			// The await lets the window show and respond while the model loads.
			loaded = await loadModel();
		}
		catch( OperationCanceledException )
		{
			// Cancel on the model screen ends the program; a closed window has canceled it itself.
			if( !closed )
				Close();
			return;
		}

		// The window may have closed while the load ran; nothing else will release this model
		// then, so it is disposed here.
		if( closed )
		{
			loaded.Dispose();
			return;
		}
		showMainScreen( loaded );
	}

	/// <summary>
	/// Loads the model that was loaded last time when there is one; when there is none, or it
	/// fails, the model screen gives the model.
	/// </summary>
	async Task<iWhisperTranscribe> loadModel()
	{
		// hasLastModel alone is true for any model in the folder; the registry says which one was
		// loaded last.
		if( ModelPickerVM.getLastModel() != null && modelConfig.hasLastModel )
		{
			// The last-model view replaces the model choice while that model loads.
			lastModelView.Visibility = Visibility.Visible;
			modelChoice.Visibility = Visibility.Collapsed;
			try
			{
				return await modelConfig.loadLastModel();
			}
			catch( Exception ex )
			{
				lastModelView.setMessage( "Unable to load the model: " + ex.Message.Trim() );
				// After a failed load the choice is shown again and control falls through to the
				// model screen's own task, which gives the model chosen there.
				modelChoice.Visibility = Visibility.Visible;
			}
		}
		return await modelConfig.task;
	}

	void modelsFolder_Click( object sender, RoutedEventArgs e ) =>
		modelConfig.modelPicker.browseForFolder( this );

	void showMainScreen( iWhisperTranscribe whisper )
	{
		// whisper is set before the rest, so from here OnClosed takes the path that ends the
		// sessions and disposes the model.
		this.whisper = whisper;
		// The model screen's view model is not needed once the model is held here.
		modelConfig.Dispose();
		modelScreen.Visibility = Visibility.Collapsed;
		mainScreen.Visibility = Visibility.Visible;

		transcribeSink = new TranscribeSinkVM( this );
		transcribeTab.DataContext = transcribeSink;

		captureOptions = new CaptureOptionsVM();
		captureOptions.initialise( whisper );
		captureOptionsView.DataContext = captureOptions;
		// The capture asks for its filters while it runs, so the filters edited in the options apply
		// at once.
		liveCapture = new LiveCaptureVM( Dispatcher, captureOptions.liveFilters );
		liveCapture.onCaptureRunning += liveCapture_running;
		liveTab.DataContext = liveCapture;

		chatOptions = new GameChatOptionsVM( whisper );
		chatOptionsView.DataContext = chatOptions;
		chatTest = new ChatCaptureTestVM( Dispatcher );
		chatTab.DataContext = chatTest;

		performanceStats = new PerformanceStatsVM( Dispatcher );
		// The statistics follow the model; OnClosed disposes them before the model.
		performanceStats.subscribe( whisper );
		performanceTab.DataContext = performanceStats;
	}

	void segmentScroll_Loaded( object sender, RoutedEventArgs e ) =>
		SegmentAutoScroll.setupView( (ScrollViewer)sender, Dispatcher );

	void showError( string title, Exception ex ) =>
		MessageBox.Show( this, ex.Message.Trim(), title, MessageBoxButton.OK, MessageBoxImage.Warning );

#region Transcribe a file
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// False while a transcription runs; setTranscribing raises the change for it.
	/// </summary>
	public bool transcribeEnabled => !transcribing;

	void setTranscribing( bool value )
	{
		transcribing = value;
		PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( transcribeEnabled ) ) );
	}

	/// <summary>
	/// Clearing the field makes the next Options click open a new popup instead of raising a closed
	/// one.
	/// </summary>
	void iOptionsOwner.optionsClosed() => optionsWindow = null;

	void options_Click( object sender, RoutedEventArgs e )
	{
		if( optionsWindow != null )
			optionsWindow.bringToFront();
		else
			optionsWindow = TranscribeOptionsPopup.showDialog( this, WhisperRegistry.key, this );
	}

	void browseInput_Click( object sender, RoutedEventArgs e )
	{
		var dlg = new OpenFileDialog();
		dlg.Title = "Select the audio file";
		dlg.Filter = "Audio files|*.wav;*.mp3;*.wma;*.m4a;*.aac;*.flac;*.ogg;*.mp4|All files|*.*";
		if( dlg.ShowDialog( this ) == true )
			tbInputPath.Text = dlg.FileName;
	}

	void browseOutput_Click( object sender, RoutedEventArgs e )
	{
		// The save dialog offers only the chosen format: an extension "txt" gives the pattern
		// "*.txt", and an existing input "C:\a\talk.mp3" suggests the name "talk".
		var format = (TextDestinationItem)cbFormat.SelectedItem;
		var dlg = new SaveFileDialog();
		dlg.Title = "Select the output file";
		dlg.Filter = $"{format}|*.{format.fileExtension}";
		dlg.DefaultExt = format.fileExtension;
		if( File.Exists( tbInputPath.Text ) )
			dlg.FileName = Path.GetFileNameWithoutExtension( tbInputPath.Text );
		if( dlg.ShowDialog( this ) == true )
			tbOutputPath.Text = dlg.FileName;
	}

	async void transcribe_Click( object sender, RoutedEventArgs e )
	{
		string input = tbInputPath.Text;
		string output = tbOutputPath.Text;
		// The checks stop at the first failure, each with its own message box.
		if( !File.Exists( input ) )
		{
			MessageBox.Show( this, "Please select an audio file", "Unable to transcribe", MessageBoxButton.OK, MessageBoxImage.Information );
			return;
		}
		if( string.IsNullOrWhiteSpace( output ) )
		{
			MessageBox.Show( this, "Please select the output file", "Unable to transcribe", MessageBoxButton.OK, MessageBoxImage.Information );
			return;
		}

		InputFileOptions fileOptions;
		try
		{
			// An open options window gives the options it holds, saved or not.
			fileOptions = optionsWindow?.currentOptions.file ?? FileOptionsModel.load( WhisperRegistry.key );
		}
		catch( ArgumentException ex )
		{
			showError( "Invalid transcribe options", ex );
			return;
		}

		var format = (TextDestinationItem)cbFormat.SelectedItem;
		// Copied to locals for the worker lambda below; both fields are set in showMainScreen.
		TranscribeSinkVM sink = transcribeSink!;
		iWhisperTranscribe whisper = this.whisper!;
		// Progress and the segment list are reset on the UI thread before the worker starts.
		sink.resetProgress( TranscribeProgress.empty );
		sink.segments.Clear();
		setTranscribing( true );
		// The destination is created and disposed on the worker thread, so the output file is
		// closed however transcribeFile ends.
		transcribeTask = Task.Run( () =>
		{
			using iTextDestination destination = format.createFile( output );
			whisper.transcribeFile( in fileOptions, input, new TextSinkInterop( sink, destination ), IntPtr.Zero );
		} );
		try
		{
			await transcribeTask;
		}
		catch( Exception ex )
		{
			// After the window closed the failure is dropped; the transcribe controls are enabled
			// again on both paths.
			if( !closed )
				showError( "Transcription failed", ex );
		}
		setTranscribing( false );
	}

	void copyRtf_Click( object sender, RoutedEventArgs e )
	{
		// Nothing is copied before the main screen exists or when no text is made.
		string? rtf = transcribeSink?.makeRichText();
		if( rtf != null )
			Clipboard.SetData( DataFormats.Rtf, rtf );
	}

	void copyHtml_Click( object sender, RoutedEventArgs e )
	{
		string? html = transcribeSink?.makeHtmlForClipboard( null );
		if( html != null )
			Clipboard.SetData( DataFormats.Html, html );
	}
#endregion

#region Live capture
	void captureStart_Click( object sender, RoutedEventArgs e )
	{
		// validate gives an error text, or null when the options pass.
		if( captureOptions!.validate() is string error )
		{
			MessageBox.Show( this, error, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Information );
			return;
		}
		try
		{
			// The options are saved before the start, so they are kept even when starting fails.
			captureOptions.save();
			captureSession = liveCapture!.startCapture( whisper!, captureOptions.result(), null! );
		}
		catch( Exception ex )
		{
			showError( "Unable to start the capture", ex );
		}
	}

	void captureStop_Click( object sender, RoutedEventArgs e ) =>
		captureSession?.Dispose();

	void liveCapture_running( bool running )
	{
		// Called by the live capture view model with the running state; start and stop are set
		// opposite.
		btnCaptureStart.IsEnabled = !running;
		btnCaptureStop.IsEnabled = running;
	}
#endregion

#region Chat capture test
	async void chatStart_Click( object sender, RoutedEventArgs e )
	{
		if( chatOptions!.validate() is string error )
		{
			MessageBox.Show( this, error, "Unable to start the session", MessageBoxButton.OK, MessageBoxImage.Information );
			return;
		}
		iChatSession session;
		try
		{
			chatOptions.save();
			session = chatTest!.startSession( whisper!, chatOptions.result( false ) );
		}
		catch( Exception ex )
		{
			showError( "Unable to start the session", ex );
			return;
		}

		// The field is set only after a successful start, so stop and record see only a started
		// session.
		chatSession = session;
		btnChatStart.IsEnabled = false;
		btnChatStop.IsEnabled = true;
		try
		{
			// Completes when the session is stopped, fails when the engine ends it abnormally.
			await session.task;
		}
		catch( Exception ex )
		{
			if( !closed )
				showError( "Chat session failed", ex );
		}
		// These steps run however the session ended, restoring the idle state and the buttons.
		session.Dispose();
		chatSession = null;
		chatTest.resetToIdle();
		btnChatStart.IsEnabled = true;
		btnChatStop.IsEnabled = false;
	}

	void chatStop_Click( object sender, RoutedEventArgs e ) =>
		chatSession?.Dispose();

	async void record_Click( object sender, RoutedEventArgs e )
	{
		// The local keeps this call on the session it started with, even if the field changes
		// meanwhile.
		iChatSession? session = chatSession;
		if( session == null )
			return;
		try
		{
			// The engine records and transcribes within this call.
			Task<bool> task = Task.Run( session.speechToText );
			// Kept so OnClosed waits for the recording before releasing the model.
			recordTask = task;
			await task;
		}
		catch( Exception ex )
		{
			if( !closed )
				showError( "Unable to record", ex );
		}
	}
#endregion

	protected override void OnClosing( CancelEventArgs e )
	{
		base.OnClosing( e );
		// Only an open options popup needs handling; without one, closing goes ahead.
		iOptionsWindow? options = optionsWindow;
		if( options == null )
			return;

		bool save;
		try
		{
			// With no changes the && skips the question and save stays false, so the popup is
			// disposed.
			save = options.changedMade && MessageBox.Show( this, "Save the changed transcribe options?", "Transcribe options",
				MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes;
		}
		catch( ArgumentException )
		{
			// Options that don't validate can't be saved.
			save = false;
		}
		if( save )
			options.saveCurrent();
		else
			options.Dispose();
	}

	protected override async void OnClosed( EventArgs e )
	{
		base.OnClosed( e );
		// closed is set before any await, so handlers resuming later already see it.
		closed = true;
		// While the model screen is up there is no model and no session to end.
		if( whisper == null )
		{
			// Cancels a model load still running; its model is dropped when it arrives.
			modelConfig.Dispose();
			return;
		}

		captureSession?.Dispose();
		chatSession?.Dispose();
		performanceStats?.Dispose();

		// The model is released once no call runs on it.
		Task[] running = new[] { transcribeTask, captureSession?.task, recordTask }.OfType<Task>().ToArray();
		try
		{
			// OfType drops tasks that were never started; an empty array makes WhenAll complete at
			// once.
			await Task.WhenAll( running );
		}
		catch
		{
			// Their failures were shown where they were awaited.
		}
		// The progress view is detached before the model is disposed.
		transcribeSink?.fileProgress.setSource( null );
		whisper.Dispose();
	}
}
}
