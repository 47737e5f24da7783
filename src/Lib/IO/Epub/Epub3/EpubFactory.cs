using System.IO;

namespace Lib.IO.Epub.Epub3
{
    /// <summary>
    /// EPUBオブジェクトの作成を行います。
    /// </summary>
    public class EpubFactory : IEpubFactory
    {
        /// <summary>
        /// EPUB3の <see cref="IEpubCreator"/> オブジェクトを作成します。
        /// </summary>
        /// <param name="stream">
        /// EPUB出力先のStreamオブジェクト。
        /// </param>
        /// <param name="language">BCP47で定義されている言語情報。例えば、"ja"、"en"。</param>
        /// <param name="title">書名。</param>
        /// <returns>
        /// <see cref="IEpubCreator"/> を実装するオブジェクト <see cref="EpubCreator"/>
        /// </returns>
        public IEpubCreator CreateEpubCreator(Stream stream, string language, string title)
        {
            return new EpubCreator(stream, language, title);
        }

        /// <summary>
        /// EPUB3の <see cref="IEpubCreator"/> オブジェクトを作成します。
        /// </summary>
        /// <param name="stream">
        /// EPUB出力先のStreamオブジェクト。
        /// </param>
        /// <param name="language">BCP47で定義されている言語情報。例えば、"ja"、"en"。</param>
        /// <param name="titles">書名。</param>
        /// <param name="xhtmlConverterProvider">XHTML変換機能プロバイダ。既定の場合は、<c>null</c>を指定。</param>
        /// <returns>
        /// <see cref="IEpubCreator"/> を実装するオブジェクト <see cref="EpubCreator"/>
        /// </returns>
        public IEpubCreator CreateEpubCreator(Stream stream, string language, BookTitle[] titles, IXhtmlConverterProvider xhtmlConverterProvider)
        {
            return new EpubCreator(stream, language, titles, xhtmlConverterProvider);
        }

        /// <summary>
        /// EPUB3の <see cref="INavigationBuilder"/> オブジェクトを作成します。
        /// </summary>
        /// <param name="language">BCP47で定義されている言語情報。</param>
        /// <param name="title">book title.</param>
        /// <param name="writingMode">書字方向</param>
        /// <returns>
        /// <see cref="INavigationBuilder"/> を実装するオブジェクト <see cref="NavigationBuilder"/>
        /// </returns>
        public INavigationBuilder CreateNavigationBuilder(string language, string title, EpubWritingMode? writingMode)
        {
            return new NavigationBuilder(language, title, writingMode);
        }
    }
}
