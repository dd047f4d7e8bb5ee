/*
 * Adapts a UI progress action into a native progress callback that runs it on the dispatcher's
 * thread and returns 0, or an exception's HRESULT.
 */
using System;
using System.Windows.Threading;

namespace Whisper
{
public static class WpfUtils
{
	public static pfnProgressCallback nativeProgressCallback(this Action<double> pfn, Dispatcher dispatcher)
	{
		return (double upd) =>
		{
			try
			{
				if(!dispatcher.CheckAccess())
				{
					// Off the UI thread the update is queued asynchronously, so the native caller
					// isn't blocked and exceptions thrown later by pfn are not reported here.
					dispatcher.BeginInvoke(pfn, upd);
					return 0;
				}
				else
				{
					pfn(upd);
					return 0;
				}
			}
			catch(Exception ex)
			{
				return ex.HResult;
			}
		};
	}
}
}
