// Stand-in for the maker's CSTA message library (outside code that can't be had): the enums of the messages.
// Several enums hold more than one spelling of a value, because each PBX adapter tests its own.

namespace Renrodor_CSTA2OAI
{
    /// <summary>Requested agent state (upper case, SetAgentState) and reported agent state (GetAgentStateResponse).</summary>
    public enum AgentState
    {
        LOGIN,
        READY,
        NOT_READY,
        LOGOUT,
        WORK_NOT_READY,
        WORK_READY,
        BUSY,
        busy,
        ready,
        notready,
        afterCall,
        auxWork,
        login,
        logout,
        unknown
    }

    /// <summary>Local connection state: generic and Unify 4K, Unify, and NEC spellings.</summary>
    public enum ConnectionState
    {
        Null,
        Alerting,
        Queued,
        Initiated,
        Connected,
        Held,
        null_,
        alerting,
        queued,
        initiated,
        connected,
        held,
        aOfferedCall,
        aRemoteOffer,
        aCallInitiated,
        aRemoteCallOut
    }

    /// <summary>Event cause: generic, Unify and NEC spellings.</summary>
    public enum EventCause
    {
        TransferEvent,
        ConsultationCall,
        Busy,
        consult,
        transferred,
        destBusy,
        temporarilyHeld,
        etConsultCall
    }

    public enum RedirectionDeviceIDType
    {
        RedirectionServiceInitiation,
        redirect,
        unknown
    }

    public enum ConsultOptionType
    {
        Consultation,
        Park,
        ParkForMyExtension,
        Conference,
        Transfer,
        ConferenceOnly,
        conferenceCall,
        transferCall
    }

    public enum ReasonCodeType
    {
        logoff,
        notready,
        work
    }

    public enum DigitMode
    {
        DTMF
    }

    public enum DNType
    {
        UNKNOWN,
        ACD,
        Private,
        Bridge
    }

    public enum NotificationMessageTypeEnum
    {
        error,
        notify,
        warn
    }

    /// <summary>Only active_ is tested; any other value means standby.</summary>
    public enum ServerStatusEnum
    {
        active_,
        standby_
    }

    public enum OperationErrors
    {
        generic,
        invalidparametervalue,
        invalidcalledlocation,
        invalidcallinglocation,
        invaliddestination,
        destinationincompatible,
        objectincompatible,
        unsupportedfeature,
        unsupportedmediatype,
        unsupportedoption
    }

    /// <summary>The misspellings are the ones the client tests for.</summary>
    public enum SystemResourceAvailabilityErrors
    {
        generic,
        busy,
        deviceout,
        outofserivce,
        outofserivce1,
        timesyncronization,
        vadnotfound
    }

    public enum StateIncompatibilityErrors
    {
        objectstate
    }

    public enum SessionErrorCodes
    {
        sessionidunknownExpired
    }
}
