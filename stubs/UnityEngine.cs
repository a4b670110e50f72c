// Stand-in for the Unity engine: only the members the plug-in and the example host call.
// It draws, plays and reads nothing for real: GUI.Label records what would be drawn,
// AudioSource.PlayOneShot prints what would sound, and the host sets the keys of each frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Minus, Equals, Backslash, Slash,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadPlus, KeypadMinus, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public enum EventType { Layout, Repaint }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }

    public class Object
    {
        // Every live object, so that Resources can find them and frames reach each GameObject.
        internal static readonly List<Object> Live = new List<Object>();

        public string name { get; set; }

        public Object() => Live.Add(this);

        public static void Destroy(Object obj) => Live.Remove(obj);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name) => this.name = name;

        /// <summary>Creates the component and sends it Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            Send(component, "Awake");
            return component;
        }

        /// <summary>
        /// Host side: one frame - Update on every MonoBehaviour, then OnGUI for the Repaint event.
        /// The keys set for the frame are released after it.
        /// </summary>
        public static void RunFrame()
        {
            GUI.Drawn.Clear();
            List<Component> all = Live.OfType<GameObject>().SelectMany(g => g._components).ToList();
            foreach (Component c in all) Send(c, "Update");
            Event.current = new Event { type = EventType.Repaint };
            foreach (Component c in all) Send(c, "OnGUI");
            Input.SetKeys(KeyCode.None);
        }

        // Unity finds its messages by name, private ones included.
        private static void Send(Component c, string message)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                m?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception from a script and goes on with the next one.
                Debug.LogError(e.InnerException?.ToString());
            }
        }
    }

    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>Stands in for the sound device: it prints what would be heard.</summary>
    public sealed class AudioSource : MonoBehaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            System.Console.WriteLine("[Sound] " + clip.name + ": " + (clip.samples / (float)clip.frequency).ToString("0.00")
                + " s, " + clip.channels + " channel(s), volume " + volumeScale.ToString("0.##"));
        }
    }

    public static class Input
    {
        private static KeyCode _pressed;
        private static KeyCode[] _held = new KeyCode[0];

        /// <summary>Host side: the key pressed in the next frame and the keys held with it.</summary>
        public static void SetKeys(KeyCode pressed, params KeyCode[] held)
        {
            _pressed = pressed;
            _held = held;
        }

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == _pressed;

        public static bool GetKey(KeyCode key) => GetKeyDown(key) || Array.IndexOf(_held, key) >= 0;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class Font : Object
    {
    }

    public sealed class GUIContent
    {
        public string text { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other) => fontSize = other.fontSize;

        public GUIStyleState normal { get; } = new GUIStyleState();
        public int fontSize { get; set; } = 13;
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public float lineHeight => fontSize * 1.2f;

        /// <summary>A rough measure: every character half the font size wide.</summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2(content.text.Length * fontSize * 0.5f, lineHeight);
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>One drawn label: its text, where it is and in what colour.</summary>
        public sealed record Line(string Text, Rect Position, Color Color);

        /// <summary>Host side: what the last frame drew, in order.</summary>
        public static readonly List<Line> Drawn = new List<Line>();

        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, GUIContent content, GUIStyle style) =>
            Drawn.Add(new Line(content.text, position, style.normal.textColor));
    }

    public static class GUIUtility
    {
        /// <summary>The IMGUI control that has the cursor; 0 for none.</summary>
        public static int keyboardControl { get; set; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>RRGGBBAA in hex, as the config file and the host write colours.</summary>
        public override string ToString() =>
            string.Concat(new[] { r, g, b, a }.Select(v => ((int)Math.Round(Mathf.Clamp(v, 0f, 1f) * 255)).ToString("X2")));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Exp(float f) => (float)Math.Exp(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => System.Console.WriteLine("[Warning: Unity] " + message);
        public static void LogError(object message) => System.Console.WriteLine("[Error  : Unity] " + message);
    }
}
