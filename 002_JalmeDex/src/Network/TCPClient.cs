/*
 * Holds one TCP connection, frames outgoing messages and splits incoming bytes into messages by
 * id. Connect resolves the host and starts an asynchronous connect. OnConnect retries up to 15
 * times and, on success, starts the read loop. In that loop OnRead passes bytes to OnReceive,
 * which cuts frames and hands each to OnReceivedMessage for MsgHandlerManager. Socket callbacks
 * run off the main thread, and open and disconnect notices go through RunOnMainThread. Each
 * callback compares its AsyncState with the current client, and Close nulls that field, so
 * callbacks from a replaced or closed socket stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Network.Msg;
using UnityEngine;
namespace Network
{
    public class TCPClient
    {
        private TcpClient client;
        private NetworkStream outStream;
        /// <summary>
        /// memStream gathers received bytes until a whole frame is present, and reader reads from
        /// it. Both are rebuilt on each successful connect, so leftovers from an earlier connection
        /// are dropped.
        /// </summary>
        private MemoryStream memStream;
        private BinaryReader reader;
        /// <summary>
        /// MAX_READ is a const, so it is already 1024 when this initializer runs.
        /// </summary>
        private byte[] byteBuffer = new byte[MAX_READ];
        private const int MAX_READ = 1024;
        private MsgHandlerManager LooperMgr = null;
        public Action onOpen;
        public Action<string> onDisconnect;
        public Action onReconnect;
        private float time = -1.0f;
        /// <summary>
        /// Mixed into the first int of each outgoing frame. It is reset to 0 on connect and goes up
        /// once for each frame handed to BeginWrite.
        /// </summary>
        private int preOrder = 0;

        //调用构造时，默认已经创建了主消息处理主循环
        public TCPClient(MsgHandlerManager looper)
        {
            this.LooperMgr = looper;
            // From construction on, ReConnect runs through the looper's update registration. It
            // does nothing until Connect has stored a host.
            this.LooperMgr.RegistUpdate(ReConnect);
        }

        /// <summary>
        /// Counts consecutive failed connect attempts and is reset only on success. Later rounds
        /// started by ReConnect therefore make a single attempt each until one succeeds.
        /// </summary>
        int reconnectCount = 0;
        public void ReConnect()
        {
            // client is null after Close, and so after any OnDisconnected, so this reconnects to
            // the last address; host stays null until the first Connect call.
            if (client == null && host != null)
            {
                Connect(host, port);
            }
        }

        public bool isConnect()
        {
            if (client == null)
            {
                return false;
            }
            else
            {
                return client.Connected;
            }
        }

        string host;
        int port;
        /// <summary>
        /// Returns early only when the same host and port are already connected, so calling it
        /// again with a new address closes the client and replaces it; callbacks still pending on
        /// the old one find it is no longer the current client and stop.
        /// </summary>
        public void Connect(string host, int port)
        {
            try
            {
                if (isConnect() && host.Equals(this.host) && port == this.port)
                {
                    return;
                }
                // Stored before DNS resolution, so a failed lookup still leaves ReConnect an
                // address to retry.
                this.host = host;
                this.port = port;
                IPAddress[] ipAddress = Dns.GetHostAddresses(host);
                if (ipAddress.Length == 0)
                {
                    Debug.LogError("host invalid");
                    return;
                }
                // Close nulls client before the new socket exists, so pending callbacks of the old
                // socket see a stale AsyncState and return.
                Close();
                // The socket's address family follows the first resolved address, while
                // BeginConnect is given the host name.
                if (ipAddress[0].AddressFamily == AddressFamily.InterNetworkV6)
                {
                    client = new System.Net.Sockets.TcpClient(AddressFamily.InterNetworkV6);
                }
                else
                {
                    client = new System.Net.Sockets.TcpClient(AddressFamily.InterNetwork);

                }
                // Timeouts are in milliseconds. NoDelay turns off Nagle batching, so small frames
                // are sent at once.
                client.SendTimeout = 5000;
                client.ReceiveTimeout = 5000;
                client.NoDelay = true;
                // The TcpClient itself is the async state that OnConnect and OnRead compare
                // against the current field.
                client.BeginConnect(host, port, OnConnect, client);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private void OnConnect(IAsyncResult ar)
        {
            try
            {
                if (ar.AsyncState != client)
                {
                    return;
                }
                // A failed attempt retries on the same socket. After the 15th retry,
                // reconnectCount is 15, so the next failure calls OnDisconnected, which closes the
                // client and leaves ReConnect to start over with a new one.
                if (client.Connected == false)
                {
                    if (reconnectCount >= 15)
                    {
                        OnDisconnected("连接失败");
                    }
                    else
                    {
                        ++reconnectCount;
                        // Invoked directly on the socket callback thread, not through
                        // RunOnMainThread.
                        onReconnect?.Invoke();
                        Debug.Log("服务器未开启，尝试重连。。。。。。");
                        client.BeginConnect(host, port, OnConnect, client);
                    }
                }
                else
                {
                    preOrder = 0;
                    reconnectCount = 0;
                    // outStream is what WriteMessage and serverClose write to, and it is only set
                    // here, after a successful connect.
                    outStream = client.GetStream();
                    client.GetStream().BeginRead(byteBuffer, 0, MAX_READ, OnRead, client);
                    memStream = new MemoryStream();
                    reader = new BinaryReader(memStream);
                    // onOpen is deferred to the main thread, so handlers can touch Unity objects.
                    LooperMgr.RunOnMainThread(delegate ()
                    {
                        if (onOpen != null)
                        {
                            onOpen();
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                // Any exception here, including one thrown by a retry's BeginConnect, ends in a
                // disconnect.
                OnDisconnected(exception.ToString());
            }
        }

        /// <summary>
        /// Closes first so that client is already null when the callback runs; ReConnect can then
        /// open a new connection on its next call.
        /// </summary>
        private void OnDisconnected(string reason)
        {
            Close();
            LooperMgr.RunOnMainThread(delegate ()
            {
                if (onDisconnect != null)
                {
                    onDisconnect(reason);
                }
            });
        }

        private void OnRead(IAsyncResult ar)
        {
            // A read that completes for a closed or replaced client is ignored, and its stream is
            // not touched.
            if (ar.AsyncState != client)
            {
                return;
            }
            int bytesRead = 0;
            try
            {
                lock (client.GetStream())     //读取字节流到缓冲区  
                {
                    bytesRead = client.GetStream().EndRead(ar);
                }
                // EndRead returns 0 when the peer has closed the connection.
                if (bytesRead < 1)                //包尺寸有问题，断线处理  
                {
                    OnDisconnected("read error");
                    return;
                }
                // Parsing happens on the callback thread before the next BeginRead is issued, so
                // frames are processed in arrival order.
                OnReceive(byteBuffer, bytesRead);   //分析数据包内容，抛给逻辑层 
                lock (client.GetStream())     //分析完，再次监听服务器发过来的新消息  
                {
                    Array.Clear(byteBuffer, 0, byteBuffer.Length);   //清空数组   
                    client.GetStream().BeginRead(byteBuffer, 0, MAX_READ, OnRead, client);  //  继续监听
                }
            }
            catch (Exception ex)
            {
                //这里发生异常时，也作掉线处理.  
                Debug.LogError(ex);
                OnDisconnected("异常关闭");
            }
        }

        public void Close()
        {
            if (client != null)
            {
                try
                {
                    // The field is cleared first, so the callbacks that closing completes find that
                    // this is no longer the current client.
                    var old = client;
                    client = null;
                    old.Close();
                    old.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        //主动退出
        public void serverClose()
        {
            // Builds a 9-byte frame, the byte 8 followed by two little-endian ints of value 1. It
            // is written raw, without the length header and mask that WriteMessage adds.
            using (var ms = new MemoryStream())
            {
                ms.Position = 0;
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write((byte)8);
                writer.Write(1);
                writer.Write(1);
                writer.Flush();
                if (client != null && client.Connected)
                {
                    byte[] payload = ms.ToArray();
                    outStream.BeginWrite(payload, 0, payload.Length, OnWrite, null);
                }
                else
                {
                    // When not connected, nothing is sent and any socket is closed.
                    Close();
                    Debug.LogError("client not connected.");
                }
            }
        }

        #region 主动接受消息
        private void OnReceive(byte[] bytes, int length)
        {
            try
            {
                // New bytes are appended after any partial frame left from earlier reads, and
                // parsing then restarts from the start of the buffer.
                memStream.Seek(0, SeekOrigin.End);
                memStream.Write(bytes, 0, length);
                //Reset to beginning
                memStream.Seek(0, SeekOrigin.Begin);//光标移动到开始
                // At least 5 bytes must be buffered before a header is read.
                while (RemainingBytes() > 4)
                {
                    byte cmd = reader.ReadByte();
                    // The header is a command byte, which is not used, and a length byte. The
                    // value 126 marks a length that follows as two big-endian bytes; for example,
                    // bytes 0, 126, 0x01, 0x2C give a 300-byte body.
                    short messageLength = reader.ReadByte();
                    if (messageLength == 126)
                    {//两个字节标志长度
                        short lengthLeft = (short)(reader.ReadByte() << 8);
                        short lengthRight = reader.ReadByte();
                        messageLength = (short)(lengthLeft | lengthRight);
                    }
                    // The body is copied into its own stream, so OnReceivedMessage reads exactly
                    // one message.
                    if (RemainingBytes() >= messageLength)
                    {
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(ms);
                        writer.Write(reader.ReadBytes(messageLength));
                        ms.Seek(0, SeekOrigin.Begin);
                        OnReceivedMessage(ms);
                    }
                    else
                    {
                        // Moves to the end of the buffer without trimming it. The partial frame,
                        // header included, stays buffered and is parsed again from its start when
                        // OnReceive next appends bytes.
                        memStream.Seek(memStream.Length - memStream.Position, SeekOrigin.Current);
                        //We havent read in the whole message.
                        break;
                    }
                    //Create a new stream with any leftover bytes
                    byte[] leftover = reader.ReadBytes((int)RemainingBytes());
                    // Rewriting only the unread bytes drops the consumed frame, so the buffer
                    // again begins at a frame header.
                    memStream.SetLength(0);//Clear
                    memStream.Write(leftover, 0, leftover.Length);
                    memStream.Seek(0, SeekOrigin.Begin);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        /// <summary>
        /// 处理数据
        /// </summary>
        /// <param name="ms"></param>
        private void OnReceivedMessage(MemoryStream ms)
        {
            try
            {
                BinaryReader r = new BinaryReader(ms);
                // The first int is read and discarded. The second picks the message type through
                // MessageManager, and that message reads the rest.
                ByteBuffer buffer = new ByteBuffer(r.ReadBytes((int)(ms.Length - ms.Position)));
                buffer.ReadInt();
                int id = buffer.ReadInt();
                Network.Msg.Message msg = MessageManager.getInstance().createMessage(id);
                msg.read(buffer);
                LooperMgr.MsgHandlerTrigger(msg);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        long RemainingBytes()
        {
            // Returns zero before the first connect, while memStream is still null.
            return memStream == null ? 0 : memStream.Length - memStream.Position;
        }
        #endregion

        #region 给连接对象发送消息
        /// <summary>
        /// 数据写入
        /// </summary>
        /// <param name="msg"></param>
        public bool WriteMessage(Message msg)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    ms.Position = 0;
                    BinaryWriter writer = new BinaryWriter(ms);

                    ByteBuffer buffer = new ByteBuffer(100);

                    ByteBuffer order = new ByteBuffer(100);
                    // For example, with preOrder 0 and a 10-byte body, the length byte is 18 and
                    // sendOrder is 0 ^ 512 ^ 14 = 526.
                    int sendOrder = preOrder ^ 512;

                    if (!msg.write(buffer))
                    {
                        Debug.Log("消息写入失败");
                        return false;
                    }
                    // Frame layout: a zero command byte, the length, four mask bytes, then the
                    // order int, message id and body, each XORed with the mask.
                    writer.Write((byte)0);
                    // Bodies of 126 bytes or more use the long form of 126 followed by the
                    // length's high and low bytes; a 200-byte body gives 126, 0, 208.
                    if (buffer.WriterIndex() >= 126)
                    {
                        // The length counts the order and id ints plus the body but not the mask
                        // bytes, and sendOrder is mixed with the length minus 4.
                        short length = (short)(buffer.WriterIndex() + 4 + 4);
                        sendOrder = sendOrder ^ (length - 4);
                        writer.Write((byte)126);
                        writer.Write((byte)(length >> 8));
                        writer.Write((byte)length);
                    }
                    else
                    {
                        byte length = (byte)(buffer.WriterIndex() + 4 + 4);
                        sendOrder = sendOrder ^ (length - 4);
                        writer.Write(length);
                    }

                    order.WriteInt(sendOrder);
                    order.WriteInt(msg.getId());
                    byte[] bodyArray = new byte[buffer.ReadableBytes()];
                    int i = 0;
                    while (buffer.ReadableBytes() > 0)
                    {
                        bodyArray[i++] = buffer.ReadByte();
                    }
                    order.WriteBytes(bodyArray);

                    byte[] orderArray = new byte[order.ReadableBytes()];
                    i = 0;
                    while (order.ReadableBytes() > 0)
                    {
                        orderArray[i++] = order.ReadByte();
                    }
                    // Byte j is XORed with codes[j % 4], so a byte 0x0E at index 0 becomes 0x0F.
                    // The mask itself is sent in clear just before the masked bytes.
                    byte[] codes = { 1, 2, 3, 4 };
                    for (int j = 0; j < orderArray.Length; j++)
                    {
                        orderArray[j] = (byte)(orderArray[j] ^ codes[j % 4]);
                    }
                    writer.Write(codes);
                    writer.Write(orderArray);
                    writer.Flush();
                    if (client != null && client.Connected)
                    {
                        byte[] payload = ms.ToArray();
                        // preOrder advances only when a frame is handed to BeginWrite, so failed
                        // sends leave the next sendOrder unchanged.
                        preOrder++;
                        // A true return means the write was started, not finished; later write
                        // errors only show up as a log in OnWrite.
                        outStream.BeginWrite(payload, 0, payload.Length, OnWrite, null);
                    }
                    else
                    {
                        Debug.LogError("未连接成功");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("发送消息异常");
                Debug.LogError(e);
                return false;
            }
            return true;
        }

        private void OnWrite(IAsyncResult ar)
        {
            try
            {
                outStream.EndWrite(ar);

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        #endregion

    }
}
