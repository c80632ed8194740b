/*
 * Adds the OSV variant of the Unify adapter. The adapter only swaps in RenrodorUnifyOSVCSTA as its
 * default interface. That interface reports its own adapter name and changes how consultations are
 * cancelled: a reconnect whenever the consult call is connected, ringback, busy, hold, soft_hold
 * or error, whatever the original state.
 */
#region using directives

using log4net;
using Renrodor_CSTA2OAI;
using Renrodor.Park.Common;

using ApplicationClientBase = TorneLio.RenrodorApplicationClientBase;

#endregion


namespace TorneLio
{
    public class RenrodorUnifyOSVCTIAdapter : RenrodorUnifyCTIAdapter
    {
        protected override IRenrodorCSTACTIInterface defaultAdapter { get { return new RenrodorUnifyOSVCSTA(); } }
    }

    public class RenrodorUnifyOSVCSTA : RenrodorUnifyCSTA
    {
        public override string AdapterName { get { return "Renrodor CSTA CTI Client (Unify OSV)"; } }


        public override bool UseReconnectCallToCancelConsultation(ApplicationClientBase.CallState orignal, ApplicationClientBase.CallState consult)
        {
            switch (consult)
            {
                case ApplicationClientBase.CallState.connected:
                case ApplicationClientBase.CallState.ringback:
                case ApplicationClientBase.CallState.busy:
                case ApplicationClientBase.CallState.hold:
                case ApplicationClientBase.CallState.soft_hold:
                case ApplicationClientBase.CallState.error:
                    return true;
            }

            // Any state not listed returns false, which CancelConsultCall handles with a release
            // followed by a retrieve.
            return false;
        }
    }
}
