// Stand-in for the maker's parking lot service (a server that can't be had): slot table, HTTP API on loopback, pushes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Renrodor.Park.Common;
using Renrodor.Park.WebApiClient;

namespace StandIn
{
    /// <summary>
    /// The parking lot service. It serves http://127.0.0.1:port/park/... (JSON in and out, a refusal is a non-2xx
    /// status with a plain-text reason), keeps the slot table of ParkSlots.config, hears from the switch when calls
    /// arrive at or leave park addresses, and pushes every change and reminder to the subscribed notifiers.
    /// </summary>
    public class ParkService : IParkDevices
    {
        private const string ReminderType = "Reminder";

        private readonly object sync = new object();
        private readonly ISwitchForPark sw;
        private readonly List<Entry> entries = new List<Entry>();
        private readonly int reminderSeconds;
        private readonly int reserveSeconds;
        private HttpListener listener;
        private Thread listenThread;
        private Timer timer;
        private ParkPush push;

        /// <summary>Takes the slot table from ParkSlots.config beside the program.</summary>
        public ParkService(ISwitchForPark sw) : this(sw, FindConfig())
        {
        }

        /// <summary>Takes the slot table from the given file (see ParkSlots.config for its shape).</summary>
        public ParkService(ISwitchForPark sw, string configPath)
        {
            this.sw = sw;
            XElement root = XDocument.Load(configPath).Root;
            Port = Int("port", root, 8085);
            reminderSeconds = Int("reminderSeconds", root, 60);
            reserveSeconds = Int("reserveSeconds", root, 60);
            foreach (XElement e in root.Elements("slot"))
            {
                string park = Text("park", e);
                if (park.Length == 0)
                {
                    throw new InvalidDataException("a slot in " + configPath + " has no park address");
                }
                var slot = new ParkSlot
                {
                    Id = Int("id", e, entries.Count + 1),
                    SiteName = Text("site", e),
                    ParkAddress = park,
                    PickAddress = Text("pick", e),
                    RingbackAddress = Text("ringback", e),
                    State = ParkStates.ParkSlotState.empty,
                    Updated = DateTime.UtcNow
                };
                entries.Add(new Entry { Slot = slot });
            }
        }

        /// <summary>The port served on 127.0.0.1.</summary>
        public int Port { get; private set; }

        public void Start()
        {
            lock (sync)
            {
                if (listener != null)
                {
                    return;
                }
                push = new ParkPush();
                listener = new HttpListener();
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
                listener.Start();
                listenThread = new Thread(Listen) { IsBackground = true, Name = "ParkService" };
                listenThread.Start(listener);
                timer = new Timer(Tick, null, 500, 500);
                Log("serving http://127.0.0.1:{0}/park/ ({1} slots, reminder {2} s, reservation {3} s)", Port, entries.Count, reminderSeconds, reserveSeconds);
            }
        }

        public void Stop()
        {
            HttpListener old;
            lock (sync)
            {
                if (listener == null)
                {
                    return;
                }
                old = listener;
                listener = null;
                timer.Dispose();
                timer = null;
            }
            old.Close();
            listenThread.Join(3000);
            push.Dispose();
            Log("stopped");
        }

        /// <summary>The ringback address of the slot at parkAddress (the called number a recalled call shows), or null.</summary>
        public string RingbackAddressFor(string parkAddress)
        {
            lock (sync)
            {
                Entry e = Find(parkAddress);
                return e == null ? null : e.Slot.RingbackAddress;
            }
        }

        // ---- what the switch asks and tells ----

        public bool IsParkAddress(string device)
        {
            lock (sync)
            {
                Entry e = Find(device);
                return e != null && e.Slot.State != ParkStates.ParkSlotState.Parked;
            }
        }

        public string ParkAddressForPick(string device)
        {
            lock (sync)
            {
                Entry e = entries.FirstOrDefault(x => Same(x.Slot.PickAddress, device) && x.Slot.State == ParkStates.ParkSlotState.Parked);
                return e == null ? null : e.Slot.ParkAddress;
            }
        }

        public void OnParked(string parkAddress, string callId)
        {
            lock (sync)
            {
                Entry e = Find(parkAddress);
                if (e == null)
                {
                    return;
                }
                DateTime now = DateTime.UtcNow;
                e.CallId = callId;
                e.RecallTo = null;
                e.NextReminder = now.AddSeconds(reminderSeconds);
                e.Slot.State = ParkStates.ParkSlotState.Parked;
                e.Slot.ParkTime = now;
                Changed(e, "call " + callId + " parked");
            }
        }

        public void OnUnparked(string parkAddress)
        {
            lock (sync)
            {
                Entry e = Find(parkAddress);
                if (e != null && e.Slot.State == ParkStates.ParkSlotState.Parked)
                {
                    Free(e, "call " + e.CallId + " left");
                }
            }
        }

        // ---- the HTTP API ----

