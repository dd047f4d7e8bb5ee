/*
 * Builds the same content through RichTextParagraph with RtfBuilder and with HtmlBuilder. The RTF
 * output is checked for escaping and for one shared colour-table entry per highlight colour, and
 * the HTML output for clipboard header offsets that count UTF-8 bytes.
 */
using System.Text;
using System.Text.RegularExpressions;
using Whisper.ViewModels;

namespace Whisper.Tests;

public class RichTextTests
{
	// Probability 1 and 0 give the two ends of the highlight scale, 0xAAFFCC and 0xFF8877
	static void addWords(iRichTextBuilderImpl builder)
	{
		var p = new RichTextParagraph(builder);
		// As the expected output shows, a true first argument strikes the word through, and a
		// probability gives it a highlight.
		p.addWord(" hi", new WordFormatting(false, 1.0f));
		p.addWord(" x", new WordFormatting(true));
		p.addWord(" yo", new WordFormatting(true, 0.0f));
		p.addWord(" hi", new WordFormatting(false, 1.0f));
		p.Dispose();
		// An empty paragraph leaves nothing behind
		new RichTextParagraph(builder).Dispose();
	}

	[Fact]
	public void rtfEscapesAndSharesColours()
	{
		var rtf = new RtfBuilder();
		// Backslash, braces, CRLF and a non-ASCII letter each need RTF escaping.
		rtf.addPlainText("a\\b {c}\r\nü");
		addWords(rtf);
		string expected = """
			{\rtf1\ansi
			{\colortbl ;
			\red170\green255\blue204;
			\red255\green136\blue119;
			}
			\ql a\\b\'20\{c\}\line \u252?\par
			\ql \highlight1 \'20hi\highlight0 \strike \'20x\strike0 \highlight2 \strike \'20yo\highlight0 \strike0 \highlight1 \'20hi\highlight0 \par

			""";
		// The raw string ends with a newline, so the closing brace is added after it.
		Assert.Equal(expected.Replace("\n", Environment.NewLine) + "}", rtf.result());
	}

	[Fact]
	public void htmlOffsetsCountUtf8Bytes()
	{
		var html = new HtmlBuilder();
		html.addPlainText("a<b> & ü\n");
		addWords(html);
		string body = "<div style=\"font-family:Calibri;\">a&lt;b&gt; &amp; ü\r\n</div>" + Environment.NewLine +
			"<div style=\"font-family:Calibri;\"><span style=\"background-color:#AAFFCC\"> hi</span><s> x</s>" +
			"<span style=\"background-color:#FF8877\"><s> yo</s></span><span style=\"background-color:#AAFFCC\"> hi</span></div>\r\n";
		string result = html.result();

		// Each offset is a 10-digit decimal field in the header.
		int offset(string name) => int.Parse(Regex.Match(result, name + @":(\d{10})\r\n").Groups[1].Value);
		// The offsets count bytes, so slicing uses the UTF-8 bytes; "ü" is two bytes there.
		byte[] bytes = Encoding.UTF8.GetBytes(result);
		string slice(int begin, int end) => Encoding.UTF8.GetString(bytes, begin, end - begin);
		Assert.StartsWith("Version:0.9\r\n", result);
		Assert.Matches(@"^<html>.*</html>$", slice(offset("StartHTML"), offset("EndHTML")).ReplaceLineEndings(""));
		// The fragment is expected to end with an empty transparent span.
		Assert.Equal(body + "<span style=\"background-color:transparent;\"></span>\r\n", slice(offset("StartFragment"), offset("EndFragment")));
	}
}
