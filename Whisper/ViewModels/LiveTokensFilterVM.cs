/*
 * View model for the live-token filters. It holds a bit set of enabled filters and four
 * thresholds, which it shows as percentages while LiveTokensFilters stores them as fractions. Each
 * setter sends a fresh snapshot from getFilters to the optional filterSource. reset reloads the
 * values from the source, or from the default filter when there is none. syncRoot guards the
 * fields, and change events and source updates run outside the lock.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Whisper.Capture;

namespace Whisper.ViewModels;

public sealed class LiveTokensFilterVM : iLiveTokensFilter, INotifyPropertyChanged
{
	private readonly iLiveTokensFilterSource? filterSource;
	private LiveTokensFilters.eFilters filters;
	private float m_textProb;
	private float m_textVad;
	private float m_tokenProb;
	private float m_tokenVad;
	private readonly object syncRoot = new object();

	public LiveTokensFilterVM(iLiveTokensFilterSource filterSource)
	{
		this.filterSource = filterSource;
		filters = LiveTokensFilters.eFilters.None;
		// When no source is given, the initial values come from the default filter.
		var source = (filterSource != null) ? filterSource.getFilters() : LiveTokensDefaultFilter.defaultFilter.getFilters();
		setInitial(in source);
	}

	/// <summary>
	/// This constructor leaves filterSource null, so the setters change only local state.
	/// </summary>
	public LiveTokensFilterVM(in LiveTokensFilters tokenFilter)
	{
		setInitial(in tokenFilter);
	}

	/// <summary>
	/// Bits are only ORed in, so this relies on filters starting empty. A threshold is enabled
	/// exactly when its nullable value is present.
	/// </summary>
	private void setInitial(in LiveTokensFilters source)
	{
		if (source.zeroDuration)
			filters |= LiveTokensFilters.eFilters.ZeroDuration;
		loadThreshold(source.textProbability, LiveTokensFilters.eFilters.TextProb, ref m_textProb);
		loadThreshold(source.tokenProbability, LiveTokensFilters.eFilters.TokensProb, ref m_tokenProb);
		loadThreshold(source.textVad, LiveTokensFilters.eFilters.TextVad, ref m_textVad);
		loadThreshold(source.tokenVad, LiveTokensFilters.eFilters.TokensVad, ref m_tokenVad);
	}

	private bool getBit(LiveTokensFilters.eFilters bit)
	{
		return (filters & bit) != LiveTokensFilters.eFilters.None;
	}

	/// <summary>
	/// CallerMemberName fills propName with the calling property's name, for example
	/// "textVadEnabled", so the event names the right property.
	/// </summary>
	private void setBit(LiveTokensFilters.eFilters bit, bool val, [CallerMemberName] string? propName = null)
	{
		lock (syncRoot)
		{
			if (val)
				filters |= bit;
			else
				filters &= ~bit;
		}
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		filterSource?.update(getFilters());
	}

	public bool zeroDuration
	{
		get => getBit(LiveTokensFilters.eFilters.ZeroDuration);
		set => setBit(LiveTokensFilters.eFilters.ZeroDuration, value);
	}

	public bool textProbEnabled
	{
		get => getBit(LiveTokensFilters.eFilters.TextProb);
		set => setBit(LiveTokensFilters.eFilters.TextProb, value);
	}

	public bool tokenProbEnabled
	{
		get => getBit(LiveTokensFilters.eFilters.TokensProb);
		set => setBit(LiveTokensFilters.eFilters.TokensProb, value);
	}

	public bool textVadEnabled
	{
		get => getBit(LiveTokensFilters.eFilters.TextVad);
		set => setBit(LiveTokensFilters.eFilters.TextVad, value);
	}

	public bool tokenVadEnabled
	{
		get => getBit(LiveTokensFilters.eFilters.TokensVad);
		set => setBit(LiveTokensFilters.eFilters.TokensVad, value);
	}

	public float textProbability
	{
		get => m_textProb;
		set => setFloat(ref m_textProb, value);
	}

	public float tokenProbability
	{
		get => m_tokenProb;
		set => setFloat(ref m_tokenProb, value);
	}

	public float textVad
	{
		get => m_textVad;
		set => setFloat(ref m_textVad, value);
	}

	public float tokenVad
	{
		get => m_tokenVad;
		set => setFloat(ref m_tokenVad, value);
	}

	private void setFloat(ref float field, float val)
	{
		lock (syncRoot)
			field = val;
		filterSource?.update(getFilters());
	}

	public LiveTokensFilters getFilters()
	{
		lock (syncRoot)
		{
			// Converts percentages back to fractions, for example 75 becomes 0.75. The bit set is
			// passed unchanged, so disabled thresholds keep their values.
			return new LiveTokensFilters(
				filters, 
				textProbability / 100,
				tokenProbability / 100,
				textVad /100, 
				tokenVad / 100);
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	public void reset()
	{
		var filters = filterSource?.reset() ?? LiveTokensDefaultFilter.defaultFilter.getFilters();
		reset(in filters);
	}

	public void reset(in LiveTokensFilters filters)
	{
		lock (syncRoot)
		{
			this.filters = filters.filters;
			// Converts fractions to percentages, for example 0.6 becomes 60. The event with a null
			// name then tells bindings that every property changed. This path does not call
			// filterSource.update.
			m_textProb = filters.m_textProb * 100;
			m_tokenProb = filters.m_tokensProb * 100;
			m_textVad = filters.m_textVad * 100;
			m_tokenVad = filters.m_tokenVad * 100;
		}
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
	}

	/// <summary>
	/// A null threshold leaves both the bit and the stored percentage unchanged.
	/// </summary>
	private void loadThreshold(float? f, LiveTokensFilters.eFilters bit, ref float percent)
	{
		if (!f.HasValue)
			return;
		filters |= bit;
		percent = f.Value * 100;
	}
}
