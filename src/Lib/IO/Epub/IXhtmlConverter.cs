/*
 * Converts source text to XHTML, as an XDocument or a string, using blank line handling, ruby
 * options and a viewport. Converters come from an IXhtmlConverterProvider, so each caller can get
 * its own instance with its own settings.
 */
namespace Lib.IO.Epub {
	using System.Xml.Linq;

	public interface IXhtmlConverterProvider {
		IXhtmlConverter CreateXhtmlConverter();
	}

	public interface IXhtmlConverter {
		string Language { get; }
		XhtmlBlankLineConvert BlankLineConvert { get; set; }
		bool RubyOnce { get; set; }
		RubyDictionary RubyDictionary { get; set; }
		void SetViewport(int width, int height);
		XDocument ToXhtmlDocument(string src, string title, EpubWritingMode writingMode, bool includeTags);
		XDocument ToXhtmlDocument(string src, string title, string cssName, bool includeTags);
		string ToXhtml(string src, string title, EpubWritingMode writingMode, bool includeTags);
		string ToXhtml(string src, string title, string cssName, bool includeTags);
		string CreateStyle(EpubWritingMode writingMode, string separator);
	}

	/// <summary>
	/// How blank lines in the source are treated: preserved, ignored, or turned into page breaks.
	/// </summary>
	public enum XhtmlBlankLineConvert {
		Preserve,
		Ignore,
		PageBreak
	}

}
