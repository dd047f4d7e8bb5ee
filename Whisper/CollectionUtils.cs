/*
 * Extends List<T> with a read-only span view of its items and a capacity bump so a known number of
 * extra adds won't reallocate.
 */
using System;
using System.Collections.Generic;

namespace Whisper
{
internal static class CollectionUtils
{
	public static ReadOnlySpan<T> span<T>(this List<T> list) where T : unmanaged
	{
		return ListAccessors<T>.instance.asSpan(list);
	}

	public static void reserveExtra<T>(this List<T> list, int inc)
	{
		if(inc < 0)
			throw new ArgumentOutOfRangeException();
		int capacity = list.Capacity;
		// checked makes an overflowing Count+inc throw instead of wrapping to a smaller capacity.
		int desired = checked(list.Count+inc);
		if(capacity < desired)
			list.Capacity = desired;
	}
}
}
