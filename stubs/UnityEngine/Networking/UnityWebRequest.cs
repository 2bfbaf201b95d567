// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest over real HTTP (HttpClient), download handlers and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success = 1, ConnectionError, ProtocolError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseCookies = false });
        static int s_inFlight;
        public static int InFlight => s_inFlight;

        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_responseHeaders;
        CancellationTokenSource m_cancel;
        UnityWebRequestAsyncOperation m_op;
        volatile bool m_done;

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => m_done;
        public bool isNetworkError => result == Result.ConnectionError;
        /// <summary>
        /// Stays 0 until the request ends and then jumps to 1, while Unity reports progress as the
        /// body arrives.
        /// </summary>
        public float downloadProgress => m_done ? 1f : 0f;
        /// <summary>
        /// Counts only what the handler holds, and it holds nothing until the whole body is
        /// received at the end. Unity's count grows during the download.
        /// </summary>
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        /// <summary>
        /// Reads 0 until the request has finished and then the full body length, while Unity counts
        /// the bytes as they are sent.
        /// </summary>
        public ulong uploadedBytes => m_done ? (ulong)(uploadHandler?.data?.Length ?? 0) : 0;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) : this(uri.ToString(), method) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData ?? "").Replace("%3D", "=").Replace("%26", "&"))));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }

        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form);

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData?.data ?? new byte[0]));
            if (formData != null) foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");

        public void SetRequestHeader(string name, string value) => m_headers[name] = value;
        public string GetResponseHeader(string name) => m_responseHeaders != null && m_responseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            m_op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_cancel = new CancellationTokenSource();
            if (timeout > 0) m_cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Interlocked.Increment(ref s_inFlight);
            Task.Run(Run);
            return m_op;
        }

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        async Task Run()
        {
            try
            {
                bool bare = url != null && !url.Contains("://") && Path.IsPathRooted(url);
                if (bare || (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)))
                {
                    var bytes = File.ReadAllBytes(bare ? url : new Uri(url).LocalPath);
                    downloadHandler?.Receive(bytes);
                    responseCode = 200;
                    result = Result.Success;
                    return;
                }
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                string contentType = null;
                foreach (var h in m_headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
                    msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? uploadHandler.contentType ?? "application/octet-stream");
                }
                using var resp = await s_client.SendAsync(msg, m_cancel.Token);
                var body = await resp.Content.ReadAsByteArrayAsync(m_cancel.Token);
                responseCode = (long)resp.StatusCode;
                m_responseHeaders = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                downloadHandler?.Receive(body);
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}";
                }
                else result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = timeout > 0 && !m_aborted ? "Request timeout" : "Request aborted";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException he && he.InnerException is System.Net.Sockets.SocketException se
                    ? (se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused ? "Cannot connect to destination host" : se.Message)
                    : e.Message;
            }
            finally
            {
                m_done = true;
                Interlocked.Decrement(ref s_inFlight);
                UnityStandIn.MainThread.Post(() => m_op.Finish());
            }
        }

        bool m_aborted;

        public void Abort()
        {
            if (m_done || m_cancel == null) return;
            m_aborted = true;
            m_cancel.Cancel();
        }

        /// <summary>
        /// Only disposes the handlers. A request still running goes on and still calls Receive on
        /// the handler, whereas Unity's Dispose also aborts a request in progress.
        /// </summary>
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        protected byte[] m_data;
        public bool isDone { get; protected set; }
        public virtual byte[] data => m_data;
        /// <summary>
        /// Always decodes as UTF-8. Unity picks the encoding from the charset in the response's
        /// Content-Type and uses UTF-8 only when no charset is given.
        /// </summary>
        public virtual string text => m_data == null ? null : Encoding.UTF8.GetString(m_data);
        internal virtual void Receive(byte[] bytes) { m_data = bytes; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class CertificateHandler : IDisposable
    {
        /// <summary>
        /// Returns true in this stub, unlike Unity, whose base implementation returns false.
        /// Nothing in this file calls it.
        /// </summary>
        protected internal virtual bool ValidateCertificate(byte[] certificateData) => true;
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    // The old WWW: a request sent when made, that a coroutine waits on; file:// and local paths are read from disk.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.UnityWebRequest m_request;

        public WWW(string url)
        {
            m_request = Networking.UnityWebRequest.Get(url);
            m_request.SendWebRequest();
        }

        public override bool keepWaiting => !m_request.isDone;
        public string error => m_request.isDone ? m_request.error : null;
        public byte[] bytes => m_request.isDone ? m_request.downloadHandler.data ?? new byte[0] : new byte[0];
        public string text => m_request.isDone ? m_request.downloadHandler.text ?? "" : "";
        public void Dispose() => m_request.Dispose();
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] value)> m_fields = new List<(string, byte[])>();

        /// <summary>
        /// Always reports url-encoded, even after AddBinaryData, and data url-encodes every field,
        /// binary ones too. Unity switches the form to multipart/form-data with a boundary once
        /// binary data is added.
        /// </summary>
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_fields.Add((fieldName, e.GetBytes(value ?? "")));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => m_fields.Add((fieldName, contents));

        // The url-encoded body, as Unity writes it for a form of plain fields.
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var (name, value) in m_fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Networking.UnityWebRequest.EscapeURL(name)).Append('=').Append(System.Web.HttpUtility.UrlEncode(value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}

namespace UnityStandIn
{
    // Work finished on other threads (HTTP) is handed back to the frame loop, as Unity does.
    public static class MainThread
    {
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_queue = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        public static void Post(Action a) => s_queue.Enqueue(a);
        internal static void Drain()
        {
            while (s_queue.TryDequeue(out var a)) a();
        }
    }
}
