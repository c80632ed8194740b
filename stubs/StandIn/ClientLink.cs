// Stand-in for the CTI server and its PBX (a server that can't be had): one client connection, its session and its monitors.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Renrodor.Connection.RenrodorSocket;

namespace StandIn
{
    /// <summary>
    /// A client's TCP link, framed as the client's connection library frames it (SocketFraming), or a link over
    /// another carrier (a broker: BrokerLink). A reader thread hands each message to the server; a writer thread
    /// sends queued messages in order. Session and monitors are read and changed only under the server's lock.
    /// </summary>
    internal sealed class ClientLink
    {
        // The carrier: read blocks for the next message (null: the link ended), write sends one, close ends it.
        private readonly Func<string> read__;
        private readonly Action<string> write__;
        private readonly Action close__;
        private readonly BlockingCollection<string> outbox__ = new BlockingCollection<string>();
        private sealed class Monitor
        {
            public string Device;
            public readonly HashSet<string> Devices = new HashSet<string>();
        }

        // MonitorCrossRefID -> the monitored device and the DNs registered with it.
        private readonly Dictionary<string, Monitor> monitors__ = new Dictionary<string, Monitor>();
        private int closed__;

        public ClientLink(int number, TcpClient client)
        {
            Number = number;
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            read__ = () => SocketFraming.Read(stream);
            write__ = msg => SocketFraming.Write(stream, msg);
            close__ = client.Close;
        }

        public ClientLink(int number, Func<string> read, Action<string> write, Action close)
        {
            Number = number;
            read__ = read;
            write__ = write;
            close__ = close;
        }

        public int Number { get; private set; }

        public Session Session { get; set; }

        public bool IsClosed
        {
            get { return closed__ != 0; }
        }

        public void Start(Action<ClientLink, string> onMessage, Action<ClientLink> onClosed)
        {
            Thread reader = new Thread(() =>
            {
                try
                {
                    string msg;
                    while ((msg = read__()) != null)
                    {
                        onMessage(this, msg);
                    }
                }
                catch (Exception)
                {
                }
                Close();
                onClosed(this);
            });
            reader.IsBackground = true;
            reader.Name = "StandIn link " + Number + " reader";
            Thread writer = new Thread(() =>
            {
                try
                {
                    foreach (string msg in outbox__.GetConsumingEnumerable())
                    {
                        write__(msg);
                    }
                }
                catch (Exception)
                {
                    Close();
                }
            });
            writer.IsBackground = true;
            writer.Name = "StandIn link " + Number + " writer";
            writer.Start();
            reader.Start();
        }

        public void Enqueue(string msg)
        {
            try
            {
                outbox__.Add(msg);
            }
            catch (InvalidOperationException)
            {
                // closed: the message is lost with the link
            }
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed__, 1) != 0)
            {
                return;
            }
            outbox__.CompleteAdding();
            close__();
        }

        public bool Monitors(string device)
        {
            return monitors__.Values.Any(m => m.Devices.Contains(device));
        }

        /// <summary>The monitored device (MonitorStart) whose monitor covers device, or null.</summary>
        public string MonitorOf(string device)
        {
            return monitors__.Values.Where(m => m.Devices.Contains(device)).Select(m => m.Device).FirstOrDefault();
        }

        public bool HasMonitor(string crossRef)
        {
            return monitors__.ContainsKey(crossRef);
        }

        public IEnumerable<string> MonitoredDevices
        {
            get { return monitors__.Values.SelectMany(m => m.Devices).Distinct(); }
        }

        /// <summary>A new monitor of device replaces this link's older monitors of it (with their DNs).</summary>
        public void AddMonitor(string crossRef, string device)
        {
            foreach (string old in monitors__.Where(m => m.Value.Device == device).Select(m => m.Key).ToList())
            {
                monitors__.Remove(old);
            }
            Monitor monitor = new Monitor { Device = device };
            monitor.Devices.Add(device);
            monitors__[crossRef] = monitor;
        }

        public void AddDn(string crossRef, string device)
        {
            monitors__[crossRef].Devices.Add(device);
        }

        /// <summary>Stops the monitor named by its cross reference id or by its monitored device; the count stopped.</summary>
        public int RemoveMonitor(string crossRefOrDevice)
        {
            List<string> gone = monitors__.Where(m => m.Key == crossRefOrDevice || m.Value.Device == crossRefOrDevice).Select(m => m.Key).ToList();
            foreach (string key in gone)
            {
                monitors__.Remove(key);
            }
            return gone.Count;
        }

        public void ClearMonitors()
        {
            monitors__.Clear();
        }
    }
}
