// Stand-in for the ComLight interop library's base class of the proxies over native objects.
using System.Runtime.InteropServices;

namespace ComLight;

public abstract class RuntimeClass: IDisposable
{
	[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
	delegate uint pfnAddRefRelease(IntPtr pThis);

	protected IntPtr m_nativePointer;
	readonly pfnAddRefRelease m_addRef, m_release;
	int m_references = 1;

	public IntPtr nativePointer => m_nativePointer;

	/// <summary>With attach the proxy takes over the caller's reference, otherwise it adds its own</summary>
	protected RuntimeClass(IntPtr nativePointer, IntPtr[] vtbl, bool attach, Guid iid)
	{
		m_nativePointer = nativePointer;
		m_addRef = Marshal.GetDelegateForFunctionPointer<pfnAddRefRelease>(vtbl[1]);
		m_release = Marshal.GetDelegateForFunctionPointer<pfnAddRefRelease>(vtbl[2]);
		if(!attach)
			m_addRef(nativePointer);
	}

	/// <summary>The 3 IUnknown slots followed by methodsCount slots of the interface</summary>
	public static IntPtr[] readVirtualTable(IntPtr p, int methodsCount)
	{
		var res = new IntPtr[3 + methodsCount];
		Marshal.Copy(Marshal.ReadIntPtr(p), res, 0, res.Length);
		return res;
	}

	/// <summary>AddRef; each reference the proxy holds is released by one Dispose, the rest by the finalizer</summary>
	public void retainObject()
	{
		m_addRef(m_nativePointer);
		Interlocked.Increment(ref m_references);
	}

	public void Dispose()
	{
		if(release() == 0)
			GC.SuppressFinalize(this);
	}

	~RuntimeClass()
	{
		while(release() > 0) { }
	}

	int release()
	{
		int remaining = Interlocked.Decrement(ref m_references);
		if(remaining < 0)
		{
			Interlocked.Increment(ref m_references);
			return 0;
		}
		IntPtr p = m_nativePointer;
		if(remaining == 0)
			m_nativePointer = IntPtr.Zero;
		m_release(p);
		return remaining;
	}
}
