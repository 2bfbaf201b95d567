/*
 * Downloads changed hot-update files from an HTTP server into a folder for the current version
 * under the persistent data path. BeginUpdate starts one coroutine that runs these steps in order:
 * probe the candidate servers and keep the first that answers, delete the other version folders,
 * and load the local and server fileInfo.txt lists. It then downloads every file whose code
 * differs or is new, and only after that overwrites the local fileInfo.txt with the server copy.
 * Progress and errors go into the returned HUpdateTrackData, whose onFinish is called once at the
 * end; then this component's GameObject is destroyed.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace HUpdate
{
    /// <summary>
    /// 热更新
    /// </summary>
    public class HUpdater : MonoBehaviour
    {
        private static HUpdater _instance;
        /// <summary>
        /// Lazily creates a hidden GameObject; because that object destroys itself after each run,
        /// a later access makes a new one, and any serverUrl set on the old instance is gone.
        /// </summary>
        public static HUpdater instance {
            get {
                if (_instance == null)
                {
                    var go = new GameObject("HUpdater");
                    _instance = go.AddComponent<HUpdater>();
                    go.hideFlags = HideFlags.HideInHierarchy;//隐藏
                }
                return _instance;
            }
        }

        /// <summary>
        /// When non-empty, used as the server root instead of the URL chosen by probing.
        /// </summary>
        public string serverUrl;
        [SerializeField]
        private bool debug = false;



        /// <summary>
        /// Setting the serialized debug flag, for example in the Inspector, starts one update on
        /// the next frame and clears the flag.
        /// </summary>
        private void Update()
        {
            if (debug)
            {
                debug = false;
                BeginUpdate();
            }
        }

        /// <summary>
        /// 获取服务器路径
        /// </summary>
        /// <returns></returns>
        private string GetServerPath()
        {
            string path = serverUrl;
            if(string.IsNullOrEmpty(path)) path = _nowServerUrl;
            return path;
        }
        /// <summary>
        /// 从Http服务器上下载资源
        /// </summary>
        /// <returns>包含当前进度和结果的对象</returns>
        public HUpdateTrackData BeginUpdate()
        {
            var track = new HUpdateTrackData();
            track.state = HUpdateState.ReadingFileInfo;
            // Cancels any run still in progress on this object; that run's track gets no further
            // updates or callback.
            StopAllCoroutines();
            // The coroutine runs up to its first yield inside this call, so a caller that sets
            // onFinish on the returned track right away has it in place before any completion path
            // reads it.
            StartCoroutine(DoUpdateFiles(track));
            return track;
        }


        /// <summary>
        /// 停止
        /// 
        /// 这个方法是用来演示，请勿使用
        /// </summary>
        public void StopUpdate()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Probes a server by requesting its fileInfo.txt for the current version. A frame loop
        /// also gives up after five seconds of real time, and the callback gets true only when the
        /// request finished without error.
        /// </summary>
        IEnumerator DoCheckServer(string url, Action<bool> onFinish)
        {
            string loadServerFilePath = url+ "/" + HUpdateSetting.instance.version + "/fileInfo.txt";
            UnityWebRequest www = UnityWebRequest.Get(loadServerFilePath);
            www.timeout = 5;
            www.SendWebRequest();
            float beginTime = Time.realtimeSinceStartup;
            while (!www.isDone)
            {
                if (beginTime + 5 <= Time.realtimeSinceStartup)
                {
                    break;
                }
                yield return null;
            }
            
            
            if (www.isDone && www.error == null)
            {
                if (onFinish != null) onFinish(true);
            }
            else
            {
                if (onFinish != null) onFinish(false);
            }
        }

        private string _nowServerUrl;

        /// <summary>
        /// Chooses _nowServerUrl: probes the gate URL alone when one is available, otherwise probes
        /// every configured hot-update URL at once, and keeps the first that answers.
        /// </summary>
        IEnumerator DoCheckServerUrls()
        {
            // wait turns false on the first success, so later successes do not overwrite the
            // choice; count tallies every reply, success or not.
            bool wait = true;
            int count = 0;
            int checkCount = 0;
            var testPath = NetGateWhiteList.Inst.getNetGateHotUrl();
            if (CommonCode.Ex.isNotNull(testPath))
            {
                checkCount = 1;
                StartCoroutine(DoCheckServer(testPath, (result) =>
                {
                    count++;
                    if (result && wait)
                    {
                        wait = false;
                        _nowServerUrl = testPath;
                    }
                }));
                yield return null;
            }
            else
            {
                checkCount = DataNet.DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls.Count;
                for (int i = 0; i < DataNet.DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls.Count; i++)
                {
                    // path is declared inside the loop, so each callback captures its own URL.
                    var path = DataNet.DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls[i];
                    StartCoroutine(DoCheckServer(path, (result) =>
                    {
                        count++;
                        if (result && wait)
                        {
                            wait = false;
                            _nowServerUrl = path;
                        }
                    }));
                    // One probe is started per frame; after that they run concurrently.
                    yield return null;
                }
            }

            // Stops waiting as soon as one server has succeeded or every probe has answered, which
            // is at most about five seconds after the last start.
            while (wait && count < checkCount)
            {
                yield return null;
            }

            // If no probe succeeded, the first configured URL is used anyway; this requires
            // hotUpdateUrls to have at least one entry.
            if (_nowServerUrl == null)
            {
                _nowServerUrl = DataNet.DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls[0];
            }
        }
        
        IEnumerator DoUpdateFiles(HUpdateTrackData track)
        {
            track.state = HUpdateState.ReadingFileInfo;
            yield return DoCheckServerUrls();
            
            yield return DeleteOldVersions();

            // A null local list means neither the persistent nor the StreamingAssets fileInfo.txt
            // could be read or parsed; every server file is then downloaded.
            List<FileData> localFileCodes = null;
            yield return LoadLocalFileInfo(track, (obj) =>
           {
               localFileCodes = obj;
           });
            
            string serverInfoStr = null;
            yield return LoadServerFileInfo(track, (obj) =>
            {
                serverInfoStr = obj;
            });
            // LoadServerFileInfo reports failure only through the track state and leaves
            // serverInfoStr null.
            if (track.state == HUpdateState.Error)
            {
                if (track.onFinish != null) track.onFinish(track);
                yield break;
            }


            List<FileData> serverFileCodes = null;
            if (serverInfoStr != null)
            {
                try
                {
                    serverFileCodes = InfoFileUtil.ParseFileCodes(serverInfoStr);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    track.state = HUpdateState.Error;
                    if (track.onFinish != null) track.onFinish(track);
                    yield break;
                }
            }
            var updateFiles = new List<HUpdateTrackData.UpdateFileData>();
            if (serverFileCodes != null)
            {
                track.totalSize = 0;
                if (localFileCodes != null)
                {
                    // Files are matched by name and compared by code. A changed code, or a name
                    // missing locally, schedules a download; files present only locally are left
                    // in place. Example: local a=1, b=2 against server a=1, b=3, c=5 downloads b
                    // and c, and totalSize is the sum of their server lengths.
                    var map = new Dictionary<string, string>();
                    foreach (var temp in localFileCodes)
                    {
                        map[temp.name] = temp.code;
                    }
                    foreach (var temp in serverFileCodes)
                    {
                        if (map.ContainsKey(temp.name))
                        {
                            if (!map[temp.name].Equals(temp.code))
                            {
                                var tempData = new HUpdateTrackData.UpdateFileData();
                                tempData.name = temp.name;
                                tempData.length = temp.length;
                                updateFiles.Add(tempData);
                                track.totalSize += tempData.length;
                            }
                        }
                        else
                        {
                            var tempData = new HUpdateTrackData.UpdateFileData();
                            tempData.name = temp.name;
                            tempData.length = temp.length;
                            updateFiles.Add(tempData);
                            track.totalSize += tempData.length;
                        }
                    }
                }
                else
                {
                    foreach (var temp in serverFileCodes)
                    {
                        var tempData = new HUpdateTrackData.UpdateFileData();
                        tempData.name = temp.name;
                        tempData.length = temp.length;
                        updateFiles.Add(tempData);
                        track.totalSize += tempData.length;
                    }
                }
            }

            if (updateFiles.Count > 0)
            {
                track.updateFiles.AddRange(updateFiles);
                track.state = HUpdateState.Updating;


                string dirPath = Application.persistentDataPath + "/HUpdate/" + HUpdateSetting.instance.version;
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                // Files download one at a time in list order; updatingIndex must be set before
                // each call because LoadServerFile uses it to find the current file and the files
                // before it for byte progress.
                for (int i = 0; i < updateFiles.Count; i++)
                {
                    track.updatingIndex = i;
                    var data = updateFiles[i];
                    yield return LoadServerFile(track, data.name);
                    if (track.state == HUpdateState.Error)
                    {
                        if (track.onFinish != null) track.onFinish(track);
                        yield break;
                    }
                }

                // The local fileInfo.txt is replaced only after every download succeeded, so an
                // interrupted run leaves the old list; the next run diffs again and re-downloads
                // whatever is still out of date.
                UpdateLocalFileInfo(track, serverInfoStr);
            }

            yield return null;
            // A write failure in UpdateLocalFileInfo keeps the Error state here; a run where
            // nothing needed updating also ends as Complete.
            if (track.state != HUpdateState.Error)
            {
                track.state = HUpdateState.Complete;
                track.totalProgress = 1;
                track.smallProgress = 1;
            }

            if (track.onFinish != null) track.onFinish(track);

            yield return null;

            // Waits one frame after onFinish, then removes this object.
            UnityEngine.Object.Destroy(this.gameObject);
        }

        void UpdateLocalFileInfo(HUpdateTrackData track, string infoStr)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(Application.persistentDataPath + "/HUpdate/" + HUpdateSetting.instance.version + "/" + "fileInfo.txt", FileMode.Create);
                sw = new StreamWriter(fs);
                sw.Write(infoStr);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                track.state = HUpdateState.Error;
                track.error = "将服务器文件信息文件写到本地出错:" + ex.ToString();
            }
            finally
            {
                // Closing again in finally covers the case where Write threw; on success the
                // streams were already closed above.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }
        IEnumerator LoadServerFile(HUpdateTrackData track, string fileName)
        {
            string url = GetServerPath();
            string loadServerFilePath = url + "/" + HUpdateSetting.instance.version + "/" + fileName;
            UnityWebRequest www;
            WWWForm form = null;
            www = UnityWebRequest.Post(loadServerFilePath, form);
            www.timeout = 15; //设置超时时间15秒
            www.downloadHandler = new DownloadHandlerBuffer();
            
            www.SendWebRequest();
            long preLength = 0; //已经下载的文件尺寸
            // preLength sums the declared lengths of the files already downloaded, because
            // progress uses the lengths from fileInfo.txt, not the bytes received. Example: files
            // of 100 and 300 bytes give totalSize 400; halfway through the second, nowSize is 100
            // + 150 = 250 and totalProgress is 0.625.
            for (int i = 0; i < track.updatingIndex; i++)
            {
                preLength += track.updateFiles[i].length;
            }
            long nowFileLength = track.updateFiles[track.updatingIndex].length; //正在下载的文件尺寸
            while (true)
            {
                // Stops polling when the request has finished or reported an error; the request's
                // own 15-second timeout surfaces as an error.
                if (www.isDone || www.error != null)
                {
                    break;
                }
                track.smallProgress = www.downloadProgress;
                long downloadLength = (long)(nowFileLength * track.smallProgress);
                track.nowSize = preLength + downloadLength;
                track.totalProgress = track.nowSize / ((float)track.totalSize);
                yield return null;
            }
            //如果失败了，记录错误
            if (www.error != null)
            {
                track.state = HUpdateState.Error;
                track.error = "加载服务器文件" + fileName + "出错:" + www.error;
                yield break;
            }
            var tempData = www.downloadHandler.data;
            var versionDir = Application.persistentDataPath + "/HUpdate/" + HUpdateSetting.instance.version;
            // Rejects a file name from the server list that resolves outside the version folder,
            // such as one with '..' segments, before anything is written.
            if (!IsInsideFolder(versionDir, versionDir + "/" + fileName))
            {
                track.state = HUpdateState.Error;
                track.error = "服务器文件" + fileName + "的保存路径不在更新目录内";
                yield break;
            }
            //保存到本地
            FileStream fs = null;
            try
            {
                var data = tempData;
                // Only .txt files are encrypted before saving, matching the Decrypt step in
                // HUpdateFileReader; other files are stored as received.
                if (fileName.EndsWith(".txt"))
                {
                    //加密txt文件
                    data = InfoFileUtil.Encrypt(tempData);
                }

                var savePath= Application.persistentDataPath + "/HUpdate/" + HUpdateSetting.instance.version + "/" +
                              fileName;

                // Names with subfolders, such as cfg/a.txt, need their directories created first.
                var dirp = Path.GetDirectoryName(savePath);
            
                if (!Directory.Exists(dirp))
                {
                    Directory.CreateDirectory(dirp);
                }
            

                fs = new FileStream(savePath, FileMode.Create);
                fs.Write(data, 0, data.Length);
                fs.Close();
            }
            catch (Exception ex)
            {
                track.state = HUpdateState.Error;
                track.error = "将服务器文件" + fileName + "写到本地出错:" + ex.ToString();
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Normalizes both paths with GetFullPath and requires path to start with baseDir plus one
        /// separator, compared ordinally, so case matters. The appended separator stops a sibling
        /// such as .../1.0b/x from matching a base of .../1.0, and .../1.0/../x resolves to .../x
        /// and fails.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Recursively deletes every folder under HUpdate whose name is not the current version, so
        /// only one version's files stay on disk; failures are logged and the update continues.
        /// </summary>
        IEnumerator DeleteOldVersions()
        {
            try
            {
                var dirPath = Application.persistentDataPath + "/HUpdate";
                Debug.Log(dirPath);
                var direInfo = new DirectoryInfo(dirPath);
                
                if (direInfo.Exists)
                {
                    var temps = direInfo.GetDirectories();
                    foreach (var temp in temps)
                    {
                        if (temp.Name != HUpdateSetting.instance.version)
                        {
                            temp.Delete(true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
            
            
            yield return null;
        }

        /// <summary>
        /// Tries the persistent copy first, then falls back to StreamingAssets; passes null when
        /// neither loads or the text cannot be parsed.
        /// </summary>
        IEnumerator LoadLocalFileInfo(HUpdateTrackData track, Action<List<FileData>> onFinish)
        {
            string localFileInfoPath = InfoFileUtil.GetPersistentDataPath("fileInfo.txt"); 
            WWW www = new WWW(localFileInfoPath);
            yield return www;
            string localFileInfoTxt = null;
            if (www.error != null)
            {
                localFileInfoPath = InfoFileUtil.GetStreamingAssetsPath("fileInfo.txt"); // StreamingAssets里的fileInfo.txt是没有经过加密的
                www = new WWW(localFileInfoPath);
                yield return www;
                if (www.error == null)
                {
                    localFileInfoTxt = www.text;
                }
            }
            else
            {
                localFileInfoTxt = www.text;
            }

            List<FileData> localFileData = null;
            if (localFileInfoTxt != null)
            {
                try
                {
                    localFileData = InfoFileUtil.ParseFileCodes(localFileInfoTxt);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            if (onFinish != null) onFinish(localFileData);
        }
        /// <summary>
        /// On failure it sets the track to Error and returns without invoking onFinish, so the
        /// caller must check the state.
        /// </summary>
        IEnumerator LoadServerFileInfo(HUpdateTrackData track, Action<string> onFinish)
        {
            string url = GetServerPath();
            string loadServerInfoPath = url + "/" + HUpdateSetting.instance.version + "/" + "fileInfo.txt";
          
            WWWForm form = null;
            var www = UnityWebRequest.Post(loadServerInfoPath, form);
            www.timeout = 15;
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();
            if (www.error != null)
            {
                track.state = HUpdateState.Error;
                track.error = "拉取服务器配置文件信息出错：" + www.error;
                yield break;
            }
            if (onFinish != null) onFinish(www.downloadHandler.text);
        }

    }
}
