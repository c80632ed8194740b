/*
 * Turns per-call state events for a configured line button into updates of that button and
 * messages to the connected clients. The dialing, dialtone, proceeding, error and connected
 * handlers first check whether the event is for the tracked consultation call. If so, they send
 * that call's state to clients and leave the button alone. Next they check for a consultation call
 * whose start event was never seen. Otherwise the event's call takes over the button's call id,
 * device, state, lamp, reason and colour, and call state, lamp state and any call information go
 * out. ConsultationCall, OriginalConsultationCall and OriginalLine link the handlers: a new call
 * on a held button's device sets all three, the hold handler uses them to show soft hold, and the
 * idle handler clears them. When a call goes idle and another call on the line remains, the button
 * is moved onto that call through setButtonCallStateUsingCallListItemCallState.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using log4net;

namespace TorneLio
{
    public partial class RenrodorFormBusinessLogic
    {
        #region Call State Methods

        /// <summary>
        /// Acts in only two cases: the tracked consultation call, or the call the button already
        /// shows. Any other call id leaves the button and the clients untouched. Unlike the other
        /// handlers, it has no recovery for a skipped consultation call and never changes
        /// button.CallID.
        /// </summary>
        private void handleConferencedCallState(IConfiguredButtonInterface button, string deviceId, string callId, List<CallInformation> callInfo)
        {
            //
            // The consultation call is a spawned call using a button's phone line, and thus
            // is not associated with a configured button, so the client needs to know about
            // the conference so it can decide what to show as the actual line button's state.
            //
            log.Debug(String.Format("handleConferencedCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                deviceId, callId, button.ButtonID, button.Address, button.Extension));

            // The IsNullOrEmpty test keeps an empty ConsultationCall from matching. callId itself
            // must not be null, because Equals is called on it.
            if(!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                //
                // Send the consultation call state to the client where the client is handling this as                
                // a transfer or conference request.
                //
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.conferenced, RenrodorApplicationClientBase.CallReason.normal);

                // Call information is forwarded only when there are entries; a null list and an
                // empty list both skip the send.
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else if (callId.Equals(button.CallID))
            {
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
                // Only the device id is refreshed. CallID already equals callId, since that
                // equality chose this branch.
                button.DeviceID = deviceId;
                button.CallState = RenrodorApplicationClientBase.CallState.conferenced;
                button.LampState = RenrodorApplicationClientBase.LampState.steady;
                button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                // The colour is looked up from CallState, so CallState must be assigned before
                // this line for the button face to match the new state.
                button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                // Call state is sent before lamp state, and both address the same button: by
                // Address for the call and by LampID for the lamp.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                if(callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                }
            }
        }

        /// <summary>
        /// Unlike the dialing, dialtone, proceeding and error handlers, this one receives the
        /// event's reason. It applies that reason to the button only when the button has none.
        /// </summary>
        private void handleConnectedCallState(IConfiguredButtonInterface button, string deviceId, string callId, RenrodorApplicationClientBase.CallReason callReason, List<CallInformation> callInfo)
        {
            log.Debug(String.Format("handleConnectedCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'],callReason={5})",
                deviceId, callId, button.ButtonID, button.Address, button.Extension, callReason.ToString()));

            // A connected consultation call is reported to the client with the event's own reason.
            // The button is not touched, so it keeps showing the held original call.
            if(!String.IsNullOrEmpty(ConsultationCall) && ConsultationCall.Equals(callId))
            {
                // callId is sent rather than button.CallID, so the client can tell the
                // consultation call apart from the line's own call.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.connected, callReason);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else if(!String.IsNullOrEmpty(OriginalConsultationCall) && OriginalConsultationCall.Equals(button.CallID) && 
                    OriginalLine.Equals(button.Address) && String.IsNullOrEmpty(ConsultationCall) && !callId.Equals(button.CallID))
            {
                //
                // Since no ConsultationCall was seen on this connected event, assume the new callid is a consultation call
                // where the ConsultationCall event was skipped.
                //
                ConsultationCall = callId;

                // This branch adopts a consultation call whose start was missed. It needs a
                // recorded original call that the button still shows on OriginalLine, no current
                // consultation call, and a different callId. Example: the button shows "A",
                // OriginalConsultationCall is "A", ConsultationCall is empty, and an event for "B"
                // arrives; "B" becomes the consultation call and only its state is sent.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.connected, callReason);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else
            {
                // Any other call takes over the button: CallID is replaced by callId, so a
                // connected call other than the shown one becomes the line's displayed call.
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
                button.CallID = callId;
                button.DeviceID = deviceId;
                button.CallState = RenrodorApplicationClientBase.CallState.connected;
                button.LampState = RenrodorApplicationClientBase.LampState.steady;

                // A reason already on the button survives the connect. Only a button whose reason
                // is none adopts the event's reason, so a reason set by an earlier state carries
                // through.
                if (button.CallReason == RenrodorApplicationClientBase.CallReason.none)
                {
                    button.CallReason = callReason;
                }

                button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                }
            }
        }

        /// <summary>
        /// Follows the three-branch pattern shared with the dialtone, proceeding and error
        /// handlers: consultation call, skipped consultation call, then either starting a
        /// consultation or taking over the button. The reason is always normal.
        /// </summary>
        private void handleDialingCallState(IConfiguredButtonInterface button, string deviceId, string callId, List<CallInformation> callInfo) 
        {
            log.Debug(String.Format("handleDialingCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                deviceId, callId, button.ButtonID, button.Address, button.Extension));

            // A dialing event for the tracked consultation call goes to the client only, with
            // state dialing and reason normal.
            if (!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.dialing, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) && button.CallID.Equals(OriginalConsultationCall) && 
                     OriginalLine.Equals(button.Address) && String.IsNullOrEmpty(ConsultationCall) && !callId.Equals(button.CallID))
            {
                //
                // Since no ConsultationCall was seen, assume callId is a consultation call.
                //
                ConsultationCall = callId;

                // Reached when an original call is recorded, the button still shows it on
                // OriginalLine, and no consultation call is set. Short-circuiting means
                // button.CallID.Equals is evaluated only once OriginalConsultationCall is
                // non-empty. The new callId is adopted as ConsultationCall, and only its state is
                // sent.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.dialing, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else 
            {
                // Logs the button's current call and state, which decide below whether this
                // dialing call starts a consultation.
                log.Debug(String.Format("handleDialingCallState: button current call id '{0}' and call state = {1}",
                    button.CallID, button.CallState.ToString()));

                // A consultation starts when the button is on plain hold, the event comes from the
                // same device as the held call, the button has a call id, and no consultation is
                // tracked. soft_hold does not qualify. Example: the button holds "A" on device D
                // and "B" starts dialing on D.
                if (button.CallState == RenrodorApplicationClientBase.CallState.hold && deviceId == button.DeviceID &&
                    !String.IsNullOrEmpty(button.CallID) && String.IsNullOrEmpty(ConsultationCall) &&
                    String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    log.Debug(String.Format("handleDialingCallState: Set consultation call id = '{0}' original call = '{1}' and original line = '{2}'",
                        callId, button.CallID, button.Address));

                    // The three values are recorded together. In the example,
                    // OriginalConsultationCall becomes "A", OriginalLine the button address and
                    // ConsultationCall "B", so later events for "B" take the first branch and hold
                    // or idle events for "A" match the original-call checks.
                    OriginalConsultationCall = button.CallID;
                    OriginalLine = button.Address;
                    ConsultationCall = callId;

                    // Only the new call's state is sent. The lamp and button are left alone, so
                    // the line still shows the held call.
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.dialing, RenrodorApplicationClientBase.CallReason.normal);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                    }
                }
                else
                {
                    // Otherwise the dialing call takes over the button. The reason is forced to
                    // normal, whatever the button held before, unlike the connected handler.
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
                    button.CallID = callId;
                    button.DeviceID = deviceId;
                    button.CallState = RenrodorApplicationClientBase.CallState.dialing;
                    button.LampState = RenrodorApplicationClientBase.LampState.steady;
                    button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                    RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same logic as the dialing handler, with dialtone as the reported and stored
        /// state.
        /// </summary>
        private void handleDialtoneCallState(IConfiguredButtonInterface button, string deviceId, string callId, List<CallInformation> callInfo)
        {
            log.Debug(String.Format("handleDialtoneCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                deviceId, callId, button.ButtonID, button.Address, button.Extension));

            // A dialtone on the tracked consultation call is forwarded to the client only; the
            // button keeps the held original call.
            if (!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.dialtone, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) && button.CallID.Equals(OriginalConsultationCall) && 
                     OriginalLine.Equals(button.Address) && String.IsNullOrEmpty(ConsultationCall) && !callId.Equals(button.CallID))
            {
                //
                // Since no ConsultationCall was seen, assume callId is a consultation call.                
                ConsultationCall = callId;

                // The skipped-consultation case: callId differs from the call the button shows as
                // the recorded original, so it is taken as the consultation call and only its
                // state is sent.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.dialtone, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else 
            {
                // Logs the button's call and state before deciding whether this dialtone starts a
                // consultation on a held line.
                log.Debug(String.Format("handleDialtoneCallState: button current call id '{0}' and call state = {1}",
                                button.CallID, button.CallState.ToString()));

                // Same start condition as in dialing: plain hold, same device, a non-empty button
                // call id, and neither consultation value set yet.
                if (button.CallState == RenrodorApplicationClientBase.CallState.hold && deviceId == button.DeviceID &&
                    !String.IsNullOrEmpty(button.CallID) && String.IsNullOrEmpty(ConsultationCall) && 
                    String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    log.Debug(String.Format("handleDialtoneCallState: Set consultation call id = '{0}' original call = '{1}' and original line = '{2}'",
                        callId, button.CallID, button.Address));

                    // Records the held call and line as the original and the new call as the
                    // consultation call, before the send that follows.
                    OriginalConsultationCall = button.CallID;
                    OriginalLine = button.Address;
                    ConsultationCall = callId;

                    //
                    // Send the consultation call state to the client which should forward it to
                    // a conference/transfer event handler.
                    //
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.dialtone, RenrodorApplicationClientBase.CallReason.normal);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                    }
                }
                else
                {
                    // A dialtone that does not belong to a consultation replaces the button's call
                    // entirely, with a steady lamp and reason normal.
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
                    button.CallID = callId;
                    button.DeviceID = deviceId;
                    button.CallState = RenrodorApplicationClientBase.CallState.dialtone;
                    button.LampState = RenrodorApplicationClientBase.LampState.steady;
                    button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                    RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Same structure as the dialing handler. The only difference is in the takeover branch,
        /// where the lamp shows broken_flutter instead of steady.
        /// </summary>
        private void handleErrorCallState(IConfiguredButtonInterface button, string deviceId, string callId, List<CallInformation> callInfo)
        {
            log.Debug(String.Format("handleErrorCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                deviceId, callId, button.ButtonID, button.Address, button.Extension));

            // An error on the tracked consultation call is reported only to the client;
            // ConsultationCall stays set here, and only an idle event clears it.
            if(!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.error, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) && button.CallID.Equals(OriginalConsultationCall) && 
                OriginalLine.Equals(button.Address) && String.IsNullOrEmpty(ConsultationCall) && !callId.Equals(button.CallID))
            {
                //
                // Since no ConsultationCall was seen, assume callId is a consultation call.
                //
                ConsultationCall = callId;

                //
                // Send the consultation call state to the client which should forward it to
                // a conference/transfer event handler.
                //
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.error, RenrodorApplicationClientBase.CallReason.normal);

                // Call information for the adopted consultation call is sent under callId, not
                // under the button's own call.
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else
            {
                log.Debug(String.Format("handleErrorCallState: button current call id '{0}' and call state = {1}", 
                    button.CallID, button.CallState.ToString()));

                // An error on a new call from the device of a held line is still treated as a
                // consultation start, so the original call keeps its hold display.
                if (button.CallState == RenrodorApplicationClientBase.CallState.hold && deviceId == button.DeviceID &&
                    !String.IsNullOrEmpty(button.CallID) && String.IsNullOrEmpty(ConsultationCall) &&
                    String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    log.Debug(String.Format("handleErrorCallState: Set consultation call id = '{0}' and original call = '{1}' and original line = '{2}'", 
                        callId, button.CallID, button.Address));

                    // These assignments happen only when both ConsultationCall and
                    // OriginalConsultationCall were empty, so an existing consultation is never
                    // overwritten here.
                    OriginalConsultationCall = button.CallID;
                    OriginalLine = button.Address;
                    ConsultationCall = callId;

                    RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.error, RenrodorApplicationClientBase.CallReason.normal);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                    }
                }
                else
                {
                    // The error call takes over the button. Its lamp is set to broken_flutter, the
                    // same lamp that busy and error items get when the button is rebuilt from the
                    // call list.
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = broken_flutter", button.LampID.ToString()));
                    button.CallID = callId;
                    button.DeviceID = deviceId;
                    button.CallState = RenrodorApplicationClientBase.CallState.error;
                    button.LampState = RenrodorApplicationClientBase.LampState.broken_flutter;
                    button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                    RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Takes no call information. There are three cases: the consultation call on hold is
        /// reported as soft_hold to the client only; the original call of a consultation makes the
        /// button show soft_hold with a flutter lamp; any other call puts the button on plain hold
        /// with a wink lamp.
        /// </summary>
        private void handleHoldCallState(IConfiguredButtonInterface button, string deviceId, string callId, RenrodorApplicationClientBase.CallReason callReason)
        {
            log.Debug(String.Format("handleHoldCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'],callReason={5})",
                deviceId, callId, button.ButtonID, button.Address, button.Extension, callReason.ToString()));

            // The consultation call is reported as soft_hold with reason normal, ignoring the
            // event's reason.
            if (!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                // The button is not changed, so it keeps showing the original call.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.soft_hold, RenrodorApplicationClientBase.CallReason.normal);
            }
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) && callId.Equals(OriginalConsultationCall))
            {
                // Matches on callId alone, not on OriginalLine. The button adopts callId and shows
                // soft_hold, which the consultation-start checks elsewhere do not treat as hold.
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = flutter", button.LampID.ToString()));
                button.CallID = callId;
                button.DeviceID = deviceId;
                button.CallState = RenrodorApplicationClientBase.CallState.soft_hold;
                button.LampState = RenrodorApplicationClientBase.LampState.flutter;

                // As in the connected handler, the event's reason is used only when the button has
                // none.
                if (button.CallReason == RenrodorApplicationClientBase.CallReason.none)
                {
                    button.CallReason = callReason;
                }

                button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
            }
            else
            {
                // Plain hold is the state that the dialing, dialtone, proceeding and error
                // handlers test for before treating a new call on the same device as a
                // consultation.
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = wink", button.LampID.ToString()));
                button.CallID = callId;
                button.DeviceID = deviceId;
                button.CallState = RenrodorApplicationClientBase.CallState.hold;
                button.LampState = RenrodorApplicationClientBase.LampState.wink;

                if (button.CallReason == RenrodorApplicationClientBase.CallReason.none)
                {
                    button.CallReason = callReason;
                }

                button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
            }
        }

        /// <summary>
        /// Sets the physical configured button state to the callstate for the call item.
        /// Since the configured button's call state is the master state for the line,
        /// call items are checked when making updates to the button to ensure the 
        /// call item's called state is being properly represented on the button.
        /// </summary>
        /// <param name="button"></param>
        /// <param name="item"></param>
        private void setButtonCallStateUsingCallListItemCallState(ref IConfiguredButtonInterface button, ref CallListItem item)
        {
            // The switch below sets only colour and lamp. The button's call state, device and call
            // id are then copied from the item. A state with no case, such as idle or conferenced,
            // leaves colour and lamp as they were but is still copied. The button's CallReason is
            // not changed and is sent as it stands.
            log.Debug(String.Format("setButtonCallStateUsingCallListItemCallState(button[id='{0}',address='{1}',extension='{2}'],item[call='{3}'].CallState={4})",
                button.ButtonID, button.Address, button.Extension, item.CallId, item.CallState));

            // The colour is looked up from item.CallState, so the hold case must normalise the
            // state before its lookup.
            switch (item.CallState)
            {
                // A bridged item gives the inverted_flash lamp.
                case RenrodorApplicationClientBase.CallState.bridged:
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = inverted_wink", button.LampID.ToString()));
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(item.CallState));
                    button.LampState = RenrodorApplicationClientBase.LampState.inverted_flash;
                    break;
                // Busy and error items share the broken_flutter lamp; only their colours may
                // differ.
                case RenrodorApplicationClientBase.CallState.busy:
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = broken_flutter", button.LampID.ToString()));
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(item.CallState));
                    button.LampState = RenrodorApplicationClientBase.LampState.broken_flutter;
                    break;
                case RenrodorApplicationClientBase.CallState.error:
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = broken_flutter", button.LampID.ToString()));
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(item.CallState));
                    button.LampState = RenrodorApplicationClientBase.LampState.broken_flutter;
                    break;
                // All active and in-progress states show a steady lamp with the colour for the
                // item's own state.
                case RenrodorApplicationClientBase.CallState.connected:
                case RenrodorApplicationClientBase.CallState.dialtone:
                case RenrodorApplicationClientBase.CallState.dialing:
                case RenrodorApplicationClientBase.CallState.proceeding:
                case RenrodorApplicationClientBase.CallState.ringback:
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(item.CallState));
                    button.LampState = RenrodorApplicationClientBase.LampState.steady;
                    break;
                // Both hold and soft_hold are rewritten to hold on the caller's item before the
                // colour lookup. The button then ends in plain hold, the state the
                // consultation-start checks look for.
                case RenrodorApplicationClientBase.CallState.hold:
                case RenrodorApplicationClientBase.CallState.soft_hold:
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = wink", button.LampID.ToString()));
                    item.CallState = RenrodorApplicationClientBase.CallState.hold;
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(item.CallState));
                    button.LampState = RenrodorApplicationClientBase.LampState.wink;
                    break;
                case RenrodorApplicationClientBase.CallState.unknown:
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = unknown", button.LampID.ToString()));
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(item.CallState));
                    button.LampState = RenrodorApplicationClientBase.LampState.unknown;
                    break;
            }

            log.Debug(String.Format("setButtonCallStateUsingCallListItemCallState: Set button[id={0},address={1},extension='{2}'] to item[device='{3}',call='{4}',state={5}]",
                button.ButtonID, button.Address, button.Extension, item.DeviceId, item.CallId, item.CallState.ToString()));
            
            // The button now represents the item's call. Later events for the item's call id
            // therefore match button.CallID in the handlers.
            button.CallState = item.CallState;
            button.DeviceID = item.DeviceId;
            button.CallID = item.CallId;

            // Resets the item's call type to normal, including an item that was a consultation
            // call.
            item.CallType = RenrodorApplicationClientBase.CallType.normal;

            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Send lamp {0} lamp state = {1} to clients",
                button.LampID, button.LampState.ToString()));
            // Lamp state is sent before call state here, the reverse of the order in the handlers.
            RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Send button address {0} call state = {1} to clients",
                button.Address, button.CallState.ToString()));
            RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
        }


        /// <summary>
        /// Checks run in order: the consultation call ending, then the original call ending, then
        /// the button's own call, then any other call on the line. The first two can return early;
        /// the original-call case falls through when no consultation item is found.
        /// </summary>
        private void handleIdleCallState(ICallListItemInterface callsListView, IConfiguredButtonInterface button, string deviceId, string callId)
        {
            log.Debug(String.Format("handleIdleCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                deviceId, callId, button.ButtonID, button.Address, button.Extension));

            log.Debug(String.Format("handleIdleCallState: consultation call = '{0}' original line = '{1}' original call = '{2}'",
                ConsultationCall, OriginalLine, OriginalConsultationCall));

            // When the consultation call ends, ResetConsultationCall is called and idle is sent
            // for that call only. The method returns before any button change, so the line keeps
            // showing the original call.
            if (!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                ResetConsultationCall();

                log.Debug(String.Format("handleIdleCallState: reset the original line, consult call, and original call then send idle call state to client for address={0} and call='{1}'",
                    button.Address, callId));

                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallReason.normal);
                return;
            }

            // The original call has ended. OriginalLine and OriginalConsultationCall are cleared
            // even if no consultation item is found and processing falls through.
            if(!String.IsNullOrEmpty(OriginalConsultationCall) && callId.Equals(OriginalConsultationCall))
            {
                OriginalLine = String.Empty;
                OriginalConsultationCall = String.Empty;

                if (!String.IsNullOrEmpty(ConsultationCall))
                {
                    // The item is looked up before ConsultationCall is cleared, because the lookup
                    // needs that id.
                    CallListItem item = callsListView.FindItemByCallId(ConsultationCall);
                    ConsultationCall = String.Empty;

                    // If the consultation call is no longer in the list, control falls through to
                    // the ordinary idle handling below.
                    if (item != null)
                    {
                        log.Debug(String.Format("handleIdleCallState:  Send idle call state to client for address={0} and call='{1}'",
                            button.Address, callId));

                        // Example: held "A" goes idle while consultation "B" is listed. Idle is
                        // sent for "A", then the button is rebuilt from "B"'s list state and "B"
                        // is no longer tracked as a consultation.
                        RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallReason.normal);
                        setButtonCallStateUsingCallListItemCallState(ref button, ref item);
                        // The item has just had its call type set to normal, and a hold state may
                        // have been normalised. It is then passed back to the list.
                        callsListView.AddCallItem(item);
                        return;
                    }
                }     
            }

            log.Debug(String.Format("handleIdleCallState:  button address {0} call id = '{1}' and idle state call id = '{2}'", 
                button.Address, button.CallID, callId));

            //
            // There can be more than 1 call on the line.
            //
            if (callId == button.CallID)
            {
                // The number of listed calls on this button's address decides whether another call
                // could take over the button.
                int count = callsListView.AddressCallsCount(button.Address);

                log.Debug(String.Format("handleIdleCallState: button {0} # calls = {1}", 
                    button.Address, count.ToString()));

                // Example: a count of 2, with "A" ending and "B" listed on the same address, moves
                // the button onto "B". If the count is above one but no other item is found, the
                // button still goes idle below.
                if (count > 1)
                {
                    //
                    // There are multiple calls on this button's line, see if there is another call, and
                    // if so, set the button state accordingly, else set the button idle
                    //
                    CallListItem item = callsListView.FindItemByAddressIdButNotCallId(button.Address, callId);

                    // Idle is sent for the ending call before the button is moved, so clients see
                    // both the end of that call and the new button state.
                    if (item != null)
                    {
                        log.Debug(String.Format("handleIdleCallState:  Send idle call state to client for address={0} and call='{1}'",
                            button.Address, callId));

                        // The ending call's id is used, not button.CallID, because button.CallID
                        // is replaced in the next step.
                        RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallReason.normal);

                        setButtonCallStateUsingCallListItemCallState(ref button, ref item);
                        return;
                    }
                }

                // No other call remains on the line, so the button and lamp go fully idle.
                log.Debug(String.Format("handleIdleCallState: Set button[id={0},address={1}] call state = idle and lamp[{2}] lamp state = off",
                    button.ButtonID, button.Address, button.LampID));

                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = off",
                    button.LampID));
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set button address '{0}' call state = idle",
                    button.Address));

                // The reason is reset to normal rather than none. A later connected or hold event
                // on this button therefore keeps normal instead of taking the event's reason.
                button.CallState = RenrodorApplicationClientBase.CallState.idle;
                button.LampState = RenrodorApplicationClientBase.LampState.off;
                button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                // The idle state is sent with the old CallID still in place, so clients learn
                // which call ended.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                // The ids are cleared only after the sends. Empty strings rather than null let
                // later button.CallID.Equals calls run, and they fail the consultation-start check
                // that requires a non-empty call id.
                button.CallID = string.Empty;
                button.DeviceID = string.Empty;
            }
            else 
            {
                // A call the button does not show has ended. The button is left alone, and idle is
                // sent only if another listed call on this address differs from callId; otherwise
                // nothing is sent.
                CallListItem item = callsListView.FindItemByAddressIdButNotCallId(button.Address, callId);
                
                if(item != null)
                {
                    log.Debug(String.Format("handleIdleCallState: Send button address {0} call '{1}' call state = idle", 
                        button.Address, callId));

                    RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallReason.normal);
                }
            }
        }

        /// <summary>
        /// Same structure as the dialing handler, with proceeding as the reported and stored state.
        /// </summary>
        private void handleProceedingCallState(IConfiguredButtonInterface button, string deviceId, string callId, List<CallInformation> callInfo)
        {
            log.Debug(String.Format("handleProceedingCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                deviceId, callId, button.ButtonID, button.Address, button.Extension));

            // A proceeding consultation call goes to the client only; the button stays on the
            // original call.
            if(!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.proceeding, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) && button.CallID.Equals(OriginalConsultationCall) && 
                OriginalLine.Equals(button.Address) && String.IsNullOrEmpty(ConsultationCall) && !callId.Equals(button.CallID))
            {
                //
                // Since no ConsultationCall was seen, assume callId is a consultation call.
                //
                log.Debug(String.Format("handleProceedingCallState: Set consultation call id = '{0}'", callId));
                // The skipped consultation call is adopted here, from the same conditions as in
                // the connected handler: the button still shows the original call on OriginalLine,
                // and callId differs.
                ConsultationCall = callId;

                //
                // Send the consultation call state to the client which should forward it to
                // a conference/transfer event handler.
                //
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.proceeding, RenrodorApplicationClientBase.CallReason.normal);

                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                }
            }
            else
            {
                log.Debug(String.Format("handleProceedingCallState: button current call id '{0}' and call state = {1}",
                    button.CallID, button.CallState.ToString()));

                // The consultation start test is the same as in dialing, dialtone and error: plain
                // hold, matching device, a non-empty button call id, and no consultation tracked.
                if (button.CallState == RenrodorApplicationClientBase.CallState.hold && deviceId == button.DeviceID &&
                    !String.IsNullOrEmpty(button.CallID) && String.IsNullOrEmpty(ConsultationCall) &&
                    String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    log.Debug(String.Format("handleProceedingCallState: Set consultation call id = '{0}' original call = '{1}' and original line = '{2}'",
                        callId, button.CallID, button.Address));

                    // Once these are set, later events for the held call fall through to the
                    // original-call handling in the hold and idle handlers, while events for
                    // callId take the first branch.
                    OriginalConsultationCall = button.CallID;
                    OriginalLine = button.Address;
                    ConsultationCall = callId;

                    //
                    // Send the consultation call state to the client which should forward it to
                    // a conference/transfer event handler.
                    //
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, RenrodorApplicationClientBase.CallState.proceeding, RenrodorApplicationClientBase.CallReason.normal);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, callId, callInfo);
                    }
                }
                else
                {
                    // The proceeding call takes over the button with a steady lamp and reason
                    // normal, the same lamp the button gets when rebuilt from a proceeding list
                    // item.
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
                    button.CallID = callId;
                    button.DeviceID = deviceId;
                    button.CallState = RenrodorApplicationClientBase.CallState.proceeding;
                    button.LampState = RenrodorApplicationClientBase.LampState.steady;
                    button.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                    button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                    RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);

                    if (callInfo != null && callInfo.Count > 0)
                    {
                        RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                    }
                }
            }
        }

        #endregion Call State Methods

    }
}
