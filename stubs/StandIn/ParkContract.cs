// Stand-in (not the real product): what the switch model and the parking lot service of the
// stand-in tell each other, so that both see the same calls.
namespace StandIn
{
    /// <summary>Implemented by the parking lot service; the switch asks it about park devices.</summary>
    public interface IParkDevices
    {
        /// <summary>A call sent to this address is parked there: the switch takes it at once and holds the far party.</summary>
        bool IsParkAddress(string device);

        /// <summary>A call to this address picks up the call parked at the returned park address (null when it is no pick address).</summary>
        string ParkAddressForPick(string device);

        /// <summary>The switch parked a call at parkAddress (callId is the parked call).</summary>
        void OnParked(string parkAddress, string callId);

        /// <summary>The call parked at parkAddress left it: picked up, recalled and answered, or cleared by the far party.</summary>
        void OnUnparked(string parkAddress);
    }

    /// <summary>Implemented by the switch model; the parking lot service asks it to move parked calls.</summary>
    public interface ISwitchForPark
    {
        /// <summary>Rings destination with the call parked at parkAddress; false when no call is parked there.</summary>
        bool Recall(string parkAddress, string destination);
    }
}
