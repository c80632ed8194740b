// Stand-in for the maker's connection library (outside code that can't be had): the transport contract and its factory.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Renrodor.Connection.RenrodorSocket;

namespace Renrodor.Connection
{
    /// <summary>How the client reaches the CTI server. TSP_Renrodor comes first: it is the default and the parse fallback.</summary>
    public enum ConnectionTypes
    {
        TSP_Renrodor,
        RabbitMQ,
        Socket
    }

    /// <summary>Receives each complete inbound message, once per message, on the connection's reader thread.</summary>
    public interface IHandleMessage
    {
        void HandleMessage(string msg);
    }

    /// <summary>Named string settings of a connection; the key constants are on the configuration classes.</summary>
    public interface IConnectionConfiguration
    {
        void SetProperty(string key, string value);

        /// <summary>The value set for key, or null.</summary>
        string GetProperty(string key);
    }

    /// <summary>Result of checking the server's TLS certificate (only a TLS transport raises it).</summary>
    public class TLSCertEventArgs : EventArgs
    {
        public bool certIsValid;
        public DateTime expirationDate;

        public TLSCertEventArgs()
        {
        }

        public TLSCertEventArgs(bool certIsValid, DateTime expirationDate)
        {
            this.certIsValid = certIsValid;
            this.expirationDate = expirationDate;
        }
    }

    /// <summary>
    /// A link to the CTI server that carries whole messages. OnReconnectSuccess is raised after the first
    /// connect as after every reconnect; OnDisconnect when an open link drops; OnReconnectFail for every failed
    /// connect attempt. The connection retries on its own until CloseConnection.
    /// </summary>
    public interface IRenrodorConnection
    {
        bool Connected { get; }
        IConnectionConfiguration ConnectionConfig { get; }

        event EventHandler OnDisconnect;
        event EventHandler OnReconnectFail;
        event EventHandler OnReconnectSuccess;
        event EventHandler<TLSCertEventArgs> OnTLSValidateCertificate;

        void OpenConnection();
        void CloseConnection();
        void SetupQueue();

        /// <summary>Sends one whole message; a message sent while the link is down is dropped.</summary>
        void Send(string msg);
    }

    /// <summary>Dictionary-backed configuration shared by the concrete configuration classes, with the keys they share.</summary>
    public class RenrodorConnectionConfiguration : IConnectionConfiguration
    {
        public const string SubscriberId = "SubscriberId";
        public const string Port = "Port";
        /// <summary>Optional: milliseconds between connect attempts (default 2000).</summary>
        public const string RetryInterval = "RetryInterval";
        /// <summary>Optional: milliseconds one connect attempt may take (default 1500).</summary>
        public const string ConnectTimeout = "ConnectTimeout";

        private readonly Dictionary<string, string> values__ = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void SetProperty(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            lock (values__)
            {
                values__[key] = value;
            }
        }

