/*
 * Plugin entry point that drives the timers and draws them as text. Awake binds the settings,
 * applies this assembly's Harmony patches, adds an AudioSource, points Chime at a "sounds" folder
 * beside the plugin, and creates Timers with that speaker and a timers file under the config
 * folder. Each frame, Update passes hotkeys to Timers unless the player is typing, then always
 * calls Timers.Update. OnGUI draws only on repaint: an optional picker line, then one line per
 * live timer, stacking downward from a position given as screen percentages.
 */
using System.IO;
using System.Text;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ClockDaddyPlus
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class ClockDaddyPlusPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.braderix.clockdaddyplus";
        public const string PluginName = "ClockDaddyPlus";
        public const string PluginVersion = "0.2.0";

        /// <summary>
        /// Instance and Log are both set at the start of Awake and stay null before it runs.
        /// </summary>
        internal static ClockDaddyPlusPlugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }
        /// <summary>
        /// Assigned in Awake; Update and OnGUI both dereference it, so they depend on Awake having
        /// run first.
        /// </summary>
        internal Timers Timers { get; private set; }

        /// <summary>
        /// _content and _sb are reused on every draw instead of being allocated per line.
        /// </summary>
        private readonly GUIContent _content = new GUIContent();
        private readonly StringBuilder _sb = new StringBuilder();
        private GUIStyle _style;
        private Font _font;
        /// <summary>
        /// Unscaled time before which GetStyle will not search for the font again.
        /// </summary>
        private float _nextFontSearch;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Settings.Bind(Config);
            // PatchAll applies every Harmony patch class in this assembly, including the
            // TextInput.IsVisible postfix in InputGuard.
            new Harmony(PluginGuid).PatchAll(typeof(ClockDaddyPlusPlugin).Assembly);

            AudioSource speaker = gameObject.AddComponent<AudioSource>();
            speaker.playOnAwake = false;
            // A spatialBlend of 0 makes the source fully 2D, so the alarm plays at the same volume
            // wherever the listener is.
            speaker.spatialBlend = 0f;                 // heard everywhere, not from a point in the room
            speaker.ignoreListenerPause = true;        // the alarm still rings with the game paused

            // Info.Location is the plugin DLL's path; if it has no directory part, the BepInEx
            // plugin folder is used. Chime then looks for custom.wav inside this "sounds" folder.
            Chime.CustomDir = Path.Combine(Path.GetDirectoryName(Info.Location) ?? Paths.PluginPath, "sounds");
            Timers = new Timers(speaker, Path.Combine(Paths.ConfigPath, PluginGuid + ".timers.txt"));
            Logger.LogInfo(PluginName + " " + PluginVersion + " loaded. Set timers up in F1; Shift + / - to pick, Shift+T to start.");
        }

        private void Update()
        {
            // Only the key handling is skipped while typing. Timers.Update below still runs, so
            // timers keep counting either way.
            if (!IsTyping())
            {
                // Each key is checked separately, so several shortcuts pressed in the same frame
                // all act, in this order.
                if (Settings.NextKey.Value.IsDown()) Timers.Cycle(1);
                if (Settings.PrevKey.Value.IsDown()) Timers.Cycle(-1);
                if (Settings.StartStopKey.Value.IsDown()) Timers.StartOrStopSelected();
                if (Settings.StopAllKey.Value.IsDown()) Timers.StopAll();
                if (Settings.SnoozeKey.Value.IsDown()) Timers.Snooze();
            }
            Timers.Update();
        }

        private static bool IsTyping()
        {
            // Chat.instance is checked for null first because the chat may not exist yet.
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            if (Console.IsVisible() || TextInput.IsVisible()) return true;

            // the F1 window in Configuration Manager has text boxes of its own; while
            // one of those has the cursor the same keys must not trigger anything
            return InputGuard.TypingInConfigManager;
        }

        private static bool HudAllowed()
        {
            // No local player means no overlay at all, whatever the other settings say.
            if (Player.m_localPlayer == null) return false;
            if (Hud.IsUserHidden()) return false; // hide UI (default F6)
            // HideInMenus only adds these menu checks. A UI the user has hidden always hides the
            // overlay.
            if (Settings.HideInMenus.Value && (Minimap.IsOpen() || InventoryGui.IsVisible()
                || Menu.IsVisible() || StoreGui.IsVisible())) return false;
            return true;
        }

        private void OnGUI()
        {
            // OnGUI is called for layout and input events too; returning on every non-Repaint
            // event keeps each line to one draw per frame.
            if (Event.current.type != EventType.Repaint || !HudAllowed()) return;

            GUIStyle style = GetStyle();
            // The font size is read on every draw, so a changed setting takes effect immediately.
            style.fontSize = Settings.FontSize.Value;

            // PositionX and PositionY are percentages. For example, 50 on a 1920-pixel-wide screen
            // gives x = 960.
            float x = Screen.width * Settings.PositionX.Value / 100f;
            float y = Screen.height * Settings.PositionY.Value / 100f;
            float lineHeight = style.lineHeight + 4f;

            // The picker is drawn before the timers, so it sits on the top line. It is timed with
            // realtimeSinceStartup, so time scale does not affect how long it stays up.
            if (Time.realtimeSinceStartup < Timers.PickerUntil)
                DrawLine(ref y, x, lineHeight, PickerText(), Settings.SelectColor.Value);

            // Turning ShowTimers off hides the timer lines but still lets the picker show.
            if (!Settings.ShowTimers.Value) return;

            // The phase repeats every 1/1.5 ≈ 0.67 s and is on for the first half. For example,
            // unscaledTime 1.0 gives 1.5, which wraps to 0.5, which is not below 0.5, so the
            // colour is off.
            bool flashOn = Mathf.Repeat(Time.unscaledTime * 1.5f, 1f) < 0.5f;
            foreach (RunningTimer t in Timers.Running)
            {
                if (!Timers.IsLive(t)) continue;

                if (t.IsDone)
                    DrawLine(ref y, x, lineHeight, t.Name + "  DONE   " + KeyText(Settings.SnoozeKey.Value) + " snooze",
                        flashOn ? Settings.DoneColor.Value : Settings.TextColor.Value);
                else if (t.Snoozed)
                    DrawLine(ref y, x, lineHeight, t.Name + "  " + Durations.Format(t.Remaining()) + "  (snoozed)", Settings.TextColor.Value);
                else
                    DrawLine(ref y, x, lineHeight, t.Name + "  " + Durations.Format(t.Remaining()), Settings.TextColor.Value);
            }
        }

        private string PickerText()
        {
            int slot = Timers.Selected;
            // A negative Selected is the "no enabled slot" case, and Settings.Slots is not
            // touched.
            if (slot < 0) return "No timers enabled (F1)";

            SlotSettings cfg = Settings.Slots[slot];
            string key = KeyText(Settings.StartStopKey.Value);
            _sb.Length = 0;
            _sb.Append("<  ").Append(cfg.Label).Append("  ");
            // A running slot shows its remaining time and offers stop, or clear once it is done.
            // An idle slot shows its configured length, with " (world)" for the World clock.
            // Example: "<  Timer 1  5:00  >   Shift+T start".
            if (Timers.TryGet(slot, out RunningTimer running))
                _sb.Append(running.IsDone ? "done" : Durations.Format(running.Remaining()) + " left")
                   .Append("  >   ").Append(key).Append(running.IsDone ? " clear" : " stop");
            else _sb.Append(Durations.Format(cfg.Length)).Append(cfg.Clock.Value == TimerClock.World ? " (world)" : "")
                    .Append("  >   ").Append(key).Append(" start");
            return _sb.ToString();
        }

        // How a configured shortcut is written, the way someone set it up expects to
        // read it back: "F9" when it's the only key in it, otherwise with the
        // modifiers - "Shift+-" for what Unity calls [LeftShift, Minus].
        internal static string KeyText(BepInEx.Configuration.KeyboardShortcut k)
        {
            // When there is no main key, the result is "(no key)" and any modifiers are ignored.
            if (k.MainKey == KeyCode.None) return "(no key)";
            var sb = new StringBuilder();
            // Modifiers come first, in the order the shortcut holds them, each followed by '+'.
            foreach (KeyCode m in k.Modifiers) sb.Append(KeyName(m)).Append('+');
            return sb.Append(KeyName(k.MainKey)).ToString();
        }

        // Unity's enum names are the polite version - every one of these is what
        // someone would actually have written.
        private static string KeyName(KeyCode c)
        {
            switch (c)
            {
                case KeyCode.LeftShift: case KeyCode.RightShift: return "Shift";
                case KeyCode.LeftControl: case KeyCode.RightControl: return "Ctrl";
                case KeyCode.LeftAlt: case KeyCode.RightAlt: return "Alt";
                case KeyCode.Equals: return "=";
                case KeyCode.Minus: return "-";
                case KeyCode.KeypadPlus: return "Num+";
                case KeyCode.KeypadMinus: return "Num-";
                default:
                    string s = c.ToString();
                    // Digit keys lose their "Alpha" prefix, so Alpha5 becomes "5"; all other names
                    // stay as Unity spells them.
                    return s.StartsWith("Alpha") ? s.Substring(5) : s;
            }
        }

        /// <summary>
        /// Uses _style directly, so GetStyle must have run first, as it does in OnGUI.
        /// </summary>
        private void DrawLine(ref float y, float x, float lineHeight, string text, Color color)
        {
            _content.text = text;
            Vector2 size = _style.CalcSize(_content);
            // Clamping keeps the whole line on screen. For example, x = 1900 with a 200-pixel-wide
            // line on a 1920 screen moves it to 1720.
            Rect rect = new Rect(Mathf.Clamp(x, 0f, Mathf.Max(0f, Screen.width - size.x)), y, size.x, size.y);

            // A black shadow at 80% alpha is drawn one pixel down and right, then the real text
            // over it. The shared style keeps the last colour set.
            _style.normal.textColor = new Color(0f, 0f, 0f, 0.8f);
            GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), _content, _style);
            _style.normal.textColor = color;
            GUI.Label(rect, _content, _style);
            y += lineHeight;
        }

        private GUIStyle GetStyle()
        {
            // Built once, on the first call from OnGUI, as a copy of the current skin's label
            // style.
            if (_style == null)
            {
                _style = new GUIStyle(GUI.skin.label)
                {
                    richText = false,       // player-supplied timer names must not be able to
                    wordWrap = false,       // open a colour tag and paint the rest of the screen
                    clipping = TextClipping.Overflow
                };
            }

            // Until the font is found, the search runs at most once every 5 seconds of unscaled
            // time; once it is found, there is no further search.
            if (_font == null && Time.unscaledTime >= _nextFontSearch)
            {
                _nextFontSearch = Time.unscaledTime + 5f; // don't rescan every frame until it appears
                foreach (Font f in Resources.FindObjectsOfTypeAll<Font>())
                {
                    if (f.name == "AveriaSerifLibre-Bold")
                    {
                        _font = f;
                        break;
                    }
                }
                if (_font != null) _style.font = _font;
            }

            // Bold is re-applied on every call, so a changed setting shows up on the next frame.
            _style.fontStyle = Settings.BoldText.Value ? FontStyle.Bold : FontStyle.Normal;
            return _style;
        }
    }
}
