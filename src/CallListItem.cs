using System;

namespace TorneLio
{
    /// <summary>
    /// Contains the state of a single call
    /// </summary>
    public class CallListItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CallListItem()
        {
            // A new item starts as an unknown, normal call until an event reports its real state.
            this.CallState = RenrodorApplicationClientBase.CallState.unknown;
            this.CallType = RenrodorApplicationClientBase.CallType.normal;
            this.CallReason = RenrodorApplicationClientBase.CallReason.normal;
        }

        /// <summary>
        /// State of the Call
        /// </summary>
        public RenrodorApplicationClientBase.CallState CallState { get; set; }

        /// <summary>
        /// ID of call
        /// </summary>
        public String CallId { get; set; }

        /// <summary>
        /// ID of address associated with call
        /// </summary>
        public String AddressId { get; set; }

        /// <summary>
        /// Type of call
        /// </summary>
        public RenrodorApplicationClientBase.CallType CallType { get; set; }

        /// <summary>
        /// Reason of call
        /// </summary>
        public RenrodorApplicationClientBase.CallReason CallReason { get; set; }

        /// <summary>
        /// Device the call belongs to; it stays null until it is set explicitly, like CallId and
        /// AddressId.
        /// </summary>
        public String DeviceId { get; set; }


    }

}
