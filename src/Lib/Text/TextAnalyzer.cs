using System.Text;

namespace Lib.Text
{
    /// <summary>
    /// テキストデータを解析するクラス
    /// </summary>
    public static class TextAnalyzer
    {
        /// <summary>
        /// Tells the encoding of a text from its bytes. A byte-order mark decides first (UTF-8,
        /// UTF-16 LE and BE); then an escape sequence means ISO-2022-JP; then text that is valid
        /// UTF-8 is UTF-8. Otherwise the text is EUC-JP when every byte fits EUC-JP, and Shift_JIS
        /// in every other case: Shift_JIS text nearly always holds a lead byte below 0xA1, which
        /// EUC-JP never uses.
        /// </summary>
        /// <param name="bytes">テキストデータ</param>
        /// <returns>文字エンコーディング</returns>
        public static Encoding GetEncoding(byte[] bytes)
        {
            if (StartsWith(bytes, 0xEF, 0xBB, 0xBF)) return new UTF8Encoding(true);
            if (StartsWith(bytes, 0xFF, 0xFE)) return Encoding.Unicode;
            if (StartsWith(bytes, 0xFE, 0xFF)) return Encoding.BigEndianUnicode;

            bool ascii = true;
            for (int i = 0; i < bytes.Length; i++)
            {
                // ESC $ and ESC ( start the ISO-2022-JP character set designations.
                if (bytes[i] == 0x1B && i + 1 < bytes.Length && (bytes[i + 1] == '$' || bytes[i + 1] == '('))
                {
                    return Encoding.GetEncoding("iso-2022-jp");
                }
                if (bytes[i] >= 0x80) ascii = false;
            }
            if (ascii || IsUtf8(bytes)) return new UTF8Encoding(false);
            if (IsEucJp(bytes)) return Encoding.GetEncoding("euc-jp");
            return Encoding.GetEncoding("shift_jis");
        }

        private static bool StartsWith(byte[] bytes, params byte[] head)
        {
            if (bytes.Length < head.Length) return false;
            for (int i = 0; i < head.Length; i++)
            {
                if (bytes[i] != head[i]) return false;
            }
            return true;
        }

        private static bool IsUtf8(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                int follow;
                if (b < 0x80) follow = 0;
                else if (b >= 0xC2 && b <= 0xDF) follow = 1;
                else if (b >= 0xE0 && b <= 0xEF) follow = 2;
                else if (b >= 0xF0 && b <= 0xF4) follow = 3;
                else return false;
                for (; follow > 0; follow--)
                {
                    if (++i >= bytes.Length || (bytes[i] & 0xC0) != 0x80) return false;
                }
            }
            return true;
        }

        private static bool IsEucJp(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                if (b < 0x80) continue;
                // 0x8E leads a half-width katakana, 0x8F a JIS X 0212 character of two more bytes.
                int follow = b == 0x8F ? 2 : (b == 0x8E || (b >= 0xA1 && b <= 0xFE)) ? 1 : -1;
                if (follow < 0) return false;
                for (; follow > 0; follow--)
                {
                    if (++i >= bytes.Length || bytes[i] < 0xA1 || bytes[i] > 0xFE) return false;
                }
            }
            return true;
        }
    }
}
