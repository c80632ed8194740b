// Stand-in for the maker's parking lot service (a server that can't be had): its pushes to the notifiers and its JSON.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Renrodor.Park.Common;

namespace StandIn
{
    /// <summary>
    /// The notifiers subscribed to the parking lot service. Each one listens on a loopback port; the service connects
    /// to it and writes one JSON object per line. Work is queued and done in order on one thread, so the reset sent on
    /// subscribing and the updates after it arrive in the order the slot table changed.
    /// </summary>
    internal sealed class ParkPush : IDisposable
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Dictionary<int, TcpClient> subscribers = new Dictionary<int, TcpClient>();
        private readonly Thread thread;

        public ParkPush()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "ParkPush" };
            thread.Start();
        }

        /// <summary>Connects to 127.0.0.1:port and sends resetFrame first (a notifier on that port is replaced).</summary>
        public void Subscribe(int port, string resetFrame)
        {
            Enqueue(() =>
            {
                Drop(port);
                var client = new TcpClient();
                try
                {
                    if (!client.ConnectAsync(IPAddress.Loopback, port).Wait(2000))
                    {
                        throw new TimeoutException("no answer");
                    }
                    client.NoDelay = true;
                    client.GetStream().WriteTimeout = 2000;
                    subscribers[port] = client;
                    ParkService.Log("notifier on port {0} subscribed", port);
                    Write(port, client, resetFrame);
                }
                catch (Exception ex)
                {
                    client.Close();
                    ParkService.Log("notifier on port {0} not reached: {1}", port, ex.GetBaseException().Message);
                }
            });
        }

        public void Unsubscribe(int port)
        {
            Enqueue(() =>
            {
                if (Drop(port))
                {
                    ParkService.Log("notifier on port {0} unsubscribed", port);
                }
            });
        }

        /// <summary>Sends one frame to every notifier; one that fails is dropped.</summary>
        public void Send(string frame)
        {
            Enqueue(() =>
            {
                foreach (var pair in new List<KeyValuePair<int, TcpClient>>(subscribers))
                {
                    Write(pair.Key, pair.Value, frame);
                }
            });
        }

        public void Dispose()
        {
            queue.CompleteAdding();
            thread.Join(3000);
            foreach (TcpClient client in subscribers.Values)
            {
                client.Close();
            }
            subscribers.Clear();
        }

        private void Enqueue(Action action)
        {
            if (!queue.IsAddingCompleted)
            {
                try
                {
                    queue.Add(action);
                }
                catch (InvalidOperationException)
                {
                    // stopping
                }
            }
        }

        private void Run()
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        private void Write(int port, TcpClient client, string frame)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(frame + "\n");
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Drop(port);
                ParkService.Log("notifier on port {0} dropped: {1}", port, ex.GetBaseException().Message);
            }
        }

        private bool Drop(int port)
        {
            TcpClient client;
            if (!subscribers.TryGetValue(port, out client))
            {
                return false;
            }
            subscribers.Remove(port);
            client.Close();
            return true;
        }
    }

    /// <summary>The service's JSON: the client's data types, ISO 8601 times, and the pushed frame.</summary>
    internal static class ParkJson
    {
        private static readonly DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings
        {
            DateTimeFormat = new DateTimeFormat("o", CultureInfo.InvariantCulture) { DateTimeStyles = DateTimeStyles.RoundtripKind }
        };

        public static string Write<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), settings).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>Reads a body; an empty one is a new T.</summary>
        public static T Read<T>(string json) where T : new()
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new T();
            }
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T), settings).ReadObject(stream);
            }
        }

        /// <summary>A pushed frame: Kind is Reset (Slots), Update (Slot) or Reminder (Type, Message, Slot).</summary>
        public static string Frame(string kind, string type, string message, ParkSlot slot, List<ParkSlot> slots)
        {
            return Write(new ParkFrame { Kind = kind, Type = type, Message = message, Slot = slot, Slots = slots });
        }

        [DataContract]
        private class ParkFrame
        {
            [DataMember(Order = 0)]
            public string Kind { get; set; }

            [DataMember(Order = 1, EmitDefaultValue = false)]
            public string Type { get; set; }

            [DataMember(Order = 2, EmitDefaultValue = false)]
            public string Message { get; set; }

            [DataMember(Order = 3, EmitDefaultValue = false)]
            public ParkSlot Slot { get; set; }

            [DataMember(Order = 4, EmitDefaultValue = false)]
            public List<ParkSlot> Slots { get; set; }
        }
    }
}
