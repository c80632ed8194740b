/*
 * Gives the time elapsed from a DateTime in milliseconds, seconds or minutes.
 */
using System;

namespace TorneLio
{
    public interface ITimeElapsed
    {
        double MilliSecondsElapsed(DateTime dt);
        double MinutesElapsed(DateTime dt);
        double SecondsElapsed(DateTime dt);
    }
}
