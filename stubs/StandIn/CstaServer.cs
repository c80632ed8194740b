// Stand-in for the CTI server and its PBX (a server that can't be had): the CSTA server, its sessions, monitors, agents and control entry points.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Renrodor_CSTA2OAI;

namespace StandIn
{
    /// <summary>
    /// A plain CTI server with its PBX on 127.0.0.1. It reads each request with the client's own Serializer and
    /// answers it from its session table and call model (or with CSTAErrorCode), and sends the events a switch
    /// sends to every client link that monitors a device involved. Startable in-process: construct, set Park if a
    /// parking lot service is wanted, Start. Port 0 takes any free port (read Port after Start).
    /// </summary>
    public partial class CstaServer : ISwitchForPark
    {
        private readonly object sync__ = new object();
        private readonly Serializer codec__ = new Serializer();
        private readonly StandInSettings settings__;
        // The dialect the settings choose now (a test may switch it while the server runs).
        private Dialect dialect__ { get { return Dialect.Of(settings__); } }
        private readonly int requestedPort__;
        private readonly Random random__ = new Random();
        private readonly List<ClientLink> links__ = new List<ClientLink>();
        private readonly Dictionary<string, Session> sessions__ = new Dictionary<string, Session>();
        private readonly Dictionary<string, Agent> agents__ = new Dictionary<string, Agent>();
        private readonly Dictionary<string, string> names__;
        // Events and responses of the current locked step, sent (and traced) in this order when it ends.
        private readonly List<Outgoing> pending__ = new List<Outgoing>();
        // Calls to the parking lot service made by the current locked step; queued in order when it ends and
        // run outside the lock, one thread at a time (so OnParked never overtakes the OnUnparked before it).
        private readonly List<Action> notes__ = new List<Action>();
        private readonly Queue<Action> noteQueue__ = new Queue<Action>();
        private readonly object noteRunner__ = new object();
        private TcpListener listener__;
        private int nextLink__;
        private int nextSession__;
        private int nextCrossRef__;

        public CstaServer(int port, IParkDevices park) : this(port, park, new StandInSettings())
        {
        }

        public CstaServer(int port, IParkDevices park, StandInSettings settings)
        {
            requestedPort__ = port;
            Park = park;
            settings__ = settings ?? new StandInSettings();
            names__ = new Dictionary<string, string>(settings__.DeviceNames);
            Log = Console.Out;
        }

        /// <summary>The parking lot service the switch asks about park and pick addresses (null: none).</summary>
        public IParkDevices Park { get; set; }

        /// <summary>The CSTA port, known after Start.</summary>
        public int Port { get; private set; }

        public StandInSettings Settings
        {
            get { return settings__; }
        }

        /// <summary>Where the trace goes (null: nowhere); Settings.Trace says how much.</summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            TcpListener listener;
            lock (sync__)
            {
                if (listener__ != null)
                {
                    return;
                }
                listener = new TcpListener(IPAddress.Loopback, requestedPort__);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                listener__ = listener;
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            Thread accept = new Thread(() => Accept(listener));
            accept.IsBackground = true;
            accept.Name = "StandIn CSTA accept";
            accept.Start();
            Write("listening on 127.0.0.1:{0} ({1} dialect)", Port, dialect__.Name);
        }

        public void Stop()
        {
            TcpListener listener;
            List<ClientLink> links;
            lock (sync__)
            {
                listener = listener__;
                listener__ = null;
                links = new List<ClientLink>(links__);
                StopTimers();
            }
            if (listener != null)
            {
                listener.Stop();
            }
            links.ForEach(l => l.Close());
        }

        /// <summary>Whether some client link monitors device (MonitorStart or RegisterTerminalDN).</summary>
        public bool IsMonitored(string device)
        {
            lock (sync__)
            {
                return links__.Any(l => l.Monitors(device));
            }
        }

        /// <summary>Whether device is an extension of the switch (it registered once).</summary>
        public bool IsRegistered(string device)
        {
            lock (sync__)
            {
                return registered__.Contains(device);
            }
        }

