/*
 * Runs the main telephony window: the constructor builds the dial pad, ACD and display arrays and
 * creates one line button for each configured CTI button. The interface members and UI handlers
 * then forward to one RenrodorFormBusinessLogic instance, passing the controls each call acts on.
 * Requests through IRenrodorFormInterface return a success flag and an error text, and window
 * actions wrap the same calls in run, which puts failures in the status bar. The three call-state
 * events, keyed by address, device or extension, meet in updateCallState, which applies a fixed
 * order of updates and may finish a single-step transfer park. Park slot writers share
 * parkSlotsLock because startup filling and notifier resets can overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using log4net;
using Renrodor.Park.WebApiClient;
using Renrodor.Park.Common;
using Renrodor_CSTA2OAI;
using static TorneLio.RenrodorApplicationClientBase;
using AgentState = TorneLio.RenrodorApplicationClientBase.AgentState;

namespace TorneLio
{
    /// <summary>
    /// Main window. It owns the controls and hands every request and event on to
    /// RenrodorFormBusinessLogic together with the controls it acts on.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class Form1 : Form, IRenrodorFormInterface
    {
        /// <summary>
        /// Declared above wmShowMe because static initialisers run in textual order, so
        /// registerShowMe can already log through it; moving it below would leave it null there.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// NativeMethods.WM_SHOWME registers through user32, which exists only on Windows; 0 when
        /// it is not available.
        /// </summary>
        private static readonly int wmShowMe = registerShowMe();

        /// <summary>
        /// ACD states in the order the BL indexes phoneACDButtons and functionACDButtons.
        /// </summary>
        private static readonly AgentState[] acdStates = { AgentState.login, AgentState.logout, AgentState.aftercall,
            AgentState.busy, AgentState.notready, AgentState.ready, AgentState.auxwork };

        /// <summary>
        /// The only business-logic instance; the form reads state such as AgentState, DialString
        /// and ConsultationCall from it and passes its own controls in on each call.
        /// </summary>
        private readonly RenrodorFormBusinessLogic bl;
        /// <summary>
        /// List of line buttons; the constructor hands it to AddConfiguredButton for each
        /// configured entry, and later BL calls receive it for lookups by extension, address or
        /// call id.
        /// </summary>
        private readonly List<IConfiguredButtonInterface> configuredButtons = new List<IConfiguredButtonInterface>();
        private readonly IRenrodorButton[] dialpad;
        /// <summary>
        /// Element i of this array and of functionACDButtons belongs to acdStates[i], and OnLoad
        /// pairs them by index, so the three orders must stay in step.
        /// </summary>
        private readonly IRenrodorButton[] phoneACDButtons;
        private readonly IRenrodorButton[] functionACDButtons;
        /// <summary>
        /// Label order is the order displayTexts reads them for the display query and the display
        /// sync.
        /// </summary>
        private readonly IRenrodorLabel[] displays;
        /// <summary>
        /// The park notifier resets the slots as soon as it subscribes, while StartParkinglotClient may
        /// still be filling them; before the handle exists neither is marshalled, so they take turns.
        /// </summary>
        private readonly object parkSlotsLock = new object();

        /// <summary>
        /// Shape of every request run through tryRequest or run: a success flag with the reason in
        /// err_msg. The lambdas capture the request's other arguments.
        /// </summary>
        private delegate bool Request(out string err_msg);

        public Form1()
        {
            InitializeComponent();

            // Must exist before the button loop below, which hands each configured button to it.
            bl = new RenrodorFormBusinessLogic();
            // index = button id: 0-9, 10 '*', 11 '#'
            dialpad = new IRenrodorButton[] { dialpadButton0, dialpadButton1, dialpadButton2, dialpadButton3, dialpadButton4, dialpadButton5,
                dialpadButton6, dialpadButton7, dialpadButton8, dialpadButton9, dialpadButtonStar, dialpadButtonPound };
            // Same order as acdStates: login, logout, aftercall, busy, notready, ready, auxwork.
            phoneACDButtons = new IRenrodorButton[] { phoneACDLoginButton, phoneACDLogoutButton, phoneACDAfterCallButton,
                phoneACDBusyButton, phoneACDNotReadyButton, phoneACDReadyButton, phoneACDWorkButton };
            functionACDButtons = new IRenrodorButton[] { functionACDLoginButton, functionACDLogoutButton, functionACDAfterCallButton,
                functionACDBusyButton, functionACDNotReadyButton, functionACDReadyButton, functionACDWorkButton };
            displays = new IRenrodorLabel[] { display1, display2, display3 };

            // the adapter asks for the DN list as soon as it starts, so the lines must exist first
            foreach (CTIButton b in CTIConfiguration.LoadButtons())
            {
                // A bad configuration entry is logged and skipped so the remaining lines still
                // load; a button reaches the panel only if AddConfiguredButton returns without
                // throwing.
                try
                {
                    // Tag keeps the ButtonID text, which buttonPress_Click parses on a click; for
                    // example ButtonID "21" becomes Tag "21" and a press of button 21. Missing
                    // attributes stay null through the null-conditional reads.
                    ConfiguredButton btn = new ConfiguredButton(b.Extension?.Value) { Size = new System.Drawing.Size(290, 30), Tag = b.ButtonID?.Value };
                    bl.AddConfiguredButton(configuredButtons, btn, b.ID, b.ButtonID?.Value, b.ButtonType, b.Extension?.Value, b.Address?.Value,
                                           b.LampID?.Value, isTrue(b.ACDLine), isTrue(b.PrivateLine), isTrue(b.BridgeLine));
                    // Line clicks take the same press path as the dial pad buttons.
                    btn.Click += buttonPress_Click;
                    flowLayoutPanelLines.Controls.Add(btn);
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Form1: button[id={0}] {1} = {2}", b.ID, e.GetType().ToString(), e.Message));
                }
            }
        }

        /// <summary>
        /// Starts the parking lot client and fills the park slot list under parkSlotsLock; either
        /// failure leaves a warning, not an error, in the status bar.
        /// </summary>
        public void StartParkinglotClient()
        {
            string err_msg;
            lock (parkSlotsLock)
            {
                // Short-circuit: GetParkSlots runs only once the client has started. A null slot
                // list also counts as failure, and err_msg then holds the reason from
                // GetParkSlots.
                if (!bl.StartParkinglotClient(out err_msg) || bl.GetParkSlots(parkExtensionsListView, out err_msg) == null)
                {
                    SetSystemMessageStatusBar(MessageType.warning_, err_msg);
                }
            }
        }

        #region IRenrodorFormInterface
        /// <summary>
        /// Read straight from the BL on each access; the form keeps no copy.
        /// </summary>
        public AgentState AgentState { get { return bl.AgentState; } }
        public string DialString { get { return bl.DialString; } }

        public List<DN> RetrieveDNList() { return bl.RetrieveDNList(configuredButtons); }
        /// <summary>
        /// A null or empty extension answers false without a lookup; otherwise it is true only when
        /// a configured button has that extension.
        /// </summary>
        public bool ButtonExist(string extension) { return !string.IsNullOrEmpty(extension) && bl.FindConfiguredButtonExtension(configuredButtons, extension) != null; }

        public bool HandleAgentLoginRequest(string agentId, string agentPassword, string acdGroup, out string err_msg)
        {
            // Agent requests always use the configured phone extension; the caller supplies only
            // the agent fields.
            return bl.HandleAgentLoginRequest(CTIConfiguration.PhoneExtension, agentId, agentPassword, acdGroup, out err_msg);
        }

        public bool HandleSetAgentStateRequest(AgentState agentstate, string reasonCode, out string err_msg)
        {
            return bl.HandleSetAgentStateRequest(CTIConfiguration.PhoneExtension, agentstate, reasonCode, out err_msg);
        }

        public bool HandleButtonPressRequest(int buttonId, out string err_msg)
        {
            return bl.HandleButtonPressRequest(dialpad, configuredButtons, callsListView, parkedExtensionLabel, buttonId, out err_msg);
        }

        public bool HandleAlternateCallRequest(string heldAddressId, string heldCallId, string activeAddressId, string activeCallId, out string err_msg)
        {
            return bl.HandleAlternateCallRequest(configuredButtons, callsListView, heldAddressId, heldCallId, activeAddressId, activeCallId, out err_msg);
        }

        public bool HandleAnswerRequest(string addressId, string callId, out string err_msg)
        {
            return bl.HandleAnswerRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }

        public bool HandleCancelConsultationCallRequest(out string err_msg)
        {
            return bl.HandleCancelConsultationCallRequest(configuredButtons, callsListView, out err_msg);
        }

        public bool HandleCancelRetrieveParkRequest(string parkExtension, out string err_msg)
        {
            return bl.HandleCancelRetrieveParkRequest(configuredButtons, callsListView, parkExtension, out err_msg);
        }

        public bool HandleCompleteConferenceCallRequest(out string err_msg)
        {
            return bl.HandleCompleteConferenceCallRequest(configuredButtons, callsListView, out err_msg);
        }

        /// <summary>
        /// Unlike the call requests, park slot changes go through tryRequest, so an exception from
        /// the BL reaches the caller as false with the exception message in err_msg.
        /// </summary>
        public bool HandleClearParkSlotRequest(string parkExtension, out string err_msg)
        {
            // throws without an extension or a parking lot client
            return tryRequest((out string e) => bl.ClearParkinglotExtension(parkExtension, out e), out err_msg);
        }

        public bool HandleCompleteParkCallRequest(string addressId, string callId, string parkExtension, string parkMessage, out string err_msg)
        {
            return bl.HandleCompleteParkRequest(configuredButtons, callsListView, addressId, callId, parkExtension, parkMessage, out err_msg);
        }

        public bool HandleCompleteParkJoinRequest(string parkExtension, out string err_msg)
        {
            return bl.HandleCompleteParkJoinRequest(configuredButtons, callsListView, parkExtension, out err_msg);
        }

        public bool HandleCompleteTransferCallRequest(out string err_msg)
        {
            return bl.HandleCompleteTransferCallRequest(configuredButtons, callsListView, out err_msg);
        }

        public bool HandleConsultationCallRequest(string addressId, string callId, string destination, ConsultOptionType consultType, out string err_msg)
        {
            return bl.HandleConsultationCallRequest(configuredButtons, callsListView, addressId, callId, destination, consultType, out err_msg);
        }

        /// <summary>
        /// Digit events are only traced; no UI or BL state changes here.
        /// </summary>
        public void HandleDigitsDialedEvent(string deviceId, string callId, string digits)
        {
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Digits dialed device='{0}' call='{1}' digits='{2}'", deviceId, callId, digits));
        }

        public void HandleDigitsGeneratedEvent(string deviceId, string callId, string digits)
        {
            ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, string.Format("Digits generated device='{0}' call='{1}' digits='{2}'", deviceId, callId, digits));
        }

        public bool HandleGenerateDigitsRequest(string addressId, string callId, string digits, out string err_msg)
        {
            return bl.HandleGenerateDigitsRequest(configuredButtons, callsListView, addressId, callId, digits, out err_msg);
        }

        public bool HandleHoldRequest(string addressId, string callId, out string err_msg)
        {
            return bl.HandleHoldRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }

        public bool HandleLineAppearanceRequest(string addressId, out string err_msg)
        {
            return bl.HandleLineAppearanceRequest(dialpad, configuredButtons, callsListView, addressId, out err_msg);
        }

        public bool HandleMakeCallRequest(ref string addressId, string destination, out string err_msg)
        {
            // addressId is passed by ref, so a value the BL writes back reaches the caller.
            return bl.HandleMakeCallRequest(configuredButtons, ref addressId, destination, out err_msg);
        }

        /// <summary>
        /// An empty parkExtension asks for system park, as the park dialog handler sends it; the
        /// extension travels by ref, so a value the BL sets comes back to the caller.
        /// </summary>
        public bool HandleParkRequest(string addressId, string callId, ref string parkExtension, string parkMessage, out string err_msg)
        {
            return bl.HandleParkRequest(configuredButtons, callsListView, parkedExtensionLabel, addressId, callId, ref parkExtension, parkMessage, out err_msg);
        }

        /// <summary>
        /// Same tryRequest wrapping as clearing a slot, so any throw becomes false with its
        /// message.
        /// </summary>
        public bool HandleParkSlotUpdateRequest(string parkExtension, string parkMessage, out string err_msg)
        {
            // throws on empty arguments or without a parking lot client
            return tryRequest((out string e) => bl.HandleParkSlotUpdateRequest(parkExtension, parkMessage, out e), out err_msg);
        }

        public bool HandleReleaseRequest(string addressId, string callId, out string err_msg)
        {
            return bl.HandleReleaseRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }

        public bool HandleRetrieveHoldRequest(string addressId, string callId, out string err_msg)
        {
            return bl.HandleRetrieveHoldRequest(configuredButtons, callsListView, addressId, callId, out err_msg);
        }

        public bool HandleRetrieveParkRequest(ref string addressId, string parkExtension, bool consultFlag, out string err_msg)
        {
            return bl.HandleRetrieveParkRequest(configuredButtons, callsListView, ref addressId, parkExtension, consultFlag, out err_msg);
        }

        public bool HandleSingleStepTransferCallRequest(string addressId, string callId, string destination, out string err_msg)
        {
            return bl.HandleSingleStepTransferCallRequest(configuredButtons, callsListView, addressId, callId, destination, out err_msg);
        }

        public bool HandleStartParkCallRequest(string addressId, string callId, ref string parkExtension, out string err_msg)
        {
            return bl.HandleStartParkRequest(configuredButtons, callsListView, parkedExtensionLabel, addressId, callId, ref parkExtension, out err_msg);
        }

        public bool HandleQueryAgentState(out AgentState agentState, out string err_msg)
        {
            return bl.HandleQueryAgentState(out agentState, out err_msg);
        }

        public bool HandleQueryCallInformation(string lineId, string callId, out List<CallInformation> callInfo, out string err_msg)
        {
            return bl.HandleQueryCallInformation(callsListView, lineId, callId, out callInfo, out err_msg);
        }

        public bool HandleQueryCallState(ref string lineId, ref string callId, out CallState callState, out string err_msg)
        {
            // Both ids are ref, so values the BL sets for the call it reports on flow back to the
            // caller.
            return bl.HandleQueryCallState(configuredButtons, callsListView, ref lineId, ref callId, out callState, out err_msg);
        }

        public bool HandleQueryDisplay(int displayId, out string display, out string err_msg)
        {
            // Reads the label texts at call time, so the answer matches what the window shows.
            return bl.HandleQueryDisplay(displayTexts(), displayId, out display, out err_msg);
        }

        public bool HandleQueryLampState(string lampId, out LampState lampState, out string err_msg)
        {
            return bl.HandleQueryLampState(configuredButtons, lampId, out lampState, out err_msg);
        }

        public bool HandleQueryParkSlots(out List<ParkSlot> parkSlots, out string err_msg)
        {
            // the BL throws without a parking lot client, and the caller walks the list
            List<ParkSlot> slots = null;
            // The lambda stores the list in a captured local because a lambda cannot assign an out
            // parameter. found is true only for a non-null list, so an empty list still succeeds.
            bool found = tryRequest((out string e) => (slots = bl.GetParkSlots(parkExtensionsListView, out e)) != null, out err_msg);
            // Assigned after the call, so parkSlots is null whenever the BL threw or returned
            // null.
            parkSlots = slots;
            return found;
        }

        public bool HandleQueryParkSlot(string parkExtension, out ParkSlot parkSlot, out string err_msg)
        {
            ParkSlot slot = null;
            // Same pattern for one slot: false with a null parkSlot when GetParkSlot returns null
            // or throws.
            bool found = tryRequest((out string e) => (slot = bl.GetParkSlot(parkExtensionsListView, parkExtension, out e)) != null, out err_msg);
            parkSlot = slot;
            return found;
        }

        public bool HandleQueryPhoneDevice(out string phone_type, out int number_of_lines, out string address_list, out string err_msg)
        {
            return bl.HandleQueryPhoneDevice(out phone_type, out number_of_lines, out address_list, out err_msg);
        }

        public void HandleSyncAgentState(IRenrodorApplicationClientInterface client) { bl.HandleSyncAgentState(client); }
        /// <summary>
        /// The display sync sends the label texts as they stand at that moment.
        /// </summary>
        public void HandleSyncDisplays(IRenrodorApplicationClientInterface client) { bl.HandleSyncDisplays(client, displayTexts()); }
        public void HandleSyncLamps(IRenrodorApplicationClientInterface client) { bl.HandleSyncLamps(client, configuredButtons); }
        public void HandleSyncLineAppearances(IRenrodorApplicationClientInterface client) { bl.HandleSyncLineAppearances(client, configuredButtons, callsListView); }

        public void HandleSyncParkSlots(IRenrodorApplicationClientInterface client)
        {
            // no parking lot configured: nothing to sync
            if (bl.ParkinglotClient != null)
                bl.HandleSyncParkSlots(client, parkExtensionsListView);
        }

        public void HandleSyncPhone(IRenrodorApplicationClientInterface client)
        {
            // Without a CTI interface nothing is sent, so the client gets no link state from this
            // call.
            if (RenrodorGlobalData.cti_interface__ != null)
                client.SendLinkState(RenrodorGlobalData.cti_interface__.LinkState, string.Empty);
        }

        public void UpdateAgentState(string agentId, AgentState agentState, string reason)
        {
            // Both ACD button arrays go in, in acdStates order, together with the agent labels the
            // new state is shown in.
            bl.UpdateAgentState(phoneACDButtons, functionACDButtons, agentIdLabel, agentStatusLabel, agentId, agentState, reason);
        }

        public void UpdateCallsInQueue(string queueId, int calls)
        {
            bl.UpdateCallsInQueue(totalCallsInQueueLabel, callsInQueueListView, queueId, calls);
        }

        /// <summary>
        /// The three call-state events differ only in how they find the line: by address, by device
        /// or by extension. Each one drops events missing an id and hands the lookup result to
        /// updateCallState.
        /// </summary>
        public void UpdateAddressCallState(string addressId, string deviceId, string callId, CallState callState, CallType callType, CallReason callReason, List<CallInformation> callInfo)
        {
            if (string.IsNullOrEmpty(addressId) || string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(callId)) return;
            updateCallState(bl.FindConfiguredButtonAddress(configuredButtons, callsListView, addressId, deviceId, callId), deviceId, callId, callState, callType, callReason, callInfo);
        }

        public void UpdateCallInformation(string callId, CallReason callReason, List<CallInformation> callInfo)
        {
            // Display 1 is refreshed only when the BL reports that the call's information changed.
            if (bl.UpdateCallInformation(callsListView, callId, callReason, callInfo))
                SetDisplayText(1, bl.GetDisplayStringUsingCallInformation(callsListView, configuredButtons, callId));
        }

        public void UpdateCallState(string deviceId, string callId, CallState callState, CallType callType, CallReason callReason, List<CallInformation> callInfo)
        {
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(callId)) return;
            updateCallState(bl.FindConfiguredButton(configuredButtons, callsListView, deviceId, callId), deviceId, callId, callState, callType, callReason, callInfo);
        }

        public void UpdateExtensionCallState(string deviceId, string extension, string callId, CallState callState, CallType callType, CallReason callReason, List<CallInformation> callInfo)
        {
            if (string.IsNullOrEmpty(extension) || string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(callId)) return;
            // Uses the lookup overload that also takes the call list and the call id, unlike the
            // two-argument lookup in ButtonExist.
            updateCallState(bl.FindConfiguredButtonExtension(configuredButtons, callsListView, extension, callId), deviceId, callId, callState, callType, callReason, callInfo);
        }

        public void UpdateMonitoredDN(List<DNResponse> dnList) { bl.UpdateMonitoredDN(configuredButtons, dnList); }
        /// <summary>
        /// The notifier-driven writers, this one and OnParkinglotServiceReset, take parkSlotsLock
        /// just as StartParkinglotClient does.
        /// </summary>
        public void UpdateParkSlot(ParkSlot parkSlot) { lock (parkSlotsLock) bl.UpdateParkSlot(parkExtensionsListView, parkSlot); }
        public void SetConsultationCall(string deviceId, string callId) { bl.SetConsultationCall(callsListView, deviceId, callId); }
        /// <summary>
        /// displayId is passed through unchanged; updateCallState and UpdateCallInformation both
        /// write display 1.
        /// </summary>
        public void SetDisplayText(uint displayId, string display) { bl.SetDisplayText(displays, displayId, display); }
        public void SetParkedExtension(string parkExtension) { bl.SetParkedExtension(parkedExtensionLabel, parkExtension); }

        public string GetAddressIdFromCallId(string callId) { return bl.GetAddressIdFromCallId(configuredButtons, callsListView, callId); }
        public string GetExtensionFromCallId(string callId) { return bl.GetExtensionFromCallId(configuredButtons, callsListView, callId); }
        public void ResetConsultationCall() { bl.ResetConsultationCall(); }

        public string IsParkinglotRingbackExtension(string dn) { return bl.IsParkinglotRingbackExtension(dn); }
        public void OnParkinglotMessageReminder(RenrodorParkMessageReminderEventArgs arg) { bl.OnParkinglotMessageReminder(parkRemindersListView, arg); }
        public void OnParkinglotServiceReset(List<ParkSlot> parkSlots) { lock (parkSlotsLock) bl.OnParkinglotSlotsUpdate(parkExtensionsListView, parkSlots); }

        /// <summary>
        /// The link is reported up only when the connection is connected and the session
        /// established; for example connected with a session not yet established sends down with
        /// the given reason.
        /// </summary>
        public void SetConnectionStatusAndSessionStatus(ConnestionStatus connectionStatus, ApplicationSessionState sessionStatus, string reason)
        {
            bl.SetConnectionStatusBar(statusStrip, connectionStatus);
            bl.SetSessionStatusBar(statusStrip, sessionStatus);
            // same rule as the adapter's LinkState
            RenrodorAsyncListenerSocket.SendLinkState((connectionStatus == ConnestionStatus.connected && sessionStatus == ApplicationSessionState.established)
                ? RenrodorApplicationClientBase.LinkState.up : RenrodorApplicationClientBase.LinkState.down, reason);
        }

        public void SetSessionStatusBar(ApplicationSessionState status) { bl.SetSessionStatusBar(statusStrip, status); }
        public void SetConnectionStatusBar(ConnestionStatus status) { bl.SetConnectionStatusBar(statusStrip, status); }
        public void SetSystemMessageStatusBar(MessageType msgType, string str) { bl.SetSystemMessageStatusBar(statusStrip, msgType, str); }
        public void SetActiveServerName(string servername) { bl.SetServerStatusBar(statusStrip, servername); }
        #endregion

        /// <summary>
        /// The call-state sequence the BL leaves to the form; the order matters, see each step.
        /// </summary>
        private void updateCallState(IConfiguredButtonInterface button, string deviceId, string callId, CallState callState, CallType callType, CallReason callReason, List<CallInformation> callInfo)
        {
            // not a configured line
            if (button == null) return;
            // Any exception is logged and not rethrown, so the three public call-state methods
            // never pass one on from this sequence.
            try
            {
                // Read once so the park check below uses one interface reference throughout.
                IRenrodorCTIInterface cti = RenrodorGlobalData.cti_interface__;
                // read before UpdateCallListView clears the consultation pair on idle
                string consultationCall = bl.ConsultationCall;

                // button first: its idle handling still counts the call in the list
                bl.UpdateCallState(callsListView, button, deviceId, callId, callState, callReason, callInfo);
                // The list view comes after the button and is keyed by the button's address and
                // the device; call information follows, and only then the display.
                bl.UpdateCallListView(callsListView, deviceId, button.Address, callId, callType, callState, callReason);
                bl.UpdateCallInformationUsingCallState(callId, callState, callReason, callInfo);
                // Display 1 is built from the call list and the call information just updated, so
                // it must come after them.
                SetDisplayText(1, bl.GetDisplayStringUsingCallInformation(callsListView, configuredButtons, callId));

                // park or unpark through a consultation: completed when the consultation rings or
                // answers, dropped when either call ends; the adapter keys it on the original call
                if (cti != null && cti.SingleStepTransferParkMode != ParkingLotFunctionEnum.none_ &&
                    (callId == consultationCall || (callId == cti.SingleStepTransferParkCallId && callState == CallState.idle)))
                {
                    // Example: with park mode set, original call C1 and consultation call C2, an
                    // event on C2 enters here, and so does an idle event on C1. The BL always gets
                    // C1, the park call id, together with the event's state to decide between
                    // completing and dropping; a failure goes to the status bar as an error.
                    string err_msg;
                    if (!bl.CompleteSingleStepTransferParkCall(configuredButtons, callsListView, cti.SingleStepTransferParkCallId, callState, out err_msg))
                        SetSystemMessageStatusBar(MessageType.error_, err_msg);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("updateCallState: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Texts of the three labels in displays order, taken fresh on each query or sync.
        /// </summary>
        private string[] displayTexts() { return Array.ConvertAll(displays, d => d.GetText()); }

        /// <summary>
        /// Extension-to-address map for the make call and retrieve park dialogs. Extensions must be
        /// unique and non-null here, because ToDictionary throws on a repeated or null key.
        /// </summary>
        private Dictionary<string, string> lineAddresses() { return configuredButtons.ToDictionary(b => b.Extension, b => b.Address); }

        private static bool isTrue(XMLButtonAttributeStringValue value)
        {
            // A missing attribute, unparsable text or "false" all give false; "true" in any letter
            // case gives true, since bool.TryParse ignores case.
            bool flag;
            return value != null && bool.TryParse(value.Value, out flag) && flag;
        }

        /// <summary>
        /// Turns an exception from the BL into false and a reason, as the form contract asks.
        /// </summary>
        private static bool tryRequest(Request request, out string err_msg)
        {
            // Exceptions thrown inside the lambda are caught here too, including parse errors in
            // the request's own arguments.
            try
            {
                return request(out err_msg);
            }
            catch (Exception e)
            {
                log.Error(string.Format("tryRequest: {0} = {1}", e.GetType().ToString(), e.Message));
                // The caller sees only the message; the exception type goes to the log.
                err_msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs a request from the window and shows a failure in the status bar.
        /// </summary>
        private void run(Request request)
        {
            // A successful request leaves the status bar untouched.
            string err_msg;
            if (!tryRequest(request, out err_msg))
                SetSystemMessageStatusBar(MessageType.error_, err_msg);
        }

        #region UI events
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // the BL enables only the ACD functions the adapter supports; the others stay off
            IRenrodorCTIInterface cti = RenrodorGlobalData.cti_interface__;
            // Index i pairs acdStates[i] with phoneACDButtons[i] and functionACDButtons[i]; for
            // example i = 3 checks busy and disables both Busy buttons if the adapter lacks it.
            // With no CTI interface all fourteen buttons are disabled.
            for (int i = 0; i < acdStates.Length; i++)
            {
                if (cti == null || !cti.SupportACDFunction(acdStates[i]))
                {
                    phoneACDButtons[i].SetButtonEnable(false);
                    functionACDButtons[i].SetButtonEnable(false);
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // If a handler cancelled the close, the timer and the clients keep running.
            if (e.Cancel) return;
            // Stops in order: request timer, CTI interface, then parking lot client. A throw skips
            // the remaining stops and is only logged, and the close goes on.
            try
            {
                bl.StopRequestTimer();
                RenrodorGlobalData.cti_interface__?.Stop();
                bl.StopParkinglotClient();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("OnFormClosing: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        protected override void WndProc(ref Message m)
        {
            // A wmShowMe of 0 means registration did not happen, so no message matches. A matching
            // message restores a minimized window and brings it forward, and it still goes on to
            // the base handler.
            if (wmShowMe != 0 && m.Msg == wmShowMe)
            {
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                showToFront(Handle);
            }
            base.WndProc(ref m);
        }

        private static int registerShowMe()
        {
            // Non-Windows platforms return 0 without touching NativeMethods; a failure while
            // registering is logged and also gives 0.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return 0;
            try
            {
                return showMe();
            }
            catch (Exception e)
            {
                log.Error(string.Format("registerShowMe: {0} = {1}", e.GetType().ToString(), e.Message));
                return 0;
            }
        }

        // NativeMethods is touched only from these two, so its initialiser never runs without user32
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int showMe() { return NativeMethods.WM_SHOWME; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void showToFront(IntPtr window) { NativeMethods.ShowToFront(window); }

        /// <summary>
        /// Dial pad, function, ACD and line buttons: the Tag holds the button id.
        /// </summary>
        private void buttonPress_Click(object sender, EventArgs e)
        {
            // Tag must be a string holding an integer; for a dial pad button it is its index, for
            // example "5" presses button 5. A non-numeric or missing Tag throws inside the
            // request, so it shows up as a status bar error.
            run((out string err_msg) => HandleButtonPressRequest(int.Parse((string)((Control)sender).Tag), out err_msg));
        }

        private void callsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SetCallDetailListView leaves the view as it was when the call has no information
            callDetailListView.ClearCallDetailInformation();
            // With nothing selected or a blank id, the detail view stays cleared.
            string callId = callsListView.GetSelectedCallId();
            if (!string.IsNullOrWhiteSpace(callId))
                bl.SetCallDetailListView(callId, callDetailListView);
        }

        private void menuItemMakeCall_Click(object sender, EventArgs e)
        {
            // Cancel ends here. AddressId is copied to a local because the request takes it by
            // ref.
            if (MakeCallDialog.DoModal(lineAddresses()) != DialogResult.OK) return;
            string addressId = MakeCallDialog.AddressId;
            run((out string err_msg) => HandleMakeCallRequest(ref addressId, MakeCallDialog.Destination, out err_msg));
        }

        private void menuItemTransfer_Click(object sender, EventArgs e) { consultation("Transfer", ConsultOptionType.Transfer); }
        private void menuItemConference_Click(object sender, EventArgs e) { consultation("Conference", ConsultOptionType.Conference); }

        private void menuItemSingleStepTransfer_Click(object sender, EventArgs e)
        {
            // Address and call ids are left empty and only the destination comes from the dialog;
            // an empty destination counts as cancel.
            if (ConsultationDialog.DoModal("Single-Step Transfer") != DialogResult.OK || string.IsNullOrEmpty(ConsultationDialog.Destination)) return;
            run((out string err_msg) => HandleSingleStepTransferCallRequest(string.Empty, string.Empty, ConsultationDialog.Destination, out err_msg));
        }

        /// <summary>
        /// Consults the connected call; the transfer or conference button completes it.
        /// </summary>
        private void consultation(string title, ConsultOptionType consultType)
        {
            if (ConsultationDialog.DoModal(title) != DialogResult.OK || string.IsNullOrEmpty(ConsultationDialog.Destination)) return;
            run((out string err_msg) => HandleConsultationCallRequest(string.Empty, string.Empty, ConsultationDialog.Destination, consultType, out err_msg));
        }

        private void menuItemParkCall_Click(object sender, EventArgs e)
        {
            // Cancel ends here; the dialog's extension and message go to the park request as
            // entered.
            if (ParkDialog.DoModal("Park Call") != DialogResult.OK) return;
            // empty extension: system park
            string parkExtension = ParkDialog.ParkExtension;
            run((out string err_msg) => HandleParkRequest(string.Empty, string.Empty, ref parkExtension, ParkDialog.ParkMessage, out err_msg));
        }

        private void menuItemCompletePark_Click(object sender, EventArgs e)
        {
            if (CompleteParkDialog.DoModal("Complete Park") != DialogResult.OK) return;
            // Completes the park onto the extension currently shown in parkedExtensionLabel, with
            // the message from the dialog.
            run((out string err_msg) => HandleCompleteParkCallRequest(string.Empty, string.Empty, parkedExtensionLabel.GetText(), CompleteParkDialog.ParkMessage, out err_msg));
        }

        private void menuItemRetrievePark_Click(object sender, EventArgs e)
        {
            // An empty park extension counts as cancel; the chosen address travels by ref like in
            // make call.
            if (RetrieveParkDialog.DoModal(lineAddresses()) != DialogResult.OK || string.IsNullOrEmpty(RetrieveParkDialog.ParkExtension)) return;
            string addressId = RetrieveParkDialog.AddressId;
            run((out string err_msg) => HandleRetrieveParkRequest(ref addressId, RetrieveParkDialog.ParkExtension, RetrieveParkDialog.ConsultRetrieveParkedCall, out err_msg));
        }

        private void menuItemClearParkReminders_Click(object sender, EventArgs e) { bl.ClearParkReminders(parkRemindersListView); }

        private void menuItemAgentLogin_Click(object sender, EventArgs e)
        {
            if (ACDLoginDialog.DoModal() != DialogResult.OK) return;
            run((out string err_msg) => HandleAgentLoginRequest(ACDLoginDialog.AgentId, ACDLoginDialog.AgentPassword, ACDLoginDialog.ACDGroup, out err_msg));
        }

        /// <summary>
        /// Logout, not ready and work offer the adapter's code lists; busy and after call pass
        /// null, so they fall back to free text whenever the adapter takes a reason.
        /// </summary>
        private void menuItemAgentLogout_Click(object sender, EventArgs e) { agentState(AgentState.logout, "Logout Reason", RenrodorGlobalData.cti_interface__?.LogoffReasonCodes); }
        private void menuItemAgentBusy_Click(object sender, EventArgs e) { agentState(AgentState.busy, "Busy Reason", null); }
        private void menuItemAgentNotReady_Click(object sender, EventArgs e) { agentState(AgentState.notready, "Not Ready Reason", RenrodorGlobalData.cti_interface__?.NotReadyReasonCodes); }
        private void menuItemAgentAfterCall_Click(object sender, EventArgs e) { agentState(AgentState.aftercall, "After Call Reason", null); }
        private void menuItemAgentWork_Click(object sender, EventArgs e) { agentState(AgentState.auxwork, "Work Reason", RenrodorGlobalData.cti_interface__?.WorkReasonCodes); }

        /// <summary>
        /// Asks for a reason where the adapter takes one: from its code list, or as free text
        /// when it has none.
        /// </summary>
        private void agentState(AgentState state, string title, List<ReasonCode> reasons)
        {
            string reason = string.Empty;
            IRenrodorCTIInterface cti = RenrodorGlobalData.cti_interface__;
            // Without a CTI interface, or when the adapter takes no reason for this state, the
            // state is set with an empty reason.
            if (cti != null && cti.SupportACDReasonCode(state))
            {
                if (reasons != null && reasons.Count > 0)
                {
                    // Cancel or an empty selection abandons the state change entirely, and no
                    // request is sent.
                    if (ReasonCodesListDialog.DoModal(title, reasons) != DialogResult.OK || string.IsNullOrEmpty(ReasonCodesListDialog.ReasonCode)) return;
                    reason = ReasonCodesListDialog.ReasonCode;
                }
                else
                {
                    // The free-text path is used when the list is null or empty; cancel also
                    // abandons the change here.
                    if (ReasonCodeDialog.DoModal() != DialogResult.OK) return;
                    reason = ReasonCodeDialog.ReasonCode;
                }
            }
            // The chosen state and reason go through run, so a refusal shows in the status bar.
            run((out string err_msg) => HandleSetAgentStateRequest(state, reason, out err_msg));
        }

        private void menuItemTrace_Click(object sender, EventArgs e) { ServerScopeForm.DisplayTraceDialog(); }
        #endregion
    }
}
