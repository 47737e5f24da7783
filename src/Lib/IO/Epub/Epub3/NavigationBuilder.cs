/*
 * Builds the XHTML navigation document of an EPUB 3 book from a flat list of entries recorded by
 * chained calls. Add, Indent and Unindent append rows to one list in call order.
 * ToNavigationString replays that list once, moving a cursor ol element down and up to form nested
 * lists. Language and title must be non-empty from construction on, while the writing mode and the
 * h1 heading are optional. The result is UTF-8 text without a byte order mark and with LF line
 * ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Lib.IO.Epub.Epub3
{
    /// <summary>
    /// Naigationデータを作成して取得するビルダークラス
    /// </summary>
    public class NavigationBuilder : INavigationBuilder
    {
        private EpubWritingMode? writingMode;
        private string title;
        private string language;
        private string navTitle;
        /// <summary>
        /// Rows in call order: href, label, and a step that is 0 for an entry, 1 for Indent and -1
        /// for Unindent; Indent and Unindent rows carry an empty href.
        /// </summary>
        private readonly List<Tuple<string, string, int>> links = new List<Tuple<string, string, int>>();
        /// <summary>
        /// NavigationBuilderの新しいインスタンスを初期化する
        /// </summary>
        /// <param name="writingMode">段組方向を指定する</param>
        public NavigationBuilder(string language, string title, EpubWritingMode? writingMode)
        {
            // Goes through the setters so the constructor applies the same checks; an empty
            // language or title throws ArgumentException.
            SetLanguage(language);
            SetTitle(title);
            SetWritingMode(writingMode);
        }
        /// <summary>
        /// NavigationのTitleを設定する
        /// </summary>
        /// <param name="title">Epub内Navigationのページタイトル</param>
        /// <returns>メソッドチェイン用のINavigationBuilderインスタンス</returns>
        public INavigationBuilder SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title)) throw new ArgumentException();
            this.title = title;
            return this;
        }
        /// <summary>
        /// Navigationの言語設定を行う
        /// </summary>
        /// <param name="language">Epub内Navigationの言語設定</param>
        /// <returns>メソッドチェイン用のINavigationBuilderインスタンス</returns>
        public INavigationBuilder SetLanguage(string language)
        {
            if (string.IsNullOrEmpty(language)) throw new ArgumentException();
            this.language = language;
            return this;

        }
        public INavigationBuilder SetWritingMode(EpubWritingMode? writingMode)
        {
            // Null means the style gets no writing-mode rule; any value other than VerticalRl
            // yields horizontal-tb.
            this.writingMode = writingMode;
            return this;
        }
        /// <summary>
        /// Epub内nav要素のh1タグの値を設定する
        /// </summary>
        /// <param name="navTitle">Epub内nav要素のh1タグの値</param>
        /// <returns>メソッドチェーンのためのインスタンス</returns>
        public INavigationBuilder SetNavTitle(string navTitle)
        {
            // Null or empty leaves out the h1 heading.
            this.navTitle = navTitle;
            return this;
        }
        /// <summary>
        /// Navigationのリンクを追加する
        /// </summary>
        /// <param name="link">リンクURL</param>
        /// <param name="name">リンクタイトル</param>
        /// <returns>メソッドチェーンのためのインスタンス</returns>
        public INavigationBuilder Add(string link, string name)
        {
            if (string.IsNullOrEmpty(link)) throw new ArgumentException();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException();
            links.Add(Tuple.Create(link, name, 0));
            return this;
        }
        /// <summary>
        /// Olの階層を深くすることを示す値を設定する
        /// </summary>
        /// <returns>メソッドチェーン用インスタンス</returns>
        public INavigationBuilder Indent()
        {
            // A step row with an empty label, so the new ol nests without a heading of its own.
            links.Add(Tuple.Create("", "", 1));
            return this;
        }
        /// <summary>
        /// Olの階層を指定した値のspanタグで深くすることを示す値を設定する
        /// </summary>
        /// <param name="name">spanタグに記述する値</param>
        /// <returns>メソッドチェーン用インスタンス</returns>
        public INavigationBuilder Indent(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException();
            links.Add(Tuple.Create("", name, 1));
            return this;
        }
        /// <summary>
        /// Olの階層を浅くすることを示す値を設定する
        /// </summary>
        /// <returns>メソッドチェーン用インスタンス</returns>
        public INavigationBuilder Unindent()
        {
            // Unindents beyond the top level are ignored when the list is built.
            links.Add(Tuple.Create("", "", -1));
            return this;
        }
        /// <summary>
        /// Xml文字列を取得して返す
        /// </summary>
        /// <returns>Xml文字列</returns>
        public string ToNavigationString()
        {
            var doc = new XDocument();
            var ns = (XNamespace)"http://www.w3.org/1999/xhtml";
            var ns_epub = (XNamespace)"http://www.idpf.org/2007/ops";
            // An html doctype with no public or system identifier.
            doc.Add(new XDocumentType("html", null, null, null));
            var el_html = new XElement(ns + "html");
            doc.Add(el_html);
            if (!string.IsNullOrEmpty(language))
            {
                el_html.Add(new XAttribute(XNamespace.Xml + "lang", this.language));
                el_html.Add(new XAttribute("lang", this.language));
            }
            // Declares the epub prefix on the root so the epub:type attribute on nav is written
            // with that prefix.
            el_html.Add(new XAttribute(XNamespace.Xmlns + "epub", ns_epub));
            var cssWritingMode = "";
            if (writingMode == EpubWritingMode.VerticalRl) cssWritingMode = "html {-epub-writing-mode: vertical-rl} ";
            else if (writingMode != null) cssWritingMode = "html {-epub-writing-mode: horizontal-tb} ";
            el_html.Add(new XElement(ns + "head",
                new XElement(ns + "meta",
                    new XAttribute("charset", "utf-8")
                ),
                new XElement(ns + "title", title),
                new XElement(ns + "style", cssWritingMode + "ol {list-style-type: none} a {text-decoration: none}")
            ));
            var el_body = new XElement(ns + "body");
            var el_nav = new XElement(ns + "nav", new XAttribute(ns_epub + "type", "toc"));
            el_body.Add(el_nav);
            el_html.Add(el_body);
            if (!string.IsNullOrEmpty(navTitle))
            {
                el_nav.Add(new XElement(ns + "h1", navTitle));
            }
            var el_ol = new XElement(ns + "ol");
            el_nav.Add(el_ol);
            // 最初に作った目次を親要素として新しい要素を作っていく
            foreach (var row in links)
            {
                // Unindent moves the cursor from the current ol up to the ol that holds it. A
                // nested ol usually sits inside an li, so two steps up are taken; an ol made by
                // Indent() as a direct child of an ol needs only one. At the top level the parent
                // is nav, and the row is ignored.
                if (row.Item3 < 0)
                {
                    // 階層を戻るよとの印
                    if (el_ol.Parent != el_nav)
                    {
                        el_ol = el_ol.Parent;
                        if (el_ol.Name.LocalName != "ol") el_ol = el_ol.Parent;
                    }
                }
                else
                {
                    // With an empty name, no li is made, so an Indent() nests the new ol in the
                    // previous li, or directly inside the current ol when it has no li yet.
                    var el_current = row.Item3 > 0 ? el_ol.Elements(ns + "li").LastOrDefault() ?? el_ol : el_ol; // 今じぶんが作っている要素
                    // Example: Add("c1.xhtml","One"), Indent("Part"), Add("c2.xhtml","Two"),
                    // Unindent() gives li One and li span Part in the top ol, with li Two in an ol
                    // inside the Part li; the Unindent then returns the cursor to the top ol.
                    if (!string.IsNullOrEmpty(row.Item2))
                    {
                        if (string.IsNullOrEmpty(row.Item1))
                        {
                            el_current = new XElement(ns + "li",
                                new XElement(ns + "span", row.Item2)
                            );
                        }
                        else
                        {
                            el_current = new XElement(ns + "li",
                                new XElement(ns + "a",
                                    new XAttribute("href", row.Item1),
                                    row.Item2)
                            );
                        }
                        el_ol.Add(el_current);
                    }
                    // The cursor moves into the new ol, so later Add rows land there until an
                    // Unindent.
                    if (row.Item3 > 0)
                    {
                        // 階層を深くする行き
                        el_ol = new XElement(ns + "ol");
                        el_current.Add(el_ol);
                    }
                }
            }
            var result = "";
            using (var ms = new MemoryStream())
            {
                // Saved as UTF-8 without a byte order mark; carriage returns are stripped
                // afterwards so every line ends in LF.
                using (var sw = new StreamWriter(ms, new UTF8Encoding(false)))
                {
                    doc.Save(sw);
                    sw.Flush();
                    result = new UTF8Encoding(false).GetString(ms.ToArray());
                }
            }
            return result.Replace("\r", "");
        }
        public override string ToString()
        {
            // The document is built afresh on each call and the rows stay in place, so repeated
            // calls give the same text.
            return ToNavigationString();
        }
    }
}
