/*
 * Turns telephony requests (send digits, hold, select a line appearance, make a call, park, update
 * a park slot, finish a single-step-transfer park) into commands for the CTI adapter reached
 * through RenrodorGlobalData, or for the parking lot client. The public Handle wrappers for hold,
 * line appearance, make call and park clear err_msg and forward to a private worker. Each worker
 * checks its inputs, picks a target from the configured buttons list and the calls list view, and
 * checks the call state before it sends the final command. For call-targeted requests an empty or
 * "0" address id or call id counts as not given, so the target is then chosen by call state; when
 * both a button and a call item are found, their addresses must agree and the call item's ids are
 * used. Failures return false with a short err_msg; missing required inputs throw, but
 * generateDigitsRequest and parkRequest catch those throws and return false instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;

namespace TorneLio
{
    public partial class RenrodorFormBusinessLogic
    {
        // Generate Digits
        private bool generateDigitsRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, string digits, out string err_msg)
        {
            // Sends DTMF digits on one call. The target is found in up to three steps. With no
            // address and no call id, the calls list view is searched by state. With an address
            // id, the button with that Address is used, plus that line's connected call when no
            // call id is given. With a call id, that call is looked up by id. The chosen state
            // must be one that accepts digits, and true is returned once GenerateDigits has been
            // called.
            err_msg = string.Empty;
            log.Debug(string.Format("generateDigitsRequest(address='{0}',call='{1}',digits='{2}')", addressId, callId, digits));

            // The validation throws below sit inside this try, so a null list or empty digits
            // never escapes. For example, digits "" throws ArgumentNullException; the catch at the
            // end fills err_msg with the exception type and message, and the method returns false.
            try
            {
                if (configuredButtons == null)
                {
                    log.Error("generateDigitsRequest: invalid configured buttons list");
                    throw new ArgumentNullException("configured buttons list");
                }

                if (callsListView == null)
                {
                    log.Error("generateDigitsRequest: invalid calls list view");
                    throw new ArgumentNullException("calls list view");
                }

                if (string.IsNullOrEmpty(digits))
                {
                    log.Error("generateDigitsRequest: invalid destination");
                    throw new ArgumentNullException("digits");
                }

                // The adapter is checked before any lookup, so no search work is done when there
                // is nothing to send the digits through.
                if (RenrodorGlobalData.cti_interface__ == null)
                {
                    log.Error("generateDigitsRequest: invalid CTI adapter object");
                    throw new NullReferenceException("invalid CTI adapter object");
                }

                // Both start null. The lookup steps below fill them in, and which of them ends up
                // set decides where the call id, device id and state come from.
                IConfiguredButtonInterface configuredButton = null;
                CallListItem callItem = null;

                // ignore these values ""  ","0"
                if (string.IsNullOrEmpty(addressId) || addressId == "0")
                {
                    // Only when neither an address nor a call id is given does the code guess the
                    // call. It tries connected, then dialtone, dialing, proceeding and ringback,
                    // and stops at the first state that has an item. For example, with one call
                    // dialing and another in ringback, the dialing call is picked because dialing
                    // is searched before ringback.
                    if (string.IsNullOrEmpty(callId) || callId == "0")
                    {
                        log.Debug("generateDigitsRequest: search for a connected call state...");
                        callItem = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.connected);
                        if (callItem == null)
                        {
                            log.Debug("generateDigitsRequest: search for a dialtone call state...");
                            // if a call is not connected the look for a dialtone
                            callItem = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.dialtone);
                        }
                        if (callItem == null)
                        {
                            log.Debug("generateDigitsRequest: search for a dialing call state...");
                            callItem = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.dialing);
                        }
                        if (callItem == null)
                        {
                            log.Debug("generateDigitsRequest: search for a proceeding call state...");
                            callItem = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.proceeding);
                        }
                        if (callItem == null)
                        {
                            log.Debug("generateDigitsRequest: search for a ringback call state...");
                            callItem = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.ringback);
                        }

                        // None of the five digit-capable states has an item, so there is no call
                        // to guess. The method exits before any button lookup.
                        if (callItem == null)
                        {
                            err_msg = "invalid call state";
                            log.Error("generateDigitsRequest: Unable to find an active call state in the calls list view to send digits");
                            return false;
                        }

                        log.Debug(string.Format("generateDigitsRequest: found item[call='{0}',address='{1}'] call state = {2}", callItem.CallId, callItem.AddressId, callItem.CallState.ToString()));

                        // Pairs the guessed call with the button whose Address equals the call's
                        // AddressId. A missing button is not an error here: the call item alone
                        // supplies the ids further down.
                        configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                        {
                            return x.Address == callItem.AddressId;
                        });
                        if (configuredButton != null)
                        {
                            log.Debug(string.Format("generateDigitsRequest: found the button[address='{0}',extension='{1}'] call state = {2}", configuredButton.Address, configuredButton.Extension, configuredButton.CallState.ToString()));
                        }
                    }
                }

                // Explicit address path. The button must exist. When no call id is given, the
                // line's connected call is attached if there is one; if none is connected,
                // callItem stays null and the button's own call data is used later.
                if (string.IsNullOrEmpty(addressId) == false && addressId != "0")
                {
                    if (configuredButton == null)
                    {
                        log.Debug(string.Format("generateDigitsRequest: search for button assigned to address id '{0}' in the configured buttons list", addressId));

                        configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                        {
                            return x.Address == addressId;
                        });
                        if (configuredButton == null)
                        {
                            log.Error(string.Format("generateDigitsRequest: Unable to find a line appearance with the address id '{0}' in the configured buttons list", addressId));
                            err_msg = "invalid address id";
                            return false;
                        }

                        // An empty call id or "0" takes the connected call on this line. An
                        // explicit call id is looked up below.
                        if (string.IsNullOrEmpty(callId) || callId == "0")
                        {
                            callItem = callsListView.FindItemByAddressIdAndCallState(configuredButton.Address, RenrodorApplicationClientBase.CallState.connected);
                        }
                    }
                }

                // callItem is still null whenever a call id was supplied, because both earlier
                // paths attach a call only for an empty or "0" call id. An unknown id is an error,
                // not a cue to fall back to the button.
                if (string.IsNullOrEmpty(callId) == false && callId != "0" && callItem == null)
                {
                    log.Debug(string.Format("generateDigitsRequest: search for call id '{0}' in the calls list view...", callId));
                    callItem = callsListView.FindItemByCallId(callId);
                    if (callItem == null)
                    {
                        log.Error(string.Format("generateDigitsRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
                        err_msg = "invalid call id";
                        return false;
                    }
                }
                string callID = string.Empty;
                string deviceID = string.Empty;
                RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;

                // Chooses the source of the call id, device id and state. When both were found,
                // the call item wins, but only after its AddressId is checked against the button's
                // Address, so a request naming one line and a call on another line is rejected.
                // With a button only, its CallID, DeviceID and CallState are used. With a call
                // item only, its own values are used. With neither, the result is "invalid
                // parameters".
                if (callItem != null && configuredButton != null)
                {
                    // Verify the call address id matches the button address id
                    if (configuredButton.Address != callItem.AddressId)
                    {
                        log.Error(string.Format("generateDigitsRequest: the requested line appearance button[address='{0}',extension='{1}'] does not match the requested call item address '{2}'", configuredButton.Address, configuredButton.Extension, callItem.AddressId));
                        err_msg = "requested button address does not match the requested call address id";
                        return false;
                    }
                    callState = callItem.CallState;
                    callID = callItem.CallId;
                    deviceID = callItem.DeviceId;
                }
                else if (configuredButton != null)
                {
                    callState = configuredButton.CallState;
                    callID = configuredButton.CallID;
                    deviceID = configuredButton.DeviceID;
                }
                else if (callItem != null)
                {
                    callState = callItem.CallState;
                    callID = callItem.CallId;
                    deviceID = callItem.DeviceId;
                }
                else
                {
                    log.Error("generateDigitsRequest: Unable to find either the button or the call");
                    err_msg = "invalid parameters";
                    return false;
                }

                // These are the same five states as the guessed search above. Any other state, for
                // example hold or idle, returns false without contacting the CTI adapter.
                switch (callState)
                {
                    case RenrodorApplicationClientBase.CallState.connected:
                    case RenrodorApplicationClientBase.CallState.dialing:
                    case RenrodorApplicationClientBase.CallState.dialtone:
                    case RenrodorApplicationClientBase.CallState.proceeding:
                    case RenrodorApplicationClientBase.CallState.ringback:
                        break;
                    default:
                        log.Error(string.Format("generateDigitsRequest: call[call='{0}',device='{1}'] call state = {2} is not a valid state to send digits", callID, deviceID, callState.ToString()));
                        err_msg = "invalid call state";
                        return false;
                }

                log.Debug(string.Format("generateDigitsRequest: calling CTI interface send DTMF call[call='{0}',device='{1}'] digits = '{2}'", callID, deviceID, digits));

                RenrodorGlobalData.cti_interface__.GenerateDigits(callID, deviceID, digits);

                return true;
            }
            catch (Exception ex)
            {
                // The message carries the exception type name, e.g. "Unable to send digits
                // System.ArgumentNullException = " followed by the exception message.
                err_msg = string.Format("Unable to send digits {0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("generateDigitsRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
            return false;
        }

        // Hold
        public bool HandleHoldRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, out string err_msg)
        {
            // holdRequest reassigns err_msg. Exceptions from its argument checks are not caught
            // here and reach the caller.
            err_msg = string.Empty;
            return holdRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }

        private bool holdRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, string callId, out string err_msg)
        {
            // Puts one connected call on hold. Target resolution mirrors generateDigitsRequest,
            // except that with no address and no call id it looks only for a connected button and
            // a connected call item, through FindLineButtonCallState and FindListViewCallState.
            // There is no try/catch here, so the null checks below throw to the caller.
            err_msg = string.Empty;
            log.Debug(string.Format("holdRequest(address='{0}',call='{1}')", addressId, callId));

            if (configuredButtons == null)
            {
                log.Error("holdRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }

            if (callsListView == null)
            {
                log.Error("holdRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("holdRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;
            IConfiguredButtonInterface configuredButton = null;
            CallListItem callItem = null;

            // Both ids are missing, so the connected line button and the connected call item are
            // taken. Either may be null. If both are null, nothing later fills them, and the empty
            // callID check returns "invalid call id".
            if (string.IsNullOrEmpty(addressId) || addressId == "0")
            {
                if (string.IsNullOrEmpty(callId) || callId == "0")
                {
                    configuredButton = FindLineButtonCallState(configuredButtons, RenrodorApplicationClientBase.CallState.connected);
                    callItem = FindListViewCallState(callsListView, RenrodorApplicationClientBase.CallState.connected);
                }
            }

            // The guard makes this an explicit-address path only. The button must exist; otherwise
            // the result is "invalid address id".
            if (configuredButton == null && string.IsNullOrEmpty(addressId) == false && addressId != "0")
            {
                log.Debug(string.Format("holdRequest: search for button assigned to address id '{0}' in the configured buttons list...", addressId));
                // Find the configured button assigned to the requested address ID
                configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                {
                    return x.Address == addressId;
                });
                if (configuredButton == null)
                {
                    log.Error(string.Format("holdRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
                    err_msg = "invalid address id";
                    return false;
                }
                // An empty call id or "0" takes the connected call on the line. An explicit call id
                // is looked up below.
                if (string.IsNullOrEmpty(callId) || callId == "0")
                {
                    callItem = callsListView.FindItemByAddressIdAndCallState(configuredButton.Address, RenrodorApplicationClientBase.CallState.connected);
                }
            }

            // An explicit call id is looked up by id whether or not an address was given. If an
            // address was also given, the address match check below ties the two together.
            if (callItem == null && string.IsNullOrEmpty(callId) == false && callId != "0")
            {
                log.Debug(string.Format("holdRequest: search for call id '{0}' in the calls list view...", callId));
                // Find the call item assigned to the requested call id
                callItem = callsListView.FindItemByCallId(callId);
                if (callItem == null)
                {
                    log.Error(string.Format("holdRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
                    err_msg = "invalid call id";
                    return false;
                }
            }

            string callID = string.Empty;
            string deviceID = string.Empty;

            // Same precedence as in generateDigitsRequest: the call item's values when both are
            // found and match, otherwise whichever one was found. When nothing was found, both ids
            // stay empty and the checks below fail.
            if (callItem != null && configuredButton != null)
            {
                // Verify the call address id matches the button address id
                if (configuredButton.Address != callItem.AddressId)
                {
                    log.Error(string.Format("holdRequest: the requested button[address='{0}',extension='{1}'] does not match the requested item address '{2}'", configuredButton.Address, configuredButton.Extension, callItem.AddressId));
                    err_msg = "requested button address id does not match the item address id";
                    return false;
                }
                callState = callItem.CallState;
                callID = callItem.CallId;
                deviceID = callItem.DeviceId;
            }
            else if (configuredButton != null)
            {
                callState = configuredButton.CallState;
                callID = configuredButton.CallID;
                deviceID = configuredButton.DeviceID;
            }
            else if (callItem != null)
            {
                callState = callItem.CallState;
                callID = callItem.CallId;
                deviceID = callItem.DeviceId;
            }

            // A button or call with no call id, or no target at all, stops here before the CTI
            // adapter is touched.
            if (string.IsNullOrEmpty(callID))
            {
                log.Error("holdRequest: invalid call id");
                err_msg = "invalid call id";
                return false;
            }

            // HoldCall needs both ids, so a missing device id is rejected as well, even for a
            // connected call.
            if (string.IsNullOrEmpty(deviceID))
            {
                log.Error("holdRequest: invalid device id");
                err_msg = "invalid device id";
                return false;
            }

            // A call in hold or soft_hold returns true with no CTI call, so a repeated hold
            // request still reports success.
            if (callState == RenrodorApplicationClientBase.CallState.hold || callState == RenrodorApplicationClientBase.CallState.soft_hold)
            {
                log.Debug(string.Format("holdRequest: call[call='{0}',device='{1}'] call state is {2} do nothing", callID, deviceID, callState.ToString()));
                return true;
            }

            // Only connected calls can be held. For example, a ringback or dialing call returns
            // "invalid call state".
            if (callState != RenrodorApplicationClientBase.CallState.connected)
            {
                log.Error(string.Format("holdRequest: call[call='{0}',device='{1}'] call state = {2} is not a valid state for hold", callID, deviceID, callState.ToString()));
                err_msg = "invalid call state";
                return false;
            }

            log.Debug(string.Format("holdRequest: calling CTI interface hold call[call='{0}',device='{1}']", callID, deviceID));

            RenrodorGlobalData.cti_interface__.HoldCall(callID, deviceID);
            return true;
        }



        // Line Appearance SelectAddress 
        public bool HandleLineAppearanceRequest(IRenrodorButton[] dialpad, List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, out string err_msg)
        {
            err_msg = string.Empty;

            return lineAppearanceRequest(dialpad, configuredButtons, callsListView, addressId, out err_msg);
        }

        private bool lineAppearanceRequest(IRenrodorButton[] dialpad, List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string addressId, out string err_msg)
        {
            // Selects a line appearance by address id and hands the press to PressButton, together
            // with the dial pad, both lists and the chosen button. The null checks throw without
            // being caught. An unknown address, or a button that is not a line_appearance, returns
            // false with err_msg set.
            err_msg = string.Empty;
            if (dialpad == null)
            {
                log.Error("lineAppearanceRequest: invalid dial pad");
                throw new ArgumentNullException("dial pad");
            }

            if (configuredButtons == null)
            {
                log.Error("lineAppearanceRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }

            if (callsListView == null)
            {
                log.Error("lineAppearanceRequest: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }

            log.Debug(string.Format("lineAppearanceRequest(address='{0}')", addressId));

            // Find the configured button assigned to the requested address ID
            IConfiguredButtonInterface configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
            {
                return x.Address == addressId;
            });
            if (configuredButton == null)
            {
                log.Error(string.Format("lineAppearanceRequest: Unable to find a button in the configured buttons list that is assigned to address id '{0}'", addressId));
                err_msg = string.Format("Unable to find a line appearance assigned to the requested address id {0}", addressId);
                return false;
            }
            if (configuredButton.TypeOfButton != XMLButtonType.line_appearance)
            {
                log.Error("lineAppearanceRequest: invalid button type");
                err_msg = "invalid button type";
                return false;
            }

            return PressButton(dialpad, configuredButtons, callsListView, configuredButton, out err_msg);
        }

        // Make Call
        private IConfiguredButtonInterface findFirstAvailableLineStartingAtTheLastLine(List<IConfiguredButtonInterface> configuredButtons)
        {
            // Returns the last line_appearance in list order whose CallID is empty, or null when
            // none is free. For example, lines A, B, C with a call on B give available [A, C],
            // which reverses to [C, A], so C is returned. The list is not checked for null;
            // makeCallRequest checks it before calling.
            List<IConfiguredButtonInterface> availableLines = new List<IConfiguredButtonInterface>();
            foreach (IConfiguredButtonInterface configuredButton in configuredButtons)
            {
                if (configuredButton.TypeOfButton == XMLButtonType.line_appearance)
                {
                    if (string.IsNullOrEmpty(configuredButton.CallID))
                    {
                        availableLines.Add(configuredButton);
                    }
                }
            }
            if (availableLines.Count == 0) return null;

            availableLines.Reverse();
            return availableLines[0];
        }

        public bool HandleMakeCallRequest(List<IConfiguredButtonInterface> configuredButtons, ref string addressId, string destination, out string err_msg)
        {
            // addressId is passed by ref so the caller learns which line makeCallRequest picked
            // when it chose one itself.
            err_msg = string.Empty;
            return makeCallRequest(configuredButtons, ref addressId, destination, out err_msg);
        }

        private bool makeCallRequest(List<IConfiguredButtonInterface> configuredButtons, ref string addressId, string destination, out string err_msg)
        {
            // Starts an outbound call from a line appearance. It first refuses when any line
            // already has an active call, then picks the originating extension. That extension
            // comes from the caller's address id, the adapter's default originating extension, an
            // idle private line, or the last free line appearance. MakeCall then gets that
            // extension and the destination; there is no try/catch, so exceptions reach the
            // caller.
            err_msg = string.Empty;

            if (configuredButtons == null)
            {
                log.Error("makeCallRequest: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }

            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("makeCallRequest: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }
            log.Debug(string.Format("makeCallRequest(addressId={0},destination='{1}')", addressId, destination));

            if (string.IsNullOrEmpty(destination))
            {
                err_msg = "invalid destination";
                log.Error("makeCallRequest: invalid destination");
                return false;
            }


            // Ensure there is not an existing outbound call on an active line appearance
            bool activeOutboundCallFound = false;
            RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;
            string activeOutboundLine = string.Empty;

            // A line blocks a new call only if it has a CallID and is in one of the listed states,
            // which include busy, error and dialtone as well as live states. The inner break only
            // leaves the switch, so the flag check after it is what stops the loop at the first
            // blocking line. For example, a line with a CallID in hold does not block a new call.
            foreach (IConfiguredButtonInterface configuredButton in configuredButtons)
            {
                if (configuredButton.TypeOfButton == XMLButtonType.line_appearance)
                {
                    callState = configuredButton.CallState;
                    if (string.IsNullOrEmpty(configuredButton.CallID) == false)
                    {
                        switch (callState)
                        {
                            case RenrodorApplicationClientBase.CallState.connected:
                            case RenrodorApplicationClientBase.CallState.dialing:
                            case RenrodorApplicationClientBase.CallState.proceeding:
                            case RenrodorApplicationClientBase.CallState.ringback:
                            case RenrodorApplicationClientBase.CallState.busy:
                            case RenrodorApplicationClientBase.CallState.error:
                            case RenrodorApplicationClientBase.CallState.dialtone:
                                activeOutboundCallFound = true;
                                activeOutboundLine = configuredButton.Address;
                                break;
                        }
                        if (activeOutboundCallFound)
                        {
                            break;
                        }
                    }
                }
            }

            if (activeOutboundCallFound)
            {
                err_msg = string.Format("An active call already exists on line appearance {0}", activeOutboundLine);
                log.Error(string.Format("makeCallRequest: {0}", err_msg));
                return false;
            }

            string btnExtension = string.Empty;

            // No address was chosen by the caller. The adapter's DefaultOriginatingExtension takes
            // priority; only when it is empty does the code pick a line itself. In both
            // sub-branches addressId is overwritten with the chosen button's Address.
            if (string.IsNullOrEmpty(addressId) || addressId == "0")
            {
                btnExtension = RenrodorGlobalData.cti_interface__.DefaultOriginatingExtension;
                if (string.IsNullOrEmpty(btnExtension))
                {
                    // The first button flagged PrivateLine is preferred, but only when its state
                    // is idle; its button type is not checked. Any other state, or no private line
                    // at all, falls back to the last free line appearance.
                    IConfiguredButtonInterface configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                    {
                        return x.PrivateLine == true;
                    });

                    if (configuredButton != null && configuredButton.CallState == RenrodorApplicationClientBase.CallState.idle)
                    {
                        // Use the private line address
                        log.Debug(string.Format("makeCallRequest: use the private line address='{0}' extension='{1}' for makecall", configuredButton.Address, configuredButton.Extension));

                        btnExtension = configuredButton.Extension;
                        addressId = configuredButton.Address;
                    }
                    else
                    {
                        log.Debug(string.Format("makeCallRequest: search for first available line appearance starting with the last line appearance working upward..."));
                        // Find an available line appearance
                        configuredButton = findFirstAvailableLineStartingAtTheLastLine(configuredButtons);
                        // No line appearance without a CallID remains, so there is nothing to
                        // originate from and the request ends.
                        if (configuredButton == null)
                        {
                            err_msg = "Unable to find an available line appearance";
                            log.Error(string.Format("makeCallRequest: {0} to make an outbound call", err_msg));
                            return false;
                        }
                        btnExtension = configuredButton.Extension;
                        addressId = configuredButton.Address;
                    }
                    log.Debug(string.Format("makeCallRequest: found button[address='{0}',extension='{1}'] is available for makecall", addressId, btnExtension));
                }
                else
                {
                    log.Debug(string.Format("makeCallRequest: search for a button assigned to extension '{0}' in the configured buttons list...", btnExtension));
                    // With a default extension, the line_appearance whose Extension equals it
                    // supplies the address. The extension sent to MakeCall comes from the adapter,
                    // not from the button.
                    IConfiguredButtonInterface configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                    {
                        return x.TypeOfButton == XMLButtonType.line_appearance && x.Extension.Equals(btnExtension);
                    });
                    if (configuredButton == null)
                    {
                        err_msg = string.Format("Unable to find a line appearance assigned to extension '{0}'", btnExtension);
                        log.Error(string.Format("makeCallRequest: {0} to make an outbound call", err_msg));
                        return false;
                    }
                    addressId = configuredButton.Address;
                }
            }
            else
            {
                log.Debug(string.Format("makeCallRequest: search for selected address id {0} in the configured buttons list...", addressId));
                // C# does not allow a ref parameter to be captured by an anonymous method, so the
                // address is copied into a local before the Find delegate uses it.
                string btnAddressId = addressId;
                IConfiguredButtonInterface configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                {
                    return x.TypeOfButton == XMLButtonType.line_appearance && x.Address == btnAddressId;
                });
                if (configuredButton == null)
                {
                    err_msg = string.Format("Unable to find a line appearance assigned to address {0}",
                                            addressId);
                    log.Error(string.Format("makeCallRequest: {0} to make an outbound call", err_msg));
                    return false;
                }
                btnExtension = configuredButton.Extension;
                // MakeCall is given an extension, not an address, so a line appearance with no
                // Extension cannot originate the call.
                if (string.IsNullOrEmpty(btnExtension))
                {
                    err_msg = string.Format("The extension of the line appearance assigned to address {0} is not defined", addressId);
                    log.Error(string.Format("makeCallRequest: {0}", err_msg));
                    return false;
                }

                // The requested line must be free: no CallID and a state of unknown or idle. For
                // example, a line with an empty CallID but a state of hold is still rejected.
                if (!(string.IsNullOrEmpty(configuredButton.CallID)
                && (configuredButton.CallState == RenrodorApplicationClientBase.CallState.unknown
                                || configuredButton.CallState == RenrodorApplicationClientBase.CallState.idle)))
                {
                    err_msg = "invalid call state";
                    log.Error(string.Format("makeCallRequest: button[address='{0}',extension='{1}'] call state {2} is not a valid state for makecall", configuredButton.Address, configuredButton.Extension, configuredButton.CallState.ToString()));
                    return false;
                }
            }

            log.Debug(string.Format("makeCallRequest: calling CTI interface makecall using extension '{0}' to '{1}'", btnExtension, destination));

            // addressId is not passed to MakeCall; the line is identified only by btnExtension.
            RenrodorGlobalData.cti_interface__.MakeCall(btnExtension, destination);

            return true;
        }

        // Park
        public bool HandleParkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, IRenrodorLabel parkedExtension, string addressId, string callId, ref string parkExtension, string parkMessage, out string err_msg)
        {
            err_msg = string.Empty;

            return parkRequest(configuredButtons, callsListView, parkedExtension, addressId, callId, ref parkExtension, parkMessage, out err_msg);
        }

        private bool parkRequest(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, IRenrodorLabel parkedExtension, string addressId, string callId, ref string parkExtension, string parkMessage, out string err_msg)
        {
            // Parks one connected call. It uses the parking lot path when
            // CTIConfiguration.ParkinglotURI is set, and the CTI adapter's ParkCall otherwise.
            // Target resolution follows holdRequest. As in generateDigitsRequest, everything runs
            // inside a try, so failed argument checks come back as false with the exception
            // described in err_msg.
            err_msg = string.Empty;
            try
            {
                if (configuredButtons == null)
                {
                    log.Error("parkRequest: invalid configured buttons list");
                    throw new ArgumentNullException("configured buttons list");
                }

                if (callsListView == null)
                {
                    log.Error("parkRequest: invalid calls list view");
                    throw new ArgumentNullException("calls list view");
                }

                if (parkedExtension == null)
                {
                    log.Error("parkRequest: invalid park extension textbox");
                    throw new ArgumentNullException("park extension textbox");
                }

                if (RenrodorGlobalData.cti_interface__ == null)
                {
                    log.Error("parkRequest: invalid CTI adapter object");
                    throw new NullReferenceException("invalid CTI adapter object");
                }
                // Clear all details before you attempt the request
                parkedExtension.SetText(string.Empty);

                log.Debug(string.Format("parkRequest(address='{0}',call='{1}',parkExtension='{2}',message='{3}')", addressId, callId, parkExtension, parkMessage));

                RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;
                IConfiguredButtonInterface configuredButton = null;
                CallListItem callItem = null;

                // Both ids are missing, so the connected line button and the connected call item
                // are used, as in holdRequest.
                if (string.IsNullOrEmpty(addressId) || addressId == "0")
                {
                    if (string.IsNullOrEmpty(callId) || callId == "0")
                    {
                        configuredButton = FindLineButtonCallState(configuredButtons, RenrodorApplicationClientBase.CallState.connected);
                        callItem = FindListViewCallState(callsListView, RenrodorApplicationClientBase.CallState.connected);
                    }
                }

                if (configuredButton == null && string.IsNullOrEmpty(addressId) == false && addressId != "0")
                {
                    log.Debug(string.Format("parkRequest: search for button assigned to address id '{0}' in the configured buttons list...", addressId));

                    // Find the configured button assigned to the requested address ID
                    configuredButton = configuredButtons.Find(delegate(IConfiguredButtonInterface x)
                    {
                        return x.Address == addressId;
                    });
                    if (configuredButton == null)
                    {
                        log.Error(string.Format("parkRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
                        err_msg = "invalid address id";
                        return false;
                    }
                    // An empty call id or "0" takes the line's connected call. An explicit call id
                    // is looked up below.
                    if (string.IsNullOrEmpty(callId) || callId == "0")
                    {
                        callItem = callsListView.FindItemByAddressIdAndCallState(configuredButton.Address, RenrodorApplicationClientBase.CallState.connected);
                    }
                }
                if (callItem == null && string.IsNullOrEmpty(callId) == false && callId != "0")
                {
                    log.Debug(string.Format("parkRequest: search for call id '{0}' in the calls list view...", callId));
                    // Find the call item assigned to the requested call id
                    callItem = callsListView.FindItemByCallId(callId);
                    if (callItem == null)
                    {
                        log.Error(string.Format("parkRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
                        err_msg = "invalid call id";
                        return false;
                    }
                }

                string callID = string.Empty;
                string deviceID = string.Empty;
                // address_id is filled on every path that finds a target, but only the parking lot
                // call below uses it, alongside the call and device ids.
                string address_id = string.Empty;

                if (callItem != null && configuredButton != null)
                {
                    // Verify the call address id matches the button address id
                    if (configuredButton.Address != callItem.AddressId)
                    {
                        log.Error(string.Format("parkRequest: the requested button[address='{0}',extension='{1}'] does not match the requested item address '{2}'", configuredButton.Address, configuredButton.Extension, callItem.AddressId));
                        err_msg = "requested button address id does not match the item address id";
                        return false;
                    }
                    address_id = callItem.AddressId;
                    callState = callItem.CallState;
                    callID = callItem.CallId;
                    deviceID = callItem.DeviceId;
                }
                else if (configuredButton != null)
                {
                    callState = configuredButton.CallState;
                    callID = configuredButton.CallID;
                    deviceID = configuredButton.DeviceID;
                    address_id = configuredButton.Address;
                }
                else if (callItem != null)
                {
                    callState = callItem.CallState;
                    callID = callItem.CallId;
                    deviceID = callItem.DeviceId;
                    address_id = callItem.AddressId;
                }

                if (string.IsNullOrEmpty(callID))
                {
                    log.Error("parkRequest: invalid call id");
                    err_msg = "invalid call id";
                    return false;
                }

                if (string.IsNullOrEmpty(deviceID))
                {
                    log.Error("parkRequest: invalid device id");
                    err_msg = "invalid device id";
                    return false;
                }

                // Unlike hold, park has no already-parked shortcut: every state other than
                // connected is rejected.
                if (callState != RenrodorApplicationClientBase.CallState.connected)
                {
                    log.Error(string.Format("parkRequest: call[call='{0}',device='{1}'] call state {2} is not a valid state for park", callID, deviceID, callState.ToString()));
                    err_msg = "invalid call state";
                    return false;
                }

                // A configured parking lot URI switches to ParkinglotPark, which can change
                // parkExtension through ref. On success the label shows parkExtension as it stands
                // after that call. On failure both the ref value and the label are cleared, and
                // err_msg keeps what ParkinglotPark reported.
                if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI) == false)
                {
                    if (true == ParkinglotPark(address_id, callID, deviceID, ref parkExtension, parkMessage, out err_msg))
                    {
                        log.Debug(string.Format("parkRequest: calling parkedExtension.SetText('{0}')", parkExtension));

                        parkedExtension.SetText(parkExtension);
                        return true;
                    }
                    parkExtension = string.Empty;
                    parkedExtension.SetText(string.Empty);
                    return false;
                }

                log.Debug(string.Format("parkRequest: calling CTI interface park call[call='{0}',device='{1}'] park extension = '{2}'", callID, deviceID, parkExtension));

                // In the CTI path the caller's parkExtension is passed through as given, and the
                // label cleared at the start is left empty.
                RenrodorGlobalData.cti_interface__.ParkCall(callID, deviceID, parkExtension);
                return true;
            }
            catch(Exception ex)
            {
                err_msg = string.Format("Unable to park the call {0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("parkRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
            return false;
        }

        public bool HandleParkSlotUpdateRequest(string parkExtension, string parkMessage, out string err_msg)
        {
            // Passes a park extension and message to the parking lot client's UpdateParkInfo.
            // Empty arguments or a missing client throw to the caller. A null result means
            // failure, and a generic message is supplied only when the client left err_msg empty.
            if (string.IsNullOrEmpty(parkExtension)) {
                throw new ArgumentNullException("park extension");
            }
            if (string.IsNullOrEmpty(parkMessage)) {
                throw new ArgumentNullException("park message");
            }
            if (parkinglotClient__ == null) {
                log.Error("HandleParkSlotUpdateRequest: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }
            // Any non-null result counts as success; its content is not used.
            if (parkinglotClient__.UpdateParkInfo(parkExtension, parkMessage, out err_msg) != null) {
                return true;
            }
            if (string.IsNullOrEmpty(err_msg)) {
                err_msg = string.Format("Unable to update parkslot park extension '{0}'", parkExtension);
            }
            return false;
        }

        public bool CompleteSingleStepTransferParkCall(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string callId, RenrodorApplicationClientBase.CallState callState, out string err_msg)
        {
            // Finishes a park done by single-step transfer. The path depends on the state the
            // caller passes for callId and on the adapter's SingleStepTransferParkMode. It reads
            // the shared park_extension__ field, which the idle branch clears. The argument and
            // client checks throw to the caller.
            err_msg = string.Empty;

            if (configuredButtons == null)
            {
                log.Error("CompleteSingleStepTransferParkCall: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }

            if (callsListView == null)
            {
                log.Error("CompleteSingleStepTransferParkCall: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }

            if (string.IsNullOrEmpty(callId))
            {
                log.Error("CompleteSingleStepTransferParkCall: invalid call id");
                throw new ArgumentNullException("call id");
            }

            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("CompleteSingleStepTransferParkCall: invalid CTI adapter object");
                throw new NullReferenceException("invalid CTI adapter object");
            }

            if (parkinglotClient__ == null) {
                log.Error("CompleteSingleStepTransferParkCall: invalid parking lot client");
                throw new NullReferenceException("invalid parking lot client");
            }

            // Snapshot of the shared field. In the idle branch it decides whether ResumePark runs;
            // in the other branches it is only logged.
            string parkExtension = park_extension__;

            ParkingLotFunctionEnum parkMode = RenrodorGlobalData.cti_interface__.SingleStepTransferParkMode;

            log.Debug(string.Format("CompleteSingleStepTransferParkCall: call[{0}] state = {1} park extension='{2}' function={3}", callId, callState.ToString(), parkExtension, parkMode.ToString()));

            switch(callState) {
                // In unpark_ mode with a known extension, ResumePark runs first; a null result
                // returns false at once, which leaves park_extension__ set and skips the cancel.
                // Otherwise the transfer is cancelled, the field is cleared and
                // cancelConsultationCallRequest is called. A failure of that last step is only
                // logged as a warning, and the method still returns true.
                case RenrodorApplicationClientBase.CallState.idle:
                    if (parkMode == ParkingLotFunctionEnum.unpark_ && string.IsNullOrEmpty(parkExtension) == false) {
                        log.Debug(string.Format("CompleteSingleStepTransferParkCall: calling parkinglotClient.ResumePark(parkExtension='{0}')", parkExtension));
                        ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Resume park to extension '{0}' for call id = '{1}'", parkExtension, callId));
                        if (parkinglotClient__.ResumePark(parkExtension, out err_msg) == null) {
                            log.Error(string.Format("CompleteSingleStepTransferParkCall: parkinglotClient.ResumePark(parkExtension='{0}') has failed error = '{1}'", parkExtension, err_msg));
                            return false;
                        }
                    }
                    log.Debug(string.Format("CompleteSingleStepTransferParkCall: calling CTI interface to CancelSingleStepTransferToParkExtension(call='{0}')", callId));
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Cancel single step transfer park for call id = '{0}'", callId));
                    RenrodorGlobalData.cti_interface__.CancelSingleStepTransferToParkExtension(callId);
                    park_extension__ = string.Empty;
                    if (cancelConsultationCallRequest(configuredButtons, callsListView, out err_msg) == false) {
                        log.Warn(string.Format("CompleteSingleStepTransferParkCall: Unable to cancel consultation call error = {0}", err_msg));
                    }
                    break;
                // connected and ringback hand off to completeSingleStepTransferParkCall, and its
                // result is returned. Every other state falls through to return true with no
                // action.
                case RenrodorApplicationClientBase.CallState.connected:
                case RenrodorApplicationClientBase.CallState.ringback:
                    log.Debug(string.Format("CompleteSingleStepTransferParkCall: calling completeSingleStepTransferParkCall park extension = '{0}' park mode = {1}", parkExtension, parkMode.ToString()));
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Complete park to extension '{0}' using single step transfer for call id = '{1}'", parkExtension, callId));
                    return completeSingleStepTransferParkCall(configuredButtons, callsListView, out err_msg);
            }
            return true;
        }
    }
}
