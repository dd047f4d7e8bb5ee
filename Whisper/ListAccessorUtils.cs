/*
 * Finds by reflection the generic MemoryExtensions.AsSpan overload taking an array, a start and a
 * length, and closes it over a given unmanaged element type.
 */
using System;
using System.Reflection;

namespace Whisper
{
static class ListAccessorUtils
{
	public static MethodInfo asSpan<T>() where T: unmanaged => miAsSpanGeneric.MakeGenericMethod(typeof(T));

	/// <summary>
	/// Looked up once when the class is first used; if nothing matches, findAsSpan throws and the
	/// type initializer fails.
	/// </summary>
	private static readonly MethodInfo miAsSpanGeneric = findAsSpan();

	private static MethodInfo findAsSpan()
	{
		foreach(var x in typeof(MemoryExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public))
		{
			if(!x.IsGenericMethodDefinition)
				continue;
			if(x.Name != "AsSpan")
				continue;
			var parameters = x.GetParameters();
			if(parameters.Length != 3)
				continue;
			var type = parameters[0].ParameterType;
			if(!type.IsArray)
				continue;
			var elemType = type.GetElementType();
			if(!elemType.IsGenericParameter)
				continue;
			if(parameters[1].ParameterType != typeof(int))
				continue;
			if(parameters[2].ParameterType != typeof(int))
				continue;
			return x;
		}
		// Reached only when no public static generic AsSpan(T[], int, int) exists.
		throw new ApplicationException();
	}
}
}
