// Stand-in for the maker's parking lot common data types (outside code that can't be had).
using System;
using System.Runtime.Serialization;

namespace Renrodor.Park.Common
{
    /// <summary>The states of a park slot.</summary>
    public static class ParkStates
    {
        /// <summary>The stand-in service uses empty for a free slot, as the program's callers test; AVAILABLE is another spelling of it.</summary>
        public enum ParkSlotState
        {
            AVAILABLE,
            empty,
            EmptyReserved,
            Parked
        }
    }

    /// <summary>One slot of the parking lot as the service reports it. Times are UTC.</summary>
    [DataContract]
    public class ParkSlot
    {
        [DataMember(Order = 0)]
        public int Id { get; set; }

        [DataMember(Order = 1)]
        public string SiteName { get; set; }

        [DataMember(Order = 2)]
        public string ParkAddress { get; set; }

        [DataMember(Order = 3)]
        public string PickAddress { get; set; }

        [DataMember(Order = 4)]
        public string RingbackAddress { get; set; }

        public ParkStates.ParkSlotState State { get; set; }

        [DataMember(Order = 6)]
        public DateTime? ParkTime { get; set; }

        [DataMember(Order = 7)]
        public DateTime Updated { get; set; }

        [DataMember(Order = 8)]
        public string SessionInfo { get; set; }

        /// <summary>The state by name on the wire.</summary>
        [DataMember(Name = "State", Order = 5)]
        private string StateName
        {
            get { return State.ToString(); }
            set { State = (ParkStates.ParkSlotState)Enum.Parse(typeof(ParkStates.ParkSlotState), value, true); }
        }
    }
}
