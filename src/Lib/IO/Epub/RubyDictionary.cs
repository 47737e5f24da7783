using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Lib.IO.Epub
{
    /// <summary>
    /// ルビ辞書。要素は追加した順に列挙される。
    /// </summary>
    public class RubyDictionary : IEnumerable<KeyValuePair<string, RubyDictionaryElement>>
    {
        private readonly List<KeyValuePair<string, RubyDictionaryElement>> elements = new List<KeyValuePair<string, RubyDictionaryElement>>();

        public int Count
        {
            get { return elements.Count; }
        }

        public void Add(RubyDictionaryElement element)
        {
            elements.Add(new KeyValuePair<string, RubyDictionaryElement>(element.Key, element));
        }

        public IEnumerator<KeyValuePair<string, RubyDictionaryElement>> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// ルビ辞書の要素。キーの語を、親文字とルビ文字の組の並びで表す。
    /// </summary>
    public class RubyDictionaryElement
    {
        private readonly List<KeyValuePair<string, string>> targets = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The word that gets ruby.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Set once the word has been found in a text, so that ruby can be given only once.
        /// </summary>
        public bool IsUsed { get; set; }

        public RubyDictionaryElement(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Adds a base text and its ruby text; the tag holds the pairs in the order added.
        /// </summary>
        public void AddTarget(string parent, string child)
        {
            targets.Add(new KeyValuePair<string, string>(parent, child));
        }

        /// <summary>
        /// Returns the ruby markup, e.g. "&lt;ruby&gt;漢&lt;rt&gt;かん&lt;/rt&gt;字&lt;rt&gt;じ&lt;/rt&gt;&lt;/ruby&gt;",
        /// with the texts escaped as in serialized XML, or null when no target was added.
        /// </summary>
        public string MakeTag()
        {
            if (targets.Count == 0) return null;
            return "<ruby>" + string.Concat(targets.Select(x => new XText(x.Key) + "<rt>" + new XText(x.Value) + "</rt>")) + "</ruby>";
        }
    }
}
