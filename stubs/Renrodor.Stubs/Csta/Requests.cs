// Stand-in for the maker's CSTA message library (outside code that can't be had): the requests the client sends.

using System.Collections.Generic;

namespace Renrodor_CSTA2OAI
{
    // Session and monitoring

    public class StartApplicationSession
    {
        public ApplicationSpecificInfo ApplicationSpecificInfo { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public RequestedProtocolVersions RequestedProtocolVersions { get; set; }
        public SAS_Extensions Extensions { get; set; }
        public int RequestedSessionDuration { get; set; }
    }

    public class ResetApplicationSessionTimer
    {
        public string SessionID { get; set; }
        public int RequestedSessionDuration { get; set; }
    }

    public class StopApplicationSession
    {
        public string SessionID { get; set; }
        public SessionEndReason SessionEndReason { get; set; }
    }

    public class MonitorStart
    {
        public MonitorObject MonitorObject { get; set; }
        public MS_Extensions Extensions { get; set; }
    }

    public class MonitorStop
    {
        public string MonitorCrossRefID { get; set; }
        public MS_Extensions Extensions { get; set; }
    }

    public class RegisterTerminalDN
    {
        public string TerminalId { get; set; }
        public List<DN> MonitorDNList { get; set; }
    }

    public class SystemQuery
    {
    }

    // Agent

    public class SetAgentState
    {
        public string Device { get; set; }
        public string AgentID { get; set; }
        public AgentState RequestedAgentState { get; set; }
        public string Password { get; set; }
        public string Group { get; set; }
        public string ReasonCode { get; set; }
    }

    public class GetAgentState
    {
        public string Device { get; set; }
    }

    public class QueryReasonCode
    {
        public ReasonCodeType ReasonType { get; set; }
    }

    // Call control

    public class MakeCall
    {
        public DeviceObject CallingDevice { get; set; }
        public DeviceObject CalledDirectoryNumber { get; set; }
    }

    public class AnswerCall
    {
        public ConnectionID CallToBeAnswered { get; set; }
    }

    public class HoldCall
    {
        public ConnectionID CallToBeHeld { get; set; }
    }

    public class RetrieveCall
    {
        public ConnectionID CallToBeRetrieved { get; set; }
    }

    public class ClearConnection
    {
        public ConnectionID ConnectionToBeCleared { get; set; }
    }

    public class AlternateCall
    {
        public ConnectionID ActiveCall { get; set; }
        public ConnectionID HeldCall { get; set; }
    }

    public class ReconnectCall
    {
        public ConnectionID ActiveCall { get; set; }
        public ConnectionID HeldCall { get; set; }
    }

    public class TransferCall
    {
        public ConnectionID ActiveCall { get; set; }
        public ConnectionID HeldCall { get; set; }
    }

    public class ConferenceCall
    {
        public ConnectionID ActiveCall { get; set; }
        public ConnectionID HeldCall { get; set; }
    }

    public class ConsultationCall
    {
        public ConnectionID ExistingCall { get; set; }
        public DeviceObject ConsultedDevice { get; set; }
        public ConsultOptionType ConsultOptions { get; set; }
    }

    public class SingleStepTransferCall
    {
        public ConnectionID ActiveCall { get; set; }
        public DeviceObject TransferredTo { get; set; }
    }

    public class ParkCall
    {
        public ConnectionID Parking { get; set; }
        public string ParkTo { get; set; }
    }

    public class GenerateDigits
    {
        public ConnectionID ConnectionToSendDigits { get; set; }
        public string CharactersToSend { get; set; }
        public DigitMode DigitMode { get; set; }
    }
}
