/*
 * Drives the whole plugin through a Game, one frame at a time. Each Frame call takes the keys held
 * in that frame and returns the overlay lines drawn. The tests cover the loading message and
 * config file, values edited in the cfg file, hotkeys blocked while typing, when the overlay
 * hides, and how shortcuts are written out.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace ClockDaddyPlus.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PickerAndStartedTimerShowOnTheOverlay()
        {
            using var game = new Game();
            Assert.Contains("ClockDaddyPlus 0.2.0 loaded", game.Output);
            Assert.True(File.Exists(Path.Combine(Paths.ConfigPath, ClockDaddyPlusPlugin.PluginGuid + ".cfg")));

            // Shift+= moves the picker from Timer 1 to Timer 2.
            Assert.Equal(new[] { "<  Timer 2  10:00  >   Shift+T start" }, game.Frame(KeyCode.LeftShift, KeyCode.Equals));
            // Once Timer 2 starts, the picker line reads "left" and "stop", and the running timer
            // gets a line of its own.
            Assert.Equal(new[] { "<  Timer 2  10:00 left  >   Shift+T stop", "Timer 2  10:00" }, game.Frame(KeyCode.LeftShift, KeyCode.T));
        }

        [Fact]
        public void ValuesEditedInTheCfgFileAreUsed()
        {
            // Next is rebound to F9, Timer 2 is disabled, and Timer 3's duration is unreadable so
            // it falls back to 5:00. Timer 1 is renamed Tea and uses the world clock.
            const string cfg = "[Keys]\nNext = F9\n[Timer 1]\nName = Tea\nDuration = 0:05\nClock = World\n"
                + "[Timer 2]\nEnabled = false\n[Timer 3]\nDuration = soon\n";
            using var game = new Game(cfg);

            // Shift+= is no longer bound, so nothing is drawn.
            Assert.Empty(game.Frame(KeyCode.LeftShift, KeyCode.Equals));
            // From Timer 1, F9 skips the disabled Timer 2. The next F9 wraps to Tea, because
            // Timers 4 and 5 are off by default.
            Assert.Equal("<  Timer 3  5:00  >   Shift+T start", game.Frame(KeyCode.F9)[0]);
            Assert.Equal("<  Tea  0:05 (world)  >   Shift+T start", game.Frame(KeyCode.F9)[0]);
            // Rewriting the file keeps the edited key.
            Assert.Contains("Next = F9", File.ReadAllText(Path.Combine(Paths.ConfigPath, ClockDaddyPlusPlugin.PluginGuid + ".cfg")));
        }

        [Fact]
        public void HotkeysDoNothingWhileTyping()
        {
            using var game = new Game();
            Chat.instance.Focused = true;
            // While chat has focus, Shift+T neither starts a timer nor draws anything.
            Assert.Empty(game.Frame(KeyCode.LeftShift, KeyCode.T));
            Chat.instance.Focused = false;

            // a Configuration Manager text box has the cursor only while its window is open
            GUIUtility.keyboardControl = 1;
            Assert.False(TextInput.IsVisible());
            Game.ConfigManager.DisplayingWindow = true;
            Assert.True(TextInput.IsVisible());
            Assert.Empty(game.Frame(KeyCode.LeftShift, KeyCode.T));
            GUIUtility.keyboardControl = 0;
            Assert.False(TextInput.IsVisible());

            // With both kinds of focus gone, the same keys start the timer again.
            Assert.NotEmpty(game.Frame(KeyCode.LeftShift, KeyCode.T));
        }

        [Fact]
        public void OverlayIsHiddenWithoutPlayerWithHudHiddenAndInMenus()
        {
            using var game = new Game();
            game.Frame(KeyCode.LeftShift, KeyCode.T);

            // The overlay hides with no local player, then with the HUD hidden, then with a menu
            // open.
            Player.m_localPlayer = null;
            Assert.Empty(game.Frame());
            Player.m_localPlayer = new Player();
            Hud.UserHidden = true;
            Assert.Empty(game.Frame());
            Hud.UserHidden = false;
            Menu.Visible = true;
            Assert.Empty(game.Frame());
            Settings.HideInMenus.Value = false;
            // With HideInMenus off, the timer shows even though the menu is still open.
            Assert.Contains("Timer 1  5:00", game.Frame());
        }

        [Fact]
        public void KeyTextWritesShortcutsAsPlayersDo()
        {
            // Left and right modifiers print alike as Shift, Ctrl or Alt. Minus prints as "-",
            // Alpha1 as "1", and a shortcut on KeyCode.None prints "(no key)".
            Assert.Equal("F9", ClockDaddyPlusPlugin.KeyText(new KeyboardShortcut(KeyCode.F9)));
            Assert.Equal("Shift+-", ClockDaddyPlusPlugin.KeyText(new KeyboardShortcut(KeyCode.Minus, KeyCode.LeftShift)));
            Assert.Equal("Ctrl+Alt+1", ClockDaddyPlusPlugin.KeyText(new KeyboardShortcut(KeyCode.Alpha1, KeyCode.RightControl, KeyCode.LeftAlt)));
            Assert.Equal("(no key)", ClockDaddyPlusPlugin.KeyText(new KeyboardShortcut(KeyCode.None)));
        }
    }
}