        public string GetProperty(string key)
        {
            string value;
            lock (values__)
            {
                return key != null && values__.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    /// <summary>
    /// The life cycle the transports share. OpenConnection tries once (bounded by ConnectTimeout) and returns; a link
    /// thread then raises OnReconnectSuccess, hands each message to IHandleMessage, and after a drop raises
    /// OnDisconnect and reconnects every RetryInterval (OnReconnectFail for each failed try) until CloseConnection.
    /// All events are raised on the link thread; OnTLSValidateCertificate too, before the success or failure of an
    /// attempt that checked a certificate. CloseConnection raises none.
    /// </summary>
    public abstract class RenrodorConnectionBase : IRenrodorConnection
    {
        /// <summary>One connect of a transport: what it receives from and sends on.</summary>
        protected abstract class Attempt
        {
            public readonly object SendLock = new object();

            /// <summary>The next message; null once the attempt has ended.</summary>
            public abstract string Receive();

            /// <summary>Sends one message; a failure ends the attempt, so that the link thread sees the drop.</summary>
            public abstract void Send(string msg);

            /// <summary>Ends the attempt and frees what it holds.</summary>
            public abstract void Shut();

            /// <summary>For CloseConnection: tells the other side the link ends where the transport can, then shuts.</summary>
            public virtual void Close()
            {
                Shut();
            }
        }

        /// <summary>What one OpenConnection starts, until CloseConnection; its attempts follow each other.</summary>
        protected sealed class Link
        {
            public readonly ManualResetEvent Closed = new ManualResetEvent(false);
            public Attempt Current;
            public TLSCertEventArgs Certificate;
            public volatile bool Up;

            public bool IsClosed
            {
                get { return Closed.WaitOne(0); }
            }
        }

        private readonly IHandleMessage handler__;
        private readonly IConnectionConfiguration config__;
        private readonly object sync__ = new object();
        private Link link__;

        protected RenrodorConnectionBase(IHandleMessage handler, IConnectionConfiguration config)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            handler__ = handler;
            config__ = config;
        }

        public event EventHandler OnDisconnect;
        public event EventHandler OnReconnectFail;
        public event EventHandler OnReconnectSuccess;
        /// <summary>Raised only by a transport that checks a TLS certificate.</summary>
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

        /// <summary>The attempt of the open link, up or not; null when there is none.</summary>
        protected Attempt Current
        {
            get
            {
                Link link = link__;
                return link == null ? null : link.Current;
            }
        }

        /// <summary>Milliseconds one connect attempt may take.</summary>
        protected int ConnectTimeout
        {
            get { return Setting(RenrodorConnectionConfiguration.ConnectTimeout, 1500); }
        }

        public abstract void OpenConnection();

        /// <summary>Unless a link is open: tries connect once, then hands the link to a thread called name.</summary>
        protected void Open(string name, Func<Link, Attempt> connect)
        {
            Link link = new Link();
            lock (sync__)
            {
                if (link__ != null)
                {
                    return;
                }
                link__ = link;
            }
            Attempt first = connect(link);
            if (first != null)
            {
                Attach(link, first);
            }
            Thread thread = new Thread(() => Run(link, connect, first));
            thread.IsBackground = true;
            thread.Name = name;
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
            Attempt attempt;
            lock (link)
            {
                link.Up = false;
                attempt = link.Current;
                link.Current = null;
            }
            if (attempt != null)
            {
                attempt.Close();
            }
        }

        /// <summary>Nothing to set up unless the transport has a queue.</summary>
        public virtual void SetupQueue()
        {
        }

        public void Send(string msg)
        {
            Link link = link__;
            Attempt attempt = link == null ? null : link.Current;
            if (attempt == null || !link.Up)
            {
                Trace.WriteLine(GetType().Name + ": not connected, message dropped");
                return;
            }
            attempt.Send(msg);
        }

        protected string Property(string key)
        {
            return config__.GetProperty(key);
        }

        private void Run(Link link, Func<Link, Attempt> connect, Attempt attempt)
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
                    attempt.Shut();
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
                if (link.Closed.WaitOne(Setting(RenrodorConnectionConfiguration.RetryInterval, 2000)))
                {
                    return;
                }
                attempt = connect(link);
            }
        }

        private void ReadLoop(Link link, Attempt attempt)
        {
            while (!link.IsClosed)
            {
                string msg = attempt.Receive();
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
                    Trace.WriteLine(GetType().Name + ": message handler failed: " + e.Message);
                }
            }
        }

        private static bool Attach(Link link, Attempt attempt)
        {
            lock (link)
            {
                if (link.IsClosed)
                {
                    attempt.Shut();
                    return false;
                }
                link.Current = attempt;
                link.Up = true;
                return true;
            }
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
            if (args != null && handler != null && !link.IsClosed)
            {
                Call(() => handler(this, args));
            }
        }

        private void Raise(Link link, EventHandler handler)
        {
            if (handler != null && !link.IsClosed)
            {
                Call(() => handler(this, EventArgs.Empty));
            }
        }

        private void Call(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Trace.WriteLine(GetType().Name + ": event handler failed: " + e.Message);
            }
        }

        private int Setting(string key, int fallback)
        {
            int value;
            return int.TryParse(config__.GetProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 ? value : fallback;
        }
    }

    /// <summary>Creates the connection for a connection type; handler receives the inbound messages.</summary>
    public static class RenrodorConnectionFactory<T>
    {
        public static T CreateConnection(ConnectionTypes type, IHandleMessage handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            switch (type)
            {
                case ConnectionTypes.Socket:
                    return (T)(object)new RenrodorSocketConnection(handler);
                case ConnectionTypes.RabbitMQ:
                    return (T)(object)new RenrodorRabbit.RenrodorRabbitConnection(handler);
                case ConnectionTypes.TSP_Renrodor:
                    throw new NotSupportedException("TSP_Renrodor is a Windows telephony service provider that is not part of this build; set ConnectionType to Socket.");
                default:
                    throw new NotSupportedException(string.Format("Unknown connection type {0}; set ConnectionType to Socket.", type));
            }
        }
    }
}
