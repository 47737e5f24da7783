using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Lib.IO
{
    /// <summary>
    /// Writes a zip archive to a stream, one entry after another in the order they are added.
    /// </summary>
    /// <remarks>
    /// The headers are written here rather than through ZipArchive, because ZipArchive on .NET
    /// Framework deflates every entry, and an EPUB needs its "mimetype" entry stored. Entries are
    /// buffered whole in memory so that their sizes are known before the local header is written,
    /// and the stream need not be seekable. The stream is left open on Dispose.
    /// </remarks>
    public class ZipFileCreator : IDisposable
    {
        private readonly Stream stream;
        /// <summary>
        /// The central directory records, kept until Dispose writes them after the last entry.
        /// </summary>
        private readonly List<byte[]> centralDirectory = new List<byte[]>();
        private long offset;
        private bool disposed;
        private static readonly uint[] crcTable = CreateCrcTable();

        /// <summary>
        /// <see cref="ZipFileCreator"/>の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="stream">書き込み先のStreamオブジェクト</param>
        public ZipFileCreator(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public void AddEntryFromFile(string entryName, string fileName)
        {
            AddEntryFromFile(entryName, fileName, CompressionLevel.Optimal);
        }

        public void AddEntryFromFile(string entryName, string fileName, CompressionLevel compressionLevel)
        {
            AddEntry(entryName, File.ReadAllBytes(fileName), compressionLevel, File.GetLastWriteTime(fileName));
        }

        /// <summary>
        /// The text is written as UTF-8 without a byte-order mark.
        /// </summary>
        public void AddEntryFromString(string entryName, string text)
        {
            AddEntryFromString(entryName, text, new UTF8Encoding(false), CompressionLevel.Optimal);
        }

        public void AddEntryFromString(string entryName, string text, Encoding encoding, CompressionLevel compressionLevel)
        {
            AddEntry(entryName, encoding.GetBytes(text), compressionLevel, DateTime.Now);
        }

        /// <summary>
        /// Reads the stream from its current position to its end.
        /// </summary>
        public void AddEntryFromStream(string entryName, Stream source)
        {
            using (var ms = new MemoryStream())
            {
                source.CopyTo(ms);
                AddEntry(entryName, ms.ToArray(), CompressionLevel.Optimal, DateTime.Now);
            }
        }

        /// <summary>
        /// A directory entry is an empty stored entry whose name ends with a slash.
        /// </summary>
        public void AddDirectoryEntry(string entryName)
        {
            if (!entryName.EndsWith("/"))
            {
                entryName += "/";
            }
            AddEntry(entryName, new byte[0], CompressionLevel.NoCompression, DateTime.Now);
        }

        private void AddEntry(string entryName, byte[] data, CompressionLevel compressionLevel, DateTime time)
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            if (string.IsNullOrEmpty(entryName)) throw new ArgumentException();

            // Method 0 is stored, method 8 is deflate.
            ushort method = 0;
            byte[] stored = data;
            if (compressionLevel != CompressionLevel.NoCompression && data.Length > 0)
            {
                method = 8;
                using (var ms = new MemoryStream())
                {
                    using (var deflate = new DeflateStream(ms, compressionLevel, true))
                    {
                        deflate.Write(data, 0, data.Length);
                    }
                    stored = ms.ToArray();
                }
            }
            var name = Encoding.UTF8.GetBytes(entryName);
            var crc = Crc32(data);
            var dosTime = (ushort)((time.Hour << 11) | (time.Minute << 5) | (time.Second / 2));
            var dosDate = (ushort)(((Math.Max(time.Year, 1980) - 1980) << 9) | (time.Month << 5) | time.Day);
            // Flag bit 11 marks the name as UTF-8.
            ushort flags = 0x0800;
            var isDirectory = entryName.EndsWith("/");

            // The fields from the flags to the extra length stand alike in both headers.
            void Fields(BinaryWriter w)
            {
                w.Write(flags);
                w.Write(method);
                w.Write(dosTime);
                w.Write(dosDate);
                w.Write(crc);
                w.Write((uint)stored.Length);
                w.Write((uint)data.Length);
                w.Write((ushort)name.Length);
                w.Write((ushort)0);
            }
            var header = Bytes(w =>
            {
                w.Write(0x04034b50u);
                w.Write((ushort)20);
                Fields(w);
                w.Write(name);
            });
            centralDirectory.Add(Bytes(w =>
            {
                w.Write(0x02014b50u);
                w.Write((ushort)20);
                w.Write((ushort)20);
                Fields(w);
                // The comment length, the disk number and the internal attributes.
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((ushort)0);
                // The MS-DOS directory attribute.
                w.Write(isDirectory ? 0x10u : 0u);
                w.Write((uint)offset);
                w.Write(name);
            }));

            stream.Write(header, 0, header.Length);
            stream.Write(stored, 0, stored.Length);
            offset += header.Length + stored.Length;
        }

        /// <summary>
        /// Writes the central directory and its end record. Entries cannot be added afterwards,
        /// and a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            long start = offset;
            foreach (var record in centralDirectory)
            {
                stream.Write(record, 0, record.Length);
                offset += record.Length;
            }
            var bytes = Bytes(w =>
            {
                w.Write(0x06054b50u);
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((ushort)centralDirectory.Count);
                w.Write((ushort)centralDirectory.Count);
                w.Write((uint)(offset - start));
                w.Write((uint)start);
                w.Write((ushort)0);
            });
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                write(writer);
                writer.Flush();
                return ms.ToArray();
            }
        }

        private static uint[] CreateCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
