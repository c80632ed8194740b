// Stand-in for the maker's connection library (outside code that can't be had): the TCP socket connection to the CTI server and its framing.

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Renrodor.Connection.RenrodorSocket
{
    /// <summary>Settings of a socket connection. SubscriberId is kept but not sent: the CTI session names the client.</summary>
    public class RenrodorSocketConnectionConfiguration : RenrodorConnectionConfiguration
    {
        public const string ServerIP = "ServerIP";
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
    /// TCP client to ServerIP:Port, one SocketFraming message after another; the link thread and its events are
    /// RenrodorConnectionBase's. This transport has no TLS: OnTLSValidateCertificate is never raised.
    /// </summary>
    public sealed class RenrodorSocketConnection : RenrodorConnectionBase
    {
        private sealed class SocketAttempt : Attempt
        {
            private readonly TcpClient client__;
            private readonly NetworkStream stream__;

            public SocketAttempt(TcpClient client)
            {
                client__ = client;
                stream__ = client.GetStream();
            }

            public override string Receive()
            {
                try
                {
                    return SocketFraming.Read(stream__);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            public override void Send(string msg)
            {
                byte[] frame = SocketFraming.Encode(msg);
                lock (SendLock)
                {
                    try
                    {
                        stream__.Write(frame, 0, frame.Length);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("RenrodorSocketConnection: send failed: " + e.Message);
                        Shut();
                    }
                }
            }

            public override void Shut()
            {
                client__.Close();
            }
        }

        public RenrodorSocketConnection(IHandleMessage handler)
            : base(handler, new RenrodorSocketConnectionConfiguration())
        {
        }

        public override void OpenConnection()
        {
            string host = Property(RenrodorSocketConnectionConfiguration.ServerIP);
            int port;
            if (string.IsNullOrWhiteSpace(host))
            {
                throw new InvalidOperationException("the socket connection has no ServerIP");
            }
            if (!int.TryParse(Property(RenrodorSocketConnectionConfiguration.Port), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
            {
                throw new InvalidOperationException("the socket connection has no valid Port");
            }
            host = host.Trim();
            Open("RenrodorSocketConnection " + host + ":" + port, link => TryConnect(host, port));
        }

        private Attempt TryConnect(string host, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(host, port, null, null);
                if (ar.AsyncWaitHandle.WaitOne(ConnectTimeout))
                {
                    client.EndConnect(ar);
                    client.NoDelay = true;
                    return new SocketAttempt(client);
                }
            }
            catch (Exception)
            {
            }
            client.Close();
            return null;
        }
    }
}
