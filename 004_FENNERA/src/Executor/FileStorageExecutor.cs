/*
 * Keeps named text entries as files under one storage directory, with the file name as the key.
 * Every public method takes the same static lock, so reads, writes, deletes and the full clear
 * never overlap within the process. Failures are logged under TAG and then swallowed: a read
 * returns null, and the other calls just return. A write with null content becomes a delete. The
 * directory is created on the first write, so ClearAllFiles can remove it as a whole.
 */
using System.IO;

namespace FENNERA.Executor
{
    /// <summary>
    /// 文件存储：以文件名为键，把文本存在应用数据目录下的存储目录中
    /// </summary>
    public static class FileStorageExecutor
    {
        private static readonly string TAG = "FileStorageExecutor";

        /// <summary>
        /// 存储目录(相对应用数据目录)
        /// </summary>
        private static readonly string StorageDirPath = Path.Combine("fenneraCache", "FileStorage");

        /// <summary>
        /// Shared by all four operations. WriteFile's null branch calls DeleteFile before taking
        /// this lock, so that path enters the lock only once.
        /// </summary>
        private static readonly object fileLock = new object();

        /// <summary>
        /// Joins the key onto StorageDirPath; for example, "a.txt" becomes
        /// fenneraCache/FileStorage/a.txt with the platform's separator.
        /// </summary>
        private static string GetFilePath(string fileName)
        {
            return Path.Combine(StorageDirPath, fileName);
        }

        /// <summary>
        /// 读取文件; 不存在或读取失败返回null
        /// </summary>
        public static string ReadFile(string fileName)
        {
            // A null or empty key reads as absent, which is the same result a missing file or a
            // failed read gives, so callers cannot tell these cases apart.
            if (string.IsNullOrEmpty(fileName)) return null;
            lock (fileLock)
            {
                try
                {
                    var path = GetFilePath(fileName);
                    if (!FileExecutor.IsExistsFile(path)) return null;
                    return FileExecutor.ReadFileText(path);
                }
                catch (System.Exception e)
                {
                    SGLog.Error(TAG, "ReadFile " + fileName + " err:" + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// 写入文件(覆盖); null内容等同删除
        /// </summary>
        public static void WriteFile(string fileName, string content)
        {
            if (string.IsNullOrEmpty(fileName)) return;
            if (content == null)
            {
                DeleteFile(fileName);
                return;
            }
            lock (fileLock)
            {
                try
                {
                    // Recreates the directory when it is absent, which covers the first write and
                    // any write after ClearAllFiles.
                    if (!FileExecutor.IsExistsDirectory(StorageDirPath))
                        FileExecutor.CreateDirectory(StorageDirPath);
                    FileExecutor.WriteFileText(GetFilePath(fileName), content);
                }
                catch (System.Exception e)
                {
                    SGLog.Error(TAG, "WriteFile " + fileName + " err:" + e.Message);
                }
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return;
            lock (fileLock)
            {
                try
                {
                    FileExecutor.DeleteFile(GetFilePath(fileName));
                }
                catch (System.Exception e)
                {
                    SGLog.Error(TAG, "DeleteFile " + fileName + " err:" + e.Message);
                }
            }
        }

        /// <summary>
        /// 清除全部存储文件
        /// </summary>
        public static void ClearAllFiles()
        {
            lock (fileLock)
            {
                try
                {
                    // Removes the directory and everything in it; reads then return null until a
                    // write recreates it.
                    FileExecutor.DeleteDirectory(StorageDirPath);
                }
                catch (System.Exception e)
                {
                    SGLog.Error(TAG, "ClearAllFiles err:" + e.Message);
                }
            }
        }
    }
}
