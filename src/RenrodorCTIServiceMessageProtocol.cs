/*
 * Implements the text protocol between a CTI server and its application clients: it builds framed
 * EVENT messages for state changes, reassembles incoming frames that start with STX (0x02) and end
 * with ETX (0x03), and answers QUERY and REQUEST messages. Incoming text enters through
 * ParseRequest, which buffers partial frames and hands each complete frame to parseMessage.
 * parseMessage splits the frame on FS (0x1C) and dispatches on its first field to login, logout,
 * monitor, query or request handling. Query and request handlers take arguments from fixed field
 * positions and call the shared RenrodorGlobalData.form__ or cti_interface__ objects. They turn
 * the boolean result and info text into QUERY RESPONSE or REQUEST RESPONSE strings that are sent
 * back through the client. The per-instance state is the partial-frame buffer and the list of
 * event names the client monitors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using static TorneLio.RenrodorApplicationClientBase;

using Renrodor.Park.Common;

using Renrodor_CSTA2OAI;
using AgentState = TorneLio.RenrodorApplicationClientBase.AgentState;

namespace TorneLio
{
    /// <summary>
    /// The receive buffer and the monitored-event list are instance fields, so every caller that
    /// uses one instance shares them; the Get...Message builders read neither and only format
    /// strings.
    /// </summary>
    public class RenrodorCTIServiceMessageProtocol : IRenrodorApplicationMessageProtocol
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // Logger instance
        /// <summary>
        /// Holds text received but not yet consumed by ParseRequest. A frame whose ETX has not
        /// arrived stays here until a later call appends the rest. It starts as null, and appending
        /// to null gives just the appended text.
        /// </summary>
        private string buffer__ = null;

        /// <summary>
        /// Each member name, upper-cased, is sent as the status field of a query reply (SUCCESS or
        /// FAILED), so renaming a member changes the text on the wire.
        /// </summary>
        public enum QueryStatus
        {
            success = 0,
            failed = 1
        }

        /// <summary>
        /// Each member name, upper-cased, is sent as the status field of a request reply, so the
        /// names are part of the protocol text, exactly as in QueryStatus.
        /// </summary>
        public enum RequestStatus
        {
            success = 0,
            failed = 1
        }

        /// <summary>
        /// Holds the event names this client asked to monitor, each stored in the spelling it had
        /// when first added. Lookups compare upper-cased copies, so the entries are unique
        /// regardless of case. An ANY or ALL entry makes IsEventMonitor accept every event.
        /// </summary>
        private List<string> events__ = new List<string>();

        /// <summary>
        /// Exposes the raw text not yet consumed, which is null until the first ParseRequest call
        /// appends to it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public string InputBuffer
        {
            get
            {
                return buffer__;
            }
        }

        /// <summary>
        /// Counts the distinct monitored event names, with an ANY or ALL entry counting as one.
        /// </summary>
        public int MonitorEventSize
        {
            get
            {
                return events__.Count;
            }
        }

        #region Protocol Event Functions (Server to Client)

        /// <summary>
        /// Builds an AGENT STATE event. For three states the wire token differs from the enum name:
        /// aftercall becomes ACW, auxwork becomes WORK and notready becomes NOT-READY. That is why
        /// each state is mapped explicitly instead of upper-casing its name. Example:
        /// AgentState.notready yields STX EVENT FS AGENT STATE FS NOT-READY ETX.
        /// </summary>
        public string GetAgentStateMessage(AgentState agentState)  // Return string containing message for Agent State
        {
            string state = string.Empty;

            switch (agentState)
            {
                case AgentState.aftercall:
                    state = "ACW";
                    break;
                case AgentState.auxwork:
                    state = "WORK";
                    break;
                case AgentState.busy:
                    state = "BUSY";
                    break;
                case AgentState.login:
                    state = "LOGIN";
                    break;
                case AgentState.logout:
                    state = "LOGOUT";
                    break;
                case AgentState.notready:
                    state = "NOT-READY";
                    break;
                case AgentState.ready:
                    state = "READY";
                    break;
                case AgentState.unknown:
                    state = "UNKNOWN";
                    break;
                // Reached for any AgentState value without a case above, including an integer cast
                // to the enum. The error is logged and the exception goes to the caller instead of
                // an event being produced.
                default:
                    log.Error(string.Format("GetAgentStateMessage: invalid agent state {0}", agentState.ToString()));
                    throw new System.NotSupportedException(string.Format("RenrodorCTIServiceMessageProtocol.GetAgentStateMessage: invalid agent state ({0})", agentState.ToString()));
            }
            // Every event has the same shape: STX, the word EVENT, FS, the event name, FS, then
            // the payload fields separated by FS, and finally ETX.
            return "\x2" + "EVENT" + "\x1C" + "AGENT STATE" + "\x1C" + state + "\x3";
        }

        /// <summary>
        /// Wraps free-form error text in an ERROR event. The text becomes one payload field, so an
        /// FS inside it would look like extra fields to the reader.
        /// </summary>
        public string GetErrorMessage(string error_message) // Return string containing message for an error
        {
            // Empty text is rejected instead of producing an event with a blank payload.
            if (string.IsNullOrEmpty(error_message))
            {
                throw new System.ArgumentNullException("error message");
            }
            return "\x2" + "EVENT" + "\x1C" + "ERROR" + "\x1C" + error_message + "\x3";
        }


        /// <summary>
        /// Builds a PARK REMINDER event. Without a message type the payload is only the message;
        /// with a type, the type comes first as its own field. Example: type REMINDER and message
        /// Call waiting give STX EVENT FS PARK REMINDER FS REMINDER FS Call waiting ETX.
        /// </summary>
        public string GetParkinglotMessage(string messageType, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new System.ArgumentNullException("message");
            }

            string parkMessage = string.Empty;
            // Whitespace-only types count as absent here. The message check above rejects only
            // null or empty, so a message made of spaces is still sent.
            if (string.IsNullOrWhiteSpace(messageType))
            {
                parkMessage = "\x2" + "EVENT" + "\x1C" + "PARK REMINDER" + "\x1C" + message + "\x3";
            }
            else
            {
                parkMessage = "\x2" + "EVENT" + "\x1C" + "PARK REMINDER" + "\x1C" + messageType + "\x1C" + message + "\x3";
            }

            return parkMessage;
        }

        /// <summary>
        /// Builds a LAMP STATE event, with the lamp id and the state as its two payload fields.
        /// </summary>
        public string GetLampStateMessage(string lampNo, LampState lampState)  // Return string containing message for Lamp State
        {
            if (string.IsNullOrEmpty(lampNo))
            {
                throw new System.ArgumentNullException("lamp id");
            }

            string state = string.Empty;

            // States whose enum names are single words are upper-cased directly. The three names
            // containing an underscore are spelled with a hyphen instead, because ToUpper keeps
            // the underscore: inverted_wink would become INVERTED_WINK, not INVERTED-WINK.
            switch (lampState)
            {
                case LampState.off:
                case LampState.steady:
                case LampState.wink:
                case LampState.flash:
                case LampState.flutter:
                case LampState.unknown:
                    state = lampState.ToString().ToUpper();
                    break;
                case LampState.inverted_wink:
                    state = "INVERTED-WINK";
                    break;
                case LampState.inverted_flash:
                    state = "INVERTED-FLASH";
                    break;
                case LampState.broken_flutter:
                    state = "BROKEN-FLUTTER";
                    break;
                // Any other LampState value, including an out-of-range integer cast to the enum,
                // is logged and raised as NotSupportedException.
                default:
                    log.Error(string.Format("GetLampStateMessage: invalid lamp state {0}", lampState.ToString()));
                    throw new System.NotSupportedException(string.Format("RenrodorCTIServiceMessageProtocol.GetLampStateMessage: invalid lamp state ({0})", lampState.ToString()));
            }
            return "\x2" + "EVENT" + "\x1C" + "LAMP STATE" + "\x1C" + lampNo + "\x1C" + state + "\x3";
        }

        /// <summary>
        /// Builds a LINK STATE event from the upper-cased LinkState name. Info is optional and adds
        /// a third field only when it is non-empty. Neither argument is checked.
        /// </summary>
        public string GetLinkStateMessage(LinkState status, string info)
        {
            string linkState = string.Empty;

            if (string.IsNullOrEmpty(info))
            {
                linkState = "\x2" + "EVENT" + "\x1C" + "LINK STATE" + "\x1C" + status.ToString().ToUpper() + "\x3";
            }
            else
            {
                linkState = "\x2" + "EVENT" + "\x1C" + "LINK STATE" + "\x1C" + status.ToString().ToUpper() + "\x1C" + info + "\x3";
            }
            return linkState;
        }

        /// <summary>
        /// Empty notification text throws instead of producing an event with a blank payload.
        /// </summary>
        public string GetNotificationMessage(string message) // Return string containing message for a notification
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new System.ArgumentNullException("notification message");
            }
            return "\x2" + "EVENT" + "\x1C" + "NOTIFICATION" + "\x1C" + message + "\x3";
        }

        /// <summary>
        /// Turns a park slot into key=value pairs separated by RS (0x1E), so several slots can
        /// later be joined with FS without mixing the two levels. ParkAddress, PickAddress and
        /// State are always present. RingbackAddress is added when non-empty, and DateTime and
        /// Message only for a slot that is not empty and only when they have text. Both the
        /// PARKSLOT event and the park slot queries use this method.
        /// </summary>
        public string ConvertParkSlotToString(ParkSlot parkSlot)
        {
            string parkMessage = string.Empty;
            string parkDateTime = string.Empty;
            DateTime? dateTime;

            if (parkSlot == null)
            {
                log.Error("ConvertParkSlotToString: invalid park slot");
                throw new System.ArgumentNullException("park slot");
            }

            log.Debug(string.Format("ConvertParkSlotToString(parkAddress={0},pickAddress={1},state={2},ringbackAddress={3})", parkSlot.ParkAddress, parkSlot.PickAddress, parkSlot.State.ToString(), parkSlot.RingbackAddress));

            // Only an occupied slot gets a timestamp. ParkTime is preferred, and the slot's
            // Updated time is used when ParkTime is null or DateTime.MinValue.
            if (parkSlot.State != Renrodor.Park.Common.ParkStates.ParkSlotState.empty)
            {
                if ((parkSlot.ParkTime != null) && (!parkSlot.ParkTime.Equals(DateTime.MinValue)))
                {
                    dateTime = parkSlot.ParkTime;
                }
                else
                {
                    dateTime = parkSlot.Updated;
                }

                // A MinValue timestamp means no time is known, so the DateTime pair is left out of
                // the result.
                if (!dateTime.Equals(DateTime.MinValue))
                {
                    // ToLocalTime treats a value whose Kind is not Local as UTC, so the stored
                    // times are taken to be UTC; the log line records both the stored and the
                    // converted value.
                    DateTime local = ((DateTime)dateTime).ToLocalTime();
                    log.Debug(String.Format("ConvertParkSlotToString: convert UTC date/time={0} to local date/time={1}", ((DateTime)dateTime).ToString(), local.ToString()));

                    // With no configured format, the local time uses the current culture's default
                    // ToString pattern, so the text depends on the culture settings of the
                    // machine.
                    if (String.IsNullOrEmpty(CTIConfiguration.ParkDateTimeFormat))
                    {
                        parkDateTime = local.ToString();
                    }
                    else
                    {
                        parkDateTime = local.ToString(CTIConfiguration.ParkDateTimeFormat);
                    }
                    log.Debug(string.Format("ConvertParkSlotToString: parkDateTime={0}", parkDateTime));
                }
            }

            // SessionInfo becomes the Message pair only for an occupied slot, so an empty slot
            // never reports a leftover message.
            if (parkSlot.State != Renrodor.Park.Common.ParkStates.ParkSlotState.empty)
            {
                parkMessage = parkSlot.SessionInfo;
                log.Debug(string.Format("ConvertParkSlotToString: parkMessage={0}", parkMessage));
            }

            // Worked example: an occupied slot with ParkAddress 701, PickAddress 801, SessionInfo
            // hello, no usable time and no ringback gives ParkAddress=701 RS PickAddress=801 RS
            // State= followed by the enum name, then RS Message=hello.
            string parkSlotStr = "ParkAddress=" + parkSlot.ParkAddress + "\x1E" + "PickAddress=" + parkSlot.PickAddress + "\x1E" + "State=" + parkSlot.State.ToString();
            if (!string.IsNullOrEmpty(parkDateTime))
            {
                parkSlotStr += "\x1E";
                parkSlotStr += "DateTime=";
                parkSlotStr += parkDateTime;
            }

            if (!string.IsNullOrEmpty(parkMessage))
            {
                parkSlotStr += "\x1E";
                parkSlotStr += "Message=";
                parkSlotStr += parkMessage;
            }

            if (!string.IsNullOrEmpty(parkSlot.RingbackAddress))
            {
                parkSlotStr += "\x1E";
                parkSlotStr += "RingbackAddress=";
                parkSlotStr += parkSlot.RingbackAddress;
            }
            return parkSlotStr;
        }

        /// <summary>
        /// Wraps the ConvertParkSlotToString text as the single field of a PARKSLOT event. A null
        /// slot throws ArgumentNullException from that method before any framing.
        /// </summary>
        public string GetParkSlotMessage(ParkSlot parkSlot) // Return string containing message for a park slot
        {
            string parkSlotStr = ConvertParkSlotToString(parkSlot);

            return "\x2" + "EVENT" + "\x1C" + "PARKSLOT" + "\x1C" + parkSlotStr + "\x3";
        }

        /// <summary>
        /// Builds a PARK INFORMATION event from the extension and the upper-cased ParkState name.
        /// An empty extension is logged and rejected.
        /// </summary>
        public string GetParkInformationMessage(string parkExtension, ParkState parkStatus)  // Return string containing message for Park INformation
        {
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("GetParkInformationMessage: invalid park extension");
                throw new System.ArgumentNullException("park extension");
            }

            return ("\x2" + "EVENT" + "\x1C" + "PARK INFORMATION" + "\x1C" + parkExtension + "\x1C" + parkStatus.ToString().ToUpper() + "\x3");
        }

        /// <summary>
        /// Builds a SERVER STATUS event from the server name and the upper-cased ServerStatus name.
        /// An empty name throws.
        /// </summary>
        public string GetServerStatusMessage(string serverName, ServerStatus status)  // Return string containing message for Server Status
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new System.ArgumentNullException("server name");
            }
            return "\x2" + "EVENT" + "\x1C" + "SERVER STATUS" + "\x1C" + serverName + "\x1C" + status.ToString().ToUpper() + "\x3";
        }

        /// <summary>
        /// Builds an ACD INFORMATION event carrying the queue id and the call count as decimal
        /// text. The count has no range check, so a negative value is sent as it is.
        /// </summary>
        public string GetCallsInQueueMessage(string queueId, int calls)  // Return string containing message for Calls in Queue (ACD)
        {
            if (string.IsNullOrEmpty(queueId))
            {
                throw new System.ArgumentNullException("queue id");
            }
            return "\x2" + "EVENT" + "\x1C" + "ACD INFORMATION" + "\x1C" + queueId + "\x1C" + calls.ToString().ToUpper() + "\x3";

        }

        /// <summary>
        /// Builds an SCA event. Zero is accepted and only negative values throw.
        /// </summary>
        public string GetSCAMessage(int sca)   // Return string containing message for SCA
        {
            if (sca < 0)
            {
                throw new System.ArgumentException("invalid sca");
            }
            return "\x2" + "EVENT" + "\x1C" + "SCA" + "\x1C" + sca.ToString() + "\x3";
        }

        /// <summary>
        /// Decides in three steps. An empty list answers false, and an ANY or ALL entry answers
        /// true for every event. Otherwise the event must match an entry, ignoring case. Example:
        /// with the entries Call State and Any, a query for DISPLAY returns true.
        /// </summary>
        public bool IsEventMonitor(string eventStr)  // Returns "true" if the client wants to monitor a particular event; returns false if the event table is empty
        {
            if (string.IsNullOrEmpty(eventStr))
            {
                throw new System.ArgumentNullException("event name");
            }
            // An empty list means the client has subscribed to nothing, so no event passes;
            // monitoring is opt-in.
            if (events__.Count == 0)
            {
                return false;
            }
            log.Debug(string.Format("IsEventMonitor(event={0}): eventCount = {1}", eventStr, events__.Count.ToString()));
            // Find returns null when nothing matches. AddEventToMonitor never stores an empty
            // name, so a non-empty result means a match was found.
            if (!string.IsNullOrEmpty(events__.Find(x => (x.ToUpper() == "ANY") || (x.ToUpper() == "ALL"))))
            {
                return true;
            }
            if (string.IsNullOrEmpty(events__.Find(x => (x.ToUpper() == eventStr.ToUpper()))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the name only when no entry matches it ignoring case. Adding Call State and then
        /// CALL STATE leaves one entry, spelled Call State.
        /// </summary>
        public void AddEventToMonitor(string eventStr)     // Add monitor event to client map
        {
            if (string.IsNullOrEmpty(eventStr))
            {
                throw new System.ArgumentNullException("event name");
            }
            log.Debug(string.Format("AddEventToMonitor(event={0}): eventCount = {1}", eventStr, events__.Count.ToString()));
            if (string.IsNullOrEmpty(events__.Find(x => (x.ToUpper() == eventStr.ToUpper()))))
            {
                events__.Add(eventStr);
            }
        }

        /// <summary>
        /// Changes nothing when no entry matches the name ignoring case.
        /// </summary>
        public void RemoveEventToMonitor(string eventStr)  // Remove monitor event to client map
        {
            if (string.IsNullOrEmpty(eventStr))
            {
                throw new System.ArgumentNullException("event name");
            }
            log.Debug(string.Format("RemoveEventToMonitor(event={0}): eventCount = {1}", eventStr, events__.Count.ToString()));
            if (!string.IsNullOrEmpty(events__.Find(x => (x.ToUpper() == eventStr.ToUpper()))))
            {
                events__.Remove(eventStr);
            }
        }

        /// <summary>
        /// Builds a CALL INFORMATION event with the address, the call id and one FS field for each
        /// name:value pair. Pairs with an empty name or value are skipped, and names are
        /// upper-cased while values stay as given. If every pair is skipped, the method returns an
        /// empty string instead of an event, so callers must check before sending.
        /// </summary>
        public string GetCallInformationMessage(string addressId, string callId, List<CallInformation> callInfo)
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new System.ArgumentNullException("address id");
            }
            if (string.IsNullOrEmpty(callId))
            {
                throw new System.ArgumentNullException("call id");
            }
            if (callInfo == null)
            {
                throw new System.ArgumentNullException("call information list");
            }
            // An empty list is refused outright, unlike a list whose entries are all blank, which
            // returns an empty string below.
            if (callInfo.Count == 0)
            {
                throw new System.ArgumentException("Empty call information list");
            }

            string message = string.Empty;
            string infoMessage = string.Empty;

            // Example: the pairs (ani,123), (dnis, empty) and (uui,abc) give ANI:123 FS UUI:abc.
            // The separator is written only before the second and later kept pairs.
            foreach (CallInformation info_ in callInfo)
            {
                if ((!string.IsNullOrEmpty(info_.Name)) && (!string.IsNullOrEmpty(info_.Value)))
                {
                    if (!string.IsNullOrEmpty(infoMessage))
                    {
                        infoMessage += "\x1C";
                    }
                    infoMessage += String.Format("{0}:{1}", info_.Name.ToUpper(), info_.Value);
                }
            }

            if (!string.IsNullOrEmpty(infoMessage))
            {
                message = "\x2" + "EVENT" + "\x1C" + "CALL INFORMATION" + "\x1C" + addressId + "\x1C" + callId + "\x1C" + infoMessage + "\x3";
            }
            return message;
        }

        /// <summary>
        /// Builds a CALL REASON event, or returns an empty string for CallReason.none so the caller
        /// can skip sending when there is no reason.
        /// </summary>
        public string GetCallReasonMessage(string addressId, string callId, CallReason callReason) // Return string containing message for Call Reason
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new System.ArgumentNullException("address id");
            }
            if (string.IsNullOrEmpty(callId))
            {
                throw new System.ArgumentNullException("call id");
            }

            if (callReason == CallReason.none)
            {
                return string.Empty;
            }

            return "\x2" + "EVENT" + "\x1C" + "CALL REASON" + "\x1C" + addressId + "\x1C" + callId + "\x1C" + callReason.ToString().ToUpper() + "\x3";
        }

        /// <summary>
        /// Builds a CALL STATE event for an address and a call. The call reason is appended as an
        /// extra field only when it is not none, so readers must accept payloads both with and
        /// without the reason.
        /// </summary>
        public string GetCallStateMessage(string addressId, string callId, CallState callState, CallReason callReason) // Return string containing message for Call State
        {
            if (string.IsNullOrEmpty(addressId))
            {
                throw new System.ArgumentNullException("address id");
            }
            if (string.IsNullOrEmpty(callId))
            {
                throw new System.ArgumentNullException("call id");
            }

            string state = string.Empty;
            // Most states are sent as their upper-cased enum name. soft_hold is spelled SOFTHOLD,
            // without the underscore, and any unlisted value is logged and throws
            // NotSupportedException.
            switch (callState)
            {
                case CallState.idle:
                case CallState.connected:
                case CallState.hold:
                case CallState.ring:
                case CallState.busy:
                case CallState.dialtone:
                case CallState.dialing:
                case CallState.proceeding:
                case CallState.ringback:
                case CallState.conferenced:
                case CallState.error:
                case CallState.bridged:
                case CallState.unknown:
                    state = callState.ToString().ToUpper();
                    break;
                case CallState.soft_hold:
                    state = "SOFTHOLD";
                    break;
                default:
                    log.Error(string.Format("GetCallStateMessage: invalid call state {0}", callState.ToString()));
                    throw new System.NotSupportedException(string.Format("RenrodorCTIServiceMessageProtocol.GetCallStateMessage: invalid call state ({0})", callState.ToString()));
            }
            // ETX is added last so that the optional reason can still be inserted before it.
            string message = "\x2" + "EVENT" + "\x1C" + "CALL STATE" + "\x1C" + addressId + "\x1C" + callId + "\x1C" + state;
            if (callReason != CallReason.none)
            {
                message += "\x1C" + callReason.ToString().ToUpper();
            }
            message += "\x3";
            return message;
        }

        /// <summary>
        /// Returns the CALL STATE event, followed directly by a CALL INFORMATION event when the
        /// list is non-empty and yields at least one pair. The result is then two complete
        /// STX...ETX frames back to back, which a frame reader splits apart again. The argument
        /// checks come from GetCallStateMessage, so an empty address or call id throws before the
        /// list is looked at.
        /// </summary>
        public string GetCallStateAndCallInformationMessage(string addressId, string callId, CallState callState, CallReason callReason, List<CallInformation> callInfo) // Return string containing message for Call State and call information
        {
            string message = string.Empty;
            string callStateMessage = GetCallStateMessage(addressId, callId, callState, callReason);
            string callInfoMessage = string.Empty;

            if (callInfo != null)
            {
                if (callInfo.Count > 0)
                {
                    // convert the list of call info to a message
                    callInfoMessage = GetCallInformationMessage(addressId, callId, callInfo);
                }
            }

            message = callStateMessage;
            if (!string.IsNullOrEmpty(callInfoMessage))
            {
                message += callInfoMessage;
            }
            return message;
        }

        /// <summary>
        /// Builds a DISPLAY event from the display number and text without checking either. A null
        /// display is concatenated as an empty field.
        /// </summary>
        public string GetDisplayMessage(UInt32 displayId, string display)  // Return string containing message for Display
        {
            return "\x2" + "EVENT" + "\x1C" + "DISPLAY" + "\x1C" + displayId.ToString() + "\x1C" + display + "\x3";
        }


        #endregion Protocol Event Function
        #region Protocol Query Response Functions (Server to Client)

        /// <summary>
        /// Builds a query reply from QUERY RESPONSE, the upper-cased status, the function name and,
        /// when non-empty, the info, all separated by FS. Unlike the event builders it adds no STX
        /// or ETX. Example: success, AGENT STATE and READY give QUERY RESPONSE FS SUCCESS FS AGENT
        /// STATE FS READY.
        /// </summary>
        internal string CreateQueryResponse(QueryStatus status, string functionName, string info)
        {
            if (string.IsNullOrEmpty(functionName))
            {
                throw new System.ArgumentNullException("function name");
            }
            string response = string.Empty;
            if (!string.IsNullOrEmpty(info))
            {
                response = "QUERY RESPONSE" +
                            "\x1C" + status.ToString().ToUpper() + "\x1C" + functionName + "\x1C" + info;
            }
            else
            {
                response = "QUERY RESPONSE" +
                            "\x1C" + status.ToString().ToUpper() + "\x1C" + functionName;
            }
            return (response);
        }

        /// <summary>
        /// Answers AGENT STATE from the form. The state is spelled from its enum name, so aftercall
        /// reads AFTERCALL here although the AGENT STATE event sends ACW. On failure the form's
        /// info is used, or a default text when the info is empty.
        /// </summary>
        internal string handleQueryAgentState()
        {
            string response = string.Empty;
            string info = string.Empty;
            AgentState state = AgentState.unknown;

            if (RenrodorGlobalData.form__.HandleQueryAgentState(out state, out info) == true)
            {
                response = CreateQueryResponse(QueryStatus.success, "AGENT STATE", state.ToString().ToUpper());
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to query agent state";
                }
                response = CreateQueryResponse(QueryStatus.failed, "AGENT STATE", info);
            }
            return response;
        }

        /// <summary>
        /// Answers CALL INFORMATION for the line in field 2 and the call id in field 3. A success
        /// reply carries the line, the call id and NAME:value fields. A null or empty list from the
        /// form is reported as failed with no call information, even when the form returned true.
        /// </summary>
        internal string handleQueryCallInformation(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            // At least four fields are needed: QUERY, CALL INFORMATION, the line and the call id.
            if ((msgs_len < 4) || (msgs == null))
            {
                log.Error("handleQueryCallInformation: error=invalid message format.");
                response = CreateQueryResponse(QueryStatus.failed, "CALL INFORMATION", "invalid message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[2];
            string callid = msgs[3];
            List<CallInformation> callInfoList = null;

            if (RenrodorGlobalData.form__.HandleQueryCallInformation(line, callid, out callInfoList, out info) == true)
            {
                if ((callInfoList != null))
                {
                    if (callInfoList.Count > 0)
                    {
                        // Unlike GetCallInformationMessage, a list whose pairs are all blank still
                        // yields a success reply that holds only the line and the call id.
                        string responseInfo = line + "\x1C" + callid;
                        foreach (CallInformation info_ in callInfoList)
                        {
                            if ((!string.IsNullOrEmpty(info_.Name)) && (!string.IsNullOrEmpty(info_.Value)))
                            {
                                responseInfo += "\x1C" + String.Format("{0}:{1}", info_.Name.ToUpper(), info_.Value);
                            }
                        }

                        response = CreateQueryResponse(QueryStatus.success, "CALL INFORMATION", responseInfo);
                    }
                    else
                    {
                        response = CreateQueryResponse(QueryStatus.failed, "CALL INFORMATION", "no call information");
                    }
                }
                else
                {
                    response = CreateQueryResponse(QueryStatus.failed, "CALL INFORMATION", "no call information");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to query call information for line {0} call id '{1}'", line, callid);
                }
                response = CreateQueryResponse(QueryStatus.failed, "CALL INFORMATION", info);
            }
            return response;
        }


        /// <summary>
        /// Answers CALL STATE for the line in field 2 and an optional call id in field 3. Both are
        /// passed by ref, so the form can fill them in or change them, and the reply echoes the
        /// values it left.
        /// </summary>
        internal string handleQueryCallState(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryCallState: error=invalid query message format.");
                response = CreateQueryResponse(QueryStatus.failed, "CALL STATE", "invalid message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[2];
            string callid = string.Empty;
            CallState callState = CallState.unknown;

            if (msgs_len > 3)
            {
                callid = msgs[3];
            }

            if (RenrodorGlobalData.form__.HandleQueryCallState(ref line, ref callid, out callState, out info) == true)
            {
                string state = string.Empty;
                // soft_hold is spelled SOFTHOLD to match the CALL STATE event. Every other state
                // uses its upper-cased enum name, so this path has no case that throws.
                if (callState == CallState.soft_hold)
                {
                    state = "SOFTHOLD";
                }
                else
                {
                    state = callState.ToString().ToUpper();
                }
                response = CreateQueryResponse(QueryStatus.success, "CALL STATE", line + "\x1C" + callid + "\x1C" + state);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to query call state for line={0} call={1}", line, callid);
                }
                response = CreateQueryResponse(QueryStatus.failed, "CALL STATE", info);
            }

            return response;
        }

        /// <summary>
        /// Answers DISPLAY for the numeric display id in field 2, replying with the id and the
        /// form's text.
        /// </summary>
        internal string handleQueryDisplay(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryDisplay: error=invalid query message format.");
                response = CreateQueryResponse(QueryStatus.failed, "DISPLAY", "invalid message format");
                return response;
            }

            string info = string.Empty;
            string text = string.Empty;
            // Convert.ToInt32 throws FormatException or OverflowException for non-numeric or
            // oversized text. handleQueryFunction catches it and returns empty, which parseMessage
            // turns into a failed unknown error reply.
            int displayId = Convert.ToInt32(msgs[2]);

            if (RenrodorGlobalData.form__.HandleQueryDisplay(displayId, out text, out info) == true)
            {
                response = CreateQueryResponse(QueryStatus.success, "DISPLAY", displayId.ToString() + "\x1C" + text);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to query display {0}", displayId.ToString());
                }
                response = CreateQueryResponse(QueryStatus.failed, "DISPLAY", info);
            }

            return response;
        }

        /// <summary>
        /// Answers whether the CTI interface supports the function named in field 2. An unsupported
        /// function is still a successful query: the reply has status SUCCESS, the queried name in
        /// the function field, and FALSE, for example QUERY RESPONSE FS SUCCESS FS MAKECALL FS
        /// FALSE.
        /// </summary>
        internal string handleQueryFunctionSupport(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryFunctionSupport: error=invalid query message format.");
                response = CreateQueryResponse(QueryStatus.failed, "FUNCTION", "invalid message format");
                return response;
            }

            // A missing CTI interface is reported as a failed query instead of raising an
            // exception.
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                response = CreateQueryResponse(QueryStatus.failed, "FUNCTION", "invalid CTI interface");
                return response;
            }

            string function = msgs[2];
            if (RenrodorGlobalData.cti_interface__.SupportFunction(function) == true)
            {
                response = CreateQueryResponse(QueryStatus.success, function, "TRUE");
            }
            else
            {
                response = CreateQueryResponse(QueryStatus.success, function, "FALSE");
            }
            return response;
        }

        /// <summary>
        /// Answers LAMP or LAMP STATE for the lamp id in field 2. It echoes the keyword the client
        /// used, so the reply matches the query.
        /// </summary>
        internal string handleQueryLampState(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string lampFunction = "LAMP STATE";

            // Field 1 exists whenever this method is reached from handleQueryFunction, which
            // already read it to choose this handler.
            if (msgs != null)
            {
                lampFunction = msgs[1];
            }
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryLampState: error=invalid query message format.");
                response = CreateQueryResponse(QueryStatus.failed, lampFunction, "invalid message format");
                return response;
            }

            string info = string.Empty;
            string lampId = msgs[2];
            LampState state = LampState.unknown;

            if (RenrodorGlobalData.form__.HandleQueryLampState(lampId, out state, out info) == true)
            {
                string lampState = string.Empty;

                // Uses the same hyphen spellings as GetLampStateMessage for the three names with
                // an underscore. Every other value, including unknown, is upper-cased, so an
                // unexpected state does not throw here.
                switch (state)
                {
                    case LampState.broken_flutter:
                        lampState = "BROKEN-FLUTTER";
                        break;
                    case LampState.inverted_flash:
                        lampState = "INVERTED-FLASH";
                        break;
                    case LampState.inverted_wink:
                        lampState = "INVERTED-WINK";
                        break;
                    default:
                        lampState = state.ToString().ToUpper();
                        break;
                }
                response = CreateQueryResponse(QueryStatus.success, lampFunction, lampId + "\x1C" + lampState);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to query lamp state for lamp={0}", lampId);
                }
                response = CreateQueryResponse(QueryStatus.failed, lampFunction, info);
            }

            return response;
        }


        /// <summary>
        /// After the format check this always answers failed with not available, and the form is
        /// never consulted.
        /// </summary>
        internal string handleQueryLineFeatures(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryLineFeatures: error=invalid query message format.");
                response = CreateQueryResponse(QueryStatus.failed, "LINE FEATURES", "invalid message format");
                return response;
            }

            response = CreateQueryResponse(QueryStatus.failed, "LINE FEATURES", "not available");

            return response;
        }

        /// <summary>
        /// Reports the link state as a successful query in both branches. A missing CTI interface
        /// is reported as DOWN plus a reason field, not as a failure. The function field echoes
        /// LINK or LINK STATE as the client sent it.
        /// </summary>
        internal string handleQueryLinkState(string query_function)
        {
            string response = string.Empty;
            if (RenrodorGlobalData.cti_interface__ == null)
            {
                response = CreateQueryResponse(QueryStatus.success, query_function, "DOWN" + "\x1C" + "invalid CTI interface");
            }
            else
            {
                response = CreateQueryResponse(QueryStatus.success, query_function, RenrodorGlobalData.cti_interface__.LinkState.ToString().ToUpper());
            }
            return response;
        }

        /// <summary>
        /// Answers REASON CODES for the category in field 2, matched ignoring case and accepting
        /// several spellings per category. Each code becomes code|info and the codes are joined by
        /// FS; for example, codes 1 Lunch and 2 Break give 1|Lunch FS 2|Break.
        /// </summary>
        internal string handleQueryReasonCodes(string[] msgs, int msgs_len)
        {
            string reasonCodesFunction = "REASON CODES";
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryReasonCodes: error=invalid query message format.");
                return CreateQueryResponse(QueryStatus.failed, reasonCodesFunction, "invalid message format");
            }

            if (RenrodorGlobalData.cti_interface__ == null)
            {
                log.Error("handleQueryReasonCodes: error=invalid cti interface.");
                return CreateQueryResponse(QueryStatus.failed, reasonCodesFunction, "invalid CTI interface");
            }
            List<ReasonCode> reasonCodeList = null;
            string rptCode = msgs[2];
            switch (rptCode.ToUpper())
            {
                case "LOGOFF":
                case "LOGOUT":
                    reasonCodeList = RenrodorGlobalData.cti_interface__.LogoffReasonCodes;
                    break;
                case "NOTREADY":
                case "NOT-READY":
                case "NOT READY":
                    reasonCodeList = RenrodorGlobalData.cti_interface__.NotReadyReasonCodes;
                    break;
                case "WORK":
                case "AUXWORK":
                case "AUX-WORK":
                case "AUX WORK":
                    reasonCodeList = RenrodorGlobalData.cti_interface__.WorkReasonCodes;
                    break;
                // The after-call spellings are recognised but leave the list null, so they get the
                // same not-available reply as an unknown category.
                case "AFTERCALL":
                case "AFTER-CALL":
                case "AFTER CALL":
                    break;
            }
            // A category with an empty list is answered as failed, exactly like an unknown
            // category.
            if ((reasonCodeList == null) || (reasonCodeList.Count == 0))
            {
                log.Warn(string.Format("handleQueryReasonCodes: Reason codes for type '{0}' is not available for query", rptCode));
                return (CreateQueryResponse(QueryStatus.failed, reasonCodesFunction, string.Format("Reason codes for type '{0}' is not available for query", rptCode)));
            }

            string reasonCodes = string.Empty;

            foreach (ReasonCode rc in reasonCodeList)
            {
                if (!string.IsNullOrEmpty(reasonCodes))
                {
                    reasonCodes += "\x1C";
                }
                reasonCodes += string.Format("{0}|{1}", rc.Code.ToString(), rc.Info);
            }
            return CreateQueryResponse(QueryStatus.success, reasonCodesFunction, reasonCodes);
        }

        /// <summary>
        /// Answers a single park slot for the extension in field 2, echoing the keyword the client
        /// used, such as PARKSLOT or PARK SLOT. A true result from the form with a null slot is
        /// still reported as failed.
        /// </summary>
        internal string handleQueryParkSlot(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string parkSlotFunction = "PARKSLOT";

            if (msgs != null)
            {
                parkSlotFunction = msgs[1];
            }
            if ((msgs_len < 3) || (msgs == null))
            {
                log.Error("handleQueryParkSlot: error=invalid query message format.");
                response = CreateQueryResponse(QueryStatus.failed, parkSlotFunction, "invalid message format");
                return response;
            }

            string extension = msgs[2];
            string info = string.Empty;
            ParkSlot parkSlot = null;
            log.Debug(string.Format("handleQueryParkSlot: calling RenrodorGlobalData.form__.HandleQueryParkSlot(extension={0})", extension));

            if (RenrodorGlobalData.form__.HandleQueryParkSlot(extension, out parkSlot, out info) == true)
            {
                string parkSlotStr = string.Empty;
                if (parkSlot != null)
                {
                    parkSlotStr = ConvertParkSlotToString(parkSlot);
                    response = CreateQueryResponse(QueryStatus.success, parkSlotFunction, parkSlotStr);
                }
                else
                {
                    info = string.Format("Unable to query parkslot park extension '{0}'", extension);
                    response = CreateQueryResponse(QueryStatus.failed, parkSlotFunction, info);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to query parkslot park extension '{0}'", extension);
                }
                response = CreateQueryResponse(QueryStatus.failed, parkSlotFunction, info);
            }

            return response;
        }

        /// <summary>
        /// Answers all park slots in one reply: each slot's RS-separated text from
        /// ConvertParkSlotToString, joined by FS. With an empty list the reply is a success with no
        /// info field, because CreateQueryResponse drops an empty info.
        /// </summary>
        internal string handleQueryParkSlots(string query_function)
        {
            string response = string.Empty;
            string info = string.Empty;
            List<ParkSlot> parkSlots = null;

            log.Debug("handleQueryParkSlots: calling RenrodorGlobalData.form__.HandleQueryParkSlots");
            if (RenrodorGlobalData.form__.HandleQueryParkSlots(out parkSlots, out info) == true)
            {
                string newReturnInfo = string.Empty;
                foreach (ParkSlot parkslot in parkSlots)
                {
                    if (!string.IsNullOrEmpty(newReturnInfo))
                    {
                        newReturnInfo += "\x1C";
                    }
                    newReturnInfo += ConvertParkSlotToString(parkslot);
                }
                response = CreateQueryResponse(QueryStatus.success, query_function, newReturnInfo);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to query parkslots";
                }
                response = CreateQueryResponse(QueryStatus.failed, query_function, info);
            }

            return response;
        }

        /// <summary>
        /// Answers the phone device as phone, BOTH, line count, IP address, DISPLAY, 3 and LAMP, in
        /// that order. Only the phone, the line count and the address come from the form; the other
        /// four fields are fixed text.
        /// </summary>
        internal string handleQueryPhoneDevice(string query_function)
        {
            string response = string.Empty;
            string info = string.Empty;
            string phone = string.Empty;
            Int32 lines = 0;
            string ipaddr = string.Empty;

            log.Debug("handleQueryPhoneDevice: calling RenrodorGlobalData.form__.HandleQueryPhoneDevice");
            if (RenrodorGlobalData.form__.HandleQueryPhoneDevice(out phone, out lines, out ipaddr, out info) == true)
            {
                string newReturnInfo = phone + "\x1C" + "BOTH" + "\x1C" + lines + "\x1C" + ipaddr + "\x1C" + "DISPLAY" + "\x1C" + "3" + "\x1C" + "LAMP";
                response = CreateQueryResponse(QueryStatus.success, query_function, newReturnInfo);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to query phone device";
                }
                response = CreateQueryResponse(QueryStatus.failed, query_function, info);
            }

            return response;
        }

        /// <summary>
        /// Dispatches a split QUERY message on field 1, matched exactly and case-sensitively, since
        /// parseMessage upper-cases only field 0. An unknown query type, or any exception in a
        /// handler, returns an empty string, and the caller turns that into a failed unknown error
        /// reply.
        /// </summary>
        internal string handleQueryFunction(string[] msgs, int msgs_len)
        {
            // A missing form throws before the try block, so this NullReferenceException reaches
            // parseMessage and then ParseRequest instead of becoming an empty reply.
            if (RenrodorGlobalData.form__ == null)
            {
                log.Error("handleQueryFunction: invalid form object");
                throw new System.NullReferenceException("invalid form interface");
            }

            try
            {
                string response = string.Empty;
                string queryType = msgs[1];
                switch (queryType)
                {
                    case "AGENT STATE":
                        response = handleQueryAgentState();
                        break;
                    case "CALL INFORMATION":
                        response = handleQueryCallInformation(msgs, msgs_len);
                        break;
                    case "CALL STATE":
                        response = handleQueryCallState(msgs, msgs_len);
                        break;
                    case "DISPLAY":
                        response = handleQueryDisplay(msgs, msgs_len);
                        break;
                    case "FUNCTION":
                        response = handleQueryFunctionSupport(msgs, msgs_len);
                        break;
                    case "LAMP":
                    case "LAMP STATE":
                        response = handleQueryLampState(msgs, msgs_len);
                        break;
                    case "LINE FEATURES":
                        response = handleQueryLineFeatures(msgs, msgs_len);
                        break;
                    case "LINK":
                    case "LINK STATE":
                        response = handleQueryLinkState(queryType);
                        break;
                    case "PARK EXTENSIONS":
                    case "PARKEXTENSIONS":
                    case "PARK SLOTS":
                    case "PARKSLOTS":
                        response = handleQueryParkSlots(queryType);
                        break;
                    case "PARK EXTENSION":
                    case "PARKEXTENSION":
                    case "PARK SLOT":
                    case "PARKSLOT":
                        response = handleQueryParkSlot(msgs, msgs_len);
                        break;
                    case "PHONE":
                    case "PHONE DEVICE":
                        response = handleQueryPhoneDevice(queryType);
                        break;
                    case "REASON CODES":
                        response = handleQueryReasonCodes(msgs, msgs_len);
                        break;
                    // VERSION is answered directly with a fixed version string, without calling
                    // the form.
                    case "VERSION":
                        response = CreateQueryResponse(QueryStatus.success, queryType, "2.2");
                        break;
                }
                return (response);
            }
            catch (Exception e)
            {
                log.Error(string.Format("handleQueryFunction: {0} = {1}", e.GetType().ToString(), e.Message));
            }
            return string.Empty;
        }

        #endregion Protocol Query Response Functions
        #region Protocol Request Response Functions (Server to Client)

        /// <summary>
        /// Builds a request reply from REQUEST RESPONSE, the upper-cased status, the function name
        /// and optional info, separated by FS and without STX or ETX. Some callers put extra FS
        /// fields into functionName, such as a park extension or a line, so the function part may
        /// itself span several fields.
        /// </summary>
        internal string CreateRequestResponse(RequestStatus status, string functionName, string info)
        {
            if (string.IsNullOrEmpty(functionName))
            {
                throw new System.ArgumentNullException("function name");
            }

            string response = string.Empty;
            // An empty info leaves its field out, so success replies built with string.Empty end
            // at the function name.
            if (string.IsNullOrEmpty(info))
            {
                response = "REQUEST RESPONSE" +
                            "\x1C" + status.ToString().ToUpper() + "\x1C" + functionName;
            }
            else
            {
                response = "REQUEST RESPONSE" +
                            "\x1C" + status.ToString().ToUpper() + "\x1C" + functionName + "\x1C" + info;
            }

            return (response);
        }

        /// <summary>
        /// Handles the after-call spellings by asking the form to set AgentState.aftercall, with
        /// the optional reason from field 3. The reply's function field echoes the spelling from
        /// field 2.
        /// </summary>
        internal string handleACDFunctionAfterCall(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string info = string.Empty;
            string acdfunction = msgs[2];   // AGENT ACW

            string reason = string.Empty;
            // The reason is optional; without a fourth field an empty reason is passed to the
            // form.
            if ((msgs_len > 3) && (msgs != null))
            {
                reason = msgs[3];
            }

            if (RenrodorGlobalData.form__.HandleSetAgentStateRequest(AgentState.aftercall, reason, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, acdfunction, string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to set the agent state to after-call";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }

        /// <summary>
        /// Follows the same pattern as after-call, setting AgentState.busy with an optional reason
        /// from field 3 and echoing the client's spelling.
        /// </summary>
        internal string handleACDFunctionBusy(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string info = string.Empty;
            string acdfunction = msgs[2];   // AGENT BUSY

            string reason = string.Empty;
            if ((msgs_len > 3) && (msgs != null))
            {
                reason = msgs[3];
            }

            if (RenrodorGlobalData.form__.HandleSetAgentStateRequest(AgentState.busy, reason, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, acdfunction, string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to set the agent state to busy";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }

        /// <summary>
        /// Logs an agent in. Field 3, the agent id, is required, so at least four fields are
        /// needed. Field 4, the extension, and field 5, the password, are optional and default to
        /// empty.
        /// </summary>
        internal string handleACDFunctionLogin(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string info = string.Empty;
            string acdfunction = msgs[2];   // AGENT LOGIN
            if ((msgs_len < 4) || (msgs == null))
            {
                log.Error("handleACDFunctionLogin: Unable to perform agent login (error=invalid agent login message format)");
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, "invalid agent login message format");
                return response;
            }

            string agentId = string.Empty;
            string extension = string.Empty;
            string password = string.Empty;

            agentId = msgs[3];
            if (msgs_len >= 5)
            {
                extension = msgs[4];
            }
            if (msgs_len >= 6)
            {
                password = msgs[5];
            }

            // The form takes the password before the extension, the reverse of their order in the
            // message.
            if (RenrodorGlobalData.form__.HandleAgentLoginRequest(agentId, password, extension, out info))
            {
                // A success reply names the agent in the function field, for example AGENT LOGIN
                // 1234. A failure reply carries only the function and the reason.
                response = CreateRequestResponse(RequestStatus.success, String.Format("{0} {1}", acdfunction, agentId), string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to log the agent into the ACD";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }

        /// <summary>
        /// Logs the agent out through the same state request as the other ACD handlers, using
        /// AgentState.logout and an optional reason from field 3.
        /// </summary>
        internal string handleACDFunctionLogout(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string info = string.Empty;
            string acdfunction = msgs[2];   // AGENT LOGOUT

            string reason = string.Empty;
            if ((msgs_len > 3) && (msgs != null))
            {
                reason = msgs[3];
            }

            if (RenrodorGlobalData.form__.HandleSetAgentStateRequest(AgentState.logout, reason, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, acdfunction, string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to log the agent out of the ACD";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }

        /// <summary>
        /// Sets AgentState.notready, passing the optional reason from field 3 as it was given.
        /// </summary>
        internal string handleACDFunctionNotReady(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string info = string.Empty;
            string acdfunction = msgs[2];   // AGENT NOT READY

            string reason = string.Empty;
            if ((msgs_len > 3) && (msgs != null))
            {
                reason = msgs[3];
            }

            if (RenrodorGlobalData.form__.HandleSetAgentStateRequest(AgentState.notready, reason, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, acdfunction, string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to set the agent state to not-ready";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }

        /// <summary>
        /// Ready takes no reason: an empty reason is always passed, so only the spelling the client
        /// used is needed, for the reply.
        /// </summary>
        internal string handleACDFunctionReady(string acdfunction)   // AGENT READY
        {
            string response = string.Empty;
            string info = string.Empty;

            if (RenrodorGlobalData.form__.HandleSetAgentStateRequest(AgentState.ready, string.Empty, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, acdfunction, string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to set the agent state to ready";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }

        /// <summary>
        /// Maps every work or aux-work spelling to AgentState.auxwork, with an optional reason from
        /// field 3.
        /// </summary>
        internal string handleACDFunctionWork(string[] msgs, int msgs_len)
        {
            string response = string.Empty;
            string info = string.Empty;
            string acdfunction = msgs[2];   // AGENT WORK

            string reason = string.Empty;
            if ((msgs_len > 3) && (msgs != null))
            {
                reason = msgs[3];
            }

            if (RenrodorGlobalData.form__.HandleSetAgentStateRequest(AgentState.auxwork, reason, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, acdfunction, string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to set the agent state to work";
                }
                response = CreateRequestResponse(RequestStatus.failed, acdfunction, info);
            }

            return response;
        }


        /// <summary>
        /// Handles REQUEST FS ACD FUNCTION FS name, optionally followed by arguments. Field 2 is
        /// matched exactly against several spellings per agent state. Each handler returns the
        /// reply text and this method sends it, so one reply goes out per request unless an
        /// exception is raised. Exceptions are logged and rethrown.
        /// </summary>
        public void handleACDFunctionRequest(IRenrodorApplicationClientInterface client, string[] msgs, int msgs_len)
        {
            try
            {
                if (client == null)
                {
                    throw new System.ArgumentNullException("client");
                }

                if (RenrodorGlobalData.form__ == null)
                {
                    throw new System.NullReferenceException("invalid form interface");
                }

                string response = string.Empty;

                // Fewer than three fields means there is no function name, so a failed reply is
                // sent under the generic ACD FUNCTION label.
                if (msgs_len < 3)
                {
                    log.Error("handleACDFunctionRequest: error=invalid ACD function request.");
                    response = CreateRequestResponse(RequestStatus.failed, "ACD FUNCTION", "invalid request message format");
                    client.SendString(response);
                    return;
                }
                string info = String.Empty;
                string acd = msgs[2];
                switch (acd)
                {
                    case "AGENT ACW":   // AGENT FUNCTION
                    case "AGENT AFTER-CALL":
                    case "AGENT AFTERCALL":
                    case "AGENT AFTER CALL":
                    case "ACW":
                    case "AFTER CALL":
                    case "AFTERCALL":
                    case "AFTER-CALL":
                        response = handleACDFunctionAfterCall(msgs, msgs_len);
                        break;
                    case "AGENT BUSY":
                    case "BUSY":
                        response = handleACDFunctionBusy(msgs, msgs_len);
                        break;
                    case "AGENT LOGIN":
                    case "LOGIN":
                        response = handleACDFunctionLogin(msgs, msgs_len);
                        break;
                    case "AGENT LOGOUT":
                    case "LOGOUT":
                        response = handleACDFunctionLogout(msgs, msgs_len);
                        break;
                    case "AGENT NOT READY":
                    case "AGENT NOTREADY":
                    case "AGENT NOT-READY":
                    case "NOT READY":
                    case "NOTREADY":
                    case "NOT-READY":
                        response = handleACDFunctionNotReady(msgs, msgs_len);
                        break;
                    case "AGENT READY":
                    case "READY":
                        response = handleACDFunctionReady(acd);
                        break;
                    case "AGENT WORK":
                    case "AGENT AUX-WORK":
                    case "AGENT AUXWORK":
                    case "AUX-WORK":
                    case "AUXWORK":
                    case "WORK":
                        response = handleACDFunctionWork(msgs, msgs_len);
                        break;
                    // An unknown name is answered as failed, with ACD FUNCTION and the name in the
                    // function field.
                    default:
                        log.Error(string.Format("handleACDFunctionRequest: Function {0} is not a supported command", acd));
                        info = string.Format("unsupported command = {0}", acd);
                        response = CreateRequestResponse(RequestStatus.failed, string.Format("ACD FUNCTION {0}", acd), info);
                        break;
                }
                client.SendString(response);
            }
            catch (Exception e)
            {
                log.Error(string.Format("handleACDFunctionRequest: {0} = {1}", e.GetType().ToString(), e.Message));
                throw;
            }

        }

        /// <summary>
        /// Handles REQUEST FS BUTTON PRESS FS number by passing the number to the CTI interface,
        /// not to the form. The reply names the button in the function field, for example BUTTON
        /// PRESS 5. A non-numeric value makes Convert.ToInt32 throw, which is logged and rethrown
        /// without a reply being sent.
        /// </summary>
        public void handleButtonPressRequest(IRenrodorApplicationClientInterface client, string[] msgs, int msgs_len)
        {
            try
            {
                if (client == null)
                {
                    log.Error("handleButtonPressRequest: invalid client");
                    throw new System.ArgumentNullException("client");
                }

                if (RenrodorGlobalData.form__ == null)
                {
                    log.Error("handleButtonPressRequest: invalid form object");
                    throw new System.NullReferenceException("invalid form interface");
                }

                if (RenrodorGlobalData.cti_interface__ == null)
                {
                    log.Error("handleButtonPressRequest: invalid cti interface");
                    throw new System.NullReferenceException("invalid cti interface");
                }
                string response = string.Empty;

                if (msgs_len < 3)
                {
                    log.Error("handleButtonPressRequest: error=invalid button press request.");
                    response = CreateRequestResponse(RequestStatus.failed, "BUTTON PRESS", "invalid request message format");
                    client.SendString(response);
                    return;
                }

                Int32 button = Convert.ToInt32(msgs[2]);
                string info = string.Empty;

                if (RenrodorGlobalData.cti_interface__.HandleButtonPressRequest(button, out info) == true)
                {
                    response = CreateRequestResponse(RequestStatus.success, string.Format("BUTTON PRESS {0}", button.ToString()), string.Empty);
                }
                else
                {
                    if (string.IsNullOrEmpty(info))
                    {
                        info = "Unable to press button";
                    }
                    response = CreateRequestResponse(RequestStatus.failed, string.Format("BUTTON PRESS {0}", button.ToString()), info);
                }

                client.SendString(response);
            }
            catch (Exception e)
            {
                log.Error(string.Format("handleButtonPressRequest: {0} = {1}", e.GetType().ToString(), e.Message));
                throw;
            }
        }

        /// <summary>
        /// Answers a call. Field 3 is the line and field 4 the call id, and both are required. The
        /// function field is always ANSWER, whatever spelling the client used.
        /// </summary>
        internal string handleCTIFunctionAnswer(string[] msgs, int msgs_len)   // CTI FUNCTION
        {
            string response = string.Empty;
            if ((msgs_len < 5) || (msgs == null))
            {
                log.Error("handleCTIFunctionAnswer: Unable to answer the call (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, "ANSWER", "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string callid = msgs[4];

            log.Debug(string.Format("handleCTIFunctionAnswer: calling form.HandleAnswerRequest(line={0}, call={1})", line, callid));
            if (RenrodorGlobalData.form__.HandleAnswerRequest(line, callid, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, "ANSWER", info);
            }
            else
            {
                // When the form fails without info, a default text naming the line and the call is
                // used, so every failed reply carries a reason. The other CTI handlers follow the
                // same rule.
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to answer the call for line = {0} call = {1}", line, callid);
                }
                response = CreateRequestResponse(RequestStatus.failed, "ANSWER", info);
            }
            return response;
        }

        /// <summary>
        /// Cancels the current consultation. The message carries no arguments, and the function
        /// field echoes the client's spelling, for example CANCEL TRANSFER.
        /// </summary>
        internal string handleCTIFunctionCancelConsult(string ctifunction)   // CTI FUNCTION
        {
            string response = string.Empty;
            string info = string.Empty;

            log.Debug("handleCTIFunctionCancelConsult: calling form.HandleCancelConsultationCallRequest()");
            if (RenrodorGlobalData.form__.HandleCancelConsultationCallRequest(out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to cancel the consultation call";
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return response;
        }


        /// <summary>
        /// Completes a conference with no arguments, acting on whatever consultation the form
        /// holds.
        /// </summary>
        internal string handleCTIFunctionCompleteConference(string ctifunction)   // CTI FUNCTION
        {
            string response = string.Empty;
            string info = string.Empty;

            log.Debug("handleCTIFunctionCompleteConference: calling form.HandleCompleteConferenceCallRequest()");
            if (RenrodorGlobalData.form__.HandleCompleteConferenceCallRequest(out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to complete the conference";
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return response;
        }

        /// <summary>
        /// Clears the park slot at the extension in field 3, and the reply echoes the client's
        /// spelling of the function.
        /// </summary>
        internal string handleCTIFunctionClearParkSlot(string[] msgs, int msgs_len)   // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "CLEAR PARKSLOT";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 4) || (msgs == null))
            {
                log.Error("handleCTIFunctionClearParkSlot: Unable to perform clear park extension (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string parkExtension = msgs[3];  // Park extension to clear
            log.Debug(string.Format("handleCTIFunctionClearParkSlot: calling form.HandleClearParkSlotRequest(parkExtension='{0}')", parkExtension));

            if (RenrodorGlobalData.form__.HandleClearParkSlotRequest(parkExtension, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to clear the parkslot for park extension '{0}'", parkExtension);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return response;
        }

        /// <summary>
        /// Completes a park. The line in field 3, the call in field 4 and the park extension in
        /// field 5 are required, and a park message in field 6 is optional.
        /// </summary>
        internal string handleCTIFunctionCompletePark(string[] msgs, int msgs_len)   // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "COMPLETE PARK";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 6) || (msgs == null))
            {
                log.Error("handleCTIFunctionCompletePark: Unable to perform complete park (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string parkMessage = string.Empty;

            string line = msgs[3];
            string callid = msgs[4];
            string parkExtension = msgs[5];

            if (msgs_len > 6)
            {
                parkMessage = msgs[6];
            }

            // The extension is upper-cased and trimmed and the message is trimmed, so an extension
            // sent as p701 with spaces around it reaches the form as P701.
            if (!string.IsNullOrEmpty(parkExtension))
            {
                parkExtension = parkExtension.ToUpper().Trim();
            }
            if (!string.IsNullOrEmpty(parkMessage))
            {
                parkMessage = parkMessage.Trim();
            }

            log.Debug(string.Format("handleCTIFunctionCompletePark: calling form.HandleCompleteParkCallRequest(line={0}, call={1}, parkExtension='{2}', parkMessage='{3}')", line, callid, parkExtension, parkMessage));
            if (RenrodorGlobalData.form__.HandleCompleteParkCallRequest(line, callid, parkExtension, parkMessage, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to complete park to park extension '{0}'", parkExtension);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return response;
        }

        /// <summary>
        /// Completes the pending transfer; no arguments are read.
        /// </summary>
        internal string handleCTIFunctionCompleteTransfer(string ctifunction)   // CTI FUNCTION
        {
            string response = string.Empty;
            string info = string.Empty;

            log.Debug("handleCTIFunctionCompleteTransfer: calling form.HandleCompleteTransferCallRequest()");
            if (RenrodorGlobalData.form__.HandleCompleteTransferCallRequest(out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to complete the transfer";
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return response;
        }

        /// <summary>
        /// Starts a consultation call from the line in field 3 and the call in field 4 to the
        /// destination in field 5. The option follows the spelling: the TRANSFER forms choose
        /// Transfer, and every other spelling, including plain CONSULT, keeps Conference.
        /// </summary>
        internal string handleCTIFunctionConsult(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "CONSULT";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 6) || (msgs == null))
            {
                log.Error("handleCTIFunctionConsult: Unable to start a consultation call (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;

            string line = msgs[3];
            string callid = msgs[4];
            string destination = msgs[5];

            ConsultOptionType consultOption = ConsultOptionType.Conference;

            if (ctifunction.Equals("CONSULT TRANSFER") || ctifunction.Equals("CONSULTTRANSFER"))
            {
                consultOption = ConsultOptionType.Transfer;
            }
            else if (ctifunction.Equals("CONSULT CONFERENCE") || ctifunction.Equals("CONSULTCONFERENCE"))
            {
                consultOption = ConsultOptionType.Conference;
            }

            log.Debug(string.Format("handleCTIFunctionConsult: calling form.HandleConsultationCallRequest(line={0}, call={1}, destination={2}, consult={3})", line, callid, destination, consultOption.ToString()));
            if (RenrodorGlobalData.form__.HandleConsultationCallRequest(line, callid, destination, consultOption, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to start a consultation call for line = {0} call = {1}", line, callid);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Sends the DTMF digits from field 5 on the line and call in fields 3 and 4, passing the
        /// digit string unchanged.
        /// </summary>
        internal string handleCTIFunctionDTMF(string[] msgs, int msgs_len)  // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "GENERATE DIGITS";
            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 6) || (msgs == null))
            {
                log.Error("handleCTIFunctionRequest: Unable to send digits (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string callid = msgs[4];
            string digits = msgs[5];

            log.Debug(string.Format("handleCTIFunctionRequest: calling form.HandleGenerateDigitsRequest(line={0}, call={1}, digits='{2}')", line, callid, digits));
            if (RenrodorGlobalData.form__.HandleGenerateDigitsRequest(line, callid, digits, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to send digits '{0}'", digits);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }
        /// <summary>
        /// Places a call on hold without a length check. A missing line or call id is passed as an
        /// empty string, which leaves the choice of call to the form. The function field is always
        /// HOLD.
        /// </summary>
        internal string handleCTIFunctionHold(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string info = string.Empty;
            string response = string.Empty;

            string line = string.Empty;
            string callid = string.Empty;

            if (msgs_len > 3)
            {
                line = msgs[3];
            }
            if (msgs_len > 4)
            {
                callid = msgs[4];
            }

            log.Debug(string.Format("handleCTIFunctionHold: calling form.HandleHoldRequest(line={0}, call={1})", line, callid));
            if (RenrodorGlobalData.form__.HandleHoldRequest(line, callid, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, "HOLD", info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to place the call on hold for line = {0} call = {1}", line, callid);
                }
                response = CreateRequestResponse(RequestStatus.failed, "HOLD", info);
            }
            return response;
        }


        /// <summary>
        /// Presses the line appearance given in field 3. The reply names both the function and the
        /// line, for example LINE APPEARANCE 2.
        /// </summary>
        internal string handleCTIFunctionLineAppearance(string[] msgs, int msgs_len)   // CTI FUNCTION
        {
            string response = string.Empty;
            string lineFunction = "LINE APPEARANCE";

            if (msgs != null)
            {
                lineFunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 4) || (msgs == null))
            {
                log.Error("handleCTIFunctionLineAppearance: Unable to press line appearance (error=invalid line appearance id)");
                response = CreateRequestResponse(RequestStatus.failed, lineFunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];

            log.Debug(string.Format("handleCTIFunctionLineAppearance: calling form.HandleLineAppearanceRequest(line={0})", line));
            if (RenrodorGlobalData.form__.HandleLineAppearanceRequest(line, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, string.Format("{0} {1}", lineFunction, line), string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to press line appearance {0}", line);
                }
                response = CreateRequestResponse(RequestStatus.failed, string.Format("{0} {1}", lineFunction, line), info);
            }
            return response;
        }

        internal string handleCTIFunctionMakeCall(string[] msgs, int msgs_len)   // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "MAKECALL";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 5) || (msgs == null))
            {
                log.Error("handleCTIFunctionMakeCall: Unable to makecall (error=invalid makecall request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string destination = msgs[4];

            log.Debug(string.Format("handleCTIFunctionMakeCall: calling form.HandleMakeCallRequest(line={0}, destination='{1}')", line, destination));
            if (RenrodorGlobalData.form__.HandleMakeCallRequest(ref line, destination, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, string.Format("{0} using line {1} to '{2}'", ctifunction, line, destination), string.Empty);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to make an outbound call using line {0} to '{1}'", line, destination);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Parks a call. The line, call id, park extension and message come from fields 3 to 6;
        /// each is optional and empty when absent. The extension is passed by ref so the form can
        /// return the one it allocated, which also comes back through park_extension. On failure
        /// park_extension is cleared.
        /// </summary>
        internal string handleCTIFunctionPark(string[] msgs, int msgs_len, out string park_extension, out RequestStatus request_status)   // CTI FUNCTION
        {
            request_status = RequestStatus.success;
            park_extension = string.Empty;
            string response = string.Empty;
            string info = string.Empty;
            string parkMessage = string.Empty;
            string ctifunction = "PARK";    // Initialize to old park ctifunction

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            string line = string.Empty;     // default
            string callid = string.Empty;   // default

            if (msgs_len > 3)
            {
                if (msgs != null)
                {
                    line = msgs[3];
                }
            }
            if (msgs_len > 4)
            {
                if (msgs != null)
                {
                    callid = msgs[4];
                }
            }
            if (msgs_len > 5)
            {
                if (msgs != null)
                {
                    park_extension = msgs[5];
                }
            }
            if (msgs_len > 6)
            {
                if (msgs != null)
                {
                    parkMessage = msgs[6];
                }
            }

            if (!string.IsNullOrEmpty(park_extension))
            {
                park_extension = park_extension.ToUpper().Trim();
                // The words NULL and EMPTY, in any case, mean no extension, so the form picks one.
                // The comparison is done after upper-casing and trimming.
                if ((park_extension == "NULL") || (park_extension == "EMPTY"))
                {
                    park_extension = string.Empty;
                }
            }
            if (!string.IsNullOrEmpty(parkMessage))
            {
                parkMessage = parkMessage.Trim();
            }

            log.Debug(string.Format("handleCTIFunctionPark: calling form.HandleParkRequest(line={0}, call={1}, parkExtension='{2}', message='{3}')", line, callid, park_extension, parkMessage));
            if (RenrodorGlobalData.form__.HandleParkRequest(line, callid, ref park_extension, parkMessage, out info) == true)
            {
                request_status = RequestStatus.success;
                // On success the allocated extension is appended to the function field, giving for
                // example REQUEST RESPONSE FS SUCCESS FS PARK FS 701 FS info.
                if (!string.IsNullOrEmpty(park_extension))
                {
                    ctifunction += "\x1C";
                    ctifunction += park_extension;
                }
            }
            else
            {
                request_status = RequestStatus.failed;
                // The default failure text names the extension only when one was requested.
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to park call";
                    if (!string.IsNullOrEmpty(park_extension))
                    {
                        info += string.Format(" to '{0}'", park_extension);
                    }
                }
                park_extension = string.Empty;
            }

            // Return allocated park extension in response
            response = CreateRequestResponse(request_status, ctifunction, info);
            return (response);
        }

        /// <summary>
        /// Releases a call. The line and call id from fields 3 and 4 are optional and empty when
        /// absent, so the form decides which call to release.
        /// </summary>
        internal string handleCTIFunctionRelease(string[] msgs, int msgs_len)   // CTI FUNCTION
        {

            string response = string.Empty;
            string info = string.Empty;
            string line = string.Empty;
            string callid = string.Empty;
            string ctifunction = "RELEASE";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if (msgs_len > 3)
            {
                if (msgs != null)
                {
                    line = msgs[3];
                }
            }
            if (msgs_len > 4)
            {
                if (msgs != null)
                {
                    callid = msgs[4];
                }
            }

            log.Debug(string.Format("handleCTIFunctionRelease: calling form.HandleReleaseRequest(line={0}, call={1})", line, callid));
            if (RenrodorGlobalData.form__.HandleReleaseRequest(line, callid, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to release line={0} call={1}", line, callid);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return (response);
        }

        /// <summary>
        /// Retrieves a held call. The line in field 3 and the call id in field 4 are both required.
        /// </summary>
        internal string handleCTIFunctionRetrieveHold(string[] msgs, int msgs_len)  // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "RETRIEVE HOLD";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 5) || (msgs == null))
            {
                log.Error("handleCTIFunctionRetrieveHold: Unable to retrieve the call from hold (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string callid = msgs[4];

            log.Debug(string.Format("handleCTIFunctionRetrieveHold: calling form.HandleRetrieveHoldRequest(line={0}, call={1})", line, callid));
            if (RenrodorGlobalData.form__.HandleRetrieveHoldRequest(line, callid, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to retrieve the call from hold for line = {0} call = {1}", line, callid);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Joins a parked call with the active call. The extension in field 3 is optional, and on
        /// success it is appended to the function field only when it was given.
        /// </summary>
        internal string handleCTIFunctionCompleteParkJoin(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "JOIN UNPARK";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            string info = string.Empty;
            string parkExtension = string.Empty;

            if (msgs_len >= 4)
            {
                parkExtension = msgs[3];
            }

            log.Debug(string.Format("handleCTIFunctionJoinRetrievePark: calling form.HandleCompleteParkJoinRequest(parkExtension='{0}')", parkExtension));
            if (RenrodorGlobalData.form__.HandleCompleteParkJoinRequest(parkExtension, out info) == true)
            {
                if (!string.IsNullOrEmpty(parkExtension))
                {
                    ctifunction += "\x1C";
                    ctifunction += parkExtension;
                }
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to join the parked call with active call for park extension '{0}'", parkExtension);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Cancels retrieving a parked call at the required extension in field 3. On success the
        /// extension is always appended to the function field.
        /// </summary>
        internal string handleCTIFunctionCancelRetrievePark(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "CANCEL UNPARK";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 4) || (msgs == null))
            {
                log.Error("handleCTIFunctionCancelRetrievePark: Unable to cancel unpark call (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string parkExtension = msgs[3];

            log.Debug(string.Format("handleCTIFunctionCancelRetrievePark: calling form.HandleRetrieveParkRequest(parkExtension='{0}')", parkExtension));
            if (RenrodorGlobalData.form__.HandleCancelRetrieveParkRequest(parkExtension, out info) == true)
            {
                ctifunction += "\x1C";
                ctifunction += parkExtension;
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to cancel unpark call for park extension '{0}'", parkExtension);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Retrieves the parked call at the extension in field 4 onto the line in field 3. Field 5
        /// can choose consultation mode.
        /// </summary>
        internal string handleCTIFunctionRetrievePark(string[] msgs, int msgs_len)  // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "UNPARK";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 5) || (msgs == null))
            {
                log.Error("handleCTIFunctionRetrievePark: Unable to retrieve the parked call (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string parkExtension = msgs[4];
            bool consult = false;

            // TRUE or CONSULT in field 5, in any case, turns consultation on, and any other
            // non-blank text turns it off. A blank or missing field falls back to
            // CTIConfiguration.ConsultRetrieveParkedCall. Example: field 5 set to no gives false,
            // whatever the configuration says.
            if (msgs_len >= 6)
            {
                string consultFlag = msgs[5].ToUpper();
                if (!string.IsNullOrWhiteSpace(consultFlag))
                {
                    if ((consultFlag == "TRUE") || (consultFlag == "CONSULT"))
                    {
                        consult = true;
                    }
                }
                else
                {
                    consult = CTIConfiguration.ConsultRetrieveParkedCall;
                }
            }
            else
            {
                consult = CTIConfiguration.ConsultRetrieveParkedCall;
            }

            log.Debug(string.Format("handleCTIFunctionRetrievePark: calling form.HandleRetrieveParkRequest(line={0}, parkExtension='{1}', consultFlag={2})", line, parkExtension, consult.ToString()));
            // The line is passed by ref, so a success reply appends the line the form actually
            // used, for example UNPARK FS 3.
            if (RenrodorGlobalData.form__.HandleRetrieveParkRequest(ref line, parkExtension, consult, out info) == true)
            {
                ctifunction += "\x1C";
                ctifunction += line;
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to retrieve the parked call at park extension '{0}'", parkExtension);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Transfers the call in fields 3 and 4 to the destination in field 5 in a single step. All
        /// three fields are required.
        /// </summary>
        internal string handleCTIFunctionSingleStepTransfer(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "BLIND TRANSFER";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 6) || (msgs == null))
            {
                log.Error("handleCTIFunctionSingleStepTransfer: Unable to perform a single-step transfer (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string callid = msgs[4];
            string destination = msgs[5];

            log.Debug(string.Format("handleCTIFunctionSingleStepTransfer: calling form.HandleSingleStepTransferCallRequest(line={0}, call={1}, destination='{2}')", line, callid, destination));
            if (RenrodorGlobalData.form__.HandleSingleStepTransferCallRequest(line, callid, destination, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to perform single-step-transfer to '{0}'", destination);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return response;
        }

        /// <summary>
        /// Starts a conference through a consultation call with ConsultOptionType.ConferenceOnly to
        /// the party in field 5.
        /// </summary>
        internal string handleCTIFunctionStartConference(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "INITIATE CONFERENCE";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 6) || (msgs == null))
            {
                log.Error("handleCTIFunctionStartConference: Unable to start a conference (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string callid = msgs[4];
            string conferenceParty = msgs[5];

            log.Debug(string.Format("handleCTIFunctionStartConference: calling form.HandleConsultationCallRequest(line={0}, call={1}, conferenceParty={2}, consult=conferenceOnly)", line, callid, conferenceParty));
            if (RenrodorGlobalData.form__.HandleConsultationCallRequest(line, callid, conferenceParty, ConsultOptionType.ConferenceOnly, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to start a conference for line={0} call={1} conferenceParty={2}", line, callid, conferenceParty);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Starts a park with the line, call id and extension from fields 3 to 5, each optional. As
        /// in handleCTIFunctionPark, NULL or EMPTY lets the form choose, the chosen extension is
        /// returned by ref and appended to the function field on success, and park_extension is
        /// cleared on failure. Unlike PARK, no park message is read.
        /// </summary>
        internal string handleCTIFunctionStartPark(string[] msgs, int msgs_len, out string park_extension, out RequestStatus request_status) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "START PARK";
            request_status = RequestStatus.success;
            park_extension = string.Empty;

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            string info = string.Empty;
            string line = string.Empty;
            string callid = string.Empty;

            if (msgs_len > 3)
            {
                if (msgs != null)
                {
                    line = msgs[3];
                }
            }
            if (msgs_len > 4)
            {
                if (msgs != null)
                {
                    callid = msgs[4];
                }
            }
            if (msgs_len > 5)
            {
                if (msgs != null)
                {
                    park_extension = msgs[5];
                }
            }

            if (!string.IsNullOrEmpty(park_extension))
            {
                park_extension = park_extension.ToUpper().Trim();
                if ((park_extension == "NULL") || (park_extension == "EMPTY"))
                {
                    park_extension = string.Empty;
                }
            }

            log.Debug(string.Format("handleCTIFunctionStartPark: calling form.HandleStartParkCallRequest(line={0}, call={1}, parkExtension='{2}')", line, callid, park_extension));
            if (RenrodorGlobalData.form__.HandleStartParkCallRequest(line, callid, ref park_extension, out info) == true)
            {
                request_status = RequestStatus.success;
                if (!string.IsNullOrEmpty(park_extension))
                {
                    ctifunction += "\x1C";
                    ctifunction += park_extension;
                }
            }
            else
            {
                request_status = RequestStatus.failed;
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to perform start park";
                    if (!string.IsNullOrEmpty(park_extension))
                    {
                        info += string.Format(" to park extension '{0}'", park_extension);
                    }
                }
                park_extension = string.Empty;
            }

            // Return allocated park extension in response
            response = CreateRequestResponse(request_status, ctifunction, info);
            return (response);
        }

        /// <summary>
        /// Starts a transfer through a consultation call with ConsultOptionType.Transfer to the
        /// destination in field 5.
        /// </summary>
        internal string handleCTIFunctionStartTransfer(string[] msgs, int msgs_len) // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "INITIATE TRANSFER";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 6) || (msgs == null))
            {
                log.Error("handleCTIFunctionStartTransfer: Unable to start a transfer (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string line = msgs[3];
            string callid = msgs[4];
            string destination = msgs[5];

            log.Debug(string.Format("handleCTIFunctionStartTransfer: calling form.HandleConsultationCallRequest(line={0}, call={1}, destination='{2}', consult=transferOnly)", line, callid, destination));
            if (RenrodorGlobalData.form__.HandleConsultationCallRequest(line, callid, destination, ConsultOptionType.Transfer, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to start a transfer for line={0} call={1} destination='{2}'", line, callid, destination);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Swaps the held and active calls. The held line and call come first, in fields 3 and 4,
        /// then the active line and call in fields 5 and 6. Any missing field is passed as empty.
        /// </summary>
        internal string handleCTIFunctionSwapHold(string[] msgs, int msgs_len)  // CTI FUNCTION
        {

            string response = string.Empty;
            string ctifunction = "SWAP HOLD";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            string info = string.Empty;
            string activeLine = string.Empty;
            string activeCall = string.Empty;
            string heldLine = string.Empty;
            string heldCall = string.Empty;

            if (msgs_len > 3)
            {
                if (msgs != null)
                {
                    heldLine = msgs[3];
                }
            }
            if (msgs_len > 4)
            {
                if (msgs != null)
                {
                    heldCall = msgs[4];
                }
            }
            if (msgs_len > 5)
            {
                if (msgs != null)
                {
                    activeLine = msgs[5];
                }
            }
            if (msgs_len > 6)
            {
                if (msgs != null)
                {
                    activeCall = msgs[6];
                }
            }

            log.Debug(string.Format("handleCTIFunctionSwapHold: calling form.HandleAlternateCallRequest(heldLine={0}, heldCall={1}, activeLine={2}, activeCall={3})", heldLine, heldCall, activeLine, activeCall));
            if (RenrodorGlobalData.form__.HandleAlternateCallRequest(heldLine, heldCall, activeLine, activeCall, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = "Unable to perform swap hold";
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }
            return (response);
        }

        /// <summary>
        /// Replaces the message on the park slot at the extension in field 3 with the text in field
        /// 4, without changing the call.
        /// </summary>
        internal string handleCTIFunctionUpdateParkSlot(string[] msgs, int msgs_len)   // CTI FUNCTION
        {
            string response = string.Empty;
            string ctifunction = "UPDATE PARKSLOT";

            if (msgs != null)
            {
                ctifunction = msgs[2];  // Re-assign function type from request
            }

            if ((msgs_len < 5) || (msgs == null))
            {
                log.Error("handleCTIFunctionStartTransfer: Unable to update park slot (error=invalid request message format)");
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, "invalid request message format");
                return response;
            }

            string info = string.Empty;
            string parkExtension = msgs[3];
            string message = msgs[4];

            log.Debug(string.Format("handleCTIFunctionUpdateParkSlot: calling form.HandleParkSlotUpdateRequest(parkExtension={0}, messsage='{1}')", parkExtension, message));
            if (RenrodorGlobalData.form__.HandleParkSlotUpdateRequest(parkExtension, message, out info) == true)
            {
                response = CreateRequestResponse(RequestStatus.success, ctifunction, info);
            }
            else
            {
                if (string.IsNullOrEmpty(info))
                {
                    info = string.Format("Unable to update parkslot park extension '{0}'", parkExtension);
                }
                response = CreateRequestResponse(RequestStatus.failed, ctifunction, info);
            }

            return response;
        }

        /// <summary>
        /// Handles REQUEST FS CTI FUNCTION FS name, optionally followed by arguments. Field 2 is
        /// matched exactly against the listed spellings, and each handler builds the reply that
        /// this method sends. Unlike the other request dispatchers, exceptions raised inside the
        /// switch are logged and not rethrown, so the client gets no reply for that request.
        /// </summary>
        public void handleCTIFunctionRequest(IRenrodorApplicationClientInterface client, string[] msgs, int msgs_len)   // CTI FUNCTION REQUEST
        {
            // The client and form checks sit outside the try block, so these two exceptions still
            // reach the caller.
            if (client == null)
            {
                log.Error("handleCTIFunctionRequest: invalid client");
                throw new System.ArgumentNullException("client");
            }

            if (RenrodorGlobalData.form__ == null)
            {
                log.Error("handleCTIFunctionRequest: invalid form object");
                throw new System.NullReferenceException("invalid form interface");
            }

            try
            {
                string response = string.Empty;

                if (msgs_len < 3)
                {
                    log.Error("handleCTIFunctionRequest: error=invalid CTI function request.");
                    response = CreateRequestResponse(RequestStatus.failed, "CTI FUNCTION", "invalid request message format");
                    client.SendString(response);
                    return;
                }

                string info = String.Empty;
                string park_extension = string.Empty;
                RequestStatus request_status = RequestStatus.success;

                string cti_function = msgs[2];
                switch (cti_function)
                {
                    case "ANSWER":  // CTI Functions
                        response = handleCTIFunctionAnswer(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "BLINDTRANSFER":
                    case "BLIND TRANSFER":
                    case "SINGLESTEPTRANSFER":
                    case "SINGLE STEP TRANSFER":
                    case "SINGLE-STEP-TRANSFER":
                        response = handleCTIFunctionSingleStepTransfer(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "CANCEL":
                    case "CANCELCONSULT":
                    case "CANCELCONFERENCE":
                    case "CANCELTRANSFER":
                    case "CANCEL CONSULT":
                    case "CANCEL CONFERENCE":
                    case "CANCEL TRANSFER":
                        response = handleCTIFunctionCancelConsult(cti_function);
                        client.SendString(response);
                        break;
                    case "CANCELUNPARK":
                    case "CANCEL UNPARK":
                    case "CANCELRETRIEVEPARK":
                    case "CANCEL RETRIEVEPARK":
                    case "CANCEL RETRIEVE PARK":
                        response = handleCTIFunctionCancelRetrievePark(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "CLEARPARKSLOT":
                    case "CLEAR PARKSLOT":
                        response = handleCTIFunctionClearParkSlot(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "COMPLETECONFERENCE":
                    case "COMPLETE CONFERENCE":
                        response = handleCTIFunctionCompleteConference(cti_function);
                        client.SendString(response);
                        break;
                    case "COMPLETEPARK":
                    case "COMPLETE PARK":
                        response = handleCTIFunctionCompletePark(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "COMPLETETRANSFER":
                    case "COMPLETE TRANSFER":
                        response = handleCTIFunctionCompleteTransfer(cti_function);
                        client.SendString(response);
                        break;
                    case "CONSULT":
                    case "CONSULTTRANSFER":
                    case "CONSULTCONFERENCE":
                    case "CONSULT TRANSFER":
                    case "CONSULT CONFERENCE":
                        response = handleCTIFunctionConsult(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "DTMF":
                    case "GENERATEDIGITS":
                    case "GENERATE DIGITS":
                        response = handleCTIFunctionDTMF(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "HOLD":
                        response = handleCTIFunctionHold(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "JOINPARK":
                    case "JOIN PARK":
                    case "JOINUNPARK":
                    case "JOIN UNPARK":
                    case "JOINRETRIEVEPARK":
                    case "JOIN RETRIEVEPARK":
                    case "JOIN RETRIEVE PARK":
                        response = handleCTIFunctionCompleteParkJoin(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "LINE":
                    case "LINEAPPEARANCE":
                    case "LINE APPEARANCE":
                        response = handleCTIFunctionLineAppearance(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "MAKE CALL":
                    case "MAKECALL":
                        response = handleCTIFunctionMakeCall(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "PARK":
                        response = handleCTIFunctionPark(msgs, msgs_len, out park_extension, out request_status);
                        client.SendString(response);
                        break;
                    case "RELEASE":
                        response = handleCTIFunctionRelease(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "RETRIEVE":
                    case "RETRIEVE HOLD":
                    case "RETRIEVEHOLD":
                    case "UNHOLD":
                        response = handleCTIFunctionRetrieveHold(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "RETRIEVEPARK":
                    case "RETRIEVE PARK":
                    case "UNPARK":
                        response = handleCTIFunctionRetrievePark(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "INITIATECONFERENCE":
                    case "INITIATE CONFERENCE":
                    case "STARTCONFERENCE":
                    case "START CONFERENCE":
                        response = handleCTIFunctionStartConference(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "INITIATEPARK":
                    case "INITIATE PARK":
                    case "STARTPARK":
                    case "START PARK":
                        response = handleCTIFunctionStartPark(msgs, msgs_len, out park_extension, out request_status);
                        client.SendString(response);
                        break;
                    case "INITIATETRANSFER":
                    case "INITIATE TRANSFER":
                    case "STARTTRANSFER":
                    case "START TRANSFER":
                        response = handleCTIFunctionStartTransfer(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "SWAPHOLD":
                    case "SWAP HOLD":
                    case "ALTERNATEHOLD":
                    case "ALTERNATE HOLD":
                        response = handleCTIFunctionSwapHold(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    case "UPDATE PARKSLOT":   // Parkslot: Update parkslot message without changing call state
                    case "UPDATE PARK SLOT":
                    case "UPDATE PARKEXTENSION":
                    case "UPDATE PARK EXTENSION":
                        response = handleCTIFunctionUpdateParkSlot(msgs, msgs_len);
                        client.SendString(response);
                        break;
                    // An unknown name gets a failed reply whose function field is CTI FUNCTION
                    // followed by the name.
                    default:
                        log.Error(string.Format("handleCTIFunctionRequest: Function '{0}' is not a supported command", cti_function));
                        info = string.Format("unsupported command '{0}'", cti_function);
                        response = CreateRequestResponse(RequestStatus.failed, string.Format("CTI FUNCTION {0}", cti_function), info);
                        client.SendString(response);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("handleCTIFunctionRequest: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Handles REQUEST FS SYNC FS target. For a known target the success reply is sent first,
        /// and the form then pushes the current state for that target to the client, so the client
        /// sees the acknowledgement before the state events. An unknown target gets a failed
        /// unsupported function reply. Exceptions are logged and rethrown.
        /// </summary>
        public void handleSyncFunctionRequest(IRenrodorApplicationClientInterface client, string[] msgs, int msgs_len)
        {
            try
            {
                if (client == null)
                {
                    log.Error("handleSyncFunctionRequest: invalid client");
                    throw new System.ArgumentNullException("client");
                }

                if (RenrodorGlobalData.form__ == null)
                {
                    log.Error("handleSyncFunctionRequest: invalid form object");
                    throw new System.NullReferenceException("invalid form interface");
                }
                string response = string.Empty;

                if (msgs_len < 3)
                {
                    log.Error("handleSyncFunctionRequest: error=invalid query function.");
                    response = CreateRequestResponse(RequestStatus.failed, "SYNC", "invalid request message format");
                    client.SendString(response);
                    return;
                }

                string syncFunction = msgs[2];
                // Targets are matched exactly, so a lower-case target such as agent falls through
                // to the unsupported reply.
                switch (syncFunction)
                {
                    case "AGENT":
                    case "AGENT STATE":
                        response = CreateRequestResponse(RequestStatus.success, "SYNC AGENT STATE", string.Empty);
                        client.SendString(response);
                        RenrodorGlobalData.form__.HandleSyncAgentState(client);
                        break;
                    case "LINE":
                    case "LINE STATE":
                    case "CALL":
                    case "CALL STATE":
                        response = CreateRequestResponse(RequestStatus.success, "SYNC CALL STATE", string.Empty);
                        client.SendString(response);
                        RenrodorGlobalData.form__.HandleSyncLineAppearances(client);
                        break;
                    case "DISPLAY":
                        response = CreateRequestResponse(RequestStatus.success, "SYNC DISPLAY", string.Empty);
                        client.SendString(response);
                        RenrodorGlobalData.form__.HandleSyncDisplays(client);
                        break;
                    case "LAMP":
                    case "LAMP STATE":
                        response = CreateRequestResponse(RequestStatus.success, "SYNC LAMP STATE", string.Empty);
                        client.SendString(response);
                        RenrodorGlobalData.form__.HandleSyncLamps(client);
                        break;
                    case "PHONE":
                    case "PHONE DEVICE":
                        response = CreateRequestResponse(RequestStatus.success, "SYNC PHONE", string.Empty);
                        client.SendString(response);
                        RenrodorGlobalData.form__.HandleSyncPhone(client);
                        break;
                    case "PARKINGLOT":
                    case "PARK EXTENSIONS":
                    case "PARKEXTENSIONS":
                    case "PARK SLOTS":
                    case "PARKSLOTS":
                        // The park slot spellings echo the requested name in the reply, for
                        // example SYNC PARKSLOTS, while the other targets reply with a fixed name.
                        response = CreateRequestResponse(RequestStatus.success, string.Format("SYNC {0}", syncFunction), string.Empty);
                        client.SendString(response);
                        RenrodorGlobalData.form__.HandleSyncParkSlots(client);
                        break;
                    default:
                        response = CreateRequestResponse(RequestStatus.failed, string.Format("SYNC {0}", syncFunction), "unsupported function");
                        client.SendString(response);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("handleSyncFunctionRequest: {0} = {1}", e.GetType().ToString(), e.Message));
                throw;
            }
        }

        /// <summary>
        /// Entry point for REQUEST messages. It dispatches on field 1 to the ACD, button press, CTI
        /// or sync handlers, each of which sends its own reply. DEVICE SPECIFIC is accepted and
        /// sends nothing, and any other value gets a failed REQUEST reply. Exceptions are logged
        /// and rethrown.
        /// </summary>
        public void handleRequestFunction(IRenrodorApplicationClientInterface client, string[] msgs, int msgs_len) // REQUEST
        {
            if (client == null)
            {
                log.Error("handleRequestFunction: invalid client object");
                throw new System.ArgumentNullException("client");
            }
            if (msgs == null)
            {
                log.Error("handleRequestFunction: invalid message list");
                throw new System.ArgumentNullException("messages");
            }
            try
            {
                string response = string.Empty;
                // With fewer than two fields the request has no function name to dispatch on.
                if (msgs_len < 2)
                {
                    log.Error("handleRequestFunction: error = invalid request message format.");
                    response = CreateRequestResponse(RequestStatus.failed, "REQUEST", "invalid request message format");
                    client.SendString(response);
                    return;
                }

                string requestFunction = msgs[1];
                // Matched exactly: a request whose field 1 is cti function in lower case gets the
                // invalid request function reply, since only field 0 is upper-cased.
                switch (requestFunction)
                {
                    case "ACD FUNCTION":
                        handleACDFunctionRequest(client, msgs, msgs_len);
                        break;
                    case "BUTTON PRESS":
                        handleButtonPressRequest(client, msgs, msgs_len);
                        break;
                    case "CTI FUNCTION":
                        handleCTIFunctionRequest(client, msgs, msgs_len);
                        break;
                    case "SYNC":
                    case "SYNCH":
                        handleSyncFunctionRequest(client, msgs, msgs_len);
                        break;
                    case "DEVICE SPECIFIC":
                        break;
                    default:
                        log.Error(string.Format("handleRequestFunction: error=invalid request function {0}", requestFunction));
                        response = CreateRequestResponse(RequestStatus.failed, "REQUEST", "invalid request function");
                        client.SendString(response);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("handleRequestFunction: {0} = {1}", e.GetType().ToString(), e.Message));
                throw;
            }

        }

        #endregion Protocol Request Response Functions


        /// <summary>
        /// Handles one message with its framing already removed. The text is split on FS, and field
        /// 0, upper-cased, selects LOGIN, LOGOUT, MONITOR EVENT, DISABLE MONITOR EVENT, REQUEST or
        /// QUERY; later fields are matched case-sensitively by the handlers. An unsupported type
        /// throws ArgumentException, which ParseRequest logs and rethrows.
        /// </summary>
        public void parseMessage(IRenrodorApplicationClientInterface client, string msg)
        {
            if (client == null)
            {
                log.Error("parseMessage: invalid client object");
                throw new System.ArgumentNullException("client");
            }
            if (string.IsNullOrEmpty(msg))
            {
                log.Error("parseMessage: invalid message");
                throw new System.ArgumentNullException("message");
            }
            RenrodorAsyncListenerSocket.ClearLastErrorMessage();
            string hmsg_ = string.Empty;
            // Builds a copy for the debug log in which STX, ETX and FS appear as bracketed hex, so
            // the control characters can be seen; the copy is used only for logging.
            foreach (char c in msg)
            {
                switch (c)
                {
                    case RenrodorParkingMessageProtocol.STX:
                        hmsg_ += "[0x02]";
                        break;
                    case RenrodorParkingMessageProtocol.ETX:
                        hmsg_ += "[0x03]";
                        break;
                    case RenrodorParkingMessageProtocol.FS:
                        hmsg_ += "[0x1c]";
                        break;
                    default:
                        hmsg_ += c.ToString();
                        break;
                }
            }
            log.Debug(string.Format("parseMessage(client={0}, message='{1}'", client.Id, hmsg_));
            // Split keeps empty fields, so two FS in a row give an empty string and a trailing FS
            // adds one more field, and msgs_len counts them all. Example: QUERY FS CALL STATE FS 1
            // gives three fields.
            string[] msgs = msg.Split(RenrodorParkingMessageProtocol.FS);  // message bytes delimiter
            int msgs_len = msgs.Length;
            log.Debug(string.Format("parseMessage: number of submessages ={0}", msgs_len.ToString()));

            string message_type = msgs[0].ToUpper();
            switch (message_type)
            {
                // The format is LOGIN FS name, optionally followed by OWNER, user and machine
                // fields, and only the name is required. OWNER, in any case, sets the owner flag.
                // An empty user or machine field leaves the previous value.
                case "LOGIN":
                    if (msgs_len < 2)
                    {
                        throw new System.ArgumentException("invalid login message format");
                    }

                    client.Name = msgs[1];
                    if (msgs_len >= 3)
                    {
                        if ((!string.IsNullOrEmpty(msgs[2])) && (msgs[2].ToUpper() == "OWNER"))
                        {
                            client.Owner = true;
                        }
                    }
                    if (msgs_len >= 4)
                    {
                       if (!string.IsNullOrEmpty(msgs[3]))
                       {
                           client.User = msgs[3];
                       }
                    }
                    if (msgs_len >= 5)
                    {
                       if (!string.IsNullOrEmpty(msgs[4]))
                       {
                           client.Machine = msgs[4];
                       }
                    }
                    log.Debug(string.Format("parseMessage: Name='{0}' User='{1}' Machine='{2}'", client.Name, client.User, client.Machine));
                    client.SendString("ACK");
                    return;
                // The ACK is sent before the client is marked deleted.
                case "LOGOUT":
                    client.SendString("ACK");
                    client.Deleted = true;
                    return;
                // Field 1 is the event name handed to client.HandleMonitorEvent; a message without
                // it is answered NAK.
                case "MONITOR EVENT":
                    if (msgs_len > 1)
                    {
                        client.HandleMonitorEvent(msgs[1]);
                        client.SendString("ACK");
                        return;
                    }
                    client.SendString("NAK");
                    return;
                case "DISABLE MONITOR EVENT":
                    if (msgs_len > 1)
                    {
                        client.HandleDisableMonitorEvent(msgs[1]);
                        client.SendString("ACK");
                        return;
                    }
                    client.SendString("NAK");
                    return;
                case "REQUEST":
                    handleRequestFunction(client, msgs, msgs_len);
                    return;
                case "QUERY":
                    if (msgs_len > 1)
                    {
                        // An empty string from handleQueryFunction means an unknown query type or
                        // a handler exception. It is answered as a failed query under the
                        // requested name with unknown error.
                        string responseStr = handleQueryFunction(msgs, msgs_len);
                        if (!string.IsNullOrEmpty(responseStr))
                        {
                            client.SendString(responseStr);
                            return;
                        }
                        string response = CreateQueryResponse(QueryStatus.failed, msgs[1], "unknown error"); ;
                        client.SendString(response);
                        return;
                    }
                    else
                    {
                        string response = CreateQueryResponse(QueryStatus.failed, "QUERY", "invalid query format message format");
                        client.SendString(response);
                    }
                    return;
                default:
                    log.Error(string.Format("parseMessage: unsupported message type '{0}'", message_type));
                    throw new System.ArgumentException("unsupported message type");
            }
        }

        /// <summary>
        /// Wrap a message in the start and end of text framing characters
        /// </summary>
        public string FormatMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                throw new System.ArgumentNullException("message");
            }
            string formatted_msg = string.Empty;
            if (!string.IsNullOrEmpty(msg))
            {
                // Example: QUERY FS VERSION becomes STX QUERY FS VERSION ETX.
                formatted_msg = "\x2" + msg + "\x3";
            }
            return formatted_msg;
        }

        /// <summary>
        /// Receives raw text from the connection, appends it to the buffer and extracts every
        /// complete STX...ETX frame, passing the contents of each frame to parseMessage in arrival
        /// order. A trailing partial frame is kept for the next call.
        /// </summary>
        public void ParseRequest(IRenrodorApplicationClientInterface client, string msg)
        {
            if (client == null)
            {
                throw new System.ArgumentNullException("client");
            }
            if (string.IsNullOrEmpty(msg))
            {
                throw new System.ArgumentNullException("message");
            }
            try
            {
                buffer__ += msg;
                int head_index = 0;
                int tail_index = 0;
                string valid_message = string.Empty;

                while (!string.IsNullOrEmpty(buffer__))
                {
                    head_index = buffer__.IndexOf(RenrodorParkingMessageProtocol.STX);
                    tail_index = buffer__.IndexOf(RenrodorParkingMessageProtocol.ETX);

                    // With no STX left, nothing in the buffer can start a frame, so all of it is
                    // discarded, including any text between frames.
                    if (head_index == -1)
                    {
                        buffer__ = string.Empty;
                        break;
                    }
                    else
                    {
                        // An STX without an ETX is an incomplete frame, so the loop stops and the
                        // buffer keeps the frame until more text arrives.
                        if (tail_index == -1)
                        {
                            break;
                        }
                        else
                        {
                            // Text before the STX is dropped along with the frame. If an ETX comes
                            // before the first STX, no message is taken and only the text up to
                            // that ETX is removed, so the next pass finds the real frame. Example:
                            // ab STX QUERY FS VERSION ETX STX REQ yields QUERY FS VERSION and
                            // leaves STX REQ.
                            valid_message = (tail_index > head_index) ? buffer__.Substring(head_index + 1, tail_index - head_index - 1) : string.Empty;
                            // The frame leaves the buffer before it is parsed, so one that throws
                            // is not parsed again with the next read.
                            buffer__ = buffer__.Substring(tail_index + 1);
                            // An empty frame, where STX is followed directly by ETX, is skipped.
                            if (!string.IsNullOrEmpty(valid_message))
                            {
                                parseMessage(client, valid_message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from parseMessage ends the loop, so complete frames still in the
                // buffer are handled only on the next call.
                log.Error(string.Format("ParseRequest: {0} = {1}", e.GetType().ToString(), e.Message));
                throw;
            }
        }
    }
}
