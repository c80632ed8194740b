/*
 * Specialises the Unify CSTA interface for HiPath 4K. It reports its own adapter name, turns off
 * single-step transfer for the parking lot, and decides which consultation states are cancelled by
 * reconnecting rather than releasing. It also turns a ConnectionClearedEvent into an idle state on
 * the main form. The handler parses the dropped connection's device ID and the releasing device's
 * identifier, then updates the first match in this order: the releasing extension's button, the
 * local extension's button, the device's button, or finally a device-level call update. Apart from
 * a releasing extension with its own button, updates happen only when the local connection state
 * is Null; other states are just logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Renrodor_CSTA2OAI;

namespace TorneLio
{
    public class RenrodorUnify4KCSTA : RenrodorUnifyCSTA
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string AdapterName
        {
            get
            {
                return "Renrodor CSTA CTI Client (Unify HiPath 4K)";
            }
        }

        public override bool SupportSingleStepTransferForParkinglot
        {
            get { return false; }
        }

        /// <summary>
        /// s HiPath 4K - Consultation cancellation by call reconnect (not by release)
        /// </summary>
        public override bool UseReconnectCallToCancelConsultation(RenrodorApplicationClientBase.CallState orignal, RenrodorApplicationClientBase.CallState consult)
        {
            // Returns true for eight consultation states, including error and both kinds of hold.
            // Idle, and any state not listed, gives false; callers such as CancelConsultCall then
            // release the consult call instead of reconnecting.
            switch (consult)
            {
                case RenrodorApplicationClientBase.CallState.connected:
                case RenrodorApplicationClientBase.CallState.proceeding:
                case RenrodorApplicationClientBase.CallState.ringback:
                case RenrodorApplicationClientBase.CallState.dialtone:
                case RenrodorApplicationClientBase.CallState.busy:
                case RenrodorApplicationClientBase.CallState.hold:
                case RenrodorApplicationClientBase.CallState.soft_hold:
                case RenrodorApplicationClientBase.CallState.error:
                    return true;

            }

            return false;
        }

        public override void HandleConnectionClearedEvent(ConnectionClearedEvent connectionClearedEvent)
        {
            // Both checks throw before any parsing, so a malformed event never reaches the form.
            if (connectionClearedEvent == null)
            {
                throw new ArgumentNullException("ConnectionClearedEvent");
            }

            if (connectionClearedEvent.DroppedConnection == null)
            {
                throw new ArgumentException("invalid ConnectionClearedEvent.DroppedConnection");
            }

            // These start empty so that, when there is no releasing device or its identifier is
            // empty, extension stays empty and the first branch below is skipped.
            var releasingDisplayNumber = string.Empty;
            var extension = string.Empty;
            var releasingName = string.Empty;
            var device = string.Empty;
            var localExt = string.Empty;
            ParseDeviceId(connectionClearedEvent.DroppedConnection.DeviceID, out device, out localExt);

            // Every update below gets this empty list, so an idle transition carries no call
            // information.
            var callinfo = new List<CallInformation>();
            if (connectionClearedEvent.ReleasingDevice != null && !string.IsNullOrEmpty(connectionClearedEvent.ReleasingDevice.Identifier))
            {
                ParseCallInfoId(connectionClearedEvent.ReleasingDevice.Identifier, out extension, out releasingName, out releasingDisplayNumber);
            }

            log.Debug(string.Format("HandleConnectionClearedEvent: ReleasingDevice='{0}' DroppedConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                extension, device, localExt, connectionClearedEvent.LocalConnectionInfo.ToString()));

            // A releasing extension with its own button wins, and it is updated whatever the local
            // connection state is.
            if (!string.IsNullOrEmpty(extension) && RenrodorGlobalData.form__.ButtonExist(extension))
            {
                RenrodorGlobalData.form__.UpdateExtensionCallState(connectionClearedEvent.DroppedConnection.DeviceID, extension,
                    connectionClearedEvent.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, callinfo);
            }
            else
            {
                // Only a Null local connection clears the call here. For example, with no
                // releasing device and a Null state, an empty localExt makes the device's button
                // the next candidate.
                if (connectionClearedEvent.LocalConnectionInfo == ConnectionState.Null)
                {
                    if (!string.IsNullOrEmpty(localExt) && RenrodorGlobalData.form__.ButtonExist(localExt))
                    {
                        RenrodorGlobalData.form__.UpdateExtensionCallState(connectionClearedEvent.DroppedConnection.DeviceID,
                            localExt, connectionClearedEvent.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, callinfo);
                    }
                    else if (RenrodorGlobalData.form__.ButtonExist(device))
                    {
                        RenrodorGlobalData.form__.UpdateExtensionCallState(connectionClearedEvent.DroppedConnection.DeviceID, device,
                            connectionClearedEvent.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, callinfo);
                    }
                    else
                    {
                        // Neither extension nor device has a button, so the call is cleared by
                        // device ID and call ID without naming an extension.
                        RenrodorGlobalData.form__.UpdateCallState(connectionClearedEvent.DroppedConnection.DeviceID, connectionClearedEvent.DroppedConnection.CallID,
                            RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, callinfo);
                    }
                }
                else
                {
                    // The call stays as it is, and the skipped clear is only recorded in the debug
                    // log.
                    log.Debug(string.Format("HandleConnectionClearedEvent: not clearing the call because local connection is {0}",
                        connectionClearedEvent.LocalConnectionInfo.ToString()));
                }
            }
        }
    }
}
