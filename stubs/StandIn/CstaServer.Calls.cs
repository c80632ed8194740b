// Stand-in for the CTI server and its PBX (a server that can't be had): the switch's call model and call control.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renrodor_CSTA2OAI;

namespace StandIn
{
    public partial class CstaServer
    {
        /// <summary>A dialled number and what the parking lot service said about it (asked outside the lock).</summary>
        private struct Destination
        {
            public string Number;
            public bool IsPark;
            public string PickOf;
        }

        private enum Target
        {
            Extension,
            Outside,
            Busy,
            ServicePark,
            Parked
        }

        private readonly HashSet<string> registered__ = new HashSet<string>();
        private readonly Dictionary<string, Leg> legs__ = new Dictionary<string, Leg>();
        private readonly List<Call> calls__ = new List<Call>();
        // Park device -> the park connection holding the call there.
        private readonly Dictionary<string, Leg> parkedAt__ = new Dictionary<string, Leg>();
        private readonly HashSet<Timer> timers__ = new HashSet<Timer>();
        private int nextLeg__ = 1000;
        private int nextCall__;

        /// <summary>
        /// An outside number (or "number;name") calls the registered line to (or a park or pick address); returns
        /// where it rings. Throws when to is no registered line.
        /// </summary>
        public string IncomingCall(string from, string to)
        {
            from = (from ?? string.Empty).Trim();
            string name = null;
            int semi = from.IndexOf(';');
            if (semi >= 0)
            {
                name = from.Substring(semi + 1).Trim();
                from = from.Substring(0, semi).Trim();
            }
            Destination destination = Ask(to);
            return Locked(() =>
            {
                if (from.Length == 0 || from.Any(char.IsWhiteSpace))
                {
                    throw new ArgumentException("no calling number");
                }
                if (!string.IsNullOrEmpty(name))
                {
                    names__[from] = name;
                }
                Leg parked;
                Target target;
                try
                {
                    target = Resolve(destination, out parked);
                }
                catch (Fault fault)
                {
                    throw new InvalidOperationException(fault.Message);
                }
                if (destination.Number == from)
                {
                    throw new InvalidOperationException("a number cannot call itself");
                }
                if (target == Target.Outside || target == Target.Busy)
                {
                    throw new InvalidOperationException(destination.Number + " is no registered line (a line registers with MonitorStart or RegisterTerminalDN)");
                }
                Call call = NewCall(from, destination.Number);
                Leg caller = NewLeg(call, from, KindOf(from), PartyState.Connected);
                Originate(caller, CauseKind.None);
                Leg at = Connect(call, caller, destination, target, parked, CauseKind.None);
                return at == null ? "call " + caller.Id : "call " + at.Id + " at " + at.Device;
            });
        }

        /// <summary>number hangs up every call it is on; the count of connections it cleared.</summary>
        public int Hangup(string number)
        {
            number = (number ?? string.Empty).Trim();
            return Locked(() =>
            {
                List<Leg> mine = legs__.Values.Where(l => l.Device == number).ToList();
                foreach (Leg leg in mine.Where(l => legs__.ContainsKey(l.Id)))
                {
                    Drop(leg);
                    CheckCall(leg.Call, leg.Device);
                }
                return mine.Count;
            });
        }

        /// <summary>The calls, one line.</summary>
        public string Describe()
        {
            return Locked(() => calls__.Count + " call(s)" + (calls__.Count > 0 ? ": " : string.Empty) + string.Join(" ", calls__.Select(c => c.ToString())));
        }

        /// <summary>The states of device's connections ("1004 ringback", "1007 held" ...), comma-separated; empty when idle.</summary>
        public string DeviceState(string device)
        {
            return Locked(() => string.Join(",", legs__.Values.Where(l => l.Device == device).Select(l => l.Id + " " + l.StateText)));
        }

