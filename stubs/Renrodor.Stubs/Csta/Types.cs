// Stand-in for the maker's CSTA message library (outside code that can't be had): the building blocks the messages are made of.

using System.Collections.Generic;
using System.Xml.Serialization;

namespace Renrodor_CSTA2OAI
{
    /// <summary>A connection: the call and the device on it.</summary>
    public class ConnectionID
    {
        public string CallID { get; set; }
        public string DeviceID { get; set; }
    }

    /// <summary>A device or dialled number in a request.</summary>
    public class DeviceObject
    {
        public string Value { get; set; }
    }

    /// <summary>A device in an event: "id;name;display" (generic, NEC) or "N&lt;ext/dev&gt;..." (Unify).</summary>
    public class DeviceIdentifier
    {
        public string Identifier { get; set; }
    }

    /// <summary>The last redirection of a call, as carried by the call events.</summary>
    public class RedirectionDevice
    {
        public RedirectionDeviceIDType RedirectionType { get; set; }
        public string NumberDialed { get; set; }
    }

    /// <summary>The connections that a transfer or conference replaced.</summary>
    public class ConnectionList
    {
        [XmlElement("ConnectionListItem")]
        public List<ConnectionListItem> ConnectionListItem { get; set; }
    }

    public class ConnectionListItem
    {
        public ConnectionID OldConnection { get; set; }
        public ConnectionID NewConnection { get; set; }
    }

    /// <summary>A line appearance to monitor (RegisterTerminalDN).</summary>
    public class DN
    {
        public int AddressId { get; set; }
        public string Extension { get; set; }
        public DNType Type { get; set; }
    }

    /// <summary>The outcome for one DN of RegisterTerminalDN: status "SUCCESS", "SUCCESSFUL" or empty means monitored.</summary>
    public class DNResponse
    {
        public string Extension { get; set; }
        public string status { get; set; }
    }

    public class ReasonCode
    {
        public int Code { get; set; }
        public string Info { get; set; }
    }

    public class ReasonCodeList
    {
        [XmlElement("ReasonCode")]
        public List<ReasonCode> ReasonCodeItems { get; set; }
    }

    public class AgentStateEntry
    {
        public string AgentID { get; set; }
        public AgentInfo AgentInfo { get; set; }
    }

    public class AgentInfo
    {
        public AgentInfoItem AgentInfoItem { get; set; }
    }

    public class AgentInfoItem
    {
        public AgentState AgentState { get; set; }
    }

    /// <summary>Error of a negative application-session response.</summary>
    public class SessionErrorCode
    {
        public SessionErrorCodes definedError { get; set; }

        public override string ToString()
        {
            return definedError.ToString();
        }
    }

    public class ApplicationSpecificInfo
    {
        public string SessionID { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool Native { get; set; }
    }

    public class ApplicationInfo
    {
        public string ApplicationID { get; set; }
    }

    public class RequestedProtocolVersions
    {
        public string ProtocolVersion { get; set; }
    }

    /// <summary>StartApplicationSession private extension.</summary>
    public class SAS_Extensions
    {
        public int Scx_requestedHBT { get; set; }
    }

    public class SessionEndReason
    {
        public string DefinedEndReason { get; set; }
    }

    public class MonitorObject
    {
        public DeviceObject DeviceObject { get; set; }
    }

    /// <summary>MonitorStart / MonitorStop private extension: the session the monitor belongs to.</summary>
    public class MS_Extensions
    {
        public PrivateData PrivateData { get; set; }
    }

    public class PrivateData
    {
        public PrivateData_private PrivateData_private { get; set; }
    }

    public class PrivateData_private
    {
        public string Scx_sessionID { get; set; }
    }
}
