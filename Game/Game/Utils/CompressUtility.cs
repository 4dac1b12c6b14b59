/*
 * Compresses UTF-8 text with GZip behind a 4-byte prefix that holds the uncompressed byte length,
 * and reverses it. Unzip relies on that prefix to size its output buffer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;


namespace Game.Utils
{
    class CompressUtility
    {
        public static byte[] Zip(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true, so disposing the GZip stream writes its trailer while ms stays
            // readable.
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                zip.Write(buffer, 0, buffer.Length);
            }

            ms.Position = 0;
            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);

            byte[] gzBuffer = new byte[compressed.Length + 4];
            System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            // The prefix is written with BitConverter, so it uses the machine's byte order. For
            // example, "abc" stores 3 followed by the GZip data.
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return gzBuffer;
        }

        public static string Unzip(byte[] gZipBuffer)
        {
            using (var ms = new MemoryStream())
            {
                // Sizes the output from the prefix. If decompression yields fewer bytes, the rest
                // of the buffer stays zero and decodes as NUL characters.
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                ms.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                byte[] buffer = new byte[dataLength];

                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than requested, so the loop keeps reading until
                    // the buffer is full or the stream ends.
                    while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }
    }
}
