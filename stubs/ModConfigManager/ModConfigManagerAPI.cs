// Stand-in for the optional settings-manager mod's API: keeps each plug-in that registers with it
// and prints the registration.
using System;
using System.Collections.Generic;

namespace ModConfigManager.Api
{
    public static class ModConfigManagerAPI
    {
        public static readonly List<string> RegisteredPlugins = new List<string>();

        public static void RegisterPluginInfo(string id, string name, string version, string author, string description)
        {
            RegisteredPlugins.Add(id);
            Console.WriteLine($"[ModConfigManager] registered {id}: {name} {version} by {author} - {description}");
        }
    }
}
