namespace Whisper.Capture
{
	/// <summary>
	/// The built-in live token filters, used where no saved filters exist.
	/// </summary>
	public static class LiveTokensDefaultFilter
	{
		public static iLiveTokensFilter defaultFilter { get; } = new DefaultFilter();

		/// <summary>
		/// Drops words of zero duration and words whose text tokens are less than 35% probable;
		/// the voice activity filters are off.
		/// </summary>
		private sealed class DefaultFilter : iLiveTokensFilter
		{
			private static readonly LiveTokensFilters filters = new LiveTokensFilters(
				zeroDuration: true, textProbability: 0.35f, tokenProbability: null, textVad: null, tokenVad: null);

			public LiveTokensFilters getFilters() => filters;
		}
	}
}
