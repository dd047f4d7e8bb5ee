/*
 * Builds an RTF document from paragraphs and words. Body text goes into one builder as words
 * arrive, and each distinct highlight colour gets an entry in a colour table. result wraps a
 * header, the colour table and the body into a single group. Paragraph calls arrive through the
 * iRichTextBuilderImpl interface, which also lets a caller record the current length and cut the
 * body back to it.
 */
using System.Collections.Generic;
using System.Text;

using Whisper.Views;

namespace Whisper.ViewModels
{
	/// <summary>
	/// A builder for RTF (for display in Text content in WPF)
	/// </summary>
	internal sealed class RtfBuilder : iRichTextBuilderImpl
	{
		public void clear()
		{
			sb.Clear();
			sbOuter.Clear();
			colours.Clear();
			coloursTable.Clear();
		}

		/// <summary>
		/// Get 1-based colour index in the colour table, adding the colour when it's new
		/// </summary>
		private int addColour(float prob)
		{
			var rgb = ColourInterpolator.colour(prob);
			int index;
			if (colours.TryGetValue(rgb, out index))
				return index;

			// Index 0 is the automatic colour, written as the empty entry before the first
			// semicolon. So the first new colour gets 1, the next gets 2, and a repeated colour
			// reuses its index.
			index = colours.Count + 1; // exclude "auto"
			colours.Add(rgb, index);
			coloursTable.Add(rgb);
			return index;
		}

		private static void encodeText(StringBuilder sb, string text)
		{
			foreach (var c in text)
			{
				if (c > 127)
				{
					sb.Append(@"\u");
					sb.Append((short)c);
					sb.Append('?');
					continue;
				}
				switch (c)
				{
					case '\\': sb.Append(@"\\"); break;
					case '{': sb.Append(@"\{"); break;
					case '}': sb.Append(@"\}"); break;
					case '\n': sb.Append(@"\line "); break;
					case '\r': break;
					case ' ': sb.Append(@"\'20"); break;
					default: sb.Append(c); break;
				}
			}
		}

		public void addPlainText(string text)
		{
			sb.Append(@"\ql ");
			encodeText(sb, text);
			sb.AppendLine(@"\par");
		}

		public RichTextParagraph openParagraph() => new RichTextParagraph(this);

		int iRichTextBuilderImpl.currentLength => sb.Length;

		void iRichTextBuilderImpl.paragraphOpen() => sb.Append(@"\ql ");

		void iRichTextBuilderImpl.paragraphClose() => sb.AppendLine(@"\par");

		void iRichTextBuilderImpl.truncateToLength(int cc) => sb.Length = cc;

		void iRichTextBuilderImpl.addWord(string text, WordFormatting wf)
		{
			if (!wf.shouldHighlight && !wf.strike)
			{
				encodeText(sb, text);
				return;
			}
			if (wf.shouldHighlight)
			{
				var highlightColIndex = addColour(wf.highlight);
				sb.AppendFormat(@"\highlight{0} ", highlightColIndex);
			}
			if (wf.strike)
				sb.Append(@"\strike ");
			encodeText(sb, text);
			// Formatting is switched off after each word so it does not carry over to the next
			// one.
			if (wf.shouldHighlight)
				sb.Append(@"\highlight0 ");
			if (wf.strike)
				sb.Append(@"\strike0 ");
		}

		public bool anyText => sb.Length > 0;

		public string result()
		{
			sbOuter.Clear();
			sbOuter.AppendLine(@"{\rtf1\ansi");
			if (coloursTable.Count > 0)
			{
				sbOuter.AppendLine(@"{\colortbl ;");
				foreach (var c in coloursTable)
				{
					// Colours are packed as 0xRRGGBB, so 0xFF8000 gives red 255, green 128, blue
					// 0.
					byte r = (byte)(c>>(2*8));
					byte g = (byte)(c>>(1*8));
					byte b = (byte)(c>>(0*8));
					sbOuter.AppendFormat(@"\red{0}\green{1}\blue{2};", r,g,b);
					sbOuter.AppendLine();
				}
				sbOuter.AppendLine("}");
			}
			sbOuter.Append(sb);
			sbOuter.Append('}');
			return sbOuter.ToString();
		}

		private readonly StringBuilder sb = new StringBuilder();
		private readonly StringBuilder sbOuter = new StringBuilder();
		private readonly Dictionary<uint,int> colours = new Dictionary<uint, int>();
		private readonly List<uint> coloursTable = new List<uint>();
	}
}
