/*
 * Exercises the library without the window: a book written through the factory and read back as a
 * zip with its package document parsed, the XHTML converter's blank-line, tag and ruby handling,
 * fixed-layout spine properties, nested navigation, encoding detection, command-line parsing and
 * the config file. Book, Entry and Package form the shared path: Book fills a creator over a
 * MemoryStream and returns the archive bytes, Entry opens one entry by its full path, and Package
 * parses OEBPS/content.opf down to its root element. Each test builds its own data.
 */
using Lib.App;
using Lib.App.Setting;
using Lib.IO.Epub;
using Lib.Text;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace EpubWriter.Tests
{
    public class LibTests
    {
        /// <summary>
        /// Namespaces of the OPF package, Dublin Core metadata and XHTML, combined with local names
        /// to find elements in parsed documents.
        /// </summary>
        static readonly XNamespace Opf = "http://www.idpf.org/2007/opf";
        static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        static readonly XNamespace Xhtml = "http://www.w3.org/1999/xhtml";

        /// <summary>
        /// Writes a book into memory through the factory, and returns its bytes.
        /// </summary>
        static byte[] Book(Action<IEpubCreator> fill, string language = "en")
        {
            var ms = new MemoryStream();
            using (var epub = EpubFactoryProvider.CreateInstance().CreateEpubCreator(ms, language, "My Book"))
            {
                fill(epub);
            }
            // ToArray is called only after the using block has disposed the creator, so whatever
            // disposal writes is in the bytes; MemoryStream.ToArray still works on a closed
            // stream.
            return ms.ToArray();
        }

        /// <summary>
        /// The name is the full path inside the archive, such as OEBPS/content.opf;
        /// ZipArchive.GetEntry gives null for an absent name, so a missing entry fails the test
        /// with an exception here.
        /// </summary>
        static string Entry(byte[] zip, string name)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
            using (var reader = new StreamReader(archive.GetEntry(name).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        static XElement Package(byte[] zip) => XDocument.Parse(Entry(zip, "OEBPS/content.opf")).Root;

        [Fact]
        public void WritesABookThroughTheFactory()
        {
            // A four-byte file with only the JPEG start and end markers is enough, as only its
            // entry, media type and cover property are checked.
            var image = Path.GetTempFileName();
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var zip = Book(epub =>
            {
                epub.Creators = new[] { new BookCreator("Ann") };
                epub.Publisher = "Press";
                epub.AddEntryFromFile("cover.jpg", image, MediaType.ImageJpeg);
                // The navigation page comes from the factory's builder, with null as its writing
                // mode, and is added as XHTML under the name later set as NavPage.
                epub.AddEntryFromXhtmlString("nav.xhtml", EpubFactoryProvider.CreateInstance().CreateNavigationBuilder("en", "Contents", null).Add("a.xhtml", "A").ToNavigationString());
                epub.AddEntryFromString("a.xhtml", "first");
                epub.AddEntryFromString("b.xhtml", "second");
                // CoverPage and NavPage are set only after their entries were added; naming an
                // entry not yet in the book throws, as PagesAndCoverMustNameAnEntryAlreadyAdded
                // shows.
                epub.CoverPage = "cover.jpg";
                epub.NavPage = "nav.xhtml";
            });

            // The first local header names mimetype, with compression method 0 (stored).
            Assert.Equal("mimetype", Encoding.ASCII.GetString(zip, 30, 8));
            Assert.Equal(0, BitConverter.ToInt16(zip, 8));
            Assert.Equal("application/epub+zip", Entry(zip, "mimetype"));
            Assert.Contains("full-path=\"OEBPS/content.opf\"", Entry(zip, "META-INF/container.xml"));
            // Plain text given to AddEntryFromString comes out wrapped in an indented paragraph.
            Assert.Contains("<p class=\"indent\">second</p>", Entry(zip, "OEBPS/b.xhtml"));

            var package = Package(zip);
            var metadata = package.Element(Opf + "metadata");
            Assert.Equal("My Book", metadata.Element(Dc + "title").Value);
            Assert.Equal("Ann", metadata.Element(Dc + "creator").Value);
            Assert.Equal("Press", metadata.Element(Dc + "publisher").Value);
            Assert.Equal("en", metadata.Element(Dc + "language").Value);
            // Manifest items keyed by href; ToDictionary throws on a repeated href, so this also
            // requires each entry to appear once.
            var items = package.Element(Opf + "manifest").Elements().ToDictionary(x => (string)x.Attribute("href"));
            Assert.Equal("cover-image", (string)items["cover.jpg"].Attribute("properties"));
            Assert.Equal("nav", (string)items["nav.xhtml"].Attribute("properties"));
            Assert.Equal("image/jpeg", (string)items["cover.jpg"].Attribute("media-type"));
            var spine = package.Element(Opf + "spine").Elements().Select(x => (string)x.Attribute("idref"));
            // Spine idrefs are mapped back to hrefs through the manifest ids; the expected list
            // follows the order the pages were added and, compared whole, shows the cover image
            // has no spine entry.
            Assert.Equal(new[] { "nav.xhtml", "a.xhtml", "b.xhtml" }, spine.Select(id => items.Values.Single(x => (string)x.Attribute("id") == id).Attribute("href").Value));
        }

        [Fact]
        public void PagesAndCoverMustNameAnEntryAlreadyAdded()
        {
            Book(epub =>
            {
                // Each of these names an entry not in the book and throws ArgumentException; Book
                // then still disposes the creator without error.
                Assert.Throws<ArgumentException>(() => epub.CoverPage = "missing.jpg");
                Assert.Throws<ArgumentException>(() => epub.NavPage = "missing.xhtml");
                Assert.Throws<ArgumentException>(() => epub.AddEntryFromFile("x.bin", "x.bin"));
            });
        }

        [Fact]
        public void ConvertsBlankLinesAndTags()
        {
            var conv = new XhtmlConverter("en");
            // Converts one source with title t and stylesheet s.css; tags says whether inline
            // markup in the source is kept.
            string Body(string src, bool tags) => conv.ToXhtml(src, "t", "s.css", tags);

            conv.BlankLineConvert = XhtmlBlankLineConvert.Preserve;
            // With Preserve the single blank line between a and b becomes a paragraph holding only
            // a line break; paragraphs are indented four spaces and lines end with \n.
            Assert.Contains("<p class=\"indent\">a</p>\n    <p>\n      <br />\n    </p>\n    <p class=\"indent\">b</p>", Body("a\n\nb\n\n", false));
            conv.BlankLineConvert = XhtmlBlankLineConvert.Ignore;
            // Ignore drops a blank line even when it holds spaces and ends with CRLF.
            Assert.Contains("<p class=\"indent\">a</p>\n    <p class=\"indent\">b</p>", Body("a\r\n  \r\nb", false));
            conv.BlankLineConvert = XhtmlBlankLineConvert.PageBreak;
            Assert.Contains("<p class=\"pagebreak\"", Body("a\n\nb", false));

            // With tags true the em element passes through; with false the same text is escaped.
            Assert.Contains("<p class=\"indent\">x<em>y</em></p>", Body("x<em>y</em>", true));
            Assert.Contains("<p class=\"indent\">x&lt;em&gt;y&lt;/em&gt;</p>", Body("x<em>y</em>", false));
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"s.css\" />", Body("a", false));
            // The overload taking a writing mode in place of a stylesheet name puts vertical-rl
            // into the page.
            Assert.Contains("vertical-rl", conv.ToXhtml("a", "t", EpubWritingMode.VerticalRl, false));
        }

        [Fact]
        public void GivesRubyOnceOrEveryTime()
        {
            // Builds a fresh dictionary for each converter: 漢字 split into two readings, and an
            // element x with no targets, whose MakeTag gives null, so x stays plain text.
            RubyDictionary Dictionary()
            {
                var element = new RubyDictionaryElement("漢字");
                element.AddTarget("漢", "かん");
                element.AddTarget("字", "じ");
                var dict = new RubyDictionary { element, new RubyDictionaryElement("x") };
                return dict;
            }
            const string ruby = "<ruby>漢<rt>かん</rt>字<rt>じ</rt></ruby>";
            var conv = new XhtmlConverter("ja") { RubyDictionary = Dictionary(), RubyOnce = true };
            // With RubyOnce only the first 漢字 gets ruby; the later ones, on the same line and the
            // next, stay plain.
            var once = conv.ToXhtml("漢字と漢字\n漢字", "t", "s.css", false);
            Assert.Contains(ruby + "と漢字</p>", once);
            Assert.Contains("<p class=\"indent\">漢字</p>", once);
            // The dictionary remembers its use, so a second page gets no ruby.
            Assert.DoesNotContain("<ruby>", conv.ToXhtml("漢字", "t", "s.css", false));

            conv = new XhtmlConverter("ja") { RubyDictionary = Dictionary(), RubyOnce = false };
            var every = conv.ToXhtml("漢字と漢字 x\n漢字", "t", "s.css", false);
            Assert.Contains(ruby + "と" + ruby + " x</p>", every);
            // Splitting on the ruby string gives one more piece than it has occurrences, so this
            // counts 3: every 漢字 in the source.
            Assert.Equal(3, every.Split(new[] { ruby }, StringSplitOptions.None).Length - 1);
            // Text after an inline element gets its ruby too.
            Assert.Equal(2, conv.ToXhtml("漢字<em>x</em>漢字", "t", "s.css", true).Split(new[] { ruby }, StringSplitOptions.None).Length - 1);
            Assert.Null(new RubyDictionaryElement("x").MakeTag());
            // MakeTag escapes both base and reading: & becomes &amp; and < becomes &lt;.
            Assert.Equal("<ruby>a&amp;b<rt>&lt;c</rt></ruby>", Make("a&b", "<c"));
        }

        /// <summary>
        /// Makes a tag from an element whose single target covers the whole parent text.
        /// </summary>
        static string Make(string parent, string child)
        {
            var element = new RubyDictionaryElement(parent);
            element.AddTarget(parent, child);
            return element.MakeTag();
        }

        /// <summary>
        /// Three one-byte PNG entries make three pages; their page-spread properties alternate,
        /// starting right for horizontal with OnePage, left for horizontal with TwoPages, and left
        /// for vertical-rl with OnePage.
        /// </summary>
        [Theory]
        [InlineData(EpubWritingMode.HorizontalTb, ComicPageSpreadStart.OnePage, "right,left,right")]
        [InlineData(EpubWritingMode.HorizontalTb, ComicPageSpreadStart.TwoPages, "left,right,left")]
        [InlineData(EpubWritingMode.VerticalRl, ComicPageSpreadStart.OnePage, "left,right,left")]
        public void WritesAFixedLayoutBook(EpubWritingMode mode, ComicPageSpreadStart start, string spreads)
        {
            var zip = Book(epub =>
            {
                epub.WritingMode = mode;
                epub.Comic = new ComicOption { Orientation = ComicOrientation.Portrait, Spread = ComicSpread.Landscape, PageSpreadStart = start, IncludeImagePages = true };
                foreach (var name in new[] { "1.png", "2.png", "3.png" })
                {
                    epub.AddEntryFromStream(name, new MemoryStream(new byte[] { 1 }), MediaType.ImagePng);
                }
            });
            var package = Package(zip);
            // A fixed-layout book carries ComicOption.Prefix as the package element's prefix
            // attribute.
            Assert.Equal(ComicOption.Prefix, (string)package.Attribute("prefix"));
            var meta = package.Element(Opf + "metadata").Elements(Opf + "meta").ToDictionary(x => (string)x.Attribute("property"), x => x.Value);
            Assert.Equal("pre-paginated", meta["rendition:layout"]);
            Assert.Equal("portrait", meta["rendition:orientation"]);
            Assert.Equal("landscape", meta["rendition:spread"]);
            // Every spine item must carry a properties attribute, since Replace on a missing one
            // would throw; cutting page-spread- leaves left or right.
            var properties = package.Element(Opf + "spine").Elements().Select(x => ((string)x.Attribute("properties")).Replace("page-spread-", ""));
            Assert.Equal(spreads, string.Join(",", properties));
            // Page progression follows the writing mode: rtl for vertical-rl, ltr otherwise.
            Assert.Equal(mode == EpubWritingMode.VerticalRl ? "rtl" : "ltr", (string)package.Element(Opf + "spine").Attribute("page-progression-direction"));
        }

        [Fact]
        public void NestsTheNavigation()
        {
            // A named Indent (Part) holds b, then two Unindents follow, the second already at the
            // top level, then a nameless Indent under c holds d.
            var nav = EpubFactoryProvider.CreateInstance().CreateNavigationBuilder("en", "Contents", EpubWritingMode.VerticalRl)
                .SetNavTitle("Index")
                .Add("a.xhtml", "A")
                .Indent("Part")
                .Add("b.xhtml", "B")
                .Unindent()
                .Unindent()
                .Add("c.xhtml", "C")
                .Indent()
                .Add("d.xhtml", "D")
                .ToNavigationString();
            var doc = XDocument.Parse(nav);
            Assert.Contains("vertical-rl", doc.Descendants(Xhtml + "style").Single().Value);
            var navElement = doc.Descendants(Xhtml + "nav").Single();
            Assert.Equal("Index", navElement.Element(Xhtml + "h1").Value);
            var top = navElement.Element(Xhtml + "ol").Elements(Xhtml + "li").ToList();
            // Three top items (A, Part and C) show the extra Unindent at the top level changes
            // nothing, so c lands back at the top.
            Assert.Equal(3, top.Count);
            // A named Indent gives an li labelled by a span, not a link, followed by its nested
            // ol.
            Assert.Equal("Part", top[1].Element(Xhtml + "span").Value);
            Assert.Equal("b.xhtml", (string)top[1].Element(Xhtml + "ol").Element(Xhtml + "li").Element(Xhtml + "a").Attribute("href"));
            // A nameless Indent nests in the previous li, as an ol holds only li.
            Assert.Equal("d.xhtml", (string)top[2].Element(Xhtml + "ol").Element(Xhtml + "li").Element(Xhtml + "a").Attribute("href"));
        }

        [Fact]
        public void TellsTheEncodingOfJapaneseText()
        {
            const string text = "吾輩は猫である。名前はまだ無い。";
            int Detect(byte[] bytes) => TextAnalyzer.GetEncoding(bytes).CodePage;
            // Each encoded form of the same sentence must be detected as the encoding that
            // produced it, compared by code page; Shift_JIS is what remains when the bytes are
            // neither valid UTF-8 nor fit EUC-JP.
            Assert.Equal(932, Detect(Encoding.GetEncoding("shift_jis").GetBytes(text)));
            Assert.Equal(51932, Detect(Encoding.GetEncoding("euc-jp").GetBytes(text)));
            Assert.Equal(50220, Detect(Encoding.GetEncoding("iso-2022-jp").GetBytes(text)));
            // Encoding.UTF8.GetBytes writes no byte-order mark, so UTF-8 is found here by
            // validating the bytes.
            Assert.Equal(65001, Detect(Encoding.UTF8.GetBytes(text)));
            // The detector recognises UTF-16 only by its byte-order mark, so the preamble is put
            // in front.
            Assert.Equal(1200, Detect(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray()));
        }

        [Fact]
        public void ParsesTheCommandLine()
        {
            // The argument before any option (bare) is filed under the empty name; -in and /silent
            // are both options, and the second -in adds to the values of the first.
            var line = new CommandLine(new[] { "bare", "-in", "a", "b", "/silent", "-in", "c" });
            Assert.Equal(new[] { "bare" }, line.GetValues(""));
            // GetValue gives the first value, GetValues all of them in order across both -in
            // occurrences.
            Assert.Equal("a", line.GetValue("in"));
            Assert.Equal(new[] { "a", "b", "c" }, line.GetValues("in"));
            Assert.True(line.HasOption("silent"));
            // An option given with no values exists for HasOption but has no value; a name never
            // given gives null from GetValues.
            Assert.Null(line.GetValue("silent"));
            Assert.Null(line.GetValues("title"));
            // 3 equals the number of distinct names here: the empty one, in and silent.
            Assert.Equal(3, line.Count);
        }

        [Fact]
        public void SavesAndLoadsAConfigFile()
        {
            // A unique file name under the temp folder, so no earlier run's file is read.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            var setting = new AppConfigSetting(file);
            setting.SetString("Text", "a.b", "value");
            setting.SetInt("", "Width", 12);
            setting.SetBool("Content", "On", true);
            setting.Save();

            var loaded = new AppConfigSetting(file);
            Assert.True(loaded.Load());
            Assert.Equal("value", loaded.GetString("Text", "a.b", null));
            // 12 read with the bounds 0 and 10 comes back as 10, limited to the top bound.
            Assert.Equal(10, loaded.GetInt("", "Width", 0, 0, 10));
            Assert.True(loaded.GetBool("Content", "On", false));
            // A key never written gives back the default.
            Assert.Equal("none", loaded.GetString("Content", "Off", "none"));
            // Section and key are saved joined by a dot, as the key attribute Text.a.b.
            Assert.Contains("key=\"Text.a.b\"", File.ReadAllText(file));
            // Without a name, the file is the one beside the program, whatever the current folder.
            Assert.Equal(AppInfo.Instance.Dir, Path.GetDirectoryName(new AppConfigSetting().FileName));
        }
    }
}
