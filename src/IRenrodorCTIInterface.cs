/*
 * Declares what a telephony adapter exposes: read-only link, session and connection state; Start,
 * Stop and a session-timer reset; agent login and state changes; call-control commands addressed
 * by call ID and device ID; parking and monitoring; and reason-code lists for each agent state.
 * Callers ask about feature support by name through SupportFunction, or by AgentState for ACD
 * actions and reason codes. Most commands return void, and only a few report a bool with an error
 * text.
 */
using Renrodor_CSTA2OAI;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TorneLio
{
    public interface IRenrodorCTIInterface
    {
        string AdapterName { get; }
        RenrodorApplicationClientBase.LinkState LinkState { get; }
        RenrodorApplicationClientBase.ApplicationSessionState ApplicationSessionStatus { get; }
        Renrodor.Connection.IRenrodorConnection Connection { get; }
        /// <summary>
        /// Read-write, unlike the other properties here, so a caller can store on the adapter the
        /// call ID of a single-step transfer to park; the next property holds its
        /// ParkingLotFunctionEnum mode alongside it.
        /// </summary>
        string SingleStepTransferParkCallId { get; set; }
        ParkingLotFunctionEnum SingleStepTransferParkMode { get; set; }
        string DefaultOriginatingExtension { get; }
        bool SupportOriginatingExtensionSelection { get; }

        bool Start();
        void SendResetApplicationSessionTimer();
        void Stop();
        /// <summary>
        /// Both checks take an AgentState, so support for ACD actions and reason codes is answered
        /// separately for each state.
        /// </summary>
        bool SupportACDFunction(RenrodorApplicationClientBase.AgentState agentState);
        bool SupportACDReasonCode(RenrodorApplicationClientBase.AgentState agentState);

        /// <summary>
        /// Takes an int button ID and reports failure text through err_msg, while PressButton takes
        /// a uint and returns nothing.
        /// </summary>
        bool HandleButtonPressRequest(int buttonId, out string err_msg);
        void PressButton(uint btnId);
        void AgentLogin(string deviceId, string agentId, string agentPassword, string acdGroup);
        void SetAgentState(string deviceId, string agentId, RenrodorApplicationClientBase.AgentState agentState, string reasonCode);
        void AlternateCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        void AnswerCall(string callID, string deviceID);
        void ConferenceCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        /// <summary>
        /// Needs both the original and the consult call, each as call ID, device ID and CallState.
        /// Along with CompleteTransferCall, it is one of the few call commands that return a bool
        /// and an error text; CancelConsultCall takes the same inputs but returns void.
        /// </summary>
        bool CompleteConferenceCall(string originalCallID, string originalCallDeviceID, RenrodorApplicationClientBase.CallState orignalCallState, string consultCallID, string consultCallDeviceID, RenrodorApplicationClientBase.CallState consultCallState, out string err_msg);
        void CompletePark(string callID, string deviceID, string parkExtension);
        void ConsultCall(string callID, string deviceID, string phoneNumber, Renrodor_CSTA2OAI.ConsultOptionType consultType);
        void CancelConsultCall(string originalCallID, string originalCallDeviceID, RenrodorApplicationClientBase.CallState orignalCallState, string consultCallID, string consultCallDeviceID, RenrodorApplicationClientBase.CallState consultCallState);
        bool CompleteTransferCall(string originalCallID, string originalCallDeviceID, RenrodorApplicationClientBase.CallState orignalCallState, string consultCallID, string consultCallDeviceID, RenrodorApplicationClientBase.CallState consultCallState, out string err_msg);
        void GenerateDigits(string callID, string deviceID, string digits);
        void HoldCall(string callID, string deviceID);
        void MakeCall(string originator, string destination);
        /// <summary>
        /// Cancelling takes only a call ID, while starting the transfer also needs the device, the
        /// park extension and a ParkingLotFunctionEnum value.
        /// </summary>
        void CancelSingleStepTransferToParkExtension(string callID);
        void SingleStepTransferToParkExtension(string callID, string deviceID, string parkExtension, ParkingLotFunctionEnum parkFunc);
        void CompleteSingleStepTransferToParkExtension(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        void ParkCall(string callID, string deviceID, string parkExtension);
        void ReconnectCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        void Release(string callID, string deviceID);
        void Retrieve(string callID, string deviceID);
        void SingleStepTransferCall(string callID, string deviceID, string destination);
        void StartPark(string callID, string deviceID, string parkExtension);
        void TransferCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID);
        void StartMonitor(string extension);
        void StopMonitor(string extension);
        bool SystemQuery();
        /// <summary>
        /// Separate lists for the logoff, not-ready and work states.
        /// </summary>
        List<ReasonCode> LogoffReasonCodes { get; }
        List<ReasonCode> NotReadyReasonCodes { get; }
        List<ReasonCode> WorkReasonCodes { get; }
        bool SupportFunction(string fname);
    }
}
