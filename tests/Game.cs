using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The plug-in, the game's state and the console are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClockDaddyPlus.Tests
{
    /// <summary>
    /// Plays the host's part as the example does: a fresh game folder, a world with a player,
    /// Configuration Manager registered, the plug-in added to a GameObject, then frames.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        public static readonly ConfigurationManager.ConfigurationManager ConfigManager =
            new GameObject("ConfigurationManager").AddComponent<ConfigurationManager.ConfigurationManager>();

        private readonly TextWriter _console = System.Console.Out;
        private readonly StringWriter _output = new StringWriter();
        private GameObject _host;

        static Game() => Chainloader.PluginInfos[ConfigurationManager.ConfigurationManager.GUID] = ConfigManager.Info;

        public Game(string cfg = null)
        {
            Paths.GameRootPath = Path.Combine(Path.GetTempPath(), "clockdaddyplus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.ConfigPath);
            if (cfg != null) File.WriteAllText(Path.Combine(Paths.ConfigPath, ClockDaddyPlusPlugin.PluginGuid + ".cfg"), cfg);
            Chat.instance = new Chat();
            EnterWorld(1);
            System.Console.SetOut(_output);
            Start();
        }

        public ClockDaddyPlusPlugin Plugin { get; private set; }
        public Timers Timers => Plugin.Timers;
        /// <summary>What was logged and played so far.</summary>
        public string Output => _output.ToString();

        /// <summary>Loads the plug-in again, as a new start of the game does.</summary>
        public void Start()
        {
            if (_host != null) UnityEngine.Object.Destroy(_host);
            _host = new GameObject("ClockDaddyPlus");
            Plugin = _host.AddComponent<ClockDaddyPlusPlugin>();
        }

        public static void EnterWorld(long id)
        {
            ZNet.instance = new ZNet { WorldUID = id };
            Player.m_localPlayer = new Player();
        }

        /// <summary>One frame with the last key pressed and the others held; the overlay's lines.</summary>
        public string[] Frame(params KeyCode[] keys)
        {
            if (keys.Length > 0) Input.SetKeys(keys[^1], keys[..^1]);
            GameObject.RunFrame();
            return GUI.Drawn.Select(d => d.Text).Distinct().ToArray();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_host);
            System.Console.SetOut(_console);
            Hud.UserHidden = Menu.Visible = ConfigManager.DisplayingWindow = false;
            GUIUtility.keyboardControl = 0;
            Directory.Delete(Paths.GameRootPath, true);
        }
    }
}
