/*
 * Fluent builder for navigation markup: each setter, Add, Indent and Unindent returns the builder
 * so calls chain, and ToNavigationString produces the result.
 */
namespace Lib.IO.Epub {
	
	public interface INavigationBuilder {
		INavigationBuilder SetTitle(string title);
		INavigationBuilder SetLanguage(string language);
		INavigationBuilder SetWritingMode(EpubWritingMode? writingMode);
		INavigationBuilder SetNavTitle(string navTitle);

		INavigationBuilder Add(string link, string name);
		INavigationBuilder Indent();
		INavigationBuilder Indent(string name);
		INavigationBuilder Unindent();

		string ToNavigationString();
	}
}
