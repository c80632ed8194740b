// Stand-in for the maker's connection library (outside code that can't be had): the RabbitMQ settings keys (the RabbitMQ connection itself is not built yet).

namespace Renrodor.Connection.RenrodorRabbit
{
    /// <summary>Settings of a RabbitMQ connection; the client sets QueueName, RoutingKey and SubscriberId to its main extension.</summary>
    public class RenrodorRabbitConnectionConfiguration : RenrodorConnectionConfiguration
    {
        public const string QueueName = "QueueName";
        public const string RoutingKey = "RoutingKey";
        public const string SubscriberId = "SubscriberId";
        public const string Port = "Port";
        public const string HostName = "HostName";
        /// <summary>"true" or "false"; the client sends "false" only for port 5672.</summary>
        public const string SslEnabled = "SslEnabled";
    }
}
