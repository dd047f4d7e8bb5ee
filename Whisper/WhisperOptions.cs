using System.Runtime.InteropServices;
using Whisper.Options;

namespace Whisper
{
	/// <summary>
	/// Model file and GPU compute preferences for loadModel.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WhisperOptions
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string modelPath;
		public pfnProgressCallback loadProgressCallback;
		/// <summary>
		/// Adapter name, or its index in the adapters list as a decimal string; null for the default
		/// adapter.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string graphicAdapter;
		// Zero or less uses the default length
		public int gpuQueueLength;
		public PerformanceMode performanceMode;
		public GpuBackend gpuBackend;
		public ShaderModel shaderModel;
		[MarshalAs(UnmanagedType.U1)]
		public bool useWaveIntrinsics;
		public AmdFp16Bitcast amdFp16Bitcast;
		public GraphicsAdapterType adapterType;
	}
}

namespace Whisper.Options
{
	public enum GpuBackend : byte
	{
		[Description("Direct3D 12")] Direct3D12 = 0,
		[Description("Direct3D 11")] Direct3D11,
	}

	public enum PerformanceMode : byte
	{
		[Description("Balanced")] Balanced = 0,
		[Description("Prefer lower power use")] PowerSaving,
		[Description("Prefer maximum speed")] MaximumSpeed,
	}
}
