/*
 * Declares the contracts the CSTA adapter works through: a call list, configured buttons, plain
 * buttons, and a vendor CSTA interface that builds request strings and handles events. It also
 * defines how the Unify adapter ends a consultation by cancelling, transferring or conferencing
 * it. Each of those three methods throws on an empty call id, validates the form and both device
 * ids, and acts only when the application session is established. From the two call states it then
 * picks which request strings to ask cstaInterface__ for, sends each through Connection, records
 * it with SetLastMessageSent, and pauses between some steps with ThreadSleep.
 */
#region using directives
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using log4net;
using Renrodor_CSTA2OAI;

using ApplicationClientBase = TorneLio.RenrodorApplicationClientBase;

#endregion

namespace TorneLio
{
    /// <summary>
    /// Call list items are looked up by address id, call id or call state, and AddCallItem and
    /// UpdateCallItem each accept either a ready CallListItem or its separate fields.
    /// </summary>
    public interface ICallListItemInterface
    {
        int CallListItemCount { get; }
        void ClearCallItems();
        CallListItem GetFirstItem();

        /// <summary>
        /// These lookups return a single CallListItem; FindItemsByAddressId is the only lookup that
        /// returns a list.
        /// </summary>
        CallListItem FindItemByAddressIdAndCallState(string addressId, ApplicationClientBase.CallState callState);
        CallListItem FindItemByCallState(ApplicationClientBase.CallState callState);
        CallListItem FindItemByCallId(string callId);
        CallListItem FindItemByAddressIdButNotCallId(string addressId, string callId);
        CallListItem FindItemByAddressIdAndCallId(string addressId, string callId);
        List<CallListItem> FindItemsByAddressId(string addressId);
        int AddressCallsCount(string addressId);

        /// <summary>
        /// Selection is exposed both as the selected call id and as an index, and SetCallItemIndex
        /// sets it by index.
        /// </summary>
        string GetSelectedCallId();
        int GetSelectedIndex();
        void AddCallItem(CallListItem callItem);
        /// <summary>
        /// Field-wise overloads take device, address and call ids plus type, state and reason, so
        /// callers need not build a CallListItem first.
        /// </summary>
        void AddCallItem(string deviceId, string addressId, string callId, ApplicationClientBase.CallType callType, ApplicationClientBase.CallState callState, ApplicationClientBase.CallReason reason);
        void UpdateCallItem(CallListItem callItem);
        void UpdateCallItem(string deviceId, string addressId, string callId, ApplicationClientBase.CallType callType, ApplicationClientBase.CallState callState, ApplicationClientBase.CallReason reason);
        void RemoveCallItem(CallListItem item);
        bool RemoveCallItem(string addressId, string callId);
        void RemoveCallItem(string callId);
        void SetCallItemIndex(int index);
        void UpdateCallReason(string addressid, string callid, ApplicationClientBase.CallReason callReason);
    }

    /// <summary>
    /// A configured button carries its own identity (type, ids, extension, lamp), the call it
    /// currently represents (call id, device id, address), line flags, and its last call reason,
    /// call state and lamp state.
    /// </summary>
    public interface IConfiguredButtonInterface
    {
        XMLButtonType TypeOfButton { get; set; }
        string ID { get; set; }
        string Extension { get; set; }
        string ButtonID { get; set; }
        string LampID { get; set; }

        string CallID { get; set; }
        string DeviceID { get; set; }
        string Address { get; set; }

        bool ACDLine { get; set; }
        bool PrivateLine { get; set; }
        bool BridgeLine { get; set; }

        ApplicationClientBase.CallReason CallReason { get; set; }
        ApplicationClientBase.CallState CallState { get; set; }
        ApplicationClientBase.LampState LampState { get; set; }
        /// <summary>
        /// Colour is given as a RenrodorStateColor here, while IRenrodorButton takes raw foreground
        /// and background colours.
        /// </summary>
        void SetButtonColor(RenrodorStateColor color);
        void SetEnableFlag(bool enable_flag);
    }


    /// <summary>
    /// Minimal button surface: colours, enable flag, label and visibility.
    /// </summary>
    public interface IRenrodorButton
    {
        void SetButtonColor(System.Drawing.Color fg, System.Drawing.Color bg);
        void SetButtonEnable(bool enableFlag);
        void SetButtonLabel(string label);
        void SetButtonVisible(bool visibleFlag);
    }

    /// <summary>
    /// Vendor-specific CSTA behaviour: capability queries, id parsing, request-string builders and
    /// event handlers. The Unify adapter below asks it for strings and sends them through its own
    /// Connection.
    /// </summary>
    public interface IRenrodorCSTACTIInterface
    {
        string AdapterName { get; }
        string DefaultOriginatingExtension { get; }
        bool SupportSingleStepTransferForParkinglot { get; }

