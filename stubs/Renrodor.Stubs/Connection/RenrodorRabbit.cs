// Stand-in for the maker's connection library (outside code that can't be had): the RabbitMQ connection to the CTI server through a broker, its settings keys and its queue layout.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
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
    /// AMQP client to the broker at HostName:Port (RabbitMQ.Client), laid out as RenrodorRabbitLayout says; the link
    /// thread and its events are RenrodorConnectionBase's. The link drops when the broker connection or channel
    /// closes or the server ends the link; OnTLSValidateCertificate comes before the success or failure of a TLS attempt.
    /// </summary>
    public sealed class RenrodorRabbitConnection : RenrodorConnectionBase
    {
        /// <summary>One broker connection: its channel and the messages its consumer received.</summary>
        private sealed class BrokerAttempt : Attempt
        {
            public readonly string Id = Guid.NewGuid().ToString("N");
            public readonly BlockingCollection<string> Inbox = new BlockingCollection<string>();
            public readonly Target Target;
            public IConnection Connection;
            public IModel Model;

            public BrokerAttempt(Target target)
            {
                Target = target;
            }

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

            public override string Receive()
            {
                try
                {
                    return Inbox.Take();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }

            public override void Send(string msg)
            {
                if (!Publish(RenrodorRabbitLayout.TypeMessage, msg))
                {
                    End();
                }
            }

            /// <summary>Tells the server the link ends (best effort), then closes the broker connection.</summary>
            public override void Close()
            {
                Publish(RenrodorRabbitLayout.TypeClose, string.Empty);
                Shut();
            }

            public override void Shut()
            {
                End();
                if (Connection == null)
                {
                    return;
                }
                try
                {
                    Connection.Close(TimeSpan.FromSeconds(2));
                }
                catch (Exception)
                {
                    // already closed
                }
                try
                {
                    Connection.Dispose();
                }
                catch (Exception)
                {
                }
            }

            public bool Publish(string type, string msg)
            {
                try
                {
                    lock (SendLock)
                    {
                        IBasicProperties props = RenrodorRabbitLayout.Properties(Model, type, Target.RoutingKey, Id);
                        props.Headers = new Dictionary<string, object> { { RenrodorRabbitLayout.SubscriberHeader, Target.Subscriber ?? string.Empty } };
                        Model.BasicPublish(Target.Exchange, Target.ServerQueue, false, props, RenrodorRabbitLayout.Encode(msg));
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("RenrodorRabbitConnection: send failed: " + e.Message);
                    return false;
                }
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

        public RenrodorRabbitConnection(IHandleMessage handler)
            : base(handler, new RenrodorRabbitConnectionConfiguration())
        {
        }

        public override void OpenConnection()
        {
            Target target = ReadTarget();
            Open("RenrodorRabbitConnection " + target.Host + ":" + target.Port + " " + target.Queue, link => TryConnect(link, target));
        }

        /// <summary>Declares the client's queue and its binding again on the open channel (each connect declares them too).</summary>
        public override void SetupQueue()
        {
            BrokerAttempt attempt = (BrokerAttempt)Current;
            if (attempt == null)
            {
                Trace.WriteLine("RenrodorRabbitConnection: not connected, the queue is declared at the next connect");
                return;
            }
            try
            {
                lock (attempt.SendLock)
                {
                    RenrodorRabbitLayout.DeclareQueue(attempt.Model, attempt.Target.Exchange, attempt.Target.Queue, attempt.Target.RoutingKey);
                }
            }
            catch (Exception e)
            {
                // a channel error closes the channel: the link thread sees the drop and reconnects
                Trace.WriteLine("RenrodorRabbitConnection: queue set-up failed: " + e.Message);
            }
        }

        /// <summary>
        /// Connects, declares the client's queue, consumes it into the attempt's inbox and tells the server that a
        /// link starts (open); null when any step fails.
        /// </summary>
        private Attempt TryConnect(Link link, Target target)
        {
            BrokerAttempt attempt = new BrokerAttempt(target);
            try
            {
                int timeout = ConnectTimeout;
                ConnectionFactory factory = new ConnectionFactory
                {
                    HostName = target.Host,
                    Port = target.Port,
                    UserName = Property(RenrodorRabbitConnectionConfiguration.UserName) ?? ConnectionFactory.DefaultUser,
                    Password = Property(RenrodorRabbitConnectionConfiguration.Password) ?? ConnectionFactory.DefaultPass,
                    VirtualHost = Property(RenrodorRabbitConnectionConfiguration.VirtualHost) ?? ConnectionFactory.DefaultVHost,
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
                if (!attempt.Publish(RenrodorRabbitLayout.TypeOpen, string.Empty))
                {
                    throw new InvalidOperationException("cannot publish to the broker");
                }
                return attempt;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("RenrodorRabbitConnection: cannot connect to {0}:{1}: {2}", target.Host, target.Port, e.Message));
                attempt.Shut();
                return null;
            }
        }

        private Target ReadTarget()
        {
            Target target = new Target();
            target.Host = (Property(RenrodorRabbitConnectionConfiguration.HostName) ?? string.Empty).Trim();
            if (target.Host.Length == 0)
            {
                throw new InvalidOperationException("the RabbitMQ connection has no HostName");
            }
            if (!int.TryParse(Property(RenrodorRabbitConnectionConfiguration.Port), NumberStyles.Integer, CultureInfo.InvariantCulture, out target.Port) || target.Port <= 0 || target.Port > 65535)
            {
                throw new InvalidOperationException("the RabbitMQ connection has no valid Port");
            }
            target.Queue = (Property(RenrodorRabbitConnectionConfiguration.QueueName) ?? string.Empty).Trim();
            if (target.Queue.Length == 0)
            {
                throw new InvalidOperationException("the RabbitMQ connection has no QueueName");
            }
            target.RoutingKey = (Property(RenrodorRabbitConnectionConfiguration.RoutingKey) ?? string.Empty).Trim();
            if (target.RoutingKey.Length == 0)
            {
                target.RoutingKey = target.Queue;
            }
            target.Subscriber = (Property(RenrodorRabbitConnectionConfiguration.SubscriberId) ?? target.RoutingKey).Trim();
            bool ssl;
            target.Ssl = bool.TryParse(Property(RenrodorRabbitConnectionConfiguration.SslEnabled), out ssl) ? ssl : target.Port != 5672;
            target.Exchange = Property(RenrodorRabbitConnectionConfiguration.Exchange) ?? RenrodorRabbitLayout.Exchange;
            target.ServerQueue = Property(RenrodorRabbitConnectionConfiguration.ServerQueue) ?? RenrodorRabbitLayout.ServerQueue;
            return target;
        }
    }
}
