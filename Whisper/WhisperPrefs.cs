using Microsoft.Win32;
using Whisper.Options;

namespace Whisper
{
/// <summary>
/// GPU compute preferences, saved in the "GPU" subkey of the given key or of WhisperRegistry.key;
/// each value is named after its WhisperOptions field.
/// </summary>
public static class WhisperPrefs
{
	const string subkey = "GPU";

	/// <summary>
	/// Returns false when nothing is saved, leaving options as they were; a missing value leaves
	/// its field as it was.
	/// </summary>
	public static bool loadComputePrefs( ref WhisperOptions options, RegistryKey? key )
	{
		using RegistryKey? gpu = ( key ?? WhisperRegistry.key ).OpenSubKey( subkey, false );
		if( gpu == null )
			return false;

		if( gpu.getString( nameof( WhisperOptions.graphicAdapter ) ) is string adapter )
			options.graphicAdapter = adapter;
		if( gpu.getDword( nameof( WhisperOptions.gpuQueueLength ) ) is int queueLength )
			options.gpuQueueLength = queueLength;
		if( gpu.getEnum<PerformanceMode>( nameof( WhisperOptions.performanceMode ) ) is PerformanceMode mode )
			options.performanceMode = mode;
		if( gpu.getEnum<GpuBackend>( nameof( WhisperOptions.gpuBackend ) ) is GpuBackend backend )
			options.gpuBackend = backend;
		if( gpu.getEnum<ShaderModel>( nameof( WhisperOptions.shaderModel ) ) is ShaderModel shaderModel )
			options.shaderModel = shaderModel;
		if( gpu.getDword( nameof( WhisperOptions.useWaveIntrinsics ) ) is int wave )
			options.useWaveIntrinsics = wave != 0;
		if( gpu.getEnum<AmdFp16Bitcast>( nameof( WhisperOptions.amdFp16Bitcast ) ) is AmdFp16Bitcast bitcast )
			options.amdFp16Bitcast = bitcast;
		if( gpu.getEnum<GraphicsAdapterType>( nameof( WhisperOptions.adapterType ) ) is GraphicsAdapterType adapterType )
			options.adapterType = adapterType;
		return true;
	}

	/// <summary>
	/// Saves the compute fields only; modelPath and the progress callback are not preferences.
	/// </summary>
	public static void saveComputePrefs( in WhisperOptions options, RegistryKey? key )
	{
		using RegistryKey gpu = ( key ?? WhisperRegistry.key ).CreateSubKey( subkey, true );

		if( options.graphicAdapter != null )
			gpu.setString( nameof( WhisperOptions.graphicAdapter ), options.graphicAdapter );
		else
			gpu.deleteValue( nameof( WhisperOptions.graphicAdapter ) );
		gpu.setDword( nameof( WhisperOptions.gpuQueueLength ), options.gpuQueueLength );
		gpu.setDword( nameof( WhisperOptions.performanceMode ), (int)options.performanceMode );
		gpu.setDword( nameof( WhisperOptions.gpuBackend ), (int)options.gpuBackend );
		gpu.setDword( nameof( WhisperOptions.shaderModel ), (int)options.shaderModel );
		gpu.setBool( nameof( WhisperOptions.useWaveIntrinsics ), options.useWaveIntrinsics );
		gpu.setDword( nameof( WhisperOptions.amdFp16Bitcast ), (int)options.amdFp16Bitcast );
		gpu.setDword( nameof( WhisperOptions.adapterType ), (int)options.adapterType );
	}

	/// <summary>
	/// Options for loadModel: the saved compute preferences over the defaults. The caller sets
	/// modelPath and the progress callback.
	/// </summary>
	public static WhisperOptions loadOptions( RegistryKey? key )
	{
		WhisperOptions options = default;
		loadComputePrefs( ref options, key );
		return options;
	}
}
}