        /// <summary>Rings destination with the call parked at parkAddress; it leaves the park when destination answers.</summary>
        public bool Recall(string parkAddress, string destination)
        {
            ParkService service = Park as ParkService;
            string ringback = service == null ? null : service.RingbackAddressFor(parkAddress);
            return Locked(() =>
            {
                Leg park;
                string number = dialect__.RequestDevice(destination);
                if (parkAddress == null || !parkedAt__.TryGetValue(parkAddress.Trim(), out park) || number.Length == 0 ||
                    settings__.BusyNumbers.Contains(number) || parkedAt__.ContainsKey(number))
                {
                    return false;
                }
                Call call = park.Call;
                Leg party = call.Others(park).FirstOrDefault(l => l.Kind != DeviceKind.Park && l.State != PartyState.Alerting);
                if (party == null || party.Device == number)
                {
                    return false;
                }
                foreach (Leg old in call.Legs.Where(l => l.State == PartyState.Alerting).ToList())
                {
                    Drop(old);
                }
                call.Calling = party.Device;
                call.Called = string.IsNullOrEmpty(ringback) ? park.Device : ringback;
                Leg to = NewLeg(call, number, KindOf(number), PartyState.Alerting);
                Emit(to.Device, v => dialect__.Delivered(v, to, to, CauseKind.None));
                if (to.Kind == DeviceKind.Outside)
                {
                    ScheduleAnswer(to);
                }
                return true;
            });
        }

        // ---- requests ----

        private object MakeCall(MakeCall r, Destination destination)
        {
            string calling = dialect__.RequestDevice(r.CallingDevice == null ? null : r.CallingDevice.Value);
            if (!registered__.Contains(calling))
            {
                throw Fault.Op(OperationErrors.invalidcallinglocation, "'" + calling + "' is no registered line");
            }
            Leg parked;
            Target target = Resolve(destination, out parked);
            if (destination.Number == calling)
            {
                throw Fault.Op(OperationErrors.invaliddestination, "a line cannot call itself");
            }
            Call call = NewCall(calling, destination.Number);
            Leg caller = NewLeg(call, calling, DeviceKind.Extension, PartyState.Connected);
            Originate(caller, CauseKind.None);
            Connect(call, caller, destination, target, parked, CauseKind.None);
            return new MakeCallResponse { CallingDevice = ConnOf(caller) };
        }

        private object AnswerCall(AnswerCall r)
        {
            Leg leg = FindLeg(r.CallToBeAnswered, "CallToBeAnswered");
            if (leg.State != PartyState.Alerting)
            {
                throw Fault.State("call " + leg.Id + " is not ringing");
            }
            Answer(leg);
            return new AnswerCallResponse();
        }

        private object HoldCall(HoldCall r)
        {
            Leg leg = FindLeg(r.CallToBeHeld, "CallToBeHeld");
            if (!Talking(leg))
            {
                throw Fault.State("call " + leg.Id + " is not connected");
            }
            Hold(leg, CauseKind.None);
            return new HoldCallResponse();
        }

        private object RetrieveCall(RetrieveCall r)
        {
            Leg leg = FindLeg(r.CallToBeRetrieved, "CallToBeRetrieved");
            if (leg.State != PartyState.Held)
            {
                throw Fault.State("call " + leg.Id + " is not held");
            }
            Retrieve(leg);
            return new RetrieveCallResponse();
        }

        private object ClearConnection(ClearConnection r)
        {
            Leg leg = FindLeg(r.ConnectionToBeCleared, "ConnectionToBeCleared");
            Drop(leg);
            CheckCall(leg.Call, leg.Device);
            return new ClearConnectionResponse();
        }

