/*
 * Factory for EPUB creators that write to a stream, and for navigation builders. The fuller
 * creator overload takes typed titles and a provider of XHTML converters.
 */
namespace Lib.IO.Epub {
	using System.IO;

	public interface IEpubFactory {
		IEpubCreator CreateEpubCreator(Stream stream, string language, string title);
		IEpubCreator CreateEpubCreator(Stream stream, string language, BookTitle[] titles, IXhtmlConverterProvider xhtmlConverterProvider);
		INavigationBuilder CreateNavigationBuilder(string language, string title, EpubWritingMode? writingMode);
	}
}
