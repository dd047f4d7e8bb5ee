// Stand-in for the ComLight interop library's HRESULT helpers.
using System.Runtime.InteropServices;

namespace ComLight;

public static class ErrorCodes
{
	/// <summary>Throws the exception that matches a failed HRESULT; success codes pass</summary>
	public static void throwForHR(int hr)
	{
		if(hr < 0)
			throw Marshal.GetExceptionForHR(hr)!;
	}

	/// <summary>S_OK gives true, S_FALSE or any other success code false, a failure throws</summary>
	public static bool throwAndReturnBool(int hr)
	{
		throwForHR(hr);
		return hr == 0;
	}
}
