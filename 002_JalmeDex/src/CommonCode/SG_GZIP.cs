/*
 * Turns text into a compact string and back. Compress encodes the text as UTF-8, gzips the bytes,
 * Base64-encodes the result and prefixes it with "gzip_1_". Decompress reverses those steps in the
 * opposite order, and isGZIPData tests for that prefix. The byte-array overloads do the stream
 * work and are shared by both string methods.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CommonCode
{
    public class SG_GZIP
    {
        public const string versionGZIP = "gzip_1_";
        public static bool isGZIPData(string dataStr)
        {
            // Only the prefix is checked here, so a string that starts with the marker but has an
            // invalid Base64 body still returns true.
            if (dataStr.isNull()) { return false; }

            return dataStr.StartsWith(versionGZIP);
        }
        public static string Compress(string str)
        {
            return versionGZIP + Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(str)));
        }

        public static string Decompress(string str)
        {
            // Remove(0, 7) drops the first seven characters without checking that they are the
            // marker, so test with isGZIPData first; input shorter than seven characters makes
            // Remove throw.
            return Encoding.UTF8.GetString(Decompress(Convert.FromBase64String(str.Remove(0, versionGZIP.Length))));
        }

        public static byte[] Compress(byte[] bytes)
        {
            using (MemoryStream msStream = new MemoryStream())
            {
                GZipStream gzStream = new GZipStream(msStream, CompressionMode.Compress);
                gzStream.Write(bytes, 0, bytes.Length);
                // GZipStream writes its final block and footer only when it closes, so ToArray
                // must come after Close or the bytes would be truncated; MemoryStream.ToArray
                // still works after the stream is closed.
                gzStream.Close();

                return msStream.ToArray();
            }
        }

        public static byte[] Decompress(byte[] bytes)
        {
            using (MemoryStream gzsOutStream = new MemoryStream())
            {
                using (MemoryStream msInStream = new MemoryStream(bytes))
                {
                    GZipStream gzStream = new GZipStream(msInStream, CompressionMode.Decompress);
                    // CopyTo reads until the end of the gzip data, and the output MemoryStream
                    // grows to fit the decompressed size.
                    gzStream.CopyTo(gzsOutStream);
                    gzStream.Close();

                    return gzsOutStream.ToArray();
                }
            }
        }
    }
}
