/*
 * Keeps agent and call state for a form and drives a parking lot client, so that calls can be
 * parked in slots and picked up again. Park slot data reaches a local cache (park_slots__) and a
 * UI extensions list in two ways: a full refresh through GetParkSlots and OnParkinglotSlotsUpdate,
 * or one slot at a time through GetParkSlot and UpdateParkSlot. When a site name is configured,
 * both paths drop slots from other sites. Parking reserves a slot and then single-step transfers
 * the call into it through the CTI interface. Unparking transfers or consults to the slot's pick
 * address, or asks the server to redirect the parked call to a line. The client must exist before
 * most of these calls: StartParkinglotClient or the ParkinglotClient setter provides it, and the
 * operations throw NullReferenceException when it is null.
 */
using System;
using System.Collections.Generic;

using static TorneLio.RenrodorApplicationClientBase;
using Renrodor_CSTA2OAI;
using AgentState = TorneLio.RenrodorApplicationClientBase.AgentState;
using Renrodor.Park.Common;
using Renrodor.Park.WebApiClient;
using System.Diagnostics.CodeAnalysis;

namespace TorneLio
{
    public partial class RenrodorFormBusinessLogic
    {
        /// <summary>
        /// Set by ParkinglotUnPark_NoActiveCall to the retrieve line's address just before the
        /// redirect request, and reset to empty when that request returns no slot.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string RetrieveParkAddress
        {
            get { return retrieve_park_address__; }
            set { retrieve_park_address__ = value; }
        }

        /// <summary>
        /// Backs park_extension__. The unpark-to-active-call path writes this value, and
        /// ParkinglotCompleteJoin uses it as the fallback extension and then clears it.
        /// </summary>
        public string ParkinglotParkExtension
        {
            get { return park_extension__; }
            set { park_extension__ = value; }
        }

        [ExcludeFromCodeCoverage]
        public string ParkinglotParkMessage
        {
            get { return park_message__; }
            set { park_message__ = value; }
        }

        /// <summary>
        /// Setting a client before StartParkinglotClient keeps it in use, because
        /// createParkinglotClient only builds a RenrodorParkinglotClient when the field is null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public IParkinglotClient ParkinglotClient
        {
            get { return parkinglotClient__; }
            set { parkinglotClient__ = value; }
        }

        /// <summary>
        /// The constructor fills this with a RenrodorTimer built with 5000. The setter lets another
        /// ITimer replace it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ITimer RequestTimer
        {
            get { return requestTimer__; }
            set { requestTimer__ = value; }
        }

        /// <summary>
        /// Gives the dictionary, the slot list, the agent id and the password non-null starting
        /// values, and sets the agent state to unknown. The dial string, out-dial address and state
        /// reason stay null until assigned. ResetConsultationCall runs last, after every field
        /// above is set.
        /// </summary>
        public RenrodorFormBusinessLogic()
        {
            callInformation__ = new Dictionary<string, List<CallInformation>>();
            agentState__ = AgentState.unknown;
            agentId__ = string.Empty;
            agentPassword__ = string.Empty;
            park_slots__ = new List<ParkSlot>();
            requestTimer__ = new RenrodorTimer(5000);

            ResetConsultationCall();
        }

        /// <summary>
        /// The setters of this and the following call and agent properties are internal, so only
        /// code in the same assembly changes them.
        /// </summary>
        public RequestedButtonFunction RequestedFunction { get; internal set; }

        public string DialString
        {
            get
            {
                return dialString__;
            }

            internal set
            {
                dialString__ = value;
            }
        }

        public AgentState AgentState
        {
            get
            {
                return agentState__;
            }

            internal set
            {
                agentState__ = value;
            }
        }

        public string AgentStateReason
        {
            get
            {
                return agentStateReason__;
            }

            internal set
            {
                agentStateReason__ = value;
            }
        }

        public string OutDialAddressId
        {
            get
            {
                return outDialAddressId__;
            }

            internal set
            {
                outDialAddressId__ = value;
            }
        }

        /// <summary>
        /// Records the line address of the last park or unpark transfer. It is set only when the
        /// CTI interface reported a single-step transfer call id, or in the consultation unpark
        /// path.
        /// </summary>
        public string OriginalLine { get; internal set; }

        /// <summary>
        /// Call id that was transferred to a park extension or pick address, or that was consulted
        /// to a pick address. It is set together with OriginalLine.
        /// </summary>
        public string OriginalConsultationCall { get; internal set; }

        public string ConsultationCall { get; internal set; }

