/*
 * Covers the timer lifecycle through full frames: picking and wrapping, starting, stopping and
 * clearing, ringing once, snoozing, stopping all, world-bound timers and reloading saved timers.
 * Most tests set Timer 1 to the world clock, so moving ZNet.instance.TimeSeconds moves the timer
 * exactly.
 */
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

namespace ClockDaddyPlus.Tests
{
    public class TimersTests
    {
        /// <summary>
        /// World clock on Timer 1, so its default 5:00 runs out after 300 world seconds.
        /// </summary>
        private const string WorldTimer1 = "[Timer 1]\nClock = World\n";

        [Fact]
        public void CycleSkipsDisabledSlotsAndWraps()
        {
            using var game = new Game("[Timer 2]\nEnabled = false\n");
            Assert.Equal(0, game.Timers.Selected);
            // From Timer 1, Shift+- wraps back to Timer 3, since Timer 2 is disabled here and
            // Timers 4 and 5 are off by default.
            Assert.StartsWith("<  Timer 3", game.Frame(KeyCode.LeftShift, KeyCode.Minus)[0]);
            Assert.StartsWith("<  Timer 1", game.Frame(KeyCode.LeftShift, KeyCode.Equals)[0]);
            Assert.StartsWith("<  Timer 3", game.Frame(KeyCode.LeftShift, KeyCode.Equals)[0]);

            foreach (SlotSettings slot in Settings.Slots) slot.Enabled.Value = false;
            // With no slot enabled, nothing is picked: Selected is -1, and Start only shows a
            // hint.
            Assert.Equal(-1, game.Timers.Selected);
            Assert.Equal(new[] { "No timers enabled (F1)" }, game.Frame(KeyCode.LeftShift, KeyCode.T));
            Assert.Empty(game.Timers.Running);
        }

        [Fact]
        public void StartStopsAndClears()
        {
            using var game = new Game(WorldTimer1);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            Assert.Single(game.Timers.Running);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            Assert.Empty(game.Timers.Running);

            game.Frame(KeyCode.LeftShift, KeyCode.T);
            // Timer 1's full 300 seconds pass, so it is done and Shift+T now clears it.
            ZNet.instance.TimeSeconds += 300;
            Assert.Contains("<  Timer 1  done  >   Shift+T clear", game.Frame());
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            Assert.Empty(game.Timers.Running);
        }

        [Fact]
        public void TimerRunningOutRingsOnceAndShowsDone()
        {
            using var game = new Game("[Alarm]\nSound = Bell\nVolume = 0.5\n" + WorldTimer1);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            ZNet.instance.TimeSeconds += 299;
            // One second is left before the 300-second mark.
            Assert.Contains("Timer 1  0:01", game.Frame());
            ZNet.instance.TimeSeconds += 1;
            Assert.Contains("Timer 1  DONE   Shift+Z snooze", game.Frame());
            // An extra frame after DONE must not ring again; the Single assert counts the sound
            // lines.
            game.Frame();
            // Bell runs 2.40 s, and the volume comes from the cfg at 0.5.
            Assert.Single(game.Output.Split('\n'), l => l.StartsWith("[Sound] ClockDaddy_Bell: 2.40 s, 1 channel(s), volume 0.5"));
        }

        [Fact]
        public void SnoozeRunsDoneTimersAgain()
        {
            using var game = new Game("[Alarm]\nSnooze length = 1:00\n" + WorldTimer1);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            ZNet.instance.TimeSeconds += 300;
            game.Frame();
            // Shift+Z restarts the done timer for the one-minute snooze length.
            Assert.Contains("Timer 1  1:00  (snoozed)", game.Frame(KeyCode.LeftShift, KeyCode.Z));
            ZNet.instance.TimeSeconds += 60;
            Assert.Contains("Timer 1  DONE   Shift+Z snooze", game.Frame());
            // One ring at the first finish and one after the snooze.
            Assert.Equal(2, game.Output.Split("[Sound]").Length - 1);
        }

        [Fact]
        public void StopAllRemovesLiveTimersOnly()
        {
            using var game = new Game(WorldTimer1);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            // Timer 1 keeps running in world 1. In world 2, Timer 1 and Timer 2 are started as
            // well, which makes three.
            Game.EnterWorld(2);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            game.Frame(KeyCode.LeftShift, KeyCode.Equals);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            Assert.Equal(3, game.Timers.Running.Count);

            // Stop all clears the two timers of world 2, leaving only the picker line drawn.
            Assert.All(game.Frame(KeyCode.LeftShift, KeyCode.Backspace), line => Assert.StartsWith("<", line));
            Assert.Single(game.Timers.Running);
            Game.EnterWorld(1);
            // No world time passed in world 1, so its timer still shows the full 5:00.
            Assert.Contains("Timer 1  5:00", game.Frame());
        }

        [Fact]
        public void WorldTimerMovesWithItsWorldOnly()
        {
            using var game = new Game(WorldTimer1);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            ZNet.instance.TimeSeconds += 60;
            Assert.Contains("Timer 1  4:00", game.Frame());

            Game.EnterWorld(2);
            Assert.DoesNotContain("Timer 1  4:00", game.Frame());
            // Timer 1's running timer belongs to world 1, so slot 0 has no timer here.
            Assert.False(game.Timers.TryGet(0, out _));
            ZNet.instance.TimeSeconds += 600;
            game.Frame();

            Game.EnterWorld(1);
            // Back in world 1 its clock stands at 60 seconds, one minute after the start, so 4:00
            // is left. The 600 seconds spent in world 2 have no effect.
            ZNet.instance.TimeSeconds = 60;
            Assert.Contains("Timer 1  4:00", game.Frame());
        }

        [Fact]
        public void TimersAreKeptAcrossAStart()
        {
            using var game = new Game(WorldTimer1);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            game.Frame(KeyCode.LeftShift, KeyCode.Equals);
            game.Frame(KeyCode.LeftShift, KeyCode.T);
            string file = Path.Combine(Paths.ConfigPath, ClockDaddyPlusPlugin.PluginGuid + ".timers.txt");
            // An unreadable line in the saved timers file must be skipped when loading, without
            // losing the two good ones.
            File.AppendAllText(file, "not a timer\n");

            // Starting again reads the saved timers back.
            game.Start();
            Assert.Equal(2, game.Timers.Running.Count);
            Assert.Equal(new[] { "Timer 1  5:00", "Timer 2  10:00" }, game.Frame());
        }
    }
}
