// Stand-in for the maker's parking lot web API client (outside code that can't be had).
using System;
using System.Collections.Generic;
using Renrodor.Park.Common;

namespace Renrodor.Park.WebApiClient
{
    /// <summary>
    /// Synchronous client of the parking lot service. The base address comes from the Galsatec "cnfgClient" Url
    /// (its scheme, host and port); requests and replies are JSON, a refusal is a RenrodorParkApiResponseException.
    /// </summary>
    public class RenrodorParkClient
    {
        private const int TimeoutMs = 10000;

        private readonly Uri baseAddress;

        public RenrodorParkClient()
        {
            baseAddress = ParkWire.BaseAddress();
        }

        public ParkSlot ClearParkSlot(string parkAddress)
        {
            return Post(SlotPath(parkAddress, "clear"), null);
        }

        public ParkSlot DirectedPark(string parkAddress)
        {
            return DirectedPark(new RenrodorParkSessionData { ParkAddress = parkAddress });
        }

        public ParkSlot DirectedPark(RenrodorParkSessionData sessionData)
        {
            return Post(SlotPath(Address(sessionData), "park"), sessionData);
        }

        public ParkSlot ParkRecall(string parkAddress, string destination)
        {
            return Post(SlotPath(parkAddress, "recall") + "?destination=" + Uri.EscapeDataString(destination ?? string.Empty), null);
        }

        public ParkSlot ParkSlot(string parkAddress)
        {
            return ParkWire.FromJson<ParkSlot>(ParkWire.Send(baseAddress, "GET", SlotPath(parkAddress, null), null, TimeoutMs));
        }

        public List<ParkSlot> ParkSlots()
        {
            return ParkWire.FromJson<List<ParkSlot>>(ParkWire.Send(baseAddress, "GET", "park/slots", null, TimeoutMs));
        }

        public List<ParkSlot> ParkSlots(string siteName)
        {
            if (string.IsNullOrEmpty(siteName))
            {
                return ParkSlots();
            }
            string path = "park/slots?site=" + Uri.EscapeDataString(siteName);
            return ParkWire.FromJson<List<ParkSlot>>(ParkWire.Send(baseAddress, "GET", path, null, TimeoutMs));
        }

        public ParkSlot ResumePark(string parkAddress)
        {
            return Post(SlotPath(parkAddress, "resume"), null);
        }

        public ParkSlot SystemPark()
        {
            return SystemPark(new RenrodorParkSessionData());
        }

        public ParkSlot SystemPark(RenrodorParkSessionData sessionData)
        {
            return Post("park/system", sessionData ?? new RenrodorParkSessionData());
        }

        public ParkSlot SystemSitePark(string siteName)
        {
            return SystemPark(new RenrodorParkSessionData { SiteName = siteName });
        }

        public ParkSlot UpdateParkInfo(RenrodorParkSessionData sessionData)
        {
            return Post(SlotPath(Address(sessionData), "info"), sessionData);
        }

        private ParkSlot Post(string path, RenrodorParkSessionData body)
        {
            string json = body == null ? null : ParkWire.ToJson(body);
            return ParkWire.FromJson<ParkSlot>(ParkWire.Send(baseAddress, "POST", path, json, TimeoutMs));
        }

        private static string Address(RenrodorParkSessionData sessionData)
        {
            if (sessionData == null)
            {
                throw new ArgumentNullException("sessionData");
            }
            return sessionData.ParkAddress;
        }

        private static string SlotPath(string parkAddress, string action)
        {
            if (string.IsNullOrWhiteSpace(parkAddress))
            {
                throw new ArgumentNullException("parkAddress");
            }
            string path = "park/slots/" + Uri.EscapeDataString(parkAddress.Trim());
            return action == null ? path : path + "/" + action;
        }
    }
}
