// Stand-in for the maker's connection library (outside code that can't be had): the RabbitMQ connection to the CTI server through a broker, its settings keys and its queue layout.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Renrodor.Connection.RenrodorRabbit
{
    /// <summary>
    /// Settings of a RabbitMQ connection; the client sets QueueName, RoutingKey and SubscriberId to its main extension,
    /// HostName and Port to the broker's, SslEnabled "false" only for port 5672. The other keys are optional.
    /// </summary>
    public class RenrodorRabbitConnectionConfiguration : RenrodorConnectionConfiguration
    {
        public const string QueueName = "QueueName";
        public const string RoutingKey = "RoutingKey";
        public const string SubscriberId = "SubscriberId";
        public const string Port = "Port";
        public const string HostName = "HostName";
        /// <summary>"true" or "false"; the client sends "false" only for port 5672.</summary>
        public const string SslEnabled = "SslEnabled";
        /// <summary>Optional: broker user (default guest, which the broker lets in from its own machine only).</summary>
        public const string UserName = "UserName";
        /// <summary>Optional: broker password (default guest).</summary>
        public const string Password = "Password";
        /// <summary>Optional: broker virtual host (default "/").</summary>
        public const string VirtualHost = "VirtualHost";
        /// <summary>Optional: the exchange (default RenrodorRabbitLayout.Exchange).</summary>
        public const string Exchange = "Exchange";
        /// <summary>Optional: the routing key of the CTI server's queue (default RenrodorRabbitLayout.ServerQueue).</summary>
        public const string ServerQueue = "ServerQueue";
        /// <summary>Optional: milliseconds between connect attempts (default 2000).</summary>
        public const string RetryInterval = "RetryInterval";
        /// <summary>Optional: milliseconds one connect attempt may take (default 1500).</summary>
        public const string ConnectTimeout = "ConnectTimeout";
    }

    /// <summary>
    /// How the CTI link is laid out on the broker. One direct exchange, not durable (each side declares it alike).
    /// The CTI server consumes ServerQueue (exclusive to its broker connection, bound with its own name); a client
    /// consumes its QueueName (exclusive to its broker connection, bound with its RoutingKey). Each message is one
    /// whole CSTA message in UTF-8. A client publishes to ServerQueue with ReplyTo = its RoutingKey (the address of
    /// its replies and events, and so its identity), CorrelationId = an id new for each broker connection (one
    /// link, as one TCP connection is with the socket transport) and the header SubscriberId; the server publishes
    /// to the client's RoutingKey with the link's CorrelationId, mandatory, so that a message to a queue that is
    /// gone comes back and ends that link. Type tells a CSTA message from the link's own signals: open (a client
    /// link starts; it replaces an older link of that RoutingKey) and close (the client or the server ends the link).
    /// </summary>
    public static class RenrodorRabbitLayout
    {
        public const string Exchange = "renrodor.cti";
        public const string ServerQueue = "renrodor.cti.server";
        public const string TypeMessage = "csta";
        public const string TypeOpen = "open";
        public const string TypeClose = "close";
        public const string SubscriberHeader = "SubscriberId";

        private static readonly Encoding utf8__ = new UTF8Encoding(false);

        public static void DeclareExchange(IModel model, string exchange)
        {
            model.ExchangeDeclare(exchange, ExchangeType.Direct, false, false, null);
        }

        /// <summary>Declares queue (exclusive to this broker connection) and binds it to exchange with routingKey.</summary>
        public static void DeclareQueue(IModel model, string exchange, string queue, string routingKey)
        {
            DeclareExchange(model, exchange);
            model.QueueDeclare(queue, false, true, false, null);
            model.QueueBind(queue, exchange, routingKey, null);
        }

        public static IBasicProperties Properties(IModel model, string type, string replyTo, string link)
        {
            IBasicProperties props = model.CreateBasicProperties();
            props.Type = type;
            props.ContentType = "text/xml";
            props.ContentEncoding = "utf-8";
            props.DeliveryMode = 1;
            if (replyTo != null)
            {
                props.ReplyTo = replyTo;
            }
            if (link != null)
            {
                props.CorrelationId = link;
            }
            return props;
        }

        public static byte[] Encode(string message)
        {
            return utf8__.GetBytes(message ?? string.Empty);
        }

        public static string Decode(ReadOnlyMemory<byte> body)
        {
            return utf8__.GetString(body.ToArray());
        }

        /// <summary>A string header (the broker hands strings back as bytes), or null.</summary>
        public static string Header(IBasicProperties props, string name)
        {
            object value;
            if (props == null || props.Headers == null || !props.Headers.TryGetValue(name, out value) || value == null)
            {
                return null;
            }
            byte[] bytes = value as byte[];
            return bytes != null ? utf8__.GetString(bytes) : value.ToString();
        }
    }

    /// <summary>
    /// AMQP client to the broker at HostName:Port (RabbitMQ.Client), laid out as RenrodorRabbitLayout says.
    /// OpenConnection tries once (bounded by ConnectTimeout) and returns; a link thread then raises OnReconnectSuccess,
    /// hands each message of the client's queue to IHandleMessage, and after a drop (the broker connection or
    /// channel closes, or the server ends the link) raises OnDisconnect and reconnects every RetryInterval
    /// (OnReconnectFail for each failed try) until CloseConnection. All events are raised on the link thread, as the
    /// socket connection raises them; OnTLSValidateCertificate too, before the success or failure of a TLS attempt.
    /// CloseConnection raises none.
    /// </summary>
    public sealed class RenrodorRabbitConnection : IRenrodorConnection
    {
        /// <summary>One broker connection: its channel and the messages its consumer received.</summary>
        private sealed class Attempt
        {
            public readonly string Id = Guid.NewGuid().ToString("N");
            public readonly BlockingCollection<string> Inbox = new BlockingCollection<string>();
            public IConnection Connection;
            public IModel Model;

            /// <summary>Ends the inbox: the link thread takes what is left, then sees the drop.</summary>
            public void End()
            {
                try
                {
                    Inbox.CompleteAdding();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private sealed class Link
        {
            public readonly ManualResetEvent Closed = new ManualResetEvent(false);
            public readonly object SendLock = new object();
            public Attempt Current;
            public TLSCertEventArgs Certificate;
            public volatile bool Up;

            public bool IsClosed
            {
                get { return Closed.WaitOne(0); }
            }
        }

        private sealed class Target
        {
            public string Host;
            public int Port;
            public bool Ssl;
            public string Queue;
            public string RoutingKey;
            public string Subscriber;
            public string Exchange;
            public string ServerQueue;
        }

        private readonly IHandleMessage handler__;
        private readonly RenrodorRabbitConnectionConfiguration config__ = new RenrodorRabbitConnectionConfiguration();
        private readonly object sync__ = new object();
        private Link link__;
        private Target target__;

        public RenrodorRabbitConnection(IHandleMessage handler)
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
        public event EventHandler<TLSCertEventArgs> OnTLSValidateCertificate;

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
            Target target = ReadTarget();
            Link link = new Link();
            lock (sync__)
            {
                if (link__ != null)
                {
                    return;
                }
                link__ = link;
                target__ = target;
            }
            Attempt first = TryConnect(link, target);
            if (first != null)
            {
                Attach(link, first);
            }
            Thread thread = new Thread(() => Run(link, target, first));
            thread.IsBackground = true;
            thread.Name = "RenrodorRabbitConnection " + target.Host + ":" + target.Port + " " + target.Queue;
            thread.Start();
        }

        /// <summary>Tells the server the link ends (best effort), then closes the broker connection; raises no event.</summary>
        public void CloseConnection()
        {
            Link link;
            Target target;
            lock (sync__)
            {
                link = link__;
                target = target__;
                link__ = null;
            }
            if (link == null)
            {
                return;
            }
            link.Closed.Set();
            Attempt attempt;
            lock (link)
            {
                link.Up = false;
                attempt = link.Current;
                link.Current = null;
            }
            if (attempt != null)
            {
                Publish(link, attempt, target, RenrodorRabbitLayout.TypeClose, string.Empty);
                Shut(attempt);
            }
        }

        /// <summary>Declares the client's queue and its binding again on the open channel (each connect declares them too).</summary>
        public void SetupQueue()
        {
            Link link = link__;
            Target target = target__;
            Attempt attempt = link == null ? null : link.Current;
            if (attempt == null || target == null)
            {
                Trace.WriteLine("RenrodorRabbitConnection: not connected, the queue is declared at the next connect");
                return;
            }
            try
            {
                lock (link.SendLock)
                {
                    RenrodorRabbitLayout.DeclareQueue(attempt.Model, target.Exchange, target.Queue, target.RoutingKey);
                }
            }
            catch (Exception e)
            {
                // a channel error closes the channel: the link thread sees the drop and reconnects
                Trace.WriteLine("RenrodorRabbitConnection: queue set-up failed: " + e.Message);
            }
        }

        public void Send(string msg)
        {
            Link link = link__;
            Target target = target__;
            Attempt attempt = link == null ? null : link.Current;
            if (attempt == null || !link.Up)
            {
                Trace.WriteLine("RenrodorRabbitConnection: not connected, message dropped");
                return;
            }
            if (!Publish(link, attempt, target, RenrodorRabbitLayout.TypeMessage, msg))
            {
                attempt.End();
            }
        }

        private bool Publish(Link link, Attempt attempt, Target target, string type, string msg)
        {
            try
            {
                lock (link.SendLock)
                {
                    IBasicProperties props = RenrodorRabbitLayout.Properties(attempt.Model, type, target.RoutingKey, attempt.Id);
                    props.Headers = new Dictionary<string, object> { { RenrodorRabbitLayout.SubscriberHeader, target.Subscriber ?? string.Empty } };
                    attempt.Model.BasicPublish(target.Exchange, target.ServerQueue, false, props, RenrodorRabbitLayout.Encode(msg));
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("RenrodorRabbitConnection: send failed: " + e.Message);
                return false;
            }
        }

        private void Run(Link link, Target target, Attempt attempt)
        {
            while (true)
            {
                RaiseCertificate(link);
                if (attempt != null)
                {
                    if (!Attach(link, attempt))
                    {
                        return;
                    }
                    Raise(link, OnReconnectSuccess);
                    ReadLoop(link, attempt);
                    lock (link)
                    {
                        link.Up = false;
                        if (link.Current == attempt)
                        {
                            link.Current = null;
                        }
                    }
                    Shut(attempt);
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
                if (link.Closed.WaitOne(Setting(RenrodorRabbitConnectionConfiguration.RetryInterval, 2000)))
                {
                    return;
                }
                attempt = TryConnect(link, target);
            }
        }

        private void ReadLoop(Link link, Attempt attempt)
        {
            while (!link.IsClosed)
            {
                string msg;
                try
                {
                    msg = attempt.Inbox.Take();
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                if (link.IsClosed)
                {
                    return;
                }
                try
                {
                    handler__.HandleMessage(msg);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("RenrodorRabbitConnection: message handler failed: " + e.Message);
                }
            }
        }

        private static bool Attach(Link link, Attempt attempt)
        {
            lock (link)
            {
                if (link.IsClosed)
                {
                    Shut(attempt);
                    return false;
                }
                link.Current = attempt;
                link.Up = true;
                return true;
            }
        }

        /// <summary>
        /// Connects, declares the client's queue, consumes it into the attempt's inbox and tells the server that a
        /// link starts (open); null when any step fails.
        /// </summary>
        private Attempt TryConnect(Link link, Target target)
        {
            Attempt attempt = new Attempt();
            try
            {
                int timeout = Setting(RenrodorRabbitConnectionConfiguration.ConnectTimeout, 1500);
                ConnectionFactory factory = new ConnectionFactory
                {
                    HostName = target.Host,
                    Port = target.Port,
                    UserName = config__.GetProperty(RenrodorRabbitConnectionConfiguration.UserName) ?? ConnectionFactory.DefaultUser,
                    Password = config__.GetProperty(RenrodorRabbitConnectionConfiguration.Password) ?? ConnectionFactory.DefaultPass,
                    VirtualHost = config__.GetProperty(RenrodorRabbitConnectionConfiguration.VirtualHost) ?? ConnectionFactory.DefaultVHost,
                    RequestedConnectionTimeout = TimeSpan.FromMilliseconds(timeout),
                    SocketReadTimeout = TimeSpan.FromMilliseconds(Math.Max(timeout, 5000)),
                    ContinuationTimeout = TimeSpan.FromMilliseconds(Math.Max(timeout, 5000)),
                    HandshakeContinuationTimeout = TimeSpan.FromMilliseconds(Math.Max(timeout, 5000)),
                    AutomaticRecoveryEnabled = false,
                    TopologyRecoveryEnabled = false
                };
                if (target.Ssl)
                {
                    factory.Ssl = new SslOption(target.Host, string.Empty, true);
                    factory.Ssl.CertificateValidationCallback = (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors) =>
                    {
                        bool valid = errors == SslPolicyErrors.None;
                        DateTime expires = DateTime.MinValue;
                        X509Certificate2 cert2 = cert as X509Certificate2;
                        if (cert2 != null)
                        {
                            expires = cert2.NotAfter;
                        }
                        else if (cert != null)
                        {
                            DateTime.TryParse(cert.GetExpirationDateString(), out expires);
                        }
                        lock (link)
                        {
                            link.Certificate = new TLSCertEventArgs(valid, expires);
                        }
                        return valid;
                    };
                }
                attempt.Connection = factory.CreateConnection("TorneLio " + target.Subscriber);
                attempt.Connection.ConnectionShutdown += (s, e) => attempt.End();
                attempt.Model = attempt.Connection.CreateModel();
                attempt.Model.ModelShutdown += (s, e) => attempt.End();
                RenrodorRabbitLayout.DeclareQueue(attempt.Model, target.Exchange, target.Queue, target.RoutingKey);
                EventingBasicConsumer consumer = new EventingBasicConsumer(attempt.Model);
                consumer.Received += (s, e) =>
                {
                    if (e.BasicProperties != null && e.BasicProperties.CorrelationId != null && e.BasicProperties.CorrelationId != attempt.Id)
                    {
                        // meant for an earlier link of this queue
                        return;
                    }
                    if (e.BasicProperties != null && e.BasicProperties.Type == RenrodorRabbitLayout.TypeClose)
                    {
                        // the server ended this link, as a CTI server closes a socket
                        attempt.End();
                        return;
                    }
                    try
                    {
                        attempt.Inbox.Add(RenrodorRabbitLayout.Decode(e.Body));
                    }
                    catch (InvalidOperationException)
                    {
                        // ended: the link is down
                    }
                };
                attempt.Model.BasicConsume(target.Queue, true, consumer);
                if (!Publish(link, attempt, target, RenrodorRabbitLayout.TypeOpen, string.Empty))
                {
                    throw new InvalidOperationException("cannot publish to the broker");
                }
                return attempt;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("RenrodorRabbitConnection: cannot connect to {0}:{1}: {2}", target.Host, target.Port, e.Message));
                Shut(attempt);
                return null;
            }
        }

        private static void Shut(Attempt attempt)
        {
            attempt.End();
            IConnection connection = attempt.Connection;
            if (connection == null)
            {
                return;
            }
            try
            {
                connection.Close(TimeSpan.FromSeconds(2));
            }
            catch (Exception)
            {
                // already closed
            }
            try
            {
                connection.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private Target ReadTarget()
        {
            Target target = new Target();
            target.Host = (config__.GetProperty(RenrodorRabbitConnectionConfiguration.HostName) ?? string.Empty).Trim();
            if (target.Host.Length == 0)
            {
                throw new InvalidOperationException("the RabbitMQ connection has no HostName");
            }
            if (!int.TryParse(config__.GetProperty(RenrodorRabbitConnectionConfiguration.Port), NumberStyles.Integer, CultureInfo.InvariantCulture, out target.Port) || target.Port <= 0 || target.Port > 65535)
            {
                throw new InvalidOperationException("the RabbitMQ connection has no valid Port");
            }
            target.Queue = (config__.GetProperty(RenrodorRabbitConnectionConfiguration.QueueName) ?? string.Empty).Trim();
            if (target.Queue.Length == 0)
            {
                throw new InvalidOperationException("the RabbitMQ connection has no QueueName");
            }
            target.RoutingKey = (config__.GetProperty(RenrodorRabbitConnectionConfiguration.RoutingKey) ?? string.Empty).Trim();
            if (target.RoutingKey.Length == 0)
            {
                target.RoutingKey = target.Queue;
            }
            target.Subscriber = (config__.GetProperty(RenrodorRabbitConnectionConfiguration.SubscriberId) ?? target.RoutingKey).Trim();
            bool ssl;
            target.Ssl = bool.TryParse(config__.GetProperty(RenrodorRabbitConnectionConfiguration.SslEnabled), out ssl) ? ssl : target.Port != 5672;
            target.Exchange = config__.GetProperty(RenrodorRabbitConnectionConfiguration.Exchange) ?? RenrodorRabbitLayout.Exchange;
            target.ServerQueue = config__.GetProperty(RenrodorRabbitConnectionConfiguration.ServerQueue) ?? RenrodorRabbitLayout.ServerQueue;
            return target;
        }

        private void RaiseCertificate(Link link)
        {
            TLSCertEventArgs args;
            lock (link)
            {
                args = link.Certificate;
                link.Certificate = null;
            }
            EventHandler<TLSCertEventArgs> handler = OnTLSValidateCertificate;
            if (args == null || handler == null || link.IsClosed)
            {
                return;
            }
            try
            {
                handler(this, args);
            }
            catch (Exception e)
            {
                Trace.WriteLine("RenrodorRabbitConnection: event handler failed: " + e.Message);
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
                Trace.WriteLine("RenrodorRabbitConnection: event handler failed: " + e.Message);
            }
        }

        private int Setting(string key, int fallback)
        {
            int value;
            return int.TryParse(config__.GetProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 ? value : fallback;
        }
    }
}
