using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	public enum AudioCaptureBackend : byte
	{
		MediaFoundation = 0,
		Wasapi = 1,
	}

	/// <summary>
	/// The roles for which the device is the system's default one.
	/// </summary>
	[Flags]
	public enum CaptureDeviceRole : byte
	{
		Console = 1,
		Multimedia = 2,
		Communications = 4,
	}

	/// <summary>
	/// The strings are copied into managed memory when the native side passes the device, so the
	/// values stay valid after the callback.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct CaptureDevice
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string displayName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string endpoint;
		public readonly CaptureDeviceRole role;
		public readonly AudioCaptureBackend backend;
	}

	public sealed class CaptureSourceItem
	{
		readonly string displayName;
		public CaptureDeviceRole role { get; }
		public string endpoint { get; }
		public AudioCaptureBackend backend { get; }

		internal CaptureSourceItem(in CaptureDevice dev)
		{
			displayName = dev.displayName;
			role = dev.role;
			endpoint = dev.endpoint;
			backend = dev.backend;
		}

		public override string ToString() => displayName;
	}
}