        string SingleStepTransferDestination { get; set; }

        /// <summary>
        /// Both parsers split one input string and return the parts through out parameters: an id
        /// plus name and display number, or a device id plus extension.
        /// </summary>
        void ParseCallInfoId(string info, out string id, out string name, out string displayNumber);
        void ParseDeviceId(string device, out string deviceId, out string deviceExtension);
        void ResetSingleStepStransfer();
        string DeviceIdToExtension(string deviceID);
        string GetDeviceIDToSend(string callID, string deviceID);
        /// <summary>
        /// Capability queries answer per agent state or by function name whether an ACD feature, an
        /// ACD reason code or a named function is supported.
        /// </summary>
        bool SupportACDFunction(ApplicationClientBase.AgentState agentState);
        bool SupportACDReasonCode(ApplicationClientBase.AgentState agentState);
        bool SupportFunction(string fname);


        // ctiInterface
        string BuildAlternateCallString(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        string BuildAnswerCallString(string callID, string deviceID);
        /// <summary>
        /// As with the alternate builder, the active pair comes first and the held pair second; the
        /// Unify adapter swaps arguments between calls to choose which leg is active.
        /// </summary>
        string BuildConferenceCallString(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        string BuildConsultCallString(string callID, string deviceID, string destination, ConsultOptionType consultType);
        string BuildGenerateDigitsString(string callID, string deviceID, string digits);
        string BuildHoldCallString(string callID, string deviceID);
        string BuildMakeCallString(string extension, string destination);
        string BuildParkCallString(string callID, string deviceID, string parkExtension);
        string BuildReconnectCallString(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        string BuildReleaseCallString(string callID, string deviceID);
        string BuildRetrieveCallString(string callID, string deviceID);
        string BuildSingleStepTransferCallString(string callID, string deviceID, string destination);
        string BuildTransferCallString(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        /// <summary>
        /// Agent builders address the device and agent directly; reasonCode travels with the
        /// requested agent state.
        /// </summary>
        string BuildAgentLoginString(string deviceId, string agentId, string agentPassword, string acdGroup);
        string BuildSetAgentStateString(string deviceId, string agentId, ApplicationClientBase.AgentState agentState, string reasonCode);

        /// <summary>
        /// Decides whether CancelConsultCall cancels with a single reconnect or with a release
        /// followed by a retrieve; the OSV override decides from the consult state alone.
        /// </summary>
        bool UseReconnectCallToCancelConsultation(ApplicationClientBase.CallState originalCallState,  ApplicationClientBase.CallState consultCallState);

        /// <summary>
        /// Returns success as a bool and places any error text in error_message.
        /// </summary>
        bool HandleButtonPressRequest(int buttonId, out string error_message);

        /// <summary>
        /// One handler per CSTA event type; only the conferenced handler takes an extra argument,
        /// the last number dialed.
        /// </summary>
        void HandleBackInServiceEvent(BackInServiceEvent csta_event);
        void HandleBridgedEvent(BridgedEvent csta_event);
        void HandleCallClearedEvent(CallClearedEvent csta_event);
        void HandleCallInformationEvent(CallInformationEvent csta_event);
        void HandleConferencedEvent(ConferencedEvent csta_event, string lastNumberDialed);
        void HandleConnectionClearedEvent(ConnectionClearedEvent csta_event);
        void HandleDeliveredEvent(DeliveredEvent csta_event);
        void HandleDigitsDialedEvent(DigitsDialedEvent csta_event);
        void HandleDigitsGeneratedEvent(DigitsGeneratedEvent csta_event);
        void HandleEstablishedEvent(EstablishedEvent csta_event);
        void HandleFailedEvent(FailedEvent csta_event);
        void HandleHeldEvent(HeldEvent csta_event);
        void HandleOfferedEvent(OfferedEvent csta_event);
        void HandleOriginatedEvent(OriginatedEvent csta_event);
        void HandleOutOfServiceEvent(OutOfServiceEvent csta_event);
        void HandleRetrievedEvent(RetrievedEvent csta_event);
        void HandleServiceInitiatedEvent(ServiceInitiatedEvent csta_event);
        void HandleTransferedEvent(TransferedEvent csta_event);
        void HandleTransferredEvent(TransferredEvent csta_event);
        /// <summary>
        /// Responses to consultation, make-call and park requests have their own handlers, separate
        /// from the events.
        /// </summary>
        void HandleConsultationCallResponse(ConsultationCallResponse csta_response);
        void HandleMakeCallResponse(MakeCallResponse csta_response);
        void HandleParkCallResponse(ParkCallResponse csta_response);
    }

    /// <summary>
    /// Unify flavour of RenrodorCSTACTIAdapter: it supplies RenrodorUnifyCSTA as the default vendor
    /// interface and overrides the three consultation wrap-up calls.
    /// </summary>
    public class RenrodorUnifyCTIAdapter : RenrodorCSTACTIAdapter
    {
        /// <summary>
        /// A new RenrodorUnifyCSTA is created on every read, so the getter never hands back shared
        /// state.
        /// </summary>
        protected override IRenrodorCSTACTIInterface defaultAdapter { get { return new RenrodorUnifyCSTA(); } }


        /// <summary>
        /// Ends a consultation without transferring it. Nothing is sent when the session is down,
        /// when either call is idle, or when both calls are on hold or soft hold. Otherwise a
        /// connected original first gets an alternate, and then the vendor interface chooses
        /// between a reconnect and a release followed by a retrieve.
        /// </summary>
        override public void CancelConsultCall(
                    string originalCallID
                    , string originalCallDeviceID
                    , ApplicationClientBase.CallState orignalCallState
                    , string consultCallID
                    , string consultCallDeviceID
                    , ApplicationClientBase.CallState consultCallState)
        {
            string last_message = string.Empty;
            // Empty or null call ids throw before the session state is checked, so callers get an
            // exception even while the session is down; the device ids go to validateDeviceId
            // instead.
            if (string.IsNullOrEmpty(originalCallID) == true) { throw new ArgumentNullException("original call id"); }
            if (String.IsNullOrEmpty(consultCallID) == true) { throw new ArgumentNullException("consult call id"); }

            // Form and device-id validation run ahead of the session check, so they apply whatever
            // the session state is.
            validateForm();
            validateDeviceId(originalCallDeviceID);
            validateDeviceId(consultCallDeviceID);

            // Any other session state skips every request below and only logs and shows a status
            // bar error.
            if (sessionStatus__ == ApplicationClientBase.ApplicationSessionState.established)
            {
                log.Debug(String.Format("CancelConsultCall: original callId={0} deviceId={1} callState={2}",
                                                                                    originalCallID, originalCallDeviceID, orignalCallState.ToString()));
                log.Debug(String.Format("CancelConsultCall: consult callId={0} deviceId={1} callState={2}",
                                                                                    consultCallID, consultCallDeviceID, consultCallState.ToString()));
                // if the original call state is idle that means it was disconnected while we where busy consulting, we handle this case by checking
                // the original call state just before issuing the cancel consult. If the original call is disconnected we else do nothing and return
                if (orignalCallState == ApplicationClientBase.CallState.idle)
                {
                    log.Debug("CancelConsultCall: the original call has disconnected do nothing.");
                    return; // Nothing to do the original call has disconnected
                }
                else if (consultCallState == ApplicationClientBase.CallState.idle)
                {
                    log.Debug("CancelConsultCall: the consultation call has disconnected do nothing.");
                    return; // Nothing to do the consultation call has disconnected
                }

                // if the original call and consultation call are in different state then build an alternate call
                if (orignalCallState == ApplicationClientBase.CallState.connected)
                {
                    // if the original call state is connected the the consultation call is probably ringback of error
                    // so call alternate to cancel the consultation call
                    log.Debug(String.Format("CancelConsultCall: calling CTI interface alternate call with heldCall[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}']",
                                            consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));

                    // The original is passed as the active call and the consultation as the held
                    // call, matching the log line above.
                    last_message = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);
                    Connection.Send(last_message);
                    // Every Send in these methods is followed by SetLastMessageSent with the same
                    // string.
                    SetLastMessageSent(last_message);

                    // used to make it look like its working for the user or to allow the server time to cancel the consult
                    CTIConfiguration.SystemInterface.ThreadSleep(2500);                   
                }
                // both the hold calls cannot be put on hold when doing consultation cancel both in hold state (error) 
                // while the original is in hold and the consultation is bust to transfer the two holds
                else if (orignalCallState == ApplicationClientBase.CallState.soft_hold || orignalCallState == ApplicationClientBase.CallState.hold)
                {
                    // Only the both-on-hold combination stops here; an original on hold with a
                    // consult in any other state falls through to the cancel request below.
                    if (consultCallState == ApplicationClientBase.CallState.soft_hold || consultCallState == ApplicationClientBase.CallState.hold)
                    {
                        log.Error(String.Format("CancelConsultCall: Unable to cancel both the original call {0} and the consultation call {1} are in hold state",
                                            originalCallID.ToString(), consultCallID.ToString()));
                        // The method returns void, so callers cannot tell this case, or the idle
                        // cases above, from a cancel that was sent.
                        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel consultation call (error=invalid call state)");
                        return;
                    }
                }

                // Example with the OSV interface: original connected and consult ringback first
                // sends the alternate above, then ringback makes the override return true, so a
                // reconnect is built with the consultation as active and the original as held.
                if (cstaInterface__.UseReconnectCallToCancelConsultation(orignalCallState, consultCallState) == true)
                {
                    log.Debug(String.Format("CancelConsultCall: calling CTI interface reconnect call with heldCall=[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}']",
                                            originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));
                    // reconnect the original call
                    last_message = cstaInterface__.BuildReconnectCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);
                    Connection.Send(last_message);
                    SetLastMessageSent(last_message);
                }
                // else is the state of the call is solf_hold, hold, ringback, error, busy then perform a release call followed by a retrieve
                else
                {
                    log.Debug(String.Format("CancelConsultCall: calling CTI interface clear call with activeCall=[call='{0}',device='{1}']",
                                            consultCallID, consultCallDeviceID));

                    // perform the release call
                    last_message = cstaInterface__.BuildReleaseCallString(consultCallID, consultCallDeviceID);
                    Connection.Send(last_message);
                    SetLastMessageSent(last_message);
                    // Short pause between the release and the retrieve so the two requests do not
                    // go out back to back.
                    CTIConfiguration.SystemInterface.ThreadSleep(250);

                    log.Debug(String.Format("CancelConsultCall: calling CTI interface retrieve call with heldCall=[call='{0}',device='{1}']",
                                            originalCallID, originalCallDeviceID));

                    // force a retrieve call on the original call new better way to handle this back the original call
                    last_message = cstaInterface__.BuildRetrieveCallString(originalCallID, originalCallDeviceID);
                    Connection.Send(last_message);
                    SetLastMessageSent(last_message);
                }
            }
            else
            {
                // ok the user issued the CancelConsult however the session is not established so we cannot get messages back from the server
                // just set the last message in the status bar and log it.
                log.Error(string.Format("CancelConsultCall: Unable to cancel consultation call invalid application session state {0}", sessionStatus__.ToString()));
                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel consultation call (error=session not established)");
            }
        }

        /// <summary>
        /// Transfers the original call to the consultation party. Returns false with err_msg set
        /// when the session is down or either call is idle, busy or in error; all other states
        /// pass. A connected original first gets an alternate, then the transfer request is sent,
        /// and true means it was handed to Connection.Send, since no reply is awaited here.
        /// </summary>
        override public bool CompleteTransferCall(
                          string originalCallID
                        , string originalCallDeviceID
                        , ApplicationClientBase.CallState orignalCallState
                        , string consultCallID
                        , string consultCallDeviceID
                        , ApplicationClientBase.CallState consultCallState
                        , out string err_msg)
        {
            // err_msg is cleared first so the success path returns it empty.
            err_msg = string.Empty;
            string last_message = string.Empty;
            if (string.IsNullOrEmpty(originalCallID) == true) { throw new ArgumentNullException("original call id"); }
            if (String.IsNullOrEmpty(consultCallID) == true) { throw new ArgumentNullException("consult call id"); }

            validateForm();
            validateDeviceId(originalCallDeviceID);
            validateDeviceId(consultCallDeviceID);

            if (sessionStatus__ == ApplicationClientBase.ApplicationSessionState.established)
            {
                log.Debug(String.Format("CompleteTransferCall(original[call='{0}',device='{1}',state={2}], consult[call='{3}',device='{4}',state={5}])",
                                        originalCallID, originalCallDeviceID, orignalCallState.ToString(),
                                        consultCallID, consultCallDeviceID, consultCallState.ToString()));

                // States not listed, such as connected, hold, soft_hold or ringback, match no case
                // and fall through.
                switch (orignalCallState)
                {
                    case ApplicationClientBase.CallState.idle:
                    case ApplicationClientBase.CallState.busy:
                    case ApplicationClientBase.CallState.error:
                        log.Error(String.Format("CompleteTransferCall: invalid original call state {0}", orignalCallState.ToString()));
                        err_msg  = "Unable to complete transfer (error=invalid original call state)";
                        return false;
                }

                switch (consultCallState)
                {
                    case ApplicationClientBase.CallState.idle:
                    case ApplicationClientBase.CallState.busy:
                    case ApplicationClientBase.CallState.error:
                        log.Error(String.Format("CompleteTransferCall: the Consultation call state {0} is not a valid state to complete transfer", consultCallState.ToString()));
                        err_msg = "Unable to complete transfer (error=invalid consultation call state)";
                        return false;
                }

                // Only a connected original triggers the alternate and its 2500 pause; hold or
                // soft_hold originals go straight to the transfer.
                if (orignalCallState == ApplicationClientBase.CallState.connected)
                {
                    log.Debug(String.Format("CompleteTransferCall: calling CTI interface alternate call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']",
                                          consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));
                    last_message = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);
                    Connection.Send(last_message);
                    SetLastMessageSent(last_message);
                    // used to make it look like its working for the user or to allow the server time
                    // to cancel the consult
                    CTIConfiguration.SystemInterface.ThreadSleep(2500);
                }

                log.Debug(String.Format("CompleteTransferCall: calling CTI interface transfer call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']",
                                            originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));

                // The transfer is built with the consultation as the active call and the original
                // as the held call, the same order as the reconnect in CancelConsultCall.
                last_message = cstaInterface__.BuildTransferCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);
                Connection.Send(last_message);
                SetLastMessageSent(last_message);
                return true;
            }
            else
            {
                log.Error(string.Format("CompleteConsultCall: Unable to complete consult transfer invalid application session state {0}", sessionStatus__.ToString()));
                err_msg = "Unable to complete transfer (error=session not established)";
                return false;
            }
        }

