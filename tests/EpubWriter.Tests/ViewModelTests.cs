/*
 * Drives the main window's view model end to end: each test writes source files into its own
 * temporary folder, sets AppSettings and model properties, runs CreateEpubCommand unattended, then
 * opens the written book to check its package document, spine and pages. Settings reloads
 * AppSettings from a chosen config file, Model builds a view model over the src folder, Run
 * executes the command and waits for its Complete or Error event, and Write gives a unique output
 * name and wraps the result in Book, which reads entries under OEBPS. The pack and unpack test
 * calls EpubUtil directly and polls ToolRunning until its background work ends.
 */
using EpubWriter.Util;
using Lib.App.Setting;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace EpubWriter.Tests
{
    /// <summary>
    /// Drives MainWindowVM as MainWindow does. The tests share AppSettings.Instance, so they stay
    /// in this one class, which xunit runs one test at a time.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        static readonly XNamespace Opf = "http://www.idpf.org/2007/opf";
        static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        /// <summary>
        /// Expected error messages are read from the application's own resources, so asserts match
        /// whatever text the current culture gives.
        /// </summary>
        static readonly ResourceManager Resources = new ResourceManager("EpubWriter.Properties.Resources", typeof(MainWindowVM).Assembly);
        /// <summary>
        /// xunit makes a new instance for each test and calls Dispose after it, so every test
        /// starts with its own empty folder and config file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly AppSettings settings;

        public ViewModelTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            // Sources go into src, which Model lists; the config file lives in the same test
            // folder.
            settings = Settings(Path.Combine(dir, "test.config"));
        }

        public void Dispose()
        {
            // The recursive delete removes the sources and every written book together with the
            // folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Loads AppSettings afresh from a file, as a new run of the program with -config does.
        /// </summary>
        static AppSettings Settings(string config)
        {
            // Order matters: the private static field is cleared and InitFilename set before
            // AppSettings.Instance is read again.
            typeof(AppSettings).GetField("appSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            AppSettings.InitFilename = config;
            return AppSettings.Instance;
        }

        string Source(string name, byte[] bytes)
        {
            var path = Path.Combine(dir, "src", name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Encoding.UTF8.GetBytes adds no byte-order mark, so text sources are plain UTF-8 bytes.
        /// </summary>
        string Source(string name, string text) => Source(name, Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Lists whatever files are in src at the time of the call, so sources must be written
        /// first; the title defaults to Book.
        /// </summary>
        MainWindowVM Model(string title = "Book")
        {
            var vm = new MainWindowVM();
            vm.AddListByFolder(Path.Combine(dir, "src"), false);
            vm.Title = title;
            return vm;
        }

        /// <summary>
        /// Runs CreateEpubCommand as -execute and -silent do, and returns the Error it raised.
        /// </summary>
        static Exception Run(MainWindowVM vm, string file)
        {
            // Both handlers record whether the model asked to close and then set done; the test
            // blocks on done for up to 30 seconds and asserts closed is true after either event.
            Exception error = null;
            var closed = false;
            var done = new ManualResetEventSlim();
            vm.Complete += close => { closed = close; done.Set(); };
            vm.Error += (ex, close) => { error = ex; closed = close; done.Set(); };
            vm.CreateEpubCommand.Execute(new MainWindowVM.CreateEpubExecuteParam { FileName = file, AutoExecute = true, Silent = true });
            Assert.True(done.Wait(30000));
            Assert.True(closed);
            return error;
        }

        class Book
        {
            /// <summary>
            /// Holds the archive bytes; each accessor opens a new ZipArchive over them, so entries
            /// can be read in any order and the file is not held open.
            /// </summary>
            readonly byte[] zip;
            public Book(string file) { zip = File.ReadAllBytes(file); }
            /// <summary>
            /// Names are relative to OEBPS, as in the manifest hrefs.
            /// </summary>
            public bool Has(string name) => new ZipArchive(new MemoryStream(zip)).GetEntry("OEBPS/" + name) != null;
            public string Text(string name)
            {
                using (var reader = new StreamReader(new ZipArchive(new MemoryStream(zip)).GetEntry("OEBPS/" + name).Open()))
                    return reader.ReadToEnd();
            }
            public byte[] Bytes(string name)
            {
                var ms = new MemoryStream();
                new ZipArchive(new MemoryStream(zip)).GetEntry("OEBPS/" + name).Open().CopyTo(ms);
                return ms.ToArray();
            }
            public XElement Package => XDocument.Parse(Text("content.opf")).Root;
            /// <summary>
            /// The manifest item with that href, or null when the book has none.
            /// </summary>
            public XElement Item(string href) => Package.Element(Opf + "manifest").Elements().SingleOrDefault(x => (string)x.Attribute("href") == href);
            /// <summary>
            /// The spine as hrefs, each with its page-spread property after a colon when it has one.
            /// </summary>
            public string[] Spine => Package.Element(Opf + "spine").Elements().Select(x =>
                (string)Package.Element(Opf + "manifest").Elements().Single(i => (string)i.Attribute("id") == (string)x.Attribute("idref")).Attribute("href")
                + ((string)x.Attribute("properties") is string p ? ":" + p.Replace("page-spread-", "") : "")).ToArray();
        }

        Book Write(MainWindowVM vm)
        {
            // A new name each time lets one test write several books; Run must report no error.
            var file = Path.Combine(dir, Guid.NewGuid() + ".epub");
            Assert.Null(Run(vm, file));
            return new Book(file);
        }

        [Fact]
        public void WritesTheBookUnattended()
        {
            // b.txt holds Shift_JIS bytes, and its page is expected to contain the decoded
            // sentence.
            Source("a.txt", "第一章\n本文");
            Source("b.txt", Encoding.GetEncoding("shift_jis").GetBytes("吾輩は猫である。"));
            Source("cover.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var vm = Model("猫");
            vm.Creator = "漱石";
            vm.Publisher = "青空";
            // cover.jpg is offered as a cover choice before it is picked.
            Assert.Contains("cover.jpg", vm.CoverImages.Select(x => x.FileName));
            vm.CoverImage = "cover.jpg";
            // Entry names in list order: the stylesheet and the index page first, texts renamed to
            // .xhtml pages, the image keeping its name.
            Assert.Equal(new[] { "pages.css", "index.xhtml", "a.xhtml", "b.xhtml", "cover.jpg" }, vm.ItemList.Select(x => x.NewEntryName1));
            // The third item of UpdateEntries is the cover entry name.
            Assert.Equal("cover.jpg", vm.UpdateEntries().Item3);

            var book = Write(vm);
            var metadata = book.Package.Element(Opf + "metadata");
            Assert.Equal("猫", metadata.Element(Dc + "title").Value);
            Assert.Equal("漱石", metadata.Element(Dc + "creator").Value);
            Assert.Equal("青空", metadata.Element(Dc + "publisher").Value);
            // With default settings the book is Japanese, read right to left and vertical in its
            // stylesheet; the spine holds the index and text pages but neither the stylesheet nor
            // the cover.
            Assert.Equal("ja", metadata.Element(Dc + "language").Value);
            Assert.Equal("cover-image", (string)book.Item("cover.jpg").Attribute("properties"));
            Assert.Equal("text/css", (string)book.Item("pages.css").Attribute("media-type"));
            Assert.Equal(new[] { "index.xhtml", "a.xhtml", "b.xhtml" }, book.Spine);
            Assert.Equal("rtl", (string)book.Package.Element(Opf + "spine").Attribute("page-progression-direction"));
            // The index links each page under its source name without the extension.
            Assert.Contains("<a href=\"b.xhtml\">b</a>", book.Text("index.xhtml"));
            Assert.Contains("吾輩は猫である。</p>", book.Text("b.xhtml"));
            Assert.Contains("href=\"pages.css\"", book.Text("b.xhtml"));
            Assert.Contains("vertical-rl", book.Text("pages.css"));
        }

        [Fact]
        public void RefusesABookItCannotWrite()
        {
            var file = Path.Combine(dir, "x.epub");
            // Each refusal comes through Error: first with src empty, then with a source but an
            // empty title.
            Assert.Equal(Resources.GetString("ErrorNoContents"), Run(Model(), file).Message);
            Source("a.txt", "text");
            Assert.Equal(Resources.GetString("ErrorTitle"), Run(Model(""), file).Message);
            // An XHTML source that is not well formed fails the write with CreateEpubException
            // naming the file, and no book is left behind.
            Source("b.xhtml", "<html><body></html>");
            var error = Run(Model(), file);
            Assert.IsType<CreateEpubException>(error);
            Assert.Contains("b.xhtml", error.Message);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void WritesAFixedLayoutBookWithAPageForEachImage()
        {
            foreach (var name in new[] { "1.jpg", "2.jpg", "3.jpg", "cover.jpg" }) Source(name, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // With these values the asserts after Write expect a fixed-layout book with a
            // generated page per image, portrait orientation, landscape spread and a 600 by 900
            // viewport.
            settings.Layout = 1;
            settings.GeneratePageFromImage = true;
            settings.FixedOrientation = 1;
            settings.FixedSpread = 3;
            settings.PageSpreadStart = 0;
            settings.ViewportWidth = 600;
            settings.ViewportHeight = 900;
            var vm = Model();
            vm.OrientationVertical = false;
            vm.CoverImage = "cover.jpg";
            // Renaming the entry of 1.jpg renames its generated page too: first.jpg gets
            // first.xhtml.
            vm.ItemList.Single(x => x.FileName == "1.jpg").NewEntryName1 = "first.jpg";

            var book = Write(vm);
            // The index page opens the spine; the cover image gets no page, so cover.xhtml is
            // absent and the three images alternate after the index.
            Assert.Equal(new[] { "index.xhtml:right", "first.xhtml:left", "2.xhtml:right", "3.xhtml:left" }, book.Spine);
            var meta = book.Package.Element(Opf + "metadata").Elements(Opf + "meta").ToDictionary(x => (string)x.Attribute("property"), x => x.Value);
            Assert.Equal("pre-paginated", meta["rendition:layout"]);
            Assert.Equal("portrait", meta["rendition:orientation"]);
            Assert.Equal("landscape", meta["rendition:spread"]);
            Assert.False(book.Has("cover.xhtml"));
            Assert.Contains("<img src=\"first.jpg\"", book.Text("first.xhtml"));
            // The viewport settings go into each generated page's viewport meta content.
            Assert.Contains("content=\"width=600, height=900\"", book.Text("first.xhtml"));

            // Without generated pages the images themselves are the pages, the cover still apart.
            settings.GeneratePageFromImage = false;
            // Settings are read when the book is written, so the same model now puts the images
            // themselves into the spine.
            Assert.Equal(new[] { "index.xhtml:right", "first.jpg:left", "2.jpg:right", "3.jpg:left" }, Write(vm).Spine);
        }

        [Fact]
        public void GivesRubyFromADictionaryFile()
        {
            // A dictionary line is the base text, a tab and the reading.
            var dictionary = Source("ruby.dic", "猫\tねこ");
            Source("a.txt", "猫と猫");
            Source("b.txt", "猫");
            settings.RubyDictionary = dictionary;
            const string ruby = "<ruby>猫<rt>ねこ</rt></ruby>";
            int Count(string page) => page.Split(new[] { ruby }, StringSplitOptions.None).Length - 1;
            // Each tuple is a RubyTarget value and the expected ruby counts in a.xhtml (two 猫) and
            // b.xhtml (one): 0 marks only the first 猫 of the book, 1 the first on each page, 2
            // every one.
            foreach (var (target, a, b) in new[] { (0, 1, 0), (1, 1, 1), (2, 2, 1) })
            {
                settings.RubyTarget = target;
                var book = Write(Model());
                Assert.Equal(a, Count(book.Text("a.xhtml")));
                Assert.Equal(b, Count(book.Text("b.xhtml")));
            }
        }

        [Fact]
        public void PutsPngInAsJpeg()
        {
            var png = new MemoryStream();
            // A real 2-by-2 PNG made with System.Drawing, so the conversion has an image to
            // decode.
            new Bitmap(2, 2).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Source("x.png", png.ToArray());
            settings.PngToJpeg = true;
            var book = Write(Model());
            Assert.Equal("image/jpeg", (string)book.Item("x.jpg").Attribute("media-type"));
            // The entry starts with the JPEG start-of-image marker, and no .png entry remains.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, book.Bytes("x.jpg").Take(2));
            Assert.False(book.Has("x.png"));
        }

        [Fact]
        public void RenamesTheContentsInOrder()
        {
            // Two sources both named a.txt, in folders x and y, collide on a.xhtml; the second
            // page becomes a0.xhtml.
            Directory.CreateDirectory(Path.Combine(dir, "src", "x"));
            Directory.CreateDirectory(Path.Combine(dir, "src", "y"));
            Source(Path.Combine("x", "a.txt"), "a");
            Source(Path.Combine("y", "a.txt"), "b");
            Source("c.jpg", new byte[] { 0xFF, 0xD8 });
            Assert.Equal(new[] { "index.xhtml", "a.xhtml", "a0.xhtml" }, Write(Model()).Spine);

            // With RenameContents entries are numbered in three digits after ContentName; the
            // image takes part001, so the pages get 002 and 003 while the index keeps its name.
            settings.RenameContents = true;
            settings.ContentName = "part";
            var book = Write(Model());
            Assert.Equal(new[] { "index.xhtml", "part002.xhtml", "part003.xhtml" }, book.Spine);
            Assert.True(book.Has("part001.jpg"));
        }

        [Fact]
        public void AppliesTheTextSettings()
        {
            Source("a.txt", "one\n\n<b>two</b>");
            // With these values the asserts expect the blank line as a page break, escaped markup,
            // inline horizontal-tb styles with no pages.css, and an English page.
            settings.BlankLineConvert = 2;
            settings.CreateCss = false;
            settings.Language = 1;
            var book = Write(Model());
            var page = book.Text("a.xhtml");
            Assert.Contains("<p class=\"pagebreak\" />", page);
            Assert.Contains("&lt;b&gt;two&lt;/b&gt;", page);
            Assert.Contains("<style>html {-epub-writing-mode: horizontal-tb}", page);
            Assert.Contains("lang=\"en\"", page);
            Assert.Null(book.Item("pages.css"));

            // Now the text is one paragraph: line breaks become br, the blank line adds a second
            // one, and the b element passes through.
            settings.BlankLineConvert = 1;
            settings.IncludeTags = true;
            settings.CreateParagraph = false;
            Assert.Contains(">one<br /><br /><b>two</b></p>", Write(Model()).Text("a.xhtml"));
        }

        [Fact]
        public void WritesTheNavigationPageAsSet()
        {
            Source("a.txt", "a");
            // The index is left out of the spine but still written under IndexName as the nav
            // document, with NavTitle as its heading and horizontal writing.
            settings.NavTitle = "目次";
            settings.IncludeIndex = false;
            settings.IndexOrientation = AppSettings.IndexOrientationHorizontalTb;
            settings.IndexName = "toc";
            var book = Write(Model());
            Assert.Contains("<h1>目次</h1>", book.Text("toc.xhtml"));
            Assert.Contains("horizontal-tb", book.Text("toc.xhtml"));
            Assert.Equal("nav", (string)book.Item("toc.xhtml").Attribute("properties"));
            Assert.Equal(new[] { "a.xhtml" }, book.Spine);

            // With CreateIndex off no navigation page is written.
            settings.CreateIndex = false;
            Assert.False(Write(Model()).Has("toc.xhtml"));
        }

        [Fact]
        public void PacksAFolderAndUnpacksIt()
        {
            // A minimal unpacked book, mimetype and one page; packing writes it beside the folder
            // with .epub added.
            var folder = Path.Combine(dir, "Book");
            Directory.CreateDirectory(Path.Combine(folder, "OEBPS"));
            File.WriteAllText(Path.Combine(folder, "mimetype"), "application/epub+zip");
            File.WriteAllText(Path.Combine(folder, "OEBPS", "a.xhtml"), "page");
            var epub = folder + ".epub";
            // A pack that fails in the background, here on a locked file, leaves no archive.
            using (File.Open(Path.Combine(folder, "OEBPS", "a.xhtml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // PackAsync returns before the work ends; WaitForTools blocks until the exclusive
                // lock has made it fail.
                EpubUtil.PackAsync(folder);
                WaitForTools();
            }
            Assert.False(File.Exists(epub));
            // With the lock released the pack succeeds.
            EpubUtil.PackAsync(folder);
            WaitForTools();
            var bytes = File.ReadAllBytes(epub);
            // In the first local file header the name starts at offset 30 and the compression
            // method sits at offset 8, where 0 means stored.
            Assert.Equal("mimetype", Encoding.ASCII.GetString(bytes, 30, 8));
            Assert.Equal(0, BitConverter.ToInt16(bytes, 8));
            // Packing over an existing book and unpacking over an existing folder both throw
            // IOException from the call itself.
            Assert.Throws<IOException>(() => EpubUtil.PackAsync(folder));
            Assert.Throws<IOException>(() => EpubUtil.UnpackAsync(epub));

            // The folder is moved aside so unpacking can recreate Book from the archive.
            Directory.Move(folder, folder + "-old");
            EpubUtil.UnpackAsync(epub);
            WaitForTools();
            Assert.Equal("page", File.ReadAllText(Path.Combine(folder, "OEBPS", "a.xhtml")));
            Assert.Equal("application/epub+zip", File.ReadAllText(Path.Combine(folder, "mimetype")));

            // An unpack that fails partway, here on a damaged entry, leaves no folder.
            var broken = File.ReadAllBytes(epub);
            // OEBPS/a.xhtml is 13 characters, so this overwrites the byte right after the name's
            // first occurrence, in the entry's local header, which comes before the central
            // directory.
            broken[Encoding.ASCII.GetString(broken).IndexOf("OEBPS/a.xhtml") + 13] = 0xFF;
            File.WriteAllBytes(Path.Combine(dir, "Broken.epub"), broken);
            EpubUtil.UnpackAsync(Path.Combine(dir, "Broken.epub"));
            WaitForTools();
            Assert.False(Directory.Exists(Path.Combine(dir, "Broken")));

            File.Delete(Path.Combine(folder, "mimetype"));
            File.Delete(epub);
            // Without mimetype the folder is refused at once with FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => EpubUtil.PackAsync(folder));
            // a.zip, which does not exist and is not named .epub, is refused with the
            // ErrorFileNotEpub message.
            Assert.Equal(Resources.GetString("ErrorFileNotEpub"), Assert.Throws<IOException>(() => EpubUtil.UnpackAsync(Path.Combine(dir, "a.zip"))).Message);
        }

        /// <summary>
        /// Polls every 10 ms while EpubUtil.ToolRunning is above zero, and fails after 3000 rounds,
        /// about 30 seconds.
        /// </summary>
        static void WaitForTools()
        {
            for (int i = 0; EpubUtil.ToolRunning > 0; i++)
            {
                Assert.True(i < 3000);
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void KeepsTheSettingsInTheConfigFile()
        {
            var config = Path.Combine(dir, "my.config");
            var file = new AppConfigSetting(config);
            // Values written straight into the config file, each out of range or unknown, to see
            // how loading treats them.
            file.SetString("Text", "BlankLineConvert", "7");
            file.SetString("Text", "ViewportWidth", "-5");
            file.SetString("", "TextEncoding", "no-such-encoding");
            file.SetString("", "IndexOrientation", "sideways");
            file.Save();
            var loaded = Settings(config);
            // A BlankLineConvert of 7 loads as 2, a negative width as 0, and unknown encoding and
            // orientation names as the Auto constants; CssName falls back to pages.
            Assert.Equal(2, loaded.BlankLineConvert);
            Assert.Equal(0, loaded.ViewportWidth);
            Assert.Equal(AppSettings.TextEncodingAuto, loaded.TextEncoding);
            Assert.Equal(AppSettings.IndexOrientationAuto, loaded.IndexOrientation);
            Assert.Equal("pages", loaded.CssName);

            loaded.Layout = 1;
            loaded.NavTitle = "目次";
            loaded.PngToJpeg = true;
            // Saved values survive a fresh load, and the corrected BlankLineConvert stays 2.
            loaded.Save();
            var again = Settings(config);
            Assert.Equal(1, again.Layout);
            Assert.Equal("目次", again.NavTitle);
            Assert.True(again.PngToJpeg);
            Assert.Equal(2, again.BlankLineConvert);
        }

        [Fact]
        public void ParsesRubyDictionaryLines()
        {
            // One base with its reading, a base followed by parent and reading pairs, a line with
            // no tab, which is dropped, and a line whose last part has no partner; so three
            // entries remain.
            var dict = EpubUtil.ParseRubyDictionary(new[] { "猫\tねこ", "東京都\t東京\tとうきょう\t都\tと", "alone", "a\tb\tc\td" });
            Assert.Equal(3, dict.Count);
            var tags = dict.ToDictionary(x => x.Key, x => x.Value.MakeTag());
            Assert.Equal("<ruby>猫<rt>ねこ</rt></ruby>", tags["猫"]);
            Assert.Equal("<ruby>東京<rt>とうきょう</rt>都<rt>と</rt></ruby>", tags["東京都"]);
            // a\tb\tc\td keeps only the pair b and c; the lone d is dropped.
            Assert.Equal("<ruby>b<rt>c</rt></ruby>", tags["a"]);
        }
    }
}
