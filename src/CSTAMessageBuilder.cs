/*
 * Turns agent, session, monitoring and call-control operations into serialized CSTA request
 * strings, and decodes incoming message strings back into objects. Each Build method checks its
 * required arguments, fills an object graph from the Renrodor_CSTA2OAI types and passes it to the
 * shared Serializer with two empty strings. The only state is that one serializer: the constructor
 * creates it, the CSTASerializer property can replace it, and every method reads the field at call
 * time, so a replacement affects all later calls. The builder enforces no call order; session ids
 * and call ids come from the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;
using Renrodor_CSTA2OAI;

namespace TorneLio
{
    public class CSTAMessageBuilder : IMessageBuilder
    {
        #region Class Instance Variables and Constructor

        /// <summary>
        /// The single serializer used by every encode and decode in this class; it can become null
        /// only through the property setter.
        /// </summary>
        private Serializer serializer__;

        /// <summary>
        /// Lets callers swap in a different Serializer. The setter accepts null. After that,
        /// DecodeMessageType throws its own NullReferenceException, and every other method fails
        /// with the runtime's NullReferenceException when it dereferences the field.
        /// </summary>
        public Serializer CSTASerializer
        {
            get { return this.serializer__; }
            set { this.serializer__ = value; }
        }

        /// <summary>
        /// Creates a default Serializer so the builder works right away without the property being
        /// set.
        /// </summary>
        public CSTAMessageBuilder()
        {
            this.serializer__ = new Serializer();
        }

        #endregion

        #region IMessage Interface Implementation

        /// <summary>
        /// One logger shared by all instances. MethodBase.GetCurrentMethod().DeclaringType names it
        /// after this class without a hard-coded type reference.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Returns whatever the serializer decodes, unchanged. Unlike DecodeMessageType, it does no
        /// null or empty check on the serializer or the message, so those cases are left to
        /// Serializer.decode.
        /// </summary>
        public object DecodeMessage(string message)
        {
            return this.serializer__.decode(message);
        }

        /// <summary>
        /// Reports the short type name of a decoded message. It returns string.Empty for a null or
        /// empty input, or when decoding yields null, so callers can test for an empty result
        /// instead of catching errors.
        /// </summary>
        public string DecodeMessageType(string message)
        {
            if (this.serializer__ == null)
                throw new System.NullReferenceException("invalid serializer");

            if (string.IsNullOrEmpty(message) == true)
                return string.Empty;

            // The whole message is decoded to find its type, so this costs as much as
            // DecodeMessage. A caller that needs both the type and the object decodes twice.
            object oDataClass = this.serializer__.decode(message);
            if (oDataClass == null)
                return string.Empty;

            // Logs the full type name before it is shortened, which keeps the namespace visible in
            // debug output.
            log.Debug(string.Format("DecodeMessageType: message type = {0}", oDataClass.GetType().ToString()));

            //  CSTA2OAI.XYZ to get XYZ
            return oDataClass.GetType().ToString().Split('.')[1];
        }


        /// <summary>
        /// Builds a SetAgentState request that logs the agent in. deviceId and agentId are
        /// required. The ArgumentNullException is raised for empty strings as well as null, and its
        /// argument is the label passed to the constructor.
        /// </summary>
        public string BuildAgentLoginRequest(string deviceId, string agentId, string agentPassword, string acdGroup)
        {
            if (string.IsNullOrEmpty(deviceId))
                throw new System.ArgumentNullException("device id");
            if (string.IsNullOrEmpty(agentId))
                throw new System.ArgumentNullException("agent id");

            SetAgentState request = new SetAgentState()
            {
                AgentID = agentId,
                Device = deviceId,
                RequestedAgentState = AgentState.LOGIN
            };
            // Password and Group are assigned only when non-empty, so an empty string leaves the
            // property at the value SetAgentState starts with rather than an empty value.
            if (!string.IsNullOrEmpty(agentPassword))
                request.Password = agentPassword;
            if (!string.IsNullOrEmpty(acdGroup))
                request.Group = acdGroup;

            // Also take note on 2 blank input, they are for namespace and messageID parameters
            // Using input string = "", serializer will remove those 2 attributes in the compose XML
            // If you input some values for those attribute, the value will persist during serialization
            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Only the device is needed to query agent state, so a GetAgentState request carries just
        /// the Device field.
        /// </summary>
        public string BuildGetAgentStateRequest(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                throw new System.ArgumentNullException("device id");

            GetAgentState request = new GetAgentState()
            {
                Device = deviceId
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }


        /// <summary>
        /// Maps the client-side agent state to the CSTA AgentState and builds a SetAgentState
        /// request. Only deviceId is validated; agentId is copied as given, even if null or empty.
        /// </summary>
        public string BuildSetAgentStateRequest(string deviceId, string agentId, RenrodorApplicationClientBase.AgentState agentState, string reasonCode)
        {
            if (string.IsNullOrEmpty(deviceId))
                throw new System.ArgumentNullException("device id");

            SetAgentState request = new SetAgentState()
            {
                AgentID = agentId,
                Device = deviceId
            };

            // The switch has six cases: ready→READY, notready→NOT_READY, logout→LOGOUT,
            // auxwork→WORK_NOT_READY, aftercall→WORK_READY, busy→BUSY. There is no default branch,
            // so any other value leaves RequestedAgentState as SetAgentState initializes it, and
            // the request is still serialized.
            switch (agentState)
            {
                case RenrodorApplicationClientBase.AgentState.ready:
                    request.RequestedAgentState = AgentState.READY;
                    break;
                case RenrodorApplicationClientBase.AgentState.notready:
                    request.RequestedAgentState = AgentState.NOT_READY;
                    break;
                case RenrodorApplicationClientBase.AgentState.logout:
                    request.RequestedAgentState = AgentState.LOGOUT;
                    break;
                // auxwork maps to WORK_NOT_READY and aftercall to WORK_READY; the two client names
                // do not match the CSTA names one to one, so keep these pairings together when
                // editing.
                case RenrodorApplicationClientBase.AgentState.auxwork:
                    request.RequestedAgentState = AgentState.WORK_NOT_READY;
                    break;
                case RenrodorApplicationClientBase.AgentState.aftercall:
                    request.RequestedAgentState = AgentState.WORK_READY;
                    break;
                case RenrodorApplicationClientBase.AgentState.busy:
                    request.RequestedAgentState = AgentState.BUSY;
                    break;
            }

            // As in the login request, a reason code is attached only when it is non-empty.
            if (!string.IsNullOrEmpty(reasonCode))
                request.ReasonCode = reasonCode;

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a QueryReasonCode request for the given reason-code type. There is no validation,
        /// because the argument is a value of the ReasonCodeType type.
        /// </summary>
        public string BuildQueryReasonCodes(ReasonCodeType reasonCodeType)
        {
            QueryReasonCode request = new QueryReasonCode()
            {
                ReasonType = reasonCodeType
            };

            string request_string = this.serializer__.Serialize(request, "", "");
            
            return request_string;

        }

        /// <summary>
        /// SystemQuery takes no parameters, so the request is serialized straight from a fresh
        /// instance.
        /// </summary>
        public string BuildSystemQuery()
        {
            SystemQuery request = new SystemQuery();

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }


        /// <summary>
        /// Builds a StartApplicationSession request. Only applId and ecmaProtocol are validated.
        /// sessionID, user and password go into ApplicationSpecificInfo as given, and duration is
        /// copied without a range check.
        /// </summary>
        public string BuildStartAppSession(string sessionID, int duration, string applId, string user, string password, string ecmaProtocol)
        {
            if (string.IsNullOrEmpty(applId))
                throw new System.ArgumentNullException("application id");
            if (string.IsNullOrEmpty(ecmaProtocol))
                throw new System.ArgumentNullException("ECMA protocol version");

            // Native is always false here and Scx_requestedHBT is fixed at 0. Neither can be
            // changed through this method's parameters.
            StartApplicationSession request = new StartApplicationSession()
            {
                ApplicationSpecificInfo = new ApplicationSpecificInfo() { SessionID = sessionID, User = user, Password = password, Native = false },
                ApplicationInfo = new ApplicationInfo() { ApplicationID = applId },
                RequestedProtocolVersions = new RequestedProtocolVersions() { ProtocolVersion = ecmaProtocol },
                Extensions = new SAS_Extensions() { Scx_requestedHBT = 0 },
                RequestedSessionDuration = duration
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a ResetApplicationSessionTimer request for an existing session. The session id is
        /// required, while duration is passed through unchecked, including zero or negative values.
        /// </summary>
        public string BuildResetAppSessionRequest(string sessionID, int duration)
        {
            if (string.IsNullOrEmpty(sessionID))
                throw new System.ArgumentNullException("session id");

            ResetApplicationSessionTimer request = new ResetApplicationSessionTimer()
            {
                SessionID = sessionID,
                RequestedSessionDuration = duration
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a StopApplicationSession request. The session id is required. reason is not
        /// checked and goes into SessionEndReason.DefinedEndReason even when null.
        /// </summary>
        public string BuildStopAppSessionRequest(string sessionID, string reason)
        {
            if (string.IsNullOrEmpty(sessionID))
                throw new System.ArgumentNullException("session id");

            StopApplicationSession request = new StopApplicationSession()
            {
                SessionID = sessionID,
                SessionEndReason = new SessionEndReason() { DefinedEndReason = reason }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }


        /// <summary>
        /// Starts monitoring one device. The extension becomes the MonitorObject's DeviceObject
        /// value, and the session id travels in the private-data extension, so both are required.
        /// </summary>
        public string BuildStartMonitorRequest(string sessionID, string extension)
        {
            if (string.IsNullOrEmpty(sessionID))
                throw new System.ArgumentNullException("session id");
            if (string.IsNullOrEmpty(extension))
                throw new System.ArgumentNullException("extension");

            MonitorStart request = new MonitorStart()
            {
                MonitorObject = new MonitorObject() { DeviceObject = new DeviceObject() { Value = extension } },

                // Extensions are specific to Renrodor CTI interface implementation, not part of ECMA CSTA Phase III
                Extensions = new MS_Extensions()
                {
                    PrivateData = new PrivateData()
                    {
                        PrivateData_private = new PrivateData_private() { Scx_sessionID = sessionID }
                    }
                }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a MonitorStop request. The extension argument is written into MonitorCrossRefID,
        /// and the session id is carried in the same private-data extension that the start request
        /// uses. Both arguments are required.
        /// </summary>
        public string BuildStopMonitorRequest(string sessionID, string extension)
        {
            if (string.IsNullOrEmpty(sessionID))
                throw new System.ArgumentNullException("session id");
            if (string.IsNullOrEmpty(extension))
                throw new System.ArgumentNullException("extension");
            MonitorStop request = new MonitorStop()
            {
                MonitorCrossRefID = extension,

                // Extensions are specific to Renrodor CTI interface implementation, not part of ECMA CSTA Phase III
                Extensions = new MS_Extensions()
                {
                    PrivateData = new PrivateData()
                    {
                        PrivateData_private = new PrivateData_private() { Scx_sessionID = sessionID }
                    }
                }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;

        }


        /// <summary>
        /// Builds an AlternateCall request from two connections, each a call id plus device id
        /// pair. All four values are required, and the active pair and held pair are assigned to
        /// separate fields, so their order matters.
        /// </summary>
        public string BuildAlternateCallRequest(string active_callid, string active_deviceid,
                                                 string held_callid, string held_deviceid)
        {
            if (string.IsNullOrEmpty(active_callid))
                throw new System.ArgumentNullException("active call id");
            if (string.IsNullOrEmpty(active_deviceid))
                throw new System.ArgumentNullException("active device id");
            if (string.IsNullOrEmpty(held_callid))
                throw new System.ArgumentNullException("held call id");
            if (string.IsNullOrEmpty(held_deviceid))
                throw new System.ArgumentNullException("held device id");

            AlternateCall request = new AlternateCall()
            {
                ActiveCall = new ConnectionID() { CallID = active_callid, DeviceID = active_deviceid },
                HeldCall = new ConnectionID() { CallID = held_callid, DeviceID = held_deviceid }

            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds an AnswerCall request that names the connection to answer by call id and device
        /// id; both are required.
        /// </summary>
        public string BuildAnswerCallRequest(string callid, string deviceid)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");

            AnswerCall request = new AnswerCall()
            {
                CallToBeAnswered = new ConnectionID() { CallID = callid, DeviceID = deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a ConferenceCall request with the same validation and active/held connection
        /// layout as the alternate-call request.
        /// </summary>
        public string BuildConferenceCallRequest(string active_callid, string active_deviceid,
                                                 string held_callid, string held_deviceid)
        {
            if (string.IsNullOrEmpty(active_callid))
                throw new System.ArgumentNullException("active call id");
            if (string.IsNullOrEmpty(active_deviceid))
                throw new System.ArgumentNullException("active device id");
            if (string.IsNullOrEmpty(held_callid))
                throw new System.ArgumentNullException("held call id");
            if (string.IsNullOrEmpty(held_deviceid))
                throw new System.ArgumentNullException("held device id");

            ConferenceCall request = new ConferenceCall()
            {
                ActiveCall = new ConnectionID() { CallID = active_callid, DeviceID = active_deviceid },
                HeldCall = new ConnectionID() { CallID = held_callid, DeviceID = held_deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a ConsultationCall request. The existing connection and destination are required,
        /// and consultType is passed through to ConsultOptions unchanged.
        /// </summary>
        public string BuildConsultationCallRequest(string callid, string deviceid, string destination, ConsultOptionType consultType)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");
            if (string.IsNullOrEmpty(destination))
                throw new System.ArgumentNullException("destination");

            ConsultationCall request = new ConsultationCall()
            {
                ExistingCall = new ConnectionID() { CallID = callid, DeviceID = deviceid },
                ConsultedDevice = new DeviceObject() { Value = destination },
                ConsultOptions = consultType
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a GenerateDigits request on one connection. The digit mode is always DTMF, and
        /// the digit string is sent as given after the non-empty check; its characters are not
        /// validated here.
        /// </summary>
        public string BuildGenerateDigitsRequest(string callid, string deviceid, string digits)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");
            if (string.IsNullOrEmpty(digits))
                throw new System.ArgumentNullException("digits");

            GenerateDigits request = new GenerateDigits()
            {
                ConnectionToSendDigits = new ConnectionID() { CallID = callid, DeviceID = deviceid },
                CharactersToSend = digits,
                DigitMode = DigitMode.DTMF
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a HoldCall request for the given connection; both ids are required.
        /// </summary>
        public string BuildHoldCallRequest(string callid, string deviceid)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");

            HoldCall request = new HoldCall()
            {
                CallToBeHeld = new ConnectionID() { CallID = callid, DeviceID = deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a MakeCall request. The originating extension and the destination are each
        /// wrapped in a DeviceObject, and both must be non-empty.
        /// </summary>
        public string BuildMakeCallRequest(string extension, string destination)
        {
            if (string.IsNullOrEmpty(extension))
                throw new System.ArgumentNullException("calling device");
            if (string.IsNullOrEmpty(destination))
                throw new System.ArgumentNullException("destination");

            MakeCall request = new MakeCall()
            {
                CallingDevice = new DeviceObject() { Value = extension },
                CalledDirectoryNumber = new DeviceObject() { Value = destination }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a ParkCall request. Only the connection ids are validated; parkextension is
        /// assigned to ParkTo as given, including null or empty.
        /// </summary>
        public string BuildParkCallRequest(string callid, string deviceid, string parkextension)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");

            ParkCall request = new ParkCall()
            {
                Parking = new ConnectionID() { CallID = callid, DeviceID = deviceid },
                ParkTo = parkextension
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a ReconnectCall request with the same four required ids and active/held layout as
        /// the alternate-call and conference requests.
        /// </summary>
        public string BuildReconnectCallRequest(string active_callid, string active_deviceid,
                                                 string held_callid, string held_deviceid)
        {
            if (string.IsNullOrEmpty(active_callid))
                throw new System.ArgumentNullException("active call id");
            if (string.IsNullOrEmpty(active_deviceid))
                throw new System.ArgumentNullException("active device id");
            if (string.IsNullOrEmpty(held_callid))
                throw new System.ArgumentNullException("held call id");
            if (string.IsNullOrEmpty(held_deviceid))
                throw new System.ArgumentNullException("held device id");

            ReconnectCall request = new ReconnectCall()
            {
                ActiveCall = new ConnectionID() { CallID = active_callid, DeviceID = active_deviceid },
                HeldCall = new ConnectionID() { CallID = held_callid, DeviceID = held_deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Releasing a call is expressed as a ClearConnection request on one connection, so only
        /// that party's connection is named.
        /// </summary>
        public string BuildReleaseCallRequest(string callid, string deviceid)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");

            ClearConnection request = new ClearConnection()
            {
                ConnectionToBeCleared = new ConnectionID() { CallID = callid, DeviceID = deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a RetrieveCall request that names the held connection to bring back; both ids are
        /// required.
        /// </summary>
        public string BuildRetrieveCallRequest(string callid, string deviceid)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");

            RetrieveCall request = new RetrieveCall()
            {
                CallToBeRetrieved = new ConnectionID() { CallID = callid, DeviceID = deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a SingleStepTransferCall request. The active connection moves straight to the
        /// destination device, so no held connection is involved; all three arguments are required.
        /// </summary>
        public string BuildSingleStepTransferCallRequest(string callid, string deviceid, string destination)
        {
            if (string.IsNullOrEmpty(callid))
                throw new System.ArgumentNullException("call id");
            if (string.IsNullOrEmpty(deviceid))
                throw new System.ArgumentNullException("device id");
            if (string.IsNullOrEmpty(destination))
                throw new System.ArgumentNullException("destination");

            SingleStepTransferCall request = new SingleStepTransferCall()
            {
                ActiveCall = new ConnectionID() { CallID = callid, DeviceID = deviceid },
                TransferredTo = new DeviceObject() { Value = destination }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Builds a TransferCall request with the active/held pair layout; all four ids are
        /// required.
        /// </summary>
        public string BuildTransferCallRequest(string active_callid, string active_deviceid,
                                                string held_callid, string held_deviceid)
        {
            if (string.IsNullOrEmpty(active_callid))
                throw new System.ArgumentNullException("active call id");
            if (string.IsNullOrEmpty(active_deviceid))
                throw new System.ArgumentNullException("active device id");
            if (string.IsNullOrEmpty(held_callid))
                throw new System.ArgumentNullException("held call id");
            if (string.IsNullOrEmpty(held_deviceid))
                throw new System.ArgumentNullException("held device id");

            TransferCall request = new TransferCall()
            {
                ActiveCall = new ConnectionID() { CallID = active_callid, DeviceID = active_deviceid },
                HeldCall = new ConnectionID() { CallID = held_callid, DeviceID = held_deviceid }
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        /// <summary>
        /// Registers a terminal against a list of DNs. A null list raises ArgumentNullException,
        /// while an empty list raises ArgumentException, so the two cases can be told apart. The
        /// list object itself is assigned to MonitorDNList, so changes the caller makes to it
        /// before serialization show up in the output.
        /// </summary>
        public string BuildRegisterTerminalDN(string terminal_id, List<DN> dnList)
        {
            if (string.IsNullOrEmpty(terminal_id))
                throw new System.ArgumentNullException("terminal id");
            if (dnList == null)
                throw new System.ArgumentNullException("list of DN");
            if (dnList.Count == 0)
                throw new System.ArgumentException("Empty list of DN");

            RegisterTerminalDN request = new RegisterTerminalDN()
            {
                TerminalId = terminal_id,
                MonitorDNList = dnList
            };

            string request_string = this.serializer__.Serialize(request, "", "");

            return request_string;
        }

        #endregion
    }
}
