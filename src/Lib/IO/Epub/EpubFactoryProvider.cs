/*
 * Creates an EPUB factory by reflection from a version string, with version 3 as the default.
 */
using System;

namespace Lib.IO.Epub
{
    /// <summary>
    /// IEpubFactoryインスタンスを作成するプロバイダークラス
    /// </summary>
    public static class EpubFactoryProvider
    {
        private static readonly string defaultVersion = "3";

        /// <summary>
        /// 既定のバージョンのIEpubFactoryオブジェクトを取得する
        /// </summary>
        /// <returns>IEpubFactoryオブジェクト</returns>
        public static IEpubFactory CreateInstance()
        {
            return CreateInstance(defaultVersion);
        }
        /// <summary>
        /// バージョンを指定してIEpubFactoryオブジェクトを取得する
        /// </summary>
        /// <param name="version">Epubのバージョンを指定する</param>
        /// <returns>IEpubFactoryオブジェクト</returns>
        public static IEpubFactory CreateInstance(string version)
        {
            string spaceName = typeof(EpubFactoryProvider).Namespace;
            string ImplClassName = "Epub" + version;
            string className = "EpubFactory";
            // For version "3" the name is Lib.IO.Epub.Epub3.EpubFactory. Type.GetType with true
            // throws when no such type is found, and Activator needs a public parameterless
            // constructor on it.
            return (IEpubFactory)Activator.CreateInstance(Type.GetType(spaceName + "." + ImplClassName + "." + className, true));
        }
    }
}
