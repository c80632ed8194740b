// Stand-in for the maker's CSTA message library (outside code that can't be had): the events the server sends.
// Cause is optional (null when absent and then left out of the XML); LocalConnectionInfo always has a value.

namespace Renrodor_CSTA2OAI
{
    // Call events

    public class ServiceInitiatedEvent
    {
        public ConnectionID InitiatedConnection { get; set; }
        public DeviceIdentifier InitiatedDevice { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class OriginatedEvent
    {
        public ConnectionID OriginatedConnection { get; set; }
        public DeviceIdentifier CallingDevice { get; set; }
        public DeviceIdentifier OriginatingDevice { get; set; }
        public DeviceIdentifier CalledDevice { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class DeliveredEvent
    {
        public ConnectionID Connection { get; set; }
        public DeviceIdentifier AlertingDevice { get; set; }
        public DeviceIdentifier CallingDevice { get; set; }
        public DeviceIdentifier CalledDevice { get; set; }
        public RedirectionDevice LastRedirectionDevice { get; set; }
        public string ANI { get; set; }
        public string DNIS { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class OfferedEvent
    {
        public ConnectionID OfferedConnection { get; set; }
        public DeviceIdentifier OfferedDevice { get; set; }
        public DeviceIdentifier CallingDevice { get; set; }
        public DeviceIdentifier CalledDevice { get; set; }
        public RedirectionDevice LastRedirectionDevice { get; set; }
        public string ANI { get; set; }
        public string DNIS { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class EstablishedEvent
    {
        public ConnectionID EstablishedConnection { get; set; }
        public DeviceIdentifier AnsweringDevice { get; set; }
        public DeviceIdentifier CallingDevice { get; set; }
        public DeviceIdentifier CalledDevice { get; set; }
        public RedirectionDevice LastRedirectionDevice { get; set; }
        public string ANI { get; set; }
        public string DNIS { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class FailedEvent
    {
        public ConnectionID FailedConnection { get; set; }
        public DeviceIdentifier FailingDevice { get; set; }
        public DeviceIdentifier CallingDevice { get; set; }
        public DeviceIdentifier CalledDevice { get; set; }
        public RedirectionDevice LastRedirectionDevice { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class HeldEvent
    {
        public ConnectionID HeldConnection { get; set; }
        public DeviceIdentifier HoldingDevice { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class RetrievedEvent
    {
        public ConnectionID RetrievedConnection { get; set; }
        public DeviceIdentifier RetrievingDevice { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
    }

    public class ConnectionClearedEvent
    {
        public ConnectionID DroppedConnection { get; set; }
        public DeviceIdentifier ReleasingDevice { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
    }

    public class CallClearedEvent
    {
        public ConnectionID ClearedCall { get; set; }
    }

    public class TransferredEvent
    {
        public ConnectionID PrimaryOldCall { get; set; }
        public ConnectionID SecondaryOldCall { get; set; }
        public ConnectionList TransferredConnections { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
    }

    /// <summary>Same as TransferredEvent under the other spelling; the client handles each by its own name.</summary>
    public class TransferedEvent
    {
        public ConnectionID PrimaryOldCall { get; set; }
        public ConnectionID SecondaryOldCall { get; set; }
        public ConnectionList TransferredConnections { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
    }

    public class ConferencedEvent
    {
        public ConnectionID PrimaryOldCall { get; set; }
        public ConnectionID SecondaryOldCall { get; set; }
        public DeviceIdentifier AddedParty { get; set; }
        public DeviceIdentifier ConferencingDevice { get; set; }
        public ConnectionList ConferenceConnections { get; set; }
    }

    public class BridgedEvent
    {
        public ConnectionID BridgedConnection { get; set; }
        public DeviceIdentifier BridgedAppearance { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
    }

    public class CallInformationEvent
    {
        public ConnectionID Connection { get; set; }
        public DeviceIdentifier CallingDevice { get; set; }
        public DeviceIdentifier CalledDevice { get; set; }
        public RedirectionDevice LastRedirectionDevice { get; set; }
        public string ANI { get; set; }
        public string DNIS { get; set; }
        public ConnectionState LocalConnectionInfo { get; set; }
    }

    public class DigitsDialedEvent
    {
        public ConnectionID DialingConnection { get; set; }
        public string DialingSequence { get; set; }
    }

    public class DigitsGeneratedEvent
    {
        public ConnectionID Connection { get; set; }
        public string DigitGeneratedList { get; set; }
    }

    // Device and system events

    /// <summary>Device "9999" stands for the whole PBX link.</summary>
    public class OutOfServiceEvent
    {
        public DeviceIdentifier Device { get; set; }
        public EventCause? Cause { get; set; }

        public bool ShouldSerializeCause() { return Cause.HasValue; }
    }

    public class BackInServiceEvent
    {
        public DeviceIdentifier Device { get; set; }
    }

    public class ServerStatusEvent
    {
        public string ServerName { get; set; }
        public ServerStatusEnum LocalServerStatus { get; set; }
    }

    public class NotificationMessageEvent
    {
        public string Message { get; set; }
        public NotificationMessageTypeEnum MessageType { get; set; }
    }

    public class ACDCallsInQueueEvent
    {
        public string QueueID { get; set; }
        public int CallsInQueue { get; set; }
    }

    // Agent events

    public class AgentLoggedOnEvent
    {
        public string AgentID { get; set; }
    }

    public class AgentLoggedOffEvent
    {
        public string AgentID { get; set; }
        public string Reason { get; set; }
    }

    public class AgentReadyEvent
    {
        public string AgentID { get; set; }
    }

    public class AgentNotReadyEvent
    {
        public string AgentID { get; set; }
        public string Reason { get; set; }
    }

    public class AgentBusyEvent
    {
        public string AgentID { get; set; }
        public string Reason { get; set; }
    }

    public class AgentWorkEvent
    {
        public string AgentID { get; set; }
        public string Reason { get; set; }
    }

    public class AgentWorkingAfterCallEvent
    {
        public string AgentID { get; set; }
        public string Reason { get; set; }
    }
}
