using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Example
{
    /// <summary>
    /// Starts the plug-in as the loader would, then plays the game's bag HUD and prints what the
    /// player sees. Options: --bag 3|4|5, --slot N, --items a,b,,c, --lang CODE, --mcm.
    /// </summary>
    public static class Program
    {
        /// <summary>The game's locales, in the order whose index it stores as "Lang".</summary>
        public static readonly string[] GameLanguages = { "en", "zh", "zh-TW", "ja", "ko", "fr", "de", "es", "pt-BR", "ru" };

        public static int Main(string[] args)
        {
            int bag = 5, slot = 0;
            string[] items = new string[0];
            string lang = null;
            bool settingsManager = false;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--bag" when value == "3" || value == "4" || value == "5": bag = int.Parse(value); i++; break;
                    case "--slot" when int.TryParse(value, out slot): i++; break;
                    case "--items" when value != null: items = value.Split(','); i++; break;
                    case "--lang" when GameLanguages.Contains(value): lang = value; i++; break;
                    case "--mcm": settingsManager = true; break;
                    default:
                        Console.Error.WriteLine("usage: Example [--bag 3|4|5] [--slot N] [--items a,b,,c] [--lang "
                            + string.Join("|", GameLanguages) + "] [--mcm]");
                        return 2;
                }
            }

            StartGame(lang, settingsManager);
            using (var scene = new GameScene())
            {
                scene.Start();
                scene.EquipBag(bag);
                scene.Manager.UpdateBagSlotHotkeyTexts();
                scene.LoadSave(bag, items);
                scene.Manager.SwitchToSlot(slot);
                scene.Frame();
                scene.Print(Console.Out);
            }
            return 0;
        }

        /// <summary>
        /// The game's start and the loader's: the game lists its locales and reads the player's
        /// language choice; the loader loads the settings-manager mod when it is installed, then
        /// creates the plug-in class of BigBag.dll and calls its Load().
        /// </summary>
        public static BasePlugin StartGame(string lang, bool settingsManager)
        {
            foreach (string code in GameLanguages)
            {
                LocalizationSettings.AvailableLocales.Locales.Add(new Locale { Identifier = new LocaleIdentifier(code) });
            }
            if (lang != null) PlayerPrefs.SetInt("Lang", Array.IndexOf(GameLanguages, lang));
            if (settingsManager) Assembly.Load("ModConfigManager");

            Type pluginType = Assembly.Load("BigBag").GetTypes()
                .First(t => t.IsSubclassOf(typeof(BasePlugin)) && t.IsDefined(typeof(BepInPlugin), false));
            var plugin = (BasePlugin)Activator.CreateInstance(pluginType);
            plugin.Load();
            return plugin;
        }
    }
}
