/*
 * Adapts System.Timers.Timer to ITimer through explicit interface members that forward to the
 * inherited event, properties, Start and Stop. A timer created here can be used wherever an ITimer
 * is expected.
 */
using System.Timers;

namespace TorneLio
{
    public class RenrodorTimer : Timer, ITimer
    {
        /// <summary>
        /// Interval is in milliseconds and must be greater than zero, or the base setter throws.
        /// </summary>
        public RenrodorTimer(double interval)
        {
            Interval = interval;
        }

        #region Implementation of ITimer

        event ElapsedEventHandler ITimer.Elapsed
        {
            add { Elapsed += value; }
            remove { Elapsed -= value; }
        }

        bool ITimer.AutoReset
        {
            get { return AutoReset; }
            set { AutoReset = value; }
        }

        bool ITimer.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        double ITimer.Interval
        {
            get { return Interval; }
            set { Interval = value; }
        }

        void ITimer.Start()
        {
            base.Start();
        }

        void ITimer.Stop()
        {
            base.Stop();
        }

        #endregion
    }
}
