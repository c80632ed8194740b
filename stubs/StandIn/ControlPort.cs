// Stand-in for the CTI server and its PBX (a server that can't be had): its loopback control port, one text command per line.

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// Lets a test or a person play the outside world: each line received on 127.0.0.1:port is a command for
    /// CstaServer.Control, answered with one line.
    /// </summary>
    public class ControlPort
    {
        private readonly CstaServer server__;
        private readonly int requestedPort__;
        private TcpListener listener__;

        public ControlPort(CstaServer server, int port)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            server__ = server;
            requestedPort__ = port;
        }

        /// <summary>The control port, known after Start.</summary>
        public int Port { get; private set; }

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, requestedPort__);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            listener__ = listener;
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Thread serve = new Thread(() => Serve(client));
                    serve.IsBackground = true;
                    serve.Name = "StandIn control";
                    serve.Start();
                }
            });
            accept.IsBackground = true;
            accept.Name = "StandIn control accept";
            accept.Start();
        }

        public void Stop()
        {
            TcpListener listener = listener__;
            listener__ = null;
            if (listener != null)
            {
                listener.Stop();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length > 0)
                        {
                            writer.WriteLine(server__.Control(line));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
