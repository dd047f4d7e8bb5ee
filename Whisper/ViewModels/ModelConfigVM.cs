/*
 * View model of the model-loading dialog. It validates the picker's selection and loads the model
 * on a worker thread. It reports progress and hands the loaded model to whoever awaits task. The
 * constructor subscribes the picker to download notifications for the window, and Dispose undoes
 * that and cancels the task. It also opens the GPU preferences popup and runs the online update
 * check.
 */
using Whisper.Views;

namespace Whisper.ViewModels;

public sealed class ModelConfigVM : PropertyChangedBase, IDisposable
{
	private readonly Window window;
	private readonly Microsoft.Win32.RegistryKey? customKey;
	/// <summary>
	/// Completes at most once. Whichever comes first among a successful load, actCancel and Dispose
	/// decides the outcome of task.
	/// </summary>
	private readonly TaskCompletionSource<iWhisperTranscribe> tcsResult;
	private bool disposed;

	public Visibility visProgress { get; private set; } = Visibility.Hidden;
	public bool modelLoadEnabled { get; private set; } = true;
	public bool updateCheckEnabled { get; private set; } = true;

	public ModelConfigVM( Window window, Microsoft.Win32.RegistryKey? customKey = null )
	{
		this.window = window;
		this.customKey = customKey;
		modelPicker = new ModelPickerVM( customKey );
		WhisperDownloader.ModelsAvailable.subscribe( window, modelPicker );
		tcsResult = new TaskCompletionSource<iWhisperTranscribe>();
	}

	public Task<iWhisperTranscribe> task => tcsResult.Task;

	public void Dispose()
	{
		// Set before canceling, so that a load failing afterwards is silently dropped by the catch
		// in actLoadModel.
		disposed = true;
		tcsResult.TrySetCanceled();
		// Stops download notifications for this window from reaching modelPicker.
		WhisperDownloader.ModelsAvailable.unsubscribe( window );
	}

	public ModelPickerVM modelPicker { get; }
	public double loadProgress { get; private set; }

	internal void actGpuPrefs()
	{
		var vm = new GpuComputePrefsVM( customKey );
		var popup = new GpuComputePrefsPopup() { DataContext = vm, Owner = window };
		popup.ShowDialog();
	}

	/// <summary>
	/// Runs as async void, so every failure must be handled inside. The load button stays disabled
	/// until the load fails; on success the task completes and the button is not re-enabled here.
	/// </summary>
	internal async void actLoadModel()
	{
		if( modelPicker.selectedModel == null )
		{
			MessageBox.Show( window, "Please select the model",
				"Unable to load the model", MessageBoxButton.OK, MessageBoxImage.Information );
			return;
		}

		if( !File.Exists( modelPicker.selectedModel.path ) )
		{
			MessageBox.Show( window, "Model source file is missing",
				"Unable to load the model", MessageBoxButton.OK, MessageBoxImage.Information );
			return;
		}

		modelLoadEnabled = false;
		visProgress = Visibility.Visible;
		// Refresh raises a change for all properties, so the bound button and progress bar update
		// together.
		Refresh();

		try
		{
			// Runs off the UI thread. Progress comes back through the dispatcher callback set up
			// in loadModelImpl.
			var whisper = await Task.Run( loadModelImpl );
			// When actCancel or Dispose already canceled the task, nobody takes the model.
			if( !tcsResult.TrySetResult( whisper ) )
				whisper.Dispose();
		}
		catch( Exception ex )
		{
			// After Dispose the window may be gone, so no UI state is touched and no message is
			// shown.
			if( disposed )
				return;

			visProgress = Visibility.Hidden;
			modelLoadEnabled = true;
			Refresh();
			MessageBox.Show( window, ex.Message, "Unable to load the model",
				MessageBoxButton.OK, MessageBoxImage.Warning );
		}
	}