        /// <summary>Client links with an application session.</summary>
        public int SessionCount
        {
            get
            {
                lock (sync__)
                {
                    return links__.Count(l => l.Session != null);
                }
            }
        }

        /// <summary>ACDCallsInQueueEvent to every client link with a session.</summary>
        public void CallsInQueue(string queue, int count)
        {
            Locked(() =>
            {
                foreach (ClientLink link in links__.Where(l => l.Session != null))
                {
                    Send(link, new ACDCallsInQueueEvent { QueueID = queue, CallsInQueue = count });
                }
            });
        }

        /// <summary>Closes every client link (the clients reconnect and recover their sessions); the count closed.</summary>
        public int DropLinks()
        {
            List<ClientLink> links;
            lock (sync__)
            {
                links = new List<ClientLink>(links__);
            }
            links.ForEach(l => l.Close());
            return links.Count;
        }

        /// <summary>
        /// One control command, answered with one line: incoming &lt;from&gt;[;name] &lt;to&gt;, queue &lt;queueId&gt;
        /// &lt;count&gt;, drop, hangup &lt;number&gt;, state.
        /// </summary>
        public string Control(string line)
        {
            string[] words = (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                string command = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
                int count;
                if (command == "incoming" && words.Length == 3)
                {
                    return "ok " + IncomingCall(words[1], words[2]);
                }
                if (command == "queue" && words.Length == 3 && int.TryParse(words[2], out count))
                {
                    CallsInQueue(words[1], count);
                    return "ok " + count + " call(s) in queue " + words[1];
                }
                if (command == "drop" && words.Length == 1)
                {
                    return "ok dropped " + DropLinks() + " link(s)";
                }
                if (command == "hangup" && words.Length == 2)
                {
                    count = Hangup(words[1]);
                    return count > 0 ? "ok cleared " + count + " connection(s) of " + words[1] : "error: " + words[1] + " is on no call";
                }
                if (command == "state" && words.Length == 1)
                {
                    return Describe();
                }
                return "error: commands are incoming <from>[;name] <to>, queue <queueId> <count>, drop, hangup <number>, state";
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        // ---- links and requests ----

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ClientLink link;
                lock (sync__)
                {
                    if (listener__ != listener)
                    {
                        client.Close();
                        return;
                    }
                    link = new ClientLink(++nextLink__, client);
                    links__.Add(link);
                }
                Write("#{0} connected", link.Number);
                link.Start(OnMessage, OnClosed);
            }
        }

        /// <summary>Adds a client link that came another way than the CSTA port (BrokerLink); create gets its number.</summary>
        internal ClientLink AddLink(string how, Func<int, ClientLink> create)
        {
            ClientLink link;
            lock (sync__)
            {
                link = create(++nextLink__);
                links__.Add(link);
            }
            Write("#{0} connected {1}", link.Number, how);
            link.Start(OnMessage, OnClosed);
            return link;
        }

        private void OnClosed(ClientLink link)
        {
            lock (sync__)
            {
                links__.Remove(link);
            }
            Write("#{0} closed", link.Number);
        }

        private void OnMessage(ClientLink link, string text)
        {
            object request = codec__.decode(text);
            Trace(link, "<-", request == null ? "(undecodable)" : request.GetType().Name, text);
            // The parking lot service is asked before the switch's lock is taken (it may call Recall meanwhile).
            Destination destination = Ask(DestinationOf(request));
            Locked(() =>
            {
                object response;
                try
                {
                    response = Handle(link, request, destination);
                }
                catch (Fault fault)
                {
                    pending__.Clear();
                    notes__.Clear();
                    response = fault.Reply;
                }
                pending__.Insert(0, Encode(link, response));
            });
        }

