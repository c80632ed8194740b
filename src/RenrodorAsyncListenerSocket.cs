/*
 * Accepts TCP connections on a configured port and keeps one static list of connected clients,
 * each wrapped in a message protocol chosen from configuration. It then sends telephony, lamp,
 * park and status events to every client in that list. StartListener must run first: it binds,
 * listens and issues the first BeginAccept. OnConnectRequest then handles each connection on a
 * thread-pool thread, prunes the list, adds and starts the new client, and calls BeginAccept
 * again. The Send methods loop over a locked snapshot of the list; argument checks throw to the
 * caller, but failures while sending are only logged. SendError also drops consecutive repeats of
 * the same message using two static fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Configuration;
using System.Reflection;

using Renrodor.Park.Common;
using log4net;
using System.Diagnostics.CodeAnalysis;


namespace TorneLio
{
    /// <summary>
    /// Every member is static, so the listener callback, the client list and the error-repeat state
    /// are shared across the whole process rather than per instance.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RenrodorAsyncListenerSocket
    {
        /// <summary>
        /// Logger named after this class; every exception this class catches ends up here and
        /// nowhere else.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Buffer size handed to each new RenrodorApplicationTcpClient in OnConnectRequest, the
        /// same value for every connection.
        /// </summary>
        private const int BufferSize_ = 1024;

        /// <summary>
        /// Shared by the accept callback, which runs on a thread-pool thread, and by the Send
        /// methods. Changes lock the list itself, and broadcasts iterate over a locked copy.
        /// </summary>
        private static List<IRenrodorApplicationClientInterface> clients__ = new List<IRenrodorApplicationClientInterface>();

        /// <summary>
        /// Text of the last error SendError sent to clients; a following call with an equal string
        /// is counted and dropped instead of sent. ClearLastErrorMessage resets it to empty.
        /// </summary>
        private static string lastErrorMessage__ = string.Empty;

        /// <summary>
        /// Counts consecutive dropped repeats of lastErrorMessage__; when it reaches 60 SendError
        /// clears both fields, so the next repeat goes out again. Sending a different message does
        /// not reset it.
        /// </summary>
        private static int lastErrorMessageCount__  = 0;

        /// <summary>
        /// Accept callback for BeginAccept, with the listening socket as AsyncState. It completes
        /// the accept, builds a client with a configured protocol, removes stale entries, adds and
        /// starts the client, and then calls BeginAccept again, on success and on failure, so the
        /// next connection is served.
        /// </summary>
        public static void OnConnectRequest(IAsyncResult ar)
        {
            Socket socket = (Socket)ar.AsyncState;
            // Declared outside the try so the catch can close the accepted socket and drop the
            // half-built client.
            Socket client = null;
            RenrodorApplicationTcpClient c = null;
            // Set only after WaitForMessage returns; the catch uses it to decide who owns the
            // socket and whether cleanup is needed.
            bool clientStarted = false;
            try
            {
                log.Debug("OnConnectRequest()");

                // If EndAccept throws, client stays null and the catch only calls BeginAccept
                // again.
                client = socket.EndAccept(ar);

                IRenrodorApplicationMessageProtocol messageProtocol = null;

                string rawProtocol = System.Configuration.ConfigurationManager.AppSettings["ClientMessageProtocol"];
                if (string.IsNullOrEmpty(rawProtocol))
                {
                    rawProtocol = "CTI";
                }

                // Trimming and upper-casing make the match case-insensitive; for example ' gen
                // application ' becomes 'GEN APPLICATION' and selects the Gen protocol.
                string protocol = rawProtocol.Trim().ToUpper();
                log.Debug(string.Format("OnConnectRequest: ClientMessageProtocol='{0}'", protocol));

                if ((protocol == "GEN") || (protocol == "GEN APPLICATION"))
                {
                    messageProtocol = new CRenrodorGenMessageProtocol();
                }
                else if ((protocol == "CTI") || (protocol == "CTI SERVICE"))
                {
                    messageProtocol = new RenrodorCTIServiceMessageProtocol();
                }
                else
                {
                    // Any other value, such as a misspelt name, falls back to CTI instead of
                    // failing the connection; only the Debug line above shows what was read.
                    messageProtocol = new RenrodorCTIServiceMessageProtocol();
                }

                log.Debug(string.Format("OnConnectRequest: create new client '{0}'", client.LocalEndPoint.ToString()));
                // Each connection gets its own protocol instance, so protocol state is never
                // shared between clients.
                c = new RenrodorApplicationTcpClient(client, messageProtocol, BufferSize_);
                
                // The lock covers only the if statement that follows, that is the pruning loop and
                // the matching-entry removal. AddClient takes the lock again later, so pruning and
                // adding are two separate critical sections.
                lock (clients__)
                if (clients__.Count > 0){
                    log.Debug(string.Format("OnConnectRequest: number of clients connected = {0}", clients__.Count.ToString()));
                    bool cleared = false;
                    // Find returns the first Deleted entry on each pass, so the loop runs once per
                    // deleted client plus a final pass that finds none. With [A, B deleted, C
                    // deleted] it removes B, then C, then stops.
                    while (!cleared)
                    {
                        IRenrodorApplicationClientInterface deleteClient = clients__.Find(delegate(IRenrodorApplicationClientInterface x)
                        {
                            
                            return x.Deleted;
                        });
                      
                        if (deleteClient != null)
                        {
                            log.Debug(string.Format("OnConnectRequest: remove client[{0}].name='{1}' (marked deleted) from the list",
                                                deleteClient.Id, deleteClient.Name));
                            clients__.Remove(deleteClient);
                        }
                        else
                        {
                            cleared = true;
                        }
                    }

                    // Matches an entry whose Id equals the new socket's local endpoint text; only
                    // the first match is removed. The new client is not in the list yet, so it
                    // cannot match itself.
                    IRenrodorApplicationClientInterface duplicateClient = clients__.Find(delegate(IRenrodorApplicationClientInterface x)
                    {
                        return (x.Id == c.ClientSocket.LocalEndPoint.ToString());
                    });
                    if (duplicateClient != null)
                    {
                        log.Debug(string.Format("OnConnectRequest: remove client[{0}].name='{1}' from the list", 
                                                duplicateClient.Id, duplicateClient.Name));
                        clients__.Remove(duplicateClient);
                    }
                }
                
                log.Debug(string.Format("OnConnectRequest: added client[{0}] to the list", c.ClientSocket.LocalEndPoint.ToString()));
                // Added before WaitForMessage, so the client is already in the list when it starts
                // receiving.
                RenrodorAsyncListenerSocket.AddClient(c);

                // Starts the client's message handling. If this throws, clientStarted stays false
                // and the catch removes the client and closes its socket.
                c.WaitForMessage();
                clientStarted = true;
                
                log.Debug("OnConnectRequest: wait for client to connect...");
                // Accepting resumes here, after the new client is set up. If any step above
                // throws, the catch below logs it, closes a client that was not started, and
                // issues BeginAccept again.
                socket.BeginAccept(new AsyncCallback(OnConnectRequest), socket);
            }
            catch (Exception e)
            {
                log.Error(string.Format("OnConnectRequest: {0} = {1}", 
                                        e.GetType().ToString(), e.Message));
                // Once started, the client keeps its socket and list entry. Before that, this
                // callback still owns the socket and must close it.
                if (!clientStarted)
                {
                    // c is non-null only if construction succeeded; List.Remove returns false
                    // without error if the client was never added.
                    if (c != null) { RemoveClientFromList(c); }
                    if (client != null) { client.Close(); }
                }
                // Calls BeginAccept again after a failure. If the listening socket itself is
                // closed, this throws too and is only logged, so no further connections are
                // accepted.
                try
                {
                    socket.BeginAccept(new AsyncCallback(OnConnectRequest), socket);
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("OnConnectRequest: {0} = {1}",
                                            ex.GetType().ToString(), ex.Message));
                }
            }
        }

        /// <summary>
        /// Appends under the list lock without any duplicate or Deleted check; the pruning in
        /// OnConnectRequest happens before this call, not inside it.
        /// </summary>
        public static void AddClient(IRenrodorApplicationClientInterface client)
        {
            lock (clients__) { clients__.Add(client); }
        }

        /// <summary>
        /// Copies the list under the lock so each client's send runs without the lock held, and
        /// accepts and removals are not held up by a broadcast.
        /// </summary>
        private static List<IRenrodorApplicationClientInterface> ClientsSnapshot()
        {
            lock (clients__)
            {
                return new List<IRenrodorApplicationClientInterface>(clients__);
            }
        }

        /// <summary>
        /// Reads ListenerPort, binds an IPv4 TCP socket on all interfaces, listens with a backlog
        /// of 10 and issues the first BeginAccept. Any failure, such as a non-numeric port or a
        /// port already in use, is logged, and the method returns with no listener; nothing reaches
        /// the caller.
        /// </summary>
        public static void StartListener()
        {
            try 
            {
                log.Debug("StartListener()");

                string rawport = System.Configuration.ConfigurationManager.AppSettings["ListenerPort"];
                if (string.IsNullOrEmpty(rawport))
                {
                    rawport = "973";
                }
                // Convert.ToInt32 throws on text such as 'abc', which the catch below logs. A
                // value of 0 is mapped to 973, so 0 never asks the system to assign a port.
                int port = System.Convert.ToInt32(rawport);
                if ( port == 0 )
                {
                    port = 973;
                }

                log.Debug(string.Format("StartListener: listener port = {0}", port.ToString()));

                // IPAddress.Any together with InterNetwork accepts IPv4 connections on every local
                // interface.
                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, port);

                Socket socket = new Socket(AddressFamily.InterNetwork, 
                                           SocketType.Stream,
                                           ProtocolType.Tcp);
                if (socket == null)
                {
                    log.Error("StartListener: ERROR - Unable to create listener socket");
                    throw new Exception("StartListener: Unable to create listener socket");
                }

                socket.Bind(ipEndPoint);
                // Up to 10 pending connections can queue while OnConnectRequest is busy.
                socket.Listen(10);

                log.Debug("StartListener: wait for client connection...");
                // The listening socket is kept only as the AsyncState of this and later
                // BeginAccept calls. No field stores it, so nothing in this class can close the
                // listener.
                socket.BeginAccept(new AsyncCallback(OnConnectRequest), socket);
            }
            catch (Exception e)
            {
                log.Error(string.Format("StartListener: {0} = {1}", 
                                        e.GetType().ToString(), e.Message));
            }            
        }

        /// <summary>
        /// Empties the list without closing or notifying the clients; their sockets stay with the
        /// client objects.
        /// </summary>
        public static void ClearAllClients()
        {
            try
            {
                lock (clients__) { clients__.Clear(); }
            }
            catch (Exception e)
            {
                log.Error(string.Format("ClearAllClients: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }            
        }

        /// <summary>
        /// List.Remove drops the first entry equal to client by default equality and does nothing
        /// if none matches. A null client throws at client.Id in the Debug line, and that exception
        /// is caught and logged.
        /// </summary>
        public static void RemoveClientFromList(IRenrodorApplicationClientInterface client)
        {
            try
            {
                log.Debug(string.Format("RemoveClientFromList({0})", client.Id));
                lock (clients__) { clients__.Remove(client); }
            }
            catch (Exception e)
            {
                log.Error(string.Format("RemoveClientFromList: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }            
        }

        /// <summary>
        /// Sends the agent state to every client in the snapshot. There is no argument check.
        /// </summary>
        public static void SendAgentState(RenrodorApplicationClientBase.AgentState agentState)
        {
            try
            {
                log.Debug(string.Format("SendAgentState({0})", agentState.ToString()));

                // Each broadcast below follows the same pattern: one exception from any client
                // ends the loop, so later clients miss that event, and the error is only logged.
                // The loop runs over a copy, so changes to the list during it do not affect it.
                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendAgentState: send agent state to client[{0}].name='{1}' agentState={2}",
                                                client.Id, client.Name, agentState.ToString()));
                    client.SendAgentState(agentState);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendAgentState: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }            
        }

        /// <summary>
        /// A null or empty lamp number throws ArgumentNullException to the caller before the try,
        /// unlike send failures, which are only logged.
        /// </summary>
        public static void SendLampState(string lampNo,
                                         RenrodorApplicationClientBase.LampState lampState)
        {
            if (String.IsNullOrEmpty(lampNo))
            {
                throw new ArgumentNullException("lamp id");
            }

            try
            {
                log.Debug(string.Format("SendLampState(lampNo={0},state={1})", lampNo, lampState.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendLampState: send lamp state to client[{0}].name='{1}' lamp[{2}={3}",
                                                client.Id, client.Name, lampNo, lampState.ToString()));
                    client.SendLampState(lampNo, lampState);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendLampState: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// All three checks run before the try, so their exceptions reach the caller: an empty
        /// address or call id, and a null or empty callInfo list. The same list instance is passed
        /// to every client.
        /// </summary>
        public static void SendCallInformation(string addressId, string callId, List<CallInformation> callInfo)
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new ArgumentNullException("address id");
            }

            if (string.IsNullOrEmpty(callId))
            {
                throw new ArgumentNullException("call id");
            }

            if (callInfo == null || callInfo.Count == 0)
            {
                throw new ArgumentNullException("call information list");
            }

            try
            {
                // List<T>.ToString() yields only the type name, so this log line does not show the
                // list entries.
                log.Debug(string.Format("SendCallInformation(lineId={0},callId={1},callInfo={2})",
                                            addressId, callId, callInfo.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendCallInformation: send call information event to client[{0}].name='{1}' call[address={2},call={3}]",
                                    client.Id, client.Name, addressId, callId));

                    client.SendCallInformation(addressId, callId, callInfo);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendCallInformation: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// The null check logs an error before throwing; a valid parkSlot object is passed to each
        /// client unchanged.
        /// </summary>
        public static void SendParkSlotEvent(ParkSlot parkSlot)
        {
            if (parkSlot == null)
            {
                log.Error("SendParkSlotEvent: invalid park slot");
                throw new ArgumentNullException("park slot");
            }

            try
            {
                log.Debug(string.Format("SendParkSlotEvent(parkAddress={0},state={1})",
                            parkSlot.ParkAddress, parkSlot.State.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format(
                        "SendParkSlotEvent: send parkslot event to client[{0}].name='{1}' parkslot[address={2}].state={3}",
                                            client.Id, client.Name, parkSlot.ParkAddress, parkSlot.State.ToString()));

                    client.SendParkSlotEvent(parkSlot);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendParkSlotEvent: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Checks address and call id like SendCallInformation; the reason alone is forwarded, with
        /// no call state.
        /// </summary>
        public static void SendCallReason(string addressId, string callId, 
                                          RenrodorApplicationClientBase.CallReason callReason)
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new ArgumentNullException("address id");
            }

            if (string.IsNullOrEmpty(callId))
            {
                throw new ArgumentNullException("call id");
            }

            try
            {
                log.Debug(string.Format("SendCallReason(lineId={0},callId={1},reason={2})",
                                        addressId, callId, callReason.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendCallReason: send call reason event to client[{0}].name='{1}' call[address={2},call={3}].reason={4}",
                                            client.Id, client.Name, addressId, callId, callReason.ToString()));

                    client.SendCallReason(addressId, callId, callReason);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendCallReason: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Same id checks as SendCallReason; state and reason go to each client together in one
        /// call.
        /// </summary>
        public static void SendCallState(string addressId, string callId,
                                         RenrodorApplicationClientBase.CallState callState,
                                         RenrodorApplicationClientBase.CallReason callReason)
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new ArgumentNullException("address id");
            }

            if (string.IsNullOrEmpty(callId))
            {
                throw new ArgumentNullException("call id");
            }

            try
            {
                
                log.Debug(string.Format("SendCallState(lineId={0},callId={1},state={2},reason={3})",
                                        addressId, callId, callState.ToString(), callReason.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendCallState: send call state event to client[{0}].name='{1}' call[address={2},call={3}].state={4} and reason={5}",
                                            client.Id, client.Name, addressId, callId, callState.ToString(), callReason.ToString()));

                    client.SendCallState(addressId, callId, callState, callReason);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendCallState: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Unlike SendCallInformation, callInfo is not checked. A null list throws
        /// NullReferenceException in the Debug line inside the try, so it is logged and no client
        /// is sent anything; an empty list is passed on.
        /// </summary>
        public static void SendCallStateAndCallInformation(string addressId, string callId,
                                         RenrodorApplicationClientBase.CallState callState,
                                         RenrodorApplicationClientBase.CallReason callReason,
                                         List<CallInformation> callInfo)
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new ArgumentNullException("address id");
            }

            if (string.IsNullOrEmpty(callId))
            {
                throw new ArgumentNullException("call id");
            }

            try
            {

                log.Debug(string.Format("SendCallStateAndCallInformation(lineId={0},callId={1},callState={2},callReason={3},callInfo={4})",
                                        addressId, callId, callState.ToString(), callReason.ToString(), callInfo.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendCallStateAndCallInformation: send call state and call information events to client[{0}].name='{1}' call[address={2},call={3}].state={4} and callReason={5}",
                                            client.Id, client.Name, addressId, callId, callState.ToString(), callReason.ToString()));

                    client.SendCallStateAndCallInformation(addressId, callId, callState, callReason, callInfo);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendCallStateAndCallInformation: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// No checks: a null or empty queueId, or any calls value including a negative one, is
        /// forwarded unchanged.
        /// </summary>
        public static void SendCallsInQueue(string queueId,
                                            int calls)
        {
            try
            {
                log.Debug(string.Format("SendCallsInQueue(queueId='{0}',calls={1})",
                                          queueId, calls.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendCallsInQueue: send calls in queue event to client[{0}].name='{1}' queue['{2}'].calls={3}",
                                            client.Id, client.Name, queueId, calls.ToString()));

                    client.SendCallsInQueue(queueId, calls);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendCallsInQueue: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// display is forwarded as given, including null or empty.
        /// </summary>
        public static void SendDisplay(UInt32 displayId,
                                       string display)
        {
            try
            {
                log.Debug(string.Format("SendDisplay(displayId={0},display='{1}')",
                                        displayId.ToString(), display));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendDisplay: send display event to client[{0}].name='{1}' display[{2}]={3}",
                                            client.Id, client.Name, displayId.ToString(), display));

                    client.SendDisplay(displayId, display);
                }
             }
            catch (Exception e)
            {
                log.Error(string.Format("SendDisplay: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Resets the repeat filter, so the next SendError call sends its message even if it equals
        /// the last one.
        /// </summary>
        public static void ClearLastErrorMessage()
        {
            lastErrorMessage__ = string.Empty;
            lastErrorMessageCount__ = 0;
        }

        /// <summary>
        /// A null or empty message returns without sending or logging. messageType is not checked
        /// and may be null.
        /// </summary>
        public static void SendParkinglotMessage(string messageType,
                                                 string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message)) { return; }

                log.Debug(string.Format("SendParkinglotMessage('{0}')", message));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendParkinglotMessage: send park reminder event to client[{0}].name='{1}' messageType='{2}' message='{3}'",
                                            client.Id, client.Name, messageType, message));

                    client.SendParkinglotMessage(messageType, message);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendParkinglotMessage: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        public static void SendError(string error_message)
        {
            try
            {
                if (string.IsNullOrEmpty(error_message)) { return; }

                log.Debug(string.Format("SendError('{0}')", error_message));

                // Example: 'X' is sent and remembered. The next 59 'X' calls raise the count to 59
                // and are dropped. The 60th raises it to 60, clears both fields and is dropped
                // too. The 61st is sent again.
                if (error_message.Equals(lastErrorMessage__))
                {
                    lastErrorMessageCount__++;
                    log.Debug(string.Format("SendError: current error message is the same as the last error message sent to the client; counts={0}", 
                        lastErrorMessageCount__.ToString()));
                    if (lastErrorMessageCount__ >= 60)
                    {
                        ClearLastErrorMessage();
                    }
                    return;
                }

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendError: send error event to client[{0}].name='{1}' error='{2}'",
                                            client.Id, client.Name, error_message));

                    client.SendError(error_message);
                    // Stored inside the loop, so with no clients the message is not remembered and
                    // an identical next call is not treated as a repeat. If a client throws, the
                    // message is remembered only if an earlier client in the snapshot received it.
                    lastErrorMessage__ = error_message;

                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendError: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// A null or empty message returns silently; anything else goes to every client.
        /// </summary>
        public static void SendNotification(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message)) { return; }

                log.Debug(string.Format("SendNotification('{0}')", message));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendNotification: send notification event to client[{0}].name='{1}' notification='{2}'",
                                            client.Id, client.Name, message));

                    client.SendNotification(message);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendNotification: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// info is not checked and may be null or empty when forwarded.
        /// </summary>
        public static void SendLinkState(RenrodorApplicationClientBase.LinkState status,
                                         string info)
        {
            try
            {
                log.Debug(string.Format("SendLinkState(state={0},info='{1}')", status.ToString(), info));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendLinkState: send link state event to client[{0}].name='{1}' status={2} info='{3}'",
                                            client.Id, client.Name, status.ToString(), info));

                    client.SendLinkState(status, info);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendLinkState: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// parkExtension is not checked and is forwarded as given.
        /// </summary>
        public static void SendParkInformation(string parkExtension, RenrodorApplicationClientBase.ParkState parkStatus)
        {
            try
            {
                log.Debug(string.Format("SendParkInformation(parkExtension='{0}',parkStatus={1})",
                                        parkExtension, parkStatus.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendParkInformation: send park information event to client[{0}].name='{1}' park[{2}].status={3}",
                                            client.Id, client.Name, parkExtension, parkStatus.ToString()));

                    client.SendParkInformation(parkExtension, parkStatus);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendParkInformation: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// The SCA value goes to every client unchanged, with no range check.
        /// </summary>
        public static void SendSCA(int sca)
        {
            try
            {
                log.Debug(string.Format("SendSCA({0})", sca));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendSCA: send SCA event to client[{0}].name='{1}' SCA={2}",
                                            client.Id, client.Name, sca.ToString()));

                    client.SendSCA(sca);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendSCA: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// An empty server name returns silently instead of throwing, unlike the id checks in the
        /// call-related methods.
        /// </summary>
        public static void SendServerStatus(string serverName, RenrodorApplicationClientBase.ServerStatus status)
        {
            try
            {
                if (string.IsNullOrEmpty(serverName)) { return; }

                log.Debug(string.Format("SendServerStatus(serverName='{0}',status={1})", serverName, status.ToString()));

                foreach (IRenrodorApplicationClientInterface client in ClientsSnapshot())
                {
                    log.Debug(string.Format("SendServerStatus: send server status event to client[{0}].name='{1}' server['{2}'].status={3}",
                                            client.Id, client.Name, serverName, status.ToString()));

                    client.SendServerStatus(serverName, status);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendServerStatus: {0} = {1}",
                                        e.GetType().ToString(), e.Message));
            }
        }
    }
}
