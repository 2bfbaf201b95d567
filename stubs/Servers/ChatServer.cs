// Stand-in for the game's gang chat server: a TCP server on 127.0.0.1 that registers each connection's player and gang and relays chat messages to the gang's connections, in the game's own frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInServers
{
    public sealed class ChatServer : IDisposable
    {
        // Message ids: requests (register, heartbeat, chat) and answers (result code, heartbeat, one chat, chat history, gang online).
        const int ReqRegist = 102101, ReqHeart = 102102, ReqChat = 101101,
            ResCode = 102201, ResHeart = 102202, ResChat = 101201, ResChats = 101203, ResOnline = 101202;

        sealed class Connection
        {
            public TcpClient Client;
            public string UserId;
            public int GangId;
        }

        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<Connection> m_connections = new List<Connection>();
        // Each gang's messages for the run: sender, text, time (ms).
        readonly Dictionary<int, List<(string User, string Text, long Time)>> m_history = new Dictionary<int, List<(string, string, long)>>();

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        public void Start()
        {
            m_listener.Start();
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await m_listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var c = new Connection { Client = client };
                lock (m_connections) m_connections.Add(c);
                _ = Task.Run(() => Serve(c));
            }
        }

        // A client frame: a command byte (0 data, 8 close), a length byte (126: two more bytes, high byte first), four
        // mask bytes, then the masked order int, message id and body (numbers high byte first).
        void Serve(Connection c)
        {
            try
            {
                var stream = c.Client.GetStream();
                while (true)
                {
                    int cmd = stream.ReadByte();
                    if (cmd != 0) break;
                    int length = ReadExactly(stream, 1)[0];
                    if (length == 126)
                    {
                        var two = ReadExactly(stream, 2);
                        length = two[0] << 8 | two[1];
                    }
                    var mask = ReadExactly(stream, 4);
                    var data = ReadExactly(stream, length);
                    for (int i = 0; i < data.Length; i++) data[i] ^= mask[i % 4];
                    var r = new BinaryReader(new MemoryStream(data, 4, data.Length - 4));
                    Handle(c, ReadInt(r), r);
                }
            }
            catch (Exception) { }
            lock (m_connections) m_connections.Remove(c);
            c.Client.Close();
            SendOnline(c.GangId);
        }

        void Handle(Connection c, int id, BinaryReader r)
        {
            switch (id)
            {
                case ReqRegist:
                    c.UserId = ReadString(r);
                    c.GangId = ReadInt(r);
                    List<(string User, string Text, long Time)> history;
                    lock (m_history) history = m_history.TryGetValue(c.GangId, out var h) ? h.ToList() : new List<(string, string, long)>();
                    Send(c, ResChats, w =>
                    {
                        WriteShort(w, history.Count);
                        foreach (var m in history) WriteChat(w, m);
                    });
                    Send(c, ResCode, w => { w.Write((byte)0); WriteInt(w, ReqRegist); WriteString(w, ""); });
                    SendOnline(c.GangId);
                    break;
                case ReqHeart:
                    Send(c, ResHeart, w => WriteLong(w, DateTimeOffset.Now.ToUnixTimeMilliseconds()));
                    break;
                case ReqChat:
                    if (c.UserId == null) break;
                    var msg = (c.UserId, ReadString(r), DateTimeOffset.Now.ToUnixTimeMilliseconds());
                    lock (m_history)
                    {
                        if (!m_history.TryGetValue(c.GangId, out var list)) m_history[c.GangId] = list = new List<(string, string, long)>();
                        list.Add(msg);
                    }
                    foreach (var to in Gang(c.GangId)) Send(to, ResChat, w => WriteChat(w, msg));
                    break;
            }
        }

        List<Connection> Gang(int gangId)
        {
            lock (m_connections) return m_connections.Where(x => x.UserId != null && x.GangId == gangId).ToList();
        }

        void SendOnline(int gangId)
        {
            var gang = Gang(gangId);
            foreach (var to in gang) Send(to, ResOnline, w => WriteShort(w, gang.Count));
        }

        // A server frame: a command byte, a length byte (126: two more bytes, high byte first), then an order int,
        // the message id and the body, unmasked.
        static void Send(Connection c, int id, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            WriteInt(w, 0);
            WriteInt(w, id);
            body(w);
            var message = ms.ToArray();
            var frame = new List<byte> { 0 };
            if (message.Length >= 126) frame.AddRange(new[] { (byte)126, (byte)(message.Length >> 8), (byte)message.Length });
            else frame.Add((byte)message.Length);
            frame.AddRange(message);
            try
            {
                lock (c) c.Client.GetStream().Write(frame.ToArray(), 0, frame.Count);
            }
            catch (Exception) { }
        }

        static byte[] ReadExactly(Stream s, int count)
        {
            var buf = new byte[count];
            s.ReadExactly(buf, 0, count);
            return buf;
        }

        static int ReadInt(BinaryReader r)
        {
            var b = r.ReadBytes(4);
            return b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
        }

        static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(ReadInt(r)));

        static void WriteInt(BinaryWriter w, int v) => w.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        static void WriteShort(BinaryWriter w, int v) => w.Write(new[] { (byte)(v >> 8), (byte)v });
        static void WriteLong(BinaryWriter w, long v)
        {
            WriteInt(w, (int)(v >> 32));
            WriteInt(w, (int)v);
        }

        static void WriteString(BinaryWriter w, string s)
        {
            var b = Encoding.UTF8.GetBytes(s);
            WriteInt(w, b.Length);
            w.Write(b);
        }

        static void WriteChat(BinaryWriter w, (string User, string Text, long Time) m)
        {
            WriteString(w, m.User);
            WriteString(w, m.Text);
            WriteLong(w, m.Time);
        }

        public void Dispose()
        {
            m_listener.Stop();
            lock (m_connections)
                foreach (var c in m_connections) c.Client.Close();
        }
    }
}
