namespace Lib.IO.Epub
{
    /// <summary>
    /// 書名情報
    /// </summary>
    public class BookTitle
    {
        /// <summary>
        /// The EPUB 3 title-type of the main title.
        /// </summary>
        public static readonly string TitleTypeMain = "main";
        /// <summary>
        /// The EPUB 3 title-type of a subtitle.
        /// </summary>
        public static readonly string TitleTypeSubtitle = "subtitle";

        /// <summary>
        /// 書名
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// 書名の種類。指定しない場合は <c>null</c>
        /// </summary>
        public string TitleType { get; }

        public BookTitle(string title) : this(title, null) { }

        public BookTitle(string title, string titleType)
        {
            Title = title;
            TitleType = titleType;
        }
    }
}
