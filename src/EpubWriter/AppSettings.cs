/*
 * Holds the program's conversion options as one process-wide object that is filled from a settings
 * file on first use and can be written back to it. The first read of Instance runs the private
 * constructor, which calls Load. Load sets built-in defaults, then, if the file named by
 * InitFilename loads, replaces each default with the stored value; numbers get a range, and the
 * encoding and index orientation are checked. Save writes every property back under the same
 * section and key names. Load and Save each hold a named system mutex for their whole run, and
 * InitFilename must be set before the first access to Instance because the file is read only once.
 */
using System;
using System.Text;
using System.Threading;
using Lib.App.Setting;

namespace EpubWriter
{
    public class AppSettings
    {
        /// <summary>
        /// Guards only the creation of the single instance in GetInstance; access to the settings
        /// file is serialized by the mutex instead.
        /// </summary>
        private static readonly object syncObject = new object();
        /// <summary>
        /// Created unowned (false). Because it has a name, the operating system shares it across
        /// processes, so running copies that open it cannot be inside Load or Save at the same
        /// time.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(false, "EpubWriter.e810be9a-049f-4d2b-9154-790fc9233351");
        /// <summary>
        /// Stays null until the first call to Instance and is never replaced after that, so
        /// changing InitFilename later does not reload anything.
        /// </summary>
        private static AppSettings appSettings = null;

        /// <summary>
        /// Section and key names shared by Load and Save; renaming one means a value saved under
        /// the old name is no longer read into this setting.
        /// </summary>
        private static readonly string SectionText = "Text";
        private static readonly string KeyTextCreateParagraph = "CreateParagraph";
        private static readonly string KeyTextBlankLineConvert = "BlankLineConvert";
        private static readonly string KeyTextCreateCss = "CreateCss";
        private static readonly string KeyTextIncludeTags = "IncludeTags";
        private static readonly string KeyTextViewportWidth = "ViewportWidth";
        private static readonly string KeyTextViewportHeight = "ViewportHeight";
        private static readonly string KeyRubyDictionary = "RubyDictionary";
        private static readonly string KeyRubyTarget = "RubyTarget";

        private static readonly string SectionContent = "Content";
        private static readonly string KeyContentLayout = "Layout";
        private static readonly string KeyContentFixedOrientation = "FixedOrientation";
        private static readonly string KeyContentFixedSpread = "FixedSpread";
        private static readonly string KeyContentPageSpreadStart = "PageSpreadStart";
        private static readonly string KeyContentGeneratePageFromImage = "GeneratePageFromImage";
        private static readonly string KeyContentLanguage = "Language";
        private static readonly string KeyContentCreateIndex = "CreateIndex";
        private static readonly string KeyContentNavTitle = "NavTitle";
        private static readonly string KeyContentIncludeIndex = "IncludeIndex";
        private static readonly string KeyContentRenameContents = "RenameContents";
        private static readonly string KeyContentContentName = "ContentName";
        private static readonly string KeyContentPngToJpeg = "PngToJpeg";

        /// <summary>
        /// Keys in this group are read and written under an empty section name rather than a named
        /// one.
        /// </summary>
        private static readonly string SectionDefault = "";
        private static readonly string KeyTextEncoding = "TextEncoding";
        private static readonly string KeyIndexOrientation = "IndexOrientation";
        private static readonly string KeyCssName = "CssName";
        private static readonly string KeyIndexName = "IndexName";

        /// <summary>
        /// Sentinel values compared with TextEncoding and IndexOrientation; "auto" is the default
        /// for both and the fallback when a stored value is rejected.
        /// </summary>
        public static string TextEncodingAuto { get { return "auto"; } }
        public static string IndexOrientationAuto { get { return "auto"; } }
        public static string IndexOrientationVerticalRl { get { return "vertical-rl"; } }
        public static string IndexOrientationHorizontalTb { get { return "horizontal-tb"; } }

