// Stand-in for the ComLight interop library's wrappers that expose managed objects to native code.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ComLight;

public static class ManagedWrapper
{
	static readonly ConditionalWeakTable<object, Dictionary<Guid, Wrapper>> s_cache = new();

	/// <summary>
	/// A native object whose vtable is IUnknown followed by the factory's delegates in order; one per
	/// managed object and interface. With addRef the caller receives a reference of its own.
	/// </summary>
	public static IntPtr wrapManagedOneWay<I>(I obj, bool addRef, Func<I, Delegate[]> factory, ref Guid iid) where I: class
	{
		if(obj == null)
			return IntPtr.Zero;
		Wrapper wrapper;
		lock(s_cache)
		{
			var dict = s_cache.GetOrCreateValue(obj);
			if(!dict.TryGetValue(iid, out wrapper!))
			{
				wrapper = new Wrapper(factory(obj), iid);
				dict.Add(iid, wrapper);
			}
		}
		if(addRef)
			wrapper.addRef();
		return wrapper.nativePointer;
	}

	sealed class Wrapper
	{
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		delegate int pfnQueryInterface(IntPtr pThis, ref Guid iid, out IntPtr ppv);
		[UnmanagedFunctionPointer(CallingConvention.ThisCall)]
		delegate uint pfnAddRefRelease(IntPtr pThis);

		static readonly pfnQueryInterface s_queryInterface = queryInterface;
		static readonly pfnAddRefRelease s_addRef = p => fromNative(p).addRef();
		static readonly pfnAddRefRelease s_release = p => fromNative(p).release();
		static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-c000-000000000046");
		const int E_NOINTERFACE = unchecked((int)0x80004002);

		readonly Delegate[] delegates;
		readonly Guid iid;
		// Native object: the vtable pointer, then a weak handle to this wrapper
		public readonly IntPtr nativePointer;
		readonly IntPtr vtable;
		GCHandle strongHandle;
		int refCounter;

		public Wrapper(Delegate[] delegates, Guid iid)
		{
			this.delegates = delegates;
			this.iid = iid;
			vtable = Marshal.AllocHGlobal(IntPtr.Size * (3 + delegates.Length));
			Marshal.WriteIntPtr(vtable, 0, Marshal.GetFunctionPointerForDelegate(s_queryInterface));
			Marshal.WriteIntPtr(vtable, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(s_addRef));
			Marshal.WriteIntPtr(vtable, IntPtr.Size * 2, Marshal.GetFunctionPointerForDelegate(s_release));
			for(int i = 0; i < delegates.Length; i++)
				Marshal.WriteIntPtr(vtable, IntPtr.Size * (3 + i), Marshal.GetFunctionPointerForDelegate(delegates[i]));
			nativePointer = Marshal.AllocHGlobal(IntPtr.Size * 2);
			Marshal.WriteIntPtr(nativePointer, vtable);
			Marshal.WriteIntPtr(nativePointer, IntPtr.Size, GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak)));
		}

		static Wrapper fromNative(IntPtr p) =>
			(Wrapper)GCHandle.FromIntPtr(Marshal.ReadIntPtr(p, IntPtr.Size)).Target!;

		static int queryInterface(IntPtr pThis, ref Guid iid, out IntPtr ppv)
		{
			var wrapper = fromNative(pThis);
			if(iid == IID_IUnknown || iid == wrapper.iid)
			{
				wrapper.addRef();
				ppv = pThis;
				return 0;
			}
			ppv = IntPtr.Zero;
			return E_NOINTERFACE;
		}

		/// <summary>While native code holds references, a strong handle keeps the wrapper and its delegates alive</summary>
		public uint addRef()
		{
			lock(this)
			{
				if(refCounter++ == 0)
					strongHandle = GCHandle.Alloc(this);
				return (uint)refCounter;
			}
		}

		uint release()
		{
			lock(this)
			{
				if(--refCounter == 0)
					strongHandle.Free();
				return (uint)refCounter;
			}
		}

		~Wrapper()
		{
			GCHandle.FromIntPtr(Marshal.ReadIntPtr(nativePointer, IntPtr.Size)).Free();
			Marshal.FreeHGlobal(nativePointer);
			Marshal.FreeHGlobal(vtable);
		}
	}
}
