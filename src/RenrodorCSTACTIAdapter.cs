/*
 * Connects a desktop telephony client to a CSTA server. User-interface requests are checked
 * against the connection and session state, turned into wire strings by a PBX-specific adapter,
 * sent, and remembered as the single outstanding request. Server replies come back as strings
 * through HandleMessage, are decoded, and are dispatched by type name to handlers; these clear the
 * outstanding request, update the shared global form and usually mark the link up. Startup is a
 * chain of replies: session start, then monitor, terminal registration, system query, the three
 * reason-code queries and finally an agent-state query. Three timers resend unanswered requests,
 * keep the session alive and retry terminal registration, and they all work on the same connection
 * and session status fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

using log4net;
using log4net.Config;

using static TorneLio.RenrodorApplicationClientBase;
using Renrodor_CSTA2OAI;
using Renrodor.Connection;
using Renrodor.Connection.RenrodorRabbit;
using Renrodor.Connection.RenrodorSocket;

namespace TorneLio
{

    /// <summary>
    /// Implements both the client's CTI interface and the connection's message callback, so one
    /// instance sends requests and also receives every decoded reply. Most members need Connection
    /// assigned, which Start does, and the global form present, which validateForm enforces by
    /// throwing.
    /// </summary>
    public class RenrodorCSTACTIAdapter : IRenrodorCTIInterface, IHandleMessage
    {
        #region Public Properties

        /// <summary>
        /// Holds the cross-reference from the last MonitorStart reply. The same value is used as
        /// the terminal id for RegisterTerminalDN. It is emptied by a MonitorStop reply and after
        /// the single delayed registration retry.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string MonitorCrossRefId
        {
            get { return monitorCrossRefId__; }
            set { monitorCrossRefId__ = value; }
        }

        /// <summary>
        /// Start overwrites this with the connection's own configuration object, so anything
        /// assigned before Start is replaced.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public IConnectionConfiguration ConnectionConfiguration
        {
            get { return config__; }
            set { config__ = value; }
        }

        /// <summary>
        /// Set by SetLastMessageSent and again by every resend. WaitForResponseThread measures its
        /// 2-second resend threshold from this time.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public DateTime MessageSentTime
        {
            get { return messageSentTime__; }
        }

        /// <summary>
        /// The setter writes the session state directly; it does not update the form or touch any
        /// timer, unlike the handlers that change state.
        /// </summary>
        public ApplicationSessionState ApplicationSessionStatus
        {
            get { return sessionStatus__; }
            set { sessionStatus__ = value; }
        }

        /// <summary>
        /// Null until Start or a caller assigns it. The request methods read Connection.Connected
        /// without a null check, so calling them before Start throws NullReferenceException.
        /// </summary>
        public IRenrodorConnection Connection
        {
            get;
            set;
        }

        /// <summary>
        /// Empty until a positive StartApplicationSession reply supplies it. It is emptied when the
        /// session stops, expires or is abandoned. While empty, keep-alives are skipped and Stop
        /// sends no stop messages.
        /// </summary>
        internal string SessionId
        {
            get;
            set;
        }

        /// <summary>
        /// MakeCall, ConsultCall and SingleStepTransferCall set this to their destination. Answer,
        /// park, reconnect, release and retrieve requests clear it. Its current value is handed to
        /// the adapter with each ConferencedEvent.
        /// </summary>
        protected string LastNumberDialed
        {
            get;
            set;
        }

        /// <summary>
        /// The timer used by StartRegisterDNTimer for one delayed RegisterTerminalDN retry; it is
        /// settable so another ITimer can be supplied.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ITimer RegisterDNTimer
        {
            get { return registerDNTimer__; }
            set { registerDNTimer__ = value; }
        }

        /// <summary>
        /// Transport state kept by this adapter, separate from Connection.Connected. It is the
        /// value WaitForResponseThread and the keep-alive thread test before acting.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ConnestionStatus ConnectedStatus
        {
            get { return connectedStatus__; }
            set { connectedStatus__ = value; }
        }

        /// <summary>
        /// The timer whose ticks run WaitForResponseThread while a request is outstanding.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ITimer WaitForResponseTimer
        {
            get { return request_timer__; }
            set { request_timer__ = value; }
        }

        /// <summary>
        /// The timer whose ticks run ResetApplicationSessionTimerThread, which decides when to send
        /// keep-alives or out-of-service monitor probes.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ITimer ResetApplicationSessionTimer
        {
            get { return session_timer__; }
            set { session_timer__ = value; }
        }

        /// <summary>
        /// Builds the session, monitor, registration and query messages, and decodes every incoming
        /// message and message type name. Call-control request strings come from the adapter
        /// instead.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public IMessageBuilder MessageBuilder
        {
            get { return msgBuilder__; }
            set { msgBuilder__ = value; }
        }

        /// <summary>
        /// All elapsed-time decisions go through this: the 2-second resend threshold, the
        /// sessionDuration__ abandonment check and the 15-second keep-alive spacing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ITimeElapsed TimeElapsedChecker
        {
            get { return timeElapsedChecker__; }
            set { timeElapsedChecker__ = value; }
        }

        /// <summary>
        /// Counts resends of the current request. Every SetLastMessageSent call sets it back to
        /// zero, so each new request gets its own allowance.
        /// </summary>
        public int ResendCount
        {
            get { return resend_count__; }
        }

        /// <summary>
        /// True from a non-empty SetLastMessageSent until a reply, disconnect or timeout clears it.
        /// While it is true, SendResetApplicationSessionTimer sends nothing.
        /// </summary>
        public bool WaitForResponse
        {
            get { return waitForResponse__; }
        }

        /// <summary>
        /// Set when the session goes out of service. The keep-alive thread then refreshes the form
        /// once and clears it, so the "attempt to reconnect" text is not pushed on every tick.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool UpdateSystemStatus
        {
            get { return updateSystemStatus__; }
            set { updateSystemStatus__ = value; }
        }

        /// <summary>
        /// The last certificate result reported by the connection. OnReconnectFailure picks its
        /// status-bar text from it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool IsTLSCertValid
        {
            get { return isTLSCertValid__; }
            set { isTLSCertValid__ = value; }
        }

        /// <summary>
        /// Always true at this level; it is virtual so an adapter-specific subclass can report
        /// otherwise.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public virtual bool SupportOriginatingExtensionSelection
        {
            get { return true; }
        }

        /// <summary>
        /// The keep-alive clock. ResetApplicationSessionTimerThread sends a reset once 15 seconds
        /// have passed since this time. It is stamped both when a reset is sent and when the
        /// positive reply arrives.
        /// </summary>
        public DateTime ResetSessionTime
        {
            get;
            set;
        }

        /// <summary>
        /// WaitForResponseThread gives up on a stalled session start and begins a fresh one once
        /// sessionDuration__ seconds have passed since this time.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public DateTime SessionStartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Exposes the one outstanding request. Assigning through this setter does not start or
        /// stop the wait timer or reset the resend count, unlike SetLastMessageSent.
        /// </summary>
        public string LastMessageSent
        {
            get { return lastMessageSent__; }
            set { lastMessageSent__ = value; }
        }

        /// <summary>
        /// The PBX-specific adapter that builds call-control messages and handles call events. It
        /// starts as defaultAdapter and may be swapped by HandleSystemQueryResponse.
        /// </summary>
        public IRenrodorCSTACTIInterface CSTACTIInterface
        {
            get { return cstaInterface__; }
            set { cstaInterface__ = value; }
        }

        /// <summary>
        /// The call id of a park transfer running as a consultation call; empty when none is
        /// pending.
        /// </summary>
        public string SingleStepTransferParkCallId
        {
            get { return singleStepTransferParkCallID__; }
            set { singleStepTransferParkCallID__ = value; }
        }

        /// <summary>
        /// The park mode stored with that call id. It returns to none_ when the transfer is
        /// completed or cancelled.
        /// </summary>
        public ParkingLotFunctionEnum SingleStepTransferParkMode
        {
            get { return singleStepTransferParkMode__; }
            set { singleStepTransferParkMode__ = value; }
        }

        /// <summary>
        /// Returns the current list object. A reason-code reply may replace the list with the
        /// reply's own list, so a reference taken earlier can keep pointing at the old list.
        /// </summary>
        public List<ReasonCode> LogoffReasonCodes
        {
            get { return logoffReasonCodes__; }
        }

        /// <summary>
        /// Follows the same replace-or-clear rule as the logoff list. It is filled by the second
        /// step of the reason-code chain.
        /// </summary>
        public List<ReasonCode> NotReadyReasonCodes
        {
            get { return notreadyReasonCodes__; }
        }

        /// <summary>
        /// Follows the same replace-or-clear rule. It is filled by the last reason-code step, just
        /// before the agent state is queried.
        /// </summary>
        public List<ReasonCode> WorkReasonCodes
        {
            get { return workReasonCodes__; }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// A virtual factory read by the constructor. An override therefore runs before a derived
        /// class's constructor body. Each read of this property creates a new adapter instance.
        /// </summary>
        protected virtual IRenrodorCSTACTIInterface defaultAdapter
        {
            get { return new RenrodorGenericCSTA(); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Sets every field to its starting state (disconnected, unknown session, nothing
        /// outstanding), creates the default adapter, builder, clock and three timers, and reports
        /// the initial status to the form if one exists.
        /// </summary>
        public RenrodorCSTACTIAdapter()
        {
            // Any exception is logged and swallowed. Fields that follow the failing step keep
            // their default values, which can be null.
            try
            {
                updateSystemStatus__ = false;
                
                isTLSCertValid__ = true;
                
                resend_count__ = 0;
                
                waitForResponse__ = false;
                
                lastMessageSent__ = string.Empty;
                
                connectedStatus__ = ConnestionStatus.disconnected;
                
                sessionStatus__ = ApplicationSessionState.unknown;
                
                SessionStartTime = DateTime.Now;
                
                ResetSessionTime = DateTime.Now;
                
                SessionId = string.Empty;
                
                singleStepTransferParkCallID__ = string.Empty;
                
                singleStepTransferParkMode__ = ParkingLotFunctionEnum.none_;
                
                logoffReasonCodes__ = new List<Renrodor_CSTA2OAI.ReasonCode>();
                
                notreadyReasonCodes__ = new List<Renrodor_CSTA2OAI.ReasonCode>();
                
                workReasonCodes__ = new List<Renrodor_CSTA2OAI.ReasonCode>();
                
                // Goes through the virtual property, so a derived class can choose which adapter
                // it starts with.
                cstaInterface__ = defaultAdapter;
                
                msgBuilder__ = new CSTAMessageBuilder();

                timeElapsedChecker__ = new RenrodorTimeElapsed();
                
                // Sets how often WaitForResponseThread checks. A request is resent on the first
                // tick at least 2 seconds after it was sent or last resent, so resends come about
                // one tick apart.
                request_timer__ = new RenrodorTimer(6000);          // 6 seconds
                
                // Sets how often the keep-alive thread runs. With its 15-second threshold, a reset
                // goes out on the first tick at or past 15 seconds, about the third tick after the
                // previous reset.
                session_timer__ = new RenrodorTimer(5000);          // 5 seconds
                
                // StartRegisterDNTimer overwrites this interval with the value it is given, which
                // is 5000 ms from HandleRegisterTerminalDNResponse.
                registerDNTimer__ = new RenrodorTimer(5000);        // 5 seconds

                // The form may not exist when the adapter is built, so the status push is skipped
                // here instead of throwing the way validateForm would.
                if (RenrodorGlobalData.form__ != null)
                {
                    RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "initialization");
                }
            }
            catch (Exception e)
            {               
                log.Error(string.Format("RenrodorCSTACTIAdapter: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Reports the current adapter's name. The name changes if HandleSystemQueryResponse swaps
        /// in another adapter.
        /// </summary>
        public virtual string AdapterName
        {
            get
            {
                return cstaInterface__.AdapterName;
            }
        }

        /// <summary>
        /// Comes from the current adapter, so it too can change after a system query.
        /// </summary>
        public virtual string DefaultOriginatingExtension
        {
            get { return cstaInterface__.DefaultOriginatingExtension; }
        }

        /// <summary>
        /// Guard called at the start of almost every request and handler. A missing global form is
        /// logged and raised as NullReferenceException before any state is changed.
        /// </summary>
        protected void validateForm()
        {
            if (RenrodorGlobalData.form__ == null)
            {
                log.Error("validateForm: invalid form interface");
                throw new NullReferenceException("invalid form interface");
            }
        }

        /// <summary>
        /// Rejects a null or empty device id with ArgumentNullException and logs the rejection.
        /// Other ids (call ids, agent ids) are checked inline by the callers.
        /// </summary>
        protected void validateDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                log.Error("validateDeviceId: invalid device id");
                throw new ArgumentNullException("device id");
            }
        }

        /// <summary>
        /// Reports up only when both the transport is connected and the session is established.
        /// Registering, starting, recovering, out-of-service and failed sessions all report down.
        /// </summary>
        public LinkState LinkState
        {
            get
            {
                if ((connectedStatus__ == ConnestionStatus.connected) &&
                    (sessionStatus__ == ApplicationSessionState.established))
                {
                    return LinkState.up;
                }

                return LinkState.down;
            }
        }

        /// <summary>
        /// The answer depends only on the current adapter, so it can change after a system query
        /// swaps adapters.
        /// </summary>
        public virtual bool SupportACDFunction(RenrodorApplicationClientBase.AgentState agentState)
        {
            return cstaInterface__.SupportACDFunction(agentState);
        }
        public virtual bool SupportACDReasonCode(RenrodorApplicationClientBase.AgentState agentState)
        {
            return cstaInterface__.SupportACDReasonCode(agentState);
        }

        /// <summary>
        /// Checks run in order: form, device id, agent id, each throwing on failure. A request is
        /// sent only when the connection is up and the session established. A wrong state does not
        /// throw; it is logged and shown on the status bar.
        /// </summary>
        public virtual void AgentLogin(string deviceId, string agentId, string agentPassword, string acdGroup)
        {
            validateForm();

            validateDeviceId(deviceId);

            // Only the agent id is required; agentPassword and acdGroup reach the adapter as they
            // are, even when empty.
            if (string.IsNullOrEmpty(agentId))
            {
                throw new ArgumentNullException("agent id");
            }

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    string msg = cstaInterface__.BuildAgentLoginString(deviceId, agentId, agentPassword, acdGroup);

                    // If Send throws, the exception propagates and nothing is recorded as
                    // outstanding.
                    Connection.Send(msg);

                    // Recording the request after it is sent lets WaitForResponseThread resend it
                    // up to three times if no reply arrives.
                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("AgentLogin: Unable to log the agent into the ACD invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to log the agent into the ACD (error=session not established)");
                }
            }
            else
            {
                log.Error("AgentLogin: Unable to log the agent into the ACD invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to log the agent into the ACD (error=not connected)");
            }
        }

        /// <summary>
        /// Uses the same gates as AgentLogin. agentId and reasonCode are not checked here and go to
        /// the adapter unchanged.
        /// </summary>
        public virtual void SetAgentState(string deviceId, string agentId, RenrodorApplicationClientBase.AgentState agentState, string reasonCode)
        {
            validateForm();

            validateDeviceId(deviceId);

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // The reply goes to HandleSetAgentStateResponse. Unlike most reply handlers,
                    // that one does not call SetLinkUp.
                    string msg = cstaInterface__.BuildSetAgentStateString(deviceId, agentId, agentState, reasonCode);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("SetAgentState: Unable to set the agent state invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to set agent state (error=session not established)");
                }
            }
            else
            {
                log.Error("SetAgentState: Unable to set the agent state invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to set agent state (error=not connected)");
            }
        }

        /// <summary>
        /// Does not throw. A NotSupportedException yields its message alone; any other exception
        /// yields "Type = message"; both return false.
        /// </summary>
        public virtual bool HandleButtonPressRequest(int buttonId, out string error_message)
        {
            error_message = string.Empty;

            try
            {
                // The adapter's own result and message are passed through unchanged when it does
                // not throw.
                return cstaInterface__.HandleButtonPressRequest(buttonId, out error_message);
            }
            catch (NotSupportedException ex1)
            {
                log.Error(string.Format("HandleButtonPressRequest: {0} = {1}", ex1.GetType().ToString(), ex1.Message));
                error_message = ex1.Message;
            }
            catch (Exception ex2)
            {
                log.Error(string.Format("HandleButtonPressRequest: {0} = {1}", ex2.GetType().ToString(), ex2.Message));
                error_message = string.Format("{0} = {1}", ex2.GetType().ToString(), ex2.Message);
            }

            return false;
        }

        /*
         * Applicaton Defined Buttons.
         */
        [ExcludeFromCodeCoverage]
        protected bool doApplicationDefinedButtonPress(int buttonId, out string error_message)
        {
            // Hands application-defined buttons straight to the form's own handler, bypassing the
            // adapter. A missing form is logged and thrown the same way validateForm does it.
            log.Debug(string.Format("doApplicationDefinedButtonPress(buttonId={0})", buttonId.ToString()));

            error_message = string.Empty;

            if (RenrodorGlobalData.form__ == null)
            {
                log.Error("doApplicationDefinedButtonPress: invalid form object");

                throw new NullReferenceException("invalid form interface");
            }

            return RenrodorGlobalData.form__.HandleButtonPressRequest(buttonId, out error_message);
        }

        public void PressButton(uint btnId)
        {
            throw new NotImplementedException("Press button is not a supported feature");
        }

        /// <summary>
        /// Names match exactly and case-sensitively: "MAKE CALL" and "MAKECALL" both return true,
        /// but "Make Call" falls to default and returns false. Some groups are answered here,
        /// others by the adapter, and the park group by configuration.
        /// </summary>
        public virtual bool SupportFunction(string fname)
        {
            log.Debug(string.Format("SupportFunction(name='{0}')", fname));

            switch (fname)
            {
                // Agent functions differ between PBX adapters, so the adapter decides.
                case "AGENT ACW":
                case "AGENT AFTER CALL":
                case "AGENT AFTERCALL":
                case "AGENT BUSY":
                case "AGENT LOGIN":
                case "AGENT LOGOUT":
                case "AGENT NOT READY":
                case "AGENT NOTREADY":
                case "AGENT READY":
                case "AGENT WORK":
                    return cstaInterface__.SupportFunction(fname);

                // Basic call control is reported as supported for every adapter, without asking
                // it.
                case "ANSWER":
                case "CANCEL CONSULT":
                case "CANCEL CONFERENCE":
                case "CANCEL TRANSFER":
                case "CANCEL":
                case "COMPLETE CONFERENCE":
                case "COMPLETE TRANSFER":
                case "CONSULT":
                case "HOLD":
                case "INITIATE CONFERENCE":
                case "INITIATE TRANSFER":
                case "LINE":
                case "LINE APPEARANCE":
                case "MAKECALL":
                case "MAKE CALL":
                case "RELEASE":
                case "RETRIEVE":
                case "RETRIEVE HOLD":
                case "START CONFERENCE":
                case "START TRANSFER":
                case "UNHOLD":
                    return true;

                // Alternate, blind or single-step transfer and digit features depend on the
                // adapter.
                case "ALTERNATE HOLD":
                case "BLINDTRANSFER":
                case "BLIND TRANSFER":
                case "DTMF":
                case "GENERATE DIGITS":
                case "SINGLE STEP TRANSFER":
                case "SWAPHOLD":
                case "SWAP HOLD":
                    return cstaInterface__.SupportFunction(fname);

                // Park features depend only on configuration: with a non-empty ParkinglotURI they
                // return true whatever the adapter is.
                case "CANCEL RETRIEVE PARK":
                case "CANCEL UNPARK":
                case "COMPLETE PARK":
                case "INITIATE PARK":
                case "JOIN PARK":
                case "JOIN RETRIEVE PARK":
                case "JOIN UNPARK":
                case "PARK":
                case "START PARK":
                case "RETRIEVE PARK":
                case "UNPARK":
                    if (!string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
                    {
                        return true;
                    }

                    return false;

                // Drop, join and pickup names are also left to the adapter.
                case "DROP":
                case "JOIN":
                case "PICK":
                case "PICKUP":
                    return cstaInterface__.SupportFunction(fname);

                // Any name not listed, including a listed name in different case or spacing, is
                // reported unsupported.
                default:
                    return false;
            }
        }


        /// <summary>
        /// The single slot for the outstanding request. Every request calls this right after Send,
        /// and every reply handler calls it with an empty string first. A reply of any type
        /// therefore clears whatever request is pending, and only the most recent request is
        /// tracked.
        /// </summary>
        public void SetLastMessageSent(string str)
        {
            // Both branches reset the count and stamp the time. A new request therefore starts
            // with a full allowance of three resends, even if the timer was already running for an
            // earlier one.
            resend_count__ = 0;

            messageSentTime__ = DateTime.Now;

            if (string.IsNullOrEmpty(str))
            {
                // An empty argument means nothing is pending, so waiting stops and the timer is
                // stopped too.
                waitForResponse__ = false;

                lastMessageSent__ = string.Empty;

                log.Debug("SetLastMessageSent: clear last message");

                StopWaitForResponseThread();
            }
            else
            {
                // Only real outgoing requests are traced to the server scope window; clearing the
                // slot is not traced.
                ServerScopeForm.Trace(ServerScopeForm.TraceType.toServer_, str);

                waitForResponse__ = true;

                lastMessageSent__ = str;

                log.Debug(string.Format("SetLastMessageSent: set last message = {0}", lastMessageSent__));

                // Has no effect if the timer is already running, so consecutive sends do not
                // attach the handler twice.
                StartWaitForResponseThread();
            }
        }

        /// <summary>
        /// Called at the end of most reply and call-event handlers, because any such message shows
        /// the link works. Both statuses are forced to connected and established. A registering or
        /// out-of-service session therefore becomes established on the first such message. The
        /// function name is only used for logging.
        /// </summary>
        protected void SetLinkUp(string function)
        {
            log.Debug(string.Format("SetLinkUp(function={0})", function));

            validateForm();

            // Records whether either status changed, so the form is redrawn only on a real change
            // and not on every event.
            bool set_status = false;

            if (connectedStatus__ != ConnestionStatus.connected)
            {
                set_status = true;

                connectedStatus__ = ConnestionStatus.connected;
            }

            if (sessionStatus__ != ApplicationSessionState.established)
            {
                set_status = true;

                sessionStatus__ = ApplicationSessionState.established;
            }

            if (set_status)
            {
                log.Debug(string.Format("SetLinkUp: call from function '{0}' set session status = established and connection status = connected", function));

                RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, string.Empty);
            }
        }

        //
        // Initialization functions.
        //
        [ExcludeFromCodeCoverage]
        public virtual bool Start()
        {
            // Creates the connection through the factory, copies the connection's configuration
            // object, fills it from CTIConfiguration, hooks the connection events and opens the
            // connection. Any exception, including a missing extension or server IP, is logged and
            // turned into a false return.
            log.Debug("Start()");

            try
            {
                log.Debug(string.Format("Start: calling RenrodorConnectionFactory.CreateConnection(connectionType={0})", CTIConfiguration.Connection_type.ToString()));

                this.Connection = RenrodorConnectionFactory<IRenrodorConnection>.CreateConnection(CTIConfiguration.Connection_type, this);

                // The settings written below go into the connection's own configuration object,
                // not a separate copy held here.
                config__ = Connection.ConnectionConfig;

                // A missing extension or server IP throws here, so the catch returns false before
                // any event is hooked or the connection opened.
                SetupConnectionConfiguration(CTIConfiguration.Connection_type);

                // The handlers are attached before OpenConnection, so events raised during the
                // open are already routed here.
                Connection.OnDisconnect += this.OnConnectionDisconnect;

                Connection.OnReconnectFail += this.OnReconnectFailure;

                // A successful reconnect runs OnConnected, which starts a new application session
                // on the restored link.
                Connection.OnReconnectSuccess += this.OnConnected;

                Connection.OnTLSValidateCertificate += this.OnTLSCertificateValidationResult;

                log.Debug("Start: calling Connection.OpenConnection()");

                Connection.OpenConnection();

                // The result is the connection's state right after OpenConnection returns.
                return Connection.Connected;
            }
            catch (Exception e)
            {
                log.Error(string.Format("Start: {0} = {1}", e.GetType().ToString(), e.Message));
            }

            return false;
        }

        /// <summary>
        /// Sends StartApplicationSession unless a session is already established or is starting,
        /// recovering or registering, so repeated calls during startup send only one request. It
        /// also marks the transport connected and fills in a missing station id. When the link is
        /// down, only the connection flag and the form are updated.
        /// </summary>
        internal void StartSessionWithServer()
        {
            log.Debug("StartSessionWithServer()");

            validateForm();

            if (Connection.Connected)
            {
                // set connection status connected.
                if (connectedStatus__ != ConnestionStatus.connected)
                {
                    connectedStatus__ = ConnestionStatus.connected;

                    RenrodorGlobalData.form__.SetConnectionStatusBar(connectedStatus__);
                }

                if ((sessionStatus__ != ApplicationSessionState.established) &&
                    (sessionStatus__ != ApplicationSessionState.starting) &&
                    (sessionStatus__ != ApplicationSessionState.recovering) &&
                    (sessionStatus__ != ApplicationSessionState.registering))
                {
                    if (sessionStatus__ == ApplicationSessionState.unknown)
                    {
                        // Only an adapter that has never had a session starts the wait timer
                        // before sending. In every case SetLastMessageSent below makes sure the
                        // timer runs.
                        StartWaitForResponseThread();
                    }

                    // A missing station id is built from the machine name plus the first IPv4
                    // address. For example, a machine named PC01 with one IPv4 address gets PC01,
                    // a colon, then that address. Only the first IPv4 address is used because of
                    // the break.
                    if (string.IsNullOrEmpty(CTIConfiguration.StationId))
                    {
                        CTIConfiguration.StationId = System.Environment.MachineName;

                        foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                        {
                            if (ip.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (!string.IsNullOrEmpty(CTIConfiguration.StationId))
                                {
                                    CTIConfiguration.StationId += ":";
                                }

                                CTIConfiguration.StationId += ip.ToString();

                                break;
                            }
                        }

                        // "Admin" is used only when the machine name is empty and no IPv4 address
                        // was found.
                        if (string.IsNullOrEmpty(CTIConfiguration.StationId))
                        {
                            CTIConfiguration.StationId = "Admin";
                        }
                    }

                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Start application session using stationId = '{0}' and sessionId = '{1}'", CTIConfiguration.StationId, SessionId));

                    log.Debug(string.Format("StartSessionWithServer: Attempting to start the application session with the server.  Sending StartApplicationSession(stationId='{0}',sessionId='{1}',duration={2})", CTIConfiguration.StationId, SessionId, sessionDuration__.ToString()));

                    // SessionId is empty on a first start and after an expiry or abandonment;
                    // otherwise the earlier id is sent again.
                    string msg = msgBuilder__.BuildStartAppSession(SessionId, sessionDuration__, "Renrodor", CTIConfiguration.StationId, "Director5", "http://www.ecma-international.org/standards/ecma-323/csta/ed4");

                    Connection.Send(msg);

                    // Recording the start request lets WaitForResponseThread resend it. For this
                    // message type the resends have no count limit.
                    SetLastMessageSent(msg);

                    // unknown, stop and stopping become starting. Any other state that reaches
                    // this point, such as failed, becomes recovering. outofservice is left
                    // unchanged.
                    if ((sessionStatus__ == ApplicationSessionState.unknown) ||
                        (sessionStatus__ == ApplicationSessionState.stop) ||
                        (sessionStatus__ == ApplicationSessionState.stopping))
                    {
                        sessionStatus__ = ApplicationSessionState.starting;
                    }
                    else if (sessionStatus__ != ApplicationSessionState.outofservice)
                    {
                        sessionStatus__ = ApplicationSessionState.recovering;
                    }

                    RenrodorGlobalData.form__.SetSessionStatusBar(sessionStatus__);
                }
            }
            else
            {
                // Session status is left as it was; only the connection flag and the form change.
                log.Debug(string.Format("StartSessionWithServer: {0} is down set connected status to disconnected. Cannot send requests to CTI Server.", Connection.GetType().ToString()));

                // Ensure connection status is disconnected.
                connectedStatus__ = ConnestionStatus.disconnected;

                RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "Unable to start an application session");
            }
        }

        /// <summary>
        /// StartSessionWithServer sets connectedStatus__ and the status bar itself when it sees the
        /// link is up, before it sends the session request; they are set again here.
        /// </summary>
        internal void OnConnected(object source, EventArgs e)
        {
            // Hooked to the connection's reconnect-success event by Start. A missing form throws
            // before anything is traced or sent.
            log.Debug("OnConnected()");

            validateForm();

            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Connected to {0}", Connection.GetType().ToString()));

            log.Debug(string.Format("OnConnected: Successfully connected to {0}", Connection.GetType().ToString()));

            this.StartSessionWithServer();

            this.connectedStatus__ = ConnestionStatus.connected;
            
            RenrodorGlobalData.form__.SetConnectionStatusBar(connectedStatus__);
        }
        #region TLS Certificate Validation Handler

        /// <summary>
        /// Event Callback handler which is being invoked when TLS Certificate has been receievd.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        internal void OnTLSCertificateValidationResult(object source, TLSCertEventArgs e)
        {
            log.Debug(String.Format("OnTLSCertificateValidationResult(): TLS Certificate expiration:{0}  Valid:{1}", e.expirationDate, e.certIsValid));
            // Only stored here. It is read when a later connection attempt fails, to choose the
            // error text.
            this.IsTLSCertValid = e.certIsValid;
        }
     
        #endregion
        internal void OnReconnectFailure(object source, EventArgs e)
        {
            // Marks the session failed and the transport reconnecting, then reports the failure.
            // The status-bar text mentions the certificate only when the last TLS check reported
            // it invalid. A null Connection throws before any state changes.
            log.Debug("OnReconnectFailure()");

            string msg = string.Empty;

            if (Connection == null)
            {
                throw new NullReferenceException("invalid IRenrodorConnection");
            }

            log.Debug(String.Format("OnReconnectFailure: Failure connecting to {0}", Connection.GetType().ToString()));

            validateForm();

            ServerScopeForm.Trace(ServerScopeForm.TraceType.error_, string.Format("Unable to connect to {0}", Connection.GetType().ToString()));

            // The failed state means the next StartSessionWithServer call after a reconnect moves
            // the session to recovering rather than starting.
            sessionStatus__ = ApplicationSessionState.failed;

            this.connectedStatus__ = ConnestionStatus.reconnecting;


            if (!IsTLSCertValid)
            {
                msg = "Unable to connect to CTI Server : Invalid TLS Certificate";
            }
            else
            {
                msg = "Unable to connect to CTI Server";
            }
            RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, msg);

            RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "Attempting to reconnect");
        }

        internal void OnConnectionDisconnect(object source, EventArgs e)
        {
            // Takes both statuses down and clears the outstanding request, which stops the wait
            // timer so nothing is resent over the lost link. The keep-alive timer keeps ticking,
            // but its thread acts only when connected or out of service.
            log.Debug("OnConnectionDisconnect()");

            log.Debug("OnConnectionDisconnect: Connection is disconnected between the client and the server.");

            connectedStatus__ = ConnestionStatus.disconnected;

            sessionStatus__ = ApplicationSessionState.stop;

            // Clearing the slot also sets resend_count__ back to zero and waitForResponse__ to
            // false.
            SetLastMessageSent(string.Empty);

            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Discconect from {0}", Connection.GetType().ToString()));

            validateForm();

            RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "Lost connection");
        }

        /// <summary>
        /// Keep-alive sender. It sends only when connected, when nothing else is outstanding (so it
        /// never replaces a pending request in the single tracking slot), when a session id exists,
        /// and when the session is established or registering. Any exception is logged and not
        /// rethrown.
        /// </summary>
        public virtual void SendResetApplicationSessionTimer()
        {
            try
            {
                if (Connection.Connected && (waitForResponse__ == false))
                {
                    if (!string.IsNullOrEmpty(SessionId))
                    {
                        // A session that is still registering also gets keep-alives, since
                        // monitoring and registration can take several round trips after the
                        // session starts.
                        if ((sessionStatus__ == ApplicationSessionState.established) ||
                            (sessionStatus__ == ApplicationSessionState.registering))
                        {
                            log.Debug(string.Format("SendResetApplicationSessionTimer: Send ResetApplicationSessionTimer(sessionId={0},duration={1}) request.", SessionId, sessionDuration__.ToString()));

                            string msg = msgBuilder__.BuildResetAppSessionRequest(SessionId, sessionDuration__);

                            Connection.Send(msg);

                            SetLastMessageSent(msg);

                            // The reset time is stamped at send time and again when the positive
                            // reply arrives, so a lost reply does not stop the keep-alives.
                            ResetSessionTime = DateTime.Now;
                        }
                        else
                        {
                            // Logged at warning level only; the keep-alive thread will try again
                            // on its next tick if the state allows.
                            log.Warn(string.Format("SendResetApplicationSessionTimer: invalid application session status {0}", sessionStatus__.ToString()));
                        }
                    }
                    else
                    {
                        log.Warn("SendResetApplicationSessionTimer: invalid session id");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendResetApplicationSessionTimer: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        public virtual void Stop()
        {
            // Sends StopMonitor and then StopApplicationSession when the state allows, sets the
            // statuses to stopping and disconnected, and closes the connection. It does not wait
            // for replies, and the second tracked message replaces the first.
            log.Debug("Stop()");

            // This check sits outside both try blocks, so a missing form throws before the
            // connection is closed.
            validateForm();

            try
            {
                ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, "Stopping Renrodor CTI Client...");

                if (Connection.Connected)
                {
                    if (!string.IsNullOrEmpty(SessionId))
                    {
                        if ((sessionStatus__ == ApplicationSessionState.established) ||
                            (sessionStatus__ == ApplicationSessionState.registering))
                        {
                            // StopMonitor goes out only for an established session with a
                            // configured extension. A registering session gets only the session
                            // stop.
                            if ((sessionStatus__ == ApplicationSessionState.established) && (!string.IsNullOrEmpty(CTIConfiguration.PhoneExtension)))
                            {
                                log.Debug(string.Format("Stop: Send StopMonitor(sessionId='{0}',extension='{1}')", SessionId, CTIConfiguration.PhoneExtension));

                                string stopMonitorMsg = msgBuilder__.BuildStopMonitorRequest(SessionId, CTIConfiguration.PhoneExtension);

                                Connection.Send(stopMonitorMsg);

                                SetLastMessageSent(stopMonitorMsg);
                            }

                            log.Debug(string.Format("Stop: Send StopApplicationSession(sessionId='{0}',reason='Application stop') to the server then close the connection...", SessionId));

                            string stopAppSessionMsg = msgBuilder__.BuildStopAppSessionRequest(SessionId, "Application stop");

                            Connection.Send(stopAppSessionMsg);

                            SetLastMessageSent(stopAppSessionMsg);
                        }
                    }

                    // These status changes happen only while connected. Stopping an already
                    // disconnected adapter just closes the connection.
                    sessionStatus__ = ApplicationSessionState.stopping;

                    connectedStatus__ = ConnestionStatus.disconnected;

                    RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "Closing connection...");
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Stop: {0} = {1}", e.GetType().ToString(), e.Message));
            }

            // A separate try block, so the close is attempted even when sending the stop messages
            // failed.
            try
            {
                log.Debug("Stop: Calling Connection.CloseConnection().");

                Connection.CloseConnection();
            }
            catch (Exception e)
            {
                log.Error(string.Format("Stop-close connection: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /*
         * CSTA Service Requests.
         */
        public virtual void AlternateCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID)
        {
            // Swaps the active and held calls. All four ids must be non-empty; then the form, the
            // connection and an established session are required in that order. The inline form
            // check throws the same exception as validateForm but writes no log line.
            if (string.IsNullOrEmpty(activeCallID))
            {
                throw new ArgumentNullException("active call id");
            }

            if (string.IsNullOrEmpty(activeDeviceID))
            {
                throw new ArgumentNullException("active device id");
            }

            if (string.IsNullOrEmpty(heldCallID))
            {
                throw new ArgumentNullException("held call id");
            }

            if (string.IsNullOrEmpty(heldDeviceID))
            {
                throw new ArgumentNullException("held device id");
            }

            if (RenrodorGlobalData.form__ == null)
            {
                throw new NullReferenceException("invalid form interface");
            }

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // LastNumberDialed is left unchanged, because swapping calls dials nothing.
                    string msg = cstaInterface__.BuildAlternateCallString(activeCallID, activeDeviceID, heldCallID, heldDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("AlternateCall: Unable to alternate calls invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to alternate the held call with the active call (error=session not established)");
                }
            }
            else
            {
                log.Error("AlternateCall: Unable to alternate calls invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to alternate the held call with the active call (error=not connected)");
            }
        }

        public virtual void AnswerCall(string callID, string deviceID)
        {
            // The call id is checked before the form and device id, so a missing call id throws
            // ArgumentNullException even without a form.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // Answering an inbound call clears the dialed number, so a later
                    // ConferencedEvent is not given a number from an earlier outbound call.
                    LastNumberDialed = string.Empty;

                    string msg = cstaInterface__.BuildAnswerCallString(callID, deviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("AnswerCall: Unable to answer the call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to answer the call (error=session not established)");
                }
            }
            else
            {
                log.Error("AnswerCall: Unable to answer the call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to answer the call (error=not connected)");
            }
        }

        public virtual void ConferenceCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID)
        {
            // Joins the held and active calls into a conference. It uses the same four-id check as
            // AlternateCall and leaves LastNumberDialed unchanged.
            if (string.IsNullOrEmpty(activeCallID))
            {
                throw new ArgumentNullException("active call id");
            }

            if (string.IsNullOrEmpty(activeDeviceID))
            {
                throw new ArgumentNullException("active device id");
            }

            if (string.IsNullOrEmpty(heldCallID))
            {
                throw new ArgumentNullException("held call id");
            }

            if (string.IsNullOrEmpty(heldDeviceID))
            {
                throw new ArgumentNullException("held device id");
            }

            validateForm();

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    string msg = cstaInterface__.BuildConferenceCallString(activeCallID, activeDeviceID, heldCallID, heldDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("ConferenceCall: Unable to complete the conference invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to complete the conference (error=session not established)");
                }
            }
            else
            {
                log.Error("ConferenceCall: Unable to complete the conference invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to complete the conference (error=not connected)");
            }
        }

        public virtual void ConsultCall(string callID, string deviceID, string destination, ConsultOptionType consultType)
        {
            // Besides direct use, this is the path SingleStepTransferToParkExtension takes (with
            // ParkForMyExtension) when the adapter cannot transfer to a park extension in one
            // step.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentNullException("destination");
            }

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // The destination is recorded before sending, so a ConferencedEvent for this
                    // consultation can be matched with the number dialed.
                    LastNumberDialed = destination;

                    string msg = cstaInterface__.BuildConsultCallString(callID, deviceID, destination, consultType);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("ConsultCall: Unable to start a consultation call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to start a consultation call (error=session not established)");
                }
            }
            else
            {
                log.Error("ConsultCall: Unable to start a consultation call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to start a consultation call (error=not connected)");
            }
        }

        public virtual void GenerateDigits(string callID, string deviceID, string digits)
        {
            // Requires non-empty digits as well as the call and device ids. The digits go to the
            // adapter unaltered.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (string.IsNullOrEmpty(digits))
            {
                throw new ArgumentNullException("digits");
            }

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // A server error for this request gets no special follow-up in
                    // HandleCSTAErrorCode; only the status-bar text is set.
                    string msg = cstaInterface__.BuildGenerateDigitsString(callID, deviceID, digits);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("GenerateDigits: Unable to send digits invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to send digits (error=session not established)");
                }
            }
            else
            {
                log.Error("GenerateDigits: Unable to send digits invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to send digits (error=not connected)");
            }
        }

        public virtual void HoldCall(string callID, string deviceID)
        {
            // Holds the call and leaves LastNumberDialed unchanged.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    string msg = cstaInterface__.BuildHoldCallString(callID, deviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("HoldCall: Unable to place the call on hold invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to place the call on-hold (error=session not established)");
                }
            }
            else
            {
                log.Error("HoldCall: Unable to place the call on hold invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to place the call on-hold (error=not connected)");
            }
        }

        public virtual void MakeCall(string extension, string destination)
        {
            // Both the originating extension and the destination must be non-empty. The form is
            // checked only after those two.
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentNullException("destination");
            }

            validateForm();

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // The destination becomes LastNumberDialed for later conference events.
                    LastNumberDialed = destination;

                    string msg = cstaInterface__.BuildMakeCallString(extension, destination);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("MakeCall: Unable to make an outbound call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to make an outbound call (error=session not established)");
                }
            }
            else
            {
                log.Error("MakeCall: Unable to make an outbound call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to make an outbound call (error=not connected)");
            }
        }

        public virtual void ParkCall(string callID, string deviceID, string parkExtension)
        {
            // The device id is checked inline here instead of through validateDeviceId.
            // parkExtension is not checked and may be empty when it reaches the adapter.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            if (string.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentNullException("device id");
            }

            validateForm();

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    LastNumberDialed = string.Empty;

                    // The reply goes to HandleParkCallResponse, which passes it to the adapter.
                    string msg = cstaInterface__.BuildParkCallString(callID, deviceID, parkExtension);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("ParkCall: Unable to park the call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to park the call (error=session not connected)");
                }
            }
            else
            {
                log.Error("ParkCall: Unable to park the call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to park the call (error=not connected)");
            }
        }

        public virtual void ReconnectCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID)
        {
            // The status-bar wording treats this as cancelling a consultation. CancelConsultCall
            // builds the same message with the consultation call as the active one and the
            // original as the held one.
            if (string.IsNullOrEmpty(activeCallID))
            {
                throw new ArgumentNullException("active call id");
            }

            if (string.IsNullOrEmpty(activeDeviceID))
            {
                throw new ArgumentNullException("active device id");
            }

            if (string.IsNullOrEmpty(heldCallID))
            {
                throw new ArgumentNullException("held call id");
            }

            if (string.IsNullOrEmpty(heldDeviceID))
            {
                throw new ArgumentNullException("held device id");
            }

            validateForm();

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    LastNumberDialed = string.Empty;

                    string msg = cstaInterface__.BuildReconnectCallString(activeCallID, activeDeviceID, heldCallID, heldDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("ReconnectCall: Unable to cancel the consulation call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel the consultation call (error=session not connected)");
                }
            }
            else
            {
                log.Error("ReconnectCall: Unable to cancel the consulation call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel the consultation call (error=not connected)");
            }
        }

        // track the last call id that was released.
        private string lastReleaseCallID = string.Empty;


        public virtual void Release(string callID, string deviceID)
        {
            // Releases one call. The id is also remembered after sending.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    LastNumberDialed = string.Empty;

                    string msg = cstaInterface__.BuildReleaseCallString(callID, deviceID);
                    
                    Connection.Send(msg);

                    SetLastMessageSent(msg);

                    lastReleaseCallID = callID;
                }
                else
                {
                    log.Error(string.Format("Release: Unable to release the call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to release the call (error=session not established)");
                }
            }
            else
            {
                log.Error("Release: Unable to release the call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to release the call (error=not connected)");
            }
        }

        public virtual void Retrieve(string callID, string deviceID)
        {
            // Retrieves a held call and clears the dialed number.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    LastNumberDialed = string.Empty;

                    string msg = cstaInterface__.BuildRetrieveCallString(callID, deviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("Retrieve: Unable to retrieve the held call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to retrieve the held call (error=session not established)");
                }
            }
            else
            {
                log.Error("Retrieve: Unable to retrieve the held call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to retrieve the held call (error=not connected)");
            }
        }

        public virtual void StartPark(string callID, string deviceID, string parkExtension)
        {
            // Builds the same adapter message as ParkCall; only the log and status-bar text
            // differ.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            if (string.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentNullException("device id");
            }

            validateForm();

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    LastNumberDialed = string.Empty;

                    string msg = cstaInterface__.BuildParkCallString(callID, deviceID, parkExtension);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("StartPark: Unable to park the call invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to park the call (error=session not connected)");
                }
            }
            else
            {
                log.Error("StartPark: Unable to park the call invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to park the call (error=not connected)");
            }
        }

        public virtual void CompletePark(string callID, string deviceID, string parkExtension)
        {
            log.Debug(String.Format("CompletePark(callID={0},deviceID={1},parkExtension={2})", callID, deviceID, parkExtension));
        }

        public virtual void SingleStepTransferCall(string callID, string deviceID, string destination)
        {
            // The destination and call id are required, and so, through validateDeviceId, is the
            // device id.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentNullException("destination");
            }

            validateForm();

            validateDeviceId(deviceID);

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    // If the server rejects this request, HandleCSTAErrorCode asks the adapter to
                    // reset its single-step transfer state.
                    LastNumberDialed = destination;

                    string msg = cstaInterface__.BuildSingleStepTransferCallString(callID, deviceID, destination);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("SingleStepTransferCall: Unable to send single-step-transfer request invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to perform the single-step-transfer request (error=session not established)");
                }
            }
            else
            {
                log.Error("SingleStepTransferCall: Unable to send single-step-transfer request invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to perform the single-step-transfer request (error=not connected)");
            }

        }

        public virtual void SingleStepTransferToParkExtension(string callID, string deviceID, string parkExtension, ParkingLotFunctionEnum parkFunc)
        {
            // Chooses between two paths based on the adapter. An adapter that can transfer
            // straight to a park extension gets a single-step transfer. Otherwise a consultation
            // call to the park extension is started and the transfer is finished later by
            // CompleteSingleStepTransferToParkExtension. In both paths an empty parkExtension
            // makes the called method throw ArgumentNullException.
            if (string.IsNullOrEmpty(callID))
            {
                throw new ArgumentNullException("call id");
            }

            if (string.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentNullException("device id");
            }


            if(cstaInterface__.SupportSingleStepTransferForParkinglot)
            {
                log.Debug(String.Format("SingleStepTransferToParkExtension: calling SingleStepTransferCall(call[call={0},device={1}],parkExtension='{2}')", callID, deviceID, parkExtension));

                SingleStepTransferCall(callID, deviceID, parkExtension);
            }
            else
            {
                // The call id and mode are stored before the consultation is requested, so the
                // completion method can recognise this call when it later runs.
                this.singleStepTransferParkCallID__ = callID;

                this.singleStepTransferParkMode__ = parkFunc;

                log.Debug(String.Format("SingleStepTransferToParkExtension: calling ConsultationCall(call[call={0},device={1}],parkExtension='{2}')", callID, deviceID, parkExtension));

                this.ConsultCall(callID, deviceID, parkExtension, ConsultOptionType.ParkForMyExtension);
            }
        }

        public virtual void CancelSingleStepTransferToParkExtension(string callID)
        {
            // Forgets a pending park transfer, but only when the adapter lacks direct support and
            // the id matches exactly. Any other id is ignored and the pending state stays.
            log.Debug(String.Format("CancelSingleStepTransferToParkExtension(callID={0})", callID));

            if (!this.cstaInterface__.SupportSingleStepTransferForParkinglot)
            {
                if (!string.IsNullOrEmpty(this.singleStepTransferParkCallID__))
                {
                    if (this.singleStepTransferParkCallID__.Equals(callID))
                    {
                        // ignore unpark mode.
                        this.singleStepTransferParkCallID__ = string.Empty;

                        this.singleStepTransferParkMode__ = ParkingLotFunctionEnum.none_;
                    }
                }
            }
        }

        public virtual void CompleteSingleStepTransferToParkExtension(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID)
        {
            // Finishes a park transfer started by consultation once either call id matches the
            // stored one.
            log.Debug(String.Format("CompleteSingleStepTransferToParkExtension(activeCallId={0},activeDeviceId={1},heldCallId={2},heldDeviceId={3})", activeCallID, activeDeviceID, heldCallID, heldDeviceID));

            if (!this.cstaInterface__.SupportSingleStepTransferForParkinglot)
            {
                if (!string.IsNullOrEmpty(this.singleStepTransferParkCallID__))
                {
                    if (this.singleStepTransferParkCallID__.Equals(activeCallID) || this.singleStepTransferParkCallID__.Equals(heldCallID))
                    {
                        // The stored state is cleared before the transfer, so a repeat call with
                        // the same ids finds nothing pending and sends no second transfer.
                        singleStepTransferParkCallID__ = string.Empty;

                        this.singleStepTransferParkMode__ = ParkingLotFunctionEnum.none_;

                        // Blocks the calling thread for half a second before sending the transfer
                        // request.
                        Thread.Sleep(500);

                        log.Debug(String.Format("CompleteSingleStepTransferToParkExtension: calling TransferCall(activeCall[call={0},device={1}],heldCall[call={2},device={3}])", activeCallID, activeDeviceID, heldCallID, heldDeviceID));

                        this.TransferCall(activeCallID, activeDeviceID, heldCallID, heldDeviceID);
                    }
                }
            }
        }

        public virtual void TransferCall(string activeCallID, string activeDeviceID, string heldCallID, string heldDeviceID)
        {
            // Completes a transfer between the active and held calls. Unlike most requests, it
            // raises a descriptive NullReferenceException when Connection has not been assigned.
            if (string.IsNullOrEmpty(activeCallID))
            {
                throw new ArgumentNullException("active call id");
            }

            if (string.IsNullOrEmpty(activeDeviceID))
            {
                throw new ArgumentNullException("active device id");
            }

            if (string.IsNullOrEmpty(heldCallID))
            {
                throw new ArgumentNullException("held call id");
            }

            if (string.IsNullOrEmpty(heldDeviceID))
            {
                throw new ArgumentNullException("held device id");
            }

            validateForm();

            if (Connection == null)
            {
                throw new NullReferenceException("invalid connection");
            }

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    string msg = cstaInterface__.BuildTransferCallString(activeCallID, activeDeviceID, heldCallID, heldDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Error(string.Format("TransferCall: Unable to complete the transfer invalid application session state {0}", sessionStatus__.ToString()));

                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to complete the transfer (error=session not established)");
                }
            }
            else
            {
                log.Error("TransferCall: Unable to complete the transfer invalid connection state");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to complete the transfer (error=not connected)");
            }
        }

        public void SendRegisterTerminalDN(string terminal_id)
        {
            // Registers the form's DN list under terminal_id. The monitor paths pass the monitor
            // cross-reference as the id. A null or empty DN list is only logged, and nothing is
            // sent or tracked.
            if (string.IsNullOrEmpty(terminal_id))
            {
                throw new ArgumentNullException("terminal id");
            }

            validateForm();

            List<DN> dnlist = RenrodorGlobalData.form__.RetrieveDNList();

            if (dnlist == null)
            {
                log.Warn("SendRegisterTerminalDN: unable to retrieve the list of DNs");

                return;
            }

            if (dnlist.Count == 0)
            {
                log.Warn("SendRegisterTerminalDN: There are no DNs defined");

                return;
            }

            if (Connection.Connected)
            {
                // Registration is sent only for an established session. In the startup chain,
                // HandleMonitorStartResponse has just set that state.
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Register terminal DN '{0}'", terminal_id));

                    log.Debug(String.Format("RegisterTerminalDN(terminal='{0}'): request", terminal_id));

                    string msg = msgBuilder__.BuildRegisterTerminalDN(terminal_id, dnlist);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Warn(string.Format("SendRegisterTerminalDN: Unable to send RegisterTerminalDN request (error=invalid session status {0}).", sessionStatus__.ToString()));
                }
            }
            else
            {
                log.Warn("SendRegisterTerminalDN: Unable to send RegisterTerminalDN request (error=not connected).");
            }
        }
        
        public virtual void StartMonitor(string extension)
        {
            // Starts monitoring an extension. Unlike call requests, it is accepted while
            // registering (right after the session starts) and while out of service (the
            // keep-alive probe), and it does not check the form.
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            if (Connection.Connected)
            {
                if ((sessionStatus__ == ApplicationSessionState.registering) || 
                    (sessionStatus__ == ApplicationSessionState.established) ||
                    (sessionStatus__ == ApplicationSessionState.outofservice))
                {
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Start monitor extension '{0}'", extension));

                    log.Debug(String.Format("StartMonitor('{0}'): request", extension));

                    // An empty SessionId is not rejected here; it is passed to the builder as it
                    // is.
                    string msg = msgBuilder__.BuildStartMonitorRequest(SessionId, extension);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Warn(string.Format("StartMonitor: Unable to send StartMonitor request (error = invalid session status {0})", sessionStatus__.ToString()));
                }
            }
            else
            {
                log.Warn("StartMonitor: Unable to send StartMonitor request (error = not connected).");
            }
        }

        public virtual void StopMonitor(string extension)
        {
            // Stops monitoring. It requires an established session. A successful reply moves the
            // session back to registering.
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            if (Connection.Connected)
            {
                if (sessionStatus__ == ApplicationSessionState.established)
                {
                    ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Stop monitor extension '{0}'", extension));

                    log.Debug(String.Format("StopMonitor('{0}'): request", extension));

                    string msg = msgBuilder__.BuildStopMonitorRequest(SessionId, extension);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Warn(String.Format("StopMonitor: Unable to send StopMonitor request (error=invalid application session {0}).", sessionStatus__.ToString()));
                }
            }
            else
            {
                log.Warn("StopMonitor: Unable to send StopMonitor request (error=not connected).");
            }
        }

        /*
         * CSTA Service Response Handlers.
         */
        public virtual void HandleAlternateCallResponse(object obj)
        {
            // Reply-handler pattern: the outstanding request is cleared first, before any checks,
            // so even a malformed reply stops resends. Then a missing form, a null reply or a
            // reply of the wrong type each throw, and finally SetLinkUp marks the link up.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAlternateCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is AlternateCallResponse))
            {
                log.Error("HandleAlternateCallResponse: Unable to cast response to AlternateCallResponse");

                throw new InvalidCastException("Unable to cast response to AlternateCallResponse");
            }

            SetLinkUp("HandleAlternateCallResponse");
        }

        public virtual void HandleAnswerCallResponse(object obj)
        {
            // Same pattern; the reply carries nothing that is used beyond proving the request
            // succeeded.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAnswerCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is AnswerCallResponse))
            {
                log.Error("HandleAnswerCallResponse: Unable to cast response to AnswerCallResponse");

                throw new InvalidCastException("Unable to cast response to AnswerCallResponse");
            }

            SetLinkUp("HandleAnswerCallResponse");
        }

        public virtual void HandleButtonPressResponse(object obj)
        {
            // Button-press replies only confirm the request and mark the link up.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleButtonPressResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is ButtonPressResponse))
            {
                log.Error("HandleButtonPressResponse: Unable to cast response to ButtonPressResponse");

                throw new InvalidCastException("Unable to cast response to ButtonPressResponse");
            }

            SetLinkUp("HandleButtonPressResponse");
        }

        public virtual void HandleClearCallResponse(object obj)
        {
            // Confirms a clear-call request; the call state itself arrives through separate
            // events.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleClearCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is ClearCallResponse))
            {
                log.Error("HandleClearCallResponse: Unable to cast response to ClearCallResponse");

                throw new InvalidCastException("Unable to cast response to ClearCallResponse");
            }

            SetLinkUp("HandleClearCallResponse");
        }

        public virtual void HandleConferenceCallResponse(object obj)
        {
            // The conferenced call ids are used only for logging, and only when the reply carries
            // them.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleConferenceCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            ConferenceCallResponse resp = obj as ConferenceCallResponse;
            if (resp == null)
            {
                log.Error("HandleConferenceCallResponse: Unable to cast response to ConferenceCallResponse");

                throw new InvalidCastException("Unable to cast response to ConferenceCallResponse");
            }

            if (resp.ConferenceCall != null)
            {
                log.Debug(string.Format("HandleConferenceCallResponse: conference call device = '{0}' call = '{1}'", resp.ConferenceCall.DeviceID, resp.ConferenceCall.CallID));
            }

            SetLinkUp("HandleConferenceCallResponse");
        }

        public virtual void HandleClearConnectionResponse(object obj)
        {
            // Confirms a clear-connection request and marks the link up.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleClearConnectionResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is ClearConnectionResponse))
            {
                log.Error("HandleClearConnectionResponse: Unable to cast response to ClearConnectionResponse");

                throw new InvalidCastException("Unable to cast response to ClearConnectionResponse");
            }

            SetLinkUp("HandleClearConnectionResponse");
        }

        public virtual void HandleConsultationCallResponse(object obj)
        {
            // The adapter gets the typed reply before the link is marked up, so it can record the
            // consultation call's identifiers.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleConsultationCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            ConsultationCallResponse resp = obj as ConsultationCallResponse;
            if (resp == null)
            {
                log.Error("HandleConsultationCallResponse: Unable to cast response to ConsultationCallResponse");

                throw new InvalidCastException("Unable to cast response to ConsultationCallResponse");
            }

            cstaInterface__.HandleConsultationCallResponse(resp);

            SetLinkUp("HandleConsultationCallResponse");
        }

        public virtual void HandleDeflectCallResponse(object obj)
        {
            // Confirms a deflect request; nothing from the reply is used.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleDeflectCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is DeflectCallResponse))
            {
                log.Error("HandleDeflectCallResponse: Unable to cast response to DeflectCallResponse");

                throw new InvalidCastException("Unable to cast response to DeflectCallResponse");
            }

            SetLinkUp("HandleDeflectCallResponse");
        }

        public virtual void HandleDialDigitsResponse(object obj)
        {
            // Confirms a dial-digits request.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleDialDigitsResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if(!(obj is DialDigitsResponse))
            {
                log.Error("HandleDialDigitsResponse: Unable to cast response to DialDigitsResponse");

                throw new InvalidCastException("Unable to cast response to DialDigitsResponse");
            }

            SetLinkUp("HandleDialDigitsResponse");
        }

        public virtual void HandleGenerateDigitsResponse(object obj)
        {
            // Confirms a generate-digits request.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleGenerateDigitsResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is GenerateDigitsResponse))
            {
                log.Error("HandleGenerateDigitsResponse: Unable to cast response to GenerateDigitsResponse");

                throw new InvalidCastException("Unable to cast response to GenerateDigitsResponse");
            }

            SetLinkUp("HandleGenerateDigitsResponse");
        }

        public virtual void HandleGetAgentStateResponse(object obj)
        {
            // Only the first entry of the agent-state list is used. A null or empty list leaves
            // the form unchanged but still marks the link up. This reply ends the startup query
            // chain.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleGetAgentStateResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            GetAgentStateResponse resp = obj as GetAgentStateResponse;
            if (resp == null)
            {
                log.Error("HandleGetAgentStateResponse: Unable to cast response to GetAgentStateResponse");

                throw new InvalidCastException("Unable to cast response to GetAgentStateResponse");
            }

            if ((resp.agentStateList != null) && (resp.agentStateList.Count > 0))
            {
                AgentStateEntry e = resp.agentStateList[0];

                // Entries without agent info are skipped. A state value not matched by a case
                // below leaves the form unchanged.
                if ((e.AgentInfo != null) && (e.AgentInfo.AgentInfoItem != null))
                {
                    switch (e.AgentInfo.AgentInfoItem.AgentState)
                    {
                        case Renrodor_CSTA2OAI.AgentState.busy:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.busy, string.Empty);
                            }
                            break;

                        case Renrodor_CSTA2OAI.AgentState.ready:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.ready, string.Empty);
                            }
                            break;

                        case Renrodor_CSTA2OAI.AgentState.notready:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.notready, string.Empty);
                            }
                            break;

                        case Renrodor_CSTA2OAI.AgentState.afterCall:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.aftercall, string.Empty);
                            }
                            break;

                        case Renrodor_CSTA2OAI.AgentState.auxWork:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.auxwork, string.Empty);
                            }
                            break;

                        case Renrodor_CSTA2OAI.AgentState.login:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.login, string.Empty);
                            }
                            break;

                        case Renrodor_CSTA2OAI.AgentState.logout:
                        // An unknown agent state is shown as logged out.
                        case Renrodor_CSTA2OAI.AgentState.unknown:
                            {
                                RenrodorGlobalData.form__.UpdateAgentState(e.AgentID, RenrodorApplicationClientBase.AgentState.logout, string.Empty);
                            }
                            break;
                    }
                }
            }

            SetLinkUp("HandleGetAgentStateResponse");
        }

        public virtual void HandleHoldCallResponse(object obj)
        {
            // Confirms a hold request; the held state itself is reported by HeldEvent.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleHoldCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is HoldCallResponse))
            {
                log.Error("HandleHoldCallResponse: Unable to cast response to HoldCallResponse");

                throw new InvalidCastException("Unable to cast response to HoldCallResponse");
            }

            SetLinkUp("HandleHoldCallResponse");
        }

        public virtual void HandleMakeCallResponse(object obj)
        {
            // The adapter gets the typed reply, so it can learn the new call's identifiers.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleMakeCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            MakeCallResponse resp = obj as MakeCallResponse;
            if (resp == null)
            {
                log.Error("HandleMakeCallResponse: Unable to cast response to MakeCallResponse");

                throw new InvalidCastException("Unable to cast response to MakeCallResponse");
            }

            cstaInterface__.HandleMakeCallResponse(resp);

            SetLinkUp("HandleMakeCallResponse");
        }

        public virtual void HandleParkCallResponse(object obj)
        {
            // The adapter gets the typed park reply before the link is marked up.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj==null)
            {
                log.Error("HandleParkCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            ParkCallResponse resp = obj as ParkCallResponse;
            if (resp==null)
            {
                log.Error("HandleParkCallResponse: Unable to cast response to ParkCallResponse");

                throw new InvalidCastException("Unable to cast response to ParkCallResponse");
            }

            cstaInterface__.HandleParkCallResponse(resp);

            SetLinkUp("HandleParkCallResponse");
        }

        public virtual void HandleReconnectCallResponse(object obj)
        {
            // Confirms a reconnect request.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleReconnectCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is ReconnectCallResponse))
            {
                log.Error("HandleReconnectCallResponse: Unable to cast response to ReconnectCallResponse");

                throw new InvalidCastException("Unable to cast response to ReconnectCallResponse");
            }

            SetLinkUp("HandleReconnectCallResponse");
        }

        public virtual void HandleRetrieveCallResponse(object obj)
        {
            // Both retrieve reply names are routed here by HandleCSTAMessage.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleRetrieveCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is RetrieveCallResponse))
            {
                log.Error("HandleRetrieveCallResponse: Unable to cast response to RetrieveCallResponse");

                throw new InvalidCastException("Unable to cast response to RetrieveCallResponse");
            }

            SetLinkUp("HandleRetrieveCallResponse");
        }

        public void HandleSetAgentStateResponse(object obj)
        {
            // Only clears the outstanding request and validates. It does not call SetLinkUp, so it
            // leaves the connection and session statuses as they were.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleSetAgentStateResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is SetAgentStateResponse))
            {
                log.Error("HandleSetAgentStateResponse: Unable to cast response to SetAgentStateResponse");

                throw new InvalidCastException("Unable to cast response to SetAgentStateResponse");
            }
        }

        public virtual void HandleSingleStepTransferCallResponse(object obj)
        {
            // The transferred-call ids are used only for logging when present.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleSingleStepTransferCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            SingleStepTransferCallResponse resp = obj as SingleStepTransferCallResponse;
            if (resp == null)
            {
                log.Error("HandleSingleStepTransferCallResponse: Unable to cast response to SingleStepTransferCallResponse");

                throw new InvalidCastException("Unable to cast response to SingleStepTransferCallResponse");
            }

            if (resp.TransferredCall != null)
            {
                log.Debug(string.Format("HandleSingleStepTransferCallResponse: transferred call device={0} call={1}", resp.TransferredCall.DeviceID, resp.TransferredCall.CallID));
            }

            SetLinkUp("HandleSingleStepTransferCallResponse");
        }

        public virtual void HandleTransferCallResponse(object obj)
        {
            // Like the single-step handler, it logs the transferred call if present and then marks
            // the link up.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleTransferCallResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            TransferCallResponse resp = obj as TransferCallResponse;
            if (resp == null)
            {
                log.Error("HandleTransferCallResponse: Unable to cast response to TransferCallResponse");

                throw new InvalidCastException("Unable to cast response to TransferCallResponse");
            }

            if (resp.TransferredCall != null)
            {
                log.Debug(string.Format("HandleTransferCallResponse: transferred call device={0} call={1}", resp.TransferredCall.DeviceID, resp.TransferredCall.CallID));
            }

            SetLinkUp("HandleTransferCallResponse");
        }

        /*
         * CSTA Event Handlers.
         */
        public virtual void HandleBackInServiceEvent(object obj)
        {
            // Call-event pattern: events are unsolicited, so the outstanding request is left alone
            // and keeps waiting for its own reply. After form, null and type checks, the adapter
            // handles the typed event, then SetLinkUp runs.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleBackInServiceEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            BackInServiceEvent evt = obj as BackInServiceEvent;
            if (evt == null)
            {
                log.Error("HandleBridgedEvent: Unable to cast event to BackInServiceEvent");

                throw new InvalidCastException("Unable to cast event to BackInServiceEvent");
            }

            cstaInterface__.HandleBackInServiceEvent(evt);

            SetLinkUp("HandleBackInServiceEvent");
        }

        public virtual void HandleBridgedEvent(object obj)
        {
            // Passed to the adapter, then the link is marked up.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleBridgedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            BridgedEvent evt = obj as BridgedEvent;
            if (evt == null)
            {
                log.Error("HandleBridgedEvent: Unable to cast event to BridgedEvent");

                throw new InvalidCastException("Unable to cast event to BridgedEvent");
            }

            cstaInterface__.HandleBridgedEvent(evt);

            SetLinkUp("HandleBridgedEvent");
        }

        public virtual void HandleCallClearedEvent(object obj)
        {
            // Call clearing is interpreted by the adapter; this class keeps no per-call state.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleCallClearedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            CallClearedEvent evt = obj as CallClearedEvent;
            if (evt == null)
            {
                log.Error("HandleCallClearedEvent: Unable to cast event to CallClearedEvent");

                throw new InvalidCastException("Unable to cast event to CallClearedEvent");
            }

            cstaInterface__.HandleCallClearedEvent(evt);

            SetLinkUp("HandleCallClearedEvent");
        }

        public virtual void HandleCallInformationEvent(object obj)
        {
            // Unlike its neighbours, its null and type failures throw without a log line.
            validateForm();

            if (obj == null)
            {
                throw new ArgumentNullException("event arg");
            }

            CallInformationEvent evt = obj as CallInformationEvent;
            if (evt == null)
            {
                throw new InvalidCastException("Unable to cast event to CallInformationEvent");
            }

            cstaInterface__.HandleCallInformationEvent(evt);

            SetLinkUp("HandleCallInformationEvent");
        }

        public virtual void HandleConferencedEvent(object obj)
        {
            // The dialed number recorded by MakeCall, ConsultCall or SingleStepTransferCall goes
            // to the adapter with the event.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleConferencedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            ConferencedEvent evt = obj as ConferencedEvent;
            if (evt == null)
            {
                log.Error("HandleConferencedEvent: Unable to cast event to ConferencedEvent");

                throw new InvalidCastException("Unable to cast event to ConferencedEvent");
            }

            cstaInterface__.HandleConferencedEvent(evt, LastNumberDialed);

            SetLinkUp("HandleConferencedEvent");
        }

        public virtual void HandleConnectionClearedEvent(object obj)
        {
            // Passed to the adapter, then the link is marked up.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleConnectionClearedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            ConnectionClearedEvent evt = obj as ConnectionClearedEvent;
            if (evt == null)
            {
                log.Error("HandleConnectionClearedEvent: Unable to cast event to ConnectionClearedEvent");

                throw new InvalidCastException("Unable to cast event to ConnectionClearedEvent");
            }

            cstaInterface__.HandleConnectionClearedEvent(evt);

            SetLinkUp("HandleConnectionClearedEvent");
        }

        public virtual void HandleDeliveredEvent(object obj)
        {
            // Delivered events go to the adapter unchanged.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleDeliveredEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            DeliveredEvent evt = obj as DeliveredEvent;
            if (evt == null)
            {
                log.Error("HandleDeliveredEvent: Unable to cast event to DeliveredEvent");

                throw new InvalidCastException("Unable to cast event to DeliveredEvent");
            }

            cstaInterface__.HandleDeliveredEvent(evt);

            SetLinkUp("HandleDeliveredEvent");
        }

        public virtual void HandleDigitsDialedEvent(object obj)
        {
            // Passed to the adapter; the outstanding request is left alone.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleDigitsDialedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            DigitsDialedEvent evt = obj as DigitsDialedEvent;
            if (evt == null)
            {
                log.Error("HandleDigitsDialedEvent: Unable to cast event to DigitsDialededEvent");

                throw new InvalidCastException("Unable to cast event to DigitsDialedEvent");
            }

            cstaInterface__.HandleDigitsDialedEvent(evt);

            SetLinkUp("HandleDigitsDialedEvent");
        }

        public virtual void HandleDigitsGeneratedEvent(object obj)
        {
            // Generated-digit events are passed to the adapter.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleDigitsGeneratedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            DigitsGeneratedEvent evt = obj as DigitsGeneratedEvent;
            if (evt == null)
            {
                log.Error("HandleDigitsGeneratedEvent: Unable to cast event to DigitsGeneratedEvent");

                throw new InvalidCastException("Unable to cast event to DigitsGeneratedEvent");
            }

            cstaInterface__.HandleDigitsGeneratedEvent(evt);

            SetLinkUp("HandleDigitsGeneratedEvent");
        }

        public virtual void HandleEstablishedEvent(object obj)
        {
            // Established events go to the adapter, then the link is marked up.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleEstablishedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            EstablishedEvent evt = obj as EstablishedEvent;
            if (evt == null)
            {
                log.Error("HandleEstablishedEvent: Unable to cast event to EstablishedEvent");

                throw new InvalidCastException("Unable to cast event to EstablishedEvent");
            }

            cstaInterface__.HandleEstablishedEvent(evt);

            SetLinkUp("HandleEstablishedEvent");
        }

        public virtual void HandleFailedEvent(object obj)
        {
            // Failed events go to the adapter; the session is still marked up because the server
            // is answering.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleFailedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            FailedEvent evt = obj as FailedEvent;
            if (evt == null)
            {
                log.Error("HandleFailedEvent: Unable to cast event to FailedEvent");

                throw new InvalidCastException("Unable to cast event to FailedEvent");
            }

            cstaInterface__.HandleFailedEvent(evt);

            SetLinkUp("HandleFailedEvent");
        }

        public virtual void HandleHeldEvent(object obj)
        {
            // Held events go to the adapter.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleHeldEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            HeldEvent evt = obj as HeldEvent;
            if (evt == null)
            {
                log.Error("HandleHeldEvent: Unable to cast event to HeldEvent");

                throw new InvalidCastException("Unable to cast event to HeldEvent");
            }

            cstaInterface__.HandleHeldEvent(evt);

            SetLinkUp("HandleHeldEvent");
        }

        public virtual void HandleOfferedEvent(object obj)
        {
            // Offered events go to the adapter.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleOfferedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            OfferedEvent evt = obj as OfferedEvent;
            if (evt == null)
            {
                log.Error("HandleOfferedEvent: Unable to cast event to OfferedEvent");

                throw new InvalidCastException("Unable to cast event to OfferedEvent");
            }

            cstaInterface__.HandleOfferedEvent(evt);

            SetLinkUp("HandleOfferedEvent");
        }

        public virtual void HandleOriginatedEvent(object obj)
        {
            // Originated events go to the adapter.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleOriginatedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            OriginatedEvent evt = obj as OriginatedEvent;
            if (evt == null)
            {
                log.Error("HandleOriginatedEvent: Unable to cast event to OriginatedEvent");

                throw new InvalidCastException("Unable to cast event to OriginatedEvent");
            }

            cstaInterface__.HandleOriginatedEvent(evt);

            SetLinkUp("HandleOriginatedEvent");
        }

        public virtual void HandleRetrievedEvent(object obj)
        {
            // Retrieved events go to the adapter.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleRetrievedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            RetrievedEvent evt = obj as RetrievedEvent;
            if (evt == null)
            {
                log.Error("HandleRetrievedEvent: Unable to cast event to RetrievedEvent");

                throw new InvalidCastException("Unable to cast event to RetrievedEvent");
            }

            cstaInterface__.HandleRetrievedEvent(evt);

            SetLinkUp("HandleRetrievedEvent");
        }

        public virtual void HandleServiceInitiatedEvent(object obj)
        {
            // Service-initiated events go to the adapter.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleServiceInitiatedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            ServiceInitiatedEvent evt = obj as ServiceInitiatedEvent;
            if (evt == null)
            {
                log.Error("HandleServiceInitiatedEvent: Unable to cast event to ServiceInitiatedEvent");

                throw new InvalidCastException("Unable to cast event to ServiceInitiatedEvent");
            }

            cstaInterface__.HandleServiceInitiatedEvent(evt);

            SetLinkUp("HandleServiceInitiatedEvent");
        }

        public virtual void HandleTransferedEvent(object obj)
        {
            // Both spellings of the transfer event are accepted as separate types and sent to
            // separate adapter methods.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleTransferedEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            TransferedEvent evt = obj as TransferedEvent;
            if (evt == null)
            {
                log.Error("HandleTransferedEvent: Unable to cast event to TransferedEvent");

                throw new InvalidCastException("Unable to cast event to TransferedEvent");
            }

            cstaInterface__.HandleTransferedEvent(evt);

            SetLinkUp("HandleTransferedEvent");
        }

        public virtual void HandleTransferredEvent(object obj)
        {
            // The double-r spelling; handled like the single-r one.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleTransferredEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            TransferredEvent evt = obj as TransferredEvent;
            if (evt == null)
            {
                log.Error("HandleTransferredEvent: Unable to cast event to TransferredEvent");

                throw new InvalidCastException("Unable to cast event to TransferredEvent");
            }

            cstaInterface__.HandleTransferredEvent(evt);

            SetLinkUp("HandleTransferredEvent");
        }

        public virtual void HandleOutOfServiceEvent(object obj)
        {
            // Does not call SetLinkUp and does not clear the outstanding request. A null device or
            // empty identifier throws after the form check.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleOutOfServiceEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            OutOfServiceEvent evt = obj as OutOfServiceEvent;
            if (evt == null)
            {
                log.Error("HandleOutOfServiceEvent: Unable to cast event to OutOfServiceEvent");

                throw new InvalidCastException("Unable to cast event to OutOfServiceEvent");
            }

            if (evt.Device != null)
            {
                if (!string.IsNullOrEmpty(evt.Device.Identifier))
                {
                    // An identifier of exactly "9999" is treated as session-wide and is not passed
                    // to the adapter. Every other device identifier goes to the adapter as an
                    // ordinary device event.
                    if (evt.Device.Identifier.Equals("9999"))
                    {
                        log.Debug(string.Format("HandleOutOfServiceEvent: cause = '{0}'", evt.Cause));

                        // Setting the flag lets the next keep-alive tick refresh the form once.
                        // Until a MonitorStart reply without "disconnected" arrives, each
                        // keep-alive tick then sends StartMonitor instead of a session reset.
                        updateSystemStatus__ = true;

                        sessionStatus__ = ApplicationSessionState.outofservice;

                        RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "Lost connection to the PBX");
                    }
                    else
                    {
                        cstaInterface__.HandleOutOfServiceEvent(evt);
                    }
                }
                else
                {
                    log.Error("HandleOutOfServiceEvent: OutOfServiceEvent with empty device id");

                    throw new ArgumentNullException("device id");
                }
            }
            else
            {
                log.Error("HandleOutOfServiceEvent: OutOfServiceEvent with null device");

                throw new ArgumentNullException("device");
            }
        }

        public virtual void HandleQueryReasonCodeResponse(object obj)
        {
            // Part of the startup chain: logoff codes, then not-ready codes, then work codes, then
            // the agent-state query. Each reply stores its list and sends the next query, which
            // also becomes the outstanding request.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleQueryReasonCodeResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            QueryReasonCodeResponse resp = obj as QueryReasonCodeResponse;

            if (resp == null)
            {
                throw new InvalidCastException("Unable to cast response to QueryReasonCodeResponse");
            }

            log.Debug(string.Format("HandleQueryReasonCodeResponse: reason code type {0}", resp.ReasonType.ToString()));

            // Every returned code is logged before being stored, including codes whose lists
            // replace earlier ones.
            if ((resp.ReasonCodes != null) && (resp.ReasonCodes.ReasonCodeItems != null))
            {
                foreach (ReasonCode entry in resp.ReasonCodes.ReasonCodeItems)
                {
                    log.Debug(string.Format("HandleQueryReasonCodeResponse: reason[{0}] = '{1}'", entry.Code.ToString(), entry.Info));
                }
            }

            switch (resp.ReasonType)
            {
                case ReasonCodeType.logoff:
                    {
                        // A missing list empties the existing list object in place. A present list
                        // replaces the reference with the reply's own list.
                        if ((resp.ReasonCodes == null) || (resp.ReasonCodes.ReasonCodeItems == null))
                        {
                            logoffReasonCodes__.Clear();
                        }
                        else
                        {
                            logoffReasonCodes__ = resp.ReasonCodes.ReasonCodeItems;
                        }

                        // The next query is sent whether or not this reply carried codes, so an
                        // empty reply does not stall the chain.
                        QueryReasonCodes(ReasonCodeType.notready);
                    }
                    break;

                case ReasonCodeType.notready:
                    {
                        if ((resp.ReasonCodes == null) || (resp.ReasonCodes.ReasonCodeItems == null))
                        {
                            notreadyReasonCodes__.Clear();
                        }
                        else
                        {
                            notreadyReasonCodes__ = resp.ReasonCodes.ReasonCodeItems;
                        }

                        QueryReasonCodes(ReasonCodeType.work);
                    }
                    break;

                case ReasonCodeType.work:
                    {
                        if ((resp.ReasonCodes == null) || (resp.ReasonCodes.ReasonCodeItems == null))
                        {
                            workReasonCodes__.Clear();
                        }
                        else
                        {
                            workReasonCodes__ = resp.ReasonCodes.ReasonCodeItems;
                        }

                        // After the last list, the agent state is queried, and its reply ends the
                        // chain.
                        QueryAgentState();
                    }
                    break;
            }
        }

        public virtual void HandleSystemQueryResponse(object obj)
        {
            // Matches the server's PBX type to an adapter and, if the server reports a PBX
            // address, shows it and starts the reason-code chain.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleSystemQueryResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            SystemQueryResponse resp = obj as SystemQueryResponse;

            if (resp == null)
            {
                throw new InvalidCastException("Unable to cast response to SystemQueryResponse");
            }

            // For each of the four recognised PBX type strings, a new adapter of the matching
            // class replaces cstaInterface__ when the current adapter's name differs from the
            // expected one. Unrecognised types keep the current adapter. The code copies no state
            // from the old adapter to the new one.
            if (!string.IsNullOrEmpty(resp.PBXType))
            {
                string currentAdapter = cstaInterface__.AdapterName;

                switch (resp.PBXType)
                {
                    case "Unify CSTA": // server returns Unify CSTA for HiPath 4K and Unify
                        {
                            // Comparing by adapter name means a matching adapter is kept, so
                            // repeated system queries do not keep creating new adapters.
                            if (currentAdapter != "Renrodor CSTA CTI Client (Unify)")
                            {
                                cstaInterface__ = new RenrodorUnifyCSTA();

                                log.Warn(String.Format("HandleSystemQueryResponse: current adapter is '{0}' and server PBX interface is '{1}' change adapter to '{2}'", currentAdapter, resp.PBXType, cstaInterface__.AdapterName));
                            }
                        }
                        break;

                    case "Unify OSV CSTA":
                        {
                            if (currentAdapter != "Renrodor CSTA CTI Client (Unify OSV)")
                            {
                                cstaInterface__ = new RenrodorUnifyOSVCSTA();

                                log.Warn(String.Format("HandleSystemQueryResponse: current adapter is '{0}' and server PBX interface is '{1}' change adapter to '{2}'", currentAdapter, resp.PBXType, cstaInterface__.AdapterName));
                            }
                        }
                        break;

                    case "Unify HiPath 4K CSTA":
                        {
                            if (currentAdapter != "Renrodor CSTA CTI Client (Unify HiPath 4K)")
                            {
                                cstaInterface__ = new RenrodorUnify4KCSTA();

                                log.Warn(String.Format("HandleSystemQueryResponse: current adapter is '{0}' and server PBX interface is '{1}' change adapter to '{2}'", currentAdapter, resp.PBXType, cstaInterface__.AdapterName));
                            }
                        }
                        break;

                    case "NEC OAI":
                        {
                            if (currentAdapter != "Renrodor CSTA CTI Client (NEC OAI)")
                            {
                                cstaInterface__ = new RenrodorNECCSTA();

                                log.Warn(String.Format("HandleSystemQueryResponse: current adapter is '{0}' and server PBX interface is '{1}' change adapter to '{2}'", currentAdapter, resp.PBXType, cstaInterface__.AdapterName));
                            }
                        }
                        break;

                    default:
                        break;

                }


            }

            // The reason-code chain starts only when the server reports a PBX address. Without
            // one, no reason codes or agent state are queried.
            if (!string.IsNullOrEmpty(resp.PBXIPAddress))
            {
                // When no PBX type was reported, the text says "PBX" in its place.
                string msg = string.Format("Connected to {0} server {1}", (!string.IsNullOrEmpty(resp.PBXType) ? resp.PBXType : "PBX"), resp.PBXIPAddress);

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.notification_, msg);

                QueryReasonCodes(Renrodor_CSTA2OAI.ReasonCodeType.logoff);
            }
        }

        public virtual void HandleMonitorStartResponse(object obj)
        {
            // Handles the reply to StartMonitor. An empty cross-reference throws
            // ArgumentException. Otherwise the transport is marked connected and the session
            // becomes either established or out of service. An established session goes on to
            // terminal registration.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                throw new ArgumentNullException("response arg");
            }

            MonitorStartResponse resp = obj as MonitorStartResponse;
            if (resp == null)
            {
                throw new InvalidCastException("Unable to cast response to MonitorStartResponse");
            }

            if (string.IsNullOrEmpty(resp.MonitorCrossRefID))
            {
                throw new ArgumentException("invalid MonitorStartResponse.MonitorCrossRefID");
            }

            if (!string.IsNullOrEmpty(resp.Response))
            {
                log.Debug(string.Format("HandleMonitorStartResponse: response = '{0}'", resp.Response));
            }

            if (connectedStatus__ != ConnestionStatus.connected)
            {
                connectedStatus__ = ConnestionStatus.connected;
            }

            // A case-sensitive substring test: any response text containing "disconnected" marks
            // the PBX link out of service. The form is updated only when the state actually
            // changes.
            if (!string.IsNullOrEmpty(resp.Response) && (resp.Response.Contains("disconnected")))
            {
                if (sessionStatus__ != ApplicationSessionState.outofservice)
                {
                    updateSystemStatus__ = true;

                    sessionStatus__ = ApplicationSessionState.outofservice;

                    RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "received disconnected status from the PBX");
                }
            }
            else
            {
                // Any other response, including an empty one, establishes the session and reports
                // it to the form.
                sessionStatus__ = ApplicationSessionState.established;

                RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, string.Empty);
            }

            // The cross-reference is stored in both cases, but registration is sent only for an
            // established session. An out-of-service session keeps probing through the keep-alive
            // timer instead.
            monitorCrossRefId__ = resp.MonitorCrossRefID;

            if (sessionStatus__ == ApplicationSessionState.established)
            {
                SendRegisterTerminalDN(monitorCrossRefId__);
            }
        }

        public virtual void HandleMonitorStopResponse(object obj)
        {
            // Drops back to registering and forgets the cross-reference. In registering,
            // StartMonitor and keep-alives are still allowed, but call requests are refused.
            log.Debug(String.Format("HandleMonitorStopResponse()"));

            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleMonitorStopResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            MonitorStopResponse resp = obj as MonitorStopResponse;
            if (resp == null)
            {
                log.Error("HandleMonitorStopResponse: Unable to cast response to MonitorStopResponse");

                throw new InvalidCastException("Unable to cast response to MonitorStopResponse");
            }

            if (!string.IsNullOrEmpty(resp.Response))
            {
                log.Debug(String.Format("HandleMonitorStopResponse: response = '{0}'", resp.Response));
            }

            sessionStatus__ = ApplicationSessionState.registering;

            monitorCrossRefId__ = string.Empty;

            RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "stop monitor device");
        }

        public virtual void HandleCSTAErrorCode(object obj)
        {
            // The type of the failed request is read from the tracking slot before
            // SetLastMessageSent clears it. Reversing these two lines would always give an empty
            // type and skip the follow-ups at the end.
            string msgType = msgBuilder__.DecodeMessageType(lastMessageSent__);

            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleCSTAErrorCode: invalid error code arg");

                throw new ArgumentNullException("error code");
            }

            CSTAErrorCode err = obj as CSTAErrorCode;
            if (err == null)
            {
                log.Error("HandleCSTAErrorCode: Unable to cast xmlObject to CSTAErrorCode");

                throw new InvalidCastException("Unable to cast xmlObject to CSTAErrorCode");
            }

            // Builds a one-line trace of every field present. For example, a generic operation
            // error with private code X becomes " operation = generic private error code = X".
            string errorCode = string.Empty;

            if (err.Operation != null)
            {
                log.Debug(string.Format("HandleCSTAErrorCode: operation = '{0}'", err.Operation.ToString()));

                errorCode = string.Format(" operation = {0}", err.Operation.ToString());
            }

            if (err.SystemResourceAvailibility != null)
            {
                log.Debug(string.Format("HandleCSTAErrorCode: systemResourceAvailibility = {0}", err.SystemResourceAvailibility.ToString()));

                errorCode += string.Format(" system resource availablity = {0}", err.SystemResourceAvailibility.ToString());
            }

            if (err.StateIncompatibility != null)
            {
                log.Debug(string.Format("HandleCSTAErrorCode: stateIncompatibility = {0}", err.StateIncompatibility.ToString()));

                errorCode += string.Format(" state incompatibility = {0}", err.StateIncompatibility.ToString());
            }

            if (!string.IsNullOrEmpty(err.PrivateErrorCode))
            {
                log.Debug(string.Format("HandleCSTAErrorCode: private error code = '{0}'", err.PrivateErrorCode));

                errorCode += string.Format(" private error code = {0}", err.PrivateErrorCode);
            }

            ServerScopeForm.Trace(ServerScopeForm.TraceType.error_, string.Format("Received CSTA error code {0}", errorCode));

            // The status-bar text is picked by priority. An operation error decides first, then a
            // resource error, then a state error, then a bare private code. The lower-priority
            // fields only refine the text.
            if (err.Operation != null)
            {
                switch (err.Operation)
                {
                    // Invalid parameter: the private code is shown when present, otherwise a plain
                    // message.
                    case OperationErrors.invalidparametervalue:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == true)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "invalid parameter value");
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid parameter value (error={0})", err.PrivateErrorCode));
                            }
                        }
                        break;

                    // Generic operation error: the private code is preferred, then the resource
                    // error, then the word generic.
                    case OperationErrors.generic:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to perform the requested operation (error={0})", err.PrivateErrorCode));
                            }
                            else if (err.SystemResourceAvailibility != null)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to perform the requested operation (error={0})", err.SystemResourceAvailibility.ToString()));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to perform the requested operation (error=generic)");
                            }
                        }
                        break;

                    // Called-side errors: a resource error of busy or out of service gets a fixed
                    // text and ignores any private code. Other resource errors show the private
                    // code if present, otherwise the resource error name.
                    case OperationErrors.invalidcalledlocation:
                        {
                            if (err.SystemResourceAvailibility != null)
                            {
                                switch (err.SystemResourceAvailibility)
                                {
                                    case SystemResourceAvailabilityErrors.busy:
                                        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "destination busy");
                                        break;

                                    case SystemResourceAvailabilityErrors.deviceout:
                                    case SystemResourceAvailabilityErrors.outofserivce:
                                        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "destination out of service");
                                        break;

                                    default:
                                        {
                                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                                            {
                                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid called device id (error={0})", err.PrivateErrorCode));
                                            }
                                            else
                                            {
                                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid called device id (error={0})", err.SystemResourceAvailibility.ToString()));
                                            }
                                        }
                                        break;
                                }
                            }
                            else if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid called device id (error={0})", err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "invalid called device id");
                            }
                        }
                        break;

                    // Calling-side errors follow the same layout as the called-side ones, but with
                    // device rather than destination wording.
                    case OperationErrors.invalidcallinglocation:
                        {
                            if (err.SystemResourceAvailibility != null)
                            {
                                switch (err.SystemResourceAvailibility)
                                {
                                    case SystemResourceAvailabilityErrors.busy:
                                        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "device busy");
                                        break;

                                    case SystemResourceAvailabilityErrors.deviceout:
                                    case SystemResourceAvailabilityErrors.outofserivce1:
                                        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "device out of service");
                                        break;

                                    default:
                                        {
                                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                                            {
                                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid calling device id (error={0})", err.PrivateErrorCode));
                                            }
                                            else
                                            {
                                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid calling device id (error={0})", err.SystemResourceAvailibility.ToString()));
                                            }
                                        }
                                        break;
                                }
                            }
                            else if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid calling device id (error={0})", err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "invalid calling device id");
                            }
                        }
                        break;

                    // Invalid destination: the private code is preferred, then the resource error,
                    // then a plain message.
                    case OperationErrors.invaliddestination:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid destination (error={0})", err.PrivateErrorCode));
                            }
                            else if (err.SystemResourceAvailibility != null)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("invalid destination (error={0})", err.SystemResourceAvailibility.ToString()));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "invalid destination");
                            }
                        }
                        break;

                    // The five incompatibility errors share one text. When neither a private code
                    // nor a resource error is present, the operation's own name is shown.
                    case OperationErrors.destinationincompatible:
                    case OperationErrors.objectincompatible:
                    case OperationErrors.unsupportedfeature:
                    case OperationErrors.unsupportedmediatype:
                    case OperationErrors.unsupportedoption:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("request incompatible (error={0})", err.PrivateErrorCode));
                            }
                            else if (err.SystemResourceAvailibility != null)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("request incompatible (error={0})", err.SystemResourceAvailibility.ToString()));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.Operation.ToString()));
                            }
                        }
                        break;

                    // Operation errors not listed above are logged as unexpected and shown by
                    // private code or operation name.
                    default:
                        {
                            log.Warn(string.Format("HandleCSTAErrorCode: Unexpected CSTA operation error code {0}", err.Operation.ToString()));
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.Operation.ToString()));
                            }
                        }
                        break;
                }
            }
            else if (err.SystemResourceAvailibility != null)
            {
                // Reached only without an operation error. Resource errors get generic, device-out
                // or named texts.
                switch (err.SystemResourceAvailibility)
                {
                    case SystemResourceAvailabilityErrors.generic:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to perform the requested operation (error={0})", err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to perform the requested operation (error=generic)");
                            }
                        }
                        break;

                    case SystemResourceAvailabilityErrors.deviceout:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("device out of service (error={0})", err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "device out of service");
                            }
                        }
                        break;

                    case SystemResourceAvailabilityErrors.outofserivce:
                    case SystemResourceAvailabilityErrors.outofserivce1:
                    case SystemResourceAvailabilityErrors.timesyncronization:
                    case SystemResourceAvailabilityErrors.vadnotfound:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0} ({1})", err.SystemResourceAvailibility.ToString(), err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.SystemResourceAvailibility.ToString()));
                            }
                        }
                        break;

                    default:
                        {
                            log.Warn(string.Format("HandleCSTAErrorCode: Unexpected CSTA system resource available error code {0}", err.SystemResourceAvailibility.ToString()));
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0} ({1})", err.SystemResourceAvailibility.ToString(), err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.SystemResourceAvailibility.ToString()));
                            }
                        }
                        break;
                }
            }
            else if (err.StateIncompatibility != null)
            {
                // Reached only when neither an operation nor a resource error is present.
                switch (err.StateIncompatibility)
                {
                    case StateIncompatibilityErrors.objectstate:
                        {
                            if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to perform the requested operation (error={0})", err.PrivateErrorCode));
                            }
                            else
                            {
                                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to perform the requested operation (error=Invalid Object State)"));
                            }
                        }
                        break;

                    default:
                        {
                            log.Warn(string.Format("HandleCSTAErrorCode: Unexpected CSTA state incompatible error code {0}", err.StateIncompatibility.ToString()));
                            RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.StateIncompatibility.ToString()));
                        }
                        break;
                }
            }
            else if (string.IsNullOrEmpty(err.PrivateErrorCode) == false)
            {
                // With only a private code present, the code alone is shown. With no field at all,
                // the status bar is left unchanged.
                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error={0}", err.PrivateErrorCode));
            }

            // Follow-up actions depend on which request failed: a failed consultation resets the
            // form's consultation state, and a failed single-step transfer resets the adapter's.
            switch (msgType)
            {
                case "ConsultationCall":
                    {
                        ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Reset consultation call parameters"));

                        RenrodorGlobalData.form__.ResetConsultationCall();
                    }
                    break;

                case "SingleStepTransferCall":
                    {
                        this.cstaInterface__.ResetSingleStepStransfer();
                    }
                    break;

                case "SystemQuery":
                    {
                        // A failed system query sends StartMonitor again. This restarts the
                        // startup chain at the monitor step, which leads through registration to a
                        // new system query.
                        StartMonitor(CTIConfiguration.PhoneExtension);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs once per start of the register timer: the timer is stopped first, then registration
        /// is retried with the stored cross-reference. The cross-reference is then emptied, so the
        /// next registration reply cannot schedule another retry. There is at most one retry per
        /// MonitorStart.
        /// </summary>
        public void RegisterTerminalDNThread(object sender, System.EventArgs e)
        {
            StopRegisterDNTimer();

            if (!string.IsNullOrWhiteSpace(monitorCrossRefId__))
            {
                SendRegisterTerminalDN(monitorCrossRefId__);

                monitorCrossRefId__ = string.Empty;
            }
        }


        /// <summary>
        /// Does nothing while the timer is already running, so several failing registration replies
        /// schedule only one retry.
        /// </summary>
        public void StartRegisterDNTimer(double interval)
        {
            if (!registerDNTimer__.Enabled)
            {
                log.Debug(String.Format("StartRegisterDNTimer(interval={0} ms)", interval.ToString()));

                // The handler is attached on each start and detached in StopRegisterDNTimer, so it
                // is attached at most once at any time.
                registerDNTimer__.Elapsed += new ElapsedEventHandler(RegisterTerminalDNThread);

                registerDNTimer__.Interval = interval;

                registerDNTimer__.Start();
            }
        }

        /// <summary>
        /// Stops the timer and detaches the retry handler. Removing a newly created delegate works
        /// because delegates for the same method and target compare equal.
        /// </summary>
        public void StopRegisterDNTimer()
        {
            if (registerDNTimer__.Enabled)
            {
                log.Debug("StopRegisterDNTimer()");

                registerDNTimer__.Elapsed -= new ElapsedEventHandler(RegisterTerminalDNThread);

                registerDNTimer__.Stop();
            }
        }

        public virtual void HandleRegisterTerminalDNResponse(object obj)
        {
            // Passes the monitored DN list to the form and may schedule a retry. It then sends
            // SystemQuery, which moves startup on to the system and reason-code queries. A null
            // list throws ArgumentException.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleRegisterTerminalDNResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            RegisterTerminalDNResponse resp = obj as RegisterTerminalDNResponse;
            if (resp == null)
            {
                log.Error("HandleOutOfServiceEvent: Unable to cast response to RegisterTerminalDNResponse");

                throw new InvalidCastException("Unable to cast response to RegisterTerminalDNResponse");
            }

            if (resp.MonitoredDNList == null)
            {
                log.Error("HandleOutOfServiceEvent: invalid monitored dn list");

                throw new ArgumentException("invalid monitored dn list");
            }

            List<DNResponse> dnlist = resp.MonitoredDNList;

            RenrodorGlobalData.form__.UpdateMonitoredDN(dnlist);

            // A retry is possible only while the cross-reference is still set, which is true for
            // the first reply after a MonitorStart but not after RegisterTerminalDNThread has run.
            if (!string.IsNullOrWhiteSpace(monitorCrossRefId__))
            {
                foreach (DNResponse srecord in dnlist)
                {
                    // Upper-casing makes the check case-insensitive: "success" and "Successful"
                    // pass, while any other status, such as "FAILED", schedules a retry 5 seconds
                    // later and stops scanning.
                    string status = srecord.status.ToUpper();

                    if (!(status == "SUCCESS" || status == "SUCCESSFUL"))
                    {
                        StartRegisterDNTimer(5.0 * 1000);

                        break;
                    }
                }
            }

            // A system query is sent after every registration reply, including the reply to the
            // retry. This makes the reason-code chain run again.
            SystemQuery();

            SetLinkUp("HandleRegisterTerminalDNResponse");
        }

        public virtual void HandleResetApplicationSessionTimerNegResponse(object obj)
        {
            // A refused keep-alive is only reported. The session status is unchanged and the
            // keep-alive timer will try again.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleResetApplicationSessionTimerNegResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            log.Debug("HandleResetApplicationSessionTimerNegResponse");

            ResetApplicationSessionTimerNegResponse resp = obj as ResetApplicationSessionTimerNegResponse;
            if (resp == null)
            {
                log.Error("HandleResetApplicationSessionTimerNegResponse: Unable to cast response to ResetApplicationSessionTimerNegResponse");

                throw new InvalidCastException("Unable to cast response to ResetApplicationSessionTimerNegResponse");
            }

            log.Error(string.Format("HandleResetApplicationSessionTimerNegResponse: error code = {0}", resp.ErrorCode.definedError.ToString()));

            RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to reset session timer (error={0})", resp.ErrorCode.definedError.ToString()));
        }

        public virtual void HandleResetApplicationSessionTimerPosResponse(object obj)
        {
            // A successful keep-alive restarts both clocks. Because SessionStartTime moves too,
            // the sessionDuration__ abandonment check in WaitForResponseThread measures from the
            // last successful reset.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleResetApplicationSessionTimerPosResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            log.Debug("HandleResetApplicationSessionTimerPosResponse");

            if (!(obj is ResetApplicationSessionTimerPosResponse))
            {
                log.Error("HandleResetApplicationSessionTimerPosResponse: Unable to cast response to ResetApplicationSessionTimerPosResponse");

                throw new InvalidCastException("Unable to cast response to ResetApplicationSessionTimerPosResponse");
            }

            SetLinkUp("HandleResetApplicationSessionTimerPosResponse");

            ResetSessionTime = DateTime.Now;

            SessionStartTime = DateTime.Now;
        }

        public virtual void HandleStartApplicationSessionNegResponse(object obj)
        {
            // Marks the session failed and reports the error. An expired or unknown session id is
            // the one case handled automatically: the id is dropped and a new session requested.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleStartApplicationSessionNegResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            StartApplicationSessionNegResponse resp = obj as StartApplicationSessionNegResponse;
            if (resp == null)
            {
                log.Error("HandleStartApplicationSessionNegResponse: Unable to cast response to StartApplicationSessionNegResponse");

                throw new InvalidCastException("Unable to cast response to StartApplicationSessionNegResponse");
            }

            sessionStatus__ = ApplicationSessionState.failed;

            log.Debug(string.Format("HandleStartApplicationSessionNegResponse: error code = {0}", resp.ErrorCode.ToString()));

            if (resp.ErrorCode.definedError == SessionErrorCodes.sessionidunknownExpired)
            {
                log.Error("HandleStartApplicationSessionNegResponse: error code indicates that session has timed out. Sending new startapplicationSession Request");
                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error = {0}", resp.ErrorCode.definedError.ToString()));
                // The id is emptied first, so StartSessionWithServer requests a new session
                // instead of sending the expired id again. Since the status is now failed, the new
                // request moves it to recovering.
                this.SessionId = string.Empty;
                StartSessionWithServer();

            }
            else
            {
                // Other refusals only report the error; the failed session stays until something
                // else calls StartSessionWithServer.
                log.Error(string.Format("HandleStartApplicationSessionNegResponse: error code = {0}", resp.ErrorCode.definedError.ToString()));
                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("error = {0}", resp.ErrorCode.definedError.ToString()));


            }

        }

        public virtual void HandleStartApplicationSessionPosResponse(object obj)
        {
            // Stores the new session id, starts keep-alives and sends StartMonitor for the
            // configured extension. This is the second link of the startup chain.
            log.Debug("HandleStartApplicationSessionPosResponse()");

            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleStartApplicationSessionPosResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            StartApplicationSessionPosResponse resp = obj as StartApplicationSessionPosResponse;
            if (resp == null)
            {
                log.Error("HandleStartApplicationSessionPosResponse: Unable to cast response to StartApplicationSessionPosResponse");

                throw new InvalidCastException("Unable to cast response to StartApplicationSessionPosResponse");
            }

            SessionStartTime = DateTime.Now;

            ResetSessionTime = DateTime.Now;

            // The status becomes registering before StartMonitor is called. StartMonitor accepts
            // registering but would refuse unknown or starting.
            sessionStatus__ = ApplicationSessionState.registering;

            RenrodorGlobalData.form__.SetSessionStatusBar(sessionStatus__);

            SessionId = resp.SessionID.ToString();

            log.Debug(string.Format("HandleStartApplicationSessionPosResponse: set session id = '{0}'", SessionId));

            // Starts the keep-alive timer only if it is idle, and stamps both session clocks.
            StartResetApplicationSessionTimer();

            // Without a configured extension no monitor is started, so the chain stops here and
            // the session stays registering.
            if (string.IsNullOrEmpty(CTIConfiguration.PhoneExtension) == true)
            {
                log.Error("HandleStartApplicationSessionPosResponse: invalid CTIConfiguration.PhoneExtension.");

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Invalid monitor device id (error = phone extension is not configured)");
            }
            else
            {
                log.Debug(string.Format("HandleStartApplicationSessionPosResponse: send MonitorStart(CTIConfiguration.PhoneExtension='{0}')", CTIConfiguration.PhoneExtension));

                StartMonitor(CTIConfiguration.PhoneExtension);
            }
        }

        public bool QueryAgentState()
        {
            // Returns false without throwing when there is no connection, no builder or no live
            // link. The session state is not checked, and an empty extension is passed to the
            // builder unchanged.
            if (Connection == null)
            {
                log.Error("QueryAgentState: invalid connection");

                return false;
            }

            if (msgBuilder__ == null)
            {
                log.Error("QueryAgentState: invalid message builder");

                return false;
            }

            if (!(Connection.Connected))
            {
                log.Error("QueryAgentState: connection is not established");

                return false;
            }

            {
                // The reply ends the startup chain in HandleGetAgentStateResponse.
                string msg = msgBuilder__.BuildGetAgentStateRequest(CTIConfiguration.PhoneExtension);

                Connection.Send(msg);

                SetLastMessageSent(msg);

                return true;
            }
        }


        public bool QueryReasonCodes(ReasonCodeType reasonCode)
        {
            // Uses the same three guards as QueryAgentState. Each reply to this query sends the
            // next type through HandleQueryReasonCodeResponse.
            if (Connection == null)
            {
                log.Error("QueryReasonCodes: invalid connection");

                return false;
            }

            if (msgBuilder__ == null)
            {
                log.Error("QueryReasonCodes: invalid message builder");

                return false;
            }

            if (!(Connection.Connected))
            {
                log.Error("QueryReasonCodes: connection is not established");

                return false;
            }

            {
                log.Debug(string.Format("QueryReasonCodes: reason code {0}", reasonCode.ToString()));

                string msg = msgBuilder__.BuildQueryReasonCodes(reasonCode);

                Connection.Send(msg);

                SetLastMessageSent(msg);

                return true;
            }
        }


        public virtual bool SystemQuery()
        {
            // Uses the same guards. It is sent after each terminal registration reply, and a
            // server error for it sends StartMonitor again.
            if (Connection == null)
            {
                log.Error("SystemQuery: invalid connection");

                return false;
            }

            if (msgBuilder__ == null)
            {
                log.Error("SystemQuery: invalid message builder");

                return false;
            }

            if (!(Connection.Connected))
            {
                log.Error("SystemQuery: connection is not established");

                return false;
            }

            {
                string msg = msgBuilder__.BuildSystemQuery();

                Connection.Send(msg);

                SetLastMessageSent(msg);

                return true;
            }
        }

        public virtual void HandleStopApplicationSessionNegResponse(object obj)
        {
            // Refusing to stop the session is only reported; no status or timer changes.
            SetLastMessageSent(string.Empty);

            validateForm();

            if (obj == null)
            {
                log.Error("HandleStopApplicationSessionNegResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            StopApplicationSessionNegResponse resp = obj as StopApplicationSessionNegResponse;

            if (resp == null)
            {
                log.Error("HandleStopApplicationSessionNegResponse: Unable to cast response to StopApplicationSessionNegResponse");

                throw new InvalidCastException("Unable to cast response to StopApplicationSessionNegResponse");
            }

            log.Debug(string.Format("HandleStopApplicationSessionNegResponse: error code = {0}", resp.ErrorCode.ToString()));

            RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Unable to stop application session (error={0})", resp.ErrorCode.ToString()));
        }

        public virtual void HandleStopApplicationSessionPosResponse(object obj)
        {
            // Unlike most handlers, this one does not check the form, since it only changes
            // internal state. Both the keep-alive and wait timers are stopped and the session id
            // emptied, so no further keep-alives or resends follow.
            log.Debug("HandleStopApplicationSessionPosResponse()");

            SetLastMessageSent(string.Empty);

            if (obj == null)
            {
                log.Error("HandleStopApplicationSessionPosResponse: invalid response arg");

                throw new ArgumentNullException("response arg");
            }

            if (!(obj is StopApplicationSessionPosResponse))
            {
                log.Error("HandleStopApplicationSessionPosResponse: Unable to cast response to StopApplicationSessionPosResponse");

                throw new InvalidCastException("Unable to cast response to StopApplicationSessionPosResponse");
            }

            StopResetApplicationSessionTimer();

            StopWaitForResponseThread();

            SessionId = string.Empty;

            sessionStatus__ = ApplicationSessionState.stop;
        }

        public virtual void HandleAgentBusyEvent(object obj)
        {
            // Agent events are unsolicited, so they neither clear the outstanding request nor mark
            // the link up. The event's reason is passed to the form with the busy state.
            log.Debug("HandleAgentBusyEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentBusyEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentBusyEvent evt = obj as AgentBusyEvent;
            if (evt == null)
            {
                log.Error("HandleAgentBusyEvent: Unable to cast event to AgentBusyEvent");

                throw new InvalidCastException("Unable to cast event to AgentBusyEvent");
            }
            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.busy, evt.Reason);

        }

        public virtual void HandleAgentLoggedOffEvent(object obj)
        {
            // Logged-off events carry a reason that goes to the form with the logout state.
            log.Debug("HandleAgentLoggedOffEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentLoggedOffEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentLoggedOffEvent evt = obj as AgentLoggedOffEvent;
            if (evt == null)
            {
                log.Error("HandleAgentLoggedOffEvent: Unable to cast event to AgentLoggedOffEvent");

                throw new InvalidCastException("Unable to cast event to AgentLoggedOffEvent");
            }

            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.logout, evt.Reason);

        }

        public virtual void HandleAgentLoggedOnEvent(object obj)
        {
            // Logged-on events pass no reason; an empty string is sent to the form.
            log.Debug("HandleAgentLoggedOnEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentLoggedOnEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentLoggedOnEvent evt = obj as AgentLoggedOnEvent;
            if (evt == null)
            {
                log.Error("HandleAgentLoggedOnEvent: Unable to cast event to AgentLoggedOnEvent");

                throw new InvalidCastException("Unable to cast event to AgentLoggedOnEvent");
            }

            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.login, string.Empty);
        }

        public virtual void HandleAgentNotReadyEvent(object obj)
        {
            // Not-ready events pass the event's reason to the form.
            log.Debug("HandleAgentNotReadyEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentNotReadyEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentNotReadyEvent evt = obj as AgentNotReadyEvent;
            if (evt == null)
            {
                log.Error("HandleAgentNotReadyEvent: Unable to cast event to AgentNotReadyEvent");

                throw new InvalidCastException("Unable to cast event to AgentNotReadyEvent");
            }

            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.notready, evt.Reason);
        }

        public virtual void HandleAgentReadyEvent(object obj)
        {
            // Ready events pass an empty reason.
            log.Debug("HandleAgentReadyEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentReadyEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentReadyEvent evt = obj as AgentReadyEvent;
            if (evt == null)
            {
                log.Error("HandleAgentReadyEvent: Unable to cast event to AgentReadyEvent");

                throw new InvalidCastException("Unable to cast event to AgentReadyEvent");
            }

            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.ready, string.Empty);
        }

        public virtual void HandleAgentWorkingAfterCallEvent(object obj)
        {
            // After-call work events pass the event's reason with the aftercall state.
            log.Debug("HandleAgentWorkingAfterCallEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentWorkingAfterCallEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentWorkingAfterCallEvent evt = obj as AgentWorkingAfterCallEvent;
            if (evt == null)
            {
                log.Error("HandleAgentWorkingAfterCallEvent: Unable to cast event to AgentWorkingAfterCallEvent");

                throw new InvalidCastException("Unable to cast event to AgentWorkingAfterCallEvent");
            }

            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.aftercall, evt.Reason);

        }

        public virtual void HandleAgentWorkEvent(object obj)
        {
            // Work events map to the auxwork state with the event's reason.
            log.Debug("HandleAgentWorkEvent()");

            validateForm();

            if (obj == null)
            {
                log.Error("HandleAgentWorkEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            AgentWorkEvent evt = obj as AgentWorkEvent;
            if (evt == null)
            {
                log.Error("HandleAgentWorkEvent: Unable to cast event to AgentWorkEvent");

                throw new InvalidCastException("Unable to cast event to AgentWorkEvent");
            }

            RenrodorGlobalData.form__.UpdateAgentState(evt.AgentID, RenrodorApplicationClientBase.AgentState.auxwork, evt.Reason);

        }

        public virtual void HandleACDCallsInQueueEvent(object obj)
        {
            // The queue id and count go to the form unchanged; no link or session state changes.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleACDCallsInQueueEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            ACDCallsInQueueEvent evt = obj as ACDCallsInQueueEvent;
            if (evt == null)
            {
                log.Error("HandleACDCallsInQueueEvent: Unable to cast event to ACDCallsInQueueEvent");

                throw new InvalidCastException("Unable to cast event to ACDCallsInQueueEvent");
            }

            log.Debug(string.Format("HandleACDCallsInQueueEvent: queueId='{0}' calls={1}", evt.QueueID, evt.CallsInQueue.ToString()));

            RenrodorGlobalData.form__.UpdateCallsInQueue(evt.QueueID, evt.CallsInQueue);
        }

        public virtual void HandleNotificationMessageEvent(object obj)
        {
            // Error, notify and warn map to the matching status-bar message types. Any other
            // notification type is logged and not shown.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleNotificationMessageEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            NotificationMessageEvent evt = obj as NotificationMessageEvent;
            if (evt == null)
            {
                log.Error("HandleNotificationMessageEvent: Unable to cast event to NotificationMessageEvent");

                throw new InvalidCastException("Unable to cast event to NotificationMessageEvent");
            }

            string msg = evt.Message;

            NotificationMessageTypeEnum msgType = evt.MessageType;

            log.Debug(string.Format("HandleNotificationMessageEvent(messagType={0},message='{1}')", msgType.ToString(), msg));

            switch (msgType)
            {
                case NotificationMessageTypeEnum.error:
                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, msg);
                    break;

                case NotificationMessageTypeEnum.notify:
                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.notification_, msg);
                    break;

                case NotificationMessageTypeEnum.warn:
                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.warning_, msg);
                    break;
            }
        }

        public virtual void HandleServerStatusEvent(object obj)
        {
            // An empty server name is ignored. For a named server, an active status also updates
            // the form and is sent as active to the listener socket. Every other status is sent as
            // standby.
            validateForm();

            if (obj == null)
            {
                log.Error("HandleServerStatusEvent: invalid event arg");

                throw new ArgumentNullException("event arg");
            }

            ServerStatusEvent evt = obj as ServerStatusEvent;
            if (evt == null)
            {
                log.Error("HandleServerStatusEvent: Unable to cast event to ServerStatusEvent");

                throw new InvalidCastException("Unable to cast event to ServerStatusEvent");
            }

            string servername = evt.ServerName;

            ServerStatusEnum sstat = evt.LocalServerStatus;

            log.Debug(string.Format("HandleServerStatusEvent(serverName='{0}',status={1})", servername, sstat.ToString()));

            if (!string.IsNullOrEmpty(servername))
            {
                if (sstat == ServerStatusEnum.active_)
                {
                    RenrodorGlobalData.form__.SetActiveServerName(servername);

                    RenrodorAsyncListenerSocket.SendServerStatus(servername, RenrodorApplicationClientBase.ServerStatus.active);
                }
                else
                {
                    RenrodorAsyncListenerSocket.SendServerStatus(servername, RenrodorApplicationClientBase.ServerStatus.standby);
                }
            }
        }

        /// <summary>
        /// Handle a CSTA message that came from the server.  The messages are also logged to the server
        /// scope window for display and or debugging.
        /// </summary>
        /// <param name="message"></param>
        internal void HandleCSTAMessage(string message)
        {
            // Dispatch is by the exact type name from the builder. Two retrieve reply names share
            // one handler. Empty, undecodable or unlisted messages throw, and so does any handler;
            // all of these surface in HandleMessage.
            log.Debug(string.Format("HandleCSTAMessage(message='{0}')", message));

            if (string.IsNullOrEmpty(message))
            {
                log.Error("HandleCSTAMessage: invalid CSTA message");

                throw new ArgumentNullException("message");
            }

            ServerScopeForm.Trace(ServerScopeForm.TraceType.fromServer_, message);

            // The message is decoded into an object before its type name is read. A message that
            // decodes to null is rejected before any handler runs.
            object ret = msgBuilder__.DecodeMessage(message);

            if (ret == null)
            {
                log.Error("HandleCSTAMessage: Unable to decode CSTA message");

                throw new ArgumentException("invalid CSTA message");
            }

            string msgType = msgBuilder__.DecodeMessageType(message);

            switch (msgType)
            {
                // connection
                case "ServerStatusEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleServerStatusEvent(ret);
                    }
                    break;

                // notification
                case "NotificationMessageEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleNotificationMessageEvent(ret);
                    }
                    break;

                // agent states
                case "ACDCallsInQueueEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleACDCallsInQueueEvent(ret);
                    }
                    break;

                // errors
                case "CSTAErrorCode":
                    {
                        // Error replies are logged at error level on arrival; the handler then
                        // works out which request failed from the tracking slot.
                        log.Error(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleCSTAErrorCode(ret);
                    }
                    break;

                case "SystemQueryResponse":
                    {
                        HandleSystemQueryResponse(ret);
                    }
                    break;

                case "QueryReasonCodeResponse":
                    {
                        HandleQueryReasonCodeResponse(ret);
                    }
                    break;

                // start and stop session and timer
                //--

                case "ResetApplicationSessionTimerPosResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleResetApplicationSessionTimerPosResponse(ret);
                    }
                    break;

                case "ResetApplicationSessionTimerNegResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleResetApplicationSessionTimerNegResponse(ret);
                    }
                    break;

                case "StartApplicationSessionPosResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleStartApplicationSessionPosResponse(ret);
                    }
                    break;

                case "StartApplicationSessionNegResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleStartApplicationSessionNegResponse(ret);
                    }
                    break;

                case "StopApplicationSessionPosResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleStopApplicationSessionPosResponse(ret);
                    }
                    break;

                case "StopApplicationSessionNegResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleStopApplicationSessionNegResponse(ret);
                    }
                    break;

                // connection
                //--

                case "MonitorStartResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleMonitorStartResponse(ret);
                    }
                    break;

                case "MonitorStopResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleMonitorStopResponse(ret);
                    }
                    break;

                case "RegisterTerminalDNResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleRegisterTerminalDNResponse(ret);
                    }
                    break;

                // csta service responses.
                case "AlternateCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleAlternateCallResponse(ret);
                    }
                    break;

                case "AnswerCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleAnswerCallResponse(ret);
                    }
                    break;

                case "ButtonPressResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleButtonPressResponse(ret);
                    }
                    break;

                case "ClearCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleClearCallResponse(ret);
                    }
                    break;

                case "ClearConnectionResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleClearConnectionResponse(ret);
                    }
                    break;

                case "ConferenceCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleConferenceCallResponse(ret);
                    }
                    break;

                case "ConsultationCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleConsultationCallResponse(ret);
                    }
                    break;

                case "DeflectCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleDeflectCallResponse(ret);
                    }
                    break;

                case "DialDigitsResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleDialDigitsResponse(ret);
                    }
                    break;

                case "GenerateDigitsResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleGenerateDigitsResponse(ret);
                    }
                    break;

                case "GetAgentStateResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleGetAgentStateResponse(ret);
                    }
                    break;

                case "HoldCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleHoldCallResponse(ret);
                    }
                    break;

                case "MakeCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleMakeCallResponse(ret);
                    }
                    break;

                case "ParkCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleParkCallResponse(ret);
                    }
                    break;

                case "ReconnectCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleReconnectCallResponse(ret);
                    }
                    break;

                case "RetrieveCallResponse":
                // Both spellings of the retrieve reply are handled the same way.
                case "RetrievedCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleRetrieveCallResponse(ret);
                    }
                    break;

                case "SetAgentStateResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleSetAgentStateResponse(ret);
                    }
                    break;

                case "SingleStepTransferCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleSingleStepTransferCallResponse(ret);
                    }
                    break;

                case "TransferCallResponse":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleTransferCallResponse(ret);
                    }
                    break;

                // csta agent events
                case "AgentBusyEvent":
                    // Agent events are dispatched without the per-message debug line the other
                    // cases write.
                    HandleAgentBusyEvent(ret);
                    break;

                case "AgentLoggedOffEvent":
                    HandleAgentLoggedOffEvent(ret);
                    break;

                case "AgentLoggedOnEvent":
                    HandleAgentLoggedOnEvent(ret);
                    break;

                case "AgentNotReadyEvent":
                    HandleAgentNotReadyEvent(ret);
                    break;

                case "AgentReadyEvent":
                    HandleAgentReadyEvent(ret);
                    break;

                case "AgentWorkingAfterCallEvent":
                    HandleAgentWorkingAfterCallEvent(ret);
                    break;

                case "AgentWorkEvent":
                    HandleAgentWorkEvent(ret);
                    break;

                // csta events
                case "BackInServiceEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleBackInServiceEvent(ret);
                    }
                    break;

                case "BridgedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleBridgedEvent(ret);
                    }
                    break;

                case "CallClearedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleCallClearedEvent(ret);
                    }
                    break;

                case "CallInformationEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleCallInformationEvent(ret);
                    }
                    break;

                case "ConferencedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleConferencedEvent(ret);
                    }
                    break;

                case "ConnectionClearedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleConnectionClearedEvent(ret);
                    }
                    break;

                case "DeliveredEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleDeliveredEvent(ret);
                    }
                    break;

                case "DigitsDialedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleDigitsDialedEvent(ret);
                    }
                    break;

                case "DigitsGeneratedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleDigitsGeneratedEvent(ret);
                    }
                    break;

                case "EstablishedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleEstablishedEvent(ret);
                    }
                    break;

                case "FailedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleFailedEvent(ret);
                    }
                    break;

                case "HeldEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleHeldEvent(ret);
                    }
                    break;

                case "OfferedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleOfferedEvent(ret);
                    }
                    break;

                case "OriginatedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleOriginatedEvent(ret);
                    }
                    break;

                case "OutOfServiceEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleOutOfServiceEvent(ret);
                    }
                    break;

                case "RetrievedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleRetrievedEvent(ret);
                    }
                    break;

                case "ServiceInitiatedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleServiceInitiatedEvent(ret);
                    }
                    break;

                case "TransferedEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleTransferedEvent(ret);
                    }
                    break;

                case "TransferredEvent":
                    {
                        log.Debug(string.Format("HandleCSTAMessage: Received {0}", msgType));

                        HandleTransferredEvent(ret);
                    }
                    break;

                // unhandled messages
                default:
                    {
                        // An unknown type throws after logging. HandleMessage catches it, so the
                        // unknown message is dropped and the outstanding request keeps waiting.
                        log.Error(string.Format("HandleCSTAMessage: Received unsupported CSTA message '{0}'", msgType));

                        throw new ArgumentException("unsupported CSTA message type");
                    }
            }
        }

        /// <summary>
        /// Callback from connection class to handle CSTA messages from the server.
        /// Call the appropriate handler according to the CSTA Message type.
        /// </summary>
        /// <param name="msg">Message with containing CSTA Message.</param>
        [ExcludeFromCodeCoverage]
        public void HandleMessage(string msg)
        {
            // Every exception from decoding or from a handler is logged and dropped here, so the
            // connection does not see failures from message handling.
            try
            {
                HandleCSTAMessage(msg);
            }
            catch (Exception e)
            {
                log.Error(String.Format("HandleMessage: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        #endregion
        #region Private Methods

        /// A request timer is used to check responses to requests.  If a response is not received then
        /// the request is resent.  The request timer also checks for the event when the
        /// response was not received for the RequestApplicationSession method.  When this 
        /// response occurs a new applicate session must be established to re-register devices
        /// that are monitored.
        public void StartWaitForResponseThread()
        {
            // Starts the timer only when it is idle. This attaches WaitForResponseThread once and
            // zeroes the resend count; timer exceptions are only logged.
            try
            {
                if (false == request_timer__.Enabled)
                {
                    log.Debug("StartWaitForResponseThread()");

                    resend_count__ = 0;

                    request_timer__.Elapsed += new ElapsedEventHandler(WaitForResponseThread);

                    request_timer__.Start();
                }
            }
            catch (Exception e)
            {
                log.Error(String.Format("StartWaitForResponseThread: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        public void StopWaitForResponseThread()
        {
            // Detaches the handler and stops the timer only when it is running, and clears the
            // resend count. Calling it on an idle timer does nothing.
            try
            {
                if (true == request_timer__.Enabled)
                {

                    log.Debug("StopWaitForResponseThread()");

                    request_timer__.Elapsed -= WaitForResponseThread;

                    request_timer__.Stop();

                    resend_count__ = 0;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("StopWaitForResponseThread: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        public void WaitForResponseThread(object sender, EventArgs e)
        {
            // Acts only while connected and a request is pending, and only once 2 seconds have
            // passed since the last send. A StartApplicationSession request is resent without
            // limit until the session is abandoned. Any other request is resent three times. For
            // example, the first three late ticks resend and raise the count to 1, 2 and 3, and
            // the fourth gives up.
            try
            {
                if ((connectedStatus__ == ConnestionStatus.connected) &&
                    (waitForResponse__ == true) &&
                    (string.IsNullOrEmpty(lastMessageSent__) == false))
                {
                    // The time is measured from the last send or resend, since each resend
                    // restamps messageSentTime__.
                    double seconds_elapsed = timeElapsedChecker__.SecondsElapsed(messageSentTime__);

                    log.Debug(String.Format("WaitForResponseThread: seconds elapsed = {0} seconds resend count = {1}", seconds_elapsed.ToString(), resend_count__.ToString()));

                    if (seconds_elapsed >= 2.0)
                    {
                        // The request type is read from the stored text, so the decision depends
                        // on what was sent last, not on which reply was expected.
                        string mType = msgBuilder__.DecodeMessageType(lastMessageSent__);

                        if (mType == "StartApplicationSession")
                        {
                            // The session is only abandoned when a SessionId exists and at least
                            // sessionDuration__ (180) seconds have passed since SessionStartTime. Example: if the
                            // session started at 10:00:00, a tick at 10:03:00 or later clears the
                            // id and starts a fresh session.
                            if (!string.IsNullOrEmpty(SessionId) && (timeElapsedChecker__.SecondsElapsed(SessionStartTime) >= sessionDuration__))
                            {
                                log.Debug(string.Format("WaitForResponseThread: session time exceeded {0} seconds start new application session", sessionDuration__.ToString()));

                                SessionId = string.Empty;

                                SetLastMessageSent(string.Empty);

                                sessionStatus__ = ApplicationSessionState.failed;

                                RenrodorGlobalData.form__.SetSessionStatusBar(sessionStatus__);

                                Connection.SetupQueue();

                                StartSessionWithServer();
                            }
                            else if (!string.IsNullOrEmpty(lastMessageSent__))
                            {
                                // Within the time limit, the start request is resent without
                                // counting, so a slow server never triggers the three-resend
                                // timeout for it.
                                log.Debug(string.Format("WaitForResponseThread: resending message = {0}", lastMessageSent__));

                                ServerScopeForm.Trace(ServerScopeForm.TraceType.toServer_, lastMessageSent__);

                                Connection.Send(lastMessageSent__);

                                messageSentTime__ = DateTime.Now;
                            }
                        }
                        else
                        {
                            // The timeout path: the session is marked failed, the tracking slot
                            // cleared, the connection's queue set up again and a new session
                            // requested. Coming from failed, that session start puts the status
                            // into recovering.
                            if (resend_count__ >= 3)
                            {
                                ServerScopeForm.Trace(ServerScopeForm.TraceType.error_, "Timed out waiting for response from the server");

                                log.Error(String.Format("WaitForResponseThread: timed out waiting for response for message = {0}", lastMessageSent__));

                                sessionStatus__ = ApplicationSessionState.failed;

                                RenrodorGlobalData.form__.SetSessionStatusBar(sessionStatus__);

                                // Keep-alive timeouts still fail and restart the session but do
                                // not put an error on the status bar.
                                if (mType != "ResetApplicationSessionTimer")
                                {
                                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("Timed out waiting for response from the server for the requested message type {0}", mType));
                                }

                                RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "timed out waiting for response");

                                SetLastMessageSent(string.Empty);

                                Connection.SetupQueue();

                                StartSessionWithServer();
                            }
                            else
                            {
                                // The count rises before the resend, so the value logged on the
                                // next tick is the number of resends already made.
                                resend_count__++;

                                if (!string.IsNullOrEmpty(lastMessageSent__))
                                {
                                    log.Debug(string.Format("WaitForResponseThread: resending message = {0}", lastMessageSent__));

                                    ServerScopeForm.Trace(ServerScopeForm.TraceType.toServer_, lastMessageSent__);

                                    Connection.Send(lastMessageSent__);

                                    messageSentTime__ = DateTime.Now;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("WaitForResponseThread: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        public void StartResetApplicationSessionTimer()
        {
            // Starts only when idle. It stamps both session clocks, so the first keep-alive comes
            // about 15 seconds later.
            if (session_timer__.Enabled == false)
            {
                log.Debug("StartResetApplicationSessionTimer: Starting reset application session timer. This timer will help to keep the session alive between the client and the server.");

                session_timer__.Elapsed += new ElapsedEventHandler(ResetApplicationSessionTimerThread);

                ResetSessionTime = DateTime.Now;

                SessionStartTime = DateTime.Now;

                session_timer__.Start();
            }
        }

        public void StopResetApplicationSessionTimer()
        {
            // Detaches the keep-alive handler and stops the timer only if it is running.
            if (session_timer__.Enabled == true)
            {
                log.Debug("StopResetApplicationSessionTimer()");

                session_timer__.Elapsed -= ResetApplicationSessionTimerThread;

                session_timer__.Stop();
            }
        }

        public void ResetApplicationSessionTimerThread(object sender, EventArgs e)
        {
            // Runs on each keep-alive tick. A connected, established or registering session gets a
            // reset once 15 seconds have passed since the last one. An out-of-service session
            // instead gets a StartMonitor probe on every tick until a MonitorStart reply restores
            // it. Every other state does nothing.
            validateForm();

            if ((connectedStatus__ == ConnestionStatus.connected) &&
                ((sessionStatus__ == ApplicationSessionState.established) ||
                 (sessionStatus__ == ApplicationSessionState.registering)))
            {
                // For example, with a reset at 10:00:00 and a 5-second tick, ticks before 10:00:15
                // do nothing and the first tick at or after it sends the reset.
                // SendResetApplicationSessionTimer still skips it if another request is pending.
                if (timeElapsedChecker__.SecondsElapsed(ResetSessionTime) >= 15.0)
                {
                    SendResetApplicationSessionTimer();
                }
            }
            else if (sessionStatus__ == ApplicationSessionState.outofservice)
            {
                log.Warn(string.Format("ResetApplicationSessionTimerThread: PBX down - calling MonitorStart to the device until the session is re-established"));

                // The form is told about the reconnect attempt only once per out-of-service
                // period. HandleOutOfServiceEvent and HandleMonitorStartResponse set the flag
                // again.
                if (UpdateSystemStatus)
                {
                    RenrodorGlobalData.form__.SetConnectionStatusAndSessionStatus(connectedStatus__, sessionStatus__, "attempt to reconnect");

                    UpdateSystemStatus = false;
                }

                if (string.IsNullOrEmpty(CTIConfiguration.PhoneExtension))
                {
                    log.Error(string.Format("ResetApplicationSessionTimerThread: invalid monitor device id"));

                    ServerScopeForm.Trace(ServerScopeForm.TraceType.error_, "Unable to send MonitorStart (error = invalid monitor device id)");
                }
                else
                {
                    log.Debug(string.Format("ResetApplicationSessionTimerThread: calling StartMonitor(CTIConfiguration.PhoneExtension='{0}')", CTIConfiguration.PhoneExtension));

                    // The probe is sent on every tick without checking for a pending request. Each
                    // probe replaces the outstanding request and resets its resend count.
                    StartMonitor(CTIConfiguration.PhoneExtension);
                }
            }
        }

        public void SetupConnectionConfiguration(ConnectionTypes connectionType)
        {
            // Requires a configuration object, an extension and a server IP. A missing one throws
            // NullReferenceException before the try block, so it reaches the caller. Problems
            // inside the try block are only logged.
            log.Debug(string.Format("SetupConnectionConfiguration(type={0})", connectionType));

            if (config__ == null)
            {
                log.Error("SetupConnectionConfiguration: invalid connection configuration object");

                throw new NullReferenceException("invalid connection configuration object");
            }

            if (string.IsNullOrEmpty(CTIConfiguration.PhoneExtension))
            {
                log.Error("SetupConnectionConfiguration: main extension is not configured.");

                throw new NullReferenceException("main extension is not configured");
            }

            if (string.IsNullOrEmpty(CTIConfiguration.ServerIP))
            {
                log.Error("SetupConnectionConfiguration: Renrodor CTI Server IP is not configured.");
                throw new NullReferenceException("Renrodor CTI Server IP is not configured");
            }

            // An unset port defaults to 5671, and the default is written back into
            // CTIConfiguration for later readers.
            if (CTIConfiguration.ServerPort == 0)
            {
                CTIConfiguration.ServerPort = 5671;
            }

           
            try
            {
                if (connectionType == ConnectionTypes.RabbitMQ)
                {
                    log.Debug(string.Format("SetupConnectionConfiguration: setup RabbitMQ queue name, routing key, and subscriber id to {0}", CTIConfiguration.PhoneExtension));

                    // For the message-queue transport, the extension is used as queue name,
                    // routing key and subscriber id alike, which ties the queue to this station's
                    // extension.
                    config__.SetProperty(RenrodorRabbitConnectionConfiguration.QueueName, CTIConfiguration.PhoneExtension);

                    config__.SetProperty(RenrodorRabbitConnectionConfiguration.RoutingKey, CTIConfiguration.PhoneExtension);

                    config__.SetProperty(RenrodorRabbitConnectionConfiguration.SubscriberId, CTIConfiguration.PhoneExtension);

                    config__.SetProperty(RenrodorRabbitConnectionConfiguration.Port, CTIConfiguration.ServerPort.ToString());

                    config__.SetProperty(RenrodorRabbitConnectionConfiguration.HostName, CTIConfiguration.ServerIP);

                    // SSL is turned off only for port 5672. Any other port, including the 5671
                    // default, sets SslEnabled to "true".
                    config__.SetProperty(RenrodorRabbitConnectionConfiguration.SslEnabled, (CTIConfiguration.ServerPort == 5672 ? "false" : "true"));
                }
                else if (connectionType == ConnectionTypes.Socket)
                {
                    log.Debug(string.Format("SetupConnectionConfiguration: setup socket subscriber id to {0}", CTIConfiguration.PhoneExtension));

                    config__.SetProperty(RenrodorSocketConnectionConfiguration.SubscriberId, CTIConfiguration.PhoneExtension);

                    config__.SetProperty(RenrodorSocketConnectionConfiguration.ServerIP, CTIConfiguration.ServerIP);

                    config__.SetProperty(RenrodorSocketConnectionConfiguration.Port, CTIConfiguration.ServerPort.ToString());
                }
                else
                {
                    log.Error(string.Format("SetupConnectionConfiguration: invalid connection type {0}", connectionType.ToString()));

                    // Thrown inside the try block, so an unknown connection type is only logged
                    // and Start carries on with an unconfigured connection.
                    throw new IndexOutOfRangeException("invalid connection type");
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SetupConnectionConfiguration: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        // Assume that on consultation call the alternate button was pressed so the original call is the held call and 
        // the consultation call is the active call.
        public virtual void CancelConsultCall(string originalCallID, string originalCallDeviceID, CallState orignalCallState, string consultCallID, string consultCallDeviceID, CallState consultCallState)
        {
            // Two requests may go out back to back: an alternate call, if the original call is the
            // connected one, followed by a reconnect. Only the reconnect stays in the tracking
            // slot. Sending depends only on the session being established, not on
            // Connection.Connected.
            string msg = string.Empty;

            if (string.IsNullOrEmpty(originalCallID))
            {
                throw new ArgumentNullException("original call id");
            }

            if (string.IsNullOrEmpty(consultCallID))
            {
                throw new ArgumentNullException("consult call id");
            }

            validateForm();

            validateDeviceId(originalCallDeviceID);

            validateDeviceId(consultCallDeviceID);

            if (sessionStatus__ == ApplicationSessionState.established)
            {
                // If either call has already cleared, nothing is sent and no message is shown; the
                // user sees no error.
                if (orignalCallState == CallState.idle)
                {
                    // nop if the call clears while the chevron menu is displayed.
                    log.Debug(string.Format("CancelConsultCall: the original has disconnected do nothing."));
                    return;
                }
                else if (consultCallState == CallState.idle)
                {
                    // nop if the call clears while the chevron menu is displayed.
                    log.Debug(string.Format("CancelConsultCall: the consultation call has disconnected do nothing."));
                    return;
                }
                else if (orignalCallState == CallState.connected)
                {
                    log.Debug(string.Format("CancelConsultCall: calling CTI interface alternate call with heldCall[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}']", consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));

                    msg = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }

                log.Debug(string.Format("CancelConsultCall: calling CTI interface reconnect call with heldCall=[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}']", originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));

                // The consultation call is passed as the active call and the original as the held
                // one, so the consultation is dropped and the original call reconnected.
                msg = cstaInterface__.BuildReconnectCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);

                Connection.Send(msg);

                SetLastMessageSent(msg);
            }
            else
            {
                log.Error(string.Format("CancelConsultCall: Unable to cancel consultation call invalid application session state {0}", sessionStatus__.ToString()));

                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel consultation call (error=session not established)");
            }
        }

        public virtual bool CompleteTransferCall(string originalCallID, string originalCallDeviceID, CallState orignalCallState, string consultCallID, string consultCallDeviceID, CallState consultCallState, out string err_msg)
        {
            // Returns false with a user-facing message instead of throwing when a call is in an
            // idle, busy or error state or the session is not established. Missing ids or device
            // ids still throw. On success it sends an optional alternate and then the transfer.
            err_msg = string.Empty;

            string msg = string.Empty;

            if (string.IsNullOrEmpty(originalCallID))
            {
                throw new ArgumentNullException("original call id");
            }

            if (string.IsNullOrEmpty(consultCallID))
            {
                throw new ArgumentNullException("consult call id");
            }

            validateForm();

            validateDeviceId(originalCallDeviceID);

            validateDeviceId(consultCallDeviceID);

            if (sessionStatus__ == ApplicationSessionState.established)
            {
                log.Debug(string.Format("CompleteTransferCall(original[call='{0}',device='{1}',state={2}], consult[call='{3}',device='{4}',state={5}])", originalCallID, originalCallDeviceID, orignalCallState.ToString(), consultCallID, consultCallDeviceID, consultCallState.ToString()));

                // Only idle, busy and error are rejected; any other state of the original call
                // continues.
                if ((orignalCallState == CallState.idle) || (orignalCallState == CallState.busy) || (orignalCallState == CallState.error))
                {
                    log.Error(string.Format("CompleteTransferCall: invalid original call state {0}", orignalCallState.ToString()));

                    err_msg = "Unable to complete transfer (error=invalid original call state)";

                    return false;
                }
                
                if ((consultCallState == CallState.idle) || (consultCallState == CallState.busy) || (consultCallState == CallState.error))
                {
                    log.Error(string.Format("CompleteTransferCall: the Consultation call state {0} is not a valid state to complete transfer", consultCallState.ToString()));

                    err_msg = "Unable to complete transfer (error=invalid consultation call state)";

                    return false;
                }
                else if (orignalCallState == CallState.connected)
                {
                    // With the original connected, an alternate is sent first so the consultation
                    // call becomes the active one before the transfer.
                    log.Debug(string.Format("CompleteTransferCall: calling CTI interface alternate call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']", consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));

                    msg = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }

                log.Debug(string.Format("CompleteTransferCall: calling CTI interface transfer call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']", originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));

                // The consultation call is passed as active and the original as held, matching the
                // order the alternate produced.
                msg = cstaInterface__.BuildTransferCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);

                Connection.Send(msg);

                SetLastMessageSent(msg);
                

                return true;
            }
            else
            {
                log.Error(string.Format("CompleteTransferCall: Unable to complete consult transfer invalid application session state {0}", sessionStatus__.ToString()));

                err_msg = "Unable to complete transfer (error=session not established)";

                return false;
            }
        }

        public virtual bool CompleteConferenceCall(string originalCallID, string originalCallDeviceID, CallState orignalCallState, string consultCallID, string consultCallDeviceID, CallState consultCallState, out string err_msg)
        {
            // Follows the same checks and optional alternate as CompleteTransferCall, but finishes
            // with a conference instead of a transfer.
            err_msg = string.Empty;

            string msg = string.Empty;

            if (string.IsNullOrEmpty(originalCallID))
            {
                throw new ArgumentNullException("original call id");
            }

            if (string.IsNullOrEmpty(consultCallID))
            {
                throw new ArgumentNullException("consult call id");
            }

            validateForm();

            validateDeviceId(originalCallDeviceID);

            validateDeviceId(consultCallDeviceID);

            if (sessionStatus__ == ApplicationSessionState.established)
            {
                log.Debug(string.Format("CompleteConferenceCall(original[call='{0}',device='{1}',state={2}], consult[call='{3}',device='{4}',state={5}])", originalCallID, originalCallDeviceID, orignalCallState.ToString(), consultCallID, consultCallDeviceID, consultCallState.ToString()));

                if ((orignalCallState == CallState.idle) || (orignalCallState == CallState.busy) || (orignalCallState == CallState.error))
                {
                    log.Error(string.Format("CompleteConferenceCall: invalid original call state {0}", orignalCallState.ToString()));

                    err_msg = "Unable to complete conference (error=invalid original call state)";

                    return false;
                }
                
                if ((consultCallState == CallState.idle) || (consultCallState == CallState.busy) || (consultCallState == CallState.error))
                {
                    log.Error(string.Format("CompleteConferenceCall: invalid consultation call state {0}", consultCallState.ToString()));

                    err_msg = "Unable to complete conference (error=invalid consultation call state)";

                    return false;
                }
                else if (orignalCallState == CallState.connected)
                {
                    log.Debug(string.Format("CompleteConferenceCall: calling CTI interface alternate call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']", consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));

                    msg = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);

                    Connection.Send(msg);

                    SetLastMessageSent(msg);
                }

                log.Debug(string.Format("CompleteConferenceCall: calling CTI interface conference call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']", originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));

                // The argument order matches the transfer case: consultation active, original
                // held.
                msg = cstaInterface__.BuildConferenceCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);

                Connection.Send(msg);

                SetLastMessageSent(msg);
                
                return true;
            }
            else
            {
                log.Error(string.Format("CompleteConferenceCall: Unable to complete conference call invalid application session state {0}", sessionStatus__.ToString()));

                err_msg = "Unable to complete conference (error=session not established)";

                return false;
            }
        }
        #endregion
        #region Private Data

        /// <summary>
        /// Seconds sent as the session duration in every start and reset request, and the age at
        /// which WaitForResponseThread abandons a stalled session start. The 15-second keep-alive
        /// spacing fits twelve times into it.
        /// </summary>
        private const int sessionDuration__ = 180;                              // 3 minutes

        #endregion

        #region Instance Data

        /// <summary>
        /// One static logger for the class, named after RenrodorCSTACTIAdapter even when a derived
        /// class is running.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Protected, so derived adapters can read the cross-reference that links registration to
        /// the current monitor.
        /// </summary>
        protected string monitorCrossRefId__;

        /// <summary>
        /// Protected, so derived classes can reach the current adapter directly.
        /// HandleSystemQueryResponse can replace it at run time.
        /// </summary>
        protected IRenrodorCSTACTIInterface cstaInterface__;

        protected IMessageBuilder msgBuilder__;

        private IConnectionConfiguration config__;

        private ITimer session_timer__;

        private ITimer request_timer__;

        /// <summary>
        /// volatile, like the status fields below: each read sees the latest write from any thread,
        /// which matters because timer callbacks and message handlers both use these fields.
        /// </summary>
        private volatile ITimeElapsed timeElapsedChecker__;

        /// <summary>
        /// Protected reason-code lists. HandleQueryReasonCodeResponse either clears them in place
        /// or replaces them with the reply's lists.
        /// </summary>
        protected List<ReasonCode> logoffReasonCodes__;

        protected List<ReasonCode> notreadyReasonCodes__;

        protected List<ReasonCode> workReasonCodes__;

        private ParkingLotFunctionEnum singleStepTransferParkMode__;

        /// <summary>
        /// Protected and volatile. It is read by both timer threads and written by handlers and by
        /// the derived-class-visible property.
        /// </summary>
        protected volatile ApplicationSessionState sessionStatus__;

        /// <summary>
        /// Zeroed by every SetLastMessageSent and by starting or stopping the wait timer; raised
        /// only by WaitForResponseThread.
        /// </summary>
        private volatile int resend_count__;

        private volatile bool waitForResponse__;

        private volatile bool updateSystemStatus__;

        /// <summary>
        /// Empty means nothing is outstanding; WaitForResponseThread checks this as well as
        /// waitForResponse__ before resending.
        /// </summary>
        private volatile string lastMessageSent__ = string.Empty;

        /// <summary>
        /// Not volatile, unlike the other fields shared with the wait timer; it is written on sends
        /// and resends and read by the resend check.
        /// </summary>
        private DateTime messageSentTime__;

        private ITimer registerDNTimer__;

        /// <summary>
        /// Initialised here and again in the constructor; WaitForResponseThread and the keep-alive
        /// thread both require it to be connected before acting.
        /// </summary>
        private volatile ConnestionStatus connectedStatus__ = ConnestionStatus.disconnected;

        private volatile bool isTLSCertValid__ = true;

        /// <summary>
        /// Paired with singleStepTransferParkMode__; non-empty only between starting and completing
        /// or cancelling a park transfer by consultation.
        /// </summary>
        private string singleStepTransferParkCallID__ = string.Empty;
        #endregion
    }
}
