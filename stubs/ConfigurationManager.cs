// Stand-in for the Configuration Manager plugin (its F1 window): only the state that others read.
using BepInEx;

namespace ConfigurationManager
{
    [BepInPlugin(GUID, "Configuration Manager", "0.0.0")]
    public sealed class ConfigurationManager : BaseUnityPlugin
    {
        public const string GUID = "com.bepis.bepinex.configurationmanager";

        /// <summary>The F1 window is open.</summary>
        public bool DisplayingWindow { get; set; }
    }
}
