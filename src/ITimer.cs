/*
 * Exposes a timer's interval, auto-reset and enabled settings, its Elapsed event using
 * System.Timers' handler type, and Start and Stop.
 */
using System.Timers;

namespace TorneLio
{
    public interface ITimer
    {
        bool AutoReset { get; set; }
        bool Enabled { get; set; }
        double Interval { get; set; }
        event ElapsedEventHandler Elapsed;
        void Start();
        void Stop();
    }
}
