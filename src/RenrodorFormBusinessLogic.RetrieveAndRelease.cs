/*
 * Carries out park, unpark, release and retrieve-from-hold requests for the form's phone lines.
 * Each request picks a line button and/or a call-list entry and passes the chosen call and device
 * ids to the global CTI adapter in RenrodorGlobalData. An address id or call id that is empty or
 * "0" counts as not given; the code then searches for a suitable call itself. When both a button
 * and a list item are found they must share one address, and the item's state and ids win. A
 * non-empty CTIConfiguration.ParkinglotURI switches the park steps from direct adapter calls to
 * the parking-lot helpers on this class. Argument problems throw after logging, except in
 * startParkRequest, which catches them; lookup and state problems return false with text in
 * err_msg.
 */
using log4net;
using Renrodor.Park.Common;
using Renrodor_CSTA2OAI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TorneLio
{
    public partial class RenrodorFormBusinessLogic
    {
        // ******************************************************************************************************************************
        public bool RetrieveParkedCallWithActiveCall(string addressid, string callid, string deviceid, string parkExtension, bool consultParkedCall, out string err_msg)
        {
            // err_msg is filled only on the parking-lot path. The direct path reports problems by
            // throwing, so a true return with an empty err_msg is the normal outcome there.
            err_msg = string.Empty;
            log.Debug(string.Format("RetrieveParkedCallWithActiveCall(address='{0}',call='{1}',device='{2}',parkExtension='{3}',consultParkedCallFlag={4})",
               addressid, callid, deviceid, parkExtension, consultParkedCall.ToString()));
            // The checks run in a fixed order and each throws after logging, so the caller sees
            // only the first missing value. Nothing reaches the adapter unless all four strings
            // are non-empty.
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("RetrieveParkedCallWithActiveCall: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            else if (string.IsNullOrEmpty(addressid))
            {
                log.Error("RetrieveParkedCallWithActiveCall: invalid address id");
                throw new ArgumentNullException("address id");
            }
            else if (string.IsNullOrEmpty(callid))
            {
                log.Error("RetrieveParkedCallWithActiveCall: invalid call id");
                throw new ArgumentNullException("call id");
            }
            else if (string.IsNullOrEmpty(deviceid))
            {
                log.Error("RetrieveParkedCallWithActiveCall: invalid device id");
                throw new ArgumentNullException("device id");
            }
            else if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("RetrieveParkedCallWithActiveCall: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            log.Debug(string.Format("RetrieveParkedCallWithActiveCall: CTIConfiguration.ParkinglotURI='{0}'", CTIConfiguration.ParkinglotURI));
            // A configured parking-lot URI hands the whole unpark to ParkinglotUnPark_ActiveCall.
            // consultParkedCall is passed through to it rather than acted on here.
            if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                return this.ParkinglotUnPark_ActiveCall(addressid, callid, deviceid, parkExtension, consultParkedCall, out err_msg);
            }
            else
            {
                try
                {
                    // Without consultation, the active call itself goes to the park extension in
                    // one single-step transfer, and nothing is recorded on this object.
                    if (consultParkedCall == false)
                    {
                        log.Debug(string.Format("RetrieveParkedCallWithActiveCall: calling single-step-transfer to transfer call[call='{0}',device='{1}'] to park extension '{2}'", callid, deviceid, parkExtension));
                        RenrodorGlobalData.cti_interface__.SingleStepTransferCall(callid, deviceid, parkExtension);
                    }
                    else
                    {
                        // These fields are set before ConsultCall, so they already name the
                        // starting line and call while the consultation to the park extension is
                        // set up.
                        this.OriginalLine = addressid;
                        this.OriginalConsultationCall = callid;
                        log.Debug(string.Format("RetrieveParkedCallWithActiveCall: calling consult call[call='{0},device='{1}'] to extension '{2}'; original line = {3}", callid, deviceid, parkExtension, addressid));
                        RenrodorGlobalData.cti_interface__.ConsultCall(callid, deviceid, parkExtension, ConsultOptionType.Park);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // On any failure the recorded consultation call is cleared, while OriginalLine
                    // keeps the value set above. The exception is then rethrown after logging, so
                    // the caller never gets false from this branch.
                    this.OriginalConsultationCall = string.Empty;
                    log.Error(string.Format("RetrieveParkedCallWithActiveCall: {0} = {1}", ex.GetType().ToString(), ex.Message));
                    throw;

                }

            }

        }
        // ******************************************************************************************************************************
        public bool RetrieveParkedCallWithNoActiveCall(List<IConfiguredButtonInterface> configuredButtons, ref string addressId, string parkExtension, out string err_msg)
        {
            // addressId is ref: when it comes in empty or "0", the line actually chosen is written
            // back, so the caller learns which address will carry the retrieved call.
            err_msg = string.Empty;
            // The argument checks below throw inside this try, so each such error is logged twice,
            // once by the check and once by the catch, before it reaches the caller.
            try
            {
                if (RenrodorGlobalData.cti_interface__ == null)
                {
                    log.Error("RetrieveParkedCallWithNoActiveCall: invalid CTI adapter object");
                    throw new NullReferenceException("invalid CTI adapter object");
                }
                else if (string.IsNullOrEmpty(parkExtension))
                {
                    log.Error("RetrieveParkedCallWithNoActiveCall: invalid park extension");
                    throw new ArgumentNullException("park extension");
                }
                else if (configuredButtons == null)
                {
                    log.Error("RetrieveParkedCallWithNoActiveCall: invalid configured buttons list");
                    throw new ArgumentNullException("configured buttons list");
                }
                IConfiguredButtonInterface cButton = null;
                // C# does not let a lambda capture a ref parameter, so the incoming address is
                // copied into a local for the Find predicate used further down.
                string btnAddressId = addressId;
                // An address that is empty or "0" means no line was named. The line then comes
                // from the configured retrieve-park extension or, when none is configured, from
                // the available-line search below.
                if (string.IsNullOrEmpty(addressId) || addressId.Equals("0"))
                {

                    if (!string.IsNullOrEmpty(CTIConfiguration.RetrieveParkExtension))
                    {
                        string btnExtension = CTIConfiguration.RetrieveParkExtension;
                        log.Debug(string.Format("RetrieveParkedCallWithNoActiveCall: search for button assigned to extension '{0}' in the configured buttons list...", btnExtension));
                        // Buttons are matched on Extension by exact string equality, and Find
                        // returns the first match, so duplicate extensions resolve to the earliest
                        // button in the list.
                        cButton = configuredButtons.Find(x => x.Extension.Equals(btnExtension));
                        if (cButton == null)
                        {
                            log.Error(string.Format("RetrieveParkedCallWithNoActiveCall: Unable to find a button with the requested extension '{0}' in the configured buttons list", btnExtension));
                            err_msg = "invalid retrieve park extension";
                            return false;
                        }
                        addressId = cButton.Address;
                        log.Debug(string.Format("RetrieveParkedCallWithNoActiveCall: set retrieve parked call address id = '{0}'", addressId));
                    }

                }
                else
                {
                    log.Debug(string.Format("RetrieveParkedCallWithNoActiveCall: search for button assigned to address id '{0}' in the configured buttons list...", btnAddressId));
                    // A named address must exist among the buttons. Unlike the unnamed case there
                    // is no fallback to another line, and addressId is left exactly as given.
                    cButton = configuredButtons.Find(x => x.Address.Equals(btnAddressId));
                    if (cButton == null)
                    {
                        log.Error(string.Format("RetrieveParkedCallWithNoActiveCall: Unable to find a button with the requested address id '{0}' in the configured buttons list", btnAddressId));
                        err_msg = "invalid address id to retrieve parked call";
                        return false;
                    }
                }

                // cButton is still null only when no address was named and no retrieve-park
                // extension is configured. For example, addressId "0" with an empty
                // RetrieveParkExtension lands here and uses whatever
                // findFirstAvailableLineStartingAtTheLastLine returns, writing its address back.
                if (cButton == null)
                {
                    cButton = findFirstAvailableLineStartingAtTheLastLine(configuredButtons);
                    if (cButton == null)
                    {
                        err_msg = string.Format("Unable to find an available line to retrieve the parked call at extension '{0}'", parkExtension);
                        log.Error(string.Format("RetrieveParkedCallWithNoActiveCall: {0}", err_msg));
                        return false;

                    }
                    addressId = cButton.Address;
                    log.Debug(string.Format("RetrieveParkedCallWithNoActiveCall: set retrieve parked call using address id '{0}'", addressId));
                }

                // However the button was picked, it must be idle, because the retrieve uses that
                // line for a new call. A button in any other state fails and its state is named in
                // err_msg.
                if (cButton.CallState != RenrodorApplicationClientBase.CallState.idle)
                {
                    err_msg = string.Format("invalid call state ({0}) to retrieve the parked call at extension '{1}'", cButton.CallState.ToString(), parkExtension);
                    log.Error(string.Format("RetrieveParkedCallWithNoActiveCall: {0}", err_msg));
                    return false;
                }

                // The parking-lot setting is checked only after the line is chosen and found idle,
                // so both paths share the same line selection and state rule.
                if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
                {
                    return ParkinglotUnPark_NoActiveCall(cButton, parkExtension, out err_msg);
                }
                else
                {
                    // On the direct path the retrieve is an ordinary call from the chosen button's
                    // extension to the park extension. The result is true once MakeCall returns
                    // without throwing.
                    RenrodorGlobalData.cti_interface__.MakeCall(cButton.Extension, parkExtension);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every exception, including those from the argument checks above, is logged and
                // rethrown unchanged. This method therefore returns false only for the lookup and
                // state failures.
                log.Error(string.Format("RetrieveParkedCallWithNoActiveCall: {0} = {1}", ex.GetType().ToString(), ex.Message));
                throw;
            }
        }
        // ******************************************************************************************************************************
        public bool HandleCancelRetrieveParkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string parkExtension, out string err_msg)
        {
            // All four checks throw after logging. The adapter check applies on both the
            // parking-lot and the direct path.
            err_msg = string.Empty;
            if (configuredButtons == null)
            {
                log.Error("HandleCancelRetrieveParkRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            else if (callsListView == null)
            {
                log.Error("HandleCancelRetrieveParkRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            else if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("HandleCancelRetrieveParkRequest: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            else if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("HandleCancelRetrieveParkRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            // With a parking-lot service, ResumePark is called for the extension first. A null
            // slot stops the cancel before the consultation is touched, and an empty error text is
            // replaced by a generic one naming the extension.
            if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                log.Debug(string.Format("HandleCancelRetrieveParkRequest: calling parkinglotClient.ResumePark(parkExtension='{0}')", parkExtension));
                ParkSlot pSlot = this.parkinglotClient__.ResumePark(parkExtension, out err_msg);
                if (pSlot == null)
                {
                    if (string.IsNullOrEmpty(err_msg))
                    {
                        err_msg = string.Format("ResumePark(parkExtension='{0}') has failed", parkExtension);
                    }
                    return false;
                }
            }
            // err_msg is an out argument here too, so any text left from ResumePark is replaced by
            // what cancelConsultationCallRequest reports. The consultation is cancelled through
            // this call on both paths.
            return this.cancelConsultationCallRequest(configuredButtons, callsListView, out err_msg);
           
        }
        // ******************************************************************************************************************************
        public bool HandleCompleteParkJoinRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string parkExtension, out string err_msg)
        {
            // Validation matches HandleCancelRetrieveParkRequest. After it, the parking-lot
            // setting alone decides whether ParkinglotCompleteJoin or completeTransferCallRequest
            // finishes the request.
            err_msg = string.Empty;
            if (configuredButtons == null)
            {
                log.Error("HandleCompleteParkJoinRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            else if (callsListView == null)
            {
                log.Error("HandleCompleteParkJoinRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            else if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("HandleCompleteParkJoinRequest: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            else if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("HandleCompleteParkJoinRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
            {
                return this.ParkinglotCompleteJoin(configuredButtons, callsListView, parkExtension, out err_msg);
            }
            else
            {
                return this.completeTransferCallRequest(configuredButtons, callsListView, out err_msg);
            }
            
        }
        // ******************************************************************************************************************************
        public bool HandleRetrieveParkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, ref string addressId, string parkExtension, bool consultParkedCall, out string err_msg)
        {
            // This clears err_msg and forwards every argument, including the ref addressId, so an
            // address chosen further down reaches the caller.
            err_msg = string.Empty;
            return this.retrieveParkRequest(configuredButtons, callsListView, ref addressId, parkExtension, consultParkedCall, out err_msg);
        }
        /// <summary>
        /// Chooses between the two retrieve paths by looking for a connected call. With none on any
        /// button or list item, the parked call is fetched on a named, configured or free line.
        /// Otherwise it is brought in through the connected call.
        /// </summary>
        private bool retrieveParkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, ref string addressId, string parkExtension, bool consultParkedCall, out string err_msg)
        {
            log.Debug(string.Format("retrieveParkRequest(addressId='{0}',parkExtension='{1}',consultParkedCallFlag={2})", addressId, parkExtension, consultParkedCall.ToString()));

            err_msg = string.Empty;
            if (configuredButtons == null)
            {
                log.Error("retrieveParkRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            else if (callsListView == null)
            {
                log.Error("retrieveParkRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            else if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("retrieveParkRequest: invalid park extension");
                throw new ArgumentNullException("park extension");
            }
            else if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("retrieveParkRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            IConfiguredButtonInterface cButton = null;
            CallListItem cItem = null;

            // Both lookups run regardless of the arguments. addressId does not steer them and is
            // used only when no connected call exists.
            cButton = FindLineButtonCallState(configuredButtons, RenrodorApplicationClientBase.CallState.connected);
            cItem = FindListViewCallState(callsListView, RenrodorApplicationClientBase.CallState.connected);
            if (cButton == null && cItem == null)
            {
                return this.RetrieveParkedCallWithNoActiveCall(configuredButtons, ref addressId, parkExtension,out err_msg);
            }

            string callId = string.Empty;
            string deviceId = string.Empty;
            string cItemAddresId = string.Empty;
            // When both a connected list item and a connected button exist, the list item's
            // address, call id and device id are used and the button's values are not consulted.
            if (cItem != null)
            {
                cItemAddresId = cItem.AddressId;
                callId = cItem.CallId;
                deviceId = cItem.DeviceId;
            }
            else
            {
                callId = cButton.CallID;
                deviceId = cButton.DeviceID;
                cItemAddresId = cButton.Address;
            }
            // consultParkedCall matters only on this path. For example, a connected call on
            // address A1 with the flag true starts a consultation from that call to the park
            // extension instead of a single-step transfer.
            return this.RetrieveParkedCallWithActiveCall(cItemAddresId, callId, deviceId, parkExtension, consultParkedCall, out err_msg);

        }
        // ******************************************************************************************************************************
        public bool HandleStartParkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, IRenrodorLabel parkedExtension, string addressId, string callId, ref string parkExtension, out string err_msg)
        {
            // parkExtension is ref because the parking-lot path replaces it with the reserved
            // slot's address, which the caller then receives.
            err_msg = string.Empty;
            return this.startParkRequest(configuredButtons, callsListView, parkedExtension, addressId, callId, ref parkExtension, out err_msg);
        }
        /// <summary>
        /// Unlike the other workers, this one catches every exception, including those from its own
        /// argument checks. It turns each one into a false return, with the exception type and
        /// message in err_msg, so callers get false rather than an exception.
        /// </summary>
        private bool startParkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, IRenrodorLabel parkedExtension, string addressId, string callId, ref string parkExtension, out string err_msg)
        {
            err_msg = string.Empty;
            try
            {
                // These argument checks throw without logging. The catch at the end logs them and
                // converts them to a false return.
                if (configuredButtons == null)
                {
                    throw new ArgumentNullException("configured buttons list");
                }

                if (callsListView == null)
                {
                    throw new ArgumentNullException("calls list view");
                }
                else if (parkedExtension == null)
                {
                    throw new ArgumentNullException("parked extension textbox");
                }
                else if (RenrodorGlobalData.cti_interface__ == null)
                {
                    throw new NullReferenceException("invalid CTI adapter object");
                }

                // The label is cleared before any lookup, so every failure after this point leaves
                // it empty. It is filled again only at the end, after success.
                parkedExtension.SetText(string.Empty);
                log.Debug(string.Format("startParkRequest(addressId='{0}',callId='{1}',parkExtension='{2}')", addressId, callId, parkExtension));
                // csState starts as unknown. If neither a button nor an item is found, the call-id
                // check below fails first with "invalid call id".
                RenrodorApplicationClientBase.CallState csState = RenrodorApplicationClientBase.CallState.unknown;
                IConfiguredButtonInterface cButton = null;
                CallListItem cItem = null;
                // Only when both address and call id are missing does the method look for a
                // connected call on its own. The connected button and the connected item are
                // searched independently and may lie on different lines, in which case the address
                // check below rejects the request.
                if (string.IsNullOrEmpty(addressId) || addressId == "0")
                {
                    if (string.IsNullOrEmpty(callId) || callId == "0")
                    {
                        cButton = FindLineButtonCallState(configuredButtons, RenrodorApplicationClientBase.CallState.connected);
                        cItem = FindListViewCallState(callsListView, RenrodorApplicationClientBase.CallState.connected);
                    }
                }

                // An explicit address, meaning anything but null, empty or "0", must match a
                // button's address exactly. A miss ends the request even when a call id was also
                // given.
                if (cButton == null && addressId != null && !addressId.Equals("") && addressId != "0")
                {
                    log.Debug(string.Format("startParkRequest: search for button assigned to address id '{0}' in the configured buttons list...", addressId));
                    cButton = configuredButtons.Find(x => x.Address == addressId);
                    if (cButton == null)
                    {
                        log.Error(string.Format("startParkRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
                        err_msg = "invalid address id";
                        return false;
                    }

                    // With an address given, a call id that is empty or "0" leads here to look up
                    // the connected call on that button. An explicit call id is looked up below.
                    if (string.IsNullOrEmpty(callId) || callId == "0")
                    {
                        log.Debug(string.Format("startParkRequest: search for call assigned to button '{0}' and call state = connected", addressId));
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.connected);
                    }
                }

                // An explicit call id is looked up only when no item has been found yet. For
                // example, address "0" with call id "C7" skips both earlier blocks, finds item C7
                // here and parks it without any button.
                if (cItem == null && callId != null && !callId.Equals("") && callId != "0")
                {
                    log.Debug(string.Format("startParkRequest: search for call id '{0}' in the calls list view...", callId));
                    cItem = callsListView.FindItemByCallId(callId);
                    if (cItem == null)
                    {
                        log.Error(string.Format("startParkRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
                        err_msg = "invalid call id";
                        return false;
                    }
                }

                string cItemCallId = string.Empty;
                string cItemDeviceId = string.Empty;
                // A button and an item must sit on the same address. For example, address "A2"
                // with call id "C7" whose item is on "A3" fails with the mismatch message. When
                // they agree, the item's state and ids are used rather than the button's.
                if (cItem != null && cButton != null)
                {

                    if (cButton.Address != cItem.AddressId)
                    {
                        log.Error(string.Format("startParkRequest: the requested button address '{0}' does not match the requested call item address '{1}'",
                            cButton.Address, cItem.AddressId));
                        err_msg = "requested button address id does not match the call item address id";
                        return false;
                    }

                    csState = cItem.CallState;
                    cItemCallId = cItem.CallId;
                    cItemDeviceId = cItem.DeviceId;

                }
                else if (cButton != null)
                {
                    csState = cButton.CallState;
                    cItemCallId = cButton.CallID;
                    cItemDeviceId = cButton.DeviceID;
                }
                else if (cItem != null)
                {
                    csState = cItem.CallState;
                    cItemCallId = cItem.CallId;
                    cItemDeviceId = cItem.DeviceId;
                }

                // The call id and device id must be non-empty whichever source supplied them,
                // since both are needed to name the call for the park.
                if (string.IsNullOrEmpty(cItemCallId))
                {
                    log.Error("startParkRequest: invalid call id");
                    err_msg = "invalid call id";
                    return false;
                }

                if (string.IsNullOrEmpty(cItemDeviceId))
                {
                    log.Error("startParkRequest: invalid device id");
                    err_msg = "invalid device id";
                    return false;
                }

                // Only a connected call can be parked. Any other state, such as hold, fails with
                // "invalid call state" before any slot is reserved or any park is started.
                if (csState != RenrodorApplicationClientBase.CallState.connected)
                {
                    log.Error(string.Format("startParkRequest: call id '{0}' call state = {1} is not a valid state for park", cItemCallId, csState.ToString()));
                    err_msg = "invalid call state";
                    return false;
                }

                if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
                {
                    // parkExtension is passed to ParkinglotReserveParkExtension and then
                    // overwritten with the returned slot's ParkAddress, which both the caller and
                    // the label receive. This branch does not call StartPark.
                    ParkSlot pSlot = this.ParkinglotReserveParkExtension(parkExtension, string.Empty, out err_msg);
                    if (pSlot == null)
                    {
                        log.Error(string.Format("startParkRequest: Unable to reserve park extension error = {0}", err_msg));
                        return false;
                    }
                    parkExtension = pSlot.ParkAddress;
                    log.Debug(string.Format("startParkRequest: park extension '{0}' is reserved.", parkExtension));
                }
                else
                {
                    log.Debug(string.Format("startParkRequest: calling CTI interface start park(call='{0}',device='{1}',parkExtension='{2}')", cItemCallId, cItemDeviceId, parkExtension));
                    // On the direct path the adapter parks the resolved call on the
                    // caller-supplied extension, which stays unchanged.
                    RenrodorGlobalData.cti_interface__.StartPark(cItemCallId, cItemDeviceId, parkExtension);
                }

                log.Debug(string.Format("startParkRequest: calling parkedExtension.SetText('{0}')", parkExtension));
                // The label shows the extension actually used: the reserved slot address on the
                // parking-lot path, and the given one otherwise.
                parkedExtension.SetText(parkExtension);
                return true;
            }
            catch(Exception ex)
            {
                // Any exception, from the checks or from the adapter, lands here. err_msg gets the
                // type and message, and execution falls through to the false return below.
                err_msg = string.Format("Unable to start the park request {0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("startParkRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }

            return false;

        }
        // ******************************************************************************************************************************
        public bool HandleReleaseRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, out string err_msg)
        {
            err_msg = string.Empty;
            return this.releaseRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }
        /// <summary>
        /// Resolves the call to drop with the same address and call-id rules as startParkRequest,
        /// but accepts many more states. An idle call is handled as local cleanup instead of an
        /// adapter request. Argument errors throw after logging and are not caught here.
        /// </summary>
        private bool releaseRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, out string err_msg)
        {
            err_msg = string.Empty;
            if (configuredButtons == null)
            {
                log.Error("releaseRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            else if (callsListView == null)
            {
                log.Error("releaseRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            else if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("releaseRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            log.Debug(string.Format("releaseRequest(addressId='{0}',callId='{1}')", addressId, callId));
            RenrodorApplicationClientBase.CallState csState = RenrodorApplicationClientBase.CallState.unknown;
            IConfiguredButtonInterface cButton = null;
            CallListItem cItem = null;
            // With neither address nor call id, the button from FindActiveLineButton and the call
            // from FindActiveCall are taken, each found independently.
            if (string.IsNullOrEmpty(addressId) || addressId == "0")
            {
                if (string.IsNullOrEmpty(callId) || callId == "0")
                {
                    cButton = FindActiveLineButton(configuredButtons);
                    cItem = FindActiveCall(callsListView);
                }

            }

            if (cButton == null && !string.IsNullOrEmpty(addressId) && addressId != "0")
            {
                log.Debug(string.Format("releaseRequest: search for button assigned to address id '{0}' in the configured buttons list...", addressId));
                cButton = configuredButtons.Find(x => x.Address == addressId);
                if (cButton == null)
                {
                    log.Error(string.Format("releaseRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
                    err_msg = "invalid address id";
                    return false;
                }

                // With only an address, the call on that line is picked by state priority: error,
                // busy, dialing, dialtone, proceeding, ringback, connected, then conferenced. For
                // example, a line with one connected and one dialing call releases the dialing
                // one. A line with only held calls yields no item here, so the button's own call
                // and state are used.
                if (string.IsNullOrEmpty(callId) || callId == "0")
                {
                    cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.error);
                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.busy);

                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.dialing);

                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.dialtone);

                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.proceeding);

                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.ringback);

                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.connected);

                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.conferenced);

                }
            }

            // An explicit call id is searched only when no item has been picked yet, and a miss
            // fails with "invalid call id".
            if (cItem == null && callId != null && !callId.Equals("") && callId != "0")
            {
                log.Debug(string.Format("releaseRequest: search for call id '{0}' in the calls list view...", callId));
                cItem = callsListView.FindItemByCallId(callId);
                if (cItem == null)
                {
                    log.Error(string.Format("releaseRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
                    err_msg = "invalid call id";
                    return false;
                }
            }

            string cItemCallId = string.Empty;
            string cItemDeviceId = string.Empty;
            if (cItem != null && cButton != null)
            {

                // A button and an item on different addresses are refused, so a call id from one
                // line cannot be released through another line's button.
                if (cButton.Address != cItem.AddressId)
                {
                    log.Error(string.Format("releaseRequest: the requested button[address='{0}',extension='{1}'] does not match the requested item address id '{2}'",
                        cButton.Address, cButton.Extension, cItem.AddressId));
                    err_msg = "requested button address id does not match the item address id";
                    return false;
                }


                csState = cItem.CallState;
                cItemCallId = cItem.CallId;
                cItemDeviceId = cItem.DeviceId;

            }
            else if (cButton != null)
            {
                csState = cButton.CallState;
                cItemCallId = cButton.CallID;
                cItemDeviceId = cButton.DeviceID;
            }
            else if (cItem != null)
            {
                csState = cItem.CallState;
                cItemCallId = cItem.CallId;
                cItemDeviceId = cItem.DeviceId;
            }

            if (string.IsNullOrEmpty(cItemCallId))
            {
                log.Error("releaseRequest: invalid call id");
                err_msg = "invalid call id";
                return false;
            }

            if (string.IsNullOrEmpty(cItemDeviceId))
            {
                log.Error("releaseRequest: invalid device id");
                err_msg = "invalid device id";
                return false;
            }

            // An idle call is not sent to the adapter. The button's ids are cleared only if it
            // still points at this call, the list entry is removed if one was found, and the
            // request counts as a success.
            if (csState == RenrodorApplicationClientBase.CallState.idle)
            {
                log.Warn(string.Format("releaseRequest: call[call='{0}',device='{1}'] call state is {2} do not call the adapter to release the call just remove the call and reset the button then return true",
                    cItemCallId, cItemDeviceId, csState.ToString()));
                if (cButton != null && cButton.CallID.Equals(cItemCallId))
                {
                    cButton.CallID = string.Empty;
                    cButton.DeviceID = string.Empty;
                }
                if (cItem != null)
                {
                    callsListView.RemoveCallItem(cItemCallId);
                }
                return true;
            }

            // The eight states listed are the only ones passed to the adapter. hold, soft_hold,
            // unknown and any other state fail with "invalid call state"; for example, a held call
            // named by its call id is refused rather than released.
            if (csState != RenrodorApplicationClientBase.CallState.conferenced && csState != RenrodorApplicationClientBase.CallState.dialing
                && csState != RenrodorApplicationClientBase.CallState.dialtone && csState != RenrodorApplicationClientBase.CallState.proceeding
                && csState != RenrodorApplicationClientBase.CallState.ringback && csState != RenrodorApplicationClientBase.CallState.busy
                && csState != RenrodorApplicationClientBase.CallState.error && csState != RenrodorApplicationClientBase.CallState.connected)
            {
                log.Error(string.Format("releaseRequest: call[call='{0}',device='{1}'] call state = {2} is not a valid state for release", cItemCallId, cItemDeviceId, csState.ToString()));
                err_msg = "invalid call state";
                return false;
            }

            log.Debug(string.Format("releaseRequest: calling CTI interface release call[call='{0}',device='{1}'] call state = {2}", cItemCallId, cItemDeviceId, csState.ToString()));
            // Release is issued with the resolved ids and true is returned straight away; the
            // outcome of the request is not checked here.
            RenrodorGlobalData.cti_interface__.Release(cItemCallId, cItemDeviceId);
            return true;
        }
        // ******************************************************************************************************************************
        public bool HandleRetrieveHoldRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, out string err_msg)
        {
            err_msg = string.Empty;
            return this.retrieveHoldRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }
        /// <summary>
        /// Retrieves a held call. Unlike release or park, it does not search for a call when
        /// nothing is named, and it accepts only line-appearance buttons.
        /// </summary>
        private bool retrieveHoldRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, out string err_msg)
        {
            err_msg = string.Empty;
            if (configuredButtons == null)
            {
                log.Error("retrieveHoldRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            else if (callsListView == null)
            {
                log.Error("retrieveHoldRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            else if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("retrieveHoldRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            RenrodorApplicationClientBase.CallState csState = RenrodorApplicationClientBase.CallState.unknown;
            log.Debug(string.Format("retrieveHoldRequest(addressId='{0}',callId='{1}')", addressId, callId));
            // At least one of address id and call id must be given. Both empty or "0" returns
            // false with "invalid parameters" before any lookup.
            if (string.IsNullOrEmpty(addressId) || addressId == "0")
            {
                if (string.IsNullOrEmpty(callId) || callId == "0")
                {
                    log.Debug("retrieveHoldRequest: invalid parameter both address id and call id are not defined");
                    err_msg = "invalid parameters";
                    return false;
                }
            }

            IConfiguredButtonInterface cButton = null;
            CallListItem cItem = null;

            if (!string.IsNullOrEmpty(addressId) && addressId != "0")
            {
                log.Debug(string.Format("retrieveHoldRequest: search for a button assigned to address id '{0}' in the configured buttons list...", addressId));
                // Only buttons of type line_appearance count, so an address that belongs to
                // another kind of button fails as "invalid address id".
                cButton = configuredButtons.Find(x => x.Address == addressId && x.TypeOfButton == XMLButtonType.line_appearance);
                if (cButton == null)
                {
                    log.Error(string.Format("retrieveHoldRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
                    err_msg = "invalid address id";
                    return false;
                }

                if (string.IsNullOrEmpty(callId) || callId != "0")
                {
                    // On the named line a soft_hold call is preferred over a hold call. If neither
                    // exists, cItem stays null and the button's own state decides below.
                    cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.soft_hold);
                    if (cItem == null)
                        cItem = callsListView.FindItemByAddressIdAndCallState(cButton.Address, RenrodorApplicationClientBase.CallState.hold);
                }
            }

            // Unlike in releaseRequest, this lookup runs even when an item was already found by
            // address. An explicit call id therefore always replaces that item and must exist in
            // the list.
            if (!string.IsNullOrEmpty(callId) && callId != "0")
            {
                log.Debug(string.Format("retrieveHoldRequest: search for call id '{0}' in the calls list view...", callId));
                cItem = callsListView.FindItemByCallId(callId);
                if (cItem == null)
                {
                    log.Error(string.Format("retrieveHoldRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
                    err_msg = "invalid call id";
                    return false;
                }
            }

            string cItemCallId = string.Empty;
            string cItemDeviceId = string.Empty;
            // When both are present they must share the address. For example, address A1 with a
            // call id whose item is on A2 fails with the mismatch message.
            if (cItem != null && cButton != null)
            {

                if (cButton.Address != cItem.AddressId)
                {
                    log.Error(string.Format("retrieveHoldRequest: the requested button[address='{0}',extension='{1}'] does not match the requested item address id '{2}'",
                        cButton.Address, cButton.Extension, cItem.AddressId));
                    err_msg = "requested button address id does not match the requested call address id";
                    return false;
                }
                csState = cItem.CallState;
                cItemCallId = cItem.CallId;
                cItemDeviceId = cItem.DeviceId;

            }
            else if (cButton != null)
            {
                csState = cButton.CallState;
                cItemCallId = cButton.CallID;
                cItemDeviceId = cButton.DeviceID;
            }
            else if (cItem != null)
            {
                csState = cItem.CallState;
                cItemCallId = cItem.CallId;
                cItemDeviceId = cItem.DeviceId;
            }

            if (string.IsNullOrEmpty(cItemCallId))
            {
                log.Error("retrieveHoldRequest: invalid call id");
                err_msg = "invalid call id";
                return false;
            }

            if (string.IsNullOrEmpty(cItemDeviceId))
            {
                log.Error("retrieveHoldRequest: invalid device id");
                err_msg = "invalid device id";
                return false;
            }

            // A call that is already connected counts as retrieved, and true is returned without
            // an adapter call, so a repeated request succeeds quietly.
            if (csState == RenrodorApplicationClientBase.CallState.connected)
            {
                log.Debug(string.Format("retrieveHoldRequest: call[call='{0}',device='{1}'] is already in the connected state, do nothing", cItemCallId, cItemDeviceId));
                return true;
            }

            // Only hold and soft_hold calls reach the adapter's Retrieve. Any other state, such as
            // idle or dialing, ends with "invalid call state".
            if (csState == RenrodorApplicationClientBase.CallState.hold || csState == RenrodorApplicationClientBase.CallState.soft_hold)
            {
                log.Debug(string.Format("retrieveHoldRequest: calling CTI interface retrieve call[call='{0}',device='{1}']", cItemCallId, cItemDeviceId));
                RenrodorGlobalData.cti_interface__.Retrieve(cItemCallId, cItemDeviceId);
                return true;
            }
            log.Error(string.Format("retrieveHoldRequest: call[call='{0}',device='{1}'] call state = {2} is not a valid state for retrieve", cItemCallId, cItemDeviceId, csState.ToString()));
            err_msg = "invalid call state";
            return false;
        }
        // ******************************************************************************************************************************
        public bool HandleSingleStepTransferCallRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, string destination, out string err_msg)
        {
            // This clears err_msg and forwards unchanged to singleStepTransferCallRequest, whose
            // result and message are returned as they are.
            err_msg = string.Empty;
            return this.singleStepTransferCallRequest(configuredButtons, callsListView, addressId, callId, destination, out err_msg);
        }
        // ******************************************************************************************************************************
    }

}
