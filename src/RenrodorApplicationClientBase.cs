/*
 * Holds a client's identity and flags, and turns telephony events (calls, lamps, agents, park
 * slots, link and server status and others) into outgoing text through the ClientProtocol it is
 * given. Each Send method takes the same path: it throws if ClientProtocol is unset, checks and
 * logs its input, and asks ClientProtocol whether the matching event name is monitored. If it is,
 * the method builds the text with the matching Get...Message call and passes any non-empty result
 * to sendMessage. HandleMonitorEvent and HandleDisableMonitorEvent edit that monitored set, so
 * ClientProtocol is the state every method shares and must be assigned before any of them is
 * called.
 */
using System;
using System.Collections.Generic;
using Renrodor.Park.Common;

namespace TorneLio
{
	/// <summary>
	/// Base client whose sendMessage only records the last text sent; delivery belongs to an
	/// override of sendMessage.
	/// </summary>
	public class RenrodorApplicationClientBase : IRenrodorApplicationClientInterface
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// New clients start neither owned nor deleted; Id, Name, Machine, User and ClientProtocol
		/// stay null until assigned.
		/// </summary>
		public RenrodorApplicationClientBase()
		{
			Deleted = false;
			Owner = false;
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public enum ServerStatus
		{
			active,
			standby
		}

		public enum CallType
		{
			normal,
			consult,
			origin
		}

		public bool Owner { get; set; }

		public bool Deleted { get; set; }

		public enum MessageProtocol 
		{ 
			genProtocol, 
			ctiServiceProtocol,		   
			unknown 
		}

		public enum LinkState 
		{ 
			unknown, 
			up, 
			down 
		}

		public enum ApplicationSessionState
		{
			unknown,
			starting,
			registering, 
			established, 
			outofservice, 
			failed, 
			stopping, 
			stop, 
			recovering, 
			unsupported
		}

		public enum ConnestionStatus
		{
			connected,
			disconnected,
			reconnecting,
			unsupported
		}

		public enum LampState
		{
			off,
			steady,
			wink,
			flash,
			flutter,
			broken_flutter,
			inverted_flash,
			inverted_wink,
			unknown,
			unsupported
		}

		/// <summary>
		/// Passed with a CallReason to the protocol; the debug line in SendCallState prints the
		/// member name, e.g. "callState=ringback".
		/// </summary>
		public enum CallState
		{
			idle,
			connected,
			hold,
			ring,
			soft_hold,
			busy,
			dialtone,
			dialing,
			proceeding,
			ringback,
			conferenced,
			error,
			bridged,
			queued,
			unknown,
			unsupported
		}

		public enum CallReason
		{
			normal,
			reminder,
			forward,
			fwd_busy,
			fwd_noanswer,
			fwd_dnd,
			direct,
			redirect,
			transfered,
			unpark,
			none
		}

		/// <summary>
		/// Only used by SendParkInformation, which hands it to the protocol.
		/// </summary>
		public enum ParkState { hold, idle }

		public enum AgentState
		{
			login,
			logout,
			aftercall,
			ready,
			notready,
			auxwork,
			busy,
			unknown,
			unsupported
		}

		public string Machine { get; set; }

		public string User { get; set; }

		public void HandleDisableMonitorEvent(string events)
		{
			// Checked before the empty-input shortcut, so an unset protocol throws even when
			// events is null or empty.
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			if (string.IsNullOrEmpty(events))
				return;

			// A single '+' anywhere makes '+' the only separator; otherwise commas split. So
			// "display, lamp state" yields DISPLAY and LAMP STATE, while "A+B,C" yields A and
			// "B,C" as one name.
			char separater;
			if (events.IndexOf('+') >= 0)
				separater = '+';
			else
				separater = ',';
			
			string[] eventToMonitor = events.Split(separater);
			if (eventToMonitor != null && eventToMonitor.Length > 0)
			{
				foreach (var item in eventToMonitor)
				{
					// Trimming and upper-casing make " Display " and "DISPLAY" the same name,
					// matching the upper-case names the Send methods query; empty pieces, as from
					// "A,,B" or a trailing comma, are skipped.
					string event2monitor = item.Trim().ToUpper();
					if (!string.IsNullOrEmpty(event2monitor))
					{
						log.Debug(string.Format("HandleDisableMonitorEvent: remove event '{0}' from monitor event list",
							event2monitor));

						ClientProtocol.RemoveEventToMonitor(event2monitor);
					}
				}
			}
		}

		/// <summary>
		/// Parses exactly as HandleDisableMonitorEvent but adds each name, e.g. "call state+call
		/// information" adds CALL STATE and CALL INFORMATION as two names.
		/// </summary>
		public void HandleMonitorEvent(string events)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			if (string.IsNullOrEmpty(events))
				return;

			char separater;
			if (events.IndexOf('+') >= 0)
				separater = '+';
			else
				separater = ',';

			string[] eventToMonitor = events.Split(separater);
			if (eventToMonitor != null && eventToMonitor.Length > 0)
			{
				foreach (var item in eventToMonitor)
				{
					string event2monitor = item.Trim().ToUpper();
					if (!string.IsNullOrEmpty(event2monitor))
					{
						log.Debug(string.Format("HandleMonitorEvent: add event '{0}' to monitor event list",
							event2monitor));
						ClientProtocol.AddEventToMonitor(event2monitor);
					}
				}
			}
		}

