using EpubWriter.Properties;
using EpubWriter.Util;
using Lib.IO.DirectoryFinder;
using Lib.IO.Epub;
using Lib.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;

namespace EpubWriter
{
    /// <summary>
    /// The main window's view model: the list of contents, the book's metadata and the command
    /// that writes the book. It touches no WPF type except in AskFileName, so it also runs without
    /// a window.
    /// </summary>
    public class MainWindowVM : INotifyPropertyChanged
    {
        public class CreateEpubExecuteParam
        {
            public string FileName { get; set; }
            /// <summary>
            /// True writes FileName without asking; false asks for the file name first.
            /// </summary>
            public bool AutoExecute { get; set; }
            /// <summary>
            /// True closes the program when the book is written or fails.
            /// </summary>
            public bool Silent { get; set; }
        }

        private class Command : ICommand
        {
            private readonly Action<object> execute;
            public Command(Action<object> execute) { this.execute = execute; }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) { return true; }
            public void Execute(object parameter) { execute(parameter); }
        }

        private readonly AppSettings settings;
        private readonly ContentItem noCover = new ContentItem(null, Resources.StringNothing, null, null);
        private string title;
        private string creator;
        private string publisher;
        private string coverImage;
        private bool isProcessing;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<Exception, bool> Error;
        public event Action<bool> Complete;
        public event Action Canceled;
        public event Func<bool> QueryCancel;
        public event Action<int> StartProgress;
        public event Action<int> Progress;

        /// <summary>
        /// Reads AppSettings.Instance, so a -config file must be named before this runs.
        /// </summary>
        public MainWindowVM()
        {
            settings = AppSettings.Instance;
            OrientationVertical = settings.Language == 0;
            coverImage = noCover.FileName;
            ItemList.CollectionChanged += (s, e) => OnPropertyChanged(nameof(CoverImages));
            CreateEpubCommand = new Command(p => CreateEpub(p as CreateEpubExecuteParam ?? new CreateEpubExecuteParam()));
            UpdateEntries();
        }

        public ObservableCollection<ContentItem> ItemList { get; } = new ObservableCollection<ContentItem>();

        /// <summary>
        /// The listed images that can be the cover, after an item that stands for no cover.
        /// </summary>
        public List<ContentItem> CoverImages =>
            new[] { noCover }.Concat(Sources.Where(x => FileUtil.IsCoverImageExt(Path.GetExtension(x.FileName)))).ToList();

        /// <summary>
        /// The rows that have a source, in list order; the others stand for generated entries.
        /// </summary>
        private List<ContentItem> Sources => ItemList.Where(x => !string.IsNullOrEmpty(x.Path)).ToList();

        /// <summary>
        /// The FileName of the cover among CoverImages.
        /// </summary>
        public string CoverImage { get => coverImage; set => Set(ref coverImage, value); }
        public string Title { get => title; set => Set(ref title, value); }
        public string Creator { get => creator; set => Set(ref creator, value); }
        public string Publisher { get => publisher; set => Set(ref publisher, value); }
        public bool IsProcessing { get => isProcessing; set => Set(ref isProcessing, value); }

        /// <summary>
        /// Set by the window when it is asked to close while the book is written; the worker then
        /// asks whether to stop.
        /// </summary>
        public bool ForceQueryCancel { get; set; }

        /// <summary>
        /// True writes the book vertical-rl, false horizontal-tb. It starts vertical for a
        /// Japanese book.
        /// </summary>
        public bool OrientationVertical { get; set; }

        public int Layout
        {
            get => settings.Layout;
            set { settings.Layout = value; OnPropertyChanged(); }
        }
        public bool GeneratePageFromImage { get => settings.GeneratePageFromImage; set => settings.GeneratePageFromImage = value; }
        public int BlankLineConvert { get => settings.BlankLineConvert; set => settings.BlankLineConvert = value; }
        public string RubyDictionary { get => settings.RubyDictionary; set => settings.RubyDictionary = value; }
        public int RubyTarget { get => settings.RubyTarget; set => settings.RubyTarget = value; }
        public int ViewportWidth { get => settings.ViewportWidth; set => settings.ViewportWidth = value; }
        public int FixedOrientation { get => settings.FixedOrientation; set => settings.FixedOrientation = value; }
        public int FixedSpread { get => settings.FixedSpread; set => settings.FixedSpread = value; }
        public int PageSpreadStart { get => settings.PageSpreadStart; set => settings.PageSpreadStart = value; }
        public int Language { get => settings.Language; set => settings.Language = value; }
        public string NavTitle { get => settings.NavTitle; set => settings.NavTitle = value; }

