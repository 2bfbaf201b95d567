// Stand-in for the game's servers: a small HTTP server on 127.0.0.1 whose routes answer from what they are sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInServers
{
    public sealed class Request
    {
        public string Method, Path, Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
    }

    public sealed class Response
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    public class StandInServer : IDisposable
    {
        HttpListener m_listener = new HttpListener();
        readonly bool m_freePort;
        readonly Dictionary<string, Func<Request, Response>> m_routes = new Dictionary<string, Func<Request, Response>>();

        public int Port { get; private set; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        // Port 0 takes a free port.
        public StandInServer(int port = 0)
        {
            m_freePort = port == 0;
            Port = m_freePort ? FreePort() : port;
            m_listener.Prefixes.Add(BaseUrl + "/");
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Route(string method, string path, Func<Request, Response> handler) => m_routes[method + " " + path] = handler;

        public void Start()
        {
            for (int tries = 1; ; tries++)
            {
                try { m_listener.Start(); break; }
                catch (HttpListenerException) when (m_freePort && tries < 5)
                {
                    // Another socket took the free port meanwhile: another one.
                    m_listener = new HttpListener();
                    Port = FreePort();
                    m_listener.Prefixes.Add(BaseUrl + "/");
                }
            }
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await m_listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = new Request { Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.AbsolutePath, Query = ctx.Request.Url.Query };
            foreach (string key in ctx.Request.Headers) req.Headers[key] = ctx.Request.Headers[key];
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                req.Body = ms.ToArray();
            }
            Response resp;
            try
            {
                resp = m_routes.TryGetValue(req.Method + " " + req.Path, out var handler)
                    ? handler(req)
                    : new Response { Status = 404, Body = Encoding.UTF8.GetBytes("not found") };
                Served();
            }
            catch (Exception e)
            {
                resp = new Response { Status = 500, Body = Encoding.UTF8.GetBytes(e.Message) };
            }
            ctx.Response.StatusCode = resp.Status;
            ctx.Response.ContentType = resp.ContentType;
            foreach (var h in resp.Headers) ctx.Response.Headers[h.Key] = h.Value;
            ctx.Response.ContentLength64 = resp.Body.Length;
            ctx.Response.OutputStream.Write(resp.Body, 0, resp.Body.Length);
            ctx.Response.Close();
        }

        // After each request, before its answer goes: a stand-in that keeps what it is sent writes it here.
        protected virtual void Served() { }

        public void Dispose()
        {
            try { m_listener.Stop(); m_listener.Close(); } catch (ObjectDisposedException) { }
        }

        // Fields of an url-encoded form body.
        public static Dictionary<string, string> ParseForm(string body)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
                result[WebUtility.UrlDecode(k)] = WebUtility.UrlDecode(v);
            }
            return result;
        }
    }
}
