// Stand-in for the CTI server and its PBX (a server that can't be had): how its events are spelled and built for one PBX dialect.

using System;
using System.Collections.Generic;
using System.Linq;
using Renrodor_CSTA2OAI;

namespace StandIn
{
    /// <summary>Why an event happened, independent of how a dialect spells it.</summary>
    public enum CauseKind
    {
        None,
        /// <summary>The connection was held for a consultation call (generic: soft hold).</summary>
        ConsultHold,
        /// <summary>The new call of a consultation (generic: marks the call as consult).</summary>
        ConsultCall,
        Busy,
        /// <summary>The call left this device by a single-step transfer.</summary>
        Transferred
    }

    /// <summary>
    /// Spellings of one PBX dialect and every event the switch sends. The generic dialect ("CSTA") uses "id;name"
    /// identifiers and ECMA spellings. Unify, UnifyOSV, Unify4K and NEC override what their adapters in src parse
    /// and test: the device formats, and for each event the enum spellings its handler there tests (an adapter
    /// that inherits the generic handler of an event tests the generic spellings in it).
    /// </summary>
    public class Dialect
    {
        private static readonly Dialect[] all__ = { new Dialect(), new UnifyDialect(), new UnifyOsvDialect(), new Unify4KDialect(), new NecDialect() };

        /// <summary>
        /// The dialect of a setting value (CSTA, Unify, UnifyOSV, Unify4K or NEC, as TorneLio's Integration
        /// setting names them; "generic" too) or of a SystemQueryResponse.PBXType ("Unify CSTA", "Unify OSV CSTA",
        /// "Unify HiPath 4K CSTA", "NEC OAI"), any case; null or empty is the generic one. Unknown: ArgumentException.
        /// </summary>
        public static Dialect For(string name)
        {
            Dialect dialect = Find(name);
            if (dialect == null)
            {
                throw new ArgumentException(string.Format("unknown dialect '{0}' (CSTA, Unify, UnifyOSV, Unify4K or NEC)", name));
            }
            return dialect;
        }

        /// <summary>The dialect the settings choose: Dialect when set, else the one PbxType names (generic for another PbxType).</summary>
        public static Dialect Of(StandInSettings settings)
        {
            if (!string.IsNullOrWhiteSpace(settings.Dialect))
            {
                return For(settings.Dialect);
            }
            return Find(settings.PbxType) ?? all__[0];
        }

        /// <summary>SystemQueryResponse.PBXType: PbxType when set, else the chosen dialect's own.</summary>
        public static string PbxTypeOf(StandInSettings settings)
        {
            return string.IsNullOrEmpty(settings.PbxType) ? Of(settings).PbxType : settings.PbxType;
        }

        /// <summary>The value of "--dialect NAME" or "--dialect=NAME" among StandIn.exe's arguments, or null.</summary>
        public static string FromArguments(string[] args)
        {
            string value = null;
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (args[i] == "--dialect" && i + 1 < args.Length)
                {
                    value = args[++i];
                }
                else if (args[i].StartsWith("--dialect=", StringComparison.Ordinal))
                {
                    value = args[i].Substring("--dialect=".Length);
                }
            }
            if (value != null)
            {
                For(value);
            }
            return value;
        }

