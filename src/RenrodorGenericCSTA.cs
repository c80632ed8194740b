/*
 * Converts between an operator console and a telephone switch. Request methods turn call and agent
 * actions into CSTA request strings through the protected msgBuilder__. Event and response
 * handlers turn switch notifications into call and button states on the form held in
 * RenrodorGlobalData.form__. Most event handlers follow the same path: check the event and its
 * connection, split identifiers with ParseCallInfoId and ParseDeviceId, collect labelled
 * CallInformation entries plus a combined Display line, then update the first candidate key that
 * ButtonExist accepts. CTIConfiguration.PhoneExtension is read in several places to decide which
 * device is the operator's own phone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Renrodor_CSTA2OAI;
using OAI_ConnectionState = Renrodor_CSTA2OAI.ConnectionState;

namespace TorneLio
{
	/// <summary>
	/// Adapter that turns operator actions into switch request strings and switch events into call
	/// and button states on the operator form. Every public method is virtual so a switch-specific
	/// subclass can override single steps. The event handlers write through
	/// RenrodorGlobalData.form__, and only ResetSingleStepStransfer and
	/// doApplicationDefinedButtonPress check it for null.
	/// </summary>
	public class RenrodorGenericCSTA : IRenrodorCSTACTIInterface
	{
        //
        // String builders for specific CSTA requests
        //		
        protected IMessageBuilder msgBuilder__ = null;
		/// <summary>
		/// The logger is named after the type whose static initializer runs, which is
		/// RenrodorGenericCSTA. When a derived adapter calls these base methods, their debug lines
		/// therefore still appear under this class's logger name, not under the subclass.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


		/// <summary>
		/// Installs the generic request builder. Because msgBuilder__ is protected, a derived
		/// constructor can replace it after this one has run, and each Build method in this class
		/// then delegates to the replacement.
		/// </summary>
		public RenrodorGenericCSTA()
		{
            // The Build methods call msgBuilder__ without a null check, so the field has to hold a
            // builder whenever one of them runs. This assignment sets that up for the base class.
            msgBuilder__ = new CSTAMessageBuilder();
		}

        //
        // Configuration properities
        //
        public virtual string AdapterName
        {
            // Fixed label for the generic adapter. Being virtual, it can be replaced by a
            // switch-specific subclass that reports its own variant name.
            get
            {
                return "Renrodor CSTA CTI Client (generic)";
            }
        }
        public virtual string DefaultOriginatingExtension
        {
            get
            {
                // Should always be a blank string since it is unknown to the adpapter
                return string.Empty;
            }
        }
        /// <summary>
        /// The generic adapter reports that single-step transfer may be used for parking-lot
        /// destinations. A subclass can return false for a switch where that path is not available.
        /// </summary>
        public virtual bool SupportSingleStepTransferForParkinglot
        {
            get
            {
                return true;
            }
        }

        //
        // Internal Data
        //
        protected string single_step_transfer_destination__ = null;
        /// <summary>
        /// Holds the destination picked for a pending single-step transfer. The field starts as
        /// null, but ResetSingleStepStransfer writes string.Empty, so any test for "no destination
        /// set" has to treat null and empty alike.
        /// </summary>
        public string SingleStepTransferDestination
        {
            get
            {
                return single_step_transfer_destination__;
            }
            set
            {
                // The value is stored exactly as given. Null, empty and padded strings are not
                // normalised, and nothing is checked against the form or the switch.
                single_step_transfer_destination__ = value;
            }
        }

        //
        // Translation Services
        //
        public virtual string DeviceIdToExtension(string deviceID)
        {
            // Identity mapping in the generic adapter: a device ID of "4001" comes back as "4001".
            // Being virtual, it lets a subclass map IDs differently without touching any caller.
            return deviceID;
        }

        //
		// Helper Services
        //
        public virtual void ResetSingleStepStransfer()
        {
            // This guard runs before any state changes. If no form is registered, the consultation
            // data on the form and the stored destination are both left as they were, and the
            // caller gets a NullReferenceException.
            if (RenrodorGlobalData.form__ == null)
            {
                throw new System.NullReferenceException("invalid form interface");
            }

            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, "Reset consultation call parameters");
            // The form's consultation call is cleared first, then the local destination. The two
            // make one reset, so a caller that sees this method return can assume both are
            // cleared.
            RenrodorGlobalData.form__.ResetConsultationCall();
            // Empty rather than null is written here, which differs from the field's initial
            // value; see SingleStepTransferDestination.
            single_step_transfer_destination__ = string.Empty;
        }
        /// <summary>
        /// Chooses the device ID to place in outgoing requests. The callID argument only appears in
        /// the debug line and plays no part in the choice.
        /// </summary>
        public virtual string GetDeviceIDToSend(string callID, string deviceID)
        {
            log.Debug(string.Format("GetDeviceIDToSend(call='{0}',device='{1}')",
                callID, deviceID));

            // A configured phone extension overrides the device the caller supplied. With
            // PhoneExtension "2100" and deviceID "7001" the result is "2100". With PhoneExtension
            // null or "", the result is "7001" unchanged. A whitespace-only extension such as " "
            // is not treated as empty and would be returned.
            if (string.IsNullOrEmpty(CTIConfiguration.PhoneExtension))
            {
                return deviceID;
            }

            return CTIConfiguration.PhoneExtension;
        }
        /// <summary>
        /// The generic adapter reports no ACD function for any agent state; the answer does not
        /// depend on agentState here.
        /// </summary>
        public virtual bool SupportACDFunction(RenrodorApplicationClientBase.AgentState agentState)
        {
            return false;
        }
        /// <summary>
        /// Reason codes are reported as unsupported for every agent state. BuildSetAgentStateString
        /// still forwards whatever reasonCode it is given.
        /// </summary>
        public virtual bool SupportACDReasonCode(RenrodorApplicationClientBase.AgentState agentState)
        {
            return false;
        }
        /// <summary>
        /// Answers false for any function name, including null or empty, so callers asking about
        /// optional features see none in the generic adapter.
        /// </summary>
        public virtual bool SupportFunction(string fname)
        {
            return false;
        }
        /// <summary>
        /// Returns true for any pair of call states; the answer does not depend on either argument
        /// in the generic adapter. A subclass can decide per state.
        /// </summary>
        public virtual bool UseReconnectCallToCancelConsultation(RenrodorApplicationClientBase.CallState orignal,
            RenrodorApplicationClientBase.CallState consult)
        {
            return true;
        }

        //
		// CSTA Message Builders
        //
        public virtual string BuildAlternateCallString(string activeCallID, string activeDeviceID,
            string heldCallID, string heldDeviceID)
		{
            // Each Build method in this region follows the same two steps: log the arguments at
            // debug level, then return the string msgBuilder__ produces. The request format is
            // decided by the builder, not here.
            log.Debug(string.Format("BuildAlternateCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')",
                activeCallID, activeDeviceID, heldCallID, heldDeviceID));            

            // The active call and device are passed before the held call and device, matching the
            // builder's parameter order. Callers must supply them in that order, since nothing
            // here checks which leg is which.
            return msgBuilder__.BuildAlternateCallRequest(activeCallID, activeDeviceID, heldCallID, heldDeviceID);
		}
        public virtual string BuildAnswerCallString(string callID, string deviceID)
		{
            log.Debug(string.Format("BuildAnswerCallString(callId='{0}',deviceId='{1}')",
                callID, deviceID));

            // Answer takes a single call and device pair; no form state is read or changed.
            return msgBuilder__.BuildAnswerCallRequest(callID, deviceID);
		}        
        public virtual string BuildConferenceCallString(string activeCallID, string activeDeviceID,
            string heldCallID, string heldDeviceID)
		{
            // Conference uses the same active-then-held argument order as alternate, reconnect and
            // transfer. The log line records all four values so a mismatch can be traced.
            log.Debug(string.Format("BuildConferenceCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')",
                activeCallID, activeDeviceID, heldCallID, heldDeviceID));

            return msgBuilder__.BuildConferenceCallRequest(activeCallID, activeDeviceID, heldCallID, heldDeviceID);
		}
        public virtual string BuildConsultCallString(string callID, string deviceID,
            string destination, ConsultOptionType consultType)
		{
            // consultType is logged by its enum name through ToString, so the debug line shows the
            // chosen consultation option in readable form.
            log.Debug(string.Format("BuildConsultCallString(callId='{0}',deviceId='{1}',destination='{2}',consultType={3})",
                callID, deviceID, destination, consultType.ToString()));

            // The destination is forwarded as given. This method does not record it anywhere; the
            // form's consultation call is only set later, by HandleConsultationCallResponse.
            return msgBuilder__.BuildConsultationCallRequest(callID, deviceID,
                destination, consultType);
		}
        public virtual string BuildGenerateDigitsString(string callID, string deviceID, 
            string digits)
		{
            // The full digit string is written to the debug log before being handed to the
            // builder.
            log.Debug(string.Format("BuildGenerateDigitsString(callId='{0}',deviceId='{1}',digits='{2}')",
                callID, deviceID, digits));

            return msgBuilder__.BuildGenerateDigitsRequest(callID, deviceID, digits);
		}
        public virtual string BuildHoldCallString(string callID, string deviceID)
		{
            log.Debug(string.Format("BuildHoldCallString(callId='{0}',deviceId='{1}')",
                callID, deviceID));

            return msgBuilder__.BuildHoldCallRequest(callID, deviceID);
		}
        /// <summary>
        /// Unlike the other builders it takes no call ID, only the originating extension and the
        /// destination, since it starts a new call rather than acting on an existing one.
        /// </summary>
        public virtual string BuildMakeCallString(string extension, string destination)
		{
            log.Debug(string.Format("BuildMakeCallString(extension='{0}',destination='{1}')",
                extension, destination));

            return msgBuilder__.BuildMakeCallRequest(extension, destination);
        }
        /// <summary>
        /// parkExtension is passed straight to the builder. The extension the switch actually used
        /// is only learned later, in HandleParkCallResponse.
        /// </summary>
        public virtual string BuildParkCallString(string callID, string deviceID, string parkExtension)
		{
            log.Debug(string.Format("BuildParkCallString(callId='{0}',deviceId='{1}',parkExtension='{2}')",
                callID, deviceID, parkExtension));

            return msgBuilder__.BuildParkCallRequest(callID, deviceID, parkExtension);
		}
        public virtual string BuildReconnectCallString(string activeCallID, string activeDeviceID,
            string heldCallID, string heldDeviceID)
		{
            // Reconnect takes the same active and held pairs as alternate and transfer.
            // UseReconnectCallToCancelConsultation answers true in the generic adapter.
            log.Debug(string.Format("BuildReconnectCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')",
                activeCallID, activeDeviceID, heldCallID, heldDeviceID));

            return msgBuilder__.BuildReconnectCallRequest(activeCallID, activeDeviceID, heldCallID, heldDeviceID);
		}
        public virtual string BuildReleaseCallString(string callID, string deviceID)
		{
            // Release acts on one call and device pair; the form's state for that call is changed
            // only when a clearing event arrives, not here.
            log.Debug(string.Format("BuildReleaseCallString(callId='{0}',deviceId='{1}')",
                callID, deviceID));

            return msgBuilder__.BuildReleaseCallRequest(callID, deviceID);
		}
        public virtual string BuildRetrieveCallString(string callID, string deviceID)
		{
            // Retrieve takes the held call and its device; the form is updated only when the
            // retrieved event arrives.
            log.Debug(string.Format("BuildRetrieveCallString(callID='{0}',deviceID='{1}')",
                callID, deviceID));

            return msgBuilder__.BuildRetrieveCallRequest(callID, deviceID);
        }
        /// <summary>
        /// The destination comes from the caller. This method neither reads nor writes
        /// SingleStepTransferDestination, so storing the chosen destination is left to whoever
        /// calls it.
        /// </summary>
        public virtual string BuildSingleStepTransferCallString(string callID, string deviceID, string destination)
		{
            log.Debug(string.Format("BuildSingleStepTransferCallString(callId='{0}',deviceId='{1}',destination='{2}')",
                callID, deviceID, destination));

            return msgBuilder__.BuildSingleStepTransferCallRequest(callID, deviceID, destination);
		}
        public virtual string BuildTransferCallString(string activeCallID, string activeDeviceID,
            string heldCallID, string heldDeviceID)
		{
            // Transfer uses the active-then-held order; the resulting form changes come from
            // HandleTransferedEvent or HandleTransferredEvent, not from this call.
            log.Debug(string.Format("BuildTransferCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')",
                activeCallID, activeDeviceID, heldCallID, heldDeviceID));

            return msgBuilder__.BuildTransferCallRequest(activeCallID, activeDeviceID, heldCallID, heldDeviceID);
		}

        /// <summary>
        /// The agent password is passed to the builder but left out of the debug line, which
        /// records only device, agent and group.
        /// </summary>
        public virtual string BuildAgentLoginString(string deviceId, string agentId, string agentPassword, string acdGroup)
        {
            log.Debug(string.Format("BuildAgentLoginString(deviceId='{0}',agentId='{1}',group='{2}')",
                deviceId, agentId, acdGroup));

            return msgBuilder__.BuildAgentLoginRequest(deviceId, agentId, agentPassword, acdGroup);
        }

        public virtual string BuildSetAgentStateString(string deviceId, string agentId, 
            RenrodorApplicationClientBase.AgentState agentState, string reasonCode)
        {
            // agentState is logged by its enum name, and reasonCode is forwarded even though
            // SupportACDReasonCode answers false in the generic adapter.
            log.Debug(string.Format("BuildSetAgentStateString(deviceId='{0}',agentId='{1}',state={2},reasonCode='{3}')",
                deviceId, agentId, agentState.ToString(), reasonCode));

            return msgBuilder__.BuildSetAgentStateRequest(deviceId, agentId, agentState, reasonCode);
        }

        //
		// Event Handler Interface
        //
        public virtual bool HandleButtonPressRequest(int buttonId, out string error_message)
		{
            // The generic adapter handles no buttons: any ID fails with NotSupportedException, for
            // example "Unable to press button 7 (error=not supported)". An override can pass
            // presses on to the form through doApplicationDefinedButtonPress.
            error_message = string.Empty;

            // This needs to be defined by the derived class
            throw new System.NotSupportedException(string.Format("Unable to press button {0} (error=not supported)",
                buttonId.ToString()));
        }
        /// <summary>
        /// Protected helper that hands a button press to the form and returns the form's result and
        /// message unchanged. It fails with NullReferenceException when no form is registered.
        /// </summary>
        protected bool doApplicationDefinedButtonPress(int buttonId, out string error_message)
        {
            log.Debug(string.Format("doApplicationDefinedButtonPress(buttonId={0})",
                buttonId.ToString()));

            // Clearing the message first leaves a defined value in place even when the guard below
            // throws. On the normal path the form's call overwrites it.
            error_message = string.Empty;
            if (RenrodorGlobalData.form__ == null)
            {
                throw new System.NullReferenceException("invalid form interface");
            }

            // Both the success flag and the error text come from the form; this adapter adds no
            // interpretation of its own.
            return RenrodorGlobalData.form__.HandleButtonPressRequest(buttonId, out error_message);
        }
        /// <summary>
        /// Splits a semicolon-separated identifier into up to three trimmed fields. For example, "
        /// 1001 ; Front Desk ; 5551234 " gives id "1001", name "Front Desk", displayNumber
        /// "5551234". Callers bind the three outputs to variously named locals, so in each handler
        /// read them by position: first, second and third field. All three outputs are reset on
        /// every call, so values from an earlier parse never leak into a later one.
        /// </summary>
        public virtual void ParseCallInfoId(string info, out string id, out string name, out string displayNumber)
        {
            id = string.Empty;
            displayNumber = string.Empty;
            name = string.Empty;

            // Null, empty and whitespace-only input leave all three outputs empty. Callers then
            // see an empty first field and usually skip their button lookup.
            if (string.IsNullOrWhiteSpace(info))
            {
                return;
            }

            // Split keeps empty entries, so "1001;;" yields three tokens and gives id "1001" with
            // empty name and number. A trailing ";" still counts as a separator.
            string[] tokens = info.Split(new Char[] { ';' });
            int num_tokens = tokens.Length; ;
            // Fields beyond the third are dropped: "a;b;c;d" gives "a", "b", "c", and "d" is
            // ignored.
            if (num_tokens >= 3)
            {
                id = tokens[0].Trim();
                name = tokens[1].Trim();
                displayNumber = tokens[2].Trim();
            }
            else if (num_tokens == 2)
            {
                // Two fields fill the first and second outputs: "1001;Desk" gives id "1001", name
                // "Desk", and the third stays empty.
                id = tokens[0].Trim();
                name = tokens[1].Trim();
            }
            else
            {
                // With no separator the whole trimmed input becomes the first field, for example "
                // 4001 " gives "4001".
                id = info.Trim();
            }
        }
        /// <summary>
        /// The generic adapter has no way to pull an extension out of a device ID, so
        /// deviceExtension is always empty. Every handler's extension branch therefore finds
        /// nothing unless a subclass overrides this. The device argument must be non-null, since
        /// Trim on null throws NullReferenceException.
        /// </summary>
        public virtual void ParseDeviceId(string device, out string deviceId, out string deviceExtension)
        {
            deviceExtension = string.Empty;
            // Only surrounding whitespace is removed. Handlers use this trimmed value for
            // ButtonExist but still pass the raw DeviceID to the form, so the two can differ by
            // padding.
            deviceId = device.Trim();
        }
        /// <summary>
        /// Reports a device returning to service on the form's status bar. The event and its Device
        /// must both be present or an argument exception is thrown.
        /// </summary>
        public virtual void HandleBackInServiceEvent(BackInServiceEvent backInServiceEvent)
        {
            if (backInServiceEvent == null)
            {
                throw new System.ArgumentNullException("BackInServiceEvent");
            }
            if (backInServiceEvent.Device == null)
            {
                throw new System.ArgumentException("invalid BackInServiceEvent.Device");
            }

            string deviceId = backInServiceEvent.Device.Identifier;
            log.Debug(string.Format("HandleBackInServiceEvent: device = {0}", deviceId));

			// A blank identifier produces only the debug line and no status message. A non-blank
			// one is shown as, for example, "Device '4001' is back in service".
			if (!string.IsNullOrWhiteSpace(deviceId))
			{
                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.normal_,
                    string.Format("Device '{0}' is back in service", deviceId));
			}
        }
        /// <summary>
        /// Marks a shared appearance as bridged. The bridged connection and an appearance with a
        /// non-empty identifier are both required; otherwise an argument exception is thrown before
        /// the form is touched.
        /// </summary>
        public virtual void HandleBridgedEvent(BridgedEvent bridgedEvent)
        {
            if (bridgedEvent == null)
            {
                throw new System.ArgumentNullException("BridgedEvent");
            }            
			if (bridgedEvent.BridgedConnection == null)
            {
                throw new System.ArgumentException("invalid BridgedEvent.BridgedConnection");
            }

            string callInfo = string.Empty;            
            List<CallInformation> callParms = new List<CallInformation>();

            // This check happens after the connection check. An event missing both reports the
            // connection problem first.
            if (bridgedEvent.BridgedAppearance == null || string.IsNullOrEmpty(bridgedEvent.BridgedAppearance.Identifier))
            {
                throw new System.ArgumentException("invalid BridgedEvent.BridgedAppearance");
            }

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            string appearanceId = string.Empty;
            string number = string.Empty;
            string name = string.Empty;
            // The appearance identifier is read by position: the first field is the appearance
            // key, the second the name, and the third the number to display.
            ParseCallInfoId(bridgedEvent.BridgedAppearance.Identifier, out appearanceId, out name, out number);

            // Builds the label: "501;Lobby;5550100" gives "5550100 Lobby"; "501;Lobby" gives "501
            // Lobby"; "501" alone gives "501". The number takes precedence over the appearance ID
            // whenever it is present.
            if (string.IsNullOrEmpty(name))
            {
                callInfo = string.IsNullOrEmpty(number) ? appearanceId : number;
            }
            else
            {
                callInfo = string.Format("{0} {1}", string.IsNullOrEmpty(number) ? appearanceId : number, name);
            }

            // The same label is stored twice, under "Called" and "Display", so the form shows the
            // far party even with no other call details.
            if (!string.IsNullOrEmpty(callInfo))
            {
                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInfo);
                callParms.Add(callInfoParm);

                callInfoParm = new CallInformation(
                    "Display",
                    callInfo);
                callParms.Add(callInfoParm);
            }

            // The connection's device is parsed only after the label is built. Its trimmed ID and
            // extension act as fallback button keys when the appearance has no button.
            ParseDeviceId(bridgedEvent.BridgedConnection.DeviceID, out deviceId, out deviceExtension);
            log.Debug(string.Format("HandleBridgedEvent: BridgedAppearance='{0}' BridgedConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                appearanceId, deviceId, deviceExtension,
                bridgedEvent.LocalConnectionInfo.ToString()));
			// Candidate keys are tried in order: appearance ID, device extension, trimmed device
			// ID. The first that has a button is set to bridged. If none has a button, the event
			// changes nothing on the form.
			if (!string.IsNullOrEmpty(appearanceId) &&
                RenrodorGlobalData.form__.ButtonExist(appearanceId))
			{
                // The raw connection DeviceID and CallID identify the call, while the second
                // argument picks which button shows it.
                RenrodorGlobalData.form__.UpdateExtensionCallState(bridgedEvent.BridgedConnection.DeviceID,
                    appearanceId, bridgedEvent.BridgedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.bridged,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrWhiteSpace(deviceExtension) &&
                RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(bridgedEvent.BridgedConnection.DeviceID,
                    deviceExtension, bridgedEvent.BridgedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.bridged,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(bridgedEvent.BridgedConnection.DeviceID,
                    deviceId, bridgedEvent.BridgedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.bridged,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
        }
        /// <summary>
        /// Marks a whole call as idle when the switch reports it cleared. The ClearedCall
        /// connection is required; otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleCallClearedEvent(CallClearedEvent callClearedEvent)
        {
            if (callClearedEvent == null)
            {
                throw new System.ArgumentNullException("CallClearedEvent");
            }
            if (callClearedEvent.ClearedCall == null)
            {
                throw new System.ArgumentException("invalid CallClearedEvent.ClearedCall");
            }

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            // The parsed device values only appear in the debug line. The update below addresses
            // the call by its raw DeviceID and CallID and does no button lookup.
            ParseDeviceId(callClearedEvent.ClearedCall.DeviceID, out deviceId, out deviceExtension);
            log.Debug(string.Format("HandleCallClearedEvent: ClearedCall[device='{0}',extension='{1}']",
                deviceId, deviceExtension));

            List<CallInformation> callParms = new List<CallInformation>();
            // The empty list means no caller details are sent with the idle state.
            RenrodorGlobalData.form__.UpdateCallState(callClearedEvent.ClearedCall.DeviceID, callClearedEvent.ClearedCall.CallID,
                RenrodorApplicationClientBase.CallState.idle,
                RenrodorApplicationClientBase.CallType.normal,
                RenrodorApplicationClientBase.CallReason.normal,
                callParms);
        }
        /// <summary>
        /// Refreshes the details shown for a call already on the form, without changing its state.
        /// Calling, called and redirection parties, ANI and DNIS are each optional and added only
        /// when present.
        /// </summary>
        public virtual void HandleCallInformationEvent(CallInformationEvent callInformationEvent)
        {
            if (callInformationEvent == null)
            {
                throw new System.ArgumentNullException("CallInformationEvent");
            }

            if (callInformationEvent.Connection == null)
            {
                throw new System.ArgumentException("invalid CallInformationEvent.Connection");
            }

            string callInformation = string.Empty;
            string displayInformation = string.Empty;
            string aniInformation = string.Empty;
            string dnisInformation = string.Empty;

            List<CallInformation> callParms = new List<CallInformation>();
			
            string number = string.Empty;
            string extension = string.Empty;
            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            // The parsed connection device is used only in the debug line; the update at the end
            // addresses the call by CallID alone.
            ParseDeviceId(callInformationEvent.Connection.DeviceID, out deviceId, out deviceExtension);
            log.Debug(string.Format("HandleCallInformationEvent: Connection[device='{0}',extension='{1}'] LocalConnectionInfo={2}",
                deviceId, deviceExtension,
                callInformationEvent.LocalConnectionInfo.ToString()));

            // Assume for now that this is a single party call
            if (callInformationEvent.CallingDevice != null && !string.IsNullOrEmpty(callInformationEvent.CallingDevice.Identifier))
			{
                string full_info = string.Empty;
                // Outputs are bound by position: first field to full_info, second to extension,
                // third to number. For "2001;Alice;5551234" that gives full_info "2001", extension
                // "Alice", number "5551234", so the label becomes "5551234 Alice".
                ParseCallInfoId(callInformationEvent.CallingDevice.Identifier, out full_info, out extension, out number);
                
                if (string.IsNullOrEmpty(extension))
                {
                    callInformation = string.IsNullOrEmpty(number) ? full_info : number;
                }
                else
                {
                    // When the third field is missing the first is used instead: "2001;Alice"
                    // gives "2001 Alice".
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(number) ? full_info : number, extension);
                }
                
                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
                displayInformation = callInformation;
            }
            // The called party follows the caller in the Display text. With caller "5551234 Alice"
            // and called "3001", the display becomes "5551234 Alice to 3001".
            if (callInformationEvent.CalledDevice != null && !string.IsNullOrEmpty(callInformationEvent.CalledDevice.Identifier))
            {
                string full_info = string.Empty;
                ParseCallInfoId(callInformationEvent.CalledDevice.Identifier, out full_info, out extension, out number);

                if (string.IsNullOrEmpty(extension))
                {
                    callInformation = string.IsNullOrEmpty(number) ? full_info : number;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(number) ? full_info : number, extension);
                }
                
                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInformation);
                callParms.Add(callInfoParm);
                // " to " is inserted only when a caller was already recorded, so a called-only
                // event shows just "3001".
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " to ";
                }
                displayInformation += callInformation;
            }
            // Redirection counts only when its type is RedirectionServiceInitiation and a dialed
            // number is present. Other redirection types are ignored.
            if (callInformationEvent.LastRedirectionDevice != null && 
                callInformationEvent.LastRedirectionDevice.RedirectionType == RedirectionDeviceIDType.RedirectionServiceInitiation &&
                !string.IsNullOrEmpty(callInformationEvent.LastRedirectionDevice.NumberDialed))
            {
                string full_info = string.Empty;
                ParseCallInfoId(callInformationEvent.LastRedirectionDevice.NumberDialed, out full_info, out extension, out number);

                if (string.IsNullOrEmpty(extension))
                {
                    callInformation = string.IsNullOrEmpty(number) ? full_info : number;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(number) ? full_info : number, extension);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Redirecting",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    // The redirection joins the display only when some text is already there, for
                    // example "5551234 Alice to 3001 Redirection: 4000". On its own it is recorded
                    // under "Redirecting" but never starts the Display line.
                    displayInformation += string.Format(" Redirection: {0}", callInformation);
                }
            }
            // ANI is always recorded and always reaches the display. It starts the display when it
            // is empty, or is added after a space, as in "5551234 Alice to 3001 ANI: 5551234".
            if (!string.IsNullOrEmpty(callInformationEvent.ANI))
            {
                aniInformation = string.Empty;
                aniInformation = callInformationEvent.ANI;       
                CallInformation callInfoParm = new CallInformation(
                    "ANI",
                    aniInformation);
                callParms.Add(callInfoParm);
				if (!string.IsNullOrEmpty(displayInformation))
				{
					displayInformation += " ";
				}
                // The "ANI: " prefix keeps the raw value apart from the party labels in the single
                // Display string.
                displayInformation += string.Format("ANI: {0}", aniInformation);
            }
            if (!string.IsNullOrEmpty(callInformationEvent.DNIS))
            {
                dnisInformation = string.Empty;
                dnisInformation = callInformationEvent.DNIS;
                CallInformation callInfoParm = new CallInformation(
                    "DNIS",
                    dnisInformation);
                callParms.Add(callInfoParm);
				if (!string.IsNullOrEmpty(displayInformation))
				{
					displayInformation += " ";
				}
                displayInformation += string.Format("DNIS: {0}", dnisInformation);
            }
            // Display is added last, after all labelled parts, and only when non-empty. An event
            // with no parties, ANI or DNIS sends an empty list.
            if (!string.IsNullOrEmpty(displayInformation))
            {
                CallInformation displayInfoParm = new CallInformation(
                    "Display",
                    displayInformation);
                callParms.Add(displayInfoParm);
            }
            // Addressed by CallID only, with reason normal. The form finds the call itself, and no
            // button or device lookup happens here.
            RenrodorGlobalData.form__.UpdateCallInformation(callInformationEvent.Connection.CallID,
                RenrodorApplicationClientBase.CallReason.normal,
                callParms);
        }
        /// <summary>
        /// Replaces the old call legs with the conference. First the primary and secondary old
        /// calls are set idle, then each listed connection's old leg is set idle and its new leg
        /// connected. lastNumberDialed is the fallback label for the added party when the event
        /// does not name one.
        /// </summary>
        public virtual void HandleConferencedEvent(ConferencedEvent conferencedEvent, string lastNumberDialed)
        {
            if (conferencedEvent == null)
            {
                throw new System.ArgumentNullException("ConferencedEvent");
            }

            List<CallInformation> originalCallParms = new List<CallInformation>();
			
            // The old calls are cleared before any new connection is marked connected, so the form
            // sees the conference legs appear after the originals are gone. The same empty list
            // goes with every idle update.
            if (conferencedEvent.PrimaryOldCall != null)
            {
                RenrodorGlobalData.form__.UpdateCallState(conferencedEvent.PrimaryOldCall.DeviceID,
                    conferencedEvent.PrimaryOldCall.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    originalCallParms);
            }
            if (conferencedEvent.SecondaryOldCall != null)
            {
                RenrodorGlobalData.form__.UpdateCallState(conferencedEvent.SecondaryOldCall.DeviceID,
                    conferencedEvent.SecondaryOldCall.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    originalCallParms);
            }

            string callInformation = string.Empty;
            string extension = string.Empty;
            string number = string.Empty;

            List<CallInformation> callParms = new List<CallInformation>();
            // Outputs are bound by position: the first field goes to full_info, the second to
            // extension, the third to number. "3001;Bob;5552000" gives the label "5552000 Bob".
            if (conferencedEvent.AddedParty != null && !string.IsNullOrEmpty(conferencedEvent.AddedParty.Identifier))
            {
                string full_info = string.Empty;
                ParseCallInfoId(conferencedEvent.AddedParty.Identifier, out full_info, out extension, out number);

                if (string.IsNullOrEmpty(extension))
                {
                    callInformation = string.IsNullOrEmpty(number) ? full_info : number;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(number) ? full_info : number, extension);
                }

                // AddedParty is taken from the event when it has an identifier.
                callParms.Add(new CallInformation("AddedParty", callInformation));
            }
            else if (!string.IsNullOrEmpty(lastNumberDialed))
            {
                // Otherwise the caller's lastNumberDialed is used as given, for example "5552000".
                // When both are empty, no AddedParty entry is made.
                callParms.Add(new CallInformation("AddedParty", lastNumberDialed));
            }
            // The conferencing device is labelled the same way and stored under
            // "ConferencingDevice". It does not take part in the button lookup.
            if (conferencedEvent.ConferencingDevice != null && !string.IsNullOrEmpty(conferencedEvent.ConferencingDevice.Identifier))
            {
                string full_info = string.Empty;
                ParseCallInfoId(conferencedEvent.ConferencingDevice.Identifier, out full_info, out extension, out number);

                if (string.IsNullOrEmpty(extension))
                {
                    callInformation = string.IsNullOrEmpty(number) ? full_info : number;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(number) ? full_info : number, extension);
                }
                callParms.Add(new CallInformation("ConferencingDevice", callInformation));
            }
            // The Display text is the fixed word "Conferenced", added after the party entries, so
            // every new conference leg shows it whatever the parties are.
            callParms.Add(new CallInformation("Display", "Conferenced"));
            
            // A missing connection list or item array leaves only the old-call clearing done
            // above.
            if (conferencedEvent.ConferenceConnections != null && conferencedEvent.ConferenceConnections.ConnectionListItem != null)
            {
                string deviceId = string.Empty;
                string deviceExtension = string.Empty;
                foreach (ConnectionListItem item in conferencedEvent.ConferenceConnections.ConnectionListItem)
                {
                    // Every old connection in the list is set idle, whoever owns it. The transfer
                    // handlers instead clear only the operator's own phone.
                    if (item.OldConnection != null)
                    {
                        RenrodorGlobalData.form__.UpdateCallState(item.OldConnection.DeviceID, item.OldConnection.CallID,
                            RenrodorApplicationClientBase.CallState.idle,
                            RenrodorApplicationClientBase.CallType.normal,
                            RenrodorApplicationClientBase.CallReason.normal,
                            originalCallParms);
                    }
                    // Each new connection tries the device extension, then the trimmed device ID,
                    // as a button key, and finally the operator's own phone. When none of these
                    // applies, the connection is skipped.
                    if (item.NewConnection != null)
                    {
                        ParseDeviceId(item.NewConnection.DeviceID, out deviceId, out deviceExtension);
                        // Whitespace-only extensions are skipped here, unlike the IsNullOrEmpty
                        // checks used in the single-connection handlers.
                        if (!string.IsNullOrWhiteSpace(deviceExtension) &&
                            RenrodorGlobalData.form__.ButtonExist(deviceExtension))
                        {
                            RenrodorGlobalData.form__.UpdateExtensionCallState(item.NewConnection.DeviceID,
                                deviceExtension, item.NewConnection.CallID,
                                RenrodorApplicationClientBase.CallState.connected,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.normal,
                                callParms);
                        }
                        else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
                        {
                            RenrodorGlobalData.form__.UpdateExtensionCallState(item.NewConnection.DeviceID,
                                deviceId, item.NewConnection.CallID,
                                RenrodorApplicationClientBase.CallState.connected,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.normal,
                                callParms);
                        }
                        else if (deviceId == CTIConfiguration.PhoneExtension)
                        {
                            RenrodorGlobalData.form__.UpdateCallState(item.NewConnection.DeviceID, item.NewConnection.CallID,
                                RenrodorApplicationClientBase.CallState.connected,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.normal,
                                callParms);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Marks a dropped connection idle. The ReleasingDevice, when present, is preferred as the
        /// button key even if it is not the dropped device. The DroppedConnection is required;
        /// otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleConnectionClearedEvent(ConnectionClearedEvent connectionClearedEvent)
        {
            if (connectionClearedEvent == null)
            {
                throw new System.ArgumentNullException("ConnectionClearedEvent");
            }

            if (connectionClearedEvent.DroppedConnection == null)
            {
                throw new System.ArgumentException("invalid ConnectionClearedEvent.DroppedConnection");
            }

            string hangupDeviceId = string.Empty;
            string hangupDeviceExtension = string.Empty;
            string hangupDeviceName = string.Empty;
            // With no releasing device, hangupDeviceId stays empty and the first branch below is
            // skipped.
            if (connectionClearedEvent.ReleasingDevice != null && !string.IsNullOrEmpty(connectionClearedEvent.ReleasingDevice.Identifier))
            {
                // Outputs are bound by position: the first field to hangupDeviceId, the second to
                // the name, the third to hangupDeviceExtension. Only the first one takes part in
                // the button lookup.
                ParseCallInfoId(connectionClearedEvent.ReleasingDevice.Identifier, out hangupDeviceId, out 
                    hangupDeviceName, out hangupDeviceExtension);
            }

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            ParseDeviceId(connectionClearedEvent.DroppedConnection.DeviceID, out deviceId, out deviceExtension);
            log.Debug(string.Format("HandleConnectionClearedEvent: ReleasingDevice='{0}' DroppedConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                hangupDeviceId, deviceId, deviceExtension,
                connectionClearedEvent.LocalConnectionInfo.ToString()));

            List<CallInformation> callParms = new List<CallInformation>();
			// Order of keys: releasing device, dropped device's extension, trimmed dropped device
			// ID. For example, releasing "3001;Bob" with a button for 3001 sets that button idle
			// for the dropped connection's call.
			if (!string.IsNullOrEmpty(hangupDeviceId) &&
                RenrodorGlobalData.form__.ButtonExist(hangupDeviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(connectionClearedEvent.DroppedConnection.DeviceID,
                    hangupDeviceId, connectionClearedEvent.DroppedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrEmpty(deviceExtension) &&
                RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(connectionClearedEvent.DroppedConnection.DeviceID,
                    deviceExtension, connectionClearedEvent.DroppedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(connectionClearedEvent.DroppedConnection.DeviceID,
                    deviceId, connectionClearedEvent.DroppedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else
			{
                // This fallback means the dropped connection always ends up idle on the form, even
                // when no button matches any key.
                RenrodorGlobalData.form__.UpdateCallState(connectionClearedEvent.DroppedConnection.DeviceID,
                    connectionClearedEvent.DroppedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
        }
        /// <summary>
        /// Records that a call is ringing or ringing back. It collects calling, called, alerting
        /// and redirection parties plus ANI and DNIS, then sets ring or ringback on the first
        /// matching button according to LocalConnectionInfo. The Connection is required; otherwise
        /// an argument exception is thrown.
        /// </summary>
        public virtual void HandleDeliveredEvent(DeliveredEvent deliveredEvent)
        {
            if (deliveredEvent == null)
            {
                throw new System.ArgumentNullException("DeliveredEvent");
            }
            if (deliveredEvent.Connection == null)
            {
                throw new System.ArgumentException("invalid DeliveredEvent.Connection");
            }

            string callInformation = string.Empty;
            string displayInformation = string.Empty;
            string callingExtension = string.Empty;
            string calledExtension = string.Empty;
            string alertingExtension = string.Empty;
            string callingNumber = string.Empty;
            string calledNumber = string.Empty;
            string alertingNumber = string.Empty;
            string callingName = string.Empty;
            string calledName = string.Empty;
            string alertingName = string.Empty;
            List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            // The connection's trimmed ID and extension are the last two button candidates.
            ParseDeviceId(deliveredEvent.Connection.DeviceID, out deviceId, out deviceExtension);

            if (deliveredEvent.CallingDevice != null && !string.IsNullOrEmpty(deliveredEvent.CallingDevice.Identifier))
			{
                // Outputs are bound by position: first field to callingNumber, second to
                // callingName, third to callingExtension. callingNumber, the first field, is what
                // the button lookup uses later.
                ParseCallInfoId(deliveredEvent.CallingDevice.Identifier, out callingNumber, out 
                    callingName, out callingExtension);

                if (string.IsNullOrEmpty(callingName))
                {
                    callInformation = string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension;
                }
                else
                {
                    // Label example: "2001;Alice;5551234" gives "5551234 Alice". Without a name,
                    // "2001;;5551234" gives "5551234", and a bare "2001" gives "2001".
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension, callingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
                displayInformation = callInformation;
            }
            // The called party uses the same layout and appends to the Display text, for example
            // "5551234 Alice to 3001".
            if (deliveredEvent.CalledDevice != null && !string.IsNullOrEmpty(deliveredEvent.CalledDevice.Identifier))
            {
                ParseCallInfoId(deliveredEvent.CalledDevice.Identifier, out calledNumber, out
                    calledName, out calledExtension);

                if (string.IsNullOrEmpty(calledName))
                {
                    callInformation = string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension, calledName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " to ";
                }
                displayInformation += callInformation;
            }
			// The alerting device only stands in for the called party when no called identifier
			// was parsed, since calledNumber is then empty.
			if (deliveredEvent.AlertingDevice != null && !string.IsNullOrEmpty(deliveredEvent.AlertingDevice.Identifier))
			{
                ParseCallInfoId(deliveredEvent.AlertingDevice.Identifier, out alertingNumber, out
                    alertingName, out alertingExtension);

                if (string.IsNullOrEmpty(alertingName))
                {
                    callInformation = string.IsNullOrEmpty(alertingExtension) ? alertingNumber : alertingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(alertingExtension) ? alertingNumber : alertingExtension, alertingName);
                }

                // In a transfer scenario, the Called <External Party> will be sent in
                // the Alerting information and not the CalledDevice information
                if (string.IsNullOrEmpty(calledNumber))
				{
                    // Because calledNumber is still empty, the alerting party is recorded as
                    // "Called" and also joins the Display text with " to ".
                    CallInformation callInfoParm = new CallInformation(
                        "Called",
                        callInformation);
                    callParms.Add(callInfoParm);
                    if (!string.IsNullOrEmpty(displayInformation))
                    {
                        displayInformation += " to ";
                    }
                    displayInformation += callInformation;
				}
				else				
				{
                    // When a real called party exists, the alerting party is stored under
                    // "Alerting" only. It does not appear in the Display text.
                    CallInformation callInfoParm = new CallInformation(
                        "Alerting",
                        callInformation);
					callParms.Add(callInfoParm);
				}
			}
            log.Debug(string.Format("HandleDeliveredEvent: Alerting='{0}' Calling='{1}' Called='{2}' Connection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                alertingNumber, callingNumber, calledNumber,
                deviceId, deviceExtension, 
                deliveredEvent.LocalConnectionInfo.ToString()));

            // Redirection parsing reuses alertingName and alertingExtension, overwriting what
            // AlertingDevice produced. alertingNumber is not touched, so the button lookup below
            // still uses AlertingDevice's first field.
            if (deliveredEvent.LastRedirectionDevice != null &&
                deliveredEvent.LastRedirectionDevice.RedirectionType == RedirectionDeviceIDType.RedirectionServiceInitiation &&
                !string.IsNullOrEmpty(deliveredEvent.LastRedirectionDevice.NumberDialed))
            {
                string number = string.Empty;
                // Outputs are bound by position; the first field lands in a local number that is
                // used only for this label.
                ParseCallInfoId(deliveredEvent.LastRedirectionDevice.NumberDialed, out number, out
                    alertingName, out alertingExtension);

                if (string.IsNullOrEmpty(alertingName))
                {
                    callInformation = string.IsNullOrEmpty(alertingExtension) ? number : alertingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(alertingExtension) ? number : alertingExtension, alertingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Redirecting",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += string.Format(" Redirection: {0}", callInformation);
                }
            }
            // ANI is added after any redirection text, separated by a space. If nothing else was
            // collected, it starts the display, as in "ANI: 5551234".
            if (!string.IsNullOrEmpty(deliveredEvent.ANI))
            {
                CallInformation callInfoParm = new CallInformation(
                    "ANI",
                    deliveredEvent.ANI);
                callParms.Add(callInfoParm);
				if (!string.IsNullOrEmpty(displayInformation))
				{
                    displayInformation += " ";
				}
                displayInformation += string.Format("ANI: {0}", deliveredEvent.ANI);
            }
            if (!string.IsNullOrEmpty(deliveredEvent.DNIS))
            {
                CallInformation dnisInfoParm = new CallInformation(
                    "DNIS",
                    deliveredEvent.DNIS);
                callParms.Add(dnisInfoParm);
				if (!string.IsNullOrEmpty(displayInformation))
				{
					displayInformation += " ";
				}
                displayInformation += string.Format("DNIS: {0}", deliveredEvent.DNIS);
            }
            // Display goes in last. A full example is "5551234 Alice to 3001 ANI: 5551234 DNIS:
            // 8000".
            if (!string.IsNullOrEmpty(displayInformation))
            {
                CallInformation displayInfoParm = new CallInformation(
                    "Display",
                    displayInformation);
                callParms.Add(displayInfoParm);
            }

            // A TransferEvent cause marks the call as a consultation. The alerting and called
            // branches below pass normal explicitly, so consult only reaches the calling,
            // extension and device branches.
            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            if (deliveredEvent.Cause != null &&
                deliveredEvent.Cause == EventCause.TransferEvent)
            {
                callType = RenrodorApplicationClientBase.CallType.consult;
            }

            // Keys are tried in order: alerting, called, calling, extension, device ID. The first
            // key with a button is chosen even if its state test then fails. For example, an
            // alerting button with LocalConnectionInfo Connected changes nothing and the later
            // keys are not tried. There is no UpdateCallState fallback here.
            if (!string.IsNullOrEmpty(alertingNumber) &&
                RenrodorGlobalData.form__.ButtonExist(alertingNumber))
			{
				// On the receiving side only Alerting or Queued show as ring.
				if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, alertingNumber,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ring,
                        RenrodorApplicationClientBase.CallType.normal,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
            }
			else if (!string.IsNullOrEmpty(calledNumber) &&
				RenrodorGlobalData.form__.ButtonExist(calledNumber))
			{
				if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, calledNumber,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ring,
                        RenrodorApplicationClientBase.CallType.normal,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
			}
			else if (!string.IsNullOrEmpty(callingNumber) &&
				RenrodorGlobalData.form__.ButtonExist(callingNumber))
            {
                // The calling party's button shows ringback only while its own connection is
                // Initiated or Connected.
                if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Initiated ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Connected)
                {
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, callingNumber,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ringback,
                        callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
			}
            else if (!string.IsNullOrEmpty(deviceExtension) &&
				RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
				// For the device's own extension both directions apply: Alerting or Queued gives
				// ring, and Initiated or Connected gives ringback. Any other state leaves the
				// button unchanged.
				if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, deviceExtension,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ring, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
				else if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Initiated ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Connected)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, deviceExtension,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ringback, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
			}
            else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
            {
                // Same two-way test for the trimmed device ID, the last candidate. If it has no
                // button either, the event makes no form update.
                if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
                {
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, deviceId,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ring, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
				else if (deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Initiated ||
					deliveredEvent.LocalConnectionInfo == OAI_ConnectionState.Connected)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, deviceId,
                        deliveredEvent.Connection.CallID,
                        RenrodorApplicationClientBase.CallState.ringback, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
                }
            }
        }
        /// <summary>
        /// Passes dialed digits to the form. The DialingConnection is required; otherwise an
        /// argument exception is thrown.
        /// </summary>
        public virtual void HandleDigitsDialedEvent(DigitsDialedEvent digitsDialedEvent)
        {
            if (digitsDialedEvent == null)
            {
                throw new System.ArgumentNullException("DigitsDialedEvent");
            }
            if (digitsDialedEvent.DialingConnection == null)
            {
                throw new System.ArgumentException("invalid DigitsDialedEvent.DialingConnection");
            }

            log.Debug(string.Format("HandleDigitsDialedEvent: connection device = '{0}' call = '{1}'", 
                digitsDialedEvent.DialingConnection.DeviceID,
                digitsDialedEvent.DialingConnection.CallID));
            // An empty or null sequence produces only the connection debug line and no form call.
            if (!string.IsNullOrEmpty(digitsDialedEvent.DialingSequence))
            {
                log.Debug(string.Format("HandleDigitsDialedEvent: digits dialed list = '{0}'", digitsDialedEvent.DialingSequence));
                // The raw DeviceID and CallID are passed as received; ParseDeviceId is not applied
                // here.
                RenrodorGlobalData.form__.HandleDigitsDialedEvent(digitsDialedEvent.DialingConnection.DeviceID,
                    digitsDialedEvent.DialingConnection.CallID,
                    digitsDialedEvent.DialingSequence);
            }
		}
        /// <summary>
        /// Passes generated digits to the form, with the same checks as the dialed-digits handler:
        /// the Connection is required, and an empty list makes no form call.
        /// </summary>
        public virtual void HandleDigitsGeneratedEvent(DigitsGeneratedEvent digitsGeneratedEvent)
        {
            if (digitsGeneratedEvent == null)
            {
                throw new System.ArgumentNullException("DigitsGeneratedEvent");
            }
            if (digitsGeneratedEvent.Connection == null)
            {
                throw new System.ArgumentException("invalid DigitsGeneratedEvent.Connection");
            }

            log.Debug(string.Format("HandleDigitsGeneratedEvent: connection device = '{0}' call = '{1}'",
                digitsGeneratedEvent.Connection.DeviceID,
                digitsGeneratedEvent.Connection.CallID));
            // The digit list is logged in full before being forwarded.
            if (!string.IsNullOrEmpty(digitsGeneratedEvent.DigitGeneratedList))
            {
                log.Debug(string.Format("HandleDigitsGeneratedEvent: digits generated list = '{0}'", digitsGeneratedEvent.DigitGeneratedList));
                RenrodorGlobalData.form__.HandleDigitsGeneratedEvent(digitsGeneratedEvent.Connection.DeviceID,
                    digitsGeneratedEvent.Connection.CallID,
                    digitsGeneratedEvent.DigitGeneratedList);
            }
        }            
        /// <summary>
        /// Records that a call is answered and connected. It collects calling, called, answering
        /// and redirection parties plus ANI and DNIS, then sets connected on the first matching
        /// button, or on the call itself when no button matches. The EstablishedConnection is
        /// required; otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleEstablishedEvent(EstablishedEvent establishedEvent)
        {
            if (establishedEvent == null)
            {
                throw new System.ArgumentNullException("EstablishedEvent");
            }

            if (establishedEvent.EstablishedConnection == null)
            {
                throw new System.ArgumentException("invalid EstablishedEvent.EstablishedConnection");
            }

            string callInformation = string.Empty;
            string displayInformation = string.Empty;
            string callingExtension = string.Empty;
            string calledExtension = string.Empty;
            string answeringExtension = string.Empty;
            string callingNumber = string.Empty;
            string calledNumber = string.Empty;
            string answeringNumber = string.Empty;
            string callingName = string.Empty;
            string calledName = string.Empty;
            string answeringName = string.Empty;
            List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            // The connection's trimmed ID and extension serve as the last button candidates before
            // the UpdateCallState fallback.
            ParseDeviceId(establishedEvent.EstablishedConnection.DeviceID, out deviceId, out deviceExtension);

            if (establishedEvent.CallingDevice != null && !string.IsNullOrEmpty(establishedEvent.CallingDevice.Identifier))
            {
                // Outputs are bound by position: first field to callingNumber, second to
                // callingName, third to callingExtension. The label prefers the third field, for
                // example "5551234 Alice".
                ParseCallInfoId(establishedEvent.CallingDevice.Identifier, out callingNumber, out
                    callingName, out callingExtension);

                if (string.IsNullOrEmpty(callingName))
                {
                    callInformation = string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension, callingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
                displayInformation = callInformation;
            }
            if (establishedEvent.CalledDevice != null && !string.IsNullOrEmpty(establishedEvent.CalledDevice.Identifier))
            {
                ParseCallInfoId(establishedEvent.CalledDevice.Identifier, out calledNumber, out
                    calledName, out calledExtension);

                if (string.IsNullOrEmpty(calledName))
                {
                    callInformation = string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension, calledName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " to ";
                }
                displayInformation += callInformation;
            }
            // The answering device stands in for the called party when no called identifier was
            // parsed, in the same way the alerting device does in HandleDeliveredEvent.
            if (establishedEvent.AnsweringDevice != null && !string.IsNullOrEmpty(establishedEvent.AnsweringDevice.Identifier))
            {
                ParseCallInfoId(establishedEvent.AnsweringDevice.Identifier, out answeringNumber, out
                    answeringName, out answeringExtension);

                if (string.IsNullOrEmpty(answeringName))
                {
                    callInformation = string.IsNullOrEmpty(answeringExtension) ? answeringNumber : answeringExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(answeringExtension) ? answeringNumber : answeringExtension, answeringName);
                }

                // In a transfer scenario, the Called <External Party> will be sent in
                // the Alerting information and not the CalledDevice information
                if (string.IsNullOrEmpty(calledNumber))
                {
                    CallInformation callInfoParm = new CallInformation(
                        "Called",
                        callInformation);
                    callParms.Add(callInfoParm);
                    if (!string.IsNullOrEmpty(displayInformation))
                    {
                        displayInformation += " to ";
                    }
                    displayInformation += callInformation;
                }
                else
                {
                    // With a real called party present, the answering party is stored only as
                    // "Answered" and stays out of the Display text.
                    CallInformation callInfoParm = new CallInformation(
                        "Answered",
                        callInformation);
                    callParms.Add(callInfoParm);
                }
            }
            log.Debug(string.Format("HandleEstablishedEvent: Answering='{0}' Calling='{1}' Called='{2}' EstablishedConnection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                answeringNumber, callingNumber, calledNumber,
                deviceId, deviceExtension,
                establishedEvent.LocalConnectionInfo.ToString()));
            
            // Redirection parsing overwrites answeringName and answeringExtension but keeps
            // answeringNumber. The answering button lookup therefore still uses AnsweringDevice's
            // first field.
            if (establishedEvent.LastRedirectionDevice != null &&
                establishedEvent.LastRedirectionDevice.RedirectionType == RedirectionDeviceIDType.RedirectionServiceInitiation &&
                !string.IsNullOrEmpty(establishedEvent.LastRedirectionDevice.NumberDialed))
            {
                string number = string.Empty;
                // Outputs are bound by position; the first field goes into a local number used
                // only for the Redirecting label.
                ParseCallInfoId(establishedEvent.LastRedirectionDevice.NumberDialed, out number, out
                    answeringName, out answeringExtension);

                if (string.IsNullOrEmpty(answeringName))
                {
                    callInformation = string.IsNullOrEmpty(answeringExtension) ? number : answeringExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(answeringExtension) ? number : answeringExtension, answeringName);
                }

                CallInformation callInfoParm = new CallInformation(
					"Redirecting",
					callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += string.Format(" Redirection: {0}", callInformation);
                }
            }
            // ANI and DNIS are appended with a space separator in that order, for example "2001 to
            // 3001 ANI: 2001 DNIS: 8000".
            if (!string.IsNullOrEmpty(establishedEvent.ANI))
            {
                CallInformation callInfoParm = new CallInformation(
                    "ANI",
                    establishedEvent.ANI);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " ";
                }
                displayInformation += string.Format("ANI: {0}", establishedEvent.ANI);
            }
            if (!string.IsNullOrEmpty(establishedEvent.DNIS))
            {
                CallInformation dnisInfoParm = new CallInformation(
                    "DNIS",
                    establishedEvent.DNIS);
                callParms.Add(dnisInfoParm);
				if (!string.IsNullOrEmpty(displayInformation))
				{
					displayInformation += " ";
				}
                displayInformation += string.Format("DNIS: {0}", establishedEvent.DNIS);
            }
            if (!string.IsNullOrEmpty(displayInformation))
            {
                CallInformation displayInfoParm = new CallInformation(
                    "Display",
                    displayInformation);
                callParms.Add(displayInfoParm);
            }

            // A TransferEvent cause marks the call as a consultation. The answering and called
            // branches pass normal explicitly; the other branches pass callType.
            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            if (establishedEvent.Cause != null &&
                establishedEvent.Cause == EventCause.TransferEvent)
            {
                callType = RenrodorApplicationClientBase.CallType.consult;
            }

            // Keys in order: answering, called, calling, extension, device ID. Unlike
            // HandleDeliveredEvent, no LocalConnectionInfo test is made, so any matching button
            // becomes connected.
            if (!string.IsNullOrEmpty(answeringNumber) &&
                RenrodorGlobalData.form__.ButtonExist(answeringNumber))
            {
                RenrodorGlobalData.form__.UpdateExtensionCallState(establishedEvent.EstablishedConnection.DeviceID,
                    answeringNumber, establishedEvent.EstablishedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
            }
            else if (!string.IsNullOrEmpty(calledNumber) &&
                RenrodorGlobalData.form__.ButtonExist(calledNumber))
            {
                RenrodorGlobalData.form__.UpdateExtensionCallState(establishedEvent.EstablishedConnection.DeviceID,
                    calledNumber, establishedEvent.EstablishedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
            }
			else if (!string.IsNullOrEmpty(callingNumber) &&
				RenrodorGlobalData.form__.ButtonExist(callingNumber))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(establishedEvent.EstablishedConnection.DeviceID,
                    callingNumber, establishedEvent.EstablishedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrEmpty(deviceExtension) &&
				RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(establishedEvent.EstablishedConnection.DeviceID,
                    deviceExtension, establishedEvent.EstablishedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(establishedEvent.EstablishedConnection.DeviceID,
                    deviceId, establishedEvent.EstablishedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else
            {
                // When no candidate has a button, the call itself is marked connected, so an
                // established call always reaches the form.
                RenrodorGlobalData.form__.UpdateCallState(establishedEvent.EstablishedConnection.DeviceID,
                    establishedEvent.EstablishedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
            }
        }
        /// <summary>
        /// Shows a failed call. It collects calling, called, failing and redirection parties, sets
        /// busy or error on the first matching button or on the call itself, and reports the cause
        /// on the status bar. The FailedConnection is required; otherwise an argument exception is
        /// thrown.
        /// </summary>
        public virtual void HandleFailedEvent(FailedEvent failedEvent)
        {
            if (failedEvent == null)
            {
                throw new System.ArgumentNullException("FailedEvent");
            }
            if (failedEvent.FailedConnection == null)
            {
                throw new System.ArgumentException("invalid FailedEvent.FailedConnection");
            }

            string callInformation = string.Empty;
            string displayInformation = string.Empty;
            string callingExtension = string.Empty;
            string calledExtension = string.Empty;
			string failingExtension = string.Empty;
            string callingNumber = string.Empty;
            string calledNumber = string.Empty;
			string failingNumber = string.Empty;
            string callingName = string.Empty;
            string calledName = string.Empty;
			string failingName = string.Empty;
			List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            // The connection's trimmed ID and extension are the last button candidates before the
            // UpdateCallState fallback.
            ParseDeviceId(failedEvent.FailedConnection.DeviceID, out deviceId, out deviceExtension);

            if (failedEvent.CallingDevice != null && !string.IsNullOrEmpty(failedEvent.CallingDevice.Identifier))
            {
                ParseCallInfoId(failedEvent.CallingDevice.Identifier, out callingNumber, out
                    callingName, out callingExtension);

                if (string.IsNullOrEmpty(callingName))
                {
                    callInformation = string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension, callingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
                displayInformation = callInformation;
            }
            if (failedEvent.CalledDevice != null && !string.IsNullOrEmpty(failedEvent.CalledDevice.Identifier))
            {
                ParseCallInfoId(failedEvent.CalledDevice.Identifier, out calledNumber, out
                    calledName, out calledExtension);

                if (string.IsNullOrEmpty(calledName))
                {
                    callInformation = string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension, calledName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " to ";
                }
                displayInformation += callInformation;
            }
			// The failing device stands in for the called party when no called identifier was
			// parsed. Its first field, failingNumber, is the first button candidate.
			if (failedEvent.FailingDevice != null && !string.IsNullOrEmpty(failedEvent.FailingDevice.Identifier))
			{
                ParseCallInfoId(failedEvent.FailingDevice.Identifier, out failingNumber, out
                    failingName, out failingExtension);

                if (string.IsNullOrEmpty(failingName))
                {
                    callInformation = string.IsNullOrEmpty(failingExtension) ? failingNumber : failingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(failingExtension) ? failingNumber : failingExtension, failingName);
                }

                // In a transfer scenario, the Called <External Party> will be sent in
                // the Alerting information and not the CalledDevice information
                if (string.IsNullOrEmpty(calledNumber))
				{
					CallInformation callInfoParm = new CallInformation(
						"Called",
						callInformation);
					callParms.Add(callInfoParm);
                    if (!string.IsNullOrEmpty(displayInformation))
                    {
                        displayInformation += " to ";
                    }
                    displayInformation += callInformation;
				}
				else				
				{
                    // With a real called party present, the failing party is stored only as
                    // "Failed" and does not join the Display text.
                    CallInformation callInfoParm = new CallInformation(
						"Failed",
						callInformation);
					callParms.Add(callInfoParm);
				}
			}
            log.Debug(string.Format("HandleFailedEvent: FailingDevice='{0}' Calling='{1}' Called='{2}' FailedConnection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                failingNumber, callingNumber, calledNumber,
                deviceId, deviceExtension,
                failedEvent.LocalConnectionInfo.ToString()));
                       
            // Redirection parsing overwrites failingName and failingExtension, while failingNumber
            // keeps the FailingDevice value used for the button lookup.
            if (failedEvent.LastRedirectionDevice != null &&
                failedEvent.LastRedirectionDevice.RedirectionType == RedirectionDeviceIDType.RedirectionServiceInitiation &&
                !string.IsNullOrEmpty(failedEvent.LastRedirectionDevice.NumberDialed))
            {
                string number = string.Empty;
                ParseCallInfoId(failedEvent.LastRedirectionDevice.NumberDialed, out number, out
                    failingName, out failingExtension);

                if (string.IsNullOrEmpty(failingName))
                {
                    callInformation = string.IsNullOrEmpty(failingExtension) ? number : failingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(failingExtension) ? number : failingExtension, failingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Redirecting",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += string.Format(" Redirection: {0}", callInformation);
                }
            }
            // Unlike the other party-collecting handlers, ANI and DNIS are not read here, so
            // Display holds only party and redirection text.
            if (!string.IsNullOrEmpty(displayInformation))
            {
                CallInformation displayInfoParm = new CallInformation(
                    "Display",
                    displayInformation);
                callParms.Add(displayInfoParm);
            }

            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            // Any failure starts as error and only a Busy cause changes it. A failure without a
            // cause still shows error on the form.
            RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.error;

            // A status-bar message appears only when a cause is present, for example "The
            // requested operation has failed (cause=Busy)". It is sent before the call state
            // update.
            if (failedEvent.Cause != null)
            {
                if (failedEvent.Cause == EventCause.Busy)
                {
                    callState = RenrodorApplicationClientBase.CallState.busy;
                }

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_,
                        string.Format("The requested operation has failed (cause={0})",
                            failedEvent.Cause.ToString()));
            }

			// Keys in order: failing, called, calling, extension, device ID, then the call itself.
			// A failure therefore always reaches the form with busy or error.
			if (!string.IsNullOrEmpty(failingNumber) &&
                RenrodorGlobalData.form__.ButtonExist(failingNumber))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(failedEvent.FailedConnection.DeviceID, failingNumber,
                    failedEvent.FailedConnection.CallID,
                    callState, RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrEmpty(calledNumber) &&
                RenrodorGlobalData.form__.ButtonExist(calledNumber))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(failedEvent.FailedConnection.DeviceID, calledNumber,
                    failedEvent.FailedConnection.CallID,
                    callState, RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrEmpty(callingNumber) &&
                RenrodorGlobalData.form__.ButtonExist(callingNumber))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(failedEvent.FailedConnection.DeviceID, callingNumber,
                    failedEvent.FailedConnection.CallID,
                    callState, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrEmpty(deviceExtension) &&
                RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(failedEvent.FailedConnection.DeviceID, deviceExtension,
                    failedEvent.FailedConnection.CallID,
                    callState, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(failedEvent.FailedConnection.DeviceID, deviceId,
                    failedEvent.FailedConnection.CallID,
                    callState, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else
			{
                RenrodorGlobalData.form__.UpdateCallState(failedEvent.FailedConnection.DeviceID,
                    failedEvent.FailedConnection.CallID,
                    callState, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
        }
        /// <summary>
        /// Marks a call as held or soft-held. The holding device's button is preferred; otherwise
        /// the connection's local state decides whether the call is updated, ignored or logged as
        /// unexpected. The HeldConnection is required; otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleHeldEvent(HeldEvent heldEvent)
        {
            if (heldEvent == null)
            {
                throw new System.ArgumentNullException("HeldEvent");
            }
            if (heldEvent.HeldConnection == null)
            {
                throw new System.ArgumentException("invalid HeldEvent.HeldConnection");
            }

            // Defaults apply when no cause is given or the cause is neither TransferEvent nor
            // ConsultationCall: a normal call in the hold state.
            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.hold;

            List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            ParseDeviceId(heldEvent.HeldConnection.DeviceID, out deviceId, out deviceExtension);

            if (heldEvent.Cause != null)
            {
                if (heldEvent.Cause == EventCause.TransferEvent)
                {
                    // In a transfer scenario, we want to treat the held party (origin callId/device)
                    // as a special call type so we can retrieve the held position. Normally,
                    // a button held condition does not have this property and attempting
                    // a retrieve will re-hold the supervisor's consultation call for the held extension
                    callType = RenrodorApplicationClientBase.CallType.origin;
                    callState = RenrodorApplicationClientBase.CallState.soft_hold;
                }
                else if (heldEvent.Cause == EventCause.ConsultationCall)
                {
                    // A hold caused by a consultation call becomes soft_hold but keeps the normal
                    // type, unlike the transfer case above, which also sets origin.
                    callState = RenrodorApplicationClientBase.CallState.soft_hold;
                }
            }

            string name = string.Empty;
            string extension = string.Empty;
            string number = string.Empty;
            // Without a holding device, number stays empty and only the local-state branches below
            // can apply.
            if (heldEvent.HoldingDevice != null && !string.IsNullOrEmpty(heldEvent.HoldingDevice.Identifier))
            {
                // Outputs are bound by position, so the first field lands in number and is used as
                // the button key, for example "3001" from "3001;Bob".
                ParseCallInfoId(heldEvent.HoldingDevice.Identifier, out number, out
                    extension, out name);
            }
            log.Debug(string.Format("HandleHeldEvent: HoldingDevice='{0}' HeldConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                number, deviceId, deviceExtension,
                heldEvent.LocalConnectionInfo.ToString()));
            // Only the holding device's button is looked up. The parsed connection ID and
            // extension are used only in the debug line. For example, a TransferEvent hold by
            // "3001" with a button sets that button to soft_hold with type origin.
            if (!string.IsNullOrEmpty(number) &&
                RenrodorGlobalData.form__.ButtonExist(number))
            {
                RenrodorGlobalData.form__.UpdateExtensionCallState(heldEvent.HeldConnection.DeviceID, number,
                    heldEvent.HeldConnection.CallID,
                    callState, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
            }
            else if (heldEvent.LocalConnectionInfo == OAI_ConnectionState.Connected)
            {
                // This return skips the update entirely, so the form keeps showing the call as it
                // was.
                log.Debug("HandleHeldEvent: LocalConnectionInfo is connected which means the other party has placed the call on hold (ignore the message)");
                return;
            }
            else if (heldEvent.LocalConnectionInfo == OAI_ConnectionState.Held ||
                    heldEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
            {
                // Held or Queued means the local connection is the one held, so the call itself
                // gets the computed state and type.
                RenrodorGlobalData.form__.UpdateCallState(heldEvent.HeldConnection.DeviceID,
                        heldEvent.HeldConnection.CallID,
                        callState, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
            }
            else
            {
                // Any other local state logs a warning and leaves the form unchanged.
                log.Warn(string.Format("HandleHeldEvent: Unexpected LocalConnectionInfo state({0}) for HeldEvent",
                    heldEvent.LocalConnectionInfo.ToString()));
            }
        }
        /// <summary>
        /// Records an offered call, mirroring HandleDeliveredEvent with an offered party in place
        /// of the alerting one: it collects parties, ANI and DNIS and sets ring or ringback on the
        /// first matching button. The OfferedConnection is required; otherwise an argument
        /// exception is thrown.
        /// </summary>
        public virtual void HandleOfferedEvent(OfferedEvent offeredEvent)
        {
            if (offeredEvent == null)
            {
                throw new System.ArgumentNullException("OfferedEvent");
            }
            if (offeredEvent.OfferedConnection == null)
            {
                throw new System.ArgumentException("invalid OfferedEvent.OfferedConnection");
            }

            string callInformation = string.Empty;
            string displayInformation = string.Empty;
            string callingExtension = string.Empty;
            string calledExtension = string.Empty;
            string offeredExtension = string.Empty;
            string callingNumber = string.Empty;
            string calledNumber = string.Empty;
            string offeredNumber = string.Empty;
            string callingName = string.Empty;
            string calledName = string.Empty;
            string offeredName = string.Empty;

            List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            // The connection's trimmed ID and extension are the last two button candidates; there
            // is no UpdateCallState fallback in this handler.
            ParseDeviceId(offeredEvent.OfferedConnection.DeviceID, out deviceId, out deviceExtension);

            if (offeredEvent.CallingDevice != null && !string.IsNullOrEmpty(offeredEvent.CallingDevice.Identifier))
            {
                ParseCallInfoId(offeredEvent.CallingDevice.Identifier, out callingNumber, out
                    callingName, out callingExtension);

                if (string.IsNullOrEmpty(callingName))
                {
                    callInformation = string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension, callingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
                displayInformation = callInformation;
            }
            if (offeredEvent.CalledDevice != null && !string.IsNullOrEmpty(offeredEvent.CalledDevice.Identifier))
            {
                ParseCallInfoId(offeredEvent.CalledDevice.Identifier, out calledNumber, out
                    calledName, out calledExtension);

                if (string.IsNullOrEmpty(calledName))
                {
                    callInformation = string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension, calledName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " to ";
                }
                displayInformation += callInformation;
            }
			// The offered device stands in for the called party when no called identifier was
			// parsed; its first field, offeredNumber, is the first button candidate.
			if (offeredEvent.OfferedDevice != null && !string.IsNullOrEmpty(offeredEvent.OfferedDevice.Identifier))
			{
                ParseCallInfoId(offeredEvent.OfferedDevice.Identifier, out offeredNumber, out
                    offeredName, out offeredExtension);

                if (string.IsNullOrEmpty(offeredName))
                {
                    callInformation = string.IsNullOrEmpty(offeredExtension) ? offeredNumber : offeredExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(offeredExtension) ? offeredNumber : offeredExtension, offeredName);
                }

                // In a transfer scenario, the Called <External Party> will be sent in
                // the Offered information and not the CalledDevice information
                if (string.IsNullOrEmpty(calledNumber))
                {
                    CallInformation callInfoParm = new CallInformation(
                        "Called",
                        callInformation);
                    callParms.Add(callInfoParm);
                    if (!string.IsNullOrEmpty(displayInformation))
                    {
                        displayInformation += " to ";
                    }
                    displayInformation += callInformation;
				}
				else				
				{
                    // With a real called party present, the offered party is stored only as
                    // "Offered" and stays out of the Display text.
                    CallInformation callInfoParm = new CallInformation(
                        "Offered",
                        callInformation);
					callParms.Add(callInfoParm);
				}
			}
            log.Debug(string.Format("HandleOfferedEvent: OfferedDevice='{0}' Calling='{1}' Called='{2}' OfferedConnection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                offeredNumber, callingNumber, calledNumber,
                deviceId, deviceExtension,
                offeredEvent.LocalConnectionInfo.ToString()));

            if (offeredEvent.LastRedirectionDevice != null &&
                offeredEvent.LastRedirectionDevice.RedirectionType == RedirectionDeviceIDType.RedirectionServiceInitiation &&
                !string.IsNullOrEmpty(offeredEvent.LastRedirectionDevice.NumberDialed))
            {
                string number = string.Empty;
                // Redirection parsing overwrites offeredName and offeredExtension, while
                // offeredNumber keeps the OfferedDevice value used for the button lookup.
                ParseCallInfoId(offeredEvent.LastRedirectionDevice.NumberDialed, out number, out
                    offeredName, out offeredExtension);

                if (string.IsNullOrEmpty(offeredName))
                {
                    callInformation = string.IsNullOrEmpty(offeredExtension) ? number : offeredExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(offeredExtension) ? number : offeredExtension, offeredName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Redirecting",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += string.Format(" Redirection: {0}", callInformation);
                }
            }
            if (!string.IsNullOrEmpty(offeredEvent.ANI))
            {
                CallInformation callInfoParm = new CallInformation(
                    "ANI",
                    offeredEvent.ANI);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " ";
                }
                displayInformation += string.Format("ANI: {0}", offeredEvent.ANI);
            }
            if (!string.IsNullOrEmpty(offeredEvent.DNIS))
            {
                CallInformation callInfoParm = new CallInformation(
                    "DNIS",
                    offeredEvent.DNIS);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
				{
					displayInformation += " ";
				}
                displayInformation += string.Format("DNIS: {0}", offeredEvent.DNIS);
            }
            if (!string.IsNullOrEmpty(displayInformation))
            {
                CallInformation displayInfoParm = new CallInformation(
                    "Display",
                    displayInformation);
                callParms.Add(displayInfoParm);
            }

            // A TransferEvent cause marks the call as a consultation. It reaches only the ringback
            // updates; the ring updates below pass normal explicitly.
            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            if (offeredEvent.Cause != null &&
                offeredEvent.Cause == EventCause.TransferEvent)
            {
                callType = RenrodorApplicationClientBase.CallType.consult;
            }

			// Keys in order: offered, called, calling, extension, device ID. The first key with a
			// button is chosen even when its state test then fails, so a chosen button in an
			// unexpected state gets no update.
			if (!string.IsNullOrEmpty(offeredNumber) &&
                RenrodorGlobalData.form__.ButtonExist(offeredNumber))
			{
				if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID,
                        offeredNumber, offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ring,
                        RenrodorApplicationClientBase.CallType.normal,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
            }
			else if (!string.IsNullOrEmpty(calledNumber) &&
                RenrodorGlobalData.form__.ButtonExist(calledNumber))
			{
				if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID,
                        calledNumber, offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ring,
                        RenrodorApplicationClientBase.CallType.normal,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
			}
			else if (!string.IsNullOrEmpty(callingNumber) &&
                RenrodorGlobalData.form__.ButtonExist(callingNumber))
			{
				// The calling party's button shows ringback only while its connection is Connected
				// or Initiated.
				if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Connected ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Initiated)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID,
                        callingNumber, offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ringback, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
			}
			else if (!string.IsNullOrEmpty(deviceExtension) &&
                RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
				// For the device's extension, Alerting or Queued gives ring with the normal type,
				// and Connected or Initiated gives ringback with callType.
				if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID,
                        deviceExtension, offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ring,
                        RenrodorApplicationClientBase.CallType.normal,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
				else if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Connected ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Initiated)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID,
                        deviceExtension, offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ringback, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
			}
            else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
            {
				// Same two-way test on the trimmed device ID. If that has no button either, the
				// offered event changes nothing on the form.
				if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Alerting ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Queued)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID, deviceId,
                        offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ring,
                        RenrodorApplicationClientBase.CallType.normal,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
				}
				else if (offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Connected ||
					offeredEvent.LocalConnectionInfo == OAI_ConnectionState.Initiated)
				{
                    RenrodorGlobalData.form__.UpdateExtensionCallState(offeredEvent.OfferedConnection.DeviceID, deviceId,
                        offeredEvent.OfferedConnection.CallID,
                        RenrodorApplicationClientBase.CallState.ringback, callType,
                        RenrodorApplicationClientBase.CallReason.normal,
                        callParms);
                }
            }
        }
        /// <summary>
        /// Marks an outgoing call as proceeding. It labels the calling or originating party and the
        /// called party, then updates the first matching button or the call itself. The
        /// OriginatedConnection is required; otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleOriginatedEvent(OriginatedEvent originatedEvent)
        {
            if (originatedEvent == null)
            {
                throw new System.ArgumentNullException("OriginatedEvent");
            }
            if (originatedEvent.OriginatedConnection == null)
            {
                throw new System.ArgumentException("invalid OriginatedEvent.OriginatedConnection");
            }

            string callInformation = string.Empty;
            string displayInformation = string.Empty;
            string callingExtension = string.Empty;
            string calledExtension = string.Empty;
            string originatingExtension = string.Empty;
            string callingNumber = string.Empty;
            string calledNumber = string.Empty;
            string originatingNumber = string.Empty;
            string callingName = string.Empty;
            string calledName = string.Empty;
            string originatingName = string.Empty;

            List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            ParseDeviceId(originatedEvent.OriginatedConnection.DeviceID, out deviceId, out deviceExtension);
            // Outputs are bound by position: first field to callingNumber, second to callingName,
            // third to callingExtension. For example, "2001;Alice" gives the label "2001 Alice".
            if (originatedEvent.CallingDevice != null && !string.IsNullOrEmpty(originatedEvent.CallingDevice.Identifier))
            {
                ParseCallInfoId(originatedEvent.CallingDevice.Identifier, out callingNumber, out
                    callingName, out callingExtension);

                if (string.IsNullOrEmpty(callingName))
                {
                    callInformation = string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(callingExtension) ? callingNumber : callingExtension, callingName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
                displayInformation = callInformation;
            }
            // The originating device is always parsed, since originatingNumber is a button
            // candidate, but it only labels the caller when the calling device gave nothing.
            if (originatedEvent.OriginatingDevice != null && !string.IsNullOrEmpty(originatedEvent.OriginatingDevice.Identifier))
            {
                ParseCallInfoId(originatedEvent.OriginatingDevice.Identifier, out originatingNumber, out
                    originatingName, out originatingExtension);

                if (string.IsNullOrEmpty(originatingName))
                {
                    callInformation = string.IsNullOrEmpty(originatingExtension) ? originatingNumber : originatingExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(originatingExtension) ? originatingNumber : originatingExtension, originatingName);
                }

                // When no calling identifier was parsed, the originating label becomes the Caller
                // and starts the Display text. For example, originating "2001" with called "3001"
                // displays "2001 to 3001".
                if (string.IsNullOrEmpty(callingNumber))
                {
                    CallInformation callInfoParm = new CallInformation(
                        "Caller",
                        callInformation);
                    callParms.Add(callInfoParm);
                    displayInformation = callInformation;
                }
            }
            // The called party is appended with " to ". Originated events carry no redirection,
            // ANI or DNIS parts here.
            if (originatedEvent.CalledDevice != null && !string.IsNullOrEmpty(originatedEvent.CalledDevice.Identifier))
            {
                ParseCallInfoId(originatedEvent.CalledDevice.Identifier, out calledNumber, out
                    calledName, out calledExtension);

                if (string.IsNullOrEmpty(calledName))
                {
                    callInformation = string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension;
                }
                else
                {
                    callInformation = string.Format("{0} {1}", string.IsNullOrEmpty(calledExtension) ? calledNumber : calledExtension, calledName);
                }

                CallInformation callInfoParm = new CallInformation(
                    "Called",
                    callInformation);
                callParms.Add(callInfoParm);
                if (!string.IsNullOrEmpty(displayInformation))
                {
                    displayInformation += " to ";
                }
                displayInformation += callInformation;
            }
            
            log.Debug(string.Format("HandleOriginatedEvent: OriginatingDevice='{0}' Calling='{1}' Called='{2}' OriginatedConnection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                originatingNumber, callingNumber, calledNumber,
                deviceId, deviceExtension,
                originatedEvent.LocalConnectionInfo.ToString()));
            // Display is added only when at least one party was labelled.
            if (!string.IsNullOrEmpty(displayInformation))
            {
                CallInformation displayInfoParm = new CallInformation(
                    "Display",
                    displayInformation);
                callParms.Add(displayInfoParm);
            }

            // A TransferEvent cause marks the new call as a consultation. The device-ID branch
            // below passes normal explicitly; the other branches pass callType.
            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            if (originatedEvent.Cause != null &&
                originatedEvent.Cause == EventCause.TransferEvent)
            {
                callType = RenrodorApplicationClientBase.CallType.consult;
            }

            // Keys in order: calling, originating, extension, device ID, then the call itself. An
            // originated call always reaches the form in the proceeding state.
            if (!string.IsNullOrEmpty(callingNumber) &&
                RenrodorGlobalData.form__.ButtonExist(callingNumber))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(originatedEvent.OriginatedConnection.DeviceID, callingNumber,
                    originatedEvent.OriginatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.proceeding, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
            }
			else if (!string.IsNullOrEmpty(originatingNumber) &&
                RenrodorGlobalData.form__.ButtonExist(originatingNumber))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(originatedEvent.OriginatedConnection.DeviceID, originatingNumber,
                    originatedEvent.OriginatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.proceeding, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (!string.IsNullOrEmpty(deviceExtension) &&
                RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(originatedEvent.OriginatedConnection.DeviceID, deviceExtension,
                    originatedEvent.OriginatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.proceeding, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(originatedEvent.OriginatedConnection.DeviceID, deviceId,
                    originatedEvent.OriginatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.proceeding,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else
			{
                RenrodorGlobalData.form__.UpdateCallState(originatedEvent.OriginatedConnection.DeviceID,
                    originatedEvent.OriginatedConnection.CallID, 
                    RenrodorApplicationClientBase.CallState.proceeding,
                    callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
        }
        /// <summary>
        /// Only logs the device and changes no form state, unlike the back-in-service handler,
        /// which posts a status message. It requires a non-null event and Device; both are
        /// dereferenced directly, so a null raises NullReferenceException.
        /// </summary>
        public virtual void HandleOutOfServiceEvent(OutOfServiceEvent outOfServiceEvent)
        {
            string deviceId = outOfServiceEvent.Device.Identifier;
            log.Debug(string.Format("OutOfServiceEvent: device = {0}", deviceId));
        }
        /// <summary>
        /// Marks a retrieved call as connected again. The retrieving device's button is preferred,
        /// then the connection's extension and ID, then the call itself. The RetrievedConnection is
        /// required; otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleRetrievedEvent(RetrievedEvent retrievedEvent)
        {
            if (retrievedEvent == null)
            {
                throw new System.ArgumentNullException("RetrievedEvent");
            }

            if (retrievedEvent.RetrievedConnection == null)
            {
                throw new System.ArgumentException("invalid RetrievedEvent.RetrievedConnection");
            }

            string callInformation = string.Empty;
			string extension = string.Empty;
			string number = string.Empty;
			List<CallInformation> callParms = new List<CallInformation>();
            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            ParseDeviceId(retrievedEvent.RetrievedConnection.DeviceID, out deviceId, out deviceExtension);

            // Without a retrieving device, callInformation stays empty and the first branch below
            // is skipped.
            if (retrievedEvent.RetrievingDevice != null && !string.IsNullOrEmpty(retrievedEvent.RetrievingDevice.Identifier))
			{
                // Outputs are bound by position: the first field goes to callInformation and is
                // the button key; the other two are parsed but not used in the update.
                ParseCallInfoId(retrievedEvent.RetrievingDevice.Identifier, out callInformation, out 
                    extension, out number);
			}
            log.Debug(string.Format("HandleRetrievedEvent: RetrievingDevice='{0}' RetrievedConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                callInformation, deviceId, deviceExtension,
                retrievedEvent.LocalConnectionInfo.ToString()));

			// The list sent with each update is empty, so retrieving a call changes its state but
			// not its displayed details.
			if ((!string.IsNullOrEmpty(callInformation)) &&
				(RenrodorGlobalData.form__.ButtonExist(callInformation)))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(retrievedEvent.RetrievedConnection.DeviceID,
                    callInformation, retrievedEvent.RetrievedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if ((!string.IsNullOrEmpty(deviceExtension)) &&
				(RenrodorGlobalData.form__.ButtonExist(deviceExtension)))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(retrievedEvent.RetrievedConnection.DeviceID,
                    deviceExtension, retrievedEvent.RetrievedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(retrievedEvent.RetrievedConnection.DeviceID,
                    deviceId, retrievedEvent.RetrievedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else
			{
                // Fallback that makes a retrieve always reach the form as connected.
                RenrodorGlobalData.form__.UpdateCallState(retrievedEvent.RetrievedConnection.DeviceID,
                    retrievedEvent.RetrievedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.connected,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
        }
        /// <summary>
        /// Marks dial tone on a line. It labels the caller from the initiated device, or from the
        /// connection when no device is given, and updates the first matching button. The
        /// InitiatedConnection is required; otherwise an argument exception is thrown.
        /// </summary>
        public virtual void HandleServiceInitiatedEvent(ServiceInitiatedEvent serviceInitatedEvent)
        {
            if (serviceInitatedEvent == null) 
            {
                throw new System.ArgumentNullException("ServiceInitiatedEvent");
            }
            if (serviceInitatedEvent.InitiatedConnection == null)
            {
                throw new System.ArgumentException("invalid ServiceInitiatedEvent.InitiatedConnection");
            }

            string callInformation = string.Empty;

            // A TransferEvent cause marks the new call as a consultation, and every branch below
            // passes this type.
            RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
            if (serviceInitatedEvent.Cause != null &&
                serviceInitatedEvent.Cause == EventCause.TransferEvent)
            {
                callType = RenrodorApplicationClientBase.CallType.consult;
            }
            string extension = string.Empty;
            string number = string.Empty;
            List<CallInformation> callParms = new List<CallInformation>();

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            ParseDeviceId(serviceInitatedEvent.InitiatedConnection.DeviceID, out deviceId, out deviceExtension);

            // Outputs are bound by position: first field to callInformation, second to extension,
            // third to number. The Caller label prefers the third field: "3001;Carol;5550001"
            // labels "5550001" while the button key stays "3001".
            if (serviceInitatedEvent.InitiatedDevice != null && !string.IsNullOrEmpty(serviceInitatedEvent.InitiatedDevice.Identifier))
            {
                ParseCallInfoId(serviceInitatedEvent.InitiatedDevice.Identifier, out callInformation, out
                    extension, out number);

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    string.IsNullOrEmpty(number) ? callInformation : number);
                callParms.Add(callInfoParm);
            }
            else
            {
                // Without an initiated device, the raw connection DeviceID is run through
                // ParseCallInfoId. A plain "3001" gives a first field of "3001", used both as the
                // label and as the button key.
                ParseCallInfoId(serviceInitatedEvent.InitiatedConnection.DeviceID, out callInformation, out
                    extension, out number);

                CallInformation callInfoParm = new CallInformation(
                    "Caller",
                    callInformation);
                callParms.Add(callInfoParm);
            }
            log.Debug(string.Format("HandleServiceInitiatedEvent: InitiatedDevice='{0}' InitiatedConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                callInformation, deviceId, deviceExtension,
                serviceInitatedEvent.LocalConnectionInfo.ToString()));
            // Keys in order: initiated device, extension, device ID. Unlike the other event
            // handlers, there is no UpdateCallState fallback, so a line without a matching button
            // gets no dial-tone state.
            if (!string.IsNullOrEmpty(callInformation) &&
                RenrodorGlobalData.form__.ButtonExist(callInformation))
			{
                RenrodorGlobalData.form__.UpdateExtensionCallState(serviceInitatedEvent.InitiatedConnection.DeviceID,
                    callInformation, serviceInitatedEvent.InitiatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.dialtone, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceExtension))
			{
                // The extension is checked without an empty test. In the generic adapter
                // ParseDeviceId always yields an empty extension, so this asks the form about "".
                RenrodorGlobalData.form__.UpdateExtensionCallState(serviceInitatedEvent.InitiatedConnection.DeviceID,
                    deviceExtension, serviceInitatedEvent.InitiatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.dialtone, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);                
			}
			else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
			{
                // Last candidate, the trimmed device ID; when it has no button the event changes
                // nothing on the form.
                RenrodorGlobalData.form__.UpdateExtensionCallState(serviceInitatedEvent.InitiatedConnection.DeviceID,
                    deviceId, serviceInitatedEvent.InitiatedConnection.CallID,
                    RenrodorApplicationClientBase.CallState.dialtone, callType,
                    RenrodorApplicationClientBase.CallReason.normal,
                    callParms);
            }
        }
        /// <summary>
        /// Applies a completed transfer for the TransferedEvent type. The old calls are cleared
        /// first, then each listed connection: the operator's old leg is set idle and each new leg
        /// gets a state taken from LocalConnectionInfo, with reason transfered.
        /// </summary>
        public virtual void HandleTransferedEvent(TransferedEvent transferedEvent)
        {
            if (transferedEvent == null)
            {
                throw new System.ArgumentNullException("TransferedEvent");
            }

            // One empty list is sent with every update in this handler, so transfers carry no
            // caller details to the form.
            List<CallInformation> originalCallParms = new List<CallInformation>();

			// The old calls are cleared before the per-connection loop. The new legs are then set
			// on a form that no longer shows the pre-transfer calls.
			if (transferedEvent.PrimaryOldCall != null)
			{
                RenrodorGlobalData.form__.UpdateCallState(transferedEvent.PrimaryOldCall.DeviceID,
                    transferedEvent.PrimaryOldCall.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    originalCallParms);
			}
			if (transferedEvent.SecondaryOldCall != null)
			{
                RenrodorGlobalData.form__.UpdateCallState(transferedEvent.SecondaryOldCall.DeviceID,
                    transferedEvent.SecondaryOldCall.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    originalCallParms);
            }

			string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            
            // LocalConnectionInfo is mapped once for all new legs: Null gives idle, Alerting gives
            // ring, Connected gives connected. Any other state, such as Held or Queued, keeps the
            // idle default.
            RenrodorApplicationClientBase.CallState localConnectionInfo = RenrodorApplicationClientBase.CallState.idle;
            switch (transferedEvent.LocalConnectionInfo)
            {
                case OAI_ConnectionState.Null:
                    localConnectionInfo = RenrodorApplicationClientBase.CallState.idle;
                    break;
                case OAI_ConnectionState.Alerting:
                    localConnectionInfo = RenrodorApplicationClientBase.CallState.ring;
                    break;
                case OAI_ConnectionState.Connected:
                    localConnectionInfo = RenrodorApplicationClientBase.CallState.connected;
                    break;
            }

            // A missing connection list or item array leaves only the old-call clearing.
            if (transferedEvent.TransferredConnections != null &&
                transferedEvent.TransferredConnections.ConnectionListItem != null)
            {
                foreach (ConnectionListItem item in transferedEvent.TransferredConnections.ConnectionListItem)
                {
                    // First release old connection and then bridge new connection

                    if (item.OldConnection != null)
                    {
                        // The trimmed device ID of each old leg is compared with the configured
                        // extension.
                        ParseDeviceId(item.OldConnection.DeviceID, out deviceId, out deviceExtension);
                        // Only the operator's own old leg is set idle here, unlike
                        // HandleConferencedEvent, which clears every old connection.
                        if (deviceId == CTIConfiguration.PhoneExtension)
                        {
                            RenrodorGlobalData.form__.UpdateCallState(item.OldConnection.DeviceID,
                                item.OldConnection.CallID,
                                RenrodorApplicationClientBase.CallState.idle,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.normal,
                                originalCallParms);
                        }
                    }
                    // Each new leg tries the extension, then the trimmed device ID, as a button
                    // key, and finally the operator's own phone. Legs matching none of these are
                    // skipped.
                    if (item.NewConnection != null)
                    {
                        ParseDeviceId(item.NewConnection.DeviceID, out deviceId, out deviceExtension);
                        if (!string.IsNullOrWhiteSpace(deviceExtension) &&
                            RenrodorGlobalData.form__.ButtonExist(deviceExtension))
                        {
                            RenrodorGlobalData.form__.UpdateExtensionCallState(item.NewConnection.DeviceID,
                                deviceExtension, item.NewConnection.CallID,
                                localConnectionInfo,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.transfered,
                                originalCallParms);
                        }
                        else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
                        {
                            RenrodorGlobalData.form__.UpdateExtensionCallState(item.NewConnection.DeviceID,
                                deviceId, item.NewConnection.CallID,
                                localConnectionInfo,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.transfered,
                                originalCallParms);
                        }
                        else if (deviceId == CTIConfiguration.PhoneExtension)
                        {
                            // The operator's own phone is updated by call rather than by button,
                            // with the mapped state and reason transfered.
                            RenrodorGlobalData.form__.UpdateCallState(item.NewConnection.DeviceID,
                                item.NewConnection.CallID,
                                localConnectionInfo,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.transfered,
                                originalCallParms);
                        }
                    }
                }
            }
        }
		/// <summary>
		/// Applies the same steps as HandleTransferedEvent to the TransferredEvent type. The two
		/// bodies are kept separately, so a change to one is not picked up by the other.
		/// </summary>
		public virtual void HandleTransferredEvent(TransferredEvent transferredEvent)
        {
			if (transferredEvent == null)
            {
                throw new System.ArgumentNullException("TransferredEvent");
            }

            // One empty list is shared by all updates in this handler, so the form gets states
            // without caller details.
            List<CallInformation> originalCallParms = new List<CallInformation>();

			if (transferredEvent.PrimaryOldCall != null)
			{
                RenrodorGlobalData.form__.UpdateCallState(transferredEvent.PrimaryOldCall.DeviceID,
                    transferredEvent.PrimaryOldCall.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    originalCallParms);
			}
			if (transferredEvent.SecondaryOldCall != null)
			{
                RenrodorGlobalData.form__.UpdateCallState(transferredEvent.SecondaryOldCall.DeviceID,
                    transferredEvent.SecondaryOldCall.CallID,
                    RenrodorApplicationClientBase.CallState.idle,
                    RenrodorApplicationClientBase.CallType.normal,
                    RenrodorApplicationClientBase.CallReason.normal,
                    originalCallParms);
            }

            string deviceId = string.Empty;
            string deviceExtension = string.Empty;
            
            RenrodorApplicationClientBase.CallState localConnectionInfo = RenrodorApplicationClientBase.CallState.idle;
            // Same mapping as the other transfer handler: Null gives idle, Alerting gives ring,
            // Connected gives connected, and any other state stays idle.
            switch (transferredEvent.LocalConnectionInfo)
            {
                case OAI_ConnectionState.Null:
                    localConnectionInfo = RenrodorApplicationClientBase.CallState.idle;
                    break;
                case OAI_ConnectionState.Alerting:
                    localConnectionInfo = RenrodorApplicationClientBase.CallState.ring;
                    break;
                case OAI_ConnectionState.Connected:
                    localConnectionInfo = RenrodorApplicationClientBase.CallState.connected;
                    break;
            }
			// A missing connection list or item array means only the primary and secondary old
			// calls are cleared.
			if (transferredEvent.TransferredConnections != null &&
				transferredEvent.TransferredConnections.ConnectionListItem != null)
			{
				foreach (ConnectionListItem item in transferredEvent.TransferredConnections.ConnectionListItem)
				{
					// First release old connection and then bridge new connection

					if (item.OldConnection != null)
					{
                        ParseDeviceId(item.OldConnection.DeviceID, out deviceId, out deviceExtension);
                        // Only the operator's own old leg, matched by ordinal comparison with the
                        // configured extension, is set idle.
                        if (deviceId == CTIConfiguration.PhoneExtension)
                        {
                            RenrodorGlobalData.form__.UpdateCallState(item.OldConnection.DeviceID,
                                item.OldConnection.CallID,
                                RenrodorApplicationClientBase.CallState.idle,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.normal,
                                originalCallParms);
                        }
					}
					if (item.NewConnection != null)
					{
                        // New legs are matched by extension, then device ID, then the operator's
                        // phone. A leg matching none is left alone.
                        ParseDeviceId(item.NewConnection.DeviceID, out deviceId, out deviceExtension);
                        if (!string.IsNullOrWhiteSpace(deviceExtension) &&
                            RenrodorGlobalData.form__.ButtonExist(deviceExtension))
						{
                            RenrodorGlobalData.form__.UpdateExtensionCallState(item.NewConnection.DeviceID,
                                deviceExtension, item.NewConnection.CallID,
                                localConnectionInfo,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.transfered,
                                originalCallParms);
						}
                        else if (RenrodorGlobalData.form__.ButtonExist(deviceId))
						{
                            RenrodorGlobalData.form__.UpdateExtensionCallState(item.NewConnection.DeviceID,
                                deviceId, item.NewConnection.CallID,
                                localConnectionInfo,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.transfered,
                                originalCallParms);
						}
                        else if (deviceId == CTIConfiguration.PhoneExtension)
                        {
                            RenrodorGlobalData.form__.UpdateCallState(item.NewConnection.DeviceID,
                                item.NewConnection.CallID,
                                localConnectionInfo,
                                RenrodorApplicationClientBase.CallType.normal,
                                RenrodorApplicationClientBase.CallReason.transfered,
                                originalCallParms);
                        }
					}
				}
			}
        }

        //
        // CSTA Response Handlers
        //
        public virtual void HandleConsultationCallResponse(ConsultationCallResponse response)
        {
            // Records the consultation call the switch created, so the form knows which call is
            // the consultation leg. ResetSingleStepStransfer later clears it through the form's
            // ResetConsultationCall. The response and its InitiatedCall are required; otherwise an
            // exception is thrown.
            if (response == null)
            {
                throw new System.ArgumentNullException("ConsultationCallResponse");
            }
            if (response.InitiatedCall == null)
            {
                throw new System.ArgumentException("invalid ConsultationCallResponse.InitiatedCall");
            }

            // The raw DeviceID and CallID are stored on the form as received, without
            // ParseDeviceId.
            RenrodorGlobalData.form__.SetConsultationCall(response.InitiatedCall.DeviceID, response.InitiatedCall.CallID);
        }
        /// <summary>
        /// Checks the make-call response and logs the new call's device and call ID. In this class
        /// it changes no form state; the form learns about the new call only through the event
        /// handlers.
        /// </summary>
        public virtual void HandleMakeCallResponse(MakeCallResponse response)
        {
            if (response == null)
            {
                throw new System.ArgumentNullException("MakeCallResponse");
            }
            if (response.CallingDevice == null)
            {
                throw new System.ArgumentException("invalid MakeCallResponse.CallingDevice");
            }
            // The response must carry a CallingDevice; otherwise an argument exception is thrown
            // before this line.
            log.Debug(string.Format("HandleMakeCallResponse: CallingDevice => deviceId={0} callId={1}", 
                response.CallingDevice.DeviceID, response.CallingDevice.CallID));
        }
        /// <summary>
        /// Records where the switch parked a call. The response itself is required, but a missing
        /// ParkedTo is accepted silently: nothing is logged and the form is not updated.
        /// </summary>
        public virtual void HandleParkCallResponse(ParkCallResponse response)
        {
            if (response == null)
            {
                throw new System.ArgumentNullException("ParkCallResponse");
            }
            // Only a present ParkedTo leads to a form change, so a park without a destination
            // leaves the form's parked extension as it was.
            if (response.ParkedTo != null)
            {
                log.Debug(string.Format("HandleParkCallResponse: parked to device={0} call={1}", 
                    response.ParkedTo.DeviceID, response.ParkedTo.CallID));
                // The parked DeviceID is stored as received, not trimmed through ParseDeviceId,
                // and ParkedTo.CallID is only logged.
                RenrodorGlobalData.form__.SetParkedExtension(response.ParkedTo.DeviceID);
            }
        }
    }
}
