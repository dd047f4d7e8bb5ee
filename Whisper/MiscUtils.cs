namespace Whisper
{
	public static class MiscUtils
	{
		/// <summary>
		/// The count with the noun, plural unless the count is 1: "1 token", "3 tokens"
		/// </summary>
		public static string pluralString(this int count, string noun) =>
			(count == 1) ? $"{count} {noun}" : $"{count} {noun}s";

		public static int clamp(this int value, int min, int max) => Math.Clamp(value, min, max);
	}
}
