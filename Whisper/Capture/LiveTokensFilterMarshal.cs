/*
 * Marshals iLiveTokensFilter in the managed-to-native direction only. toNative wraps a managed
 * object through ComLight's ManagedWrapper, using the delegate table that managedDelegates builds,
 * while toManaged accepts only a zero pointer and returns null for it.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper.Capture
{
	internal static class LiveTokensFilterMarshal
	{

		internal static iLiveTokensFilter toManaged(nint nativePointer, bool attach)
		{
			if(nativePointer == 0)
			{
				return null;
			}
			else
			{
				throw new NotSupportedException("Whisper.Capture.iLiveTokensFilter doesn't support native to managed marshaling direction");
			}
		}

		static Delegate[] managedDelegates(iLiveTokensFilter obj)
		{
			// Any exception from getFilters is caught and returned as its HResult with a default
			// output value; success returns 0.
			iLiveTokensFilter_native.getFilters getFiltersDlg = (nint _, out LiveTokensFilters _RetVal) =>
			{
				try
				{
					_RetVal = obj.getFilters();
					return 0;
				} catch (Exception ex)
				{
					_RetVal = default;
					return ex.HResult;
				}
			};
			return new Delegate[]{getFiltersDlg};
		}

		internal static nint toNative(iLiveTokensFilter obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay<iLiveTokensFilter>(obj, addRef, s_factory, ref s_iid);
		}

		static readonly Func<iLiveTokensFilter, Delegate[]> s_factory = managedDelegates;

		internal static Guid s_iid = new Guid("97d043fe-9342-42ca-8b8f-7d47a2bab77c");
	}
}
