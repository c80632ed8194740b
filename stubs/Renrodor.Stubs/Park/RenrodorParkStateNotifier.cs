// Stand-in for the maker's parking lot state notifier (outside code that can't be had).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Renrodor.Park.Common;

namespace Renrodor.Park.WebApiClient
{
    /// <summary>
    /// Receives what the parking lot service pushes. Start opens a TCP listener on a free loopback port and, on its
    /// own thread, registers that port with the service (POST park/subscribe?port=N at the "cnfgClient" base). The
    /// service then connects to it, sends the whole slot list (a reset) and one JSON line per change or reminder.
    /// When the connection drops (service stopped) the notifier registers again every few seconds.
    /// </summary>
    public class RenrodorParkStateNotifier
    {
        private const int RetryMs = 2000;
        private const int ConnectWaitMs = 5000;

        private readonly object sync = new object();
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private Uri baseAddress;
        private TcpListener listener;
        private TcpClient connection;
        private Thread thread;
        private volatile bool running;

        public event EventHandler<RenrodorParkStateEventArgs> RenrodorParkSlotUpdate;

        public event EventHandler<RenrodorParkMessageReminderEventArgs> RenrodorParkMessageReminder;

        public event EventHandler<RenrodorParkServiceResetEventArgs> RenrodorParkServiceReset;

        /// <summary>Opens the listener and starts registering with the service; a service that is not up yet is retried.</summary>
        public void Start()
        {
            lock (sync)
            {
                if (running)
                {
                    return;
                }
                baseAddress = ParkWire.BaseAddress();
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                stopped.Reset();
                running = true;
                thread = new Thread(Run) { IsBackground = true, Name = "RenrodorParkStateNotifier" };
                thread.Start();
            }
        }

        /// <summary>Unregisters, closes the listener and the connection and waits for the thread.</summary>
        public void Stop()
        {
            Thread old;
            lock (sync)
            {
                if (!running)
                {
                    return;
                }
                running = false;
                stopped.Set();
                try
                {
                    ParkWire.Send(baseAddress, "POST", "park/unsubscribe?port=" + Port, null, 2000);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("RenrodorParkStateNotifier: unsubscribe failed: " + ex.Message);
                }
                listener.Stop();
                if (connection != null)
                {
                    connection.Close();
                }
                old = thread;
                thread = null;
            }
            if (old != null && old != Thread.CurrentThread)
            {
                old.Join(2000);
            }
        }

        private int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Run()
        {
            while (running)
            {
                try
                {
                    ParkWire.Send(baseAddress, "POST", "park/subscribe?port=" + Port, null, 5000);
                    TcpClient client = Accept();
                    if (client != null)
                    {
                        Receive(client);
                    }
                }
                catch (Exception ex)
                {
                    if (running)
                    {
                        Trace.WriteLine("RenrodorParkStateNotifier: " + ex.Message);
                    }
                }
                stopped.WaitOne(RetryMs);
            }
        }

        private TcpClient Accept()
        {
            for (int waited = 0; running && waited < ConnectWaitMs; waited += 50)
            {
                if (listener.Pending())
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (sync)
                    {
                        if (!running)
                        {
                            client.Close();
                            return null;
                        }
                        connection = client;
                    }
                    return client;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        private void Receive(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
            {
                string line;
                while (running && (line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        Raise(ParkWire.FromJson<ParkNotification>(line));
                    }
                }
            }
        }

        private void Raise(ParkNotification notification)
        {
            try
            {
                switch (notification.Kind)
                {
                    case "Reset":
                        var reset = RenrodorParkServiceReset;
                        if (reset != null)
                        {
                            reset(this, new RenrodorParkServiceResetEventArgs(notification.Slots ?? new List<ParkSlot>()));
                        }
                        break;
                    case "Update":
                        var update = RenrodorParkSlotUpdate;
                        if (update != null && notification.Slot != null)
                        {
                            update(this, new RenrodorParkStateEventArgs(notification.Slot));
                        }
                        break;
                    case "Reminder":
                        var reminder = RenrodorParkMessageReminder;
                        if (reminder != null)
                        {
                            reminder(this, new RenrodorParkMessageReminderEventArgs(notification.Slot, notification.Type, notification.Message));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failing handler must not end the connection to the service.
                Trace.WriteLine("RenrodorParkStateNotifier: handler failed: " + ex.Message);
            }
        }
    }
}
