using System;
using System.Runtime.InteropServices;

namespace Whisper
{
	/// <summary>
	/// A language code of up to 4 ASCII characters packed into 32 bits, first character in the
	/// lowest byte: "en" is 0x6E65. Zero, from null or "", asks for language detection.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct LanguageID
	{
		readonly uint m_packed;

		public LanguageID(string? id)
		{
			m_packed = 0;
			if(string.IsNullOrEmpty(id))
				return;
			for(int i = 0; i < id.Length; i++)
				m_packed |= (uint)id[i] << (i * 8);
		}

		/// <summary>
		/// The code of a packed value, such as the one onSpokenLanguage reports; "" for zero.
		/// </summary>
		public static string unpack(uint packed)
		{
			Span<char> chars = stackalloc char[4];
			int length = 0;
			for(; length < 4 && packed != 0; length++, packed >>= 8)
				chars[length] = (char)(packed & 0xFF);
			return new string(chars.Slice(0, length));
		}
	}
}
