/*
 * Resolves which line button or listed call a transfer or button press refers to, checks its call
 * state, and sends the matching request (single step transfer, retrieve, answer or make call)
 * through the shared CTI interface object in RenrodorGlobalData. It also keeps a per-call store in
 * callInformation__, keyed by call id: UpdateCallInformation, UpdateCallInformationUsingCallState
 * and SetCallInformation write to it or remove entries, and GetCallInformationList,
 * SetCallDetailListView and GetDisplayStringUsingCallInformation read from it. The fields
 * OriginalConsultationCall, OriginalLine and ConsultationCall track one transfer or consultation
 * at a time. singleStepTransferCallRequest sets the first two, and handleBusyCallState both reads
 * and sets them. AddConfiguredButton puts each button into an idle, lamp-off starting state, and
 * the bridged and busy handlers later overwrite that state and push it out through
 * RenrodorAsyncListenerSocket.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using Renrodor_CSTA2OAI;
using System.Drawing;

namespace TorneLio
{
    /// <summary>
    /// Common Business logic that can be used by a Form Implementation.
    /// </summary>
    public partial class RenrodorFormBusinessLogic
    {
        #region public methods

        /// <summary>
        /// this function is called to do a single step transfer from the border integration software
        /// </summary>
        /// <param name="configuredButtons">list of configured buttons</param>
        /// <param name="callsListView">call list view</param>
        /// <param name="addressId">address id</param>
        /// <param name="callId">call id</param>
        /// <param name="destination">destination</param>
        /// <param name="err_msg">error message</param>
        /// <returns>returns true if success otherwise false</returns>
        private bool singleStepTransferCallRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, string destination, out string err_msg)
        {
            // err_msg is cleared first, so a true result always comes with an empty message. Each
            // false return below sets its own text.
            err_msg = string.Empty;
                
            // Missing arguments and a missing CTI object throw. Only failures to find a line or
            // call lead to a false return with err_msg set.
            if (configuredButtons == null)
            {
                log.Error(string.Format("singleStepTransferCallRequest: invalid configured buttons list"));
                throw new ArgumentNullException("configured buttons list");
            }

            if (callsListView == null)
            {
                log.Error(string.Format("singleStepTransferCallRequest: invalid calls list view"));
                throw new ArgumentNullException("calls list view");
            }

            if (string.IsNullOrEmpty(destination))
            {
                log.Error(string.Format("singleStepTransferCallRequest: invalid destination"));
                throw new ArgumentNullException("destination");
            }

            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error(string.Format("singleStepTransferCallRequest: invalid CTI adapter object"));
                throw new NullReferenceException("invalid CTI adapter object");
            }

            // A non-empty OriginalConsultationCall means a transfer or consultation is already
            // tracked, so only one may be in progress at a time. It is set below on success.
            if (!string.IsNullOrEmpty(OriginalConsultationCall))
            {
                log.Debug(string.Format("singleStepTransferCallRequest: there is already a consultation call in progress."));
                err_msg = "there is already a consultation call in progress";
                return false;
            }

            // The target is resolved in up to three passes. With no address and no call id, the
            // first connected call in the list is used. With an address, the button for that
            // address is used, along with that line's connected call when no call id is given.
            // With a call id, the call is looked up by id. For example, addressId "" and callId
            // "12" skips the first two passes and finds the item by call id. The code treats "0"
            // the same as empty for both ids.
            IConfiguredButtonInterface button = null;
            CallListItem item = null;
            if (string.IsNullOrEmpty(addressId) || addressId.Equals("0"))
            {
                if ((string.IsNullOrEmpty(callId) || callId.Equals("0")))
                {
                    log.Debug(string.Format("singleStepTransferCallRequest: search for a connected call state..."));
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.connected);
                    if (item == null)
                    {
                        log.Error(string.Format("singleStepTransferCallRequest: Unable to find a connected call state in the calls list view to transfer"));
                        err_msg = "Unable to find an active call to transfer";
                        return false;
                    }
                    log.Debug(string.Format("singleStepTransferCallRequest: found a connected call state item call id = '{0}' address id = '{1}'",item.CallId,item.AddressId));
                    // The button may stay null when no configured button has this address.
                    // OriginalLine then falls back to item.AddressId below.
                    button = configuredButtons.Find(x => x.Address == item.AddressId);
                }
            }

            // When this block runs, the button for the address is required, and a missing one is
            // an error. A missing connected call on that line is not an error here, because the
            // button's own state is used further down.
            if (!string.IsNullOrEmpty(addressId) && !addressId.Equals("0") && (button == null))
            {
                log.Debug(string.Format("singleStepTransferCallRequest: search for a button assigned to address id '{0}' in the configured buttons list",addressId));
                button = configuredButtons.Find(x => x.Address == addressId);
                if (button == null)
                {
                    log.Error(string.Format("singleStepTransferCallRequest: Unable to find any button with the requested address '{0}' in the configured buttons list",addressId));
                    err_msg = "invalid address id";
                    return false;
                }
                // An empty call id or "0" looks for the connected call on this line. A real one is
                // looked up by call id below.
                if (string.IsNullOrEmpty(callId) || callId.Equals("0"))
                {
                    // This lookup may return null. For example, if the line is on hold there is no
                    // connected item, and the button's own call state (hold) is then checked. That
                    // state fails the connected test below.
                    item = callsListView.FindItemByAddressIdAndCallState(button.Address, RenrodorApplicationClientBase.CallState.connected);
                }
            }

            // This pass runs only when an explicit call id was given and no item was found yet. It
            // also runs when an address was given, so the item can end up on a different line from
            // the button.
            if (!string.IsNullOrEmpty(callId) && !callId.Equals("0") && (item == null))
            {
                log.Debug(string.Format("singleStepTransferCallRequest: search for call id '{0}' in the calls list view...",callId));
                item = callsListView.FindItemByCallId(callId);
                if (item == null)
                {
                    log.Error(string.Format("singleStepTransferCallRequest: Unable to find the requested call id '{0}' in the calls list view",callId));
                    err_msg = "invalid call id";
                    return false;
                }
            }

            // The call id, device id and state come from the list item when one was found, and
            // from the button otherwise. The list item always takes precedence over the button.
            string tcallid = string.Empty;
            string tdeviceid = string.Empty;
            RenrodorApplicationClientBase.CallState callstate = RenrodorApplicationClientBase.CallState.unknown;
            if (item != null)
            {
                callstate = item.CallState;
                tcallid = item.CallId;
                tdeviceid = item.DeviceId;
            }
            else if (button != null)
            {
                callstate = button.CallState;
                tcallid = button.CallID;
                tdeviceid = button.DeviceID;
            }
            else
            {
                log.Error(string.Format("singleStepTransferCallRequest: Unable to find a connected call to transfer from the parameters"));
                err_msg = "invalid parameters";
                return false;
            }

            // Only a connected call can be transferred. For example, a call in ringback or hold
            // gets "invalid call state" and changes nothing.
            if (callstate != RenrodorApplicationClientBase.CallState.connected)
            {
                log.Error(string.Format("singleStepTransferCallRequest: call[call='{0}',device='{1}'] call state = {2} is not a valid state for single step transfer",tcallid,tdeviceid,callstate.ToString()));
                err_msg = "invalid call state";
                return false;
            }

            // OriginalLine and OriginalConsultationCall are set before the CTI request. This
            // blocks a second transfer at the check above while this one is pending.
            if (button != null)
            {
                // The button's address is preferred for OriginalLine, so when both an address and
                // a call id were given, the requested line is the one recorded.
                OriginalLine = button.Address;
            }
            else
                OriginalLine = item.AddressId;       
            OriginalConsultationCall = tcallid;

            log.Debug(string.Format("singleStepTransferCallRequest: calling CTI interface single step transfer call[call='{0}',device='{1}'] to transfer destination '{2}'",tcallid,tdeviceid,destination));
            // True is returned once the request has been handed to the CTI interface, without
            // waiting for the transfer to finish. OriginalConsultationCall stays set, so later
            // transfer requests keep being refused until something else clears it.
            RenrodorGlobalData.cti_interface__.SingleStepTransferCall(tcallid,tdeviceid,destination);

            return true;           
        }

        /// <summary>
        /// This function is called when an address line button is pressed.
        /// </summary>
        /// <param name="dialpad">dial pad</param>
        /// <param name="configuredButtons">configured buttons</param>
        /// <param name="callsListView">calls list view</param>
        /// <param name="btn">button to be pressed</param>
        /// <param name="err_msg">error message</param>
        /// <returns>true if success otherwise error</returns>
        public bool PressButton(IRenrodorButton[] dialpad, List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, IConfiguredButtonInterface btn, out string err_msg)
        {
            // As in the transfer method, null arguments and a missing CTI object throw before the
            // try block, so the catch below never sees them.
            err_msg = string.Empty;
            if (dialpad == null)
            {
                log.Error(string.Format("PressButton: invalid dial pad"));
                throw new ArgumentNullException("dial pad");
            }
            if (callsListView == null)
            {
                log.Error(string.Format("PressButton: invalid calls list view"));
                throw new ArgumentNullException("calls list view");
            }
            if (configuredButtons == null)
            {
                log.Error(string.Format("PressButton: invalid configured buttons list"));
                throw new ArgumentNullException("configured buttons list");
            }
            if (btn == null)
            {
                log.Error(string.Format("PressButton: invalid button object"));
                throw new ArgumentNullException("button");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error(string.Format("PressButton: invalid CTI adapter object"));
                throw new NullReferenceException("invalid CTI adapter object");
            }
            
            // Any exception thrown while handling the press is turned into a false result, with
            // the exception type and message in err_msg.
            try
            {
                log.Debug(string.Format("PressButton: Clicking button[id={0},address={1},extension='{2}',button={3}]", btn.ID, btn.Address, btn.Extension, btn.ButtonID));

                // A button that is not a line appearance skips everything and returns false at the
                // end with err_msg still empty.
                if (btn.TypeOfButton == XMLButtonType.line_appearance)
                {

                    // Every non-idle state must have a call id that exists in the calls list and a
                    // device id. This is checked before the switch, so even states that do
                    // nothing, such as connected, return false when these are missing.
                    if (btn.CallState != RenrodorApplicationClientBase.CallState.idle)
                    {
                        if (string.IsNullOrEmpty(btn.CallID))
                        {
                            err_msg = "invalid call id";
                            log.Error(string.Format("PressButton: invalid button call id"));
                            return false;
                        }
                        else
                        {
                            log.Debug(string.Format("PressButton: Button[id={0},address={1},extension='{2}'] callId='{3}' deviceId='{4}' callState={5}",
                                                            btn.ID, btn.Address, btn.Extension, btn.CallID, btn.DeviceID, btn.CallState.ToString()));
                            if (callsListView.FindItemByCallId(btn.CallID) == null)
                            {
                                log.Error(string.Format("PressButton: Unable to find the button assigned call id '{0}' in the calls list view", btn.CallID));
                                err_msg = "invalid call id";
                                return false;
                            }
                            if (string.IsNullOrEmpty(btn.DeviceID))
                            {
                                err_msg = "invalid device id";
                                log.Error(string.Format("PressButton: invalid button device id"));
                                return false;
                            }
                        }
                    }

                    // The call state picks the action. Idle dials or arms dialling, hold
                    // retrieves, ring or bridged answers, the active and error states do nothing,
                    // and any other state is an error.
                    switch (btn.CallState)
                    {
                        case RenrodorApplicationClientBase.CallState.idle:
                            // Dialling works in two steps. If digits were collected before the
                            // line was pressed, they are dialled now on this line. Otherwise the
                            // line is remembered and the dial pad is armed for entering a
                            // destination.
                            if (!string.IsNullOrEmpty(dialString__))
                            {
                                string tdialString = dialString__;
                                string addressId = string.Empty;

                                // The pending dial string and requested function are cleared
                                // before the call is made, so a failed makeCallRequest does not
                                // leave the dial pad armed with old digits.
                                dialString__ = string.Empty;
                                this.RequestedFunction = RequestedButtonFunction.none;

                                // The dial pad colours go back to the control defaults, undoing
                                // the highlight set when dialling was armed.
                                setDialpadColor(dialpad, Control.DefaultForeColor, Control.DefaultBackColor);
                                if (RenrodorGlobalData.form__ != null)
                                    RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);

                                addressId = btn.Address;
                                // addressId is passed by ref and any change makeCallRequest makes
                                // is discarded here. The result and err_msg of makeCallRequest
                                // become this method's result.
                                return makeCallRequest(configuredButtons, ref addressId, tdialString, out err_msg);
                            }
                            else
                            {
                                // outDialAddressId__ keeps the line for the later dial, and
                                // RequestedFunction set to makecall marks the pending action. The
                                // LemonChiffon background shows that the dial pad is waiting for
                                // digits.
                                outDialAddressId__ = btn.Address;
                                RequestedFunction = RequestedButtonFunction.makecall;
                                if (RenrodorGlobalData.form__ != null)
                                    RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the outbound destination");
                                setDialpadColor(dialpad, Control.DefaultForeColor, Color.LemonChiffon);
                                return true;
                            }

                        // In these states a press has no effect but still counts as success, so
                        // the caller shows no error.
                        case RenrodorApplicationClientBase.CallState.connected:
                        case RenrodorApplicationClientBase.CallState.busy:
                        case RenrodorApplicationClientBase.CallState.dialtone:
                        case RenrodorApplicationClientBase.CallState.dialing:
                        case RenrodorApplicationClientBase.CallState.proceeding:
                        case RenrodorApplicationClientBase.CallState.ringback:
                        case RenrodorApplicationClientBase.CallState.conferenced:
                        case RenrodorApplicationClientBase.CallState.error:
                            log.Debug(string.Format("PressButton: button[id={0},address={1},extension='{2}'] call state is {3} do nothing",
                                                                btn.ID,btn.Address,btn.Extension,btn.CallState.ToString()));
                            return true;

                        // Both hold and soft_hold send a Retrieve with the button's call and
                        // device ids. These ids were checked to be present before the switch.
                        case RenrodorApplicationClientBase.CallState.hold:
                        case RenrodorApplicationClientBase.CallState.soft_hold:
                            log.Debug(string.Format("PressButton: button[id={0},address={1},extension='{2}'] call state is {3}, sending Retrieve request with call[call='{4}',device='{5}'] to the interface",
                                                                btn.ID, btn.Address, btn.Extension, btn.CallState.ToString(), btn.CallID, btn.DeviceID));
                            RenrodorGlobalData.cti_interface__.Retrieve(btn.CallID, btn.DeviceID);
                            return true;

                        // Ring and bridged both send an Answer, so pressing a bridged line picks
                        // up the shared call on this device.
                        case RenrodorApplicationClientBase.CallState.ring:
                        case RenrodorApplicationClientBase.CallState.bridged:
                            log.Debug(string.Format("PressButton: button[id={0},address={1},extension='{2}'] call state is ring, sending Answer request with call[call='{3}',device='{4}'] to the interface",
                                                                btn.ID, btn.Address, btn.Extension, btn.CallID, btn.DeviceID));
                            RenrodorGlobalData.cti_interface__.AnswerCall(btn.CallID, btn.DeviceID);
                            return true;

                        // Unhandled states, such as unknown, leave the switch with err_msg set and
                        // reach the final false return.
                        default:
                            err_msg = "invalid call state";
                            log.Error(string.Format("PressButton: invalid call state; button[id={0},address={1},extension='{2}'] call state = {3} not sending request to the interface.",
                                                                btn.ID, btn.Address, btn.Extension, btn.CallState.ToString()));
                            break;
                    }

                }
            }
            catch (Exception exc)
            {
                // err_msg carries the exception type name as well as its message.
                err_msg = string.Format("Unable to press button {0} = {1}", exc.GetType().ToString(), exc.Message);
                log.Error(string.Format("PressButton: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }

            // This is reached by the default case, by a caught exception, and by buttons that are
            // not line appearances.
            return false;
        }

        /// <summary>
        /// This function is called to retrieve the list of internal DNs associated with this server
        /// </summary>
        /// <param name="configuredButtons">list of configured buttons</param>
        /// <returns>A list of internal DN containing addressId, extension and type</returns>
        public List<DN> RetrieveDNList(List<IConfiguredButtonInterface> configuredButtons)
        {
            // A null list and an empty list both throw. A non-empty list with no line appearance
            // buttons returns an empty list instead.
            if (configuredButtons == null)
            {
                throw new ArgumentNullException("configured buttons list");
            }

            if (configuredButtons.Count == 0)
            {
                throw new ArgumentException("configured buttons list is empty");
            }

            // dntype is assigned in every branch for each button, so no value carries over from
            // one button to the next.
            DNType dntype = DNType.UNKNOWN;
            List<DN> dns = new List<DN>();

            // Only line appearance buttons produce a DN. Other button types are skipped.
            foreach (IConfiguredButtonInterface button in configuredButtons)
            {
                if (button.TypeOfButton == XMLButtonType.line_appearance)
                {
                    // The flags are checked in a fixed order: ACD, then Private, then Bridge. For
                    // example, a button with both PrivateLine and BridgeLine set is reported as
                    // Private. A button with none of them set is UNKNOWN.
                    if (button.ACDLine)
                    {
                        dntype = DNType.ACD;
                    }
                    else if (button.PrivateLine)
                    {
                        dntype = DNType.Private;
                    }
                    else if (button.BridgeLine)
                    {
                        dntype = DNType.Bridge;
                    }
                    else
                    {
                        dntype = DNType.UNKNOWN;
                    }

                    // The DN address comes from the button's ID, not from its Address. Int32.Parse
                    // throws FormatException for a non-numeric ID and OverflowException for one
                    // outside the int range, which aborts the whole list.
                    DN adn = new DN { AddressId = Int32.Parse(button.ID), Extension = button.Extension, Type = dntype };
                    if (adn != null)
                        dns.Add(adn);
                }
            }

            return dns;
        }

        /// <summary>
        /// This function is called to display the call information to the call detail list view
        /// </summary>
        /// <param name="callid">call id</param>
        /// <param name="listView">call detail list view</param>
        public void SetCallDetailListView(string callid, IDetailListView listView) 
        {
            // A whitespace-only call id is rejected here with IsNullOrWhiteSpace.
            // GetCallInformationList only rejects null or empty ids.
            if (string.IsNullOrWhiteSpace(callid))
            {
                throw new ArgumentNullException("call id");
            }

            if (listView == null)
            {
                throw new ArgumentNullException("call detail listview");
            }

            // With no stored information, the view is not updated and keeps whatever it showed
            // before. Only an error is logged.
            List<CallInformation> calldata = GetCallInformationList(callid);
            if (calldata == null || (calldata.Count == 0))
            {
                log.Error(string.Format("SetCallDetailListView: there are no call information associated with the call id '{0}'",callid));
                return;
            }

            // The view receives the list object held in the dictionary itself, not a copy made
            // here.
            listView.UpdateCallDetailInformation(calldata);
        }

        /// <summary>
        /// This function is called to retrieve call information from the call information dictionary
        /// </summary>
        /// <param name="callid">call id</param>
        /// <returns></returns>
        public List<CallInformation> GetCallInformationList(string callid)
        {
            // A null or empty id throws. An id that is simply unknown returns null instead.
            if (string.IsNullOrEmpty(callid))
            {
                log.Error(string.Format("GetCallInformationList: invalid call id"));
                throw new ArgumentNullException("call id");
            }
            // Callers must handle null for an unknown id. A known id returns the stored list
            // itself, so changes to it change the stored entry.
            if (!this.callInformation__.ContainsKey(callid))
            {
                log.Warn(string.Format("setCallDetailListView: there are no call information for call id '{0}'", callid));
                return null;
            }
            return this.callInformation__[callid];
        }

        /// <summary>
        /// This function is called to get the display string from the call information
        /// </summary>
        /// <param name="callsListView">call list view</param>
        /// <param name="configuredButtons">list of configured buttons</param>
        /// <param name="inCallId">call Id</param>
        /// <returns></returns>
        public string GetDisplayStringUsingCallInformation(ICallListItemInterface callsListView, List<IConfiguredButtonInterface> configuredButtons, string inCallId)
        {
            if (configuredButtons == null)
            {
                log.Error(string.Format("GetDisplayStringUsingCallInformation: invalid configured buttons list"));
                throw new ArgumentNullException("configured buttons list");
            }
            if (callsListView == null)
            {
                log.Error(string.Format("GetDisplayStringUsingCallInformation: invalid calls list view"));
                throw new ArgumentNullException("calls list view");
            }

            // A call is chosen from the calls list, then from the line buttons, and finally
            // inCallId is used. The DISPLAY value stored for the chosen call id is returned, or an
            // empty string.
            log.Debug(string.Format("GetDisplayStringUsingCallInformation(callId='{0}')",inCallId));
            string display = string.Empty;
            CallListItem item = null;
            // With no calls in the list, the result is empty right away, even when inCallId has
            // stored information.
            int count = callsListView.CallListItemCount;
            if (count == 0)
            {
                log.Debug(string.Format("GetDisplayStringUsingCallInformation: There are no calls set the display to empty"));
                return display;
            }
            // A single call is used whatever its state. With more calls, one is picked by state
            // through the chain below.
            if (count == 1)
            {
                item = callsListView.GetFirstItem();
            }
            // States are tried in priority order: connected, error, busy, dialing, dialtone,
            // proceeding, ringback, conferenced, soft_hold. Ring, hold and bridged are not in the
            // chain. For example, two calls in hold and ring leave item null and go on to the
            // button scan.
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.connected);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.error);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.busy);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.dialing);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.dialtone);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.proceeding);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.ringback);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.conferenced);
            if (item == null)
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.soft_hold);
                        
            // If the chosen call has stored information, its display is returned at once, empty
            // when it holds no DISPLAY entry. Otherwise the button scan below is tried.
            if ((item != null) && (!string.IsNullOrEmpty(item.CallId)) && this.callInformation__.ContainsKey(item.CallId))
            {
                // The loop does not stop at the first match, so if several entries are named
                // DISPLAY the last one wins. The name match ignores case through ToUpper.
                foreach (CallInformation info in this.callInformation__[item.CallId])
                {
                    if (info.Name.ToUpper().Equals("DISPLAY"))
                    {
                        display = info.Value;
                        log.Debug(string.Format("GetDisplayStringUsingCallInformation: using item callid='{0}' callstate={1} display='{2}' as the display",
                                                            item.CallId,item.CallState.ToString(),display));
                    }
                }
                return display;
            }
            // find the connected call or dialing call or ringing call or busy call
            RenrodorApplicationClientBase.CallState dstate = RenrodorApplicationClientBase.CallState.unknown;
            string dcallid = string.Empty;
            string dbutton = string.Empty;
            // Only line appearance buttons with a call id are considered. Hold, bridged,
            // conferenced and idle buttons match no case and are ignored. Trace: buttons [ring A,
            // busy B, dialing C] give ring, then busy replaces it, then dialing replaces that, so
            // C is chosen.
            foreach (IConfiguredButtonInterface button in configuredButtons)
            {
                if ((button.TypeOfButton == XMLButtonType.line_appearance) && (!string.IsNullOrEmpty(button.CallID)))
                {
                    switch (button.CallState)
                    {
                        case RenrodorApplicationClientBase.CallState.dialtone:
                        case RenrodorApplicationClientBase.CallState.dialing:
                        case RenrodorApplicationClientBase.CallState.proceeding:
                        case RenrodorApplicationClientBase.CallState.ringback:
                            // Inside the switch, continue moves on to the next button, leaving the
                            // current choice unchanged.
                            if (dstate == RenrodorApplicationClientBase.CallState.connected)
                                continue;
                            dstate = button.CallState;
                            dcallid = button.CallID;
                            dbutton = button.ButtonID;
                            break;

                        // Connected always replaces the current choice, so if several buttons are
                        // connected the last one is used.
                        case RenrodorApplicationClientBase.CallState.connected:
                            dstate = button.CallState;
                            dcallid = button.CallID;
                            dbutton = button.ButtonID;
                            break;

                        case RenrodorApplicationClientBase.CallState.soft_hold:
                            if ((dstate == RenrodorApplicationClientBase.CallState.connected) ||
                                (dstate == RenrodorApplicationClientBase.CallState.dialtone) ||
                                (dstate == RenrodorApplicationClientBase.CallState.proceeding) ||
                                (dstate == RenrodorApplicationClientBase.CallState.ringback) ||
                                (dstate == RenrodorApplicationClientBase.CallState.dialing))
                                continue;
                            dstate = button.CallState;
                            dcallid = button.CallID;
                            dbutton = button.ButtonID;
                            break;

                        case RenrodorApplicationClientBase.CallState.busy:
                        case RenrodorApplicationClientBase.CallState.error:
                            if ((dstate == RenrodorApplicationClientBase.CallState.connected) ||
                                (dstate == RenrodorApplicationClientBase.CallState.dialtone) ||
                                (dstate == RenrodorApplicationClientBase.CallState.proceeding) ||
                                (dstate == RenrodorApplicationClientBase.CallState.ringback) ||
                                (dstate == RenrodorApplicationClientBase.CallState.dialing) ||
                                (dstate == RenrodorApplicationClientBase.CallState.soft_hold))
                                continue;
                            dstate = button.CallState;
                            dcallid = button.CallID;
                            dbutton = button.ButtonID;
                            break;

                        // Ring ranks lowest. It is taken only while dstate is still unknown, and
                        // any later qualifying state replaces it.
                        case RenrodorApplicationClientBase.CallState.ring:
                            if (dstate == RenrodorApplicationClientBase.CallState.unknown)
                            {
                                dstate = button.CallState;
                                dcallid = button.CallID;
                                dbutton = button.ButtonID;
                            }
                            break;
                    }
                }
            }

            // When no button qualifies, the caller's inCallId is used as the last fallback. It may
            // itself be null or empty, which yields an empty result.
            if (string.IsNullOrEmpty(dcallid))
            {
                dcallid = inCallId;
            }

            // The display is reset, so the result is empty unless the fallback call has a DISPLAY
            // entry. As above, the last DISPLAY entry found wins.
            display = string.Empty;
            if (!string.IsNullOrEmpty(dcallid) && this.callInformation__.ContainsKey(dcallid))
            {
                foreach (CallInformation info in this.callInformation__[dcallid])
                {
                    if (info.Name.ToUpper().Equals("DISPLAY"))
                    {
                        display = info.Value;
                        log.Debug(string.Format("GetDisplayStringUsingCallInformation: using buttonId={0} callid='{1}' callstate={2} display='{3}' as the display",
                                                            dbutton,dcallid,dstate.ToString(),display));
                    }
                }
            }

            return display;
        }

        /// <summary>
        /// This function is called to add a button to the list of configured buttons
        /// </summary>
        /// <param name="configuredButtons">list of configured buttons</param>
        /// <param name="button">button to be updated</param>
        /// <param name="Id">button Id</param>
        /// <param name="buttonId">Button Identifier</param>
        /// <param name="buttonType">button Type</param>
        /// <param name="extension">Extension</param>
        /// <param name="addressId">Address Identifier</param>
        /// <param name="lampId">lamp id</param>
        /// <param name="acdLine">set to true to enable ACD line</param>
        /// <param name="privateLine">set to true to enable Private Line</param>
        /// <param name="bridgeLine">set to true to enable Bridge Line</param>
        public void AddConfiguredButton(List<IConfiguredButtonInterface> configuredButtons, IConfiguredButtonInterface button, string Id, 
                                            string buttonId, XMLButtonType buttonType, string extension, string addressId, string lampId,
                                            bool acdLine, bool privateLine, bool bridgeLine)
        {
            // The supplied button object is filled in and appended to the list. Id, buttonId and
            // lampId are not validated, but extension and addressId must be non-empty.
            if (configuredButtons == null)
            {
                log.Error(string.Format("AddConfiguredButton: invalid configured buttons list"));
                throw new ArgumentNullException("configured buttons list");
            }

            if (button == null)
            {
                log.Error(string.Format("AddConfiguredButton: invalid configured button"));
                throw new ArgumentNullException("configured button");
            }

            if (string.IsNullOrEmpty(extension))
            {
                log.Error(string.Format("AddConfiguredButton: invalid extension"));
                throw new ArgumentNullException("extension");
            }

            if (string.IsNullOrEmpty(addressId))
            {
                log.Error(string.Format("AddConfiguredButton: invalid address id"));
                throw new ArgumentNullException("address id");
            }

            // Duplicates are detected by extension only. A second button with the same address or
            // Id is accepted. A duplicate extension throws and leaves both the list and the button
            // unchanged.
            IConfiguredButtonInterface dupbutton = configuredButtons.Find(x => x.Extension == extension);
            if (dupbutton != null)
            {
                log.Error(string.Format("AddConfiguredButton:  extension '{0}' is already assigned to button[id={1},address={2},buttonId={3}]",
                                                    extension,dupbutton.ID,dupbutton.Address,dupbutton.ButtonID));
                throw new ArgumentException(string.Format("extension '{0}' is already defined",extension));
            }

            log.Debug(string.Format("AddConfiguredButton: Add button[id={0},type={1},extension={2},address={3},button={4},lamp={5},acdLine={6},privateLine={7},bridgeLine={8}] to configured buttons list",
                                                Id, buttonType, extension, addressId, buttonId, lampId,acdLine.ToString(),privateLine.ToString(),bridgeLine.ToString()));

            // All call and lamp fields are reset to idle, off and normal with empty ids, whatever
            // the object held before. Later press and transfer logic relies on this starting
            // state.
            button.ID = Id;
            button.ButtonID = buttonId;
            button.TypeOfButton = buttonType;
            button.Extension = extension;
            button.Address = addressId;
            button.LampID = lampId;
            button.CallID = string.Empty;
            button.DeviceID = string.Empty;
            button.LampState = RenrodorApplicationClientBase.LampState.off;
            button.CallState = RenrodorApplicationClientBase.CallState.idle;
            button.CallReason = RenrodorApplicationClientBase.CallReason.normal;

            button.ACDLine = acdLine;
            button.PrivateLine = privateLine;
            button.BridgeLine = bridgeLine;

            // The colour is looked up from the idle state just set, and the button is enabled
            // before it becomes visible in the list.
            button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
            button.SetEnableFlag(true);

            configuredButtons.Add(button);
            
        }

        /// <summary>
        /// This function is called to update the call information associated with this call.
        /// </summary>
        /// <param name="callsListView">call list view</param>
        /// <param name="callid">call Id</param>
        /// <param name="callReason">call Reason associated with the call</param>
        /// <param name="callinfo">call information associated with the call</param>
        /// <returns>returns true if success otherwise error</returns>
        public bool UpdateCallInformation(ICallListItemInterface callsListView, string callid, RenrodorApplicationClientBase.CallReason callReason,
                                                                            List<CallInformation> callinfo)
        {
            // The call is logged before validation. callReason is an enum value, so formatting it
            // cannot fail even for invalid input.
            log.Debug(string.Format("UpdateCallInformation(call='{0}',reason={1})",callid,callReason.ToString()));

            if (callsListView == null)
            {
                log.Error(string.Format("UpdateCallInformation: invalid calls list view"));
                throw new ArgumentNullException("calls list view");
            }
            if (string.IsNullOrEmpty(callid))
            {
                log.Error(string.Format("UpdateCallInformation: invalid call id"));
                throw new ArgumentNullException("call id");
            }
            // Null or empty information returns false before anything is changed, so the call
            // reason is not updated either.
            if ((callinfo == null) || (callinfo.Count == 0))
            {
                return false;
            }

            // Only calls present in the calls list are updated. The address sent to listeners is
            // taken from that list item, not supplied by the caller.
            CallListItem item = callsListView.FindItemByCallId(callid);
            if (item == null)
            {
                return false;
            }

            string addressId = item.AddressId;

            // The entries are only logged here, numbered from 1. The loop does not change the
            // list.
            int consolidx = 1;
            foreach (CallInformation info in callinfo)
            {
                log.Debug(string.Format("UpdateCallInformation: info[{0}] name='{1}' value='{2}'",consolidx.ToString(),info.Name,info.Value));
                consolidx += 1;
            }

            // The reason is applied locally and sent to socket listeners before the information is
            // stored and sent. The reason is therefore already applied if SetCallInformation
            // throws.
            callsListView.UpdateCallReason(addressId, callid, callReason);
            RenrodorAsyncListenerSocket.SendCallReason(addressId, callid, callReason);

            // The caller's list object is what gets stored, so later changes the caller makes to
            // it show up in the store.
            this.SetCallInformation(callid, callinfo);
            RenrodorAsyncListenerSocket.SendCallInformation(addressId, callid, callinfo);

            return true;
        }

        /// <summary>
        /// This function is called to update the call information associated with this call using the new call state.
        /// If there is no call information it removes the call information associated with this callid from the call information dictionary.
        /// </summary>
        /// <param name="callid">call id</param>
        /// <param name="callstate">call state</param>
        /// <param name="callreason">call reason</param>
        /// <param name="callinfo">list of call informationss</param>
        public void UpdateCallInformationUsingCallState(string callid,RenrodorApplicationClientBase.CallState callstate,
                                                            RenrodorApplicationClientBase.CallReason callreason, List<CallInformation> callinfo)
        {
            // Every exception, including the null-id check, is logged and then rethrown with
            // throw, which keeps the original stack trace for the caller.
            try
            {
                log.Debug(string.Format("UpdateCallInformationUsingCallState(callid='{0}',state={1},reason={2})", callid, callstate.ToString(), callreason.ToString()));

                if (string.IsNullOrEmpty(callid))
                {
                    log.Error(string.Format("UpdateCallInformationUsingCallState: invalid call id"));
                    throw new ArgumentNullException("call id");
                }

                if ((callinfo != null) && (callinfo.Count > 0))
                {
                    int consolidx = 1;
                    foreach (CallInformation info in callinfo)
                    {
                        log.Debug(string.Format("UpdateCallInformationUsingCallState: info[{0}] name='{1}' value='{2}'", consolidx.ToString(), info.Name, info.Value));
                        consolidx += 1;
                    }
                }

                // An idle state removes the entry whatever callinfo holds. Any other state
                // replaces the entry only when new information arrives. For example, a hold event
                // with an empty list keeps the information stored earlier.
                if (callstate.Equals(RenrodorApplicationClientBase.CallState.idle))
                {
                    this.RemoveCallInformation(callid);
                }
                else if ((callinfo != null) && (callinfo.Count > 0))
                {
                    this.SetCallInformation(callid, callinfo);
                }
            }
            catch (Exception exc)
            {
                log.Error(string.Format("UpdateCallInformationUsingCallState: {0} = {1}", exc.GetType().ToString(), exc.Message));
                throw;
            }
        }

        /// <summary>
        /// This function is called to remove the call information associated with this call from the call information dictionary.
        /// </summary>
        /// <param name="callid">call id</param>
        public void RemoveCallInformation(string callid)
        {
            // Removing an id that has no entry does nothing. Only a null or empty id throws.
            if (string.IsNullOrEmpty(callid))
            {
                log.Error(string.Format("RemoveCallInformation: invalid call id"));
                throw new ArgumentNullException("call id");
            }
            if (this.callInformation__.ContainsKey(callid))
            {
                log.Debug(string.Format("RemoveCallInformation: remove callid '{0}' from the call information dictionary",callid));
                this.callInformation__.Remove(callid);
            }
        }

        /// <summary>
        /// This function is called to set the call information associated with this call to the call information dictionary
        /// </summary>
        /// <param name="callid">call id</param>
        /// <param name="list">list of call information associated with this call</param>
        public void SetCallInformation(string callid, List<CallInformation> list)
        {
            log.Debug(string.Format("SetCallInformation(callid='{0}')",callid));

            // A null list throws, but an empty list is accepted and stored, and it then replaces
            // any earlier information for the call.
            if (list == null)
            {
                log.Error(string.Format("SetCallInformation: invalid call information list"));
                throw new ArgumentNullException("calls information list");
            }
            if (string.IsNullOrEmpty(callid))
            {
                log.Error(string.Format("SetCallInformation: invalid call id"));
                throw new ArgumentNullException("call id");
            }

            int consolidx = 1;
            foreach (CallInformation info in list)
            {
                log.Debug(string.Format("SetCallInformation: info[{0}] name='{1}' value='{2}'", consolidx.ToString(), info.Name, info.Value));
                consolidx += 1;
            }

            // An existing entry is replaced as a whole, not merged, so names missing from the new
            // list are lost.
            if (this.callInformation__.ContainsKey(callid))
            {
                log.Debug(string.Format("SetCallInformation: update callinfo for callid='{0}'",callid));
                this.callInformation__[callid] = list;
            }
            else
            {
                log.Debug(string.Format("SetCallInformation: add new callinfo callid='{0}'", callid));
                this.callInformation__.Add(callid, list);
            }
        }
        #endregion
        
        #region private member functions

        /// <summary>
        /// This function is called to handle Bridged state for this button.
        /// </summary>
        /// <param name="button">button</param>
        /// <param name="deviceId">dependent device Id</param>
        /// <param name="callId">associated CallId</param>
        /// <param name="callReason">call reason</param>
        private void handleBridgedCallState(IConfiguredButtonInterface button, string deviceId, string callId, RenrodorApplicationClientBase.CallReason callReason)
        {
            // button must not be null, because it is read in this log call before anything else.
            // callId must not be null when ConsultationCall is set.
            log.Debug(string.Format("handleBridgedCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'],callReason={5})", deviceId, callId,
                                                button.ButtonID, button.Address, button.Extension, callReason.ToString()));

            // For the tracked consultation call, only the state is sent to listeners. The button
            // keeps its current call, so the line keeps showing the original call.
            if ((!string.IsNullOrEmpty(this.ConsultationCall)) && (callId.Equals(this.ConsultationCall)))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.bridged,
                                                                RenrodorApplicationClientBase.CallReason.normal);
                return;
            }

            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Set lamp {0} lamp state = inverted_flash", button.LampID.ToString()));
            // For any other call, the button takes over the new call and device ids and shows
            // bridged with an inverted flash lamp.
            button.CallID = callId;
            button.DeviceID = deviceId;
            button.CallState = RenrodorApplicationClientBase.CallState.bridged;
            button.LampState = RenrodorApplicationClientBase.LampState.inverted_flash;
            // The incoming reason is applied only when the button's reason is normal, so an
            // earlier non-normal reason is kept.
            if (button.CallReason == RenrodorApplicationClientBase.CallReason.normal)
                button.CallReason = callReason;

            button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));

            // The state goes out first and the lamp second. Both use the values just written to
            // the button.
            RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
            RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

        }

        /// <summary>
        /// This function is called to handle Busy state for this button.
        /// </summary>
        /// <param name="button">button</param>
        /// <param name="deviceId">dependent device Id</param>
        /// <param name="callId">associated CallId</param>
        /// <param name="callInfo">call information</param>
        private void handleBusyCallState(IConfiguredButtonInterface button, string deviceId, string callId, List<CallInformation> callInfo)
        {
            // Three special cases only notify listeners and leave the button alone: the tracked
            // consultation call itself, a new call on the line of a pending transfer, and a new
            // call on the device of a held call. Any other busy event overwrites the button.
            log.Debug(string.Format("handleBusyCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])", deviceId,
                                                callId, button.ButtonID, button.Address, button.Extension));

            // For the tracked consultation call, the busy state and any information go to
            // listeners, and the button keeps showing the original call.
            if ((!string.IsNullOrEmpty(ConsultationCall)) && (callId.Equals(ConsultationCall)))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.busy, RenrodorApplicationClientBase.CallReason.normal);
                
                if ((callInfo != null) && (callInfo.Count > 0))
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);

                return;
            }

            // This links a new call to the transfer recorded by singleStepTransferCallRequest.
            // Trace: OriginalConsultationCall "A" on line "L1", a button on L1 holding "A", no
            // ConsultationCall yet, and a busy event for "B" make "B" the consultation call.
            // button.CallID and OriginalLine must not be null here.
            if ((!string.IsNullOrEmpty(OriginalConsultationCall)) && 
                (button.CallID.Equals(OriginalConsultationCall)) &&
                (OriginalLine.Equals(button.Address)) &&
                (string.IsNullOrEmpty(ConsultationCall)) && (!callId.Equals(button.CallID)))
            {
                ConsultationCall = callId;

                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.busy, RenrodorApplicationClientBase.CallReason.normal);

                if ((callInfo != null) && (callInfo.Count > 0))
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);

                return;
            }

            log.Debug(string.Format("handleBusyCallState: button current call id '{0}' and call state = {1}",button.CallID,button.CallState.ToString()));
            // A busy event on the same device while this button holds a call, with nothing tracked
            // yet, starts tracking a consultation. The held call becomes the original, and the new
            // call becomes the consultation call.
            if ((button.CallState == RenrodorApplicationClientBase.CallState.hold) && (deviceId == button.DeviceID) && (!string.IsNullOrEmpty(button.CallID)) &&
                 (string.IsNullOrEmpty(ConsultationCall)) && (string.IsNullOrEmpty(OriginalConsultationCall)))
            {
                log.Debug(string.Format("handleBusyCallState: Set consultation call id = '{0}' original call = '{1}' and original line = '{2}'",callId,button.CallID,button.Address));
                OriginalConsultationCall = button.CallID;
                OriginalLine = button.Address;
                ConsultationCall = callId;
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.busy, RenrodorApplicationClientBase.CallReason.normal);

                if ((callInfo != null) && (callInfo.Count > 0))
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);

                return;
            }

            // In the general case the button takes the new call and shows busy with a broken
            // flutter lamp. Unlike the bridged handler, the reason is always reset to normal.
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Set lamp {0} lamp state = broken_flutter", button.LampID.ToString()));
            button.CallID = callId;
            button.DeviceID = deviceId;
            button.CallState = RenrodorApplicationClientBase.CallState.busy;
            button.LampState = RenrodorApplicationClientBase.LampState.broken_flutter;
            button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                        
            button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));

            RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
            RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

            // Call information is sent only when the list is non-empty, after the state and lamp
            // updates have gone out.
            if ((callInfo != null) && (callInfo.Count > 0))
                RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);

        }

        #endregion

    }
}
