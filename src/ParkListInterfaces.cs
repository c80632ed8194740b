using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace TorneLio
{
    /// <summary>
    /// Park slot list shown on the desk. SetParkExtension takes a ParkSlot, and the count reports
    /// how many are held.
    /// </summary>
    public interface IParkExtensionsListInterface
    {
        int ParkExtenionsCount { get; }
        void ClearParkExtensions();
        void SetParkExtension(Renrodor.Park.Common.ParkSlot item);
    }

    /// <summary>
    /// Park reminders held as message type and text. RemoveLastParkReminder drops only the oldest
    /// one.
    /// </summary>
    public interface IParkRemindersInterface
    {
        int ParkRemindersCount { get; }
        void ClearParkReminders();
        void RemoveLastParkReminder();
        void SetParkReminder(string messageType, string message);
    }
}