        public string AgentId
        {
            get
            {
                return agentId__;
            }

            internal set
            {
                agentId__ = value;
            }
        }

        /// <summary>
        /// Adds a slot only if no cached slot has the same ParkAddress and SiteName, compared
        /// exactly and case-sensitively. A duplicate is ignored as it is, and its fields are not
        /// merged into the cached slot as GetParkSlot and UpdateParkSlot do.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void AddParkSlot(ParkSlot parkSlot)
        {
            if (park_slots__.Find(x => (x.ParkAddress == parkSlot.ParkAddress) && (x.SiteName == parkSlot.SiteName)) == null)
            {
                park_slots__.Add(parkSlot);
            }
        }

        [ExcludeFromCodeCoverage]
        public void ClearParkSlots()
        {
            park_slots__.Clear();
        }

        /// <summary>
        /// Validates its inputs and the client, clears the UI list, and fetches every slot from the
        /// server. The site-specific overload is used when a site name is configured. The result
        /// goes through OnParkinglotSlotsUpdate, which rebuilds the cache and the UI list. Argument
        /// problems throw here, and server errors come back through errmsg.
        /// </summary>
        public List<ParkSlot> GetParkSlots(IParkExtensionsListInterface parkExtensions, out string errmsg)
        {
            errmsg = string.Empty;
            if (parkExtensions == null)
            {
                log.Error("GetParkSlots: invalid park extensions list");
                throw new ArgumentNullException("park extensions list");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("GetParkSlots: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Error("GetParkSlots: invalid parking lot URI");
                throw new NullReferenceException("invalid parking lot URI");
            }

            // The UI list is emptied before the fetch. If the client returns null, the list stays
            // empty, while park_slots__ keeps its previous contents because
            // OnParkinglotSlotsUpdate does nothing on null.
            parkExtensions.ClearParkExtensions();

            List<ParkSlot> parkslots = null;
            // An empty site name means all sites. Otherwise the server query is already narrowed
            // to that site.
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotSiteName))
            {
                parkslots = parkinglotClient__.GetParkSlots(out errmsg);
            }
            else
            {
                parkslots = parkinglotClient__.GetParkSlots(CTIConfiguration.ParkinglotSiteName, out errmsg);
            }

            OnParkinglotSlotsUpdate(parkExtensions, parkslots);

            // The caller gets the client's list as returned. Only the cache and the UI list go
            // through the site filter in OnParkinglotSlotsUpdate.
            return parkslots;
        }

        /// <summary>
        /// Throws on a null reminders view. Otherwise it hands the clear to the view.
        /// </summary>
        public void ClearParkReminders(IParkRemindersInterface parkReminders)
        {
            if (parkReminders == null)
            {
                throw new ArgumentNullException("IParkRemindersInterface");
            }

            parkReminders.ClearParkReminders();
        }

