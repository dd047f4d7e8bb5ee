/*
 * Holds the list of local model files and the current selection. The models folder comes from a
 * registry value, or from a default under local application data when that folder does not exist.
 * The constructor restores the last used model by name and starts the downloader when the folder
 * has no models. WhisperDownloader calls modelsAvailable so the list picks up downloads that have
 * finished.
 */
using static Whisper.ViewModels.WhisperDownloader;

namespace Whisper.ViewModels;

public sealed class ModelPickerVM : PropertyChangedBase, iModelsAvailable
{
	private const string productName = "Speech to Text";
	private readonly Microsoft.Win32.RegistryKey registryKey;

	public DownloaderVM downloader { get; }

	public LocalModelItem? selectedModel { get; set; }

	private static string getModelsFolder()
	{
		// The folder setting always lives under WhisperRegistry.key, even when a custom key is
		// passed; only lastModel uses registryKey. A null or missing folder makes Directory.Exists
		// false, so the default is used.
		string? folder = RegistryExt.getString( WhisperRegistry.key, "localModels" );
		if( !Directory.Exists( folder ) )
			folder = Path.Combine( Environment.GetFolderPath(
				Environment.SpecialFolder.LocalApplicationData ), productName, "Models" );
		return folder;
	}

	public string localModelsFolder { get; private set; } = string.Empty;

	public LocalModelItem[] localModels { get; private set; } = Array.Empty<LocalModelItem>();

	public ModelPickerVM( Microsoft.Win32.RegistryKey? key = null )
	{
		this.registryKey = key ?? WhisperRegistry.key;
		downloader = new DownloaderVM();
		localModelsFolder = getModelsFolder();
		localModels = LocalModelItem.getModels( localModelsFolder );
		if( localModels.Length > 0 )
		{
			string? last = RegistryExt.getString( registryKey, "lastModel" );
			if( last != null )
				selectedModel = localModels.FirstOrDefault( e => e.nameEqual( last ) );
			if( selectedModel == null )
				selectedModel = localModels[0];
		}
		else
		{
			// The folder has no models, so the downloader is started right away.
			downloader.launch( true );
		}
	}

	public bool browseForFolder( Window owner )
	{
		var picker = new FolderPicker();
		if( picker.ShowDialog( owner, true ) != true )
			return false;

		string? folder = picker.ResultPath;
		if( folder == null || !Directory.Exists( folder ) )
			return false;

		localModelsFolder = folder;
		RegistryExt.setPath( WhisperRegistry.key, "localModels", folder );
		NotifyOfPropertyChange( nameof( localModelsFolder ) );
		refreshModels();
		return true;
	}

	public void saveLastModel()
	{
		if( selectedModel != null )
			RegistryExt.setString( registryKey, "lastModel", selectedModel.fileName );
		else
			RegistryExt.deleteValue( registryKey, "lastModel" );
	}

	/// <summary>
	/// Keeps the selection when a file of the same name is still present. Otherwise the selection
	/// becomes null, with no fallback to the first model.
	/// </summary>
	public void refreshModels()
	{
		if( !Directory.Exists( localModelsFolder ) )
			return;

		localModels = LocalModelItem.getModels( localModelsFolder );
		string? prevSel = selectedModel?.fileName;
		if( prevSel != null )
			selectedModel = localModels.FirstOrDefault( e => e.nameEqual( prevSel ) );
		else
			selectedModel = null;

		NotifyOfPropertyChange( nameof( localModels ) );
		NotifyOfPropertyChange( nameof( selectedModel ) );
	}

	/// <summary>
	/// Static, so a path can be resolved before any picker exists. For example, a stored "base"
	/// resolves to &lt;folder&gt;\base.cgml, and null is returned unless that file exists.
	/// </summary>
	public static string? getLastModel( Microsoft.Win32.RegistryKey? key = null )
	{
		string folder = getModelsFolder();
		if( !Directory.Exists( folder ) )
			return null;

		if( key == null )
			key = WhisperRegistry.key;
		string? lastModel = RegistryExt.getString( key, "lastModel" );
		if( lastModel == null )
			return null;

		lastModel = Path.ChangeExtension( lastModel, ".cgml" );

		string path = Path.Combine( folder, lastModel );
		if( File.Exists( path ) )
			return path;

		return null;
	}

	async void iModelsAvailable.modelsAvailable()
	{
		AvailableModel[]? available = AvailableModels.read( localModelsFolder );
		// Only reacts when the available list holds more entries than are listed now, so an
		// unchanged or smaller list leaves the picker alone.
		if( available == null || available.Length <= localModels.Length )
			return;

		var downloaded = LocalModelItem.createDownloaded( available, localModelsFolder );
		LocalModelItem? newSel = null;
		if( selectedModel != null )
			newSel = downloaded.FirstOrDefault( i => i.ToString() == selectedModel.ToString() );

		localModels = downloaded;
		// The selection is cleared and all properties are refreshed first, so the bound list
		// receives the new items before anything in them is selected.
		selectedModel = null;
		Refresh();
		if( newSel == null )
			return;

		// Task.Yield resumes in a later continuation, so the re-selection is applied after the
		// refresh notification.
		await Task.Yield();
		selectedModel = newSel;
		NotifyOfPropertyChange( nameof( selectedModel ) );
	}
}