        /// <summary>
        /// The .txt files beside the program, which LoadRubyDictionary finds by name, after an
        /// empty name for none.
        /// </summary>
        public IEnumerable<string> RubyDictionaries =>
            new[] { "" }.Concat(Directory.GetFiles(Lib.App.AppInfo.Instance.Dir, "*.txt").Select(Path.GetFileName));

        public ICommand CreateEpubCommand { get; }

        /// <summary>
        /// Adds dropped files, and the files below dropped folders. Only FileUtil.AllExts are
        /// taken, and a source already listed is not added again.
        /// </summary>
        public void AddList(string[] paths)
        {
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    DirectoryFinder.FindDirectoriesAndFiles(path, ".*", (dir, file) =>
                    {
                        if (!dir) AddItem(new ContentItem(file, Path.GetFileName(file), null, null));
                    });
                }
                else if (File.Exists(path))
                {
                    AddItem(new ContentItem(path, Path.GetFileName(path), null, null));
                }
            }
            UpdateEntries();
        }

        /// <summary>
        /// Adds the files below a folder, or the entries of a .zip archive when isZip is true.
        /// </summary>
        public void AddListByFolder(string path, bool isZip)
        {
            if (!isZip)
            {
                AddList(new[] { path });
                return;
            }
            using (var zip = ZipFile.OpenRead(path))
            {
                foreach (var entry in zip.Entries.Where(x => x.Name != "").OrderBy(x => x.FullName, StringComparer.Ordinal))
                {
                    AddItem(new ContentItem(Path.Combine(path, entry.FullName.Replace('/', Path.DirectorySeparatorChar)), entry.Name, path, entry.FullName));
                }
            }
            UpdateEntries();
        }

        private void AddItem(ContentItem item)
        {
            if (FileUtil.AllExts.Contains(Path.GetExtension(item.FileName).ToLower()) && !ItemList.Any(x => x.Path == item.Path))
            {
                ItemList.Add(item);
            }
        }

        /// <summary>
        /// Names every entry of the book: the style sheet and the navigation page, which lead the
        /// list, then each source in list order (a .txt becomes .xhtml, a PNG .jpg with
        /// PngToJpeg, and with RenameContents each is ContentName and its number), and last the
        /// pages generated for the images. Names are kept apart with FileUtil.FixFileName.
        /// </summary>
        /// <returns>The entry names of the style sheet, the navigation page and the cover, each
        /// null when the book has none.</returns>
        public Tuple<string, string, string> UpdateEntries()
        {
            var used = new List<string>();
            var css = settings.CreateCss ? Take(used, settings.CssName + ".css") : null;
            var nav = settings.CreateIndex ? Take(used, settings.IndexName + ".xhtml") : null;
            var generated = new[] { css, nav }.Where(x => x != null).ToList();
            var generatedItems = ItemList.Where(x => string.IsNullOrEmpty(x.Path)).ToList();
            if (generatedItems.Count == generated.Count)
            {
                for (int i = 0; i < generated.Count; i++) generatedItems[i].SetEntryName(generated[i]);
            }
            else
            {
                foreach (var item in generatedItems) ItemList.Remove(item);
                for (int i = 0; i < generated.Count; i++) ItemList.Insert(i, new ContentItem(generated[i]));
            }

            string cover = null;
            var sources = Sources;
            for (int i = 0; i < sources.Count; i++)
            {
                var item = sources[i];
                var ext = Path.GetExtension(item.FileName).ToLower();
                if (FileUtil.IsTextExt(ext)) ext = ".xhtml";
                if (ext == ".png" && settings.PngToJpeg) ext = ".jpg";
                var name = !string.IsNullOrEmpty(item.EditedName) ? item.EditedName
                    : (settings.RenameContents ? settings.ContentName + (i + 1).ToString("000") : Path.GetFileNameWithoutExtension(item.FileName)) + ext;
                item.SetEntryName(Take(used, name));
                if (cover == null && item.FileName == CoverImage && FileUtil.IsCoverImageExt(ext))
                {
                    cover = item.NewEntryName1;
                }
            }
            foreach (var item in sources)
            {
                var page = Layout == 1 && GeneratePageFromImage && FileUtil.IsImageExt(Path.GetExtension(item.FileName)) && item.NewEntryName1 != cover;
                item.PageName = page ? Take(used, Path.ChangeExtension(item.NewEntryName1, ".xhtml")) : null;
            }
            return Tuple.Create(css, nav, cover);
        }

        private static string Take(List<string> used, string name)
        {
            name = FileUtil.FixFileName(used, name);
            used.Add(name);
            return name;
        }

        /// <summary>
        /// Checks the book on the caller's thread, then writes it on a worker thread. Every end is
        /// reported through Error, Complete or Canceled; close is the parameter's Silent.
        /// </summary>
        private void CreateEpub(CreateEpubExecuteParam param)
        {
            List<ContentItem> sources;
            try
            {
                if (string.IsNullOrEmpty(Title)) throw new CreateEpubException(Resources.ErrorTitle);
                sources = Sources;
                if (sources.Count == 0) throw new CreateEpubException(Resources.ErrorNoContents);
                foreach (var item in sources.Where(x => Path.GetExtension(x.FileName).ToLower() == ".xhtml"))
                {
                    try
                    {
                        XDocument.Parse(ReadText(item.ReadAllBytes()));
                    }
                    catch (XmlException ex)
                    {
                        throw new CreateEpubException(string.Format(Resources.ErrorHtml, item.FileName), ex);
                    }
                }
            }
            catch (CreateEpubException ex)
            {
                Error?.Invoke(ex, param.Silent);
                return;
            }
            if (!param.AutoExecute)
            {
                param.FileName = AskFileName(param.FileName);
                if (param.FileName == null) return;
            }

            IsProcessing = true;
            ForceQueryCancel = false;
            var entries = UpdateEntries();
            Task.Run(() =>
            {
                try
                {
                    Write(param.FileName, entries, sources);
                    Complete?.Invoke(param.Silent);
                }
                catch (CanceledException)
                {
                    Canceled?.Invoke();
                }
                catch (Exception ex)
                {
                    Error?.Invoke(ex, param.Silent);
                }
            });
        }

        /// <summary>
        /// Kept out of line so that the WPF dialog is loaded only when it is shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string AskFileName(string fileName)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = Resources.sfdepub_Filter, FileName = fileName };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void Write(string fileName, Tuple<string, string, string> entries, List<ContentItem> sources)
        {
            var css = entries.Item1;
            var nav = entries.Item2;
            var cover = entries.Item3;
            var language = Language == 0 ? "ja" : "en";
            IXhtmlConverterProvider provider = Language == 0 ? new JpXhtmlConverterProvider() : new XhtmlConverterProvider(language);
            var writingMode = OrientationVertical ? EpubWritingMode.VerticalRl : EpubWritingMode.HorizontalTb;
            // RubyTarget 0 gives ruby once in the book, 1 once in each page, 2 every time; with 1
            // each page loads a dictionary of its own.
            var ruby = RubyTarget == 1 ? null : LoadRuby();
            var factory = EpubFactoryProvider.CreateInstance();

            StartProgress?.Invoke(sources.Count);
            using (var stream = new FileStream(fileName, FileMode.Create))
            using (var epub = factory.CreateEpubCreator(stream, language, EpubUtil.MakeTitles(Title), provider))
            {
                epub.Creators = EpubUtil.MakeCreators(Creator);
                epub.Publisher = Publisher;
                epub.WritingMode = writingMode;
                if (Layout == 1)
                {
                    epub.Comic = new ComicOption
                    {
                        Orientation = (ComicOrientation)FixedOrientation,
                        Spread = (ComicSpread)FixedSpread,
                        PageSpreadStart = (ComicPageSpreadStart)PageSpreadStart,
                        IncludeImagePages = !GeneratePageFromImage,
                    };
                }
                if (css != null)
                {
                    var style = provider.CreateXhtmlConverter().CreateStyle(writingMode, "\n");
                    epub.AddEntryFromStream(css, new MemoryStream(new UTF8Encoding(false).GetBytes(style)), MediaType.TextCss);
                }
                if (nav != null)
                {
                    var navMode = settings.IndexOrientation == AppSettings.IndexOrientationVerticalRl ? EpubWritingMode.VerticalRl
                        : settings.IndexOrientation == AppSettings.IndexOrientationHorizontalTb ? EpubWritingMode.HorizontalTb : writingMode;
                    var builder = factory.CreateNavigationBuilder(language, Resources.IndexTitle, navMode).SetNavTitle(NavTitle);
                    foreach (var item in sources)
                    {
                        var page = PageOf(item);
                        if (page != null) builder.Add(page, Path.GetFileNameWithoutExtension(item.FileName));
                    }
                    epub.AddEntryFromXhtmlString(nav, builder.ToNavigationString());
                    epub.NavPage = nav;
                    epub.NavVisible = settings.IncludeIndex;
                }

                for (int i = 0; i < sources.Count; i++)
                {
                    CheckCancel();
                    var item = sources[i];
                    var name = item.NewEntryName1;
                    var ext = Path.GetExtension(item.FileName).ToLower();
                    var bytes = item.ReadAllBytes();
                    if (ext == ".txt")
                    {
                        var text = ReadText(bytes);
                        var includeTags = settings.IncludeTags;
                        if (!settings.CreateParagraph)
                        {
                            // Without paragraphs the lines stay in one, parted by line breaks.
                            var lines = text.Replace("\r", "").TrimEnd('\n').Split('\n');
                            text = string.Join("<br/>", includeTags ? lines : lines.Select(SecurityElement.Escape));
                            includeTags = true;
                        }
                        epub.AddEntryFromString(name, text, css, includeTags, (XhtmlBlankLineConvert)BlankLineConvert,
                            RubyTarget == 1 ? LoadRuby() : ruby, RubyTarget != 2, ViewportWidth, settings.ViewportHeight);
                    }
                    else if (ext == ".xhtml")
                    {
                        epub.AddEntryFromXhtmlString(name, ReadText(bytes));
                    }
                    else if (ext == ".png" && settings.PngToJpeg)
                    {
                        epub.AddEntryFromStream(name, ToJpeg(bytes), MediaType.ImageJpeg);
                    }
                    else
                    {
                        epub.AddEntryFromStream(name, new MemoryStream(bytes), MediaType.GetMediaTypeFromFileName(item.FileName));
                    }
                    if (item.PageName != null)
                    {
                        var img = "<img " + new XAttribute("src", name) + " alt=\"\" style=\"display: block; margin: auto; max-width: 100%; max-height: 100%\"/>";
                        epub.AddEntryFromString(item.PageName, img, css, true, XhtmlBlankLineConvert.Ignore, null, false, ViewportWidth, settings.ViewportHeight);
                    }
                    Progress?.Invoke(i + 1);
                }
                if (cover != null)
                {
                    epub.CoverPage = cover;
                }
            }
        }

        /// <summary>
        /// The XHTML page a source becomes, which the navigation page links: a text or the page
        /// generated for an image; null for the other files.
        /// </summary>
        private static string PageOf(ContentItem item)
        {
            return FileUtil.IsTextExt(Path.GetExtension(item.FileName)) ? item.NewEntryName1 : item.PageName;
        }

        private RubyDictionary LoadRuby()
        {
            return string.IsNullOrEmpty(RubyDictionary) ? null : EpubUtil.LoadRubyDictionary(RubyDictionary);
        }

        /// <summary>
        /// Decodes with EpubUtil.GetEncoding; a byte-order mark is dropped.
        /// </summary>
        private static string ReadText(byte[] bytes)
        {
            using (var reader = new StreamReader(new MemoryStream(bytes), EpubUtil.GetEncoding(bytes), true))
            {
                return reader.ReadToEnd();
            }
        }

        private static Stream ToJpeg(byte[] bytes)
        {
            var ms = new MemoryStream();
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Asks once each time the window has set ForceQueryCancel.
        /// </summary>
        private void CheckCancel()
        {
            if (ForceQueryCancel)
            {
                ForceQueryCancel = false;
                if (QueryCancel != null && QueryCancel())
                {
                    throw new CanceledException();
                }
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
