/*
 * Declares the per-client side of the application channel: identity and bookkeeping properties, a
 * replaceable message protocol, monitor-event handlers, and Send methods that push agent, call,
 * lamp, link, park, queue, display and server updates. Apart from SendString, every Send method
 * takes the same arguments as a matching Get...Message method on
 * IRenrodorApplicationMessageProtocol.
 */
#region using directives
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using log4net;

using Renrodor.Park.Common;
#endregion

namespace TorneLio
{
    public interface IRenrodorApplicationClientInterface
    {
        bool Deleted { get; set; }
        string Id { get; set; }
        string Machine { get; set; }
        string Name { get; set; }
        bool Owner { get; set; }
        string User { get; set; }

        /// <summary>
        /// The protocol has a setter, so the message format for this client can be replaced after
        /// the client exists; the protocol's ParseRequest takes the client back as its first
        /// argument.
        /// </summary>
        IRenrodorApplicationMessageProtocol ClientProtocol { get; set; }

        void HandleDisableMonitorEvent(string events);
        void HandleMonitorEvent(string events);


        void SendAgentState(RenrodorApplicationClientBase.AgentState agentState);
        void SendCallInformation(string addressId, string callId, List<CallInformation> callInfo);
        void SendCallState(string addressId, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallReason  callReason);
        void SendCallReason(string addressId, string callId, RenrodorApplicationClientBase.CallReason callReason);
        void SendCallsInQueue(string queueId, int calls);
        /// <summary>
        /// Combines a call state change and its call information in one Send, alongside the
        /// separate SendCallState and SendCallInformation.
        /// </summary>
        void SendCallStateAndCallInformation(string addressId, string callId, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallReason callReason, List<CallInformation> callInfo);
        void SendDisplay(uint displayId, string display);
        void SendError(string msg);
        void SendParkinglotMessage(string msgType, string msg);

        void SendLampState(string lampNo, RenrodorApplicationClientBase.LampState lampState);
        void SendLinkState(RenrodorApplicationClientBase.LinkState status, string info);
        void SendNotification(string msg);
        void SendParkSlotEvent(ParkSlot parkSlot);
        void SendParkInformation(string parkExtension, RenrodorApplicationClientBase.ParkState parkStatus);
        void SendServerStatus(string serverName, RenrodorApplicationClientBase.ServerStatus status);
        void SendSCA(int sca);
        void SendString(string msg);
    }
}
