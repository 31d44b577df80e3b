/*
 * Binds the bag settings to a BepInEx ConfigFile and exposes them through one static instance.
 * Initialize has to run with the plugin's config file before Instance is read, because Instance
 * stays null until then. Construction registers three bag capacities, a per-row slot limit and a
 * highlight color string. Each description is looked up through LocalizationManager at that
 * moment. Every Register method binds an entry, stores it in a per-type dictionary under its key
 * name, and returns it to the caller.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using BigBag.Localization;
using BigBag.Patches;

namespace BigBag.Configuration
{
    /// <summary>
    /// 配置项管理器
    /// </summary>
    public class ConfigManager
    {
        private static ConfigManager _instance;
        /// <summary>
        /// The file every Register method binds against; it is set once in the constructor before
        /// any entry is registered.
        /// </summary>
        private readonly ConfigFile _configFile;
        
        public static ConfigManager Instance => _instance;
        
        // 可用背包大小的配置项
        public ConfigEntry<int> SmallBagCapacity { get; private set; }
        public ConfigEntry<int> MediumBagCapacity { get; private set; }
        public ConfigEntry<int> LargeBagCapacity { get; private set; }

        /// <summary>每行最大槽位上限（含第一格手持格）</summary>
        public ConfigEntry<int> SlotsPerRow { get; private set; }
        
        #region 背包选中高亮颜色
        
        /// <summary>背包选中高亮框颜色，留空则不覆盖游戏默认</summary>
        public ConfigEntry<string> BagHighlightColor { get; private set; }
        
        #endregion
        
        // 配置项字典
        private readonly Dictionary<string, ConfigEntry<bool>> _boolConfigs = new Dictionary<string, ConfigEntry<bool>>();
        /// <summary>
        /// These dictionaries, like the bool one above, are keyed by key name only, not by section.
        /// Registering the same key under two sections leaves only the later entry here.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<string>> _stringConfigs = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<int>> _intConfigs = new Dictionary<string, ConfigEntry<int>>();
        private readonly Dictionary<string, ConfigEntry<float>> _floatConfigs = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<KeyCode>> _keyCodeConfigs = new Dictionary<string, ConfigEntry<KeyCode>>();
        
        // 私有构造函数
        private ConfigManager(ConfigFile configFile)
        {
            // Must be assigned before InitializeDefaultConfigs, because each Register call binds
            // through this file.
            _configFile = configFile;
            InitializeDefaultConfigs();
        }
        
        // 静态初始化
        public static void Initialize(ConfigFile configFile)
        {
            // Only the first call builds the instance; a later call with another ConfigFile is
            // ignored and the first file stays bound.
            if (_instance == null)
            {
                _instance = new ConfigManager(configFile);
            }
        }
        
        //初始化默认配置项
        private void InitializeDefaultConfigs()
        {
            // Capacities default to 4, 5 and 6 and are limited to 1..240 by the
            // AcceptableValueRange that RegisterIntMax attaches. Descriptions are resolved once
            // here, so they stay in the language LocalizationManager picked at that moment, and
            // changing the game language later does not rewrite them.
            SmallBagCapacity = RegisterIntMax("背包扩容 - Bag Capacity", "SmallBagCapacity", GetLocalizedDescription("config.small_bag_capacity"), 4, 1, 240);
            MediumBagCapacity = RegisterIntMax("背包扩容 - Bag Capacity", "MediumBagCapacity", GetLocalizedDescription("config.medium_bag_capacity"), 5, 1, 240);
            LargeBagCapacity = RegisterIntMax("背包扩容 - Bag Capacity", "LargeBagCapacity", GetLocalizedDescription("config.large_bag_capacity"), 6, 1, 240);
            // The range is 2 to BagPatch.MaxPerRow (20), which is also the default. The number 20
            // also appears in every slots_per_row description text.
            SlotsPerRow = RegisterIntMax("背包扩容 - Bag Capacity", "SlotsPerRow", GetLocalizedDescription("config.slots_per_row"), BagPatch.MaxPerRow, 2, BagPatch.MaxPerRow);
            // Stored as free text; nothing here parses or checks the color format.
            BagHighlightColor = RegisterString("背包高亮 - Bag Highlight", "BagHighlightColor", GetLocalizedDescription("config.bag_highlight_color"), "");
        }
        
        private string GetLocalizedDescription(string key)
        {
            // Returns the translation for the current game language, or the key itself when no
            // table has it, and the ?? also covers a null result. Example:
            // "config.small_bag_capacity" with English selected yields "Total slots for Small Bag
            // (including held slot)".
            return LocalizationManager.Instance?.GetLocalizedText(key) ?? key;
        }
        
        /// <summary>
        /// 注册布尔配置项
        /// </summary>
        public ConfigEntry<bool> RegisterBool(string section, string key, string description, bool defaultValue)
        {
            // Bind reads the saved value from the file, or writes the default there when the key
            // is absent; the dictionary slot is overwritten if the key was registered before.
            var config = _configFile.Bind(section, key, defaultValue, description);
            _boolConfigs[key] = config;
            return config;
        }
        
        /// <summary>
        /// 注册字符串配置项
        /// </summary>
        public ConfigEntry<string> RegisterString(string section, string key, string description, string defaultValue)
        {
            var config = _configFile.Bind(section, key, defaultValue, description);
            _stringConfigs[key] = config;
            return config;
        }
        
        /// <summary>
        /// 注册KeyCode配置项
        /// </summary>
        public ConfigEntry<KeyCode> RegisterKeyCode(string section, string key, string description, KeyCode defaultValue)
        {
            var config = _configFile.Bind(section, key, defaultValue, description);
            _keyCodeConfigs[key] = config;
            return config;
        }
        
        /// <summary>
        /// 注册整数配置项
        /// </summary>
        public ConfigEntry<int> RegisterInt(string section, string key, string description, int defaultValue)
        {
            var config = _configFile.Bind(section, key, defaultValue, description);
            _intConfigs[key] = config;
            return config;
        }
        
        /// <summary>
        /// 注册整数配置项（带范围限制）
        /// </summary>
        public ConfigEntry<int> RegisterIntMax(string section, string key, string description, int defaultValue, int minValue, int maxValue)
        {
            // Wrapping the description in a ConfigDescription with an AcceptableValueRange lets
            // BepInEx keep the value between minValue and maxValue, both inclusive.
            var config = _configFile.Bind(section, key, defaultValue, new ConfigDescription(description, new AcceptableValueRange<int>(minValue, maxValue)));
            _intConfigs[key] = config;
            return config;
        }
        
        /// <summary>
        /// 注册浮点数配置项
        /// </summary>
        public ConfigEntry<float> RegisterFloat(string section, string key, string description, float defaultValue)
        {
            var config = _configFile.Bind(section, key, defaultValue, description);
            _floatConfigs[key] = config;
            return config;
        }
        
        /// <summary>
        /// 注册浮点数配置项（带范围限制）
        /// </summary>
        public ConfigEntry<float> RegisterFloatMax(string section, string key, string description, float defaultValue, float minValue, float maxValue)
        {
            var config = _configFile.Bind(section, key, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(minValue, maxValue)));
            _floatConfigs[key] = config;
            return config;
        }
    }
}