        /// <summary>
        /// Replaces the cache and the UI list with the slots that pass the site filter. A null slot
        /// list changes nothing. parkExtensions is used without a null check; GetParkSlots checks
        /// it before calling.
        /// </summary>
        public void OnParkinglotSlotsUpdate(IParkExtensionsListInterface parkExtensions, List<ParkSlot> parkSlots)
        {
            if (parkSlots != null)
            {
                // reset park extensions list
                park_slots__.Clear();
                parkExtensions.ClearParkExtensions();

                foreach (var parkslot in parkSlots)
                {
                    // A null, empty or whitespace site name accepts every slot. Otherwise the
                    // match ignores case: with "SiteA" configured, a slot from "sitea" is kept and
                    // one from "SiteB" is skipped.
                    if (string.IsNullOrWhiteSpace(CTIConfiguration.ParkinglotSiteName) ||
                        parkslot.SiteName.Equals(CTIConfiguration.ParkinglotSiteName, StringComparison.OrdinalIgnoreCase))
                    {
                        log.Debug(string.Format("OnParkinglotSlotsUpdate: add parkslot[siteName='{0}',parkAddress='{1}'].state={2}",
                                                parkslot.SiteName, parkslot.ParkAddress, parkslot.State.ToString()));
                        parkExtensions.SetParkExtension(parkslot);
                        park_slots__.Add(parkslot);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a reminder in the view and forwards it to socket clients. A reminder tied to a
        /// slot of another configured site is dropped before either step. A reminder with no slot
        /// is always shown and forwarded.
        /// </summary>
        public void OnParkinglotMessageReminder(IParkRemindersInterface listView, RenrodorParkMessageReminderEventArgs arg)
        {
            if (listView == null)
            {
                throw new ArgumentNullException("IParkRemindersInterface");
            }
            if (arg == null)
            {
                throw new ArgumentNullException("RenrodorParkMessageReminderEventArgs");
            }
            if (arg.ParkSlot != null)
            {
                log.Debug(string.Format("OnParkinglotMessageReminder: parkslot[site='{0}',extension='{1}'] {2} message = '{3}'",
                                        arg.ParkSlot.SiteName, arg.ParkSlot.ParkAddress, arg.Type, arg.Message));
                // The filter matches OnParkinglotSlotsUpdate: no site name, or a case-insensitive
                // site match, lets the reminder through.
                if (!string.IsNullOrWhiteSpace(CTIConfiguration.ParkinglotSiteName) &&
                    !CTIConfiguration.ParkinglotSiteName.Equals(arg.ParkSlot.SiteName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            else
            {
                log.Debug(string.Format("OnParkinglotMessageReminder: {0} message = '{1}'", arg.Type, arg.Message));
            }

            // Caps the view near 100 entries. At 100, the last entry is removed before the new one
            // is set, so if SetParkReminder adds one row, the count goes 100 → 99 → 100.
            if (listView.ParkRemindersCount >= 100)
            {
                listView.RemoveLastParkReminder();
            }

            listView.SetParkReminder(arg.Type, arg.Message);

            // Socket clients get the same type and message only after the local view has been
            // updated.
            RenrodorAsyncListenerSocket.SendParkinglotMessage(arg.Type, arg.Message);
        }

        /// <summary>
        /// Asks the server for one slot and merges it into the cache. The UI list is only
        /// null-checked here and is not changed, and no site filter is applied. Returns the
        /// server's slot, or null with errmsg as the client set it.
        /// </summary>
        public ParkSlot GetParkSlot(IParkExtensionsListInterface parkExtensions, string parkExtension, out string errmsg)
        {
            errmsg = string.Empty;

            if (parkExtensions == null)
            {
                log.Error("GetParkSlot: invalid park extensions list");
                throw new ArgumentNullException("park extensions list");
            }
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("GetParkSlot: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("GetParkSlot: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Error("GetParkSlot: invalid parking lot URI");
                throw new NullReferenceException("invalid parking lot URI");
            }

            log.Debug(string.Format("GetParkSlot: calling parking lot client GetParkSlot park extension = '{0}'", parkExtension));
            var parkslot = parkinglotClient__.GetParkSlot(parkExtension, out errmsg);
            if (parkslot != null)
            {
                log.Debug(string.Format("GetParkSlot: ParkSlot[id={0},parkAddress='{1}'] state = {2}",
                                      parkslot.Id.ToString(), parkslot.ParkAddress, parkslot.State.ToString()));
                // The cache key is ParkAddress plus SiteName, compared exactly. A cached entry
                // keeps its object identity and only its five mutable fields are overwritten, so
                // holders of that object see the new state.
                ParkSlot slot = park_slots__.Find(x => (x.ParkAddress == parkslot.ParkAddress) && (x.SiteName == parkslot.SiteName));
                if (slot == null)
                {
                    park_slots__.Add(parkslot);
                }
                else
                {
                    slot.PickAddress = parkslot.PickAddress;
                    slot.RingbackAddress = parkslot.RingbackAddress;
                    slot.State = parkslot.State;
                    slot.ParkTime = parkslot.ParkTime;
                    slot.SessionInfo = parkslot.SessionInfo;
                }
            }

            return parkslot;
        }

        /// <summary>
        /// Applies one slot event to the UI list and the cache, then broadcasts it to socket
        /// clients. A slot from another configured site is logged and dropped, so it reaches
        /// neither the cache, the UI nor the clients.
        /// </summary>
        public void UpdateParkSlot(IParkExtensionsListInterface parkExtensions, ParkSlot parkSlot)
        {
            if (parkExtensions == null)
            {
                log.Error("UpdateParkSlot: invalid park extensions list");
                throw new ArgumentNullException("park extensions list");
            }
            if (parkSlot == null)
            {
                log.Error("UpdateParkSlot: invalid park slot");
                throw new ArgumentNullException("park slot");
            }

            log.Debug(string.Format("UpdateParkSlot: parkslot[site='{0}',extension='{1}'] state = {2}",
                                    parkSlot.SiteName, parkSlot.ParkAddress, parkSlot.State.ToString()));

            // Unlike the checks that use IsNullOrWhiteSpace, this one uses IsNullOrEmpty, so a
            // whitespace-only configured site name acts as a real filter here.
            if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotSiteName) &&
                !CTIConfiguration.ParkinglotSiteName.Equals(parkSlot.SiteName, StringComparison.OrdinalIgnoreCase))
            {
                log.Debug(string.Format("UpdateParkSlot: Received parkslot event for site {0} does not match the configured parkinglot site name '{1}' do not send the message to the application",
                                        parkSlot.SiteName, CTIConfiguration.ParkinglotSiteName));
                return;
            }

            // The UI is updated before the cache merge and the broadcast.
            parkExtensions.SetParkExtension(parkSlot);

            // Same merge as in GetParkSlot: a new slot is appended, and an existing one gets
            // PickAddress, RingbackAddress, State, ParkTime and SessionInfo copied in.
            var slot = park_slots__.Find(x => (x.ParkAddress == parkSlot.ParkAddress) && (x.SiteName == parkSlot.SiteName));
            if (slot == null)
            {
                park_slots__.Add(parkSlot);
            }
            else
            {
                slot.PickAddress = parkSlot.PickAddress;
                slot.RingbackAddress = parkSlot.RingbackAddress;
                slot.State = parkSlot.State;
                slot.ParkTime = parkSlot.ParkTime;
                slot.SessionInfo = parkSlot.SessionInfo;
            }

            log.Debug(string.Format("UpdateParkSlot: Send parkslot event to clients for parkSlot[site='{0}',parkAddress='{1}'] state={2} sessionInfo='{3}'",
                                    parkSlot.SiteName, parkSlot.ParkAddress, parkSlot.State.ToString(), parkSlot.SessionInfo));

            RenrodorAsyncListenerSocket.SendParkSlotEvent(parkSlot);
        }

        /// <summary>
        /// Creates the default client lazily. An existing or injected client is kept.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void createParkinglotClient()
        {
            if (parkinglotClient__ == null)
            {
                parkinglotClient__ = new RenrodorParkinglotClient();
            }
        }

        /// <summary>
        /// Returns false with a message, and creates no client, when no parking lot URI is
        /// configured. Otherwise it makes sure a client exists and returns the result of its Start.
        /// The client stays assigned even when Start reports failure.
        /// </summary>
        public bool StartParkinglotClient(out string errmsg)
        {
            errmsg = string.Empty;
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                errmsg = "Parking lot URI is not defined";
                log.Warn("StartParkinglotClient: parking lot URI is not defined");
                return false;
            }

            createParkinglotClient();
            return parkinglotClient__.Start(out errmsg);
        }

        /// <summary>
        /// Stops the client and drops the reference. A later StartParkinglotClient then builds a
        /// fresh RenrodorParkinglotClient unless one is set through ParkinglotClient first.
        /// </summary>
        public void StopParkinglotClient()
        {
            if (parkinglotClient__ != null)
            {
                parkinglotClient__.Stop();
                parkinglotClient__ = null;
            }
        }

        /// <summary>
        /// Missing arguments and a missing client throw before the try block. Failures from the
        /// client call itself turn into err_msg and a false result. Success means the client
        /// returned a slot. The local cache is not touched.
        /// </summary>
        public bool ClearParkinglotExtension(string parkExtension, out string err_msg)
        {
            err_msg = string.Empty;
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("ClearParkinglotExtension: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("ClearParkinglotExtension: invalid parkinglot client");
                throw new NullReferenceException("invalid parkinglot client");
            }

            try
            {
                log.Debug(string.Format("ClearParkinglotExtension(parkExtension='{0}')", parkExtension));
                var parkslot = parkinglotClient__.ClearParkSLot(parkExtension, out err_msg);
                if (parkslot != null)
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(err_msg))
                {
                    // A null slot with no message from the client still gives the caller a
                    // readable error.
                    err_msg = string.Format("Unable to clear park extension {0}", parkExtension);
                }
            }
            catch (Exception ex)
            {
                // An exception is reported as "type = message" and ends in the same error log and
                // false return as a null result.
                err_msg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
            }

            log.Error(string.Format("ClearParkinglotExtension: {0}", err_msg));
            return false;
        }

        /// <summary>
        /// Reserves a slot and returns it only if the server reports it as EmptyReserved; any other
        /// outcome returns null with err_msg set. A given extension is looked up first and then
        /// directed-parked. With no extension, a system park picks the slot, limited to the
        /// configured site when there is one. This method does not check the parking lot URI;
        /// ParkinglotPark does that before calling.
        /// </summary>
        public ParkSlot ParkinglotReserveParkExtension(string parkExtension, string parkMessage, out string err_msg)
        {
            if (parkinglotClient__ == null)
            {
                throw new NullReferenceException("invalid parking lot client");
            }

            try
            {
                log.Debug(string.Format("ParkinglotReserveParkExtension(parkExtension='{0}',parkMessage='{1}')",
                        parkExtension, parkMessage));

                ParkSlot parkslot = null;
                if (!string.IsNullOrEmpty(parkExtension))
                {
                    log.Debug(string.Format("ParkinglotReserveParkExtension: calling parking lot client GetParkSlot(parkAddress='{0}')",
                                            parkExtension));
                    // Only the existence of the slot is checked here. Its state is judged on the
                    // slot that DirectedPark returns.
                    parkslot = parkinglotClient__.GetParkSlot(parkExtension, out err_msg);
                    if (parkslot == null)
                    {
                        log.Error(string.Format("ParkinglotReserveParkExtension: Unable to find park extension '{0}'", parkExtension));
                        if (string.IsNullOrEmpty(err_msg))
                        {
                            err_msg = string.Format("Unable to find park extension '{0}'", parkExtension);
                        }
                        return null;
                    }
                    else
                    {
                        log.Debug(string.Format("ParkinglotReserveParkExtension: calling parking lot client DirectedPark(parkAddress='{0}',parkMessage='{1}')", parkExtension, parkMessage));
                        parkslot = parkinglotClient__.DirectedPark(parkExtension, parkMessage, out err_msg);
                    }
                }
                else if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotSiteName))
                {
                    log.Debug(string.Format("ParkinglotReserveParkExtension: calling parking lot client SystemPark(parkMessage='{0}')", parkMessage));
                    parkslot = parkinglotClient__.SystemPark(parkMessage, out err_msg);
                }
                else
                {
                    log.Debug(string.Format("ParkinglotReserveParkExtension: calling parking lot client SystemPark(site='{0}',parkMessage='{1}')", CTIConfiguration.ParkinglotSiteName, parkMessage));
                    parkslot = parkinglotClient__.SystemPark(CTIConfiguration.ParkinglotSiteName, parkMessage, out err_msg);
                }

                if (parkslot != null)
                {
                    log.Debug(string.Format("ParkinglotReserveParkExtension: park slot[id={0},parkAddress='{1}'].state={2}",
                                            parkslot.Id.ToString(), parkslot.ParkAddress, parkslot.State.ToString()));
                    // A returned slot in any other state is rejected. For example, a slot in state
                    // Parked yields null with "Invalid park state (state=Parked)".
                    if (parkslot.State != ParkStates.ParkSlotState.EmptyReserved)
                    {
                        log.Error(string.Format("ParkinglotReserveParkExtension: invalid park state {0} for park extension '{1}",
                                                  parkslot.State.ToString(), parkslot.ParkAddress));
                        err_msg = string.Format("Invalid park state (state={0})", parkslot.State.ToString());
                        parkExtension = string.Empty;
                        return null;
                    }
                    else
                    {
                        return parkslot;
                    }
                }
                else
                {
                    // The client's own message is kept when there is one. Otherwise a generic one
                    // is used.
                    if (string.IsNullOrEmpty(err_msg))
                    {
                        err_msg = "Unable to send park request to the parking lot server";
                    }
                    log.Error(string.Format("ParkinglotReserveParkExtension: Unable to park the call error = '{0}'", err_msg));
                }
            }
            catch (Exception ex)
            {
                err_msg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("ParkinglotReserveParkExtension: {0}", err_msg));
            }

            return null;
        }

