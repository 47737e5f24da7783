/*
 * Defines an EPUB builder that takes book metadata through properties and content through the
 * AddEntry and InsertEntry methods, plus enums for writing mode and comic layout. It extends
 * IDisposable and also has Close, so implementations hold an open output until it is closed or
 * disposed.
 */
namespace Lib.IO.Epub {
	using System;
	using System.IO;

	public interface IEpubCreator : IDisposable {
		string Language { get; set; }
		BookTitle[] Titles { get; set; }
		BookCreator[] Creators { get; set; }
		string Publisher { get; set; }
		string CoverPage { get; set; }
		string NavPage { get; set; }
		bool NavVisible { get; set; }
		EpubWritingMode WritingMode { get; set; }
		ComicOption Comic { get; set; }

		void AddEntryFromFile(string entryName, string fileName);
		void AddEntryFromFile(string entryName, string fileName, MediaType mediaType);
		void AddEntryFromString(string entryName, string text);
		void AddEntryFromString(string entryName, string text, string cssName);
		/// <summary>
		/// The full text overload. Blank line handling, the ruby dictionary with rubyOnce, and the
		/// viewport size match the settings IXhtmlConverter exposes.
		/// </summary>
		void AddEntryFromString(string entryName, string text, string cssName, bool includeTags, XhtmlBlankLineConvert blankLineConvert, RubyDictionary rubyDictionary, bool rubyOnce, int viewportWidth, int viewportHeight);
		void AddEntryFromXhtmlString(string entryName, string xhtml);
		void AddEntryFromStream(string entryName, Stream stream, MediaType mediaType);
		/// <summary>
		/// Unlike the AddEntry methods, this takes an index for where the new entry goes.
		/// </summary>
		void InsertEntryFromStream(string entryName, Stream stream, MediaType mediaType, int index);

		void Close();
	}

	/// <summary>
	/// Horizontal top to bottom, or vertical with lines running right to left.
	/// </summary>
	public enum EpubWritingMode {
		HorizontalTb,
		VerticalRl,
	};
	public enum ComicSpread {
		Auto,
		None,
		Portrait,
		Landscape,
		Both,
	}
	public enum ComicOrientation {
		Auto,
		Portrait,
		Landscape,
	}
	public enum ComicPageSpreadStart {
		OnePage,
		TwoPages,
	}
}
