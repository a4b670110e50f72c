using System;

namespace ClockDaddyPlus
{
    /// <summary>
    /// A started timer: when it ends, on which clock, and whether it has rung.
    /// </summary>
    internal sealed class RunningTimer
    {
        public int Slot;
        public string Name;
        public TimerClock Clock;
        public long World;          // the world a World timer belongs to
        public double End;          // seconds on its clock: Unix time for Real, world time for World
        public bool IsDone;
        public bool Snoozed;

        /// <summary>Zero once it has run out. A World timer is only asked while its world is loaded.</summary>
        public TimeSpan Remaining() => TimeSpan.FromSeconds(Math.Max(0d, End - Now(Clock)));

        /// <summary>Real time is UTC, so an end holds across a restart.</summary>
        public static double Now(TimerClock clock) => clock == TimerClock.World
            ? ZNet.instance.GetTimeSeconds()
            : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d;
    }
}
