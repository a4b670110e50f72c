// The example host: plays the game's and BepInEx's part around the plug-in, and no more.
// Reads a command a line from standard input and prints what the overlay shows after it.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using ClockDaddyPlus;
using UnityEngine;

Paths.GameRootPath = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
Chat.instance = new Chat();
EnterWorld("Meadows");

var configManager = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager.ConfigurationManager>();
Chainloader.PluginInfos[ConfigurationManager.ConfigurationManager.GUID] = configManager.Info;
// As BepInEx's chain loader does: a GameObject, and the plugin added to it, so Awake runs.
new GameObject("ClockDaddyPlus").AddComponent<ClockDaddyPlusPlugin>();
GameObject.RunFrame();

string line;
while ((line = System.Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    System.Console.WriteLine("> " + line.Trim());
    switch (words[0])
    {
        case "wait":
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < double.Parse(words[1], CultureInfo.InvariantCulture);)
            {
                GameObject.RunFrame();
                Thread.Sleep(20);
            }
            break;
        case "skip":
            if (ZNet.instance != null) ZNet.instance.TimeSeconds += double.Parse(words[1], CultureInfo.InvariantCulture);
            break;
        case "world":
            LeaveWorld();
            if (words.Length > 1) EnterWorld(words[1]);
            else System.Console.WriteLine("In the main menu");
            break;
        case "chat":
            Chat.instance.Focused = !Chat.instance.Focused;
            break;
        case "f1":
            // the F1 window open with the cursor in one of its text boxes
            configManager.DisplayingWindow = !configManager.DisplayingWindow;
            GUIUtility.keyboardControl = configManager.DisplayingWindow ? 1 : 0;
            break;
        case "menu":
            Menu.Visible = !Menu.Visible;
            break;
        case "hud":
            Hud.UserHidden = !Hud.UserHidden;
            break;
        default:
            KeyCode[] keys = new KeyCode[words.Length];
            if (!words.Select((w, i) => Enum.TryParse(w, out keys[i])).All(ok => ok))
            {
                System.Console.WriteLine("unknown command: " + line);
                continue;
            }
            Input.SetKeys(keys[^1], keys[..^1]);
            break;
    }
    GameObject.RunFrame();
    // Each text is drawn twice, its shadow first; the last colour is the text's own.
    foreach (var drawn in GUI.Drawn.GroupBy(d => d.Text))
        System.Console.WriteLine("  | " + drawn.Key + "   [" + drawn.Last().Color + "]");
}
LeaveWorld();

// A world's id is the same on every run, and its time is kept in the game folder between runs.
static void EnterWorld(string name)
{
    long id = name.Aggregate(17L, (hash, c) => hash * 31 + c);
    string saved = WorldFile(id);
    ZNet.instance = new ZNet
    {
        WorldUID = id,
        TimeSeconds = File.Exists(saved) ? double.Parse(File.ReadAllText(saved), CultureInfo.InvariantCulture) : 0d
    };
    Player.m_localPlayer = new Player();
    System.Console.WriteLine("In world " + name);
}

static void LeaveWorld()
{
    if (ZNet.instance == null) return;
    string saved = WorldFile(ZNet.instance.WorldUID);
    Directory.CreateDirectory(Path.GetDirectoryName(saved));
    File.WriteAllText(saved, ZNet.instance.TimeSeconds.ToString("R", CultureInfo.InvariantCulture));
    ZNet.instance = null;
    Player.m_localPlayer = null;
}

static string WorldFile(long id) => Path.Combine(Paths.GameRootPath, "worlds", id.ToString(CultureInfo.InvariantCulture) + ".time");
