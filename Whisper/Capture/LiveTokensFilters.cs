/*
 * Holds an immutable set of optional token filters. A bit mask of eFilters records which filters
 * are on, and four floats hold thresholds that only mean something when their bit is set. The
 * public properties read unset thresholds back as null. Both constructors leave thresholds whose
 * bit is clear at zero, which keeps equals a plain field-by-field comparison. defaults asks
 * LiveTokensDefaultFilter for the stock set.
 */
using System;

namespace Whisper.Capture
{
	public readonly struct LiveTokensFilters
	{
		public bool               anyEnabledFilter => filters != eFilters.None;
		public bool               zeroDuration     => (filters & eFilters.ZeroDuration) != 0;
		public float?             textProbability  => getFloat(m_textProb, eFilters.TextProb);
		public float?             tokenProbability => getFloat(m_tokensProb, eFilters.TokensProb);
		public float?             textVad          => getFloat(m_textVad, eFilters.TextVad);
		public float?             tokenVad         => getFloat(m_tokenVad, eFilters.TokensVad);

		internal readonly eFilters filters;

		internal readonly float m_textProb, m_tokensProb, m_textVad, m_tokenVad;

		/// <summary>
		/// Example: with filters = TextProb|ZeroDuration, getFloat(m_textProb, TextProb) returns
		/// m_textProb, while getFloat(m_textVad, TextVad) returns null.
		/// </summary>
		private float? getFloat(float field, eFilters bit)
		{
			if((filters & bit) != 0)
			{
				return field;
			}
			return null;
		}

		public LiveTokensFilters(bool zeroDuration, float? textProbability, float? tokenProbability, float? textVad, float? tokenVad)
		{
			// A struct constructor must assign every readonly field, so all four thresholds start
			// at zero and stay zero unless their argument is non-null.
			m_textProb = m_tokensProb = m_textVad = m_tokenVad = 0;
			this.filters = eFilters.None;
			if(zeroDuration)
			{
				filters |= eFilters.ZeroDuration;
			}
			if(textProbability != null)
			{
				filters |= eFilters.TextProb;
				m_textProb = textProbability.Value;
			}
			if(tokenProbability != null)
			{
				filters |= eFilters.TokensProb;
				m_tokensProb = tokenProbability.Value;
			}
			if(textVad != null)
			{
				filters |= eFilters.TextVad;
				m_textVad = textVad.Value;
			}
			if(tokenVad != null)
			{
				filters |= eFilters.TokensVad;
				m_tokenVad = tokenVad.Value;
			}
		}

		/// <summary>
		/// Takes thresholds for all four filters but keeps only those whose bit is set in filters;
		/// the others stay zero.
		/// </summary>
		internal LiveTokensFilters(eFilters filters,
			float textProbability, float tokenProbability, float textVad, float tokenVad)
		{
			m_textProb = m_tokensProb = m_textVad = m_tokenVad = 0;
			this.filters = filters;
			if((filters & eFilters.TextProb) != 0)
			{
				this.m_textProb = textProbability;
			}
			if((filters & eFilters.TokensProb) != 0)
			{
				m_tokensProb = tokenProbability;
			}
			if((filters & eFilters.TextVad) != 0)
			{
				m_textVad = textVad;
			}
			if((filters & eFilters.TokensVad) != 0)
			{
				m_tokenVad = tokenVad;
			}
		}

		public bool equals(in LiveTokensFilters that)
		{
			if(this.filters != that.filters)
			{
				return false;
			}
			if(this.m_textProb != that.m_textProb)
			{
				return false;
			}
			if(this.m_tokensProb != that.m_tokensProb)
			{
				return false;
			}
			if(this.m_textVad != that.m_textVad)
			{
				return false;
			}
			if(this.m_tokenVad != that.m_tokenVad)
			{
				return false;
			}
			return true;
		}

		public static LiveTokensFilters defaults()
		{
			return LiveTokensDefaultFilter.defaultFilter.getFilters();
		}

		[Flags]
		internal enum eFilters : uint
		{
			None = 0,
			TextProb = 1 << 0,
			TokensProb = 1 << 1,
			TextVad = 1 << 2,
			TokensVad = 1 << 3,
			ZeroDuration = 1 << 4,
		}
	}
}
