/*
 * Maps a probability to a packed RGB colour by interpolating in HSV between two fixed colours,
 * passing unlikely first, probable second and prob as the blend factor.
 */
using System.Numerics;

namespace Whisper.Views;

internal static class ColourInterpolator
{
	/// <summary>
	/// These static fields can read the constants declared below them, because constants are fixed
	/// at compile time rather than initialised in order.
	/// </summary>
	private static readonly Vector3 probable = WhisperFactory.hsvFromRgb(colourProbable);
	private static readonly Vector3 unlikely = WhisperFactory.hsvFromRgb(colourUnlikely);
	private const uint colourProbable = 0xAAFFCC;
	private const uint colourUnlikely = 0xFF8877;

	public static uint colour(float prob)
	{
		var hsv = WhisperFactory.hsvInterpolate(unlikely, probable, prob);
		return WhisperFactory.rgbFromHsv(hsv);
	}
}
