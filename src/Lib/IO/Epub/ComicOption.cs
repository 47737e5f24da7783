using System.Collections.Generic;
using System.Xml.Linq;

namespace Lib.IO.Epub
{
    /// <summary>
    /// 固定レイアウト(漫画)の設定
    /// </summary>
    public class ComicOption
    {
        /// <summary>
        /// The EPUB 3 rendition prefix, which the fixed-layout metadata needs.
        /// </summary>
        public static readonly string Prefix = "rendition: http://www.idpf.org/vocab/rendition/#";

        public ComicOrientation Orientation { get; set; }
        public ComicSpread Spread { get; set; }
        public ComicPageSpreadStart PageSpreadStart { get; set; }
        /// <summary>
        /// True puts the image entries themselves in the spine as pages.
        /// </summary>
        public bool IncludeImagePages { get; set; }

        /// <summary>
        /// The prefixes the package element declares. The package has one prefix attribute, so
        /// this gives the single rendition prefix.
        /// </summary>
        public IEnumerable<string> GetPrefixes()
        {
            return new[] { Prefix };
        }

        /// <summary>
        /// Metadata beyond the rendition properties; the rendition vocabulary needs none, so this
        /// is empty.
        /// </summary>
        public IEnumerable<XElement> GetOptionalMetadata()
        {
            return new XElement[0];
        }
    }
}