        private void Listen(object state)
        {
            var http = (HttpListener)state;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            string body;
            string contentType = "application/json; charset=utf-8";
            try
            {
                string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                body = Dispatch(request.HttpMethod, path, request.QueryString, text);
                if (body == null)
                {
                    status = 204;
                    body = string.Empty;
                }
            }
            catch (Refusal ex)
            {
                status = ex.Status;
                body = ex.Message;
                contentType = "text/plain; charset=utf-8";
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.GetType().Name + ": " + ex.Message;
                contentType = "text/plain; charset=utf-8";
            }
            Log("{0} {1} -> {2}{3}", request.HttpMethod, request.Url.PathAndQuery, status, status >= 300 ? " " + body : string.Empty);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>Routes a request; returns the JSON reply, or null for 204.</summary>
        private string Dispatch(string method, string[] path, NameValueCollection query, string body)
        {
            if (path.Length >= 2 && path[0] == "park")
            {
                if (method == "GET" && path.Length == 2 && path[1] == "slots")
                {
                    return Slots(query["site"]);
                }
                if (method == "GET" && path.Length == 3 && path[1] == "slots")
                {
                    return ParkJson.Write(Get(path[2]).Slot);
                }
                if (method == "POST" && path.Length == 2 && path[1] == "system")
                {
                    return SystemPark(Body(body));
                }
                if (method == "POST" && path.Length == 4 && path[1] == "slots")
                {
                    return SlotAction(path[2], path[3], query["destination"], Body(body));
                }
                if (method == "POST" && path.Length == 2 && (path[1] == "subscribe" || path[1] == "unsubscribe"))
                {
                    int port;
                    if (!int.TryParse(query["port"], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
                    {
                        throw new Refusal(400, "a notifier port (?port=N) is needed");
                    }
                    lock (sync)
                    {
                        if (path[1] == "subscribe")
                        {
                            push.Subscribe(port, ParkJson.Frame("Reset", null, null, null, entries.Select(x => x.Slot).ToList()));
                        }
                        else
                        {
                            push.Unsubscribe(port);
                        }
                    }
                    return null;
                }
            }
            throw new Refusal(404, string.Format("no such request: {0} /{1}", method, string.Join("/", path)));
        }

        private static RenrodorParkSessionData Body(string body)
        {
            try
            {
                return ParkJson.Read<RenrodorParkSessionData>(body);
            }
            catch (Exception ex)
            {
                throw new Refusal(400, "the body is not park session data in JSON: " + ex.Message);
            }
        }

        private string Slots(string site)
        {
            lock (sync)
            {
                List<Entry> found = OfSite(site);
                return ParkJson.Write(found.Select(x => x.Slot).ToList());
            }
        }

        private string SystemPark(RenrodorParkSessionData data)
        {
            lock (sync)
            {
                Entry e = OfSite(data.SiteName).FirstOrDefault(x => x.Slot.State == ParkStates.ParkSlotState.empty);
                if (e == null)
                {
                    throw new Refusal(409, string.IsNullOrEmpty(data.SiteName) ? "no free park slot" : "no free park slot on site " + data.SiteName);
                }
                Reserve(e, data.SessionInfo, "system park");
                return ParkJson.Write(e.Slot);
            }
        }

        private string SlotAction(string address, string action, string destination, RenrodorParkSessionData data)
        {
            if (action == "recall")
            {
                return Recall(address, destination);
            }
            lock (sync)
            {
                Entry e = Get(address);
                switch (action)
                {
                    case "park":
                        if (e.Slot.State != ParkStates.ParkSlotState.empty)
                        {
                            throw new Refusal(409, string.Format("park slot {0} is not free (state={1})", e.Slot.ParkAddress, e.Slot.State));
                        }
                        Reserve(e, data.SessionInfo, "directed park");
                        break;
                    case "clear":
                        Free(e, "cleared");
                        break;
                    case "resume":
                        Resume(e);
                        break;
                    case "info":
                        e.Slot.SessionInfo = data.SessionInfo;
                        if (e.Slot.State == ParkStates.ParkSlotState.empty)
                        {
                            Reserve(e, data.SessionInfo, "message for a park to come");
                        }
                        else
                        {
                            Changed(e, "message updated");
                        }
                        break;
                    default:
                        throw new Refusal(404, "no such slot request: " + action);
                }
                return ParkJson.Write(e.Slot);
            }
        }

        /// <summary>
        /// A retrieve of the parked call was given up (the pick consultation or the recall was cancelled, or it went
        /// idle): the call stays parked where it is, with its park time and message; a pending recall is forgotten and
        /// the reminders count again from now. A reserved slot stays reserved. A slot with no call is refused.
        /// </summary>
        private void Resume(Entry e)
        {
            DateTime now = DateTime.UtcNow;
            switch (e.Slot.State)
            {
                case ParkStates.ParkSlotState.Parked:
                    e.RecallTo = null;
                    e.NextReminder = now.AddSeconds(reminderSeconds);
                    Changed(e, "park resumed");
                    break;
                case ParkStates.ParkSlotState.EmptyReserved:
                    e.ReservedUntil = now.AddSeconds(reserveSeconds);
                    Changed(e, "reservation resumed");
                    break;
                default:
                    throw new Refusal(409, string.Format("no call is parked at {0}", e.Slot.ParkAddress));
            }
        }

        private string Recall(string address, string destination)
        {
            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new Refusal(400, "a recall destination (?destination=N) is needed");
            }
            string park;
            lock (sync)
            {
                Entry e = Get(address);
                if (e.Slot.State != ParkStates.ParkSlotState.Parked)
                {
                    throw new Refusal(409, string.Format("no call is parked at {0} (state={1})", e.Slot.ParkAddress, e.Slot.State));
                }
                park = e.Slot.ParkAddress;
            }
            // The switch is asked outside the lock: it may call back into OnParked / OnUnparked from its own thread.
            if (sw == null || !sw.Recall(park, destination.Trim()))
            {
                throw new Refusal(409, string.Format("the switch could not ring {0} with the call parked at {1}", destination, park));
            }
            lock (sync)
            {
                Entry e = Get(park);
                if (e.Slot.State == ParkStates.ParkSlotState.Parked)
                {
                    e.RecallTo = destination.Trim();
                    Changed(e, "recalled to " + e.RecallTo);
                }
                return ParkJson.Write(e.Slot);
            }
        }

        // ---- slot changes (all under sync) ----

        private void Reserve(Entry e, string sessionInfo, string why)
        {
            e.ReservedUntil = DateTime.UtcNow.AddSeconds(reserveSeconds);
            e.Slot.State = ParkStates.ParkSlotState.EmptyReserved;
            e.Slot.SessionInfo = sessionInfo;
            e.Slot.ParkTime = null;
            Changed(e, why);
        }

        private void Free(Entry e, string why)
        {
            e.CallId = null;
            e.RecallTo = null;
            e.Slot.State = ParkStates.ParkSlotState.empty;
            e.Slot.SessionInfo = null;
            e.Slot.ParkTime = null;
            Changed(e, why);
        }

        private void Changed(Entry e, string why)
        {
            e.Slot.Updated = DateTime.UtcNow;
            Log("slot {0} ({1}) {2}: {3}", e.Slot.ParkAddress, e.Slot.SiteName, e.Slot.State, why);
            if (push != null)
            {
                push.Send(ParkJson.Frame("Update", null, null, e.Slot, null));
            }
        }

        private void Tick(object state)
        {
            lock (sync)
            {
                if (listener == null)
                {
                    return;
                }
                DateTime now = DateTime.UtcNow;
                foreach (Entry e in entries)
                {
                    if (e.Slot.State == ParkStates.ParkSlotState.Parked && reminderSeconds > 0 && now >= e.NextReminder)
                    {
                        e.NextReminder = now.AddSeconds(reminderSeconds);
                        string message = string.Format("Call parked at {0} for {1}{2}", e.Slot.ParkAddress, Duration(now - e.Slot.ParkTime.Value),
                            string.IsNullOrEmpty(e.Slot.SessionInfo) ? string.Empty : ": " + e.Slot.SessionInfo);
                        Log("reminder: {0}", message);
                        push.Send(ParkJson.Frame("Reminder", ReminderType, message, e.Slot, null));
                    }
                    else if (e.Slot.State == ParkStates.ParkSlotState.EmptyReserved && reserveSeconds > 0 && now >= e.ReservedUntil)
                    {
                        Free(e, "reservation expired");
                    }
                }
            }
        }

        // ---- helpers ----

        private Entry Find(string address)
        {
            return entries.FirstOrDefault(x => Same(x.Slot.ParkAddress, address));
        }

        private Entry Get(string address)
        {
            Entry e = Find(address);
            if (e == null)
            {
                throw new Refusal(404, string.Format("no park slot {0}", address));
            }
            return e;
        }

        private List<Entry> OfSite(string site)
        {
            if (string.IsNullOrWhiteSpace(site))
            {
                return entries.ToList();
            }
            List<Entry> found = entries.Where(x => string.Equals(x.Slot.SiteName, site.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0)
            {
                throw new Refusal(404, "no park site " + site);
            }
            return found;
        }

        private static bool Same(string a, string b)
        {
            return !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b) && a.Trim() == b.Trim();
        }

        private static string Duration(TimeSpan span)
        {
            int seconds = (int)Math.Round(span.TotalSeconds);
            return seconds < 120 ? seconds + " s" : (seconds / 60) + " min";
        }

        private static string FindConfig()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ParkSlots.config");
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(ParkService).Assembly.Location), "ParkSlots.config");
            }
            return path;
        }

        private static int Int(string name, XElement element, int fallback)
        {
            string text = Text(name, element);
            return text.Length == 0 ? fallback : int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Text(string name, XElement element)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? string.Empty : attribute.Value.Trim();
        }

        internal static void Log(string format, params object[] args)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} park: {1}", DateTime.Now, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        private class Entry
        {
            public ParkSlot Slot;
            public string CallId;
            public string RecallTo;
            public DateTime NextReminder;
            public DateTime ReservedUntil;
        }

        private class Refusal : Exception
        {
            public Refusal(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; private set; }
        }
    }
}
