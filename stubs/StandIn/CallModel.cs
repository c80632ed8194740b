// Stand-in for the CTI server and its PBX (a server that can't be had): its call model (calls, connections, sessions, agents).

using System;
using System.Collections.Generic;
using System.Linq;
using Renrodor_CSTA2OAI;

namespace StandIn
{
    /// <summary>State of one connection (a device on a call); Null only appears in events.</summary>
    public enum PartyState
    {
        Null,
        Initiated,
        Alerting,
        Connected,
        Held
    }

    internal enum DeviceKind
    {
        Extension,
        Outside,
        Park
    }

    /// <summary>
    /// A connection. Its Id is the call id the client sees: every connection has its own, so two lines of one
    /// client never share a call id (the client keys its call list by call id).
    /// </summary>
    internal sealed class Leg
    {
        public string Id;
        public string Device;
        public DeviceKind Kind;
        public PartyState State;
        public Call Call;
        /// <summary>The consulting device's connection of a consultation call: its events carry the consult cause.</summary>
        public bool Consult;
        /// <summary>A park connection that the parking lot service knows (OnParked / OnUnparked).</summary>
        public bool ServicePark;
        /// <summary>A park connection whose call a consultation picked up: it stays until the consultation is transferred or conferenced, and holds the call again when the consultation is cancelled.</summary>
        public bool Picked;

        /// <summary>parked, ringback, busy, alerting, connected or held.</summary>
        public string StateText
        {
            get
            {
                if (Kind == DeviceKind.Park)
                {
                    return "parked";
                }
                if (Call.Failed)
                {
                    return "busy";
                }
                if (State == PartyState.Connected && !Call.Answered)
                {
                    return "ringback";
                }
                return State.ToString().ToLowerInvariant();
            }
        }

        public override string ToString()
        {
            return Id + " " + Device + " " + StateText;
        }
    }

    internal sealed class Call
    {
        public int Number;
        public readonly List<Leg> Legs = new List<Leg>();
        /// <summary>The devices the events show as calling and called.</summary>
        public string Calling;
        public string Called;
        /// <summary>Some party answered; until then the calling side hears ringback.</summary>
        public bool Answered;
        /// <summary>The called number was busy: the calling side hears busy until it clears.</summary>
        public bool Failed;
        /// <summary>The device that single-step transferred the call (the ringing side's last redirection), or null.</summary>
        public string Redirecting;

        public IEnumerable<Leg> Others(Leg leg)
        {
            return Legs.Where(l => l != leg);
        }

        public override string ToString()
        {
            return string.Format("#{0} {1}->{2} {{{3}}}", Number, Calling, Called, string.Join(", ", Legs.Select(l => l.ToString())));
        }
    }

    internal sealed class Session
    {
        public string Id;
        public int Duration;
        public DateTime Expires;

        public void Renew(int duration)
        {
            Duration = duration > 0 ? duration : 180;
            Expires = DateTime.UtcNow.AddSeconds(Duration);
        }
    }

    internal sealed class Agent
    {
        public string AgentId;
        /// <summary>Reported (lower-case) state.</summary>
        public AgentState State = AgentState.logout;
    }

    /// <summary>
    /// Who an event is built for: the device whose connection it reports (Self) on one client link. The other
    /// devices that link monitors are masked in the identifiers, because the client matches identifiers against
    /// its line buttons before it looks at the connection and would otherwise update the wrong line.
    /// </summary>
    internal sealed class View
    {
        private readonly Dialect dialect__;
        private readonly ClientLink link__;
        private readonly Func<string, string> names__;

        public View(Dialect dialect, string self, ClientLink link, Func<string, string> names)
        {
            dialect__ = dialect;
            Self = self;
            link__ = link;
            names__ = names;
        }

        public string Self { get; private set; }

        public Dialect Dialect
        {
            get { return dialect__; }
        }

        /// <summary>Another line of the same client.</summary>
        public bool Hides(string device)
        {
            return device != Self && link__ != null && link__.Monitors(device);
        }

        public DeviceIdentifier Id(string device)
        {
            if (string.IsNullOrEmpty(device))
            {
                return null;
            }
            return new DeviceIdentifier { Identifier = dialect__.Identifier(device, names__(device), Hides(device)) };
        }

        public ConnectionID Conn(Leg leg)
        {
            return leg == null ? null : new ConnectionID { CallID = leg.Id, DeviceID = dialect__.ConnectionDevice(leg.Device, link__ == null ? null : link__.MonitorOf(leg.Device)) };
        }
    }
}