        private object Handle(ClientLink link, object request, Destination destination)
        {
            if (request == null)
            {
                throw Fault.Op(OperationErrors.generic, "not a CSTA message the server knows");
            }
            if (request is StartApplicationSession)
            {
                return StartSession(link, (StartApplicationSession)request);
            }
            if (request is ResetApplicationSessionTimer)
            {
                return ResetSession((ResetApplicationSessionTimer)request);
            }
            if (request is StopApplicationSession)
            {
                return StopSession(link, (StopApplicationSession)request);
            }
            if (link.Session == null)
            {
                throw Fault.Op(OperationErrors.generic, "no application session: send StartApplicationSession first");
            }
            switch (request)
            {
                case MonitorStart r:
                    return MonitorStart(link, r);
                case MonitorStop r:
                    return new MonitorStopResponse { Response = link.RemoveMonitor(dialect__.RequestDevice(r.MonitorCrossRefID)) > 0 ? string.Empty : "no monitor " + r.MonitorCrossRefID };
                case RegisterTerminalDN r:
                    return RegisterDNs(link, r);
                case SystemQuery _:
                    return new SystemQueryResponse { PBXType = Dialect.PbxTypeOf(settings__), PBXIPAddress = settings__.PbxIPAddress ?? string.Empty };
                case QueryReasonCode r:
                    return ReasonCodes(r);
                case GetAgentState r:
                    return AgentStateOf(r);
                case SetAgentState r:
                    return SetAgent(link, r);
                case MakeCall r:
                    return MakeCall(r, destination);
                case AnswerCall r:
                    return AnswerCall(r);
                case HoldCall r:
                    return HoldCall(r);
                case RetrieveCall r:
                    return RetrieveCall(r);
                case ClearConnection r:
                    return ClearConnection(r);
                case ConsultationCall r:
                    return ConsultationCall(r, destination);
                case TransferCall r:
                    return TransferCall(r);
                case ConferenceCall r:
                    return ConferenceCall(r);
                case ReconnectCall r:
                    return ReconnectCall(r);
                case AlternateCall r:
                    return AlternateCall(r);
                case SingleStepTransferCall r:
                    return SingleStepTransferCall(r, destination);
                case GenerateDigits r:
                    return GenerateDigits(r);
                case ParkCall r:
                    return ParkCall(r, destination);
                default:
                    throw Fault.Op(OperationErrors.unsupportedfeature, request.GetType().Name + " is not supported by the stand-in");
            }
        }

        // ---- sessions ----

        private object StartSession(ClientLink link, StartApplicationSession r)
        {
            string id = r.ApplicationSpecificInfo == null ? null : (r.ApplicationSpecificInfo.SessionID ?? string.Empty).Trim();
            Session session;
            if (!string.IsNullOrEmpty(id))
            {
                session = FindSession(id);
                if (session == null)
                {
                    return new StartApplicationSessionNegResponse { ErrorCode = new SessionErrorCode { definedError = SessionErrorCodes.sessionidunknownExpired } };
                }
            }
            else
            {
                session = new Session { Id = string.Format("S{0}{1:x4}", ++nextSession__, random__.Next(0x10000)) };
                sessions__[session.Id] = session;
            }
            session.Renew(r.RequestedSessionDuration);
            link.Session = session;
            return new StartApplicationSessionPosResponse { SessionID = session.Id };
        }

        private object ResetSession(ResetApplicationSessionTimer r)
        {
            Session session = FindSession(r.SessionID);
            if (session == null)
            {
                return new ResetApplicationSessionTimerNegResponse { ErrorCode = new SessionErrorCode { definedError = SessionErrorCodes.sessionidunknownExpired } };
            }
            session.Renew(r.RequestedSessionDuration);
            return new ResetApplicationSessionTimerPosResponse();
        }

        private object StopSession(ClientLink link, StopApplicationSession r)
        {
            Session session = FindSession(r.SessionID);
            if (session == null)
            {
                return new StopApplicationSessionNegResponse { ErrorCode = new SessionErrorCode { definedError = SessionErrorCodes.sessionidunknownExpired } };
            }
            sessions__.Remove(session.Id);
            foreach (ClientLink l in links__.Where(l => l.Session == session))
            {
                l.Session = null;
                l.ClearMonitors();
            }
            return new StopApplicationSessionPosResponse();
        }

        /// <summary>The live session of that id; an expired one is forgotten.</summary>
        private Session FindSession(string id)
        {
            Session session;
            if (id == null || !sessions__.TryGetValue(id.Trim(), out session))
            {
                return null;
            }
            if (session.Expires < DateTime.UtcNow)
            {
                sessions__.Remove(session.Id);
                return null;
            }
            return session;
        }

