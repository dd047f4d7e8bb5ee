// Stand-in for the ComLight interop library's interface attributes: metadata only, written from
// the project's own use of them.
namespace ComLight;

public enum eMarshalDirection : byte
{
	/// <summary>Implemented in managed code and called by native code</summary>
	ToManaged,
	/// <summary>Implemented in native code and called through a proxy</summary>
	ToNative,
	BothWays
}

[AttributeUsage(AttributeTargets.Interface)]
public sealed class ComInterfaceAttribute: Attribute
{
	public readonly Guid iid;
	public readonly eMarshalDirection marshalDirection;

	public ComInterfaceAttribute(string iid, eMarshalDirection dir)
	{
		this.iid = new Guid(iid);
		marshalDirection = dir;
	}
}

/// <summary>Marks the interface that the native library's factory function creates</summary>
[AttributeUsage(AttributeTargets.Interface)]
public sealed class ClassFactoryAttribute: Attribute { }

/// <summary>Position of the native out parameter that becomes the method's return value</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class RetValIndexAttribute: Attribute
{
	public readonly int index;
	public RetValIndexAttribute(int idx) { index = idx; }
}