        /// <summary>
        /// Parks the call: validates everything, reserves a slot, then single-step transfers the
        /// call into it through the CTI interface. On input, an empty parkExtension asks for a
        /// system park. On output, it holds the reserved address, or empty on failure. Returns true
        /// as soon as the transfer has been issued, whether or not the CTI interface reported a
        /// transfer call id.
        /// </summary>
        public bool ParkinglotPark(string address, string callId, string deviceId, ref string parkExtension, string parkMessage, out string err_msg)
        {
            err_msg = string.Empty;

            if (string.IsNullOrEmpty(address))
            {
                log.Error("ParkinglotPark: invalid address id");
                throw new ArgumentNullException("address id");
            }
            if (string.IsNullOrEmpty(callId))
            {
                log.Error("ParkinglotPark: invalid call id");
                throw new ArgumentNullException("call id");
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                log.Error("ParkinglotPark: invalid device id");
                throw new ArgumentNullException("device id");
            }
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Error("ParkinglotPark: invalid parking lot URI");
                throw new NullReferenceException("invalid parking lot URI");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("ParkinglotPark: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("ParkinglotPark: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            try
            {
                log.Debug(string.Format("ParkinglotPark(callID='{0}',deviceID='{1}',parkExtension='{2}',parkMessage='{3}')",
                        callId, deviceId, parkExtension, parkMessage));

                // A null slot means no reservation, and err_msg already explains why.
                var parkslot = ParkinglotReserveParkExtension(parkExtension, parkMessage, out err_msg);
                if (parkslot != null)
                {
                    // The server's address is trimmed before it is used as the transfer target and
                    // handed back to the caller, so " 7001 " becomes "7001".
                    parkExtension = parkslot.ParkAddress.Trim();
                    log.Debug(string.Format("ParkinglotPark: set parkExtension='{0}'", parkExtension));

                    log.Debug(string.Format("ParkinglotPark: calling CTI interface parkinglot park call[call='{0}',device='{1}'] to park extension '{2}'", callId, deviceId, parkExtension));
                    RenrodorGlobalData.cti_interface__.SingleStepTransferToParkExtension(callId, deviceId, parkExtension, ParkingLotFunctionEnum.park_);
                    // The original line and call are recorded only when the CTI interface produced
                    // a transfer call id.
                    if (!string.IsNullOrEmpty(RenrodorGlobalData.cti_interface__.SingleStepTransferParkCallId))
                    {
                        OriginalLine = address;
                        OriginalConsultationCall = callId;
                        log.Debug(string.Format("ParkinglotPark: Set OriginalConsultationCall = '{0}'", callId));
                    }

                    return true;
                }
                log.Error(string.Format("ParkinglotPark: Unable to resever the park extension set the park extension to empty, error = '{0}'", err_msg));
                // Failure leaves the caller with an empty extension, the same as the exception
                // path below.
                parkExtension = string.Empty;
            }
            catch (Exception ex)
            {
                parkExtension = string.Empty;
                err_msg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("ParkinglotPark: {0}", err_msg));
            }

            return false;
        }

