/*
 * Builds value-to-text pairs for an enum, using each member's DescriptionAttribute text where
 * present and its name otherwise, as an array in Enum.GetValues order or as a dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Whisper
{
public static class EnumDescriptions
{
	/// <summary>
	/// names[i] pairs with values[i]; GetField looks up the member field by that name, and a
	/// missing field or attribute falls back to the name itself.
	/// </summary>
	private static KeyValuePair<TEnum, string> item<TEnum>(Type type, TEnum[] values, string[] names, int i) where TEnum: struct, Enum
	{
		var name = names[i];
		var attr = type.GetField(name)?.GetCustomAttribute<DescriptionAttribute>();
		var desc = attr?.Description ?? name;
		return new KeyValuePair<TEnum, string>(values[i], desc);
	}

	public static KeyValuePair<TEnum, string>[] reflect<TEnum>() where TEnum: struct, Enum
	{
		var values = (TEnum[])Enum.GetValues(typeof(TEnum));
		var names = Enum.GetNames(typeof(TEnum));
		var res = new KeyValuePair<TEnum, string>[values.Length];
		var type = typeof(TEnum);
		for(int i = 0; i < values.Length; i++)
			res[i] = item(type, values, names, i);
		return res;
	}

	public static Dictionary<TEnum, string> dictionary<TEnum>() where TEnum: struct, Enum
	{
		var values = (TEnum[])Enum.GetValues(typeof(TEnum));
		var names = Enum.GetNames(typeof(TEnum));
		var res = new Dictionary<TEnum, string>(values.Length);
		var type = typeof(TEnum);
		for(int i = 0; i < values.Length; i++)
		{
			var kv = item(type, values, names, i);
			// Aliased members share one value, so only the first description seen for a value is
			// kept; Add alone would throw on the duplicate key.
			if(!res.ContainsKey(kv.Key))
				res.Add(kv.Key, kv.Value);
		}
		return res;
	}
}
}
