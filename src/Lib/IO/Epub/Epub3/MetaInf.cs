/*
 * Produces the text of an EPUB container document that points to one package file. The constructor
 * stores the package path, and ToString builds the container tree with that path and the package
 * media type. It then saves the tree as UTF-8 without a byte order mark and strips every carriage
 * return, so lines end in LF only.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Lib.IO.Epub.Epub3
{
    /// <summary>
    /// META-INF配下のcontainer.xmlを操作するクラスです。
    /// </summary>
    public class MetaInf
    {
        /// <summary>
        /// Written unchanged into the rootfile full-path attribute; it is not checked here.
        /// </summary>
        private readonly string fullPath;
        /// <summary>
        /// METAInfクラスの新しいインスタンスを初期化する
        /// </summary>
        /// <param name="fullPath">メタ情報ファイルの絶対ファイルパス</param>
        public MetaInf(string fullPath)
        {
            this.fullPath = fullPath;
        }
        /// <summary>
        /// オブジェクトを表す文字列を返す
        /// </summary>
        /// <returns>オブジェクトを表す文字列</returns>
        public override string ToString()
        {
            return XhtmlToString(CreateMetaInf()).Replace("\r", "");
        }
        private XDocument CreateMetaInf()
        {
            var doc = new XDocument();
            var ns = (XNamespace)"urn:oasis:names:tc:opendocument:xmlns:container";

            doc.Add(new XElement(ns + "container",
                new XAttribute("version", "1.0"),
                new XElement(ns + "rootfiles",
                    new XElement(ns + "rootfile",
                        new XAttribute("full-path", this.fullPath),
                        new XAttribute("media-type", "application/oebps-package+xml")
                    )
                )
            ));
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
                    // The bytes are read back after Flush while the writer is still open, so text
                    // still buffered in the writer is included.
                    result = new UTF8Encoding(false).GetString(ms.ToArray());
                }
            }
            return result;
        }
    }
}