        private object ConsultationCall(ConsultationCall r, Destination destination)
        {
            Leg existing = FindLeg(r.ExistingCall, "ExistingCall");
            if (!Talking(existing) && !(existing.State == PartyState.Held && existing.Call.Answered))
            {
                throw Fault.State("call " + existing.Id + " is not connected");
            }
            Leg parked;
            Target target = Resolve(destination, out parked);
            if (destination.Number == existing.Device || existing.Call.Legs.Any(l => l.Device == destination.Number))
            {
                throw Fault.Op(OperationErrors.invaliddestination, destination.Number + " is already on the call");
            }
            if (existing.State == PartyState.Connected)
            {
                Hold(existing, CauseKind.ConsultHold);
            }
            Call call = NewCall(existing.Device, destination.Number);
            Leg consult = NewLeg(call, existing.Device, DeviceKind.Extension, PartyState.Connected);
            consult.Consult = true;
            Originate(consult, CauseKind.ConsultCall);
            Connect(call, consult, destination, target, parked, CauseKind.ConsultCall);
            return new ConsultationCallResponse { InitiatedCall = ConnOf(consult) };
        }

        /// <summary>The far parties of the active (consultation) and the held call are joined; the device leaves.</summary>
        private object TransferCall(TransferCall r)
        {
            Leg active = FindLeg(r.ActiveCall, "ActiveCall");
            Leg held = FindLeg(r.HeldCall, "HeldCall");
            CheckPair(active, held);
            Call keep = held.Call;
            Call gone = active.Call;
            string stay = keep.Others(held).Select(l => l.Device).FirstOrDefault();
            Join(keep, gone, active, held);
            keep.Calling = stay;
            keep.Called = gone.Called;
            keep.Answered = gone.Answered;
            ConnectionID primary = ConnOf(held);
            ConnectionID secondary = ConnOf(active);
            List<Leg> remaining = keep.Legs.ToList();
            Emit(active.Device, v => dialect__.Transferred(v, primary, secondary, remaining, PartyState.Null));
            foreach (Leg leg in remaining.Where(l => l.Kind != DeviceKind.Park))
            {
                Emit(leg.Device, v => dialect__.Transferred(v, primary, secondary, remaining, leg.State));
                Emit(leg.Device, v => dialect__.CallInformation(v, leg));
            }
            CheckCall(keep);
            return new TransferCallResponse { TransferredCall = ConnOf(remaining.FirstOrDefault()) };
        }

        /// <summary>The far parties of both calls and the device end on one call; the device gets a new connection.</summary>
        private object ConferenceCall(ConferenceCall r)
        {
            Leg active = FindLeg(r.ActiveCall, "ActiveCall");
            Leg held = FindLeg(r.HeldCall, "HeldCall");
            CheckPair(active, held);
            Call keep = held.Call;
            Call gone = active.Call;
            string added = gone.Others(active).Select(l => l.Device).FirstOrDefault();
            Join(keep, gone, active, held);
            Leg conference = NewLeg(keep, held.Device, DeviceKind.Extension, PartyState.Connected);
            keep.Answered = true;
            ConnectionID primary = ConnOf(held);
            ConnectionID secondary = ConnOf(active);
            List<Leg> remaining = keep.Legs.ToList();
            Emit(conference.Device, v => dialect__.Conferenced(v, primary, secondary, added, conference.Device, remaining));
            foreach (Leg leg in remaining.Where(l => l != conference && l.Kind != DeviceKind.Park))
            {
                Emit(leg.Device, v => dialect__.Conferenced(v, primary, secondary, added, conference.Device, remaining));
            }
            return new ConferenceCallResponse { ConferenceCall = ConnOf(conference) };
        }