        /// <summary>
        /// Picks up a parked call from an active call. The slot must be Parked and have a pick
        /// address. Without consultParkedCall, the active call is single-step transferred to the
        /// pick address. With it, a consultation call is made to the pick address, and
        /// ParkinglotCompleteJoin later joins the calls.
        /// </summary>
        public bool ParkinglotUnPark_ActiveCall(string addressid, string callid, string deviceid, string parkExtension, bool consultParkedCall, out string err_msg)
        {
            err_msg = string.Empty;

            log.Debug(string.Format("ParkinglotUnPark_ActiveCall(address='{0}',call='{1}',device='{2}',parkExtension='{3}',consultParkedCall={4})",
                addressid, callid, deviceid, parkExtension, consultParkedCall.ToString()));

            if (string.IsNullOrEmpty(addressid))
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid address id");
                throw new ArgumentNullException("address id");
            }
            if (string.IsNullOrEmpty(callid))
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid call id");
                throw new ArgumentNullException("call id");
            }
            if (string.IsNullOrEmpty(deviceid))
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid device id");
                throw new ArgumentNullException("device id");
            }
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            // The URI, the client and the CTI adapter are all checked before any request, so a
            // failure here leaves no request half-done.
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid parking lot URI");
                throw new NullReferenceException("invalid parking lot URI");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("ParkinglotUnPark_ActiveCall: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            try
            {
                var parkslot = parkinglotClient__.GetParkSlot(parkExtension, out err_msg);
                if (parkslot == null)
                {
                    log.Error(string.Format("ParkinglotUnPark_ActiveCall: Unable to find park extension '{0}'", parkExtension));
                    if (string.IsNullOrEmpty(err_msg))
                    {
                        err_msg = string.Format("Unable to find park extension '{0}'", parkExtension);
                    }
                    return false;
                }

                // Only a slot holding a parked call can be picked up. An empty or reserved slot
                // returns false with "Invalid park state".
                if (parkslot.State != ParkStates.ParkSlotState.Parked)
                {
                    log.Error(string.Format("ParkinglotUnPark_ActiveCall: invalid park state {0} for park extension '{1}'",
                                              parkslot.State.ToString(), parkExtension));
                    err_msg = "Invalid park state";
                    return false;
                }
                if (string.IsNullOrEmpty(parkslot.PickAddress))
                {
                    log.Error(string.Format("ParkinglotUnPark_ActiveCall: invalid pick extension for park extension '{0}'", parkExtension));
                    err_msg = "Invalid pick extension";
                    return false;
                }
                if (!consultParkedCall)
                {
                    log.Debug(string.Format("ParkinglotUnPark_ActiveCall: single-step-transfer the call[call='{0}',device='{1}'] to pick extension '{2}'", callid, deviceid, parkslot.PickAddress));
                    RenrodorGlobalData.cti_interface__.SingleStepTransferToParkExtension(callid, deviceid, parkslot.PickAddress, ParkingLotFunctionEnum.unpark_);
                    if (!string.IsNullOrEmpty(RenrodorGlobalData.cti_interface__.SingleStepTransferParkCallId))
                    {
                        // The call, the line and the slot's own park address are stored only when
                        // the transfer produced a call id, yet the method returns true either way.
                        OriginalConsultationCall = callid;
                        OriginalLine = addressid;
                        park_extension__ = parkslot.ParkAddress;
                        log.Debug(string.Format("ParkinglotUnPark_ActiveCall: set park extension = '{0}'", park_extension__));
                    }
                    return true;
                }
                else
                {
                    log.Debug(string.Format("ParkinglotUnPark_ActiveCall: start a consultation call for call[call='{0}',device='{1}'] to pick extension '{2}'", callid, deviceid, parkslot.PickAddress));

                    // In the consultation path, the state is stored before ConsultCall, so it is
                    // set even if that call throws. park_extension__ is what
                    // ParkinglotCompleteJoin falls back to.
                    OriginalConsultationCall = callid;
                    OriginalLine = addressid;
                    park_extension__ = parkslot.ParkAddress;
                    log.Debug(string.Format("ParkinglotUnPark_ActiveCall: set park extension = '{0}'", park_extension__));
                    RenrodorGlobalData.cti_interface__.ConsultCall(callid, deviceid, parkslot.PickAddress, ConsultOptionType.Consultation);
                    return true;
                }
            }
            catch (Exception ex)
            {
                err_msg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("ParkinglotUnPark_ActiveCall: {0}", err_msg));
            }

            return false;
        }

        /// <summary>
        /// Joins the consultation started by ParkinglotUnPark_ActiveCall. It resolves the park
        /// extension, confirms that the server knows the slot, clears the remembered extension and
        /// completes the conference through completeConferenceCallRequest. Returns that call's
        /// result, with err_msg filled on any failure.
        /// </summary>
        public bool ParkinglotCompleteJoin(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string parkExtension, out string err_msg)
        {
            err_msg = string.Empty;
            if (configuredButtons == null)
            {
                log.Error("ParkinglotCompleteJoin: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            if (callsListView == null)
            {
                log.Error("ParkinglotCompleteJoin: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Error("ParkinglotCompleteJoin: invalid parking lot URI");
                throw new NullReferenceException("invalid parking lot URI");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("ParkinglotCompleteJoin: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("ParkinglotCompleteJoin: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            try
            {
                // The argument is upper-cased so that "null" in any casing is treated like a
                // missing value. For example, "Null" becomes "NULL" and falls back to
                // park_extension__.
                string parkExt = parkExtension == null ? null : parkExtension.ToUpper();
                if (string.IsNullOrEmpty(parkExt) || parkExt.Equals("NULL"))
                {
                    parkExt = park_extension__;
                }
                // The fallback value from park_extension__ is not upper-cased, so this second test
                // matches "NULL" only in exactly that casing.
                if (string.IsNullOrEmpty(parkExt) || parkExt.Equals("NULL"))
                {
                    log.Error("ParkinglotCompleteJoin: invalid park extension");
                    err_msg = "invalid park extension";
                    return false;
                }

                // Only the slot's existence is checked here. Its state is not.
                var parkslot = parkinglotClient__.GetParkSlot(parkExt, out err_msg);
                if (parkslot == null)
                {
                    log.Error(string.Format("ParkinglotCompleteJoin: Unable to find park extension '{0}'", parkExt));
                    if (string.IsNullOrEmpty(err_msg))
                    {
                        err_msg = string.Format("Unable to find park extension '{0}'", parkExt);
                    }
                    return false;
                }

                // The remembered extension is cleared before the conference request, so it stays
                // cleared even when that request fails.
                park_extension__ = string.Empty;
                log.Debug("ParkinglotCompleteJoin: calling complete the conference to join all the calls...");
                if (completeConferenceCallRequest(
                    configuredButtons,
                    callsListView,
                    out err_msg))
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(err_msg))
                {
                    // A false result with no message still gets a readable error.
                    err_msg = "Unable to send complete join request to parking lot server";
                }
                log.Error(string.Format("ParkinglotCompleteJoin: Unable to resume the conference for park extension '{0}' error = '{1}'",
                                          parkExt, err_msg));
            }
            catch (Exception ex)
            {
                err_msg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("ParkinglotCompleteJoin: {0}", err_msg));
            }
            return false;
        }

        /// <summary>
        /// Picks up a parked call when no call is active. The server is asked to redirect the
        /// parked call to the retrieve line's extension, and the result is true once the server
        /// returns a slot. The slot must be Parked first.
        /// </summary>
        public bool ParkinglotUnPark_NoActiveCall(IConfiguredButtonInterface retrieveParkLine, string parkExtension, out string err_msg)
        {
            err_msg = string.Empty;

            if (retrieveParkLine == null)
            {
                log.Error("ParkinglotUnPark_NoActiveCall: invalid retrieve park line appearance");
                throw new ArgumentNullException("retrieve park line appearance");
            }
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("ParkinglotUnPark_NoActiveCall: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Error("ParkinglotUnPark_NoActiveCall: invalid parking lot URI");
                throw new NullReferenceException("invalid parking lot URI");
            }
            if (parkinglotClient__ == null)
            {
                log.Error("ParkinglotUnPark_NoActiveCall: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("ParkinglotUnPark_NoActiveCall: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            try
            {
                var parkslot = parkinglotClient__.GetParkSlot(parkExtension, out err_msg);
                if (parkslot == null)
                {
                    log.Error(string.Format("ParkinglotUnPark_NoActiveCall: Unable to find park extension '{0}'", parkExtension));
                    if (string.IsNullOrEmpty(err_msg))
                    {
                        err_msg = string.Format("Unable to find park extension '{0}'", parkExtension);
                    }
                    return false;
                }
                if (parkslot.State != ParkStates.ParkSlotState.Parked)
                {
                    log.Error(string.Format("ParkinglotUnPark_NoActiveCall: invalid park state {0}", parkslot.State.ToString()));
                    err_msg = "Invalid park state";
                    return false;
                }

                // The line address is stored before the redirect request and reset to empty below
                // if the request returns no slot.
                retrieve_park_address__ = retrieveParkLine.Address;
                // The redirect target is the line's Extension, while the stored value is its
                // Address.
                parkslot = parkinglotClient__.RedirectParkedCall(parkExtension, retrieveParkLine.Extension, out err_msg);
                if (parkslot != null)
                {
                    log.Debug(string.Format("ParkinglotUnPark_NoActiveCall: wait for line {0} to ring to answer", retrieveParkLine.Address));
                    return true;
                }
                else
                {
                    retrieve_park_address__ = string.Empty;

                    if (string.IsNullOrEmpty(err_msg))
                    {
                        err_msg = "Unable to send park recall request to parking lot server";
                    }
                    log.Error(string.Format("ParkinglotUnPark_NoActiveCall: Unable to redirect parked call at park extension '{0}' to '{1}' error = '{2}'",
                                              parkExtension, retrieveParkLine.Extension, err_msg));
                }
            }
            catch (Exception ex)
            {
                // The exception type and message become err_msg, and the method returns false.
                err_msg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("ParkinglotUnPark_NoActiveCall: {0}", err_msg));
            }

            return false;
        }

        /// <summary>
        /// Created empty by the constructor.
        /// </summary>
        private Dictionary<string, List<CallInformation>> callInformation__;

        private string dialString__;

        /// <summary>
        /// Starts as AgentState.unknown and changes through the internal AgentState setter.
        /// </summary>
        private AgentState agentState__;
        private string agentStateReason__;

        private string outDialAddressId__;

        private string agentId__;
        /// <summary>
        /// Starts as an empty string, set by the constructor.
        /// </summary>
        private string agentPassword__;

        /// <summary>
        /// Local cache of park slots, keyed by the pair ParkAddress and SiteName.
        /// OnParkinglotSlotsUpdate replaces it as a whole; GetParkSlot, UpdateParkSlot and
        /// AddParkSlot add to it or update it in place.
        /// </summary>
        private List<ParkSlot> park_slots__;
        private string retrieve_park_address__;

        /// <summary>
        /// The park address picked up from an active call, kept until ParkinglotCompleteJoin uses
        /// it and clears it.
        /// </summary>
        private string park_extension__;
        private string park_message__;

        /// <summary>
        /// Null until StartParkinglotClient or the ParkinglotClient setter assigns it, and null
        /// again after StopParkinglotClient.
        /// </summary>
        private IParkinglotClient parkinglotClient__;

        /// <summary>
        /// Holds the RenrodorTimer from the constructor unless replaced through RequestTimer.
        /// </summary>
        private ITimer requestTimer__;

    }
}
