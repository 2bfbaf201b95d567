/*
 * Gzip-compresses strings and byte arrays and decompresses gzip bytes back to text. It also wraps
 * objects in weak references, so holding the wrapper does not keep the object alive.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace FENNERA
{
    internal static class SGByte
    {
        /// <summary>
        /// 压缩字符转为压缩灰度字符
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] GzippedData(string content)
        {
            // The string is encoded as UTF-8 before compression.
            return GzippedData(Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// 将字节压缩
        /// </summary>
        /// <returns>The gzipped data.</returns>
        /// <param name="bytes">Bytes.</param>
        public static byte[] GzippedData(byte[] bytes)
        {
            using (var arrOutput = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream can still be read after the gzip stream
                // closes; closing first writes the remaining compressed data and trailer, which
                // ToArray then includes.
                using (var stream = new GZipStream(arrOutput, CompressionMode.Compress, true))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }

                return arrOutput.ToArray();
            }
        }
        /// <summary>
        /// 解压灰度压缩
        /// </summary>
        /// <returns>The un gzipped data.</returns>
        /// <param name="bytes">Bytes.</param>
        public static string UnGzippedData(byte[] bytes)
        {
            using (var memStreamOutput = new MemoryStream ())
            {
                using (var stream = new GZipStream (new MemoryStream (bytes), CompressionMode.Decompress))
                {
                    // StreamReader decodes as UTF-8 by default, which matches the string overload
                    // of GzippedData.
                    using (var stra = new StreamReader (stream))
                    {
                        return stra.ReadToEnd ();
                    }
                }
            }
        }
    }


    internal class WeakObj<T> where T : class
    {
        //弱引用对象
        readonly System.WeakReference<T> weakReference;
        /// <summary>
        /// T 类型的对象弱引用数据实例
        /// </summary>
        /// <param name="obj"></param>
        internal WeakObj(T obj)
        {
            this.weakReference = new System.WeakReference<T>(obj);
        }
        /// <summary>
        /// Returns null once the target has been collected.
        /// </summary>
        public T Obj
        {
            get
            {
                this.weakReference.TryGetTarget(out T obj);
                return obj;
            }
        }
    }
}