        /// <summary>
        /// Same argument checks, state rejections and alternate step as CompleteTransferCall, but
        /// it finishes with a conference request and uses conference wording in err_msg.
        /// </summary>
        override public bool CompleteConferenceCall(
                          string originalCallID
                        , string originalCallDeviceID
                        , ApplicationClientBase.CallState orignalCallState
                        , string consultCallID
                        , string consultCallDeviceID
                        , ApplicationClientBase.CallState consultCallState
                        , out string err_msg)
        {
            err_msg = string.Empty;
            string last_message = string.Empty;
            if (string.IsNullOrEmpty(originalCallID) == true) { throw new ArgumentNullException("original call id"); }
            if (String.IsNullOrEmpty(consultCallID) == true) { throw new ArgumentNullException("consult call id"); }

            validateForm();
            validateDeviceId(originalCallDeviceID);
            validateDeviceId(consultCallDeviceID);

            if (sessionStatus__ == ApplicationClientBase.ApplicationSessionState.established)
            {
                log.Debug(String.Format("CompleteConferenceCall(original[call='{0}',device='{1}',state={2}], consult[call='{3}',device='{4}',state={5}])",
                                        originalCallID, originalCallDeviceID, orignalCallState.ToString(),
                                        consultCallID, consultCallDeviceID, consultCallState.ToString()));

                // The rejected states are the same as in the transfer path: idle, busy and error
                // on either leg.
                switch (orignalCallState)
                {
                    case ApplicationClientBase.CallState.idle:
                    case ApplicationClientBase.CallState.busy:
                    case ApplicationClientBase.CallState.error:
                        log.Error(string.Format("CompleteConferenceCall: invalid original call state {0}", orignalCallState.ToString()));
                        err_msg = "Unable to complete conference (error=invalid original call state)";
                        return false;
                }

                switch (consultCallState)
                {
                    case ApplicationClientBase.CallState.idle:
                    case ApplicationClientBase.CallState.busy:
                    case ApplicationClientBase.CallState.error:
                        log.Error(string.Format("CompleteConferenceCall: invalid consultation call state {0}", consultCallState.ToString()));
                        err_msg = "Unable to complete conference (error=invalid consultation call state)";
                        return false;
                }


                if (orignalCallState == ApplicationClientBase.CallState.connected)
                {
                    log.Debug(String.Format("CompleteConferenceCall: calling CTI interface alternate call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']",
                                                consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));
                    // The original is again passed as the active call and the consultation as the
                    // held call.
                    last_message = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);
                    Connection.Send(last_message);
                    SetLastMessageSent(last_message);
                    // used to make it look like its working for the user or to allow the server time
                    // to cancel the consult
                    CTIConfiguration.SystemInterface.ThreadSleep(2500);
                }

                log.Debug(String.Format("CompleteConferenceCall: calling CTI interface conference call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']",
                                                originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));

                // The conference uses the consult-active, original-held order, like the transfer.
                last_message = cstaInterface__.BuildConferenceCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);
                Connection.Send(last_message);
                SetLastMessageSent(last_message);
                return true;
            }
            else
            {
                log.Error(string.Format("CompleteConferenceCall: Unable to complete conference call invalid application session state {0}", sessionStatus__.ToString()));
                err_msg = "Unable to complete conference (error=session not established)";
                return false;
            }
        }
    }
}
