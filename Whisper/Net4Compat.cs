using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Span, collection and stream helpers in one place, called the same way by both programs.
/// </summary>
public static class Net4Compat
{
	public static string GetString(Encoding encoding, ReadOnlySpan<byte> bytes) => encoding.GetString(bytes);

	public static int GetCharCount(Encoding encoding, ReadOnlySpan<byte> bytes) => encoding.GetCharCount(bytes);

	public static int GetChars(Encoding encoding, ReadOnlySpan<byte> bytes, Span<char> chars) => encoding.GetChars(bytes, chars);

	public static void Append(StringBuilder sb, ReadOnlySpan<char> chars) => sb.Append(chars);

	public static void AppendJoin(StringBuilder sb, string separator, IEnumerable<string> values) => sb.AppendJoin(separator, values);

	public static void AddRange<T>(List<T> list, ReadOnlySpan<T> items) => CollectionExtensions.AddRange(list, items);

	public static string[] Split(string str, char separator, StringSplitOptions options) => str.Split(separator, options);

	/// <summary>
	/// Milliseconds since the system started
	/// </summary>
	public static long tickCount64 => Environment.TickCount64;

	public static float clamp(float value, float min, float max) => Math.Clamp(value, min, max);

	/// <summary>
	/// A copy of the entries, so the table can change while the caller goes through them
	/// </summary>
	public static IEnumerable<KeyValuePair<K, V>> list<K, V>(this ConditionalWeakTable<K, V> table)
		where K : class
		where V : class
	{
		return new List<KeyValuePair<K, V>>(table);
	}

	/// <summary>
	/// Adds the entry unless the key is already there; returns whether it was added
	/// </summary>
	public static bool TryAdd<K, V>(ConditionalWeakTable<K, V> table, K key, V value)
		where K : class
		where V : class
	{
		return table.TryAdd(key, value);
	}

	/// <summary>
	/// Fills the whole buffer; throws EndOfStreamException when the stream ends first
	/// </summary>
	public static void ReadExactly(Stream stream, byte[] buffer) => stream.ReadExactly(buffer);
}
