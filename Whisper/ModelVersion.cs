using System.Runtime.InteropServices;

namespace Whisper
{
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct ModelVersion
	{
		/// <summary>
		/// False for English-only models.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public readonly bool multilingual;
	}
}
