/*
 * Creates plain XHTML converters that all share one language code fixed at construction.
 */
using System;

namespace Lib.IO.Epub
{
    /// <summary>
    /// XhtmlConverterオブジェクトを作成するプロバイダークラス
    /// </summary>
    public class XhtmlConverterProvider : IXhtmlConverterProvider
    {
        private readonly string language;

        /// <summary>
        /// XhtmlConverterProviderの新しいインスタンスを初期化する
        /// </summary>
        /// <param name="language">言語設定を文字列で指定する</param>
        public XhtmlConverterProvider(string language)
        {
            // An empty language is rejected here, before any converter is requested.
            if (string.IsNullOrEmpty(language)) throw new ArgumentException();
            this.language = language;
        }
        /// <summary>
        /// IXhtmlConvert型を返す
        /// コンストラクタで指定された設定または既定値で作成する
        /// </summary>
        /// <returns>IXhtmlConvert型</returns>
        public IXhtmlConverter CreateXhtmlConverter()
        {
            // A new converter on each call, with an indent width of 0.
            return new XhtmlConverter(language);
        }
    }
}
