using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ClockDaddyPlus
{
    /// <summary>
    /// The picker and every started timer. Each change is written to the timers file, so
    /// timers keep running across a restart.
    /// </summary>
    internal sealed class Timers
    {
        private const float PickerSeconds = 4f;

        private readonly AudioSource _speaker;
        private readonly string _path;
        private int _selected = -1;

        public Timers(AudioSource speaker, string path)
        {
            _speaker = speaker;
            _path = path;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                RunningTimer t = Read(line);
                if (t != null) Running.Add(t);
            }
        }

        /// <summary>Every started timer, World timers of other worlds included.</summary>
        public List<RunningTimer> Running { get; } = new List<RunningTimer>();

        /// <summary>The picker line shows until this Time.realtimeSinceStartup.</summary>
        public float PickerUntil { get; private set; }

        /// <summary>
        /// The slot the picker points at: the last picked while it is enabled, else the first
        /// enabled slot, else -1.
        /// </summary>
        public int Selected =>
            _selected >= 0 && _selected < Settings.Slots.Length && Settings.Slots[_selected].Enabled.Value
                ? _selected
                : NextEnabled(-1, 1);

        /// <summary>Moves the picker to the next enabled slot in direction dir, wrapping round.</summary>
        public void Cycle(int dir)
        {
            _selected = NextEnabled(Selected, dir);
            ShowPicker();
        }

        /// <summary>Starts the picked slot's timer, stops it while it runs, clears it once done.</summary>
        public void StartOrStopSelected()
        {
            int slot = Selected;
            ShowPicker();
            if (slot < 0) return;

            if (TryGet(slot, out RunningTimer running))
            {
                Running.Remove(running);
            }
            else
            {
                SlotSettings cfg = Settings.Slots[slot];
                // A World timer needs a world to count by; in the main menu there is none.
                if (cfg.Clock.Value == TimerClock.World && ZNet.instance == null) return;
                Running.Add(new RunningTimer
                {
                    Slot = slot,
                    Name = cfg.Label,
                    Clock = cfg.Clock.Value,
                    World = cfg.Clock.Value == TimerClock.World ? ZNet.instance.GetWorldUID() : 0,
                    End = RunningTimer.Now(cfg.Clock.Value) + cfg.Length.TotalSeconds
                });
            }
            Save();
        }

        public void StopAll()
        {
            Running.RemoveAll(IsLive);
            Save();
        }

        /// <summary>Every live timer that is done runs again for the snooze length.</summary>
        public void Snooze()
        {
            TimeSpan length = Durations.Parse(Settings.SnoozeLength.Value, TimeSpan.FromMinutes(5));
            foreach (RunningTimer t in Running.Where(t => t.IsDone && IsLive(t)))
            {
                t.IsDone = false;
                t.Snoozed = true;
                t.End = RunningTimer.Now(t.Clock) + length.TotalSeconds;
            }
            Save();
        }

        /// <summary>Called every frame: a live timer that has run out is done and rings once.</summary>
        public void Update()
        {
            bool rang = false;
            foreach (RunningTimer t in Running)
            {
                if (t.IsDone || !IsLive(t) || t.Remaining() > TimeSpan.Zero) continue;
                t.IsDone = true;
                t.Snoozed = false;
                _speaker.PlayOneShot(Chime.Get(Settings.Sound.Value), Settings.Volume.Value);
                rang = true;
            }
            if (rang) Save();
        }

        /// <summary>Real timers always; World timers only while their own world is loaded.</summary>
        public bool IsLive(RunningTimer t) =>
            t.Clock == TimerClock.Real || ZNet.instance != null && ZNet.instance.GetWorldUID() == t.World;

        /// <summary>The slot's live timer, if it has one.</summary>
        public bool TryGet(int slot, out RunningTimer timer)
        {
            timer = Running.FirstOrDefault(t => t.Slot == slot && IsLive(t));
            return timer != null;
        }

        private void ShowPicker() => PickerUntil = Time.realtimeSinceStartup + PickerSeconds;

        // -1 when no slot is enabled. Starting from -1 with dir 1 finds the first enabled slot.
        private static int NextEnabled(int from, int dir)
        {
            int n = Settings.Slots.Length;
            for (int i = 1; i <= n; i++)
            {
                int slot = ((from + dir * i) % n + n) % n;
                if (Settings.Slots[slot].Enabled.Value) return slot;
            }
            return -1;
        }

        // A line a timer: slot, clock, world, end, done, snoozed and then the name, tab separated.
        private void Save()
        {
            File.WriteAllLines(_path, Running.Select(t => string.Join("\t", t.Slot, t.Clock, t.World.ToString(CultureInfo.InvariantCulture),
                t.End.ToString("R", CultureInfo.InvariantCulture), t.IsDone, t.Snoozed, t.Name)));
        }

        private static RunningTimer Read(string line)
        {
            string[] f = line.Split(new[] { '\t' }, 7);
            if (f.Length == 7
                && int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int slot)
                && Enum.TryParse(f[1], out TimerClock clock)
                && long.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out long world)
                && double.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double end)
                && bool.TryParse(f[4], out bool done)
                && bool.TryParse(f[5], out bool snoozed))
            {
                return new RunningTimer { Slot = slot, Name = f[6], Clock = clock, World = world, End = end, IsDone = done, Snoozed = snoozed };
            }
            return null;
        }
    }
}
