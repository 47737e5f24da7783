/*
 * Builds an EPUB 3 package as a zip written to a stream supplied by the caller. The constructor
 * writes the mimetype entry and a container file that points at OEBPS/content.opf. Each Add or
 * Insert call writes a content entry under OEBPS/ at once and records its media type in contents
 * and its reading position in contentsList. Dispose, or Close, builds the package document from
 * those records and the metadata properties, writes it as the last entry, then closes the zip.
 * CoverPage and NavPage accept only names that have already been added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Lib.IO.Epub.Epub3
{
    /// <summary>
    /// EPUB3の作成機能を提供します。
    /// </summary>
    public class EpubCreator : IEpubCreator
    {
        /// <summary>
        /// Maps each entry name to its media type. Dictionary.Add throws ArgumentException for a
        /// second entry with the same name. The keys are also what CoverPage and NavPage check
        /// against.
        /// </summary>
        private readonly Dictionary<string, MediaType> contents = new Dictionary<string, MediaType>();
        /// <summary>
        /// Holds entry names in manifest and spine order. This order differs from the zip's write
        /// order when InsertEntryFromStream places an entry at an index.
        /// </summary>
        private readonly List<string> contentsList = new List<string>();
        private readonly ZipFileCreator zip;
        /// <summary>
        /// Set by Dispose so that the package document is written and the zip closed only once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Optional. When null, AddEntryFromString builds a default converter for each page.
        /// </summary>
        private readonly IXhtmlConverterProvider xhtmlConverterProvider;
        private string language;
        private BookTitle[] titles;

        /// <summary>
        /// 言語情報を取得または設定します。<c>null</c> または <see cref="String.Empty"/> を設定した場合は、<see cref="ArgumentException"/> が発生します。
        /// </summary>
        /// <value>
        /// 言語情報
        /// </value>
        public string Language
        {
            get { return this.language; }
            set
            {
                // The constructor assigns through this setter, so an empty language is rejected
                // before any zip entry is written.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException();
                }
                this.language = value;
            }
        }
        /*
            https://developer.mozilla.org/ja/docs/Web/HTML/Global_attributes/dir
            https://developer.mozilla.org/ja/docs/Web/HTML/Global_attributes/lang
            http://wiki.whatwg.org/wiki/Dir
            http://wiki.whatwg.org/wiki/Language_tags
            
            コンストラクター： language を null にできない
            セッター：        language を null にできない
        */

        /// <summary>
        /// 書名情報を取得または設定します。
        /// </summary>
        /// <value>書名情報の配列</value>
        public BookTitle[] Titles
        {
            get { return this.titles; }
            set
            {
                // At least one title is required because the XHTML conversion and the package
                // document both read Titles[0].
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentException();
                }
                this.titles = value;
            }
        }

        /// <summary>
        /// 著者名情報を取得または設定します。
        /// </summary>
        /// <value>
        /// 著者名情報の配列
        /// </value>
        public BookCreator[] Creators { get; set; }

        /// <summary>
        /// 出版社名を取得または設定します。
        /// </summary>
        /// <value>
        /// 出版社名
        /// </value>
        public string Publisher { get; set; }

        /// <summary>
        /// 表紙画像に使用するページの名称を取得または設定します。
        /// </summary>
        /// <value>
        /// 表紙画像に使用するページの名称、使用しない場合は <c>null</c>
        /// </value>
        public string CoverPage
        {
            get { return this.coverPage; }
            set
            {
                // Only a name that has already been added is accepted, so set this after adding
                // that entry; null clears the choice.
                if (value == null || contents.Keys.Contains(value))
                {
                    this.coverPage = value;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }
        private string coverPage;

        /// <summary>
        /// 目次に使用するページの名称を取得または設定します。
        /// </summary>
        /// <value>
        /// 目次に使用するページの名称、使用しない場合は <c>null</c>
        /// </value>
        public string NavPage
        {
            get { return this.navPage; }
            set
            {
                // Same rule as CoverPage: the name must already be in contents, or be null.
                if (value == null || contents.Keys.Contains(value))
                {
                    this.navPage = value;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }
        private string navPage;

        /// <summary>
        /// NAVページの表示状態を取得または設定します。
        /// </summary>
        /// <value>
        ///   <c>true</c> ならNAVページを表示、 <c>false</c> ならNAVページを非表示
        /// </value>
        public bool NavVisible { get; set; }

        /// <summary>
        /// 本文テキストを書字方向を取得または設定します。
        /// </summary>
        /// <value>
        /// 横書き: EpubWritingMode.HorizontalTb
        /// 縦書き: EpubWritingMode.VerticalRl
        /// </value>
        public EpubWritingMode WritingMode { get; set; }

        /// <summary>
        /// 漫画(コミック)作成の設定を取得または設定します。
        /// </summary>
        /// <value>
        /// 漫画(コミック)作成の設定
        /// </value>
        public ComicOption Comic { get; set; }

        /// <summary>
        /// <see cref="EpubCreator"/>の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="stream">
        /// EPUB出力先のStreamオブジェクト。
        /// </param>
        /// <param name="language">BCP47で定義されている言語情報。例えば、"ja"、"en"。</param>
        /// <param name="title">書名。</param>
        /// <exception cref="ArgumentException">
        /// language、title が異常な場合。
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// language、title が <c>null</c> の場合。
        /// </exception>
        public EpubCreator(Stream stream, string language, string title)
            : this(stream, language, new BookTitle[] { new BookTitle(title) }, null)
        {
        }

        /// <summary>
        /// <see cref="EpubCreator"/>の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="stream">
        /// EPUB出力先のStreamオブジェクト。
        /// </param>
        /// <param name="language">BCP47で定義されている言語情報。例えば、"ja"、"en"。</param>
        /// <param name="titles">書名情報。</param>
        /// <param name="xhtmlConverterProvider">XHTML変換機能プロバイダ。既定の場合は、<c>null</c>を指定。</param>
        /// <exception cref="ArgumentException">
        /// language、titles が異常な場合。
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// language、titles が <c>null</c> の場合。
        /// </exception>
        public EpubCreator(Stream stream, string language, BookTitle[] titles, IXhtmlConverterProvider xhtmlConverterProvider)
        {
            this.xhtmlConverterProvider = xhtmlConverterProvider;

            // Language and Titles are checked before the zip is created, so bad arguments throw
            // without writing anything to the stream.
            this.Language = language;
            this.Titles = titles;
            // By default the nav page is shown in the reading order and text runs horizontally,
            // top to bottom.
            this.NavVisible = true;
            this.WritingMode = EpubWritingMode.HorizontalTb;

            this.zip = new ZipFileCreator(stream);
            // mimetype must be the first zip entry, stored uncompressed and without a byte-order
            // mark, as the EPUB container format requires.
            this.zip.AddEntryFromString("mimetype", CreateMimeType(), new UTF8Encoding(false), CompressionLevel.NoCompression);
            // container.xml names fullPath as the package document, and Dispose later writes that
            // document under the same path.
            this.zip.AddEntryFromString("META-INF/container.xml", new MetaInf(EpubCreator.fullPath).ToString());
        }

        /// <summary>
        /// ファイルの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="fileName">ファイル名</param>
        /// <exception cref="ArgumentException">
        /// ファイルの追加に失敗した場合。
        /// </exception>
        public void AddEntryFromFile(string entryName, string fileName)
        {
            // The media type is taken from the file name. When that gives null, the three-argument
            // overload throws ArgumentException.
            AddEntryFromFile(entryName, fileName, MediaType.GetMediaTypeFromFileName(fileName));
        }

        /// <summary>
        /// ファイルの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="fileName">ファイル名</param>
        /// <param name="mediaType">メディアタイプ</param>
        /// <exception cref="ArgumentException">
        /// ファイルの追加に失敗した場合。
        /// </exception>
        public void AddEntryFromFile(string entryName, string fileName, MediaType mediaType)
        {
            if (mediaType == null)
            {
                throw new ArgumentException();
            }
            // The zip stores the entry under OEBPS/, while contents and contentsList keep the bare
            // name. That bare name later becomes the manifest href, relative to the package
            // document in the same folder.
            this.zip.AddEntryFromFile(@"OEBPS/" + entryName, fileName);
            this.contents.Add(entryName, mediaType);
            this.contentsList.Add(entryName);
        }

        /// <summary>
        /// 文字列データの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="text">文字列</param>
        public void AddEntryFromString(string entryName, string text)
        {
            AddEntryFromString(entryName, text, null);
        }

        /// <summary>
        /// 文字列データの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="text">文字列</param>
        /// <param name="cssName">スタイルシート名</param>
        public void AddEntryFromString(string entryName, string text, string cssName)
        {
            // Defaults: the text contains no HTML tags, blank lines are preserved, no ruby is
            // used, and width and height 0 mean an unlimited viewport.
            AddEntryFromString(entryName, text, cssName, false, XhtmlBlankLineConvert.Preserve, null, false, 0, 0);
        }

        /// <summary>
        /// 文字列データの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="text">文字列</param>
        /// <param name="cssName">スタイルシート名</param>
        /// <param name="includeTags">本文テキストにHTMLタグを含むかどうか？</param>
        /// <param name="blankLineConvert">空行の扱い</param>
        /// <param name="rubyDictionary">ルビの対応表</param>
        /// <param name="rubyOnce">ルビは一度だけにする（初出のみ）</param>
        /// <param name="viewportWidth">版面(viewport)の幅。0以下は無制限</param>
        /// <param name="viewportHeight">版面(viewport)の高さ。0以下は無制限</param>
        public void AddEntryFromString(string entryName, string text, string cssName, bool includeTags, XhtmlBlankLineConvert blankLineConvert, RubyDictionary rubyDictionary, bool rubyOnce, int viewportWidth, int viewportHeight)
        {
            IXhtmlConverter conv;
            // Without an injected provider, a default converter for the current Language is built
            // on each call.
            if (xhtmlConverterProvider == null)
            {
                conv = new XhtmlConverterProvider(this.Language).CreateXhtmlConverter();
            }
            else
            {
                conv = xhtmlConverterProvider.CreateXhtmlConverter();
            }
            conv.BlankLineConvert = blankLineConvert;
            conv.SetViewport(viewportWidth, viewportHeight);
            conv.RubyDictionary = rubyDictionary;
            conv.RubyOnce = rubyOnce;
            // With no style sheet, the converter gets the writing mode. With a style sheet, its
            // name is passed instead and WritingMode is not used for that page.
            if (string.IsNullOrEmpty(cssName))
            {
                // Titles[0].Title becomes the page title of every converted page.
                AddEntryFromXhtmlString(entryName, conv.ToXhtml(text, this.Titles[0].Title, this.WritingMode, includeTags));
            }
            else
            {
                AddEntryFromXhtmlString(entryName, conv.ToXhtml(text, this.Titles[0].Title, cssName, includeTags));
            }
        }

        /// <summary>
        /// Xhtml文字列データの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="xhtml">Xhtml文字列</param>
        public void AddEntryFromXhtmlString(string entryName, string xhtml)
        {
            this.zip.AddEntryFromString(@"OEBPS/" + entryName, xhtml);
            // Text and converted pages are always recorded as XHTML, so they are eligible for the
            // spine.
            this.contents.Add(entryName, MediaType.ApplicationXhtml);
            this.contentsList.Add(entryName);
        }

        /// <summary>
        /// ストリームデータの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="stream">ストリーム</param>
        /// <param name="mediaType">メディアタイプ</param>
        public void AddEntryFromStream(string entryName, Stream stream, MediaType mediaType)
        {
            InsertEntryFromStream(entryName, stream, mediaType, -1);
        }

        /// <summary>
        /// ストリームデータの追加。
        /// </summary>
        /// <param name="entryName">コンテンツ名</param>
        /// <param name="stream">ストリーム</param>
        /// <param name="mediaType">メディアタイプ</param>
        /// <param name="index">ファイルの挿入位置</param>
        public void InsertEntryFromStream(string entryName, Stream stream, MediaType mediaType, int index)
        {
            if (mediaType == null)
            {
                throw new ArgumentException();
            }
            this.zip.AddEntryFromStream(@"OEBPS/" + entryName, stream);
            this.contents.Add(entryName, mediaType);
            // A negative index appends. Otherwise List.Insert places the name at that index, and
            // an index past the end throws ArgumentOutOfRangeException. Only the reading order
            // changes, not the zip's entry order.
            if (index < 0)
            {
                this.contentsList.Add(entryName);
            }
            else
            {
                this.contentsList.Insert(index, entryName);
            }
        }

        #region IDisposableインターフェース メソッド

        /// <summary>
        /// Closeを呼び出します。
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// 資源の使用を終了後のクリーンアップ処理を行います。
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing, so Close followed by Dispose writes the package document
            // only once.
            if (this.disposed == false)
            {
                // The OPF must be added before the zip is disposed, because no entries can be
                // added after that. The zip is closed even when the OPF cannot be made.
                try
                {
                    this.zip.AddEntryFromString(EpubCreator.fullPath, CreateOpf());
                }
                finally
                {
                    this.zip.Dispose();
                    this.disposed = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// "mimetype"に記録する内容を生成します。
        /// </summary>
        /// <returns>"mimetype"に記録する内容</returns>
        private string CreateMimeType()
        {
            return @"application/epub+zip";
        }

        /// <summary>
        /// Path of the package document inside the zip, shared by container.xml and Dispose.
        /// </summary>
        private static readonly string fullPath = @"OEBPS/content.opf";

        /// <summary>
        /// "OEBPS/content.opf" に記録するメタデータを生成します。
        /// </summary>
        /// <returns>"OEBPS/content.opf"に記録する内容</returns>
        private string CreateOpf()
        {
            var xd = new XDocument();
            XNamespace p = @"http://www.idpf.org/2007/opf";
            // unique-identifier "bookid" must match the id given to dc:identifier below.
            var xePackage = new XElement(p + "package",
                                new XAttribute("version", "3.0"),
                                new XAttribute("unique-identifier", "bookid"));
            xd.Add(xePackage);
            // The non-empty prefixes from the comic option go in the package's one prefix
            // attribute, separated by spaces.
            if (this.Comic != null)
            {
                var prefixes = this.Comic.GetPrefixes();
                if (prefixes != null)
                {
                    // For prefixes {"a", "", "b"}, the attribute becomes "a" and then "a b". On
                    // the first pass the attribute is missing, and the leading space is trimmed
                    // away.
                    foreach (var prefix in prefixes.Where(x => string.IsNullOrEmpty(x) == false))
                    {
                        xePackage.SetAttributeValue("prefix", ((string)xePackage.Attribute("prefix") + " " + prefix).Trim());
                    }
                }
            }

            XNamespace dc = @"http://purl.org/dc/elements/1.1/";  // パッケージ ドキュメント要素
            var xeMetadata = new XElement(p + "metadata",
                                            new XAttribute(XNamespace.Xmlns + "dc", dc));
            xePackage.Add(xeMetadata);

            // A new random UUID is made on each call, so every generated book gets a different
            // identifier.
            var bookid = "urn:uuid:" + (Guid.NewGuid()).ToString();
            xeMetadata.Add(new XElement(dc + "identifier",
                                        new XAttribute("id", "bookid"),
                                        bookid));
            // A single untyped title is written as a plain dc:title. Anything else gets ids
            // title0, title1, ... so that meta elements can refine them. With two titles, title0
            // gets display-seq 1 and title1 gets display-seq 2. A single typed title gets its
            // title-type but no display-seq.
            if (this.Titles.Length == 1 && string.IsNullOrEmpty(this.Titles[0].TitleType))
            {
                xeMetadata.Add(new XElement(dc + "title", this.Titles[0].Title));
            }
            else
            {
                foreach (var i in Enumerable.Range(0, this.Titles.Length))
                {
                    var id = "title" + i;
                    xeMetadata.Add(new XElement(dc + "title",
                                                new XAttribute("id", id),
                                                this.Titles[i].Title));
                    if (string.IsNullOrEmpty(this.Titles[i].TitleType) == false)
                    {
                        xeMetadata.Add(new XElement(p + "meta",
                                            new XAttribute("refines", "#" + id),
                                            new XAttribute("property", "title-type"),
                                            this.Titles[i].TitleType));
                    }
                    if (this.Titles.Length > 1)
                    {
                        xeMetadata.Add(new XElement(p + "meta",
                                            new XAttribute("refines", "#" + id),
                                            new XAttribute("property", "display-seq"),
                                            (i + 1).ToString()));
                    }
                }
            }
            // A null Creators array writes no creator. Otherwise creators follow the same pattern
            // as titles, and the role meta carries scheme marc:relators.
            if (this.Creators != null)
            {
                if (this.Creators.Length == 1 && string.IsNullOrEmpty(this.Creators[0].Role))
                {
                    xeMetadata.Add(new XElement(dc + "creator", this.Creators[0].Name));
                }
                else
                {
                    foreach (var i in Enumerable.Range(0, this.Creators.Length))
                    {
                        var id = "creator" + i;
                        xeMetadata.Add(new XElement(dc + "creator",
                                                    new XAttribute("id", id),
                                                    this.Creators[i].Name));
                        if (string.IsNullOrEmpty(this.Creators[i].Role) == false)
                        {
                            xeMetadata.Add(new XElement(p + "meta",
                                                new XAttribute("refines", "#" + id),
                                                new XAttribute("property", "role"),
                                                new XAttribute("scheme", "marc:relators"),
                                                this.Creators[i].Role));
                        }
                        if (this.Creators.Length > 1)
                        {
                            xeMetadata.Add(new XElement(p + "meta",
                                                new XAttribute("refines", "#" + id),
                                                new XAttribute("property", "display-seq"),
                                                (i + 1).ToString()));
                        }
                    }
                }
            }

            // A single UtcNow is read so that dc:date and dcterms:modified come from the same
            // instant. The invariant culture keeps the Gregorian calendar and the ':' separator.
            var utcNow = DateTime.UtcNow;
            // dc:date is written only when there is a publisher, and its time part is always
            // 00:00:00Z. dcterms:modified below keeps hours, minutes and seconds.
            if (string.IsNullOrEmpty(this.Publisher) == false)
            {
                xeMetadata.Add(new XElement(dc + "publisher", this.Publisher));
                xeMetadata.Add(new XElement(dc + "date", utcNow.ToString(@"yyyy-MM-ddT00:00:00Z", CultureInfo.InvariantCulture)));
            }

            xeMetadata.Add(new XElement(dc + "language", this.Language));

            xeMetadata.Add(new XElement(p + "meta",
                                        new XAttribute("property", "dcterms:modified"),
                                        utcNow.ToString(@"yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)));

            // Comic rendition metadata goes after dcterms:modified, at the end of metadata.
            this.AddComicMetaData(xeMetadata);

            var xeManifest = new XElement(p + "manifest");
            xePackage.Add(xeManifest);
            var xeSpine = new XElement(p + "spine");
            xePackage.Add(xeSpine);

            // Manifest and spine were added to the package before being filled, so the output
            // order is metadata, manifest, spine.
            this.AddManifestItems(xeManifest, xeSpine);

            // Any writing mode other than VerticalRl gives ltr.
            var pageProgression = this.WritingMode == EpubWritingMode.VerticalRl ? "rtl" : "ltr";
            xeSpine.Add(new XAttribute("page-progression-direction", pageProgression));
            // UTF-8 without a byte-order mark, so the decoded string does not begin with a BOM
            // character.
            var encoding = new UTF8Encoding(false);

            var opf = "";
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, encoding))
                {
                    xd.Save(sw);
                    // Flush pushes the writer's buffer into ms; without it, ToArray could miss the
                    // end of the document.
                    sw.Flush();
                    opf = encoding.GetString(ms.ToArray());
                }
            }
            // Removing carriage returns leaves only LF line endings in the stored document.
            opf = opf.Replace("\r", "");   // \r は計上しない。

            return opf;
        }

        private void AddComicMetaData(XElement xeMetadata)
        {
            if (this.Comic != null)
            {
                var prefixes = this.Comic.GetPrefixes();
                // The layout, orientation and spread entries are written only when the comic
                // prefixes include ComicOption.Prefix. The optional metadata below is added
                // whenever Comic is set.
                if (prefixes != null && prefixes.Contains(ComicOption.Prefix))
                {
                    xeMetadata.Add(new XElement(xeMetadata.Name.Namespace + "meta",
                                                new XAttribute("property", @"rendition:layout"),
                                                @"pre-paginated"));
                    var dicOrientation = new Dictionary<ComicOrientation, string>
                    {
                        {ComicOrientation.Auto, @"auto"},
                        {ComicOrientation.Portrait, @"portrait"},
                        {ComicOrientation.Landscape, @"landscape"}
                    };
                    // An Orientation or Spread value missing from these tables makes the indexer
                    // throw KeyNotFoundException. Called from Dispose, that exception comes out
                    // after the zip has been closed.
                    xeMetadata.Add(new XElement(xeMetadata.Name.Namespace + "meta",
                                                new XAttribute("property", @"rendition:orientation"),
                                                dicOrientation[this.Comic.Orientation]));
                    var dicSpread = new Dictionary<ComicSpread, string>
                    {
                        {ComicSpread.Auto, @"auto"},
                        {ComicSpread.None, @"none"},
                        {ComicSpread.Portrait, @"portrait"},
                        {ComicSpread.Landscape, @"landscape"},
                        {ComicSpread.Both, @"both"}
                    };
                    xeMetadata.Add(new XElement(xeMetadata.Name.Namespace + "meta",
                                                new XAttribute("property", @"rendition:spread"),
                                                dicSpread[this.Comic.Spread]));
                }
                var optionals = this.Comic.GetOptionalMetadata();
                if (optionals != null)
                {
                    foreach (var optional in optionals)
                    {
                        xeMetadata.Add(optional);
                    }
                }
            }
        }

        private void AddManifestItems(XElement xeManifest, XElement xeSpine)
        {
            // contentNumber counts every entry and gives ids content.0, content.1, ... in
            // contentsList order. pageSpread counts only the entries placed in the spine.
            var contentNumber = 0;
            var pageSpread = 0;
            foreach (var entry in this.contentsList)
            {
                // Every name in contentsList has a contents entry, because each add method updates
                // both.
                var mediaType = this.contents[entry];
                var id = "content." + contentNumber;

                string properties = "";
                var nonLinear = false;
                if (this.NavPage == entry)
                {
                    properties = "nav";
                    if (this.NavVisible == false)
                    {
                        nonLinear = true;
                    }
                }
                // The cover is checked after the nav, so an entry set as both gets cover-image.
                // The cover is always kept out of the spine, while the nav is kept out only when
                // NavVisible is false.
                if (this.CoverPage == entry)
                {
                    properties = "cover-image";
                    nonLinear = true;
                }

                var xeItem = new XElement(xeManifest.Name.Namespace + "item",
                                    new XAttribute("id", id),
                                    new XAttribute("href", entry),
                                    new XAttribute("media-type", mediaType));
                xeManifest.Add(xeItem);
                if (String.IsNullOrEmpty(properties) == false)
                {
                    xeItem.Add(new XAttribute("properties", properties));
                }

                // By default only XHTML pages enter the spine. A comic with IncludeImagePages also
                // adds JPEG, GIF, PNG and SVG images as pages.
                var normalMediaTypes = new MediaType[] { MediaType.ApplicationXhtml };
                if (this.Comic != null && this.Comic.IncludeImagePages)
                {
                    normalMediaTypes = new MediaType[] { MediaType.ApplicationXhtml, MediaType.ImageJpeg, MediaType.ImageGif, MediaType.ImagePng, MediaType.ImageSvg };
                }
                // Entries that are not spine types, or are non-linear, appear only in the
                // manifest; no itemref is written for them.
                if (normalMediaTypes.Contains(mediaType) && nonLinear == false)
                {
                    var xeItemRef = new XElement(xeSpine.Name.Namespace + "itemref",
                                                    new XAttribute("idref", id));
                    xeSpine.Add(xeItemRef);
                    // pageSpread counts spine items only. With OnePage and HorizontalTb, items 0,
                    // 2, 4 go right and 1, 3 go left. VerticalRl flips this, and the other start
                    // value flips it again.
                    if (this.Comic != null && this.Comic.Spread != ComicSpread.None)
                    {
                        // With spread None, no page-spread property is written. Example with the
                        // start value other than OnePage and VerticalRl: spine items 1 and 3 go
                        // left, and items 0, 2 and 4 go right.
                        var spread = @"page-spread-right";
                        var left = false;
                        if (this.Comic.PageSpreadStart == ComicPageSpreadStart.OnePage)
                        {
                            if (this.WritingMode == EpubWritingMode.VerticalRl && pageSpread % 2 == 0)
                            {
                                left = true;
                            }
                            else if (this.WritingMode == EpubWritingMode.HorizontalTb && pageSpread % 2 == 1)
                            {
                                left = true;
                            }
                        }
                        else
                        {
                            if (this.WritingMode == EpubWritingMode.VerticalRl && pageSpread % 2 == 1)
                            {
                                left = true;
                            }
                            else if (this.WritingMode == EpubWritingMode.HorizontalTb && pageSpread % 2 == 0)
                            {
                                left = true;
                            }
                        }
                        if (left)
                        {
                            spread = @"page-spread-left";
                        }
                        xeItemRef.Add(new XAttribute("properties", spread));
                    }
                    ++pageSpread;
                }

                ++contentNumber;
            }
        }
    }
}
