using System;
using BepInEx.Configuration;

namespace ClockDaddyPlus
{
    /// <summary>
    /// One timer, as the config file sees it - and the answers to the
    /// questions the rest of the mod asks about it.
    /// </summary>
    internal sealed class SlotSettings
    {
        public int Index;
        public ConfigEntry<bool> Enabled;           // include this timer in the list
        public ConfigEntry<string> Name;            // what the overlay calls it
        public ConfigEntry<string> Duration;        // mm, mm:ss or hh:mm:ss
        public ConfigEntry<TimerClock> Clock;       // which time base the timer counts by

        /// <summary>
        /// An empty, unparseable or non-positive Duration gives 5 minutes.
        /// </summary>
        public TimeSpan Length => Durations.Parse(Duration.Value, TimeSpan.FromMinutes(5));
        /// <summary>
        /// A blank name shows as "Timer 1" for Index 0. Other names are trimmed.
        /// </summary>
        public string Label => string.IsNullOrWhiteSpace(Name.Value) ? "Timer " + (Index + 1) : Name.Value.Trim();
    }
}
