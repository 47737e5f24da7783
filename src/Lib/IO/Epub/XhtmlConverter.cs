/*
 * Turns plain text into an XHTML page document, with one paragraph per non-blank line. The public
 * conversions fill in the missing stylesheet name or writing mode and meet in one private method.
 * That method has CreateXhtml build the html, head and empty body, adds the paragraphs, and then
 * applies each ruby dictionary entry through SetRubyTags. The viewport, indent width and
 * blank-line setting are instance state read during each conversion. ToXhtml saves the result as
 * UTF-8 without a byte order mark and strips carriage returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Lib.IO.Epub
{
    /// <summary>
    /// XHTML変換処理クラス
    /// </summary>
    public class XhtmlConverter : IXhtmlConverter
    {
        #region "フィールド"
        /// <summary>
        /// Both zero or both positive, since SetViewport always sets them together.
        /// </summary>
        int viewportWidth;
        int viewportHeight;
        public string Language { get { return language; } }
        /// <summary>
        /// Never null or empty once constructed, because the constructor rejects such values.
        /// </summary>
        string language;

        #endregion

        #region "プロパティ"
        /// <summary>
        /// 連続改行の変換方法を取得または設定する
        /// </summary>
        public XhtmlBlankLineConvert BlankLineConvert { get; set; }
        /// <summary>
        /// ＸＨｔｍｌのルビタグを１文字目にのみ適用する場合にtrueを返す
        /// </summary>
        public bool RubyOnce { get; set; }
        /// <summary>
        /// ルビ辞書を取得または設定する
        /// </summary>
        public RubyDictionary RubyDictionary { get; set; }
        /// <summary>
        /// インデント幅（単位はem）を取得または設定する
        /// </summary>
        public decimal IndentWidth { get; set; }

        #endregion

        #region "コンストラクタ"
        /// <summary>
        /// XHTMLConverterの新しいインスタンスを初期化する
        /// </summary>
        /// <param name="language">XMLの言語コード</param>
        public XhtmlConverter(string language) : this(language, 0) { }
        /// <summary>
        /// XHTMLConverterの新しいインスタンスを初期化する
        /// </summary>
        /// <param name="language">XMLの言語コード</param>
        /// <param name="indentWidth">インデント幅（単位はem）</param>
        public XhtmlConverter(string language, decimal indentWidth)
        {
            if (string.IsNullOrEmpty(language)) throw new ArgumentException();
            this.language = language;
            IndentWidth = indentWidth;
        }

        #endregion

        public void SetViewport(int width, int height)
        {
            if (width < 0) throw new ArgumentException();
            if (height < 0) throw new ArgumentException();
            // A zero in either dimension clears both, so CreateXhtml writes a viewport meta only
            // when both are set. SetViewport(600, 0) removes it, and SetViewport(600, 800) gives
            // "width=600, height=800".
            if (width == 0 || height == 0)
            {
                viewportWidth = 0;
                viewportHeight = 0;
            }
            else
            {
                viewportWidth = width;
                viewportHeight = height;
            }
        }
        public virtual XDocument ToXhtmlDocument(string src, string title, EpubWritingMode writingMode, bool includeTags)
        {
            return ToXhtmlDocument(src, title, null, writingMode, includeTags);
        }
        public virtual XDocument ToXhtmlDocument(string src, string title, string cssName, bool includeTags)
        {
            // Uses HorizontalTb as the writing mode, which matters only when cssName is null or
            // empty and the inline style is written.
            return ToXhtmlDocument(src, title, cssName, EpubWritingMode.HorizontalTb, includeTags);
        }
        private XDocument ToXhtmlDocument(string src, string title, string cssName, EpubWritingMode writingMode, bool includeTags)
        {

            // Carriage returns are dropped and trailing newlines removed before splitting, so
            // "a\r\n\r\nb\r\n" gives "a", "" and "b": blank lines inside the text remain, but none
            // at the end.
            var lines = src.Replace("\r", "").TrimEnd('\n').Split('\n');
            var doc = CreateXhtml(title, cssName, writingMode);
            var ns = doc.Root.Name.Namespace;
            var el_body = doc.Root.Element(ns + "body");
            foreach (int i in Enumerable.Range(0, lines.Length))
            {
                // Lines are trimmed before the empty test, so a line of only spaces counts as
                // blank. Blank lines add nothing unless BlankLineConvert is Preserve or PageBreak.
                lines[i] = lines[i].Trim();
                if (string.IsNullOrEmpty(lines[i]))
                {
                    // Preserve keeps each blank line as a paragraph holding only a br. PageBreak
                    // adds an empty paragraph whose pagebreak class starts a new page through the
                    // .pagebreak rule of CreateStyle.
                    if (BlankLineConvert == XhtmlBlankLineConvert.Preserve)
                    {
                        el_body.Add(new XElement(ns + "p", new XElement(ns + "br")));
                    }
                    else if (BlankLineConvert == XhtmlBlankLineConvert.PageBreak)
                    {
                        el_body.Add(new XElement(ns + "p",
                            new XAttribute("class", "pagebreak")));
                    }
                }
                else
                {
                    XElement xe;
                    if (includeTags)
                    {
                        // The line is read as XML markup inside a p, so its tags become elements.
                        // Text that is not well-formed, such as a lone & or an unclosed tag, makes
                        // XElement.Parse throw XmlException. The parsed names have no namespace,
                        // and FixElements moves them into the page namespace.
                        xe = XElement.Parse("    <p class=\"indent\">" + lines[i] + "</p>");
                        FixElements(xe, ns);
                    }
                    else
                    {
                        // Here the line is a text node, so any < or & in it is escaped when saved
                        // and shows as text.
                        xe = new XElement(ns + "p", new XAttribute("class", "indent"), lines[i]);
                    }
                    el_body.Add(xe);
                }
            }
            // ルビタグ
            if (RubyDictionary != null && RubyDictionary.Count > 0)
            {
                // Each entry is applied to the whole body in turn, so a later entry also searches
                // text left by earlier ones, but it does not enter ruby elements.
                foreach (var pair in RubyDictionary)
                {
                    SetRubyTags(el_body, ns, pair);
                }
            }
            return doc;
        }
        public string ToXhtml(string src, string title, EpubWritingMode writingMode, bool includeTags)
        {
            var doc = ToXhtmlDocument(src, title, writingMode, includeTags);
            // Carriage returns from the saved line breaks are removed, so lines end in LF on every
            // platform.
            return XhtmlToString(doc).Replace("\r", "");
        }
        public string ToXhtml(string src, string title, string cssName, bool includeTags)
        {
            var doc = ToXhtmlDocument(src, title, cssName, includeTags);
            return XhtmlToString(doc).Replace("\r", "");
        }
        /// <summary>
        /// XElementの階層すべての名前に名前空間を付加する
        /// </summary>
        /// <param name="xe"></param>
        /// <param name="ns"></param>
        private void FixElements(XElement xe, XNamespace ns)
        {
            // Prepends the namespace to xe and to every element below it; attributes keep their
            // names.
            xe.Name = ns + xe.Name.ToString();
            foreach (var x in xe.Elements())
            {
                FixElements(x, ns);
            }
        }
        /// <summary>
        /// ルビタグを文字列置換して設定する
        /// </summary>
        /// <param name="xe">置換対象のXML要素</param>
        /// <param name="ns">名前空間</param>
        /// <param name="pair">辞書ペア</param>
        private void SetRubyTags(XElement xe, XNamespace ns, KeyValuePair<string, RubyDictionaryElement> pair)
        {
            // 一回だけのとき、もし処理済みなら、何もして復帰

            if (RubyOnce && pair.Value.IsUsed) return;

            // テキストノードを対象に置換する
            // The nodes are listed before any is replaced, as a replaced node leaves the element
            // and would end a lazy walk there.
            foreach (var xt in xe.Nodes().Where(x => x.NodeType == XmlNodeType.Text).Cast<XText>().ToArray())
            {
                // Both strings are taken in escaped XML form, so a key containing & matches &amp;
                // in the text, and the spliced tag can be reparsed as markup.
                var find = new XText(pair.Key).ToString(); // 検索文字列
                var body = xt.ToString(); // 置換対象文字列
                int idx = body.IndexOf(find); // 置換対象の検索結果
                if (idx >= 0)
                {
                    // 置換対象が見つかったら、置換タグを作成する
                    pair.Value.IsUsed = true;
                    // 置換タグ
                    string tag = pair.Value.MakeTag();
                    // Returns before any change, but IsUsed was already set, so with RubyOnce the
                    // entry is skipped from then on.
                    if (tag == null) return; // タグがない場合は置換しない
                    // 置換タグを組み入れる
                    string newbody;
                    // With RubyOnce only the first match in this text node gets the tag, and the
                    // walk then returns. IsUsed is not reset in this class, so such a word gets
                    // ruby once across every document converted with the same dictionary.
                    // Otherwise every match in the node is replaced.
                    if (RubyOnce)
                    {
                        // ひとつめだけルビふる
                        newbody = body.Substring(0, idx) + tag + body.Substring(idx + find.Length);
                    }
                    else
                    {
                        // 全部にルビふる
                        newbody = body.Replace(find, tag);
                    }
                    // タグ操作のため、タグをはさんで、再解析
                    var wxe = XElement.Parse("<element>" + newbody + "</element>");
                    // 名前空間を付け替える
                    FixElements(wxe, ns);
                    // もとあるノードを置き換える
                    xt.ReplaceWith(wxe.Nodes().ToArray());
                    // 一回だけルビタイプで終了
                    if (RubyOnce) return;
                }
            }
            // 子要素についていく。rubyはスルー
            foreach (var xe_child in xe.Elements().Where(x => x.Name != ns + "ruby"))
            {
                // Runs after the text nodes; ruby elements, including any just inserted, are not
                // searched again.
                SetRubyTags(xe_child, ns, pair);
            }
        }
        public string CreateStyle(EpubWritingMode writingMode, string separator)
        {
            var ret = new StringBuilder();

            if (writingMode == EpubWritingMode.VerticalRl)
            {
                ret.Append("html {-epub-writing-mode: vertical-rl}");
            }
            else
            {
                ret.Append("html {-epub-writing-mode: horizontal-tb}");
            }
            ret.Append(separator).Append("p {margin: 0em; text-indent: 0em}");
            // IndentWidth is written with decimal formatting, so 1m gives "text-indent: 1em", 1.5m
            // gives "1.5em" and the default 0 gives "0em".
            ret.Append(separator).Append("p.indent {margin: 0em; text-indent: " + IndentWidth + "em}");
            ret.Append(separator).Append(".pagebreak {page-break-before: always}");

            return ret.ToString();
        }
        /// <summary>
        /// Xhtmlの初期オブジェクトを作成する
        /// </summary>
        /// <param name="title">Xhtmlのヘッダ要素のtitleタグに挿入される値</param>
        private XDocument CreateXhtml(string title, string cssName, EpubWritingMode writingMode)
        {
            var viewportContent = string.Empty;
            if (0 < viewportWidth && 0 < viewportHeight)
            {
                viewportContent = "width=" + viewportWidth + ", height=" + viewportHeight;
            }
            var doc = new XDocument();
            var ns = (XNamespace)"http://www.w3.org/1999/xhtml";

            doc.Add(new XDocumentType("html", null, null, null));
            var el_html = new XElement(ns + "html");
            doc.Add(el_html);
            if (!string.IsNullOrEmpty(Language))
            {
                el_html.Add(new XAttribute(XNamespace.Xml + "lang", this.Language));
                el_html.Add(new XAttribute("lang", this.Language));
            }
            var el_head = new XElement(ns + "head",
                new XElement(ns + "meta",
                    new XAttribute("charset", "utf-8")
                )
            );
            el_html.Add(el_head);
            if (!string.IsNullOrEmpty(viewportContent))
            {
                el_head.Add(new XElement(ns + "meta",
                    new XAttribute("name", "viewport"),
                    new XAttribute("content", viewportContent)
                ));
            }
            el_head.Add(
                new XElement(ns + "title", title)
            );
            // A null or empty cssName embeds the style built from the writing mode. Otherwise only
            // a link to cssName is written, and the writing mode is not used.
            if (string.IsNullOrEmpty(cssName))
            {
                el_head.Add(
                    new XElement(ns + "style", CreateStyle(writingMode, " "))
                );
            }
            else
            {
                el_head.Add(
                    new XElement(ns + "link",
                        new XAttribute("rel", "stylesheet"),
                        new XAttribute("type", "text/css"),
                        new XAttribute("href", cssName)
                    )
                );
            }
            var el_body = new XElement(ns + "body");
            el_html.Add(el_body);
            return doc;
        }
        private string XhtmlToString(XDocument doc)
        {
            var result = "";
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, new UTF8Encoding(false)))
                {
                    doc.Save(sw);
                    sw.Flush();
                    // The bytes are decoded after Flush while the writer is still open, so
                    // buffered text is included.
                    result = new UTF8Encoding(false).GetString(ms.ToArray());
                }
            }
            return result;
        }
    }
}
