/*
 * Exposes a managed iTextSinkInterop to native code as eight callbacks, in the order declared in
 * iTextSinkInterop_native, wrapped with the IID by ComLight's wrapManagedOneWay. Every callback
 * catches exceptions and returns their HResult, returning 0 on success. The segment and track
 * arrays arrive as raw IntPtr values with their counts and are left for the managed object to
 * read, while the file-progress pointer is turned into a managed object first.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper
{
	internal static class TextSinkInteropMarshal
	{
		internal static Guid s_iid = new Guid(0x1f9e61c5, 0x8b86, 0x4b5c, 0x91, 0x5a, 0xd8, 0x98, 0xf6, 0xdb, 0x05, 0x1c);

		private static readonly Func<iTextSinkInterop, Delegate[]> s_factory = managedDelegates;

		static private Delegate[] managedDelegates(iTextSinkInterop obj)
		{
			iTextSinkInterop_native.shouldCancel shouldCancelDlg = _ =>
			{
				try
				{
					// true maps to 0 (S_OK) and false to 1 (S_FALSE).
					return obj.shouldCancel() ? 0 : 1;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.onNewText onNewTextDlg = (_, segments, segmentsCount) =>
			{
				try
				{
					obj.onNewText(segments, segmentsCount);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.onAudioInfo onAudioInfoDlg = (IntPtr _, in AudioTrackInterop audioTrack, IntPtr fileProgress) =>
			{
				try
				{
					// The native progress pointer is converted with attach false: a null pointer
					// becomes a null iFileProgress, and a non-null one becomes an
					// iFileProgress_proxy.
					obj.onAudioInfo(in audioTrack, FileProgressMarshal.toManaged(fileProgress, false));
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.onSpokenLanguage onSpokenLanguageDlg = (_, id, name) =>
			{
				try
				{
					obj.onSpokenLanguage(id, name);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.selectAudioTrack selectAudioTrackDlg = (IntPtr _, out int _RetVal, IntPtr tracks, int tracksCount) =>
			{
				try
				{
					// The chosen value travels back through _RetVal while the return value reports
					// only success or failure; tracks and tracksCount are handed over untouched.
					_RetVal = obj.selectAudioTrack(tracks, tracksCount);
					return 0;
				}
				catch (Exception exc)
				{
					// The out value must be assigned on every path, so a failed call reports 0
					// together with the error code.
					_RetVal = 0;
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.onFileBegin onFileBeginDlg = (_, duration) =>
			{
				try
				{
					obj.onFileBegin(duration);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.onWindowBegin onWindowBeginDlg = (_, begin, end) =>
			{
				try
				{
					obj.onWindowBegin(begin, end);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			iTextSinkInterop_native.onWindowEnd onWindowEndDlg = (_, end) =>
			{
				try
				{
					obj.onWindowEnd(end);
					return 0;
				}
				catch (Exception exc)
				{
					return exc.HResult;
				}
			};

			return new Delegate[8]{ shouldCancelDlg, onNewTextDlg, onAudioInfoDlg, onSpokenLanguageDlg, selectAudioTrackDlg, onFileBeginDlg, onWindowBeginDlg, onWindowEndDlg };
		}

		internal static iTextSinkInterop toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == IntPtr.Zero)
				return null;

			throw new NotSupportedException("Whisper.iTextSinkInterop doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iTextSinkInterop obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		}
	}

}
