using System.Collections.Generic;
using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// Rendering functions for the filter reasons of <see cref="WordStatus"/> values.
	/// </summary>
	public static partial class LiveCaptureFilters
	{
		/// <summary>
		/// Builds a table indexed by flag bit position, so each single-bit WordStatus flag maps to
		/// its description; the zero value None is skipped and the array has one slot fewer than
		/// the enum has values.
		/// </summary>
		private static string[] listFilterReasons()
		{
			var r = EnumDescriptions.reflect<WordStatus>();
			var table = new string[r.Length - 1];
			foreach (var kvp in r)
			{
				if ((byte)kvp.Key == 0) continue;
				// Position of the flag's lowest set bit; assumes each non-zero value is a single
				// bit below the array length, otherwise the store is out of range.
				int i = tzcnt((byte)kvp.Key);
				table[i] = kvp.Value;
			}
			return table;
		}

		private static readonly string[] s_reasons = listFilterReasons();

		/// <summary>
		/// Returns the descriptions of the individual <see cref="WordStatus"/> flags
		/// that have been set for the given <paramref name="status"/>.
		/// </summary>
		public static IEnumerable<string> reasons(WordStatus status)
		{
			uint i = (byte)status;
			// Yields one description per set bit, lowest bit first; None yields nothing.
			while (i != 0)
			{
				int j = tzcnt(i);
				// Clears the bit just reported, e.g. 0b0110 becomes 0b0100, so the loop runs once
				// per set bit.
				i = blsr(i);
				yield return s_reasons[j];
			}
		}

		const int MultiplyDeBruijnBitPosition = 0x077CB531;

		/// <summary>
		/// Count trailing zero bits in an integer
		/// </summary>
		/// <param name="value">the value to count</param>
		/// <returns>the number of trailing zero bits</returns>
		static int tzcnt(uint value)
		{
			// Zero has no set bit, and isolating the lowest bit below would give zero, so this
			// returns the bit width instead.
			if (value == 0) return 32;

			// value & -value isolates the lowest set bit; multiplying by the constant puts a
			// unique 5-bit pattern in the top bits, which indexes the lookup table.
			return TrailingZeroCountDeBruijn[(int)(((value & (uint)-(int)value) * (uint)MultiplyDeBruijnBitPosition) >> 27)];
		}

		/// <summary>
		/// Reset lowest set bit
		/// </summary>
		/// <param name="i">input</param>
		static uint blsr(uint i) => i & (i - 1);
	}
}
