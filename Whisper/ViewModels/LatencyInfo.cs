/*
 * Wraps the engine's latency record for display. Status text comes from a table built once from
 * the WindowStatus descriptions, and the text properties show the latency only when the wrapped
 * value tests true.
 */
using System;
using System.Collections.Generic;

namespace Whisper.ViewModels
{
	public sealed record LatencyInfo
	{
		private Whisper.LatencyInfo impl;
		public string status => statusStrings[impl.status];
		public TimeSpan latency => impl.latency;

		public WindowStatus statusValue => impl.status;

		public override string ToString()
		{
			if (!impl)
				return "n/a";
			// For example, 2.345 seconds shows as 2.3s here and as 2.345 seconds in
			// descriptionText.
			var t = impl.latency.TotalSeconds;
			return $"{t:F1}s";
		}

		public string descriptionText
		{
			get
			{
				if (impl)
				{
					var t = impl.latency.TotalSeconds;
					return $"{status}\nLatency: {t:F3} seconds";
				}
				return status;
			}
		}

		static readonly IReadOnlyDictionary<WindowStatus,string> statusStrings =
			EnumDescriptions.dictionary<WindowStatus>();

		public LatencyInfo()
		{
			impl = default(Whisper.LatencyInfo);
		}

		public LatencyInfo(in Whisper.LatencyInfo i)
		{
			impl = i;
		}
	}
}