        /// <summary>
        /// Private, so the only instance comes through GetInstance, and loading happens here
        /// exactly once.
        /// </summary>
        private AppSettings()
        {
            this.Load();
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a thread that waited on the lock from building a second instance.
        /// </summary>
        private static AppSettings GetInstance()
        {
            if (appSettings == null)
            {
                lock (syncObject)
                {
                    if (appSettings == null)
                    {
                        appSettings = new AppSettings();
                    }
                }
            }
            return appSettings;
        }

        /// <summary>
        /// Path handed to AppConfigSetting by both Load and Save; it is read and written only
        /// through Interlocked.
        /// </summary>
        private static string initFilename;
        public static string InitFilename
        {
            // CompareExchange with null and null never changes the field, so it serves as an
            // atomic read.
            get { return Interlocked.CompareExchange(ref initFilename, null, null); }
            set { Interlocked.Exchange(ref initFilename, value); }
        }

        public static AppSettings Instance { get { return GetInstance(); } }

        public bool CreateParagraph { get; set; }

        public int BlankLineConvert { get; set; }

        public bool CreateCss { get; set; }

        public bool IncludeTags { get; set; }

        public int ViewportWidth { get; set; }

        public int ViewportHeight { get; set; }

        public string RubyDictionary { get; set; }

        public int RubyTarget { get; set; }

        public int Layout { get; set; }

        public int FixedOrientation { get; set; }

        public int FixedSpread { get; set; }

        public int PageSpreadStart { get; set; }

        public bool GeneratePageFromImage { get; set; }

        public int Language { get; set; }

        public bool CreateIndex { get; set; }

        public string NavTitle { get; set; }

        public bool IncludeIndex { get; set; }

        public bool RenameContents { get; set; }

        public string ContentName { get; set; }

        public bool PngToJpeg { get; set; }

        public string TextEncoding { get; set; }

        public string IndexOrientation { get; set; }

        public string CssName { get; set; }

        public string IndexName { get; set; }

        /// <summary>
        /// Fills every property. Any exception inside the try is caught and ignored, leaving
        /// whatever values were assigned up to that point.
        /// </summary>
        private void Load()
        {
            try
            {
                // Blocks until no other holder of the named mutex is inside Load or Save; the
                // finally block releases it.
                mutex.WaitOne();
                // Defaults are assigned first, so they are what remains for every key when the
                // settings file does not load.
                this.CreateParagraph = true;
                this.BlankLineConvert = 0;
                this.CreateCss = true;
                this.IncludeTags = false;
                this.ViewportWidth = 800;
                this.ViewportHeight = 1280;
                this.RubyDictionary = "";
                this.RubyTarget = 0;
                this.Layout = 0;
                this.FixedOrientation = 0;
                this.FixedSpread = 0;
                this.PageSpreadStart = 1;
                this.GeneratePageFromImage = false;
                this.Language = 0;
                this.CreateIndex = true;
                this.NavTitle = "";
                this.IncludeIndex = true;
                this.RenameContents = false;
                this.ContentName = "content";
                this.PngToJpeg = false;
                this.TextEncoding = AppSettings.TextEncodingAuto;
                this.IndexOrientation = AppSettings.IndexOrientationAuto;
                this.CssName = "pages";
                this.IndexName = "index";

                // Opened with the current InitFilename; if its Load returns false, none of the
                // defaults above change.
                AppConfigSetting appConfigSetting = new AppConfigSetting(AppSettings.InitFilename);
                if (appConfigSetting.Load())
                {
                    // Each getter is passed the value just assigned as its fallback argument.
                    this.CreateParagraph = appConfigSetting.GetBool(AppSettings.SectionText, AppSettings.KeyTextCreateParagraph, this.CreateParagraph);
                    // Integer keys also pass an allowed range: 0 to 2 here, 0 to 9999 for the
                    // viewport sizes, 0 to 1 for Layout and 0 to 4 for FixedSpread.
                    this.BlankLineConvert = appConfigSetting.GetInt(AppSettings.SectionText, AppSettings.KeyTextBlankLineConvert, this.BlankLineConvert, 0, 2);
                    this.CreateCss = appConfigSetting.GetBool(AppSettings.SectionText, AppSettings.KeyTextCreateCss, this.CreateCss);
                    this.IncludeTags = appConfigSetting.GetBool(AppSettings.SectionText, AppSettings.KeyTextIncludeTags, this.IncludeTags);
                    this.ViewportWidth = appConfigSetting.GetInt(AppSettings.SectionText, AppSettings.KeyTextViewportWidth, this.ViewportWidth, 0, 9999);
                    this.ViewportHeight = appConfigSetting.GetInt(AppSettings.SectionText, AppSettings.KeyTextViewportHeight, this.ViewportHeight, 0, 9999);
                    this.RubyDictionary = appConfigSetting.GetString(AppSettings.SectionText, AppSettings.KeyRubyDictionary, this.RubyDictionary);
                    this.RubyTarget = appConfigSetting.GetInt(AppSettings.SectionText, AppSettings.KeyRubyTarget, this.RubyTarget, 0, 2);

                    this.Layout = appConfigSetting.GetInt(AppSettings.SectionContent, AppSettings.KeyContentLayout, this.Layout, 0, 1);
                    this.FixedOrientation = appConfigSetting.GetInt(AppSettings.SectionContent, AppSettings.KeyContentFixedOrientation, this.FixedOrientation, 0, 2);
                    this.FixedSpread = appConfigSetting.GetInt(AppSettings.SectionContent, AppSettings.KeyContentFixedSpread, this.FixedSpread, 0, 4);
                    this.PageSpreadStart = appConfigSetting.GetInt(AppSettings.SectionContent, AppSettings.KeyContentPageSpreadStart, this.PageSpreadStart, 0, 1);
                    this.GeneratePageFromImage = appConfigSetting.GetBool(AppSettings.SectionContent, AppSettings.KeyContentGeneratePageFromImage, this.GeneratePageFromImage);
                    this.Language = appConfigSetting.GetInt(AppSettings.SectionContent, AppSettings.KeyContentLanguage, this.Language, 0, 1);
                    this.CreateIndex = appConfigSetting.GetBool(AppSettings.SectionContent, AppSettings.KeyContentCreateIndex, this.CreateIndex);
                    this.NavTitle = appConfigSetting.GetString(AppSettings.SectionContent, AppSettings.KeyContentNavTitle, this.NavTitle);
                    this.IncludeIndex = appConfigSetting.GetBool(AppSettings.SectionContent, AppSettings.KeyContentIncludeIndex, this.IncludeIndex);
                    this.RenameContents = appConfigSetting.GetBool(AppSettings.SectionContent, AppSettings.KeyContentRenameContents, this.RenameContents);
                    this.ContentName = appConfigSetting.GetString(AppSettings.SectionContent, AppSettings.KeyContentContentName, this.ContentName);
                    this.PngToJpeg = appConfigSetting.GetBool(AppSettings.SectionContent, AppSettings.KeyContentPngToJpeg, this.PngToJpeg);

                    // TextEncoding is kept only if the runtime can resolve it: a name other than
                    // "auto" is passed to Encoding.GetEncoding, and if that throws, for example
                    // for a name the runtime does not know, the value becomes "auto".
                    string textEncoding = appConfigSetting.GetString(AppSettings.SectionDefault, AppSettings.KeyTextEncoding, this.TextEncoding);
                    if (textEncoding != AppSettings.TextEncodingAuto)
                    {
                        try
                        {
                            // Called only to see whether it throws; the returned encoding is
                            // discarded.
                            Encoding.GetEncoding(textEncoding);
                        }
                        catch (Exception)
                        {
                            textEncoding = AppSettings.TextEncodingAuto;
                        }
                    }
                    this.TextEncoding = textEncoding;
                    // Only the two exact strings below replace the "auto" default; any other
                    // stored text, including the same word in different case, is ignored.
                    string indexOrientation = appConfigSetting.GetString(AppSettings.SectionDefault, AppSettings.KeyIndexOrientation, this.IndexOrientation);
                    if (indexOrientation == AppSettings.IndexOrientationVerticalRl || indexOrientation == AppSettings.IndexOrientationHorizontalTb)
                    {
                        this.IndexOrientation = indexOrientation;
                    }
                    // Stored names are taken as they are; an empty one is replaced by its default
                    // just below.
                    this.CssName = appConfigSetting.GetString(AppSettings.SectionDefault, AppSettings.KeyCssName, this.CssName);
                    this.IndexName = appConfigSetting.GetString(AppSettings.SectionDefault, AppSettings.KeyIndexName, this.IndexName);

                }

                // The defaults above stand for a missing name, even when loading throws, and an
                // empty name is replaced after loading, so CssName and IndexName are never empty
                // once Load returns.
                if (string.IsNullOrEmpty(this.CssName))
                {
                    this.CssName = "pages";
                }

                if (string.IsNullOrEmpty(this.IndexName))
                {
                    this.IndexName = "index";
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after the catch, so the mutex is released whether or not loading failed.
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes every property back, including defaults that were never changed, then saves the
        /// file. Unlike Load it catches nothing, so an exception from AppConfigSetting reaches the
        /// caller once the mutex is released. Values are written as they stand; the ranges and the
        /// encoding check apply only when Load reads them back.
        /// </summary>
        public void Save()
        {
            try
            {
                mutex.WaitOne();

                // A fresh AppConfigSetting is built without calling Load on it, and every key is
                // set on it before Save.
                AppConfigSetting appConfigSetting = new AppConfigSetting(AppSettings.InitFilename);

                appConfigSetting.SetBool(AppSettings.SectionText, AppSettings.KeyTextCreateParagraph, this.CreateParagraph);
                appConfigSetting.SetInt(AppSettings.SectionText, AppSettings.KeyTextBlankLineConvert, this.BlankLineConvert);
                appConfigSetting.SetBool(AppSettings.SectionText, AppSettings.KeyTextCreateCss, this.CreateCss);
                appConfigSetting.SetBool(AppSettings.SectionText, AppSettings.KeyTextIncludeTags, this.IncludeTags);
                appConfigSetting.SetInt(AppSettings.SectionText, AppSettings.KeyTextViewportWidth, this.ViewportWidth);
                appConfigSetting.SetInt(AppSettings.SectionText, AppSettings.KeyTextViewportHeight, this.ViewportHeight);
                appConfigSetting.SetString(AppSettings.SectionText, AppSettings.KeyRubyDictionary, this.RubyDictionary);
                appConfigSetting.SetInt(AppSettings.SectionText, AppSettings.KeyRubyTarget, this.RubyTarget);

                appConfigSetting.SetInt(AppSettings.SectionContent, AppSettings.KeyContentLayout, this.Layout);
                appConfigSetting.SetInt(AppSettings.SectionContent, AppSettings.KeyContentFixedOrientation, this.FixedOrientation);
                appConfigSetting.SetInt(AppSettings.SectionContent, AppSettings.KeyContentFixedSpread, this.FixedSpread);
                appConfigSetting.SetInt(AppSettings.SectionContent, AppSettings.KeyContentPageSpreadStart, this.PageSpreadStart);
                appConfigSetting.SetBool(AppSettings.SectionContent, AppSettings.KeyContentGeneratePageFromImage, this.GeneratePageFromImage);
                appConfigSetting.SetInt(AppSettings.SectionContent, AppSettings.KeyContentLanguage, this.Language);
                appConfigSetting.SetBool(AppSettings.SectionContent, AppSettings.KeyContentCreateIndex, this.CreateIndex);
                appConfigSetting.SetString(AppSettings.SectionContent, AppSettings.KeyContentNavTitle, this.NavTitle);
                appConfigSetting.SetBool(AppSettings.SectionContent, AppSettings.KeyContentIncludeIndex, this.IncludeIndex);
                appConfigSetting.SetBool(AppSettings.SectionContent, AppSettings.KeyContentRenameContents, this.RenameContents);
                appConfigSetting.SetString(AppSettings.SectionContent, AppSettings.KeyContentContentName, this.ContentName);
                appConfigSetting.SetBool(AppSettings.SectionContent, AppSettings.KeyContentPngToJpeg, this.PngToJpeg);

                // TextEncoding and IndexOrientation may be written as "auto"; when Load reads that
                // back, both stay "auto".
                appConfigSetting.SetString(AppSettings.SectionDefault, AppSettings.KeyTextEncoding, this.TextEncoding);
                appConfigSetting.SetString(AppSettings.SectionDefault, AppSettings.KeyIndexOrientation, this.IndexOrientation);
                appConfigSetting.SetString(AppSettings.SectionDefault, AppSettings.KeyCssName, this.CssName);
                appConfigSetting.SetString(AppSettings.SectionDefault, AppSettings.KeyIndexName, this.IndexName);

                appConfigSetting.Save();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