	/// <summary>
	/// Shared by actLoadModel and loadLastModel. It rereads the selection here because it runs on a
	/// worker thread, and it throws when nothing is selected.
	/// </summary>
	private iWhisperTranscribe loadModelImpl()
	{
		var opts = WhisperPrefs.loadOptions( customKey );
		string? modelPath = modelPicker.selectedModel?.path;
		if( modelPath == null )
			throw new ApplicationException();

		opts.modelPath = modelPath;
		var act = new Action<double>( val => {
			loadProgress = val;
			NotifyOfPropertyChange( nameof( loadProgress ) );
		} );
		// Adapts the managed progress action into a callback for native code that posts each value
		// to the window's dispatcher.
		opts.loadProgressCallback = WpfUtils.nativeProgressCallback( act, window.Dispatcher );
		var whisper = WhisperFactory.loadModel( in opts );
		// The model is remembered in the registry only after loading succeeds, so a model that
		// fails to load is not saved as the last one.
		modelPicker.saveLastModel();
		return whisper;
	}

	internal void actCancel() => tcsResult.TrySetCanceled();

	/// <summary>
	/// The selection starts from the registry's last model, or from the first local model, so this
	/// tells whether a quick reload is possible.
	/// </summary>
	public bool hasLastModel
	{
		get {
			if( modelPicker.selectedModel == null )
				return false;

			return File.Exists( modelPicker.selectedModel.path );
		}
	}

	public string? lastModelName
	{
		get {
			if( !hasLastModel )
				return null;

			return modelPicker.selectedModel!.ToString();
		}
	}

	/// <summary>
	/// Unlike actLoadModel, this neither completes tcsResult nor changes dialog state; a failure
	/// surfaces through the returned task.
	/// </summary>
	public Task<iWhisperTranscribe> loadLastModel() =>
		Task.Run( loadModelImpl );

	/// <summary>
	/// Disables the update button and shows a busy cursor. cleanup runs on both the success and
	/// failure paths, before any message box, so the cursor is restored while the dialog is open.
	/// </summary>
	internal async void checkForUpdates()
	{
		updateCheckEnabled = false;
		NotifyOfPropertyChange( nameof( updateCheckEnabled ) );
		Mouse.OverrideCursor = Cursors.AppStarting;

		try
		{
			using var cts = new CancellationTokenSource();
			// The query is canceled after 4096 ms, and that cancellation lands in the catch as a
			// timeout.
			cts.CancelAfter( 4096 );
			LatestVersion latest = await LatestVersion.queryLatest( cts.Token );
			cleanup();

			// Only an exact match with the entry assembly's version counts as up to date; any
			// other value leads to the update prompt.
			if( System.Reflection.Assembly.GetEntryAssembly()!.GetName().Version == latest.version )
			{
				string msgLatest = "You are running the latest available version of the software.";
				MessageBox.Show( window, msgLatest, "Update check", MessageBoxButton.OK, MessageBoxImage.Information );
				return;
			}

			string msgUpdate = $"A new version is available: {latest.versionString}" +
				$"\nBuilt on {latest.date}, download size {latest.size}" +
				"\nUpdate the software?";
			if( MessageBox.Show( window, msgUpdate, "Update check", MessageBoxButton.YesNo, MessageBoxImage.Question )
				!= MessageBoxResult.Yes )
			{
				return;
			}

			launchDownloadPage( latest.downloadPage() );
		}
		catch( Exception ex )
		{
			cleanup();

			string msg;
			if( ex is OperationCanceledException )
				msg = "Operation timed out";
			else
				msg = ex.Message.Trim();

			msg = $"Unable to check for updates.\n{msg}";
			MessageBox.Show( window, msg, "Update check failed", MessageBoxButton.OK, MessageBoxImage.Warning );
		}
	}

	private void cleanup()
	{
		Mouse.OverrideCursor = null;
		updateCheckEnabled = true;
		NotifyOfPropertyChange( nameof( updateCheckEnabled ) );
	}

	internal static void launchDownloadPage( string url )
	{
		// UseShellExecute lets the shell open the URL with its default handler instead of treating
		// it as an executable.
		var psi = new System.Diagnostics.ProcessStartInfo {
			FileName = url,
			UseShellExecute = true,
		};
		System.Diagnostics.Process.Start( psi );
	}
}
