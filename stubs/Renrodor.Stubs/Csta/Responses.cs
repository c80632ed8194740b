// Stand-in for the maker's CSTA message library (outside code that can't be had): the responses and the error reply.

using System.Collections.Generic;

namespace Renrodor_CSTA2OAI
{
    // Session and monitoring

    public class StartApplicationSessionPosResponse
    {
        public string SessionID { get; set; }
    }

    public class StartApplicationSessionNegResponse
    {
        public SessionErrorCode ErrorCode { get; set; }
    }

    public class ResetApplicationSessionTimerPosResponse
    {
    }

    public class ResetApplicationSessionTimerNegResponse
    {
        public SessionErrorCode ErrorCode { get; set; }
    }

    public class StopApplicationSessionPosResponse
    {
    }

    public class StopApplicationSessionNegResponse
    {
        public SessionErrorCode ErrorCode { get; set; }
    }

    public class MonitorStartResponse
    {
        public string MonitorCrossRefID { get; set; }
        public string Response { get; set; }
    }

    public class MonitorStopResponse
    {
        public string Response { get; set; }
    }

    public class RegisterTerminalDNResponse
    {
        public List<DNResponse> MonitoredDNList { get; set; }
    }

    public class SystemQueryResponse
    {
        public string PBXType { get; set; }
        public string PBXIPAddress { get; set; }
    }

    // Agent

    public class SetAgentStateResponse
    {
    }

    public class GetAgentStateResponse
    {
        public List<AgentStateEntry> agentStateList { get; set; }
    }

    public class QueryReasonCodeResponse
    {
        public ReasonCodeType ReasonType { get; set; }
        public ReasonCodeList ReasonCodes { get; set; }
    }

    // Call control

    public class MakeCallResponse
    {
        public ConnectionID CallingDevice { get; set; }
    }

    public class AnswerCallResponse
    {
    }

    public class HoldCallResponse
    {
    }

    public class RetrieveCallResponse
    {
    }

    /// <summary>Other name of RetrieveCallResponse; the client handles both alike.</summary>
    public class RetrievedCallResponse : RetrieveCallResponse
    {
    }

    public class ClearConnectionResponse
    {
    }

    public class ClearCallResponse
    {
    }

    public class AlternateCallResponse
    {
    }

    public class ReconnectCallResponse
    {
    }

    public class TransferCallResponse
    {
        public ConnectionID TransferredCall { get; set; }
    }

    public class ConferenceCallResponse
    {
        public ConnectionID ConferenceCall { get; set; }
    }

    public class ConsultationCallResponse
    {
        public ConnectionID InitiatedCall { get; set; }
    }

    public class SingleStepTransferCallResponse
    {
        public ConnectionID TransferredCall { get; set; }
    }

    public class ParkCallResponse
    {
        public ConnectionID ParkedTo { get; set; }
    }

    public class GenerateDigitsResponse
    {
    }

    public class DeflectCallResponse
    {
    }

    public class DialDigitsResponse
    {
    }

    public class ButtonPressResponse
    {
    }

    /// <summary>
    /// Error reply to any request. Each category is optional; an absent one is null and is left out of the XML.
    /// </summary>
    public class CSTAErrorCode
    {
        public OperationErrors? Operation { get; set; }
        public SystemResourceAvailabilityErrors? SystemResourceAvailibility { get; set; }
        public StateIncompatibilityErrors? StateIncompatibility { get; set; }
        public string PrivateErrorCode { get; set; }

        public bool ShouldSerializeOperation() { return Operation.HasValue; }
        public bool ShouldSerializeSystemResourceAvailibility() { return SystemResourceAvailibility.HasValue; }
        public bool ShouldSerializeStateIncompatibility() { return StateIncompatibility.HasValue; }
    }
}
