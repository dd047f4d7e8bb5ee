using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Whisper
{
	/// <summary>
	/// Reads the private backing array and count of <see cref="List{T}"/>, through a method
	/// emitted once per element type.
	/// </summary>
	sealed class ListAccessors<T> where T : unmanaged
	{
		public static readonly ListAccessors<T> instance = new ListAccessors<T>();

		delegate Span<T> pfnAsSpan(List<T> list);
		readonly pfnAsSpan asSpanImpl;

		ListAccessors()
		{
			const BindingFlags bf = BindingFlags.Instance | BindingFlags.NonPublic;
			Type tList = typeof(List<T>);
			FieldInfo items = tList.GetField("_items", bf)!;
			FieldInfo size = tList.GetField("_size", bf)!;

			// MemoryExtensions.AsSpan( list._items, 0, list._size )
			var method = new DynamicMethod("asSpan", typeof(Span<T>), new Type[1] { tList }, typeof(ListAccessors<T>), true);
			var il = method.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, items);
			il.Emit(OpCodes.Ldc_I4_0);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, size);
			il.Emit(OpCodes.Call, ListAccessorUtils.asSpan<T>());
			il.Emit(OpCodes.Ret);
			asSpanImpl = method.CreateDelegate<pfnAsSpan>();
		}

		/// <summary>
		/// The list's elements, without copying them
		/// </summary>
		public ReadOnlySpan<T> asSpan(List<T> list) => asSpanImpl(list);
	}
}