        private static Dialect Find(string name)
        {
            string key = (name ?? string.Empty).Trim();
            if (key.Length == 0 || key.Equals("generic", StringComparison.OrdinalIgnoreCase))
            {
                return all__[0];
            }
            return all__.FirstOrDefault(d => key.Equals(d.Name, StringComparison.OrdinalIgnoreCase) ||
                                             (d.PbxType.Length > 0 && key.Equals(d.PbxType, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The setting value (TorneLio's Integration value for the matching adapter).</summary>
        public virtual string Name
        {
            get { return "CSTA"; }
        }

        /// <summary>What SystemQueryResponse.PBXType says; the client swaps its CSTA interface on it.</summary>
        public virtual string PbxType
        {
            get { return string.Empty; }
        }

        /// <summary>A connection state as the client's handler of events of type evt tests it.</summary>
        public virtual ConnectionState State(PartyState state, Type evt)
        {
            switch (state)
            {
                case PartyState.Initiated:
                    return ConnectionState.Initiated;
                case PartyState.Alerting:
                    return ConnectionState.Alerting;
                case PartyState.Connected:
                    return ConnectionState.Connected;
                case PartyState.Held:
                    return ConnectionState.Held;
                default:
                    return ConnectionState.Null;
            }
        }

        /// <summary>A cause as the client's handler of events of type evt tests it; null: none sent.</summary>
        public virtual EventCause? Cause(CauseKind cause, Type evt)
        {
            switch (cause)
            {
                case CauseKind.ConsultHold:
                    return EventCause.ConsultationCall;
                case CauseKind.ConsultCall:
                    return EventCause.TransferEvent;
                case CauseKind.Busy:
                    return EventCause.Busy;
                default:
                    return null;
            }
        }

        /// <summary>
        /// "id" or "id;name". A masked device (another line of the receiving client) keeps its number only in the
        /// display part, ";name;id", so the client shows it but matches no line button with it.
        /// </summary>
        public virtual string Identifier(string device, string name, bool masked)
        {
            if (masked)
            {
                return ";" + (name ?? string.Empty) + ";" + device;
            }
            return string.IsNullOrEmpty(name) ? device : device + ";" + name;
        }

        /// <summary>How the client's handler of events of type evt tests a redirection.</summary>
        public virtual RedirectionDeviceIDType Redirection(Type evt)
        {
            return RedirectionDeviceIDType.RedirectionServiceInitiation;
        }

        /// <summary>The device of a ConnectionID the switch sends; main is the client's monitored device whose line it is (null: none).</summary>
        public virtual string ConnectionDevice(string device, string main)
        {
            return device;
        }

        /// <summary>The device named by a request (a ConnectionID.DeviceID or DeviceObject.Value).</summary>
        public virtual string RequestDevice(string value)
        {
            return (value ?? string.Empty).Trim();
        }

        // ---- the events ----

        internal virtual object ServiceInitiated(View v, Leg leg, CauseKind cause)
        {
            return new ServiceInitiatedEvent { InitiatedConnection = v.Conn(leg), InitiatedDevice = v.Id(leg.Device), LocalConnectionInfo = State(PartyState.Initiated, typeof(ServiceInitiatedEvent)), Cause = Cause(cause, typeof(ServiceInitiatedEvent)) };
        }

        internal virtual object Originated(View v, Leg leg, CauseKind cause)
        {
            return new OriginatedEvent
            {
                OriginatedConnection = v.Conn(leg),
                CallingDevice = v.Id(leg.Call.Calling),
                OriginatingDevice = v.Id(leg.Device),
                CalledDevice = v.Id(leg.Call.Called),
                LocalConnectionInfo = State(PartyState.Connected, typeof(OriginatedEvent)),
                Cause = Cause(cause, typeof(OriginatedEvent))
            };
        }

        /// <summary>local is the viewer's connection; alerting the ringing one (the same for the rung device).</summary>
        internal virtual object Delivered(View v, Leg local, Leg alerting, CauseKind cause)
        {
            return new DeliveredEvent
            {
                Connection = v.Conn(local),
                AlertingDevice = v.Id(Unless(v, alerting.Device, local.Call.Called)),
                CallingDevice = v.Id(local.Call.Calling),
                CalledDevice = v.Id(local.Call.Called),
                LastRedirectionDevice = local == alerting && local.Call.Redirecting != null
                    ? new RedirectionDevice { RedirectionType = Redirection(typeof(DeliveredEvent)), NumberDialed = local.Call.Redirecting }
                    : null,
                LocalConnectionInfo = State(local.State, typeof(DeliveredEvent)),
                Cause = Cause(cause, typeof(DeliveredEvent))
            };
        }

        internal virtual object Established(View v, Leg local, Leg answering, CauseKind cause)
        {
            return new EstablishedEvent
            {
                EstablishedConnection = v.Conn(local),
                AnsweringDevice = v.Id(Unless(v, answering.Device, local.Call.Called)),
                CallingDevice = v.Id(local.Call.Calling),
                CalledDevice = v.Id(local.Call.Called),
                LocalConnectionInfo = State(PartyState.Connected, typeof(EstablishedEvent)),
                Cause = Cause(cause, typeof(EstablishedEvent))
            };
        }

        /// <summary>Caller, called and the call's state, for a call whose parties changed (after a transfer).</summary>
        internal virtual object CallInformation(View v, Leg local)
        {
            return new CallInformationEvent
            {
                Connection = v.Conn(local),
                CallingDevice = v.Id(local.Call.Calling),
                CalledDevice = v.Id(local.Call.Called),
                LocalConnectionInfo = State(local.State, typeof(CallInformationEvent))
            };
        }

        internal virtual object Failed(View v, Leg local, string failingDevice, CauseKind cause)
        {
            return new FailedEvent
            {
                FailedConnection = v.Conn(local),
                FailingDevice = v.Id(failingDevice),
                CallingDevice = v.Id(local.Call.Calling),
                CalledDevice = v.Id(local.Call.Called),
                LocalConnectionInfo = State(PartyState.Connected, typeof(FailedEvent)),
                Cause = Cause(cause, typeof(FailedEvent))
            };
        }

        /// <summary>Sent to the device a single-step transfer took the call from, before its connection clears (null: nothing).</summary>
        internal virtual object SingleStepTransferred(View v, Leg leg, string to)
        {
            return null;
        }

        internal virtual object Held(View v, Leg leg, CauseKind cause)
        {
            return new HeldEvent { HeldConnection = v.Conn(leg), HoldingDevice = v.Id(leg.Device), LocalConnectionInfo = State(PartyState.Held, typeof(HeldEvent)), Cause = Cause(cause, typeof(HeldEvent)) };
        }

        internal virtual object Retrieved(View v, Leg leg)
        {
            return new RetrievedEvent { RetrievedConnection = v.Conn(leg), RetrievingDevice = v.Id(leg.Device), LocalConnectionInfo = State(PartyState.Connected, typeof(RetrievedEvent)) };
        }

        /// <summary>leg was dropped because releasing hung up (leg's own device, or the far party of a two-party call).</summary>
        internal virtual object ConnectionCleared(View v, Leg leg, string releasing)
        {
            return new ConnectionClearedEvent { DroppedConnection = v.Conn(leg), ReleasingDevice = v.Id(releasing), LocalConnectionInfo = State(PartyState.Null, typeof(ConnectionClearedEvent)) };
        }

        /// <summary>
        /// primary and secondary are the transferring device's old connections; the list names the connections
        /// left on the call (old connection omitted: they keep their call id), without the viewer's other lines.
        /// </summary>
        internal virtual object Transferred(View v, ConnectionID primary, ConnectionID secondary, IEnumerable<Leg> remaining, PartyState local)
        {
            return new TransferredEvent
            {
                PrimaryOldCall = primary,
                SecondaryOldCall = secondary,
                TransferredConnections = List(v, remaining),
                LocalConnectionInfo = State(local, typeof(TransferredEvent))
            };
        }

        internal virtual object Conferenced(View v, ConnectionID primary, ConnectionID secondary, string addedParty, string conferencingDevice, IEnumerable<Leg> remaining)
        {
            return new ConferencedEvent
            {
                PrimaryOldCall = primary,
                SecondaryOldCall = secondary,
                AddedParty = v.Id(addedParty),
                ConferencingDevice = v.Id(conferencingDevice),
                ConferenceConnections = List(v, remaining)
            };
        }

        internal virtual object DigitsGenerated(View v, Leg leg, string digits)
        {
            return new DigitsGeneratedEvent { Connection = v.Conn(leg), DigitGeneratedList = digits };
        }

        /// <summary>The agent event for a reported (lower-case) state, or null for none.</summary>
        internal virtual object AgentEvent(AgentState reported, string agentId, string reason)
        {
            switch (reported)
            {
                case AgentState.login:
                    return new AgentLoggedOnEvent { AgentID = agentId };
                case AgentState.logout:
                    return new AgentLoggedOffEvent { AgentID = agentId, Reason = reason };
                case AgentState.ready:
                    return new AgentReadyEvent { AgentID = agentId };
                case AgentState.notready:
                    return new AgentNotReadyEvent { AgentID = agentId, Reason = reason };
                case AgentState.auxWork:
                    return new AgentWorkEvent { AgentID = agentId, Reason = reason };
                case AgentState.afterCall:
                    return new AgentWorkingAfterCallEvent { AgentID = agentId, Reason = reason };
                case AgentState.busy:
                    return new AgentBusyEvent { AgentID = agentId, Reason = reason };
                default:
                    return null;
            }
        }

        /// <summary>The reported state for a requested one (SetAgentState spelling, either case).</summary>
        public virtual AgentState? Reported(AgentState requested)
        {
            switch (requested)
            {
                case AgentState.LOGIN:
                case AgentState.login:
                    return AgentState.login;
                case AgentState.LOGOUT:
                case AgentState.logout:
                    return AgentState.logout;
                case AgentState.READY:
                case AgentState.ready:
                    return AgentState.ready;
                case AgentState.NOT_READY:
                case AgentState.notready:
                    return AgentState.notready;
                case AgentState.WORK_NOT_READY:
                case AgentState.auxWork:
                    return AgentState.auxWork;
                case AgentState.WORK_READY:
                case AgentState.afterCall:
                    return AgentState.afterCall;
                case AgentState.BUSY:
                case AgentState.busy:
                    return AgentState.busy;
                default:
                    return null;
            }
        }

        // A masked device that is also the called one would show twice (the client shows an alerting or
        // answering device without a number as "Called"): it is left out.
        private static string Unless(View v, string device, string called)
        {
            return device == called && v.Hides(device) ? null : device;
        }

        private static ConnectionList List(View v, IEnumerable<Leg> legs)
        {
            return new ConnectionList
            {
                ConnectionListItem = legs.Where(l => !v.Hides(l.Device)).Select(l => new ConnectionListItem { NewConnection = v.Conn(l) }).ToList()
            };
        }
    }
    /// <summary>
    /// Unify (RenrodorUnifyCSTA): devices "N&lt;ext/main&gt;" in connections and "N&lt;id&gt;name" in identifiers, requests
    /// name devices the same way. Its own Delivered, Failed, Held and ConnectionCleared handlers test the lower-case
    /// spellings (null_, alerting, consult, destBusy, transferred, unknown); its other handlers are the generic ones.
    /// After a single-step transfer it reads a FailedEvent with cause transferred as the transfer's success.
    /// </summary>
    public class UnifyDialect : Dialect
    {
        public override string Name
        {
            get { return "Unify"; }
        }

        public override string PbxType
        {
            get { return "Unify CSTA"; }
        }

        /// <summary>Whether the adapter's handler of events of type evt is its own one (lower-case spellings).</summary>
        protected virtual bool Own(Type evt)
        {
            return evt == typeof(DeliveredEvent) || evt == typeof(FailedEvent) || evt == typeof(HeldEvent) || evt == typeof(ConnectionClearedEvent);
        }

        public override ConnectionState State(PartyState state, Type evt)
        {
            if (!Own(evt))
            {
                return base.State(state, evt);
            }
            switch (state)
            {
                case PartyState.Initiated:
                    return ConnectionState.initiated;
                case PartyState.Alerting:
                    return ConnectionState.alerting;
                case PartyState.Connected:
                    return ConnectionState.connected;
                case PartyState.Held:
                    return ConnectionState.held;
                default:
                    return ConnectionState.null_;
            }
        }

        public override EventCause? Cause(CauseKind cause, Type evt)
        {
            if (!Own(evt))
            {
                return base.Cause(cause, evt);
            }
            switch (cause)
            {
                case CauseKind.ConsultHold:
                case CauseKind.ConsultCall:
                    return EventCause.consult;
                case CauseKind.Busy:
                    return EventCause.destBusy;
                case CauseKind.Transferred:
                    return EventCause.transferred;
                default:
                    return null;
            }
        }

        public override RedirectionDeviceIDType Redirection(Type evt)
        {
            return Own(evt) ? RedirectionDeviceIDType.unknown : base.Redirection(evt);
        }

        /// <summary>"N&lt;id&gt;name"; a masked device "N&lt;&gt;name;displayNumber=id" (no id, the number shown).</summary>
        public override string Identifier(string device, string name, bool masked)
        {
            if (masked)
            {
                return "N<>" + (name ?? string.Empty) + ";displayNumber=" + device;
            }
            return "N<" + device + ">" + (name ?? string.Empty);
        }

        /// <summary>"N&lt;ext/main&gt;" for a line of a client's monitored device, else the plain number.</summary>
        public override string ConnectionDevice(string device, string main)
        {
            return string.IsNullOrEmpty(main) ? device : "N<" + device + "/" + main + ">";
        }

        /// <summary>"N&lt;ext/main&gt;", "N&lt;ext&gt;" or a plain number: the extension.</summary>
        public override string RequestDevice(string value)
        {
            string device = base.RequestDevice(value);
            int start = device.IndexOf("N<", StringComparison.Ordinal);
            if (start < 0)
            {
                return device;
            }
            device = device.Substring(start + 2);
            int end = device.IndexOfAny(new[] { '/', '>' });
            return (end < 0 ? device : device.Substring(0, end)).Trim();
        }

        internal override object SingleStepTransferred(View v, Leg leg, string to)
        {
            return new FailedEvent
            {
                FailedConnection = v.Conn(leg),
                FailingDevice = v.Id(to),
                CallingDevice = v.Id(leg.Call.Calling),
                CalledDevice = v.Id(to),
                LocalConnectionInfo = State(PartyState.Connected, typeof(FailedEvent)),
                Cause = Cause(CauseKind.Transferred, typeof(FailedEvent))
            };
        }
    }

    /// <summary>Unify OSV (RenrodorUnifyOSVCSTA): the Unify dialect under its own PBXType.</summary>
    public class UnifyOsvDialect : UnifyDialect
    {
        public override string Name
        {
            get { return "UnifyOSV"; }
        }

        public override string PbxType
        {
            get { return "Unify OSV CSTA"; }
        }
    }

    /// <summary>Unify HiPath 4K (RenrodorUnify4KCSTA): Unify, but its own ConnectionCleared handler tests the generic Null.</summary>
    public class Unify4KDialect : UnifyDialect
    {
        public override string Name
        {
            get { return "Unify4K"; }
        }

        public override string PbxType
        {
            get { return "Unify HiPath 4K CSTA"; }
        }

        protected override bool Own(Type evt)
        {
            return evt != typeof(ConnectionClearedEvent) && base.Own(evt);
        }
    }

    /// <summary>
    /// NEC OAI (RenrodorNECCSTA): generic devices and identifiers; its own Delivered and Offered handlers test
    /// aOfferedCall / aCallInitiated / aRemoteCallOut, its Delivered and Established handlers the cause
    /// etConsultCall, and its Delivered, Established, Offered and CallInformation handlers the redirection redirect.
    /// Held, Failed, Transferred and the rest are the generic handlers.
    /// </summary>
    public class NecDialect : Dialect
    {
        public override string Name
        {
            get { return "NEC"; }
        }

        public override string PbxType
        {
            get { return "NEC OAI"; }
        }

        public override ConnectionState State(PartyState state, Type evt)
        {
            if (evt == typeof(DeliveredEvent) || evt == typeof(OfferedEvent))
            {
                switch (state)
                {
                    case PartyState.Alerting:
                        return ConnectionState.aOfferedCall;
                    case PartyState.Initiated:
                        return ConnectionState.aCallInitiated;
                    case PartyState.Connected:
                        return ConnectionState.aRemoteCallOut;
                }
            }
            return base.State(state, evt);
        }

        public override EventCause? Cause(CauseKind cause, Type evt)
        {
            if (cause == CauseKind.ConsultCall && (evt == typeof(DeliveredEvent) || evt == typeof(EstablishedEvent)))
            {
                return EventCause.etConsultCall;
            }
            return base.Cause(cause, evt);
        }

        public override RedirectionDeviceIDType Redirection(Type evt)
        {
            return evt == typeof(DeliveredEvent) || evt == typeof(EstablishedEvent) || evt == typeof(OfferedEvent) || evt == typeof(CallInformationEvent)
                ? RedirectionDeviceIDType.redirect
                : base.Redirection(evt);
        }

        /// <summary>Its handler puts every listed connection on the conferencing line: only the viewer's own are listed.</summary>
        internal override object Conferenced(View v, ConnectionID primary, ConnectionID secondary, string addedParty, string conferencingDevice, IEnumerable<Leg> remaining)
        {
            return base.Conferenced(v, primary, secondary, addedParty, conferencingDevice, remaining.Where(l => l.Device == v.Self));
        }
    }
}
