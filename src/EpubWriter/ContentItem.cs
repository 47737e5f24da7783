using EpubWriter.Util.Win32;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;

namespace EpubWriter
{
    /// <summary>
    /// One row of the main window's list: a source file, or an entry the book generates. The
    /// public properties are the list's columns in declaration order, so NewEntryName1 is the
    /// fourth column (DisplayIndex 3), the one the window lets the user edit.
    /// </summary>
    public class ContentItem : INotifyPropertyChanged
    {
        private string newEntryName;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A source file, read from the disk, or from the .zip archive zipFile when that is given.
        /// </summary>
        public ContentItem(string path, string fileName, string zipFile, string zipEntry)
        {
            Path = path;
            FileName = fileName;
            ZipFile = zipFile;
            ZipEntry = zipEntry;
        }

        /// <summary>
        /// An entry the book generates, with no source.
        /// </summary>
        public ContentItem(string entryName)
        {
            newEntryName = entryName;
        }

        /// <summary>
        /// The shell's small icon for the file's extension.
        /// </summary>
        public object Icon => SHIcon.GetIcon(string.IsNullOrEmpty(Path) ? newEntryName : Path);

        public string FileName { get; }

        /// <summary>
        /// The source; empty on a row that stands for an entry the book generates.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The name in the book. A name the user sets stays until the row is removed; the view
        /// model's UpdateEntries fixes clashes and fills the others.
        /// </summary>
        public string NewEntryName1
        {
            get { return newEntryName; }
            set
            {
                EditedName = value;
                SetEntryName(value);
            }
        }

        internal string ZipFile { get; }
        internal string ZipEntry { get; }
        internal string EditedName { get; private set; }

        /// <summary>
        /// The XHTML page generated for an image in the fixed layout, or null.
        /// </summary>
        internal string PageName { get; set; }

        internal void SetEntryName(string entryName)
        {
            newEntryName = entryName;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewEntryName1)));
        }

        internal byte[] ReadAllBytes()
        {
            if (ZipFile == null)
            {
                return File.ReadAllBytes(Path);
            }
            using (var zip = System.IO.Compression.ZipFile.OpenRead(ZipFile))
            using (var stream = zip.GetEntry(ZipEntry).Open())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
