// Stand-in for the maker's connection library (outside code that can't be had): the transport contract and its factory.

using System;
using System.Collections.Generic;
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

    /// <summary>Named string settings of a connection; the key constants are on the concrete configuration classes.</summary>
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

    /// <summary>Dictionary-backed configuration shared by the concrete configuration classes.</summary>
    public class RenrodorConnectionConfiguration : IConnectionConfiguration
    {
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
