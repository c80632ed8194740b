// Stand-in for the CTI server and its PBX (a server that can't be had): its links to clients through a RabbitMQ broker.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Renrodor.Connection.RenrodorRabbit;

namespace StandIn
{
    /// <summary>
    /// Takes the CSTA server's requests from a RabbitMQ broker and sends its replies and events back through it, laid
    /// out as the client's RabbitMQ connection lays it out (RenrodorRabbitLayout): it consumes the server queue and
    /// makes one ClientLink per client link (ReplyTo and CorrelationId), so that the server treats it as a socket
    /// client. A client's open replaces its older link; its close ends it; a message of the server that comes back
    /// (the client's queue is gone) ends it quietly; a link the server closes (drop, stop) tells the client with close.
    /// After the broker connection drops, it reconnects every RetryMs until Stop.
    /// </summary>
    public sealed class BrokerLink
    {
        private sealed class Peer
        {
            public string Key;
            public string Id;
            public string Subscriber;
            public readonly BlockingCollection<string> Inbox = new BlockingCollection<string>();
            public volatile bool Quiet;

            /// <summary>The reader takes what is left and then ends the ClientLink.</summary>
            public void End(bool quiet)
            {
                if (quiet)
                {
                    Quiet = true;
                }
                try
                {
                    Inbox.CompleteAdding();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private readonly CstaServer server__;
        private readonly object sync__ = new object();
        private readonly object publish__ = new object();
        private readonly Dictionary<string, Peer> peers__ = new Dictionary<string, Peer>();
        private readonly ManualResetEvent stopped__ = new ManualResetEvent(false);
        private volatile IConnection connection__;
        private volatile IModel model__;
        private Thread retry__;

        public BrokerLink(CstaServer server, string host, int port, string user, string password)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            server__ = server;
            Host = string.IsNullOrWhiteSpace(host) ? "127.0.0.1" : host.Trim();
            Port = port > 0 ? port : 5672;
            User = string.IsNullOrEmpty(user) ? ConnectionFactory.DefaultUser : user;
            Password = string.IsNullOrEmpty(password) ? ConnectionFactory.DefaultPass : password;
            RetryMs = 2000;
        }

        /// <summary>The broker link the settings ask for, or null when Broker is empty.</summary>
        public static BrokerLink FromSettings(CstaServer server, StandInSettings settings)
        {
            KeyValuePair<string, int>? endpoint = Endpoint(settings.Broker);
            return endpoint == null ? null : new BrokerLink(server, endpoint.Value.Key, endpoint.Value.Value, settings.BrokerUser, settings.BrokerPassword);
        }

        /// <summary>Host and port of "host[:port]" (port 5672 when left out); null for empty; FormatException when bad.</summary>
        public static KeyValuePair<string, int>? Endpoint(string broker)
        {
            broker = (broker ?? string.Empty).Trim();
            if (broker.Length == 0)
            {
                return null;
            }
            int colon = broker.LastIndexOf(':');
            int port = 5672;
            if (colon == 0 || (colon > 0 && (!int.TryParse(broker.Substring(colon + 1), out port) || port <= 0 || port > 65535)))
            {
                throw new FormatException(string.Format("Broker '{0}' is not host:port", broker));
            }
            return new KeyValuePair<string, int>(colon > 0 ? broker.Substring(0, colon) : broker, port);
        }

        /// <summary>The value of the argument "--broker HOST:PORT" (or --broker=HOST:PORT), or null.</summary>
        public static string FromArguments(string[] args)
        {
            string value = null;
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (args[i] == "--broker" && i + 1 < args.Length)
                {
                    value = args[++i];
                }
                else if (args[i].StartsWith("--broker=", StringComparison.Ordinal))
                {
                    value = args[i].Substring("--broker=".Length);
                }
            }
            return value;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public string User { get; private set; }

        public string Password { get; private set; }

        /// <summary>Milliseconds between connect attempts after a drop.</summary>
        public int RetryMs { get; set; }

        public bool Connected
        {
            get
            {
                IConnection connection = connection__;
                return connection != null && connection.IsOpen;
            }
        }

        /// <summary>Client links open through the broker.</summary>
        public int LinkCount
        {
            get
            {
                lock (sync__)
                {
                    return peers__.Count;
                }
            }
        }

        /// <summary>Connects now; when that fails (the error is logged) it keeps trying in the background. Whether it is connected.</summary>
        public bool Start()
        {
            lock (sync__)
            {
                if (retry__ != null || connection__ != null)
                {
                    return Connected;
                }
            }
            string error = Connect();
            if (error == null)
            {
                return true;
            }
            Write("broker {0}:{1} not reached ({2}); trying every {3} ms", Host, Port, error, RetryMs);
            Retry();
            return false;
        }

        /// <summary>Tells every client through the broker that its link ends, then leaves the broker.</summary>
        public void Stop()
        {
            stopped__.Set();
            List<Peer> peers;
            lock (sync__)
            {
                peers = peers__.Values.ToList();
            }
            foreach (Peer peer in peers)
            {
                Tell(peer.Key, peer.Id, RenrodorRabbitLayout.TypeClose);
                peer.End(true);
            }
            IConnection connection;
            lock (sync__)
            {
                connection = connection__;
                connection__ = null;
                model__ = null;
            }
            if (connection != null)
            {
                try
                {
                    connection.Close(TimeSpan.FromSeconds(2));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Null when connected, else why not.</summary>
        private string Connect()
        {
            IConnection connection = null;
            try
            {
                ConnectionFactory factory = new ConnectionFactory
                {
                    HostName = Host,
                    Port = Port,
                    UserName = User,
                    Password = Password,
                    RequestedConnectionTimeout = TimeSpan.FromSeconds(2),
                    AutomaticRecoveryEnabled = false,
                    TopologyRecoveryEnabled = false
                };
                connection = factory.CreateConnection("TorneLio stand-in CTI server");
                IModel model = connection.CreateModel();
                // the server queue is exclusive: a second server on the same broker is refused here
                RenrodorRabbitLayout.DeclareQueue(model, RenrodorRabbitLayout.Exchange, RenrodorRabbitLayout.ServerQueue, RenrodorRabbitLayout.ServerQueue);
                model.BasicReturn += OnReturn;
                EventingBasicConsumer consumer = new EventingBasicConsumer(model);
                consumer.Received += OnReceived;
                lock (sync__)
                {
                    if (stopped__.WaitOne(0))
                    {
                        connection.Close();
                        return "stopped";
                    }
                    connection__ = connection;
                    model__ = model;
                }
                model.BasicConsume(RenrodorRabbitLayout.ServerQueue, true, consumer);
                IConnection mine = connection;
                connection.ConnectionShutdown += (s, e) => OnShutdown(mine, e.ReplyText);
                model.ModelShutdown += (s, e) => OnShutdown(mine, e.ReplyText);
                if (!model.IsOpen)
                {
                    OnShutdown(mine, "closed while connecting");
                }
                Write("broker {0}:{1}: serving queue {2} of exchange {3}", Host, Port, RenrodorRabbitLayout.ServerQueue, RenrodorRabbitLayout.Exchange);
                return null;
            }
            catch (Exception e)
            {
                if (connection != null)
                {
                    try
                    {
                        connection.Abort(TimeSpan.FromSeconds(1));
                    }
                    catch (Exception)
                    {
                    }
                }
                lock (sync__)
                {
                    if (connection__ == connection)
                    {
                        connection__ = null;
                        model__ = null;
                    }
                }
                return e.Message;
            }
        }

        private void OnShutdown(IConnection connection, string why)
        {
            List<Peer> peers;
            lock (sync__)
            {
                if (connection__ != connection)
                {
                    return;
                }
                connection__ = null;
                model__ = null;
                peers = peers__.Values.ToList();
            }
            peers.ForEach(p => p.End(true));
            try
            {
                connection.Abort(TimeSpan.FromSeconds(1));
            }
            catch (Exception)
            {
            }
            if (stopped__.WaitOne(0))
            {
                return;
            }
            Write("broker {0}:{1} lost ({2}); trying every {3} ms", Host, Port, why, RetryMs);
            Retry();
        }

        private void Retry()
        {
            Thread thread = new Thread(() =>
            {
                while (!stopped__.WaitOne(RetryMs))
                {
                    if (Connect() == null)
                    {
                        lock (sync__)
                        {
                            // else it dropped again at once, and OnShutdown left the retrying to this thread
                            if (connection__ != null)
                            {
                                retry__ = null;
                                return;
                            }
                        }
                    }
                }
                lock (sync__)
                {
                    if (retry__ == Thread.CurrentThread)
                    {
                        retry__ = null;
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "StandIn broker retry";
            lock (sync__)
            {
                if (retry__ != null)
                {
                    return;
                }
                retry__ = thread;
            }
            thread.Start();
        }

        /// <summary>A client's message, on the consumer's thread (one message at a time).</summary>
        private void OnReceived(object sender, BasicDeliverEventArgs e)
        {
            IBasicProperties props = e.BasicProperties;
            string key = props == null ? null : props.ReplyTo;
            string id = props == null ? null : props.CorrelationId;
            string type = props == null ? null : props.Type;
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(id))
            {
                Write("broker: a message without ReplyTo or CorrelationId is dropped");
                return;
            }
            Peer peer;
            Peer old;
            lock (sync__)
            {
                peers__.TryGetValue(key, out peer);
                if (type == RenrodorRabbitLayout.TypeClose)
                {
                    if (peer != null && peer.Id == id)
                    {
                        peer.End(true);
                    }
                    return;
                }
                if (peer != null && peer.Id == id && !peer.Inbox.IsAddingCompleted)
                {
                    if (type != RenrodorRabbitLayout.TypeOpen)
                    {
                        Add(peer, e.Body);
                    }
                    return;
                }
                old = peer;
                peer = new Peer { Key = key, Id = id, Subscriber = RenrodorRabbitLayout.Header(props, RenrodorRabbitLayout.SubscriberHeader) };
                peers__[key] = peer;
            }
            if (old != null)
            {
                old.End(true);
            }
            Peer mine = peer;
            server__.AddLink(string.Format("through the broker (reply to {0}, subscriber {1})", key, peer.Subscriber),
                n => new ClientLink(n, () => Read(mine), msg => Publish(mine.Key, mine.Id, RenrodorRabbitLayout.TypeMessage, msg), () => Closed(mine)));
            if (type != RenrodorRabbitLayout.TypeOpen)
            {
                // a request without open first (the server came after the client): the link starts with it
                Add(peer, e.Body);
            }
        }

        private static void Add(Peer peer, ReadOnlyMemory<byte> body)
        {
            try
            {
                peer.Inbox.Add(RenrodorRabbitLayout.Decode(body));
            }
            catch (InvalidOperationException)
            {
                // the link is ending
            }
        }

        /// <summary>A message of the server came back: the client's queue is gone, so its link ends.</summary>
        private void OnReturn(object sender, BasicReturnEventArgs e)
        {
            string id = e.BasicProperties == null ? null : e.BasicProperties.CorrelationId;
            lock (sync__)
            {
                Peer peer;
                if (peers__.TryGetValue(e.RoutingKey ?? string.Empty, out peer) && peer.Id == id)
                {
                    peer.End(true);
                }
            }
        }

        private static string Read(Peer peer)
        {
            try
            {
                return peer.Inbox.Take();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>The ClientLink closed: forget the peer, and tell the client unless it ended the link itself.</summary>
        private void Closed(Peer peer)
        {
            bool quiet = peer.Quiet;
            peer.End(false);
            lock (sync__)
            {
                Peer current;
                if (peers__.TryGetValue(peer.Key, out current) && current == peer)
                {
                    peers__.Remove(peer.Key);
                }
            }
            if (!quiet)
            {
                Tell(peer.Key, peer.Id, RenrodorRabbitLayout.TypeClose);
            }
        }

        /// <summary>Sends a link signal (close) to the client, if the broker is there.</summary>
        private void Tell(string key, string id, string type)
        {
            try
            {
                Publish(key, id, type, string.Empty);
            }
            catch (Exception)
            {
                // the broker is gone: so is the link
            }
        }

        /// <summary>Publishes to the client's routing key, mandatory; throws when there is no broker connection (the writer then closes the link).</summary>
        private void Publish(string key, string id, string type, string msg)
        {
            lock (publish__)
            {
                IModel model = model__;
                if (model == null || !model.IsOpen)
                {
                    throw new InvalidOperationException("no broker connection");
                }
                IBasicProperties props = RenrodorRabbitLayout.Properties(model, type, null, id);
                model.BasicPublish(RenrodorRabbitLayout.Exchange, key, true, props, RenrodorRabbitLayout.Encode(msg));
            }
        }

        private void Write(string format, params object[] args)
        {
            System.IO.TextWriter log = server__.Log;
            if (log != null)
            {
                log.WriteLine("{0:HH:mm:ss.fff} broker: {1}", DateTime.Now, string.Format(format, args));
            }
        }
    }
}
