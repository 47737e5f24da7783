/*
 * Converts plain text to XHTML for Japanese text, with language ja and a one-em paragraph indent.
 * Both public conversions let the base class build the document and then pass it through
 * ConvertDoc. ConvertDoc takes the indent class off paragraphs that open with the corner bracket
 * 「, so dialogue lines are not indented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Lib.IO.Epub
{
    /// <summary>
    /// 日本語談話口調変換クラス
    /// </summary>
    public class JpXhtmlConverter : XhtmlConverter
    {
        /// <summary>
        /// JpXhtmlConverterの新しいインスタンスを初期化する
        /// </summary>
        public JpXhtmlConverter()
            : base("ja", 1m)
        { }
        /// <summary>
        /// Xhtmlドキュメントに変換する
        /// </summary>
        /// <param name="src">変換元ソース</param>
        /// <param name="title">Epub内ページタイトル</param>
        /// <param name="writingMode">段組方向</param>
        /// <param name="includeTags">変換元にタグ情報を含める場合はtrue</param>
        /// <returns>XHTMLドキュメントオブジェクト</returns>
        public override XDocument ToXhtmlDocument(string src, string title, EpubWritingMode writingMode, bool includeTags)
        {
            return ConvertDoc(base.ToXhtmlDocument(src, title, writingMode, includeTags));
        }
        /// <summary>
        /// Xhtmlドキュメントに変換する
        /// </summary>
        /// <param name="src">変換元ソース</param>
        /// <param name="title">Epub内ページタイトル</param>
        /// <param name="cssName">外部スタイルシート名</param>
        /// <param name="includeTags">変換元にタグ情報を含める場合はtrue</param>
        /// <returns>XHTMLドキュメントオブジェクト</returns>
        public override XDocument ToXhtmlDocument(string src, string title, string cssName, bool includeTags)
        {
            return ConvertDoc(base.ToXhtmlDocument(src, title, cssName, includeTags));
        }
        /// <summary>
        /// Xhtmlドキュメントを日本語口調に変換する
        /// </summary>
        /// <param name="doc">XHTMLドキュメント</param>
        /// <returns>日本語口調に変換されたXHTMLドキュメント</returns>
        private XDocument ConvertDoc(XDocument doc)
        {
            // Only direct children of body are checked, and Value joins all their descendant text,
            // so a paragraph whose first text is 「, even inside markup, matches. Without the
            // class, such paragraphs take the plain p rule of the base style, whose text-indent is
            // 0em.
            var ns = doc.Root.Name.Namespace;
            // 談話の開始が「でのpタグclass属性を削除する
            foreach (var xp in doc.Root.Element(ns + "body").Elements().Where(x => x.Value.StartsWith(@"「")))
            {
                xp.Attribute("class").Remove();
            }
            return doc;
        }
    }
}
