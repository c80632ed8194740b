// Stand-in for the maker's connection library (outside code that can't be had): the TCP socket connection to the CTI server and its framing.

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Renrodor.Connection.RenrodorSocket
{
    /// <summary>Settings of a socket connection. SubscriberId is kept but not sent: the CTI session names the client.</summary>
    public class RenrodorSocketConnectionConfiguration : RenrodorConnectionConfiguration
    {
        public const string SubscriberId = "SubscriberId";
        public const string ServerIP = "ServerIP";
        public const string Port = "Port";
        /// <summary>Optional: milliseconds between connect attempts (default 2000).</summary>
        public const string RetryInterval = "RetryInterval";
        /// <summary>Optional: milliseconds one connect attempt may take (default 1500).</summary>
        public const string ConnectTimeout = "ConnectTimeout";
    }

    /// <summary>The framing on the wire: each message is a 4-byte big-endian length, then that many bytes of UTF-8 text.</summary>
    public static class SocketFraming
    {
        public const int MaxMessageBytes = 16 * 1024 * 1024;

        private static readonly Encoding utf8__ = new UTF8Encoding(false);

        public static byte[] Encode(string message)
        {
            byte[] body = utf8__.GetBytes(message ?? string.Empty);
            byte[] frame = new byte[body.Length + 4];
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);
            return frame;
        }

        public static void Write(Stream stream, string message)
        {
            byte[] frame = Encode(message);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads one message; null at a clean end of the stream, IOException on a cut or oversized frame.</summary>
        public static string Read(Stream stream)
        {
            byte[] head = new byte[4];
            if (!ReadExactly(stream, head, true))
            {
                return null;
            }
            int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            if (length < 0 || length > MaxMessageBytes)
            {
                throw new IOException(string.Format("invalid frame length {0}", length));
            }
            byte[] body = new byte[length];
            ReadExactly(stream, body, false);
            return utf8__.GetString(body);
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, bool endAllowed)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int n = stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                {
                    if (done == 0 && endAllowed)
                    {
                        return false;
                    }
                    throw new IOException("connection closed inside a frame");
                }
                done += n;
            }
            return true;
        }
    }

    /// <summary>
    /// TCP client to ServerIP:Port. OpenConnection tries once (bounded by ConnectTimeout) and returns; a link
    /// thread then raises OnReconnectSuccess, reads messages and hands each to IHandleMessage, and after a drop
    /// raises OnDisconnect and reconnects every RetryInterval (OnReconnectFail for each failed try) until
    /// CloseConnection. All events are raised on the link thread; CloseConnection raises none.
    /// </summary>
    public sealed class RenrodorSocketConnection : IRenrodorConnection
    {
        private sealed class Link
        {
            public readonly ManualResetEvent Closed = new ManualResetEvent(false);
            public readonly object SendLock = new object();
            public TcpClient Client;
            public NetworkStream Stream;
            public volatile bool Up;

            public bool IsClosed
            {
                get { return Closed.WaitOne(0); }
            }
        }

        private readonly IHandleMessage handler__;
        private readonly RenrodorSocketConnectionConfiguration config__ = new RenrodorSocketConnectionConfiguration();
        private readonly object sync__ = new object();
        private Link link__;

        public RenrodorSocketConnection(IHandleMessage handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            handler__ = handler;
        }

        public event EventHandler OnDisconnect;
        public event EventHandler OnReconnectFail;
        public event EventHandler OnReconnectSuccess;
        /// <summary>Never raised: this transport has no TLS.</summary>
        public event EventHandler<TLSCertEventArgs> OnTLSValidateCertificate
        {
            add { }
            remove { }
        }

        public bool Connected
        {
            get
            {
                Link link = link__;
                return link != null && link.Up;
            }
        }

        public IConnectionConfiguration ConnectionConfig
        {
            get { return config__; }
        }

        public void OpenConnection()
        {
            string host = config__.GetProperty(RenrodorSocketConnectionConfiguration.ServerIP);
            int port;
            if (string.IsNullOrWhiteSpace(host))
            {
                throw new InvalidOperationException("the socket connection has no ServerIP");
            }
            if (!int.TryParse(config__.GetProperty(RenrodorSocketConnectionConfiguration.Port), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
            {
                throw new InvalidOperationException("the socket connection has no valid Port");
            }
            Link link = new Link();
            lock (sync__)
            {
                if (link__ != null)
                {
                    return;
                }
                link__ = link;
            }
            host = host.Trim();
            TcpClient first = TryConnect(host, port);
            if (first != null)
            {
                Attach(link, first);
            }
            Thread thread = new Thread(() => Run(link, host, port, first));
            thread.IsBackground = true;
            thread.Name = "RenrodorSocketConnection " + host + ":" + port;
            thread.Start();
        }

        public void CloseConnection()
        {
            Link link;
            lock (sync__)
            {
                link = link__;
                link__ = null;
            }
            if (link == null)
            {
                return;
            }
            link.Closed.Set();
            lock (link)
            {
                link.Up = false;
                if (link.Client != null)
                {
                    link.Client.Close();
                }
            }
        }

        /// <summary>A socket has no queue to set up.</summary>
        public void SetupQueue()
        {
        }

        public void Send(string msg)
        {
            Link link = link__;
            if (link == null || !link.Up)
            {
                Trace.WriteLine("RenrodorSocketConnection: not connected, message dropped");
                return;
            }
            byte[] frame = SocketFraming.Encode(msg);
            lock (link.SendLock)
            {
                NetworkStream stream;
                lock (link)
                {
                    stream = link.Stream;
                }
                if (stream == null)
                {
                    return;
                }
                try
                {
                    stream.Write(frame, 0, frame.Length);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("RenrodorSocketConnection: send failed: " + e.Message);
                    lock (link)
                    {
                        if (link.Client != null)
                        {
                            link.Client.Close();
                        }
                    }
                }
            }
        }

        private void Run(Link link, string host, int port, TcpClient client)
        {
            while (true)
            {
                if (client != null)
                {
                    if (!Attach(link, client))
                    {
                        return;
                    }
                    Raise(link, OnReconnectSuccess);
                    ReadLoop(link, client);
                    lock (link)
                    {
                        link.Up = false;
                        link.Client = null;
                        link.Stream = null;
                    }
                    client.Close();
                    if (link.IsClosed)
                    {
                        return;
                    }
                    Raise(link, OnDisconnect);
                }
                else
                {
                    Raise(link, OnReconnectFail);
                }
                if (link.Closed.WaitOne(Setting(RenrodorSocketConnectionConfiguration.RetryInterval, 2000)))
                {
                    return;
                }
                client = TryConnect(host, port);
            }
        }

        private void ReadLoop(Link link, TcpClient client)
        {
            NetworkStream stream;
            try
            {
                stream = client.GetStream();
            }
            catch (Exception)
            {
                return;
            }
            while (!link.IsClosed)
            {
                string msg;
                try
                {
                    msg = SocketFraming.Read(stream);
                }
                catch (Exception)
                {
                    return;
                }
                if (msg == null || link.IsClosed)
                {
                    return;
                }
                try
                {
                    handler__.HandleMessage(msg);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("RenrodorSocketConnection: message handler failed: " + e.Message);
                }
            }
        }

        private static bool Attach(Link link, TcpClient client)
        {
            lock (link)
            {
                if (link.IsClosed)
                {
                    client.Close();
                    return false;
                }
                link.Client = client;
                link.Stream = client.GetStream();
                link.Up = true;
                return true;
            }
        }

        private TcpClient TryConnect(string host, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(Setting(RenrodorSocketConnectionConfiguration.ConnectTimeout, 1500)))
                {
                    client.Close();
                    return null;
                }
                client.EndConnect(ar);
                client.NoDelay = true;
                return client;
            }
            catch (Exception)
            {
                client.Close();
                return null;
            }
        }

        private void Raise(Link link, EventHandler handler)
        {
            if (handler == null || link.IsClosed)
            {
                return;
            }
            try
            {
                handler(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Trace.WriteLine("RenrodorSocketConnection: event handler failed: " + e.Message);
            }
        }

        private int Setting(string key, int fallback)
        {
            int value;
            return int.TryParse(config__.GetProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 ? value : fallback;
        }
    }
}
