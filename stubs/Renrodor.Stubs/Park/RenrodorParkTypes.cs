// Stand-in for the maker's parking lot web API client data types (outside code that can't be had).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Renrodor.Park.Common;

namespace Renrodor.Park.WebApiClient
{
    /// <summary>What a park request carries besides its route: the slot, the site and the park message.</summary>
    [DataContract]
    public class RenrodorParkSessionData
    {
        [DataMember(EmitDefaultValue = false)]
        public string ParkAddress { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SiteName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SessionInfo { get; set; }
    }

    /// <summary>The parking lot service refused a request; Message is the service's reason.</summary>
    public class RenrodorParkApiResponseException : Exception
    {
        public RenrodorParkApiResponseException(string message) : base(message)
        {
        }
    }

    /// <summary>One slot changed.</summary>
    public class RenrodorParkStateEventArgs : EventArgs
    {
        public RenrodorParkStateEventArgs(ParkSlot parkSlot)
        {
            ParkSlot = parkSlot;
        }

        public ParkSlot ParkSlot { get; private set; }
    }

    /// <summary>The service (re)started or was subscribed to: the whole slot list.</summary>
    public class RenrodorParkServiceResetEventArgs : EventArgs
    {
        public RenrodorParkServiceResetEventArgs(List<ParkSlot> parkSlots)
        {
            ParkSlots = parkSlots;
        }

        public List<ParkSlot> ParkSlots { get; private set; }
    }

    /// <summary>A reminder from the service, for instance about a call parked too long; ParkSlot may be null.</summary>
    public class RenrodorParkMessageReminderEventArgs : EventArgs
    {
        public RenrodorParkMessageReminderEventArgs(ParkSlot parkSlot, string type, string message)
        {
            ParkSlot = parkSlot;
            Type = type;
            Message = message;
        }

        public ParkSlot ParkSlot { get; private set; }

        public string Type { get; private set; }

        public string Message { get; private set; }
    }
}
