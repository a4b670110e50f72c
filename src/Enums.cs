namespace ClockDaddyPlus
{
    /// <summary>The alarm tones Chime generates, then the player's own WAV.</summary>
    internal enum PingSound
    {
        Chime, Bell, Beeps, Ding, Rising, Westminster, Marimba, Gong, Pulse, MusicBox, Cuckoo, WindChimes, Triangle,
        Custom
    }

    /// <summary>What a timer counts by: the wall clock, or the world's own time.</summary>
    internal enum TimerClock
    {
        Real,
        World
    }
}
