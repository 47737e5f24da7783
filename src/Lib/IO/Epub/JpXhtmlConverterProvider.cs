/*
 * Supplies a new Japanese converter on each request, through the provider interface.
 */
namespace Lib.IO.Epub
{
    /// <summary>
    /// IXhtmlConvertインスタンスを作成するプロバイダ
    /// </summary>
    public class JpXhtmlConverterProvider : IXhtmlConverterProvider
    {
        /// <summary>
        /// JpXhtmlConverterProviderの新しいインスタンスを初期化します
        /// </summary>
        public JpXhtmlConverterProvider() { }
        /// <summary>
        /// 新しいIXhtmlConverterのインスタンスを作成して返す
        /// </summary>
        /// <returns>新しいIXhtmlConverterのインスタンス</returns>
        public IXhtmlConverter CreateXhtmlConverter()
        {
            // A fresh instance on each call, so properties set on one converter do not affect
            // another.
            return new JpXhtmlConverter();
        }
    }
}
