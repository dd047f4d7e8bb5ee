/*
 * Builds text in the Windows clipboard HTML format. Words and paragraphs are appended as escaped
 * HTML into one StringBuilder, and produceResult wraps that body in the header, the html and body
 * tags, and the fragment markers the format expects. Paragraphs go through RichTextParagraph,
 * which writes the opening div; on dispose it either closes the div or truncates the buffer back
 * to where it started, so a paragraph that got no words leaves nothing behind. The header's byte
 * offsets are measured once in the constructor and shifted by the body size at output time.
 * produceResult replaces the buffer with the full output, so clear() must run before building
 * again.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using Whisper.Views;

namespace Whisper.ViewModels
{
#nullable enable
	/// <summary>
	/// Holds serialized rich text representation
	/// </summary>
	internal class HtmlBuilder : iRichTextBuilderImpl
	{
		readonly StringBuilder sb = new StringBuilder();

		/// <summary>
		/// These are the offsets of the markers in an output with an empty body. Body text sits
		/// between StartFragment and EndFragment, so only the two end offsets move with it.
		/// </summary>
		readonly int startHtml;
		readonly int endHtml;
		readonly int startFragment;
		readonly int endFragment;

		public void clear() => sb.Clear();

		public HtmlBuilder()
		{
			// Returns the index just past the needle; e.g. "ab</html>" gives 2 + 7 = 9.
			int indexOfEnd( string str, string needle ) => str.IndexOf( needle ) + needle.Length;

			// Measures a render with an empty body. The fields are still zero here, but every
			// header number is padded to ten digits, so their values don't change the layout.
			string appendStr = produceResult();
			startHtml      = appendStr.IndexOf( "<html>" );
			endHtml        = indexOfEnd( appendStr, "</html>" );
			startFragment  = indexOfEnd( appendStr, "<!--StartFragment-->" );
			endFragment    = appendStr.IndexOf( "<!--EndFragment-->" );

			// produceResult left the measured output in the buffer, so it has to be cleared.
			clear();
		}

		// This HTML escaping actually isn't specified anywhere,
		// I just tried setting Medium.com text to Outlook email client until it worked
		private static void encodeText( StringBuilder sb, string text )
		{
			foreach( char c in text )
			{
				switch( c )
				{
				// Carriage returns are dropped and each line feed becomes CRLF, so both LF and
				// CRLF input end up as one CRLF; e.g. "a<b\r\n" yields "a&lt;b\r\n".
				case '\r': break;
				case '\n': sb.Append( "\r\n" ); break;
				case '&': sb.Append( "&amp;" ); break;
				case '<': sb.Append( "&lt;"  ); break;
				case '>': sb.Append( "&gt;"  ); break;
				default: sb.Append( c ); break;
				}
			}
		}

		public void addPlainText( string text )
		{
			sb.Append( "<div style=\"font-family:Calibri;\">" );
			encodeText( sb, text );
			sb.AppendLine( "</div>" );
		}

		public RichTextParagraph openParagraph() => new RichTextParagraph( this );

		public string produceResult()
		{
			string body = sb.ToString();
			// Header offsets count bytes, so the body is measured in UTF-8. The header and markers
			// are ASCII, so the character indices measured in the constructor equal byte offsets.
			int bodyBytes = Encoding.UTF8.GetByteCount( body );
			sb.Clear();

			sb.Append( "Version:0.9\r\n" );
			sb.AppendFormat( "StartHTML:{0:D10}\r\n",          startHtml + 0        );
			sb.AppendFormat( "EndHTML:{0:D10}\r\n",            endHtml + bodyBytes  );
			sb.AppendFormat( "StartFragment:{0:D10}\r\n",      startFragment + 0    );
			sb.AppendFormat( "EndFragment:{0:D10}\r\n",        endFragment + bodyBytes );

			sb.Append( "<html>\r\n<body>\r\n<!--StartFragment-->" );
			sb.Append( body );
			sb.Append( "<span style=\"background-color:transparent;\"></span>\r\n<!--EndFragment-->\r\n" );
			sb.Append( "</body>\r\n</html> " );
			// WPF RichTextBox doesn't like the ending between "</html> " and "\r\n"

			return sb.ToString();
		}
		public string result() => produceResult();

		public bool anyText => sb.Length > 0;

		int iRichTextBuilderImpl.currentLength => sb.Length;

		void iRichTextBuilderImpl.paragraphOpen()
		{
			sb.Append( "<div style=\"font-family:Calibri;\">" );
		}
		void iRichTextBuilderImpl.paragraphClose()
		{
			sb.Append( "</div>\r\n" );
		}

		void iRichTextBuilderImpl.truncateToLength( int cc )
		{
			sb.Length = cc;
		}

		void iRichTextBuilderImpl.addWord( string text, WordFormatting wf )
		{
			// A word with neither highlight nor strike-through gets no wrapping tags.
			if( !wf.shouldHighlight && !wf.strike )
			{
				encodeText( sb, text );
				return;
			}

			if( wf.shouldHighlight )
			{
				// Only the low 24 bits are kept and printed as six hex digits, the RGB part of a
				// CSS colour.
				uint colour = ColourInterpolator.colour( wf.highlight );
				colour &= 0x00_FF_FF_FF;
				sb.AppendFormat( $"<span style=\"background-color:#{colour:X6}\">" );
			}

			if( wf.strike )
				sb.Append( "<s>" );

			encodeText( sb, text );

			if( wf.strike )
				sb.Append( "</s>" );

			if( wf.shouldHighlight )
				sb.Append( "</span>" );
		}
	}

	internal interface iRichTextBuilderImpl : iRichTextBuilder
	{
		int currentLength { get; }
		void paragraphOpen();
		void paragraphClose();

		void truncateToLength( int cc );
		void addWord( string text, WordFormatting wf );
	}

	/// <summary>
	/// Helper struct for using PUSH/POP pattern with IDisposable.
	///
	/// This struct stores length of "format description" before paragraph is appended,
	/// upon line being empty, restores "format description" to that state.
	/// </summary>
	internal struct RichTextParagraph : IDisposable
	{
		readonly iRichTextBuilderImpl   builder;
		readonly int                 initialLength;
		bool                         anyWords;

		public RichTextParagraph( iRichTextBuilderImpl builder )
		{
			this.builder = builder;
			// This is the length before the opening tag, the point Dispose truncates back to when
			// no word was added.
			this.initialLength = builder.currentLength;
			this.anyWords = false;

			builder.paragraphOpen();
		}

		/// <summary>
		/// Meant for a using block: it closes the paragraph only when a word was written, and
		/// otherwise removes the opening tag as well.
		/// </summary>
		public void Dispose()
		{
			if( anyWords )
			{
				builder.paragraphClose();
				return;
			}

			builder.truncateToLength( initialLength );
		}

		public void addWord( string text, WordFormatting wf )
		{
			anyWords = true;
			builder.addWord( text, wf );
		}
	}
}
