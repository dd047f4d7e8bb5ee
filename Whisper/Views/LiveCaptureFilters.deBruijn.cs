using System;

namespace Whisper.Views
{
	public static partial class LiveCaptureFilters
	{
		/// <summary>
		/// Bit position for each top 5 bits of a single set bit multiplied by MultiplyDeBruijnBitPosition.
		/// A property over constant data rather than a field, so s_reasons can use it whatever the
		/// order the static fields of the two parts are initialized in.
		/// </summary>
		static ReadOnlySpan<byte> TrailingZeroCountDeBruijn => new byte[32]
		{
			0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8,
			31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9
		};
	}
}
