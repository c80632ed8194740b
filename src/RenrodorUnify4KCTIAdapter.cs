/*
 * Cancels a HiPath 4K consultation call by choosing, from the states of the original and
 * consultation calls, which CSTA request strings to send over the connection. After checking both
 * call IDs, the form and both device IDs, it acts only when the session is established. It does
 * nothing if either call is idle, refuses when both are held, and otherwise sends an alternate, a
 * reconnect, or a release followed by a retrieve. Each message sent is recorded through
 * SetLastMessageSent, and refusals are shown on the form's status bar and logged as errors.
 */
using System;

using log4net;

namespace TorneLio
{
    public class RenrodorUnify4KCTIAdapter : RenrodorUnifyCTIAdapter
    {
        protected override IRenrodorCSTACTIInterface defaultAdapter
        {
            get { return new RenrodorUnify4KCSTA(); }
        }

        public override void CancelConsultCall(string originalCallID, string originalCallDeviceID, RenrodorApplicationClientBase.CallState orignalCallState, string consultCallID,
            string consultCallDeviceID, RenrodorApplicationClientBase.CallState consultCallState)
        {
            var msg = string.Empty;

            // An empty ID throws ArgumentNullException just as null does.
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

            // In any other session state nothing is sent; the problem is logged and shown on the
            // status bar.
            if (sessionStatus__ == RenrodorApplicationClientBase.ApplicationSessionState.established)
            {
                log.Debug(string.Format("CancelConsultCall: original callId={0} deviceId={1} callState={2}", originalCallID, originalCallDeviceID, orignalCallState.ToString()));
                log.Debug(string.Format("CancelConsultCall: consult callId={0} deviceId={1} callState={2}", consultCallID, consultCallDeviceID, consultCallState.ToString()));

                // An idle original or consult call means there is nothing left to cancel, so the
                // method returns silently.
                if (orignalCallState == RenrodorApplicationClientBase.CallState.idle)
                {
                    log.Debug("CancelConsultCall: the original call has disconnected do nothing.");
                    return;
                }

                if (consultCallState == RenrodorApplicationClientBase.CallState.idle)
                {
                    log.Debug("CancelConsultCall: the consultation call has disconnected do nothing.");
                    return;
                }

                // With the original connected, the alternate is sent and execution then falls
                // through to the reconnect-or-release choice below. That choice still uses the
                // caller's states, not the states after the alternate.
                if (orignalCallState == RenrodorApplicationClientBase.CallState.connected)
                {
                    log.Debug(string.Format("CancelConsultCall: calling CTI interface alternate call with heldCall[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}']",
                        consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));

                    // Alternate call
                    msg = cstaInterface__.BuildAlternateCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);

                    Connection.Send(msg);
                    SetLastMessageSent(msg);

                    // The 2500 ms pause separates the alternate from the next request sent.
                    CTIConfiguration.SystemInterface.ThreadSleep(2500);
                }
                else if (orignalCallState == RenrodorApplicationClientBase.CallState.error &&
                        (consultCallState == RenrodorApplicationClientBase.CallState.hold ||
                        consultCallState == RenrodorApplicationClientBase.CallState.soft_hold))
                {
                    log.Debug(string.Format("CancelConsultCall: calling CTI interface reconnect call with heldCall=[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}'] - Toggle/Error",
                        consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID));

                    // Reconnect call
                    msg = cstaInterface__.BuildReconnectCallString(originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID);

                    Connection.Send(msg);
                    SetLastMessageSent(msg);

                    return;
                }
                else if ((orignalCallState == RenrodorApplicationClientBase.CallState.soft_hold || orignalCallState == RenrodorApplicationClientBase.CallState.hold) &&
                    (consultCallState == RenrodorApplicationClientBase.CallState.soft_hold || consultCallState == RenrodorApplicationClientBase.CallState.hold))
                {
                    log.Error(string.Format("CancelConsultCall: Unable to cancel both the original call {0} and the consultation call {1} are in hold state", originalCallID.ToString(), consultCallID.ToString()));
                    RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel consultation call (error=invalid call state)");
                    return;
                }

                // Using the HiPath 4K rules, an original on hold with a connected consult gives
                // true, so a reconnect is sent with the consult call first.
                if (cstaInterface__.UseReconnectCallToCancelConsultation(orignalCallState, consultCallState))
                {
                    log.Debug(string.Format("CancelConsultCall: calling CTI interface reconnect call with heldCall=[call='{0}',device='{1}'] and activeCall=[call='{2}',device='{3}']",
                        originalCallID, originalCallDeviceID, consultCallID, consultCallDeviceID));

                    // Reconnect call
                    msg = cstaInterface__.BuildReconnectCallString(consultCallID, consultCallDeviceID, originalCallID, originalCallDeviceID);

                    Connection.Send(msg);
                    SetLastMessageSent(msg);
                }
                else
                {
                    log.Debug(string.Format("CancelConsultCall: calling CTI interface clear call with activeCall=[call='{0}',device='{1}']",
                        consultCallID, consultCallDeviceID));

                    // Clear active call
                    msg = cstaInterface__.BuildReleaseCallString(consultCallID, consultCallDeviceID);

                    Connection.Send(msg);
                    SetLastMessageSent(msg);

                    // The 250 ms pause separates the release of the consult call from the retrieve
                    // of the original.
                    CTIConfiguration.SystemInterface.ThreadSleep(250);

                    log.Debug(string.Format("CancelConsultCall: calling CTI interface retrieve call with heldCall=[call='{0}',device='{1}']",
                        originalCallID, originalCallDeviceID));

                    // Retrieve held call
                    msg = cstaInterface__.BuildRetrieveCallString(originalCallID, originalCallDeviceID);

                    Connection.Send(msg);
                    SetLastMessageSent(msg);
                }
            }
            else
            {
                log.Error(string.Format("CancelConsultCall: Unable to cancel consultation call invalid application session state {0}", sessionStatus__.ToString()));
                RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Unable to cancel consultation call (error=session not established)");
            }
        }
    }
}
