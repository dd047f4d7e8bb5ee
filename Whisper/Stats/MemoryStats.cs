using System.Runtime.InteropServices;

namespace Whisper.Stats
{
	/// <summary>
	/// Memory use of the engine, in bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct MemoryStats
	{
		// Video memory holding the model's tensors
		public readonly long modelVideoMemory;
		// Video memory of the buffers used while transcribing
		public readonly long bufferVideoMemory;
		public readonly long systemMemory;

		public override string ToString() =>
			$"Video memory: model {formatBytes(modelVideoMemory)}, buffers {formatBytes(bufferVideoMemory)}. System memory: {formatBytes(systemMemory)}";

		static string formatBytes(long bytes)
		{
			const double kb = 1 << 10, mb = 1 << 20, gb = 1 << 30;
			if(bytes < 1 << 10)
				return $"{bytes} bytes";
			if(bytes < 1 << 20)
				return $"{bytes / kb:F1} KB";
			if(bytes < 1 << 30)
				return $"{bytes / mb:F1} MB";
			return $"{bytes / gb:F2} GB";
		}
	}
}
