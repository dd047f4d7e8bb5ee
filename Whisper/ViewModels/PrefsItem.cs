/*
 * Items for preference pickers whose shown text comes from ToString. PrefsItem holds a display
 * name, and EnumItem pairs an enum value with its description. SegmentViewPrefs is a
 * value-compared pair of segment display options, with Equals, the hash and both operators all
 * based on the same two fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Whisper.Capture;

namespace Whisper.ViewModels;

public class PrefsItem
{
	private readonly string displayName;
	public override string ToString()  => displayName;
	public PrefsItem(string displayName) => this.displayName = displayName;
}

public sealed class EnumItem<T> : PrefsItem
	where T : struct, Enum
{
	public readonly T value;
	private EnumItem(KeyValuePair<T, string> kvp)
		: base(kvp.Value)
	{
		value = kvp.Key;
	}

	/// <summary>
	/// Makes one item per pair returned by EnumDescriptions.reflect, in the same order. The key
	/// becomes value and the string becomes the display name.
	/// </summary>
	public static EnumItem<T>[] reflect()
	{
		var vals = EnumDescriptions.reflect<T>();
		var items = new EnumItem<T>[vals.Length];
		for (int i = 0; i < vals.Length; i++)
			items[i] = new EnumItem<T>(vals[i]);
		return items;
	}
}

public readonly struct SegmentViewPrefs : IEquatable<SegmentViewPrefs>
{
	public readonly bool showFilteredOut;
	public readonly eWordHighlight wordHighlight;

	/// <summary>
	/// By default there is no word highlight and filtered-out segments are hidden.
	/// </summary>
	public SegmentViewPrefs(eWordHighlight wordHighlight = eWordHighlight.None, bool showFilteredOut = false)
	{
		this.wordHighlight = wordHighlight;
		this.showFilteredOut = showFilteredOut;
	}

	public bool Equals(SegmentViewPrefs other)
	{
		return showFilteredOut == other.showFilteredOut
			&& wordHighlight == other.wordHighlight;
	}

	public override bool Equals([NotNullWhen(true)] object? obj)
	{
		return (obj is SegmentViewPrefs x) && Equals(x);
	}

	public override int GetHashCode()
	{
		// Hashes the same two fields that Equals compares, so equal prefs always produce equal
		// hashes.
		return HashCode.Combine(showFilteredOut, wordHighlight);
	}

	public static bool operator ==(SegmentViewPrefs left, SegmentViewPrefs right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(SegmentViewPrefs left, SegmentViewPrefs right)
	{
		return !left.Equals(right);
	}
}
