/*
 * Keeps the agent's ACD state, the agent id and status labels, the phone ACD buttons and the
 * external lamps in step, and runs a request timer that cancels a pending button request when it
 * expires. UpdateAgentState is the entry point: it validates the controls and syncs the agent id.
 * On a real state change it then relabels the old and new state buttons, reports the new state and
 * lamp changes through RenrodorAsyncListenerSocket, and stores the state in agentState__. Only
 * after that does it call updateACDButtons, which reads that stored field to enable or disable
 * seven button pairs. The fields agentState__, agentStateReason__, agentId__ and agentPassword__
 * are shared with the rest of the partial class. StartRequestTimer, StopRequestTimer and
 * ResetRequestTimer manage requestTimer__ and its Elapsed subscription, and RequestTimerTimedOut
 * clears RequestedFunction, dialString__ and a display line when the timer fires with a request
 * pending.
 */
using System;
using System.Timers;
using log4net;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio
{
    public partial class RenrodorFormBusinessLogic
    {
        /// <summary>
        /// Logger keyed by the declaring type, which reflection resolves to
        /// RenrodorFormBusinessLogic here; being static, every instance of the partial class writes
        /// through the same logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kinds of button request that can be pending; none (0) means nothing is pending, and
        /// RequestTimerTimedOut acts only when RequestedFunction holds some other value. Each value
        /// is set explicitly, so reordering the members keeps every number the same.
        /// </summary>
        public enum RequestedButtonFunction
        {
            none = 0, makecall = 1, transfer = 2, conference = 3, blindtransfer = 4,
            park = 5, retrievePark = 6, startPark = 7, clearPark = 8, completePark = 9, joinPark = 10,
            acdlogin = 11, acdlogout = 12, acdnotready = 13, acdwork = 14, acdbusy = 15, acdaftercall = 16,
            unknown = 17
        };

        /// <summary>
        /// Enables or disables seven button pairs from the stored agentState__, not from a
        /// parameter, so callers must store the new state before calling. Index i means the same
        /// function in both arrays: 0 login, 1 logout, 2 after-call, 3 busy, 4 not-ready, 5 ready,
        /// 6 aux work. A pair is touched only when cti_interface__ reports support for that
        /// function, so unsupported pairs keep their previous enable state, and both arrays need an
        /// element at every supported index.
        /// </summary>
        private void updateACDButtons(IRenrodorButton[] phoneACDButtons, IRenrodorButton[] functionACDButtons)
        {
            // States not handled by a case below fall to default and leave every button as it is.
            switch (agentState__)
            {
                default:
                    break;

                // Logged out or unknown: only login is offered, and every other supported pair is
                // disabled.
                case AgentState.logout:
                case AgentState.unknown:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(true);
                        functionACDButtons[0].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(false);
                        functionACDButtons[1].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(false);
                        functionACDButtons[2].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(false);
                        functionACDButtons[3].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(false);
                        functionACDButtons[4].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(false);
                        functionACDButtons[5].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(false);
                        functionACDButtons[6].SetButtonEnable(false);
                    }
                    break;

                // Logged in with no work state yet: login is disabled and all six other supported
                // pairs are enabled, logout included.
                case AgentState.login:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(false);
                        functionACDButtons[0].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(true);
                        functionACDButtons[1].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(true);
                        functionACDButtons[2].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(true);
                        functionACDButtons[3].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(true);
                        functionACDButtons[4].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(true);
                        functionACDButtons[5].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(true);
                        functionACDButtons[6].SetButtonEnable(true);
                    }
                    break;

                // The work states share one pattern: login is disabled, the button of the current
                // state is disabled, and every other pair, logout included, is enabled. Here
                // not-ready (index 4) is the one turned off, so the agent cannot request the state
                // already held.
                case AgentState.notready:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(false);
                        functionACDButtons[0].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(true);
                        functionACDButtons[1].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(true);
                        functionACDButtons[2].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(true);
                        functionACDButtons[3].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(false);
                        functionACDButtons[4].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(true);
                        functionACDButtons[5].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(true);
                        functionACDButtons[6].SetButtonEnable(true);
                    }
                    break;

                // Same pattern with ready (index 5) as the disabled pair.
                case AgentState.ready:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(false);
                        functionACDButtons[0].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(true);
                        functionACDButtons[1].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(true);
                        functionACDButtons[2].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(true);
                        functionACDButtons[3].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(true);
                        functionACDButtons[4].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(false);
                        functionACDButtons[5].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(true);
                        functionACDButtons[6].SetButtonEnable(true);
                    }
                    break;

                // Same pattern with busy (index 3) as the disabled pair.
                case AgentState.busy:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(false);
                        functionACDButtons[0].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(true);
                        functionACDButtons[1].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(true);
                        functionACDButtons[2].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(false);
                        functionACDButtons[3].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(true);
                        functionACDButtons[4].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(true);
                        functionACDButtons[5].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(true);
                        functionACDButtons[6].SetButtonEnable(true);
                    }
                    break;

                // Same pattern with after-call (index 2) as the disabled pair.
                case AgentState.aftercall:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(false);
                        functionACDButtons[0].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(true);
                        functionACDButtons[1].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(false);
                        functionACDButtons[2].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(true);
                        functionACDButtons[3].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(true);
                        functionACDButtons[4].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(true);
                        functionACDButtons[5].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(true);
                        functionACDButtons[6].SetButtonEnable(true);
                    }
                    break;

                // Same pattern with aux work (index 6) as the disabled pair.
                case AgentState.auxwork:
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.login))
                    {
                        phoneACDButtons[0].SetButtonEnable(false);
                        functionACDButtons[0].SetButtonEnable(false);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.logout))
                    {
                        phoneACDButtons[1].SetButtonEnable(true);
                        functionACDButtons[1].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.aftercall))
                    {
                        phoneACDButtons[2].SetButtonEnable(true);
                        functionACDButtons[2].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.busy))
                    {
                        phoneACDButtons[3].SetButtonEnable(true);
                        functionACDButtons[3].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.notready))
                    {
                        phoneACDButtons[4].SetButtonEnable(true);
                        functionACDButtons[4].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.ready))
                    {
                        phoneACDButtons[5].SetButtonEnable(true);
                        functionACDButtons[5].SetButtonEnable(true);
                    }
                    if (RenrodorGlobalData.cti_interface__.SupportACDFunction(AgentState.auxwork))
                    {
                        phoneACDButtons[6].SetButtonEnable(false);
                        functionACDButtons[6].SetButtonEnable(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies one state report for the agent at three levels. The id label is synced on every
        /// call, even when state and reason are unchanged. The status label changes when only the
        /// reason is new. Button labels, the socket report, lamps and button enables change only
        /// when the state differs from agentState__.
        /// </summary>
        public void UpdateAgentState(IRenrodorButton[] phoneACDButtons,
                                     IRenrodorButton[] functionACDButtons,
                                     IRenrodorLabel agentId,
                                     IRenrodorLabel agentStatus,
                                     string agentid,
                                     AgentState agentState,
                                     string reason)
        {
            // Each null control or array is logged and raises ArgumentNullException before
            // anything is written, so a bad call leaves the stored id, state and labels untouched.
            if (agentId == null)
            {
                log.Error("UpdateAgentState: invalid agent id control");
                throw new ArgumentNullException("agent id control");
            }

            if (agentStatus == null)
            {
                log.Error("UpdateAgentState: invalid agent status control");
                throw new ArgumentNullException("agent status control");
            }

            if (phoneACDButtons == null)
            {
                log.Error("UpdateAgentState: invalid phone ACD buttons");
                throw new ArgumentNullException("phone ACD buttons");
            }

            if (functionACDButtons == null)
            {
                log.Error("UpdateAgentState: invalid function ACD buttons");
                throw new ArgumentNullException("function ACD buttons");
            }

            string origText = string.Empty;
            // For every state but logout, a non-empty agentid replaces the stored id; a null or
            // empty agentid keeps the old id and label as they are.
            if (agentState != AgentState.logout)
            {
                if (!String.IsNullOrEmpty(agentid))
                {
                    origText = agentId.GetText();

                    // Field and label are compared separately so each is written only when it
                    // differs; e.g. stored "1001" but label showing "" updates only the label.
                    if (agentId__ != agentid)
                    {
                        log.Debug(string.Format("UpdateAgentState: set agent id = '{0}'", agentid));
                        agentId__ = agentid;
                    }

                    if (origText != agentid)
                    {
                        log.Debug(string.Format("UpdateAgentState: set agent id textbox = '{0}'", agentid));
                        agentId.SetText(agentid);
                    }
                }
            }
            else
            {
                // On logout the stored id and password are cleared only when an id is stored, but
                // the label is always blanked, whatever agentid was passed.
                if (!String.IsNullOrEmpty(agentId__))
                {
                    log.Debug(string.Format("UpdateAgentState: agent state is logout clear agent id"));
                    agentId__ = string.Empty;
                    agentPassword__ = string.Empty;
                }
                agentId.SetText(string.Empty);
            }

            // Runs after the id sync, so an id change still takes effect on this early return. The
            // reason test is an ordinal string compare, so null and "" count as different and go
            // on to rewrite the status text.
            if ((agentState__ == agentState) && (agentStateReason__ == reason))
                // no change
                return;

            // origText is reused here for the status label after holding the id label text above.
            origText = string.Empty;
            string newText = string.Empty;
            log.Debug(string.Format("UpdateAgentState(agentId='{0}',agentState={1},reason='{2}')", agentid, agentState.ToString(), reason));

            // Same state, new reason: only the status text and stored reason change. The return
            // skips the button labels, socket report, lamps and enables, which already match this
            // state.
            if (agentState__ == agentState)
            {
                // The enum member name is upper-cased, so notready with reason "Lunch" shows
                // "NOTREADY (Lunch)", not the button's "Not-Ready" wording.
                newText = agentState.ToString().ToUpper();
                if (!string.IsNullOrEmpty(reason))
                    newText += string.Format(" ({0})", reason);
                agentStateReason__ = reason;
                origText = agentStatus.GetText();
                if (newText != origText)
                {
                    log.Debug(String.Format("UpdateAgentState: set agent status textbox = '{0}'", newText));
                    agentStatus.SetText(newText);
                }
                return;
            }

            // agentState__ still holds the state being left, so this restores the plain label on
            // its button and drops the ♦ marker added below; an old state outside the seven, such
            // as unknown, leaves all labels as they are.
            switch (agentState__)
            {
                case AgentState.login: phoneACDButtons[0].SetButtonLabel("Login"); break;
                case AgentState.logout: phoneACDButtons[1].SetButtonLabel("Logout"); break;
                case AgentState.aftercall: phoneACDButtons[2].SetButtonLabel("After-Call"); break;
                case AgentState.busy: phoneACDButtons[3].SetButtonLabel("Busy"); break;
                case AgentState.notready: phoneACDButtons[4].SetButtonLabel("Not-Ready"); break;
                case AgentState.ready: phoneACDButtons[5].SetButtonLabel("Ready"); break;
                case AgentState.auxwork: phoneACDButtons[6].SetButtonLabel("Work"); break;
            }

            // Built the same way as above; e.g. busy with reason "Call" gives "BUSY (Call)", and
            // ready with an empty reason gives "READY".
            newText = agentState.ToString().ToUpper();
            if (!string.IsNullOrEmpty(reason))
                newText += string.Format(" ({0})", reason);
            origText = agentStatus.GetText();
            if (newText != origText)
            {
                log.Debug(String.Format("UpdateAgentState: set agent status textbox = '{0}'", newText));
                agentStatus.SetText(newText);
            }

            // The new state goes out over the socket only on an actual state change, before the
            // fields are updated.
            RenrodorAsyncListenerSocket.SendAgentState(agentState);

            // Still keyed on the old state: its lamp is switched off. If the old state is none of
            // the seven, e.g. unknown, all seven lamp ids are switched off so no earlier lamp
            // stays lit.
            switch (agentState__)
            {
                case AgentState.busy: RenrodorAsyncListenerSocket.SendLampState("152", LampState.off); break;
                case AgentState.aftercall: RenrodorAsyncListenerSocket.SendLampState("154", LampState.off); break;
                case AgentState.auxwork: RenrodorAsyncListenerSocket.SendLampState("155", LampState.off); break;
                case AgentState.login: RenrodorAsyncListenerSocket.SendLampState("150", LampState.off); break;
                case AgentState.logout: RenrodorAsyncListenerSocket.SendLampState("151", LampState.off); break;
                case AgentState.notready: RenrodorAsyncListenerSocket.SendLampState("153", LampState.off); break;
                case AgentState.ready: RenrodorAsyncListenerSocket.SendLampState("156", LampState.off); break;
                default:
                    RenrodorAsyncListenerSocket.SendLampState("150", LampState.off);
                    RenrodorAsyncListenerSocket.SendLampState("151", LampState.off);
                    RenrodorAsyncListenerSocket.SendLampState("152", LampState.off);
                    RenrodorAsyncListenerSocket.SendLampState("153", LampState.off);
                    RenrodorAsyncListenerSocket.SendLampState("154", LampState.off);
                    RenrodorAsyncListenerSocket.SendLampState("155", LampState.off);
                    RenrodorAsyncListenerSocket.SendLampState("156", LampState.off);
                    break;
            }

            // Stored only now because the switches above needed the old value, while the switch
            // below and updateACDButtons read the new one; moving these lines earlier would switch
            // off the wrong lamp, and moving them later would set buttons for the old state.
            agentStateReason__ = reason;
            agentState__ = agentState;

            // Marks the new state's button with a ♦ prefix. Only phoneACDButtons labels are ever
            // changed here; functionACDButtons only have their enable state set in
            // updateACDButtons. A new state outside the seven gets no marker.
            switch (agentState)
            {
                case AgentState.login: phoneACDButtons[0].SetButtonLabel("♦ Login"); break;
                case AgentState.logout: phoneACDButtons[1].SetButtonLabel("♦ Logout"); break;
                case AgentState.aftercall: phoneACDButtons[2].SetButtonLabel("♦ After-Call"); break;
                case AgentState.busy: phoneACDButtons[3].SetButtonLabel("♦ Busy"); break;
                case AgentState.notready: phoneACDButtons[4].SetButtonLabel("♦ Not-Ready"); break;
                case AgentState.ready: phoneACDButtons[5].SetButtonLabel("♦ Ready"); break;
                case AgentState.auxwork: phoneACDButtons[6].SetButtonLabel("♦ Work"); break;
            }

            // Lights the new state's lamp steady; e.g. going from ready to busy first sends "156"
            // off above, then "152" steady here. A new state outside the seven lights no lamp.
            switch (agentState__)
            {
                case AgentState.busy: RenrodorAsyncListenerSocket.SendLampState("152", LampState.steady); break;
                case AgentState.aftercall: RenrodorAsyncListenerSocket.SendLampState("154", LampState.steady); break;
                case AgentState.auxwork: RenrodorAsyncListenerSocket.SendLampState("155", LampState.steady); break;
                case AgentState.login: RenrodorAsyncListenerSocket.SendLampState("150", LampState.steady); break;
                case AgentState.logout: RenrodorAsyncListenerSocket.SendLampState("151", LampState.steady); break;
                case AgentState.notready: RenrodorAsyncListenerSocket.SendLampState("153", LampState.steady); break;
                case AgentState.ready: RenrodorAsyncListenerSocket.SendLampState("156", LampState.steady); break;
            }

            // Runs last, once agentState__ holds the new state, because updateACDButtons reads
            // that field rather than taking the state as an argument.
            updateACDButtons(phoneACDButtons, functionACDButtons);
        }

        public void RequestTimerTimedOut(object sender, EventArgs e)
        {
            if (RequestedFunction != RequestedButtonFunction.none)
            {
                string errorMessage = string.Empty;
                RenrodorGlobalData.form__.HandleButtonPressRequest(253, out errorMessage);
                dialString__ = string.Empty;
                RenrodorGlobalData.form__.SetDisplayText(3u, String.Empty);
                RequestedFunction = RequestedButtonFunction.none;
            }
            // Called whether or not a request was pending; StopRequestTimer only detaches the
            // handler and stops the timer while the timer still reports Enabled.
            StopRequestTimer();
        }

        /// <summary>
        /// Subscribes and starts only when the timer is not running, so repeated calls while it
        /// runs neither add a second Elapsed handler nor restart the countdown; ResetRequestTimer
        /// is the way to restart it.
        /// </summary>
        public void StartRequestTimer()
        {
            if (!requestTimer__.Enabled)
            {
                log.Debug("StartRequestTimer()");
                requestTimer__.Elapsed += RequestTimerTimedOut;
                requestTimer__.Start();
            }
        }

        /// <summary>
        /// Mirror of StartRequestTimer: unsubscribes and stops only while Enabled, so calling it on
        /// a stopped timer does nothing and each += above is matched by one -= here.
        /// </summary>
        public void StopRequestTimer()
        {
            if (requestTimer__.Enabled)
            {
                log.Debug("StopRequestTimer()");
                requestTimer__.Elapsed -= RequestTimerTimedOut;
                requestTimer__.Stop();
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the countdown from the full interval and leaves the
        /// Elapsed subscription in place; when the timer is not running it does nothing, so this
        /// never starts a stopped timer.
        /// </summary>
        public void ResetRequestTimer()
        {
            if (requestTimer__.Enabled)
            {
                requestTimer__.Stop();
                requestTimer__.Start();
            }
        }
    }
}
