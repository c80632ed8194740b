/*
 * Declares the message format for one application client. Get...Message methods turn agent, call,
 * lamp, link, park, queue, display, error and server data into strings, and FormatMessage takes
 * and returns a string. Add, remove and membership calls manage monitored event names.
 * ParseRequest handles an incoming request on behalf of a given client.
 */
using System.Collections.Generic;
using log4net;
using Renrodor.Park.Common;

namespace TorneLio
{
    public interface IRenrodorApplicationMessageProtocol
    {
        string FormatMessage(string message);
        string GetAgentStateMessage(RenrodorApplicationClientBase.AgentState agentState);
        string GetCallStateMessage(string addressId, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallReason callReason);
        string GetCallReasonMessage(string addressId, string callId, RenrodorApplicationClientBase.CallReason callReason);
        string GetCallInformationMessage(string addressId, string callId, System.Collections.Generic.List<CallInformation> callInfo);
        string GetCallStateAndCallInformationMessage(string addressId, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallReason callReason, System.Collections.Generic.List<CallInformation> callInfo);
        string GetCallsInQueueMessage(string queueId, int calls);
        string GetDisplayMessage(uint displayId, string display);
        string GetErrorMessage(string message);
        string GetParkinglotMessage(string messageType, string message);
        string GetLampStateMessage(string lampNo, RenrodorApplicationClientBase.LampState lampState);
        string GetLinkStateMessage(RenrodorApplicationClientBase.LinkState status, string info);
        string GetNotificationMessage(string message);
        string GetParkSlotMessage(ParkSlot parkSlot);
        string GetParkInformationMessage(string parkExtension, RenrodorApplicationClientBase.ParkState parkStatus);
        string GetSCAMessage(int sca);
        string GetServerStatusMessage(string serverName, RenrodorApplicationClientBase.ServerStatus status);
        /// <summary>
        /// Membership check that pairs with AddEventToMonitor and RemoveEventToMonitor below.
        /// </summary>
        bool IsEventMonitor(string str);
        void AddEventToMonitor(string str);
        void RemoveEventToMonitor(string str);
        /// <summary>
        /// ParseRequest returns nothing, so any reply has to reach the requester through side
        /// effects, such as the client passed in.
        /// </summary>
        void ParseRequest(IRenrodorApplicationClientInterface client, string msg);
    }
}
