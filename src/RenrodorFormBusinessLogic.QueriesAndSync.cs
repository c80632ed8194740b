/*
 * Answers client queries about calls, displays, lamps and the phone device, pushes current state
 * to an attached client, and turns agent, button and alternate-call requests into calls on the CTI
 * adapter held in RenrodorGlobalData. Query and request methods look things up in the configured
 * buttons list or the calls list view passed in. They return a bool with an error text in an out
 * parameter and throw for null or malformed arguments. The sync methods also read the class's
 * agentState__, callInformation__ and park_slots__ fields and emit lamp, display, call-state and
 * park-slot messages through the client interface. Agent login stores agentId__ and
 * agentPassword__, which later set-state requests reuse and a logout clears.
 */
using log4net;

// Renrodor
using Renrodor.Park.Common;
using System.Collections.Generic;
using System;

using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio {
    public partial class RenrodorFormBusinessLogic {

        //===============================helpers=========================
        public bool HandleQueryCallState(List<IConfiguredButtonInterface> configuredButtons,ICallListItemInterface callsListView,ref String lineId,ref String callId,out CallState callState,out String err_msg)
        {
            // HandleQueryCallState resolves a call's state from either a line address or a call id
            // and writes the missing half back through the ref parameters. When both are given,
            // the address wins: the button with that Address is found first, and the calls list
            // view is consulted only if the caller's call id differs from the one on the button.
            // With only a call id, the list item is looked up and lineId is replaced by its
            // AddressId. "0" is treated the same as an empty id throughout.
            if (configuredButtons == null)
            {
                log.Error("HandleQueryCallState: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            if (callsListView == null)
            {
                log.Error("HandleQueryCallState: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            // Defaults are set after the null checks, so every false return below leaves callState
            // at unknown and err_msg describing the failure.
            err_msg = string.Empty;
            callState = CallState.unknown;
            log.Debug(String.Format("HandleQueryCallState(addressId='{0}',callId='{1}')", lineId, callId));
            // The request is rejected only when both ids are empty or "0"; either one alone is
            // enough to proceed.
            if (string.IsNullOrEmpty(lineId) || (lineId == "0"))
            {
                if (string.IsNullOrEmpty(callId) || (callId == "0"))
                {
                    log.Error("HandleQueryCallState: invalid address id and call id (one of these parameters must be defined)");
                    err_msg = "invalid address id and call id";
                    return false;
                }
            }
            CallListItem currentCallItem = null;
            if (!string.IsNullOrEmpty(lineId) && lineId != "0")
            {
                string address_id = lineId;
                log.Debug(String.Format("HandleQueryCallState: search for line appearance assigned to address id '{0}' in the configured buttons list...", address_id));
                // List.Find returns the first button whose Address matches, so duplicate addresses
                // resolve to the earliest configured button.
                IConfiguredButtonInterface btn = configuredButtons.Find(x => x.Address == address_id);
                if (btn == null)
                {
                    log.Error(String.Format("HandleQueryCallState: Unable to find line appearance with address id '{0}' in the configured buttons list", address_id));
                    err_msg = string.Format("Unable to find address id {0}", address_id);
                    return false;
                }   
                // A call id equal to the button's own CallID needs no list lookup because the
                // button already carries its state; an empty or "0" call id also goes to the
                // button branch.
                if (!string.IsNullOrEmpty(callId) && callId != "0" && callId != btn.CallID)
                {
                    log.Debug(String.Format("HandleQueryCallState: search for the call assigned to address id '{0}' and call id '{1}' in the calls list view...", address_id, callId));
                    currentCallItem = callsListView.FindItemByAddressIdAndCallId(lineId, callId);
                    if (currentCallItem == null)
                    {
                        err_msg = string.Format("Unable to find the call that has the address id {0} and call id '{1}'", lineId, callId);
                        log.Error(String.Format("HandleQueryCallState: {0} in the calls list view", err_msg));
                        return false;
                    }
                    // The list item supplies the state here because the requested call differs
                    // from the call recorded on the button.
                    callState = currentCallItem.CallState;
                }
                else
                {
                    // Example: lineId "A" and callId "" find the button for "A" and return its
                    // CallID and CallState, so the caller's callId is filled in from the button.
                    callId = btn.CallID;
                    callState = btn.CallState;
                }
                log.Debug(String.Format("HandleQueryCallState: found call[address='{0}',call='{1}'] call state = {2}", lineId, callId, callState.ToString()));
                return true;
            }
            // Reached only when lineId is empty or "0", which the earlier check guarantees means
            // callId is set.
            log.Debug(String.Format("HandleQueryCallState: search for the call assigned to call id '{0}' in the calls list view...", callId));
            currentCallItem = callsListView.FindItemByCallId(callId);
            if (currentCallItem != null)
            {
                callState = currentCallItem.CallState;
                // Example: lineId "0" and callId "X", with a list item for "X" on address "B",
                // returns true with lineId set to "B".
                lineId = currentCallItem.AddressId;
                log.Debug(String.Format("HandleQueryCallState: found call[address='{0}',call='{1}'] call state = {2}", lineId, callId, callState.ToString()));
                return true;
            }
            log.Error(String.Format("HandleQueryCallState: Unable to find call id '{0}' in the calls list view", callId));
            err_msg = string.Format("Unable to find the requested call id '{0}'", callId);
            return false;
        }
        public bool HandleQueryDisplay(string[] displays,int displayId,out String display,out String err_msg)
        {
            // HandleQueryDisplay maps a 1-based display id onto the 0-based displays array;
            // example: displayId 2 returns displays[1]. The array must hold at least three
            // entries, and this is checked before the id, so a short array throws even for a valid
            // id.
            err_msg = string.Empty;
            display = string.Empty;
            if (displays == null)
            {
                throw new ArgumentNullException("displays");
            }
            if (displays.Length < 3)
            {
                throw new ArgumentException("invalid displays dimension");
            }
            log.Debug(String.Format("HandleQueryDisplay(displayId={0})", displayId.ToString()));

            // Only ids 1, 2 and 3 are accepted; 0, negatives and 4 or above return false without
            // touching the array.
            if ((displayId <= 0) || (displayId > 3))
            {
                log.Error(String.Format("HandleQueryDisplay: invalid display id {0}", displayId.ToString()));
                err_msg = "invalid display id";
                return false;
            }
            display = displays[displayId-1];
            return true;
        }
        public bool HandleQueryLampState(List<IConfiguredButtonInterface> configuredButtons,string lampId,out LampState lampState,out String err_msg)
        {     
            // HandleQueryLampState returns the lamp state of the first configured button whose
            // LampID equals lampId. A null or empty id throws, "0" returns false with an error
            // text, and an unknown id also returns false with lampState left at unknown.
            err_msg = string.Empty;
            lampState = LampState.unknown;
            if (configuredButtons == null)
            {
                log.Error("HandleQueryLampState: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            if (string.IsNullOrEmpty(lampId))
            {
                log.Error("HandleQueryLampState: invalid lamp id");
                throw new ArgumentNullException("lamp id");
            }
            log.Debug(String.Format("HandleQueryLampState(lampId={0})", lampId));
            
            if (lampId == "0")
            {
                log.Error("HandleQueryLampState: invalid lamp id");
                err_msg = "invalid lamp id";
                return false;
            }
            log.Debug(String.Format("HandleQueryLampState: search for button assigned to lamp id '{0}' in the configured buttons list...", lampId));
            IConfiguredButtonInterface btn = configuredButtons.Find(x => x.LampID == lampId);
            if (btn == null)
            {
                log.Error(String.Format("HandleQueryLampState: Unable to find lamp id '{0}'", lampId));
                err_msg = string.Format("Unable to find lamp id {0}", lampId);
                return false;
            }
            lampState = btn.LampState;
            log.Debug(String.Format("HandleQueryLampState: lamp[{0}] lamp state = {1}", lampId, lampState.ToString()));           
            return true;
        }
        public bool HandleQueryPhoneDevice(out String phone_type,out int number_of_lines,out String address_list,out String err_msg)
        {
            // HandleQueryPhoneDevice reports the adapter name as the phone type and counts
            // line-appearance buttons from CTIConfiguration.Buttons rather than from any list
            // passed in. It returns true whenever the adapter exists; with no line-appearance
            // buttons the count is 0 and the address list is empty.
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("HandleQueryPhoneDevice: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            log.Debug("HandleQueryPhoneDevice()");

            phone_type = string.Empty;
            number_of_lines = 0;
            address_list = string.Empty; // comma separate list
            err_msg = string.Empty;

            // With no adapter the method has already thrown above, so the name is read only from a
            // present adapter.
            phone_type = RenrodorGlobalData.cti_interface__.AdapterName;
            log.Debug(String.Format("HandleQueryPhoneDevice: phone type = '{0}'",phone_type));
            foreach (var btn in CTIConfiguration.Buttons)
            {
                if (btn.ButtonType == XMLButtonType.line_appearance)
                {
                    log.Debug(String.Format("HandleQueryPhoneDevice: button[{0}] address={1} extension='{2}' lamp={3} acdLine={4} privateLine={5} bridgeLine={6}",
                        btn.ButtonID.Value,btn.Address.Value,btn.Extension.Value,btn.LampID.Value,btn.ACDLine.Value.ToString(),btn.PrivateLine.ToString(),btn.BridgeLine.ToString()));
                    number_of_lines++;
                    // The comma goes before every address except the first; example: addresses
                    // "10", "11" and "12" give "10,11,12" and number_of_lines 3.
                    if (!string.IsNullOrEmpty(address_list))
                    {
                        address_list += ",";
                    }
                    address_list += btn.Address.Value;
                }
            }
            log.Debug(String.Format("HandleQueryPhoneDevice: number of lines = {0} address list = '{1}'",number_of_lines.ToString(),address_list));
            return true;
        }
        public void HandleSyncAgentState(IRenrodorApplicationClientInterface client)
        {
            // HandleSyncAgentState first turns off all seven ACD lamps, 150 through 156, then
            // sends agentState__ and lights the one lamp matching it. This way the client ends
            // with at most one ACD lamp steady, whatever it showed before.
            if (client == null)
            {
                log.Error("HandleSyncAgentState: invalid client");
                throw new ArgumentNullException("client");
            }
            client.SendLampState("150", LampState.off);  //  acd_state__ == Login
            client.SendLampState("151", LampState.off);  //  acd_state__ == Logout
            client.SendLampState("152", LampState.off);  //  acd_state__ == Busy
            client.SendLampState("153", LampState.off);  //  acd_state__ == Notready
            client.SendLampState("154", LampState.off);  //  acd_state__ == Aftercall
            client.SendLampState("155", LampState.off);  //  acd_state__ == Auxwork
            client.SendLampState("156", LampState.off);  //  acd_state__ == Ready
            client.SendAgentState(agentState__);
            // An agentState__ value without a case here leaves all seven lamps off after the state
            // has been sent.
            switch (agentState__)
            {
                case AgentState.busy:
                    client.SendLampState("152", LampState.steady);
                    break;
                case AgentState.aftercall:
                    client.SendLampState("154", LampState.steady);
                    break;
                case AgentState.auxwork:
                    client.SendLampState("155", LampState.steady);
                    break;
                case AgentState.login:
                    client.SendLampState("150", LampState.steady);
                    break;
                case AgentState.logout:
                    client.SendLampState("151", LampState.steady);
                    break;
                case AgentState.notready:
                    client.SendLampState("153", LampState.steady);
                    break;
                case AgentState.ready:
                    client.SendLampState("156", LampState.steady);
                    break;
            }
        }
        public void HandleSyncDisplays(IRenrodorApplicationClientInterface client, String[] displays)
        {
            // HandleSyncDisplays pushes the first three display strings to the client as displays
            // 1, 2 and 3, in that order; entries past index 2 are not sent. Null arguments or
            // fewer than three entries throw before anything is sent.
            if (client == null)
            {
                log.Error("HandleSyncDislays: invalid client");
                throw new ArgumentNullException("client");
            }
            if (displays == null)
            {
                log.Error("HandleSyncDislays: invalid displays");
                throw new ArgumentNullException("displays");
            }
            if (displays.Length < 3)
            {
                log.Error(String.Format("HandleSyncDisplays: invalid displays dimension ({0})", displays.Length.ToString()));
                throw new ArgumentException("invalid displays dimension");
            }
            log.Debug(String.Format("HandleDisplays: send display1='{0}' display2='{1}' display3='{2}'", displays[0], displays[1], displays[2]));
            // Display numbers sent are 1-based, matching the ids HandleQueryDisplay accepts.
            client.SendDisplay(1, displays[0]);
            client.SendDisplay(2, displays[1]);
            client.SendDisplay(3, displays[2]);
        }
        //===============================initforms=========================
        private void syncLineAppearancesUsingButtonOnly(IRenrodorApplicationClientInterface client,IConfiguredButtonInterface btn)
        {
            // syncLineAppearancesUsingButtonOnly sends the call state held on a single
            // line-appearance button, plus any stored call information for its call id. The switch
            // passes the listed states through unchanged. Conferenced and any unlisted state are
            // logged and turned into idle, which means nothing is sent for them.
            CallState call_state = btn.CallState;
            switch (call_state)
            {
                case CallState.idle:
                    break;
                case CallState.connected:
                    break;
                case CallState.hold:
                    break;
                case CallState.ring:
                    break;
                case CallState.soft_hold:
                    break;
                case CallState.busy:
                    break;
                case CallState.dialtone:
                    break;
                case CallState.dialing:
                    break;
                case CallState.proceeding:
                    break;
                case CallState.ringback:
                    break;
                case CallState.error:
                    break;
                case CallState.bridged:
                    break;
                case CallState.conferenced:
                default:
                    log.Warn(String.Format("syncLineAppearancesUsingButtonOnly: Button address {0} contains an unsupported call state {1}",btn.Address,call_state.ToString()));
                    call_state = CallState.idle;
                    break;
            }
            log.Debug(String.Format("syncLineAppearancesUsingButtonOnly: send button  addressId='{0}' callId='{1}' callstate={2}", btn.Address, btn.CallID, call_state.ToString()));
            // Idle calls and buttons with no call id produce no message, so an idle line sends
            // nothing rather than an explicit idle state.
            if ((call_state != CallState.idle) && (!string.IsNullOrEmpty(btn.CallID)))
            {
                client.SendCallState(btn.Address, btn.CallID, call_state, btn.CallReason);
                // callInformation__ is keyed by call id; call information goes out only after the
                // call state, and only when an entry exists.
                if (callInformation__.ContainsKey(btn.CallID))
                {
                    List<CallInformation> call_information = callInformation__[btn.CallID];
                    client.SendCallInformation(btn.Address, btn.CallID, call_information);
                }
            }
        }
        private void syncLineAppearances(IRenrodorApplicationClientInterface client, IConfiguredButtonInterface btn,ICallListItemInterface callsListView)
        {
            // syncLineAppearances sends the button's own call first, then every other non-idle
            // call the calls list view has on the same address. Unlike the button path, these list
            // states are sent as they are, without mapping conferenced or other states to idle.
            syncLineAppearancesUsingButtonOnly(client, btn);
            // call state of all calls that are NOT assigned to this button
            foreach (CallListItem call in callsListView.FindItemsByAddressId(btn.Address))
            {
                // Calls whose id equals the button's CallID are skipped so the button's call is
                // not sent twice; with an empty button CallID, every non-idle list call with an id
                // on that address is sent here.
                if (call.CallId != btn.CallID)
                {
                    CallState call_state = call.CallState;
                    log.Debug(String.Format("syncLineAppearances: send addressId='{0}' callId='{1}' callstate={2}", call.AddressId, call.CallId, call_state.ToString()));
                    if ((call_state != CallState.idle) && (!string.IsNullOrEmpty(call.CallId)))
                    {
                        client.SendCallState(call.AddressId, call.CallId, call_state, call.CallReason);
                        if (callInformation__.ContainsKey(call.CallId))
                        {
                            List<CallInformation> call_information = callInformation__[call.CallId];
                            client.SendCallInformation(call.AddressId, call.CallId, call_information);
                        }
                    }
                }
            }
        }
        public void HandleSyncLineAppearances(IRenrodorApplicationClientInterface client,List<IConfiguredButtonInterface> configuredButtons,ICallListItemInterface callsListView)
        {
            // HandleSyncLineAppearances replays call state for every line-appearance button and
            // skips other button types. When the calls list view is empty only the buttons' own
            // calls are sent; otherwise each button also sends the other calls on its address.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (configuredButtons == null)
            {
                throw new ArgumentNullException("configured buttons list");
            }
            if (callsListView == null)
            {
                throw new ArgumentNullException("calls list view");
            }

            foreach(IConfiguredButtonInterface btn in configuredButtons)
            {
                if (btn.TypeOfButton == XMLButtonType.line_appearance)
                {
                    if (callsListView.CallListItemCount == 0)
                    {
                        syncLineAppearancesUsingButtonOnly(client,btn);
                    }
                    else
                    {
                        syncLineAppearances(client, btn, callsListView);
                    }
                }
            }
        }
        public void HandleSyncLamps(IRenrodorApplicationClientInterface client,List<IConfiguredButtonInterface> ConfiguredButtons)
        {
            // HandleSyncLamps sends the lamp state of each line-appearance button in list order;
            // the ACD lamps 150 to 156 are set by HandleSyncAgentState instead.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (ConfiguredButtons == null)
            {
                throw new ArgumentNullException("configured buttons list");
            }
            foreach (IConfiguredButtonInterface btn in ConfiguredButtons)
            {
                if (btn.TypeOfButton == XMLButtonType.line_appearance)
                {
                    log.Debug(String.Format("HandleSyncLamps: button lamp={0} lampstate={1}", btn.LampID, btn.LampState.ToString()));
                    client.SendLampState(btn.LampID, btn.LampState);
                }
            }
        }
        public void HandleSyncParkSlots(IRenrodorApplicationClientInterface client,IParkExtensionsListInterface parkExtensions)
        {
            // HandleSyncParkSlots fetches the current park slots through GetParkSlots and forwards
            // each one to the client as a park-slot event, in the returned order. It throws when
            // the client, the extensions list or parkinglotClient__ is null, and the error text
            // from GetParkSlots is not passed on.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (parkExtensions == null)
            {
                throw new ArgumentNullException("park extensions list");
            }
            if (parkinglotClient__ == null)
            {
                throw new NullReferenceException("invalid parking lot client");
            }
            // generate park solt events
            String err_msg;
            List<ParkSlot> parkSlots = GetParkSlots(parkExtensions,out err_msg);
            // A null result means the slots could not be fetched, and nothing is sent. An empty
            // list also sends nothing.
            if (parkSlots == null)
            {
                return;
            }

            foreach (var slot in parkSlots)
            {                
                client.SendParkSlotEvent(slot);
            }
        }
        public String IsParkinglotRingbackExtension(String dn)
        {
            // IsParkinglotRingbackExtension maps a ringback address back to its park extension: it
            // returns the ParkAddress of the first slot in park_slots__ whose RingbackAddress
            // equals dn, by exact string comparison. Null or empty input and no match both return
            // an empty string, so callers test the result for emptiness rather than null.
            if (string.IsNullOrEmpty(dn))
            {
                return string.Empty;
            }
            log.Debug(String.Format("IsParkinglotRingbackNumber(dn='{0}')", dn));

            // look in park_slots

            ParkSlot found_parkSlot = park_slots__.Find(x => x.RingbackAddress.Equals(dn));
            if (found_parkSlot != null)
            {
                log.Debug(String.Format("IsParkinglotRingbackNumber: found parkSlot[parkExtension='{0}',ringbackNumber='{1}']", found_parkSlot.ParkAddress, dn));
                return found_parkSlot.ParkAddress;
            }
            return string.Empty; // did not find a match
        }

        //===============================encoders==============================
        public bool HandleAgentLoginRequest(String deviceId,String agentId,String agentPassword,String acdGroup,out String err_msg)
        {
            // Forwards to agentLoginRequest, whose result and error text are returned unchanged.
            err_msg = string.Empty;
            return agentLoginRequest(deviceId,agentId,agentPassword,acdGroup,out err_msg);
        }
        private bool agentLoginRequest(String deviceId,String agentId,String agentPassword,String acdGroup,out String err_msg)
        {
            err_msg = string.Empty;
            // agentLoginRequest requires a device id and an agent id; the password and ACD group
            // are passed through unchecked. The agent id and password are stored in agentId__ and
            // agentPassword__ before the adapter call so that later set-agent-state requests,
            // which take no agent id, can reuse them. True is returned once AgentLogin has been
            // called.
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("agentLoginRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                err_msg = "invalid device id";
                log.Error("agentLoginRequest: invalid device id");
                return false;
            }
            if (string.IsNullOrEmpty(agentId))
            {
                err_msg = "invalid agent id";
                log.Error("agentLoginRequest: invalid agent id");
                return false;
            }
            agentId__ = agentId;
            agentPassword__ = agentPassword;

            log.Debug(String.Format("agentLoginRequest: calling CTI interface agent login (device='{0}',agent='{1}',group='{2}')", deviceId,agentId__,acdGroup));
            RenrodorGlobalData.cti_interface__.AgentLogin(deviceId, agentId__, agentPassword, acdGroup);
            return true;
        }
        public bool HandleSetAgentStateRequest(String deviceId,AgentState agentState,String reasonCode,out String err_msg)
        {
            err_msg = string.Empty;
            return setAgentStateRequest(deviceId,agentState,reasonCode,out err_msg);
        }
        private bool setAgentStateRequest(String deviceId,AgentState agentState,String reasonCode,out String err_msg)
        {
            err_msg = string.Empty;
            // setAgentStateRequest sends the requested state with the agent id stored at login, so
            // it names an agent only after an agentLoginRequest; reasonCode is passed through
            // unchecked.
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("setAgentStateRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                err_msg = "invalid device id";
                log.Error("setAgentStateRequest: invalid device id");
                return false;
            }
            log.Debug(String.Format("setAgentStateRequest: calling CTI interface set agent state (device='{0}',agent='{1}',state={2})", deviceId, agentId__,agentState.ToString()));
            RenrodorGlobalData.cti_interface__.SetAgentState(deviceId,agentId__,agentState,reasonCode);
            // The stored credentials are cleared only after the logout has been sent, because
            // SetAgentState above still needs agentId__; later state requests then send an empty
            // agent id until the next login.
            if (agentState == AgentState.logout)
            {
                log.Debug("setAgentStateRequest: clear agent id");
                agentId__ = string.Empty;
                agentPassword__ = string.Empty;
            }           
            return true;
        }
        //================================buttons==============================
        public bool HandleButtonPressRequest(IRenrodorButton[] dialpad,List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, IRenrodorLabel parkedExtension,int buttonId,out String err_msg)
        {
            err_msg = string.Empty;
            // HandleButtonPressRequest checks every dependency up front, even those the chosen
            // handler may not use. It then routes by inclusive id range: 0 to 11 to the dialpad
            // handler, 150 to 156 to the ACD handler, 200 to 262 to the fixed-button handler, and
            // 263 to 363 to the line-appearance handler, which receives the id as a string.
            if (dialpad == null)
            {
                log.Error("HandleButtonPressRequest: invalid dial pad");
                throw new ArgumentNullException("dial pad");
            }
            if (configuredButtons == null)
            {
                log.Error("HandleButtonPressRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            if (callsListView == null)
            {
                log.Error("HandleButtonPressRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            if (parkedExtension == null)
            {
                log.Error("HandleButtonPressRequest: invalid park extension textbox");
                throw new ArgumentNullException("park extension textbox");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("HandleButtonPressRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

          
            if ((buttonId >= 0) && (buttonId <= 11))
            {
                return HandleDialpadPress(buttonId, out err_msg);
            }
            if ((buttonId >= 150) && (buttonId <= 156))
            {
                return HandleACDButtonPress(dialpad,buttonId, out err_msg);
            }
            if ((buttonId >= 200) && (buttonId <= 262))
            {
                return HandleFixedButtonPress(dialpad,configuredButtons, callsListView, parkedExtension, buttonId, out err_msg);
            }
            if ((buttonId >= 263) && (buttonId <= 363))
            {
                return handleLineAppearanceButtonPress(dialpad,configuredButtons, callsListView, buttonId.ToString(), out err_msg);
            }
            // Ids in the gaps, such as 12, 157 to 199, negatives or anything above 363, are
            // rejected here with "invalid button".
            log.Error(String.Format("HandleButtonPressRequest: button {0} is not a valid button", buttonId.ToString()));
            err_msg = "invalid button";
            return false;
        }
        public bool HandleAlternateCallRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView,String held_addressId, String held_callId, String active_addressId, String active_callId,out String err_msg)
        {
            err_msg = string.Empty;
            return alternateCallRequest(configuredButtons, callsListView, held_addressId, held_callId, active_addressId, active_callId, out err_msg);
        }
        private bool alternateCallRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView,String held_addressId, String held_callId, String active_addressId, String active_callId,out String err_msg)
        {
            // alternateCallRequest swaps a consultation pair: it picks a held call and an active
            // call, each of which must be either OriginalConsultationCall or ConsultationCall, and
            // asks the adapter to alternate them. Any exception inside the try, including the
            // null-argument checks, is caught and turned into a false result with the exception
            // type and message in err_msg.
            err_msg = string.Empty;
            log.Debug(String.Format("alternateCallRequest(heldCall[addressId='{0}',callId='{1}'],activeCall[addressId='{2}',callId='{3}'])",held_addressId,held_callId,active_addressId,active_callId));

            try
            {
                if (configuredButtons == null)
                {
                    log.Error("alternateCallRequest: invalid configured buttons list");
                    throw new ArgumentNullException("configured buttons list");
                }
                if (callsListView == null)
                {
                    log.Error("alternateCallRequest: invalid calls list view");
                    throw new ArgumentNullException("calls list view");
                }
                if (RenrodorGlobalData.cti_interface__ == null)
                {
                    log.Error("alternateCallRequest: invalid CTI adapter object");
                    throw new NullReferenceException("invalid CTI adapter object");
                }
                // Both consultation call ids must already be recorded; without them there is no
                // pair to alternate, and the request fails before any lookup.
                if (String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    log.Debug("alternateCallRequest: invalid function state the original call used to start the consultation is not defined");
                    err_msg = "invalid function state";
                    return false;
                }
                if (String.IsNullOrEmpty(ConsultationCall))
                {
                    log.Debug("alternateCallRequest: invalid function state the consultation call is not defined");
                    err_msg = "invalid function state";
                    return false;
                }
                
                // Verify the held call
                CallListItem held_call = null;
                // The held call is resolved by call id first: the id must name one of the two
                // consultation calls, be present in the calls list view and be on hold or soft
                // hold.
                if (!string.IsNullOrEmpty(held_callId) && (held_callId != "0"))
                {
                    if ( (!held_callId.Equals(OriginalConsultationCall)) && (!held_callId.Equals(ConsultationCall)) )
                    {
                        log.Error(String.Format("alternateCallRequest: the requested held call id '{0}' does not match neither the original call '{1}' nor the consult call '{2}'",held_callId,OriginalConsultationCall,ConsultationCall));
                        err_msg = "invalid held call id";
                        return false;
                    }
                    log.Debug(String.Format("alternateCallRequest: search for held call id '{0}'...", held_callId));
                    held_call = callsListView.FindItemByCallId(held_callId);
                    if (held_call == null)
                    {
                        log.Error(String.Format("alternateCallRequest: Unable to find the requested held call id '{0}' in the calls list view", held_callId));
                        err_msg = "invalid held call id";
                        return false;
                    }
                    if ((held_call.CallState != CallState.hold) && (held_call.CallState != CallState.soft_hold))
                    {
                        log.Error(String.Format("alternateCallRequest: the held call id '{0}' call state is {1}", held_callId, held_call.CallState.ToString()));
                        err_msg = "invalid held call state";
                        return false;
                    }
                }
                // The address path runs only when no held call id was given. The button on that
                // address must carry one of the two consultation call ids before the list is
                // searched.
                if ((!string.IsNullOrEmpty(held_addressId)) && (held_addressId != "0") && (held_call == null))
                {
                    // we didn't find the held call use the held address id
                    log.Debug(String.Format("alternateCallRequest: search for a button assigned to the held address id '{0}' in the configured buttons list...", held_addressId));
                    IConfiguredButtonInterface held_btn = configuredButtons.Find(x => x.Address == held_addressId);
                    if (held_btn == null)
                    {
                        log.Error(String.Format("alternateCallRequest: Unable to find a button with requested held address id '{0}' in the configured buttons list", held_addressId));
                        err_msg = "invalid held address id";
                        return false;
                    }
                    if ((!held_btn.CallID.Equals(OriginalConsultationCall)) && (!held_btn.CallID.Equals(ConsultationCall)))
                    {
                        log.Error(String.Format("alternateCallRequest: the requested held button[address='{0}',extension='{1}'] call id '{2}' does not match neither the original call '{3}' nor the consult call '{4}'",
                            held_btn.Address,held_btn.Extension,held_btn.CallID,OriginalConsultationCall,ConsultationCall));
                        err_msg = "held address call id does not match the original call id or the consultation call id";
                        return false;
                    }
                    // Verify button's state is Soft_Hold or Hold
                    held_call = callsListView.FindItemByAddressIdAndCallState(held_addressId, CallState.soft_hold);
                    // Soft hold is searched first, so when the address has both a soft-held and a
                    // held call, the soft-held one is used.
                    if (held_call == null)
                    {
                        held_call = callsListView.FindItemByAddressIdAndCallState(held_addressId, CallState.hold);
                    }
                    if (held_call == null)
                    {
                        log.Error(String.Format("alternateCallRequest: Unable to find a call assigned to address id '{0}' in the calls list view", held_addressId));
                        err_msg = "invalid held address";
                        return false;
                    }
                }

                // Verify the active call
                CallListItem active_call = null;
                // The active call follows the same pattern as the held call, but its list item
                // must be connected.
                if (!string.IsNullOrEmpty(active_callId) && (active_callId != "0"))
                {
                    if ((!active_callId.Equals(OriginalConsultationCall)) && (!active_callId.Equals(ConsultationCall)))
                    {
                        log.Error(String.Format("alternateCallRequest: the requested active call id '{0}' does not match neither the original call '{1}' nor the consult call '{2}'",active_callId,OriginalConsultationCall,ConsultationCall));
                        err_msg = "invalid active call id";
                        return false;
                    }
                    log.Debug(String.Format("alternateCallRequest: search for active call id '{0}' in the calls list view...", active_callId));
                    active_call = callsListView.FindItemByCallId(active_callId);
                    if (active_call == null)
                    {
                        log.Error(String.Format("alternateCallRequest: Unable to find the requested active call id '{0}' in the calls list view", active_callId));
                        err_msg = "invalid active call id";
                        return false;
                    }
                    if (active_call.CallState != CallState.connected)
                    {
                        log.Error(String.Format("alternateCallRequest: the active call id '{0}' call state is {1}", active_callId, active_call.CallState.ToString()));
                        err_msg = "invalid active call state";
                        return false;
                    }
                }
                if ((!string.IsNullOrEmpty(active_addressId)) && (active_addressId != "0") && (active_call == null))
                {
                    // we didn't find the active call use the active address id
                    log.Debug(String.Format("alternateCallRequest: search for the button assigned to the active address id '{0}'",active_addressId));
                    IConfiguredButtonInterface active_btn = configuredButtons.Find(x => x.Address == active_addressId);
                    if (active_btn == null)
                    {
                        log.Error(String.Format("alternateCallRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", active_addressId));
                        err_msg = "invalid active address id";
                        return false;
                    }
                    if ((!active_btn.CallID.Equals(OriginalConsultationCall)) && (!active_btn.CallID.Equals(ConsultationCall)))
                    {
                        log.Error(String.Format("alternateCallRequest: the requested button[address='{0}',extension='{1}'] call id '{2}' does not match neither the original call '{3}' nor the consult call '{4}'",
                            active_btn.Address, active_btn.Extension, active_btn.CallID, OriginalConsultationCall, ConsultationCall));
                        err_msg = "active address call id does not match the original call id or the consultation call id";
                        return false;
                    }
                    // Verify button's state is connected
                    active_call = callsListView.FindItemByAddressIdAndCallState(active_addressId, CallState.connected);
                    // If the address has no connected call, the request fails even though the
                    // button's call id matched the pair.
                    if (active_call == null)
                    {
                        log.Error(String.Format("alternateCallRequest: Unable to find the requested active button call id '{0}' in the calls list view", active_btn.CallID));
                        err_msg = string.Format("Unable to find an active call assigned to address {0}",active_addressId);
                        return false;
                    }
                }
                // check if we have the original and consult calls
                CallListItem original_call = callsListView.FindItemByCallId(OriginalConsultationCall);
                if (original_call == null)
                {
                    log.Error(String.Format("alternateCallRequest: Unable to find the original call '{0}' in the calls list view",OriginalConsultationCall));
                    err_msg = "invalid original call id";
                    return false;
                }
                CallListItem consult_call = callsListView.FindItemByCallId(ConsultationCall);
                if (consult_call == null)
                {
                    log.Error(String.Format("alternateCallRequest: Unable to find the consultation call '{0}' in the calls list view", ConsultationCall));
                    err_msg = "invalid consult call id";
                    return false;
                }
                // When the caller named neither a held id nor a held address, the roles are
                // inferred from the original call. If it is connected it stays active and the
                // consultation call is the held one; otherwise the original is held and the
                // consultation call is active. Example: original connected and consult on hold
                // with no ids given yields active = original and held = consult.
                if (held_call == null)
                {
                    // use the original or consult call
                    if (original_call.CallState == CallState.connected)
                    {
                        held_call = consult_call;
                    }
                    else
                    {
                        held_call = original_call;
                    }
                }
                if (active_call == null)
                {
                    // use the original or consult call
                    if (original_call.CallState == CallState.connected)
                    {
                        active_call = original_call;
                    }
                    else
                    {
                        active_call = consult_call;
                    }
                }
                // Call and device ids come from the resolved list items, so the device ids are
                // taken from the calls list view even when the request supplied only addresses.
                String held_call_id = held_call.CallId;
                String held_device_id = held_call.DeviceId;
                String active_call_id = active_call.CallId;
                String active_device_id = active_call.DeviceId;
                log.Debug(String.Format("alternateCallRequest: calling CTI interface alternate call with heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']",held_call_id,held_device_id,active_call_id,active_device_id));
                // The adapter takes the active call and device first and the held call and device
                // second, the reverse of this method's parameter order.
                RenrodorGlobalData.cti_interface__.AlternateCall(active_call_id, active_device_id, held_call_id, held_device_id);
                return true;
            }
            catch(Exception ex)
            {
                err_msg = string.Format("Unable to alternate call {0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(String.Format("alternateCallRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
            return false;
        }
        
        public bool HandleAnswerRequest(List<IConfiguredButtonInterface> configuredButtons,ICallListItemInterface callsListView,String addressId,String callId,out String err_msg)
        {
            // Forwards to answerRequest with the same lists and ids, returning its result and
            // error text.
            err_msg = string.Empty;

            return answerRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }
    }
}
