/*
 * Measures how long ago a given moment was, in minutes, seconds or milliseconds, using the local
 * clock. Every query first refreshes CurrentTimer to the moment of the query. CurrentTimer
 * therefore shows when the last measurement was taken, or the construction time if none has been
 * taken.
 */
using System;
using Renrodor.Park.Common;
using TorneLio.Properties;


namespace TorneLio
{
    public interface ITimeElapsed
    {
        DateTime CurrentTimer { get; }
        double MinutesElapsed(DateTime dt);
        double MilliSecondsElapsed(DateTime dt);
        double SecondsElapsed(DateTime dt);
    }

    public class RenrodorTimeElapsed : ITimeElapsed
    {
        private DateTime currentTimer__;

        public DateTime CurrentTimer
        {
            get { return this.currentTimer__;  }
        }

        public RenrodorTimeElapsed()
        {
            this.currentTimer__ = DateTime.Now;
        }

        // the time elapsed between passed point and now
        private TimeSpan GetTimeElapsed(DateTime dt)
        {
            this.currentTimer__ = DateTime.Now;
            // A dt in the future gives a negative span; for example, dt one second ahead yields
            // about -1000 from MilliSecondsElapsed.
            return this.currentTimer__ - dt;
        }

        public double MinutesElapsed(DateTime dt)
        {
            return GetTimeElapsed(dt).TotalMinutes;
        }

        public double MilliSecondsElapsed(DateTime dt)
        {
            return GetTimeElapsed(dt).TotalMilliseconds;
        }

        public double SecondsElapsed(DateTime dt)
        {
            return GetTimeElapsed(dt).TotalSeconds;
        }
    }
}