        // ---- monitors and queries ----

        private object MonitorStart(ClientLink link, MonitorStart r)
        {
            string device = dialect__.RequestDevice(r.MonitorObject == null || r.MonitorObject.DeviceObject == null ? null : r.MonitorObject.DeviceObject.Value);
            if (device.Length == 0)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "MonitorStart names no device");
            }
            registered__.Add(device);
            string crossRef = "M" + (++nextCrossRef__);
            link.AddMonitor(crossRef, device);
            return new MonitorStartResponse { MonitorCrossRefID = crossRef, Response = string.Empty };
        }

        private object RegisterDNs(ClientLink link, RegisterTerminalDN r)
        {
            string crossRef = (r.TerminalId ?? string.Empty).Trim();
            if (!link.HasMonitor(crossRef))
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "unknown TerminalId '" + r.TerminalId + "'");
            }
            List<DNResponse> result = new List<DNResponse>();
            foreach (DN dn in r.MonitorDNList ?? new List<DN>())
            {
                string device = dialect__.RequestDevice(dn == null ? null : dn.Extension);
                if (device.Length == 0)
                {
                    result.Add(new DNResponse { Extension = string.Empty, status = "FAILED" });
                    continue;
                }
                registered__.Add(device);
                link.AddDn(crossRef, device);
                result.Add(new DNResponse { Extension = dn.Extension, status = "SUCCESS" });
            }
            return new RegisterTerminalDNResponse { MonitoredDNList = result };
        }

        private object ReasonCodes(QueryReasonCode r)
        {
            List<ReasonCode> codes;
            settings__.ReasonCodes.TryGetValue(r.ReasonType, out codes);
            return new QueryReasonCodeResponse
            {
                ReasonType = r.ReasonType,
                ReasonCodes = new ReasonCodeList { ReasonCodeItems = (codes ?? new List<ReasonCode>()).Select(c => new ReasonCode { Code = c.Code, Info = c.Info }).ToList() }
            };
        }

        // ---- agents ----

        private object AgentStateOf(GetAgentState r)
        {
            string device = dialect__.RequestDevice(r.Device);
            if (device.Length == 0)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "GetAgentState names no device");
            }
            Agent agent;
            agents__.TryGetValue(device, out agent);
            AgentStateEntry entry = new AgentStateEntry
            {
                AgentID = agent == null || agent.State == AgentState.logout ? string.Empty : agent.AgentId,
                AgentInfo = new AgentInfo { AgentInfoItem = new AgentInfoItem { AgentState = agent == null ? AgentState.logout : agent.State } }
            };
            return new GetAgentStateResponse { agentStateList = new List<AgentStateEntry> { entry } };
        }

        private object SetAgent(ClientLink link, SetAgentState r)
        {
            string device = dialect__.RequestDevice(r.Device);
            if (device.Length == 0)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "SetAgentState names no device");
            }
            AgentState? reported = dialect__.Reported(r.RequestedAgentState);
            if (reported == null)
            {
                throw Fault.Op(OperationErrors.unsupportedoption, "agent state " + r.RequestedAgentState + " is not supported");
            }
            Agent agent;
            if (!agents__.TryGetValue(device, out agent))
            {
                agent = new Agent();
                agents__[device] = agent;
            }
            string agentId = (r.AgentID ?? string.Empty).Trim();
            if (reported == AgentState.login)
            {
                if (agentId.Length == 0)
                {
                    throw Fault.Op(OperationErrors.invalidparametervalue, "login needs an AgentID");
                }
                if (agent.State != AgentState.logout && agent.AgentId != agentId)
                {
                    throw Fault.State("agent " + agent.AgentId + " is logged in at " + device);
                }
                agent.AgentId = agentId;
            }
            else if (agent.State == AgentState.logout)
            {
                throw Fault.State("no agent is logged in at " + device);
            }
            agent.State = reported.Value;
            object evt = dialect__.AgentEvent(agent.State, agent.AgentId, r.ReasonCode ?? string.Empty);
            foreach (ClientLink l in links__.Where(l => l == link || l.Monitors(device)))
            {
                Send(l, evt);
            }
            return new SetAgentStateResponse();
        }

        // ---- sending ----

        /// <summary>Runs work under the lock, then sends what it queued and tells the parking lot service.</summary>
        private T Locked<T>(Func<T> work)
        {
            T result;
            lock (sync__)
            {
                try
                {
                    result = work();
                }
                finally
                {
                    foreach (Outgoing o in pending__)
                    {
                        Trace(o.Link, "->", o.Type, o.Xml);
                        o.Link.Enqueue(o.Xml);
                    }
                    pending__.Clear();
                    notes__.ForEach(noteQueue__.Enqueue);
                    notes__.Clear();
                }
            }
            RunNotes();
            return result;
        }

        /// <summary>Runs the queued parking lot calls in order; a thread that finds another one running leaves them to it.</summary>
        private void RunNotes()
        {
            while (Monitor.TryEnter(noteRunner__))
            {
                try
                {
                    while (true)
                    {
                        Action note;
                        lock (sync__)
                        {
                            if (noteQueue__.Count == 0)
                            {
                                break;
                            }
                            note = noteQueue__.Dequeue();
                        }
                        try
                        {
                            note();
                        }
                        catch (Exception e)
                        {
                            Write("parking lot service failed: {0}", e.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(noteRunner__);
                }
                lock (sync__)
                {
                    if (noteQueue__.Count == 0)
                    {
                        return;
                    }
                }
            }
        }

        private void Locked(Action work)
        {
            Locked<int>(() =>
            {
                work();
                return 0;
            });
        }

        /// <summary>Queues the event built for device's view to every link that monitors device.</summary>
        private void Emit(string device, Func<View, object> build)
        {
            foreach (ClientLink link in links__.Where(l => !l.IsClosed && l.Monitors(device)))
            {
                Send(link, build(new View(dialect__, device, link, Name)));
            }
        }

        private void Send(ClientLink link, object message)
        {
            if (message != null)
            {
                pending__.Add(Encode(link, message));
            }
        }

        private Outgoing Encode(ClientLink link, object message)
        {
            return new Outgoing { Link = link, Type = message.GetType().Name, Xml = codec__.Serialize(message, string.Empty, string.Empty) };
        }

        private string Name(string device)
        {
            string name;
            return device != null && names__.TryGetValue(device, out name) ? name : null;
        }

        private void Trace(ClientLink link, string direction, string type, string xml)
        {
            string mode = (settings__.Trace ?? string.Empty).ToLowerInvariant();
            if (mode == "xml")
            {
                Write("#{0} {1} {2}", link.Number, direction, xml);
            }
            else if (mode != "none")
            {
                Write("#{0} {1} {2}", link.Number, direction, type);
            }
        }

        private void Write(string format, params object[] args)
        {
            TextWriter log = Log;
            if (log != null)
            {
                log.WriteLine("{0:HH:mm:ss.fff} csta: {1}", DateTime.Now, string.Format(format, args));
            }
        }

        private struct Outgoing
        {
            public ClientLink Link;
            public string Type;
            public string Xml;
        }

        /// <summary>An error reply: the request is refused with CSTAErrorCode.</summary>
        private sealed class Fault : Exception
        {
            private Fault(CSTAErrorCode reply) : base(reply.PrivateErrorCode)
            {
                Reply = reply;
            }

            public CSTAErrorCode Reply { get; private set; }

            public static Fault Op(OperationErrors error, string text)
            {
                return new Fault(new CSTAErrorCode { Operation = error, PrivateErrorCode = text });
            }

            public static Fault Busy(string text)
            {
                return new Fault(new CSTAErrorCode { SystemResourceAvailibility = SystemResourceAvailabilityErrors.busy, PrivateErrorCode = text });
            }

            public static Fault State(string text)
            {
                return new Fault(new CSTAErrorCode { StateIncompatibility = StateIncompatibilityErrors.objectstate, PrivateErrorCode = text });
            }
        }
    }
}
