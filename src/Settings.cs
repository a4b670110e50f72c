/*
 * Binds every plugin setting to the config file in one pass, so Bind must run before anything
 * reads these static entries, which stay null until then. Key, alarm and display entries come
 * first, then one SlotSettings per timer section with its own enabled flag, name, duration and
 * clock. A shared helper gives each entry a falling Configuration Manager order, so the F1 window
 * lists entries in the order they are bound. Values outside a given range are clamped by the
 * entry.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ClockDaddyPlus
{
    /// <summary>
    /// Every setting in the config file, which the F1 window (Configuration Manager) edits too.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Must match the length of the durations array in Bind, because the slot loop indexes it
        /// with the same counter. Raising this alone throws IndexOutOfRangeException.
        /// </summary>
        private const int SlotCount = 5;

        public static ConfigEntry<KeyboardShortcut> NextKey;
        public static ConfigEntry<KeyboardShortcut> PrevKey;
        public static ConfigEntry<KeyboardShortcut> StartStopKey;
        public static ConfigEntry<KeyboardShortcut> StopAllKey;
        public static ConfigEntry<KeyboardShortcut> SnoozeKey;

        public static ConfigEntry<PingSound> Sound;
        public static ConfigEntry<float> Volume;
        public static ConfigEntry<string> SnoozeLength;     // read like a Duration

        public static ConfigEntry<bool> ShowTimers;
        public static ConfigEntry<bool> HideInMenus;
        public static ConfigEntry<int> FontSize;
        public static ConfigEntry<float> PositionX;
        public static ConfigEntry<float> PositionY;
        public static ConfigEntry<Color> TextColor;
        public static ConfigEntry<Color> SelectColor;
        public static ConfigEntry<Color> DoneColor;
        public static ConfigEntry<bool> BoldText;

        /// <summary>
        /// Indexed 0 to SlotCount - 1, and each slot's Index equals its position here. Shown to
        /// players as Timer 1 to Timer 5.
        /// </summary>
        public static SlotSettings[] Slots;

        // Configuration Manager lists higher orders first, so each entry gets one less than the last.
        private static int _order;

        public static void Bind(ConfigFile config)
        {
            // Reset on every call so a second Bind on a fresh ConfigFile hands out the same orders
            // again. With 17 fixed entries and 4 per slot, the 37 entries get 1000 down to 964.
            _order = 1000;

            NextKey = Bind(config, "Keys", "Next", new KeyboardShortcut(KeyCode.Equals, KeyCode.LeftShift), "Picks the next timer.");
            PrevKey = Bind(config, "Keys", "Previous", new KeyboardShortcut(KeyCode.Minus, KeyCode.LeftShift), "Picks the previous timer.");
            StartStopKey = Bind(config, "Keys", "Start / stop", new KeyboardShortcut(KeyCode.T, KeyCode.LeftShift),
                "Starts the picked timer, stops it while it runs, clears it once it is done.");
            StopAllKey = Bind(config, "Keys", "Stop all", new KeyboardShortcut(KeyCode.Backspace, KeyCode.LeftShift), "Stops every timer.");
            SnoozeKey = Bind(config, "Keys", "Snooze", new KeyboardShortcut(KeyCode.Z, KeyCode.LeftShift), "Snoozes every timer that is done.");

            Sound = Bind(config, "Alarm", "Sound", PingSound.Chime, "The tone a timer rings. Custom plays sounds/custom.wav next to the plugin.");
            Volume = Bind(config, "Alarm", "Volume", 0.8f, "How loud the alarm rings, 0 to 1.", new AcceptableValueRange<float>(0f, 1f));
            SnoozeLength = Bind(config, "Alarm", "Snooze length", "5:00", "How long a snoozed timer waits: minutes, mm:ss or hh:mm:ss.");

            ShowTimers = Bind(config, "Display", "Show timers", true, "Shows the running timers on the screen.");
            HideInMenus = Bind(config, "Display", "Hide in menus", true, "Hides the timers while the map, inventory, menu or a trader is open.");
            FontSize = Bind(config, "Display", "Font size", 20, "Size of the text.", new AcceptableValueRange<int>(8, 64));
            PositionX = Bind(config, "Display", "Position X", 80f, "Left edge of the text, in percent of the screen width.", new AcceptableValueRange<float>(0f, 100f));
            PositionY = Bind(config, "Display", "Position Y", 10f, "Top of the text, in percent of the screen height.", new AcceptableValueRange<float>(0f, 100f));
            TextColor = Bind(config, "Display", "Text color", new Color(1f, 1f, 1f), "Colour of the running timers.");
            SelectColor = Bind(config, "Display", "Picker color", new Color(1f, 0.85f, 0.3f), "Colour of the picker line.");
            DoneColor = Bind(config, "Display", "Done color", new Color(1f, 0.3f, 0.3f), "Colour a finished timer flashes in.");
            BoldText = Bind(config, "Display", "Bold text", true, "Draws the text in bold.");

            // Default durations for Timer 1 to Timer 5, in that order.
            string[] durations = { "5:00", "10:00", "30:00", "1:00:00", "2:00:00" };
            Slots = new SlotSettings[SlotCount];
            for (int i = 0; i < SlotCount; i++)
            {
                // The section name must match the cfg header exactly, so "[Timer 3]" edits
                // Slots[2]. It also appears in the Name description as the text shown when the
                // name is blank.
                string section = "Timer " + (i + 1);
                Slots[i] = new SlotSettings
                {
                    Index = i,
                    Enabled = Bind(config, section, "Enabled", i < 3, "Lists this timer in the picker."),
                    Name = Bind(config, section, "Name", "", "What the overlay calls it; blank shows \"" + section + "\"."),
                    Duration = Bind(config, section, "Duration", durations[i], "Minutes, mm:ss or hh:mm:ss; unreadable gives 5:00."),
                    Clock = Bind(config, section, "Clock", TimerClock.Real,
                        "Real counts by the wall clock; World by this world's time, which stops with the world and skips ahead when players sleep.")
                };
            }
        }

        /// <summary>
        /// Takes the current _order and then decrements it, so entries bound earlier sort above
        /// later ones: Next gets 1000 and Previous 999. A null range leaves the value unchecked.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T value, string description,
            AcceptableValueBase range = null)
        {
            return config.Bind(section, key, value,
                new ConfigDescription(description, range, new ConfigurationManagerAttributes { Order = _order-- }));
        }
    }
}
