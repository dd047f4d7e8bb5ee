/*
 * Builds the list of transcription languages to choose from. Each language pair the engine reports
 * becomes an item, and the items are sorted by name without regard to case. ToString returns the
 * name, so bound lists display it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Whisper.ViewModels;

public sealed record LanguageItem
{
	public readonly string id;
	private readonly string name;

	internal LanguageItem(string id, string name)
	{
		this.id = id;
		this.name = name;
	}

	public static LanguageItem[] supportedLanguages(iWhisperTranscribe whisper)
	{
		var scratch = new List<LanguageItem>();
		// A multilingual model gets an Autodetect entry with an empty id, placed ahead of the
		// sorted languages.
		if (whisper.getModelVersion().multilingual)
			scratch.Add(new("", "Autodetect"));

		var more = enumerateLanguages(whisper)
			.OrderBy(i=>i.name, StringComparer.OrdinalIgnoreCase);
		scratch.AddRange(more);
		return scratch.ToArray();
	}
	internal static IEnumerable<LanguageItem> enumerateLanguages(iWhisperTranscribe whisper)
	{
		foreach (var t in whisper.supportedLanguages())
		{
			var (id,name) = t;
			yield return new LanguageItem(id, name);
		}
	}

	public override string ToString() => name;
}
