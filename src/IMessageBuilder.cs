/*
 * Declares the contract that turns requests into message strings and reads incoming strings back.
 * DecodeMessageType returns a type name as a string, while DecodeMessage returns an untyped object
 * that callers must cast themselves. The builders cover the application session lifecycle, device
 * monitoring, terminal registration, agent login and state, call control, and system or
 * reason-code queries. Each builder returns its message as a string.
 */
using System.Collections.Generic;
using log4net;
using Renrodor_CSTA2OAI;
using Renrodor.Park.Common;
using System.Net.Sockets;
using System.Xml.Serialization;
using TorneLio.Properties;

namespace TorneLio
{
    public interface IMessageBuilder
    {
        object DecodeMessage(string message);
        string DecodeMessageType(string message);


        string BuildAgentLoginRequest(string deviceId, string agentId, string agentPassword, string acdGroup);
        string BuildSetAgentStateRequest(string deviceId, string agentId, RenrodorApplicationClientBase.AgentState agentState, string reasonCode);
        /// <summary>
        /// Start takes the session id, a duration, application credentials and a protocol name;
        /// reset takes only the session id and a new duration.
        /// </summary>
        string BuildStartAppSession(string sessionID, int duration, string applId, string user, string password, string ecmaProtocol); 
        string BuildStopAppSessionRequest(string sessionID, string reason);
        string BuildResetAppSessionRequest(string sessionID, int duration);
        string BuildStartMonitorRequest(string sessionID, string extension);
        string BuildStopMonitorRequest(string sessionID, string extension);
        /// <summary>
        /// Registers one terminal id against a list of DN entries in a single request.
        /// </summary>
        string BuildRegisterTerminalDN(string terminal_id, List<DN> dnList);




        /// <summary>
        /// Two-leg requests take the active call's id and device first and the held call's id and
        /// device second.
        /// </summary>
        string BuildAlternateCallRequest(string active_callid, string active_deviceid, string held_callid, string held_deviceid);
        string BuildAnswerCallRequest(string callid, string deviceid);
        string BuildConferenceCallRequest(string active_callid, string active_deviceid, string held_callid, string held_deviceid);
        string BuildConsultationCallRequest(string callid, string deviceid, string destination, ConsultOptionType consultType);
        string BuildGenerateDigitsRequest(string callid, string deviceid, string digits);
        string BuildHoldCallRequest(string callid, string deviceid);
        string BuildMakeCallRequest(string extension, string destination);
        string BuildParkCallRequest(string callid, string deviceid, string parkextension); 
        string BuildReconnectCallRequest(string active_callid, string active_deviceid, string held_callid, string held_deviceid);
        string BuildReleaseCallRequest(string callid, string deviceid);
        string BuildRetrieveCallRequest(string callid, string deviceid);
        string BuildSingleStepTransferCallRequest(string callid, string deviceid, string destination);
        string BuildTransferCallRequest(string active_callid, string active_deviceid, string held_callid, string held_deviceid);
        string BuildGetAgentStateRequest(string deviceId);
        string BuildQueryReasonCodes(ReasonCodeType reasonCodeType);
        string BuildSystemQuery();
    }
}