        /// <summary>The active call is cleared and the held one retrieved.</summary>
        private object ReconnectCall(ReconnectCall r)
        {
            Leg active = FindLeg(r.ActiveCall, "ActiveCall");
            Leg held = FindLeg(r.HeldCall, "HeldCall");
            if (active.Device != held.Device || active.Call == held.Call)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "active and held call must be two calls of one device");
            }
            if (held.State != PartyState.Held && held.State != PartyState.Connected)
            {
                throw Fault.State("call " + held.Id + " is not held");
            }
            Drop(active);
            CheckCall(active.Call, active.Device);
            if (held.State == PartyState.Held && legs__.ContainsKey(held.Id))
            {
                Retrieve(held);
            }
            return new ReconnectCallResponse();
        }

        /// <summary>Of the two calls, the held one is retrieved and the other held (given up when it was never answered).</summary>
        private object AlternateCall(AlternateCall r)
        {
            Leg active = FindLeg(r.ActiveCall, "ActiveCall");
            Leg held = FindLeg(r.HeldCall, "HeldCall");
            if (active.Device != held.Device || active.Call == held.Call)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "active and held call must be two calls of one device");
            }
            Leg toHold = held.State == PartyState.Held ? active : held;
            Leg toTake = held.State == PartyState.Held ? held : active;
            if (toTake.State != PartyState.Held || toHold.State == PartyState.Held || toHold.State == PartyState.Alerting)
            {
                throw Fault.State("one call must be held and the other connected");
            }
            if (Talking(toHold))
            {
                Hold(toHold, toHold.Consult || toTake.Consult ? CauseKind.ConsultHold : CauseKind.None);
            }
            else
            {
                Drop(toHold);
                CheckCall(toHold.Call, toHold.Device);
            }
            Retrieve(toTake);
            return new AlternateCallResponse();
        }

        private object SingleStepTransferCall(SingleStepTransferCall r, Destination destination)
        {
            Leg leg = FindLeg(r.ActiveCall, "ActiveCall");
            Call call = leg.Call;
            if (!call.Answered || call.Failed || leg.State == PartyState.Alerting)
            {
                throw Fault.State("call " + leg.Id + " is not connected");
            }
            Leg parked;
            Target target = Resolve(destination, out parked);
            if (target == Target.Busy)
            {
                throw Fault.Busy(destination.Number + " is busy");
            }
            if (call.Legs.Any(l => l.Device == destination.Number))
            {
                throw Fault.Op(OperationErrors.invaliddestination, destination.Number + " is already on the call");
            }
            Leg from = call.Others(leg).FirstOrDefault(l => l.Kind != DeviceKind.Park && l.State != PartyState.Alerting);
            if (from == null)
            {
                throw Fault.State("call " + leg.Id + " has nobody to transfer");
            }
            Emit(leg.Device, v => dialect__.SingleStepTransferred(v, leg, destination.Number));
            Drop(leg);
            call.Calling = from.Device;
            call.Answered = false;
            call.Redirecting = leg.Device;
            Leg to = Connect(call, from, destination, target, parked, CauseKind.None);
            return new SingleStepTransferCallResponse { TransferredCall = ConnOf(to ?? from) };
        }

        private object GenerateDigits(GenerateDigits r)
        {
            Leg leg = FindLeg(r.ConnectionToSendDigits, "ConnectionToSendDigits");
            string digits = (r.CharactersToSend ?? string.Empty).Trim();
            if (digits.Length == 0)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "no digits to send");
            }
            if (!Talking(leg))
            {
                throw Fault.State("call " + leg.Id + " is not connected");
            }
            Emit(leg.Device, v => dialect__.DigitsGenerated(v, leg, digits));
            return new GenerateDigitsResponse();
        }

        /// <summary>The far party waits at the ParkTo device; a call to that device picks it up.</summary>
        private object ParkCall(ParkCall r, Destination destination)
        {
            Leg leg = FindLeg(r.Parking, "Parking");
            string to = destination.Number;
            if (to.Length == 0)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "ParkCall names no ParkTo device");
            }
            Call call = leg.Call;
            if (!call.Answered || call.Failed || (leg.State != PartyState.Connected && leg.State != PartyState.Held))
            {
                throw Fault.State("call " + leg.Id + " is not connected");
            }
            if (!call.Others(leg).Any(l => l.Kind != DeviceKind.Park && l.State != PartyState.Alerting))
            {
                throw Fault.State("call " + leg.Id + " has nobody to park");
            }
            if (parkedAt__.ContainsKey(to))
            {
                throw Fault.Busy("a call is already parked at " + to);
            }
            Drop(leg);
            Leg park = ParkAt(call, to, false);
            CheckCall(call, leg.Device);
            return new ParkCallResponse { ParkedTo = ConnOf(park) };
        }

        // ---- the model ----

        private Destination Ask(string number)
        {
            Destination d = new Destination { Number = dialect__.RequestDevice(number) };
            IParkDevices park = Park;
            if (park != null && d.Number.Length > 0)
            {
                try
                {
                    d.IsPark = park.IsParkAddress(d.Number);
                    d.PickOf = park.ParkAddressForPick(d.Number);
                }
                catch (Exception e)
                {
                    Write("parking lot service failed: {0}", e.Message);
                }
            }
            return d;
        }

        private static string DestinationOf(object request)
        {
            if (request is MakeCall)
            {
                return Value(((MakeCall)request).CalledDirectoryNumber);
            }
            if (request is ConsultationCall)
            {
                return Value(((ConsultationCall)request).ConsultedDevice);
            }
            if (request is SingleStepTransferCall)
            {
                return Value(((SingleStepTransferCall)request).TransferredTo);
            }
            return request is ParkCall ? ((ParkCall)request).ParkTo : null;
        }

        private static string Value(DeviceObject device)
        {
            return device == null ? null : device.Value;
        }

        private Target Resolve(Destination d, out Leg parked)
        {
            parked = null;
            string number = d.Number;
            if (number.Length == 0 || number.Any(char.IsWhiteSpace) || number.IndexOf(';') >= 0)
            {
                throw Fault.Op(OperationErrors.invaliddestination, "'" + number + "' is no number");
            }
            if (d.PickOf != null)
            {
                if (!parkedAt__.TryGetValue(d.PickOf, out parked))
                {
                    throw Fault.Op(OperationErrors.invaliddestination, "no call is parked at " + d.PickOf);
                }
                return Target.Parked;
            }
            if (parkedAt__.TryGetValue(number, out parked))
            {
                if (parked.ServicePark)
                {
                    throw Fault.Busy("a call is already parked at " + number);
                }
                return Target.Parked;
            }
            if (d.IsPark)
            {
                return Target.ServicePark;
            }
            if (registered__.Contains(number))
            {
                return Target.Extension;
            }
            // Here an unregistered number is busy only when it is in the configured BusyNumbers
            // list, and any other such number counts as a reachable outside line. On a real
            // switch, busy depends on the far line's actual state.
            return settings__.BusyNumbers.Contains(number) ? Target.Busy : Target.Outside;
        }

        /// <summary>Routes call from its calling connection to the destination; the connection reached, or null.</summary>
        private Leg Connect(Call call, Leg from, Destination d, Target target, Leg parked, CauseKind cause)
        {
            call.Called = d.Number;
            switch (target)
            {
                case Target.Extension:
                case Target.Outside:
                    Leg to = NewLeg(call, d.Number, target == Target.Extension ? DeviceKind.Extension : DeviceKind.Outside, PartyState.Alerting);
                    Emit(from.Device, v => dialect__.Delivered(v, from, to, cause));
                    Emit(to.Device, v => dialect__.Delivered(v, to, to, CauseKind.None));
                    if (target == Target.Outside)
                    {
                        ScheduleAnswer(to);
                    }
                    return to;
                case Target.Busy:
                    call.Failed = true;
                    Emit(from.Device, v => dialect__.Failed(v, from, d.Number, CauseKind.Busy));
                    return null;
                case Target.ServicePark:
                    Leg park = ParkAt(call, d.Number, true);
                    call.Answered = true;
                    Emit(from.Device, v => dialect__.Established(v, from, park, cause));
                    return park;
                default:
                    return Pick(call, from, parked, cause);
            }
        }

        /// <summary>The parties waiting at the park connection join call, and the park connection goes (after a consultation's pick: with the consultation, see Join).</summary>
        private Leg Pick(Call call, Leg from, Leg park, CauseKind cause)
        {
            Call parkedCall = park.Call;
            foreach (Leg ringing in parkedCall.Legs.Where(l => l.State == PartyState.Alerting).ToList())
            {
                Drop(ringing);
            }
            park.Picked = cause == CauseKind.ConsultCall;
            if (!park.Picked)
            {
                RemoveLeg(park);
            }
            List<Leg> moved = parkedCall.Legs.ToList();
            foreach (Leg leg in moved)
            {
                leg.Call = call;
                call.Legs.Add(leg);
            }
            parkedCall.Legs.Clear();
            calls__.Remove(parkedCall);
            call.Answered = true;
            Leg party = moved.FirstOrDefault(l => l != park);
            if (party != null)
            {
                Emit(from.Device, v => dialect__.Established(v, from, party, cause));
                foreach (Leg leg in moved.Where(l => l.State == PartyState.Connected))
                {
                    Emit(leg.Device, v => dialect__.Established(v, leg, from, CauseKind.None));
                }
            }
            CheckCall(call);
            return party;
        }

        private Leg ParkAt(Call call, string device, bool servicePark)
        {
            Leg park = NewLeg(call, device, DeviceKind.Park, PartyState.Connected);
            park.ServicePark = servicePark;
            parkedAt__[device] = park;
            if (servicePark)
            {
                string id = park.Id;
                Note(p => p.OnParked(device, id));
            }
            return park;
        }

        private void Originate(Leg caller, CauseKind cause)
        {
            Emit(caller.Device, v => dialect__.ServiceInitiated(v, caller, cause));
            Emit(caller.Device, v => dialect__.Originated(v, caller, cause));
        }

        /// <summary>leg answers: every connected party hears it; a recalled park call leaves the park.</summary>
        private void Answer(Leg leg)
        {
            Call call = leg.Call;
            leg.State = PartyState.Connected;
            call.Answered = true;
            foreach (Leg park in call.Legs.Where(l => l.Kind == DeviceKind.Park).ToList())
            {
                RemoveLeg(park);
            }
            foreach (Leg party in call.Legs.Where(l => l.State == PartyState.Connected).ToList())
            {
                Emit(party.Device, v => dialect__.Established(v, party, leg, party.Consult ? CauseKind.ConsultCall : CauseKind.None));
            }
        }

        private void Hold(Leg leg, CauseKind cause)
        {
            leg.State = PartyState.Held;
            Emit(leg.Device, v => dialect__.Held(v, leg, cause));
        }

        private void Retrieve(Leg leg)
        {
            leg.State = PartyState.Connected;
            Emit(leg.Device, v => dialect__.Retrieved(v, leg));
        }

        /// <summary>Moves gone's far parties into keep; the device's two connections (active, held) and a park connection a consultation picked from leave.</summary>
        private void Join(Call keep, Call gone, Leg active, Leg held)
        {
            RemoveLeg(active);
            RemoveLeg(held);
            foreach (Leg leg in gone.Legs.ToList())
            {
                leg.Call = keep;
                keep.Legs.Add(leg);
            }
            gone.Legs.Clear();
            calls__.Remove(gone);
            foreach (Leg park in keep.Legs.Where(l => l.Picked).ToList())
            {
                RemoveLeg(park);
            }
        }

        private void CheckPair(Leg active, Leg held)
        {
            if (active.Call == held.Call || active.Device != held.Device)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "active and held call must be two calls of one device");
            }
            if (active.Call.Failed || held.Call.Failed || !active.Call.Others(active).Any() || !held.Call.Others(held).Any())
            {
                throw Fault.State("both calls must have a far party");
            }
        }

        /// <summary>Connected to an answered call (not ringing back, not busy).</summary>
        private static bool Talking(Leg leg)
        {
            return leg.State == PartyState.Connected && leg.Call.Answered && !leg.Call.Failed;
        }

        /// <summary>leg leaves its call; its device hears ConnectionCleared (a park device hears nothing).</summary>
        private void Drop(Leg leg)
        {
            Drop(leg, leg.Device);
        }

        /// <summary>As Drop, naming releasing as the device that hung up.</summary>
        private void Drop(Leg leg, string releasing)
        {
            RemoveLeg(leg);
            if (leg.Kind != DeviceKind.Park)
            {
                Emit(leg.Device, v => dialect__.ConnectionCleared(v, leg, releasing));
            }
        }

        private void RemoveLeg(Leg leg)
        {
            legs__.Remove(leg.Id);
            leg.Call.Legs.Remove(leg);
            Leg current;
            if (leg.Kind == DeviceKind.Park && parkedAt__.TryGetValue(leg.Device, out current) && current == leg)
            {
                parkedAt__.Remove(leg.Device);
                if (leg.ServicePark)
                {
                    string device = leg.Device;
                    Note(p => p.OnUnparked(device));
                }
            }
        }

        /// <summary>A call with fewer than two parties, or with nobody but park and ringing connections, is cleared.</summary>
        private void CheckCall(Call call)
        {
            CheckCall(call, null);
        }

        /// <summary>As CheckCall; releasing is the device whose leaving cleared the call.</summary>
        private void CheckCall(Call call, string releasing)
        {
            if (call.Legs.Count >= 2 && call.Legs.Any(l => l.Kind != DeviceKind.Park && l.State != PartyState.Alerting))
            {
                return;
            }
            foreach (Leg leg in call.Legs.ToList())
            {
                Drop(leg, releasing ?? leg.Device);
            }
            calls__.Remove(call);
        }

        private Call NewCall(string calling, string called)
        {
            Call call = new Call { Number = ++nextCall__, Calling = calling, Called = called };
            calls__.Add(call);
            return call;
        }

        private Leg NewLeg(Call call, string device, DeviceKind kind, PartyState state)
        {
            Leg leg = new Leg { Id = (++nextLeg__).ToString(), Device = device, Kind = kind, State = state, Call = call };
            legs__[leg.Id] = leg;
            call.Legs.Add(leg);
            return leg;
        }

        private DeviceKind KindOf(string device)
        {
            return registered__.Contains(device) ? DeviceKind.Extension : DeviceKind.Outside;
        }

        private Leg FindLeg(ConnectionID connection, string what)
        {
            string id = connection == null || connection.CallID == null ? string.Empty : connection.CallID.Trim();
            Leg leg;
            if (id.Length == 0)
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, what + " names no call");
            }
            if (!legs__.TryGetValue(id, out leg))
            {
                throw Fault.Op(OperationErrors.invalidparametervalue, "unknown call " + id);
            }
            return leg;
        }

        private ConnectionID ConnOf(Leg leg)
        {
            return leg == null ? null : new ConnectionID { CallID = leg.Id, DeviceID = dialect__.ConnectionDevice(leg.Device, links__.Select(l => l.MonitorOf(leg.Device)).FirstOrDefault(m => m != null)) };
        }

        private void Note(Action<IParkDevices> note)
        {
            IParkDevices park = Park;
            if (park != null)
            {
                notes__.Add(() => note(park));
            }
        }

        /// <summary>
        /// Here an outside party answers by itself once settings' OutsideAnswerMs has passed (a
        /// negative value counts as zero), and only if it is still ringing then. On a real switch,
        /// an outside party answers only when someone there picks up, which may never happen.
        /// </summary>
        private void ScheduleAnswer(Leg leg)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                Locked(() =>
                {
                    if (timers__.Remove(timer) && legs__.ContainsKey(leg.Id) && leg.State == PartyState.Alerting)
                    {
                        Answer(leg);
                    }
                });
                timer.Dispose();
            });
            timers__.Add(timer);
            timer.Change(Math.Max(0, settings__.OutsideAnswerMs), Timeout.Infinite);
        }

        private void StopTimers()
        {
            foreach (Timer timer in timers__)
            {
                timer.Dispose();
            }
            timers__.Clear();
        }
    }
}
