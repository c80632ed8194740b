/*
 * Declares a park-slot client with Start and Stop around per-extension operations. Start reports
 * success as a bool, and every method except Stop also returns text through an out errmsg
 * parameter. Results come back as a ParkSlot or a list of them. The siteName overloads narrow slot
 * listing and system park to one site.
 */
using System.Collections.Generic;

using Renrodor.Park.Common;

namespace TorneLio
{
    public interface IParkinglotClient
    {
        bool Start(out string errmsg);
        void Stop();
        ParkSlot ClearParkSLot(string parkExtension, out string errmsg);
        ParkSlot DirectedPark(string parkExtension, string parkMessage, out string errmsg);
        ParkSlot GetParkSlot(string parkExtension, out string errmsg);
        List<ParkSlot> GetParkSlots(out string errmsg);
        List<Renrodor.Park.Common.ParkSlot> GetParkSlots(string siteName, out string errmsg);
        ParkSlot RedirectParkedCall(string parkExtension, string destination, out string errmsg);
        ParkSlot ResumePark(string parkExtension, out string errmsg);
        ParkSlot SystemPark(string parkMessage, out string errmsg);
        ParkSlot SystemPark(string siteName, string parkMessage, out string errmsg);
        ParkSlot UpdateParkInfo(string parkExtension, string parkMessage, out string errmsg);
    }
}
