/*
 * Collects log strings in memory, appends them in batches to timestamped .log files under a
 * per-app cache folder, and uploads finished files to a log server. SendLog fills logCache and
 * schedules WriteLogsToFile, which writes to the current input file and moves it into fileQueue
 * once it holds FileMaxLineLimit lines. A repeating timer and Flush call Update, which can also
 * queue a partly filled file and then starts UploadHandle. UploadHandle merges and gzips queued
 * files, then sends them in one request or in ordered blocks. The queue, cache, input file and
 * request count are shared state guarded by lock(this), and the track status decides whether logs
 * are kept, uploaded or wiped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using FENNERA.Executor;
using FENNERA.LitJson;
using UnityEngine.Scripting;
namespace FENNERA.BI
{
    internal class BIConsumer : SGSingleton<BIConsumer>
    {
        /// <summary>
        /// Starts as Pause, so the call in Init changes the status unless the settings also say
        /// Pause.
        /// </summary>
        private BITrackStatus bIStatus = BITrackStatus.Pause;
        /// <summary>
        /// Files waiting for upload; batches are always taken from the front, so order here is
        /// upload order.
        /// </summary>
        private List<RetryFileItem> fileQueue = new List<RetryFileItem>();
        /// <summary>
        /// Log lines received but not yet written to disk.
        /// </summary>
        private List<string> logCache = new List<string>();
        /// <summary>
        /// Upload batches in flight; with MaxRequestLimit at 1, a second batch never starts while
        /// one is pending.
        /// </summary>
        private int netRequestCount = 0;
        /// <summary>
        /// Non-null while a write is scheduled; it stops SendLog from scheduling more than one, and
        /// WriteLogsToFile returns early when it is null.
        /// </summary>
        private SGPromise<bool> logCachePromise = null;
        /// <summary>
        /// File now receiving appended lines, or null when the next write must start a new file;
        /// inputLogCount counts the lines already in it.
        /// </summary>
        private string inputLogFilePath = null;
        private int inputLogCount = 0;
        private string editor_cache_path;

        private string GetCacheDir()
        {
            // Each app id gets its own folder under the relative cache path, and Stop deletes only
            // that folder.
            return Path.Combine(Config.CacheDirPath, Config.AppId);
        }
        private string GetFilePath(string fileName)
        {
            return Path.Combine(GetCacheDir(), fileName);
        }
        [Preserve]
        protected override void Init()
        {
            SetTrackStatus(FENNERA_Settings.Instance.BIStatus);
            fileQueue.AddRange(GetOrderFileCaches());
            int current = 1;
            SGPlayTimer.SetInterval((res) =>
            {
                current--;
                if (current <= 0)
                {
                    Update(false);
                    current = Config.JudageInterval;
                }
            }, 0, 1000 * Config.TimestampInterval);
        }
        /// <summary>
        /// The current input file is queued only when forced or when nothing else waits. A partly
        /// filled file therefore keeps taking lines while older files upload. Clearing the path
        /// makes the next write open a new file.
        /// </summary>
        private void Update(bool force)
        {
            if (bIStatus != BITrackStatus.Normal)
            {
                return;
            }
            lock (this)
            {
                if (inputLogFilePath != null)
                {
                    if (force || fileQueue.Count == 0)
                    {
                        fileQueue.Add(new RetryFileItem(inputLogFilePath));
                        inputLogFilePath = null;
                    }
                }
            }
            UploadHandle();
        }
        /// <summary>
        /// The names start with a fixed-width UTC timestamp, so sorting them puts the oldest files
        /// first. Only .log files are kept, and each is checked against the keep-days rule.
        /// </summary>
        private RetryFileItem[] GetOrderFileCaches()
        {
            SGLog.Info("BIConsumer", "GetOrderFileCaches");
            string cacheDirPath = GetCacheDir();
            if (!FileExecutor.IsExistsDirectory(cacheDirPath))
            {
                return new RetryFileItem[0];
            }
            string[] fileNames = FileExecutor.FilesOfDirectory(cacheDirPath).ToArray();
            if (fileNames == null || fileNames.Length == 0)
            {
                return new RetryFileItem[0];
            }
            Array.Sort(fileNames);
            RetryFileItem[] retryFileItems = fileNames.Where((item) => item.EndsWith(".log"))
                .Select((fileName) => new RetryFileItem(Path.Combine(cacheDirPath, fileName), true))
                .ToArray();
            SGLog.Info("BIConsumer", SGTools.ToJson(retryFileItems));
            return retryFileItems;
        }
        /// <summary>
        /// The name is the UTC time down to milliseconds plus .log. If that file already exists,
        /// the method calls itself until the clock gives a name not yet on disk.
        /// </summary>
        private string CreateInputLogFilePath()
        {
            DateTime dateTime = DateTime.UtcNow;
            string fileName = $"{dateTime:yyyy-MM-ddTHH-mm-ss.fff}.log";
            string filePath = GetFilePath(fileName);
            if (FileExecutor.IsExistsFile(filePath))
            {
                return CreateInputLogFilePath();
            }
            return filePath;
        }
        /// <summary>
        /// Drains the whole cache under the lock and then clears the pending marker so the next
        /// SendLog schedules a new write. When no write is scheduled it does nothing, even when
        /// called from Flush.
        /// </summary>
        private void WriteLogsToFile()
        {
            lock (this)
            {
                if (logCachePromise == null)
                    return;
                string cacheDirPath = GetCacheDir();
                if (!FileExecutor.IsExistsDirectory(cacheDirPath))
                {
                    FileExecutor.CreateDirectory(cacheDirPath);
                }
                while (logCache.Count > 0)
                {
                    if (string.IsNullOrEmpty(inputLogFilePath))
                    {
                        inputLogFilePath = CreateInputLogFilePath();
                        inputLogCount = 0;
                    }
                    // Fills the current file up to FileMaxLineLimit. Example: a file with 950
                    // lines and 120 cached gives min(120, 50) = 50. That file reaches 1000 and is
                    // queued, and the next pass opens a new file for the other 70.
                    int readCount = Math.Min(logCache.Count, Config.FileMaxLineLimit - inputLogCount);
                    List<string> readLogs = logCache.GetRange(0, readCount);
                    if (readCount == logCache.Count)
                    {
                        logCache.Clear();
                    }
                    else
                    {
                        logCache.RemoveRange(0, readCount);
                    }
                    // The trailing newline keeps lines separate across later appends and when
                    // files are merged.
                    string jsonLogs = string.Join("\n", readLogs) + "\n";
                    FileExecutor.AppendFileText(inputLogFilePath, jsonLogs);
                    inputLogCount += readCount;
                    if (inputLogCount >= Config.FileMaxLineLimit)
                    {
                        // A full file goes to the front of the queue, ahead of older files that
                        // were put back after a failed upload.
                        fileQueue.Insert(0, new RetryFileItem(inputLogFilePath));
                        inputLogFilePath = null;
                    }
                }
                logCachePromise = null;
            }
        }
        /// <summary>
        /// Takes up to MaxMergeFileLimit (20) files per batch from the front and removes them
        /// before uploading, so a timer tick cannot send them twice.
        /// </summary>
        private void UploadHandle()
        {
            if (bIStatus != BITrackStatus.Normal)
            {
                return;
            }
            lock (this)
            {
                while (fileQueue.Count > 0 && netRequestCount < Config.MaxRequestLimit)
                {
                    int mergeCount = Math.Min(Config.MaxMergeFileLimit, fileQueue.Count);
                    List<RetryFileItem> items = fileQueue.GetRange(0, mergeCount);
                    fileQueue.RemoveRange(0, mergeCount);
                    SGPromise<bool>.Resolve(true).Then((res) => MergeUploadFiles(items.ToArray()))
                        .WhenComplete((res, err) =>
                        {
                            lock (this)
                            {
                                netRequestCount--;
                            }
                            if (err == null)
                            {
                                SGLog.Info("BIConsumer", "upload success");

                                foreach (RetryFileItem item in items)
                                {
                                    FileExecutor.DeleteFile(item.filePath);
                                }
                                Flush();
                            }
                            else
                            {
                                SGLog.Info("BIConsumer", "upload fail:" + err);
                                // Files flagged failDelete (undated, or older than
                                // LogFileKeepDays) are dropped on any failure instead of being
                                // retried.
                                RetryFileItem[] failDeleteItems = items
                                    .Where((item) => item.failDelete)
                                    .ToArray();
                                foreach (RetryFileItem item in failDeleteItems)
                                {
                                    FileExecutor.DeleteFile(item.filePath);
                                }
                                // On code "400" the batch is not re-queued; its other files stay
                                // on disk and are only found again by GetOrderFileCaches at the
                                // next Init.
                                if (err.code == "400")
                                {
                                    return;
                                }
                                RetryFileItem[] retryFiles = items
                                    .Where((item) => !item.failDelete)
                                    .ToArray();
                                lock (this)
                                {
                                    // Other failures put the remaining files back at the front in
                                    // their first order, for the next Update to retry.
                                    fileQueue.InsertRange(0, retryFiles);
                                }
                            }
                        }, false);
                    netRequestCount++;
                }
            }
        }
        /// <summary>
        /// Joins the files' bytes in queue order into one buffer sized from their total length,
        /// then gzips the buffer because Compress is true.
        /// </summary>
        private SGPromise<JsonData> MergeUploadFiles(RetryFileItem[] items)
        {
            List<byte[]> list = new List<byte[]>();
            long fileSize = 0;
            // 读取到缓存
            foreach (var item in items)
            {
                var readBytes = FileExecutor.ReadFileByte(item.filePath);
                fileSize += readBytes.Length;
                list.Add(readBytes);
            }
            long length = 0;
            byte[] bytes = new byte[fileSize];
            // 将list中的字节数组合并到bytes中
            foreach (var buf in list)
            {
                Array.Copy(buf, 0, bytes, length, buf.Length);
                length += buf.Length;
            }
            bool compress = Config.Compress;
            bytes = compress ? SGByte.GzippedData(bytes) : bytes;
            return JudgeUploadWay(bytes, compress);
        }
        /// <summary>
        /// Limits are in KB: 200 * 1024 = 204800 bytes, and under that a single report request is
        /// sent. Larger payloads are cut into 512000-byte blocks. For example, 1,200,000 bytes
        /// gives [0,512000), [512000,1024000) and [1024000,1200000).
        /// </summary>
        private SGPromise<JsonData> JudgeUploadWay(byte[] bytes, bool compress)
        {
            long minBlockLen = (long)(Config.MinBlockLen * 1024);
            long bestBlockLen = (long)(Config.BestBlockLen * 1024);
            if (bytes.Length < minBlockLen)
            {
                return UploadLogByte(bytes);
            }
            DateTime dateTime = DateTime.UtcNow;
            // Every block shares this name and the MD5 of the whole payload, so the blocks can be
            // tied to one file. The random part keeps names apart when timestamps match.
            string fileName = $"{Config.AppId}-{SGTools.GetRandomString(8)}-{dateTime:yyyy-MM-ddTHH-mm-ss.fff}.log";
            if (compress)
            {
                fileName += ".gz";
            }
            string md5 = SGTools.GetMD5Hash(bytes);
            BaseExecutor<FilePriorityItem> executor = new BaseExecutor<FilePriorityItem>();
            long start = 0;
            long total = bytes.Length;
            while (total > start)
            {
                long end = Math.Min(total, start + bestBlockLen);
                long size = end - start;
                byte[] buf = new byte[size];
                Array.Copy(bytes, start, buf, 0, size);
                FilePriorityItem threadHandleItem = new FilePriorityItem
                {
                    start = start,
                    end = end,
                    bytes = buf,
                };
                executor.Register(threadHandleItem);
                start = end;
            }
            // Blocks are registered in offset order and run with the RegisterSequence and
            // AllSuccess settings.
            AsyncParam<FilePriorityItem, JsonData> asyncParam = new AsyncParam<FilePriorityItem, JsonData>(ExecuteType.RegisterSequence)
                .SetEndType(EndType.AllSuccess)
                .SetHandle((item, res) => UploadFileBlock(item.bytes, fileName, md5, item.start, item.end, total));
            return executor.ExecuteAsync(asyncParam);
        }
        private SGPromise<JsonData> UploadLogByte(byte[] bytes)
        {
            // Sends the whole payload as "log", with its byte length and the compress flag.
            var param = new Dictionary<string, object>
                    {
                        {"app", Config.AppId},
                        {"token", Config.Token},
                        {"sdk", "unity-fennera"},
                        {"version", SettingExecutor.Version},
                        {"compress", Config.Compress},
                        {"size", bytes.Length},
                        {"log", bytes}
                    };
            return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                .Url(Config.Server + "/LogServer/log/report")
                .Body(JsonMapper.ToJson(param))
                .Timeout(60000)
                .Build());
        }
        private SGPromise<JsonData> UploadFileBlock(byte[] bytes, string fileName, string md5,long start, long end,long total)
        {
            // start and end mark this block's byte range within the payload of length total, with
            // end exclusive (size = end - start).
            var param = new Dictionary<string, object>
                    {
                        {"app", Config.AppId},
                        {"token", Config.Token},
                        {"sdk", "unity-fennera"},
                        {"version", SettingExecutor.Version},
                        {"compress", Config.Compress},
                        {"md5", md5},
                        {"filename", fileName},
                        {"start", start},
                        {"end", end},
                        {"total", total},
                        {"content", bytes}
                    };
            return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                .Url(Config.Server + "/LogServer/log/upload")
                .Body(JsonMapper.ToJson(param))
                .Timeout(60000)
                .Build());
        }
        private static class Config
        {
            /// <summary>
            /// A non-empty custom URL from settings wins; otherwise the BI environment picks the
            /// sandbox, and the overseas flag picks the region.
            /// </summary>
            internal static string Server
            {
                get
                {
                    var customServer = FENNERA_Settings.Instance.BIServerUrl;
                    if (!string.IsNullOrEmpty(customServer))
                    {
                        return customServer;
                    }
                    if (BIEnv == BIEnvironment.Sandbox)
                    {
                        return "https://logtransfer-sandbox.example";
                    }
                    else
                    {
                        if (SettingExecutor.IsOverseas)
                        {
                            return "https://logtransfer-us.example";
                        }
                        else
                        {
                            return "https://logtransfer-cn.example";
                        }
                    }
                }
            }
            internal static string AppId {
                get
                {
                    return SettingExecutor.AppId;
                }
            }
            internal static string Token
            {
                get
                {
                    return SettingExecutor.AppSecret;
                }
            }
            /// <summary>
            /// As a static readonly field, this is read once when Config is first used, so later
            /// changes to the setting are not seen.
            /// </summary>
            internal static readonly BIEnvironment BIEnv = FENNERA_Settings.Instance.BIEnv;
            internal static readonly bool Compress = true;
            internal static readonly string CacheDirPath = Path.Combine("fenneraCache", "BILogs");
            internal static readonly int MaxMergeFileLimit = 20;
            internal static readonly int MaxRequestLimit = 1;
            internal const int TimestampInterval = 10;
            internal const int JudageInterval = 6;
            internal static readonly int LogFileKeepDays = 7;
            internal static readonly int FileMaxLineLimit = 1000;
            internal const float MinBlockLen = 200f;
            internal const float BestBlockLen = 500f;
        }
        /// <summary>
        /// failDelete can only be true when judage is set, and only the startup scan sets it. Files
        /// created during a run are therefore never dropped on failure.
        /// </summary>
        private class RetryFileItem
        {
            public readonly bool failDelete;
            public readonly string filePath;
            internal RetryFileItem(string filePath, bool judage = false)
            {
                this.filePath = filePath;
                failDelete = judage && JudageFailDelete(Path.GetFileName(filePath));
            }
            private bool JudageFailDelete(string filename)
            {
                // Uses the first yyyy-MM-dd in the name. With no match or an unparsable date, the
                // file counts as deletable.
                Match match = Regex.Match(filename, @"(\d{4}-\d{2}-\d{2})");
                if (!match.Success)
                {
                    return true;
                }
                if (!DateTime.TryParse(match.Value, out DateTime fileDateTime))
                {
                    return true;
                }
                // Whole days since that date must exceed LogFileKeepDays (7): a file 8 days old is
                // deleted, and one 7 days old is kept.
                return (int)(DateTime.Today - fileDateTime).TotalDays > Config.LogFileKeepDays;
            }
        }
        /// <summary>
        /// Carries one block's byte range and its copied bytes through the executor to
        /// UploadFileBlock.
        /// </summary>
        private class FilePriorityItem : PriorityItem
        {
            public long start;
            public long end;
            public byte[] bytes;

            public FilePriorityItem() : base(null, 1) { }
        }
        public void SendLog(string log)
        {
            // Status is read once; logs are accepted in Normal and SaveOnly and dropped otherwise.
            BITrackStatus currentStatus = bIStatus;
            if (currentStatus == BITrackStatus.Normal || currentStatus == BITrackStatus.SaveOnly)
            {
                lock (this)
                {
                    logCache.Add(log);
                    // While a write is already scheduled, new lines just join the cache, and that
                    // one write picks them all up as a batch.
                    if (logCachePromise != null)
                    {
                        return;
                    }
                    logCachePromise = SGPromise<bool>.Resolve(true).WhenSuccess((res) =>
                    {
                        WriteLogsToFile();
                    }, true);
                }
            }
        }
        /// <summary>
        /// Writes pending lines when a write is scheduled, then queues the current input file even
        /// if other files wait, and starts uploads when the status is Normal.
        /// </summary>
        public void Flush()
        {
            WriteLogsToFile();
            Update(true);
        }
        /// <summary>
        /// Repeating the same status does nothing. Stop drops everything in memory and deletes the
        /// app's cache folder, unsent files included. Returning to Normal does not upload at once;
        /// the timer does that on its next Update.
        /// </summary>
        public void SetTrackStatus(BITrackStatus status)
        {
            if (bIStatus == status)
            {
                return;
            }
            bIStatus = status;
            if (status == BITrackStatus.Stop)
            {
                lock (this)
                {
                    fileQueue.Clear();
                    logCache.Clear();
                    netRequestCount = 0;

                    logCachePromise = null;
                    inputLogFilePath = null;
                    inputLogCount = 0;

                    string cacheDirPath = GetCacheDir();
                    if (FileExecutor.IsExistsDirectory(cacheDirPath))
                    {
                        FileExecutor.DeleteDirectory(cacheDirPath);
                    }
                }
            }
        }
    }
}
