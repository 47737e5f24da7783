/*
 * Represents EPUB media types as a fixed set of shared instances, one per type, each keeping its
 * type string for ToString. The constructor is private and the static fields create every
 * instance. Equality is not overridden, so two values match only when they are the same shared
 * instance. GetMediaTypeFromFileName maps a file extension to one of these instances.
 */
using System;
using System.Collections.Generic;

namespace Lib.IO.Epub
{
    /// <summary>
    /// ファイルのMediaTypeを表すクラス
    /// </summary>
    public class MediaType
    {
        #region "static フィールド"
        // 画像データ
        private static readonly MediaType imageJpeg = new MediaType("image/jpeg");
        private static readonly MediaType imageGif = new MediaType("image/gif");
        private static readonly MediaType imagePng = new MediaType("image/png");
        private static readonly MediaType imageSvg = new MediaType("image/svg+xml");
        // Web系データ
        private static readonly MediaType applicationXhtml = new MediaType("application/xhtml+xml");
        private static readonly MediaType applicationFontOtf = new MediaType("application/vnd.ms-opentype");
        private static readonly MediaType applicationFontWoff = new MediaType("application/font-woff");
        /// <summary>
        /// SMIL and PLS have no extension in the lookup table, so they are reachable only through
        /// their properties.
        /// </summary>
        private static readonly MediaType applicationSmil = new MediaType("application/smil+xml");
        private static readonly MediaType applicationPls = new MediaType("application/pls+xml");
        // 音声データ
        private static readonly MediaType audioMpeg = new MediaType("audio/mpeg");
        /// <summary>
        /// Both .aac and .m4a files map to this instance.
        /// </summary>
        private static readonly MediaType audioAac = new MediaType("audio/aac");
        // ムービーデータ
        private static readonly MediaType videoMp4 = new MediaType("video/mp4");
        // CSS
        private static readonly MediaType textCss = new MediaType("text/css");
        #endregion
        #region "プロパティ"
        /// <summary>
        /// Mediaタイプがimage/jpegのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ImageJpeg
        {
            // Each property returns the same shared instance every time, never a new object.
            get { return MediaType.imageJpeg; }
        }
        /// <summary>
        /// Mediaタイプがimage/gifのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ImageGif
        {
            get { return MediaType.imageGif; }
        }
        /// <summary>
        /// Mediaタイプがimage/pngのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ImagePng
        {
            get { return MediaType.imagePng; }
        }
        /// <summary>
        /// Mediaタイプがimage/svg+xmlのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ImageSvg
        {
            get { return MediaType.imageSvg; }
        }
        /// <summary>
        /// Mediaタイプがapplication/xhtml+xmlのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ApplicationXhtml
        {
            get { return MediaType.applicationXhtml; }
        }
        /// <summary>
        /// Mediaタイプがapplication/vnd.ms-opentypeのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ApplicationFontOtf
        {
            get { return MediaType.applicationFontOtf; }
        }
        /// <summary>
        /// Mediaタイプがapplication/font-woffのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ApplicationFontWoff
        {
            get { return MediaType.applicationFontWoff; }
        }
        /// <summary>
        /// Mediaタイプがapplication/smil+xmlのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ApplicationSmil
        {
            get { return MediaType.applicationSmil; }
        }
        /// <summary>
        /// Mediaタイプがapplication/pls+xmlのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType ApplicationPls
        {
            get { return MediaType.applicationPls; }
        }
        /// <summary>
        /// Mediaタイプがaudio/mpegのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType AudioMpeg
        {
            get { return MediaType.audioMpeg; }
        }
        /// <summary>
        /// Mediaタイプがaudio/aacのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType AudioAac
        {
            get { return MediaType.audioAac; }
        }
        /// <summary>
        /// Mediaタイプがvideo/mp4のMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType VideoMp4
        {
            get { return MediaType.videoMp4; }
        }
        /// <summary>
        /// Mediaタイプがtext/cssのMediaTypeインスタンスを取得する
        /// </summary>
        public static MediaType TextCss
        {
            get { return MediaType.textCss; }
        }
        #endregion

        /// <summary>
        /// The type string that ToString returns unchanged.
        /// </summary>
        private readonly string mediaType;
        /// <summary>
        /// Private, so the static fields hold the only instances.
        /// </summary>
        private MediaType(string mediaType)
        {
            this.mediaType = mediaType;
        }

        /// <summary>
        /// 拡張子からMediaTypeを取得する
        /// 該当するものがない場合はnullを返す
        /// </summary>
        /// <returns>MediaType</returns>
        public static MediaType GetMediaTypeFromFileName(string fileName)
        {
            MediaType result = null;
            // Built on every call. Several extensions share one instance: .jpg and .jpeg give
            // ImageJpeg; .htm, .html and .xhtml give ApplicationXhtml; .aac and .m4a give
            // AudioAac.
            var mtDict = new Dictionary<string, MediaType>
                {
                    { ".jpg", MediaType.ImageJpeg},
                    { ".jpeg", MediaType.ImageJpeg},
                    { ".gif", MediaType.ImageGif},
                    { ".png", MediaType.ImagePng},
                    { ".svg", MediaType.ImageSvg},
                    { ".htm", MediaType.ApplicationXhtml},
                    { ".html", MediaType.ApplicationXhtml},
                    { ".xhtml", MediaType.ApplicationXhtml},
                    { ".otf", MediaType.ApplicationFontOtf},
                    { ".woff", MediaType.ApplicationFontWoff},
                    { ".mp3", MediaType.AudioMpeg},
                    { ".aac", MediaType.AudioAac},
                    { ".m4a", MediaType.AudioAac},
                    { ".mp4", MediaType.VideoMp4},
                    { ".css", MediaType.TextCss},
                };
            // The extension keeps its leading dot and is lowercased, so "Cover.JPG" gives ".jpg"
            // and ImageJpeg; a name without an extension finds no entry.
            var ext = System.IO.Path.GetExtension(fileName).ToLower();
            // Unknown extensions such as .txt leave the result null rather than throwing, so
            // callers must check for null.
            if (mtDict.ContainsKey(ext)) result = mtDict[ext];
            return result;
        }
        /// <summary>
        /// Mediaタイプを文字列で返す
        /// </summary>
        /// <returns>Mediaタイプの文字列</returns>
        public override string ToString()
        {
            // Gives the plain type string, for example "image/png" for ImagePng.
            return this.mediaType;
        }
    }
}
