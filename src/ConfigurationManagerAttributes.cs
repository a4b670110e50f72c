/*
 * Optional display hints attached to settings for a configuration manager; any field left null
 * sets nothing.
 */
using System;
using BepInEx.Configuration;

namespace ClockDaddyPlus
{
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public Action<ConfigEntryBase> CustomDrawer;
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public bool? IsAdvanced;
    }
}
