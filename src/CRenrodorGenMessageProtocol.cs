namespace TorneLio
{
    using static TorneLio.RenrodorApplicationClientBase;
    using Renrodor.Park.Common;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using log4net;
    using System.Reflection;

    /// <summary>
    /// Generic Message Protocol for Sample Client program.
    /// 
    /// Contian a minium set of routine, client can implement this set of
    /// routine to suport Generic Message protocol.
    /// 
    /// The Gneric Message is a bi-direction messaging mechanism.
    /// 
    /// OutBound message is from Client to RENRODOR, defined as consists:
    /// 
    /// 1. Addressed Lamp State Update
    ///    Bi-Directional : YES
    ///    Client Request : Optional
    ///    Example :  i001015
    ///               i - message type Addressed Lamp State Update
    ///               001 - lamp no
    ///               015 - lamp state steady
    /// 
    /// InBound message is from RENRODOR to Client, defined as consists:
    /// 
    /// 1. SCA Update
    ///    Bi-Directional : NO
    ///    Client Request : Optional
    ///    RENRODOR send IN-Call "s" State message (Special Telephony Messages).
    ///    Parameter 1 = SCA Lamp Number of the extension placed on "Hold"
    ///    Notes:
    ///    Clients may implement the “s” Special Telephony Messages and use
    ///    parameter 1  as directed by agencies needs. Example: Parameter 1,
    ///    which represents the lamp number that the call is being held on,
    ///    could be used to blink or steady green SCA lamp for a shared
    ///    extension when a call has been placed in the hold state on the
    ///    phone set that uses that SCA lamp. This is just an example of what
    ///    a client might do with the Special Telephony Message.
    /// 
    /// s000012CR
    /// |__| 0 00012 (5)
    ///  ___ __ _____ __
    ///  |   |  |    |__ message length = 5
    ///  |   |  |___________ parameter =  
    ///  |   |______________ message id number = 12 (INSET_ON_PE_HOLD  Appearance on hold)
    ///  |__________________ message string length = 3
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CRenrodorGenMessageProtocol : IRenrodorApplicationMessageProtocol
    {
        /// <summary>
        /// Logger named after the declaring type, so log output from this protocol can be filtered
        /// by class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds received text not yet parsed across ParseRequest calls. A message split over
        /// several reads waits here until its whole body has arrived.
        /// </summary>
        private string buffer__;

        /// <summary>
        /// Build Addressed Lamp State message
        /// </summary>
        /// <param name="lampNo">lamp number.</param>
        /// <param name="lampState">lamp state</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetLampStateMessage(string lampNo, LampState lampState)
        {
            string msg;
            // Each lamp state maps to a three-digit code in steps of five, from 000 (off) to 040
            // (broken_flutter). An enum value with no case here throws instead of sending an
            // unknown code.
            switch (lampState)
            {
                case LampState.off: msg = "000"; break;
                case LampState.flash: msg = "005"; break;
                case LampState.wink: msg = "010"; break;
                case LampState.steady: msg = "015"; break;
                case LampState.flutter: msg = "020"; break;
                case LampState.inverted_flash: msg = "025"; break;
                case LampState.inverted_wink: msg = "030"; break;
                case LampState.unknown: msg = "035"; break;
                case LampState.broken_flutter: msg = "040"; break;
                default:
                    log.Error(string.Format("GetLampStateMessage: invalid lamp state {0}", lampState.ToString()));
                    throw new System.NotSupportedException(string.Format("invalid lamp state {0}", lampState.ToString()));
            }

            // Convert.ToInt32 throws on text that is not a number. A null lampNo gives 0, so it
            // builds lamp "000".
            int iLampNo = System.Convert.ToInt32(lampNo);

            // D3 pads to three digits. Lamp 1 with steady gives "i001015". A lamp number of 1000
            // or more gives four digits and shifts the state code.
            msg = "i" + iLampNo.ToString("D3") + msg;

            // The framed result for lamp 1 steady is "007i001015", the length 7 followed by the
            // body.
            return FormatMessage(msg);
        }

        /// <summary>
        /// Add event to monitor list.
        /// Not in use in the sample.
        /// </summary>
        /// <param name="str">event name.</param>
        public void AddEventToMonitor(string str)
        {
            return;
        }

        /// <summary>
        /// Remove event to monitor list.
        /// Not in use in the sample.
        /// </summary>
        /// <param name="str">event name.</param>
        public void RemoveEventToMonitor(string str)
        {
            return;
        }

        /// <summary>
        /// Check event is monitored.
        /// </summary>
        /// <param name="str">event name.</param>
        /// <returns>True if monitored.</returns>
        public bool IsEventMonitor(string str)
        {
            // Exact, case-sensitive match. Both orderings of the combined call state and call
            // information name are accepted.
            if (str == "LAMP STATE" ||
                str == "DISPLAY" ||
                str == "ACD INFORMATION" ||
                str == "PARK REMINDER" ||
                str == "CALL STATE+CALL INFORMATION" ||
                str == "CALL INFORMATION+CALL STATE")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Build Agent State message
        /// </summary>
        /// <param name="agentState">Agent State.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetAgentStateMessage(AgentState agentState)
        {
            return string.Empty;
        }

        /// <summary>
        /// Build Parklot State message
        /// </summary>
        /// <param name="parkSlot">Parking Slot.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetParkSlotMessage(ParkSlot parkSlot)
        {
            return string.Empty;
        }

        /// <summary>
        /// Built Call State and Call Information message
        /// </summary>
        /// <param name="addressId">Addrss id.</param>
        /// <param name="callId">Call id.</param>
        /// <param name="callState">Call state.</param>
        /// <param name="callReason">Call reason.</param>
        /// <param name="callInfo">Call information.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetCallStateAndCallInformationMessage(
            string addressId,
            string callId,
            CallState callState,
            CallReason callReason,
            List<CallInformation> callInfo)
        {
            return string.Empty;
        }

        /// <summary>
        /// Built call reason message
        /// </summary>
        /// <param name="addressId">Addrss id.</param>
        /// <param name="callId">Call id.</param>
        /// <param name="callReason">Call reason.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetCallReasonMessage(
            string addressId,
            string callId,
            CallReason callReason)
        {
            return string.Empty;
        }

        /// <summary>
        /// Built Call Information message
        /// </summary>
        /// <param name="addressId">Addrss id.</param>
        /// <param name="callId">Call id.</param>
        /// <param name="callInfo">Call information.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetCallInformationMessage(
            string addressId,
            string callId,
            List<CallInformation> callInfo)
        {
            return string.Empty;
        }

        /// <summary>
        /// Built Call State message
        /// </summary>
        /// <param name="lineId">Line id.</param>
        /// <param name="callId">Call id.</param>
        /// <param name="callState">Call State.</param>
        /// <param name="callReason">Call Reason.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetCallStateMessage(
            string lineId,
            string callId,
            CallState callState,
            CallReason callReason)
        {
            return string.Empty;
        }

        /// <summary>
        /// Built Connection Status message
        /// </summary>
        /// <param name="status">Status.</param>
        /// <param name="info">Information message.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetLinkStateMessage(LinkState status, string info)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string for every sca value, so no SCA message is produced.
        /// </summary>
        public string GetSCAMessage(int sca)
        {
            return string.Empty;
        }

        /// <summary>
        /// Formatter of the protocol message.
        /// </summary>
        /// <param name="msg">Request message.</param>
        /// <returns>Formatted Renrodor protocol message.</returns>
        public string FormatMessage(string msg)
        {
            // Null and empty input are both rejected. The thrown parameter name is "message", not
            // "msg".
            if (string.IsNullOrEmpty(msg))
            {
                throw new System.ArgumentNullException("message");
            }

            // The prefix is the body length in D3 format. "kHELLO" becomes "006kHELLO". A body of
            // 1000 characters or more gives a four-digit prefix that a three-digit reader would
            // misframe.
            return msg.Length.ToString("D3") + msg;
        }

        #region Client Messages

        /// <summary>
        /// Client message for layer 1 display.
        /// 
        /// outbound display message:
        /// MSGTYPE TEXT "max 256 Bytes"
        /// k
        /// 
        /// layer 1 = k
        /// layer 2 = j
        /// layer 3 = h
        /// </summary>
        /// <param name="displayId">Display id.</param>
        /// <param name="display">Display message body.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetDisplayMessage(
            uint displayId,
            string display)
        {
            string msg;
            // Only ids 1 and 2 are mapped, to "k" and "j". Any other id, including 3 ("h"),
            // throws.
            if (displayId == 1)
            {
                // A null or empty display still yields the bare type letter, so the framed message
                // is never empty here.
                msg = "k" + display;
            }
            else if (displayId == 2)
            {
                msg = "j" + display;
            }
            else
            {
                log.Error(string.Format(
                    "GetDisplayMessage: invalid display id {0}",
                    displayId.ToString()));
                throw new System.IndexOutOfRangeException(
                    string.Format("invalid display id {0}", displayId.ToString()));
            }

            return FormatMessage(msg);
        }

        /// <summary>
        /// Client error message. 
        /// 
        /// outbound message: (after Display Layer message j and h)
        /// MSGTYPE TEXT "max 256 Bytes"
        /// j
        /// post message application.
        /// </summary>
        /// <param name="error_message">Error message.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetErrorMessage(
            string error_message)
        {
            // An empty or null error text returns an empty string rather than throwing, unlike
            // FormatMessage.
            if (string.IsNullOrEmpty(error_message))
            {
                return string.Empty;
            }

            // Errors use the same "j" type as layer 2 display text.
            string msg = "j" + error_message;

            return FormatMessage(msg);
        }

        /// <summary>
        /// Build parking lot message on display layer 2.
        /// </summary>
        /// <param name="messageType">Message type prefix.</param>
        /// <param name="message">Message body.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetParkinglotMessage(
            string messageType,
            string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }

            string msg;

            // Without a type the body is sent as-is. With a type it becomes "TYPE: body".
            if (string.IsNullOrEmpty(messageType))
            {
                msg = "j" + message;
            }
            else
            {
                msg = "j" + messageType + ": " + message;
            }

            return FormatMessage(msg);
        }

        /// <summary>
        /// Build notification message on display layer 2.
        /// </summary>
        /// <param name="msg">Notification text.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetNotificationMessage(
            string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return string.Empty;
            }

            string notify = "j" + msg;

            return FormatMessage(notify);
        }

        /// <summary>
        /// Build park information message on display layer 2.
        /// </summary>
        /// <param name="parkExtension">Park extension.</param>
        /// <param name="parkStatus">Park status.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetParkInformationMessage(
            string parkExtension,
            ParkState parkStatus)
        {
            // parkStatus is not used. Only the extension is shown, for example "jPARK AT:123"
            // framed as "012jPARK AT:123".
            if (string.IsNullOrEmpty(parkExtension))
            {
                return string.Empty;
            }

            string prkInfo = "j" + string.Format("PARK AT:{0}", parkExtension);

            return FormatMessage(prkInfo);
        }

        /// <summary>
        /// Build calls in queue message on display layer 2.
        /// </summary>
        /// <param name="queueId">Queue id.</param>
        /// <param name="calls">Number of calls.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetCallsInQueueMessage(
            string queueId,
            int calls)
        {
            if (string.IsNullOrEmpty(queueId))
            {
                return string.Empty;
            }

            // Queue "Q1" with 4 calls gives "jQ1:4", framed as "005jQ1:4".
            string queue = "j" + string.Format("{0}:{1}", queueId, calls.ToString());

            return FormatMessage(queue);
        }

        /// <summary>
        /// Build server status message.
        /// </summary>
        /// <param name="serverName">Server name.</param>
        /// <param name="status">Server status.</param>
        /// <returns>Renrodor protocol message.</returns>
        public string GetServerStatusMessage(
            string serverName,
            ServerStatus status)
        {
            return string.Empty;
        }

        #endregion

        private void parseMessage(IRenrodorApplicationClientInterface client, string msg)
        {
        }

        /// <summary>
        /// SPOKCTI Generic Message protocol is a bi-direction message protocol.
        /// 
        /// buffer__ is a requrement according to the protocol.
        /// </summary>
        /// <param name="client">Client Application.</param>
        /// <param name="msg">Server message to parse.</param>
        public void ParseRequest(IRenrodorApplicationClientInterface client, string msg)
        {
            try
            {
                buffer__ += msg;

                // Each pass removes one frame from the front of buffer__. The loop ends when the
                // buffer is empty or holds only a length prefix.
                while (!string.IsNullOrEmpty(buffer__))
                {
                    // A buffer of three characters or fewer cannot hold a prefix plus any body, so
                    // it is kept for the next call.
                    if (buffer__.Length <= 3)
                        break;

                    int iMsg;
                    string sMsg = buffer__.Substring(0, 3);
                    // The first three characters must be digits. Otherwise the error is logged and
                    // the buffered text is discarded, so later reads can still be parsed.
                    if (!int.TryParse(sMsg, out iMsg))
                    {
                        log.Error(string.Format("ParseRequest: invalid length prefix {0}", sMsg));
                        buffer__ = string.Empty;
                        break;
                    }
                    if (iMsg > 0)
                    {
                        // The body is read from index 4, which skips one character after the
                        // three-digit length. With "005Xhello" the body is "hello". If fewer than
                        // iMsg characters have arrived, Substring throws and the partial frame
                        // stays buffered.
                        sMsg = buffer__.Substring(4, iMsg);
                        if (!string.IsNullOrEmpty(sMsg))
                        {
                            parseMessage(client, sMsg);
                        }
                    }
                    // Drops the prefix, the separator and the body, leaving any following frames.
                    // A zero length drops just the four header characters.
                    sMsg = buffer__.Substring(4 + iMsg);
                    buffer__ = sMsg;
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are logged and not rethrown, so one malformed or partial read never
                // reaches the caller.
                log.Error(string.Format("ParseRequest: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }
   }
}
