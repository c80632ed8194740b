/*
 * Declares the members a form-side object offers. Handle...Request methods take the request inputs
 * and return a bool, with failure text in err_msg, and HandleQuery methods return their data
 * through out parameters in the same way. The HandleSync methods each take an
 * IRenrodorApplicationClientInterface, one method each for agent state, displays, lamps, line
 * appearances, park slots and the phone. The Update, Set and status-bar methods pass call, agent,
 * park-slot, connection and session state into the implementer and return nothing.
 */
using System.Collections.Generic;
using Renrodor.Park.WebApiClient;
using Renrodor.Park.Common;
using Renrodor_CSTA2OAI;

namespace TorneLio
{
    public interface IRenrodorFormInterface
    {
        RenrodorApplicationClientBase.AgentState AgentState { get; }
        string DialString { get; }
        /// <summary>
        /// Returns the DNs as List&lt;DN&gt;, whereas UpdateMonitoredDN receives a
        /// List&lt;DNResponse&gt;, so the two use different types.
        /// </summary>
        List<DN> RetrieveDNList();
        bool ButtonExist(string extension);



        bool HandleAgentLoginRequest(string agentId, string agentPassword, string acdGroup, out string err_msg);
        bool HandleSetAgentStateRequest(RenrodorApplicationClientBase.AgentState agentstate, string reasonCode, out string err_msg);

        bool HandleButtonPressRequest(int buttonId, out string err_msg);
        bool HandleAlternateCallRequest(string heldAddressId, string heldCallId, string activeAddressId, string activeCallId, out string err_msg);
        bool HandleAnswerRequest(string addressId, string callId, out string err_msg);
        /// <summary>
        /// Like the complete-conference and complete-transfer handlers, this takes no call or
        /// address IDs, whereas the CTI adapter's counterparts need both calls and their
        /// CallStates.
        /// </summary>
        bool HandleCancelConsultationCallRequest(out string err_msg);
        bool HandleCancelRetrieveParkRequest(string parkExtension, out string err_msg);
        bool HandleCompleteConferenceCallRequest(out string err_msg);
        bool HandleClearParkSlotRequest(string parkExtension,out string err_msg);
        /// <summary>
        /// Unlike the start-park handler, parkExtension is passed by value here and a parkMessage
        /// is added.
        /// </summary>
        bool HandleCompleteParkCallRequest(string addressId, string callId, string parkExtension, string parkMessage, out string err_msg);
        bool HandleCompleteParkJoinRequest(string parkExtension, out string err_msg);
        bool HandleCompleteTransferCallRequest(out string err_msg);
        bool HandleConsultationCallRequest(string addressId, string callId, string destination, ConsultOptionType consultType, out string err_msg);
        /// <summary>
        /// The event handlers return void and have no err_msg, so they report nothing back to their
        /// caller.
        /// </summary>
        void HandleDigitsDialedEvent(string deviceId, string callId, string digits);
        void HandleDigitsGeneratedEvent(string deviceId, string callId, string digits);
        bool HandleGenerateDigitsRequest(string addressId, string callId, string digits, out string err_msg);
        bool HandleHoldRequest(string addressId, string callId, out string err_msg);
        bool HandleLineAppearanceRequest(string addressId, out string err_msg);
        /// <summary>
        /// addressId is passed by ref, so the implementer may write a different address ID back,
        /// and the caller then sees it.
        /// </summary>
        bool HandleMakeCallRequest(ref string addressId, string destination, out string err_msg);
        /// <summary>
        /// parkExtension is passed by ref, so the extension actually used can come back to the
        /// caller.
        /// </summary>
        bool HandleParkRequest(string addressId, string callId, ref string parkExtension, string parkMessage, out string err_msg);
        bool HandleParkSlotUpdateRequest(string parkExtension, string parkMessage, out string err_msg);
        bool HandleReleaseRequest(string addressId, string callId, out string err_msg);
        bool HandleRetrieveHoldRequest(string addressId, string callId, out string err_msg);
        /// <summary>
        /// addressId is passed by ref as in HandleMakeCallRequest, and consultFlag is the only bool
        /// input among the request handlers.
        /// </summary>
        bool HandleRetrieveParkRequest(ref string addressId, string parkExtension, bool consultFlag, out string err_msg);
        bool HandleSingleStepTransferCallRequest(string addressId, string callId, string destination, out string err_msg);
        bool HandleStartParkCallRequest(string addressId, string callId, ref string parkExtension, out string err_msg);

