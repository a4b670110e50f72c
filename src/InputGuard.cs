/*
 * Reports true while the configuration manager window is showing and some GUI control has keyboard
 * focus. The manager is looked up once by its GUID, and its public DisplayingWindow property is
 * then read by reflection on each check. A missing plugin, a missing property, or a throwing read
 * all give false. A Harmony postfix makes TextInput.IsVisible report true in that case as well.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace ClockDaddyPlus
{
    internal static class InputGuard
    {
        private const string ConfigManagerGuid = "com.bepis.bepinex.configurationmanager";

        private static object _cm;
        private static PropertyInfo _displaying;
        private static bool _looked;

        public static bool TypingInConfigManager
        {
            get
            {
                // keyboardControl 0 means no GUI control has focus, so this check runs before any
                // reflection.
                if (GUIUtility.keyboardControl == 0) return false; // nothing has the cursor, so no

                if (!_looked)
                {
                    // _looked is set before the lookup, so a manager that loads after the first
                    // check is never found.
                    _looked = true;
                    if (Chainloader.PluginInfos.TryGetValue(ConfigManagerGuid, out PluginInfo info)
                        && info.Instance != null)
                    {
                        _cm = info.Instance;
                        _displaying = _cm.GetType().GetProperty("DisplayingWindow",
                            BindingFlags.Public | BindingFlags.Instance);
                    }
                }
                if (_cm == null || _displaying == null) return false;

                try
                {
                    return (bool)_displaying.GetValue(_cm, null);
                }
                catch (Exception) { return false; }
            }
        }

        [HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
        private static class TextInputIsVisible
        {
            private static void Postfix(ref bool __result)
            {
                if (!__result && TypingInConfigManager) __result = true;
            }
        }
    }
}