		public void SendParkSlotEvent(ParkSlot parkSlot)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			// Must precede the log call, which reads ParkAddress and State from parkSlot.
			if (parkSlot == null)
				throw new ArgumentNullException("parkslot");

			log.Debug(string.Format("SendParkSlotEvent(extension={0}, state={1})",
				parkSlot.ParkAddress, parkSlot.State.ToString()));

			// Any one of these five spellings being monitored is enough to send the park slot
			// message.
			if (ClientProtocol.IsEventMonitor("PARKSLOTS") ||
				ClientProtocol.IsEventMonitor("PARK SLOTS") ||
				ClientProtocol.IsEventMonitor("PARKSLOT") ||
				ClientProtocol.IsEventMonitor("PARK SLOT") ||
				ClientProtocol.IsEventMonitor("PARKINGLOT"))
			{
				var stringMessage = ClientProtocol.GetParkSlotMessage(parkSlot);
				// A null or empty message from the protocol means nothing is sent, the same rule
				// every Send method applies.
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendAgentState(RenrodorApplicationClientBase.AgentState agentState)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendAgentState(agentState={0})", agentState.ToString()));

			if (ClientProtocol.IsEventMonitor("AGENT STATE"))
			{
				var stringMessage = ClientProtocol.GetAgentStateMessage(agentState);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);

			}
		}

		public void SendCallInformation(string addressId, string callId, List<CallInformation> callInfo)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			// An empty or null list returns before logging and before the monitor check, so
			// nothing is sent.
			if (callInfo == null || callInfo.Count == 0)
				return;

			log.Debug(string.Format("SendCallInformation(addressId={0}, callId={1})", addressId, callId));

			// Counts from 1, so the log reads callinfo[1], callinfo[2] and so on.
			int i = 1;
			foreach (var ci in callInfo)
			{
				log.Debug(string.Format("SendCallInformation: callinfo[{0}] = name='{1}' value='{2}'",
					i.ToString(), ci.Name, ci.Value));
				i++;
			}

			if (ClientProtocol.IsEventMonitor("CALL INFORMATION"))
			{
				var stringMessage = ClientProtocol.GetCallInformationMessage(addressId, callId, callInfo);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendCallReason(string addressId, string callId, CallReason callReason)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendCallReason(addressId={0}, callId={1}, callReason={2})",
				addressId, callId, callReason.ToString()));

			if (ClientProtocol.IsEventMonitor("CALL REASON"))
			{
				var stringMessage = ClientProtocol.GetCallReasonMessage(addressId, callId, callReason);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendCallState(string addressId, string callId, CallState callState, CallReason callReason)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format
				("SendCallState(addressId={0}, callId={1},callState={2},callReason={3})",
				addressId, callId, callState.ToString(), callReason.ToString()));

			if (ClientProtocol.IsEventMonitor("CALL STATE"))
			{
				var stringMessage = ClientProtocol.GetCallStateMessage(addressId, callId, callState, callReason);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendCallStateAndCallInformation(string addressId, string callId,
			CallState callState, CallReason callReason, List<CallInformation> callInfo)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format(
				"SendCallStateAndCallInformation(address={0}, call={1}, callState={2}, callReason={3})",
				addressId, callId, callState.ToString(), callReason.ToString()));

			// Queries the single combined name "CALL STATE+CALL INFORMATION"; callInfo goes to the
			// protocol without the null or empty check SendCallInformation makes.
			if (ClientProtocol.IsEventMonitor("CALL STATE+CALL INFORMATION"))
			{
				var stringMessage = ClientProtocol.GetCallStateAndCallInformationMessage(addressId,
					callId, callState, callReason, callInfo);

				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendCallsInQueue(string queueId, int calls)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendCallsInQueue(queueId='{0}', calls={1})", queueId, calls.ToString()));

			// Queue counts are gated by the ACD INFORMATION event name.
			if (ClientProtocol.IsEventMonitor("ACD INFORMATION"))
			{
				var stringMessage = ClientProtocol.GetCallsInQueueMessage(queueId, calls);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendDisplay(UInt32 displayId, string display)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendDisplay(displayId={0}, display='{1}')", displayId.ToString(), display));

			if (ClientProtocol.IsEventMonitor("DISPLAY"))
			{
				var stringMessage = ClientProtocol.GetDisplayMessage(displayId, display);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		/// <summary>
		/// msg is not checked, so a null or empty error text still reaches GetErrorMessage.
		/// </summary>
		public void SendError(string msg)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendError('{0}')", msg));

			if (ClientProtocol.IsEventMonitor("ERROR"))
			{
				var stringMessage = ClientProtocol.GetErrorMessage(msg);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendParkinglotMessage(string msgType, string msg)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			// Whitespace-only text is rejected here, unlike SendError and SendNotification, which
			// accept any text.
			if (string.IsNullOrWhiteSpace(msg))
				throw new ArgumentNullException("message");

			log.Debug(string.Format("SendError('{0}')", msg));

			// Gated by PARK REMINDER; msgType is passed to the protocol without checks.
			if (ClientProtocol.IsEventMonitor("PARK REMINDER"))
			{
				var stringMessage = ClientProtocol.GetParkinglotMessage(msgType, msg);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}


		public void SendLampState(string lampNo, LampState lampState)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			// An empty lamp number throws, while lampState needs no check as an enum value.
			if (string.IsNullOrEmpty(lampNo))
				throw new ArgumentNullException("lamp id");

			log.Debug(string.Format("SendLampState(lampNo={0}, lampState={1})", lampNo, lampState.ToString()));

			if (ClientProtocol.IsEventMonitor("LAMP STATE"))
			{
				var stringMessage = ClientProtocol.GetLampStateMessage(lampNo, lampState);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendLinkState(LinkState status, string info)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendLinkState(status={0}, info='{1}')", status.ToString(), info));

			if (ClientProtocol.IsEventMonitor("LINK STATE"))
			{
				var stringMessage = ClientProtocol.GetLinkStateMessage(status, info);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendNotification(string msg)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendNotification('{0}')", msg));

			if (ClientProtocol.IsEventMonitor("NOTIFICATION"))
			{
				var stringMessage = ClientProtocol.GetNotificationMessage(msg);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendServerStatus(string serverName, ServerStatus status)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			// The server name is required; an empty one throws before anything is logged.
			if (string.IsNullOrEmpty(serverName))
				throw new ArgumentNullException("server name");

			log.Debug(string.Format("SendServerStatus(serverName='{0}',status={1})", serverName, status.ToString()));

			if (ClientProtocol.IsEventMonitor("SERVER STATUS"))
			{
				var stringMessage = ClientProtocol.GetServerStatusMessage(serverName, status);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendParkInformation(string parkExtension, ParkState parkStatus)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			// The park extension is required; an empty one throws before anything is logged.
			if (string.IsNullOrEmpty(parkExtension))
				throw new ArgumentNullException("park extension");

			log.Debug(string.Format("SendParkInformation(parkExtension='{0}',status={1})",
				parkExtension, parkStatus.ToString()));

			if (ClientProtocol.IsEventMonitor("PARK INFORMATION"))
			{
				var stringMessage = ClientProtocol.GetParkInformationMessage(parkExtension, parkStatus);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		public void SendSCA(int sca)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");

			log.Debug(string.Format("SendSCA({0})", sca.ToString()));

			if (ClientProtocol.IsEventMonitor("SCA"))
			{
				var stringMessage = ClientProtocol.GetSCAMessage(sca);
				if (!string.IsNullOrEmpty(stringMessage))
					sendMessage(stringMessage);
			}
		}

		/// <summary>
		/// Skips the monitor check, so any non-empty text is formatted by the protocol and sent
		/// regardless of which events are monitored.
		/// </summary>
		public void SendString(string msg)
		{
			if (ClientProtocol == null)
				throw new NullReferenceException("invalid message application protocol");
					
			if (string.IsNullOrEmpty(msg))
				throw new ArgumentNullException("string");

			var stringMessage = ClientProtocol.FormatMessage(msg);
			if (!string.IsNullOrEmpty(stringMessage))
				sendMessage(stringMessage);
		}

		/// <summary>
		/// Every Handle and Send method throws NullReferenceException while this is null.
		/// </summary>
		public IRenrodorApplicationMessageProtocol ClientProtocol { get; set; }

		/// <summary>
		/// Set only by sendMessage in this class; the protected setter lets derived classes update
		/// it too.
		/// </summary>
		public string LastMessageSent { get; protected set; }

		/// <summary>
		/// Internal virtual, so only code in the same assembly can override it; the base version
		/// records the text and sends nothing.
		/// </summary>
		internal virtual void sendMessage(string str)
		{
			// The Send methods already drop empty messages, so this only throws for direct
			// callers.
			if (string.IsNullOrEmpty(str))
				throw new ArgumentNullException("message");

			LastMessageSent = str;
		}
	}
}
