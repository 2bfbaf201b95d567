/*
 * Reads files that the hot-update step stored encrypted in the current version's folder under the
 * persistent data path. Each file is decrypted, decoded as UTF-8 and stripped of a leading byte
 * order mark. Files can be read at once with SynReadFile, or through coroutines on a hidden helper
 * object; the coroutine path caches results in a static map keyed by file name. Reading all files
 * first loads the fileInfo.txt list, then loads each listed file in turn, and swaps the whole
 * cache for the new map at the end. UnLoadFile and UnLoadAll drop cache entries, so the next
 * asynchronous read goes back to disk.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HUpdate
{
    /// <summary>
    /// 因为本地文件是加密的，这个类用来读取本地加密的文件
    /// </summary>
    public class HUpdateFileReader : MonoBehaviour
    {

        /// <summary>
        /// Cache keyed by file name; a value is null when that file could not be loaded, and
        /// AsynReadFile still treats a cached null as a hit.
        /// </summary>
        private static Dictionary<string, string> _fileMap = new Dictionary<string, string>();
        public static Dictionary<string, string> fileMap { get { return _fileMap; } }

        private static HUpdateFileReader _instance;
        /// <summary>
        /// Created lazily on first use as a hidden GameObject, so the static API has a
        /// MonoBehaviour to run coroutines on.
        /// </summary>
        private static HUpdateFileReader instance {
            get {
                if (_instance == null)
                {
                    var go = new GameObject("HUpdateFileReader");
                    _instance = go.AddComponent<HUpdateFileReader>();
                    go.hideFlags = HideFlags.HideInHierarchy;//隐藏
                }
                return _instance;
            }
        }

        public static void UnLoadAll()
        {
            _fileMap.Clear();
        }
        public static void UnLoadFile(string fileName)
        {
            if (_fileMap.ContainsKey(fileName)) _fileMap.Remove(fileName);
        }
        /// <summary>
        /// Reads and decrypts the file immediately, neither using nor filling the cache; returns
        /// null when the file is missing, and also when any step throws, which only writes a log
        /// line.
        /// </summary>
        public static string SynReadFile(string fileName)
        {
            string result = null;
            try
            {
                var filePath = Application.persistentDataPath + "/HUpdate/" + HUpdateSetting.instance.version + "/" + fileName;
                if (!File.Exists(filePath))
                {
                    return null;
                }
                FileStream file = new FileStream(filePath, FileMode.Open);
                byte[] data = new byte[file.Length];
                file.Read(data, 0, data.Length);
                file.Close();
                var uncrypedData = InfoFileUtil.Decrypt(data);
                result = System.Text.Encoding.UTF8.GetString(uncrypedData);
                if (result != null && result.Length > 0 && result.Substring(0, 1).ToCharArray()[0] == 65279)//去掉UTF-8文件前面的标志头
                {
                    result = result.Substring(1);
                }
            }
            catch (Exception)
            {
                Debug.Log("读取文件出错:" + fileName);
            }
            return result;
        }

        /// <summary>
        /// 从本地磁盘一次性把所有文件读取进来
        /// 这个方法会清掉之前已经加载的内容
        /// </summary>
        /// <param name="onFinish">加载完成回调</param>
        public static void AsynReadAllFiles(Action onFinish)
        {
            instance.DoReadAllFiles(onFinish);
        }
        /// <summary>
        /// 从本地磁盘读取一个文件
        /// 异步读取
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="onFinish">加载完成回调</param>
        public static void AsynReadFile(string fileName, Action<string> onFinish)
        {
            if (_fileMap.ContainsKey(fileName))//这里有缓存就直接缓存里拿
            {
                var res = _fileMap[fileName];
                if (onFinish != null) onFinish(res);
            }
            else
            {
                // On a miss the result is stored in the cache once loaded, so two calls for the
                // same name before the first finishes both load from disk.
                instance.DoReadFile(fileName, onFinish);
            }
        }

        //把一个文件读到_fileMap里
        private void DoReadFile(string fileName, Action<string> onFinish)
        {
            StartCoroutine(IELoadLocalFile(fileName, (obj) =>
            {
                _fileMap[fileName] = obj;
                if (onFinish != null) onFinish(obj);
            }));
        }

        //把所有文件都读到_fileMap里
        private void DoReadAllFiles(Action onFinish)
        {
            // Stopping by name cancels a read-all still in progress, which works only because it
            // was started by name; the earlier run's callback then never fires.
            StopCoroutine("IEDoReadAllFiles");
            StartCoroutine("IEDoReadAllFiles", onFinish);
        }

        IEnumerator IEDoReadAllFiles(Action onFinish)
        {
            // Results go into a new map that replaces _fileMap only after every listed file has
            // been tried, so readers see the old cache until then; entries cached earlier but
            // absent from the list are dropped.
            var map = new Dictionary<string, string>();

            yield return null;
            List<FileData> fileInfoList = null;
            yield return IELoadLocalFileInfo((obj) =>
            {
                fileInfoList = obj;
            });


            foreach (var temp in fileInfoList)
            {
                string str = null;
                yield return IELoadLocalFile(temp.name, (obj) =>
                {
                    str = obj;
                });
                // A file that fails to load is still recorded, with a null value.
                map[temp.name] = str;
            }
            _fileMap = map;
            if (onFinish != null) onFinish();
        }


        IEnumerator IELoadLocalFileInfo(Action<List<FileData>> onFinish)
        {
            string filePath = InfoFileUtil.GetPersistentDataPath("fileInfo.txt"); 
            WWW www = new WWW(filePath);
            yield return www;
            string fileInfoTxt = null;
            if (www.error == null)
            {
                // The list file is taken as plain text, without Decrypt.
                fileInfoTxt = www.text;
            }
            // A missing or unparsable fileInfo.txt yields an empty list, so the read-all ends with
            // an empty cache instead of failing.
            List<FileData> fileInfoList = null;
            if (fileInfoTxt != null)
            {
                try
                {
                    fileInfoList = InfoFileUtil.ParseFileCodes(fileInfoTxt);
                }
                catch (Exception)
                {
                    fileInfoList = new List<FileData>();
                }
            }
            else
            {
                fileInfoList = new List<FileData>();
            }

            if (onFinish != null) onFinish(fileInfoList);
        }

        IEnumerator IELoadLocalFile(string fileName, Action<string> onFinish)
        {
            string filePath = InfoFileUtil.GetPersistentDataPath(fileName); 
            WWW www = new WWW(filePath);
            yield return www;
            string res = null;
            if (www.error == null)
            {
                // Every file read here goes through Decrypt, so it must have been stored
                // encrypted; on a load error the callback receives null.
                var uncrypedData = InfoFileUtil.Decrypt(www.bytes);
                res = System.Text.Encoding.UTF8.GetString(uncrypedData);
                if (res != null && res.Length > 0 && res.Substring(0, 1).ToCharArray()[0] == 65279)//去掉UTF-8文件前面的标志头
                {
                    res = res.Substring(1);
                }
            }
            if (onFinish != null) onFinish(res);
        }


    }
}
