// Stand-in for the CTI server and its PBX (a server that can't be had): how its events are spelled and built for one PBX dialect.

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
        Busy
    }

    /// <summary>
    /// Spellings of one PBX dialect and every event the switch sends. Only the generic dialect ("id;name"
    /// identifiers, ECMA spellings) exists; Unify, Unify OSV, Unify 4K and NEC would override the spelling
    /// members (and, where their adapters read other fields, the builders).
    /// </summary>
    public class Dialect
    {
        /// <summary>The dialect for a SystemQueryResponse.PBXType; generic for all of them now.</summary>
        public static Dialect For(string pbxType)
        {
            return new Dialect();
        }

        public virtual string Name
        {
            get { return "generic"; }
        }

        public virtual ConnectionState State(PartyState state)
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

        public virtual EventCause? Cause(CauseKind cause)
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

        /// <summary>The device of a ConnectionID the switch sends.</summary>
        public virtual string ConnectionDevice(string device)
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
            return new ServiceInitiatedEvent { InitiatedConnection = v.Conn(leg), InitiatedDevice = v.Id(leg.Device), LocalConnectionInfo = State(PartyState.Initiated), Cause = Cause(cause) };
        }

        internal virtual object Originated(View v, Leg leg, CauseKind cause)
        {
            return new OriginatedEvent
            {
                OriginatedConnection = v.Conn(leg),
                CallingDevice = v.Id(leg.Call.Calling),
                OriginatingDevice = v.Id(leg.Device),
                CalledDevice = v.Id(leg.Call.Called),
                LocalConnectionInfo = State(PartyState.Connected),
                Cause = Cause(cause)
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
                LocalConnectionInfo = State(local.State),
                Cause = Cause(cause)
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
                LocalConnectionInfo = State(PartyState.Connected),
                Cause = Cause(cause)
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
                LocalConnectionInfo = State(local.State)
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
                LocalConnectionInfo = State(PartyState.Connected),
                Cause = Cause(cause)
            };
        }

        internal virtual object Held(View v, Leg leg, CauseKind cause)
        {
            return new HeldEvent { HeldConnection = v.Conn(leg), HoldingDevice = v.Id(leg.Device), LocalConnectionInfo = State(PartyState.Held), Cause = Cause(cause) };
        }

        internal virtual object Retrieved(View v, Leg leg)
        {
            return new RetrievedEvent { RetrievedConnection = v.Conn(leg), RetrievingDevice = v.Id(leg.Device), LocalConnectionInfo = State(PartyState.Connected) };
        }

        /// <summary>leg was dropped because releasing hung up (leg's own device, or the far party of a two-party call).</summary>
        internal virtual object ConnectionCleared(View v, Leg leg, string releasing)
        {
            return new ConnectionClearedEvent { DroppedConnection = v.Conn(leg), ReleasingDevice = v.Id(releasing), LocalConnectionInfo = State(PartyState.Null) };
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
                LocalConnectionInfo = State(local)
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

        /// <summary>The agent event for a requested state (upper- or lower-case spelling), or null for none.</summary>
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
}
