/*
 * Holds the plugin's identifier, display name and version as compile-time constants for other code
 * to reference.
 */
using HarmonyLib;
using BigBag.Localization;
using BigBag.Configuration;

namespace BigBag
{
    /// <summary>
    /// 插件标识信息
    /// </summary>
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "IxtaVex.IslandMarketSimulator.BigBag";
        public const string PLUGIN_NAME = "BigBag";
        public const string PLUGIN_VERSION = "1.0.1";
    }
}
