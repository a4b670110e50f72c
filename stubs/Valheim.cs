// Stand-in for the game Valheim: the few states of its UI and world that the plug-in asks about.
// Each is a plain value that the host sets; nothing here runs a game.
using System.Runtime.CompilerServices;

public sealed class Chat
{
    public static Chat instance;
    public bool Focused;

    public bool HasFocus() => Focused;
}

public static class Console
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public static class TextInput
{
    public static bool Visible;

    // Kept out of line so that a Harmony patch on it reaches every caller.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => Visible;
}

public sealed class Player
{
    public static Player m_localPlayer;
}

public static class Hud
{
    public static bool UserHidden;

    public static bool IsUserHidden() => UserHidden;
}

public static class Minimap
{
    public static bool Open;

    public static bool IsOpen() => Open;
}

public static class InventoryGui
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public static class Menu
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public static class StoreGui
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

/// <summary>The loaded world: its id and its time in seconds, which moves only when the host moves it.</summary>
public sealed class ZNet
{
    public static ZNet instance;
    public long WorldUID;
    public double TimeSeconds;

    public double GetTimeSeconds() => TimeSeconds;

    public long GetWorldUID() => WorldUID;
}
