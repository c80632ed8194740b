using log4net;
using Renrodor_CSTA2OAI;
using static TorneLio.RenrodorApplicationClientBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorneLio
{
    #region Class: RenrodorFormBusinessLogic
    /// <summary>
    /// Represents a class for handling the CTI business logic for Renrodor CTI Client.
    /// </summary>
    public partial class RenrodorFormBusinessLogic
    {
        #region Public Methods
        /// <summary>
        /// Updates the call state of the specified button on the calls list view.
        /// </summary>
        /// <param name="callsListView">The calls list view to update.</param>
        /// <param name="button">The button to update.</param>
        /// <param name="deviceId">The device associated with the call.</param>
        /// <param name="callId">The call associated with the action.</param>
        /// <param name="callState">The new state of the call.</param>
        /// <param name="callReason">The reason for the new call state.</param>
        /// <param name="callInfo">List of call information to include in the callstateevent.</param>
        public void UpdateCallState(
            ICallListItemInterface callsListView, IConfiguredButtonInterface button, 
            String deviceId, String callId, 
            CallState callState, CallReason callReason,
            List<CallInformation> callInfo)
        {
            // The null and empty checks throw before anything is changed, so a bad event never
            // leaves a button half updated.
            try
            {
                // check inputs ...
                if (callsListView == null)
                {
                    log.Error("UpdateCallState: invalid calls list view");
                    throw new ArgumentNullException("calls list view");
                }
                if (button == null)
                {
                    log.Error("UpdateCallState: invalid button object");
                    throw new ArgumentNullException("button");
                }
                if (String.IsNullOrEmpty(deviceId))
                {
                    log.Error("UpdateCallState: invalid device id");
                    throw new ArgumentNullException("device id");
                }
                if (String.IsNullOrEmpty(callId))
                {
                    log.Error("UpdateCallState: invalid call id");
                    throw new ArgumentNullException("call id");
                }
                // define ...
                log.Debug(String.Format("UpdateCallState(deviceId='{0}',callId='{1}',callState={2},callReason={3})",
                    deviceId,callId,callState.ToString(),callReason.ToString()));
                // make sure this is a call appearance ...
                if (button.TypeOfButton != XMLButtonType.line_appearance)
                {
                    log.Warn(String.Format("UpdateCallState: invalid button type for button[{0}] addressId={1} buttonId={2} type={3}",
                        button.ID,button.Address,button.ButtonID,button.TypeOfButton.ToString()));
                    // Only line appearance buttons carry calls. Any other type is dropped with a
                    // warning and no state is sent to listening clients.
                    return;
                }
                // call state ...
                switch (callState)
                {
                    case CallState.bridged:
                        // The call is answered at another device on a shared extension number.
                        handleBridgedCallState(button,deviceId,callId,callReason);
                        break;
                    case CallState.busy:
                        // The call is not offered (for internal routing query)
                        handleBusyCallState(button,deviceId,callId,callInfo);
                        break;
                    case CallState.conferenced:
                        // The devices of a call have been conferenced.
                        handleConferencedCallState(button,deviceId,callId,callInfo);
                        break;
                    case CallState.connected:
                        // A call is delivered to an analog or a digital set.
                        handleConnectedCallState(button,deviceId,callId,callReason,callInfo);
                        break;
                    case CallState.dialing:
                        // Collecting digits throughout the telephony network before delivery 
                        // to a destination.
                        handleDialingCallState(button, deviceId, callId, callInfo);
                        break;
                    case CallState.dialtone:
                        // The analog or digital subscriber is off-hook or placed on-hold and 
                        // awaiting dial tone.
                        handleDialtoneCallState(button, deviceId, callId, callInfo);
                        break;
                    case CallState.error:
                        // This state is not used in conjunction with calls but may be used for 
                        // device monitors to indicate that such a device cannot be accessed by 
                        // the LAN Client due to physical, logical problems or transmission errors.
                        handleErrorCallState(button, deviceId, callId, callInfo);
                        break;
                    case CallState.hold:
                        // The call has been suspended by sending a hold request to the switch.
                        handleHoldCallState(button, deviceId, callId, callReason);
                        break;
                    case CallState.idle:
                        // The associated connection has not been assigned to any call(idle).
                        handleIdleCallState(callsListView,button,deviceId,callId);
                        break;
                    case CallState.proceeding:
                        // A call is in the progress of being offered to the called party.
                        handleProceedingCallState(button, deviceId, callId, callInfo);
                        break;
                    case CallState.ring:
                        // A call is in the progress of being offered to the called party.
                        handleRingCallState(callsListView, button, deviceId, callId, callReason, callInfo);
                        break;
                    case CallState.ringback:
                        // The external party being called has just started ringing or the associated 
                        // ACD call will be offered shortly.
                        handleRingbackCallState(button, deviceId, callId, callInfo);
                        break;
                    case CallState.soft_hold:
                        // The call has been suspended by pressing the hold button.
                        handleSoftholdCallState(button, deviceId, callId, callReason);
                        break;
                    case CallState.unknown:
                        // The call state is unknown.
                        handleUnknownCallState(button, deviceId, callId, callReason, callInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("UpdateCallState: {0} = {1}", ex.GetType().ToString(), ex.Message));
                // Logging here and rethrowing means every failure is recorded once with its type,
                // while the caller still gets the original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Sets the specified call as the consultation call.
        /// </summary>
        /// <param name="callsListView">The calls list view to update.</param>
        /// <param name="deviceid">The device id.</param>
        /// <param name="callid">The call id.</param>
        /// <returns>true if succesful otherwise false.</returns>
        public bool SetConsultationCall(ICallListItemInterface callsListView, String deviceid, String callid)
        {
            // check inputs ...
            if (callsListView == null)
            {
                log.Error("SetConsultationCall: invalid calls list view");
                throw new ArgumentNullException("calls list view");
            }
            if (String.IsNullOrEmpty(deviceid))
            {
                log.Error("SetConsultationCall: invalid device id");
                throw new ArgumentNullException("device id");
            }
            if (String.IsNullOrEmpty(callid))
            {
                log.Error("SetConsultationCall: invalid call id");
                throw new ArgumentNullException("call id");
            }
            // check values ...
            if (String.IsNullOrEmpty(OriginalConsultationCall))
            {
                // Without an original call there is nothing to consult from, so false is returned
                // and the list is left unchanged.
                log.Debug("SetConsultationCall: invalid command the original call is not defined");
                return false;
            }
            // The consultation id is stored once the original call is found, before the list
            // lookup, so it is set whether the item already exists or is created here.
            CallListItem ocv = callsListView.FindItemByCallId(OriginalConsultationCall);
            if (ocv == null)
            {
                // The original call must still be in the list, because a new consultation item
                // takes its address from it.
                log.Debug("SetConsultationCall: Unable to find the original call in the calls list view");
                return false;
            }
            // set call as consultation ...
            ConsultationCall = callid;
	        // ceck for call ...
            CallListItem ccv = callsListView.FindItemByCallId(callid);
	        if (ccv != null)
	        {
	            // call exist ...
		        ccv.CallType = CallType.consult;
                // An existing item keeps its state. Only its type and reason are reset.
                ccv.CallReason = CallReason.normal;
	        }
	        else
	        {
	            // call does not exist ...
                ccv = new CallListItem();
                ccv.DeviceId = deviceid;
                ccv.CallId = callid;
                // A newly created consultation item shares the original call's address and starts
                // in proceeding until real state events arrive.
                ccv.AddressId = ocv.AddressId;
		        ccv.CallType = CallType.consult;
                ccv.CallState = CallState.proceeding;
                ccv.CallReason = CallReason.normal;
	        }
	        // add call ...
	        callsListView.AddCallItem(ccv);
            // The item is added even if it already existed; the list is expected to update it in
            // place.
            return true;
        }
        /// <summary>
        /// Updates the specified calls list view.
        /// </summary>
        /// <param name="callsListView">The calls list view to update.</param>
        /// <param name="deviceid">The device id.</param>
        /// <param name="addressid">The address id.</param>
        /// <param name="callid">The call id.</param>
        /// <param name="inCalltype">The call type e_origin, e_consult, or e_transfer.</param>
        /// <param name="inCallstate">The call state: e_idle, or e_proceeding.</param>
        /// <param name="inCallReason">The reason for the correpsonding call state.</param>
        public void UpdateCallListView(
            ICallListItemInterface callsListView, String deviceid, String addressid,
            String callid, CallType inCalltype, CallState inCallstate, CallReason inCallReason)
        {
            try
            {
                log.Debug(String.Format("UpdateCallListView(device='{0}',address='{1}',call='{2}',state={3},type={4},reason={5})"
                    ,deviceid,addressid,callid,inCallstate.ToString(),inCalltype.ToString(),inCallReason.ToString()));
                // check inputs ...
                if (callsListView == null)
                {
                    log.Error("UpdateCallListView: invalid calls list view");
                    throw new ArgumentNullException("calls list view");
                }
                if (String.IsNullOrEmpty(deviceid))
                {
                    log.Error("UpdateCallListView: invalid device id");
                    throw new ArgumentNullException("device id");
                }
                if (String.IsNullOrEmpty(callid))
                {
                    log.Error("UpdateCallListView: invalid call id");
                    throw new ArgumentNullException("call id");
                }
                // copy since modified ...
                CallState callstate = inCallstate;
                CallType calltype = inCalltype;
                CallReason callReason = inCallReason;
                // check for consultation call ...
                if (!String.IsNullOrEmpty(OriginalConsultationCall) && callid.Equals(OriginalConsultationCall))
                    {
                    // The consultation check runs second, so if one id were stored in both fields
                    // the call would be typed as consult.
                    calltype = CallType.origin;
                }
                if (!String.IsNullOrEmpty(ConsultationCall) && callid.Equals(ConsultationCall))
                    {
                    calltype = CallType.consult;
                }
                // if call state is idle then remove from list else add call state to list ...
                if (callstate.Equals(CallState.idle))
                {
                    // remove from list ...
					if ( !String.IsNullOrWhiteSpace(addressid) && addressid != "0" ) {
						// An address of "0" or blank counts as no address, and the item is then
						// removed by call id alone.
						callsListView.RemoveCallItem(addressid, callid);
					} else {
						callsListView.RemoveCallItem(callid);
					}
                    // remove calls ...
                    if (callid.Equals(ConsultationCall))
                    {
                        // When either call of the consultation pair goes idle, all three fields
                        // are cleared together, so no half pair is left behind.
                        ConsultationCall = String.Empty;
                        OriginalLine = String.Empty;
                        OriginalConsultationCall = String.Empty;
                    }
                    if (callid.Equals(OriginalConsultationCall))
                    {
                        OriginalConsultationCall = String.Empty;
                        OriginalLine = String.Empty;
                        ConsultationCall = String.Empty;
                    }
                }
                else
                {
                    // check for soft hold call state ...
                    if (callstate == CallState.hold)
                    {
                        // A hold on either call of the consultation pair is listed as soft hold,
                        // matching how the button shows it.
                        if (!String.IsNullOrEmpty(OriginalConsultationCall) && callid.Equals(OriginalConsultationCall))
                        {
                            callstate = CallState.soft_hold;
                        }
                        else if (!String.IsNullOrEmpty(ConsultationCall) && callid.Equals(ConsultationCall))
                        {
                            callstate = CallState.soft_hold;
                        }
                    }
                    // add/update call state ...
                    callsListView.AddCallItem(deviceid, addressid, callid, calltype, callstate, callReason);
                }
                // check for conference call ...
                if (!String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    // After the update, a consultation id whose call is no longer in the list
                    // resets the pair. This also catches calls removed elsewhere, such as after a
                    // conference.
                    if (callsListView.FindItemByCallId(OriginalConsultationCall) == null)
                    {
                        ResetConsultationCall();
                    }
                }
                if (!String.IsNullOrEmpty(ConsultationCall))
                {
                    if (callsListView.FindItemByCallId(ConsultationCall) == null)
                    {
                        ResetConsultationCall();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("UpdateCallListView: {0} = {1}", ex.GetType().ToString(), ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Updates the configured buttons that are associated with an address to the appropiate state.
        /// </summary>
        /// <param name="configuredButtons">The configured buttons list to update.</param>
        /// <param name="dnList">The list of monitored DN events to process.</param>
        public void UpdateMonitoredDN(
            List<IConfiguredButtonInterface> configuredButtons, 
            List<DNResponse> dnList)
        {
            // check input ...
            if (configuredButtons == null)
            {
                log.Error("UpdateMonitoredDN: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list");
            }
            if (dnList == null)
            {
                log.Error("UpdateMonitoredDN: invalid dn response list");
                throw new ArgumentNullException("DN response list");
            }
            // update monitored line appearance buttons ...
            bool flag = false;
            IConfiguredButtonInterface button = null;
            foreach (DNResponse dn in dnList)
            {
                // set active monitored status ...
                if (String.IsNullOrEmpty(dn.status) || dn.status.ToUpper() == "SUCCESS" || dn.status.ToUpper() == "SUCCESSFUL")
                {
                    // The flag is worked out again for every response, so one failed entry does
                    // not affect the others.
                    flag = true;
                }
                else
                {
                    flag = false;
                }
                // find corresponding configured button ...
                button = configuredButtons.Find(x => x.Extension == dn.Extension);
                // Buttons are matched by extension only, and only the first match is updated. A
                // second button with the same extension keeps its old enabled flag.
                if (button != null)
                {
                    // make sure this is a line appearance button ...
                    if (button.TypeOfButton == XMLButtonType.line_appearance)
                    {
                        // set monitored status ...
                        log.Debug(String.Format("UpdateMonitoredDN: set line appearance button extension '{0}' status='{1}'",dn.Extension,dn.status));
                        // The flag only enables or disables the button. Its call state is left as
                        // it is.
                        button.SetEnableFlag(flag);
                    }
                }
            }
        }
        #endregion
        #region Unknown Call State
        /// <summary>
        /// Handles the unknown call state.
        /// </summary>
        /// <param name="button">The button to update.</param>
        /// <param name="deviceId">The device id to update.</param>
        /// <param name="callId">The call id to update.</param>
        /// <param name="callReason">The reason for the call state.</param>
        /// <param name="callInfo">List of CallInformation.</param>
        private void handleUnknownCallState(IConfiguredButtonInterface button,
            String deviceId, String callId, CallReason callReason, 
            List<CallInformation> callInfo)
        {
            log.Debug(String.Format(
                "handleUnknownCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'],reason={5})",
                deviceId, callId, button.ButtonID, button.Address,
                button.Extension, callReason.ToString()));

            // Is this the consult call?
            if (!String.IsNullOrEmpty(ConsultationCall) &&
                callId.Equals(ConsultationCall))
            {
                // The consultation call is not drawn on the button, which keeps showing the
                // original call. Listening clients are told of it with a normal reason, and call
                // information is passed on only when there is some.
                RenrodorAsyncListenerSocket.SendCallState(
                    button.Address, callId, CallState.unknown,
                    CallReason.normal);
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(
                        button.Address, callId, callInfo);
                }
            }
            // Is this a potential consult call, following a "No Alerting/
            // No Answer" event?
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) &&
                button.CallID.Equals(OriginalConsultationCall) &&
                OriginalLine.Equals(button.Address) &&
                String.IsNullOrEmpty(ConsultationCall) &&
                !callId.Equals(button.CallID))
            {
                // A new call id on the original line, while the button still holds the original
                // call and no consultation call exists yet, is taken as the consultation call.
                // This covers a consultation that is reported as unknown instead of ringback, as
                // after a no alerting or no answer event.
                ConsultationCall = callId;
                RenrodorAsyncListenerSocket.SendCallState(
                    button.Address, callId, CallState.unknown,
                    CallReason.normal);
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(
                        button.Address, callId, callInfo);
                }
            }
            else
            {
                // update button with call information ...
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = unknown", button.LampID.ToString()));
                // Any other unknown event takes over the button, so its lamp and colour then show
                // the unknown state.
                button.CallID = callId;
                button.DeviceID = deviceId;
                button.CallState = CallState.unknown;
                button.LampState = LampState.unknown;
                // make sure original call reason is still used ...
                if (button.CallReason == CallReason.normal)
                {
                    button.CallReason = callReason;
                }
                button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
                // notify the trigger clients that are interested in monitoring call events...
                RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
                RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
                }
            }
            return;
        }
        #endregion
        #region Ring Call State
        /// <summary>
        /// Handles the ring call state where a call is in the progress of being offered to the 
        /// called party.
        /// </summary>
        /// <param name="callsListView">The calls list view to update.</param>
        /// <param name="button">The button to update.</param>
        /// <param name="deviceId">The device id to update.</param>
        /// <param name="callId">The call id to update.</param>
        /// <param name="callReason">The reason for the call state.</param>
        /// <param name="callInfo">List of CallInformation.</param>
        private void handleRingCallState(ICallListItemInterface callsListView,
            IConfiguredButtonInterface button, String deviceId, String callId, 
            CallReason callReason, List<CallInformation> callInfo)
        {
            // log call state ...
            log.Debug(String.Format("handleRingCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'],reason={5})",
                                     deviceId,callId,button.ButtonID,button.Address,button.Extension,callReason.ToString()));
            // check for originating ring ...
            if (!String.IsNullOrEmpty(OriginalLine) && OriginalLine.Equals(button.Address))
            {
                // check for other consultation/original call status ...
                bool flag = false;
                // A ring on the line that started a consultation means that consultation is over.
                // Both calls are removed from the list, clients are sent idle for each, and the
                // ids are cleared before the new ring is shown.
                if (!String.IsNullOrEmpty(ConsultationCall))
                {
                    flag = true;
                    // delete consult call ...
                    callsListView.RemoveCallItem(ConsultationCall);
                    // notify the trigger clients that line appearance call state is moved to idle ...
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, ConsultationCall, CallState.idle, CallReason.normal);
                    ConsultationCall = String.Empty;
                }
                if (!String.IsNullOrEmpty(OriginalConsultationCall))
                {
                    flag = true;
                    // delete original call ...
                    callsListView.RemoveCallItem(OriginalConsultationCall);
                    // notify the trigger clients that line appearance call state is moved to idle ...
                    RenrodorAsyncListenerSocket.SendCallState(button.Address, OriginalConsultationCall, CallState.idle, CallReason.normal);
                    OriginalConsultationCall = String.Empty;
                }
                // The original line is cleared even if neither call id was set, so a stale line
                // value cannot match a later ring.
                OriginalLine = String.Empty;
                // The lamp is switched off only when a consultation or original call was actually
                // cleared, so a plain ring on that line sends no extra lamp message.
                if (flag)
                {
                    RenrodorAsyncListenerSocket.SendLampState(button.LampID, LampState.off);
                }
            }
            // update button with call information ...
            log.Debug(String.Format("handleRingCallState: set lamp {0} lamp state = flash",button.LampID.ToString()));
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = flash", button.LampID.ToString()));
            button.CallID = callId;
            button.DeviceID = deviceId;
            button.CallState = CallState.ring;
            button.LampState = LampState.flash;
            // Unlike soft hold and unknown, ring always replaces the button's call reason.
            button.CallReason = callReason;
            button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
            // notify the trigger clients that call is in ring state ...
            RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
            RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
            if (callInfo != null && callInfo.Count > 0)
            {
                RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
            }
            // check for retrieve park call state ...
            if (!String.IsNullOrEmpty( retrieve_park_address__ ) &&
                button.Address.Equals( retrieve_park_address__ )) {
		        // A ring on the line where a parked call is being retrieved is answered
		        // automatically. This happens once: the address is cleared afterwards even when no
		        // CTI interface is present, so the call is then left ringing.
		        log.Debug(String.Format("handleRingCallState: retrieve parked call line {0} is ringing", retrieve_park_address__));
		        if ( RenrodorGlobalData.cti_interface__ != null ) {
			        log.Debug(String.Format("handleRingCallState: attempt to answer retrieve parked call line {0}", retrieve_park_address__));
			        // The answer uses the call and device ids from this ring event, not the
			        // button's earlier values.
			        RenrodorGlobalData.cti_interface__.AnswerCall(callId, deviceId);
		        }
		        retrieve_park_address__ = String.Empty;
	        }
        }
        #endregion
        #region Ringback Call State
        /// <summary>
        /// Handles the ringback call state where the external party being called has just started 
        /// ringing or the associated ACD call will be offered shortly.
        /// </summary>
        /// <param name="button">The button to update.</param>
        /// <param name="deviceId">The device id to update.</param>
        /// <param name="callId">The call id to update.</param>
        /// <param name="callInfo">List of CallInformation.</param>
        private void handleRingbackCallState(IConfiguredButtonInterface button,
            String deviceId, String callId, List<CallInformation> callInfo)
        {
            // log call state ...
            log.Debug(String.Format("handleRingbackCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'])",
                                     deviceId,callId,button.ButtonID,button.Address,button.Extension));
            // Check for consultation call ...
            if (!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                RenrodorAsyncListenerSocket.SendCallState(button.Address,
                    callId, CallState.ringback, CallReason.normal);
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address,
                        callId, callInfo);
                }
                // The button still holds the original call, so its lamp, colour and state stay as
                // they are.
                return;
            }
            else if (!String.IsNullOrEmpty(OriginalConsultationCall) &&
                        OriginalLine.Equals(button.Address) &&
                        String.IsNullOrEmpty(ConsultationCall) &&
                        !callId.Equals(button.CallID))
            {
                // New consultation call for no-answer, no-alerting device
                ConsultationCall = callId;
                RenrodorAsyncListenerSocket.SendCallState(button.Address,
                    callId, CallState.ringback, CallReason.normal);
                if (callInfo != null && callInfo.Count > 0)
                {
                    RenrodorAsyncListenerSocket.SendCallInformation(button.Address,
                        callId, callInfo);
                }
                return;
            }
            // update button with call information ...
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = steady", button.LampID.ToString()));
            button.CallID = callId;
            button.DeviceID = deviceId;
            button.CallState = CallState.ringback;
            button.LampState = LampState.steady;
            // A ringback shown on the button always uses the normal reason.
            button.CallReason = CallReason.normal;
            button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
            // notify the trigger clients that call is in ringback state ...
            RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
            RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
            if (callInfo != null && callInfo.Count > 0)
            {
                RenrodorAsyncListenerSocket.SendCallInformation(button.Address, button.CallID, callInfo);
            }
        }
        #endregion
        #region Softhold Call State
        /// <summary>
        /// Handles the softhold call state where the call is on hold.
        /// </summary>
        /// <param name="button">The button to update.</param>
        /// <param name="deviceId">The device id to update.</param>
        /// <param name="callId">The call id to update.</param>
        /// <param name="callReason">The reason for the call state.</param>
        private void handleSoftholdCallState(IConfiguredButtonInterface button,
            String deviceId, String callId, CallReason callReason)
        {
            // log call state ...
            log.Debug(String.Format("handleSoftholdCallState(deviceId='{0}',callId='{1}',button[id='{2}',address='{3}',extension='{4}'],reason={5})",
                                     deviceId,callId,button.ButtonID,button.Address,button.Extension,callReason.ToString()));
            // notify the trigger clients that this call is on softhold ...
            if (!String.IsNullOrEmpty(ConsultationCall) && callId.Equals(ConsultationCall))
            {
                // A soft hold on the consultation call only notifies clients. The button keeps
                // showing the original call.
                RenrodorAsyncListenerSocket.SendCallState(button.Address, callId, CallState.soft_hold, CallReason.normal);
                return;
            }
            // notify the trigger clients that this call is on softhold ...
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, String.Format("Set lamp {0} lamp state = flutter", button.LampID.ToString()));
            button.CallID = callId;
            button.DeviceID = deviceId;
            button.CallState = CallState.soft_hold;
            button.LampState = LampState.flutter;
            // A reason other than normal that was set earlier is kept, so the soft hold does not
            // hide why the call reached this line.
            if (button.CallReason == CallReason.normal)
            {
                button.CallReason = callReason;
            }
            button.SetButtonColor(RenrodorGlobalData.CallStateColor(button.CallState));
            RenrodorAsyncListenerSocket.SendCallState(button.Address, button.CallID, button.CallState, button.CallReason);
            RenrodorAsyncListenerSocket.SendLampState(button.LampID, button.LampState);
            // check for original consultation call ...
            if (String.IsNullOrEmpty(OriginalConsultationCall))
            {
                // The first call put on soft hold becomes the original consultation call. A later
                // soft hold does not replace it until the pair is reset.
                OriginalConsultationCall = callId;
            }
        }
        #endregion
    }
    #endregion
}