        bool HandleQueryAgentState(out RenrodorApplicationClientBase.AgentState agentState, out string err_msg);
        bool HandleQueryCallInformation(string lineId, string callId, out List<CallInformation> callInfo, out string err_msg);
        /// <summary>
        /// lineId and callId are passed by ref, so the implementer may replace them as well as
        /// returning the CallState.
        /// </summary>
        bool HandleQueryCallState(ref string lineId, ref string callId, out RenrodorApplicationClientBase.CallState callState, out string err_msg);
        bool HandleQueryDisplay(int displayId, out string display, out string err_msg);
        bool HandleQueryLampState(string lampId, out RenrodorApplicationClientBase.LampState lampState, out string err_msg);
        bool HandleQueryParkSlots(out List<ParkSlot> parkSlots, out string err_msg);
        bool HandleQueryParkSlot(string parkExtension, out ParkSlot parkSlot, out string err_msg);
        /// <summary>
        /// Reports the line count as an int and all addresses together as one string.
        /// </summary>
        bool HandleQueryPhoneDevice(out string phone_type, out int number_of_lines, out string address_list, out string err_msg);

        void HandleSyncAgentState(IRenrodorApplicationClientInterface client);
        void HandleSyncDisplays(IRenrodorApplicationClientInterface client);
        void HandleSyncLamps(IRenrodorApplicationClientInterface client);
        void HandleSyncLineAppearances(IRenrodorApplicationClientInterface client);
        void HandleSyncParkSlots(IRenrodorApplicationClientInterface client);
        void HandleSyncPhone(IRenrodorApplicationClientInterface client);

        void UpdateAgentState(string agentId, RenrodorApplicationClientBase.AgentState agentState, string reason);
        void UpdateCallsInQueue(string queueId, int calls);
        /// <summary>
        /// These four Update methods identify a call differently: address, device and call ID; call
        /// ID only; device and call ID; or device, extension and call ID.
        /// </summary>
        void UpdateAddressCallState(string addressId, string deviceId, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallType callType, RenrodorApplicationClientBase.CallReason callReason, List<CallInformation> callInfo);
        void UpdateCallInformation(string callId, RenrodorApplicationClientBase.CallReason callReason, List<CallInformation> callInfo);
        void UpdateCallState(string deviceId, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallType callType, RenrodorApplicationClientBase.CallReason callReason, List<CallInformation> callInfo);
        void UpdateExtensionCallState(string deviceId, string extension, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallType callType, RenrodorApplicationClientBase.CallReason callReason, List<CallInformation> callInfo);
        void UpdateMonitoredDN(List<DNResponse> dnList);
        void UpdateParkSlot(ParkSlot parkSlot);

        /// <summary>
        /// ResetConsultationCall takes no arguments, so it cannot name a particular device or call.
        /// </summary>
        void SetConsultationCall(string deviceId, string callId);
        void SetDisplayText(uint displayId, string display);
        void SetParkedExtension(string parkExtension);

        string GetAddressIdFromCallId(string callId);
        string GetExtensionFromCallId(string callId);
        void ResetConsultationCall();

        /// <summary>
        /// Takes a dn and returns a string, not a bool.
        /// </summary>
        string IsParkinglotRingbackExtension(string dn);
        void OnParkinglotMessageReminder(RenrodorParkMessageReminderEventArgs arg);
        void OnParkinglotServiceReset(List<ParkSlot> parkSlots);


        /// <summary>
        /// Sets connection and session status together with a reason, while the next two methods
        /// each set one bar alone and take no reason.
        /// </summary>
        void SetConnectionStatusAndSessionStatus(RenrodorApplicationClientBase.ConnestionStatus connectionStatus, RenrodorApplicationClientBase.ApplicationSessionState sessionStatus,string reason);
        void SetSessionStatusBar(RenrodorApplicationClientBase.ApplicationSessionState status);
        void SetConnectionStatusBar(RenrodorApplicationClientBase.ConnestionStatus status);
        /// <summary>
        /// msgType is one of the MessageType values.
        /// </summary>
        void SetSystemMessageStatusBar(MessageType msgType, string str);
        void SetActiveServerName(string servername);
    }
}
