namespace Whisper.ViewModels
{
	/// <summary>
	/// Builds rich text, a paragraph at a time, for export or the clipboard.
	/// </summary>
	internal interface iRichTextBuilder
	{
		void clear();
		bool anyText { get; }
		string result();

		/// <summary>
		/// Adds the text as a paragraph of its own, without formatting
		/// </summary>
		void addPlainText(string text);
	}
}
